/*
 * A Unity/NGUI window that shows one pet in a 3D detail view where the player feeds it gem shards
 * and pays coins to evolve it. Start looks up every widget by name and wires the button callbacks,
 * and Open then builds the page for a given pet ID. While the player holds the Feed button, Update
 * calls FeedPet each frame: it spawns gems at a feeder statue, spends shards, grants experience
 * and re-syncs the labels, and Update flies each gem to the pet. Releasing the button goes to
 * OnEvolveCallback, which opens the evolve dialogue once the pet sits at an evolution point;
 * buying there spends coins and re-syncs the page.
 */
using UnityEngine;
using System.Collections.Generic;

public class PetsRoomWindow : WindowBase
{
	/// <summary>
	/// Cached references to the detail window root and its coin counter.
	/// </summary>
	class DetailWindowData
	{
		public GameObject mRootGO;
		public UILabel mCoinsLabel;
		
		public DetailWindowPetPageData mPetPageDatas;
	}
	
	/// <summary>
	/// Widgets of the single pet page. The three-slot arrays are indexed 0 for kGemMin (red), 1 for
	/// kGemShardHealth (green) and 2 for kGemShardLoot (yellow), matching the feeder statues found
	/// in Start.
	/// </summary>
	class DetailWindowPetPageData
	{
		public GameObject mRootGO;
		
		public UISprite mPetInfoBackgroundSprite;
		
		public GameObject mPetProxyGO;
		public GameObject m3DProxyGO;
		public GameObject mLockGO;
		
		public UILabel mGreenGemLabel;
		public UILabel mRedGemLabel;
		public UILabel mYellowGemLabel;
		
		public GameObject mGreenGemGO;
		public GameObject mRedGemGO;
		public GameObject mYellowGemGO;
		
		public UILabel mInfoLabel;
		public UILabel mNameLabel;
		
		public UISlider mExpSlider;
		public UILabel mExpValueLabel;
		public UILabel mLevelLabel;
		public UILabel mEvolutionLabel;
		public UISprite[] mEvolutionStars = new UISprite[3];
		
		public UISprite mExpGlowThumbMain;
		public List<UISprite> mExpGlowThumbList;
		
		public GameObject mPetOwnedRootGO;
		public UILabel mFeedEvolveButtonLabel;
		public GameObject mFeedGO;
		public ButtonScript mFeedButtonScript;
		
		public GameObject mEvolvePriceRootGO;
		public UILabel mEvolvePriceLabel;
		
		public GameObject mGemRootGO;
		public Wobble mWobbleScript;
		public GameObject mEvolveButtonGlow;

		public GameObject[] mFeederGemStartProxy = new GameObject[3];
		public ShakeObject[] mGemFeederShakeObjects = new ShakeObject[3];
		
		public GameObject mManualButtonsGO;
		
		public ParticleSystem[] mStatueFeedFx = new ParticleSystem[3];
		public ParticleSystem[] mStatueMouthFeedFx = new ParticleSystem[3];
		public ParticleSystem[] mFeedFx = new ParticleSystem[3];
	}
	
	/// <summary>
	/// One gem flying from a feeder to the pet. t runs from 0 past 1 in seconds of Time.deltaTime,
	/// so each flight lasts about one second.
	/// </summary>
	class FlyingGemData
	{
		public GameObject gemGO;
		
		public Vector3 startPos;
		public Vector3 endPos;
		public float t;
		
		public Vector3 rotateAxis;
		public float rotateSpeed;
	}
	
	/// <summary>
	/// Widgets of the in-window evolve confirmation dialogue. mCloseButtonScript is the Buy button,
	/// whose MouseUpCallback is swapped between the evolve and error handlers.
	/// </summary>
	class MessageDialogueData
	{
		public GameObject mMessageDialogueRootGO;
		public UILabel mMessageLabel;
		public UILabel mPriceTextLabel;
		public ButtonScript mCloseButtonScript;
		public UILabel mBuyTextLabel;
		
		public UISprite[] mEvolveStars = new UISprite[3];
	}
	
	/// <summary>
	/// ID passed to Open; every sync method looks up PetData with it.
	/// </summary>
	string mCurrentPetID;
	
	/// <summary>
	/// Cached copies of the stored experience and derived level, refreshed by SyncDetailExperience
	/// and SyncDetailWindowPetDynamicData; the button callbacks read the cached experience.
	/// </summary>
	int mCurrentPetExperience;
	int mCurrentPetLevel;
	
	DetailWindowData mDetailWindowData = new DetailWindowData();
	
	MessageDialogueData mMessageDialogueData = new MessageDialogueData();
	
	public void Start()
	{
		// mRootGO is the root inherited from WindowBase; it must exist under the center anchor,
		// because every later lookup searches below it.
		mRootGO = Utils.findChildRecurse(Utils.GetCenterAnchorGO(), "PetsRoomWindow");
		mRootGO.transform.localPosition = Vector3.zero;
		
		// Setup detail window.
		mDetailWindowData.mRootGO = Utils.findChildRecurse(mRootGO, "DetailWindow");
		
		GameObject go;
		ButtonScript buttonScript;
		
		// The detail window renders through its own camera; later code disables it while a store
		// or gold window covers this one and enables it again when that window closes.
		GameObject cameraGO = Utils.findChildRecurse (mDetailWindowData.mRootGO, "Camera");
		mCamera = cameraGO.GetComponent<Camera> ();
		mCamera.enabled = true;
		
		GameObject anchorGO = Utils.findChildRecurse(cameraGO, "Anchor");
		
		go = Utils.findChildRecurse(anchorGO, "Coins");
		mDetailWindowData.mCoinsLabel = Utils.findChildRecurse(go, "CoinText").GetComponent<UILabel>();
		
		mDetailWindowData.mPetPageDatas = new DetailWindowPetPageData();
		
		go = Utils.findChildRecurse(mDetailWindowData.mRootGO, "LayoutOnePetPage0");
		go = Utils.findChildRecurse(go, "PetInfo");
		mDetailWindowData.mPetPageDatas.mRootGO = go;
		
		mDetailWindowData.mPetPageDatas.mNameLabel = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mRootGO, "NameLabel").GetComponent<UILabel>();
		mDetailWindowData.mPetPageDatas.mInfoLabel = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mRootGO, "InfoLabel").GetComponent<UILabel>();
		mDetailWindowData.mPetPageDatas.mPetInfoBackgroundSprite = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mRootGO, "Background").GetComponent<UISprite>();
		mDetailWindowData.mPetPageDatas.mPetOwnedRootGO = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mRootGO, "PetOwned");
		
		go = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "Gems");
		go = Utils.findChildRecurse(go, "GreenGems");
		mDetailWindowData.mPetPageDatas.mGreenGemGO = go;
		mDetailWindowData.mPetPageDatas.mGreenGemLabel = Utils.findChildRecurse(go, "GemCountLabel").GetComponent<UILabel>();
		
		go = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "Gems");
		go = Utils.findChildRecurse(go, "RedGems");
		mDetailWindowData.mPetPageDatas.mRedGemGO = go;
		mDetailWindowData.mPetPageDatas.mRedGemLabel = Utils.findChildRecurse(go, "GemCountLabel").GetComponent<UILabel>();
		
		go = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "Gems");
		go = Utils.findChildRecurse(go, "YellowGems");
		mDetailWindowData.mPetPageDatas.mYellowGemGO = go;
		mDetailWindowData.mPetPageDatas.mYellowGemLabel = Utils.findChildRecurse(go, "GemCountLabel").GetComponent<UILabel>();
		
		mDetailWindowData.mPetPageDatas.mGemRootGO = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "Gems");
		
		// The Feed button starts feeding on press and goes to OnEvolveCallback on release. Its
		// UserData is filled in later by SyncDetailWindowPetDynamicData, so OnFeedCallback cannot
		// unbox it before a pet has been synced.
		go = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "FeedButton");
		buttonScript = go.GetComponent<ButtonScript>();
		buttonScript.MouseDownCallback = OnFeedCallback;
		buttonScript.MouseUpCallback = OnEvolveCallback;
		mDetailWindowData.mPetPageDatas.mFeedButtonScript = buttonScript;
		mDetailWindowData.mPetPageDatas.mWobbleScript = go.GetComponent<Wobble>();
		mDetailWindowData.mPetPageDatas.mEvolveButtonGlow = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "EvolveGlow");
		mDetailWindowData.mPetPageDatas.mFeedEvolveButtonLabel = Utils.findChildRecurse(go, "Text").GetComponent<UILabel>();
		
		mDetailWindowData.mPetPageDatas.mEvolvePriceRootGO = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "EvolvePrice");
		mDetailWindowData.mPetPageDatas.mEvolvePriceLabel = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mEvolvePriceRootGO, "PriceText").GetComponent<UILabel>();
		
		// The manual buttons carry a fixed gem type each and only react on press; a button that
		// does not match the pet's gem type only shakes its statue.
		GameObject manualButtonsGO = Utils.findChildRecurse(mDetailWindowData.mRootGO, "ManualButtons");
		mDetailWindowData.mPetPageDatas.mManualButtonsGO = manualButtonsGO;
		
		go = Utils.findChildRecurse(manualButtonsGO, "RedButton");
		buttonScript = go.GetComponent<ButtonScript>();
		buttonScript.UserData = Pickup.eType.kGemMin;
		buttonScript.MouseDownCallback = OnFeedCallback;
		
		go = Utils.findChildRecurse(manualButtonsGO, "GreenButton");
		buttonScript = go.GetComponent<ButtonScript>();
		buttonScript.UserData = Pickup.eType.kGemShardHealth;
		buttonScript.MouseDownCallback = OnFeedCallback;
		
		go = Utils.findChildRecurse(manualButtonsGO, "YellowButton");
		buttonScript = go.GetComponent<ButtonScript>();
		buttonScript.UserData = Pickup.eType.kGemShardLoot;
		buttonScript.MouseDownCallback = OnFeedCallback;
		
		go = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "ExpMeter");
		mDetailWindowData.mPetPageDatas.mExpSlider = go.GetComponent<UISlider>();
		mDetailWindowData.mPetPageDatas.mExpValueLabel = Utils.findChildRecurse(go, "ValueLabel").GetComponent<UILabel>();
		mDetailWindowData.mPetPageDatas.mLevelLabel = Utils.findChildRecurse(go, "LevelLabel").GetComponent<UILabel>();
		mDetailWindowData.mPetPageDatas.mExpGlowThumbMain = Utils.findChildRecurse(go, "ExpGlow").GetComponent<UISprite>();
		mDetailWindowData.mPetPageDatas.mExpGlowThumbList = new List<UISprite>();
		
		go = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetOwnedRootGO, "Evolution");
		mDetailWindowData.mPetPageDatas.mEvolutionLabel = Utils.findChildRecurse(go, "EvolutionLabel").GetComponent<UILabel>();
		
		// Stars are found as Star0..Star2, one per array slot.
		for (int i = 0; i < mDetailWindowData.mPetPageDatas.mEvolutionStars.Length; ++i)
		{
			mDetailWindowData.mPetPageDatas.mEvolutionStars[i] = Utils.findChildRecurse(go, "Star" + i).GetComponent<UISprite>();
		}
		
		mDetailWindowData.mPetPageDatas.mPetProxyGO = Utils.findChildRecurse(anchorGO, "PetProxy0");
		
		// Each feeder i is found by name with suffix i, and holds the spawn point, shake script
		// and statue effects for gem slot i. The pet's mouth effect pet_feed_i comes from the pet
		// proxy.
		for (int i = 0; i < mDetailWindowData.mPetPageDatas.mFeederGemStartProxy.Length; ++i)
		{
			GameObject feederGO = Utils.findChildRecurse(anchorGO, "fire_dungeon_wall_decoration" + i);

			mDetailWindowData.mPetPageDatas.mGemFeederShakeObjects[i] = feederGO.GetComponent<ShakeObject>();
			mDetailWindowData.mPetPageDatas.mFeederGemStartProxy[i] = Utils.findChildRecurse(feederGO, "gem_spawn_proxy");
			mDetailWindowData.mPetPageDatas.mFeedFx[i] = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetProxyGO, "pet_feed_"+i).GetComponent<ParticleSystem>();

			mDetailWindowData.mPetPageDatas.mStatueFeedFx[i] = Utils.findChildRecurse(feederGO, "statue_feed").GetComponent<ParticleSystem>();
			mDetailWindowData.mPetPageDatas.mStatueMouthFeedFx[i] = Utils.findChildRecurse(feederGO, "statue_feed_mouth").GetComponent<ParticleSystem>();
		}
		
		mDetailWindowData.mPetPageDatas.mFeedGO = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetProxyGO, "FeedGO");

		mDetailWindowData.mPetPageDatas.m3DProxyGO = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetProxyGO, "3DProxy");

		mDetailWindowData.mPetPageDatas.mLockGO = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mPetProxyGO, "Lock");

		// The page's close button saves entitlements and closes the whole window.
		go = Utils.findChildRecurse(mDetailWindowData.mPetPageDatas.mRootGO, "CloseButton");
		buttonScript = go.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnDetailWindowCloseCallback;
		
		// Setup message dialogue.
		mMessageDialogueData.mMessageDialogueRootGO = Utils.findChildRecurse(mDetailWindowData.mRootGO, "MessageDialogueWindow");
		// The dialogue starts hidden and only appears through ShowMessageDialogueWindow.
		mMessageDialogueData.mMessageDialogueRootGO.SetActive(false);
		
		go = Utils.findChildRecurse(mMessageDialogueData.mMessageDialogueRootGO, "Price");
		mMessageDialogueData.mPriceTextLabel = Utils.findChildRecurse(go, "PriceText").GetComponent<UILabel>();
		mMessageDialogueData.mMessageLabel = Utils.findChildRecurse(mMessageDialogueData.mMessageDialogueRootGO, "MessageLabel").GetComponent<UILabel>();
		
		go = Utils.findChildRecurse(mMessageDialogueData.mMessageDialogueRootGO, "BuyButton");
		mMessageDialogueData.mBuyTextLabel = Utils.findChildRecurse(go, "Label").GetComponent<UILabel>();
		buttonScript = go.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnEvolveMessageDialogueCloseCallback;
		mMessageDialogueData.mCloseButtonScript = buttonScript;
		
		go = Utils.findChildRecurse(mMessageDialogueData.mMessageDialogueRootGO, "Evolution");
		
		for (int i = 0; i < mMessageDialogueData.mEvolveStars.Length; ++i)
		{
			mMessageDialogueData.mEvolveStars[i] = Utils.findChildRecurse(go, "Star" + i).GetComponent<UISprite>();
			// The stars stay hidden until OnEvolveCallback fills and shows them.
			mMessageDialogueData.mEvolveStars[i].gameObject.SetActive(false);
		}
		
		buttonScript = Utils.findChildRecurse(mMessageDialogueData.mMessageDialogueRootGO, "CancelButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnMessageDialogueCancelCallback;
		
		// Both the detail root and the window begin hidden; Open activates them again.
		mDetailWindowData.mRootGO.SetActive(false);
		
		Hide();
	}
	
	/// <summary>
	/// Must run after Start, because it uses the references Start caches. The HUD is switched off
	/// and a fog-off event is sent; Close reverses both.
	/// </summary>
	public void Open(UIManager.OnWindowClose closeCallback, string petID)
	{
		mCurrentPetID = petID;
		mCloseCallback = closeCallback;
		
		Show();
		
		mDetailWindowData.mRootGO.SetActive(true);
		
		UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
		
		EventManager.GetInstance().TriggerEvent("event_vanitymanager_fog_off", null);
		
		// Rebuilds the pet model and all labels before the statue effect is chosen below.
		SyncDetailWindowPetToPage();

		// Only the statue for the pet's gem type plays its idle effect; a type outside the three
		// leaves all three statue effects in their earlier state.
		PetData data = PetData.GetPetData(mCurrentPetID);
		if (data.mFeedGemType == Pickup.eType.kGemMin)
		{
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[0].Play();
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[1].Stop();
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[2].Stop();
		}
		else if (data.mFeedGemType == Pickup.eType.kGemShardHealth)
		{
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[0].Stop();
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[1].Play();
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[2].Stop();
		}
		else if (data.mFeedGemType == Pickup.eType.kGemShardLoot)
		{
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[0].Stop();
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[1].Stop();
			mDetailWindowData.mPetPageDatas.mStatueFeedFx[2].Play();
		}
	}
	
	/// <summary>
	/// The close callback is cleared after one call, so a second Close does not invoke it again.
	/// </summary>
	void Close()
	{
		Hide();
		
		UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
		
		EventManager.GetInstance().TriggerEvent("event_vanitymanager_fog_on", null);
		
		if (mCloseCallback != null)
		{
			mCloseCallback();
			mCloseCallback = null;
		}
	}
	
	/// <summary>
	/// Countdown that alternates the experience bar colour while the evolve price is showing; it
	/// cycles from 1.2 down to 0.
	/// </summary>
	float mExpGlowTimer;
	GameObject mPetGO;
	Camera mCamera;
	
	/// <summary>
	/// Mouse position from the previous frame, or (-1, -1, 0) when the button was up, so the first
	/// frame of a drag gives zero movement.
	/// </summary>
	Vector3 mPreviousMousePosition;
	
	/// <summary>
	/// Yaw added to the pet model each frame; dragging adds to it and it decays by 0.85 per frame.
	/// </summary>
	float mRotatePetVelocity;
	
	/// <summary>
	/// mFeedPet is set by OnFeedCallback and cleared on mouse release or OnEvolveCallback.
	/// mFeedPetCount counts frames held while feeding is allowed and drives the spawn rate in
	/// CanFeedThisFrame.
	/// </summary>
	bool mFeedPet;
	int mFeedPetCount;
	
	/// <summary>
	/// Statue shake script last started by OnFeedCallback; OnEvolveCallback clears the reference.
	/// </summary>
	ShakeObject mCurrentGemFeederShakeObject;
	
	List<FlyingGemData> mFlyingGems = new List<FlyingGemData>();
	
	/// <summary>
	/// Per frame: feed logic first, then gem flights, experience glow thumbs, bar colour, and drag
	/// rotation of the pet.
	/// </summary>
	public void Update()
	{
		FeedPet();
		
		// Walks the list backwards so RemoveAt does not skip the entry that follows a removed gem.
		for (int i = mFlyingGems.Count - 1; i >= 0; --i)
		{
			FlyingGemData data = mFlyingGems[i];
			
			// Position is a straight lerp from the feeder to the target, with t advancing by one
			// per second.
			data.gemGO.transform.position = Vector3.Lerp(data.startPos, data.endPos, data.t);
			data.gemGO.transform.Rotate(data.rotateAxis, data.rotateSpeed*Time.deltaTime);
			
			data.t += Time.deltaTime;
			
			// On arrival the gem is replaced by a one-shot shatter effect coloured by its type.
			// kGemMin is red, kGemShardHealth is green, and any other type falls through to
			// yellow.
			if (data.t > 1.0f)
			{
				mFlyingGems.RemoveAt(i);
				GameObject go;
				if (data.gemGO.GetComponent<Pickup>().meType == Pickup.eType.kGemMin)
				{
					go = Resources.Load<GameObject>("Prefabs/Effects/pet_room/gem_shatter_red");
				}
				else if (data.gemGO.GetComponent<Pickup>().meType == Pickup.eType.kGemShardHealth)
				{
					go = Resources.Load<GameObject>("Prefabs/Effects/pet_room/gem_shatter_green");
				}
				else
				{
					go = Resources.Load<GameObject>("Prefabs/Effects/pet_room/gem_shatter_yellow");
				}
				
				go = Utils.spawnOneShotPrefab(go, data.gemGO.transform.position, 1);
				Destroy(data.gemGO);
				
				// The feed sound plays when the last gem in flight lands, or when the frame
				// counter is a multiple of 5, so a fast stream of gems does not play it on every
				// landing.
				if (mFlyingGems.Count == 0 || mFeedPetCount % 5 == 0)
				{
					SoundBank.playRandomSound2d(Vector3.zero, SoundEvent.feed_pet_01, SoundEvent.feed_pet_03, 1.0f, false);
				}				
			}
		}
		
		for (int i = mDetailWindowData.mPetPageDatas.mExpGlowThumbList.Count - 1; i >= 0; --i)
		{
			UISprite thumb = mDetailWindowData.mPetPageDatas.mExpGlowThumbList[i];
			// Each thumb is pushed away from x = -265 at four times its distance per second; a
			// thumb at x = -200 moves 65 * 4 = 260 units per second to the right and speeds up as
			// it goes. It is removed once x passes -1.
			thumb.transform.localPosition += (thumb.transform.localPosition - new Vector3(-265, 0, 0)) * 4 * Time.deltaTime;
			// Alpha eases toward 1 at rate 15 per second.
			thumb.alpha += (1 - thumb.alpha) * 15 * Time.deltaTime;
			
			if (thumb.transform.localPosition.x > -1)
			{
				mDetailWindowData.mPetPageDatas.mExpGlowThumbList.Remove(thumb);
				Destroy(thumb.gameObject);
			}
		}
		
		float delay = 1.2f;
		// The evolve price is only active when the pet is owned and at an evolution point, so this
		// branch is the "ready to evolve" pulse.
		if (mDetailWindowData.mPetPageDatas.mEvolvePriceRootGO.activeInHierarchy)
		{
			// The first 0.6 s of each 1.2 s cycle eases the bar toward the darker teal and the
			// second half toward the lighter one, at rate 3 per second.
			if (mExpGlowTimer < delay/2.0f)
			{
				mDetailWindowData.mPetPageDatas.mExpSlider.foregroundWidget.color += (new Color(0.1176f, 0.6314f, 0.6078f) - mDetailWindowData.mPetPageDatas.mExpSlider.foregroundWidget.color) * 3 * Time.deltaTime;
			}
			else if (mExpGlowTimer < delay)
			{
				mDetailWindowData.mPetPageDatas.mExpSlider.foregroundWidget.color += (new Color(.2353f, .9412f, .7843f) - mDetailWindowData.mPetPageDatas.mExpSlider.foregroundWidget.color) * 3 * Time.deltaTime;
			}
			
			// Restarts the countdown once it reaches zero, so the pulse repeats.
			if (mExpGlowTimer <= 0)
			{
				mExpGlowTimer = delay;
			}
			mExpGlowTimer -= Time.deltaTime;
		
			mDetailWindowData.mPetPageDatas.mEvolveButtonGlow.SetActive(true);
		}
		else
		{
			// Outside the evolve state the timer is held at its full value, so the pulse always
			// begins on the darker half. The bar eases back to its normal colour at the faster
			// rate 10.
			mExpGlowTimer = delay;
			mDetailWindowData.mPetPageDatas.mEvolveButtonGlow.SetActive(false);
			
			mDetailWindowData.mPetPageDatas.mExpSlider.foregroundWidget.color += (new Color(.1569f, .6706f, .6471f) - mDetailWindowData.mPetPageDatas.mExpSlider.foregroundWidget.color) * 10 * Time.deltaTime;
		}
		
		if (Input.GetMouseButton(0))
		{
			// The sentinel (-1, -1, 0) means the button was up last frame; seeding with the
			// current position makes the first delta zero.
			if (mPreviousMousePosition == new Vector3(-1, -1, 0))
			{
				mPreviousMousePosition = Input.mousePosition;
			}
			
			Vector3 deltaMovement = Input.mousePosition - mPreviousMousePosition;
			// Dragging right turns the pet the other way: 20 px of movement adds -1 degree per
			// frame to the velocity.
			mRotatePetVelocity += -deltaMovement.x * 0.05f;
			
			mPreviousMousePosition = Input.mousePosition;
		}
		else
		{
			mPreviousMousePosition = new Vector3(-1, -1, 0);
		}
		
		if (mPetGO != null)
		{
			// Velocity is in degrees per frame, so spin speed depends on frame rate.
			mPetGO.transform.localEulerAngles += new Vector3(0, mRotatePetVelocity, 0);
		}
		
		// Decay per frame; a 10 degree velocity falls below 1 degree after 15 frames (0.85^15 ≈
		// 0.087).
		mRotatePetVelocity *= 0.85f;
	}
	
	/// <summary>
	/// Runs every frame from Update. All feed effects are stopped first, and only a frame that
	/// spawns a gem starts them again, so the effects only play while gems are being spawned.
	/// </summary>
	private void FeedPet()
	{
		// Turn off all feeding FX.
		mDetailWindowData.mPetPageDatas.mFeedFx[0].Stop();
		mDetailWindowData.mPetPageDatas.mFeedFx[1].Stop();
		mDetailWindowData.mPetPageDatas.mFeedFx[2].Stop();
		
		mDetailWindowData.mPetPageDatas.mStatueMouthFeedFx[0].Stop();
		mDetailWindowData.mPetPageDatas.mStatueMouthFeedFx[1].Stop();
		mDetailWindowData.mPetPageDatas.mStatueMouthFeedFx[2].Stop();
		
		if (mFeedPet)
		{
			// Feeding continues only while the left mouse button is held; a release resets the
			// count and the flag in the else branch.
			if (Input.GetMouseButton(0))
			{
				PetData data = PetData.GetPetData(mCurrentPetID);
				int currentEvolution = data.GetCurrentEvolution(mCurrentPetExperience);
				int maxEvolution = data.GetMaxEvolution();
				int gemCount = PlayerEntitlement.GetPlayerEntitlement().GetGemShardCount(data.mFeedGemType);
				// With shards left, a gem spawns only while the pet is below its maximum evolution
				// and not waiting at an evolution point. Reaching that point mid-hold stops
				// spawning until the pet is evolved.
				if (gemCount > 0)
				{
					if (currentEvolution < maxEvolution)
					{
						int price = 0;
						if (data.IsAtEvolution(mCurrentPetExperience, out price) == false)
						{
							// do smart gem spawning.
							bool canFeed = CanFeedThisFrame();
							
							if (canFeed == true)
							{
								// Maps the pet's gem type to its feeder slot and pickup prefab
								// name. A type outside the three leaves the index at -1, and the
								// array access below would then fail.
								int spawnProxyIndex = -1;
								string gemProxyType = string.Empty;
								if (data.mFeedGemType == Pickup.eType.kGemMin)
								{
									spawnProxyIndex = 0;
									gemProxyType = "pickup_shard_damage";
									
									mDetailWindowData.mPetPageDatas.mFeedFx[0].Play();
									mDetailWindowData.mPetPageDatas.mStatueMouthFeedFx[0].Play();
								}
								else if (data.mFeedGemType == Pickup.eType.kGemShardHealth)
								{
									spawnProxyIndex = 1;
									gemProxyType = "pickup_shard_health";
									
									mDetailWindowData.mPetPageDatas.mFeedFx[1].Play();
									mDetailWindowData.mPetPageDatas.mStatueMouthFeedFx[1].Play();
								}
								else if (data.mFeedGemType == Pickup.eType.kGemShardLoot)
								{
									spawnProxyIndex = 2;
									gemProxyType = "pickup_shard_loot";
									
									mDetailWindowData.mPetPageDatas.mFeedFx[2].Play();
									mDetailWindowData.mPetPageDatas.mStatueMouthFeedFx[2].Play();
								}
								
								// The spawned pickup is moved onto the NGUI layer so the detail
								// camera renders it, and is parented to the feeder's spawn point.
								GameObject gemGO = Pickup.SpawnPickup(1, gemProxyType, Vector3.zero, Quaternion.identity);
								Utils.SetLayerRecurse(gemGO, ObjectLayer.kNGUI);
								gemGO.transform.parent = mDetailWindowData.mPetPageDatas.mFeederGemStartProxy[spawnProxyIndex].transform;
								gemGO.transform.localPosition = Vector3.zero;
								gemGO.transform.localScale = Vector3.one;
								// The whole hierarchy, particles included, is scaled down to
								// 0.0625, and then the root is set to 0.5.
								Utils.SetScaleRecurseWithParticles(gemGO, 0.0625f);
								gemGO.transform.localScale = Vector3.one * 0.5f;
	 							// Bounce, if present, is turned off while the lerp in Update
	 							// positions the gem.
	 							Bounce _bounce = (Bounce)gemGO.GetComponent<Bounce>();
								if (_bounce != null)
								{
									_bounce.enabled = false;
								}
								
								FlyingGemData flyingGemData = new FlyingGemData();
								flyingGemData.gemGO = gemGO;
								flyingGemData.startPos = mDetailWindowData.mPetPageDatas.mFeederGemStartProxy[spawnProxyIndex].transform.position;
								flyingGemData.endPos = mDetailWindowData.mPetPageDatas.mFeedGO.transform.position;
								float flyingGemRange = 0.5f;
								// The target is scattered around FeedGO by up to 0.5 on each side
								// in x and up to 1.0 upward in y, so gems do not all land on one
								// point.
								flyingGemData.endPos += new Vector3(Random.Range(-flyingGemRange, flyingGemRange), Random.Range(0, 2.0f * flyingGemRange), 0);
								flyingGemData.t = 0;
								flyingGemData.rotateAxis = new Vector3(Random.value * 2 - 1, Random.value * 2 - 1, Random.value * 2 - 1);
								// Spin between 150 and 230 degrees per second about a random axis.
								flyingGemData.rotateSpeed = Random.value * 80 + 150;
								mFlyingGems.Add(flyingGemData);
								
								// One shard is spent and one experience point granted at spawn
								// time, not when the gem lands.
								PlayerEntitlement.GetPlayerEntitlement().UseGemShard(data.mFeedGemType, 1);
								PlayerEntitlement.GetPlayerEntitlement().AddPetExperience(data.mSaveID, 1);
							}
							
							// Counted every held frame, whether a gem spawned or not, so the spawn
							// rate speeds up with time held.
							++mFeedPetCount;
						}
					}
				}
				else
				{
					// Out of shards: on real hardware with the store not initialised, a connection
					// error is shown instead of the gold purchase window. The camera is disabled
					// either way, until OnGoldPurchaseWindowClosedCallback turns it back on.
					if (DalnoviaControllerAPI.runningWithRealHardware() && !GameSingletons.GetInstance().GetIAPStore().IsInitialized())
					{
						UIManager.GetInstance().ShowMessageDialogueWindow("Could not connect to store", "[FF0000]Please check internet connection\nOr try again later[-]", true, null);
					}
					else
					{
						UIManager.GetInstance().ShowGoldPurchaseWindow(true, "You do not have enough gems to feed", OnGoldPurchaseWindowClosedCallback);
					}
					
					mCamera.enabled = false;
				}
				
				// Labels are refreshed on every held frame, so counts and the bar follow each
				// spawn.
				SyncDetailGems();
				SyncDetailExperience();
				SyncDetailDescription();
			}
			else
			{
				mFeedPetCount = 0;
				mFeedPet = false;
			}
		}		
	}
	
	/// <summary>
	/// Spawn rate ramp over the held-frame count. Count 0 spawns at once; 1 to 30 spawns every 15th
	/// frame; 31 to 60 every 10th; 61 to 90 every 5th; 91 to 120 every 3rd; 121 to 150 every 2nd;
	/// above 150 every frame. For example, counts 0 to 60 spawn at 0, 15, 30, 40, 50 and 60, giving
	/// six gems. A negative count returns false.
	/// </summary>
	private bool CanFeedThisFrame()
	{
		bool canFeed = false;

		if (mFeedPetCount > 150)
		{
			canFeed = true;
		}
		else if (mFeedPetCount > 120)
		{
			if (mFeedPetCount % 2 == 0)
			{
				canFeed = true;
			}
		}
		else if (mFeedPetCount > 90)
		{
			if (mFeedPetCount % 3 == 0)
			{
				canFeed = true;
			}
		}
		else if (mFeedPetCount > 60)
		{
			if (mFeedPetCount % 5 == 0)
			{
				canFeed = true;
			}
		}
		else if (mFeedPetCount > 30)
		{
			if (mFeedPetCount % 10 == 0)
			{
				canFeed = true;
			}
		}
		else if (mFeedPetCount > 0)
		{
			if (mFeedPetCount % 15 == 0)
			{
				canFeed = true;
			}
		}
		else if (mFeedPetCount == 0)
		{
			canFeed = true;
		}
		
		return canFeed;
	}
	
	/// <summary>
	/// Rebuilds the 3D model: old children of the proxy are deleted, the pet's closet prefab is
	/// instantiated under the proxy, and it is moved onto the NGUI layer. Its PetInPetRoom
	/// behaviour is put into window mode, then the dynamic data is synced.
	/// </summary>
	void SyncDetailWindowPetToPage()
	{
		PetData petData = PetData.GetPetData(mCurrentPetID);
		
		mDetailWindowData.mPetPageDatas.mNameLabel.text = petData.mName;
		
		Utils.DeleteAllChildren (mDetailWindowData.mPetPageDatas.m3DProxyGO);
		
		GameObject loadedGO = Resources.Load(petData.mClosetAssetPath) as GameObject;
		// mPetGO is the model that Update rotates and that the evolve handler animates.
		mPetGO = GameObject.Instantiate(loadedGO) as GameObject;
		mPetGO.transform.parent = mDetailWindowData.mPetPageDatas.m3DProxyGO.transform;
		mPetGO.transform.localEulerAngles = petData.mClosetRotation;
		
		Utils.SetLayerRecurse(mPetGO, ObjectLayer.kNGUI);
		
		PetInPetRoom petInPetRoom = mPetGO.GetComponent<PetInPetRoom>();
		petInPetRoom.DisableForPetsRoomWindow();
		
		SyncDetailWindowPetDynamicData();
	}
	
	/// <summary>
	/// Applies experience-dependent state: model offset and scale for the current evolution, coins,
	/// experience widgets, evolution assets, gem counts, the feed button's gem type and the
	/// description.
	/// </summary>
	private void SyncDetailWindowPetDynamicData()
	{
		GameObject eggGO = mPetGO;
		
		PetData petData = PetData.GetPetData(mCurrentPetID);
		
		mCurrentPetExperience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(petData.mSaveID);
		mCurrentPetLevel = petData.GetLevelForExperience(mCurrentPetExperience);
		
		int price;
		bool atEvolution = petData.IsAtEvolution(mCurrentPetExperience, out price);
		
		int currentEvolution = petData.GetCurrentEvolution(mCurrentPetExperience);
		
		// Per-evolution lists are indexed by evolution minus one and clamped to their last entry
		// when too short. Evolution 3 with a two-entry list uses index 1. Only the upper bound is
		// clamped, so the current evolution must be at least 1.
		int assetIndex = currentEvolution-1;
		if (petData.mClosetYOffset.Count <= assetIndex)
		{
			assetIndex = petData.mClosetYOffset.Count - 1;
		}
	
		eggGO.transform.localPosition = new Vector3(0, petData.mClosetYOffset[assetIndex], 0);
		
		assetIndex = currentEvolution-1;
		if (petData.mClosetScale.Count <= assetIndex)
		{
			assetIndex = petData.mClosetScale.Count - 1;
		}
		
		eggGO.transform.localScale = new Vector3(petData.mClosetScale[assetIndex], 
		                                         petData.mClosetScale[assetIndex], 
		                                         petData.mClosetScale[assetIndex]);
		
		// N0 formats with thousands separators and no decimals.
		mDetailWindowData.mCoinsLabel.text = string.Format("{0:N0}", PlayerManager.GetInstance().GetLocalPlayerBase().GetNumCoins());

		SyncDetailExperience();
		
		// The model must contain a child named eagle_wings; it is switched on first, and the
		// evolution loop below may switch it off if it is listed as an evolution asset.
		GameObject wingsGO = Utils.findChildRecurse(eggGO, "eagle_wings");
		wingsGO.SetActive(true);
		
		// Each evolution key is compared with the level, and its enabledAssets are shown once the
		// level reaches the key. While the pet waits at an evolution point the test becomes
		// strictly greater, so the assets of the pending evolution stay hidden until it is bought.
		// With key 10 and level 10 they show normally, but stay hidden at the evolution point.
		foreach(int key in petData.mEvolution.Keys)
		{
			PetData.EvolutionData evolutionData = petData.mEvolution[key];
			foreach(string tag in evolutionData.enabledAssets)
			{
				GameObject subGameObject = Utils.findChildRecurse(eggGO, tag);
				if (atEvolution == false)
				{
					if (mCurrentPetLevel < key)
					{
						subGameObject.SetActive(false);
					}
					else
					{
						subGameObject.SetActive(true);
					}
				}
				else
				{
					if (mCurrentPetLevel <= key)
					{
						subGameObject.SetActive(false);
					}
					else
					{
						subGameObject.SetActive(true);
					}
				}
			}
		}
		
		SyncDetailGems();
		
		// Feed button presses pass the pet's own gem type, so OnFeedCallback always sees a match
		// for this button.
		mDetailWindowData.mPetPageDatas.mFeedButtonScript.UserData = petData.mFeedGemType;
		
		SyncDetailDescription();
	}
	
	/// <summary>
	/// Reloads experience and level from entitlements and lays out the page. At maximum evolution
	/// the bar, gems, feed button and price are hidden and the background shrinks to 250. Otherwise
	/// the bar and label are filled in, and ownership and evolution state pick between the Feed and
	/// Evolve layouts.
	/// </summary>
	private void SyncDetailExperience()
	{
		PetData petData = PetData.GetPetData(mCurrentPetID);
		
		mCurrentPetExperience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(petData.mSaveID);
		mCurrentPetLevel = petData.GetLevelForExperience(mCurrentPetExperience);
		
		int price;
		bool atEvolution = petData.IsAtEvolution(mCurrentPetExperience, out price);
		
		int currentEvolution = petData.GetCurrentEvolution(mCurrentPetExperience);
		int maxEvolution = petData.GetMaxEvolution();
		
		if (currentEvolution == maxEvolution)
		{
			mDetailWindowData.mPetPageDatas.mExpSlider.gameObject.SetActive(false);
			mDetailWindowData.mPetPageDatas.mGemRootGO.SetActive(false);
			mDetailWindowData.mPetPageDatas.mFeedButtonScript.gameObject.SetActive(false);
			
			mDetailWindowData.mPetPageDatas.mEvolvePriceRootGO.SetActive(false);
			mDetailWindowData.mPetPageDatas.mEvolveButtonGlow.SetActive(false);
			
			mDetailWindowData.mPetPageDatas.mPetInfoBackgroundSprite.height = 250;
		}
		else
		{
			mDetailWindowData.mPetPageDatas.mExpSlider.gameObject.SetActive(true);
			mDetailWindowData.mPetPageDatas.mGemRootGO.SetActive(true);
			mDetailWindowData.mPetPageDatas.mFeedButtonScript.gameObject.SetActive(true);
			
			mDetailWindowData.mPetPageDatas.mPetInfoBackgroundSprite.height = 500;
			
			// The bar shows progress within the current level. With 100 needed for this level, 150
			// for the next and 120 held, the value is 20 / 50 = 0.4 and the label reads "120 /
			// 150". -1 for the next level means there is no further level.
			int levelExperience = petData.GetExperienceNeededForLevel(mCurrentPetLevel-1);
			int nextLevelExperience = petData.GetExperienceNeededForLevel(mCurrentPetLevel);
			if (nextLevelExperience == -1)
			{
				mDetailWindowData.mPetPageDatas.mExpValueLabel.text = "Maxed";
			}
			else
			{
				if (atEvolution == false)
				{
					mDetailWindowData.mPetPageDatas.mExpSlider.value = (float)(mCurrentPetExperience-levelExperience) / (float)(nextLevelExperience-levelExperience);
					mDetailWindowData.mPetPageDatas.mExpValueLabel.text = string.Format("{0} / {1}", mCurrentPetExperience, nextLevelExperience);
				}
				else
				{
					// At an evolution point the bar is shown full, with the current experience on
					// both sides of the label.
					mDetailWindowData.mPetPageDatas.mExpSlider.value = 1;
					mDetailWindowData.mPetPageDatas.mExpValueLabel.text = string.Format("{0} / {1}", mCurrentPetExperience, mCurrentPetExperience);
				}
			}
			mDetailWindowData.mPetPageDatas.mLevelLabel.text = string.Format("Level {0}", mCurrentPetLevel);
		
			// A pet that is not owned shows the lock and hides the feed, gem and price widgets
			// under PetOwned.
			if (PlayerEntitlement.GetPlayerEntitlement().IsPetOwned(petData.mSaveID) == false)
			{
				mDetailWindowData.mPetPageDatas.mPetOwnedRootGO.SetActive(false);
				mDetailWindowData.mPetPageDatas.mLockGO.SetActive(true);
			}
			else
			{
				mDetailWindowData.mPetPageDatas.mPetOwnedRootGO.SetActive(true);
				mDetailWindowData.mPetPageDatas.mLockGO.SetActive(false);
			
				// Showing the price root also starts the colour pulse and the button glow in
				// Update.
				if (atEvolution == true)
				{
					mDetailWindowData.mPetPageDatas.mFeedEvolveButtonLabel.text = "Evolve";
					mDetailWindowData.mPetPageDatas.mWobbleScript.enabled = true;
					mDetailWindowData.mPetPageDatas.mGemRootGO.SetActive(false);
					
					mDetailWindowData.mPetPageDatas.mEvolvePriceRootGO.SetActive(true);
					mDetailWindowData.mPetPageDatas.mEvolvePriceLabel.text = string.Format("{0:N0}", price);
				}
				else
				{
					mDetailWindowData.mPetPageDatas.mFeedEvolveButtonLabel.text = "Feed";
					mDetailWindowData.mPetPageDatas.mWobbleScript.enabled = false;
					// Wobble leaves the button at some angle, so it is reset to upright when
					// wobbling stops.
					mDetailWindowData.mPetPageDatas.mWobbleScript.transform.localEulerAngles = Vector3.zero;
					mDetailWindowData.mPetPageDatas.mGemRootGO.SetActive(true);
					
					mDetailWindowData.mPetPageDatas.mEvolvePriceRootGO.SetActive(false);
				}
			}
		}
		
		// Filled stars count completed evolutions: evolution 1 fills none and evolution 3 fills
		// two of the three.
		for (int i = 0; i < mDetailWindowData.mPetPageDatas.mEvolutionStars.Length; ++i)
		{
			if (i < (currentEvolution - 1))
			{
				mDetailWindowData.mPetPageDatas.mEvolutionStars[i].spriteName = "ui_tally_star";
			}
			else
			{
				mDetailWindowData.mPetPageDatas.mEvolutionStars[i].spriteName = "ui_tally_star_empty";
			}
		}
	}
	
	/// <summary>
	/// Writes all three shard counts but shows only the group for the pet's gem type.
	/// </summary>
	private void SyncDetailGems()
	{
		PetData petData = PetData.GetPetData(mCurrentPetID);

		int gemCount = PlayerEntitlement.GetPlayerEntitlement().GetGemShardCount(Pickup.eType.kGemMin);
		// The count is converted to a string before formatting, so N0 has no effect and the number
		// is shown without separators.
		mDetailWindowData.mPetPageDatas.mRedGemLabel.text = string.Format("{0:N0}", gemCount.ToString());
		gemCount = PlayerEntitlement.GetPlayerEntitlement().GetGemShardCount(Pickup.eType.kGemShardHealth);
		mDetailWindowData.mPetPageDatas.mGreenGemLabel.text = string.Format("{0:N0}", gemCount.ToString());
		gemCount = PlayerEntitlement.GetPlayerEntitlement().GetGemShardCount(Pickup.eType.kGemShardLoot);
		mDetailWindowData.mPetPageDatas.mYellowGemLabel.text = string.Format("{0:N0}", gemCount.ToString());
	
		mDetailWindowData.mPetPageDatas.mRedGemGO.SetActive(false);
		mDetailWindowData.mPetPageDatas.mGreenGemGO.SetActive(false);
		mDetailWindowData.mPetPageDatas.mYellowGemGO.SetActive(false);
		if (petData.mFeedGemType == Pickup.eType.kGemMin)
		{
			mDetailWindowData.mPetPageDatas.mRedGemGO.SetActive(true);
		}
		else if (petData.mFeedGemType == Pickup.eType.kGemShardHealth)
		{
			mDetailWindowData.mPetPageDatas.mGreenGemGO.SetActive(true);
		}
		else if (petData.mFeedGemType == Pickup.eType.kGemShardLoot)
		{
			mDetailWindowData.mPetPageDatas.mYellowGemGO.SetActive(true);
		}
	}
	
	/// <summary>
	/// Builds the info text from the pet's description. Literal backslash-n pairs become line
	/// breaks, and placeholders are filled with the current level's value, charge time (truncated
	/// to int) and projectile count.
	/// </summary>
	private void SyncDetailDescription()
	{
		PetData petData = PetData.GetPetData(mCurrentPetID);
		
		string infoString = petData.mDescription;
		infoString = infoString.Replace("\\n", "\n");
		
		infoString = infoString.Replace("{value}", petData.GetValueAtLevel(mCurrentPetLevel).ToString());
		infoString = infoString.Replace("{chargetime}", ((int)petData.GetChargeTimeAtLevel(mCurrentPetLevel)).ToString());
		infoString = infoString.Replace("{maxprojectiles}", petData.GetMaxProjectilesAtLevel(mCurrentPetLevel).ToString());
		
		Color color = Color.white;
		// The gem colour word is wrapped in an NGUI colour tag ([RRGGBB] ... [-]) and the name
		// label is tinted. Only the word with a space on both sides matches, so "red." at the end
		// of a sentence stays plain.
		if (petData.mFeedGemType == Pickup.eType.kGemMin)
		{
			color = Color.red;
			infoString = infoString.Replace(" red ", "[FF0000] red [-]");
			infoString = infoString.Replace(" Red ", "[FF0000] Red [-]");
		}
		else if (petData.mFeedGemType == Pickup.eType.kGemShardHealth)
		{
			color = Color.green;
			infoString = infoString.Replace(" green ", "[00FF00] green [-]");
			infoString = infoString.Replace(" Green ", "[00FF00] Green [-]");
		}
		else if (petData.mFeedGemType == Pickup.eType.kGemShardLoot)
		{
			color = Color.yellow;
			infoString = infoString.Replace(" yellow ", "[FFFF00] yellow [-]");
			infoString = infoString.Replace(" Yellow ", "[FFFF00] Yellow [-]");
		}
		
		mDetailWindowData.mPetPageDatas.mNameLabel.color = color;
		mDetailWindowData.mPetPageDatas.mInfoLabel.text = GlobalData.defaultTextColor + infoString + GlobalData.endTextColor;
	}
	
	/// <summary>
	/// Press handler for the Feed button and the three manual buttons. userData must hold a
	/// Pickup.eType, because the unboxing cast throws on null or on any other type.
	/// </summary>
	private void OnFeedCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		
		PetData data = PetData.GetPetData(mCurrentPetID);
		if (data != null)
		{
			Pickup.eType type = (Pickup.eType)userData;
			
			if (data.mFeedGemType == type)
			{
				int price;
			
				// Feeding only starts when the pet is not at an evolution point; there, a press
				// does nothing and the release opens the evolve dialogue.
				if (data.IsAtEvolution(mCurrentPetExperience, out price) == false)
				{
					mFeedPet = true;
					
					// The feeder index is the type minus kGemMin, which relies on kGemMin,
					// kGemShardHealth and kGemShardLoot being consecutive enum values that map to
					// slots 0, 1 and 2. A matching type shakes fast at frequency 60.
					mCurrentGemFeederShakeObject = (ShakeObject)mDetailWindowData.mPetPageDatas.mGemFeederShakeObjects[((int)type-(int)Pickup.eType.kGemMin)];
					mCurrentGemFeederShakeObject.mfShakeFrequency = 60;
					mCurrentGemFeederShakeObject.startShaking();
				}
			}
			else
			{
				// A button for another gem type only shakes its own statue gently at frequency 10
				// and feeds nothing.
				mCurrentGemFeederShakeObject = (ShakeObject)mDetailWindowData.mPetPageDatas.mGemFeederShakeObjects[((int)type-(int)Pickup.eType.kGemMin)];
				mCurrentGemFeederShakeObject.mfShakeFrequency = 10;
				mCurrentGemFeederShakeObject.startShaking();
			}
		}
	}
	
	/// <summary>
	/// Release handler of the Feed button. It always stops feeding and resets the ramp. If the
	/// cached experience sits at an evolution point it opens the evolve dialogue, so a hold that
	/// fills the bar ends in the dialogue on release.
	/// </summary>
	private void OnEvolveCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		
		mFeedPet = false;
		mFeedPetCount = 0;
		mCurrentGemFeederShakeObject = null;
		
		PetData data = PetData.GetPetData(mCurrentPetID);
		if (data != null)
		{
			int price;
			if (data.IsAtEvolution(mCurrentPetExperience, out price))
			{
				string message = GlobalData.defaultTextColor + "Evolve ";
				if (data.mFeedGemType == Pickup.eType.kGemMin)
				{
					message = message + "[FF0000]" + data.mName + "[-]";
				}
				else if (data.mFeedGemType == Pickup.eType.kGemShardHealth)
				{
					message = message + "[00FF00]" + data.mName + "[-]";
				}
				else if (data.mFeedGemType == Pickup.eType.kGemShardLoot)
				{
					message = message + "[FFFF00]" + data.mName + "[-]";
				}
				
				// The dialogue fills stars for i < evolution, one more than the page's row, which
				// uses currentEvolution - 1.
				int evolution = data.GetCurrentEvolution(mCurrentPetExperience);
			
				SoundBank.playSound2d(Vector3.zero, SoundEvent.button_generic_accept, 0.9f, false);
				
				ShowMessageDialogueWindow("Evolve", message, price);
				// Restores the Buy handler, since a failed purchase earlier may have swapped in
				// the error handler.
				mMessageDialogueData.mCloseButtonScript.MouseUpCallback = OnEvolveMessageDialogueCloseCallback;
				for (int i = 0; i < mMessageDialogueData.mEvolveStars.Length; ++i)
				{
					if (i < evolution)
					{
						mMessageDialogueData.mEvolveStars[i].spriteName = "ui_tally_star";
					}
					else
					{
						mMessageDialogueData.mEvolveStars[i].spriteName = "ui_tally_star_empty";
					}
					
					mMessageDialogueData.mEvolveStars[i].gameObject.SetActive(true);
				}
			}
		}
		
		SyncDetailWindowPetDynamicData();
	}
	
	/// <summary>
	/// The manual gem buttons are hidden while the dialogue is up, and CloseMessageDialogueWindow
	/// shows them again.
	/// </summary>
	private void ShowMessageDialogueWindow(string buttonText, string message, int price)
	{
		mMessageDialogueData.mMessageDialogueRootGO.SetActive(true);

		mMessageDialogueData.mBuyTextLabel.text = buttonText;
		mMessageDialogueData.mMessageLabel.text = message;
		mMessageDialogueData.mPriceTextLabel.text = string.Format("{0:N0}", price);
		
		mDetailWindowData.mPetPageDatas.mManualButtonsGO.SetActive(false);
	}
	
	private void CloseMessageDialogueWindow()
	{
		mMessageDialogueData.mMessageDialogueRootGO.SetActive(false);
		
		mDetailWindowData.mPetPageDatas.mManualButtonsGO.SetActive(true);
	}
	
	private void OnDetailWindowCloseCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		
		// Entitlements are written to file before the window closes.
		PlayerEntitlement.GetPlayerEntitlement().SaveEntitlementsToFile();
		
		CloseDetailWindow();
	}
	
	/// <summary>
	/// Buy handler of the evolve dialogue. The dialogue closes first, and ownership and evolution
	/// state are then read again from stored experience rather than from the cached value.
	/// </summary>
	private void OnEvolveMessageDialogueCloseCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		
		CloseMessageDialogueWindow();

		PetData petData = PetData.GetPetData(mCurrentPetID);
		if (PlayerEntitlement.GetPlayerEntitlement().IsPetOwned(petData.mSaveID))
		{
			int experience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(petData.mSaveID);
			int price;
			if (petData.IsAtEvolution(experience, out price))
			{
				int coins = PlayerManager.GetInstance().GetLocalPlayerBase().GetNumCoins();
				// Evolving is stored as one more experience point and costs the price in coins. If
				// this pet is the one equipped, it is equipped again.
				if (coins >= price)
				{
					PlayerEntitlement.GetPlayerEntitlement().AddPetExperience(petData.mSaveID, 1);
					PlayerManager.GetInstance().GetLocalPlayerBase().RemoveCoins(price);
					
					Pet pet = PlayerManager.GetInstance().GetLocalPlayerBase().GetPet();
					if (pet != null)
					{
						if (pet.GetPetData().mSaveID == petData.mSaveID)
						{
							PlayerManager.GetInstance().GetLocalPlayerBase().EquipPet(petData.mSaveID);
						}
					}
					
					mPetGO.GetComponent<PetInPetRoom>().PlayEvolveAnimation();
					SoundBank.playSound2d(Vector3.zero, SoundEvent.egg_evolve_success_01, 0.9f, false);
				}
				else
				{
					// Not enough coins: a store error or the gold purchase window is opened over
					// this one with the camera off, and the Buy button is switched to the error
					// handler until OnEvolveCallback restores it.
					if (DalnoviaControllerAPI.runningWithRealHardware() && !GameSingletons.GetInstance().GetIAPStore().IsInitialized())
					{
						UIManager.GetInstance().ShowMessageDialogueWindow("Could not connect to store", "[FF0000]Please check internet connection\nOr try again later[-]", true, OnGoldPurchaseWindowClosedCallback);		
						mCamera.enabled = false;
						
						mMessageDialogueData.mCloseButtonScript.MouseUpCallback = OnEvolveErrorMessageDialogueCloseCallback;
					}
					else
					{
						string message = GlobalData.errorTextColor + "Sorry, you don't have enough gold to evolve." + GlobalData.endTextColor;
						UIManager.GetInstance().ShowGoldPurchaseWindow(false, message, OnGoldPurchaseWindowClosedCallback);
						mCamera.enabled = false;
						
						mMessageDialogueData.mCloseButtonScript.MouseUpCallback = OnEvolveErrorMessageDialogueCloseCallback;
					}
				}
			}
		}
		
		SyncDetailWindowPetDynamicData();
	}
	
	/// <summary>
	/// Runs when a window opened over this one closes: the window and camera come back, the top
	/// UIManager window is closed, game input is disabled, and gems and pet state are re-synced.
	/// </summary>
	private void OnGoldPurchaseWindowClosedCallback()
	{
		Show ();
		mCamera.enabled = true;
		UIManager.GetInstance().CloseWindow();
		
		GameManager.GetInstance().EnableInput(false);
		
		SyncDetailGems();
		SyncDetailWindowPetDynamicData();
	}
	
	private void OnEvolveErrorMessageDialogueCloseCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		CloseMessageDialogueWindow();
	}
	
	private void OnMessageDialogueCancelCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		CloseMessageDialogueWindow();
	}
	
	/// <summary>
	/// Re-activates the page and rebuilds the pet model from mCurrentPetID.
	/// </summary>
	private void OpenDetailWindow()
	{
		mDetailWindowData.mRootGO.SetActive(true);
		
		SyncDetailWindowPetToPage();
	}

	private void CloseDetailWindow()
	{
		mDetailWindowData.mRootGO.SetActive(false);
		Close();
	}
	
	/// <summary>
	/// Always true, so game input stays disabled while this window is open.
	/// </summary>
	public override bool DisableGameInput()
	{
		return true;
	}
}
