/*
 * Builds and runs a start-screen window. StartWindow finds every child object by name under the
 * center and top-right anchors and wires the button callbacks. It records background layers with
 * parallax weights, clouds, faders and randomly placed intro fog, prepares the What's New, videos
 * and free-trial panels, and ends hidden. Open turns off the toy UI and HUD and activates the
 * center root. Close hides the roots, empties the collected lists and turns the toy UI back on, so
 * the lists stay empty until StartWindow runs again. The single-player, free-trial, settings and
 * credits callbacks ignore clicks until EnableUIButtonClicks sets mButtonsEnabled.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

public class StartScreenWindow : MonoBehaviour
{
	public const string kWhatsNewVersion = "4";

	/// <summary>
	/// Number of Content_N pages looked up under the What's New panel, so page indices run from 0
	/// to 3.
	/// </summary>
	private const int kWhatsNewTotalPages = 4;

	/// <summary>
	/// A background image with its rest position and a parallax weight; StartWindow fills these and
	/// gives earlier layers larger weights.
	/// </summary>
	public class BGLayer
	{
		public UITexture Layer = null;
		public Vector3 OriginalPos = Vector3.zero;
		public float ParallaxLevel = 1.0f;
	}

	/// <summary>
	/// Groups the label and sprite of one UI element so both can be faded together; either part may
	/// be null, and null parts are skipped.
	/// </summary>
	public class UIFader
	{
		public GameObject GO = null;
		public UILabel Label = null;
		public UIWidget Sprite = null;

		/// <summary>
		/// Adds change to the current alpha of each part that is set, so repeated calls build on
		/// each other; with both parts null it does nothing.
		/// </summary>
		public void AddToAlpha(float change)
		{
			if (Label != null)
			{
				Label.alpha += change;
			}

			if (Sprite != null)
			{
				Sprite.alpha += change;
			}
		}

		/// <summary>
		/// Unlike AddToAlpha, this overwrites both parts with the same absolute value.
		/// </summary>
		public void SetAlpha(float alpha)
		{
			if (Label != null)
			{
				Label.alpha = alpha;
			}

			if (Sprite != null)
			{
				Sprite.alpha = alpha;
			}
		}
	}

	/// <summary>
	/// Holds the first instance that ran Awake; later instances never replace it.
	/// </summary>
	private static StartScreenWindow sSingleton = null;

	private GameObject mUIRootGO = null;
	private GameObject mRootGO = null;
	public GameObject LeafLightFX = null;
	public GameObject LeafDarkFX = null;
	public GameObject LeafSpawn = null;
	public List<BGLayer> mBGLayers = new List<BGLayer>();
	public List<GameObject> mClouds = new List<GameObject>();
	public List<GameObject> mHighClouds = new List<GameObject>();
	public List<UIFader> mUIFaders = new List<UIFader>();
	public UITexture mGamaya = null;
	public UITexture mGardetor { get { return mGamaya; } }	// the title logo, under the name StartScreen reads
	public List<UITexture> mIntroFog = new List<UITexture>();
	public GameObject mSkipIntroButton = null;
	public GameObject mFreeTrialButton = null;
	public GameObject mWhatsNewGO = null;
	public GameObject mWhatsNewNextGO = null;
	public GameObject mWhatsNewPrevGO = null;
	public UISprite mWhatsNewTint = null;

	public GameObject mVideosGO = null;
	public UISprite mVideosTint = null;

	public GameObject mFreeTrialGO = null;
	public UILabel mFreeTrialAvailableTimer = null;

	private GameObject mCenterRootGO = null;
	private GameObject mTopRightRootGO = null;
	/// <summary>
	/// Checked by the single-player, free-trial, settings, credits, close and multiplayer
	/// callbacks; stays false until EnableUIButtonClicks sets it.
	/// </summary>
	private bool mButtonsEnabled = false;

	/// <summary>
	/// Starts on the last page (index 3 of 4), which matches StartWindow activating only the final
	/// Content page and hiding the Next button.
	/// </summary>
	private int mWhatsNewPageNumber = 3;
	private List<GameObject> mWhatsNewPages = null;

	public void Awake()
	{
		if (sSingleton == null)
		{
			sSingleton = this;
		}
	}

	public static StartScreenWindow GetInstance()
	{
		return sSingleton;
	}

	/// <summary>
	/// Must run before Open, Show, Hide or any callback, because it assigns the root objects those
	/// methods use. Every lookup by name expects the named child to exist, and the results are used
	/// directly.
	/// </summary>
	public void StartWindow()
	{
		mUIRootGO = base.gameObject;
		mUIRootGO.transform.localPosition = new Vector3(0.0f, 5000.0f, 0.0f);
		// Clearing first keeps repeated StartWindow calls from appending duplicate entries to
		// these lists.
		mBGLayers.Clear();
		mClouds.Clear();
		mHighClouds.Clear();
		mUIFaders.Clear();
		mIntroFog.Clear();

		GameObject centerAnchorGO = Utils.findChildRecurse(mUIRootGO, "_CenterAnchor");
		GameObject topRightAnchorGO = Utils.findChildRecurse(mUIRootGO, "_TopRightAnchor");

		// in a seprate anchor so it stays on the top
		mTopRightRootGO = Utils.findChildRecurse(topRightAnchorGO, "StartScreenWindow");
		// The top-right copy holds the settings button and is found apart from the center root of
		// the same name, under its own anchor.
		mTopRightRootGO.transform.localPosition = Vector3.zero;

		// Other UI elements
		mRootGO = Utils.findChildRecurse(centerAnchorGO, "StartScreenWindow");
		mRootGO.transform.localPosition = Vector3.zero;

		// The center root is the same object as mRootGO; Hide and Show toggle it under this name.
		mCenterRootGO = mRootGO;

		// Button hookups
		ButtonScript buttonScript = Utils.findChildRecurse(mRootGO, "SinglePlayerButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnSinglePlayerClickCallback;

		mFreeTrialButton = Utils.findChildRecurse(mRootGO, "FreeTrialButton");
		buttonScript = mFreeTrialButton.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnFreeTrialClickCallback;

		buttonScript = Utils.findChildRecurse(mTopRightRootGO, "SettingsButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnSettingsClickCallback;

		buttonScript = Utils.findChildRecurse(mRootGO, "CreditsButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnCreditsClickCallback;

		buttonScript = Utils.findChildRecurse(mRootGO, "WhatsNewButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnWhatsNewCallback;

		buttonScript = Utils.findChildRecurse(mRootGO, "ToyShopButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnToyShopClickCallback;

		buttonScript = Utils.findChildRecurse(mRootGO, "EpisodesButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnVideosCallback;

		mSkipIntroButton = Utils.findChildRecurse(mRootGO, "SkipIntroButton");
		buttonScript = mSkipIntroButton.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnSkipIntroCallback;

		// Eight empty slots are filled in order below; there is no Background 4 lookup, so index 4
		// takes Background 5.
		for (int i = 0; i < 8; ++i)
		{
			mBGLayers.Add(new StartScreenWindow.BGLayer());
		}

		mBGLayers[0].Layer = Utils.findChildRecurse(mRootGO, "Background").GetComponent<UITexture>();
		mBGLayers[1].Layer = Utils.findChildRecurse(mRootGO, "Background 1").GetComponent<UITexture>();
		mBGLayers[2].Layer = Utils.findChildRecurse(mRootGO, "Background 2").GetComponent<UITexture>();
		mBGLayers[3].Layer = Utils.findChildRecurse(mRootGO, "Background 3").GetComponent<UITexture>();
		mBGLayers[4].Layer = Utils.findChildRecurse(mRootGO, "Background 5").GetComponent<UITexture>();
		mBGLayers[5].Layer = Utils.findChildRecurse(mRootGO, "Background 6").GetComponent<UITexture>();
		mBGLayers[6].Layer = Utils.findChildRecurse(mRootGO, "Background 7").GetComponent<UITexture>();
		mBGLayers[7].Layer = Utils.findChildRecurse(mRootGO, "Character").GetComponent<UITexture>();

		// The weight falls as the index rises. With 8 layers, index 0 gets (8-0)*0.2 = 1.6 and the
		// Character at index 7 gets 0.2. A layer whose texture is null keeps a zero rest position
		// and a weight of 1.0.
		for (int i = 0; i < mBGLayers.Count; ++i)
		{
			if (mBGLayers[i].Layer != null)
			{
				mBGLayers[i].OriginalPos = mBGLayers[i].Layer.transform.localPosition;
				mBGLayers[i].ParallaxLevel = ((float)(mBGLayers.Count - i)) * 0.20f;
			}
		}

		mClouds.Add(Utils.findChildRecurse(mRootGO, "Clouds1"));
		mClouds.Add(Utils.findChildRecurse(mRootGO, "Clouds2"));
		mClouds.Add(Utils.findChildRecurse(mRootGO, "Clouds3"));
		mClouds.Add(Utils.findChildRecurse(mRootGO, "Clouds4"));
		mClouds.Add(Utils.findChildRecurse(mRootGO, "Clouds5"));
		mClouds.Add(Utils.findChildRecurse(mRootGO, "Clouds6"));

		mHighClouds.Add(Utils.findChildRecurse(mRootGO, "Background Cloud 1"));
		mHighClouds.Add(Utils.findChildRecurse(mRootGO, "Background Cloud 2"));
		mHighClouds.Add(Utils.findChildRecurse(mRootGO, "Background Cloud 3"));

		LeafLightFX = Utils.findChildRecurse(mRootGO, "Leaf_light");
		LeafDarkFX = Utils.findChildRecurse(mRootGO, "Leaf_dark");
		LeafSpawn = Utils.findChildRecurse(mRootGO, "LeafSpawn");

		StartScreenWindow.UIFader uiFader = new StartScreenWindow.UIFader();
		uiFader = new StartScreenWindow.UIFader();
		// Each button fader pairs the button's Label child with its Background sprite. The
		// settings fader uses the button's own UISprite, and the logo fader has only a texture and
		// no GO.
		GameObject go = Utils.findChildRecurse(mRootGO, "SinglePlayerButton");
		uiFader.GO = go;

		GameObject subGO = Utils.findChildRecurse(go, "Label");
		uiFader.Label = subGO.GetComponent<UILabel>();
		subGO = Utils.findChildRecurse(go, "Background");
		uiFader.Sprite = subGO.GetComponent<UISprite>();
		mUIFaders.Add(uiFader);

		uiFader = new StartScreenWindow.UIFader();
		go = Utils.findChildRecurse(mRootGO, "FreeTrialButton");
		uiFader.GO = go;

		subGO = Utils.findChildRecurse(go, "Label");
		uiFader.Label = subGO.GetComponent<UILabel>();
		subGO = Utils.findChildRecurse(go, "Background");
		uiFader.Sprite = subGO.GetComponent<UISprite>();
		mUIFaders.Add(uiFader);

		uiFader = new StartScreenWindow.UIFader();
		go = Utils.findChildRecurse(mTopRightRootGO, "SettingsButton");
		uiFader.GO = go;
		uiFader.Sprite = go.GetComponent<UISprite>();
		mUIFaders.Add(uiFader);

		uiFader = new StartScreenWindow.UIFader();
		go = Utils.findChildRecurse(mRootGO, "ToyShopButton");
		uiFader.GO = go;
		subGO = Utils.findChildRecurse(go, "Label");
		uiFader.Label = subGO.GetComponent<UILabel>();
		subGO = Utils.findChildRecurse(go, "Background");
		uiFader.Sprite = subGO.GetComponent<UISprite>();
		mUIFaders.Add(uiFader);

		uiFader = new StartScreenWindow.UIFader();
		subGO = Utils.findChildRecurse(mRootGO, "Logo");
		uiFader.Sprite = subGO.GetComponent<UITexture>();
		mUIFaders.Add(uiFader);

		mGamaya = Utils.findChildRecurse(mRootGO, "Gamaya").GetComponent<UITexture>();

		// Setup each fog sprite
		int numClouds = 14;
		float rangeWidth = 1500.0f;
		float rangeHeight = 700.0f;
		float smallScale = 1.5f;
		float largeScale = 3.0f;

		// Fourteen clones of IntroClouds1 are placed under IntroClouds. t falls from 1 toward 0 as
		// i rises, so earlier clones are larger and get higher depths. For i = 0, t = 1, depth 2
		// and scale 3.0. For i = 13, t is about 0.071, depth is -9 because the int cast truncates
		// -9.14 toward zero, and scale is about 1.61. Random positions cover x from -750 to 750
		// and y from -350 to 350.
		for (int i = 0; i < numClouds; ++i)
		{
			GameObject fogGO = GameObject.Instantiate(Utils.findChildRecurse(mRootGO, "IntroClouds1")) as GameObject;
			fogGO.transform.parent = Utils.findChildRecurse(mRootGO, "IntroClouds").transform;
			float t = 1.0f - ((float)i / (float)numClouds);

			UITexture fog = fogGO.GetComponent<UITexture>();
			fog.depth = (int)(t * 12.0f - 10.0f);
			fog.alpha = 1.0f;

			fogGO.transform.localScale = Vector3.one * (t * (largeScale - smallScale) + smallScale);
			fogGO.transform.localPosition = new Vector3(
				UnityEngine.Random.value * rangeWidth - rangeWidth * 0.5f,
				UnityEngine.Random.value * rangeHeight - rangeHeight * 0.5f,
				0.0f);

			fogGO.SetActive(true);
			mIntroFog.Add(fog);

			// The first four clones are overridden into a stacked column with depth 5 and scale 4.
			// Their x falls between -900 and -400, and their y is -100, 25, 150 and 275 for i = 0
			// to 3.
			if (i < 4)
			{
				fog.depth = 5;
				fogGO.transform.localScale = Vector3.one * 4.0f;
				fogGO.transform.localPosition = new Vector3(
					UnityEngine.Random.value * 500.0f - 900.0f,
					((float)i) * 125.0f - 100.0f,
					0.0f);
			}

			// Clone 12 (numClouds - 2) gets a fixed spot at (-250, 200) with scale 2 and depth -9.
			if (i == (numClouds - 2))
			{
				fog.depth = -9;
				fogGO.transform.localScale = Vector3.one * 2.0f;
				fogGO.transform.localPosition = new Vector3(-250.0f, 200.0f, 0.0f);
			}
		}

		// Whats New
		mWhatsNewGO = Utils.findChildRecurse(mRootGO, "WhatsNewPanel");
		mWhatsNewGO.transform.localPosition = new Vector3(0.0f, -1500.0f, 0.0f);
		buttonScript = Utils.findChildRecurse(mWhatsNewGO, "WhatsNewCloseButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnWhatsNewCloseCallback;

		mWhatsNewNextGO = Utils.findChildRecurse(mWhatsNewGO, "WhatsNewNext");
		buttonScript = mWhatsNewNextGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnWhatsNewNextCallback;
		mWhatsNewNextGO.SetActive(false);

		mWhatsNewPrevGO = Utils.findChildRecurse(mWhatsNewGO, "WhatsNewPrev");
		buttonScript = mWhatsNewPrevGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnWhatsNewPrevCallback;

		mWhatsNewTint = Utils.findChildRecurse(mWhatsNewGO, "Tint").GetComponent<UISprite>();
		mWhatsNewTint.alpha = 0.0f;

		mWhatsNewPages = new List<GameObject>();
		// Only the last page starts active, which agrees with mWhatsNewPageNumber starting at 3
		// and with the Next button hidden above.
		for (int i = 0; i < kWhatsNewTotalPages; ++i)
		{
			GameObject page = Utils.findChildRecurse(mWhatsNewGO, "Content_" + (i + 1));
			page.SetActive(i == kWhatsNewTotalPages - 1);
			mWhatsNewPages.Add(page);
		}

		mWhatsNewGO.SetActive(false);

		// Video episodes panel
		mVideosGO = Utils.findChildRecurse(mRootGO, "VideosPanel");
		mVideosTint = Utils.findChildRecurse(mVideosGO, "VideosTint").GetComponent<UISprite>();

		buttonScript = Utils.findChildRecurse(mVideosGO, "VideosCloseButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnVideosCloseCallback;

		mVideosGO.SetActive(false);

		// Setup Free trial panel
		SetupFreeTrialPanel();

		// SetupFreeTrialPanel assigns mFreeTrialGO, so this deactivation has to come after it.
		// Hide then deactivates all three roots until Show is called.
		mFreeTrialGO.SetActive(false);
		mTopRightRootGO.SetActive(false);
		Hide();
	}

	/// <summary>
	/// Fills the free-trial panel from the current date. One toy becomes the toy of the day under
	/// ToyOfTheDay, with a Play button. The others, in cycle order, fill the Toy1 to Toy4 preview
	/// slots, each labelled with a weekday. It reads mRootGO, so StartWindow must set that first.
	/// </summary>
	public void SetupFreeTrialPanel()
	{
		mFreeTrialGO = Utils.findChildRecurse(mRootGO, "FreeTrialPanel");
		List<GameObject> previewGOs = new List<GameObject>();
		previewGOs.Add(Utils.findChildRecurse(mFreeTrialGO, "Toy1"));
		previewGOs.Add(Utils.findChildRecurse(mFreeTrialGO, "Toy2"));
		previewGOs.Add(Utils.findChildRecurse(mFreeTrialGO, "Toy3"));
		previewGOs.Add(Utils.findChildRecurse(mFreeTrialGO, "Toy4"));

		ButtonScript buyButtonScipt = Utils.findChildRecurse(mFreeTrialGO, "BuyButton").GetComponent<ButtonScript>();
		buyButtonScipt.MouseUpCallback = this.OnToyShopClickCallback;
		ButtonScript closebuttonScipt = Utils.findChildRecurse(mFreeTrialGO, "CloseButton").GetComponent<ButtonScript>();
		closebuttonScipt.MouseUpCallback = this.OnFreeTrialCloseCallback;

		int numFreePlayToys = 5;
		// Whole days since a fixed reference date, taken modulo 5, give a starting offset of 0 to
		// 4 that changes once per local day.
		ToyManager.eToy freeToyId = (ToyManager.eToy)((int)((DateTime.Now - new DateTime(1980, 1, 1)).TotalDays % numFreePlayToys));
		// We want starting at Mahaiana
		freeToyId = freeToyId + 2;
		// previewIndex counts only the preview slots filled so far. startingFreeToyId remembers
		// the shifted first toy so the loop can recognise the toy-of-the-day pass.
		int previewIndex = 0;
		ToyManager.eToy startingFreeToyId = freeToyId;
		ButtonScript freePlayButtonscript;
		// Five passes walk the toys in enum order from the starting one, wrapping from Jatayu to
		// Mahiravana at the bottom of the loop. previewIndex advances only on preview passes. The
		// Toy1 button fetched on the toy-of-the-day pass is therefore fetched again on the next
		// pass and given that pass's toy.
		for (int i = 0; i < numFreePlayToys; ++i)
		{
			freePlayButtonscript = previewGOs[previewIndex].GetComponent<ButtonScript>();
			freePlayButtonscript.MouseUpCallback = OnFreeTrialPreviewClickCallback;

			GameObject toyPreviewGo = null;
			// Each case loads a statue prefab from Resources and stores the toy id as the button's
			// UserData, which OnFreeTrialPreviewClickCallback reads back.
			switch (freeToyId)
			{
			case ToyManager.eToy.Mahiravana:
				toyPreviewGo = Resources.Load<GameObject>("Characters/mahiravana/mahiraravana_statue");
				freePlayButtonscript.UserData = ToyManager.eToy.Mahiravana;
				break;
			case ToyManager.eToy.Hanuman:
				toyPreviewGo = Resources.Load<GameObject>("Characters/hanuman/hanuman_statue");
				freePlayButtonscript.UserData = ToyManager.eToy.Hanuman;
				break;
			case ToyManager.eToy.Sugriva:
				toyPreviewGo = Resources.Load<GameObject>("Characters/sugriva/sugriva_statue");
				freePlayButtonscript.UserData = ToyManager.eToy.Sugriva;
				break;
			case ToyManager.eToy.Sita:
				toyPreviewGo = Resources.Load<GameObject>("Characters/sita/sita_statue");
				freePlayButtonscript.UserData = ToyManager.eToy.Sita;
				break;
			case ToyManager.eToy.Jatayu:
				toyPreviewGo = Resources.Load<GameObject>("Characters/jatayu/jatayu_statue");
				freePlayButtonscript.UserData = ToyManager.eToy.Jatayu;
				break;
			}

			toyPreviewGo = GameObject.Instantiate(toyPreviewGo) as GameObject;
			// The clone and all its children are moved to the NGUI layer so they share a layer
			// with the panel's widgets.
			Utils.SetLayerRecurse(toyPreviewGo, LayerMask.NameToLayer("NGUI"));

			if (freeToyId == startingFreeToyId)
			{
				// Set up the Toy of the day
				GameObject toyRootReset = Utils.findChildRecurse(Utils.findChildRecurse(mFreeTrialGO, "ToyOfTheDay"), "toy_root");
				// Destroy takes effect at the end of the frame, so childCount stays fixed while
				// this loop walks the old children by index.
				for (int j = 0; j < toyRootReset.transform.childCount; ++j)
				{
					GameObject.Destroy(toyRootReset.transform.GetChild(j).gameObject);
				}
				toyPreviewGo.transform.SetParent(toyRootReset.transform, false);

				UILabel freePlayButtonLabel = Utils.findChildRecurse(mFreeTrialGO, "PlayButtonLabel").GetComponent<UILabel>();
				freePlayButtonLabel.text = "Play\n" + CharacterData.GetCharacterData(freeToyId).mName;

				freePlayButtonscript = Utils.findChildRecurse(mFreeTrialGO, "PlayButton").GetComponent<ButtonScript>();
				freePlayButtonscript.MouseUpCallback = OnFreeTrialPlayClickCallback;
				freePlayButtonscript.UserData = freeToyId;
			}
			else
			{
				// Set up the limited availability toys
				// Destory old toyset
				GameObject toyRootReset = Utils.findChildRecurse(previewGOs[previewIndex], "toy_root");
				for (int j = 0; j < toyRootReset.transform.childCount; ++j)
				{
					GameObject.Destroy(toyRootReset.transform.GetChild(j).gameObject);
				}
				toyPreviewGo.transform.SetParent(toyRootReset.transform, false);
				UILabel freeTrialDayLabel = Utils.findChildRecurse(previewGOs[previewIndex], "Date").GetComponent<UILabel>();
				// Slot k shows the weekday k+1 days after today, wrapping with % 7 over DayOfWeek
				// (Sunday 0 to Saturday 6). On a Friday (5), slot 0 gives (5+0+1)%7 = 6, Saturday,
				// and slot 1 gives 0, Sunday.
				System.DayOfWeek day = (System.DayOfWeek)((((int)DateTime.Now.DayOfWeek) + previewIndex + 1) % 7);
				freeTrialDayLabel.text = "Available\n" + day.ToString();
				if (previewIndex == 0)
				{
					mFreeTrialAvailableTimer = freeTrialDayLabel;
				}
				UILabel freePlayToyLabel = Utils.findChildRecurse(previewGOs[previewIndex], "Name").GetComponent<UILabel>();
				freePlayToyLabel.text = "Preview\n" + CharacterData.GetCharacterData(freeToyId).mName;
				++previewIndex;
			}

			// Set our new toy up
			toyPreviewGo.transform.localPosition = Vector3.zero;
			// These run after SetParent with worldPositionStays false, so they are local values
			// relative to the chosen toy_root.
			toyPreviewGo.transform.localScale = Vector3.one * 20.0f;

			// Iterate
			freeToyId = freeToyId + 1;
			if (freeToyId > ToyManager.eToy.Jatayu)
			{
				freeToyId = ToyManager.eToy.Mahiravana;
			}
		}
	}

	/// <summary>
	/// True only when the center root exists and is active in the hierarchy; comparing with the
	/// local true just tests activeInHierarchy. Hide deactivates the UI root above it, so this also
	/// becomes false then.
	/// </summary>
	public bool IsWindowOpen()
	{
		bool GUIDirty = true;
		return ((mRootGO != null) && (mRootGO.activeInHierarchy == GUIDirty));
	}

	/// <summary>
	/// Turns off the toy UI and HUD before activating the center root; Close turns the toy UI back
	/// on. A client connection is dropped, while a server or unconnected peer is left as it is.
	/// </summary>
	public void Open()
	{
		ToyManager.GetInstance().EnableUI(false);
		UIManager.GetInstance().GetHUDWindow().EnableHUD(false);

		mRootGO.SetActive(true);

		// Make sure we disconnect from any server we were connected to
		if (Network.peerType == NetworkPeerType.Client)
		{
			GameSingletons.GetInstance().GetClientServer().DisconnectClient();
		}
	}

	/// <summary>
	/// Besides setting the click flag, this always hides the skip-intro button, whether enable is
	/// true or false.
	/// </summary>
	public void EnableUIButtonClicks(bool enable)
	{
		mButtonsEnabled = enable;
		mSkipIntroButton.SetActive(false);
	}

	private void OnCloseCallback(bool isDown, object userData)
	{
		if (mButtonsEnabled == false)
		{
			return;
		}

		UIManager.GetInstance().PlayGenericButtonClick();
		Close();
	}

	public void Hide()
	{
		mUIRootGO.SetActive(false);
		mCenterRootGO.SetActive(false);
		mTopRightRootGO.SetActive(false);
	}

	public void Show()
	{
		mUIRootGO.SetActive(true);
		mCenterRootGO.SetActive(true);
		mTopRightRootGO.SetActive(true);
	}

	/// <summary>
	/// Hides the window and empties every collected list, so the layer, cloud, fader and fog
	/// references are gone until StartWindow runs again. Clearing the lists does not destroy the
	/// objects they held.
	/// </summary>
	public void Close()
	{
		Hide();

		mBGLayers.Clear();
		mClouds.Clear();
		mHighClouds.Clear();
		mUIFaders.Clear();
		mIntroFog.Clear();

		ToyManager.GetInstance().EnableUI(true);
	}

	/// <summary>
	/// Runs once the demo level's fade-out finishes, and turns game input, buttons and the toy UI
	/// back on.
	/// </summary>
	private void OnScreenFadeOutDemo(object userData)
	{
		GameManager.GetInstance().GetGameInput().Show();
		ButtonScript.ToggleButtons(true);
		ToyManager.GetInstance().EnableUI(true);
	}

	private void OnFreeTrialClickCallback(bool isDown, object userData)
	{
		if (mButtonsEnabled == false)
		{
			return;
		}
		UIManager.GetInstance().PlayGenericButtonClick();
		mFreeTrialGO.SetActive(true);
	}

	/// <summary>
	/// Starts a demo with the toy stored in the Play button's UserData. It sets digital mode,
	/// places the toy and turns on demo mode. It then writes a fixed attack count and XP to the
	/// current toy's tag before switching to Palace1 and sending an analytics hit. Clicks here are
	/// not checked against mButtonsEnabled.
	/// </summary>
	private void OnFreeTrialPlayClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		ToyManager.eToy toyId = (ToyManager.eToy)((int)userData);

		ToyManager.GetInstance().SetToyMode(ToyManager.eMode.kDigital);
		ToyManager.GetInstance().PlaceDebugToy(toyId);
		GameSingletons.GetInstance().SetDemoMode(true);
		ToyManager.GetInstance().GetCurrentToyTag().AttacksOwned = 4;
		ToyManager.GetInstance().GetCurrentToyTag().XP = 581;
		GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut("Palace1", null, false, (ScreenFade.OnScreenFadeOutCompleted)OnScreenFadeOutDemo);
		AnalyticsSendStartDemo(toyId);
	}

	private void AnalyticsSendStartDemo(ToyManager.eToy toyId)
	{
		Analytics.GetInstance().SendHitEvent("StartDemo", toyId.ToString());
	}

	/// <summary>
	/// With no toy mode chosen yet, this fades to black over 0.5 seconds and then opens the
	/// physical/digital select state. Otherwise the level switches to MapScreen, and the window
	/// closes after the fade.
	/// </summary>
	private void OnSinglePlayerClickCallback(bool isDown, object userData)
	{
		if (mButtonsEnabled == false)
		{
			return;
		}

		UIManager.GetInstance().PlayGenericButtonClick();
		if (ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kInvalid)
		{
			UIManager.GetInstance().ScreenFadeOut(0.5f, Color.black, Color.black, (ScreenFade.OnScreenFadeOutCompleted)OnScreenFadeOutCompletedSelectMode);
		}
		else
		{
			GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut("MapScreen", null, false, (ScreenFade.OnScreenFadeOutCompleted)OnScreenFadeOutCompletedGotoMapScreen);
		}
	}

	private void OnMultiPlayerClickCallback(bool isDown, object userData)
	{
		if (mButtonsEnabled == false)
		{
			return;
		}

		UIManager.GetInstance().PlayGenericButtonClick();
	}

	/// <summary>
	/// Closes the window once the fade-out completes, then moves StartScreen to the
	/// physical/digital select state.
	/// </summary>
	private void OnScreenFadeOutCompletedSelectMode(object userData)
	{
		Close();
		StartScreen.GetInstance().SetStatePhysicalDigitalSelect();
	}

	private void OnScreenFadeOutCompletedGotoMapScreen(object userData)
	{
		Close();
	}

	private void OnSettingsClickCallback(bool isDown, object userData)
	{
		if (mButtonsEnabled == false)
		{
			return;
		}

		UIManager.GetInstance().PlayGenericButtonClick();
		UIManager.GetInstance().ShowSettingsWindow((UIManager.OnWindowClose)UIManager.GetInstance().CloseWindow);
	}

	private void OnCreditsClickCallback(bool isDown, object userData)
	{
		if (mButtonsEnabled == false)
		{
			return;
		}
	}

	/// <summary>
	/// Not checked against mButtonsEnabled, so skipping works while the other buttons are still
	/// disabled.
	/// </summary>
	private void OnSkipIntroCallback(bool isDown, object userData)
	{
		StartScreen.GetInstance().SkipIntroSequence();
	}

	/// <summary>
	/// Each time before activating it, this moves the videos panel back to y -1000 and makes its
	/// tint fully transparent.
	/// </summary>
	private void OnVideosCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		mVideosGO.transform.localPosition = new Vector3(0.0f, -1000.0f, 0.0f);
		mVideosTint.alpha = 0.0f;
		mVideosGO.SetActive(true);
	}

	private void OnVideosCloseCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		mVideosGO.SetActive(false);
	}

	/// <summary>
	/// Shared by the main toy-shop button and the free-trial Buy button; opening the shop also
	/// closes the free-trial panel.
	/// </summary>
	private void OnToyShopClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		UIManager.GetInstance().ShowToyShopWindow((UIManager.OnWindowClose)UIManager.GetInstance().CloseWindow);
		mFreeTrialGO.SetActive(false);
	}

	/// <summary>
	/// Closing through StartScreen also records on the player's entitlement that What's New was
	/// seen.
	/// </summary>
	private void OnWhatsNewCloseCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		StartScreen.GetInstance().ToggleWhatsNewScreen(false);
		PlayerEntitlement.GetPlayerEntitlement().SetSeenWhatsNew();
	}

	private void OnWhatsNewCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		StartScreen.GetInstance().ToggleWhatsNewScreen(true);
	}

	/// <summary>
	/// Advances one page and clamps at the last index, 3. From page 2, Next leads to 3, hides Next
	/// and keeps Prev shown. After that, only the page that matches the index stays active.
	/// </summary>
	private void OnWhatsNewNextCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		mWhatsNewPageNumber++;
		if (mWhatsNewPageNumber >= (kWhatsNewTotalPages - 1))
		{
			mWhatsNewPageNumber = kWhatsNewTotalPages - 1;
			mWhatsNewNextGO.SetActive(false);
			mWhatsNewPrevGO.SetActive(true);
		}
		else
		{
			mWhatsNewNextGO.SetActive(true);
			mWhatsNewPrevGO.SetActive(true);
		}

		for (int i = 0; i < mWhatsNewPages.Count; ++i)
		{
			mWhatsNewPages[i].SetActive(i == mWhatsNewPageNumber);
		}
	}

	/// <summary>
	/// Mirrors the Next callback but clamps at 0. From page 1, Prev leads to 0, hides Prev and
	/// shows Next.
	/// </summary>
	private void OnWhatsNewPrevCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		mWhatsNewPageNumber--;
		if (mWhatsNewPageNumber <= 0)
		{
			mWhatsNewPageNumber = 0;
			mWhatsNewPrevGO.SetActive(false);
			mWhatsNewNextGO.SetActive(true);
		}
		else
		{
			mWhatsNewPrevGO.SetActive(true);
			mWhatsNewNextGO.SetActive(true);
		}

		for (int i = 0; i < mWhatsNewPages.Count; ++i)
		{
			mWhatsNewPages[i].SetActive(i == mWhatsNewPageNumber);
		}
	}

	/// <summary>
	/// Plays the chosen toy's movie full screen with its controls hidden; any id outside the five
	/// cases plays the default movie.
	/// </summary>
	private void OnFreeTrialPreviewClickCallback(bool isDown, object userData)
	{
		ToyManager.eToy toyId = (ToyManager.eToy)(int)userData;
		switch (toyId)
		{
		case ToyManager.eToy.Mahiravana:
			Handheld.PlayFullScreenMovie("mahiravana_gameplay.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		case ToyManager.eToy.Hanuman:
			Handheld.PlayFullScreenMovie("hanuman_gameplay.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		case ToyManager.eToy.Sugriva:
			Handheld.PlayFullScreenMovie("sugriva_gameplay.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		case ToyManager.eToy.Sita:
			Handheld.PlayFullScreenMovie("sita_gameplay.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		case ToyManager.eToy.Jatayu:
			Handheld.PlayFullScreenMovie("Jatayu_Introduction.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		default:
			Handheld.PlayFullScreenMovie("gamaya_legends_toys_to_life.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		}
	}

	/// <summary>
	/// Only hides the panel; the statues created by SetupFreeTrialPanel stay in place.
	/// </summary>
	private void OnFreeTrialCloseCallback(bool isDown, object userData)
	{
		mFreeTrialGO.SetActive(false);
	}
}
