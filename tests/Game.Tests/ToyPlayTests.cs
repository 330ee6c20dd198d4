/*
 * Plays Palace1 as toys placed on the host's base station and checks the state tied to each toy.
 * Experience from a pickup is written back to the toy's memory file only after about two minutes.
 * A toy killed in a level will not play again until a revive trigger touches the hero. An unowned
 * hero on the pedestal screen can be previewed, but her purchase fails. PlaceAtHero builds
 * triggers at the hero's current position, so they fire without him moving.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ToyPlayTests : Engine
    {
        // What an enemy drops and a level scene places: a trigger the hero walks into.
        static T PlaceAtHero<T>(string name) where T : MonoBehaviour
        {
            GameObject go = new GameObject(name);
            // The trigger is placed on the hero's current position so it overlaps him at once.
            go.transform.position = PlayerManager.GetInstance().GetLocalPlayerBase().transform.position;
            go.AddComponent<BoxCollider>().isTrigger = true;
            return go.AddComponent<T>();
        }

        [Fact]
        public void ExperienceEarnedInALevelIsWrittenBackToTheToy()
        {
            PlayLevel("place hanuman", "Palace1");
            Pickup mana = PlaceAtHero<Pickup>("mana");
            mana.meType = Pickup.eType.kExperience;
            mana.miValue = 40;
            Host.Player.Wait(1.0f);
            // The toy's memory is later compared with the hero's experience read here, not with
            // the pickup's 40.
            int experience = PlayerManager.GetInstance().GetLocalPlayerBase().GetExperience();
            Assert.True(experience > 0);

            // The toy's tag memory on the base station (the host's Hanuman, serial 1003) is written back every two
            // minutes of play: the game reads it as a tag's pages, after the id.
            string memory = Path.Combine(mDataPath, "BaseStation", "toy_03100000000000000301.bin");
            // With the earlier second, 101 s into play the file must still be absent, and by 121 s
            // it must exist. This brackets the two-minute write without pinning its exact moment.
            Host.Player.Wait(100.0f);
            Assert.False(File.Exists(memory));
            Host.Player.Wait(20.0f);
            // The file holds only the pages after the id, so its bytes are copied after the first
            // ToyId.kIdSize bytes to give setAllData its id-then-pages layout. A file longer than
            // 32 bytes would make CopyTo throw.
            byte[] record = new byte[ToyId.kIdSize + 32];
            File.ReadAllBytes(memory).CopyTo(record, ToyId.kIdSize);
            ToyNfcTag toy = new ToyNfcTag();
            toy.setAllData(record);
            Assert.Equal(experience, toy.XP);
        }

        [Fact]
        public void AToyKilledInALevelStaysDeadUntilTheReviveTriggerRevivesIt()
        {
            Host.Player player = PlayLevel("place hanuman", "Palace1");
            PlayerBase hanuman = PlayerManager.GetInstance().GetLocalPlayerBase();
            // An enemy's blow beyond his health.
            AttackInfo blow = new AttackInfo();
            blow.mID = "blow";
            blow.mDamage = 1000;
            HitBox hit = PlaceAtHero<HitBox>("blow");
            // On the enemy projectile layer, the hit box counts as an enemy's blow against the
            // hero.
            hit.gameObject.layer = ObjectLayer.kEnemyProjectile;
            hit.SetDataFromWeapon(new Weapon(blow, Weapon.eType.kMelee));
            Host.Player.Wait(1.0f);
            // Removed after the hit so it cannot strike the toys placed later in the same spot.
            Object.Destroy(hit.gameObject);
            Assert.True(hanuman.isDead());

            // Placed again, the dead toy does not play; another toy does and walks into the revive trigger.
            player.Do("lift");
            player.Do("place hanuman");
            Host.Player.Wait(6.0f);
            Assert.NotNull(GameObject.Find("PlaceToyRoot/DeadToy"));
            // While the dead toy is shown, player input is not processed.
            Assert.False(ToyManager.GetInstance().canProcessPlayerInput());
            player.Do("lift");
            // Lifting the toy off the station pauses the game.
            Assert.True(GameManager.GetInstance().IsGamePaused());
            player.Do("place sugriva");
            Host.Player.Wait(6.0f);
            Assert.Equal(ToyManager.eToy.Sugriva, PlayerManager.GetInstance().GetLocalPlayerBase().ToyType);
            // Placed on Sugriva, so the revive trigger is entered by a living toy.
            PlaceAtHero<ReviveToys>("ReviveToys");
            Host.Player.Wait(1.0f);

            player.Do("lift");
            player.Do("place hanuman");
            Host.Player.Wait(6.0f);
            Assert.Equal(ToyManager.eToy.Hanuman, PlayerManager.GetInstance().GetLocalPlayerBase().ToyType);
            // The revived Hanuman comes back at his full 140 health.
            Assert.Equal("140 / 140", GameObject.Find("Player1Health Bar/HealthText").GetComponent<UILabel>().text);
        }

        [Fact]
        public void OnThePedestalScreenANewHeroIsPreviewedAndHerPurchaseAnsweredUnpaid()
        {
            Host.Player player = PlayLevel("station off", "Palace1");
            for (int i = 0; i < 4; i++)
            {
                Host.Player.Tap("NextToyButton");
            }
            Assert.Equal("Sita", GameObject.Find("ToyNameText").GetComponent<UILabel>().text);

            // Not owned: her intro plays, then the gameplay movie and the toy shop.
            Host.Player.Tap("CharacterConfirmButton");
            Host.Player.Wait(3.0f);
            Assert.NotNull(GameObject.Find("SitaIntroSeq(Clone)"));
            Host.Player.Wait(5.0f);
            Assert.Null(GameObject.Find("SitaIntroSeq(Clone)"));
            Host.Player.Tap("ToyShopWindow/CloseButton");

            player.Do("tap CharacterPurchaseButton");
            // The purchase fails with a message, and the profile still does not own Sita.
            Assert.Contains("Could not make a purchase", GameObject.Find("MessageDialogueWindow/MessageLabel").GetComponent<UILabel>().text);
            Assert.False(PlayerEntitlement.GetPlayerEntitlement().OwnsDigitalToy(ToyManager.eToy.Sita));
            // The confirm button still offers only a preview, since she stays unowned.
            Assert.Equal("Preview", GameObject.Find("CharacterConfirmButton/Label").GetComponent<UILabel>().text);
        }
    }
}
