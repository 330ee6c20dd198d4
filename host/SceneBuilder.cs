// The start: builds a scene's root objects as the Unity player loads them from a scene file. Only what the game's
// code finds by name is built (no level geometry): GameManager, the main camera, the UI root and _LevelRoot with
// the level's scripts.
using UnityEngine;

namespace Host
{
    public class SceneBuilder
    {
        public const string kFirstScene = GameSingletons.kStartScreenLevelID;
        public const string kUIRootPrefab = "Prefabs/UI/UI Root (2D)";
        public const string kStartPositionName = "StartPosition";

        // Hands the engine the builder, then loads the first scene.
        public void Start()
        {
            EngineLoop.sceneNames = new string[0];
            EngineLoop.sceneBuilder = Build;
            Application.LoadLevel(kFirstScene);
            EngineLoop.Step(0.0f);
        }

        // The root objects of the named scene. Called by the engine inside EngineLoop.BuildScene.
        public void Build(string sceneName)
        {
            // The scenes in the order first built stand for the build's scene list (Application.loadedLevel).
            if (System.Array.IndexOf(EngineLoop.sceneNames, sceneName) < 0)
            {
                string[] scenes = new string[EngineLoop.sceneNames.Length + 1];
                EngineLoop.sceneNames.CopyTo(scenes, 0);
                scenes[scenes.Length - 1] = sceneName;
                EngineLoop.sceneNames = scenes;
            }

            GameObject gameManager = new GameObject("GameManager");
            gameManager.AddComponent<GameManager>();

            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            GameObject uiRoot = (GameObject)Object.Instantiate(Resources.Load(kUIRootPrefab, typeof(GameObject)));
            uiRoot.name = "UI Root (2D)";

            GameObject levelRoot = new GameObject("_LevelRoot");
            Level level = levelRoot.AddComponent<Level>();
            GameObject startPosition = new GameObject(kStartPositionName);
            startPosition.transform.parent = levelRoot.transform;
            level.StartPosition = startPosition;

            GameObject music = new GameObject("Level_Bg_Music");
            music.transform.parent = levelRoot.transform;
            BackgroundMusic backgroundMusic = music.AddComponent<BackgroundMusic>();
            backgroundMusic.mSource1 = music.AddComponent<AudioSource>();
            backgroundMusic.mSource2 = music.AddComponent<AudioSource>();

            if (sceneName == GameSingletons.kStartScreenLevelID)
            {
                levelRoot.AddComponent<StartScreen>();
                new GameObject("_Level").transform.parent = levelRoot.transform;
            }
            else if (sceneName == GameSingletons.kVanityClosetLevelID)
            {
                levelRoot.AddComponent<VanityCloset>();
            }
        }
    }
}
