using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class VanityHubTests : Engine
    {
        // From the README's start: the toy's hero plays Palace1 to its end area, the tally's close returns to the map,
        // and the map's Vanity Closet marker and its Start load the hub; then the loading screen's close button.
        Host.Player EnterVanityCloset(string toy)
        {
            Host.Player player = PlayLevel("place " + toy, "Palace1");
            player.Do("touch 512 330");
            Host.Player.Wait(3.0f);
            player.Do("touch 512 330");
            Host.Player.Wait(6.0f);
            Host.Player.Tap("TallyScreenWindow/MainCard/CloseButton");
            Host.Player.Wait(3.0f);
            EnterLevel("Chapter2/VanityCloset");
            Assert.Equal("VanityCloset", Application.loadedLevelName);
            return player;
        }

        // A touch on the screen where a point of the hub shows: on the ground the hero walks there.
        static void Touch(Host.Player player, Vector3 at, float seconds)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(at);
            player.Do("touch " + Mathf.RoundToInt(screen.x) + " " + Mathf.RoundToInt(screen.y));
            Host.Player.Wait(seconds);
        }

        static void WalkTo(Host.Player player, string name, float seconds)
        {
            Touch(player, GameObject.Find(name).transform.position, seconds);
        }

        static PlayerBase Hero()
        {
            return PlayerManager.GetInstance().GetLocalPlayerBase();
        }

        [Fact]
        public void TheClosetSellsAnOutfitForCoinsAndTheHeroWearsIt()
        {
            Host.Player player = EnterVanityCloset("rama");
            Hero().AddCoins(250);
            WalkTo(player, "VanityCloset", 4.0f);
            Assert.Equal("Fire", GameObject.Find("ItemShowcase/SetName").GetComponent<UILabel>().text);

            // A drag turns the hero on show; the next page turns the statues a third of a turn.
            float yaw = Hero().transform.eulerAngles.y;
            player.Do("drag CollisionBlock 400");
            Assert.NotEqual(yaw, Hero().transform.eulerAngles.y, 0);
            player.Do("tap _PageNext");
            Host.Player.Wait(3.0f);
            Assert.Equal(120.0f, GameObject.Find("StatueRotate").transform.localEulerAngles.y, 1);
            Assert.Equal("Poison", GameObject.Find("ItemShowcase/SetName").GetComponent<UILabel>().text);
            player.Do("tap _PagePrev");

            player.Do("tap Pedestal1/Price/buy_button");
            Assert.Contains("100 gold?", GameObject.Find("BuyWindow/Message").GetComponent<UILabel>().text);
            player.Do("tap BuyWindow/BuyButton");
            Assert.Equal(150, Hero().GetNumCoins());
            Assert.True(PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned("rama_fire_helmet"));
            Assert.Equal("rama_fire_helmet", Hero().GetEquippedVanities()[0]);
            Assert.Equal(1, ToyManager.GetInstance().GetCurrentToyTag().getVanityItemInSlot(0));
            Assert.NotNull(Hero().transform.Find("rama_fire_helmet(Clone)"));
            Assert.Equal(120, Hero().GetMaxHealth());

            // The window's close sends the hero back to the hub's centre.
            player.Do("tap VanityClosetWindow/CloseButton");
            Host.Player.Wait(3.0f);
            Assert.Null(GameObject.Find("ItemShowcase"));
            Assert.Equal(-6.0f, Hero().transform.position.z, 1);
        }

        [Fact]
        public void APetBoughtInThePetsRoomIsFedUntilItEvolvesAndFollowsTheHeroOutOfTheHubIntoTheNextLevel()
        {
            Host.Player player = EnterVanityCloset("rama");
            Hero().AddCoins(700);
            PlayerEntitlement.GetPlayerEntitlement().AddGemShard(Pickup.eType.kGemShardDamage, 8);

            // The red eagle: up to its stand, a touch on it, its speech, its price.
            Touch(player, GameObject.Find("PetStand_eagle_red").transform.position + new Vector3(0.0f, 0.0f, 3.0f), 4.0f);
            WalkTo(player, "PetStand_eagle_red/Talk", 0.5f);
            player.Do("tap SpeechWindow/CloseButton");
            player.Do("tap SpeechWindow/CloseButton");
            player.Do("tap PetPurchaseDialogue/SpeechDialogue/ReleaseButton");
            player.Do("tap PetPurchaseDialogue/MessageDialogueWindow/ReleaseButton");
            Assert.Equal(200, Hero().GetNumCoins());
            Assert.Equal(1, PlayerEntitlement.GetPlayerEntitlement().GetEquippedPetSaveID());
            Assert.Equal("eagle_red", Hero().GetPet().GetPetData().mID);

            // At the gem feeder, the feed button held feeds red gems up to level 2, where the pet must evolve.
            WalkTo(player, "GemFeeder", 4.0f);
            GameObject feed = GameObject.Find("PetOwned/FeedButton");
            for (int i = 0; i < 4; i++)
            {
                UICamera.Press(feed);
                Host.Player.Frames(20);
                UICamera.Release();
                Host.Player.Frames(1);
            }
            Assert.Equal(5, PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(1));
            Assert.Equal(3, PlayerEntitlement.GetPlayerEntitlement().GetGemShardCount(Pickup.eType.kGemShardDamage));
            Assert.Equal("Evolve", GameObject.Find("FeedButton/Text").GetComponent<UILabel>().text);
            Assert.False(Hero().GetPet().transform.Find("eagle_crest").gameObject.activeSelf);
            player.Do("tap DetailWindow/MessageDialogueWindow/BuyButton");
            Assert.Equal(100, Hero().GetNumCoins());
            Assert.Equal("Feed", GameObject.Find("FeedButton/Text").GetComponent<UILabel>().text);
            Assert.True(Hero().GetPet().transform.Find("eagle_crest").gameObject.activeSelf);
            player.Do("tap PetInfo/CloseButton");

            // Out through the exit pad to the map, and into Palace1: the eagle keeps by the walking hero.
            WalkTo(player, "ExitTeleporter", 8.0f);
            Assert.NotNull(GameObject.Find("MapScreenWindow/Chapter1/Palace1"));
            EnterLevel("Palace1");
            Assert.Equal("eagle_red", Hero().GetPet().GetPetData().mID);
            player.Do("touch 512 330");
            Host.Player.Wait(4.0f);
            Assert.InRange(Hero().transform.position.z, -10.0f, -5.0f);
            Assert.InRange(Vector3.Distance(Hero().GetPet().transform.position, Hero().transform.position), 0.0f, 6.0f);
        }

        [Fact]
        public void TheStatsWindowListsTheHerosStatsAndPagesHerOutfitsNineAtATimeOwnedSetsFirst()
        {
            Host.Player player = EnterVanityCloset("sita");
            PlayerEntitlement.GetPlayerEntitlement().EntitleVanity("sita_sun_bow");
            Hero().EquipVanity("sita_sun_bow");
            player.Do("tap Player1IconButton");

            Assert.Equal("SITA", GameObject.Find("StatsNameLabel").GetComponent<UILabel>().text);
            Assert.Equal((Hero().GetBaseDamage() + 6).ToString(), GameObject.Find("DamageLabel/ValueLabel").GetComponent<UILabel>().text);
            Assert.Equal("+6", GameObject.Find("DamageLabel/VanityValueLabel").GetComponent<UILabel>().text);

            // The window opens on its stats tab; its vanity tab shows Sita's 21 outfits on 27 pedestals, the set she owns
            // one of first, then the others in their order.
            Assert.Null(GameObject.Find("VanityTab"));
            player.Do("tap VanityButton");
            VanityPedestal[] pedestals = GameObject.Find("VanityTab/Pedestals").GetComponentsInChildren<VanityPedestal>();
            Assert.Equal(27, pedestals.Length);
            string[] first = { "sita_sun_helmet", "sita_sun_bow", "sita_sun_outfit", "sita_fire_helmet" };
            for (int i = 0; i < first.Length; i++)
            {
                Assert.Equal(first[i], pedestals[i].VanityID);
            }
            Assert.Equal("sita_basic_ruby_outfit", pedestals[20].VanityID);

            player.Do("tap NextPage");
            Host.Player.Wait(1.0f);
            for (int i = 0; i < pedestals.Length; i++)
            {
                Assert.Equal(i >= 9 && i < 18, pedestals[i].transform.localScale.x > 0.5f);
            }
            player.Do("tap NextPage");
            player.Do("tap NextPage");
            Host.Player.Wait(1.0f);
            Assert.True(pedestals[0].transform.localScale.x > 0.5f);
            player.Do("tap CharacterStatsWindow/CloseButton");
            Assert.False(GameManager.GetInstance().IsGamePaused());
        }

        // The profile read back (as leaving the demo does) saves the owned pets once, however often it is read.
        [Fact]
        public void OwnedPetsReadTwiceFromTheProfileAreSavedOnce()
        {
            StartGame();
            PlayerEntitlement profile = PlayerEntitlement.GetPlayerEntitlement();
            profile.EntitlePet(3);
            profile.SaveEntitlementsToFile();
            string file = PlayerEntitlement.GetSaveFileName(PlayerEntitlement.kVersion);
            byte[] saved = File.ReadAllBytes(file);

            profile.LoadEntitlementsFromFile();
            profile.LoadEntitlementsFromFile();
            profile.SaveEntitlementsToFile();
            Assert.Equal(saved, File.ReadAllBytes(file));
        }
    }
}
