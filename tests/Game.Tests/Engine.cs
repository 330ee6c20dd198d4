using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Starts every test from an empty scene, with the repo's Resources and a fresh persistent-data folder.
    public abstract class Engine : IDisposable
    {
        protected readonly string mDataPath;

        protected Engine()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            EngineLoop.Reset();
            mDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            EngineLoop.Configure(Path.Combine(RepoRoot(), "Resources"), mDataPath);
            NewProgram();
        }

        // The game's singletons outlive a test in this process (its data stays parsed): the next start finds new
        // managers, no toy mode chosen, no demo, the map not open and the billing plug-in's messenger, as a new program.
        protected static void NewProgram()
        {
            GameSingletons game = GameSingletons.GetInstance();
            if (game == null)
            {
                return;
            }
            BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(GameSingletons).GetField("mToyManager", field).SetValue(game, new ToyManager());
            typeof(GameSingletons).GetField("mUIManager", field).SetValue(game, new UIManager());
            typeof(GameSingletons).GetField("mPlayerManager", field).SetValue(game, new PlayerManager());
            typeof(GameSingletons).GetField("mPlayerEntitlement", field).SetValue(game, new PlayerEntitlement());
            typeof(GameSingletons).GetField("mIsInMapScreen", field).SetValue(game, false);
            game.GetToyManager().SetToyMode(ToyManager.eMode.kInvalid);
            game.SetDemoMode(false);
            new GameObject("_OpenIABEventManagerGO").AddComponent<OpenIABEventManager>();
        }

        public void Dispose()
        {
            // The base station is a device outside the engine: the next test finds it switched on again.
            DalnoviaControllerAPI.SwitchOn(true);
            EngineLoop.Reset();
            if (Directory.Exists(mDataPath))
            {
                Directory.Delete(mDataPath, true);
            }
        }

        // The game as the host starts it, with the repo's Resources and this test's data folder.
        protected Host.Player StartGame()
        {
            Host.Player player = new Host.Player(Path.Combine(RepoRoot(), "Resources"), mDataPath);
            player.Start();
            return player;
        }

        // From the README's start: the station's line (a toy placed, or "station off" for the digital heroes), past
        // the title screen's intro to the map, then the level's marker (EnterLevel).
        protected Host.Player PlayLevel(string station, string marker)
        {
            Host.Player player = StartGame();
            player.Do(station);
            Host.Player.Wait(12.0f);
            Host.Player.Tap("SinglePlayerButton");
            Host.Player.Wait(3.0f);
            if (station == "station off")
            {
                Host.Player.Tap("DigitalButton");
                Host.Player.Wait(3.0f);
            }
            EnterLevel(marker);
            return player;
        }

        // The map's marker of a level, its Start, then the loading screen's close button once the level stands.
        protected static void EnterLevel(string marker)
        {
            Host.Player.Tap(marker);
            Host.Player.Tap("LevelInfoCard/StartButton");
            Host.Player.Wait(8.0f);
            Host.Player.Tap("LoadingScreenWindow/CloseButton");
            Host.Player.Wait(1.0f);
        }

        // An enemy's blow of the damage (less the hero's armor) where the hero stands, for one frame.
        protected static void Blow(PlayerBase hero, int damage)
        {
            AttackInfo blow = new AttackInfo();
            blow.mID = "blow";
            blow.mDamage = damage;
            GameObject hit = new GameObject("blow");
            hit.layer = ObjectLayer.kEnemyProjectile;
            hit.transform.position = hero.GetComponent<Collider>().bounds.center;
            hit.AddComponent<BoxCollider>().isTrigger = true;
            hit.AddComponent<HitBox>().SetDataFromWeapon(new Weapon(blow, Weapon.eType.kMelee));
            Host.Player.Wait(0.1f);
            UnityEngine.Object.Destroy(hit);
        }

        public static string RepoRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.csproj")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Step(1.0f / 30.0f);
            }
        }
    }
}
