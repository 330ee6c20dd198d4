/*
 * Drives the end-of-level results window. It slides a card and two scroll pieces into view, counts
 * up each level statistic in turn, and flings a star into a slot for every goal met. Start must
 * run before Open: it looks up the UI objects, counts the secret scrolls in the scene and
 * snapshots the player's tally counters, so Open can show only what was gained this run and record
 * stars, unlocks and analytics. Each frame Update copies ticker values into labels, pulses the
 * active label, launches and moves the flying stars, and advances the tickers and the fly-in state
 * machine. The tickers share one static counter that makes them run one after another, and the
 * skip button jumps that counter past all of them.
 */
using UnityEngine;

using System.Collections.Generic;


public class TallyScreenWindow : WindowBase
{
	/// <summary>
	/// One star that flies from a goal row to a slot in the main star row. The window keeps three,
	/// one per goal, and all share the same MainStars array. It stays idle with zero Velocity until
	/// TossStar gives it a launch velocity.
	/// </summary>
	class FlyByStar
	{
		public GameObject		StarGO;
		public UISprite 		StarSprite;
		public ParticleSystem	StarSpark;
		/// <summary>
		/// World-space velocity. Zero means not launched yet, which the window's Update uses to
		/// toss each star once.
		/// </summary>
		public Vector3			Velocity;
		public UISprite[]		MainStars;
		public int				StartWidth;
		public int				StartHeight;
		/// <summary>
		/// Index into MainStars of the slot this star lands in, set by TossStar from the count of
		/// stars already thrown.
		/// </summary>
		public int				AttachedToStarID;

		/// <summary>
		/// Steps the star one frame with simple Euler integration under kStarGravity, so the
		/// landing is close to, but not exactly on, the arc GetStarStartingVelocity solved for.
		/// </summary>
		public void Update()
		{
			Velocity += new Vector3(0, kStarGravity, 0) * Time.deltaTime;
			StarGO.transform.position += Velocity * Time.deltaTime;
			// Eases the sprite toward the size of the first main star at rate 5 per second. The
			// int cast truncates: a gap of 10 pixels at 60 fps gives 10*5*0.0167 = 0.83 and so no
			// change, and growth stops once the per-frame step falls below one pixel.
			StarSprite.width += (int)((MainStars[0].width - StarSprite.width) * 5 * Time.deltaTime);
			StarSprite.height += (int)((MainStars[0].height - StarSprite.height) * 5 * Time.deltaTime);

			// The landing test uses the height of MainStars[0] for every slot, not the height of
			// the attached slot, and waits until the star is falling.
			if (Velocity.y < 0 && StarGO.transform.position.y < MainStars[0].transform.position.y)
			{
				// The sound plays only while the star is still active, so it fires once even
				// though this branch runs again on every later frame.
				if (StarGO.activeInHierarchy)
				{
					SoundBank.playSound2d(Vector3.zero, 263);
				}

				StarGO.SetActive(false);
				MainStars[AttachedToStarID].gameObject.SetActive(true);
				// Start set the slot scale to 2.5. On each frame after landing this eases it
				// toward 1 at rate 10 per second, giving a shrink-in pop.
				MainStars[AttachedToStarID].gameObject.transform.localScale += (1 - MainStars[AttachedToStarID].gameObject.transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
			}
		}
	}

	/// <summary>
	/// Counts a displayed number up from TickingValue to Value over many frames. A ticker only
	/// advances while the shared TickersComplete equals its TickerOrder, and it bumps the counter
	/// when it finishes to hand over to the next order.
	/// </summary>
	class ValueTicker
	{
		/// <summary>
		/// Shared by every ticker. Open resets it to 0 and the skip handler sets it to
		/// int.MaxValue.
		/// </summary>
		public static int	TickersComplete = 0;

		private const int	kBaseTickAmount		= 1;
		private const float kTickScale			= 0.012f;
		private const float	kTickTimer			= 0.01f;
		private const float	kWaitTimer			= 0.75f;
		private const float	kTickSoundFreq		= 0.05f;

		public int			Value = 0;
		public int			TickingValue = 0;	
		public int			TickerOrder = 0;

		/// <summary>
		/// A ticker whose turn it is from the start waits 0.75*8 = 6 seconds, covering the fly-in.
		/// A ticker waiting for its turn has this reset to 0.75 each frame, so each later ticker
		/// pauses 0.75 seconds after the previous one finishes.
		/// </summary>
		private float		mTimer = kWaitTimer * 8;
		private float		mSFXTimer = 0;

		public void Update()
		{
			// Not this ticker's turn, either still waiting or already finished. Holding the timer
			// here keeps its pause from running down early.
			if (TickersComplete != TickerOrder)
			{
				mTimer = kWaitTimer;
				return;
			}

			if (mTimer <= 0)
			{
				if (mSFXTimer <= 0)
				{
					SoundBank.playSound2d(Vector3.zero, 297, 0.6f);
					mSFXTimer = kTickSoundFreq;
				}

				// The step grows with the target: Value 500 gives (int)(1 + 0.012*500) = 7 per
				// tick, while any Value below 84 gives 1. Because kTickTimer is shorter than a
				// frame, this is usually one step per Update call.
				TickingValue += (int)(kBaseTickAmount * (1 + (kTickScale * Value)));
				// A Value of 0 or less completes on the first tick after the wait, and any
				// overshoot is clamped back to Value.
				if (TickingValue >= Value)
				{
					TickingValue = Value;
					// Hands the turn to the ticker with the next TickerOrder.
					++TickersComplete;
					SoundBank.playSound2d(Vector3.zero, 298);
				}
				mTimer = kTickTimer;
			}

			mTimer -= Time.deltaTime;
			mSFXTimer -= Time.deltaTime;
		}

		public bool	TickerEqualsValue()
		{
			return TickingValue == Value;
		}

		/// <summary>
		/// True only during this ticker's turn, including its initial wait. It is false for every
		/// ticker once skip sets the counter to int.MaxValue.
		/// </summary>
		public bool	IsTicking()
		{
			return TickersComplete == TickerOrder;
		}

		/// <summary>
		/// True once every ticker up to and including this order has finished, or after skip.
		/// </summary>
		public bool IsDone()
		{
			return TickersComplete > TickerOrder;
		}
	}

	/// <summary>
	/// Downward acceleration applied to flying stars. The 3.5 in GetStarStartingVelocity is half of
	/// its magnitude.
	/// </summary>
	private const float 	kStarGravity 		= -7;
	/// <summary>
	/// Seconds a tossed star takes to reach its slot.
	/// </summary>
	private const float 	kStarFlyTime 		= 0.9f;
	private const string 	kEmptyStarString	= "ui_tally_star_empty";
	private const string 	kGoldStarString 	= "ui_tally_star"; 
	private const float		kTickingSize 		= 1.2f;
	/// <summary>
	/// Off-screen offset used as the fly-in start position for the card and scrolls.
	/// </summary>
	private const float 	kStartXPos 			= 2500.0f;
	private const float 	kTopScrollStart 	= 150.0f;
	private const float 	kBottomScrollStart 	= -100;
	private const float 	kPanelSizeStart 	= 280.0f;
	private const float 	kPanelOffsetStart 	= 350.0f;

	private const float 	kTweenFlyInSpeed 	= 6.0f;
	private const float 	kTweenOpenSpeed 	= 1.5f;

	/// <summary>
	/// State ids passed to StateMachine, keyed to the handlers registered in Start.
	/// </summary>
	private const int		kState_FlyIn			= 0;
	private const int		kState_OpeningScroll	= 2;
	private const int		kState_Complete		= 3;

	Color DARKGREEN = new Color(49.0f / 255.0f, 77.0f / 255.0f, 46.0f / 255.0f);
	Color GOLD = new Color(1.0f, 187.0f / 255.0f, 71.0f / 255.0f);

	/// <summary>
	/// These two hold the scrolls' starting local x despite their names. They are captured in Start
	/// before the fly-in moves anything, and the opening state eases back to them.
	/// </summary>
	private float mTopScrollOriginalY;
	private float mBottomScrollOriginalY;
	private float mMainCardOriginalY;
	private float mMainPanelOriginalHeight;

	/// <summary>
	/// Secret counts come from GatherSecrets and AddSecret. AtStart counts secrets collected before
	/// this run and becomes the starting value of the secrets ticker.
	/// </summary>
	private int mNumSecretsCollected;
	private int mNumSecretsCollectedAtStart;
	private int mNumTotalSecretsInLevel;

	private GameObject 		mMainCard;

	private GameObject[] 	mCollectedItemProxies = new GameObject[4];
	private UILabel[] 		mCollectedItems = new UILabel[4];

	private GameObject		mSecretsGO;
	private GameObject		mShardsGO;
	private GameObject		mSkipButtonGO;

	private UISprite    	mBackgroundScroll;
	private UIPanel     	mMainPanel;

	private GameObject  	mTopScroll;
	private GameObject  	mBottomScroll;

	private UILabel     	mSecretsLabel;
	private UILabel     	mSecretsValueLabel;
	private UISprite		mSecretsCompleteSprite;
	
	private GameObject  	mDifficultyGO;
	private UILabel 		mDifficultyValueLabel;
	private UILabel 		mDifficultyLabel;

	private GameObject  	mSpecialGoalGO;
	private UILabel 		mSpecialGoalLabel;
	private UILabel 		mSpecialGoalValue;

	/// <summary>
	/// Three slots in the main star row, filled in the order goals are met; the three small stars
	/// mark the goal rows.
	/// </summary>
	private UISprite[]		mMainStars   = new UISprite[3];
	private UISprite[]		mSmallStars  = new UISprite[3];

	private FlyByStar[]		mFlybyStars   = new FlyByStar[3];

	private AudioSource		mStingMusic;

	/// <summary>
	/// Number of stars thrown so far, which is also the index of the next free slot in mMainStars.
	/// </summary>
	private int				mStarsOwned = 0;

	StateMachine 	mStateMachine;
	/// <summary>
	/// Counted down in Update after the state machine runs. The fly-in state sets it to 3 seconds
	/// and moves on when it reaches zero.
	/// </summary>
	float			mStateTimer;

	private ValueTicker		mSecretsTicker;
	private ValueTicker		mSpecialTicker;
	private ValueTicker		mDifficultyTicker;
	private ValueTicker		mShardHealthTicker;
	private ValueTicker		mShardDamageTicker;
	private ValueTicker		mShardLootTicker;
	private ValueTicker		mGoldTicker;

	/// <summary>
	/// The player's tally counts for this level as they stood when Start ran. Open subtracts them
	/// from the current counts to get this run's gains.
	/// </summary>
	private Dictionary<string, int>		mPreLevelTallyCounter;
	private string						mPreLevelTallyLevelId;

	// Constructor
	public TallyScreenWindow()
	{
	}

	/// <summary>
	/// On entry it parks the card 2500 units to the right and both scrolls 2500 below, with the
	/// panel clip height at 280 and offset at 350. Every frame it then moves each piece a fixed
	/// fraction of its remaining distance (6 per second), so they slow as they arrive. After the 3
	/// second timer it switches to the opening state whether or not they have arrived.
	/// </summary>
	void StateFlyIn( bool firstFrame )
	{
		if (firstFrame)
		{
			mMainCard.transform.localPosition = new Vector3(kStartXPos, 0.0f, 0.0f);
			mTopScroll.transform.localPosition = new Vector3(0, -kStartXPos, kBottomScrollStart);
			mBottomScroll.transform.localPosition = new Vector3(0, -kStartXPos, kBottomScrollStart);
			mMainPanel.baseClipRegion = new Vector4(mMainPanel.baseClipRegion.x, mMainPanel.baseClipRegion.y, mMainPanel.baseClipRegion.z, kPanelSizeStart);
			mMainPanel.clipOffset = new Vector2(mMainPanel.clipOffset.x, kPanelOffsetStart);
			mStateTimer = 3.0f;
		}

		Vector3 mainCardDestination = new Vector3(0, 0, 0);
		Vector3 topScrollDestination = new Vector3(kTopScrollStart, 0, kBottomScrollStart);
		Vector3 bottomScrollDestination = new Vector3(kBottomScrollStart, 0, kBottomScrollStart);

		mMainCard.transform.localPosition += (mainCardDestination - mMainCard.transform.localPosition) * kTweenFlyInSpeed * Time.deltaTime;
		mTopScroll.transform.localPosition += (topScrollDestination - mTopScroll.transform.localPosition) * kTweenFlyInSpeed * Time.deltaTime;
		mBottomScroll.transform.localPosition += (bottomScrollDestination - mBottomScroll.transform.localPosition) * kTweenFlyInSpeed * Time.deltaTime;

		if (mStateTimer <= 0)
		{
			mStateMachine.changeState(kState_OpeningScroll);
		}
	}

	/// <summary>
	/// Unfolds the card, all at 1.5 per second: the card moves back to its original y and the
	/// scrolls to their original x, the clip height returns to its original value and the offset
	/// goes to zero, while the scrolls spin about y.
	/// </summary>
	void StateOpeningScroll( bool firstFrame )
	{
		if (firstFrame)
		{
		}

		Vector3 mainCardDestination = new Vector3(0, mMainCardOriginalY, 0);
		Vector3 topScrollDestination = new Vector3(mTopScrollOriginalY, 0, kBottomScrollStart);
		Vector3 bottomScrollDestination = new Vector3(mBottomScrollOriginalY, 0, kBottomScrollStart);
		Vector4 panelSizeDestination = new Vector4(mMainPanel.baseClipRegion.x, mMainPanel.baseClipRegion.y, mMainPanel.baseClipRegion.z, mMainPanelOriginalHeight);
		Vector2 panelOffsetDestination = new Vector2(0, 0);

		// Spin speed scales with the top scroll's remaining x distance, so it slows to nothing as
		// the scroll arrives. The top scroll spins at 30% of that amount and the bottom scroll
		// spins the full amount the other way.
		float rotationDelta = (mTopScroll.transform.localPosition.x - topScrollDestination.x) * kTweenOpenSpeed * kTweenOpenSpeed * Time.deltaTime;
		mTopScroll.transform.localEulerAngles += new Vector3(0, rotationDelta * 0.30f, 0);
		mBottomScroll.transform.localEulerAngles += new Vector3(0, -rotationDelta, 0);

		mMainCard.transform.localPosition += (mainCardDestination - mMainCard.transform.localPosition) * kTweenOpenSpeed * Time.deltaTime;
		mTopScroll.transform.localPosition += (topScrollDestination - mTopScroll.transform.localPosition) * kTweenOpenSpeed * Time.deltaTime;
		mBottomScroll.transform.localPosition += (bottomScrollDestination - mBottomScroll.transform.localPosition) * kTweenOpenSpeed * Time.deltaTime;

		mMainPanel.baseClipRegion += (panelSizeDestination - mMainPanel.baseClipRegion) * kTweenOpenSpeed * Time.deltaTime;
		mMainPanel.clipOffset += (panelOffsetDestination - mMainPanel.clipOffset) * kTweenOpenSpeed * Time.deltaTime;


		// Only the card's position is tested. The scrolls and clip region keep whatever they have
		// reached when the state switches.
		if (Vector3.Distance(mMainCard.transform.localPosition, mainCardDestination) < 8)
		{
			mStateMachine.changeState(kState_Complete);
		}

	}

	/// <summary>
	/// Idle end state. OnSkipCallback checks for it before allowing a skip.
	/// </summary>
	void StateComplete( bool firstFrame )
	{
		if (firstFrame)
		{

		}
	}

	/// <summary>
	/// Counts one more secret for this run, capped at the number GatherSecrets found. When
	/// alreadyCollected is set it also raises the count the secrets ticker starts from, so earlier
	/// finds show at once and only new ones tick up.
	/// </summary>
	public void AddSecret(bool alreadyCollected)
	{
		mNumSecretsCollected++;
		mNumSecretsCollected = Mathf.Min(mNumSecretsCollected, mNumTotalSecretsInLevel);

		if (alreadyCollected)
		{
			mNumSecretsCollectedAtStart ++;
		}
	}

	/// <summary>
	/// Tells the window base that the game should not take input while this window is up; Update
	/// also disables GameManager input every frame.
	/// </summary>
	public override bool DisableGameInput()
	{
		return true;
	}

	/// <summary>
	/// Must run before Open. It builds the state machine, looks up every label, sprite and button
	/// under the TallyScreenWindow object, captures the original layout values the states ease back
	/// to, counts the secrets and snapshots the tally counters.
	/// </summary>
	public void Start()
	{
		mStateMachine = new StateMachine();
		mStateMachine.registerStateHandler(kState_FlyIn,			StateFlyIn);
		mStateMachine.registerStateHandler(kState_OpeningScroll,	StateOpeningScroll);
		mStateMachine.registerStateHandler(kState_Complete,			StateComplete);

		GameObject topLevelGO 	= Utils.GetCenterAnchorGO();
		mRootGO = Utils.findChildRecurse(topLevelGO, "TallyScreenWindow");
		mRootGO.transform.localPosition = Vector3.zero;

		mMainCard	= Utils.findChildRecurse(mRootGO, "MainCard");

		mFlybyStars[0] = new FlyByStar();
		mFlybyStars[1] = new FlyByStar();
		mFlybyStars[2] = new FlyByStar();

		mMainPanel         = mMainCard.GetComponent<UIPanel>();
		mTopScroll         = Utils.findChildRecurse(mRootGO, "TopScroll");
		mBottomScroll      = Utils.findChildRecurse(mRootGO, "BottomScroll");
		// Captured before any state moves them, since StateFlyIn overwrites these positions on its
		// first frame.
		mTopScrollOriginalY    = mTopScroll.transform.localPosition.x;
		mBottomScrollOriginalY = mBottomScroll.transform.localPosition.x;
		mMainCardOriginalY = mMainCard.transform.localPosition.y;
		mMainPanelOriginalHeight = mMainPanel.height;

		mSecretsGO 				= Utils.findChildRecurse(mMainCard, "Secrets");
		mSecretsLabel 			= Utils.findChildRecurse(mSecretsGO, "Label").GetComponent<UILabel>();
		mSecretsValueLabel		= Utils.findChildRecurse(mSecretsGO, "ValueLabel").GetComponent<UILabel>();
		mSecretsCompleteSprite	= Utils.findChildRecurse(mSecretsGO, "Result").GetComponent<UISprite>();
		mSmallStars[0]			= Utils.findChildRecurse(mSecretsGO, "Star").GetComponent<UISprite>();

		mFlybyStars[0].StarGO 		= Utils.findChildRecurse(mSecretsGO, "FlyStar");
		mFlybyStars[0].StarSprite 	= mFlybyStars[0].StarGO.GetComponent<UISprite>();
		mFlybyStars[0].StarSpark   	= Utils.findChildRecurse(mSecretsGO, "star_sparkle").GetComponent<ParticleSystem>();
		// Fly stars stay hidden until TossStar activates them.
		mFlybyStars[0].StarGO.SetActive(false);
		mFlybyStars[0].StartWidth   = mFlybyStars[0].StarSprite.width;
		mFlybyStars[0].StartHeight	= mFlybyStars[0].StarSprite.height;

		mSpecialGoalGO			= Utils.findChildRecurse(mMainCard, "SpecialGoal");
		mSpecialGoalLabel		= Utils.findChildRecurse(mSpecialGoalGO, "Label").GetComponent<UILabel>();
		mSpecialGoalValue		= Utils.findChildRecurse(mSpecialGoalGO, "ValueLabel").GetComponent<UILabel>();
		mSmallStars[1]			= Utils.findChildRecurse(mSpecialGoalGO, "Star").GetComponent<UISprite>();
		
		mFlybyStars[1].StarGO 		= Utils.findChildRecurse(mSpecialGoalGO, "FlyStar");
		mFlybyStars[1].StarSprite 	= mFlybyStars[1].StarGO.GetComponent<UISprite>();
		mFlybyStars[1].StarSpark   	= Utils.findChildRecurse(mSpecialGoalGO, "star_sparkle").GetComponent<ParticleSystem>();
		mFlybyStars[1].StarGO.SetActive(false);
		mFlybyStars[1].StartWidth   = mFlybyStars[1].StarSprite.width;
		mFlybyStars[1].StartHeight	= mFlybyStars[1].StarSprite.height;

		mDifficultyGO			= Utils.findChildRecurse(mMainCard, "Difficulty");
		mDifficultyValueLabel	= Utils.findChildRecurse(mDifficultyGO, "ValueLabel").GetComponent<UILabel>();
		mDifficultyLabel		= Utils.findChildRecurse(mDifficultyGO, "Label").GetComponent<UILabel>();
		mSmallStars[2]			= Utils.findChildRecurse(mDifficultyGO, "Star").GetComponent<UISprite>();
		
		mFlybyStars[2].StarGO 		= Utils.findChildRecurse(mDifficultyGO, "FlyStar");
		mFlybyStars[2].StarSprite 	= mFlybyStars[2].StarGO.GetComponent<UISprite>();
		mFlybyStars[2].StarSpark   	= Utils.findChildRecurse(mDifficultyGO, "star_sparkle").GetComponent<ParticleSystem>();
		mFlybyStars[2].StarGO.SetActive(false);
		mFlybyStars[2].StartWidth   = mFlybyStars[2].StarSprite.width;
		mFlybyStars[2].StartHeight	= mFlybyStars[2].StarSprite.height;

		mShardsGO = Utils.findChildRecurse(mMainCard, "Collected");

		mCollectedItemProxies[0] = Utils.findChildRecurse(mShardsGO, "Health");
		mCollectedItems[0] = Utils.findChildRecurse(mCollectedItemProxies[0], "Label").GetComponent<UILabel>();

		mCollectedItemProxies[1] = Utils.findChildRecurse(mShardsGO, "Damage");
		mCollectedItems[1] = Utils.findChildRecurse(mCollectedItemProxies[1], "Label").GetComponent<UILabel>();

		mCollectedItemProxies[2] = Utils.findChildRecurse(mShardsGO, "Loot");
		mCollectedItems[2] = Utils.findChildRecurse(mCollectedItemProxies[2], "Label").GetComponent<UILabel>();

		mCollectedItemProxies[3] = Utils.findChildRecurse(mShardsGO, "Gold");
		mCollectedItems[3] = Utils.findChildRecurse(mCollectedItemProxies[3], "Label").GetComponent<UILabel>();

		ButtonScript buttonScript = Utils.findChildRecurse(mMainCard, "CloseButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnExitToMap;

		mSkipButtonGO = Utils.findChildRecurse(mRootGO, "SkipButton");
		buttonScript = mSkipButtonGO.GetComponent<ButtonScript>();
		buttonScript.ClickCallback = OnSkipCallback;

		mBackgroundScroll = Utils.findChildRecurse(mMainCard, "Background").GetComponent<UISprite>();

		GameObject mainStars 	= Utils.findChildRecurse(mMainCard, "Stars");

		// Main stars start hidden at 2.5 scale. A landing FlyByStar shows its slot and shrinks it
		// toward 1.
		for (int starNumber = 0; starNumber < mMainStars.Length; ++starNumber)
		{
			mMainStars[starNumber] = Utils.findChildRecurse(mainStars, "Gold" + (starNumber + 1)).GetComponent<UISprite>();
			mMainStars[starNumber].gameObject.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
			mMainStars[starNumber].gameObject.SetActive(false);
		}
		
		// All three fly stars share this one array, so AttachedToStarID indexes the common slots.
		mFlybyStars[0].MainStars = mMainStars;
		mFlybyStars[1].MainStars = mMainStars;
		mFlybyStars[2].MainStars = mMainStars;

		// The window stays hidden until Open activates mRootGO.
		Hide();

		GatherSecrets();

		// Copies the skeleton counter to get every tally key, then overwrites each key with the
		// player's count for the current level. Open indexes this by the shard, gold and
		// special-goal tally ids.
		mPreLevelTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
		mPreLevelTallyLevelId = GameSingletons.GetInstance().GetCurrentLevelID();

		foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
		{
			mPreLevelTallyCounter[tallyID] = PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(mPreLevelTallyLevelId, tallyID);
		}

		// Tickers are created here and reconfigured by each Open.
		mSecretsTicker 				= new ValueTicker();
		mSpecialTicker 				= new ValueTicker();
		mDifficultyTicker 			= new ValueTicker();
		mShardHealthTicker      	= new ValueTicker();
		mShardDamageTicker      	= new ValueTicker();
		mShardLootTicker     		= new ValueTicker();
		mGoldTicker 				= new ValueTicker();

		mStarsOwned = 0;
	}

	/// <summary>
	/// Resets the secret counts and sets the total to the number of secret-scroll pickups found in
	/// the scene at the time it runs.
	/// </summary>
	private void GatherSecrets()
	{

		mNumSecretsCollected 		= 0;
		mNumSecretsCollectedAtStart = 0;
		mNumTotalSecretsInLevel 	= 0;
		Pickup[] secretScrolls      = FindObjectsOfType<Pickup>() as Pickup[];
		
		foreach(Pickup p in secretScrolls) 
		{
			if (p.meType == Pickup.eType.kSecretScroll)
			{
				mNumTotalSecretsInLevel++;
			}
		}
	}

	/// <summary>
	/// Fills the tickers, colours goals earned in earlier runs, starts the fly-in, then writes this
	/// run's results: level progress, completion tally, analytics, the hard unlock and stars. The
	/// save data is read before SetLevelStars, so the gold styling here reflects only stars held
	/// before this run; newly met goals turn gold later, when Update tosses their star.
	/// </summary>
	public void Open(string playerID, UIManager.OnWindowClose closeCallback)
	{
        bool kBOOLTRUE = true;
		mCloseCallback = closeCallback;

		// Restarts the sequence so the health shard ticker, order 0, goes first.
		ValueTicker.TickersComplete = 0;

		UIManager.GetInstance().GetHUDWindow().PushCurrentState("TallyScreenWindow"); 		
		UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
		
		string currentLevelID	= GameSingletons.GetInstance().GetCurrentLevelID();
		LevelData levelData 	= LevelData.GetLevelDataFromLevelID(currentLevelID);

		int starInfo = 0;

		if (levelData != null)
		{
			starInfo = levelData.mStarInfo;
		}

		// Shard and gold tickers show only this run's gain, current tally minus the snapshot from
		// Start, counting up from zero. The order is health, damage, loot, gold, secrets, special,
		// then difficulty.
		mShardHealthTicker.Value         = PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, "tally_counter_health_shard")  - mPreLevelTallyCounter["tally_counter_health_shard"];
		mShardHealthTicker.TickingValue  = 0;
		mShardHealthTicker.TickerOrder   = 0;

		mShardDamageTicker.Value         = PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, "tally_counter_damage_shard")  - mPreLevelTallyCounter["tally_counter_damage_shard"];
		mShardDamageTicker.TickingValue  = 0;
		mShardDamageTicker.TickerOrder   = 1;

		mShardLootTicker.Value           = PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, "tally_counter_loot_shard")    - mPreLevelTallyCounter["tally_counter_loot_shard"];
		mShardLootTicker.TickingValue    = 0;
		mShardLootTicker.TickerOrder     = 2;

		mGoldTicker.Value                = PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, "tally_counter_gold")    - mPreLevelTallyCounter["tally_counter_gold"];
		mGoldTicker.TickingValue         = 0;
		mGoldTicker.TickerOrder          = 3;

		// Secrets tick from those collected before this run to the total collected now.
		mSecretsTicker.Value             = mNumSecretsCollected;
		mSecretsTicker.TickingValue      = mNumSecretsCollectedAtStart;
		mSecretsTicker.TickerOrder       = 4;
		
		// The special goal's value and starting point are both capped at the number required. For
		// example, with 5 required, 3 before and 8 now, it ticks from 3 to 5. starInfo falls back
		// to entry 0 when there is no LevelData.
		mSpecialTicker.Value             = Mathf.Min(LevelData.StarLookup[starInfo].NumberRequired, PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, LevelData.StarLookup[starInfo].TallyID));
		mSpecialTicker.TickingValue      = Mathf.Min(LevelData.StarLookup[starInfo].NumberRequired, mPreLevelTallyCounter[LevelData.StarLookup[starInfo].TallyID]);
		mSpecialTicker.TickerOrder       = 5;

		Debug.Log("Health shard ticker: CurrentValue: " + PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, "tally_counter_health_shard") + " | PreLevelValue: " + mPreLevelTallyCounter["tally_counter_health_shard"]  + " | Current levelid: " + currentLevelID + " | PreLevelTally levelid: " + mPreLevelTallyLevelId);
		Debug.Log("Damage shard ticker: CurrentValue: " + PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, "tally_counter_damage_shard") + " | PreLevelValue: " + mPreLevelTallyCounter["tally_counter_damage_shard"]  + " | Current levelid: " + currentLevelID + " | PreLevelTally levelid: " + mPreLevelTallyLevelId);
		Debug.Log("Loot shard ticker: CurrentValue: " + PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, "tally_counter_loot_shard") +   " | PreLevelValue: " + mPreLevelTallyCounter["tally_counter_loot_shard"]   + " | Current levelid: " + currentLevelID + " | PreLevelTally levelid: " + mPreLevelTallyLevelId);
		Debug.Log("Gold ticker: CurrentValue: " + PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID, "tally_counter_gold") +     " | PreLevelValue: " + mPreLevelTallyCounter["tally_counter_gold"]   + " | Current levelid: " + currentLevelID + " | PreLevelTally levelid: " + mPreLevelTallyLevelId);

		PlayerEntitlement.LevelSaveData levelSaveData = PlayerEntitlement.GetPlayerEntitlement().GetLevelSaveData(currentLevelID);

		if (levelSaveData != null)
		{
			// True only for the hard difficulty.
			bool hardOrNightmare 	= (PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty() == Level.eDifficulty.kHard);
			bool wonNightmare 		= levelSaveData.mStars[2] == kBOOLTRUE;

			// The difficulty goal counts as met when playing on hard or when star 2 was already
			// won. If star 2 was already won, the ticker starts at 1 and shows without ticking.
			mDifficultyTicker.Value = (hardOrNightmare || wonNightmare) ? 1 : 0;

			mDifficultyTicker.TickingValue 	= (wonNightmare) ? 1 : 0;
			mDifficultyTicker.TickerOrder    = 6;

			// Goals already starred in the save show in gold from the start.
			if (levelSaveData.mStars[0])
			{
				mSecretsValueLabel.color = GOLD;
				mSecretsValueLabel.effectStyle = UILabel.Effect.Outline8;
				mSecretsLabel.color = GOLD;
				mSecretsLabel.effectStyle = UILabel.Effect.Outline8;
				mSmallStars[0].spriteName = kGoldStarString;
			}

			if (levelSaveData.mStars[1])
			{
				mSpecialGoalValue.color = GOLD;
				mSpecialGoalValue.effectStyle = UILabel.Effect.Outline8;
				mSpecialGoalLabel.color = GOLD;
				mSpecialGoalLabel.effectStyle = UILabel.Effect.Outline8;
				mSmallStars[1].spriteName = kGoldStarString;
			}

			if (levelSaveData.mStars[2])
			{
				mDifficultyValueLabel.color = GOLD;
				mDifficultyValueLabel.effectStyle = UILabel.Effect.Outline8;
				mDifficultyLabel.color = GOLD;
				mDifficultyLabel.effectStyle = UILabel.Effect.Outline8;
				mSmallStars[2].spriteName = kGoldStarString;
			}
		}

		mSpecialGoalLabel.text		= LevelData.StarLookup[starInfo].DisplayName;

		// Runs the state machine once now, so the fly-in handler gets its first frame before
		// mRootGO is activated at the end of Open.
		mStateMachine.changeState(kState_FlyIn);
		mStateMachine.runStates();

		if (levelData != null) PlayerEntitlement.GetPlayerEntitlement().SetLevelProgress(levelData.miUnlocksTo);
 
		//add stat
		PlayerEntitlement.GetPlayerEntitlement().AddTallyCount("tally_counter_complete");

		//Send Analytics
		int completeCount = PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(currentLevelID,"tally_counter_complete");
		Analytics.GetInstance().SendHitEvent("LevelComplete", completeCount.ToString());

		if (PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty() == Level.eDifficulty.kNormal)
		{
			PlayerEntitlement.GetPlayerEntitlement().UnlockLevel(GameSingletons.GetInstance().GetCurrentLevelID(), Level.eDifficulty.kHard);
		}

		// These are the same tests Update uses to toss stars. With no secret scrolls in the level
		// the total is 0, so star 0 is always set.
		if (mSecretsTicker.Value >= mNumTotalSecretsInLevel)
		{
			PlayerEntitlement.GetPlayerEntitlement().SetLevelStars(GameSingletons.GetInstance().GetCurrentLevelID(), 0);
		}

		if (mSpecialTicker.Value >= LevelData.StarLookup[starInfo].NumberRequired)
		{
			PlayerEntitlement.GetPlayerEntitlement().SetLevelStars(GameSingletons.GetInstance().GetCurrentLevelID(), 1);
		}

		if (mDifficultyTicker.Value >= 1)
		{
			PlayerEntitlement.GetPlayerEntitlement().SetLevelStars(GameSingletons.GetInstance().GetCurrentLevelID(), 2);
		}

		// The sting plays while the background music fades out over 1.5 seconds; Update fades it
		// back in once the sting stops.
		mStingMusic = SoundBank.playSound2d(Vector2.zero, 205);

		BackgroundMusic.GetInstance().fadeout(kTweenOpenSpeed);

		mRootGO.SetActive(true);
	}


	/// <summary>
	/// Solves for the launch velocity that reaches (endX, endHeight) after timeToComplete under
	/// gravity of 7 downward. x moves at constant speed, and from end = start + vy*t - 3.5*t*t it
	/// follows that vy = (3.5*t*t + end - start)/t. Example: t 0.9, start 0, end 1 gives (2.835 +
	/// 1)/0.9 = 4.26 upward, which turns downward after about 0.61 s.
	/// </summary>
	Vector3 GetStarStartingVelocity(float startHeight, float endHeight, float startX, float endX, float timeToComplete)
	{
		float xSpeed = (endX - startX) / timeToComplete;
		float ySpeed = ((3.5f * timeToComplete * timeToComplete) + endHeight - startHeight) / timeToComplete;

		return new Vector3(xSpeed, ySpeed, 0);
	}

	/// <summary>
	/// Launches fly star starNumber toward the next free main slot, so the first goal met takes
	/// Gold1 whichever goal it is. It can run at most three times in total, since mStarsOwned
	/// indexes the three-slot arrays.
	/// </summary>
	void TossStar(int starNumber)
	{
		mSmallStars[starNumber].spriteName = kGoldStarString;
		mFlybyStars[starNumber].StarGO.SetActive(true);

		float startHeight 	= mFlybyStars[starNumber].StarGO.transform.position.y;
		float endHeight   	= mMainStars[mStarsOwned].transform.position.y;
		float startX	  	= mFlybyStars[starNumber].StarGO.transform.position.x;
		float endX		  	= mMainStars[mStarsOwned].transform.position.x;

		mFlybyStars[starNumber].Velocity = GetStarStartingVelocity(startHeight, endHeight, startX, endX, kStarFlyTime);
		mFlybyStars[starNumber].StarSpark.Emit(1);
		mFlybyStars[starNumber].AttachedToStarID = mStarsOwned;
		mStarsOwned++;
	}

	public void Update()
	{
		// Game input is forced off every frame while this window updates; Close turns it back on.
		GameManager.GetInstance().EnableInput(false);

		string currentLevelID	= GameSingletons.GetInstance().GetCurrentLevelID();
		LevelData levelData 	= LevelData.GetLevelDataFromLevelID(currentLevelID);

		int starInfo = 0;

		if (levelData != null)
		{
			starInfo = levelData.mStarInfo;
		}

		// Labels are written before the tickers advance below, so they show the previous frame's
		// values.
		mSecretsValueLabel.text		= mSecretsTicker.TickingValue 	+ 	"/" 	+ mNumTotalSecretsInLevel;
		mSpecialGoalValue.text 		= mSpecialTicker.TickingValue 	+ 	"/" 	+ LevelData.StarLookup[starInfo].NumberRequired;
		mCollectedItems[0].text		= mShardHealthTicker.TickingValue.ToString();
		mCollectedItems[1].text		= mShardDamageTicker.TickingValue.ToString();
		mCollectedItems[2].text		= mShardLootTicker.TickingValue.ToString();
		mCollectedItems[3].text		= mGoldTicker.TickingValue.ToString();
		mDifficultyValueLabel.text	= mDifficultyTicker.TickingValue 	+ 	"/" 	+ 1;

		// Each shard item, and each value label below, grows toward 1.2 during its ticker's turn
		// and eases back to 1 otherwise, at rate 10 per second.
		if (mShardHealthTicker.IsTicking())
		{
			mCollectedItemProxies[0].transform.localScale += (kTickingSize - mCollectedItemProxies[0].transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;

		}
		else
		{
			mCollectedItemProxies[0].transform.localScale += (1 - mCollectedItemProxies[0].transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}

		if (mShardDamageTicker.IsTicking())
		{
			mCollectedItemProxies[1].transform.localScale += (kTickingSize - mCollectedItemProxies[1].transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;

		}
		else
		{
			mCollectedItemProxies[1].transform.localScale += (1 - mCollectedItemProxies[1].transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}


		if (mShardLootTicker.IsTicking())
		{
			mCollectedItemProxies[2].transform.localScale += (kTickingSize - mCollectedItemProxies[2].transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;

		}
		else
		{
			mCollectedItemProxies[2].transform.localScale += (1 - mCollectedItemProxies[2].transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}

		if (mGoldTicker.IsTicking())
		{
			mCollectedItemProxies[3].transform.localScale += (kTickingSize - mCollectedItemProxies[3].transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;

		}
		else
		{
			mCollectedItemProxies[3].transform.localScale += (1 - mCollectedItemProxies[3].transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}

		if (mSecretsTicker.IsTicking())
		{
			mSecretsValueLabel.transform.localScale += (kTickingSize - mSecretsValueLabel.transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}
		else
		{
			mSecretsValueLabel.transform.localScale += (1 - mSecretsValueLabel.transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}

		if (mSpecialTicker.IsTicking())
		{
			mSpecialGoalValue.transform.localScale += (kTickingSize - mSpecialGoalValue.transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}
		else
		{
			mSpecialGoalValue.transform.localScale += (1 - mSpecialGoalValue.transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}

		if (mDifficultyTicker.IsTicking())
		{
			mDifficultyValueLabel.transform.localScale += (kTickingSize - mDifficultyValueLabel.transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}
		else
		{
			mDifficultyValueLabel.transform.localScale += (1 - mDifficultyValueLabel.transform.localScale.x) * 10f * Time.deltaTime * Vector3.one;
		}

		// A goal's star is tossed once its ticker has finished and the goal is met. Zero Velocity
		// marks a star not yet launched, and the flight keeps updating on every later frame.
		if (mSecretsTicker.Value >= mNumTotalSecretsInLevel && mSecretsTicker.IsDone())
		{
			if (mFlybyStars[0].Velocity == Vector3.zero)
			{
				SoundBank.playSound2d(Vector3.zero,261);
				TossStar(0);
				mSecretsValueLabel.color = GOLD;
				mSecretsValueLabel.effectStyle = UILabel.Effect.Outline8;
				mSecretsLabel.color = GOLD;
				mSecretsLabel.effectStyle = UILabel.Effect.Outline8;
			}
			mFlybyStars[0].Update();			
		}

		if (mSpecialTicker.Value >= LevelData.StarLookup[starInfo].NumberRequired && mSpecialTicker.IsDone())
		{
			if (mFlybyStars[1].Velocity == Vector3.zero)
			{
				SoundBank.playSound2d(Vector3.zero,261);
				TossStar(1);
				mSpecialGoalValue.color = GOLD;
				mSpecialGoalValue.effectStyle = UILabel.Effect.Outline8;
				mSpecialGoalLabel.color = GOLD;
				mSpecialGoalLabel.effectStyle = UILabel.Effect.Outline8;
			}

			mFlybyStars[1].Update();			
		}

		if (mDifficultyTicker.Value >= 1 && mDifficultyTicker.IsDone())
		{
			if (mFlybyStars[2].Velocity == Vector3.zero)
			{
				SoundBank.playSound2d(Vector3.zero,261);
				TossStar(2);
				mDifficultyValueLabel.color = GOLD;
				mDifficultyValueLabel.effectStyle = UILabel.Effect.Outline8;
				mDifficultyLabel.color = GOLD;
				mDifficultyLabel.effectStyle = UILabel.Effect.Outline8;
			}

			mFlybyStars[2].Update();			
		}

		// Runs once, because clearing mStingMusic stops the fade-in from repeating.
		if (mStingMusic != null && mStingMusic.isPlaying == false)
		{
			BackgroundMusic.GetInstance().fadein(2.0f);
			mStingMusic = null;
		}

		// With its order of 6, the highest, the difficulty ticker being done means every ticker is
		// done and skipping has no further use.
		if (mDifficultyTicker.IsDone())
		{
			mSkipButtonGO.SetActive(false);
		}

		mSecretsTicker.Update();
		mSpecialTicker.Update();
		mShardHealthTicker.Update();
		mShardDamageTicker.Update();
		mShardLootTicker.Update();
		mGoldTicker.Update();
		mDifficultyTicker.Update();

		// The state machine runs before the timer is decremented, so StateFlyIn's 3 seconds are
		// counted from the frame after entry.
		mStateMachine.runStates();
		mStateTimer -= Time.deltaTime;
	}

	/// <summary>
	/// Undoes Open's HUD and input changes and hides the window. The close callback runs once and
	/// is then cleared; without one, UIManager closes the window.
	/// </summary>
	public void Close()
	{
		UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
		UIManager.GetInstance().GetHUDWindow().PopCurrentState("TallyScreenWindow");

		GameManager.GetInstance().EnableInput(true);

		Hide();

		if (mCloseCallback != null)
		{
			mCloseCallback();
			mCloseCallback = null;
		}
		else
		{
			UIManager.GetInstance().CloseWindow();
		}
	}

	/// <summary>
	/// Close button handler: closes the window, then loads the map screen.
	/// </summary>
	private void OnExitToMap(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		Close();
		GameSingletons.GetInstance().SwitchLevel("MapScreen", null, false);
	}

	/// <summary>
	/// Skip finishes all counting at once, but it is accepted only after the card has fully opened.
	/// </summary>
	private void OnSkipCallback(bool isDown, object userData)
	{
		if (mStateMachine.currentState() != kState_Complete)
		{
			return;
		}
	
		mSkipButtonGO.SetActive(false);

		// int.MaxValue makes every ticker report done and none ticking. Ticker Update then takes
		// its early return each frame, so the counter is never incremented past this value. Stars
		// for met goals are tossed on the next Update.
		ValueTicker.TickersComplete = int.MaxValue;

		mSecretsTicker.TickingValue = mSecretsTicker.Value;
		mSpecialTicker.TickingValue = mSpecialTicker.Value;
		mShardHealthTicker.TickingValue = mShardHealthTicker.Value;
		mShardDamageTicker.TickingValue = mShardDamageTicker.Value;
		mShardLootTicker.TickingValue = mShardLootTicker.Value;
		mGoldTicker.TickingValue = mGoldTicker.Value;
		mDifficultyTicker.TickingValue = mDifficultyTicker.Value;
	}
}
