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
            mPlayer = PlayLevel("place " + toy, "Palace1");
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

        // The attack button of the slot (0 for the basic attack: a touch on the target, then one beside the hero to end
        // it), a touch on the target where the attack waits for one; the target's health falls, then the hero stands
        // idle again. He is invincible, as the invincible potion makes him, so the monster's blows don't cut his attack
        // short.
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
            Attack(3, false, 3.0f);
            Attack(4, false, 6.0f);
            // The quick strike last: it carries her ahead, into the level's end area, which slides the HUD out.
            Attack(2, true, 3.0f);
        }

        static string Label(string name)
        {
            return GameObject.Find(name).GetComponent<UILabel>().text;
        }

        [Fact]
        public void AHealthPotionInItsHudSlotHealsTheHurtHeroFully()
        {
            Play("rama");
            // An enemy's blow of 44 (less his armor of 4) where he stands.
            Blow(mHero, 44);
            Host.Player.Wait(1.0f);
            Assert.Equal("60 / 100", Label("Player1Health Bar/HealthText"));

            // A potion he carries, in the first potion slot.
            mHero.EntitleConsumable(Consumable.eType.kHealthPotion);
            mHero.AddToAvailableConsumableSlot(Consumable.eType.kHealthPotion);
            Host.Player.Tap("Player1Potion1Button");
            Assert.Equal("100 / 100", Label("Player1Health Bar/HealthText"));
            Assert.Equal(0, mHero.GetConsumableCount(Consumable.eType.kHealthPotion));
            // Drunk (1 s) and charged again (10 s), the empty slot is cleared.
            Host.Player.Wait(12.0f);
            Assert.Equal(Consumable.eType.kNone, mHero.GetConsumablesInSlots()[0]);
        }

        // Each basic melee asura Rama shoots down drops two experience orbs of 10, which fly to him once they have
        // bounced (2 s): at 100 (ramalevelupdata: experiencelevel 1, 100) he reaches level 2, with its health (basehealth
        // 2, 120), full.
        [Fact]
        public void ExperienceFromTheEnemiesHeKillsRaisesTheHerosLevel()
        {
            Play("rama");
            mHero.SetInvincible(true);
            for (int kill = 1; kill <= 5; kill++)
            {
                mPlayer.Do("spawn Basic Melee Asura 0 -15");
                LogicCore enemy = Array.Find(UnityEngine.Object.FindObjectsOfType<LogicCore>(), core => core.miHealth > 0);
                Touch(enemy.GetComponent<Collider>().bounds.center);
                for (float t = 0.0f; t < 10.0f && enemy.miHealth > 0; t += 0.1f)
                {
                    Host.Player.Wait(0.1f);
                }
                Host.Player.Wait(5.0f);
                Assert.Equal(kill * 20, mHero.GetExperience());
                Assert.Equal(kill < 5 ? 1 : 2, mHero.GetLevel());
            }
            Assert.Equal("2", Label("Player1LevelRoot/LevelText"));
            Assert.Equal("120 / 120", Label("Player1Health Bar/HealthText"));
        }

        // Rama's second special (rama_attack_2) is locked: its button offers it for its price (ramalevelupdata:
        // attackgranted 2, 2, 100), and with the 100 gold of twenty dropped coins he buys it.
        [Fact]
        public void ALockedAttackIsOfferedForItsGoldPriceAndBoughtWithEnoughGold()
        {
            Play("rama");
            Pickup.SpawnPickup(20, Resources.Load<GameObject>("Prefabs/Items/PickupGoldCoin"), mHero.transform.position, Quaternion.identity);
            Host.Player.Wait(3.0f);
            Assert.Equal(100, mHero.GetNumCoins());

            Host.Player.Tap("Player1Attack2Button");
            Assert.Equal("100", Label("AttackWindow/CoinText"));
            Assert.Equal("100", Label("Attack0/NotOwned/GoldPriceLabel"));
            Host.Player.Tap("Attack0/NotOwned/BuyButton");
            Assert.Equal("100", Label("AttackPurchaseDialogue/PriceText"));
            Host.Player.Tap("AttackPurchaseDialogue/BuyButton");

            Assert.Equal(0, mHero.GetNumCoins());
            Assert.True(mHero.IsAttackOwned("rama_attack_2"));
            Assert.NotNull(GameObject.Find("Attack0/Owned"));
            Assert.Null(GameObject.Find("Attack0/NotOwned"));
            Assert.Equal("rama_attack_2", mHero.GetWeaponsInSlots()[1].attackID);
        }
    }
}
