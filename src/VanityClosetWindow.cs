/*
 * Runs a closet screen where the local player browses cosmetic vanity items on pedestals spread
 * over seven pages, buys them with gold, and equips or removes them. Start builds everything once:
 * it clones the page-0 pedestals for the other pages, makes one stat node per attribute type and a
 * hidden template for item info cards, then hides the window. Open resets the closet and player
 * state, fills the pedestals for the player's toy and shows the window, and Close restores
 * autosave and runs the caller's callback. Clicks on pedestals and on the page, buy and equip
 * buttons change the selection and status fields. Update then eases the page slide, pedestal
 * scales, cards, stat panel height and player rotation toward the targets those fields set.
 */
using System.Collections.Generic;
using UnityEngine;

public class VanityClosetWindow : WindowBase
{
	/// <summary>
	/// One row on an item info card: its root object plus the name, value and icon widgets for one
	/// stat the item grants.
	/// </summary>
	class StatData
	{
		public GameObject GO;
		public UILabel Value;
		public UILabel Text;
		public UISprite Icon;
	}

	/// <summary>
	/// Cached lookups for one pedestal, so status changes in SetAllVanityBuyStatus do not search
	/// the hierarchy each time. Each entry is also passed as UserData to its buy button, which is
	/// how OnBuyButtonCallback knows which pedestal was pressed.
	/// </summary>
	class VanityPedestalData
	{
		public VanityPedestal mVanityPedestal;
		public GameObject mPriceRoot;
		public UILabel mPriceLabel;
		public GameObject mPriceCoin;
		public GameObject mLockGO;
		public GameObject mEquipGO;
		public GameObject mOwnedGO;
		public GameObject mComingSoon;
	}

	/// <summary>
	/// Widgets of one entry in the player stat panel; entry i in mStatNodeList belongs to attribute
	/// type i.
	/// </summary>
	class StatNodeData
	{
		public GameObject StatNodeGO;
		public UILabel DiffLabel;
		public UILabel ValueLabel;
		public UISprite Icon;
		public GameObject UpArrow;
		public GameObject DownArrow;
		/// <summary>
		/// Set by SetVanityInfo from the sign of the stat difference: 0 when the shown item lowers
		/// the stat, 1 when it leaves it unchanged, 2 when it raises it.
		/// </summary>
		public int DownNoneUp;
	}

	/// <summary>
	/// Widgets of one cloned info card. A new card is built for each selection, and older cards
	/// stay in mItemInfoCardList until Update has moved them far enough away to destroy them.
	/// </summary>
	class ItemInfoCard
	{
		public GameObject mCardGO;
		public UILabel mItemName;
		public UILabel mDescription;
		public List<StatData> mStatData;

		public UILabel mEquipButtonLabel;
		public GameObject mEquipButtonGO;

		public UISprite mBonusAttackIcon;
		public GameObject mBonusAttackGO;
	}

	const float kCardMovementTime = 0.4f;
	const float kCardHideOffsetY = -1024.0f;
	/// <summary>
	/// Used in Update as the vertical offset of the point that cards which are no longer current
	/// are pushed away from.
	/// </summary>
	const float kCardPosTweenSpeed = 15;
	const float kBlinkSpeed = 1.0f;

	/// <summary>
	/// Page count used for the pedestal clones, page icons, page label and wrap-around; the
	/// pedestals per page come from dividing mInventoryProxies.Count by this.
	/// </summary>
	const int kNumPages = 7;
	/// <summary>
	/// Horizontal distance between pages: clones for page i sit 500 * i to the right, and Update
	/// slides the pedestal root to -500 * page.
	/// </summary>
	const float kVanityPageSpacing = 500f;

	int mCurrentVanityPage = 0;
	/// <summary>
	/// Pedestal whose card is current, or null when nothing is selected; the equip and buy-accept
	/// handlers read it.
	/// </summary>
	VanityPedestalData mCurrentSelectedVanity = null;

	float mBlinkTimer = 0.0f;
	
	GameObject mBottomLeftRootGO = null;
	GameObject mTopLeftRootGO = null;
	GameObject mTopRightRootGO = null;
	GameObject mCenterRootGO = null;
	GameObject mStatsBG;

	Color WHITE = new Color(1.0f, 1.0f, 1.0f);
	Color TEXT_COLOR = new Color(70.0f / 255.0f, 50.0f / 255.0f, 45.0f / 255.0f);
	Color GREY = new Color(0.4f, 0.4f, 0.4f);
	Color GREEN = new Color(0.0f, 1.0f, 0.0f);
	Color RED = new Color(1.0f, 0.0f, 0.0f);
	Color OWNED_GREEN = new Color(0.192f, 0.302f, 0.18f);
	Color EQUIP_BLUE = new Color(0.173f, 0.333f, 0.412f);
	Color GOLD_YELLOW = new Color(0.612f, 0.463f, 0.137f);

	/// <summary>
	/// One node per attribute type, indexed by the enum value, built in Start.
	/// </summary>
	List<StatNodeData> mStatNodeList = new List<StatNodeData>();

	/// <summary>
	/// Inactive clone of the scene's card; its local position is the resting point for the current
	/// card, and every new card is cloned from it.
	/// </summary>
	ItemInfoCard mItemInfoCardTemplate;
	ItemInfoCard mCurrentItemInfoCard;
	/// <summary>
	/// Live cards, including ones on their way out; Update removes each one once it has moved off.
	/// </summary>
	List<ItemInfoCard> mItemInfoCardList;

	/// <summary>
	/// All pedestals ordered page by page: the page-0 pedestals first, then the clones for page 1,
	/// and so on. With three pedestals in the scene this holds 21 entries and entry k is on page k
	/// / 3.
	/// </summary>
	List<VanityPedestalData> mInventoryProxies;
	GameObject mItemShowcase = null;
	GameObject mBuyWindow = null;
	UILabel mSetNameLabel = null;
	
	BoxCollider mPageNextBox = null;
	BoxCollider mPagePrevBox = null;

	UIGrid mStatsGrid;

	UILabel mPageNumber;

	/// <summary>
	/// Whatever Utils.SetPanelDepth returned in Open; Hide passes it back to restore the center
	/// panel depth.
	/// </summary>
	int mLayerValue;
	/// <summary>
	/// Number of stat nodes currently shown; Update sizes the stat background from it.
	/// </summary>
	int mActiveStatCount = 0;

	UILabel mPlayerGoldLabel;
	bool mPreviousMouseButtonDown = false;

	UIPanel mDragRotateText;
	/// <summary>
	/// Sign gives the fade direction of the drag hint and magnitude counts finished half-pulses: 0
	/// up, -1 down, 2 up, -3 down, then 4 ends the animation, so the hint pulses twice after each
	/// Open.
	/// </summary>
	int mDragRotateFadeCount = 0;

	Vector3 mPreviousMousePosition = Vector3.zero;
	/// <summary>
	/// Yaw, in degrees per frame, added to the player in Update; mouse drags add to it and each
	/// frame damps it.
	/// </summary>
	float mRotatePlayerVelocity = 0.0f;

	List<UISprite> mPageIcons;

	GameObject mVanityPedestalRoot;

	Camera mCamera;

	// Use this for initialization
	public void Start()
	{
		// Get the root GO for the window
		GameObject root = Utils.GetTopLeftAnchorGO();
		// Each screen anchor has its own child named VanityClosetWindow, and Show and Hide toggle
		// these roots together.
		mTopLeftRootGO = Utils.findChildRecurse(root, "VanityClosetWindow");
		root = Utils.GetTopRightAnchorGO();
		mTopRightRootGO = Utils.findChildRecurse(root, "VanityClosetWindow");
		root = Utils.GetBottomLeftAnchorGO();
		mBottomLeftRootGO = Utils.findChildRecurse(root, "VanityClosetWindow");
		root = Utils.GetCenterAnchorGO();
		mCenterRootGO = Utils.findChildRecurse(root, "VanityClosetWindow");

		mStatNodeList.Clear();

		mDragRotateText = Utils.findChildRecurse(mCenterRootGO, "DragRotate").GetComponent<UIPanel>();
		mDragRotateText.alpha = 0;
		mDragRotateFadeCount = 0;

		root = mBottomLeftRootGO;
		root = Utils.findChildRecurse(root, "Vanity");

		// The scene card becomes an inactive template clone and the original is destroyed, so only
		// clones made by CreateNewItemInfoCard are ever shown.
		mItemInfoCardTemplate = CreateNewItemInfoCard(Utils.findChildRecurse(root, "ItemInfoCard"));
		mItemInfoCardTemplate.mCardGO.SetActive(false);
		Object.Destroy(Utils.findChildRecurse(root, "ItemInfoCard"));
		
		root = mBottomLeftRootGO;
		root = Utils.findChildRecurse(root, "Vanity");

		mItemShowcase = Utils.findChildRecurse(root, "ItemShowcase");
		GameObject buttonGO = Utils.findChildRecurse(mItemShowcase, "_PageNext");
		mPageNextBox = buttonGO.GetComponent<BoxCollider>();
		ButtonScript buttonScript = buttonGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnPageNextClickCallback;

		buttonGO = Utils.findChildRecurse(mItemShowcase, "_PagePrev");
		mPagePrevBox = buttonGO.GetComponent<BoxCollider>();
		buttonScript = buttonGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnPagePrevClickCallback;
		
		mSetNameLabel = Utils.findChildRecurse(mItemShowcase, "SetName").GetComponent<UILabel>();
		mVanityPedestalRoot = Utils.findChildRecurse(mItemShowcase, "Pedestals");
		mInventoryProxies = new List<VanityPedestalData>();

		// Only direct children that carry a VanityPedestal become page-0 entries; other children
		// are ignored.
		for(int i = 0; i < mVanityPedestalRoot.transform.childCount; i++)
		{
			Transform child = mVanityPedestalRoot.transform.GetChild(i);
			VanityPedestal vanityPedestal = child.GetComponent<VanityPedestal>();
			if(vanityPedestal != null)
			{
				VanityPedestalData vanityPedestalData = new VanityPedestalData();
				vanityPedestalData.mVanityPedestal = vanityPedestal;
				vanityPedestalData.mPriceRoot = Utils.findChildRecurse(vanityPedestal.gameObject, "Price");
				vanityPedestalData.mPriceLabel = Utils.findChildRecurse(vanityPedestalData.mPriceRoot, "gold_label").GetComponent<UILabel>();
				vanityPedestalData.mPriceCoin = Utils.findChildRecurse(vanityPedestalData.mPriceRoot, "gold_coin");
				vanityPedestalData.mLockGO = Utils.findChildRecurse(vanityPedestal.gameObject, "lock");
				vanityPedestalData.mEquipGO = Utils.findChildRecurse(vanityPedestal.gameObject, "Equip");
				vanityPedestalData.mOwnedGO = Utils.findChildRecurse(vanityPedestal.gameObject, "Owned");
				vanityPedestalData.mComingSoon = Utils.findChildRecurse(vanityPedestal.gameObject, "ComingSoon");

				// Binding the data object as UserData lets one shared handler serve every buy
				// button.
				buttonScript = Utils.findChildRecurse(vanityPedestalData.mPriceRoot, "buy_button").GetComponent<ButtonScript>();
				buttonScript.MouseUpCallback = OnBuyButtonCallback;
				buttonScript.UserData = vanityPedestalData;
				
				
				mInventoryProxies.Add(vanityPedestalData);
			}
		}

		List<VanityPedestalData> temporaryInventory = new List<VanityPedestalData>();
		// Starts at 1 because the scene pedestals already form page 0; each pass clones all page-0
		// entries and shifts them one page to the right.
		for(int i = 1; i < kNumPages; i ++)
		{
			// Clones go into a separate list so mInventoryProxies is not changed while it is being
			// enumerated.
			foreach(VanityPedestalData pedestal in mInventoryProxies)
			{
				VanityPedestalData data = new VanityPedestalData();
				GameObject newPedestalGO = (GameObject)Instantiate(pedestal.mVanityPedestal.gameObject);
				newPedestalGO.transform.SetParent(mVanityPedestalRoot.transform, false);
				newPedestalGO.transform.localPosition += new Vector3(kVanityPageSpacing * i, 0.0f, 0.0f);
				
				VanityPedestal vanityPedestal = newPedestalGO.GetComponent<VanityPedestal>();
				// Points the clone's placement parent at its own vanity_proxy child.
				vanityPedestal.VanityPlacementParent = Utils.findChildRecurse(newPedestalGO, "vanity_proxy").transform;

				data.mVanityPedestal = vanityPedestal;
				data.mPriceRoot = Utils.findChildRecurse(vanityPedestal.gameObject, "Price");
				data.mPriceLabel = Utils.findChildRecurse(data.mPriceRoot, "gold_label").GetComponent<UILabel>();
				data.mPriceCoin = Utils.findChildRecurse(data.mPriceRoot, "gold_coin");
				data.mLockGO = Utils.findChildRecurse(vanityPedestal.gameObject, "lock");
				data.mEquipGO = Utils.findChildRecurse(newPedestalGO.gameObject, "Equip");
				data.mOwnedGO = Utils.findChildRecurse(vanityPedestal.gameObject, "Owned");
				data.mComingSoon = Utils.findChildRecurse(vanityPedestal.gameObject, "ComingSoon");

				buttonScript = Utils.findChildRecurse(data.mPriceRoot, "buy_button").GetComponent<ButtonScript>();
				buttonScript.MouseUpCallback = OnBuyButtonCallback;
				buttonScript.UserData = data;

				temporaryInventory.Add(data);
			}
		}

		// Appending after all clones keeps the list ordered by page, which the per-page index
		// ranges in Update and SetAllVanityBuyStatus rely on.
		mInventoryProxies.AddRange(temporaryInventory);

		buttonGO = Utils.findChildRecurse(mItemShowcase, "PageNumber");
		mPageNumber = buttonGO.GetComponent<UILabel>();

		mBuyWindow = Utils.findChildRecurse(mCenterRootGO, "BuyWindow");
		Utils.findChildRecurse(mBuyWindow, "BuyButton").GetComponent<ButtonScript>().MouseUpCallback = OnAcceptBuyWindow;
		Utils.findChildRecurse(mBuyWindow, "CancelButton").GetComponent<ButtonScript>().MouseUpCallback = OnCancelBuyWindow;
		mBuyWindow.SetActive(false);

		Utils.findChildRecurse(mBottomLeftRootGO, "CollisionBlock").GetComponent<ButtonScript>().MouseUpCallback = OnCollisionBlockClick;

		root = mTopRightRootGO;
		root = Utils.findChildRecurse(root, "Vanity");

		ButtonScript newButton = Utils.findChildRecurse(mTopRightRootGO, "CloseButton").GetComponent<ButtonScript>();
		newButton.MouseUpCallback = OnCloseCallback;

		GameObject StatsIconsGO = Utils.findChildRecurse(mTopRightRootGO, "StatsIcons");
		{
			GameObject UpgradeStatsGridGO = Utils.findChildRecurse(StatsIconsGO, "Grid");
			mStatsGrid = (UIGrid)UpgradeStatsGridGO.GetComponent(typeof(UIGrid));
			GameObject StatsNodeGO = Utils.findChildRecurse(UpgradeStatsGridGO, "StatNode");
			// The template node is switched on while cloning so every clone starts active, then
			// hidden again afterwards.
			StatsNodeGO.SetActive(true);

			// Builds one node per attribute type in enum order, so the list index matches the
			// attribute value used everywhere else.
			for (uint i = 0; i < (uint)StatAttribute.eAttributeType.kNumStats; i++)
			{
				GameObject StatNodeInstance = (GameObject)Instantiate(StatsNodeGO);
				StatNodeInstance.transform.parent = UpgradeStatsGridGO.transform;
				StatNodeInstance.transform.localScale = Vector3.one;

				GameObject Icon = Utils.findChildRecurse(StatNodeInstance, "Sprite");
				Icon.GetComponent<UISprite>().spriteName = StatAttribute.GetIconName((StatAttribute.eAttributeType)i);

				StatNodeData statNodeData = new StatNodeData();
				statNodeData.StatNodeGO = StatNodeInstance;
				statNodeData.ValueLabel = Utils.findChildRecurse(statNodeData.StatNodeGO, "Label").GetComponent<UILabel>();
				statNodeData.Icon = Utils.findChildRecurse(statNodeData.StatNodeGO, "Sprite").GetComponent<UISprite>();
				statNodeData.DiffLabel = Utils.findChildRecurse(statNodeData.StatNodeGO, "DiffLabel").GetComponent<UILabel>();
				statNodeData.UpArrow = Utils.findChildRecurse(statNodeData.StatNodeGO, "UpArrow");
				statNodeData.DownArrow = Utils.findChildRecurse(statNodeData.StatNodeGO, "DownArrow");
				mStatNodeList.Add(statNodeData);
			}
			StatsNodeGO.SetActive(false);
			mStatsGrid.Reposition();
		}

		mStatsBG = Utils.findChildRecurse(StatsIconsGO, "Background");
		mItemInfoCardList = new List<ItemInfoCard>();

		// The top-right root is the one handed to WindowBase through mRootGO.
		mRootGO = mTopRightRootGO;
		mRootGO.transform.localPosition = Vector3.zero;
		mBottomLeftRootGO.transform.localPosition = Vector3.zero;
		mTopLeftRootGO.transform.localPosition = Vector3.zero;
		mTopRightRootGO.transform.localPosition = Vector3.zero;
		mCenterRootGO.transform.localPosition = Vector3.zero;

		mPageIcons = new List<UISprite>();
		GameObject pageIconsRoot = Utils.findChildRecurse(mBottomLeftRootGO, "PageIcons");
		for(int i = 0; i < kNumPages; i ++)
		{
			// Seven icons are spaced 35 apart and centred: page 0 sits at x = -105, page 3 at 0
			// and page 6 at 105.
			GameObject page = GameObject.Instantiate(Utils.findChildRecurse(pageIconsRoot, "PageIconCircle"));
			page.transform.SetParent(pageIconsRoot.transform);
			page.transform.localPosition = new Vector3(i * 35.0f - 105.0f, 0.0f, 0.0f);
			mPageIcons.Add(page.GetComponent<UISprite>());
		}
		// The template icon stays in the scene but is switched off, so only the clones show.
		Utils.findChildRecurse(pageIconsRoot, "PageIconCircle").SetActive(false);

		mPlayerGoldLabel = Utils.findChildRecurse(Utils.findChildRecurse(mBottomLeftRootGO, "PlayerGold"), "gold_label").GetComponent<UILabel>();

		mCamera = Utils.findChildRecurse(mBottomLeftRootGO, "Camera").GetComponent<Camera>();
		mCamera.enabled = true;

		//Resize the cam rect here.
		float roomSize = (16.0f / 9.0f) / ((float)Screen.width / (float)Screen.height);
		Rect rect = mCamera.rect;
		rect.width *= roomSize;
		rect.x *= roomSize;
		mCamera.rect = rect;

		// The window starts hidden until Open is called.
		Hide();
	}

	/// <summary>
	/// Prepares the player and closet for browsing and shows the window with page 0 and no item
	/// selected. The steps run in order: ResetStatChanges and SyncPlayerData fill the stat panel
	/// and pedestals before the set name reads the first pedestal of the page.
	/// </summary>
	public void Open(UIManager.OnWindowClose closeCallback)
	{
		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		playerBase.ClearBuffs();

		mCurrentVanityPage = 0;
		VanityCloset.GetInstance().ResetVanityCloset();
		Pet pet = PlayerManager.GetInstance().GetLocalPlayerBase().GetPet();
		if (pet != null)
			pet.Hide();

		// Raises the center panel's depth; the return value is kept so Hide can put it back.
		mLayerValue = Utils.SetPanelDepth(Utils.GetCenterAnchorPanel(), 1);

		mCloseCallback = closeCallback;
		Show();

		// While the closet is open, saves happen only when something is dirty; Close switches back
		// to plain autosave.
		ToyManager.GetInstance().SetAutoSaveMode(ToyManager.eAutoSaveMode.kAutoSaveIfDirty);
		UIManager.GetInstance().GetHUDWindow().EnableHUD(false);

		mDragRotateText.alpha = 0;
		mDragRotateFadeCount = 0;

		ResetStatChanges();
		SyncPlayerData();

		// Index 3 * page reads the first pedestal of the current page when each page holds three
		// pedestals.
		mSetNameLabel.text = VanityInfo.GetVanityInfoByID(mInventoryProxies[(3 * mCurrentVanityPage)].mVanityPedestal.VanityID).mSetName;

		mPlayerGoldLabel.text = playerBase.GetNumCoins().ToString("N0");
		mBuyWindow.SetActive(false);

		// Passing null clears any selection: no pedestal matches, so all are deselected and any
		// existing card flies away.
		OnVanityClickCallback(null);
	}
	
	/// <summary>
	/// The close callback is cleared after it runs, so a second Close does not call it again.
	/// </summary>
	public void Close()
	{
		ToyManager.GetInstance().SetAutoSaveMode(ToyManager.eAutoSaveMode.kAutoSave);
		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		playerBase.setSelectRingState(true);
		playerBase.RestoreFullHealth();

		if (mCloseCallback != null)
		{
			mCloseCallback();
			mCloseCallback = null;
		}
	}

	public override void Show()
	{
		base.Show();
		mBottomLeftRootGO.SetActive(true);
		mCenterRootGO.SetActive(true);
		mTopRightRootGO.SetActive(true);
	}

	public override void Hide()
	{
		base.Hide();
		mBottomLeftRootGO.SetActive(false);
		mCenterRootGO.SetActive(false);
		mTopRightRootGO.SetActive(false);
		mTopLeftRootGO.SetActive(false);
		// Restores the depth Open raised; the top-left root is hidden here even though Show does
		// not reactivate it.
		Utils.SetPanelDepth(Utils.GetCenterAnchorPanel(), mLayerValue);
	}

	private void OnCloseCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		// Entitlements are saved before leaving, so any purchases made in the closet are written
		// out.
		PlayerEntitlement.GetPlayerEntitlement().SaveEntitlementsToFile();
		VanityCloset.GetInstance().StartSwitchLevel();
		Close();
	}

	// Update is called once per frame
	public void Update()
	{
		// Label is 1-based, so page index 0 shows 1/7.
		mPageNumber.text = (mCurrentVanityPage + 1) + "/" + kNumPages;

		if(mDragRotateFadeCount < 3)
		{
			// The fade runs at 0.75 alpha per second, so each half-pulse takes about 1.3 seconds.
			// Mathf.Sign of 0 is 1, so the first pass fades in.
			mDragRotateText.alpha += 0.75f * Mathf.Sign(mDragRotateFadeCount) * Time.deltaTime;
			if(mDragRotateText.alpha >= 1.0f)
			{
				mDragRotateFadeCount = -(Mathf.Abs(mDragRotateFadeCount) + 1);
			}

			if(mDragRotateText.alpha <= 0.0f && mDragRotateFadeCount < 0)
			{
				mDragRotateFadeCount = Mathf.Abs(mDragRotateFadeCount) + 1;
			}
		}

		if(Input.GetMouseButton(0))
		{
			// On the frame the button goes down the previous position is reset, so the delta
			// starts at zero instead of jumping from a stale position.
			if(!mPreviousMouseButtonDown)
			{
				mPreviousMousePosition = Input.mousePosition;
			}
			Vector3 mouseDelta = Input.mousePosition - mPreviousMousePosition;

			// Dragging 20 pixels to the right in one frame adds -1 degree per frame of yaw.
			mRotatePlayerVelocity += -mouseDelta.x * 0.05f;
		}

		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (playerBase != null)
		{
			Transform trans = playerBase.transform;
			trans.localEulerAngles += new Vector3(0, mRotatePlayerVelocity, 0);
		}
		// Damping is per frame, so the spin dies out faster at higher frame rates.
		mRotatePlayerVelocity *= 0.85f;

		int origHeight = mStatsBG.GetComponent<UISprite>().height;
		// Eases the background toward 31 pixels per shown stat plus 35; four stats give a target
		// of 159. The step is truncated to int, so small gaps round to zero and the height can
		// settle a few pixels short of the target.
		mStatsBG.GetComponent<UISprite>().height += (int)(((31 * mActiveStatCount) + 35 - origHeight) * 20 * Time.deltaTime);

		for(int i = 0; i < mPageIcons.Count; i ++)
		{
			UISprite sprite = mPageIcons[i];

			float tempScale = 1.0f;
			float tempAlpha = 0.2f;

			// The current page's icon grows to 1.33 and brightens to 0.66 alpha; the others ease
			// back to 1.0 and 0.2.
			if(mCurrentVanityPage == i)
			{
				tempScale = 1.33f;
				tempAlpha = 0.66f;
			}
			
			sprite.transform.localScale += ((Vector3.one * tempScale) - sprite.transform.localScale) * 10 * Time.deltaTime;
			sprite.alpha += ((tempAlpha) - sprite.alpha) * 10 * Time.deltaTime;
		}

		for(int i = 0; i < mInventoryProxies.Count; i++)
		{
			VanityPedestal pedestal = mInventoryProxies[i].mVanityPedestal;

			// Entries in [numPerPage * page, numPerPage * (page + 1)) belong to the current page
			// and grow back to their original scale; all others shrink toward zero.
			int numPerPage = mInventoryProxies.Count / kNumPages;
			if(i >= (numPerPage * mCurrentVanityPage) && i < (numPerPage * (mCurrentVanityPage + 1)))
			{
				pedestal.gameObject.transform.localScale += (pedestal.mOriginalScale - pedestal.gameObject.transform.localScale) * 17 * Time.deltaTime;
			}
			else
			{
				pedestal.gameObject.transform.localScale += (Vector3.zero - pedestal.gameObject.transform.localScale) * 17 * Time.deltaTime;
			}
		}
		
		// Page k pedestals were placed at +500 * k, so moving the root to -500 * k brings that
		// page to the centre.
		Vector3 desPos = new Vector3(-mCurrentVanityPage * kVanityPageSpacing, mVanityPedestalRoot.transform.localPosition.y, mVanityPedestalRoot.transform.localPosition.z);
		mVanityPedestalRoot.transform.localPosition += (desPos - mVanityPedestalRoot.transform.localPosition) * 10 * Time.deltaTime;

		for(int i = 0; i < mItemInfoCardList.Count; i ++)
		{
			ItemInfoCard card = mItemInfoCardList[i];
			
			if(mCurrentItemInfoCard == card)
			{
				// The current card eases toward the template's resting position.
				Vector3 des = mItemInfoCardTemplate.mCardGO.transform.localPosition;
				card.mCardGO.transform.localPosition += (des - card.mCardGO.transform.localPosition) * 6 * Time.deltaTime;
			}
			else
			{
				Vector3 des = mItemInfoCardTemplate.mCardGO.transform.localPosition + new Vector3(0,kCardPosTweenSpeed,0);
				// Departing cards move away from a point just above the rest position with a step
				// proportional to their distance, so they speed up as they leave. Once more than
				// 600 away they are destroyed, and i is decremented so the next card is not
				// skipped after the removal.
				card.mCardGO.transform.localPosition += (card.mCardGO.transform.localPosition - des) * 12 * Time.deltaTime;
				if(Vector3.Distance(card.mCardGO.transform.localPosition, des) > 600)
				{
					Object.Destroy(card.mCardGO);
					mItemInfoCardList.Remove(card);
					i--;
				}
			}
		}

		// Saved every frame so the next frame's drag delta covers exactly one frame.
		mPreviousMousePosition = Input.mousePosition;
		mPreviousMouseButtonDown = Input.GetMouseButton(0);
	}

	/// <summary>
	/// Shows the player's current stats with no comparison: nodes with a positive value are shown
	/// and counted, and diff labels and arrows are cleared. It also turns the player's select ring
	/// off.
	/// </summary>
	private void ResetStatChanges()
	{
		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		// The cache is refreshed first so the stat values read below reflect the equipped
		// vanities.
		playerBase.UpdateVanityAdditionalAttributeCache();
		
		mActiveStatCount = 0;

		for (int i = 0; i < (int)StatAttribute.eAttributeType.kNumStats; i++)
		{
			int gearAttributeValue = playerBase.GetPlayerStatValueFromType((StatAttribute.eAttributeType)i);
			if (gearAttributeValue > 0)
			{
				mStatNodeList[i].StatNodeGO.SetActive(true);
				mActiveStatCount++;
			}
			else
			{
				mStatNodeList[i].StatNodeGO.SetActive(false);
			}
			mStatNodeList[i].DiffLabel.text = string.Empty;
			mStatNodeList[i].UpArrow.SetActive(false);
			mStatNodeList[i].DownArrow.SetActive(false);

			int value = playerBase.GetPlayerStatValueFromType((StatAttribute.eAttributeType)i);

			mStatNodeList[i].ValueLabel.color = TEXT_COLOR;
			mStatNodeList[i].ValueLabel.text = string.Empty + value;
			mStatNodeList[i].Icon.color = WHITE;
		}
		mStatsGrid.Reposition();
		playerBase.setSelectRingState(false);
	}

	/// <summary>
	/// Loads the pedestals for the player's toy, then shows each positive stat's value with a white
	/// icon and greys out the icons of the rest.
	/// </summary>
	private void SyncPlayerData()
	{
		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		playerBase.UpdateVanityAdditionalAttributeCache();
		if (playerBase != null)
		{
			FillPedestals(playerBase.ToyType);

			for (int i = 0; i < (int)StatAttribute.eAttributeType.kNumStats; i++)
			{
				int gearAttributeValue = playerBase.GetPlayerStatValueFromType((StatAttribute.eAttributeType)i);
				if (gearAttributeValue > 0)
				{
					mStatNodeList[i].ValueLabel.text = string.Empty + gearAttributeValue;
					mStatNodeList[i].Icon.color = WHITE;
				}
				else
				{
					mStatNodeList[i].ValueLabel.text = string.Empty;
					mStatNodeList[i].Icon.color = GREY;
				}
			}
		}
	}

	/// <summary>
	/// Fills the current card's name, description and bonus attack icon from the info for the
	/// player's toy, then lets SetVanityInfo fill its stat rows and the comparison.
	/// mCurrentItemInfoCard must already be set.
	/// </summary>
	private void UpdateItemInfo(VanityPedestalData vanityPedestalData)
	{
		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (playerBase != null)
		{
			ToyManager.eToy playerToy = playerBase.ToyType;
			VanityInfo info = VanityInfo.GetVanityInfoByToyAndID(playerToy, vanityPedestalData.mVanityPedestal.VanityID);

			mCurrentItemInfoCard.mItemName.text = info.mName;
			mCurrentItemInfoCard.mDescription.text = info.mDescription;

			if(info.mAddAttackId != null)
			{
				mCurrentItemInfoCard.mBonusAttackGO.SetActive(true);
				AttackInfo attack = AttackInfo.GetAttackInfo(info.mAddAttackId);
				mCurrentItemInfoCard.mBonusAttackIcon.spriteName = attack.mIcon;
			}
			else
			{
				mCurrentItemInfoCard.mBonusAttackGO.SetActive(false);
				// With no bonus attack the icon background is hidden and the icon reset to the
				// empty slot sprite.
				mCurrentItemInfoCard.mBonusAttackIcon.spriteName = "attack_slot_empty";
			}

			SetVanityInfo(info);
		}
	}

	/// <summary>
	/// Sets up the equip button, lists up to three stats the item grants on the card, and updates
	/// the stat panel with the difference between this item and whatever the player has equipped of
	/// the same vanity type.
	/// </summary>
	private void SetVanityInfo(VanityInfo vi)
	{
		int slot = 0;

		foreach (StatData statData in mCurrentItemInfoCard.mStatData)
		{
			// All rows start hidden; rows are switched on below either for a stat or as a
			// placeholder.
			statData.GO.SetActive(false);
		}

		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		// The equip button shows only for owned items; its label follows whether the item is
		// equipped, so the same button equips and removes.
		if (PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(vi.mVanityId))
		{
			if (playerBase.IsVanityEquipped(vi.mVanityId))
			{
				mCurrentItemInfoCard.mEquipButtonLabel.text = "Remove";
				mCurrentItemInfoCard.mEquipButtonGO.SetActive(true);
			}
			else
			{
				mCurrentItemInfoCard.mEquipButtonLabel.text = "Equip";
				mCurrentItemInfoCard.mEquipButtonGO.SetActive(true);
			}
		}
		else
		{
			mCurrentItemInfoCard.mEquipButtonGO.SetActive(false);
		}

		mActiveStatCount = 0;

		for (int i = 0; i < (int)StatAttribute.eAttributeType.kNumStats; i++)
		{
			// Value the player currently gets from the equipped vanity of this item's type; for
			// damage and max health it is replaced by a combined value below.
			int currentValue = (int)playerBase.GetVanityAdditionalAttributeValueByVanityType(vi.mType, (StatAttribute.eAttributeType)i);
			StatAttribute.eAttributeType attributeType = (StatAttribute.eAttributeType)i;
			
			// Speed is not shown on the vanity screen
			if (attributeType == StatAttribute.eAttributeType.kSpeed)
			{
				continue;
			}			
			
			int vanityValue = (int)vi.GetAdditionalAttributeValue(attributeType);
			if (vanityValue > 0)
			{
				// Only as many positive stats as the card has rows (three) are listed; further
				// ones are still compared in the stat panel.
				if (slot < mCurrentItemInfoCard.mStatData.Count)
				{
					string percent = string.Empty;
					if (StatAttribute.IsAPercent(attributeType))
					{
						percent = "%";
					}

					mCurrentItemInfoCard.mStatData[slot].Text.text = StatAttribute.GetName(attributeType);
					mCurrentItemInfoCard.mStatData[slot].Value.text = " +" + vanityValue + percent;
					mCurrentItemInfoCard.mStatData[slot].Icon.spriteName = StatAttribute.GetIconName(attributeType);
					mCurrentItemInfoCard.mStatData[slot].Icon.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
					mCurrentItemInfoCard.mStatData[slot].GO.SetActive(true);
					slot++;
				}
			}

			// Damage and max health compare flat plus percent bonuses. For example, with base
			// damage 40 and an item giving +5 damage and 10% damage, the item value is 5 +
			// (int)(40 * 0.1) = 9; against an equipped item worth 9 the difference is 0.
			if (attributeType == StatAttribute.eAttributeType.kDamage)
			{
				int baseTempValue = (int)playerBase.GetVanityAdditionalAttributeValueByVanityType(vi.mType, StatAttribute.eAttributeType.kDamage);	// get base value for this stat that was available
				int percentTempValue = (int)(playerBase.GetBaseDamage() * ((playerBase.GetVanityAdditionalAttributeValueByVanityType(vi.mType, StatAttribute.eAttributeType.kDamagePercent)) / 100));								// get percent value of base only
				currentValue = (baseTempValue) + (percentTempValue);																													// combine them

				baseTempValue = (int)vi.GetAdditionalAttributeValue(StatAttribute.eAttributeType.kDamage);												// get base value for this stat that you would have if you equipped this
				percentTempValue = (int)(playerBase.GetBaseDamage() * (vi.GetAdditionalAttributeValue(StatAttribute.eAttributeType.kDamagePercent) / 100));								// get percent value of base only
				vanityValue = (baseTempValue) + (percentTempValue);																														// combine them
			}
			else if (attributeType == StatAttribute.eAttributeType.kMaxHealth)
			{
				int baseTempValue = (int)playerBase.GetVanityAdditionalAttributeValueByVanityType(vi.mType, StatAttribute.eAttributeType.kMaxHealth);	// get base value for this stat that was available
				int percentTempValue = (int)(playerBase.GetBaseHealth() * ((playerBase.GetVanityAdditionalAttributeValueByVanityType(vi.mType, StatAttribute.eAttributeType.kMaxHealthPercent)) / 100));								// get percent value of base only
				currentValue = (baseTempValue) + (percentTempValue);																													// combine them

				baseTempValue = (int)vi.GetAdditionalAttributeValue(StatAttribute.eAttributeType.kMaxHealth);												// get base value for this stat that you would have if you equipped this
				percentTempValue = (int)(playerBase.GetBaseHealth() * (vi.GetAdditionalAttributeValue(StatAttribute.eAttributeType.kMaxHealthPercent) / 100));								// get percent value of base only
				vanityValue = (baseTempValue) + (percentTempValue);																														// combine them
			}
			else if ((attributeType == StatAttribute.eAttributeType.kMaxHealthPercent) || (attributeType == StatAttribute.eAttributeType.kDamagePercent))
			{
				continue;
			}

			int value = playerBase.GetPlayerStatValueFromType((StatAttribute.eAttributeType)i);

			// Positive means equipping this item would raise the stat: a green plus and up arrow.
			// Zero gets neutral text and no arrow, and negative gets red text and a down arrow.
			int diff = (int)(vanityValue - currentValue);
			if (diff > 0)
			{
				mStatNodeList[i].DiffLabel.text = string.Empty + "+" + diff;
				mStatNodeList[i].DiffLabel.color = GREEN;
				mStatNodeList[i].Icon.color = WHITE;
				mStatNodeList[i].UpArrow.SetActive(true);
				mStatNodeList[i].DownArrow.SetActive(false);
				mStatNodeList[i].ValueLabel.color = TEXT_COLOR;
				mStatNodeList[i].ValueLabel.text = string.Empty + value;
				mStatNodeList[i].DownNoneUp = 2;
			}
			else if (0 == diff)
			{
				mStatNodeList[i].DiffLabel.text = string.Empty + diff;
				mStatNodeList[i].DiffLabel.color = TEXT_COLOR;
				mStatNodeList[i].UpArrow.SetActive(false);
				mStatNodeList[i].DownArrow.SetActive(false);
				mStatNodeList[i].ValueLabel.color = TEXT_COLOR;
				mStatNodeList[i].ValueLabel.text = string.Empty + value;
				mStatNodeList[i].DownNoneUp = 1;
			}
			else
			{
				mStatNodeList[i].DiffLabel.text = string.Empty + diff;
				mStatNodeList[i].DiffLabel.color = RED;
				mStatNodeList[i].UpArrow.SetActive(false);
				mStatNodeList[i].DownArrow.SetActive(true);
				mStatNodeList[i].ValueLabel.color = TEXT_COLOR;
				mStatNodeList[i].ValueLabel.text = string.Empty + value;
				mStatNodeList[i].DownNoneUp = 0;
			}

			

			// A node is shown and counted when the player has the stat or the item would change
			// it.
			if (value > 0 || diff != 0)
			{
				mStatNodeList[i].StatNodeGO.SetActive(true);
				mActiveStatCount++;
			}
			else
			{
				mStatNodeList[i].StatNodeGO.SetActive(false);
			}
		}

		// Rows not filled above are kept visible with dashes, so the card always shows three rows.
		for (; slot < mCurrentItemInfoCard.mStatData.Count; slot++)
		{
			// Hiding extra stats and just showing 3.
			mCurrentItemInfoCard.mStatData[slot].Text.text = "  ---";
			mCurrentItemInfoCard.mStatData[slot].Value.text = "  ---";
			mCurrentItemInfoCard.mStatData[slot].Icon.spriteName = string.Empty;
			mCurrentItemInfoCard.mStatData[slot].GO.SetActive(true);
		}

		mStatsGrid.Reposition();
	}

	/// <summary>
	/// Handler for the equip button on every card, acting on mCurrentSelectedVanity. Alien players
	/// get the buy window instead; otherwise an owned item is equipped, the save is marked dirty,
	/// and the label is set from the resulting equipped state. Pedestal markers and the card's
	/// stats are refreshed afterwards.
	/// </summary>
	private void OnEquipItemsClick(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();

		if (playerBase != null)
		{
			bool isAlien = playerBase.GetIsAlien();
			if(isAlien == true)
			{
				mBuyWindow.SetActive(true);
				return;
			}       

			if (PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(mCurrentSelectedVanity.mVanityPedestal.VanityID))
			{
				playerBase.EquipVanity(mCurrentSelectedVanity.mVanityPedestal.VanityID);
				// The equip change is synced to the toy and marked dirty so the kAutoSaveIfDirty
				// mode set in Open will save it.
				playerBase.ReSyncVanityEquippedToToy();
				ToyManager.GetInstance().SetAutoSaveDirty();
				if (playerBase.IsVanityEquipped(mCurrentSelectedVanity.mVanityPedestal.VanityID))
				{
					SoundBank.playSound2d(Vector3.zero, 306, 1.0f, false);
					mCurrentItemInfoCard.mEquipButtonLabel.text = "Remove";
				}
				else
				{
					mCurrentItemInfoCard.mEquipButtonLabel.text = "Equip";
				}
			}

			SetAllVanityBuyStatus();
		}
		UpdateItemInfo(mCurrentSelectedVanity);
	}

	/// <summary>
	/// Wraps from the last page back to page 0, turns the statue, clears the stat comparison and
	/// selection, refreshes pedestal markers so off-page equip markers are hidden, and updates the
	/// set name.
	/// </summary>
	private void OnPageNextClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		mCurrentVanityPage++;
		if(mCurrentVanityPage > kNumPages - 1)
		{
			mCurrentVanityPage = 0;
		}

		VanityCloset.GetInstance().RotateStatueClockwise();

		ResetStatChanges();
		OnVanityClickCallback(null);
		SetAllVanityBuyStatus();

		mSetNameLabel.text = VanityInfo.GetVanityInfoByID(mInventoryProxies[(3 * mCurrentVanityPage)].mVanityPedestal.VanityID).mSetName;
	}

	/// <summary>
	/// Wraps from page 0 to the last page (6); otherwise it mirrors OnPageNextClickCallback and
	/// turns the statue the other way.
	/// </summary>
	private void OnPagePrevClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		mCurrentVanityPage --;
		if(mCurrentVanityPage < 0)
		{
			mCurrentVanityPage = kNumPages - 1;
		}

		VanityCloset.GetInstance().RotateStatueCounterClockwise();

		ResetStatChanges();
		OnVanityClickCallback(null);
		SetAllVanityBuyStatus();

		mSetNameLabel.text = VanityInfo.GetVanityInfoByID(mInventoryProxies[(3 * mCurrentVanityPage)].mVanityPedestal.VanityID).mSetName;
	}

	/// <summary>
	/// Confirms a purchase of mCurrentSelectedVanity. With enough gold the price is deducted, the
	/// item is entitled, effects play, and OnEquipItemsClick equips it straight away. Otherwise the
	/// player is sent to a store message or the gold purchase window, with this window's camera
	/// turned off until OnGoldPurchaseWindowClosedCallback turns it back on.
	/// </summary>
	private void OnAcceptBuyWindow(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		mBuyWindow.SetActive(false);

		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (playerBase != null)
		{
			int cost = VanityInfo.GetVanityInfoByID(mCurrentSelectedVanity.mVanityPedestal.VanityID).mPrice;
			// Equal gold is enough: 500 coins buy an item that costs 500, leaving 0.
			if (playerBase.GetNumCoins() >= cost)
			{
				playerBase.RemoveCoins(cost);

				PlayerEntitlement.GetPlayerEntitlement().EntitleVanity(mCurrentSelectedVanity.mVanityPedestal.VanityID);

				mPlayerGoldLabel.text = playerBase.GetNumCoins().ToString("N0");

				Utils.spawnOneShotPrefab(Resources.Load("Prefabs/Effects/dungeon_reward_unlock") as GameObject, mCurrentSelectedVanity.mPriceRoot.transform.position, 2.0f);
				Utils.spawnOneShotPrefab(Resources.Load("Prefabs/Effects/equip_glow") as GameObject, mCurrentSelectedVanity.mVanityPedestal.gameObject.transform.position + new Vector3(0, 0, 0.1f), 3.0f);

				mCurrentSelectedVanity.mLockGO.SetActive(false);
				OnEquipItemsClick(false, null);
			}
			else if (DalnoviaControllerAPI.runningWithRealHardware() && !GameSingletons.GetInstance().GetIAPStore().IsInitialized())
			{
				mCamera.enabled = false;
				UIManager.GetInstance().ShowMessageDialogueWindow("Could not connect to store", "[FF0000]Please check internet connection\nOr try again later[-]", true, OnGoldPurchaseWindowClosedCallback);
			}
			else
			{
				mCamera.enabled = false;
				UIManager.GetInstance().ShowGoldPurchaseWindow(false, "You do not have enough gold to purchase this item!", OnGoldPurchaseWindowClosedCallback);
			}

			SetAllVanityBuyStatus();
		}
	}

	/// <summary>
	/// Runs when the store dialog closes: re-shows this window, re-enables its camera, closes the
	/// dialog through UIManager, and refreshes the gold label, since gold may have been bought
	/// meanwhile.
	/// </summary>
	private void OnGoldPurchaseWindowClosedCallback()
	{
		Show();
		mCamera.enabled = true;
		UIManager.GetInstance().CloseWindow();

		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (playerBase != null)
		{
			mPlayerGoldLabel.text = playerBase.GetNumCoins().ToString("N0");
		}
	}

	void OnCancelBuyWindow(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		mBuyWindow.SetActive(false);
	}

	/// <summary>
	/// Selects the pedestal the pressed buy button belongs to (this is a no-op if it is already
	/// selected) and opens the confirmation with that item's price. The message uses NGUI colour
	/// markup.
	/// </summary>
	void OnBuyButtonCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		VanityPedestalData data = (VanityPedestalData)userData;
		OnVanityClickCallback(data.mVanityPedestal);
		mBuyWindow.SetActive(true);
		string costString = VanityInfo.GetVanityInfoByID(mCurrentSelectedVanity.mVanityPedestal.VanityID).mPrice.ToString("N0");
		Utils.findChildRecurse(mBuyWindow, "Message").GetComponent<UILabel>().text = "[4B322D]Are you sure you want to buy this item for [FFCF27]" + costString + " gold?[-]";
	}

	void OnCollisionBlockClick(bool isDown, object userData)
	{
		//eat the input.
	}

	/// <summary>
	/// Empties every pedestal, then gives the toy's vanities to pedestals in list order, so vanity
	/// i lands on page i / numPerPage. Pedestals beyond the number of vanities stay empty, and
	/// vanities beyond the number of pedestals are not shown.
	/// </summary>
	public void FillPedestals(ToyManager.eToy toy)
	{
		foreach(VanityPedestalData p in mInventoryProxies)
		{
			p.mVanityPedestal.Setup(null);
		}

		List<VanityInfo> vanities = VanityInfo.GetAllVanitiesForToy(toy);
		
		for (int i = 0; i < mInventoryProxies.Count; i++)
		{
			if(i >= vanities.Count)
			{
				break;
			}

			VanityPedestalData pedestalData = mInventoryProxies[i];
			VanityPedestal pedestal = pedestalData.mVanityPedestal;
			VanityInfo info = vanities[i];
			pedestal.VanityID = info.mVanityId;
			pedestal.VanityScale = info.mClosetScale;
			pedestal.VanityPosOffset = info.mClosetOffset;
			pedestal.VanityRotation = info.mClosetRotation;

			GameObject vanityGO = null;

			// The loaded prefab is only a template; the pedestal receives its own instance.
			vanityGO = Resources.Load(info.GetPrefabPathFromVanityID()) as GameObject;
			vanityGO = (GameObject)GameObject.Instantiate(vanityGO);

			// mMaterialReplaceWith and mMaterialToReplace are read as parallel lists. Only the
			// last path segment of the material to replace is used as its name, so
			// "Materials/Hats/hat_red" matches a material named hat_red.
			for(int j = 0; j < info.mMaterialReplaceWith.Count; j++)
			{
				Material tempMat = Resources.Load(info.mMaterialReplaceWith[j]) as Material;
				Utils.Assert(tempMat != null, "Material replace with not found: " + info.mName + "\n");
				
				string[] strings = info.mMaterialToReplace[j].Split('/');
				Utils.swapMaterial(vanityGO, strings[strings.Length - 1], tempMat);
			}

			// Clicking a filled pedestal routes into OnVanityClickCallback to select it.
			pedestal.ClickedDelegate = OnVanityClickCallback;
			pedestal.Setup(vanityGO);
		}
		
		SetAllVanityBuyStatus();
	}

	/// <summary>
	/// Makes the given pedestal current and gives it a fresh card, or clears the selection when the
	/// pedestal is null or not in the list. Clicking the pedestal that is already current does
	/// nothing, so its card is not rebuilt.
	/// </summary>
	void OnVanityClickCallback(VanityPedestal pedestal)
	{
		if((mCurrentSelectedVanity != null) && (pedestal == mCurrentSelectedVanity.mVanityPedestal)){
			return;
		}

		foreach (ItemInfoCard card in mItemInfoCardList)
		{
			// Older cards drop one depth step, so the new card, cloned at the template's depth,
			// draws above all of them.
			card.mCardGO.GetComponent<UIPanel>().depth--;
		}
		mCurrentSelectedVanity = null;
		mCurrentItemInfoCard = null;
		
		for (int i = 0; i < mInventoryProxies.Count; i++)
		{
			VanityPedestalData data = mInventoryProxies[i];
			if (data.mVanityPedestal == pedestal)
			{
				ItemInfoCard newCard = CreateNewItemInfoCard(mItemInfoCardTemplate.mCardGO);
				// The new card starts 600 below its rest position, and Update eases it up into
				// place.
				newCard.mCardGO.transform.localPosition += new Vector3(0,-600.0f,0);
				mItemInfoCardList.Add(newCard);
				mCurrentItemInfoCard = newCard;

				mCurrentSelectedVanity = data;
				UpdateItemInfo(mCurrentSelectedVanity);

				data.mVanityPedestal.selectPedistal(true);
			}
			else
			{
				data.mVanityPedestal.selectPedistal(false);
			}
		}
	}

	/// <summary>
	/// Clones the given root under the same parent at the same local position, activates it, and
	/// finds the widgets by child name. It expects rows named ItemUpgrade1 to ItemUpgrade3, and the
	/// card's equip button is wired to OnEquipItemsClick.
	/// </summary>
	ItemInfoCard CreateNewItemInfoCard(GameObject templateRootGO)
	{
		ItemInfoCard ret = new ItemInfoCard();

		ret.mCardGO = (GameObject)Instantiate(templateRootGO);
		ret.mCardGO.SetActive(true);
		ret.mCardGO.transform.SetParent(templateRootGO.transform.parent, false);

		ret.mCardGO.transform.localPosition = templateRootGO.transform.localPosition;

		ret.mItemName = Utils.findChildRecurse(ret.mCardGO, "NameLabel").GetComponent<UILabel>();
		ret.mDescription = Utils.findChildRecurse(ret.mCardGO, "DescriptionLabel").GetComponent<UILabel>();
		
		ret.mStatData = new List<StatData>();
		for (int i = 1; i <= 3; i++)
		{
			StatData statData = new StatData();
			statData.GO = Utils.findChildRecurse(ret.mCardGO, "ItemUpgrade" + i);
			statData.Icon = Utils.findChildRecurse(statData.GO, "Sprite").GetComponent<UISprite>();
			statData.Text = Utils.findChildRecurse(statData.GO, "Label").GetComponent<UILabel>();
			statData.Value = Utils.findChildRecurse(statData.GO, "Value").GetComponent<UILabel>();

			ret.mStatData.Add(statData);
		}

		ret.mEquipButtonGO = Utils.findChildRecurse(ret.mCardGO, "Equip");
		ret.mEquipButtonGO.GetComponent<ButtonScript>().MouseUpCallback = OnEquipItemsClick;
		ret.mEquipButtonLabel = Utils.findChildRecurse(ret.mEquipButtonGO, "Label").GetComponent<UILabel>();

		ret.mBonusAttackIcon = Utils.findChildRecurse(ret.mCardGO, "AttackIcon").GetComponent<UISprite>();
		ret.mBonusAttackGO = Utils.findChildRecurse(ret.mCardGO, "AttackIconBG");

		return ret;
	}

	/// <summary>
	/// Sets every pedestal's markers from ownership and equipped state. Equipped shows Equip, owned
	/// shows Owned, unowned shows the price or Coming Soon, and a locked unowned item keeps its
	/// lock. Equip markers are then hidden on pages other than the current one.
	/// </summary>
	void SetAllVanityBuyStatus()
	{
		PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
		for (int i = 0; i < mInventoryProxies.Count; i++)
		{
			VanityPedestalData pedestalData = mInventoryProxies[i];

			if (PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(pedestalData.mVanityPedestal.VanityID))
			{
				pedestalData.mLockGO.SetActive(false);

				if (playerBase.IsVanityEquipped(pedestalData.mVanityPedestal.VanityID))
				{
					pedestalData.mPriceRoot.SetActive(false);
					pedestalData.mEquipGO.SetActive(true);
					pedestalData.mOwnedGO.SetActive(false);
					pedestalData.mComingSoon.SetActive(false);
				}
				else
				{
					pedestalData.mEquipGO.SetActive(false);
					pedestalData.mPriceRoot.SetActive(false);
					pedestalData.mOwnedGO.SetActive(true);
					pedestalData.mComingSoon.SetActive(false);
				}
			}
			else
			{
				pedestalData.mPriceRoot.SetActive(true);

				int cost = VanityInfo.GetVanityInfoByID(pedestalData.mVanityPedestal.VanityID).mPrice;
				// The absolute value is shown because negative prices are used as a marker,
				// handled just below.
				pedestalData.mPriceLabel.text = Mathf.Abs(cost).ToString("N0");

				// if the VanityInfo specifies a cost that is < 0 then it is "Coming Soon"
				if (cost < 0)
				{
					pedestalData.mComingSoon.SetActive(true);
					pedestalData.mPriceRoot.SetActive(false);
				}
				else
				{
					pedestalData.mComingSoon.SetActive(false);
					pedestalData.mPriceRoot.SetActive(true);
				}

				pedestalData.mEquipGO.SetActive(false);
				pedestalData.mOwnedGO.SetActive(false);
			}

			// Same page range as in Update: only entries inside the current page may keep their
			// equip marker.
			int numPerPage = mInventoryProxies.Count / kNumPages;

			if(i < (numPerPage * mCurrentVanityPage) || i >= (numPerPage * (mCurrentVanityPage + 1)))
			{
				pedestalData.mEquipGO.SetActive(false);
			}
		}
	}
}
