/*
 * Runs the in-game settings window: volume sliders, a battery gauge when real toy hardware is
 * connected, a quit or exit button behind a confirmation box, a toy-reset flow and a frame
 * counter. Open pushes a HUD state, greys out the HUD, raises the centre-anchor panel depth and
 * fills the controls from saved player settings. Close undoes those steps in order and then runs
 * the caller's callback or UIManager.CloseWindow. Showing the window pauses the game and hiding it
 * resumes it. The quit button's label and confirmation text depend on whether the map screen or
 * the start screen is open.
 */
using UnityEngine;

public class SettingsWindow : WindowBase
{
	/// <summary>
	/// Seconds of frames averaged for each frame-rate reading.
	/// </summary>
	public float m_refreshTime = 0.5f;
	private float m_timeCounter = 0.0f;
	private float m_lastFramerate = 0.0f;
	private int m_frameCounter = 0;

	private float BASE_BATTERY_VALUE = 42.43f;
	private Color GREEN = new Color(0.051f, 0.823f, 0.0f);
	private Color RED = new Color(1.0f, 0.0f, 0.0f);
	/// <summary>
	/// Foreground width in pixels at 100% charge, set in Start.
	/// </summary>
	private int miDefaultBatterySize = 0;

	UILabel mQuitLabel;
	GameObject mMainWindow;
	GameObject mConfirmationWindow;
	UILabel mConfirmationTextLabel;

	GameObject mResetToyWindow;
	UIButton mResetToyButton;

	GameObject mBatteryLevelGO;
	UILabel mBatteryLevelLabel;
	UISprite mBatteryLevelSprite;

	UISlider mMusicVolumeSlider;
	UISlider mEffectsVolumeSlider;

	UILabel mFramerateLabel;

	private int mCenterAnchorPanelDepth;

	public override bool DisableGameInput() { return true; }

	public override bool ClosePreviousWindow()
	{
		// Prevents the quit game dialogue box from closing the parent window 
		bool isWindowOpen = UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetMapScreenWindow());
		// False while the map screen window is open, so the map stays up underneath.
		if (isWindowOpen) { return false; }

		return true; 
	}

	public void Start()
	{
		GameObject anchor = Utils.GetCenterAnchorGO();
		mRootGO = Utils.findChildRecurse(anchor, "SettingsWindow");
		mRootGO.transform.localPosition = Vector3.zero;

		mMainWindow = Utils.findChildRecurse(mRootGO, "MainWindow");
		mConfirmationWindow = Utils.findChildRecurse(mRootGO, "ConfirmationWindow");
		mResetToyWindow = Utils.findChildRecurse(mRootGO, "ResetConfirmationWindow");

		// Battery fills up based on its value - the width is 25 greater that the displayed value because it would shrink below the tips
		GameObject battery = Utils.findChildRecurse(mMainWindow, "Battery");
		mBatteryLevelGO = battery;
		mBatteryLevelLabel = Utils.findChildRecurse(battery, "Value").GetComponent<UILabel>();
		mBatteryLevelSprite = Utils.findChildRecurse(battery, "Foreground").GetComponent<UISprite>();
		// A 200-wide background, for example, gives a full-charge width of 175.
		miDefaultBatterySize = Utils.findChildRecurse(battery, "Background").GetComponent<UISprite>().width - 25;

		GameObject exitToMapButton = Utils.findChildRecurse(mMainWindow, "ExitToMapButton");
		ButtonScript script = exitToMapButton.GetComponent<ButtonScript>();
		script.MouseUpCallback = OnExitToMapCallback;
		mQuitLabel = Utils.findChildRecurse(exitToMapButton, "NameLabel").GetComponent<UILabel>();

		mFramerateLabel = Utils.findChildRecurse(mRootGO, "Framerate").GetComponent<UILabel>();

		GameObject closeButton = Utils.findChildRecurse(mMainWindow, "CloseButton");
		script = closeButton.GetComponent<ButtonScript>();
		script.MouseUpCallback = OnCloseClickCallback;

		GameObject noConfirmationButton = Utils.findChildRecurse(mConfirmationWindow, "NoButton");
		script = noConfirmationButton.GetComponent<ButtonScript>();
		script.MouseUpCallback = OnNoToConfirmation;

		GameObject yesConfirmationButton = Utils.findChildRecurse(mConfirmationWindow, "YesButton");
		script = yesConfirmationButton.GetComponent<ButtonScript>();
		script.MouseUpCallback = OnYesToConfirmation;

		mConfirmationTextLabel = Utils.findChildRecurse(mConfirmationWindow, "TitleLabel").GetComponent<UILabel>();

		mResetToyButton = Utils.findChildRecurse(mMainWindow, "ResetButton").GetComponent<UIButton>();
		mResetToyButton.gameObject.GetComponent<ButtonScript>().MouseUpCallback = OnResetToyButton;

		Utils.findChildRecurse(mResetToyWindow, "YesButton").GetComponent<ButtonScript>().MouseUpCallback = OnResetYes;

		Utils.findChildRecurse(mResetToyWindow, "NoButton").GetComponent<ButtonScript>().MouseUpCallback = OnResetNo;

		GameObject music = Utils.findChildRecurse(mMainWindow, "Music");
		mMusicVolumeSlider = music.GetComponent<UISlider>();
        mMusicVolumeSlider.onDragFinished = OnMusicVolumeSliderDragFinished;

		EventDelegate.Add (mMusicVolumeSlider.onChange, OnMusicVolumeSliderDragged);
		

		GameObject effects = Utils.findChildRecurse(mMainWindow, "Effects");
		mEffectsVolumeSlider = effects.GetComponent<UISlider>();
        mEffectsVolumeSlider.onDragFinished = OnEffectsVolumeSliderDragFinished;

		EventDelegate.Add (mEffectsVolumeSlider.onChange, OnEffectsVolumeSliderDragged);

		// Calls base.Hide directly, so the override's PauseGame(false) doesn't run at startup.
		base.Hide();
	}
	
	public void Open(UIManager.OnWindowClose closeCallback)
	{
		mCloseCallback = closeCallback;

		UIManager.GetInstance().GetHUDWindow().PushCurrentState("SettingsWindow");
		UIManager.GetInstance().GetHUDWindow().GreyOutHUDExceptSettings(true);

		mRootGO.SetActive(true);
		mConfirmationWindow.SetActive(false);

		// Keeps the previous depth, which Close restores.
		mCenterAnchorPanelDepth = Utils.SetPanelDepth(Utils.GetCenterAnchorPanel(), 1);

		bool isWindowOpen = UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetMapScreenWindow());
		if (isWindowOpen)
		{
			// On the map screen the button leaves the game; on the start screen it only closes
			// this window and reset is allowed; elsewhere it returns to the map and reset is off.
			mQuitLabel.text = "Exit Game";
		}
		else if (StartScreenWindow.GetInstance() != null && StartScreenWindow.GetInstance().IsWindowOpen())
		{
			mQuitLabel.text = "Close";
            mResetToyButton.isEnabled = true;
        }
		else
		{
			mQuitLabel.text = "Quit to Map";
			mResetToyButton.isEnabled = false;
		}

		mMusicVolumeSlider.value = PlayerEntitlement.GetPlayerEntitlement().GetMusicVolume();
		mEffectsVolumeSlider.value = PlayerEntitlement.GetPlayerEntitlement().GetEffectsVolume();

		// Only display battery level when using the real toy
		if (DalnoviaControllerAPI.runningWithRealHardware())
		{
			mBatteryLevelGO.SetActive(true);
			// Replaces the field's initial value with the toy's reported level, read as a
			// percentage.
			BASE_BATTERY_VALUE = ToyManager.GetInstance().getBatteryLevel();

			mBatteryLevelLabel.text = string.Empty + (int)BASE_BATTERY_VALUE + "%";
			// Foreground width scales with the charge: 60% of a 175-pixel full width is 105.
			mBatteryLevelSprite.width = (int)((BASE_BATTERY_VALUE / 100f) * miDefaultBatterySize);

			// 25% or less turns the bar red.
			if (BASE_BATTERY_VALUE <= 25)
			{
				mBatteryLevelSprite.color = RED;
			}
			else
			{
				mBatteryLevelSprite.color = GREEN;
			}
		}
		else
		{
			mBatteryLevelGO.SetActive(false);
		}
	}

	void OnCloseCallback(bool isDown, object userData)
	{
		Close();
	}

	public override void Hide()
	{
		// Hiding always resumes the game and showing always pauses it, whatever paused it before.
		GameManager.GetInstance().PauseGame(false);
		base.Hide();
	}

	public override void Show()
	{
		GameManager.GetInstance().PauseGame(true);
		base.Show();
	}

	public void Close()
	{
		// Undoes Open's steps in reverse: un-grey the HUD, pop the HUD state, hide, restore the
		// panel depth.
		UIManager.GetInstance().GetHUDWindow().GreyOutHUDExceptSettings(false);
		UIManager.GetInstance().GetHUDWindow().PopCurrentState("SettingsWindow");
		Hide();

		Utils.SetPanelDepth(Utils.GetCenterAnchorPanel(), mCenterAnchorPanelDepth);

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

	void OnCloseClickCallback(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();
        Close();
	}


	void OnExitToMapCallback(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();

        // On the start screen the button just closes settings with no confirmation.
        if (StartScreenWindow.GetInstance() != null && StartScreenWindow.GetInstance().IsWindowOpen())
		{
			Close();
		}
		else
		{
			mConfirmationWindow.SetActive(true);

			bool isWindowOpen = UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetMapScreenWindow());

			if (isWindowOpen)
			{
				mConfirmationTextLabel.text = "Are you sure you\nwant to exit?";
			}
			else
			{
				mConfirmationTextLabel.text = "Are you sure you\nwant to quit?";
			}
		}
	}

	void OnNoToConfirmation(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();
        mConfirmationWindow.SetActive(false);
	}

	void OnYesToConfirmation(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();

        bool isWindowOpen = UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetMapScreenWindow());

		if (isWindowOpen)
		{
			// The map-open flag travels as userData to OnScreenFadeOutCompleted, which casts it
			// back to bool.
			GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut("StartScreen", null, false, OnScreenFadeOutCompleted, isWindowOpen);
		}
		else if (GameSingletons.GetInstance().IsDemoMode())
        {
            Close();
            // In demo mode, closes settings and shows the demo banner instead of changing level.
            UIManager.GetInstance().ShowDemoBannerWindow(UIManager.GetInstance().CloseWindow, 0.0f, false);
        }
        else
		{
            GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut("MapScreen", null, false, OnScreenFadeOutCompleted, isWindowOpen);
            // Clears pending messages before the map loads.
            UIManager.GetInstance().GetMessageWindow().ClearMessages();

			// When playing without the toy, the player needs to be reset to default
			PlayerManager.GetInstance().SwitchPlayer(PlayerManager.GetInstance().GetLocalNetworkGUID(), ToyManager.eToy.None);
		}
	}

	void OnScreenFadeOutCompleted(object userData)
	{
		Close();

        bool isWindowOpen = (bool)userData;
        if (isWindowOpen)
        {
            // Only when leaving from the map screen is it told to close toward the start screen.
            UIManager.GetInstance().GetMapScreenWindow().Close("StartScreen");
        }
    }

	void OnResetToyButton(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();
        mResetToyWindow.SetActive(true);
	}

	public bool isResetWindowOpen()
	{
		return mResetToyWindow.activeInHierarchy;
	}

	void OnResetYes(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();

        // Shows a wait dialogue whose close runs OnResetDone; each reset result then sets its
        // message and turns on the close button.
        UIManager.GetInstance().ShowMessageDialogueWindow("Resetting Toy", "Please wait", false, OnResetDone);
		ToyManager.GetInstance().resetToyTag(ResetSuccessCallback, ResetFailedCallback);
	}

	void ResetSuccessCallback()
	{
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateMessage("Reset Successful");
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateCloseButton(true);
	}

	void ResetFailedCallback(string errorMsg)
	{
		// The [FF0000] and [-] tags are NGUI colour markup that show the failure text in red.
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateMessage("[FF0000]Reset failed" + "\n" + errorMsg + "\nPlease try again later" + "[-]");
		UIManager.GetInstance().GetMessageDialogueWindow().UpdateCloseButton(true);
	}

	void OnResetDone()
	{
		mResetToyWindow.SetActive(false);
		// Closes UIManager's current window, here the message dialogue.
		UIManager.GetInstance().CloseWindow();
	}
	
	void OnResetNo(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();
        mResetToyWindow.SetActive(false);
	}

    // Called from NGUI events
    void OnMusicVolumeSliderDragFinished()
    {
        // Music is a hyperlooped clip, no need to restart it
        if (PlayerEntitlement.GetPlayerEntitlement().GetMusicVolume() != mMusicVolumeSlider.value)
        {
			if (BackgroundMusic.GetInstance() != null)
			{
				BackgroundMusic.GetInstance().SetMasterVolume(mMusicVolumeSlider.value);
			}

            PlayerEntitlement.GetPlayerEntitlement().SetMusicVolume(mMusicVolumeSlider.value);
        }
    }

	void OnMusicVolumeSliderDragged()
	{
		// Applies the music volume live while the slider moves; it is saved only when the drag
		// ends.
		if (BackgroundMusic.GetInstance() != null)
		{
			BackgroundMusic.GetInstance().SetMasterVolume(mMusicVolumeSlider.value);
		}
	}

    // Called from NGUI events
    void OnEffectsVolumeSliderDragFinished()
    {
        if (PlayerEntitlement.GetPlayerEntitlement().GetEffectsVolume() != mEffectsVolumeSlider.value)
        {
            SoundBank.SetMasterVolume(mEffectsVolumeSlider.value);
            PlayerEntitlement.GetPlayerEntitlement().SetEffectsVolume(mEffectsVolumeSlider.value);
        }

        // Plays a sample sound after each drag, changed or not, so the new effects level can be
        // heard.
        SoundBank.playSound2d(Vector3.zero, (int)GameSounds.UI_TYPE1_ALT);
    }

	void OnEffectsVolumeSliderDragged()
	{
		// Applies the effects volume live during the drag, without saving it.
		SoundBank.SetMasterVolume(mEffectsVolumeSlider.value);
	}

	public void Update()
	{
		// Counts frames until m_refreshTime has passed, then divides: 30 frames over 0.5 s gives
		// 60 fps.
		if (m_timeCounter < m_refreshTime)
		{
			m_timeCounter += Time.deltaTime;
			m_frameCounter++;
		}
		else
		{
			m_lastFramerate = (float)m_frameCounter / m_timeCounter;
			m_frameCounter = 0;
			m_timeCounter = 0.0F;

			mFramerateLabel.text = "Fps: " + (Mathf.Round(m_lastFramerate).ToString());
		}

		mFramerateLabel.text = string.Empty;
	}
}
