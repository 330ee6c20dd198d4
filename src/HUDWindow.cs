/*
 * Runs the in-game heads-up display for the local player and the screen where a toy is placed.
 * Start looks up every widget under the five screen anchors once, wires the button callbacks,
 * registers eight placement-screen state handlers and six event listeners, and then hides the
 * player info and attack panels. Update reads those references every frame, so Start must run
 * first. Each frame Update eases panels in and out, animates buff labels, pickup trails and
 * counters, and finally runs the state machine. Gold, gem and experience counts each keep a
 * displayed ticker value that chases an actual value; pickup trails raise the actual value when
 * they arrive, and the Set and Sync methods snap both values at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
/*! \class HUDWindow
 * \brief control on screen aspects of the world.
 * This manages Player info like level, exp, coins, etc.
 * It also manages whether the CharacterStatScreen (i.e. PedestalScreen)
 * is active, what Toy objects are being represented there and so on.
 */

public class HUDWindow : WindowBase, IEventListener
{
	public HUDWindow()
	{
	}
	/**
	 * @brief Start a newly spawned HUDWindow object.
	 * This method will initialize the HUDWindow with default values.
	 * The Awake method will initialize several other bits for this window.
	 * It also find all the UI objects defined in the .prefab file for the window itself.
	 * @param none
	 * @return none
	 */
	public void Start()
	{
		// Reused scratch variables: go walks down to the fader, and buttonScript is reassigned for
		// each button wired below.
		GameObject go;
		ButtonScript buttonScript;
		
		// Get ScreenFadeController and set it up to be in center of screen
		go = Utils.findChildRecurse (Utils.GetCenterAnchorGO (), "ScreenColorFade");
		// The fade root is recentred on the centre anchor before its child fader component is
		// fetched. mScreenFade is the component that ScreenFadeIn and ScreenFadeOut drive.
		go.transform.localPosition = Vector3.zero;
		go = Utils.findChildRecurse (go, "ScreenColorFader");
		mScreenFade = go.GetComponent<ScreenFade> ();
		
		// Bottom Left
		GameObject hudBottomLeft = Utils.findChildRecurse (Utils.GetBottomLeftAnchorGO (), "HUDWindow");
		
		// Bottom Right
		GameObject hudBottomRight = Utils.findChildRecurse (Utils.GetBottomRightAnchorGO (), "HUDWindow");
		
		// Top Left
		GameObject hudTopLeft = Utils.findChildRecurse (Utils.GetTopLeftAnchorGO (), "HUDWindow");
		
		// Top Right
		GameObject hudTopRight = Utils.findChildRecurse (Utils.GetTopRightAnchorGO (), "HUDWindow");
		
		// Center
		GameObject hudCenter = Utils.findChildRecurse (Utils.GetCenterAnchorGO (), "HUDWindow");
		
		// Reset hud positions
		hudBottomLeft.transform.localPosition = Vector3.zero;
		// Each anchor has its own child named HUDWindow. Zeroing all five puts every panel exactly
		// on its anchor, so later offsets such as the slide-out distance are measured from the
		// anchor.
		hudBottomRight.transform.localPosition = Vector3.zero;
		hudTopLeft.transform.localPosition = Vector3.zero;
		hudTopRight.transform.localPosition = Vector3.zero;
		hudCenter.transform.localPosition = Vector3.zero;

		// Both bottom anchors have a Player1Active child. Their transforms are the two parents
		// that TogglePlayerAttackButtons moves the attack buttons between.
		mBottomLeftAttacksGO = Utils.findChildRecurse (hudBottomLeft, "Player1Active").transform;
		mBottomRightAttacksGO = Utils.findChildRecurse (hudBottomRight, "Player1Active").transform;
		
		// mRootGO is the centre panel, which EnablePlaceToy switches on and off together with the
		// placement screen.
		mRootGO = hudCenter;
		
		// PLAYER 1 Settings Button
		GameObject settingsRoot = Utils.findChildRecurse (hudTopRight, "SettingsButton").gameObject;
		// The settings root is kept for showing and hiding, and its collider is kept for greying
		// out. A click opens the settings window.
		mSettingsRootGO = settingsRoot;
		mSettingsButtonBoxCollider = settingsRoot.GetComponent<BoxCollider>() as BoxCollider;
		buttonScript = settingsRoot.GetComponent<ButtonScript>() as ButtonScript;
		buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback (OnSettingsButtonClickCallback);
		
		// Debug/Demo Text
		mDebugLabel = Utils.findChildRecurse (hudTopRight, "DebugText").GetComponent<UILabel>() as UILabel;
		// Debug text starts hidden. ToggleDebugText and SetDebugText control it afterwards.
		ToggleDebugText (false);
		
		// Skip CutScene Button
		mSkipCutSceneButton = Utils.findChildRecurse (hudTopRight, "SkipCutscene");
		buttonScript = mSkipCutSceneButton.GetComponent<ButtonScript>() as ButtonScript;
		buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback( OnSkipCutSceneCallback );
		// The skip button stays hidden until SetCutSceneToSkip supplies a cutscene to skip.
		mSkipCutSceneButton.SetActive( false );

		// DebugInfo
		GameObject debugInfoPanel = Utils.findChildRecurse (hudBottomLeft, "DebugButton");
		buttonScript = debugInfoPanel.GetComponent<ButtonScript>() as ButtonScript;
		// The debug button only flips the enabled flag of the debug label, which starts disabled.
		buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback( OnDebugInfoCallback );
		mDebugInfoLabel = Utils.findChildRecurse (hudBottomLeft, "DebugLabel").GetComponent<UILabel>() as UILabel;
		mDebugInfoLabel.enabled = false;
		GameObject debugInfo = Utils.findChildRecurse(hudBottomLeft, "DebugInfo" );
		// The debug info group is shown only in development builds, where Debug.isDebugBuild is
		// true.
		if( Debug.isDebugBuild )
		{
			debugInfo.SetActive( true );
		}
		else
		{
			debugInfo.SetActive( false );
		}
		
		// Pedestal Screen UI
		GameObject pedestalRoot = hudCenter;
		pedestalRoot = Utils.findChildRecurse (pedestalRoot, "PlaceToyRoot");
		// The placement root is centred and hidden. IsPedestalScreenActive reads its activeSelf,
		// so hiding it here also lets Update slide the player info and attack panels in.
		mPlaceToyRootGO = pedestalRoot;
		
		// Position and activation
		mPlaceToyRootGO.transform.localPosition = Vector3.zero;
		mPlaceToyRootGO.SetActive(false);
		
		// Dead recharge Toy
		mDeadToyGO = Utils.findChildRecurse (pedestalRoot, "DeadToy");
		// The dead-toy panel starts hidden and only state_DeadToy shows it.
		mDeadToyGO.SetActive (false);
		
		// Place Toy
		mPlaceToyGO = Utils.findChildRecurse (pedestalRoot, "PlaceToy");
		
		// Digital/Physical characters
		pedestalRoot = hudCenter;
		
		// Remove Toy button
		mDigitalCharacterRemoveGO = Utils.findChildRecurse (hudCenter, "RemoveToyButton");
		buttonScript = mDigitalCharacterRemoveGO.GetComponent<ButtonScript>() as ButtonScript;
		buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback (OnRemoveClickCallback);
		// The remove button places no toy when clicked. It starts hidden, and state_DeadToy shows
		// it again in digital or invalid toy mode.
		mDigitalCharacterRemoveGO.SetActive (false);
		
		// Bottom Right of Digital Pedestal screen is a 3D Window
		GameObject go4 = Resources.Load( "Prefabs/UI/CharacterStatsScreen/intro_sequence_root" ) as GameObject;
		// The intro scene is instantiated at runtime rather than found in the HUD. The placement,
		// loading, dead-toy and ready states fill and empty its avatar root.
		mIntroToySeqRootGO = GameObject.Instantiate( go4 ) as GameObject;
		mIntroToySeqRootGO.name = "_IntroSequenceRoot";
		// The intro scene is placed at 50000 on each axis, far from the level, so its own camera
		// frames the avatar on its own. It stays inactive until a placement or dead-toy state
		// enables it.
		mIntroToySeqRootGO.transform.localPosition = new Vector3( 50000.0f, 50000.0f, 50000.0f );
		mIntroToySeqRootGO.SetActive(false);
		
		// Intro Sequence
		mIntroToySeqCamera = Utils.findChildRecurse( mIntroToySeqRootGO, "IntroSeqCamera" ).GetComponent<Camera>();
		// The avatar root is the parent for spawned intro prefabs. It is emptied with
		// Utils.DeleteAllChildren before each new spawn.
		mIntroToyAvatarGO = Utils.findChildRecurse( mIntroToySeqRootGO, "_AvatarRoot" );
		
		// Start PlaceToyScreenManager
		// Static Descriptions and Picture
		mPlaceToyManager = new PlaceToyScreenManager();
		// The manager receives the intro root. Afterwards it is switched with EnablePlaceToyUI or
		// EnableDeadToyUI and updated once per HUD Update.
		mPlaceToyManager.Start( mIntroToySeqRootGO );
		
		// Back Button on Bottom Right of Digital Pedestal screen
		mMainMenuButtonGO = Utils.findChildRecurse (mPlaceToyRootGO, "MainMenuButton");
		// The back button leaves placement for the map screen through a fade-out.
		mMainMenuButtonGO.GetComponent<ButtonScript>().MouseUpCallback = new ButtonScript.OnClickCallback(OnToyToMapScreenClick);
		
		// Not Available Toy
		mToyNotAvailable = Utils.findChildRecurse (hudCenter, "NotAvailable");
		mToyNotAvailable.SetActive (false);
		
		// HUDWindow StateMachine
		mStateMachine.registerStateHandler( kPlaceToy, state_PlaceToy );
		mStateMachine.registerStateHandler( kConnectingToHardware, state_ConnectingToHardware );
		mStateMachine.registerStateHandler( kToyInGame, state_ToyInGame );
		mStateMachine.registerStateHandler( kReadingToyData, state_ToyLoading );
		mStateMachine.registerStateHandler( kToyFinishedLoading, state_ToyFinishedLoading );
		mStateMachine.registerStateHandler( kToyReady, state_ToyReady );
		mStateMachine.registerStateHandler( kDeadToy, state_DeadToy );
		mStateMachine.registerStateHandler( kDisabled, state_Disabled );
		// Leaves the placement screen hidden. deactivatePedestalScreen also calls
		// HideAllButHUD(false) and shows the message window.
		deactivatePedestalScreen();
		
		// Attack Buttons
		pedestalRoot = hudBottomRight;
		pedestalRoot = Utils.findChildRecurse(pedestalRoot, "Player1Active");
		mAttackSlotsRootGO = pedestalRoot;
		// The bottom-right Player1Active root is the attack panel that Update slides in and out.
		// It stays active and is moved off screen instead of being disabled.
		mAttackSlotsRootGO.SetActive(true);
		
		// Each of the five attack buttons gets a drop handler and a SlotData whose id, 0 to 4,
		// matches its index in mPlayer1AttackButtons. This is how OnDropCallback tells which slot
		// received an attack icon.
		GameObject subgo = Utils.findChildRecurse (pedestalRoot, "Player1Attack1Button");
		mPlayer1AttackButtons [0] = subgo.GetComponent<AttackButton> ();
		ButtonScript subButtonScript = subgo.GetComponent<ButtonScript>() as ButtonScript;
		subButtonScript.DropCallback = new ButtonScript.OnDropCallback( OnDropCallback );
		SlotData sd = new SlotData();
		sd.id = 0;
		subButtonScript.UserData = sd;
		// mButtonScripts collects the drop targets so that EnableDrop can switch them all
		// together.
		mButtonScripts.Add( subButtonScript );
		
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1Attack2Button");
		mPlayer1AttackButtons [1] = subgo.GetComponent<AttackButton> ();
		subButtonScript = subgo.GetComponent<ButtonScript>() as ButtonScript;
		subButtonScript.DropCallback = new ButtonScript.OnDropCallback( OnDropCallback );
		sd = new SlotData();
		sd.id = 1;
		subButtonScript.UserData = sd;
		mButtonScripts.Add( subButtonScript );
		
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1Attack3Button");
		mPlayer1AttackButtons [2] = subgo.GetComponent<AttackButton> ();
		subButtonScript = subgo.GetComponent<ButtonScript>() as ButtonScript;
		subButtonScript.DropCallback = new ButtonScript.OnDropCallback( OnDropCallback );
		sd = new SlotData();
		sd.id = 2;
		subButtonScript.UserData = sd;
		mButtonScripts.Add( subButtonScript );
		
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1Attack4Button");
		mPlayer1AttackButtons [3] = subgo.GetComponent<AttackButton> ();
		subButtonScript = subgo.GetComponent<ButtonScript>() as ButtonScript;
		subButtonScript.DropCallback = new ButtonScript.OnDropCallback( OnDropCallback );
		sd = new SlotData();
		sd.id = 3;
		subButtonScript.UserData = sd;
		mButtonScripts.Add( subButtonScript );
		
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1Attack5Button");
		mPlayer1AttackButtons [4] = subgo.GetComponent<AttackButton> ();
		subButtonScript = subgo.GetComponent<ButtonScript>() as ButtonScript;
		subButtonScript.DropCallback = new ButtonScript.OnDropCallback( OnDropCallback );
		sd = new SlotData();
		sd.id = 4;
		subButtonScript.UserData = sd;
		mButtonScripts.Add( subButtonScript );

		// Player Info GameObjects
		pedestalRoot = hudTopLeft;
		pedestalRoot = Utils.findChildRecurse(pedestalRoot, "Player1Active");
		mPlayerInfoRootGO = pedestalRoot;
		// The top-left Player1Active root is the player info panel. Like the attack panel, it is
		// slid off screen by Update rather than disabled.
		mPlayerInfoRootGO.SetActive(true);
		
		// Gold
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1CoinRoot");
		mPlayer1CoinLabel = Utils.findChildRecurse(subgo, "CoinText").GetComponent<UILabel>() as UILabel;
		mPlayer1Coin3D = Utils.findChildRecurse(subgo, "Coin3D");
		buttonScript = Utils.findChildRecurse(subgo, "GoldPurchaseButton").GetComponent<ButtonScript>() as ButtonScript;
		
		// Experience Bar
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1ExperienceRoot");
		// The experience bar and health bar are Foreground sprites whose fillAmount is set. The
		// health bar also has a separate damage sprite and a text label.
		mPlayer1ExperienceBar = Utils.findChildRecurse (subgo, "Foreground").GetComponent<UISprite>() as UISprite;
		mPlayer1ExperienceLabel = Utils.findChildRecurse(subgo, "ExpText").GetComponent<UILabel>() as UILabel;

		// Level 
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1LevelRoot");
		mPlayer1LevelLabel = Utils.findChildRecurse(subgo, "LevelText").GetComponent<UILabel>() as UILabel;
		
		// Health Bar
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1Health Bar");
		mPlayer1HealthBar = Utils.findChildRecurse (subgo, "Foreground").GetComponent<UISprite>() as UISprite;
		mPlayer1HealthLabel = Utils.findChildRecurse(subgo, "HealthText").GetComponent<UILabel>() as UILabel;
		mPlayer1HealthDamageBar = Utils.findChildRecurse(subgo, "DamageForeground").GetComponent<UISprite>() as UISprite;
		
		// Player Icon
		subgo = Utils.findChildRecurse (pedestalRoot, "Player1IconButton");
		mPlayer1IconButtonBoxCollider = subgo.GetComponent<Collider>() as Collider;
		mPlayer1IconButton = subgo.GetComponent<ButtonScript>() as ButtonScript;
		mPlayer1Icon = Utils.findChildRecurse(subgo, "Player1Icon").GetComponent<UISprite>() as UISprite;
		// Clicking the portrait opens the character stat window. Its collider is what
		// GreyOutPlayerInfo disables and what PushCurrentState saves.
		mPlayer1IconButton.MouseUpCallback = new ButtonScript.OnClickCallback (OnClickPlayer1Icon);
		
		// BuffInfo
		mBuffRoot = Utils.findChildRecurse(pedestalRoot, "BuffRoot");
		// AddBuff clones the buff template and parents each copy under the buff root.
		mBuffTemplate = Utils.findChildRecurse(pedestalRoot, "BuffTemplate");
		
		// Message
		mMessageGO = Utils.findChildRecurse(pedestalRoot, "MessageRoot");
		mMessageLabel = Utils.findChildRecurse(mMessageGO, "Message").GetComponent<UILabel>() as UILabel;
		// The message starts hidden. Update pulses its alpha while ShowHUDMessageLabel keeps it
		// shown.
		mMessageGO.SetActive(false);

		// Level Title
		mLevelTitleGO = Utils.findChildRecurse(hudTopLeft, "LevelTitleRoot");
		mLevelTitleLabel = Utils.findChildRecurse(mLevelTitleGO, "Title").GetComponent<UILabel>() as UILabel;
		mLevelTitleBg = Utils.findChildRecurse(mLevelTitleGO, "Background").GetComponent<UISprite>() as UISprite;
		// The level title starts hidden. ShowLevelTitleLabel starts its fade-in or fade-out, and
		// Update runs the fade.
		mLevelTitleGO.SetActive(false);
		
		// Characters Bottom Right
		mDigitalPedestalRootGO = Utils.findChildRecurse(hudTopLeft, "DebugRemoveButton1");
		buttonScript = mDigitalPedestalRootGO.GetComponent<ButtonScript>() as ButtonScript;
		buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback (OnDebugRemoveButton1ClickCallback);
		mDebugPedestalBoxCollider = mDigitalPedestalRootGO.GetComponent<Collider> () as Collider;

		// EXP Gain Glow
		mExpGainGlow = Utils.findChildRecurse (hudTopLeft, "ExpGainGlowRoot").GetComponent<UIPanel> () as UIPanel;

		// Restore Purchases
		GameObject restorePurchasesButtonGO = Utils.findChildRecurse (hudCenter, "_RestorePurchasesButton");
		buttonScript = restorePurchasesButtonGO.GetComponent<ButtonScript>() as ButtonScript;
		buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback (OnDigitalStore_RestorePurchasesClickCallback);
		// The restore-purchases button is wired to the restore flow and then hidden.
		restorePurchasesButtonGO.SetActive (false);

		// GEM HUD hud element
		GameObject hudGems = hudTopLeft;
		// Each gem colour has its own root, which Update scales in and out, and a shard_count
		// label that its ticker writes to.
		mGemsRootGO = Utils.findChildRecurse (hudGems, "GemsRoot");
		mGemsGreenGO = Utils.findChildRecurse (mGemsRootGO, "GreenGems");
		mGemsGreenLabel = Utils.findChildRecurse (mGemsGreenGO, "shard_count").GetComponent<UILabel>() as UILabel;
		mGemsRedGO = Utils.findChildRecurse (mGemsRootGO, "RedGems");
		mGemsRedLabel = Utils.findChildRecurse (mGemsRedGO, "shard_count").GetComponent<UILabel>() as UILabel;
		mGemsYellowGO = Utils.findChildRecurse (mGemsRootGO, "YellowGems");
		mGemsYellowLabel = Utils.findChildRecurse (mGemsYellowGO, "shard_count").GetComponent<UILabel>() as UILabel;
		// The trail list must exist before Update, OnEvent or AddPickupTrailToDisplay touch it.
		mPickupCollectTrails = new List<PickupCollectTrail>();

		// Localize all the labels in HUD
		List<UILabel> labels = new List<UILabel>();
		// Passing true includes inactive children, so labels that start hidden are processed as
		// well.
		labels.AddRange( hudBottomLeft.GetComponentsInChildren<UILabel>( true ) as UILabel[] );
		labels.AddRange( hudBottomRight.GetComponentsInChildren<UILabel>( true ) as UILabel[] );
		labels.AddRange( hudTopLeft.GetComponentsInChildren<UILabel>( true ) as UILabel[] );
		labels.AddRange( hudTopRight.GetComponentsInChildren<UILabel>( true ) as UILabel[] );
		labels.AddRange( hudCenter.GetComponentsInChildren<UILabel>( true ) as UILabel[] );
		foreach( UILabel label in labels )
		{
			// Every HUD label's text passes once through GlobalData.ReplaceColor at start-up. Text
			// that code sets later is not passed through it here.
			label.text = GlobalData.ReplaceColor( label.text );
		}
		
		// No toy waits for the dead-toy screen until ToyManager_SetState_DeadToy records one.
		mKilledToy = ToyManager.eToy.None;

		// Initialize drops off
		EnableDrop (false);

		// Register events
		RegisterEvents();

		// Hide player info and attacks slots
		ForceHidePlayerInfoAndAttacks ();

		// Sync gem values
		SyncGemText ();
	}

	/// <summary>
	/// Subscribes this window to six events handled in OnEvent: the two cutscene toggles, toy
	/// placed, toy removed, pause and unpause. RemoveEvents unsubscribes the same six names, so the
	/// two lists must be kept in step.
	/// </summary>
	private void RegisterEvents()
	{
		EventManager.GetInstance().AddListener (kEventToggleCutSceneHUDOn, this);
		EventManager.GetInstance().AddListener (kEventToggleCutSceneHUDOff, this);
		EventManager.GetInstance().AddListener ("Runtime_ToyManager_ToyPlaced", this);
		EventManager.GetInstance().AddListener ("Runtime_ToyManager_ToyRemoved", this);
		EventManager.GetInstance().AddListener ("game_manager_game_paused", this);
		EventManager.GetInstance().AddListener ("game_manager_game_unpaused", this);
	}

	private void RemoveEvents()
	{
		EventManager.GetInstance().RemoveListener (kEventToggleCutSceneHUDOn, this);
		EventManager.GetInstance().RemoveListener (kEventToggleCutSceneHUDOff, this);
		EventManager.GetInstance().RemoveListener ("Runtime_ToyManager_ToyPlaced", this);
		EventManager.GetInstance().RemoveListener ("Runtime_ToyManager_ToyRemoved", this);
		EventManager.GetInstance().RemoveListener ("game_manager_game_paused", this);
		EventManager.GetInstance().RemoveListener ("game_manager_game_unpaused", this);
	}
	
	/// <summary>
	/// Reads the alpha of the fader's own UISprite, which is what the fade animates.
	/// </summary>
	public float GetScreenFadeAlpha()
	{
		return mScreenFade.gameObject.GetComponent<UISprite>().alpha;
	}
	
	/// <summary>
	/// Sets up the placement screen on the first frame: the intro scene, the place-toy panel and
	/// the back button are shown, and the avatar, remove button and dead-toy panel are cleared.
	/// </summary>
	private void state_PlaceToy( bool bFirstFrame )
	{
		if( bFirstFrame )
		{
			// The main camera is moved to 10000 on each axis while the intro scene shows.
			// CleanUpPlaceToy puts back the position saved here; until this runs, the saved value
			// is Vector3.zero.
			mSaveMainCameraPos = Camera.main.transform.localPosition;
			Camera.main.transform.localPosition = new Vector3( 10000.0f, 10000.0f, 10000.0f );
			mIntroToySeqRootGO.SetActive( true );
			mPlaceToyGO.SetActive( true );
			mMainMenuButtonGO.SetActive( true );
			// Any earlier avatar is removed, so the placement screen starts with no model.
			Utils.DeleteAllChildren( mIntroToyAvatarGO );
			mDigitalCharacterRemoveGO.SetActive( false );
			mDeadToyGO.SetActive( false );
			if( ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kDigital || ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kInvalid )
			{
				mPlaceToyManager.EnablePlaceToyUI( true );
			}
			
			// This check runs after the digital or invalid check, so demo mode or override mode
			// always ends with the place-toy UI off.
			if( GameSingletons.GetInstance().IsDemoMode() || ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kOverride )
			{
				mPlaceToyManager.EnablePlaceToyUI( false );
			}		
		}
	}
	
	/// <summary>
	/// On the first frame this hides the placement controls, spawns the intro prefab for mPlacedToy
	/// under the avatar root and fires its intro_anim trigger. mIntroSequenceFinished is cleared,
	/// so isToyIntroDone returns false until state_ToyFinishedLoading sees the end state.
	/// </summary>
	private void state_ToyLoading( bool bFirstFrame )
	{
		if( bFirstFrame )
		{
			mIntroSequenceFinished = false;
			Utils.DeleteAllChildren( mIntroToyAvatarGO );
			mPlaceToyGO.SetActive( false );
			mMainMenuButtonGO.SetActive( false );
			mPlaceToyManager.EnablePlaceToyUI( false );
			GameObject introSeqGo = GetIntroSequence( mPlacedToy );
			// Without an intro prefab, the state falls back to placement and nothing is spawned.
			if( introSeqGo == null )
			{
				Debug.LogError( "Couldn't find Intro Sequence for : " + mPlacedToy + "\n" );
				ToyManager_SetState_PlaceToy();
				return;
			}
			GameObject go = Utils.spawnOneShotPrefabWithParent( introSeqGo, mIntroToyAvatarGO.transform, Vector3.zero, Vector3.zero, 0.0f );
			// Scale is forced to one after parenting under the intro avatar root.
			go.transform.localScale = Vector3.one;
			mModelAvatarIntroScript = go.GetComponent<IntroScript>();
			// When the prefab carries an IntroScript, the animator comes from its ToyModel.
			// Otherwise the prefab root must have its own Animator, because the trigger below is
			// set either way.
			if( mModelAvatarIntroScript != null )
			{
				mModelAvatarAnimator = mModelAvatarIntroScript.ToyModel.GetComponent<Animator>();
			}
			else
			{
				mModelAvatarAnimator = go.GetComponent<Animator>();
			}
			mModelAvatarAnimator.SetTrigger( "intro_anim" );
			
			GameObject goName = GetIntroSequenceName( mPlacedToy );
			if( goName != null )
			{
				goName = Utils.spawnOneShotPrefabWithParent( goName, mIntroToyNameGO.transform, Vector3.zero, Vector3.zero, 0.0f );
				goName.transform.localScale = Vector3.one;
			}
			
			if( mModelAvatarIntroScript != null )
			{
				// The IntroScript receives the animator, the spawned avatar, the name object and
				// the intro camera before begin starts its sequence.
				mModelAvatarIntroScript.initialize( mModelAvatarAnimator, go, goName, mIntroToySeqCamera );
				mModelAvatarIntroScript.begin( null );
			}
		}
		
	}
	
	private void SetupCamera(ToyManager.eToy toy)
	{
		if( toy == ToyManager.eToy.Rama )
		{
		}
		else if( toy == ToyManager.eToy.Hanuman )
		{
		}
		else if( toy == ToyManager.eToy.Jatayu )
		{
		}
	}
	/// <summary>
	/// Loads the prefab whose path is stored in the toy's CharacterData. It sets the prefab and its
	/// children to the 3DHud layer before any copy is made, so spawned copies carry that layer.
	/// </summary>
	private GameObject GetIntroSequence(ToyManager.eToy toy)
	{
		GameObject go = null;
		CharacterData characterData = CharacterData.GetCharacterData( toy );
		go = Resources.Load( characterData.mIntroSeqWindowModel ) as GameObject;
		Utils.SetLayerRecurse( go, LayerMask.NameToLayer( "3DHud" ) );
		return go;
		
	}
	private GameObject GetIntroSequenceName(ToyManager.eToy toy)
	{
		GameObject go = null;
		return go;
	}	
	
	/// <summary>
	/// Hides the intro scene and placement controls on the first frame. Unlike CleanUpPlaceToy, it
	/// leaves the main camera where it is.
	/// </summary>
	private void state_Disabled( bool bFirstFrame )
	{
		if( bFirstFrame )
		{
			mIntroToySeqRootGO.SetActive( false );
			mPlaceToyGO.SetActive( false );
			mMainMenuButtonGO.SetActive( false );
			mPlaceToyManager.EnablePlaceToyUI( false );
		}
	}
	
	/// <summary>
	/// On the first frame this tears down placement, which restores the saved camera position, and
	/// then calls PlayerController.SnapCameraImmediate.
	/// </summary>
	private void state_ToyInGame( bool bFirstFrame )
	{
		if( bFirstFrame )
		{
			CleanUpPlaceToy();
			
			// Snap camera immediately
			PlayerController.SnapCameraImmediate();
		}
	}
	
	/// <summary>
	/// Runs on every call, not only the first frame. It polls layer 0 of the avatar animator until
	/// the current state is intro_end, or finishes at once when DebugCheats.playIntroSequence is
	/// false. The flag then stays true and is read through isToyIntroDone.
	/// </summary>
	private void state_ToyFinishedLoading( bool bFirstFrame )
	{
		if( !mIntroSequenceFinished )
		{
			if( mModelAvatarAnimator.GetCurrentAnimatorStateInfo(0).IsName("intro_end") || !DebugCheats.playIntroSequence )
			{
				mIntroSequenceFinished = true;
			}
		}
	}
	
	/// <summary>
	/// Hides the intro scene and deletes the spawned avatar and name objects. The camera is
	/// restored later by CleanUpPlaceToy, from state_ToyInGame or on exit to the map.
	/// </summary>
	private void state_ToyReady( bool bFirstFrame )
	{
		if( bFirstFrame )
		{
			mIntroToySeqRootGO.SetActive( false );
			Utils.DeleteAllChildren( mIntroToyAvatarGO );
			Utils.DeleteAllChildren( mIntroToyNameGO );
		}
	}
	
	/// <summary>
	/// Only hides the placement root. The intro scene's own active state is left as it is.
	/// </summary>
	private void state_ConnectingToHardware( bool bFirstFrame )
	{
		if( bFirstFrame )
		{
			mPlaceToyRootGO.SetActive( false );
		}
	}
	
	/// <summary>
	/// On the first frame this shows the intro scene with the dead-toy UI and back button. If a
	/// killed toy was recorded, its model is respawned in a tired pose and mKilledToy goes back to
	/// None, so entering again without a new toy keeps the current avatar.
	/// </summary>
	private void state_DeadToy( bool bFirstFrame )
	{
		if( bFirstFrame )
		{
			mIntroToySeqRootGO.SetActive( true );
			mPlaceToyManager.EnableDeadToyUI();
			mPlaceToyGO.SetActive( false );
			mDeadToyGO.SetActive( true );
			mMainMenuButtonGO.SetActive( true );
			if( mKilledToy != ToyManager.eToy.None )
			{
				Utils.DeleteAllChildren( mIntroToyAvatarGO );
				SetupCamera( mKilledToy );
				GameObject introSeqGo = GetIntroSequence( mKilledToy );
				if( introSeqGo == null )
				{
					Debug.LogError( "Couldn't find Intro Sequence for : " + mKilledToy + "\n" );
					ToyManager_SetState_PlaceToy();
					return;
				}
				GameObject go = Utils.spawnOneShotPrefabWithParent( introSeqGo, mIntroToyAvatarGO.transform, Vector3.zero, Vector3.zero, 0.0f );
				mModelAvatarIntroScript = go.GetComponent<IntroScript>();
				if( mModelAvatarIntroScript != null )
				{
					mModelAvatarIntroScript.SetTiredAnim();
				}
				// For this toy, the child found by name is hidden when present, and the search
				// result is null-checked, so a prefab without that child is tolerated.
				if( mKilledToy == ToyManager.eToy.Rama )
				{
					GameObject ramaMagicArrow = Utils.findChildRecurse( go, "rama_magic_arrow2" );
					if( ramaMagicArrow != null )
					{
						ramaMagicArrow.SetActive( false );
					}
				}
				mKilledToy = ToyManager.eToy.None;
			}

			// In demo mode a banner window is shown for 3 seconds and closed through
			// UIManager.CloseWindow.
			if( GameSingletons.GetInstance().IsDemoMode() )
			{
				UIManager.GetInstance().ShowDemoBannerWindow( UIManager.GetInstance().CloseWindow, 3.0f, true );
			}
			
			if( ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kDigital 
			   || ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kInvalid )
			{
				mDigitalCharacterRemoveGO.SetActive( true );
			}
			
		}
	}
	
	
	/// <summary>
	/// The ToyManager_SetState_* methods only switch mStateMachine. The chosen handler's work
	/// happens when Update runs the state machine.
	/// </summary>
	public void ToyManager_SetState_Disabled()
	{
		mStateMachine.changeState( kDisabled );
	}
	
	
	public void ToyManager_SetState_PlaceToy()
	{
		mStateMachine.changeState( kPlaceToy );
	}
	
	public void ToyManager_SetState_ConnectingToHardware()
	{
		mStateMachine.changeState( kConnectingToHardware );
	}
	
	public void setState_ToyInGame()
	{
		mStateMachine.changeState( kToyInGame );
	}
	
	/// <summary>
	/// The toy must be stored before the switch, because state_ToyLoading reads mPlacedToy to
	/// choose the intro prefab.
	/// </summary>
	public void ToyManager_SetState_ReadingToyData( ToyManager.eToy toy )
	{
		mPlacedToy = toy;
		mStateMachine.changeState( kReadingToyData );
	}
	
	public void ToyManager_SetState_ToyFinishedLoading()
	{
		mStateMachine.changeState( kToyFinishedLoading );
	}
	
	public void ToyManager_SetState_ToyReady()
	{
		mStateMachine.changeState( kToyReady );
	}
	
	/// <summary>
	/// The killed toy is stored before the switch as well. state_DeadToy reads it and then clears
	/// it.
	/// </summary>
	public void ToyManager_SetState_DeadToy( ToyManager.eToy toy )
	{
		mKilledToy = toy;
		mStateMachine.changeState( kDeadToy );
	}
	
	/// <summary>
	/// Returns true only after state_ToyFinishedLoading has seen the intro end, and false again
	/// once state_ToyLoading resets it.
	/// </summary>
	public bool isToyIntroDone()
	{
		return mIntroSequenceFinished;
	}
	
	/**
	 * @brief Cleans up intro sequence for the Toy placed.
	 * This method will call deactivate the Char Stat screen and PlaceToy screen.
	 * @param none
	 * @return none
	 */
	private void CleanUpPlaceToy()
	{
		mIntroToySeqRootGO.SetActive( false );
		mPlaceToyGO.SetActive( false );
		mMainMenuButtonGO.SetActive( false );
		mPlaceToyManager.EnablePlaceToyUI( false );
		// Restores the camera position saved in state_PlaceToy. If that state never ran, the saved
		// value is still its default, Vector3.zero.
		Camera.main.transform.localPosition = mSaveMainCameraPos;
	}
	
	/**
	 * @brief Called when the Back button on Char Stat screen exit buttons are clicked.
	 * This method will call screen fade animations, FadeOut and switch to Map screen.
	 * @param none
	 * @return none
	 */
	private void OnToyToMapScreenClick(bool isDown, object userData)
	{
		// Play sound
		UIManager.GetInstance().PlayGenericButtonClick ();

		// Stop the player from moving
		PlayerManager.GetInstance().SwitchPlayer( PlayerManager.GetInstance().GetLocalNetworkGUID(), ToyManager.eToy.None );
		
		// The local player is switched to None and the HUD is hidden before the fade, so nothing
		// can be controlled during it. The level switch waits for the fade-out callback to finish
		// the cleanup.
		EnableHUD( false );
		
		// Start FadeOut
		GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut( "MapScreen", null, false, OnScreenFadeOutPedestalScreenExitToMainMenu, null );
	}
	
	/**
	 * @brief Called after FadeOut has completed.
	 * This method will reset all on screen toy data.
	 * @param userdata A callback is sent with this param but cannot not be used.
	 * @return none
	 */
	private void OnScreenFadeOutPedestalScreenExitToMainMenu( object userdata )
	{
		// After the fade the HUD is hidden again, the current toy is replaced through ToyManager,
		// and the placement scene is torn down, which also restores the camera.
		EnableHUD( false );
		// Remove toy
		ToyNfcTag toy = ToyManager.GetInstance().GetCurrentToyTag();
		ToyManager.GetInstance().ReplaceCurrentToy();
		CleanUpPlaceToy();
	}
	
	/// <summary>
	/// Applies to the five attack-slot drop targets collected in Start. Start and Open both switch
	/// dropping off.
	/// </summary>
	public void EnableDrop( bool toggle )
	{
		foreach( ButtonScript bs in mButtonScripts )
		{
			bs.EnableDrop( toggle );
		}
	}
	
	/// <summary>
	/// Sets the slide flags that Update reads, so player info and attacks ease in or out, while
	/// settings and the pedestal button switch at once. The pedestal button is allowed only in
	/// digital or invalid mode outside demo mode; otherwise it is forced off even when toggle is
	/// true. The skip button and the level title are hidden whatever toggle is.
	/// </summary>
	public void EnableHUD( bool toggle )
	{
		EnableAttackSlots( toggle );
		EnablePlayerInfo( toggle );
		EnableSettings(toggle);
		if( ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kDigital 
		   || ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kInvalid )
		{
			if( !GameSingletons.GetInstance().IsDemoMode() ) // no character stat button during the demo.
			{
				EnableDigitalPedestal( toggle );
			}
			else
			{
				EnableDigitalPedestal( false );
			}
		}
		else
		{
			EnableDigitalPedestal( false );
		}

		mSkipCutSceneButton.SetActive( false );
		mLevelTitleGO.SetActive( false );
	}
	
	/// <summary>
	/// Only records the flag. Update moves the panel toward 0 or toward the slide-out offset each
	/// frame.
	/// </summary>
	public void EnableAttackSlots( bool toggle )
	{
		mAttackSlotsEnabled = toggle;
	}
	
	public void EnablePlayerInfo( bool toggle )
	{
		mPlayerInfoEnabled = toggle;
	}
	
	/// <summary>
	/// Offsets both panels by the full slide-out distance at once, player info to the left and
	/// attacks to the right, from wherever they are now. From the zeroed start this puts them at
	/// -600 and +600, the same places Update eases them to when hidden.
	/// </summary>
	public void ForceHidePlayerInfoAndAttacks()
	{
		mPlayerInfoRootGO.transform.localPosition += new Vector3 ( -kHudSlideOutDistance, 0.0f );
		mAttackSlotsRootGO.transform.localPosition += new Vector3 ( kHudSlideOutDistance, 0.0f, 0.0f );
	}
	
	/// <summary>
	/// Shows or hides the pedestal button object itself, which PushCurrentState saves as flag 1.
	/// </summary>
	public void EnableDigitalPedestal( bool toggle )
	{
		mDigitalPedestalRootGO.SetActive( toggle );
	}
	
	public void EnableSettings( bool toggle )
	{
		mSettingsRootGO.SetActive( toggle );
	}
	
	/// <summary>
	/// Turns all four panels off while a cutscene plays and back on afterwards. OnEvent wraps this
	/// in PushCurrentState and PopCurrentState, so the earlier settings come back exactly.
	/// </summary>
	public void CutsceneHUD( bool toggle )
	{
		EnablePlayerInfo( !toggle );
		EnableAttackSlots( !toggle );
		EnableDigitalPedestal( !toggle );
		EnableSettings( !toggle );
	}
	
	/// <summary>
	/// Greying out disables colliders, so the portrait, settings and pedestal buttons stay visible
	/// but ignore taps. The attack panel has no collider here and is slid out instead.
	/// </summary>
	public void GreyOutHUD( bool toggle )
	{
		GreyOutPlayerInfo( toggle );
		GreyOutSettings( toggle );
		EnableAttackSlots( !toggle );
		GreyOutCharacterRemove( toggle );
	}	
	
	/// <summary>
	/// Same as GreyOutHUD, but leaves the settings and pedestal colliders as they are.
	/// </summary>
	public void GreyOutHUDExceptSettings( bool toggle )
	{
		GreyOutPlayerInfo( toggle );
		EnableAttackSlots( !toggle );
	}	
	
	private void GreyOutCharacterRemove( bool toggle )
	{
		mDebugPedestalBoxCollider.enabled = !toggle;
	}
	
	private void GreyOutPlayerInfo( bool toggle )
	{
		mPlayer1IconButtonBoxCollider.enabled = !toggle;
	}
	
	private void GreyOutSettings( bool toggle )
	{
		mSettingsButtonBoxCollider.enabled = !toggle;
	}

	/// <summary>
	/// Opening the window turns the attack-slot drop targets off.
	/// </summary>
	public void Open()
	{
		EnableDrop( false );
	}
	
	/// <summary>
	/// Per-frame work runs in this order: coin spin, message pulse, level title fade,
	/// inventory-sync timeout, panel slides, buff icons, gem panel scaling, pickup trails and
	/// counter tickers, then the placement manager and the state machine. Most easing moves each
	/// value a fraction of its remaining distance per frame.
	/// </summary>
	public void Update()
	{
		if( mCoin3DRotation > 0.0f )
		{
			// The spin runs at 500 degrees per second, so the 360 degrees set elsewhere takes 0.72
			// seconds. The angle is written directly as the coin's y rotation and stops at 0.
			mCoin3DRotation -= 500.0f * Time.deltaTime;
			if( mCoin3DRotation < 0.0f )
			{
				mCoin3DRotation = 0.0f;
			}
			
			GameObject coin = getLeftCoin3D();
			
			if( coin != null )
			{
				Vector3 eulerRotation = coin.transform.localEulerAngles;
				eulerRotation.y = mCoin3DRotation;
				coin.transform.localEulerAngles = eulerRotation;
			}
		}

		if( mbShowMessage )
		{
			float fInterpolateDuration = 2.0f;
			// A ping-pong over 2 seconds: the time moves by plus or minus dt/2, and at either
			// bound it is clamped and the direction flips. Alpha therefore fades from 0 to 1 and
			// back once every 4 seconds.
			mfMessageInterpTime += miMessageFadeToggle * Time.deltaTime / fInterpolateDuration;
			if( mfMessageInterpTime > 1.0f )
			{
				mfMessageInterpTime = 1.0f;
				miMessageFadeToggle *= -1;
			}
			else if( mfMessageInterpTime < 0.0f )
			{
				mfMessageInterpTime = 0.0f;
				miMessageFadeToggle *= -1;
			}
			mMessageLabel.alpha = mfMessageInterpTime;
		}

		// -1 is idle, 0 is fading in, 1 is holding and 2 is fading out. Only ShowLevelTitleLabel
		// sets states 0 and 2.
		if( mShowLevelTitleState != -1 )
		{
			if( mShowLevelTitleState == 0 )
			{
				// Alpha rises by dt/fadeTime, and the background gets half the label alpha.
				// Example: with fadeTime 2, full alpha is reached after about 2 seconds, and the
				// title then holds until ShowLevelTitleLabel is called with toShow false.
				mLevelTitleAlpha += Time.deltaTime / mLevelTitleFadeTime;
				if( mLevelTitleAlpha > 1.0f )
				{
					mLevelTitleAlpha = 1.0f;
					mShowLevelTitleState = 1;
				}
				
				mLevelTitleBg.alpha = mLevelTitleAlpha * 0.5f;
				mLevelTitleLabel.alpha = mLevelTitleAlpha;
			}
			else if( mShowLevelTitleState == 1 )
			{
				// Hold title
			}
			else if ( mShowLevelTitleState == 2 ) 
			{
				// When alpha reaches 0, the fade-out hides the title object and returns to idle.
				mLevelTitleAlpha -= Time.deltaTime / mLevelTitleFadeTime;
				if( mLevelTitleAlpha <= 0.0f )
				{
					mLevelTitleAlpha = 0.0f;
					mLevelTitleGO.SetActive( false );
					mShowLevelTitleState = -1;
				}
				
				mLevelTitleBg.alpha = mLevelTitleAlpha * 0.5f;
				mLevelTitleLabel.alpha = mLevelTitleAlpha;
			}
		}

		if( mSyncingInventory ) 
		{
			// The timer counts down only while a sync is flagged. On timeout, the failure callback
			// clears the flag, so it fires once.
			mWaitingTimer -= Time.deltaTime;
			if( mWaitingTimer < 0.0f ) 
			{
				queryInventoryFailedCallback();
			}
		}

		// Player and attacks rig
		float scaledDeltaTime = Mathf.Min( Time.unscaledDeltaTime, 0.05f );

		// Unscaled time keeps the panels sliding while Time.timeScale is 0, and the 0.05 cap on
		// scaledDeltaTime limits each frame's step to 9 × dt of the remaining gap, at most 45
		// percent. A panel comes to 0 only when its flag is set and placement is hidden; otherwise
		// player info heads to x -600 and attacks to +600.
		if ( mPlayerInfoEnabled && !IsPedestalScreenActive() ) {
			mPlayerInfoRootGO.transform.localPosition += ( Vector3.zero - mPlayerInfoRootGO.transform.localPosition ) * 9.0f * scaledDeltaTime;
		} else {
			mPlayerInfoRootGO.transform.localPosition += ( new Vector3 ( -kHudSlideOutDistance, 0.0f, 0.0f ) - mPlayerInfoRootGO.transform.localPosition ) * 9.0f * scaledDeltaTime;
		}

		if ( mAttackSlotsEnabled && !IsPedestalScreenActive() ) {
			mAttackSlotsRootGO.transform.localPosition += ( Vector3.zero - mAttackSlotsRootGO.transform.localPosition ) * 9.0f * scaledDeltaTime;
		} else {
			mAttackSlotsRootGO.transform.localPosition += ( new Vector3 ( kHudSlideOutDistance, 0.0f, 0.0f ) - mAttackSlotsRootGO.transform.localPosition ) * 9.0f * scaledDeltaTime;
		}

		// BuffIcons
		for( int i = 0; i < mBuffs.Count; ++i )
		{
			BuffIcon buffIcon = mBuffs[i];
			// A buff first rises 28 units per second while its rise time lasts, and its label
			// shrinks from the starting scale of 2 toward 1.
			if( buffIcon.mRiseDuration > 0.0f )
			{
				buffIcon.mGO.transform.localPosition += new Vector3( 0.0f, 28.0f ) * Time.deltaTime;
				buffIcon.mLabel.transform.localScale += ( Vector3.one * 1.0f - buffIcon.mLabel.transform.localScale ) * 5.0f * Time.deltaTime;
				buffIcon.mRiseDuration -= Time.deltaTime;
			}
			else if( buffIcon.mDead )
			{
				// Dead buffs are removed and destroyed, and i is stepped back so the entry that
				// moves into this index is not skipped.
				RemoveBuff( buffIcon );
				GameObject.Destroy( buffIcon.mGO );
				--i;
			}
			else
			{
				// Resting buffs ease into a column 50 units apart by list index, so index 2 heads
				// toward y = -100. The label settles at scale 0.8 and is pushed right by 0.8 of
				// half its width plus 25, beside the icon.
				buffIcon.mGO.transform.localPosition += ( new Vector3( 0.0f, -50.0f * i ) - buffIcon.mGO.transform.localPosition ) * 10.0f * Time.deltaTime;
				buffIcon.mLabel.transform.localScale += ( Vector3.one * 0.8f - buffIcon.mLabel.transform.localScale ) * 5.0f * Time.deltaTime;
				buffIcon.mLabel.transform.localPosition += ( new Vector3( buffIcon.mLabel.width / 2.0f * 0.8f + 25.0f, 0.0f ) - buffIcon.mLabel.transform.localPosition ) * 10.0f * Time.deltaTime;
			}
		}
		
		// fadeOutFactor damps trail velocity once per frame, and collectHomingFactor is the pull
		// per second toward the trail's target.
		float fadeOutFactor = 0.93f;
		float collectHomingFactor = 0.18f;

		// GEM SPIN in
		if( mGemsRedRootTimer <= 0.0f )
		{
			// Once its timer has run out, a gem panel shrinks toward 0 until its x scale is within
			// 0.005 and then stays there.
			if( Mathf.Abs( mGemsRedGO.transform.localScale.x ) > 0.005f )
			{
				mGemsRedGO.transform.localScale += ( Vector3.zero - mGemsRedGO.transform.localScale ) * 10.0f * Time.deltaTime;
			}
		}
		else
		{
			// While the timer is positive the panel grows toward full scale, and the timer only
			// counts down once the displayed count equals the actual one. A panel therefore stays
			// up until counting ends, plus the 3 seconds set by AddPickupTrailToDisplay.
			mGemsRedGO.transform.localScale += ( Vector3.one - mGemsRedGO.transform.localScale ) * 10.0f * Time.deltaTime;
			if( mRedGemActualValue == mRedGemTickerValue )
			{
				mGemsRedRootTimer -= Time.deltaTime;
			}
		}
		
		if( mGemsYellowRootTimer <= 0.0f )
		{
			if( Mathf.Abs(mGemsYellowGO.transform.localScale.x) > 0.005f )
			{
				mGemsYellowGO.transform.localScale += ( Vector3.zero - mGemsYellowGO.transform.localScale ) * 10.0f * Time.deltaTime;
			}
		}
		else
		{
			mGemsYellowGO.transform.localScale += ( Vector3.one - mGemsYellowGO.transform.localScale ) * 10.0f * Time.deltaTime;
			if( mYellowGemActualValue == mYellowGemTickerValue )
			{
				mGemsYellowRootTimer -= Time.deltaTime;
			}
		}
		
		if( mGemsGreenRootTimer <= 0.0f )
		{
			if( Mathf.Abs(mGemsGreenGO.transform.localScale.x) > 0.005f )
			{
				mGemsGreenGO.transform.localScale += ( Vector3.zero - mGemsGreenGO.transform.localScale ) * 10.0f * Time.deltaTime;
			}
		}
		else
		{
			mGemsGreenGO.transform.localScale += ( Vector3.one - mGemsGreenGO.transform.localScale ) * 10.0f * Time.deltaTime;
			if( mGreenGemActualValue == mGreenGemTickerValue )
			{
				mGemsGreenRootTimer -= Time.deltaTime;
			}
		}

		// Update pickup trails
		for( int i = mPickupCollectTrails.Count-1; i >= 0; --i )
		{
			// The loop runs backwards so that removing an entry does not shift entries not yet
			// visited.
			PickupCollectTrail pTrail = mPickupCollectTrails[i];
			// Entries whose effect object compares equal to null are dropped. Dead trails are
			// otherwise kept in the list and simply skipped.
			if( pTrail.mTrailFx == null ) 
			{
				// Something happened with the fx
				mPickupCollectTrails.Remove( pTrail );
				continue;
			}
			
			if( !pTrail.mDead )
			{
				// Velocity is multiplied by 0.93 each frame, nudged toward the target by 0.18 × dt
				// and then added to the position. A trail therefore first drifts along its random
				// launch direction and then curves in.
				pTrail.mVelocity *= fadeOutFactor;
				pTrail.mVelocity += ( pTrail.mMoveTarget - pTrail.mTrailFx.transform.position ).normalized * collectHomingFactor * Time.deltaTime;
				pTrail.mTrailFx.transform.position += pTrail.mVelocity;
				
				// Destroy when reached target position
				if( Vector3.Distance( pTrail.mTrailFx.transform.position, pTrail.mMoveTarget ) < 0.08f )
				{
					// Within 0.08 world units of the target, the effect is passed to
					// Utils.softKillFxAndInChildren with 1.0, marked dead, and its share is added
					// to the matching actual value, which the ticker below then counts toward.
					Utils.softKillFxAndInChildren(pTrail.mTrailFx, 1.0f );
					pTrail.mDead = true;
					
					if( pTrail.mType == PickupCollectTrail.TrailType.Gold )
					{
						mGoldActualValue += pTrail.mPickupCount;
					}
					if( pTrail.mType == PickupCollectTrail.TrailType.RedGem )
					{
						mRedGemActualValue += pTrail.mPickupCount;
					}
					if( pTrail.mType == PickupCollectTrail.TrailType.GreenGem )
					{
						mGreenGemActualValue += pTrail.mPickupCount;
					}
					if( pTrail.mType == PickupCollectTrail.TrailType.YellowGem )
					{
						mYellowGemActualValue += pTrail.mPickupCount;
					}
					if( pTrail.mType == PickupCollectTrail.TrailType.Exp )
					{
						mExpActualValue += pTrail.mPickupCount;
					}
				}
			}
		}
		
		// The counters tick only while a local player exists.
		PlayerBase local = PlayerManager.GetInstance().GetLocalPlayerBase();
		if( local != null )
		{
			// Each ticker's speed per second is a fraction of the remaining gap with a lower
			// limit: gold max(125, 0.3 × gap), gems max(15, 0.4 × gap), experience max(20, 0.2 ×
			// gap). Example: gold going from 0 to 1000 starts at 300 per second and slows as the
			// gap closes, down to 125. A falling value has a negative gap, so the lower limit
			// applies.
			var expTickSpeed = (int)Mathf.Max( 125.0f, ( ( mGoldActualValue - mGoldTickerValue ) * 0.3f ) );
			var expTickRedGemSpeed = (int)Mathf.Max( 15.0f, ( ( mRedGemActualValue - mRedGemTickerValue ) * 0.4f ) );
			var expTickGreenGemSpeed = (int)Mathf.Max( 15.0f, ( ( mGreenGemActualValue - mGreenGemTickerValue ) * 0.4f ) );
			var expTickYellowGemSpeed = (int)Mathf.Max( 15.0f, ( ( mYellowGemActualValue - mYellowGemTickerValue ) * 0.4f ) );
			var expTickInventorySpeed = (int)Mathf.Max( 20.0f, ( ( mExpActualValue - mExpTickerValue ) * 0.2f ) );
			
			if( mGoldTickerValue != mGoldActualValue )
			{
				// The sign of the gap is taken before and after the step. If it flips, the step
				// went past the target, so the ticker snaps to the actual value. The label shows
				// the ticker with thousands separators.
				var oldSign = (int)Mathf.Sign( mGoldActualValue - mGoldTickerValue );
				mGoldTickerValue += expTickSpeed * oldSign * Time.deltaTime;
				var newSign = (int)Mathf.Sign( mGoldActualValue - mGoldTickerValue );
				// Reached target
				if( oldSign != newSign )
				{
					mGoldTickerValue = mGoldActualValue;
				}
				getLeftCoinLabel().text = mGoldTickerValue.ToString( "N0" );
				
				// Spin Gold 3D Icon
				if( mCoin3DRotation <= 0.0f )
				{
					// A new spin starts only once the previous one has finished, so continuous
					// gold ticking keeps the coin turning.
					mCoin3DRotation = 360.0f;
				}
			}
			
			if( mRedGemTickerValue != mRedGemActualValue )
			{
				var oldSign = (int)Mathf.Sign( mRedGemActualValue - mRedGemTickerValue );
				mRedGemTickerValue += expTickRedGemSpeed * oldSign * Time.deltaTime;
				var newSign = (int)Mathf.Sign( mRedGemActualValue - mRedGemTickerValue );
				// Reached target
				if( oldSign != newSign )
				{
					mRedGemTickerValue = mRedGemActualValue;
				}
				mGemsRedLabel.text = mRedGemTickerValue.ToString( "N0" );
			}
			
			if( mGreenGemTickerValue != mGreenGemActualValue )
			{
				var oldSign = (int)Mathf.Sign( mGreenGemActualValue - mGreenGemTickerValue );
				mGreenGemTickerValue += expTickGreenGemSpeed * oldSign * Time.deltaTime;
				var newSign = (int)Mathf.Sign( mGreenGemActualValue - mGreenGemTickerValue );
				// Reached target
				if( oldSign != newSign )
				{
					mGreenGemTickerValue = mGreenGemActualValue;
				}
				mGemsGreenLabel.text = mGreenGemTickerValue.ToString( "N0" );
			}
			
			if( mYellowGemTickerValue != mYellowGemActualValue )
			{
				var oldSign = (int)Mathf.Sign( mYellowGemActualValue - mYellowGemTickerValue );
				mYellowGemTickerValue += expTickYellowGemSpeed * oldSign * Time.deltaTime;
				var newSign = (int)Mathf.Sign( mYellowGemActualValue - mYellowGemTickerValue );
				// Reached target
				if( oldSign != newSign )
				{
					mYellowGemTickerValue = mYellowGemActualValue;
				}
				mGemsYellowLabel.text = mYellowGemTickerValue.ToString( "N0" );
			}
			
			if( mExpTickerValue != mExpActualValue )
			{
				var oldSign = (int)Mathf.Sign( mExpActualValue - mExpTickerValue );
				mExpTickerValue += expTickInventorySpeed * oldSign * Time.deltaTime;
				var newSign = (int)Mathf.Sign( mExpActualValue - mExpTickerValue );
				// Reached target
				if( oldSign != newSign )
				{
					mExpTickerValue = mExpActualValue;
				}
				
				// The bar follows the ticker, not the actual value. While experience ticks, the
				// glow rises toward full alpha and is rotated 360 × fill degrees; once the ticker
				// matches, the glow fades back toward 0.
				getLeftExperienceBar().fillAmount = CalculateExpBarFill( mExpTickerValue );

				mExpGainGlow.alpha += ( 1.0f - mExpGainGlow.alpha ) * 20.0f * Time.deltaTime;
				mExpGainGlow.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 360.0f * getLeftExperienceBar().fillAmount );
			}
			else
			{
				mExpGainGlow.alpha += ( 0.0f - mExpGainGlow.alpha ) * 20.0f * Time.deltaTime;
			}
		}

		// Update PlaceToyScreenManager
		mPlaceToyManager.Update();
		
		// The state machine runs last, after all of the frame's HUD animation.
		mStateMachine.runStates();
	}
	
	/// <summary>
	/// While a cutscene is being skipped, no fade plays and the callback runs at once with
	/// userData. Without a fader, neither the fade nor the callback happens.
	/// </summary>
	public void ScreenFadeIn( float duration, Color startColor, Color endColor, ScreenFade.OnScreenFadeInCompleted callback, System.Object userData = null )
	{
		if( mCutSceneSkipping )
		{
			callback(userData);
			return;
		}
		
		if( mScreenFade != null )
		{
			mScreenFade.FadeIn( duration, startColor, endColor, callback, userData );
		}
	}
	
	/// <summary>
	/// Follows the same skip and missing-fader rules as ScreenFadeIn.
	/// </summary>
	public void ScreenFadeOut( float duration, Color startColor, Color endColor, ScreenFade.OnScreenFadeOutCompleted callback, System.Object userData = null )
	{
		if( mCutSceneSkipping )
		{
			callback( userData );
			return;
		}
		
		if( mScreenFade != null )
		{
			mScreenFade.FadeOut( duration, startColor, endColor, callback, userData );
		}
	}
	
	public void SyncDebugButtons()
	{
	}
	
	/// <summary>
	/// Only the local player's GUID is shown. Ticker and actual are both set, so the label jumps
	/// straight to the value without counting, and the coin spin restarts.
	/// </summary>
	public void SetCoinText( string guid, int coin )
	{
		if( guid == PlayerManager.GetInstance().GetLocalNetworkGUID() )
		{
			mCoin3DRotation = 360.0f;
			
			mGoldTickerValue = coin;
			mGoldActualValue = coin;
			getLeftCoinLabel().text = coin.ToString( "N0" );
		}
	}

	/// <summary>
	/// Reads the stored shard counts from PlayerEntitlement and snaps both ticker and actual
	/// values, dropping any count still in progress. kGemMin is red, kGemShardHealth is green and
	/// kGemShardLoot is yellow, the same pairing AddPickupTrailToDisplay uses.
	/// </summary>
	public void SyncGemText() 
	{
		PlayerEntitlement entitlement = PlayerEntitlement.GetPlayerEntitlement();
		int gemRed = entitlement.GetGemShardCount( Pickup.eType.kGemMin );
		int gemGreen = entitlement.GetGemShardCount( Pickup.eType.kGemShardHealth );
		int gemYellow = entitlement.GetGemShardCount( Pickup.eType.kGemShardLoot );

		mRedGemTickerValue = gemRed;
		mGreenGemTickerValue = gemGreen;
		mYellowGemTickerValue = gemYellow;

		mRedGemActualValue = gemRed;
		mGreenGemActualValue = gemGreen;
		mYellowGemActualValue = gemYellow;
		
		mGemsRedLabel.text = gemRed.ToString( "N0" );
		mGemsGreenLabel.text = gemGreen.ToString( "N0" );
		mGemsYellowLabel.text = gemYellow.ToString( "N0" );
	}
	
	/// <summary>
	/// The range must be stored before the fill is computed, because CalculateExpBarFill reads it.
	/// The label shows exp as given, and the ticker and actual value both snap to exp.
	/// </summary>
	public void SetExperienceText( string guid, int exp, int nextExpStart, int nextExpEnd )
	{
		if( guid == PlayerManager.GetInstance().GetLocalNetworkGUID() )
		{
			UILabel expLabel = getLeftExperienceLabel();
			expLabel.text = exp.ToString("N0");
			UISprite expBar = getLeftExperienceBar();

			mExpStartValue = nextExpStart;
			mExpEndValue = nextExpEnd;
			
			expBar.fillAmount = CalculateExpBarFill( exp );
			
			mExpActualValue = exp;
			mExpTickerValue = exp;
		}
	}

	/// <summary>
	/// Maps progress through the level range onto a fill from 0.06 to 0.95. Example: start 100, end
	/// 200 and exp 150 give (50 / 100) × 0.89 + 0.06 = 0.505. The range width is cut to an int
	/// first, and the division stays in float because exp is a float.
	/// </summary>
	private float CalculateExpBarFill( float exp ) {
		var diffExp = (int)( mExpEndValue - mExpStartValue );
		return ( ( exp - mExpStartValue ) / diffExp ) * 0.89f + 0.06f;
	}

	/// <summary>
	/// Only the local player's level is shown, with thousands separators.
	/// </summary>
	public void SetLevelText( string guid, int level )
	{
		if( guid == PlayerManager.GetInstance().GetLocalNetworkGUID() )
		{
			UILabel levelLabel = getLeftLevelLabel();
			levelLabel.text = level.ToString( "N0" );
		}
	}
	
	public void ToggleDebugText( bool toggle )
	{
		mDebugLabel.enabled = toggle;
	}
	
	public void SetDebugText( string text )
	{
		mDebugLabel.text = text;
	}

	/// <summary>
	/// Switches the centre root, the placement root, the place-toy panel and the manager's UI
	/// together.
	/// </summary>
	private void EnablePlaceToy( bool toggle )
	{
		mRootGO.SetActive( toggle );
		mPlaceToyRootGO.SetActive( toggle );
		mPlaceToyGO.SetActive( toggle );
		mPlaceToyManager.EnablePlaceToyUI( toggle );
	}
	
	/// <summary>
	/// The placement root's own active flag decides whether Update keeps the player info and attack
	/// panels slid out.
	/// </summary>
	public bool IsPedestalScreenActive()
	{
		return mPlaceToyRootGO.activeSelf;
	}
	
	/// <summary>
	/// Calls HideAllButHUD(true), hides the message window, shows placement and refreshes the
	/// digital character buttons. deactivatePedestalScreen reverses the first three steps. Both
	/// methods do nothing if the placement root reference is null.
	/// </summary>
	public void activatePedestalScreen()
	{
		if( mPlaceToyRootGO != null )
		{
			UIManager.GetInstance().HideAllButHUD( true );
			UIManager.GetInstance().GetMessageWindow().Hide();
			EnablePlaceToy( true );
			SyncDigitalCharacterButtons();
		}
	}
	
	public void deactivatePedestalScreen()
	{
		if( mPlaceToyRootGO != null )
		{
			UIManager.GetInstance().HideAllButHUD( false );
			UIManager.GetInstance().GetMessageWindow().Show();
			EnablePlaceToy( false );
		}
	}
	
	public void toggleToyNotAvailableText( bool toggle )
	{
		mToyNotAvailable.SetActive( toggle );
	}
	
	/// <summary>
	/// After a fade-out, this hides placement, shows the pedestal button and fades back in from
	/// black over 1 second.
	/// </summary>
	private void OnScreenFadeOutCompleted( System.Object userData )
	{
		if( mPlaceToyRootGO != null )
		{
			EnablePlaceToy( false );
		}
		
		EnableDigitalPedestal( true );
		
		UIManager.GetInstance().ScreenFadeIn( 1.0f, Color.black, Color.black, null, null );
	}
	
	/// <summary>
	/// Each digital store button is enabled only when ToyManager does not report its toy as dead.
	/// </summary>
	private void SyncDigitalCharacterButtons()
	{
		foreach( ToyManager.eToy toy in mDigitalStoreButtons.Keys )
		{
			UIButton button = mDigitalStoreButtons[toy].button;
			bool isDead = ToyManager.GetInstance().DigitalToyIsDeadToyByToyType( toy );
			if( !isDead )
			{
				button.isEnabled = true;
			}
			else
			{
				button.isEnabled = false;
			}
		}
	}
	
	private void OnDebugPedestalButton1ClickCallback( bool isDown, object userData )
	{
		DebugPedestalClick();
	}
	
	private void OnDebugPedestalButton2ClickCallback( bool isDown, object userData )
	{
		DebugPedestalClick();
	}
	
	/// <summary>
	/// Works as a toggle: it asks ToyManager to show the pedestal screen when the placement root is
	/// inactive and to hide it otherwise.
	/// </summary>
	private void DebugPedestalClick()
	{
		if( !mPlaceToyRootGO.activeSelf )
		{
			GameSingletons.GetInstance().GetToyManager().ShowPedestalScreen();
		}
		else
		{
			GameSingletons.GetInstance().GetToyManager().HidePedestalScreen();
		}
	}
	
	private void OnDebugRemoveButton1ClickCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick ();
		GameSingletons.GetInstance().GetToyManager().PlaceDebugToy( ToyManager.eToy.None );
	}
	
	/// <summary>
	/// Each toy handler here plays the click sound and passes its own toy type to PlaceDebugToy.
	/// </summary>
	private void OnRamaClickCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick ();
		GameSingletons.GetInstance().GetToyManager().PlaceDebugToy( ToyManager.eToy.Rama );
	}
	
	private void OnHanumanClickCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick ();
		GameSingletons.GetInstance().GetToyManager().PlaceDebugToy( ToyManager.eToy.Hanuman );
	}
	
	private void OnJatayuClickCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick ();
		GameSingletons.GetInstance().GetToyManager().PlaceDebugToy( ToyManager.eToy.Jatayu );
	}
	
	private void OnMahiravanaClickCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick ();
		GameSingletons.GetInstance().GetToyManager().PlaceDebugToy( ToyManager.eToy.Mahiravana );
	}
	
	/// <summary>
	/// After eToy.None is placed, the store buttons are refreshed so that dead-state changes show.
	/// </summary>
	private void OnRemoveClickCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick ();
		GameSingletons.GetInstance().GetToyManager().PlaceDebugToy( ToyManager.eToy.None );
		SyncDigitalCharacterButtons();
	}

	private void OnSettingsButtonClickCallback(bool isDown, object userData)
	{
		// Play sound
		UIManager.GetInstance ().PlayGenericButtonClick ();
		
		UIManager.GetInstance().ShowSettingsWindow(new UIManager.OnWindowClose( UIManager.GetInstance().CloseWindow ));
	}

	/// <summary>
	/// The dragged object's name is used to look up an AttackInfoIcon, and unknown names do
	/// nothing. The slot id comes from the SlotData attached in Start, so dropping onto the third
	/// button edits slot 2 of the local player with that icon's attack ID.
	/// </summary>
	private void OnDropCallback( GameObject root, GameObject drag, object userData )
	{		
		AttackInfoIcon info = AttackInfoIcon.GetAttackInfoIcon(drag.name);
		if( info != null )
		{
			SlotData sd = userData as SlotData;
			int id = sd.id;
			string attackID = info.GetAttackInfo().mID;
			
			PlayerController pc = PlayerManager.GetInstance().GetLocalPlayerController();
			if( pc != null )
			{
				PlayerBase pb = pc.getPlayerBase();
				pb.EditAttackSlot(id,attackID);
			}
		}
	}
	
	/// <summary>
	/// The text is set whether the message is shown or hidden. mbShowMessage switches the Update
	/// pulse on or off, and the pulse resumes from wherever it last stopped.
	/// </summary>
	public void ShowHUDMessageLabel( string message, bool toShow )
	{
		mMessageGO.SetActive( toShow );
		mMessageLabel.text = message;
		mbShowMessage = toShow;
	}
	
	/// <summary>
	/// Showing resets alpha to 0 and fades in over fadeTime. Hiding jumps alpha to 1 and fades out,
	/// so a hide during a fade-in starts from full alpha. Text and colour are set in both cases.
	/// </summary>
	public void ShowLevelTitleLabel( string text, bool toShow, float fadeTime, Color c )
	{
		mLevelTitleLabel.text = text;
		mLevelTitleLabel.color = c;
		if( toShow )
		{
			mShowLevelTitleState = 0;
			mLevelTitleAlpha = 0.0f;
			mLevelTitleLabel.alpha = mLevelTitleAlpha;
			mLevelTitleBg.alpha = mLevelTitleAlpha;
			mLevelTitleFadeTime = fadeTime;
			mLevelTitleGO.SetActive( true );
		}
		else
		{
			mShowLevelTitleState = 2;
			mLevelTitleAlpha = 1.0f;
			mLevelTitleLabel.alpha = mLevelTitleAlpha;
			mLevelTitleBg.alpha = mLevelTitleAlpha * 0.5f;
			mLevelTitleFadeTime = fadeTime;
		}
	}
	
	public UILabel getLeftCoinLabel()
	{
		return (mPlayer1CoinLabel);
	}

	public GameObject getLeftCoin3D()
	{
		return (mPlayer1Coin3D);
	}
	
	public UILabel getLeftExperienceLabel()
	{
		return (mPlayer1ExperienceLabel);
	}
	
	public UISprite getLeftExperienceBar()
	{
		return (mPlayer1ExperienceBar);
	}
	
	public UILabel getLeftLevelLabel()
	{
		return (mPlayer1LevelLabel);
	}
	
	public UISprite getLeftHealthBar()
	{
		return (mPlayer1HealthBar);
	}
	
	public UISprite getLeftHealthDamageBar()
	{
		return (mPlayer1HealthDamageBar);
	}
	
	public UILabel getLeftHealthLabel()
	{
		return (mPlayer1HealthLabel);
	}
	
	/// <summary>
	/// slotID indexes the five-button array directly, so it must be 0 to 4.
	/// </summary>
	public void setPlayerAttackButtonRecharge( int slotID, string guid, float val )
	{
		if( guid == PlayerManager.GetInstance().GetLocalNetworkGUID() )
		{
			AttackButton ab = mPlayer1AttackButtons[ slotID ];
			ab.setPieValue( val );
		}
	}
	
	/// <summary>
	/// The five flags map in order to buttons 0 to 4, and only for the local player's GUID.
	/// </summary>
	public void setPlayerAttackButtonState( string guid, bool active1, bool active2, bool active3, bool active4, bool active5 )
	{
		if( guid == PlayerManager.GetInstance().GetLocalNetworkGUID() )
		{
			setAttackButtonActive( mPlayer1AttackButtons[0], active1 );
			setAttackButtonActive( mPlayer1AttackButtons[1], active2 );
			setAttackButtonActive( mPlayer1AttackButtons[2], active3 );
			setAttackButtonActive( mPlayer1AttackButtons[3], active4 );
			setAttackButtonActive( mPlayer1AttackButtons[4], active5 );
		}
	}
	
	/// <summary>
	/// Mirrors each button's x position and moves it under the other bottom anchor's Player1Active,
	/// so the row switches sides; calling it twice restores the layout. The local position is
	/// worked out before reparenting and written back after. mAttackSlotsRootGO is pointed at the
	/// new parent, so Update slides that panel from then on.
	/// </summary>
	public void TogglePlayerAttackButtons()
	{
		for( int i = 0; i < mPlayer1AttackButtons.Length; ++i )
		{
			float flippedX = -1.0f* mPlayer1AttackButtons[i].gameObject.transform.localPosition.x;
			Vector3 localPos = mPlayer1AttackButtons[i].gameObject.transform.localPosition;
			localPos.x = flippedX;
			if( mPlayer1AttackButtons[i].gameObject.transform.parent == mBottomLeftAttacksGO )
			{
				mPlayer1AttackButtons[i].gameObject.transform.parent = mBottomRightAttacksGO;
				mAttackSlotsRootGO = mBottomRightAttacksGO.gameObject;
			}
			else
			{
				mPlayer1AttackButtons[i].gameObject.transform.parent = mBottomLeftAttacksGO;
				mAttackSlotsRootGO = mBottomLeftAttacksGO.gameObject;
			}
			
			mPlayer1AttackButtons[i].gameObject.transform.localPosition = localPos;
		}
	}
	
	/// <summary>
	/// Only player 1 is tracked, so any other number returns five false values.
	/// </summary>
	public bool[] getPlayerAttackButtonStates( int player )
	{
		bool[] active = new bool[5];
		if( player == 1 )
		{
			active[0] = getAttackButtonActive( mPlayer1AttackButtons[0] );
			active[1] = getAttackButtonActive( mPlayer1AttackButtons[1] );
			active[2] = getAttackButtonActive( mPlayer1AttackButtons[2] );
			active[3] = getAttackButtonActive( mPlayer1AttackButtons[3] );
			active[4] = getAttackButtonActive( mPlayer1AttackButtons[4] );
		}
		return (active);
	}
	
	private void ShowAttackButton( AttackButton script, bool show )
	{
		if( show )
		{
			script.Show();
		}
		else
		{
			script.Hide();
		}
	}
	
	private void setAttackButtonActive( AttackButton script, bool active )
	{
		script.setActive( active );
	}
	
	private bool getAttackButtonActive( AttackButton script )
	{
		return ( script.getActive() );
	}
	
	public void setAttackButtonCount( AttackButton script, int count )
	{
		script.SetCount( count );
	}
	
	private void setAttackButtonSprite( AttackButton script, string ready )
	{
		script.setImage( ready );
	}
	
	private void setAttackButtonLock( AttackButton script, bool toggle )
	{
		script.setLock( toggle );
	}
	
	/// <summary>
	/// This overload takes a Transform that must carry an AttackButton.
	/// </summary>
	private void setAttackButtonSprite( Transform t, string ready )
	{
		AttackButton attackButton = t.GetComponent<AttackButton>();
		attackButton.setImage( ready );
	}
	
	/// <summary>
	/// Rebuilds the portrait, its offset and the attack buttons for the local player's toy. It
	/// returns early, changing nothing, if the local controller or its PlayerBase is missing.
	/// </summary>
	public void setPlayerUI(string guid)
	{
		if( guid == PlayerManager.GetInstance().GetLocalNetworkGUID() )
		{
			PlayerController pc = PlayerManager.GetInstance().GetLocalPlayerController();
			if( pc == null ) 
			{
				return;
			}
			
			ToyManager.eToy toyType = ToyManager.eToy.None;

			PlayerBase pb = pc.getPlayerBase();
			if( pb == null )
			{
				return;
			}

			toyType = pb.ToyType;
			mPlayer1Icon.spriteName = CharacterData.GetSpriteNameForToy( toyType );
			CharacterData cd = CharacterData.GetCharacterData( toyType );
			// Set icon offset
			mPlayer1Icon.transform.localPosition = cd.mPortraitOffset;

			// Get ALL attack buttons for this player
			PlayerBase.WeaponSlot[] aSlots = pb.GetWeaponsInSlots();
			for( int i = 0; i < mPlayer1AttackButtons.Length; ++i )
			{ 
				// Set basic icon
				string buttonSprite = string.Empty;
				// Buttons 0 to 3 take their icon from the toy's special attack list by index.
				// Button 4 has no entry there and takes the icon of whatever attack its slot
				// holds.
				if( i < 4 )
				{
					AttackInfo ai = cd.mSpecialAttackInfos[ i ];
					buttonSprite = ai.mIcon;
				}

				// Only display buttons with attacks.
				bool show = false;
				// A button is unlocked only when its weapon slot exists and has a non-empty attack
				// ID; otherwise it still gets its sprite but is locked. Example: an empty fifth
				// slot leaves the sprite empty and the button locked.
				if( aSlots[i] != null )
				{
					string attackID = aSlots[i].attackID;
					if( !string.IsNullOrEmpty( attackID ) ) // don't show empty slots
					{
						show = true;
					    // Is this the sword?
					    if( buttonSprite == string.Empty )
					    {
					      AttackInfo ai = AttackInfo.GetAttackInfo( attackID );
					      buttonSprite = ai.mIcon;
					    }
					}
				}
				
				// Set buttonSprite
				setAttackButtonSprite( mPlayer1AttackButtons[i], buttonSprite );
				if( !show )
				{
					setAttackButtonLock( mPlayer1AttackButtons[i], true );
				}
				else
				{
					setAttackButtonLock( mPlayer1AttackButtons[i], false );
				}
			}
		}
	}

	/// <summary>
	/// Saves eight flags in a fixed order: 0 player info, 1 pedestal button, 2 settings, 3 attack
	/// slots, 4 portrait collider, 5 settings collider, 6 level title, 7 skip button.
	/// PopCurrentState must read the same indices.
	/// </summary>
	public void PushCurrentState( string debugStackName )
	{
		HUDStack stack = new HUDStack();
		stack.debugID = debugStackName;
		stack.mSaveState[ 0 ] = mPlayerInfoEnabled;
		stack.mSaveState[ 1 ] = mDigitalPedestalRootGO.gameObject.activeSelf;
		stack.mSaveState[ 2 ] = mSettingsRootGO.gameObject.activeSelf;
		stack.mSaveState[ 3 ] = mAttackSlotsEnabled;
		stack.mSaveState[ 4 ] = mPlayer1IconButtonBoxCollider.enabled;
		stack.mSaveState[ 5 ] = mSettingsButtonBoxCollider.enabled;
		stack.mSaveState[ 6 ] = mLevelTitleGO.activeSelf;
		stack.mSaveState[ 7 ] = mSkipCutSceneButton.activeSelf;
		mHUDStacks.Push ( stack );
	}

	/// <summary>
	/// Pops the most recent snapshot, so nested pushes must be popped in reverse order, and the
	/// name passed in is not compared with the pushed one. Restoring the two slide flags makes
	/// Update ease the panels back rather than jump.
	/// </summary>
	public void PopCurrentState( string debugStackName )
	{
		Utils.Assert ( mHUDStacks.Count > 0, "PopCurrentState Stack is empty!\n" );
		HUDStack stack = mHUDStacks.Pop ();

		mPlayerInfoEnabled = stack.mSaveState[ 0 ];
		mDigitalPedestalRootGO.gameObject.SetActive( stack.mSaveState[ 1 ] );
		mSettingsRootGO.gameObject.SetActive( stack.mSaveState[ 2 ] );
		mAttackSlotsEnabled = stack.mSaveState[ 3 ];
		mPlayer1IconButtonBoxCollider.enabled = stack.mSaveState[ 4 ];
		mSettingsButtonBoxCollider.enabled = stack.mSaveState[ 5 ];
		mLevelTitleGO.SetActive( stack.mSaveState[ 6 ] );
		mSkipCutSceneButton.SetActive( stack.mSaveState[ 7 ] );
	}

	private void OnClickPlayer1Icon(bool isDown, object userData)
	{
		// Play sound
		UIManager.GetInstance ().PlayGenericButtonClick ();
		
		UIManager.GetInstance ().ShowCharacterStatWindow( UIManager.GetInstance ().CloseWindow );
	}
	
	/// <summary>
	/// A successful purchase starts an inventory query with no callbacks.
	/// </summary>
	private void purchaseSuccessCallback( OnePF.Purchase purchase )
	{
		GameSingletons.GetInstance().GetIAPStore().QueryInventory( null, null );
	}
	
	/// <summary>
	/// Any failure shows the same error dialogue; the error code and message are not displayed.
	/// </summary>
	private void purchaseFailedCallback( int errorCode, string errorMessage )
	{
		UIManager.GetInstance().ShowMessageDialogueWindow( "Error", "[FF0000]Could not make a purchase.\nPlease try again later\n[-]", true, null );
	}

	/// <summary>
	/// The inventory callbacks clear the sync flag so the Update timeout stops, then enable the
	/// dialogue's close button.
	/// </summary>
	private void queryInventorySuccessCallback()
	{
		mSyncingInventory = false;
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateMessage( "Sync successful" );
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateCloseButton( true );
	}
	
	private void queryInventoryFailedCallback()
	{
		mSyncingInventory = false;
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateMessage( "[FF0000]Could not get purchases.\nPlease try again later\n[-]" );
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateCloseButton( true );
	}

	private void OnDigitalStore_RamaClickCallback( bool isDown, object userData )
	{
		DigitalCharacterClicked( "sku_rama", ToyManager.eToy.Rama, userData as DigitalStoreButtonData );
	}
	
	private void OnDigitalStore_MahiravanaClickCallback( bool isDown, object userData )
	{
		DigitalCharacterClicked( "sku_mahiravana", ToyManager.eToy.Mahiravana, userData as DigitalStoreButtonData );
	}
	
	private void OnDigitalStore_HanumanClickCallback( bool isDown, object userData )
	{
		DigitalCharacterClicked( "sku_hanuman", ToyManager.eToy.Hanuman, userData as DigitalStoreButtonData );
	}
	
	private void OnDigitalStore_SugrivaClickCallback( bool isDown, object userData )
	{
		DigitalCharacterClicked( "sku_sugriva", ToyManager.eToy.Sugriva, userData as DigitalStoreButtonData );
	}
	
	private void OnDigitalStore_SitaClickCallback( bool isDown, object userData )
	{
		DigitalCharacterClicked( "sku_sita", ToyManager.eToy.Sita, userData as DigitalStoreButtonData );
	}
	
	private void OnDigitalStore_JatayuClickCallback( bool isDown, object userData )
	{
		DigitalCharacterClicked( "sku_jatayu", ToyManager.eToy.Jatayu, userData as DigitalStoreButtonData );
	}
	
	/// <summary>
	/// Plays the click and starts a purchase for the given SKU; success leads on to an inventory
	/// query.
	/// </summary>
	private void DigitalCharacterClicked( string sku, ToyManager.eToy toy, DigitalStoreButtonData digitalStoreButtonData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		GameSingletons.GetInstance().GetIAPStore().PurchaseProduct( sku, purchaseSuccessCallback, purchaseFailedCallback );
	}

	/// <summary>
	/// The wait dialogue opens without a close button. The restore callbacks update its message and
	/// then enable closing.
	/// </summary>
	private void OnDigitalStore_RestorePurchasesClickCallback( bool isDown, object userData )
	{
		GameSingletons.GetInstance().GetIAPStore().RestorePurchases( restorePurchasesSuccessCallback, restorePurchasesFailedCallback );
		UIManager.GetInstance().ShowMessageDialogueWindow( "Restoring purchases", "Please wait", false, null );
	}

	private void restorePurchasesSuccessCallback()
	{
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateMessage( "Restore Purchases successful" );
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateCloseButton( true );
	}

	private void restorePurchasesFailedCallback()
	{
		mSyncingInventory = false;
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateMessage( "[FF0000]Could not restore purchases.\nPlease try again later\n[-]" );
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateCloseButton( true );
	}
	
	/// <summary>
	/// userData must be an object array whose first element is the SKU string.
	/// </summary>
	private void BuyDigitalButtonCallback( bool isDown, object userData )
	{
		// Play sound
		UIManager.GetInstance ().PlayGenericButtonClick ();
		
		object[] data = (object[])userData;
		string sku = (string)data[0];
		GameSingletons.GetInstance().GetIAPStore().PurchaseProduct( sku, purchaseSuccessCallback, purchaseFailedCallback );
	}
	
	private void BuyPhysicalButtonCallback( bool isDown, object userData )
	{
		// Play sound
		UIManager.GetInstance ().PlayGenericButtonClick ();
		
		Application.OpenURL( "https://www.toy-shop.example/" );
	}
	
	/// <summary>
	/// After the demo fade-out, game input, buttons and the toy UI are all switched back on.
	/// </summary>
	private void OnScreenFadeOutDemo( object userData )
	{
		// enable gameinput
		GameManager.GetInstance().GetGameInput().Show();
		
		// enable button
		ButtonScript.ToggleButtons( true );
		
		// enable toy ui
		ToyManager.GetInstance().EnableUI( true );
	}

	private void AnalyticsSendStartDemo()
	{
		Analytics.GetInstance().SendHitEvent( "StartDemo", ToyManager.eToy.Rama.ToString() );
	}
	
	public bool IsCutScenePlaying()
	{
		return mCutScenePlaying;
	}
	
	public bool IsCutSceneSkipping()
	{
		return mCutSceneSkipping;
	}
	
	/// <summary>
	/// While this is true, ScreenFadeIn and ScreenFadeOut call their callbacks at once instead of
	/// fading.
	/// </summary>
	public void SetCutSceneSkipping( bool toggle )
	{
		mCutSceneSkipping = toggle;
	}
	
	private void OnSkipCutSceneCallback( bool isDown, object userData )
	{
		SkipCutScene( 1.0f );
	}
		
	/// <summary>
	/// Does nothing unless SetCutSceneToSkip has supplied a cutscene.
	/// </summary>
	public void SkipCutScene( float fadeDuration )
	{
		if( mSkipCutScene != null )
		{
			mSkipCutScene.Skip( fadeDuration );
		}
	}
	
	/// <summary>
	/// A non-null cutscene shows the skip button and hides the local player's pet if there is one;
	/// null hides the button.
	/// </summary>
	public void SetCutSceneToSkip( SkipCutScene skip )
	{
		mSkipCutScene = skip;
		if( skip != null )
		{
			mSkipCutSceneButton.SetActive( true );

			// remove pet from route
			Pet pet = PlayerManager.GetInstance().GetLocalPlayerBase().GetPet();
			if( pet != null )
			{
				pet.Hide();
			}
		}
		else
		{
			mSkipCutSceneButton.SetActive( false );
		}
	}
	
	private void OnDebugInfoCallback(bool isDown, object userData)
	{
		mDebugInfoLabel.enabled = !mDebugInfoLabel.enabled;
	}
	
	/// <summary>
	/// Clones the template under the buff root and places it over the local player's on-screen
	/// position, raised by 210 units with z set to 0. Label and icon are tinted with the buff
	/// colour. The label starts at scale 2; Update then animates the icon and removes it once its
	/// mDead flag is set.
	/// </summary>
	public BuffIcon AddBuff( Buff buff )
	{
		BuffIcon buffIcon = new BuffIcon();
		buffIcon.mGO = GameObject.Instantiate ( mBuffTemplate ) as GameObject;
		buffIcon.mGO.SetActive( true );
		buffIcon.mGO.transform.SetParent( mBuffRoot.transform, false );
		NGUIMath.OverlayPosition(buffIcon.mGO.transform, PlayerManager.GetInstance().GetLocalPlayerBase().transform );
		buffIcon.mGO.transform.localPosition = new Vector3( buffIcon.mGO.transform.localPosition.x, buffIcon.mGO.transform.localPosition.y, 0.0f );
		buffIcon.mGO.transform.localPosition += new Vector3( 0.0f, 210 );
		buffIcon.mLabel = buffIcon.mGO.GetComponentInChildren<UILabel>();
		buffIcon.mLabel.text = buff.mName;
		buffIcon.mLabel.color = buff.mColor;
		buffIcon.mLabel.transform.localScale = Vector3.one * 2.0f;
		buffIcon.mIcon = buffIcon.mGO.GetComponentInChildren<UISprite>();
		buffIcon.mIcon.color = buff.mColor;
		
		mBuffs.Add( buffIcon );
		return ( buffIcon );
	}
	
	public void RemoveBuff( BuffIcon buffIcon )
	{
		mBuffs.Remove( buffIcon );
	}
	
	/// <summary>
	/// Spawns homing effects that fly from a pickup to the matching HUD counter. maxTrailCount
	/// starts at 1 and is reset inside the first pass, and the loop condition reads it again, so
	/// the loop runs the computed number of times. Each trail carries val divided by that count, so
	/// the counter gains val in total once all trails arrive.
	/// </summary>
	public void AddPickupTrailToDisplay( Transform pickupTransform, Pickup.eType type, int val )
	{
		int maxTrailCount = 1;
		float travelSpeed = 0.03f;
		float angleMin = -180.0f * Mathf.Deg2Rad;
		float angleMax = 90.0f * Mathf.Deg2Rad;
		
		for( int i = 0; i < maxTrailCount; ++i )
		{
			
			PickupCollectTrail pTrail = new PickupCollectTrail();
			// The launch angle is random between -180 and 90 degrees, and the starting speed is
			// 0.03 per frame before damping.
			float randomAngle = UnityEngine.Random.value * ( angleMax - angleMin ) + angleMin;
			pTrail.mVelocity = new Vector3( Mathf.Cos( randomAngle ), Mathf.Sin( randomAngle ), 0.0f ).normalized * travelSpeed;
			
			switch( type )
			{
			case Pickup.eType.kGoldCoin:
				pTrail.mType = PickupCollectTrail.TrailType.Gold;
				pTrail.mTrailFx = GameObject.Instantiate( UnityEngine.Resources.Load<GameObject>( "Prefabs/Effects/ui_pickup_trail_gold" ) ) as GameObject;
				// Gold uses one trail per 25 plus one, capped at 8. Example: val 60 gives (int)2.4
				// + 1 = 3 trails carrying 20 each.
				maxTrailCount = Mathf.Min( 8, Mathf.Abs( (int)( val / 25.0f ) + 1 ) );
				pTrail.mMoveTarget = ( mPlayer1Coin3D.transform.position );
				pTrail.mPickupCount = (float)val / maxTrailCount;
				break;
			case Pickup.eType.kGemMin:
			case Pickup.eType.kGemShardMax:
				pTrail.mType = PickupCollectTrail.TrailType.RedGem;
				pTrail.mTrailFx = GameObject.Instantiate( UnityEngine.Resources.Load<GameObject>( "Prefabs/Effects/ui_pickup_trail_red_gem" ) ) as GameObject;
				// Gem pickups also start a 3 second display timer for their panel and use one
				// trail per gem, up to 6.
				mGemsRedRootTimer = 3.0f;
				maxTrailCount = Mathf.Min( 6, Mathf.Abs( val ) );
				pTrail.mMoveTarget = ( mGemsRedGO.transform.position );
				pTrail.mPickupCount = (float)val / maxTrailCount;
				break;
			case Pickup.eType.kGemShardHealth:
			case Pickup.eType.kGemLevel3Health:
				pTrail.mType = PickupCollectTrail.TrailType.GreenGem;
				pTrail.mTrailFx = GameObject.Instantiate( UnityEngine.Resources.Load<GameObject>( "Prefabs/Effects/ui_pickup_trail_green_gem" ) ) as GameObject;
				mGemsGreenRootTimer = 3.0f;
				maxTrailCount = Mathf.Min( 6, Mathf.Abs( val ) );
				pTrail.mMoveTarget = ( mGemsGreenGO.transform.position );
				pTrail.mPickupCount = (float)val / maxTrailCount;
				break;
			case Pickup.eType.kGemShardLoot:
			case Pickup.eType.kGemLevel3Loot:
				pTrail.mType = PickupCollectTrail.TrailType.YellowGem;
				pTrail.mTrailFx = GameObject.Instantiate( UnityEngine.Resources.Load<GameObject>( "Prefabs/Effects/ui_pickup_trail_yellow_gem" ) ) as GameObject;
				mGemsYellowRootTimer = 3.0f;
				maxTrailCount = Mathf.Min( 6, Mathf.Abs( val ) );
				pTrail.mMoveTarget = ( mGemsYellowGO.transform.position );
				pTrail.mPickupCount = (float)val / maxTrailCount;
				break;
			case Pickup.eType.kExperience:
				pTrail.mType = PickupCollectTrail.TrailType.Exp;
				pTrail.mTrailFx = GameObject.Instantiate( UnityEngine.Resources.Load<GameObject>( "Prefabs/Effects/ui_pickup_trail_exp" ) ) as GameObject;
				// Experience uses one trail per 10 plus one, capped at 6: val 37 gives 4 trails of
				// 9.25 each. At the level cap the trails still fly but add 0.
				maxTrailCount = Mathf.Min( 6, Mathf.Abs( (int)( val / 10.0f ) + 1 ) );
				pTrail.mMoveTarget = ( mPlayer1LevelLabel.transform.position );
				if( PlayerManager.GetInstance().GetLocalPlayerBase().GetLevel() == GlobalData.maxLevelCap )
				{
					pTrail.mPickupCount = 0.0f;
				}
				else
				{
					pTrail.mPickupCount = (float)val / maxTrailCount;
				}
				break;
			}
			
			// Set to be on top of coin
			NGUIMath.OverlayPosition( pTrail.mTrailFx.transform, pickupTransform );
			// The effect has just been moved over the pickup's screen position; here it is
			// flattened to z 0 and then shifted by a random offset, x from -0.08 to 0.12 and y
			// from 0.05 to 0.25.
			pTrail.mTrailFx.transform.position = new Vector3( pTrail.mTrailFx.transform.position.x, pTrail.mTrailFx.transform.position.y, 0.0f );
			pTrail.mTrailFx.transform.position += new Vector3( UnityEngine.Random.value * 0.2f - 0.08f, UnityEngine.Random.value * 0.2f - 0.1f + 0.15f, 0.0f );
			mPickupCollectTrails.Add( pTrail );
		}
	}
	
	#region
	/// <summary>
	/// A cutscene-on event pushes the HUD state and hides the panels, and an off event restores
	/// them. mCutScenePlaying makes repeated on or off events do nothing, so pushes and pops stay
	/// paired. A placed toy resyncs gems and coins, and pause and unpause deactivate and reactivate
	/// the trail effects without changing their counts.
	/// </summary>
	public void OnEvent( string eventString, string userData )
	{
		if( eventString == kEventToggleCutSceneHUDOn ) 
		{
			if( !mCutScenePlaying )
			{
				UIManager.GetInstance().GetHUDWindow().PushCurrentState( "SplineController" );
				UIManager.GetInstance().GetHUDWindow ().CutsceneHUD (true);
				mCutScenePlaying = true;
			}
		}
		else if( eventString == kEventToggleCutSceneHUDOff )
		{
			if( mCutScenePlaying )
			{
				UIManager.GetInstance().GetHUDWindow ().CutsceneHUD (false);
				UIManager.GetInstance().GetHUDWindow().PopCurrentState( "SplineController" );
				mCutScenePlaying = false;
			}
		}
		else if( eventString == "Runtime_ToyManager_ToyPlaced" )
		{
			SyncGemText();
			PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
			if( pb != null )
			{
				SetCoinText( pb.GetNetworkGUID(), pb.GetNumCoins() );
			}
		}
		else if( eventString == "Runtime_ToyManager_ToyRemoved" )
		{
		}
		else if( eventString == "game_manager_game_paused" )
		{
			for( int i = 0; i < mPickupCollectTrails.Count; ++i )
			{
				PickupCollectTrail pTrail = mPickupCollectTrails[i];
				if( pTrail.mTrailFx != null ) 
				{
					pTrail.mTrailFx.SetActive( false );
				}
			}
		}
		else if( eventString == "game_manager_game_unpaused" )
		{
			for( int i = 0; i < mPickupCollectTrails.Count; ++i )
			{
				PickupCollectTrail pTrail = mPickupCollectTrails[i];
				if( pTrail.mTrailFx != null ) 
				{
					pTrail.mTrailFx.SetActive( true );
				}
			}
		}
	}
	#endregion

	#region Structs
	/// <summary>
	/// Per-toy store button data kept in mDigitalStoreButtons; SyncDigitalCharacterButtons enables
	/// or disables its button.
	/// </summary>
	public class DigitalStoreButtonData
	{
		public UIButton button;
		public UISprite lockSprite;
		public GameObject mFreeSticker;
		public bool mFreeToday;
	}

	// Receptacle for drop data
	private class SlotData 
	{
		/// <summary>
		/// Slot index, 0 to 4, attached to each attack button's UserData in Start.
		/// </summary>
		public int id;
	}

	/// <summary>
	/// One flying pickup effect. mPickupCount is its share of the pickup, added on arrival, and
	/// mDead marks a trail that has arrived.
	/// </summary>
	private class PickupCollectTrail
	{
		public TrailType mType;
		public GameObject mTrailFx;
		public Vector3 mMoveTarget;
		public Vector3 mVelocity;
		public float mPickupCount;
		public bool mDead;
		
		public enum TrailType { Gold, RedGem, GreenGem, YellowGem, Exp }
	}
	
	private class HUDStack
	{
		public string debugID;
		/// <summary>
		/// Eight flags, indexed as listed at PushCurrentState.
		/// </summary>
		public bool[] mSaveState = new bool[8];
	}
	#endregion
	
	private Dictionary < ToyManager.eToy, DigitalStoreButtonData > mDigitalStoreButtons = new Dictionary< ToyManager.eToy, DigitalStoreButtonData >();
	/// <summary>
	/// Five buttons, indexed like the SlotData ids and the weapon slots.
	/// </summary>
	private AttackButton[] mPlayer1AttackButtons = new AttackButton[5];
	private List<BuffIcon> mBuffs = new List<BuffIcon>();
	private UISprite mPlayer1Icon;
	private ButtonScript mPlayer1IconButton;
	private UISprite mPlayer1HealthBar;
	private UISprite mPlayer1HealthDamageBar;
	private UILabel mPlayer1HealthLabel;
	private UILabel mPlayer1CoinLabel;
	private GameObject mPlayer1Coin3D;
	private UILabel mPlayer1LevelLabel;
	private UILabel mPlayer1ExperienceLabel;
	private UISprite mPlayer1ExperienceBar;
	private GameObject mMessageGO;
	private UILabel mMessageLabel;
	private GameObject mMainMenuButtonGO;
	private GameObject mDigitalCharacterRemoveGO;
	private GameObject mLevelTitleGO;
	private UISprite mLevelTitleBg;
	private UILabel mLevelTitleLabel;
	private GameObject mToyNotAvailable;
	private GameObject mBuffRoot;
	private GameObject mBuffTemplate;
	public  UILabel mDebugInfoLabel;
	private PlaceToyScreenManager mPlaceToyManager;
	private float mfLoadingIconRotationSpeed = 1.0f;
	private const float kTimeoutInventorySync = 10.0f;
	/// <summary>
	/// While set, Update counts mWaitingTimer down and reports a failed sync once it drops below
	/// zero.
	/// </summary>
	private bool mSyncingInventory;
	private float mWaitingTimer;
	private Stack<HUDStack> mHUDStacks = new Stack<HUDStack>();
	private List<ButtonScript> mButtonScripts = new List<ButtonScript>();
	private const float kHudSlideOutDistance = 600.0f; // should be bigger than any wide device
	private const float kHudSlideOutSpeed = 9.0f;
	private const float kLoadingIconMaxRotationSpeed = 35.0f;
	private StateMachine mStateMachine = new StateMachine();
	/// <summary>
	/// State ids for mStateMachine; each is registered with exactly one handler in Start.
	/// </summary>
	private const int kConnectingToHardware = 1;
	private const int kToyInGame = 2;
	private const int kReadingToyData = 3;
	private const int kPlaceToy = 4;
	private const int kToyFinishedLoading = 5;
	private const int kToyReady = 6;
	private const int kDeadToy = 7;
	private const int kDisabled = 8;
	/// <summary>
	/// Either +1 or -1: the direction of the message alpha pulse.
	/// </summary>
	private int miMessageFadeToggle = 1;
	/// <summary>
	/// -1 is idle, 0 is fade in, 1 is hold and 2 is fade out.
	/// </summary>
	private int mShowLevelTitleState = -1;
	/// <summary>
	/// Main camera position saved by state_PlaceToy and restored by CleanUpPlaceToy.
	/// </summary>
	private Vector3 mSaveMainCameraPos;
	private Collider mDebugPedestalBoxCollider;
	private Collider mPlayer1IconButtonBoxCollider;
	private BoxCollider mSettingsButtonBoxCollider;
	
	private GameObject mSelectionCursor;
	private float mCoin3DRotation = 0.0f;
	private UILabel mDebugLabel;
	private ScreenFade mScreenFade;
	private ButtonScript mCharacterBtn;
	private ButtonScript mPauseBtn;
	private GameObject mPlayerInfoRootGO;
	private GameObject mDigitalPedestalRootGO;
	private GameObject mSettingsRootGO;
	private GameObject mAttackSlotsRootGO;
	private GameObject mPlaceToyRootGO;
	private GameObject mPlaceToyGO;
	private GameObject mDeadToyGO;
	private GameObject mIntroToySeqRootGO;
	private Camera mIntroToySeqCamera;
	private GameObject mIntroToyAvatarGO;
	private GameObject mIntroToyNameGO;
	private Animator mModelAvatarAnimator;
	private IntroScript mModelAvatarIntroScript;
	/// <summary>
	/// mPlacedToy is set before the loading state and mKilledToy before the dead-toy state;
	/// mKilledToy returns to None after use.
	/// </summary>
	private ToyManager.eToy mPlacedToy;
	private ToyManager.eToy mKilledToy;
	
	private GameObject mSkipCutSceneButton;

	// CoinSlot/Gem/Exp
	private GameObject mGemsRootGO;
	private GameObject mGemsGreenGO;
	private GameObject mGemsRedGO;
	private GameObject mGemsYellowGO;
	private UILabel mGemsGreenLabel;
	private UILabel mGemsRedLabel;
	private UILabel mGemsYellowLabel;
	private float mGemsRootTimer = 0.0f;
	/// <summary>
	/// Seconds each gem panel stays up after its counter finishes; a gem pickup sets it to 3.
	/// </summary>
	private float mGemsRedRootTimer = 0.0f;
	private float mGemsGreenRootTimer = 0.0f;
	private float mGemsYellowRootTimer = 0.0f;
	private List<PickupCollectTrail> mPickupCollectTrails;
	private UIPanel mExpGainGlow;
	/// <summary>
	/// The ticker values are what the labels and the bar show, and Update moves them toward the
	/// actual values. The actual values jump on Set and Sync calls and rise as trails arrive.
	/// </summary>
	private float mGoldTickerValue;
	private float mRedGemTickerValue;
	private float mGreenGemTickerValue;
	private float mYellowGemTickerValue;
	private float mExpTickerValue;
	private float mGoldActualValue;
	private float mRedGemActualValue;
	private float mGreenGemActualValue;
	private float mYellowGemActualValue;
	private float mExpActualValue;
	/// <summary>
	/// Experience range of the current level, used by CalculateExpBarFill.
	/// </summary>
	private float mExpStartValue;
	private float mExpEndValue;

	private float mDigitalStoreButtonScrollPos;
	private Vector3 mPreviousMousePosition;

	private bool mIntroSequenceFinished;
	
	/// <summary>
	/// Parents for the attack buttons on the left and on the right.
	/// </summary>
	private Transform mBottomLeftAttacksGO;
	private Transform mBottomRightAttacksGO;

	private bool mbShowMessage = false;
	private float mfMessageInterpTime = 0.0f;
	private float mLevelTitleAlpha = 0.0f;
	private float mLevelTitleFadeTime = 0.0f;

	/// <summary>
	/// Event names that the cutscene HUD toggles listen for; they are public so senders can use the
	/// same strings.
	/// </summary>
	public const string kEventToggleCutSceneHUDOn = "toggle_cutscene_hud_on";
	public const string kEventToggleCutSceneHUDOff = "toggle_cutscene_hud_off";
	private bool mCutScenePlaying;
	private bool mCutSceneSkipping;
	private SkipCutScene mSkipCutScene;
	
	/// <summary>
	/// Slide targets: Update eases each panel onto the screen only when its flag is set and
	/// placement is hidden.
	/// </summary>
	private bool mPlayerInfoEnabled;
	private bool mAttackSlotsEnabled;
}
