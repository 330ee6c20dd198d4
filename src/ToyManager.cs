/*
 * Tracks which toy figure sits on the reader and whether play uses physical or digital toys, and
 * runs a per-frame state machine from start-up and hardware connection through the pedestal
 * (place-toy) screen, tag reading and loading into play, with a dead-toy branch. Reader messages
 * and simulated placements all enter through tagCallback, which sets the current toy type and tag
 * that the state handlers poll on their next run. Initialize must run before the first Update: it
 * registers the handlers and creates the hardware wrapper. Update then drives everything each
 * frame: deferred tag commits, battery checks, digital stamina timers, cached-health regeneration
 * and the pause LED timeout, with the state machine last. Coins are taken off a figure on read and
 * reach the account only after a successful write.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ToyManager {
    /// <summary>
    /// kAutoSave requests a commit every kAutoSaveDelay (120 s) of toy-in-game time;
    /// kAutoSaveIfDirty checks every kAutoSaveIfDirtyDelay (10 s) and commits only if
    /// SetAutoSaveDirty was called since the last check.
    /// </summary>
    public enum eAutoSaveMode
    {
        kAutoSave,
        kAutoSaveIfDirty
    }

	/// <summary>
	/// Values 1 to 10 index the per-toy arrays sized by MaxToys (11), so slot 0 is never filled by
	/// a type. Any is a wildcard honoured by IsToyTypeEqual and lies outside those arrays; ToyCount
	/// is an alias of MaxToys.
	/// </summary>
	public enum eToy
	{
		None = -1,
		Rama = 1,
		Mahiravana = 2,
		Hanuman = 3,
		Sugriva = 4,
		Sita = 5,
		Jatayu = 6,
		Anjana = 7,
		Lakshmana = 8,
		Indrajit = 9,
		Ravana = 10,
		MaxToys = 11,
        Any = 12,
        ToyCount = MaxToys
	};

	/// <summary>
	/// Hero, God and Villain take 0 to 2; Any is the wildcard used by IsToyClassEqual, and
	/// GetToyClassFromString only ever returns the three named classes or None.
	/// </summary>
	public enum eToyClass
	{
        None = -1,
        Hero,
        God,
        Villain,
        Max,
        Any
	};

    public enum eMode
    {
      /// <summary>
      /// kInvalid means no mode has been chosen yet; changeToStateConnectingToHardware sends that
      /// case to the digital/physical selection state.
      /// </summary>
      kInvalid = -1,
      kPhysical,
      kDigital,
      kOverride     // HUDWindow reads it; nothing sets this mode.
    }
    /// <summary>
    /// Static, so the mode is one value shared by every ToyManager and outlives any single
    /// instance; stateSelectDigitalPhysical reads it directly, all other code goes through
    /// GetToyMode and SetToyMode.
    /// </summary>
    static private eMode mToyMode = eMode.kInvalid;

    private DalnoviaWrapper mDalnovia = null;
    private UIManager mUIManager;


    public const string kToyPlaced = "Runtime_ToyManager_ToyPlaced";
    public const string kToyRemoved = "Runtime_ToyManager_ToyRemoved";
    /// <summary>
    /// Countdown shared by statePreStart (start-up wait) and stateConnectingToHardware (connection
    /// timeout); each of them reloads it on its first frame.
    /// </summary>
    private float mfDelay = 0.0f;
    
    private eAutoSaveMode mAutoSaveMode = eAutoSaveMode.kAutoSave;

    /// <summary>
    /// Time left before the next autosave check in stateToyInGame; reloaded to 120 s or 10 s
    /// depending on mAutoSaveMode.
    /// </summary>
    private float mfAutoSaveTimer = kAutoSaveDelay;
    /// <summary>
    /// Set by SetAutoSaveDirty and consumed either by the kAutoSaveIfDirty check or by switching
    /// back to kAutoSave, which requests a commit at once.
    /// </summary>
    private bool mAutoSaveIsDirty = false;

    /// <summary>
    /// Set only once the tag data has been read (TagDataRead); between TagDetected and that point
    /// mCurrentToyType is known but this stays null, which is what stateToyFinishedLoading waits
    /// on.
    /// </summary>
    private ToyNfcTag mCurrentToyTag = null;
    private eToy mCurrentToyType = eToy.None;

    /// <summary>
    /// Both arrays are indexed by eToy value. Debug tags are rebuilt on every Start; digital tags
    /// survive Start and are saved and loaded by SaveToFile and LoadFromFile.
    /// </summary>
    private ToyNfcTag[] mDebugToyTags = new ToyNfcTag[(int)eToy.MaxToys];
    private ToyNfcTag[] mDigitalToyTags = new ToyNfcTag[(int)eToy.MaxToys];

	/// <summary>
	/// IDs of figures killed this session; a listed figure goes straight to the dead-toy state when
	/// detected, until ReviveAllToys or the next Start empties the list.
	/// </summary>
	private List<ToyId> mDeadToys = new List<ToyId>();
	/// <summary>
	/// Read by stateDeadToy for the HUD; TagRemoved nulls it, which lets stateDeadToy fall back to
	/// the place-toy screen.
	/// </summary>
	private ToyId mLastKilledToyId = null;

    private bool mbEnableUI = true;
    /// <summary>
    /// Value of mbEnableUI saved by PauseUI and restored by UnpauseUI.
    /// </summary>
    private bool mbPrevUIState = true;
    
    /// <summary>
    /// Lets the low-battery label be shown or hidden only when the state changes, not on every
    /// check.
    /// </summary>
    private bool mbBatteryWarningOn = false;
    private float mfLowBatteryWarningDelay = kLowBatteryWarningDelay;

    private StateMachine mStateMachine = new StateMachine();

    /// <summary>
    /// Set by autosave and by the coin transfer on read, and acted on at the start of the next
    /// Update, so several requests in one frame produce a single commit.
    /// </summary>
    private bool mbRequestedToyTagDataCommit = false;

    /// <summary>
    /// Non-zero only while coins taken off the figure are waiting for a write result in
    /// tagCallback.
    /// </summary>
    private int mToyGoldToGlobalGoldTransferAmount = 0;

    public delegate void WriteSuccessCallback();
    public delegate void WriteFailedCallback(string errorMsg);
    /// <summary>
    /// One pair of callbacks for the pending write; each commit or reset replaces the pair, and
    /// both are cleared after either write result.
    /// </summary>
    private WriteSuccessCallback mWriteSuccessCallback = null;
    private WriteFailedCallback mWriteFailedCallback = null;

    /// <summary>
    /// Health and regeneration rate remembered per figure ID, so a figure that is off the pedestal
    /// keeps regenerating in Update and its value can be read back with GetToyCachedHealth.
    /// </summary>
    private class SavedToyHealth
    {
        public ToyId mToyId;
        public int mHealth;
        public float mRegen;
    }

    private List<SavedToyHealth> mToyHealthCache = new List<SavedToyHealth>();
    /// <summary>
    /// With the 10 s tick in Update, mRegen times 0.1 times 10 means each tick adds about mRegen
    /// health, truncated to an int.
    /// </summary>
    private const float kCacheHealthRegenModifier = 0.1f;
    private const float kCacheHealthBaseRegen = 0.0f;

    /// <summary>
    /// Digital toy timers run from 900 down to 0 while playable, then jump to -900 and count up to
    /// 0 before resetting to 900, so 15 minutes of stamina alternate with 15 minutes of refresh.
    /// </summary>
    private const float kToyStaminaTime = 900.0f;
    private const float kToyRefreshTime = -900.0f;

    /// <summary>
    /// Counts down to the next cached-health regeneration tick in Update; starting at 0 makes the
    /// first tick happen on the first Update.
    /// </summary>
    private float mCacheHealthRegenTimer = 0.0f;
    
    /// <summary>
    /// The instance lives in GameSingletons; this only forwards to it.
    /// </summary>
    public static ToyManager GetInstance()
    {
        return GameSingletons.GetInstance().GetToyManager();
    }
    
    /// <summary>
    /// Besides building the tags, this empties the health cache and, through createDebugToyTags,
    /// the dead-toy list.
    /// </summary>
    public void Start()
    {
        createDebugToyTags();
        createDigitalToyTags();
        mToyHealthCache.Clear();
    }

    /// <summary>
    /// Overwrites slots Rama through Ravana with fresh physical-category debug tags, one per type;
    /// slot 0 stays null.
    /// </summary>
    private void createDebugToyTags()
    {
		clearDeadToys();
		for (int i = (int) eToy.Rama; i < (int) eToy.MaxToys; ++i)
        {
			mDebugToyTags[i] = ToyNfcTag.debugCreateTag(	i, 
														ToyId.eToyCategory.kPhysicalToy,
														1,
														0,
														(byte)i);
        }
    }

    /// <summary>
    /// Unlike the debug tags, an existing digital tag (for example one restored by LoadFromFile) is
    /// kept, but the timer of every slot from 1 to 10 is reset to full stamina.
    /// </summary>
    private void createDigitalToyTags()
    {
		for (int i = (int)eToy.Rama; i < (int)eToy.MaxToys; ++i) {
			if (mDigitalToyTags[i] == null) {
				mDigitalToyTags[i] = ToyNfcTag.debugCreateTag(i, 
														ToyId.eToyCategory.kDigitalToy,
														1,
														0,
														(byte)i);
			}
			mDigitalToyTimers[i] = kToyStaminaTime;
		}
    }

	private void clearDeadToys()
	{
		mDeadToys.Clear();
	}

    /// <summary>
    /// Must run before the first Update: registers every state handler, enters kState_Prestart,
    /// creates the hardware wrapper and routes its messages into tagCallback.
    /// </summary>
    public void Initialize()
    {
        mStateMachine.registerStateHandler(kState_Prestart, statePreStart);
        mStateMachine.registerStateHandler(kState_ConnectingToHardware, stateConnectingToHardware);
        mStateMachine.registerStateHandler(kState_ToyInGame, stateToyInGame);
        mStateMachine.registerStateHandler(kState_PlaceToy, statePlaceToy);
        mStateMachine.registerStateHandler(kState_ReadingToyData, stateReadingToyData);
        mStateMachine.registerStateHandler(kState_ToyFinishedLoading, stateToyFinishedLoading);
        mStateMachine.registerStateHandler(kState_ToyReady, stateToyReady);
        mStateMachine.registerStateHandler(kState_DeadToy, stateDeadToy);
		mStateMachine.registerStateHandler(kState_SelectDigitalPhysical, stateSelectDigitalPhysical);
        mStateMachine.registerStateHandler(kState_Disabled, stateDisabled);

        mStateMachine.changeState(kState_Prestart);

        mDalnovia = new DalnoviaWrapper();
        mDalnovia.initialize();
        mDalnovia.setDelegates(tagCallback);

        mCurrentToyTag = null;
        mCurrentToyType = eToy.None;

        mbBatteryWarningOn = false;
        mfLowBatteryWarningDelay = kLowBatteryWarningDelay;

        mUIManager = UIManager.GetInstance();

    }

    /// <summary>
    /// Input is accepted only in kState_ToyInGame, so the pedestal, loading, dead-toy and disabled
    /// states all block it.
    /// </summary>
    public bool canProcessPlayerInput()
    {
        if (mStateMachine.currentState() == kState_ToyInGame)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing while the UI is disabled or the place-toy state is already active, so
    /// changeState is not called again for the active state.
    /// </summary>
    public void ShowPedestalScreen()
    {
        if (mbEnableUI)
        {
            if (mStateMachine.currentState() != kState_PlaceToy)
            {
                mStateMachine.changeState(kState_PlaceToy);
            }
        }
    }

    /// <summary>
    /// Unconditional, unlike ShowPedestalScreen: pops the HUD state and forces kState_ToyInGame
    /// even with no toy placed; stateToyInGame then returns to place-toy on its next run if the
    /// type is None and the UI is enabled.
    /// </summary>
    public void HidePedestalScreen()
    {
        deactivatePedestalScreen();
        mStateMachine.changeState(kState_ToyInGame);
    }

    public void EnableUI(bool toggle)
    {
        mbEnableUI = toggle;
    }

    /// <summary>
    /// Pauses do not nest: a second PauseUI before UnpauseUI saves false, so UnpauseUI then leaves
    /// the UI disabled.
    /// </summary>
    public void PauseUI()
    {
        mbPrevUIState = mbEnableUI;
        EnableUI(false);
    }

    public void UnpauseUI()
    {
        EnableUI(mbPrevUIState);
    }

    /// <summary>
    /// Sends the same pair of messages the reader would, detected then read, so the state machine
    /// sees an ordinary placement; None simulates removal. Only Rama to Ravana have tags.
    /// </summary>
    public void PlaceDebugToy(eToy toy)
    {
		ToyNfcTag tag = null;
		if (toy != eToy.None) {
			tag = mDebugToyTags[(int)toy];
			tagCallback(DalnoviaWrapper.eMessage.TagDetected, tag);
			tagCallback(DalnoviaWrapper.eMessage.TagDataRead, tag);
		} else {
			tagCallback(DalnoviaWrapper.eMessage.TagRemoved, null);
		}
    }

	/// <summary>
	/// Same as PlaceDebugToy, but uses the persistent digital tags whose data SaveToFile keeps.
	/// </summary>
	public void PlaceDigitalToy(eToy toy)
    {
		ToyNfcTag tag = null;
		if (toy != eToy.None) {
			tag = mDigitalToyTags[(int)toy];
			tagCallback(DalnoviaWrapper.eMessage.TagDetected, tag);
			tagCallback(DalnoviaWrapper.eMessage.TagDataRead, tag);
		} else {
			tagCallback(DalnoviaWrapper.eMessage.TagRemoved, null);
		}
    }

    public eToy GetCurrentToyType()
    {
        return mCurrentToyType;
    }

    public ToyNfcTag GetCurrentToyTag()
    {
        return mCurrentToyTag;
    }

    public bool HasToy()
    {
        return mCurrentToyTag != null;
    }

    /// <summary>
    /// Seconds accumulated in Update since the last ResetToyTimeInGame; the value is -1 until the
    /// first reset.
    /// </summary>
    public float GetToyTimeInGame() { return mfToyTimeInGame;  }

    /// <summary>
    /// Runs only from Update once a commit was requested. Callbacks are stored first so the write
    /// result in tagCallback can report through them; with no tag loaded only the failure callback
    /// fires. Entitlements are saved to file alongside the tag commit.
    /// </summary>
    private void CommitToyDataToTag(WriteSuccessCallback resetSuccess, WriteFailedCallback resetFailed)
    {
        mWriteSuccessCallback = resetSuccess;
        mWriteFailedCallback = resetFailed;

        if (mCurrentToyTag != null)
        {
            mDalnovia.commitDataToTag();
            PlayerEntitlement.GetPlayerEntitlement().SaveEntitlementsToFile();
        } else
        {
            if (mWriteFailedCallback != null)
            {
                mWriteFailedCallback("No Toy found");
            }
        }
    }

    /// <summary>
    /// Deferred: the write is started at the beginning of the next Update.
    /// </summary>
    public void RequestCommitToyDataToTag()
    {
        mbRequestedToyTagDataCommit = true;
    }

    public bool isConnected()
    {
        return mDalnovia.isConnected();
    }

    /// <summary>
    /// The raw level is clamped to 0 to 100 before it is returned as a float, e.g. 130 gives 100
    /// and -5 gives 0.
    /// </summary>
    public float getBatteryLevel()
    {
        int batteryLevel = mDalnovia.getLastBatteryLevel();
        batteryLevel = Mathf.Clamp(batteryLevel, 0, 100);
        return batteryLevel;
    }

    /// <summary>
    /// A reset is attempted only with a loaded tag, real hardware and physical mode; if any is
    /// missing, or resetTagData returns false, the failure callback gets "No Toy found". A started
    /// write reports through TagDataWriteEnd or TagDataWriteError.
    /// </summary>
    public void resetToyTag(WriteSuccessCallback resetSuccess, WriteFailedCallback resetFailed)
    {
        mWriteSuccessCallback = resetSuccess;
        mWriteFailedCallback = resetFailed;

        bool writing = false;

        if (mCurrentToyTag != null && DalnoviaControllerAPI.runningWithRealHardware() && GetInstance().GetToyMode() == eMode.kPhysical)
        {
            writing = mDalnovia.resetTagData();
        }
        
        if (!writing)
        {
            if (mWriteFailedCallback != null)
            {
                mWriteFailedCallback("No Toy found");
            }
        }

    }
    
    /// <summary>
    /// Seconds the connect window stays open before falling back to the digital/physical choice.
    /// </summary>
    private const float kTimeoutFromHardwareConnectToSelectDigitalPhysical = 30.0f;
    private const float kAutoSaveDelay = 120.0f;
    private const float kAutoSaveIfDirtyDelay = 10.0f;
    private const float kLowBatteryWarningDelay = 360.0f;

    /// <summary>
    /// The warning turns on below 1 and off above 1; a reading of exactly 1 keeps whichever state
    /// is current.
    /// </summary>
    private const int kMinViableBatteryLevel = 1;

    /// <summary>
    /// Switching to kAutoSave requests a commit at once if changes were marked dirty, so they are
    /// not held back by the longer 120 s interval; either mode restarts the timer at its own delay.
    /// </summary>
    public void SetAutoSaveMode(eAutoSaveMode mode)
    {
        mAutoSaveMode = mode;

        if (mAutoSaveMode == eAutoSaveMode.kAutoSave)
        {
            if (mAutoSaveIsDirty)
            {
                mAutoSaveIsDirty = false;
                RequestCommitToyDataToTag();
            }

            mfAutoSaveTimer = kAutoSaveDelay;
        }
        else if (mAutoSaveMode == eAutoSaveMode.kAutoSaveIfDirty)
        {
            mfAutoSaveTimer = kAutoSaveIfDirtyDelay;
        }
    }

    public void SetAutoSaveDirty()
    {
        mAutoSaveIsDirty = true;
    }

    /// <summary>
    /// Order matters: a pending commit is started first, the hardware and timers are updated next,
    /// and the state machine runs last so its handlers see this frame's tag messages and mode.
    /// </summary>
    public void Update()
    {
        if (mbRequestedToyTagDataCommit)
        {
            CommitToyDataToTag(null, null);
            mbRequestedToyTagDataCommit = false;
        }

        // Polling the wrapper may deliver tag messages into tagCallback; in physical mode the
        // battery is checked every 360 s.
        if (DalnoviaControllerAPI.runningWithRealHardware())
        {
          mDalnovia.update();

          if (GetInstance().GetToyMode() == eMode.kPhysical)
          {
            mfLowBatteryWarningDelay -= UnityEngine.Time.deltaTime;
            if (mfLowBatteryWarningDelay <= 0.0f)
            {
                mfLowBatteryWarningDelay = kLowBatteryWarningDelay;

                int batteryLevel = mDalnovia.getLastBatteryLevel();
                if (!mbBatteryWarningOn && batteryLevel < kMinViableBatteryLevel)
                {
                    mbBatteryWarningOn = true;
                    UIManager.GetInstance().GetHUDWindow().ShowHUDMessageLabel("Ashikor battery level is low", mbBatteryWarningOn);
                }
                else if (mbBatteryWarningOn && batteryLevel > kMinViableBatteryLevel)
                {
                    mbBatteryWarningOn = false;
                    UIManager.GetInstance().GetHUDWindow().ShowHUDMessageLabel("Ashikor battery level is low", mbBatteryWarningOn);
                }
            }
          }

          // A digital session ends as soon as the reader starts scanning: the toy is removed, demo
          // mode is left, and play switches to physical mode and the place-toy (or disabled)
          // state.
          if (GetToyMode() == eMode.kDigital && mDalnovia.isScanning())
          {
             tagCallback(DalnoviaWrapper.eMessage.TagRemoved, null);

             if (GameSingletons.GetInstance().IsDemoMode())
             {
                GameSingletons.GetInstance().SetDemoMode(false);
             }

             SetToyMode(eMode.kPhysical);

             setEyesLedState_PlaceToy();
             setDetectionZonePlaceToyCycle();

             if (mbEnableUI)
             {
                 mStateMachine.changeState(kState_PlaceToy);
             } else
             {
                 mStateMachine.changeState(kState_Disabled);
             }
          }

        } else
        {
            // Without real hardware, digital stamina timers advance; e.g. a timer at 0.01 with a
            // 0.02 s frame drops below zero and becomes -900, and one at -0.01 becomes 900 once it
            // passes zero.
            if (GetToyMode() == eMode.kDigital)
            {
                for (int i = 0; i < mDigitalToyTimers.Length; ++i )
                {
                    float timer = mDigitalToyTimers[i];

                    if (timer > 0.0f)
                    {
                        timer -= Time.deltaTime;
                        if (timer < 0.0f)
                        {
                            timer = kToyRefreshTime;
                        }
                    }
                    else
                    {
                        timer += Time.deltaTime;
                        if (timer > 0.0f)
                        {
                            timer = kToyStaminaTime;
                        }
                    }
                    mDigitalToyTimers[i] = timer;
                }
            }
        }

        // Update the cache health
        float cacheToyHealthRegenTimer = kAutoSaveIfDirtyDelay;
        // Every 10 s (kAutoSaveIfDirtyDelay reused as the tick length), each cached figure other
        // than the one on the pedestal gains (int)(mRegen × 0.1 × 10); e.g. regen 2.5 adds 2. No
        // health is added while no tag is loaded, but the timer still reloads, and no upper bound
        // is applied here.
        if (mCacheHealthRegenTimer <= 0.0f)
        {
            if (mCurrentToyTag != null)
            {
                foreach (SavedToyHealth savedToyHealth in mToyHealthCache)
                {
                    if (!ToyId.compare(savedToyHealth.mToyId, mCurrentToyTag.Id))
                    {
                        savedToyHealth.mHealth += (int)((float)savedToyHealth.mRegen * kCacheHealthRegenModifier * cacheToyHealthRegenTimer);
                    }
                }
            }

            mCacheHealthRegenTimer = cacheToyHealthRegenTimer;
        }


        mCacheHealthRegenTimer -= UnityEngine.Time.deltaTime;

        // Counts even with no toy placed; statePlaceToy resets it when a toy is accepted and
        // AnalyticsSendToyUsage resets it on removal.
        mfToyTimeInGame += UnityEngine.Time.deltaTime;

        // Debug overlay text only; a state ID not listed shows as "error".
        string currentLoggingState = "error";
        switch(mStateMachine.currentState())
        {
            case kState_Prestart: currentLoggingState = "prestart"; break;
            case kState_ConnectingToHardware: currentLoggingState = "connecting"; break;
            case kState_ToyInGame: currentLoggingState = "toy_in_game"; break;
            case kState_PlaceToy: currentLoggingState = "place_toy"; break;
            case kState_ReadingToyData: currentLoggingState = "reading_toy_data"; break;
            case kState_ToyFinishedLoading: currentLoggingState = "toy_finished_loading"; break;
            case kState_ToyReady: currentLoggingState = "toy_ready"; break;
            case kState_DeadToy: currentLoggingState = "dead_toy"; break;
            case kState_SelectDigitalPhysical: currentLoggingState = "select_digital_physical"; break;
            case kState_Disabled: currentLoggingState = "disabled"; break;
        }
        GameManager.GetInstance().AddDebugText("toymanager state: " + currentLoggingState);
        GameManager.GetInstance().AddDebugText("current tag type: " + mCurrentToyType.ToString());

        // After 60 s of real time paused, the figure's LEDs are turned off once; on unpause they
        // are restored and the counter reset. The counter is reset only after reaching the limit,
        // so shorter pauses add up toward it.
        const float kPauseUIResetTime = 60.0f * 1;

        if (GameManager.GetInstance().IsGamePaused())
        {
            // Detect Pause and all that
            if (mfGamePausedDuration < kPauseUIResetTime)
            {
                mfGamePausedDuration += UnityEngine.Time.unscaledDeltaTime;
                if (mfGamePausedDuration >= kPauseUIResetTime)
                {
                    TurnOffDalnoViaLEDs();
                }
            }
        }
        else
        {
            if (mfGamePausedDuration >= kPauseUIResetTime)
            {
                ResumeDalnoViaLEDs();
                mfGamePausedDuration = 0.0f;
            }
        }


        mStateMachine.runStates();
    }

    private float mfGamePausedDuration = 0.0f;

    /// <summary>
    /// State IDs handed to the StateMachine; each maps to one handler registered in Initialize and
    /// to a debug name in Update.
    /// </summary>
    private const int kState_Prestart = 1;
    private const int kState_ConnectingToHardware = 2;
    private const int kState_ToyInGame = 3;
    private const int kState_PlaceToy = 4;
    private const int kState_ReadingToyData = 5;
    private const int kState_ToyFinishedLoading = 6;
    private const int kState_ToyReady = 7;
    private const int kState_DeadToy = 8;
    private const int kState_SelectDigitalPhysical = 9;
    private const int kState_Disabled = 10;

    /// <summary>
    /// Waits 2 s with real hardware or 0.1 s without, then goes to hardware connection or straight
    /// to place-toy (or disabled). Setting the delay to 0 after it fires makes this block run only
    /// once.
    /// </summary>
    private void statePreStart(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            if (DalnoviaControllerAPI.runningWithRealHardware())
            {
                mfDelay = 2.0f;
            } else
            {
                mfDelay = 0.1f;
            }
        }
        if (mfDelay > 0.0f)
        {
            mfDelay -= Time.deltaTime;
            if (mfDelay <= 0.0f)
            {

                if (DalnoviaControllerAPI.runningWithRealHardware())
                {
                    changeToStateConnectingToHardware();
                } else
                {
                    if (mbEnableUI)
                    {
                        mStateMachine.changeState(kState_PlaceToy);
                    } else
                    {
                        mStateMachine.changeState(kState_Disabled);
                    }
                }
                mfDelay = 0.0f;
            }
        }
    }

    /// <summary>
    /// Picks the next step by mode: digital skips the hardware and goes to place-toy or disabled,
    /// an unset mode asks the player through kState_SelectDigitalPhysical, and physical connects.
    /// Also used after a lost connection.
    /// </summary>
    private void changeToStateConnectingToHardware()
    {
        if (GetToyMode() == eMode.kDigital)
        {
            if (mbEnableUI)
            {
                mStateMachine.changeState(kState_PlaceToy);
            } else
            {
                mStateMachine.changeState(kState_Disabled);
            }
        } else if (GetToyMode() == eMode.kInvalid)
        {
			mStateMachine.changeState(kState_SelectDigitalPhysical);
        } else
        {
            mStateMachine.changeState(kState_ConnectingToHardware);
        }
    }

    /// <summary>
    /// In demo mode this re-routes every frame through changeToStateConnectingToHardware without
    /// connecting.
    /// </summary>
    private void stateConnectingToHardware(bool bFirstFrame)
    {
        if (GameSingletons.GetInstance().IsDemoMode())
        {
            changeToStateConnectingToHardware();
            return;
        }

        // First frame: starts connecting, shows the HUD state and arms the 30 s timeout.
        if (bFirstFrame)
        {
          mDalnovia.connect();

          UIManager.GetInstance().GetHUDWindow().ToyManager_SetState_ConnectingToHardware();
 
          mfDelay = kTimeoutFromHardwareConnectToSelectDigitalPhysical;
        }
        
        // The timeout runs on unscaled time, only with the UI enabled and only on frames where the
        // connect window is already open; when it expires the window is closed and the player
        // chooses digital or physical.
        if (mbEnableUI)
        {
            if (!UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetConnectToAshikorWindow()))
            {
                UIManager.GetInstance().ShowConnectToAshikorWindow(UIManager.GetInstance().CloseWindow);
            } else
            {
                mfDelay -= UnityEngine.Time.unscaledDeltaTime;
                if (mfDelay < 0.0f)
                {
                    if (UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetConnectToAshikorWindow()))
                    {
                        UIManager.GetInstance().GetConnectToAshikorWindow().Close();
                    }

				    mStateMachine.changeState(kState_SelectDigitalPhysical);
                }
            }
        }

        // Scanning means the reader is ready, which ends this state whatever the timeout says.
        if (mDalnovia.isScanning())
        {
            // Close Window
            if (UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetConnectToAshikorWindow()))
            {
                UIManager.GetInstance().GetConnectToAshikorWindow().Close();
            }

            if (mbEnableUI)
            {
                mStateMachine.changeState(kState_PlaceToy);
            } else
            {
                mStateMachine.changeState(kState_Disabled);
            }

            setEyesLedState_PlaceToy();
            setDetectionZonePlaceToyCycle();

        }
    }
    
	/// <summary>
	/// Keeps the choice window open while the UI is enabled and waits for one of two outcomes: the
	/// reader starts scanning, which selects physical mode, or mToyMode becomes kDigital. In the
	/// digital case the window is closed only when no StartScreen instance exists.
	/// </summary>
	private void stateSelectDigitalPhysical(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mDalnovia.connect();
		}

		if (mbEnableUI && !UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetSelectDigitalPhysicalWindow()))
		{
			UIManager.GetInstance().ShowSelectDigitalPhysicalWindow(UIManager.GetInstance().CloseWindow);
		}

		if (mDalnovia.isScanning())
		{
            SetToyMode(eMode.kPhysical);
			// Close Window
            setEyesLedState_PlaceToy();
			setDetectionZonePlaceToyCycle();

			if (UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetSelectDigitalPhysicalWindow()))
			{
				UIManager.GetInstance().GetSelectDigitalPhysicalWindow().Close();
			}

			if (mbEnableUI)
			{
				mStateMachine.changeState(kState_PlaceToy);
			}
			else
			{
				mStateMachine.changeState(kState_Disabled);
			}

		}

		if (mToyMode == eMode.kDigital)
        {
            if (StartScreen.GetInstance() == null)
            {
                // Close Window
                if (UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetSelectDigitalPhysicalWindow()))
                {
                    UIManager.GetInstance().GetSelectDigitalPhysicalWindow().Close();
                }
            }

            if (mbEnableUI)
            {
                mStateMachine.changeState(kState_PlaceToy);
            }
            else
            {
                mStateMachine.changeState(kState_Disabled);
            }
      }
	}

    /// <summary>
    /// Once the UI is re-enabled, play resumes only when a tag is loaded and the local player base
    /// exists; every other case goes to place-toy.
    /// </summary>
    private void stateDisabled(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            UIManager.GetInstance().GetHUDWindow().ToyManager_SetState_Disabled();
        }

        if (mbEnableUI)
        {
            if (mCurrentToyTag == null)
            {
                mStateMachine.changeState(kState_PlaceToy);
            } else
            {
                if (PlayerManager.GetInstance().GetLocalPlayerBase() != null)
                {
                    Debug.Log("Player base found! Going to state toy in game");
                    mStateMachine.changeState(kState_ToyInGame);
                }
                else
                {
                    Debug.Log("Player base not found! Going to state place toy");
                    mStateMachine.changeState(kState_PlaceToy);
                }
            }
        }
    }
    
    /// <summary>
    /// Autosave runs on unscaled time and only with a loaded tag. In kAutoSave mode a commit is
    /// requested every 120 s; in kAutoSaveIfDirty mode the dirty flag is checked and cleared every
    /// 10 s, e.g. SetAutoSaveDirty at 3 s leads to a commit at the 10 s check.
    /// </summary>
    private void stateToyInGame(bool bFirstFrame)
    {

        if (bFirstFrame)
        {
            UIManager.GetInstance().GetHUDWindow().setState_ToyInGame();
        }

        if (mCurrentToyTag != null)
        {
            mfAutoSaveTimer -= UnityEngine.Time.unscaledDeltaTime;

            if (mfAutoSaveTimer <= 0.0f)
            {
                bool performAutoSave = false;

                if (mAutoSaveMode == eAutoSaveMode.kAutoSave)
                {
                    performAutoSave = true;
                    mfAutoSaveTimer = kAutoSaveDelay;
                }
                else if (mAutoSaveMode == eAutoSaveMode.kAutoSaveIfDirty)
                {
                    performAutoSave = mAutoSaveIsDirty;
                    mAutoSaveIsDirty = false;
                    mfAutoSaveTimer = kAutoSaveIfDirtyDelay;
                }

                if (performAutoSave)
                {
                    RequestCommitToyDataToTag();
                }
            }
        }

        // With the UI disabled a removed toy leaves the state here until something else changes
        // it.
        if (mCurrentToyType == eToy.None)
        {
            if (mbEnableUI)
            {
                mStateMachine.changeState(kState_PlaceToy);
            }
        }
    }

    /// <summary>
    /// First frame sets up the pedestal: HUD, a local player controller if none exists, game pause
    /// and place-toy LEDs. Later frames wait for an enabled toy type; a refused type only shows the
    /// not-available text and keeps waiting.
    /// </summary>
    private void statePlaceToy(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            activatePedestalScreen();

            UIManager.GetInstance().GetHUDWindow().ToyManager_SetState_PlaceToy();
            
            string localGuid = PlayerManager.GetInstance().GetLocalNetworkGUID();
            if (PlayerManager.GetInstance().GetPlayerController(localGuid) == null)
            {
                PlayerManager.GetInstance().CreatePlayerController(localGuid);
            }

            GameManager.GetInstance().PauseGame(true);

            setEyesLedState_PlaceToy();
            setDetectionZonePlaceToyCycle();
        }

        // Hides the not-available text again once a refused toy has been removed.
        if (mCurrentToyType == eToy.None)
        {
            UIManager.GetInstance().GetHUDWindow().toggleToyNotAvailableText(false);
        }

        if (mbEnableUI)
        {
            if (mCurrentToyType != eToy.None)
            {
                if (!IsToyEnabled(mCurrentToyType))
                {
                    UIManager.GetInstance().GetHUDWindow().toggleToyNotAvailableText(true);
                }
                else
                {
                    setLedsForToy();

                    string toyName = GetStringFromToyType(mCurrentToyType);
                    // The stored name is all lower case and must be non-empty; the first letter is
                    // capitalised to match the encyclopedia key. Enabled types with no string
                    // entry would make Substring throw here.
                    toyName = toyName.Substring(0, 1).ToUpper() + toyName.Substring(1);
                    PlayerEntitlement.GetPlayerEntitlement().EntitleEncyclopediaData(EncyclopediaData.NameToDataTable[toyName].FirstPage);
                    // Play time counts from acceptance, so the analytics sent on removal cover
                    // this figure only.
                    ResetToyTimeInGame();
                    mStateMachine.changeState(kState_ReadingToyData);
                }
            }
        } else
        {
            // Do something if deactivated
            deactivatePedestalScreen();
            mStateMachine.changeState(kState_Disabled);
        }
    }

    /// <summary>
    /// Spends one frame showing the reading HUD, then moves on to loading, or back to place-toy if
    /// the toy was removed in the meantime.
    /// </summary>
    private void stateReadingToyData(bool bFirstFrame)
    {
        bool asserted = true;
        if (bFirstFrame)
        {
            UIManager.GetInstance().GetHUDWindow().ToyManager_SetState_ReadingToyData(mCurrentToyType);
        }
        else 
        {
            if (mCurrentToyType == eToy.None)
            {
                Utils.Assert(mbEnableUI == asserted, "Inside stateReadingToyData without allowing UI to be shown");
                // This won't be a safe assumption
                mDalnovia.turnOffEyesLed();
                mDalnovia.turnOffDetectionZoneLed();

                mStateMachine.changeState(kState_PlaceToy);
                deactivatePedestalScreen();
            }
            else
            {
                mStateMachine.changeState(kState_ToyFinishedLoading);
            }
        }
    }

    /// <summary>
    /// Waits until TagDataRead has set mCurrentToyTag; if the type is cleared first, the LEDs are
    /// turned off and the pedestal screen starts over.
    /// </summary>
    private void stateToyFinishedLoading(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            UIManager.GetInstance().GetHUDWindow().ToyManager_SetState_ToyFinishedLoading();
        }
        else
        {
            if (mCurrentToyTag != null)
            {
                mStateMachine.changeState(kState_ToyReady);
            } else if (mCurrentToyType == eToy.None)
            {
                // This won't be a safe assumption
                mDalnovia.turnOffEyesLed();
                mDalnovia.turnOffDetectionZoneLed();

                mStateMachine.changeState(kState_PlaceToy);
                deactivatePedestalScreen();
            }
        }
    }

    /// <summary>
    /// Polls the HUD each frame until its intro is done, then leaves the pedestal, switches the
    /// local player to the toy type, fires kToyPlaced and unpauses the game.
    /// </summary>
    private void stateToyReady(bool bFirstFrame)
    {
        if (UIManager.GetInstance().GetHUDWindow().isToyIntroDone())
        {
            UIManager.GetInstance().GetHUDWindow().ToyManager_SetState_ToyReady();
            
            deactivatePedestalScreen();
            PlayerManager.GetInstance().SwitchPlayer(PlayerManager.GetInstance().GetLocalNetworkGUID(), mCurrentToyType);

            EventManager.GetInstance().TriggerEvent(kToyPlaced, null);

            GameManager.GetInstance().PauseGame(false);
            mStateMachine.changeState(kState_ToyInGame);
        }
    }

    /// <summary>
    /// Entered through setDeadToyState and held while the dead figure stays on the pedestal.
    /// Removal normally changes state directly in tagCallback; the checks below cover a disabled UI
    /// or an already cleared mLastKilledToyId.
    /// </summary>
    private void stateDeadToy(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            activatePedestalScreen();
            UIManager.GetInstance().GetHUDWindow().ToyManager_SetState_DeadToy((eToy)mLastKilledToyId.ToyType);

            GameManager.GetInstance().PauseGame(false);
        }

        // Avoid null pointer crashes if we were in bad state
        if (mbEnableUI == false)
        {
            deactivatePedestalScreen();
            mStateMachine.changeState(kState_Disabled);
        } else if (mLastKilledToyId == null)
        {
            deactivatePedestalScreen();
            mStateMachine.changeState(kState_PlaceToy);
        }
    }

    /// <summary>
    /// Place-toy eye pattern, sent only when running with real hardware.
    /// </summary>
    private void setEyesLedState_PlaceToy()
    {
        if (DalnoviaControllerAPI.runningWithRealHardware())
        {
            mDalnovia.cycleEyesLed(0, 0, 34, 255, 255, 255, 2);
        }
    }

    /// <summary>
    /// Chooses the LED colours by toy type, with several types sharing one set; a type matching no
    /// branch, None included, leaves the LEDs unchanged. Unlike setEyesLedState_PlaceToy there is
    /// no real-hardware check.
    /// </summary>
    private void setLedsForToy()
    {
        if (mCurrentToyType == eToy.Rama)
        {
            mDalnovia.turnOnDetectionZoneLed(0, 255, 255);
            mDalnovia.cycleEyesLed(0, 85, 85, 0, 255, 255, 2);
        }
        else if (mCurrentToyType == eToy.Hanuman || mCurrentToyType == eToy.Anjana)
        {
            mDalnovia.turnOnDetectionZoneLed(255, 0, 255);
            mDalnovia.cycleEyesLed(85, 0, 85, 255, 0, 255, 2);
        }
        else if (mCurrentToyType == eToy.Mahiravana || mCurrentToyType == eToy.Indrajit || mCurrentToyType == eToy.Ravana)
        {
            mDalnovia.turnOnDetectionZoneLed(255, 0, 0);
            mDalnovia.cycleEyesLed(85, 0, 0, 255, 0, 0, 2);
        }
        else if (mCurrentToyType == eToy.Sugriva || mCurrentToyType == eToy.Lakshmana)
        {
            mDalnovia.turnOnDetectionZoneLed(255, 255, 0);
            mDalnovia.cycleEyesLed(85, 85, 0, 255, 255, 0, 2);
        }
        else if (mCurrentToyType == eToy.Sita || mCurrentToyType == eToy.Jatayu)
        {
            mDalnovia.turnOnDetectionZoneLed(0, 255, 0);
            mDalnovia.cycleEyesLed(0, 85, 0, 0, 255, 0, 2);
        }
        
    }


    /// <summary>
    /// Sent without a real-hardware check, unlike the eye pattern above.
    /// </summary>
    private void setDetectionZonePlaceToyCycle()
    {
        mDalnovia.cycleDetectionZoneLed(255, 255, 255, 0, 255, 4);
    }

    /// <summary>
    /// Each activation pushes a "ToyManager" HUD state that deactivatePedestalScreen pops under the
    /// same name, hides the HUD and switches to the pedestal music.
    /// </summary>
    private void activatePedestalScreen()
    {
        UIManager.GetInstance().GetHUDWindow().PushCurrentState("ToyManager");
        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
        BackgroundMusic.GetInstance().crossfadeToClip(Resources.Load<AudioClip>("Audio/Music/vanity_closet"), 1.0f);
        mUIManager.activatePedestalScreen();

        GameSingletons.GetInstance().GetUIManager().SyncDebugButtons();
    }

    private void deactivatePedestalScreen()
    {
        UIManager.GetInstance().GetHUDWindow().PopCurrentState("ToyManager");
        BackgroundMusic.GetInstance().resumeLevelMusic(1.5f);
        mUIManager.deactivatePedestalScreen();
    }
    
    /// <summary>
    /// Single entry point for reader messages and simulated placements. TagDetected sets only the
    /// type, TagDataRead sets the tag and reconciles XP and coins, and removal, lost connection and
    /// read errors clear both. The state handlers act on these fields on their next run.
    /// </summary>
    private void tagCallback(DalnoviaWrapper.eMessage message, ToyNfcTag tag)
    {
        switch (message)
        {
            case DalnoviaWrapper.eMessage.LostConnection:
                mCurrentToyTag = null;
                mCurrentToyType = eToy.None;
				PlayerManager.GetInstance().SwitchPlayer(PlayerManager.GetInstance().GetLocalNetworkGUID(), ToyManager.eToy.None);
                changeToStateConnectingToHardware();
                break;

            case DalnoviaWrapper.eMessage.TagDetected:
                {
                    if (mCurrentToyType != eToy.None)
                    {
                        // Our last tag was removed and the new one was put in place.
                        // Let's force a remove
                        tagCallback(DalnoviaWrapper.eMessage.TagRemoved, null);
                    }
                    mCurrentToyType = (eToy) tag.ToyType;
                    // The tag stays null until TagDataRead, so the loading states wait for it.
                    mCurrentToyTag = null;

                    PlayerEntitlement.GetPlayerEntitlement().FirstTimeToyUsed(mCurrentToyType);

                    // Only seven types have sound bank names here; a tag of any other type loads
                    // no sound bank.
                    if (ToyToStringMap.ContainsKey(mCurrentToyType))
                    {
                        SoundBankData.LoadSoundBank(ToyToStringMap[mCurrentToyType]);
                    }

                    // A dead figure is sent to the dead-toy state only while the UI is enabled;
                    // otherwise only its type and sound bank are set here.
                    if (IsDeadToy(tag.Id) && mbEnableUI)
                    {
                        setDeadToyState(tag);
                    }
                }
                break;

            case DalnoviaWrapper.eMessage.TagRemoved:
                {
                    // Unloads only when the tag data had been read and the type has a bank name.
                    if (mCurrentToyTag != null && ToyToStringMap.ContainsKey(mCurrentToyType))
                    {
                        SoundBankData.UnloadSoundBank(ToyToStringMap[mCurrentToyType]);
                    }

                    // Runs before the type is cleared, since it reports mCurrentToyType.
                    AnalyticsSendToyUsage();
                    mLastKilledToyId = null;
                    mCurrentToyTag = null;
                    mCurrentToyType = eToy.None;
                    PlayerManager.GetInstance().SwitchPlayer(PlayerManager.GetInstance().GetLocalNetworkGUID(), ToyManager.eToy.None);

                    // Skipped when already in place-toy, so that state's first-frame setup is not
                    // redone.
                    if (mbEnableUI && mStateMachine.currentState() != kState_PlaceToy)
                    {
                        if (UIManager.GetInstance().GetHUDWindow().IsPedestalScreenActive())
                        {
                            deactivatePedestalScreen();
                        }
                        mStateMachine.changeState(kState_PlaceToy);
                    }
                    
                    EventManager.GetInstance().TriggerEvent(kToyRemoved, null);
                }
                break;

            case DalnoviaWrapper.eMessage.TagDataRead:
                {
                    mCurrentToyType = (eToy)tag.ToyType;
                    mCurrentToyTag = tag;

                    PlayerEntitlement entitlement = PlayerEntitlement.GetPlayerEntitlement();

                    // -1 from either cache means no record exists for this figure's UUID.
                    int lastSavedExp = entitlement.GetLastSavedExpCache(tag.Id.getUUIDAsUint());
                    int actualExp = entitlement.GetActualExpCache(tag.Id.getUUIDAsUint());

                    // Coins on the figure are zeroed here and the total is held until the write
                    // finishes. They reach the account only in TagDataWriteEnd; a write error
                    // puts them back on the tag, and a read error drops the held amount, which the
                    // figure still holds.
                    if (tag.Coins != 0)
                    {
                        mToyGoldToGlobalGoldTransferAmount = tag.Coins;

                        tag.Coins = 0;

                        RequestCommitToyDataToTag();
                    }

                    // When the tag still holds the XP last written, the newer in-memory value goes
                    // onto it; e.g. last saved 100, actual 150 and tag 100 give tag 150. If the
                    // tag differs (e.g. 120), its value replaces both cached values.
                    if (lastSavedExp != -1 && actualExp != -1)
                    {
                        if (tag.XP != lastSavedExp)
                        {
                            // Toy has different exp for some, reason. just initialize with that
                            lastSavedExp = tag.XP;
                            actualExp = tag.XP;
                        }
                        else
                        {
                            // Toy is the same with what we are expecting
                            // use our calculated exp
                            tag.XP = actualExp;
                        }
                    }
                    else
                    {
                        // First sight of this figure: both caches start from the tag's XP.
                        lastSavedExp = tag.XP;
                        actualExp = tag.XP;
                    }

                    entitlement.SetLastSavedExpCache(tag.Id.getUUIDAsUint(), lastSavedExp);
                    entitlement.SetActualExpCache(tag.Id.getUUIDAsUint(), actualExp);
                }
                
                break;

            case DalnoviaWrapper.eMessage.TagDataReadError:
                {
                    // A failed read drops the placement, so the loading states fall back to
                    // place-toy.
                    mCurrentToyTag = null;
                    mCurrentToyType = eToy.None;
                    mToyGoldToGlobalGoldTransferAmount = 0;
                }
                break;

            case DalnoviaWrapper.eMessage.TagDataWriteBegin:
                {
                    UIManager.GetInstance().ShowSaveToyWindow();
                }
                break;

            case DalnoviaWrapper.eMessage.TagDataWriteEnd:
                {
                    UIManager.GetInstance().HideSaveToyWindow();

                    PlayerEntitlement entitlement = PlayerEntitlement.GetPlayerEntitlement();
                    // The tag now holds this XP, so it becomes the last saved value compared on
                    // the next read.
                    entitlement.SetLastSavedExpCache(tag.Id.getUUIDAsUint(), tag.XP);

                    // Apply any gold changes
                    if (mToyGoldToGlobalGoldTransferAmount != 0)
                    {
                        // E.g. an account of 40 with 25 held becomes 65; the HUD coin text is
                        // updated only if a local player base exists.
                        int coins = entitlement.GetCoins();
                        coins = coins + mToyGoldToGlobalGoldTransferAmount;

                        PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
                        if (player != null)
                        {
                            UIManager.GetInstance().SetCoinText(player.GetNetworkGUID(), coins);
                        }

                        entitlement.SetCoins(coins);
                        entitlement.SetDirty();
                        mToyGoldToGlobalGoldTransferAmount = 0;
                    }

                    if (mWriteSuccessCallback != null)
                    {
                        mWriteSuccessCallback();
                    }

                    mWriteSuccessCallback = null;
                    mWriteFailedCallback = null;
                }
                break;

            case DalnoviaWrapper.eMessage.TagDataWriteError:
                {
                    UIManager.GetInstance().HideSaveToyWindow();

                    if (mWriteFailedCallback != null)
                    {
                        mWriteFailedCallback("Could not write to Toy");
                    }

                    mWriteSuccessCallback = null;
                    mWriteFailedCallback = null;
                    // The figure still holds the coins, so they go back on the tag, and a later
                    // write of its dirty pages keeps them there for the next read.
                    tag.Coins += mToyGoldToGlobalGoldTransferAmount;
                    mToyGoldToGlobalGoldTransferAmount = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Sends a "ToyUsed" hit as type:number, where the number is the accumulated seconds times
    /// kAutoSaveIfDirtyDelay, truncated; e.g. 12.5 s gives Rama:125. Nothing is sent without a toy
    /// type.
    /// </summary>
    public void AnalyticsSendToyUsage()
    {
        if (mCurrentToyType != eToy.None)
        {
            int timeDiffInMinutes = (int)(mfToyTimeInGame * kAutoSaveIfDirtyDelay);
            Analytics.GetInstance().SendHitEvent("ToyUsed", mCurrentToyType.ToString() + ":" + timeDiffInMinutes.ToString());
            ResetToyTimeInGame();
        }
    }

    public void ResetToyTimeInGame()
    {
        mfToyTimeInGame = 0.0f;
    }

    /// <summary>
    /// Matches the full ID through ToyId.compare, so only that same figure counts, not another of
    /// the same type.
    /// </summary>
    private bool IsDeadToy(ToyId toyId)
	{
		foreach (ToyId deadToyId in mDeadToys)
		{
			if (ToyId.compare(deadToyId, toyId))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Matches by type only: any dead figure of this type makes the digital toy count as dead.
	/// </summary>
	public bool DigitalToyIsDeadToyByToyType(eToy type) {
		foreach (ToyId deadToyId in mDeadToys) {
			if ((int)type == deadToyId.ToyType) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Positive values are stamina seconds left, negative values are refresh seconds left; type
	/// must be within 0 to 10.
	/// </summary>
	public float GetDigitalToyTimer(eToy type) {
		return mDigitalToyTimers[(int)type];
	}

	/// <summary>
	/// Records the figure and enters the dead-toy state at once, whether or not the UI is enabled;
	/// stateDeadToy then moves to disabled if it is not.
	/// </summary>
	public void registerToyAsDead(ToyNfcTag tag)
	{
		ToyId deadToyId = tag.Id.clone();
		mDeadToys.Add(deadToyId);

        setDeadToyState(tag);
	}

    /// <summary>
    /// Clearing type and tag makes the figure count as absent for play, while mLastKilledToyId
    /// keeps it for the dead-toy screen.
    /// </summary>
    private void setDeadToyState(ToyNfcTag tag)
    {
        mStateMachine.changeState(kState_DeadToy);
        mLastKilledToyId = tag.Id;

        mCurrentToyType = eToy.None;
        mCurrentToyTag = null;

    }

    /// <summary>
    /// Any matches every type, None included, except Any against Any, which asserts and returns
    /// false.
    /// </summary>
    public static bool IsToyTypeEqual(eToy toyType1, eToy toyType2)
    {
        if (toyType1 == eToy.Any && toyType2 == eToy.Any)
        {
            Utils.Assert(false, "Any vs Any is not really the same type?");
            return false;
        }

        if (toyType1 == eToy.Any || toyType2 == eToy.Any)
        {
            return true;
        }

        if (toyType1 == toyType2)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same wildcard rule as IsToyTypeEqual, except that Any against Any asserts and then falls
    /// through to return true.
    /// </summary>
    public static bool IsToyClassEqual(eToyClass toyClass1, eToyClass toyClass2)
    {
        if (toyClass1 == eToyClass.Any && toyClass2 == eToyClass.Any)
        {
            Utils.Assert(false, "Any vs Any is not really the same type?");
        }

        if (toyClass1 == eToyClass.Any || toyClass2 == eToyClass.Any)
        {
            return true;
        }

        if (toyClass1 == toyClass2)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// False for a null player or a None requirement; Any as the requirement accepts every player
    /// type.
    /// </summary>
    public static bool CorrectTypes(PlayerBase player1Base, eToy requiredToy1)
    {
        bool correctPlayers = false;

        if (player1Base == null)
        {
            return false;
        }

        if (requiredToy1 != eToy.None && ToyManager.IsToyTypeEqual(player1Base.ToyType, requiredToy1))
        {
                correctPlayers = true;
        }

        return correctPlayers;
    }

    /// <summary>
    /// Choosing physical also records in the entitlements that the user has physical toys.
    /// </summary>
    public void SetToyMode(eMode mode)
    {
      ToyManager.mToyMode = mode;

      if (ToyManager.mToyMode == eMode.kPhysical)
      {
        PlayerEntitlement.GetPlayerEntitlement().SetUserHasPhysicalToys();
      }
    }

    public eMode GetToyMode() {
      return ToyManager.mToyMode;
    }

    /// <summary>
    /// Lower-case names used for sound banks and encyclopedia keys; None maps to an empty string,
    /// and GetStringFromToyType returns empty for any type not listed.
    /// </summary>
    static private Dictionary<eToy, string> ToyToStringMap = new Dictionary<eToy, string>
    {
        { eToy.None, string.Empty },
        { eToy.Rama, "rama" },
		{ eToy.Mahiravana, "mahiravana" },
        { eToy.Hanuman, "hanuman" },
        { eToy.Jatayu, "jatayu" },
        { eToy.Sugriva, "sugriva" },
        { eToy.Sita, "sita" }
    };

    public static string GetStringFromToyType(eToy toyType)
    {
        if (ToyToStringMap.ContainsKey(toyType))
        {
            return ToyToStringMap[toyType];
        }

        return string.Empty;
    }

    /// <summary>
    /// Initialised with the instance, before Start fills it; indexed by eToy value.
    /// </summary>
    private float[] mDigitalToyTimers = new float[(int) eToy.MaxToys];

    private float mfToyTimeInGame = -1.0f;

    /// <summary>
    /// Case-insensitive; an unknown name asserts and returns None, and a null string throws from
    /// ToLower. Unlike ToyToStringMap, this knows all ten types.
    /// </summary>
    public static eToy GetToyTypeFromString(string typeStr)
    {
        eToy toyType = eToy.None;

        typeStr = typeStr.ToLower();
        switch (typeStr)
        {
            case "rama":
                toyType = eToy.Rama;
                break;

            case "hanuman":
                toyType = eToy.Hanuman;
                break;

            case "jatayu":
                toyType = eToy.Jatayu;
                break;

            case "mahiravana":
                toyType = eToy.Mahiravana;
                break;

            case "sugriva":
                toyType = eToy.Sugriva;
                break;

            case "sita":
                toyType = eToy.Sita;
                break;

            case "lakshmana":
                toyType = eToy.Lakshmana;
                break;

            case "anjana":
                toyType = eToy.Anjana;
                break;

            case "indrajit":
                toyType = eToy.Indrajit;
                break;

            case "ravana":
                toyType = eToy.Ravana;
                break;
            
            default:
                Utils.Assert(false, "ToyType not supported:" + typeStr + "\n");
                break;
        }

        return toyType;
    }

    /// <summary>
    /// Case-insensitive; unknown names assert and return None, so Max and Any are never produced.
    /// </summary>
    public static eToyClass GetToyClassFromString(string classStr)
    {
        eToyClass toyClass = eToyClass.None;
        classStr = classStr.ToLower();

        switch (classStr)
        {
            case "hero":
                toyClass = eToyClass.Hero;
                break;

            case "god":
                toyClass = eToyClass.God;
                break;

            case "villain":
                toyClass = eToyClass.Villain;
                break;

            default:
                Utils.Assert(false, "ToyClass not supported:" + classStr + "\n");
                break;
        }

        return toyClass;
    }

    /// <summary>
    /// Writes the slot count, then for each slot either its byte length followed by the bytes, or 0
    /// for an empty slot or a digital toy the player does not own. LoadFromFile reads the same
    /// layout.
    /// </summary>
    public void SaveToFile(SerializeData data)
    {
        data.AddIntParam(mDigitalToyTags.Length);
        for (int i = 0; i < mDigitalToyTags.Length; ++i)
        {
            if (mDigitalToyTags[i] != null && PlayerEntitlement.GetPlayerEntitlement().OwnsDigitalToy((eToy) mDigitalToyTags[i].ToyType))
            {
                byte[] data2 = mDigitalToyTags[i].getAllData();
                data.AddIntParam(data2.Length);
                for (int buffer = 0; buffer < data2.Length; ++buffer)
                {
                    data.AddByteParam(data2[buffer]);
                }
            } else
            {
                data.AddIntParam(0);
            }

        }

    }

    /// <summary>
    /// Reads the layout written by SaveToFile. Each non-empty slot gets a fresh digital tag for its
    /// index and the saved bytes then replace its data; a 0 entry leaves that slot as it was.
    /// </summary>
    public void LoadFromFile(SerializeData data)
    {
        int tagLength = data.GetIntParam();
        for (int i = 0; i < tagLength; ++i)
        {
            int tagSize = data.GetIntParam();
            if (tagSize != 0)
            {
                mDigitalToyTags[i] = ToyNfcTag.debugCreateTag(i,
                                                           ToyId.eToyCategory.kDigitalToy,
                                                           1,
                                                           0,
                                                           (byte)i);
                byte[] tag2 = new byte[tagSize];
                for (int b = 0; b < tagSize; ++b)
                {
                    tag2[b] = data.GetByteParam();    
                }
                mDigitalToyTags[i].setAllData(tag2);
            }
        }
    }

    public bool IsUIEnabled()
    {
        return mbEnableUI;
    }

    /// <summary>
    /// Only the first entry per figure ID is kept; a repeated add is ignored, so changed values go
    /// through UpdateToyCachedHealth.
    /// </summary>
    public void AddToyCachedHealth(PlayerBase playerBase, ToyNfcTag toy, int health, float regen)
    {
        bool allowAdding = true;
        ToyId checkingToyId = toy.Id;
        foreach (SavedToyHealth savedToy in mToyHealthCache)
        {
            if (ToyId.compare(savedToy.mToyId, checkingToyId))
            {
                allowAdding = false;
                break;
            }
        }

        if (allowAdding)
        {
            SavedToyHealth savedToyHealth = new SavedToyHealth();
            savedToyHealth.mToyId = checkingToyId.clone();
            savedToyHealth.mHealth = health;
            savedToyHealth.mRegen = regen;
            mToyHealthCache.Add(savedToyHealth);
        }
 
    }


    /// <summary>
    /// Overwrites the matching entry; a figure not yet added only logs an error.
    /// </summary>
    public void UpdateToyCachedHealth(PlayerBase playerBase, ToyNfcTag toy, int health, float regen)
    {
        ToyId checkingToyId = toy.Id;
        foreach (SavedToyHealth savedToy in mToyHealthCache)
        {
            if (ToyId.compare(savedToy.mToyId, checkingToyId))
            {
                savedToy.mHealth = health;
                savedToy.mRegen = regen;
                
                return;
            }
        }

        Debug.LogError("Toy not found in health cache!");
    }

    /// <summary>
    /// Returns 0 and logs an error when the figure has no entry, so callers cannot tell that apart
    /// from zero health.
    /// </summary>
    public int GetToyCachedHealth(ToyNfcTag toy)
    {
        ToyId checkingToyId = toy.Id;
        foreach (SavedToyHealth savedToy in mToyHealthCache)
        {
            if (ToyId.compare(savedToy.mToyId, checkingToyId))
            {
                return savedToy.mHealth;
            }
        }

        Debug.LogError("Toy not found in health cache!");
        return 0;
    }

    /// <summary>
    /// Removes the cache entries of every dead figure, then empties the dead list; revived figures
    /// have no cached health until added again.
    /// </summary>
    public void ReviveAllToys()
    {
        // Revive any dead toys and remove them from the toy list cuz they're dead
        foreach (ToyId toyId in mDeadToys)
        {
            for (int i = 0; i < mToyHealthCache.Count; ++i)
            {
                if (ToyId.compare(mToyHealthCache[i].mToyId, toyId))
                {
                    // Stepping the index back after removal makes the element shifted into this
                    // slot get checked too.
                    mToyHealthCache.Remove(mToyHealthCache[i]);
                    i--;
                }
            }
        }

        clearDeadToys();
    }

    /// <summary>
    /// Gate used by statePlaceToy: Anjana, Lakshmana, Indrajit, Ravana and any value outside the
    /// listed types are refused.
    /// </summary>
    private bool IsToyEnabled(eToy toy)
    {
        switch (toy)
        {
            case eToy.Rama: return true;
            case eToy.Mahiravana: return true;
            case eToy.Hanuman: return true;
            case eToy.Sugriva: return true;
            case eToy.Sita: return true;
            case eToy.Jatayu: return true;
            case eToy.Anjana: return false;
            case eToy.Lakshmana: return false;
            case eToy.Indrajit: return false;
            case eToy.Ravana: return false;
            default: return false;
        }
    }

    /// <summary>
    /// Acts only while the reader is connected; called when the pause timeout in Update expires.
    /// </summary>
    public void TurnOffDalnoViaLEDs()
    {
        if (mDalnovia.isConnected())
        {
            mDalnovia.turnOffDetectionZoneLed();
            mDalnovia.turnOffEyesLed();
        }
    }

    /// <summary>
    /// The eyes get the place-toy pattern first, then setLedsForToy overrides them when a toy type
    /// with colours is set.
    /// </summary>
    public void ResumeDalnoViaLEDs()
    {
        if (mDalnovia.isConnected())
        {
            setEyesLedState_PlaceToy();
            setLedsForToy();
        }
    }

    /// <summary>
    /// Direct pass-throughs to the wrapper's scanning control.
    /// </summary>
    public void TurnOffScanning()
    {
        mDalnovia.stopScanning();
    }

    public void ResumeScanning()
    {
        mDalnovia.startScanning();
    }

    /// <summary>
    /// Replays detection and read for the figure the wrapper reports as present; nothing happens
    /// when none is reported. TagDetected first forces a removal if a type is already set.
    /// </summary>
    public void ReplaceCurrentToy()
    {
        ToyNfcTag currentToy = mDalnovia.getCurrentToy();
        if (currentToy != null)
        {
            tagCallback(DalnoviaWrapper.eMessage.TagDetected, currentToy);
            tagCallback(DalnoviaWrapper.eMessage.TagDataRead, currentToy);
        }
    }

    // FINAL IDs, DO NOT CHANGE
    private const uint JATAYU_1_TAG = 1086545482u;
    private const uint JATAYU_2_TAG = 1086837546u;
    private const uint HANUMAN_TAG = 1086631610u;
    private const uint RAMA_TAG = 1086757370u;
    // FINAL IDs, DO NOT CHANGE

    // Constant overrides for disabling toys
    private const bool RAMA_ENABLED = true;
    /// <summary>
    /// Per-type enable flags; the gate statePlaceToy applies is IsToyEnabled, whose table has the
    /// same values.
    /// </summary>
    private const bool MAHIRAVANA_ENABLED = true;
    private const bool HANUMAN_ENABLED = true;
    private const bool SUGRIVA_ENABLED = true;
    private const bool SITA_ENABLED = true;
    private const bool JATAYU_ENABLED = true;
    private const bool ANJANA_ENABLED = false;
    private const bool LAKSHMANA_ENABLED = false;
    private const bool INDRAJIT_ENABLED = false;
    private const bool RAVANA_ENABLED = false;
}
