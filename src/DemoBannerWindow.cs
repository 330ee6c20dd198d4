/*
 * A demo-end banner that blocks game input, fades in a banner with a website link, and plays a
 * full-screen movie chosen by the current toy. It reveals a close button a fixed time after the
 * fade begins. Open loads the banner texture, zeroes all panel alphas and resets the timers that
 * Update counts down in unscaled time, so the countdown keeps running even when the time scale is
 * zero. The close button switches to the start screen; after the fade-out, Close runs the
 * callback, unloads the texture, leaves demo mode and clears the placed toy.
 */
using UnityEngine;

public class DemoBannerWindow : WindowBase
{
    /// <summary>
    /// Seconds after the fade delay before the close button appears.
    /// </summary>
    const float kTimeToCloseButton = 5.0f;

    UIPanel mBannerPanel = null;
    UITexture mBannerTex = null;
    UIPanel mButtonPanel = null;
    UIPanel mClosePanel = null;

    GameObject mCloseButton = null;
    GameObject mWebsiteButton = null;

    /// <summary>
    /// Countdown to revealing the close button, started at fadeDelay plus kTimeToCloseButton.
    /// </summary>
    float mTimer = 0;

    /// <summary>
    /// Countdown to the banner fade-in.
    /// </summary>
    float mDelayTimer = 0.0f;

    /// <summary>
    /// Limits the movie to one play per Open.
    /// </summary>
    bool mPlayedVideo = false;

	public DemoBannerWindow()
	{
    }

    /// <summary>
    /// True, so game input is blocked while this window is in use.
    /// </summary>
    public override bool DisableGameInput()
    {
        return true;
    }

    public void Start()
	{
        GameObject center = Utils.GetCenterAnchorGO();
		mRootGO = Utils.findChildRecurse( center, "DemoBannerWindow" );
		mRootGO.transform.localPosition = Vector3.zero;

        mBannerPanel = Utils.findChildRecurse(mRootGO, "BannerPanel").GetComponent<UIPanel>();
        mBannerTex = Utils.findChildRecurse(mRootGO, "Banner").GetComponent<UITexture>();
        mButtonPanel = Utils.findChildRecurse(mRootGO, "ButtonPanel").GetComponent<UIPanel>();
        mCloseButton = Utils.findChildRecurse(mRootGO, "Close");
        ButtonScript bs = mCloseButton.GetComponent<ButtonScript>();
        bs.ClickCallback = OnCloseButtonCallback;
        // Kept inactive until Update's countdown expires.
        mCloseButton.SetActive(false);

        // The close button's own panel, faded separately from the banner and buttons.
        mClosePanel = mCloseButton.GetComponent<UIPanel>();

        mWebsiteButton = Utils.findChildRecurse(mRootGO, "Website");
        bs = mWebsiteButton.GetComponent<ButtonScript>();
        bs.ClickCallback = OnWebsiteButtonCallback;

		Hide();
	}

    public void Open(UIManager.OnWindowClose closeCallback, float fadeDelay, bool toyDead)
    {
        // Loaded on every Open and unloaded in Close, so the texture is not held between showings.
        mBannerTex.mainTexture = Resources.Load("UI/demo_banner") as Texture;
        mCloseCallback = closeCallback;

        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
        UIManager.GetInstance().GetMessageWindow().ClearMessages();

        // Example: a fadeDelay of 2 shows the close button at 7 seconds, 5 seconds after the
        // banner starts fading.
        mTimer = fadeDelay + kTimeToCloseButton;
        mBannerPanel.alpha = 0;
        mButtonPanel.alpha = 0;
        mClosePanel.alpha = 0;
        // Reset here because a previous showing may have left it active.
        mCloseButton.SetActive(false);

        mDelayTimer = fadeDelay;
        mPlayedVideo = false;

        mRootGO.SetActive(true);
    }

    

    void OnCloseButtonCallback(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();
        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
        // Close is deferred to the fade-out callback, which ignores the false passed as userData.
        GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut("StartScreen", null, false, OnScreenFadeOutCompleted, false);
        AnalyticsSendExitDemo();
    }

    private void AnalyticsSendExitDemo()
    {
        Analytics.GetInstance().SendHitEvent("ExitDemo", ToyManager.eToy.Rama.ToString());
    }

    void OnWebsiteButtonCallback(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();
        AnalyticsSendGotoWebsite();
        Application.OpenURL("https://www.toysite.example/");
    }

    private void AnalyticsSendGotoWebsite()
    {
        Analytics.GetInstance().SendHitEvent("GotoWebsite", string.Empty);
    }

	public void Close()
	{
        if (mCloseCallback != null)
        {
            mCloseCallback();
            mCloseCallback = null;
        }
        // Releases the texture loaded in Open.
        Resources.UnloadAsset(mBannerTex.mainTexture);
        UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
        GameSingletons.GetInstance().SetDemoMode(false);
        ToyManager.GetInstance().PlaceDigitalToy(ToyManager.eToy.None);
	}

    void OnScreenFadeOutCompleted(object userData)
    {
        Close();

        // Entitlements reload after Close has taken the game out of demo mode.
        PlayerEntitlement.GetPlayerEntitlement().LoadEntitlementsFromFile();
    }

    public void Update()
    {
        // The timer keeps going below zero; the checks use <= 0, so fading continues on every
        // later frame.
        mDelayTimer -= Time.unscaledDeltaTime;

        //Fade in the banner and buttons
        if (mBannerPanel.alpha < 1 && mDelayTimer <= 0.0f)
        {
            // At 1.25 per second, full opacity takes 0.8 seconds; the condition stops the increase
            // once the banner's alpha reaches 1.
            mBannerPanel.alpha += 1.25f * Time.unscaledDeltaTime;
            mButtonPanel.alpha += 1.25f * Time.unscaledDeltaTime;

            // The movie starts on the first frame of the fade.
            if (mPlayedVideo == false)
            {
                switch(ToyManager.GetInstance().GetCurrentToyType())
                {
                    case ToyManager.eToy.Mahiravana:
                        Handheld.PlayFullScreenMovie("mahiravana_gameplay.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
                        break;
                    case ToyManager.eToy.Hanuman:
                        Handheld.PlayFullScreenMovie("hanuman_gameplay.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
                        break;
                    case ToyManager.eToy.Sugriva:
                        Handheld.PlayFullScreenMovie("sugriva_gameplay.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
                        break;
                    case ToyManager.eToy.Sita:
                        Handheld.PlayFullScreenMovie("sita_gameplay.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
                        break;
                    case ToyManager.eToy.Jatayu:
                        Handheld.PlayFullScreenMovie("Jatayu_Introduction.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
                        break;
                    // Any other toy type gets the general movie.
                    default:
                        Handheld.PlayFullScreenMovie("gardetor_legends_toys_to_life.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
                        break;
                }
                
                mPlayedVideo = true;
            }
        }

        mTimer -= Time.unscaledDeltaTime;
        // Once expired, the button stays active and its alpha keeps rising each frame.
        if (mTimer <= 0)
        {
            mCloseButton.SetActive(true);
            mClosePanel.alpha += 1.25f * Time.unscaledDeltaTime;
        }
    }
}
