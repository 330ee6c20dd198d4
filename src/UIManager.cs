//------------------------------------------------------------------------------    
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

//------------------------------------------------------------------------------        
public class UIManager : IEventListener
{
    //-------------------------------------------------
    public const string kEvent_ShowTallyScreen = "game_event_show_tally_screen";
    /// <summary>
    /// Event names registered in AddEvents and matched in OnEvent.
    /// </summary>
    public const string kEvent_ShowDemoScreen = "game_event_show_demo_screen";

    //-------------------------------------------------
    public const int kSFXGenericButtonClick = 296;

    //-------------------------------------------------
    public const float kFadeInTime = 2.0f;
    /// <summary>
    /// Durations used by the short ScreenFadeIn and ScreenFadeOut overloads, which take only a
    /// callback and user data.
    /// </summary>
    public const float kFadeOutTime = 2.0f;

    //-------------------------------------------------
    private HUDWindow mHUDWindow = new HUDWindow();
    /// <summary>
    /// Each window, the HUD above included, is created once here and reused. The window stack
    /// tracks them by reference, so opening a window again means the same instance, never a second
    /// copy.
    /// </summary>
    private SpeechWindow mSpeechWindow = new SpeechWindow();
    private RewardWindow mRewardWindow = new RewardWindow();
    private ScrollRewardWindow mScrollRewardWindow = new ScrollRewardWindow();
    private CharacterStatsWindow mCharacterStatWindow = new CharacterStatsWindow();
    private ScrollViewerWindow mScrollViewerWindow = new ScrollViewerWindow();
    private VanityClosetWindow mVanityClosetWindow = new VanityClosetWindow();
    private PetsRoomWindow mPetsRoomWindow = new PetsRoomWindow();
    private ConnectToAshikorWindow mConnectToAshikorWindow = new ConnectToAshikorWindow();
    private SelectDigitalPhysicalWindow mSelectDigitalPhysicalWindow = new SelectDigitalPhysicalWindow();
    private MapScreenWindow mMapScreenWindow = new MapScreenWindow();
    private SettingsWindow mSettingsWindow = new SettingsWindow();
    private TallyScreenWindow mTallyWindow = new TallyScreenWindow();
    private MessageWindow mMessageWindow = new MessageWindow();
    private MessageDialogueWindow mMessageDialogueWindow = new MessageDialogueWindow();
    private DemoBannerWindow mDemoBannerWindow = new DemoBannerWindow();
    private GoldPurchaseWindow mGoldPurchaseWindow = new GoldPurchaseWindow();
    private CreditCardPurchaseWindow mCreditCardPurchaseWindow = new CreditCardPurchaseWindow();
    private ToyShopWindow mToyShopWindow = new ToyShopWindow();
    private CharacterPreviewWindow mCharacterPreviewWindow = new CharacterPreviewWindow();
    private ToolTipWindow mToolTipWindow = new ToolTipWindow();
    private AttackPurchaseWindow mAttackPurchaseWindow = new AttackPurchaseWindow();
    private	SaveToyWindow mSaveToyWindow = new SaveToyWindow();

    //-------------------------------------------------
    private Stack<WindowBase> mWindowStack = new Stack<WindowBase>();

    /// <summary>
    /// Open state of the save-toy window, which never goes on the window stack. Opening it neither
    /// hides other windows nor changes input, and Update uses this flag instead of the stack to
    /// tick it.
    /// </summary>
    private bool mSaveToyWindowOpen;
    /// <summary>
    /// Requested state from HideAllButHUD. mUpdateHideHud marks that the request changed, and
    /// Update applies it once per change.
    /// </summary>
    private bool mHideAllButHud;
    private bool mUpdateHideHud;

    /// <summary>
    /// Parallel lists filled by HideAllButHUDInternal(true). Entry i of the bool list records
    /// whether window i of the window list was already hidden before the hide, so a restore
    /// re-shows only the windows that were visible.
    /// </summary>
    private List<bool> mToyRemovedHiddenWindows = new List<bool>();
    private List<WindowBase> mToyRemovedWindows = new List<WindowBase>();

    //-------------------------------------------------
    public static UIManager GetInstance()
    {
        // No static field holds the instance; it is whichever UI manager GameManager holds.
        return GameManager.GetInstance().GetUIManager();
    }

    //-------------------------------------------------
    public void Start()
    {
        // Places the UI root 5000 units up on Y before any window is started.
        GameObject uiRootGO = Utils.GetUIRootGO();
        uiRootGO.transform.localPosition = new Vector3(0.0f, 5000.0f, 0.0f);

        // Every window is started before the HUD is pushed, because pushing calls Show on the HUD.
        // The save-toy window is started here too, although it never goes on the stack.
        mHUDWindow.Start();
        mSpeechWindow.Start();
        mRewardWindow.Start();
        mScrollRewardWindow.Start();
        mCharacterStatWindow.Start();
        mSaveToyWindow.Start();
        mVanityClosetWindow.Start();
        mPetsRoomWindow.Start();
        mConnectToAshikorWindow.Start();
        mSelectDigitalPhysicalWindow.Start();
        mScrollViewerWindow.Start();
        mMapScreenWindow.Start();
        mSettingsWindow.Start();
        mTallyWindow.Start();
        mMessageWindow.Start();
        mMessageDialogueWindow.Start();
        mDemoBannerWindow.Start();
        mGoldPurchaseWindow.Start();
		mCreditCardPurchaseWindow.Start();
        mToyShopWindow.Start();
        mCharacterPreviewWindow.Start();
        mToolTipWindow.Start();
        mAttackPurchaseWindow.Start();

        // The HUD is pushed first, so it normally sits at the bottom of the stack under every
        // later window.
        ShowHUDWindow();

        // Listeners are added last, so a tally or demo event can only push a window after all
        // windows have been started.
        AddEvents();
    }

    //-------------------------------------------------
    private void AddEvents()
    {
        // Registers this manager for four event names. OnEvent acts on the first two; any other
        // event string passes through it with no effect.
        EventManager.GetInstance().AddListener(kEvent_ShowTallyScreen, this);
        EventManager.GetInstance().AddListener(kEvent_ShowDemoScreen, this);
        EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyPlaced", this);
        EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyRemoved", this);
    }

    //-------------------------------------------------
    private void RemoveEvents()
    {
        // Removes the same four registrations as AddEvents, name for name.
        EventManager.GetInstance().RemoveListener(kEvent_ShowTallyScreen, this);
        EventManager.GetInstance().RemoveListener(kEvent_ShowDemoScreen, this);
        EventManager.GetInstance().RemoveListener("Runtime_ToyManager_ToyPlaced", this);
        EventManager.GetInstance().RemoveListener("Runtime_ToyManager_ToyRemoved", this);
    }

    //-------------------------------------------------
    public delegate void OnWindowClose();

    //-------------------------------------------------
    public void OnEvent(string eventString, string userData)
    {
        // On a tally request, the screen's close callback is OnTallyScreenWindowClose, which pops
        // it and switches to the map screen level.
        if (eventString == kEvent_ShowTallyScreen)
        {
            ShowTallyScreenWindow(OnTallyScreenWindowClose);
        }
        else if (eventString == kEvent_ShowDemoScreen)
        {
            // The demo banner is shown only in demo mode. CloseWindow is its close callback, so
            // closing the banner pops it off the stack; 1.0f is passed as its delay timer.
            if (GameSingletons.GetInstance().IsDemoMode() == true)
            {
                ShowDemoBannerWindow(CloseWindow, 1.0f, false);
            }
        }
    }

    //-------------------------------------------------
    public void HideAllButHUD(bool toggle)
    {
        // Only a change of value is recorded, and the hide or restore itself is deferred to the
        // next Update. Repeated calls with the same value do nothing, and turning it on then off
        // before Update ends with a restore that finds nothing saved.
        if (toggle != mHideAllButHud)
        {
            mHideAllButHud = toggle;
            mUpdateHideHud = true;
        }
    }

    //-------------------------------------------------
    private void HideAllButHUDInternal(bool toggle)
    {
        // Hiding walks the stack top to bottom. It hides every window except the HUD and the demo
        // banner and remembers each one's earlier hidden state.
        if (toggle == true)
        {

            // Restores any earlier hide first and empties both lists, so flags from a previous
            // hide are never mixed with this one.
            HideAllButHUDInternal(false);
            mToyRemovedHiddenWindows.Clear();
            mToyRemovedWindows.Clear();
            foreach (WindowBase w in mWindowStack)
            {
                if ((w is HUDWindow) || (w is DemoBannerWindow))
                    continue;
                else
                {
                    // Example: with Settings visible, Speech hidden and the HUD on the stack, the
                    // lists become [Settings, Speech] and [false, true], and both windows end up
                    // hidden.
                    bool wasHidden = false;
                    // A window that is already hidden, such as one under a window that hid
                    // everything when it opened, is hidden again but flagged, so a restore leaves
                    // it hidden.
                    if (w.IsHidden())
                    {
                        wasHidden = true;
                    }
                    w.Hide();
                    // One flag per non-HUD window, stored beside the window it belongs to, so
                    // restoring can look each window up by identity.
                    mToyRemovedHiddenWindows.Add(wasHidden);
                    mToyRemovedWindows.Add(w);
                }
            }
        }
        else
        {
            // Restoring re-shows each non-HUD window that was visible at the time of the hide,
            // then forgets the saved state.
            foreach (WindowBase w in mWindowStack)
            {
                // An empty list means no hide is in effect, so there is nothing to restore.
                if (mToyRemovedHiddenWindows.Count == 0)
                    return;

                // The HUD and the demo banner were never hidden by the hide branch, so they are
                // left untouched.
                if ((w is HUDWindow) || (w is DemoBannerWindow))
                {
                }
                else
                {
                    // Looks up the flag saved for this window; a window pushed after the hide has
                    // no saved flag and is left as it is.
                    int index = mToyRemovedWindows.IndexOf(w);
                    // Continuing the example, Settings has flag false and is shown; Speech has
                    // flag true and stays hidden.
                    bool wasHidden = index < 0 || mToyRemovedHiddenWindows[index];
                    if (wasHidden == false)
                    {
                        w.Show();
                    }
                }
            }
            // Clearing here marks that no hide is in effect, which the early return above relies
            // on.
            mToyRemovedHiddenWindows.Clear();
            mToyRemovedWindows.Clear();
        }

    }

    //-------------------------------------------------
    private void OnTallyScreenWindowClose()
    {
        // Pops the top window, which is the tally screen when this runs as its close callback,
        // before the switch to the map screen level.
        GetInstance().CloseWindow();

        GameSingletons.GetInstance().SwitchLevel("MapScreen", string.Empty, false);
    }

    //-------------------------------------------------
    public void Update()
    {
        // Most windows are ticked only while they are on the stack, so a window hidden by a later
        // push still updates. The save-toy window uses its own flag instead.
        AttackInfoIcon.StaticUpdate();

        if (IsWindowAlreadyOpen(mHUDWindow)) mHUDWindow.Update();
        if (IsWindowAlreadyOpen(mSpeechWindow)) mSpeechWindow.Update();
        if (IsWindowAlreadyOpen(mRewardWindow)) mRewardWindow.Update();
        if (IsWindowAlreadyOpen(mScrollRewardWindow)) mScrollRewardWindow.Update();
        if (IsWindowAlreadyOpen(mMapScreenWindow)) mMapScreenWindow.Update();
        if (IsWindowAlreadyOpen(mTallyWindow)) mTallyWindow.Update();
        if (mSaveToyWindowOpen) mSaveToyWindow.Update();
        if (IsWindowAlreadyOpen(mScrollViewerWindow)) mScrollViewerWindow.Update();
        if (IsWindowAlreadyOpen(mSettingsWindow)) mSettingsWindow.Update();
        if (IsWindowAlreadyOpen(mDemoBannerWindow)) mDemoBannerWindow.Update();
        if (IsWindowAlreadyOpen(mVanityClosetWindow)) mVanityClosetWindow.Update();
        if (IsWindowAlreadyOpen(mPetsRoomWindow)) mPetsRoomWindow.Update();
        // These four windows are ticked whenever they are not hidden, whether or not they are on
        // the stack.
        if (mMessageWindow.IsHidden() == false) mMessageWindow.Update();
        if (mCharacterStatWindow.IsHidden() == false) mCharacterStatWindow.Update();
        if (mGoldPurchaseWindow.IsHidden() == false) mGoldPurchaseWindow.Update();
        if (mToyShopWindow.IsHidden() == false) mToyShopWindow.Update();
        if (IsWindowAlreadyOpen(mToolTipWindow)) mToolTipWindow.Update();

        // When the HUD is the only window on the stack, it is enabled again each frame once a
        // local player is active, no cutscene is playing, no start screen instance exists and no
        // loading screen is open.
        if (mWindowStack.Count == 1)
        {
            PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
            if (mWindowStack.Peek() is HUDWindow &&
                player != null && player.IsPlayerActive() &&
                mHUDWindow.IsCutScenePlaying() == false &&
                (StartScreen.GetInstance() == null) &&
                (GameSingletons.GetInstance().IsLoadingScreenWindowOpen() == false))
            {
                mHUDWindow.EnableHUD(true);
            }
        }

        // A deferred hide request runs after every window has been ticked this frame. The flag is
        // then cleared, so the request runs once per change.
        if (mUpdateHideHud)
        {
            HideAllButHUDInternal(mHideAllButHud);
            mUpdateHideHud = false;
        }

        // Writes the stack to the debug text every frame, top window first, because Stack
        // enumeration starts at the most recently pushed item.
        GameManager.GetInstance().AddDebugText("window stack:");
        foreach (WindowBase w in mWindowStack)
        {
            GameManager.GetInstance().AddDebugText("     " + w.ToString());
        }
    }

    //-------------------------------------------------
    private void HideAllWindows()
    {
        // Hides every window on the stack without popping any, so each can be shown again when the
        // window above it closes.
        foreach (WindowBase w in mWindowStack)
        {
            w.Hide();
        }
    }

    //-------------------------------------------------
    public HUDWindow GetHUDWindow()
    {
        return mHUDWindow;
    }

    //-------------------------------------------------
    public VanityClosetWindow GetVanityClosetWindow()
    {
        return mVanityClosetWindow;
    }

    //-------------------------------------------------
    public PetsRoomWindow GetPetsRoomWindow()
    {
        return mPetsRoomWindow;
    }

    //-------------------------------------------------
    public ConnectToAshikorWindow GetConnectToAshikorWindow()
    {
        return mConnectToAshikorWindow;
    }

    //-------------------------------------------------
    public SelectDigitalPhysicalWindow GetSelectDigitalPhysicalWindow()
    {
        return mSelectDigitalPhysicalWindow;
    }

    //-------------------------------------------------
    public ScrollViewerWindow GetScrollViewerWindow()
    {
        return mScrollViewerWindow;
    }

    //-------------------------------------------------
    public MapScreenWindow GetMapScreenWindow()
    {
        return mMapScreenWindow;
    }

    //-------------------------------------------------
    public MessageWindow GetMessageWindow()
    {
        return mMessageWindow;
    }

    //-------------------------------------------------
    public MessageDialogueWindow GetMessageDialogueWindow()
    {
        return mMessageDialogueWindow;
    }

    //-------------------------------------------------
    public SettingsWindow GetSettingsWindow()
    {
        return mSettingsWindow;
    }

    //-------------------------------------------------
    public TallyScreenWindow GetTallyScreenWindow()
    {
        return mTallyWindow;
    }

    //-------------------------------------------------
    public SpeechWindow GetSpeechWindow()
    {
        return mSpeechWindow;
    }

    //-------------------------------------------------
    public DemoBannerWindow GetDemoBannerWindow()
    {
        return mDemoBannerWindow;
    }

    //-------------------------------------------------
    public ToolTipWindow GetToolTipWindow()
    {
        return mToolTipWindow;
    }

    //-------------------------------------------------
    public bool IsWindowAlreadyOpen(WindowBase w)
    {
        // Membership is checked by reference against the window stack, and a window counts as open
        // even while it is hidden.
        return mWindowStack.Contains(w);
    }

    //-------------------------------------------------
    private bool PushWindow(WindowBase w, bool disableGameInput)
    {
        // Returns true only when w was not yet on the stack and has just been pushed. Callers open
        // a window's content only in that case, so a repeated request for a window that is already
        // open is usually ignored.
        bool pushedNewWindow = false;

        if (mWindowStack.Count == 0 || IsWindowAlreadyOpen(w) == false)
        {
            // hide the last window
            if (w.ClosePreviousWindow() == true)
            {
                // Runs before the push, so the incoming window is not among those hidden.
                HideAllWindows();
            }

            mWindowStack.Push(w);
            pushedNewWindow = true;

            // open the new window
            w.Show();

            // Input follows the incoming window's own DisableGameInput(). For example, pushing a
            // window that disables input over the HUD turns game input off until CloseWindow
            // leaves a window that allows input on top.
            if (w.DisableGameInput() == true)
            {
                GameManager.GetInstance().EnableInput(false);
            }
            else
            {
                GameManager.GetInstance().EnableInput(true);
            }
        }

        return pushedNewWindow;
    }

    //-------------------------------------------------
    public void CloseAllWindows()
    {
        // Empties the stack completely, HUD included, hiding each window; game input is left as it
        // was.
        while (mWindowStack.Count > 0)
        {
            WindowBase w = mWindowStack.Pop();
            w.Hide();
        }
    }

    //-------------------------------------------------
    public void CloseWindow()
    {
        // hide the last window
        WindowBase w = mWindowStack.Pop();
        // Pop throws InvalidOperationException on an empty stack, so at least one window must be
        // open when this is called.
        w.Hide();

        // open the new top window
        if (mWindowStack.Count > 0)
        {
            // The closed window's ClosePreviousWindow() decides whether the window below is shown
            // again, matching PushWindow, which hid the stack when that window opened. For
            // example, closing Settings over the HUD re-shows the HUD if Settings returns true.
            if (w.ClosePreviousWindow() == true)
            {
                w = mWindowStack.Peek();
                w.Show();
            }
            // Input follows the new top window's setting.
            if (mWindowStack.Peek().DisableGameInput() == true)
            {
                GameManager.GetInstance().EnableInput(false);
            }
            else
            {
                GameManager.GetInstance().EnableInput(true);
            }
        }
    }

    //-------------------------------------------------
    public void ScreenFadeIn(float duration, Color startColor, Color endColor, ScreenFade.OnScreenFadeInCompleted callback, object userData)
    {
        // Every fade is handed to the HUD window; the manager keeps no fade state of its own.
        mHUDWindow.ScreenFadeIn(duration, startColor, endColor, callback, userData);
    }

    //-------------------------------------------------
    public void ScreenFadeOut(float duration, Color startColor, Color endColor, ScreenFade.OnScreenFadeOutCompleted callback, object userData = null)
    {
        mHUDWindow.ScreenFadeOut(duration, startColor, endColor, callback, userData);
    }

    //-------------------------------------------------
    public void ScreenFadeIn(ScreenFade.OnScreenFadeInCompleted callback, object userData)
    {
        // Fades over kFadeInTime from black to black.
        mHUDWindow.ScreenFadeIn(kFadeInTime, Color.black, Color.black, callback, userData);
    }

    //-------------------------------------------------
    public void ScreenFadeOut(ScreenFade.OnScreenFadeOutCompleted callback, object userData)
    {
        // Fades over kFadeOutTime from black to black.
        mHUDWindow.ScreenFadeOut(kFadeOutTime, Color.black, Color.black, callback, userData);
    }

    //-------------------------------------------------
    public void ShowHUDWindow()
    {
        // Open runs only on the first push, so calling this again while the HUD is on the stack
        // has no effect.
        if (PushWindow(mHUDWindow, false) == true)
        {
            mHUDWindow.Open();
        }
    }

    //-------------------------------------------------
    public void ShowSpeechWindowSimple(string[] texts, OnWindowClose closeCallback, string[] eventsOnTextEnd, string eventOnComplete)
    {
        // The simple, item, character, pet purchase and pet equip dialogues all share one speech
        // window, so only one of them can be on the stack at a time.
        if (PushWindow(mSpeechWindow, true) == true)
        {
            mSpeechWindow.OpenSimpleDialogue(texts, closeCallback, eventsOnTextEnd, eventOnComplete);
        }
    }

    //-------------------------------------------------
    public void ShowRewardWindow(string[] texts, OnWindowClose closeCallback, string[] eventsOnTextEnd, string eventOnComplete, string itemPrefabPath, SlotMachine.LootData lootData)
    {
        if (PushWindow(mRewardWindow, true) == true)
        {
            mRewardWindow.Open(texts, closeCallback, eventsOnTextEnd, eventOnComplete, itemPrefabPath, lootData);
        }
    }

    //-------------------------------------------------
    public void ShowScrollRewardWindow(OnWindowClose closeCallback, GameObject pickupGO, Transform transform, string message, string eventOnClose, string backgroundTexture = null)
    {
        if (PushWindow(mScrollRewardWindow, true) == true)
        {
            mScrollRewardWindow.Open(closeCallback, pickupGO, transform, message, eventOnClose, backgroundTexture);
        }
    }

    //-------------------------------------------------
    public void ShowSpeechWindowItem(string[] texts, OnWindowClose closeCallback, string[] eventsOnTextEnd, string eventOnComplete, GameObject go)
    {
        if (PushWindow(mSpeechWindow, true) == true)
        {
            mSpeechWindow.OpenItemDialogue(texts, closeCallback, eventsOnTextEnd, eventOnComplete, go);
        }
    }

    //-------------------------------------------------
    public void ShowSpeechWindowCharacter(string[] texts, OnWindowClose closeCallback, string[] eventsOnTextEnd, string eventOnComplete, string characterIcon)
    {
        if (PushWindow(mSpeechWindow, true) == true)
        {
            mSpeechWindow.OpenCharacterDialogue(texts, closeCallback, eventsOnTextEnd, eventOnComplete, characterIcon);
        }
        else
        {
            // A character dialogue requested while the speech window is already open is queued on
            // it instead of being dropped, which no other speech variant does.
            mSpeechWindow.QueueCharacterDialogue(texts, closeCallback, eventsOnTextEnd, eventOnComplete, characterIcon);
        }
    }

    //-------------------------------------------------
    public void ShowSpeechWindowPetPurchase(string[] texts, OnWindowClose closeCallback, string[] eventsOnTextEnd, string eventOnComplete, string characterIcon, string petID, Transform spawnTransform)
    {
        if (PushWindow(mSpeechWindow, true) == true)
        {
            mSpeechWindow.OpenPetPurchaseDialogue(texts, closeCallback, eventsOnTextEnd, eventOnComplete, characterIcon, petID, spawnTransform);
        }
    }

    //-------------------------------------------------
    public void ShowSpeechWindowPetEquip(string[] texts, OnWindowClose closeCallback, string[] eventsOnTextEnd, string eventOnComplete, string characterIcon, string petID, Transform spawnTransform)
    {
        if (PushWindow(mSpeechWindow, true) == true)
        {
            mSpeechWindow.OpenPetEquipDialogue(texts, closeCallback, eventsOnTextEnd, eventOnComplete, characterIcon, petID, spawnTransform);
        }
    }

    //-------------------------------------------------
    public void ShowTallyScreenWindow(OnWindowClose closeCallback)
    {
        if (PushWindow(mTallyWindow, true) == true)
        {
            // The tally screen is opened for the local player's network GUID.
            mTallyWindow.Open(PlayerManager.GetInstance().GetLocalNetworkGUID(), closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowSaveToyWindow()
    {
        // The flag stops a second open. The window is opened directly and never pushed, so input
        // and other windows stay as they are.
        if (!mSaveToyWindowOpen)
        {
            mSaveToyWindowOpen = true;
            mSaveToyWindow.Open();
        }
    }

    //-------------------------------------------------
    public void HideSaveToyWindow()
    {
        if (mSaveToyWindowOpen)
        {
            // Closing is guarded the same way, so a close without a matching open does nothing.
            mSaveToyWindowOpen = false;
            mSaveToyWindow.Close();
        }
    }

    //-------------------------------------------------
    public void ShowMessageWindow()
    {
        if (PushWindow(mMessageWindow, true) == true)
        {
            mMessageWindow.Open();
        }
    }

    //-------------------------------------------------
    public void ShowMessageDialogueWindow(string title, string message, bool closeButton, OnWindowClose closeCallback)
    {
        if (PushWindow(mMessageDialogueWindow, true) == true)
        {
            mMessageDialogueWindow.Open(title, message, closeButton, closeCallback);
        }
    }

    //-------------------------------------------------
    public void SyncDebugButtons()
    {
        // Passes straight through to the HUD, like the text setters below.
        mHUDWindow.SyncDebugButtons();
    }

    //-------------------------------------------------
    public void ShowCharacterStatWindow(OnWindowClose closeCallback)
    {
        if (PushWindow(mCharacterStatWindow, true) == true)
        {
            // Shows stats for the local player's network GUID.
            mCharacterStatWindow.Open(PlayerManager.GetInstance().GetLocalNetworkGUID(), closeCallback);
        }
    }

    //-------------------------------------------------
    public void SetCoinText(string guid, int coin)
    {
        mHUDWindow.SetCoinText(guid, coin);
    }

    //-------------------------------------------------
    public void SetExperienceText(string guid, int exp, int nextExpStart, int nextExpEnd)
    {
        mHUDWindow.SetExperienceText(guid, exp, nextExpStart, nextExpEnd);
    }

    //-------------------------------------------------
    public void SetLevelText(string guid, int exp)
    {
        mHUDWindow.SetLevelText(guid, exp);
    }

    //-------------------------------------------------	
    public void ToggleDebugText(bool toggle)
    {
        mHUDWindow.ToggleDebugText(toggle);
    }

    //-------------------------------------------------	
    public void SetDebugText(string text)
    {
        mHUDWindow.SetDebugText(text);
    }

    //-------------------------------------------------
    public void activatePedestalScreen()
    {
        mHUDWindow.activatePedestalScreen();
    }

    //-------------------------------------------------
    public void deactivatePedestalScreen()
    {
        mHUDWindow.deactivatePedestalScreen();
    }

    //-------------------------------------------------
    public void ShowConsumablesWindow(OnWindowClose closeCallback)
    {
    }

    //-------------------------------------------------
    public void ShowConsumableShopWindow(OnWindowClose closeCallback)
    {
    }

    //-------------------------------------------------
    public void ShowVanityClosetWindow(OnWindowClose closeCallback)
    {
        if (PushWindow(mVanityClosetWindow, true) == true)
        {
            mVanityClosetWindow.Open(closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowPetsRoomWindow(OnWindowClose closeCallback, string petID)
    {
        if (PushWindow(mPetsRoomWindow, true) == true)
        {
            mPetsRoomWindow.Open(closeCallback, petID);
        }
    }

    //-------------------------------------------------
    public void ShowConnectToAshikorWindow(OnWindowClose closeCallback)
    {
        if (PushWindow(mConnectToAshikorWindow, true) == true)
        {
            mConnectToAshikorWindow.Open(closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowSelectDigitalPhysicalWindow(OnWindowClose closeCallback)
    {
        if (PushWindow(mSelectDigitalPhysicalWindow, true) == true)
        {
            mSelectDigitalPhysicalWindow.Open(closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowScrollViewerWindow(OnWindowClose closeCallback)
    {
        if (PushWindow(mScrollViewerWindow, true) == true)
        {
            mScrollViewerWindow.Open(closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowMapScreenWindow(OnWindowClose closeCallback)
    {
        if (PushWindow(mMapScreenWindow, true) == true)
        {
            mMapScreenWindow.Open(closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowDemoBannerWindow(OnWindowClose closeCallback, float delayTimer, bool toyDead)
    {
        // Used both by the demo event in OnEvent and by direct callers. A banner that is already
        // on the stack is not opened again.
        if (PushWindow(mDemoBannerWindow, true) == true)
        {
            mDemoBannerWindow.Open(closeCallback, delayTimer, toyDead);
        }
    }

    //-------------------------------------------------
    public void ShowGoldPurchaseWindow(bool goldOrGems, string message, OnWindowClose closeCallback)
    {
        if (PushWindow(mGoldPurchaseWindow, true) == true)
        {
            mGoldPurchaseWindow.Open(goldOrGems, message, closeCallback);
        }
    }

    //-------------------------------------------------
	public void ShowCreditCardPurchaseWindow( OnWindowClose closeCallback )
	{
		if( PushWindow( mCreditCardPurchaseWindow, true ) == true )
		{
			mCreditCardPurchaseWindow.Open( closeCallback ) ;
		}
	}

    //-------------------------------------------------
    public void ShowToyShopWindow(OnWindowClose closeCallback)
    {
        if (PushWindow(mToyShopWindow, true) == true)
        {
            mToyShopWindow.Open(closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowCharacterPreviewWindow(ToyManager.eToy toy, OnWindowClose closeCallback)
    {
        if (PushWindow(mCharacterPreviewWindow, true) == true)
        {
            mCharacterPreviewWindow.Open(toy, closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowToolTipWindow(UIPanel panel, Vector3 screenPos, string message, ToolTipWindow.OnActionButtonCallback actionCallback, object userData)
    {
        // The push result is ignored. If the tooltip is already on the stack, Open still runs, so
        // it is refreshed in place with the new panel, position and message.
        PushWindow(mToolTipWindow, true);
        mToolTipWindow.Open(panel, screenPos, message, actionCallback, userData);
    }

    //-------------------------------------------------
    public void ShowAttackPurchaseWindow(ToyManager.eToy toy, AttackInfo ai, OnWindowClose closeCallback)
    {
        if (PushWindow(mAttackPurchaseWindow, true) == true)
        {
            mAttackPurchaseWindow.Open(toy, ai, closeCallback);
        }
    }

    //-------------------------------------------------
    public void ShowSettingsWindow(OnWindowClose closeCallback)
    {
        // Acts as a toggle: a request while the settings window is on the stack calls its Close
        // instead of pushing it again.
        if (GetInstance().IsWindowAlreadyOpen(mSettingsWindow) == true)
        {
            mSettingsWindow.Close();
        }
        else
        {
            if (PushWindow(mSettingsWindow, true) == true)
            {
                mSettingsWindow.Open(closeCallback);
            }
        }
    }

    //-------------------------------------------------
    public bool isResetWindowOpen()
    {
        // Asks the settings window directly, whether or not it is on the stack.
        return mSettingsWindow.isResetWindowOpen();
    }

    //-------------------------------------------------
    public void PlayGenericButtonClick()
    {
        // Every generic click plays the same sound id with a fixed 0.9f argument.
        SoundBank.playSound2d(Vector3.zero, kSFXGenericButtonClick, 0.9f, false);
    }

    //-------------------------------------------------
    public int GetWindowStackCount()
    {
        // The count includes the HUD, so a value of 1 normally means only the HUD is open.
        return mWindowStack.Count;
    }
}
