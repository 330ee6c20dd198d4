using System;
using System.IO;
using LogicSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AttackTests : Engine
    {
        Host.Player mPlayer;
        PlayerBase mHero;

        // A toy on the base station, Single Player, the Palace1 marker on the map, its Start, then the loading screen's
        // close button once the level stands; a first touch on the ground beside the hero makes the next touches pick
        // targets.
        void Play(string toy)
        {
            mPlayer = new Host.Player(Path.Combine(RepoRoot(), "Resources"), mDataPath);
            mPlayer.Start();
            mPlayer.Do("place " + toy);
            Host.Player.Wait(12.0f);
            Host.Player.Tap("SinglePlayerButton");
            Host.Player.Wait(3.0f);
            Host.Player.Tap("Palace1");
            Host.Player.Tap("LevelInfoCard/StartButton");
            Host.Player.Wait(8.0f);
            Host.Player.Tap("LoadingScreenWindow/CloseButton");
            Host.Player.Wait(1.0f);
            mHero = PlayerManager.GetInstance().GetLocalPlayerBase();
            Touch(mHero.transform.position + Vector3.forward);
            Host.Player.Wait(0.5f);
        }

        void Touch(Vector3 at)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(at);
            mPlayer.Do("touch " + screen.x + " " + screen.y);
        }

        // The hero owns his four special attacks, as buying them puts them in his attack slots.
        void OwnEveryAttack()
        {
            foreach (AttackInfo attack in mHero.GetCharacterData().mSpecialAttackInfos)
            {
                mHero.EntitleAttack(attack.mID);
                mHero.AddToAvailableAttackSlot(attack.mID);
            }
        }

        // A rooted lava monster near the hero, a new one 8 ahead of him once the last has fallen or he has left it.
        LogicCore Target()
        {
            Vector3 at = mHero.transform.position;
            Predicate<LogicCore> near = core => core.miHealth > 0 && Vector3.Distance(core.transform.position, at) < 12.0f;
            if (Array.Find(UnityEngine.Object.FindObjectsOfType<LogicCore>(), near) == null)
            {
                mPlayer.Do("spawn Lava Monster " + at.x + " " + (at.z - 8.0f));
            }
            return Array.Find(UnityEngine.Object.FindObjectsOfType<LogicCore>(), near);
        }

        // The attack button of the slot (0 for the default attack: a touch on the target), a touch on the target where
        // the attack waits for one; the target's health falls, then the hero stands idle again. He is invincible, as
        // the invincible potion makes him, so that the monster's blows don't cut his attack short.
        void Attack(int slot, bool touchTarget, float seconds)
        {
            LogicCore target = Target();
            int health = target.miHealth;
            mHero.SetInvincible(true);
            if (slot > 0)
            {
                Host.Player.Tap("Player1Attack" + slot + "Button");
                Host.Player.Wait(0.2f);
            }
            if (touchTarget)
            {
                Touch(target.GetComponent<Collider>().bounds.center);
            }
            for (float t = 0.0f; t < seconds && target.miHealth == health; t += 0.1f)
            {
                Host.Player.Wait(0.1f);
            }
            Assert.True(target.miHealth < health, mHero.ToyType + "'s attack " + slot + " left the target at " + health);
            if (slot == 0)
            {
                Touch(mHero.transform.position + Vector3.forward);
            }
            Animator animator = mHero.GetComponent<Animator>();
            for (float idle = 0.0f, t = 0.0f; idle < 0.5f && t < 10.0f; t += 0.1f)
            {
                Host.Player.Wait(0.1f);
                idle = animator.GetCurrentAnimatorStateInfo(0).IsName("idle") ? idle + 0.1f : 0.0f;
            }
        }

        [Fact]
        public void RamaShootsHisBowChargeArrowFreezeArrowSpinAndLightBomb()
        {
            Play("rama");
            OwnEveryAttack();
            Attack(0, true, 2.0f);
            Attack(1, true, 4.0f);
            Attack(2, false, 3.0f);
            Attack(3, false, 3.0f);
            Attack(4, false, 6.0f);
        }

        [Fact]
        public void HanumanPunchesDashesSlamsSpinsHisTornadoAndRaisesHisCyclone()
        {
            Play("hanuman");
            OwnEveryAttack();
            Attack(0, true, 4.0f);
            Attack(1, true, 3.0f);
            Attack(2, false, 3.0f);
            Attack(3, true, 3.0f);
            Attack(4, false, 12.0f);
        }

        [Fact]
        public void JatayuStrikesWithHisStaffShootsItSpinsItFlapsHisWingsAndSlamsFromTheSky()
        {
            Play("jatayu");
            OwnEveryAttack();
            Attack(0, true, 4.0f);
            Attack(1, true, 3.0f);
            Attack(2, false, 3.0f);
            Attack(3, true, 3.0f);
            Attack(4, false, 6.0f);
        }

        [Fact]
        public void MahiravanaShootsHisStaffSpiritBoltConfusionMirageAndUnderworldPortal()
        {
            Play("mahiravana");
            OwnEveryAttack();
            Attack(0, true, 3.0f);
            Attack(1, true, 3.0f);
            Attack(2, true, 3.0f);
            Attack(3, false, 8.0f);
            Attack(4, false, 6.0f);
        }

        [Fact]
        public void SugrivaSwingsHisTrunkRoarsSlamsCallsHisMonkeyArmyAndBulldozes()
        {
            Play("sugriva");
            OwnEveryAttack();
            Attack(0, true, 4.0f);
            Attack(2, true, 3.0f);
            Attack(3, false, 3.0f);
            Attack(4, false, 6.0f);
            // The bulldoze last: it carries him far ahead, out of the camera's box.
            Attack(1, true, 4.0f);
        }

        [Fact]
        public void SitaSlashesThrowsHerBowsQuickStrikesCutsAThousandArcsAndLoosesThePinaka()
        {
            Play("sita");
            OwnEveryAttack();
            Attack(0, true, 4.0f);
            Attack(1, false, 3.0f);
            Attack(2, true, 3.0f);
            Attack(3, false, 3.0f);
            Attack(4, false, 6.0f);
        }
    }
}
