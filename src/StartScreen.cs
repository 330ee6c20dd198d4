/*
 * Runs the start screen: an intro sequence, ambient background animation and the free-trial timer.
 * Start hides the HUD and the toy and level UI, shows the start window and registers six states on
 * a StateMachine. Update animates tilt parallax, clouds and leaves every frame and then calls
 * runStates. The intro states run wait, then fog, then logo fade, then ready. The physical/digital
 * states are entered only through the public setters. Every handler reads the window's lists, so
 * StartScreenWindow must be set up before Start runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StartScreen : MonoBehaviour
{
    const float kUIFadeSpeed            = 1.0f;

    /// <summary>
    /// Scales tilt before clamping, so a tilt of about 0.54 already gives full parallax.
    /// </summary>
    const float kTiltSensitivity        = 1.85f;

    const int kState_IntroWait          = 0;
    const int kState_IntroFog           = 1;
    const int kState_LogoFade           = 2;
    const int kState_Ready              = 3;
    const int kState_Physical_Digital_Select		= 4;
    const int kState_Physical_Digital_Selected		= 5;
    private static StartScreen mSingleton;
    float mLeafTimer;

    private StateMachine mStateMachine;
    private float mStateTimer;
    private int mIntroCloundNumber;
    /// <summary>
    /// Frame delta for the state handlers; Update multiplies it by 10 when the intro is skipped.
    /// </summary>
    private float mdeltaTime;
    private bool mSkipIntro = false;

    private DateTime mToday;

    private StartScreenWindow mStartScreenWindow;

	private class Leaf
	{
		public GameObject   GO;
		public Vector3      Velocity;
		public float        sineAmp;
		public float        sineWav;
	}
    private List<Leaf> mLeaves = new List<Leaf>();
    private List<float> mIntroFogVelocities = new List<float>();

    public static StartScreen GetInstance()
    {
        return mSingleton;
    }

    /// <summary>
    /// Undoes what Start did: closes the start window and turns the toy and level UI back on.
    /// </summary>
    public void StartSwitchLevel()
    {
        mStartScreenWindow.Close();
        GameSingletons.GetInstance().GetToyManager().EnableUI(true);
        GameSingletons.GetInstance().GetCurrentLevel().EnableUI(true);
    }


    /// <summary>
    /// Only the first instance becomes the singleton; later instances leave it unchanged.
    /// </summary>
    void Awake()
    {
        if (mSingleton == null)
        {
            mSingleton = this;
        }
    }

	// Use this for initialization
    void Start()
    {
        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);

        mStartScreenWindow = StartScreenWindow.GetInstance();
        mStartScreenWindow.StartWindow();
        mStartScreenWindow.Show();

        GameSingletons.GetInstance().GetToyManager().EnableUI(false);
        GameSingletons.GetInstance().GetCurrentLevel().EnableUI(false);

        GameObject Level = Utils.findChildRecurse(gameObject, "_Level");

        mStateMachine = new StateMachine();
        mStateMachine.registerStateHandler(kState_IntroWait,           new StateMachine.stateHandler(stateIntroWait));
        mStateMachine.registerStateHandler(kState_IntroFog,            new StateMachine.stateHandler(stateIntroFog));
        mStateMachine.registerStateHandler(kState_LogoFade,            new StateMachine.stateHandler(stateLogoFade));
        mStateMachine.registerStateHandler(kState_Ready,               new StateMachine.stateHandler(stateReady));
		mStateMachine.registerStateHandler(kState_Physical_Digital_Select,			new StateMachine.stateHandler(statePhysicalDigitalSelect));
        mStateMachine.registerStateHandler(kState_Physical_Digital_Selected,		new StateMachine.stateHandler(statePhysicalDigitalSelected));
        mStateMachine.changeState(kState_IntroWait);
	}

    /// <summary>
    /// The fog velocity setup needs at least four intro fog entries. The logo is shown over a 4.5 s
    /// countdown: it fades in at 2 per second while the timer is between 2.5 and 4, holds, and
    /// fades out once the timer drops below 1.5. At zero the state moves to IntroFog.
    /// </summary>
    private void stateIntroWait(bool bStartFrame)
    {
        if( bStartFrame)
        {
            for (int i = 0, imax = mStartScreenWindow.mIntroFog.Count; i < imax; i++ )
            {
                mIntroFogVelocities.Add(0);
            }
            mIntroFogVelocities[0] = -30;
            mIntroFogVelocities[1] = 30;
            mIntroFogVelocities[2] = -30;
            mIntroFogVelocities[3] = 30;

            foreach (var fader in mStartScreenWindow.mUIFaders)
            {
                fader.SetAlpha(-0.75f);
                if (fader.GO != null)
                {
                    fader.GO.SetActive(false);
                }
            }
            // Sets the last fader's sprite to fully transparent directly, apart from the SetAlpha
            // call above.
            mStartScreenWindow.mUIFaders[mStartScreenWindow.mUIFaders.Count - 1].Sprite.alpha = 0.0f;

            mStartScreenWindow.mGardetor.alpha = 0.0f;
            mStartScreenWindow.mBGLayers[1].Layer.alpha = 0.0f;
            mStartScreenWindow.mBGLayers[3].Layer.alpha = 0.0f;

            mStateTimer = 4.5f;
        }


        float fFadeTime = 4.0f;
        float fDelay = 0.5f;
        if (mStateTimer > (fFadeTime * 0.5f) + fDelay && mStateTimer < fFadeTime)
        {
            mStartScreenWindow.mGardetor.alpha += (fFadeTime * 0.5f) * mdeltaTime;
        }
        else if (mStateTimer < (fFadeTime * 0.5f) - fDelay)
        {
            mStartScreenWindow.mGardetor.alpha -= (fFadeTime * 0.5f) * mdeltaTime;
        }

        
        int i1 = 0;
        foreach (var fog in mStartScreenWindow.mIntroFog)
        {
            fog.transform.localPosition += new Vector3(mIntroFogVelocities[i1], 0.0f, 0.0f) * mdeltaTime;
            i1++;
        }

        mStateTimer -= mdeltaTime;
        if (mStateTimer <= 0.0f)
        {
            mStateMachine.changeState(kState_IntroFog);
        }
    }

    /// <summary>
    /// Every 0.25 s one more cloud starts speeding up to the right and fading out, while all clouds
    /// keep drifting. Once more than half have started (the third of four), background layers 1 and
    /// 3 fade in at 0.66 per second.
    /// </summary>
    private void stateIntroFog(bool bStartFrame)
    {
        if (bStartFrame)
        {
            mIntroCloundNumber = 0;
            mStateTimer = 0.0f;
            mStartScreenWindow.mGardetor.gameObject.SetActive(false);
        }

        int introFogCount = mStartScreenWindow.mIntroFog.Count;

        //Allow for clouds 0 ... mIntroCloundNumber to be animating
        for ( int i = 0; i < Mathf.Min(mIntroCloundNumber, introFogCount); i++ )
        {
            UITexture cloud = mStartScreenWindow.mIntroFog[i];
            mIntroFogVelocities[i] += 100.0f * mdeltaTime;
            cloud.alpha -= 0.9f * mdeltaTime;
        }

        //But let's animate all the clouds of the screen as it was moving
        for ( int i = 0; i < introFogCount; i++ )
        {
            UITexture cloud = mStartScreenWindow.mIntroFog[i];
            cloud.transform.localPosition += new Vector3(mIntroFogVelocities[i], 0.0f, 0.0f) * mdeltaTime;
        }

        if (mIntroCloundNumber > introFogCount * 0.5f)
        {
            mStartScreenWindow.mBGLayers[1].Layer.GetComponent<UITexture>().alpha += 0.66f * mdeltaTime;
            mStartScreenWindow.mBGLayers[3].Layer.GetComponent<UITexture>().alpha += 0.66f * mdeltaTime;
        }

        // The timer starts at 0, so the first cloud starts on the first frame; the check runs
        // before the decrement at the end.
        if (mStateTimer <= 0.0f && mIntroCloundNumber < introFogCount)
        {
            ++mIntroCloundNumber;
            mStateTimer = 0.25f;
        }

        // The timer resets to 0.25 at the last cloud and must reach -1.5, so the logo fade begins
        // about 1.75 s after the last cloud starts.
        if (mIntroCloundNumber >= introFogCount && mStateTimer <= -1.5f)
        {
            mStateMachine.changeState(kState_LogoFade);
        }
        mStateTimer -= mdeltaTime;
    }

    /// <summary>
    /// Reactivates the fader objects and raises every fader by one unit per second. The state ends
    /// only when every fader's sprite alpha has reached 1.
    /// </summary>
    private void stateLogoFade(bool bStartFrame)
    {
        if (bStartFrame)
        {
            foreach (var fog in mStartScreenWindow.mIntroFog)
            {
                fog.gameObject.SetActive(false);
            }
        }

        foreach ( var fader in mStartScreenWindow.mUIFaders )
        {
            fader.AddToAlpha((mdeltaTime) / kUIFadeSpeed);
            if (fader.GO != null)
            {
                fader.GO.SetActive(true);
            }
        }
        bool bAllDone = true;
        foreach (var fader in mStartScreenWindow.mUIFaders)
        {
            bAllDone = bAllDone && fader.Sprite.alpha >= 1.0f;
        }
        
        if (bAllDone)
        {
            mStateMachine.changeState(kState_Ready);
        }
    }

    /// <summary>
    /// Runs until an external setter changes state. On entry it enables button clicks and opens the
    /// What's New panel if the player has not seen it. Each visible panel moves a tenth of its
    /// remaining distance to the origin for each 1/100 s of frame time, and its tint rises at 1 per
    /// second up to a cap of 0.6. This uses Time.deltaTime, so skipping the intro does not speed it
    /// up.
    /// </summary>
    private void stateReady(bool bStartFrame)
    {
        if( bStartFrame)
        {
            mStartScreenWindow.EnableUIButtonClicks(true);
            if ( !PlayerEntitlement.GetPlayerEntitlement().HasSeenWhatsNew())
            {
                ToggleWhatsNewScreen(true);
            }

        }

        if (mStartScreenWindow.mWhatsNewGO.activeInHierarchy)
        {
            if (mStartScreenWindow.mWhatsNewTint.alpha < 0.6f)
            {
                mStartScreenWindow.mWhatsNewTint.alpha += (1.0f * Time.deltaTime);
            }
            else
            {
                mStartScreenWindow.mWhatsNewTint.alpha = 0.6f;
            }

            mStartScreenWindow.mWhatsNewGO.transform.localPosition += (Vector3.zero - mStartScreenWindow.mWhatsNewGO.transform.localPosition) * 10.0f * Time.deltaTime;
        }

        if (mStartScreenWindow.mVideosGO.activeInHierarchy)
        {
            if (mStartScreenWindow.mVideosTint.alpha < 0.6f)
            {
                mStartScreenWindow.mVideosTint.alpha += (1.0f * Time.deltaTime);
            }
            else
            {
                mStartScreenWindow.mVideosTint.alpha = 0.6f;
            }

            mStartScreenWindow.mVideosGO.transform.localPosition += (Vector3.zero - mStartScreenWindow.mVideosGO.transform.localPosition) * 10.0f * Time.deltaTime;
        }
        


    }

    public void SkipIntroSequence()
    {
        mSkipIntro = true;
    }

	public void SetStatePhysicalDigitalSelect()
	{
		mStateMachine.changeState(kState_Physical_Digital_Select);
	}

	public void SetStatePhysicalDigitalSelected()
	{
		mStateMachine.changeState(kState_Physical_Digital_Selected);
	}

	/// <summary>
	/// Each frame it polls for a connected toy. On connection it switches to physical mode and
	/// queues the Selected state, which the StateMachine runs from the next runStates call.
	/// </summary>
	private void statePhysicalDigitalSelect( bool bFirstStateFrame )
	{
		if (bFirstStateFrame)
		{
			UIManager.GetInstance().ScreenFadeIn(2.0f, Color.black, Color.black, null, null);
			UIManager.GetInstance().ShowSelectDigitalPhysicalWindow(UIManager.GetInstance().CloseWindow);
		}

		ToyManager tm = ToyManager.GetInstance();
		if (tm.isConnected())
		{
			tm.SetToyMode(ToyManager.eMode.kPhysical);
			SetStatePhysicalDigitalSelected();
		}		
	}

	/// <summary>
	/// Starts the level switch once, on entry; the selection window is closed after the fade-out
	/// completes.
	/// </summary>
	private void statePhysicalDigitalSelected( bool bFirstStateFrame )
	{
		if (bFirstStateFrame)
		{
			GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut("MapScreen", null, false, OnScreenFadeOutCompleted, null);
		}
	}

	private void OnScreenFadeOutCompleted( object userData )
	{
		if (UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetSelectDigitalPhysicalWindow()))
		{
			UIManager.GetInstance().GetSelectDigitalPhysicalWindow().Close();
		}
	}

    private float mDebugInputAccelerationX;
    /// <summary>
    /// On real hardware this returns the accelerometer x value. Otherwise the arrow keys latch a
    /// value of -1 or 1 that holds until the other key is pressed.
    /// </summary>
    private float GetInputAccelerationX()
    {
        if (DalnoviaControllerAPI.runningWithRealHardware())
        {
            return Input.acceleration.x;
        }

        //We're not using the accelerometer so let's fake it :D
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            mDebugInputAccelerationX = -1.0f;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            mDebugInputAccelerationX = 1.0f;
        }
        return mDebugInputAccelerationX;
    }

    private Vector3 mPreviousMousePosition;
	// Update is called once per frame
    void Update()
    {
        mdeltaTime = Time.deltaTime;

        // The free-trial button is shown only while no toy is connected.
        bool bTrialAvailable = ToyManager.GetInstance().isConnected();
        mStartScreenWindow.mFreeTrialButton.SetActive(!bTrialAvailable);

        // Example: a tilt of 0.3 gives AccX -0.555, so a layer with ParallaxLevel 1 targets 55.5
        // units left of its original spot. Each layer closes 3 × delta of the gap per frame.
        float AccX = -Mathf.Clamp(GetInputAccelerationX() * kTiltSensitivity, -1, 1);
        foreach (var bgLayer in mStartScreenWindow.mBGLayers)
        {
            if (bgLayer.Layer != null)
            {
                Vector3 NextPos = bgLayer.OriginalPos + (new Vector3(AccX * 100.0f * bgLayer.ParallaxLevel, 0, 0));
                bgLayer.Layer.transform.localPosition += (NextPos - bgLayer.Layer.transform.localPosition) * 3.0f * Time.deltaTime;
            }
        }

        bool bLeftCloud = true;
        foreach (var cloud in mStartScreenWindow.mClouds)
        {
            // Clouds alternate between 40 and 30 units per second by list position. Past x 1300 a
            // cloud fades out at 0.25 per second, then jumps back 1300 once it is invisible, and
            // it fades in again up to 0.8.
            float cloudSpeed = bLeftCloud ? 40 : 30;
            UITexture texture = cloud.GetComponent<UITexture>();
            cloud.transform.localPosition += new Vector3(cloudSpeed, 0, 0) * Time.deltaTime;
            if (cloud.transform.localPosition.x > 1300)
            {
                texture.alpha -= 0.25f * Time.deltaTime;
                if (texture.alpha <= 0)
                {
                    cloud.transform.localPosition -= new Vector3(1300, 0, 0);
                }
            }
            else
            {
                if (texture.alpha < 0.8f)
                {
                    texture.alpha += 0.25f * Time.deltaTime;
                }
            }

            bLeftCloud = !bLeftCloud;
        }

        foreach (var cloud in mStartScreenWindow.mHighClouds)
        {
            float cloudSpeed = 8;
            cloud.transform.localPosition += new Vector3(cloudSpeed, 0, 0) * Time.deltaTime;
            // High clouds wrap by 1904 units, so one passing 1120 reappears near -784.
            if (cloud.transform.localPosition.x > 1120)
            {
                cloud.transform.localPosition -= new Vector3(1904, 0, 0);
            }
        }

		mLeafTimer -= Time.deltaTime;
		if (mLeafTimer <= 0)
		{
            // A new leaf spawns every 0.3–0.65 s at x -800 with y between -150 and 150 and scale
            // 0.25–0.6. It gets depth -4 about three times in four, otherwise -2.
            GameObject LeafFX;
            if (UnityEngine.Random.value > 0.5f)
            {
                LeafFX = (GameObject)Instantiate(mStartScreenWindow.LeafLightFX);
            }
            else
            {
                LeafFX = (GameObject)Instantiate(mStartScreenWindow.LeafDarkFX);
            }
			LeafFX.transform.parent = mStartScreenWindow.LeafSpawn.transform;
			LeafFX.transform.localPosition = new Vector3(-800, UnityEngine.Random.value * 300 - 150, 0);
            LeafFX.transform.localScale = Vector3.one * (UnityEngine.Random.value * 0.35f + 0.25f);
            LeafFX.GetComponent<UITexture>().depth = UnityEngine.Random.value > 0.25f ? -4 : -2;
            LeafFX.transform.localEulerAngles += new Vector3(0, 0, UnityEngine.Random.value * 360.0f);

            Leaf leaf = new Leaf();
            leaf.GO = LeafFX;
            // Leaves move right at 200–450 units per second. Vertical speed is sin(x / sineWav) ×
            // sineAmp, with the wave length 50–150 and the amplitude 75–150.
            leaf.Velocity = new Vector3(UnityEngine.Random.value * 250 + 200, 0, 0);
            leaf.sineWav = UnityEngine.Random.value * 100 + 50;
            leaf.sineAmp = UnityEngine.Random.value * 75 + 75;

			mLeaves.Add(leaf);

            mLeafTimer = UnityEngine.Random.value * 0.35f + 0.3f;
		}

		for (int i = 0; i < mLeaves.Count; i++)
		{
			Leaf l = mLeaves[i];
			float changeY = Mathf.Sin(l.GO.transform.localPosition.x / l.sineWav) * l.sineAmp;
			l.Velocity = new Vector3(l.Velocity.x, changeY, 0.0f);
			l.GO.transform.localPosition += l.Velocity * Time.deltaTime;
            l.GO.transform.localEulerAngles += new Vector3(0, 0, 130) * Time.deltaTime;
			if (l.GO.transform.localPosition.x > 1000)
			{
				GameObject.Destroy(l.GO);
				mLeaves.Remove(l);
				// Steps the index back after removal so the leaf that shifted into slot i is not
				// skipped.
				i--;
			}
		}

        // Applied after the ambient animation, so only the state handlers that read mdeltaTime run
        // ten times faster.
        if (mSkipIntro)
        {
            mdeltaTime *= 10.0f;
        }

        // Places each tint at the negation of its panel's local position; a panel parked at y
        // -1500 puts its tint at y 1500.
        mStartScreenWindow.mWhatsNewTint.transform.localPosition = -mStartScreenWindow.mWhatsNewGO.transform.localPosition;
        mStartScreenWindow.mVideosTint.transform.localPosition = -mStartScreenWindow.mVideosGO.transform.localPosition;

        // mToday starts at its default value, so the first Update always sets up the free-trial
        // panel. After that it is set up again whenever the calendar day changes.
        if (DateTime.Today != mToday)
        {
            StartScreenWindow.GetInstance().SetupFreeTrialPanel();
        }
        mToday = DateTime.Today;

        DateTime tomorrow = mToday.AddDays(1.0);
        // Counts down to local midnight; at 21:30:15 the label reads "Play in" over 02:29:45.
        TimeSpan time_left_until_tomorrow = tomorrow - DateTime.Now;
        StartScreenWindow.GetInstance().mFreeTrialAvailableTimer.text = "Play in\n" + String.Format("{0:D2}:{1:D2}:{2:D2}", time_left_until_tomorrow.Hours, time_left_until_tomorrow.Minutes, time_left_until_tomorrow.Seconds);

        // Runs after mdeltaTime is final, so handlers see the skip-scaled delta for this frame.
        mStateMachine.runStates();
    }

    /// <summary>
    /// Hiding parks the panel at y -1500 with a clear tint, so showing it again makes stateReady
    /// slide it up and fade the tint back in.
    /// </summary>
    public void ToggleWhatsNewScreen( bool toggle )
    {
        if (!toggle)
        {
            mStartScreenWindow.mWhatsNewGO.transform.localPosition = new Vector3(0, -1500.0f, 0);
            mStartScreenWindow.mWhatsNewTint.alpha = 0.0f;
            mStartScreenWindow.mWhatsNewGO.SetActive(false);
        }
        else
        {
            mStartScreenWindow.mWhatsNewGO.SetActive(true);
        }
    }
}
