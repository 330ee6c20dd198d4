using System;
using System.Globalization;
using System.IO;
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
        }

        public void Dispose()
        {
            // The base station is a device outside the engine: the next test finds it switched on again.
            DalnoviaControllerAPI.SwitchOn(true);
            // The game's singletons outlive a test: the next one starts as a fresh start does, off the map with only the
            // HUD open and no toy mode chosen (the free trial leaves the digital mode, which keeps a toy placed later
            // from playing).
            GameSingletons game = GameSingletons.GetInstance();
            if (game != null)
            {
                while (game.GetUIManager().GetWindowStackCount() > 1)
                {
                    game.GetUIManager().CloseWindow();
                }
                game.ExitMapScreen();
                game.GetToyManager().SetToyMode(ToyManager.eMode.kInvalid);
            }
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
