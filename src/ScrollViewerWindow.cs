/*
 * Runs one parchment-scroll viewer in three modes: the encyclopedia, the map and the tablet. Start
 * looks up the scene objects, wires the tab and close buttons, and hides the window. A Make* call
 * must then set the mode before Open, because Open branches on mScrollViewerType. Each tab
 * callback stores the old position and a new target tab and resets the tween clock. Update eases
 * mTabPositioning toward mCurrentTab and turns each frame's change into scroll-roller spin,
 * parchment slide and raised or lowered tabs.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// File: ScrollViewerWindow.cs
/// 
/// Scroll viewer, used to display the Encyclopedia and Collectables, as well as the map
/// </summary>
public class ScrollViewerWindow : WindowBase
{
	/// <summary>
	/// Speed of the tab's vertical motion, in Update's per-frame approach toward its target height.
	/// </summary>
	const float kTabTweenSpeed = 5.0f;
	/// <summary>
	/// Length, in the units of Time.deltaTime, of the ease between the previous and the new tab
	/// position.
	/// </summary>
	const float kTabTweenTime = 0.75f; // Total duration for animation
	/// <summary>
	/// Degrees of roller spin per whole tab of travel, so moving one tab turns each roller 500
	/// degrees in total.
	/// </summary>
	const float kScrollSpinSpeed = 500.0f;
	/// <summary>
	/// Distance below mTabOriginalYPos that unselected tabs sink to.
	/// </summary>
	const float kTabHideDistance = 25.0f;

    private GameObject mEncyclopediaTabParent = null;
    private GameObject mMapTabParent = null;

    private List<GameObject> mEncyclopediaTabs = new List<GameObject>();
    private List<GameObject> mMapTabs = new List<GameObject>();

    public enum ScrollType
    {
        Map,
        Encyclopedia,
        Tablet,
    }

    ScrollType mScrollViewerType;

    /// <summary>
    /// Current, possibly fractional, scroll position in tab units, where 0 is the first tab; Update
    /// and the GetTabPosition methods read it.
    /// </summary>
    float mTabPositioning;
    /// <summary>
    /// Resting height of the selected tab, taken from encyclopedia Tab5 in Start and used for the
    /// map tabs too.
    /// </summary>
    float mTabOriginalYPos = 0.0f;

    /// <summary>
    /// Index of the target tab: in map mode it is the chapter, otherwise the encyclopedia tab
    /// number.
    /// </summary>
    int mCurrentTab = 0;
    /// <summary>
    /// Tab position when the last tab change began, used as the ease's start value.
    /// </summary>
    float mPreviousTabPositioning = 0;

    bool mFadingIn = false;
    bool mFadingOut = false;
    /// <summary>
    /// Time elapsed in the current tab ease; once it reaches kTabTweenTime, Update stops moving
    /// things.
    /// </summary>
    float mCurrentTweenTime = 0.0f;
    GameObject mScrollLeft;
    GameObject mScrollRight;
    GameObject mParchment1;
    GameObject mParchment2;
    public float mParchmentWidth;

    EncyclopediaWindow mEncyclopediaWindow;
    MapScreenWindow mMapScreenWindow;

    UIPanel mFadePanel;
    GameObject mCloseButton;

    public override bool DisableGameInput() { return true; }

	public void Start()
	{
		GameObject anchor = Utils.GetCenterAnchorGO();
        mMapScreenWindow = UIManager.GetInstance().GetMapScreenWindow();
		mRootGO = Utils.findChildRecurse(anchor, "ScrollViewerWindow");
		mRootGO.transform.localPosition = Vector3.zero;

        mScrollLeft = Utils.findChildRecurse(mRootGO, "Scroll_Left");
        mScrollRight = Utils.findChildRecurse(mRootGO, "Scroll_Right");

        mParchment1 = Utils.findChildRecurse(mRootGO, "Background1");
        mParchment2 = Utils.findChildRecurse(mRootGO, "Background2");

        // One parchment sprite wide less a pixel, so two pages placed this far apart overlap by
        // one pixel; a 1024-wide sprite gives a 1023 step.
        mParchmentWidth = mParchment1.GetComponent<UISprite>().width - 1; // Force a 1 pixel overlap

        mFadePanel = Utils.findChildRecurse(mRootGO, "FadePanel").GetComponent<UIPanel>();
        mFadePanel.alpha = 1.0f;

        // Clearing first keeps the lists to one entry per tab if Start runs again.
        mEncyclopediaTabs.Clear();
        mMapTabs.Clear();

        mEncyclopediaTabParent = Utils.findChildRecurse(mRootGO, "Encyclopedia");

        ButtonScript script;

        // Tab1 to Tab5 are added in order, so a tab's list index matches the mCurrentTab value its
        // callback sets.
        GameObject tab = Utils.findChildRecurse(mEncyclopediaTabParent, "Tab1");
        script = tab.GetComponent<ButtonScript>();
        script.MouseUpCallback = OnTabCharactersCallback;
        mEncyclopediaTabs.Add(tab);

        tab = Utils.findChildRecurse(mEncyclopediaTabParent, "Tab2");
        script = tab.GetComponent<ButtonScript>();
        script.MouseUpCallback = OnTabEnemiesCallback;
        mEncyclopediaTabs.Add(tab);

        tab = Utils.findChildRecurse(mEncyclopediaTabParent, "Tab3");
        script = tab.GetComponent<ButtonScript>();
        script.MouseUpCallback = OnTabFriendsCallback;
        mEncyclopediaTabs.Add(tab);

        tab = Utils.findChildRecurse(mEncyclopediaTabParent, "Tab4");
        script = tab.GetComponent<ButtonScript>();
        script.MouseUpCallback = OnTabLevelArtCallback;
        mEncyclopediaTabs.Add(tab);

        tab = Utils.findChildRecurse(mEncyclopediaTabParent, "Tab5");
        script = tab.GetComponent<ButtonScript>();
        script.MouseUpCallback = OnTabScrollsCallback;
        mEncyclopediaTabs.Add(tab);

        // tab still refers to Tab5 here.
        mTabOriginalYPos = tab.transform.localPosition.y;

        mMapTabParent = Utils.findChildRecurse(mRootGO, "Map");

        tab = Utils.findChildRecurse(mMapTabParent, "Tab1");
        script = tab.GetComponent<ButtonScript>();
        script.MouseUpCallback = OnTabMap1Callback;
        mMapTabs.Add(tab);

        tab = Utils.findChildRecurse(mMapTabParent, "Tab2");
        script = tab.GetComponent<ButtonScript>();
        script.MouseUpCallback = OnTabMap2Callback;
        mMapTabs.Add(tab);

		mCloseButton = Utils.findChildRecurse(mRootGO, "Close");
		script = mCloseButton.GetComponent<ButtonScript>();
		script.MouseUpCallback = OnCloseCallback;

		// Leaves the window hidden until a Make* call and Open.
		Hide();
	}

	public void MakeEncyclopedia()
	{
		// Resets the tab and position to 0 and, for encyclopedia or tablet, opens the encyclopedia
		// content.
		SetScrollTypeInternal(ScrollType.Encyclopedia);
		EnableCloseButton(true);

        mEncyclopediaTabParent.SetActive(true);
        mMapTabParent.SetActive(false);
	}

	public void MakeTabletViewer()
	{
		SetScrollTypeInternal(ScrollType.Tablet);
		EnableCloseButton(true);

        mEncyclopediaTabParent.SetActive(false);
        mMapTabParent.SetActive(false);
        // Set after SetScrollTypeInternal, which would otherwise reset it to 0.
        mCurrentTab = 3;
	}

	public void MakeMap()
	{
		SetScrollTypeInternal(ScrollType.Map);
		// The map has no close button.
		EnableCloseButton(false);

        mEncyclopediaTabParent.SetActive(false);
        mMapTabParent.SetActive(true);
	}

	void SetScrollTypeInternal(ScrollType type)
	{
		mScrollViewerType = type;
        // Jumps the position straight to the first tab with no ease, since both target and
        // position become 0.
        mCurrentTab = 0;
        mTabPositioning = 0;

        if (type == ScrollType.Encyclopedia || type == ScrollType.Tablet)
        {
            EncyclopediaWindow.GetInstance().Open();
        }
	}

	public void EnableCloseButton(bool enable)
	{
		mCloseButton.SetActive(enable);
	}

	public void Open(UIManager.OnWindowClose closeCallback)
	{
		mCloseCallback = closeCallback;

        // Hides the HUD while the viewer is open.
        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);

        mRootGO.SetActive(true);

		// Make sure we don't have any pending client connections
		// If we do, they're outdated and leading to errors
		if (Network.peerType == NetworkPeerType.Client)
		{
			GameSingletons.GetInstance().GetClientServer().DisconnectClient();
		}

		if (mScrollViewerType == ScrollType.Encyclopedia)
		{
            mEncyclopediaWindow = EncyclopediaWindow.GetInstance();

            // Selects the characters tab, which also plays the tab sound and starts an ease from
            // the current position to tab 0.
            OnTabCharactersCallback(false, null);
		}
        else if (mScrollViewerType == ScrollType.Tablet)
        {
            mEncyclopediaWindow = EncyclopediaWindow.GetInstance();

            OnTabScrollsCallback(false, null);
            // Starts the ease halfway through, so only its second half plays before it stops.
            mCurrentTweenTime = kTabTweenTime * 0.5f;
        }
		else if (mScrollViewerType == ScrollType.Map)
		{
			// Opens on the chapter stored in the player's entitlement.
			int chapter = PlayerEntitlement.GetPlayerEntitlement().GetMapChapter();
			OpenMapToChapter(chapter);

			int progress = PlayerEntitlement.GetPlayerEntitlement().GetLevelMaxProgress();
			int mapChapter = PlayerEntitlement.GetPlayerEntitlement().GetMapChapter();
			// Only on chapter 0 with progress 3 is the effect spawned, on the second map tab.
			if (mapChapter == 0 && progress == 3)
			{
				// Play animation telling the player there are new levels in Chapter 2
				Utils.spawnOneShotPrefabWithParent(Resources.Load<GameObject>("Prefabs/Effects/map_new_area"), mMapTabs[1].transform, Vector3.zero, Vector3.zero, 4.0f);
			}
		}

		// mFadingIn is set here and in no other place in this code.
		mFadingIn = true;
	}

	void OnCloseCallback(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();
		mFadingOut = true;
		// Close runs the caller's callback and re-enables the toy UI; it doesn't hide the root
		// object itself.
		Close();
	}

    public void CloseAllSubWindows()
    {
        // Needs an Open in encyclopedia or tablet mode first, since only those branches assign
        // mEncyclopediaWindow.
        mEncyclopediaWindow.Close();
    }

	public void Close()
	{
		if (mCloseCallback != null)
		{
			// Cleared after the call so a second Close doesn't run the same callback again.
			mCloseCallback();
			mCloseCallback = null;
		}

        ToyManager.GetInstance().EnableUI(true);
    }

    /// <summary>
    /// Tabs
    /// </summary>
    void OnTabCharactersCallback(bool isDown, object userData)
    {
        SoundBank.playSound2d(Vector3.zero, (int)GameSounds.UI_FOLD_TAP1);
        // Every tab callback follows one pattern: save the current position as the ease start, set
        // the target, restart the ease clock, then switch the content.
        mPreviousTabPositioning = mTabPositioning;
        mCurrentTab = 0;
        mCurrentTweenTime = 0f;

        mEncyclopediaWindow.OpenTab(EncyclopediaWindow.Tab.Characters);
    }

    void OnTabEnemiesCallback(bool isDown, object userData)
    {
        SoundBank.playSound2d(Vector3.zero, (int)GameSounds.UI_FOLD_TAP1);
        mPreviousTabPositioning = mTabPositioning;
        mCurrentTab = 1;
        mCurrentTweenTime = 0f;

        mEncyclopediaWindow.OpenTab(EncyclopediaWindow.Tab.Enemies);
    }

    void OnTabFriendsCallback(bool isDown, object userData)
    {
        SoundBank.playSound2d(Vector3.zero, (int)GameSounds.UI_FOLD_TAP1);
        mPreviousTabPositioning = mTabPositioning;
        mCurrentTab = 2;
        mCurrentTweenTime = 0f;

        mEncyclopediaWindow.OpenTab(EncyclopediaWindow.Tab.Friends);
    }

    void OnTabLevelArtCallback(bool isDown, object userData)
    {
        SoundBank.playSound2d(Vector3.zero, (int)GameSounds.UI_FOLD_TAP1);
        mPreviousTabPositioning = mTabPositioning;
        mCurrentTab = 3;
        mCurrentTweenTime = 0f;

        mEncyclopediaWindow.OpenTab(EncyclopediaWindow.Tab.LevelArt);
    }

    void OnTabScrollsCallback(bool isDown, object userData)
    {
        SoundBank.playSound2d(Vector3.zero, (int)GameSounds.UI_FOLD_TAP1);
        mPreviousTabPositioning = mTabPositioning;
        mCurrentTab = 4;
        mCurrentTweenTime = 0f;

        mEncyclopediaWindow.OpenTab(EncyclopediaWindow.Tab.Scrolls);
    }

    void OnTabMap1Callback(bool isDown, object userData)
    {
        // Map tab callbacks route through OpenMapToChapter, which sets mCurrentTab to the chapter
        // index.
        OpenMapToChapter(0);
    }

    void OnTabMap2Callback(bool isDown, object userData)
    {
        OpenMapToChapter(1);
    }

    void OpenMapToChapter(int chapter)
    {
        SoundBank.playSound2d(Vector3.zero, (int)GameSounds.UI_FOLD_TAP1);
        mPreviousTabPositioning = mTabPositioning;
        mCurrentTab = chapter;
        mCurrentTweenTime = 0f;

        // Switches the map content to the chosen chapter.
        mMapScreenWindow.OpenChapter(chapter);
    }

	public float GetTabPositionEncyclopedia(EncyclopediaWindow.Tab tab)
	{
		// Horizontal offset of a tab's page from the current view: e.g. tab value 2 at position
		// 0.5 gives 1.5 × mParchmentWidth.
		return ((((int)tab) - mTabPositioning) * mParchmentWidth);
	}

	public float GetTabPositionMap(int chapter)
	{
		// Same offset for map chapters: chapter 1 at position 0 lies one parchment width to the
		// right.
		return (((chapter) - mTabPositioning) * mParchmentWidth);
	}

	public void Update()
	{
		// Mirrors the HUD's screen-fade alpha on this window's fade panel every frame.
		mFadePanel.alpha = UIManager.GetInstance().GetHUDWindow().GetScreenFadeAlpha();

		float difference = 0f;
		if (mCurrentTweenTime < kTabTweenTime)
		{
			// Eases from the saved start toward mCurrentTab over kTabTweenTime; the change
			// argument is target minus start.
			float result = Utils.CubicEaseOut(mPreviousTabPositioning, mCurrentTab - mPreviousTabPositioning, mCurrentTweenTime, kTabTweenTime);
			// difference is this frame's movement in tab units and stays 0 once the ease is done,
			// so nothing below moves then.
			difference = result - mTabPositioning;
			mTabPositioning = result;

			mCurrentTweenTime += Time.deltaTime;
		}

		// Rollers turn against the direction of travel in proportion to the movement.
		mScrollLeft.transform.localEulerAngles += new Vector3(0.0f, -difference * kScrollSpinSpeed, 0.0f);
		mScrollRight.transform.localEulerAngles += new Vector3(0.0f, -difference * kScrollSpinSpeed, 0.0f);

		// Moving one tab forward slides both pages left by one mParchmentWidth over the whole
		// ease.
		mParchment1.transform.localPosition += new Vector3(-difference * mParchmentWidth, 0, 0);
		mParchment2.transform.localPosition += new Vector3(-difference * mParchmentWidth, 0, 0);

		// Rollover
		// Forcing no space in between the backgrounds to compensate the scroll bars
		if (mParchment1.transform.localPosition.x < mParchment1.GetComponent<UISprite>().width)
		{
			mParchment1.transform.localPosition += new Vector3(mParchmentWidth * 2, 0, 0);
		}

		if (mParchment1.transform.localPosition.x > mParchment1.GetComponent<UISprite>().width)
		{
			mParchment1.transform.localPosition -= new Vector3(mParchmentWidth * 2, 0, 0);
		}

		if (mParchment2.transform.localPosition.x < mParchment2.GetComponent<UISprite>().width)
		{
			mParchment2.transform.localPosition += new Vector3(mParchmentWidth * 2, 0, 0);
		}

		if (mParchment2.transform.localPosition.x > mParchment2.GetComponent<UISprite>().width)
		{
			mParchment2.transform.localPosition -= new Vector3(mParchmentWidth * 2, 0, 0);
		}

		for (int i = 0; i < mEncyclopediaTabs.Count; i++)
		{
			// Each frame the selected tab closes 10 × deltaTime of its gap to the resting height,
			// about a sixth per frame at 60 fps, while the others approach kTabHideDistance below
			// it.
			if (i == mCurrentTab)
			{
                mEncyclopediaTabs[i].transform.localPosition += new Vector3(0, mTabOriginalYPos - mEncyclopediaTabs[i].transform.localPosition.y, 0) * 10.0f * Time.deltaTime;
			}
			else
			{
                mEncyclopediaTabs[i].transform.localPosition += new Vector3(0, (mTabOriginalYPos - kTabHideDistance) - mEncyclopediaTabs[i].transform.localPosition.y, 0) * 10.0f * Time.deltaTime;
			}
		}

        // Map tabs use the same rule, with mCurrentTab read as the chapter.
        for (int i = 0; i < mMapTabs.Count; i++)
        {
            if (i == mCurrentTab)
            {
                mMapTabs[i].transform.localPosition += new Vector3(0, mTabOriginalYPos - mMapTabs[i].transform.localPosition.y, 0) * 10.0f * Time.deltaTime;
            }
            else
            {
                mMapTabs[i].transform.localPosition += new Vector3(0, (mTabOriginalYPos - kTabHideDistance) - mMapTabs[i].transform.localPosition.y, 0) * 10.0f * Time.deltaTime;
            }
        }
    }

	public override void Hide()
	{
        base.Hide();

        EncyclopediaWindow encyclopedia = EncyclopediaWindow.GetInstance();
		// Guarded because the encyclopedia instance may not exist when Hide runs.
		if (encyclopedia != null)
		{
			encyclopedia.Hide();
		}
	}

	public override void Show()
	{
		base.Show();
        // The encyclopedia content is shown again only in the modes that use it.
        if (mScrollViewerType == ScrollType.Encyclopedia || mScrollViewerType == ScrollType.Tablet)
        {
            EncyclopediaWindow.GetInstance().Show();
        }
	}
}
