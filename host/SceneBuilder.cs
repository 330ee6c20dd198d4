// The start: builds a scene's root objects as the Unity player loads them from a scene file. Only what the game's
// code finds by name or is handed by the scene is built (no level geometry, no enemies): GameManager with its
// PlayerController template, the main camera, the UI root, the SoundBank, _LevelRoot with the level's scripts and,
// in a level, a flat ground, a camera box around the start and the end area that opens the tally screen; in the two
// hubs, the encyclopedia's UI root, and in the sun chamber (TabletLibrary) its manager and trigger areas.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public class SceneBuilder
    {
        public const string kFirstScene = GameSingletons.kStartScreenLevelID;
        public const string kUIRootPrefab = "Prefabs/UI/UI Root (2D)";
        public const string kStartScreenUIPrefab = "Prefabs/UI/StartScreenUI";
        public const string kEncyclopediaUIRootPrefab = "Prefabs/UI/UI Root EncyclopediaWindow (2D)";
        public const string kStartPositionName = "StartPosition";
        public const string kPlayerControllerPrefab = "Prefabs/PlayerController";
        public const string kSfxSourcePrefab = "Prefabs/Audio/SfxSource";
        public const string kSoundClipFolder = "Audio/SFX/";
        public const string kSoundBankTag = "SoundBank";
        // The flat play field around the start, and where the level's end area stands ahead of the start (the camera box
        // looks down -z).
        const float kGroundSize = 400.0f;
        const float kCameraBoxHeight = 60.0f;
        static readonly Vector3 kEndAreaPosition = new Vector3(0.0f, 0.0f, -12.0f);
        static readonly Vector3 kEndAreaSize = new Vector3(8.0f, 4.0f, 2.0f);
        // The sun chamber, from the start: the chamber ahead where the tablets gather (its open-scroll stone in the
        // middle), the dais right of it (-x) that opens the tablet viewer, and the spot left of the start where closing
        // the viewer returns the hero, which closes it; all short of the end area.
        static readonly Vector3 kChamberPosition = new Vector3(0.0f, 0.0f, -6.0f);
        static readonly Vector3 kChamberSize = new Vector3(10.0f, 4.0f, 6.0f);
        static readonly Vector3 kOpenScrollStoneSize = new Vector3(2.0f, 2.0f, 2.0f);
        static readonly Vector3 kDaisPosition = new Vector3(-8.0f, 0.0f, -6.0f);
        static readonly Vector3 kReturnPosition = new Vector3(8.0f, 0.0f, 0.0f);
        static readonly Vector3 kEventAreaSize = new Vector3(2.0f, 4.0f, 2.0f);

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
            // The template stays an asset: PlayerManager clones it for each player.
            gameManager.AddComponent<GameManager>().PlayerController =
                Resources.Load<GameObject>(kPlayerControllerPrefab).GetComponent<PlayerController>();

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

            BuildSoundBank();

            if (sceneName == GameSingletons.kStartScreenLevelID)
            {
                GameObject startScreenUI = (GameObject)Object.Instantiate(Resources.Load(kStartScreenUIPrefab, typeof(GameObject)),
                    uiRoot.transform);
                startScreenUI.name = "StartScreenUI";
                levelRoot.AddComponent<StartScreen>();
                new GameObject("_Level").transform.parent = levelRoot.transform;
                return;
            }
            BuildPlayField(startPosition.transform.position);
            if (sceneName == GameSingletons.kVanityClosetLevelID)
            {
                levelRoot.AddComponent<VanityCloset>();
                BuildEncyclopediaUIRoot();
            }
            if (sceneName == GameSingletons.kTabletLibraryLevelID)
            {
                BuildTabletLibrary(startPosition.transform.position);
            }
        }

        // The encyclopedia's own UI root, which ScrollViewerWindow shows for the encyclopedia and the tablet viewer.
        static void BuildEncyclopediaUIRoot()
        {
            GameObject root = (GameObject)Object.Instantiate(Resources.Load(kEncyclopediaUIRootPrefab, typeof(GameObject)));
            root.name = "UI Root EncyclopediaWindow (2D)";
        }

        // The sun chamber: SunChamberManager on the chamber's trigger area, with the tablet it copies for each found
        // scroll, the roots the tablets orbit and line up under, the open-scroll stone a touch opens the viewer with,
        // and the teleport that closing the viewer takes; the dais raising the event that opens the viewer and the
        // return spot raising the one that closes it. No geometry.
        static void BuildTabletLibrary(Vector3 start)
        {
            BuildEncyclopediaUIRoot();
            GameObject chamber = new GameObject("SunChamber");
            chamber.transform.position = start + kChamberPosition;
            BoxCollider chamberArea = chamber.AddComponent<BoxCollider>();
            chamberArea.isTrigger = true;
            chamberArea.size = kChamberSize;
            Child(chamber, "OrbitRoot");
            Child(chamber, "GridRoot");
            GameObject tablet = Child(chamber, "TabletTemplate");
            Child(tablet, "thumb").AddComponent<UISprite>();
            Child(tablet, "fx").AddComponent<ParticleSystem>();
            GameObject stone = Child(chamber, "OpenScroll");
            stone.transform.localPosition = new Vector3(0.0f, kOpenScrollStoneSize.y * 0.5f, 0.0f);
            stone.AddComponent<BoxCollider>().size = kOpenScrollStoneSize;
            Child(stone, "thumb1").AddComponent<UISprite>();
            Child(stone, "thumb2").AddComponent<UISprite>();
            Child(stone, "fx").AddComponent<ParticleSystem>();

            GameObject returnSpot = EventArea("ReturnSpot", start + kReturnPosition, kEventAreaSize, "event_sunchamber_close_scroll");
            Teleporter teleport = Child(chamber, "ReturnTeleport").AddComponent<Teleporter>();
            teleport.TeleportLocation = returnSpot;
            chamber.AddComponent<SunChamberManager>().ReturnTeleport = teleport;
            EventArea("Dais", start + kDaisPosition, kEventAreaSize, "event_sunchamber_open_scroll");
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // A trigger area that raises an event when the hero first walks into it (once: the hero's two colliders would
        // raise it twice).
        public static GameObject EventArea(string name, Vector3 position, Vector3 size, string eventOnEnter)
        {
            GameObject go = new GameObject(name);
            go.layer = LayerMask.NameToLayer("TriggerSwitch");
            go.transform.position = position;
            BoxCollider area = go.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = size;
            TriggerSwitch trigger = go.AddComponent<TriggerSwitch>();
            trigger.mEventOnEnter = eventOnEnter;
            trigger.mTriggerLayerMask = LayerMask.GetMask("PlayerCharacter");
            trigger.mTriggerOnlyOnce = true;
            return go;
        }

        // Every sound of SoundNames, in its order, as the scene's bank holds them (each clip named after its sound).
        static void BuildSoundBank()
        {
            List<FieldInfo> sounds = new List<FieldInfo>(typeof(SoundNames).GetFields(BindingFlags.Public | BindingFlags.Static));
            sounds.Sort((a, b) => ((int)a.GetValue(null)).CompareTo((int)b.GetValue(null)));
            GameObject go = new GameObject(kSoundBankTag);
            go.tag = kSoundBankTag;
            SoundBank bank = go.AddComponent<SoundBank>();
            bank.mSoundNames = new string[sounds.Count];
            bank.mSounds = new AudioClip[sounds.Count];
            for (int i = 0; i < sounds.Count; i++)
            {
                bank.mSoundNames[i] = sounds[i].Name;
                bank.mSounds[i] = Resources.Load<AudioClip>(kSoundClipFolder + sounds[i].Name);
            }
            bank.mSfxSourcePrefab = Resources.Load<GameObject>(kSfxSourcePrefab);
        }

        // A level's floor, its camera box and its end area; the scene's geometry and enemies are not built.
        static void BuildPlayField(Vector3 start)
        {
            GameObject ground = new GameObject("Ground");
            ground.layer = LayerMask.NameToLayer("GroundPlane");
            BoxCollider floor = ground.AddComponent<BoxCollider>();
            floor.size = new Vector3(kGroundSize, 1.0f, kGroundSize);
            floor.center = new Vector3(0.0f, -0.5f, 0.0f);

            GameObject cameraBoxGO = new GameObject("CameraBox");
            cameraBoxGO.layer = LayerMask.NameToLayer("CameraBox");
            cameraBoxGO.transform.position = start;
            BoxCollider cameraArea = cameraBoxGO.AddComponent<BoxCollider>();
            cameraArea.isTrigger = true;
            cameraArea.size = new Vector3(kGroundSize, kCameraBoxHeight, kGroundSize);
            cameraBoxGO.AddComponent<CameraBox>();

            // Stands in for the level's exit: walking into it raises the event that opens the tally screen.
            GameObject end = new GameObject("LevelEnd");
            end.layer = LayerMask.NameToLayer("TriggerSwitch");
            end.transform.position = start + kEndAreaPosition;
            BoxCollider endArea = end.AddComponent<BoxCollider>();
            endArea.isTrigger = true;
            endArea.size = kEndAreaSize;
            TriggerSwitch endSwitch = end.AddComponent<TriggerSwitch>();
            endSwitch.mEventOnEnter = UIManager.kEvent_ShowTallyScreen;
            endSwitch.mTriggerLayerMask = LayerMask.GetMask("PlayerCharacter");
            endSwitch.mTriggerOnlyOnce = true;
        }
    }
}
