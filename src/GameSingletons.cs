/*
 * Holds the game-wide managers and runs level switching for a Unity game through one lazily
 * created instance. The class is not a MonoBehaviour, so its Awake, Start and Update run only when
 * other code calls them. The constructor parses the game data files. Awake builds a persistent
 * root object with networking, event and loading-screen components. Start registers the camera
 * events and starts the managers. A switch goes from SwitchLevel through a two-second fade, stops
 * networking, saves player data and loads the scene, after which Update counts frames before
 * re-enabling networking, loading sound banks and resuming manager updates.
 */
using UnityEngine;
using System.Collections.Generic;
using LogicSystem;

public class GameSingletons : IEventListener
{
	/// <summary>
	/// Event names registered for in Start; OnEvent compares incoming event strings against them to
	/// choose a camera smoothing call.
	/// </summary>
	public const string kEventCameraIncreaseSmoothing = "Event_Camera_Increase_Smoothing";
    public const string kEventCameraIncreaseSmoothingLess = "Event_Camera_Increase_Smoothing_Less";

    /// <summary>
    /// The start screen and vanity closet IDs are compared directly with
    /// Application.loadedLevelName, so they must match their scene names; the map screen ID is only
    /// matched against requested level IDs and opens a window instead of loading a scene.
    /// </summary>
    public const string kStartScreenLevelID = "StartScreen";
    public const string kVanityClosetLevelID = "VanityCloset";
    public const string kTabletLibraryLevelID = "TabletLibrary";
    public const string kMapScreenLevelID = "MapScreen";

    public const int kMaxNumPlayersInWorld = 4;

    private ToyManager mToyManager;
    private UIManager mUIManager;
    private PlayerManager mPlayerManager;
    private PlayerEntitlement mPlayerEntitlement;
    private GameMessagesManager mGameMessagesManager;
    private OpenIABStore mOpenIABStore;
    private Analytics mAnalytics;

    /// <summary>
    /// Scene-level parents for spawned enemies, pickups and sound banks, created lazily by their
    /// getters; they are not marked DontDestroyOnLoad, so Unity destroys them with the scene.
    /// </summary>
    private GameObject sEnemyRootGO;
    private GameObject sPickupRootGO;
    private GameObject sSoundBankRootGO;

    /// <summary>
    /// Created once in Awake; the show and hide methods check mLoadingScreenWindow and do nothing
    /// before Awake, while IsLoadingScreenWindowOpen dereferences this object directly.
    /// </summary>
    private GameObject mLoadingScreenGO = null;
    private LoadingScreenWindow mLoadingScreenWindow = null;

    /// <summary>
    /// Updated in LoadLevel only after the outgoing level's sound banks are unloaded, so until then
    /// it still names the level being left.
    /// </summary>
    private string mLevelID = kStartScreenLevelID; // indicate current level ID
    private Level mLevel = null; // Level data

    private LevelDungeon mLevelDungeon = null; // Level data

    /// <summary>
    /// Request flags consumed by Update: a restart runs on the next Update, and a load request
    /// blocks all per-frame work until Start clears it.
    /// </summary>
    private bool mExitLevelRequested = false;
    private bool mRestartLevelRequested = false;
    private bool mLoadLevelRequested = false;
    /// <summary>
    /// Start sets this to 0, and Update then steps it 0 to 1, 1 to 2 and 2 to 3 on three frames,
    /// calling LoadLevelFinished on the last step; at 3 it loads sound banks and moves to 4, and
    /// from 3 upward the managers update every frame. From -1 with no load pending it jumps
    /// straight to 3, skipping LoadLevelFinished.
    /// </summary>
    private int mLoadLevelFinished = -1; // set this to 1 to trigger loadleveldone() using the next 2 updates
                                          // and also -1 to disable setting can take input back to player
    private bool mIsInMapScreen = false;
    private int mLevelPrefix = 0; // mark the serialize data for each level to prevent racing condition with the server

    /// <summary>
    /// Replaced by a fresh object on each StartSwitchLevel; it carries the target level and start
    /// pose across the scene load and is read back by the start-position getters and
    /// LoadLevelFinished.
    /// </summary>
    private LevelSwitchSaveData mLevelSwitchSaveData = new LevelSwitchSaveData();

	private string mTeleportScript = null;

    /// <summary>
    /// Player pose and scene name remembered by InternalSwitchLevel, so a later switch with an
    /// empty level ID returns to that scene and spot.
    /// </summary>
    private Vector3 mPrevScenePosition = Vector3.zero;
    private Quaternion mPrevSceneRotation = Quaternion.identity;
    private string mPrevLevelID = string.Empty;

	// multiplayer
	private bool mbIsMultiplayer = false; // True if this is a multiplayer session for this instance

    /// <summary>
    /// Maps a scene build index to a walkable NavMesh area bitmask; LevelStart refills it for every
    /// scene index so the indexer lookups in the walkable-mask methods find a key.
    /// </summary>
    private Dictionary<int, int> mLevelWalkableMaskMap = new Dictionary<int, int>();

    private bool mDemoMode = false;

    private NetworkView mNetworkView;
    private ClientServer mClientServer;
    private EventManager mEventManager;

    /// <summary>
    /// Set once by CreateSingleton; GetInstance returns null until then.
    /// </summary>
    private static GameSingletons sInstance = null;
    /// <summary>
    /// Static, so the persistent root object is built only once even if Awake is called again.
    /// </summary>
    private static GameObject sGameSingletonsGO = null;

    /// <summary>
    /// Private, so instances come only from CreateSingleton. It caps the frame rate, constructs the
    /// managers, sets up payments and parses the data files; most manager initialization comes
    /// later, in Awake and Start.
    /// </summary>
    private GameSingletons()
    {
        Application.targetFrameRate = 30;

        mToyManager = new ToyManager();
        mUIManager = new UIManager();
        mPlayerManager = new PlayerManager();
        mPlayerEntitlement = new PlayerEntitlement();
        mGameMessagesManager = new GameMessagesManager();
        mAnalytics = new Analytics();

        // The in-app store and its event-manager object are created only on real hardware;
        // otherwise mOpenIABStore stays null, and Update guards its call with the same check.
        if (DalnoviaControllerAPI.runningWithRealHardware())
        {
            mOpenIABStore = new OpenIABStore();
            GameObject eventManager = new GameObject();
            eventManager.name = "_OpenIABEventManagerGO";
            eventManager.AddComponent<OpenIABEventManager>();
            mOpenIABStore.Initialize();
        }

        string pk = "YOUR_STRIPE_PUBLISHABLE_KEY";
        StripeAPI.Init(pk, "merchant.example.app", "https://payments.example/mobile/stripe_charge.php");

        //----------------------------

        DataFileParser globalParser = new DataFileParser();
        globalParser.parseTextFile("GameData/global.data.txt");
        globalParser.parseTextFile("GameData/sound.bank.data.txt");
        globalParser.parseTextFile("GameData/item.vanity.info.txt");
        globalParser.parseTextFile("GameData/pickup.data.txt");
        globalParser.parseTextFile("GameData/buffs.data.txt");

		globalParser.parseTextFile("GameData/hanumanattackinfo.txt");
		globalParser.parseTextFile("GameData/hanumanlevelupdata.txt");
		globalParser.parseTextFile("GameData/hanuman.vanityinfo.txt");
		globalParser.parseTextFile("GameData/ramaattackinfo.txt");
		globalParser.parseTextFile("GameData/ramalevelupdata.txt");
		globalParser.parseTextFile("GameData/rama.vanityinfo.txt");
		globalParser.parseTextFile("GameData/jatayuattackinfo.txt");
		globalParser.parseTextFile("GameData/jatayulevelupdata.txt");
		globalParser.parseTextFile("GameData/jatayu.vanityinfo.txt");
		globalParser.parseTextFile("GameData/mahiravana_attackinfo.txt");
		globalParser.parseTextFile("GameData/mahiravanalevelupdata.txt");
		globalParser.parseTextFile("GameData/mahiravana.vanityinfo.txt");
		globalParser.parseTextFile("GameData/sugrivaattackinfo.txt");
		globalParser.parseTextFile("GameData/sugrivalevelupdata.txt");
		globalParser.parseTextFile("GameData/sugriva.vanityinfo.txt");
		globalParser.parseTextFile("GameData/sitaattackinfo.txt");
		globalParser.parseTextFile("GameData/sitalevelupdata.txt");
		globalParser.parseTextFile("GameData/sita.vanityinfo.txt");

		globalParser.parseTextFile("GameData/enemyattackinfo.txt");

        globalParser.parseTextFile("GameData/consumablesdata.txt");

		globalParser.parseTextFile("GameData/characterdata.txt");
        globalParser.parseTextFile("GameData/stat.attributes.txt");
        globalParser.parseTextFile("Gamedata/level.data.txt");
        globalParser.parseTextFile("Gamedata/star.info.txt");
        globalParser.parseTextFile("Gamedata/music.info.txt");
		globalParser.parseTextFile("Gamedata/encyclopedia.data.txt");
		
		globalParser.parseTextFile("GameData/Pets/pet.attack.info.txt");
        globalParser.parseTextFile("GameData/Pets/pet.eagle.red.data.txt");
        globalParser.parseTextFile("GameData/Pets/pet.eagle.green.data.txt");
        globalParser.parseTextFile("GameData/Pets/pet.eagle.yellow.data.txt");

        globalParser.parseTextFile("GameData/dungeon.data.txt");

		globalParser.parseTextFile("GameData/game.messages.data.txt");

        globalParser.parseTextFile("GameData/debug.data.txt");

        globalParser.parseTextFile("GameData/slot.machine.info.txt");

        globalParser.parseTextFile("GameData/LogicCore/agni.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/agni_sugriva.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/asura_mid_boss.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/basic_asura_flying.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/basic_asura_walker_melee.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/basic_asura_walker_sword.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/basic_asura_flier.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/basicmeleeenemy.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/basicmeleeenemy_2.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/bharatha.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/buffalo_asura.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_basic_bow.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_basic_bow_short_range.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_bow_purple_spawner.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_basic_bow_npc.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_basic_sword.logicinfo.txt");     
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_special_bow.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_special_sword.logicinfo.txt");
   
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_conjuror.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_lava_monster_big.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_lava_monster_claw_attacker.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_sentinel.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_dungeon_guard_horde.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/fire_jet_eye.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_jet_head.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fire_jet_head_constant.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/floating_mace.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/heavy_asura_melee.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/mahiravana_snake_turret.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/manthara_npc.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/palace_gaurd_sword_npc.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/palace_guard_spear_npc.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/palace_2_guard_spear_npc.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/palace_gate_npc.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/palace_smashable_wall.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/pet_basicmeleeenemy.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/pet_eagle_green.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/pet_eagle_red.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/pet_eagle_yellow.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/pet_falcon.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/smashable.jar.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/smashablegate.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/smashable.stalagmite.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/smashable.lavarock.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/special_asura_flier.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/tree_slug.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/tree_slug_gen_2.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/tree_slug_gen_3.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/tree_slug_core.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/tree_sage_blue.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/sage_asura.logicinfo.txt");

        globalParser.parseTextFile("GameData/LogicCore/vanity_closet_palace_guard_npc.logicinfo.txt");
        globalParser.parseTextFile("GameData/LogicCore/fourarms_asura.logicinfo.txt");

        // Checks toy types 1 through 10 for duplicate attack save IDs, skipping save ID 0, so any
        // number of attacks may share 0. Two attacks on one toy that both have save ID 5 fail the
        // assert, and Dictionary.Add then throws ArgumentException if the assert does not stop
        // execution.
        for (int i = 1; i < 11; i++)
        {
            List<AttackInfo> attackInfoList = AttackInfo.GetAllAttackInfoForToyType((ToyManager.eToy)i);
            if (attackInfoList == null)
            {
                continue; // return file not find error from all attack info, this should not happen, but we don't want to crash at startup    
            }

            // Used only as a set of IDs already seen; each key is stored as its own value.
            Dictionary<int, int> saveIDMap = new Dictionary<int, int>();
            foreach (AttackInfo info in attackInfoList)
            {
                if (info.mSaveID == 0)
                {
                    continue;
                }
                Utils.Assert(saveIDMap.ContainsKey(info.mSaveID) == false, "Cannot have same save id for toy: " + (ToyManager.eToy)i + " : " + info.mSaveID + "\n");
                saveIDMap.Add(info.mSaveID, info.mSaveID);
            }
        }
    }

	public void ShowLoadingScreenWindow()
	{
		// Opens only when the window exists and is hidden, so repeated calls don't reopen it; the
		// object is activated before Open is called.
		if (mLoadingScreenWindow != null && mLoadingScreenGO.activeInHierarchy == false)
		{
			mLoadingScreenGO.SetActive(true);
			mLoadingScreenWindow.Open();
		}
	}

	public void HideLoadingScreenWindow()
	{
		// Closes only when the window exists and is showing, deactivating the object before
		// calling Close.
		if (mLoadingScreenWindow != null && mLoadingScreenGO.activeInHierarchy == true)
		{
			mLoadingScreenGO.SetActive(false);
			mLoadingScreenWindow.Close();
		}
	}

	public bool IsLoadingScreenWindowOpen()
	{
		// Requires Awake to have created mLoadingScreenGO first.
		return mLoadingScreenGO.activeInHierarchy;
	}

	public static void CreateSingleton()
	{
		// Create the single instance
		if (sInstance == null)
		{
			// Repeat calls keep the first instance, so the constructor's data parsing runs once.
			sInstance = new GameSingletons();
		}
	}

    // Interface: IEventListener
	public void OnEvent(string eventString, string userData)
    {
		// Exact string match against the two registered event names; any other event is ignored,
		// and userData is not read.
		if (eventString == kEventCameraIncreaseSmoothing)
		{
			PlayerController.IncreaseSmoothCameraForTransition();
		}
        else if (eventString == kEventCameraIncreaseSmoothingLess)
        {
            PlayerController.IncreaseSmoothCameraForTransitionLess();
        }
    }

	/// <summary>
	/// Because the check is on a static root, the body runs once; later calls add no components and
	/// create no second loading screen.
	/// </summary>
	public void Awake()
	{
		// create the root game object if not already created
		if (sGameSingletonsGO == null)
		{
			sGameSingletonsGO = new GameObject();
			sGameSingletonsGO.name = "_GameSingletons";

			// and make it do not destroy on load
			Object.DontDestroyOnLoad(sGameSingletonsGO);

			GUAnalytics analytics = sGameSingletonsGO.AddComponent<GUAnalytics>();
			mAnalytics.Initialize();

			// network view
			if (mNetworkView == null)
			{
				// Components live on the persistent root so they survive scene loads with it; with
				// state synchronization off, this view sends no automatic state updates.
				mNetworkView = sGameSingletonsGO.AddComponent<NetworkView>();
				mNetworkView.stateSynchronization = NetworkStateSynchronization.Off;
			}
			mClientServer = sGameSingletonsGO.AddComponent<ClientServer>();
            mEventManager = sGameSingletonsGO.AddComponent<EventManager>();

			mClientServer.DebugLog("Networkview: " + mNetworkView.viewID + "\n");

            mToyManager.Initialize();
            mPlayerEntitlement.Initialize();

            DebugData.GiveDefaultStuffForGame();

			// create loading screen
			if (mLoadingScreenGO == null)
			{
				// The loading screen prefab is instantiated once, parented under the persistent
				// root, marked DontDestroyOnLoad and deactivated; since the object starts
				// inactive, Unity would not call Start on it, so Start is called directly below.
				GameObject uiRootNew = Resources.Load("Prefabs/UI/UI Root LoadingScreenWindow (2D)") as GameObject;
				mLoadingScreenGO = Object.Instantiate(uiRootNew) as GameObject;
				mLoadingScreenGO.name = "_UI Root LoadingScreenWindow (2D)";
				mLoadingScreenGO.transform.parent = sGameSingletonsGO.transform;
				mLoadingScreenGO.transform.localPosition = Vector3.zero;
				Object.DontDestroyOnLoad(mLoadingScreenGO);
				mLoadingScreenGO.SetActive(false);

				GameObject loadingScreenGO = Utils.findChildRecurse(mLoadingScreenGO, "LoadingScreenWindow");
				mLoadingScreenWindow = loadingScreenGO.GetComponent<LoadingScreenWindow>();
				mLoadingScreenWindow.Start();
			}
		}
	}

	public static GameSingletons GetInstance()
	{
		return sInstance;
	}

	public NetworkView GetNetworkView()
	{
		return mNetworkView;
	}

	public ClientServer GetClientServer()
	{
		return mClientServer;
	}

	public GameObject GetEnemyRootGO()
	{
		// Unity's overloaded == also treats a destroyed object as null, so after a scene load
		// destroys the root, a new one is created here; the pickup and sound bank getters work the
		// same way.
		if (sEnemyRootGO == null)
		{
			sEnemyRootGO = new GameObject();
			sEnemyRootGO.name = "z_EnemyRoot";
		}
		return sEnemyRootGO;
	}

	public GameObject GetPickupRootGO()
	{
		if (sPickupRootGO == null)
		{
			sPickupRootGO = new GameObject();
			sPickupRootGO.name = "z_PickupRoot";
		}
		return sPickupRootGO;
	}

    public GameObject GetSoundBankRootGO()
    {
        if (sSoundBankRootGO == null)
        {
            sSoundBankRootGO = new GameObject();
            sSoundBankRootGO.name = "z_SoundBankRoot";
        }
        return sSoundBankRootGO;
    }

    public ToyManager GetToyManager()
    {
        return mToyManager;
    }

    public UIManager GetUIManager()
    {
        return mUIManager;
    }

    /// <summary>
    /// Returns null when not running on real hardware, since the store is created only there.
    /// </summary>
    public OpenIABStore GetIAPStore()
    {
        return mOpenIABStore;
    }

    public PlayerManager GetPlayerManager()
    {
        return mPlayerManager;
    }

    public PlayerEntitlement GetPlayerEntitlement()
    {
        return mPlayerEntitlement;
    }

    public GameMessagesManager GetGameMessagesManager()
    {
        return mGameMessagesManager;
    }

	// Level
	public string GetCurrentLevelID()
	{
		return mLevelID;
	}

    public Level GetCurrentLevel()
    {
        // Cached after the first lookup; LoadLevel clears the cache so the next call finds the new
        // scene's _LevelRoot.
        if (mLevel == null)
        {
            GameObject levelRootGO = GameObject.Find("_LevelRoot");

            Utils.Assert(levelRootGO != null, "Can't find _LevelRoot game object");

            mLevel = levelRootGO.GetComponent<Level>();
        }

        Utils.Assert(mLevel != null);
        return mLevel;
    }

	public LevelDungeon GetLevelDungeon()
	{
		if (mLevelDungeon == null)
		{
            // Found through GameManager's level root rather than by name; the cached component is
            // looked up again only when it is null or destroyed, since Unity's == treats destroyed
            // objects as null.
            GameObject levelRootGO = GameManager.GetInstance().GetLevelRootGO();

			mLevelDungeon = levelRootGO.GetComponent<LevelDungeon>();
		}
		
		Utils.Assert(mLevelDungeon != null);
		return mLevelDungeon;
	}

	/// <summary>
	/// These values come from the last switch's save data; before any switch they are the default
	/// field values of a new LevelSwitchSaveData.
	/// </summary>
	public string GetStartPositionName()
	{
		return mLevelSwitchSaveData.startPosName;
	}
	public Vector3 GetStartPosition()
	{
		return mLevelSwitchSaveData.startPos;
	}
	public Quaternion GetStartRotation()
	{
		return mLevelSwitchSaveData.startRot;
	}

	// multiplayer
	public void EnableMultiplayer()
	{
		mbIsMultiplayer = true;
	}

	public bool IsMultiplayer()
	{
		return mbIsMultiplayer;
	}

	private void GoToMapScreen()
	{
        // Repeat calls do nothing until ExitMapScreen clears the flag; analytics are sent before
        // the flag is set.
        if (mIsInMapScreen == false)
        {
            AnalyticsSendGoToMapScreen();
            mIsInMapScreen = true;
            UIManager.GetInstance().GetMessageWindow().ClearMessages();

            // turn off player so it is easy for clients to switch back to me when back from map screen
            if (PlayerManager.GetInstance().GetLocalPlayerBase() != null)
            {
                PlayerManager.GetInstance().SwitchPlayer(PlayerManager.GetInstance().GetLocalNetworkGUID(), ToyManager.eToy.None);
            }

            UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
            // The map window is given UIManager.CloseWindow as its callback.
            UIManager.GetInstance().ShowMapScreenWindow(UIManager.GetInstance().CloseWindow);
        }
	}

    private void AnalyticsSendGoToMapScreen()
    {
        // Sends toy usage, then a GoToMapScreen hit tagged with the current toy and ten times its
        // play time, truncated by the int cast: a time of 12.34 is sent as ToyName:123. Both toy
        // and level timers are then reset, so each map-screen visit reports only the time since
        // the last reset.
        ToyManager.GetInstance().AnalyticsSendToyUsage();

        ToyManager.eToy toy = ToyManager.GetInstance().GetCurrentToyType();
        int value = (int)(ToyManager.GetInstance().GetToyTimeInGame() * 10);
        Analytics.GetInstance().SendHitEvent("GoToMapScreen", toy.ToString() + ":" + value.ToString());
        ToyManager.GetInstance().ResetToyTimeInGame();

        GetCurrentLevel().ResetTimeInLevel();
    }

    public void ExitMapScreen()
    {
        if (mIsInMapScreen)
        {
            mIsInMapScreen = false;
        }
    }

    public bool IsMapScreen()
    {
        return mIsInMapScreen;
    }

    public bool IsVanityCloset()
    {
        // Checks the loaded scene name, not mLevelID, so it is true whenever the vanity closet
        // scene is loaded.
        return (Application.loadedLevelName == kVanityClosetLevelID);
    }

	/// <summary>
	/// Registers for the camera events, starts the managers and runs LevelStart, which also resets
	/// every walkable mask to area 0 alone.
	/// </summary>
	public void Start()
	{
        EventManager.GetInstance().AddListener(kEventCameraIncreaseSmoothing, this);
        EventManager.GetInstance().AddListener(kEventCameraIncreaseSmoothingLess, this);

        mPlayerManager.Start();
		mUIManager.Start();
        mToyManager.Start();

        LevelStart();

        // setup scenario variance information
        int varianceInputSeed = (int) System.DateTime.Now.Ticks;  // just want a number, integer overflow ok
        // The cast keeps only the low 32 bits of the tick count, so the seed can be negative.
        LevelScenarioVariance.SetVarianceInputRandomSeed(varianceInputSeed);

        // pick a random scenario, unless a cheat is telling us what to do
        if( mLoadLevelRequested )
        {
            // After a LoadLevel, clearing the request and starting the post-load counter at 0 lets
            // Update resume; the variance difficulty comes from the player's current difficulty.
            mLoadLevelRequested = false;
            mLoadLevelFinished = 0;

            LevelScenarioVariance.SetVarianceInputDifficulty(PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty());        
        }
        else if( DalnoviaControllerAPI.runningWithRealHardware() == false )
        {
            // Debug cheats choose the level variance only when no load is pending and the
            // real-hardware check fails.
            DebugCheats.SetupLevelVariance();        
        }
	}

	public void Update()
	{
        // A restart requested by RestartLevel runs at the start of the next Update, and that frame
        // does no other work.
        if (mRestartLevelRequested)
        {
            mRestartLevelRequested = false;
            InternalRestartLevel();
            return;
        }

		// While a load is pending, nothing below runs, including the manager updates; only Start
		// clears this flag.
		if (mLoadLevelRequested)
		{
            // load level is pending now, player should be frozen, let's not process any other things
            // Unity's problem: Unity sends rotation of each player with different time, I don't know how to disable that so we can't just
            // block sending network update via Update() function, we have to block through the below Network.SetSendingEnabled() functions.
        }
        else if (mLoadLevelFinished == 0 || mLoadLevelFinished == 1)
        {
            // after load level finished, we update the entire level once to get ready for obj creation and such
            mLoadLevelFinished++;
        }
        else if (mLoadLevelFinished == 2)
        {
            // do it again, loadlevelfinished, so the messages queued up that are loadlevel finished are resolved like scene support
            mLoadLevelFinished++;
            // Runs once, on the third Update after Start resets the counter to 0.
            LoadLevelFinished();
        }
        else if (mLoadLevelFinished == -1)
        {
            // level load not from loading a level
            mLoadLevelFinished = 3;
        }
        else
        {
            // this can take a while so do it after level load finished set to 3
            if (mLoadLevelFinished == 3)
            {
                // Moving to 4 first makes this block run once; the manager updates below run on
                // this frame and every later one.
                mLoadLevelFinished++;
			
			    mLoadingScreenWindow.ShowCloseButton();

                // load sound banks for level
                SoundBankData.LoadSoundBank("global");

                // load this first since it is needed for ui sounds
                SoundBankData.LoadSoundBank("ui");

                // now load the level sounds
                List<string> soundBankList = LevelData.GetSoundBanks(GetCurrentLevelID());
                // A level with no sound bank list gets only the global and ui banks.
                if (soundBankList != null)
                {
                    foreach (string soundBankName in soundBankList)
                    {
                        SoundBankData.LoadSoundBank(soundBankName);
                    }
                }

                // Reload the messages for this level
                mGameMessagesManager.Initialize(GetCurrentLevelID());

                // Music fades in over one second only if a BackgroundMusic instance exists.
                if (BackgroundMusic.GetInstance() != null)
				    BackgroundMusic.GetInstance().fadein(1.0f);

                // Snap the camera in place for now, after a quick update on all objects so they are in place
                PlayerController.SnapCameraImmediate();

                }

            mPlayerManager.Update();
            mPlayerEntitlement.Update();
            mToyManager.Update();
            mUIManager.Update();
            // Same hardware check as the constructor, the only place the store is created.
            if (DalnoviaControllerAPI.runningWithRealHardware())
            {
                mOpenIABStore.Update();
            }

            if (mLoadingScreenWindow != null)
            {
                mLoadingScreenWindow.Update();
            }
        }
	}

    public void RestartLevel()
    {
        // Only sets a flag, so the restart happens on the next Update rather than inside the
        // caller's frame.
        mRestartLevelRequested = true;
    }

    private void InternalRestartLevel()
    {
        // The loaded scene name is mapped back to a game level ID, and the player restarts at the
        // current level's StartPosition object; with waitForServerResponse false, a client
        // proceeds after the fade without waiting.
        string unityLevelID = Application.loadedLevelName;
        string gameLevelID = LevelData.DebugGetLevelIDBySceneName(unityLevelID);
        SwitchLevel(gameLevelID, GetCurrentLevel().StartPosition.name, false);
    }

    public void SwitchLevel(string levelID, string startPosName = null, bool waitForServerResponse = false)
    {
        // The fade-out ends in OnScreenFadeOutCompleted with no extra user callback.
        InternalSwitchLevel(levelID, startPosName, waitForServerResponse, OnScreenFadeOutCompleted, null);
    }

    public void SwitchLevelCallbackAfterFadeOut(string levelID, string startPosName, bool waitForServerResponse, ScreenFade.OnScreenFadeOutCompleted callback, object userData = null)
    {
        MapScreenFadeOutCallbackData callbackData = new MapScreenFadeOutCallbackData();
        // Delegates compare equal when they share method and target, so passing
        // OnScreenFadeOutCompleted itself leaves the wrapped callback null instead of that handler
        // calling itself again from its own userData.
        if (callback != OnScreenFadeOutCompleted) // don't keep calling recursively
        {
            callbackData.callback = callback;
            callbackData.userData = userData;
        }
        // The caller's callback travels boxed in userData and runs at the start of
        // OnScreenFadeOutCompleted, or of OnMapScreenScreenFadeOutCompleted when the target is the
        // map screen.
        InternalSwitchLevel(levelID, startPosName, waitForServerResponse, OnScreenFadeOutCompleted, callbackData);
    }

    private void InternalSwitchLevel(string levelID, string startPosName, bool waitForServerResponse, ScreenFade.OnScreenFadeOutCompleted callback, object userData)
    {
        GameManager.GetInstance().PauseGame(false);

        // The special ID restart_level becomes a deferred restart after the pause call, skipping
        // the fade and the shutdown steps below.
        if (levelID == "restart_level")
        {
            RestartLevel();
            return;
        }

        // Buttons, music, input, toy UI and HUD are shut off before the fade; buttons come back on
        // in LoadLevelFinished or OnMapScreenScreenFadeOutCompleted.
        ButtonScript.ToggleButtons(false);

	    if (BackgroundMusic.GetInstance() != null)
		    BackgroundMusic.GetInstance().fadeout(2.0f);

	    GameManager.GetInstance().GetGameInput().EnableInput(false);
	    ToyManager.GetInstance().EnableUI(false);
	    UIManager.GetInstance().GetHUDWindow().EnableHUD(false);

        // Send to server that we are switching now
        if (Network.peerType == NetworkPeerType.Client)
        {
            // Clients notify the server before the fade starts, sending the requested ID, which
            // may be empty or the map screen ID.
            GetClientServer().ClientChangeLevel(levelID);
        }

        if (levelID == kMapScreenLevelID)
        {
            // The map screen is a window, not a scene: the fade-out ends in
            // OnMapScreenScreenFadeOutCompleted, the callback parameter is not used, and no scene
            // is loaded.
            GetUIManager().ScreenFadeOut(2.0f, Color.black, Color.black, OnMapScreenScreenFadeOutCompleted, userData);
        }
        else
        {
            Vector3 startPos = Vector3.zero;
            Quaternion startRot = Quaternion.identity;

            // An empty ID returns to the saved scene and pose, read before being overwritten
            // below: going from scene A to B saves A, and a later empty-ID switch from B returns
            // to A while saving B in its place.
            if (string.IsNullOrEmpty(levelID))
            {
                // no level id, assume level pass controller, get from saved level data
                levelID = mPrevLevelID;
                startPos = mPrevScenePosition;
                startRot = mPrevSceneRotation;
            }
            // Stores the scene name rather than a game level ID, and that name is later passed on
            // as the level ID.
            mPrevLevelID = Application.loadedLevelName;

            // Without a local player, the previously saved position and rotation are kept.
            if (PlayerManager.GetInstance().GetLocalPlayerBase() != null)
            {
                mPrevScenePosition = PlayerManager.GetInstance().GetLocalPlayerBase().GetPosition();
                mPrevSceneRotation = PlayerManager.GetInstance().GetLocalPlayerBase().GetRotation();
            }

            // For a named level, startPos and startRot stay at zero and identity.
            StartSwitchLevel(levelID, startPosName, startPos, startRot, waitForServerResponse, callback, userData);
        }
    }

    /// <summary>
    /// Both fade-out handlers cast any non-null userData straight to this struct, so userData of
    /// any other type makes the unboxing cast throw InvalidCastException.
    /// </summary>
    struct MapScreenFadeOutCallbackData
    {
        public ScreenFade.OnScreenFadeOutCompleted callback;
        public object userData;
    }

    /// <summary>
    /// Re-enables buttons, runs the caller's callback, enters the map screen and fades back in over
    /// two seconds.
    /// </summary>
    private void OnMapScreenScreenFadeOutCompleted(object userData)
    {
        ButtonScript.ToggleButtons(true);

        if (userData != null)
        {
            MapScreenFadeOutCallbackData callbackData = (MapScreenFadeOutCallbackData)userData;
            if (callbackData.callback != null)
            {
                callbackData.callback(callbackData.userData);
            }
        }

        GoToMapScreen();
        GetUIManager().ScreenFadeIn(2.0f, Color.black, Color.black, null, null);
    }

    /// <summary>
    /// Stops sending on group 0 and pauses the incoming message queue during a switch, and restores
    /// both in LoadLevelFinished; while the queue is paused, incoming network messages wait until
    /// it runs again.
    /// </summary>
    private void EnableNetwork(bool toggle)
    {
        if (toggle)
        {
            Network.SetSendingEnabled(0, true);
            Network.isMessageQueueRunning = true;
        }
        else
        {
            Network.SetSendingEnabled(0, false);
            Network.isMessageQueueRunning = false;
        }
    }

	private void LoadLevel(string levelID)
	{
        // unload the level sound banks
        UnloadSoundBanks(mLevelID);

        // OK, get going to the levelID scene and then load level done handled via scene script calling GameSingletons
        GetCurrentLevel().LoadLevel(levelID);

		// mLevelID changes only after UnloadSoundBanks and Level.LoadLevel have used the old
		// values; clearing mLevel makes the next GetCurrentLevel look up the new scene's root.
		mLevelID = levelID;
        mLevel = null;

		// The load request freezes Update until Start runs; the -1 here is replaced by 0 when
		// Start finds the request.
		mLoadLevelRequested = true;
		mLoadLevelFinished = -1;
	}

    private void UnloadSoundBanks(string levelID)
    {
        // unload previous sound banks
        List<string> soundBankList = LevelData.GetSoundBanks(levelID);
        // A level with no sound bank list has nothing to unload.
        if(soundBankList != null)
        {
            foreach( string soundBank in soundBankList)
            {
                SoundBankData.UnloadSoundBank(soundBank);
            }
        }

    }

	private void LevelStart()
	{
        CameraBox.LevelStart();

		BackgroundMusic backgroundMusic = BackgroundMusic.GetInstance();
		if (backgroundMusic != null)
			BackgroundMusic.GetInstance().playLevelMusic();

        // Tally dropped objects
        PlayerEntitlement.GetPlayerEntitlement().AddTallyCount("tally_counter_start");

        // Rebuilds the map for every scene build index from 0 to levelCount - 1, each set to 1 <<
        // 0 = 1, so only NavMesh area 0 is walkable after each Start; clearing first keeps
        // Dictionary.Add in InitWalkableMask from throwing on existing keys.
        mLevelWalkableMaskMap.Clear();

        if (mLevelWalkableMaskMap.Count == 0)
        {
            // currently none of the levels have walkable area masks
            for (int i = 0; i <= Application.levelCount - 1; i++)
            {
                InitWalkableMask(i, 0);
            }
        }
	}

	private void StartSwitchLevel(string levelID, string startPosName, Vector3 startPos, Quaternion startRot, bool waitForServerResponse, ScreenFade.OnScreenFadeOutCompleted callback, object userData)
	{
		// Save this data for after level loaded
		mLevelSwitchSaveData = new LevelSwitchSaveData();
        // A new object rather than a reset one, so playerSaveDatas starts as an empty list for
        // this switch.
        mLevelSwitchSaveData.levelID = levelID;
		mLevelSwitchSaveData.startPosName = startPosName;
        mLevelSwitchSaveData.startPos = startPos;
		mLevelSwitchSaveData.startRot = startRot;
		mLevelSwitchSaveData.waitForServerResponse = waitForServerResponse;	
		
		// Start screen fade out
		GetUIManager().ScreenFadeOut(2.0f, Color.black, Color.black, callback, userData);
	}

	private void OnScreenFadeOutCompleted(object userData)
    {
        // The caller's wrapped callback runs before the readiness check, even when no switch
        // happens here.
        if (userData != null)
        {
            MapScreenFadeOutCallbackData callbackData = (MapScreenFadeOutCallbackData)userData;
            if (callbackData.callback != null)
            {
                callbackData.callback(callbackData.userData);
            }
        }

		bool isReadyToSwitchLevel = false;
		// Servers and offline games switch at once; a client switches here only when it is not
		// waiting for the server, and otherwise this handler returns without switching.
		if (Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Disconnected)
		{
			isReadyToSwitchLevel = true;
		}
		else
		{
			isReadyToSwitchLevel = (mLevelSwitchSaveData.waitForServerResponse == false);
		}

        if (isReadyToSwitchLevel)
		{
			// Network traffic stops before any objects are destroyed and stays off until
			// LoadLevelFinished.
			EnableNetwork(false);
			InternalStartSwitchLevel();
		}
	}

    private void InternalStartSwitchLevel()
    {
        // Gather the players' data for later (need to do this before level is unloaded since object IDs will get recycled)
        GetPlayerManager().StartSwitchLevel(mLevelSwitchSaveData);

        // Destroyed all projectile pickup
        DestroyPickups();

        // Weapon
        Weapon.StartSwitchLevel();

        // Destroy any special scene state
        if (Application.loadedLevelName == kVanityClosetLevelID)
        {
            VanityManager.GetInstance().StartSwitchLevel();
        }
        else if (Application.loadedLevelName == kStartScreenLevelID)
        {
            StartScreen.GetInstance().StartSwitchLevel();
        }

        // The map window is told about the switch only while the map screen flag is set.
        if (IsMapScreen())
        {
            UIManager.GetInstance().GetMapScreenWindow().StartSwitchLevel();
        }

        // Clear any pending spawned events
        EventManager.GetInstance().ClearEvents();

        // Finally load the new level
        LoadLevel(mLevelSwitchSaveData.levelID);
    }

    private void DestroyPickups()
    {
        GameObject pickupRootGO = GetPickupRootGO();

        // Walks children from last to first; Object.Destroy takes effect at the end of the frame,
        // so childCount does not change during the loop.
        for (int i = (pickupRootGO.transform.childCount - 1); i >= 0; i--)
        {
            Transform pickupTF = pickupRootGO.transform.GetChild(i);
            Object.Destroy(pickupTF.gameObject);
        }
    }

    private void DestroySoundBanks()
    {
        GameObject soundBankRootGO = GetSoundBankRootGO();

        for (int i = (soundBankRootGO.transform.childCount - 1); i >= 0; i--)
        {
            Transform pickupTF = soundBankRootGO.transform.GetChild(i);
            Object.Destroy(pickupTF.gameObject);
        }
    }
    
    public string GetLevelName()
    {
        // Returns the Unity scene name, which may differ from the ID returned by
        // GetCurrentLevelID.
        return Application.loadedLevelName;
    }

    public int GetLevelPrefix()
    {
        return mLevelPrefix;
    }

	private void LoadLevelFinished()
	{
        // Undoes the switch-time shutdown of buttons and networking, in that order.
        ButtonScript.ToggleButtons(true);

		// Notify everybody again that the level is done switching
		EnableNetwork(true);

		// Only the server marks the level loaded and ready; the static
		// ClientServer.LoadLevelFinished then runs on every peer.
		if (Network.peerType == NetworkPeerType.Server)
		{
			// mark the level as loaded and ready on the server
			GetClientServer().SetLevelLoadedAndReadyOnServer(true);
		}
		ClientServer.LoadLevelFinished();

		// Tell PlayerManager to do the same
		PlayerManager.GetInstance().LoadLevelFinished(mLevelSwitchSaveData);
	}

	// Walkable mask
	private void InitWalkableMask(int level, int mask)
	{
		// Stores 1 << mask, so mask is an area index rather than a bitmask: InitWalkableMask(i, 0)
		// stores 1.
		mLevelWalkableMaskMap.Add(level, (1 << mask));
	}

	public void EnableWalkableMask(string navLayerName)
	{
        // Converts an area name to its NavMesh area index for the int overload.
        int navLayerIndex = NavMesh.GetAreaFromName(navLayerName);
        EnableWalkableMask(navLayerIndex);
	}

	public void EnableWalkableMask(int navLayerIndex)
	{
        // Keyed by the current scene's build index. The & 0x1F keeps the shift within 0 to 31:
        // enabling area 3 on a mask of 1 gives 1 | 8 = 9. QueryManager's unroutable instances are
        // cleared after each change.
        int LevelID = Application.loadedLevel;
		mLevelWalkableMaskMap[LevelID] |= (1 << (navLayerIndex & 0x1F));

        QueryManager.clearAllUnroutableInstances();
    }

	public void DisableWalkableMask(string navLayerName)
	{
		int navLayerIndex = NavMesh.GetAreaFromName(navLayerName);
        DisableWalkableMask(navLayerIndex);
    }

	public void DisableWalkableMask(int navLayerIndex)
	{
        int LevelID = Application.loadedLevel;
        // Clears one area bit: disabling area 3 on a mask of 9 gives 9 & ~8 = 1.
        mLevelWalkableMaskMap[LevelID] &= ~(1 << (navLayerIndex & 0x1F));

        QueryManager.clearAllUnroutableInstances();
    }

	public int GetWalkableMask()
	{
		int LevelID = Application.loadedLevel;
		// The indexer throws KeyNotFoundException if the current scene index is missing;
		// LevelStart fills every index to keep it present.
		return mLevelWalkableMaskMap[LevelID];
	}

    public bool IsDemoMode()
    {
        return mDemoMode;
    }

    public void SetDemoMode(bool toggle)
    {
        mDemoMode = toggle;
    }

    /// <summary>
    /// The same object is passed to PlayerManager when the switch starts, before the scene is
    /// unloaded, and again in LoadLevelFinished after the new scene loads.
    /// </summary>
    public class LevelSwitchSaveData
    {
        public string levelID;
		public string startPosName;
        public Vector3 startPos;
		public Quaternion startRot;
		public bool waitForServerResponse;
        public List<PlayerSaveData> playerSaveDatas = new List<PlayerSaveData>();
    }

    /// <summary>
    /// Entry type of playerSaveDatas; a new entry defaults to left = false and toyID = None.
    /// </summary>
    public class PlayerSaveData
    {
        public string guid;
        public bool left = false;
        public ToyManager.eToy toyID = ToyManager.eToy.None;
        public PlayerBase.SaveData playerSaveData;
    }
}
