using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DungeonTests : Engine
    {
        // The toy's hero enters the fire dungeon from the map, through a marker as the map's own (the map shows none for
        // it); the dungeon's objects are placed as its scene places them.
        Host.Player EnterFireDungeon(string toy)
        {
            Host.Player player = StartGame();
            Action<string> build = EngineLoop.sceneBuilder;
            EngineLoop.sceneBuilder = name =>
            {
                build(name);
                if (name == "FireDungeon")
                {
                    PlaceDungeon();
                }
            };
            player.Do("place " + toy);
            Host.Player.Wait(12.0f);
            Host.Player.Tap("SinglePlayerButton");
            Host.Player.Wait(3.0f);
            GameObject palace = GameObject.Find("Palace1");
            GameObject marker = (GameObject)UnityEngine.Object.Instantiate(palace, palace.transform.parent);
            marker.name = "FireDungeon";
            marker.GetComponent<MapScreenLevel>().LevelID = "FireDungeon";
            Host.Player.Frames(1);
            EnterLevel("FireDungeon");
            Assert.Equal("FireDungeon", Application.loadedLevelName);
            return player;
        }

        // A disabled LevelDungeon on _LevelRoot with two loot chests, three coin stands and the key events, the area that
        // spawns the treasures and the door whose dialogue refuses a toy the dungeon is not made for.
        static void PlaceDungeon()
        {
            GameObject root = GameObject.Find("_LevelRoot");
            LevelDungeon dungeon = root.AddComponent<LevelDungeon>();
            dungeon.enabled = false;
            dungeon.mGotKeyOneEvent = "got_key_1";
            dungeon.mGotKeyTwoEvent = "got_key_2";
            dungeon.ContainerLoots = new Container[2];
            for (int i = 0; i < dungeon.ContainerLoots.Length; i++)
            {
                GameObject chest = new GameObject("Chest" + (i + 1));
                chest.transform.position = new Vector3(6.0f * i - 3.0f, 0.0f, -6.0f);
                chest.layer = LayerMask.NameToLayer("Selectable");
                chest.AddComponent<BoxCollider>().size = new Vector3(2.0f, 2.0f, 2.0f);
                dungeon.ContainerLoots[i] = chest.AddComponent<Container>();
            }
            dungeon.CoinProxies = new GameObject[3];
            for (int i = 0; i < dungeon.CoinProxies.Length; i++)
            {
                dungeon.CoinProxies[i] = new GameObject("CoinStand" + (i + 2));
                dungeon.CoinProxies[i].transform.position = new Vector3(3.0f * i - 3.0f, 1.0f, -9.0f);
            }
            Host.SceneBuilder.Area(null, "TreasureRoom", new Vector3(0.0f, 0.0f, -3.0f), new Vector3(8.0f, 4.0f, 2.0f),
                LevelDungeon.kEventSpawnTreasures, null);
            Host.SceneBuilder.Area(null, "DungeonDoor", new Vector3(-8.0f, 0.0f, 0.0f), new Vector3(2.0f, 4.0f, 2.0f),
                "dungeon_door", null);
            dungeon.wrongCharDialogue = new GameObject("WrongToyDialogue").AddComponent<CutSceneDialogue>();
            dungeon.wrongCharDialogue.ShowOnEvent = "dungeon_door";
        }

        static PlayerBase Hero()
        {
            return PlayerManager.GetInstance().GetLocalPlayerBase();
        }

        static void Touch(Host.Player player, Vector3 at, float seconds)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(at);
            player.Do("touch " + Mathf.RoundToInt(screen.x) + " " + Mathf.RoundToInt(screen.y));
            Host.Player.Wait(seconds);
        }

        static string Label(string name)
        {
            return GameObject.Find(name).GetComponent<UILabel>().text;
        }

        // The speech window's close button first shows the whole text; once it is shown, the button closes the window.
        static string CloseSpeech(Host.Player player)
        {
            player.Do("tap SpeechWindow/CloseButton");
            Host.Player.Wait(0.5f);
            string text = Label("SimpleDialogue/SpeechLabel");
            player.Do("tap SpeechWindow/CloseButton");
            return text;
        }

        [Fact]
        public void AChestGivesTheSlotMachinesLootThroughTheRewardWindowAndACoinGrantsItsAttack()
        {
            Host.Player player = EnterFireDungeon("rama");
            int coins = Hero().GetNumCoins();

            // Walking into the treasure room raises the chests and the coins; the first chest opens into the reward
            // window, whose chest is tapped open and shows its loot until closed.
            Touch(player, new Vector3(0.0f, 0.0f, -3.0f), 5.0f);
            Touch(player, GameObject.Find("Chest1").transform.position, 3.0f);
            player.Do("tap RewardWindow/Camera/ChestTapButton");
            Host.Player.Wait(0.5f);
            Assert.NotNull(GameObject.Find("3DProxy/reward_chest_opening(Clone)"));
            Host.Player.Wait(5.5f);
            string worth = Label("ItemInfoCard/DescriptionLabel");
            Assert.True(GameObject.Find("RewardWindow/Camera/3DProxy2").GetComponent<SpinAndBob>().enabled);
            player.Do("tap RewardWindow/Camera/CloseButton");
            Host.Player.Wait(2.0f);
            Assert.Null(GameObject.Find("RewardWindow"));
            Assert.Equal("Worth " + (Hero().GetNumCoins() - coins) + " coins.", worth);
            Assert.True(Hero().GetNumCoins() > coins);
            Assert.Null(GameObject.Find("Chest1"));
            Assert.Null(GameObject.Find("Chest2"));

            // The coin of Rama's second special attack wants level 2 (an experience pickup's 100 finish level 1); there it
            // grants the attack, and the coins of the later attacks stay.
            GameObject coin = GameObject.Find("CoinStand2/attack_coin_2(Clone)");
            Touch(player, coin.transform.position, 0.5f);
            Assert.Contains("Level 2", CloseSpeech(player));
            Hero().pickupCollected(Pickup.eType.kMana, 100);
            Touch(player, coin.transform.position, 2.0f);
            Assert.Contains("granted", CloseSpeech(player));
            Host.Player.Wait(2.0f);
            Assert.True(Hero().IsAttackOwned("rama_attack_2"));
            Assert.Null(GameObject.Find("CoinStand2/attack_coin_2(Clone)"));
            Assert.NotNull(GameObject.Find("CoinStand3/attack_coin_3(Clone)"));

            // The reward window's thrown coins and the chests' effects have gone.
            Assert.Null(GameObject.Find("RewardScreenCoin(Clone)"));
            Assert.Null(GameObject.Find("large_fire_explosion(Clone)"));
        }

        [Fact]
        public void TheDungeonRefusesAToyItIsNotMadeFor()
        {
            Host.Player player = EnterFireDungeon("hanuman");
            Touch(player, GameObject.Find("DungeonDoor").transform.position, 4.0f);
            Assert.Contains("Only Rama can enter this dungeon.", Label("SimpleDialogue/SpeechLabel"));
        }
    }
}
