using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PickupTests : InLevel
    {
        static GameObject Place(string prefab, Vector3 at)
        {
            return (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Items/" + prefab), at, Quaternion.identity);
        }

        static int Named(string name)
        {
            return Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith(name)).Length;
        }

        [Fact]
        public void GoldAGemExperienceAndAVanityItemTheHeroWalksOverCountInTheProfileAndOnTheHud()
        {
            PlayPalace1();
            PlayerEntitlement profile = PlayerEntitlement.GetPlayerEntitlement();
            UISprite experienceBar = GameObject.Find("Player1ExperienceRoot/Foreground").GetComponent<UISprite>();
            float experienceFill = experienceBar.fillAmount;

            // Right of the start, out of the hero's reach: a coin and an orb that fly to him once he comes near, and a
            // red gem shard he walks over.
            Place("PickupGoldCoin", new Vector3(16.0f, 0.0f, 2.0f));
            Place("PickupExperience", new Vector3(30.0f, 0.0f, 0.0f));
            Place("pickup_shard_damage", new Vector3(15.0f, 0.0f, 0.0f));
            Host.Player.Wait(3.0f);
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Pickup>().Length);
            WalkTo(new Vector3(15.0f, 0.0f, 0.0f), 6.0f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Pickup>());
            Assert.Equal(5, profile.GetCoins());
            Assert.Equal(1, profile.GetGemShardCount(Pickup.eType.kGemShardDamage));
            Assert.Equal(10, mHero.GetExperience());
            // The HUD's counters count up as each pickup's trail reaches them.
            Assert.Equal("5", Label("Player1CoinRoot/CoinText"));
            Assert.Equal("1", Label("RedGems/shard_count"));
            Assert.True(experienceBar.fillAmount > experienceFill);

            // Mahiravana's gold staff, as a scene stores the pickup: the reward window shows it (one copy of its model)
            // and the profile owns the staff, not the outfit of its set; its pickup event fires once, as the window
            // closes.
            int taken = 0;
            EventManager.GetInstance().AddListener("staff_taken", (eventString, userData) => taken++);
            GameObject staff = new GameObject("staff");
            staff.layer = LayerMask.NameToLayer("Pickup");
            staff.transform.position = new Vector3(15.0f, 0.0f, 10.0f);
            Pickup pickup = staff.AddComponent<Pickup>();
            pickup.meType = Pickup.eType.kMahiravanaBasicGoldStaff;
            pickup.mEventOnPickup = "staff_taken";
            staff.AddComponent<SphereCollider>().isTrigger = true;
            WalkTo(staff.transform.position, 4.0f);
            Assert.Equal(0, taken);
            Assert.Contains("Gold Staff", Label("ScrollRewardWindow/Camera/ItemDialogue/SpeechLabel"));
            Assert.Equal(1, Named("mahiravana_basic_gold_weapon_closet"));
            Assert.True(profile.IsVanityOwned("mahiravana_basic_gold_weapon"));
            Assert.False(profile.IsVanityOwned("mahiravana_basic_gold_outfit"));
            Host.Player.Tap("ScrollRewardWindow/Camera/CloseButton");
            Host.Player.Wait(1.0f);
            Assert.Equal(0, Named("mahiravana_basic_gold_weapon_closet"));
            Assert.Equal(1, taken);
        }

        // The random-buff lady comes two minutes into the level; her orb, taken, gives the hero the buff it shows
        // (out of combat: a heal, double gold or double gems), on the HUD until its time from buffs.data.txt is up.
        [Fact]
        public void TheBuffLadysOrbGivesTheHeroABuffThatRunsForItsTimeAndEnds()
        {
            PlayPalace1();
            Host.Player.Wait(115.0f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<RandomBuff>());
            Host.Player.Wait(8.0f);
            RandomBuff lady = Array.Find(UnityEngine.Object.FindObjectsOfType<RandomBuff>(), b => !b.IsPickup);
            Assert.NotNull(lady);
            for (int i = 0; i < 30 && lady != null; i++)
            {
                WalkTo(lady.transform.position, 1.0f);
            }
            Assert.True(lady == null);

            Buff buff = null;
            for (Buff.eType type = Buff.eType.kArmorBuff; type < Buff.eType.kMax && buff == null; type++)
            {
                buff = mHero.HasBuff(type);
            }
            Assert.Contains(buff.mType, new[] { Buff.eType.kHealBuff, Buff.eType.kGoldBonusBuff, Buff.eType.kShardBonusBuff });
            float time = buff.mType == Buff.eType.kHealBuff ? 5.0f : buff.mType == Buff.eType.kGoldBonusBuff ? 25.0f : 15.0f;
            Assert.Equal(buff.mName, Label("BuffRoot/BuffTemplate(Clone)/Label"));

            Host.Player.Wait(time - 2.0f);
            Assert.NotNull(mHero.HasBuff(buff.mType));
            Host.Player.Wait(2.0f);
            Assert.Null(mHero.HasBuff(buff.mType));
            Assert.Null(GameObject.Find("BuffRoot/BuffTemplate(Clone)"));
        }
    }
}
