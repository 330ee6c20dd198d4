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
        const BindingFlags kPrivate = BindingFlags.Instance | BindingFlags.NonPublic;

        protected readonly string mDataPath;

        protected Engine()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            EngineLoop.Reset();
            mDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            EngineLoop.Configure(Path.Combine(RepoRoot(), "Resources"), mDataPath);
            // The game's singletons outlive a test as they outlive a scene: each test starts as on a new device, with a
            // new player's profile, no window open, off the map screen and out of the demo.
            GameSingletons game = GameSingletons.GetInstance();
            if (game != null)
            {
                typeof(GameSingletons).GetField("mPlayerEntitlement", kPrivate).SetValue(game, new PlayerEntitlement());
                typeof(GameSingletons).GetField("mUIManager", kPrivate).SetValue(game, new UIManager());
                typeof(GameSingletons).GetField("mIsInMapScreen", kPrivate).SetValue(game, false);
                typeof(GameSingletons).GetField("mDemoMode", kPrivate).SetValue(game, false);
            }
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
