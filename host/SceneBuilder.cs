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
        const float kAreaHeight = 4.0f;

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
            LevelData levelData = LevelData.GetLevelDataFromLevelID(sceneName);
            if (levelData == null || levelData.mType != LevelData.LevelType.Bonus)
            {
                // Stands in for the level's exit (the hubs are left by their teleporters): walking into it raises the
                // event that opens the tally screen.
                Area(null, "LevelEnd", startPosition.transform.position + kEndAreaPosition, kEndAreaSize,
                    UIManager.kEvent_ShowTallyScreen, null);
            }
            if (sceneName == GameSingletons.kVanityClosetLevelID)
            {
                BuildVanityCloset(levelRoot, startPosition.transform.position);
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

            GameObject returnSpot = Area(null, "ReturnSpot", start + kReturnPosition, kEventAreaSize, "event_sunchamber_close_scroll", null);
            Teleporter teleport = Child(chamber, "ReturnTeleport").AddComponent<Teleporter>();
            teleport.TeleportLocation = returnSpot;
            chamber.AddComponent<SunChamberManager>().ReturnTeleport = teleport;
            Area(null, "Dais", start + kDaisPosition, kEventAreaSize, "event_sunchamber_open_scroll", null);
        }

        // The vanity hub: VanityManager and what the scene hands it (the closet with its camera box, statues and cameras,
        // the encyclopedia's ScrollViewer, the pets room), and the areas the hero walks into, off the ways between the
        // others. The hero starts on the exit pad (leaving it raises Enter, coming back Leave); the closet and the
        // encyclopedia stand either side of the hub's centre ahead, where their windows' close teleports him; the pets
        // room lies behind on the closet's side, a pet on each stand along its near side, the gem feeder at its back.
        static void BuildVanityCloset(GameObject levelRoot, Vector3 start)
        {
            GameObject centre = Child(levelRoot, "HubCentre", start + new Vector3(0.0f, 0.0f, -6.0f));
            GameObject exitPad = Area(levelRoot, "ExitTeleporter", start, Square(4.0f), VanityManager.kVanityManager_Leave,
                VanityManager.kVanityManager_Enter);
            Teleporter areaExit = Child(levelRoot, "AreaExit", centre.transform.position).AddComponent<Teleporter>();
            areaExit.TeleportLocation = centre;

            VanityCloset closet = Area(levelRoot, "VanityCloset", start + new Vector3(-8.0f, 0.0f, -6.0f), Square(6.0f),
                VanityManager.kVanityManager_SwitchMode_VanityCloset, VanityManager.kVanityManager_SwitchMode_Off).AddComponent<VanityCloset>();
            closet.ExitTeleport = areaExit;
            closet.VanityCameraBox = Child(closet.gameObject, "VanityCameraBox", start);
            closet.VanityCameraBox.AddComponent<CameraBoxSimpleFixed>();
            closet.UI3DRootGO = Child(closet.gameObject, "UI3DRoot", start);
            closet.PlayerCamera = Child(closet.gameObject, "PlayerCamera", start).AddComponent<Camera>();
            closet.StatueRotate = Child(closet.gameObject, "StatueRotate", closet.transform.position).transform;
            closet.Statues = new GameObject[VanityCloset.kNumStatues];
            for (int i = 0; i < closet.Statues.Length; i++)
            {
                closet.Statues[i] = Child(closet.StatueRotate.gameObject, "Statue" + (i + 1),
                    closet.transform.position + Quaternion.Euler(0.0f, 120.0f * i, 0.0f) * new Vector3(0.0f, 0.0f, -2.0f));
            }

            ScrollViewer encyclopedia = Area(levelRoot, "Encyclopedia", start + new Vector3(8.0f, 0.0f, -6.0f), Square(6.0f),
                VanityManager.kVanityManager_SwitchMode_Encyclopedia, VanityManager.kVanityManager_SwitchMode_Off).AddComponent<ScrollViewer>();
            encyclopedia.ExitTeleport = areaExit;

            PetsRoom petsRoom = Area(levelRoot, "PetsRoom", start + new Vector3(-10.0f, 0.0f, 10.0f), Square(12.0f),
                PetsRoom.kPlayerEnterPetsRoomEvent, PetsRoom.kPlayerExitPetsRoomEvent).AddComponent<PetsRoom>();
            petsRoom.GemFeederTexts = new string[] { "Bring a pet to me and I will feed it the gems you found." };
            Area(petsRoom.gameObject, "GemFeeder", start + new Vector3(-10.0f, 0.0f, 14.0f), Square(4.0f),
                VanityManager.kVanityManager_SwitchMode_GemFeeder, VanityManager.kVanityManager_SwitchMode_Off);
            string[] pets = { "eagle_red", "eagle_green", "eagle_yellow" };
            for (int i = 0; i < pets.Length; i++)
            {
                GameObject stand = Child(petsRoom.gameObject, "PetStand_" + pets[i], start + new Vector3(4.0f * i - 14.0f, 0.0f, 6.0f));
                GameObject model = (GameObject)Object.Instantiate(Resources.Load(PetData.GetPetData(pets[i]).mClosetAssetPath), stand.transform);
                GameObject talk = Child(stand, "Talk", stand.transform.position + new Vector3(0.0f, 1.0f, 0.0f));
                talk.layer = LayerMask.NameToLayer("Selectable");
                talk.AddComponent<BoxCollider>().size = new Vector3(2.0f, 2.0f, 2.0f);
                NPCPet npc = talk.AddComponent<NPCPet>();
                npc.Controller = model.GetComponent<PetInPetRoom>();
                npc.PetID = pets[i];
                npc.TriggerRadius = 5.0f;
                npc.EnableSpeechIconEvent = PetsRoom.kPlayerEnterPetsRoomEvent;
                npc.DisableSpeechIconEvent = PetsRoom.kPlayerExitPetsRoomEvent;
                npc.SpeechIconSprite = Child(talk, "SpeechIcon", talk.transform.position).AddComponent<UISprite>();
                npc.UnownedTextData.Texts = new string[] { "Take me with you, hero!" };
                npc.OwnedTextData.Texts = new string[] { "Ready when you are." };
            }

            VanityManager manager = Child(levelRoot, "VanityManager", start).AddComponent<VanityManager>();
            manager.VanityCloset = closet;
            manager.Encyclopedia = encyclopedia;
            manager.ExitTeleporter = exitPad;
            manager.PetsRoom = petsRoom;
        }

        static GameObject Child(GameObject parent, string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent != null ? parent.transform : null;
            go.transform.position = position;
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            return Child(parent, name, parent.transform.position);
        }

        static Vector3 Square(float size)
        {
            return new Vector3(size, kAreaHeight, size);
        }

        // A trigger area the hero walks into: entering raises onEnter; leaving raises onExit or, without one, the area
        // raises its event once (the hero's two colliders would raise it twice).
        public static GameObject Area(GameObject parent, string name, Vector3 centre, Vector3 size, string onEnter, string onExit)
        {
            GameObject go = Child(parent, name, centre);
            go.layer = LayerMask.NameToLayer("TriggerSwitch");
            BoxCollider area = go.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = size;
            TriggerSwitch trigger = go.AddComponent<TriggerSwitch>();
            trigger.mEventOnEnter = onEnter;
            trigger.mEventOnExit = onExit;
            trigger.TriggerOnExit = onExit != null;
            trigger.mTriggerOnlyOnce = onExit == null;
            trigger.mTriggerLayerMask = LayerMask.GetMask("PlayerCharacter");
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

        // A level's floor and its camera box; the scene's geometry and enemies are not built.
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

        }
    }
}
