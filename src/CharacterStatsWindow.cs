using UnityEngine;
using System;
using System.Collections.Generic;

public class CharacterStatsWindow : WindowBase, IEventListener
{
	/*==============================================================================
	=	 					C L A S S 	V A R I A B L E S					 		 =
	==============================================================================*/
	private class StatNodeData
	{
		/// <summary>
		/// Widgets of one stat row. Bonus-list rows made in Start use ValueLabel, NameLabel and
		/// Icon; info-card rows use only ValueLabel and Icon; the total-stat rows on the vanity tab
		/// also use NewLabel and the three arrow objects. AttributeType is set only for bonus-list
		/// rows.
		/// </summary>
		public GameObject mGO;
		public UILabel ValueLabel;
		public UILabel NewLabel;
		public UILabel NameLabel;
		public UISprite Icon;
		public StatAttribute.eAttributeType AttributeType;
		public GameObject UpArrow;
		public GameObject DownArrow;
		public GameObject NeutralArrow;
	}
	
	/// <summary>
	/// One bar row on the stats tab. SetTypeSpecificValues fills the four numbers from the player,
	/// and SetStatValue turns them into label text and sprite widths, with maxAllValue as the
	/// divisor for every width.
	/// </summary>
	private class StatData
	{
		public string StatLabel;
		public UILabel StatNameLabel;
		public UILabel BaseValueLabel;
		public UILabel VanityValueLabel;
		public UISprite BaseSprite;
		public UISprite VanitySprite;
		public UISprite MaxSprite;
		public float maxAllValue;
		public float maxPlayerValue;
		public float statValue;
		public float vanityStatValue;
	}

	/// <summary>
	/// State of one vanity pedestal. mCanSelect is set by SetupVanityTab from ownership, and
	/// OnVanityClickCallback checks it to refuse selection of locked items.
	/// </summary>
	private class VanityPedestalData
	{
		public VanityPedestal mVanityPedestal;
		public GameObject mEquippedLabel;
		public GameObject mUnownedGO;
		public Wobble mWobbleScript;
		public bool mCanSelect;
	}
	
	/// <summary>
	/// A stat card for the selected vanity, cloned from mInfoCardTemplate by MakeNewInfoCard. Cards
	/// stay in mInfoCards while they animate and are destroyed by Update once they drift far enough
	/// away.
	/// </summary>
	private class InfoCard
	{
		public GameObject mCardGO;
		public List<StatNodeData> mStats;
		public UILabel mVanityName;
		public UILabel mEquipLabel;
		public UIPanel mPanel;
		public GameObject mNoAttackLabel;
		public UISprite mAttackIcon;
	}

	/// <summary>
	/// Y positions the two tab buttons ease toward in Update: the button of the active tab rises to
	/// kTabButtonUpY and the other sinks to kTabButtonDownY.
	/// </summary>
	private const float kTabButtonDownY = 299.0f;
	private const float kTabButtonUpY = 317.0f;
	/// <summary>
	/// Number of vanity pages. Start clones the scene's pedestals for every page after the first
	/// and makes one page icon per page. With nine pedestals in the scene, mPedestals ends up
	/// holding 27, and Update and UpdateEquipLabels treat Count / kNumPages of them as one page.
	/// </summary>
	private const int kNumPages = 3;
	/// <summary>
	/// Horizontal distance between pages. The clones for page n are offset by n * 150, and Update
	/// scrolls the pedestal root by -mVanityPage * 150 so the current page sits where the first one
	/// was.
	/// </summary>
	private const float kVanityPageSpacing = 150.0f;
	private UILabel CharacterName;
	private UIGrid BonusGrid;
	private GameObject BonusGridGO;
	/// <summary>
	/// Each name is both the child Start looks up under the center anchor and the key
	/// SetTypeSpecificValues branches on, so the two must stay in step.
	/// </summary>
	private string[] statLabelNames = 
	{
		"HealthLabel",
		"ArmorLabel",
		"DamageLabel",
		"SpeedLabel"
	};
	/// <summary>
	/// Bonus-list rows, one for each attribute value from 0 to 9 that is neither a skipped percent
	/// type nor in mStatTypesWithBar.
	/// </summary>
	private List<StatNodeData> mStatNodeDatas = new List<StatNodeData>();
	private List<StatData> mStatDatas = new List<StatData>();
	private List<GameObject> mVanityGOs = new List<GameObject>();
	private List<UILabel> mVanityLabels = new List<UILabel>();
	private GameObject mStatsTab;
	
	private ToyManager.eToy previousType = ToyManager.eToy.None;
	
	private Color WHITE = new Color(1,1,1);
	private Color GREEN = new Color(0,1,0);
	private Color RED = new Color(1,0,0);
	/// <summary>
	/// Plain text colour for the total-stat labels; GREEN and RED replace it on the change label
	/// when a selected vanity raises or lowers a stat.
	/// </summary>
	private Color TEXT_COLOR = new Color(0.27450980392f,0.19607843137f,0.1764705882343f);
	
	protected Material mCurrentVanityOutfitMaterial;
	protected Material mVanityOriginalMaterial;
	
	public GameObject mVanityOutfitMesh;
	
	private UILabel mExperienceValue;
	private UISprite mExperienceBar;
	private UILabel mCoinsValue;
	private UILabel mLevelLabel;
		
	private UISprite mModelSprite;
		
	private GameObject mVanityTabButton;
	private GameObject mStatsTabButton;
	private GameObject mVanityTab;

	/// <summary>
	/// Attribute types that have a bar row; Start keeps these out of the bonus list.
	/// </summary>
	private HashSet<StatAttribute.eAttributeType> mStatTypesWithBar = new HashSet<StatAttribute.eAttributeType>();

	/*==============================================================================
	=	 			 	 P R I V A T E 	V A R I A B L E S					 		 =
	==============================================================================*/
	private float maxStatSpriteLength = 257.0f;
	private float maxPlayerHealth = 3000.0f;
	private float maxAllHealth = 3000.0f;
	private float maxPlayerArmor = 10.0f;
	private float maxAllArmor = 10.0f;
	private float maxPlayerDamage = 20.0f;
	private float maxAllDamage = 30.0f;
	/// <summary>
	/// The speed bar uses this pair instead of character data. With the fixed speed of 12, the
	/// background is 20 / 40 * (257 + 40) = 148 wide and the value bar 12 / 40 * 257 = 77 wide.
	/// </summary>
	private float maxPlayerSpeed = 20.0f;
	private float maxAllSpeed = 40.0f;
		
	/// <summary>
	/// Factor applied to the colour and specular colour of locked vanity materials, leaving them at
	/// one percent of their brightness.
	/// </summary>
	private float GRAY_TINT = 0.01f;
		
	private GameObject mPlayerRoot;
	private PlayerBase mPlayerModel;
	
	private List<GameObject> mCurrentVanityHelmetGOs = new List<GameObject>();
	private List<GameObject> mCurrentVanityWeaponGOs = new List<GameObject>();
	private List<StatNodeData> mVanityTabStats;
	/// <summary>
	/// The seven total-stat rows on the vanity tab, filled by UpdateTotalStats.
	/// </summary>
	private List<StatNodeData> mVanityTabTotalStats;
		
	/// <summary>
	/// Holds the scene pedestals first, then the clones for page 1, then those for page 2, so index
	/// / (Count / kNumPages) is the page a pedestal belongs to.
	/// </summary>
	private List<VanityPedestalData> mPedestals;
	
	private UILabel mVanityName;
	/// <summary>
	/// Current vanity page, kept between 0 and the last page by the page buttons.
	/// </summary>
	private int mVanityPage = 0;
	private GameObject mVanityPedestalRoot;
	/// <summary>
	/// Root position for page 0. Update adds each page's offset to this fixed point, so a page's
	/// target does not depend on where the root currently is.
	/// </summary>
	private Vector3 mPedestalRootOriginalPos;
	
	private UILabel mEquipButtonLabel;
	
	/// <summary>
	/// Null when nothing is selected. UpdateTotalStats picks its branch on this, and
	/// OnEquipCallback reads its id without a null check, so equipping depends on a selection being
	/// present.
	/// </summary>
	private VanityPedestalData mCurrentSelectedVanity;
	private List<UISprite> mPageIcons;
	
	/// <summary>
	/// Every live card, including old ones still sliding away; Update removes them once they pass
	/// 400 units from their exit target.
	/// </summary>
	private List<InfoCard> mInfoCards;
	private InfoCard mCurrentInfoCard;
	/// <summary>
	/// Hidden prototype for the cards; its local position is the resting place of the current card.
	/// </summary>
	private InfoCard mInfoCardTemplate;
	
	/// <summary>
	/// Degrees added to the preview model's yaw each frame. Mouse drags add to it, and it decays by
	/// 0.85 per frame.
	/// </summary>
	private float mRotatePlayerVelocity = 0.0f;
	/// <summary>
	/// (-1, -1, 0) marks that no drag is in progress, so the first frame of a press starts with
	/// zero delta.
	/// </summary>
	private Vector3 mPreviousMousePosition;
	
	/*==============================================================================
	=	 				 	 C L A S S 	M E T H O D S					 		 =
	==============================================================================*/
	
	public override bool DisableGameInput()
	{
		return true;
	}
	
	/// <summary>
	/// Finds the widgets by child name, builds the data rows and clones, wires the buttons and then
	/// hides the window. Later methods index the lists built here (three vanity slots, seven total
	/// rows, three card stats), so the scene must contain all these named children.
	/// </summary>
	public void Start()
	{
		// Emptying the lists first keeps a second run of Start from appending duplicate rows to
		// them.
		mVanityGOs.Clear();
		mVanityLabels.Clear();
		mStatDatas.Clear();
		mStatTypesWithBar.Clear();
		mStatNodeDatas.Clear();
				
		previousType = ToyManager.eToy.None;
		
		GameObject centergo = Utils.GetCenterAnchorGO();
		
		// mRootGO is inherited from WindowBase; the window is placed at the center anchor's
		// origin.
		mRootGO = Utils.findChildRecurse(centergo, "CharacterStatsWindow");
		mRootGO.transform.localPosition = Vector3.zero;
		mVanityTab = Utils.findChildRecurse(mRootGO, "VanityTab");
		mStatsTab = Utils.findChildRecurse(mRootGO, "StatsTab");
		
		mVanityTabButton = Utils.findChildRecurse(mRootGO, "VanityButton");
		mStatsTabButton = Utils.findChildRecurse(mRootGO, "StatsButton");
		
		GameObject go = null;
		// One StatData per name in statLabelNames, each row found under the center anchor and
		// holding its name, its value labels and three sprites.
		foreach(string item in statLabelNames)
		{
			go = Utils.findChildRecurse(centergo, item);
			
			StatData sd = new StatData();
			sd.StatLabel = item;
			sd.StatNameLabel = Utils.findChildRecurse(go, "Label").GetComponent<UILabel>();
			sd.BaseValueLabel = Utils.findChildRecurse(go, "ValueLabel").GetComponent<UILabel>();
			sd.VanityValueLabel = Utils.findChildRecurse(go, "VanityValueLabel").GetComponent<UILabel>();
			sd.BaseSprite = Utils.findChildRecurse(go, "Foreground").GetComponent<UISprite>();
			sd.VanitySprite = Utils.findChildRecurse(go, "VanityForeground").GetComponent<UISprite>();
			sd.MaxSprite = Utils.findChildRecurse(go, "Background").GetComponent<UISprite>();
			mStatDatas.Add(sd);
		}
		
		mStatTypesWithBar.Add(StatAttribute.eAttributeType.kMaxHealth);
		mStatTypesWithBar.Add(StatAttribute.eAttributeType.kDamage);
		mStatTypesWithBar.Add(StatAttribute.eAttributeType.kSpeed);
		mStatTypesWithBar.Add(StatAttribute.eAttributeType.kArmor);
		
		BonusGridGO = Utils.findChildRecurse(mRootGO, "BonusList");
		BonusGrid = BonusGridGO.GetComponent<UIGrid>();
		
		GameObject sampleNode = Utils.findChildRecurse(BonusGridGO, "StatNode");
		
		// Walks attribute values 0 to 9 by casting the loop index to the enum. Each value that is
		// not skipped and has no bar gets its own cloned bonus row.
		for(int i = 0; i < 10; i++)
		{
			StatAttribute.eAttributeType at = (StatAttribute.eAttributeType)i;
			//dont use max health and damage. when in endless mode they don't make sense
			if(at == StatAttribute.eAttributeType.kMaxHealthPercent || at == StatAttribute.eAttributeType.kDamagePercent)
			{
				continue;
			}
			
			//dont use the ones we have a bar for
			if(!mStatTypesWithBar.Contains(at))
			{
				StatNodeData snd = new StatNodeData();
				snd.mGO = (GameObject)UnityEngine.GameObject.Instantiate(sampleNode);
				// Assigning transform.parent keeps the clone's world scale, so localScale is reset
				// to one to match the grid.
				snd.mGO.transform.parent = BonusGridGO.transform;
				snd.mGO.transform.localScale = Vector3.one;
				snd.AttributeType = at;
				snd.ValueLabel = Utils.findChildRecurse(snd.mGO, "VanityValueLabel").GetComponent<UILabel>();
				snd.NameLabel = Utils.findChildRecurse(snd.mGO, "StatName").GetComponent<UILabel>();
				snd.Icon = Utils.findChildRecurse(snd.mGO, "Icon").GetComponent<UISprite>();

				mStatNodeDatas.Add(snd);				
			}
		}
		
		// The template node is hidden so it does not show as an extra row; the clones made from it
		// stay in the grid.
		sampleNode.SetActive(false);
		
		GameObject explabel = Utils.findChildRecurse(mRootGO, "ExpLabel");
		mExperienceBar = Utils.findChildRecurse(explabel, "Foreground").GetComponent<UISprite>();
		mExperienceValue = Utils.findChildRecurse(explabel, "ValueLabel").GetComponent<UILabel>();
		mLevelLabel = Utils.findChildRecurse(explabel, "LevelLabel").GetComponent<UILabel>();
		
		GameObject coinslabel = Utils.findChildRecurse(mRootGO, "CoinsLabel");
		mCoinsValue = Utils.findChildRecurse(coinslabel, "ValueLabel").GetComponent<UILabel>();
		
		CharacterName = Utils.findChildRecurse(mRootGO, "StatsNameLabel").GetComponent<UILabel>();
		
		// Retrieve some GOs (vanity GO's and labels in the window) to easily change and modify values at the end of this function.
		go = Utils.findChildRecurse(centergo, "Helmet");
		// Helmet, weapon and outfit are added in that order, so indices 0, 1 and 2 line up with
		// the array from GetEquippedVanities in SyncPlayerStats.
		mVanityGOs.Add(go);
		UILabel tmplabel = Utils.findChildRecurse(go, "NameLabel").GetComponent<UILabel>();
		mVanityLabels.Add(tmplabel);
		
		go = Utils.findChildRecurse(centergo, "Weapon");
		mVanityGOs.Add(go);
		tmplabel = Utils.findChildRecurse(go, "NameLabel").GetComponent<UILabel>();
		mVanityLabels.Add(tmplabel);
		
		go = Utils.findChildRecurse(centergo, "Outfit");
		mVanityGOs.Add(go);
		tmplabel = Utils.findChildRecurse(go, "NameLabel").GetComponent<UILabel>();
		mVanityLabels.Add(tmplabel);
		
		ButtonScript button = Utils.findChildRecurse(mRootGO, "CloseButton").GetComponent<ButtonScript>();
		button.MouseUpCallback = new ButtonScript.OnClickCallback(OnCloseCallback);
		
		mModelSprite = Utils.findChildRecurse(mRootGO, "AvatarSprite").GetComponent<UISprite>();
		
		//Setup the pedestal system
		mVanityPedestalRoot = Utils.findChildRecurse(mRootGO, "Pedestals");
		// Saved before any scrolling so Update can compute each page's target from it.
		mPedestalRootOriginalPos = mVanityPedestalRoot.transform.localPosition;
		GameObject vanity = Utils.findChildRecurse(mVanityPedestalRoot, "VanityHand1");
		// Pedestals are discovered by name (VanityHand1, VanityHand2 and so on) until a lookup
		// returns null. counter is raised before each lookup so it names the next hand; for
		// example, three hands give VanityHand1, 2 and 3 and then a failed search for VanityHand4.
		int counter = 1;
		
		mPedestals = new List<VanityPedestalData>();
		while (vanity != null) 
		{
			counter++;
			
			VanityPedestalData data = new VanityPedestalData();
			data.mVanityPedestal = vanity.GetComponent<VanityPedestal>();
			data.mVanityPedestal.mSelectedScale = 1.3f;
			data.mEquippedLabel = Utils.findChildRecurse(vanity, "EquippedLabel");
			data.mUnownedGO = Utils.findChildRecurse(vanity, "UnOwned");
			data.mWobbleScript = vanity.GetComponent<Wobble>();
			
			mPedestals.Add(data);
			
			vanity = Utils.findChildRecurse(mVanityPedestalRoot, "VanityHand"+counter);
		}
		
		// Pages 1 and 2 each get a copy of every scene pedestal, shifted right by
		// kVanityPageSpacing times the page. Clones are gathered in a separate list and added
		// afterwards, because adding to mPedestals while the foreach enumerates it would throw.
		List<VanityPedestalData> tempList = new List<VanityPedestalData>();
		for (int extraPages = 1; extraPages < kNumPages; extraPages++) 
		{
			foreach (VanityPedestalData data in mPedestals) 
			{
				GameObject pedestalGO = (GameObject)(UnityEngine.GameObject.Instantiate(data.mVanityPedestal.gameObject) as GameObject);
				// SetParent with false keeps the source's local position, so adding the page
				// offset places the clone at the same spot on its page.
				pedestalGO.transform.SetParent(mVanityPedestalRoot.transform, false);
				pedestalGO.transform.localPosition += new Vector3(kVanityPageSpacing * extraPages, 0.0f, 0.0f);
				VanityPedestalData newData = new VanityPedestalData();
				newData.mVanityPedestal = pedestalGO.GetComponent<VanityPedestal>();
				newData.mVanityPedestal.mSelectedScale = 1.3f;
				newData.mEquippedLabel = Utils.findChildRecurse(pedestalGO, "EquippedLabel");
				newData.mUnownedGO = Utils.findChildRecurse(pedestalGO, "UnOwned");
				newData.mWobbleScript = pedestalGO.GetComponent<Wobble>();
				tempList.Add(newData);
			}
		}
		mPedestals.AddRange(tempList);

		
		//Pagination icons
		mPageIcons = new List<UISprite>();
		GameObject iconParent = Utils.findChildRecurse(mRootGO, "PageIcons");
		// One icon per page at x = n * 35 - 35, which gives -35, 0 and 35 for three pages; the
		// template circle is hidden afterwards.
		for (int n = 0; n < kNumPages; n++)
		{
			GameObject circleIcon = (GameObject)UnityEngine.GameObject.Instantiate(Utils.findChildRecurse(iconParent, "PageIconCircle"));
			circleIcon.transform.SetParent(iconParent.transform);
			circleIcon.transform.localPosition = new Vector3(((float)n)*35.0f - 35.0f, 0.0f, 0.0f);
			circleIcon.transform.localScale = Vector3.one;
			mPageIcons.Add(circleIcon.GetComponent<UISprite>());
		}
		Utils.findChildRecurse(iconParent, "PageIconCircle").SetActive(false);
		
		// The template card is never shown. MakeNewInfoCard clones it, and Update uses its
		// position as the target for the current card.
		mInfoCardTemplate = new InfoCard();
		mInfoCardTemplate.mCardGO = Utils.findChildRecurse(mRootGO, "InfoCard");
		mInfoCardTemplate.mVanityName = Utils.findChildRecurse(mInfoCardTemplate.mCardGO, "VanityTitle").GetComponent<UILabel>();
		mInfoCardTemplate.mStats = new List<StatNodeData>();
		for (int n = 1; n <= 3; n++)
		{
			StatNodeData cardData = new StatNodeData();
			cardData.mGO = Utils.findChildRecurse(mInfoCardTemplate.mCardGO, "Stat"+n);
			cardData.ValueLabel = Utils.findChildRecurse(cardData.mGO, "Label").GetComponent<UILabel>();
			cardData.Icon = Utils.findChildRecurse(cardData.mGO, "Icon").GetComponent<UISprite>();
			mInfoCardTemplate.mStats.Add(cardData);
		}
		mInfoCardTemplate.mCardGO.SetActive(false);
		
		mInfoCards = new List<InfoCard>();
		
		mPlayerRoot = Utils.findChildRecurse(mRootGO, "player_root");
		
		mVanityTabTotalStats = new List<StatNodeData>();
		GameObject totalStatsRoot = Utils.findChildRecurse(mRootGO, "TotalStatsRoot");
		// Seven rows, matching the ten attribute values minus the three that UpdateTotalStats
		// skips.
		for (int n = 1; n <= 7; n++)
		{
			StatNodeData cardData = new StatNodeData();
			cardData.mGO = Utils.findChildRecurse(totalStatsRoot, "Stat"+n);
			cardData.ValueLabel = Utils.findChildRecurse(cardData.mGO, "Label").GetComponent<UILabel>();
			cardData.NewLabel = Utils.findChildRecurse(cardData.mGO, "NewLabel").GetComponent<UILabel>();
			cardData.Icon = Utils.findChildRecurse(cardData.mGO, "Icon").GetComponent<UISprite>();
			cardData.UpArrow = Utils.findChildRecurse(cardData.mGO, "UpArrow");
			cardData.DownArrow = Utils.findChildRecurse(cardData.mGO, "DownArrow");
			cardData.NeutralArrow = Utils.findChildRecurse(cardData.mGO, "NeutralArrow");
			mVanityTabTotalStats.Add(cardData);
		}
		
		button = Utils.findChildRecurse(mRootGO, "NextPage").GetComponent<ButtonScript>();
		button.MouseUpCallback = new ButtonScript.OnClickCallback(OnVanityNextPageCallback);
		
		button = Utils.findChildRecurse(mRootGO, "PrevPage").GetComponent<ButtonScript>();
		button.MouseUpCallback = new ButtonScript.OnClickCallback(OnVanityPrevPageCallback);
		
		button = Utils.findChildRecurse(mRootGO, "StatsButton").GetComponent<ButtonScript>();
		button.MouseUpCallback = new ButtonScript.OnClickCallback(OnStatsButtonCallback);
		
		button = Utils.findChildRecurse(mRootGO, "VanityButton").GetComponent<ButtonScript>();
		button.MouseUpCallback = new ButtonScript.OnClickCallback(OnVanityButtonCallback);
		
		mEquipButtonLabel = Utils.findChildRecurse(mRootGO, "EquipButtonLabel").GetComponent<UILabel>();
		button = Utils.findChildRecurse(mRootGO, "EquipButton").GetComponent<ButtonScript>();
		button.MouseUpCallback = new ButtonScript.OnClickCallback(OnEquipCallback);
		
		// Width is scaled by (16 / 9) divided by the screen's aspect, then recentred horizontally.
		// On a 16:9 screen the factor is 1; on a 4:3 screen it is 1.78 / 1.33, about 1.33, so the
		// viewport widens by a third.
		Camera current3DCamera = Utils.findChildRecurse(mRootGO, "Camera").GetComponent<Camera>();
		current3DCamera.enabled = true;
		float aspect = (16.0f/9.0f)/((float)Screen.width/(float)Screen.height);
		Rect rect = current3DCamera.rect;
		rect.width *= aspect;
		rect.center = new Vector2(0.5f, rect.center.y);
		current3DCamera.rect = rect;
		
		// The window starts hidden and is shown only by Open.
		Hide();
	}
	
	/// <summary>
	/// Fills the stats tab for the given player: bar rows, bonus rows, portrait, level, experience,
	/// coins, name and the three equipped-vanity labels. Does nothing if no controller exists for
	/// playerID.
	/// </summary>
	private void SyncPlayerStats(string playerID)
	{
		PlayerController pc = PlayerManager.GetInstance().GetPlayerController(playerID);
		
		if(pc != null)
		{
			PlayerBase pb = pc.getPlayerBase();
			
			//Sync up the stat nodes
			foreach(StatData sd in mStatDatas)
			{
				SetTypeSpecificValues(pb, sd, sd.StatLabel);
				SetStatValue(sd);
			}
			
			//Sync up the stat nodes
			foreach(StatNodeData sd in mStatNodeDatas)
			{
				float val = pb.GetVanityAdditionalAttributeValue(sd.AttributeType);
				
				sd.mGO.SetActive(true);
				// Each bonus row shows '+ ' followed by the float's default text, for example '+
				// 5'.
				sd.ValueLabel.text = "+ " + val;
				sd.NameLabel.text = StatAttribute.GetName(sd.AttributeType).ToUpper();
				sd.Icon.spriteName = StatAttribute.GetIconName(sd.AttributeType);
			}
			
			// The rows were just switched on, so the grid lays them out again.
			BonusGrid.Reposition();
			
			//Sync up the level and exp data
			ToyManager.eToy toy = pb.ToyType;
			
			CharacterData charData = CharacterData.GetCharacterData(toy);
			
			mModelSprite.spriteName = charData.mPortraitSpriteName;
			
			int level = pb.GetLevel();
			mLevelLabel.text = "LEVEL " + level;
			
			int exp = pb.GetExperience();
			int expNeeded = pb.GetExperienceNeededForLevelUp();
			// At the level cap the bar is forced full by making expNeeded equal exp. Otherwise the
			// width is exp / expNeeded of 257; for example, 150 of 300 gives 128.
			if(level == GlobalData.maxLevelCap)
			{
				mExperienceValue.text = "Max";
				expNeeded = exp;
			}
			else
			{
				mExperienceValue.text = "" + exp + " / " + expNeeded;
			}
			mExperienceBar.width = (int)(((float)exp/(float)(expNeeded))*maxStatSpriteLength);
			
			//Coins
			mCoinsValue.text = "" + pb.GetNumCoins();
			
			//Name
			CharacterName.text = charData.mName.ToUpper();
			
			ToyManager.eToy toyID = pb.getToyID();
			
			string[] vanitys = pb.GetEquippedVanities();

			
			GameObject go = mVanityGOs[0];
			UILabel label = mVanityLabels[0];
			// Slot 0 is the helmet. Its label gets the vanity's name when an id is equipped and
			// 'None' otherwise; slots 1 and 2 below repeat this for weapon and outfit.
			string vanityId = vanitys[0];

							
			if(!string.IsNullOrEmpty(vanityId))
			{
				VanityInfo info = VanityInfo.GetVanityInfoByToyAndID(toyID, vanityId);
				label.text = info.mName;
				
				go.SetActive(true);
			}
			else
			{
				label.text = "None";
			}
			
			go = mVanityGOs[1];
			label = mVanityLabels[1];
			vanityId = vanitys[1];
						
			if(!string.IsNullOrEmpty(vanityId))
			{
				VanityInfo info = VanityInfo.GetVanityInfoByToyAndID(toyID, vanityId);
				label.text = info.mName;
				
				go.SetActive(true);
			}
			else
			{
				label.text = "None";
			}
			
			go = mVanityGOs[2];
			label = mVanityLabels[2];
			vanityId = vanitys[2];

			if(!string.IsNullOrEmpty(vanityId))
			{
				VanityInfo info = VanityInfo.GetVanityInfoByToyAndID(toyID, vanityId);
				label.text = info.mName;
			
				go.SetActive(true);
			}
			else
			{
				label.text = "None";
			}
		}
	}
	
	/// <summary>
	/// Shows playerID's stats, while the vanity tab always uses the local player. The autosave mode
	/// is switched to save-if-dirty until OnCloseCallback restores it. Clearing the selection
	/// before SetupVanityTab sends any card left from an earlier opening away and starts the totals
	/// in the no-selection view.
	/// </summary>
	public void Open(string playerID, UIManager.OnWindowClose closeCallback)
	{
		mCloseCallback = closeCallback;
		
		
		ToyManager.GetInstance().SetAutoSaveMode(ToyManager.eAutoSaveMode.kAutoSaveIfDirty);
		
		UIManager.GetInstance().GetHUDWindow().PushCurrentState("CharacterStatsWindow");
		UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
		EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyPlaced", this);
		
		mRootGO.SetActive(true);
		OnVanityClickCallback(null);
		SyncPlayerStats(playerID);
		SetupVanityTab();
		UpdateTotalStats();
		
		// Update and the preview's Animator run on unscaled time, so the window keeps animating if
		// pausing changes Time.timeScale.
		GameManager.GetInstance().PauseGame(true);
	}
	
	/// <summary>
	/// Builds the 3D preview from the local player's character prefab, dresses it in the equipped
	/// vanities, fills the pedestals and greys out the ones the player cannot select. OnEvent
	/// destroys the old preview before calling this, and OnCloseCallback destroys it when the
	/// window closes.
	/// </summary>
	private void SetupVanityTab()
	{
		//@NOTE: setup with the local player's data
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		GameObject pgo = (GameObject)UnityEngine.GameObject.Instantiate(GameManager.GetInstance().CharacterPrefabs[(int)pb.ToyType]);
		mPlayerModel = pgo.GetComponent<PlayerBase>();
		mPlayerModel.SetPlayerController(PlayerManager.GetInstance().GetLocalPlayerController());
		mPlayerModel.transform.SetParent(mPlayerRoot.transform, false);
		// mExtraHeight lowers and shrinks the model by the same fraction: a value of 2 moves it
		// down 0.2 and scales it to 80 percent.
		mPlayerModel.transform.localPosition = new Vector3(0.0f, 
											-CharacterData.GetCharacterData(pb.ToyType).mExtraHeight*0.1f,
											0.0f);
		mPlayerModel.transform.localEulerAngles = CharacterData.GetCharacterData(pb.ToyType).mClosetRotation;
		mPlayerModel.transform.localScale -= mPlayerModel.transform.localScale * CharacterData.GetCharacterData(pb.ToyType).mExtraHeight*0.1f;
		mPlayerModel.SetGUID("CharStatsScreenGUID");
		// UnscaledTime lets the preview animate independently of Time.timeScale.
		pgo.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
		
		GameObject playerMarker = Utils.findChildRecurse(mPlayerModel.gameObject, "Player_Marker(Clone)" );
		if(playerMarker != null)
		{
			GameObject.Destroy(playerMarker);
		}
		
		string[] vanitys = pb.GetEquippedVanities();
		foreach(string id in vanitys)
		{
			if(id != null)
			{
				mPlayerModel.EquipVanity(id);
			}
		}
		ManualParticleTick[] tickers = pgo.GetComponentsInChildren<ManualParticleTick>(true);
		foreach(ManualParticleTick tick in tickers)
		{
			tick.TickWhilePaused = true;
		}
		// The model and its particles are moved onto the NGUI layers so they render with the UI.
		Utils.SetLayerRecurse(mPlayerModel.gameObject, LayerMask.NameToLayer("NGUI"));
		Utils.SetLayerParticlesRecurse(mPlayerModel.gameObject, "NGUIParticles");
		
		// FillPedestals reads mPlayerModel, so it must follow the model's creation above.
		FillPedestals(mPlayerModel.ToyType);
		UpdateEquipLabels();
		
		OnVanityClickCallback(null);
		
		// A pedestal is locked when its id is non-empty, not owned and not worn by the preview.
		// Locked items get copies of their materials with colour and specular colour scaled by
		// GRAY_TINT; copying leaves the shared materials used elsewhere unchanged. Every pedestal,
		// locked or not, has its unowned marker hidden.
		foreach (VanityPedestalData pedestal in mPedestals) 
		{
			if (!PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(pedestal.mVanityPedestal.VanityID)
				&& !string.IsNullOrEmpty(pedestal.mVanityPedestal.VanityID)
				&& !mPlayerModel.IsVanityEquipped(pedestal.mVanityPedestal.VanityID))
			{
				pedestal.mUnownedGO.SetActive(false);
				pedestal.mCanSelect = false;
				Renderer[] rendies = pedestal.mVanityPedestal.VanityPlacementParent.GetComponentsInChildren<Renderer>(true);
				foreach(Renderer rend in rendies)
				{
					Material[] mats = rend.sharedMaterials;
					Material[] newMats = new Material[mats.Length];
					int m = 0;
					foreach(Material mat in mats)
					{
						newMats[m] = new Material(mat);
						Color c = mat.color;
						c*=GRAY_TINT;
						newMats[m].color = c;
						if(mat.HasProperty("_SpecColor"))
						{
							newMats[m].SetColor("_SpecColor", (mat.GetColor("_SpecColor")*GRAY_TINT));
						}
						m++;
					}
					rend.materials = newMats;
				}
			}
			else
			{
				pedestal.mUnownedGO.SetActive(false);
				pedestal.mCanSelect = true;
			}
		}
	}
	
	/// <summary>
	/// Reverses Open: restores normal autosave, pops the HUD state, destroys the preview, hides the
	/// window, stops listening for toy placement and unpauses. A stored close callback runs once
	/// and is cleared; without one, the UIManager closes the window.
	/// </summary>
	private void OnCloseCallback(bool isDown, object userData)
	{
		ToyManager.GetInstance().SetAutoSaveMode(ToyManager.eAutoSaveMode.kAutoSave);
		
			UIManager.GetInstance().PlayGenericButtonClick();
			
			UIManager.GetInstance().GetHUDWindow().PopCurrentState("CharacterStatsWindow");
			GameObject.Destroy(mPlayerModel.gameObject);
			Hide();
			

			EventManager.GetInstance().RemoveListener("Runtime_ToyManager_ToyPlaced", this);

			if(mCloseCallback != null)
			{
				mCloseCallback();
				mCloseCallback = null;
			}
			else
			{
				UIManager.GetInstance().CloseWindow();
			}
		
		GameManager.GetInstance().PauseGame(false);
	}
	
	/// <summary>
	/// Fills one bar row according to its label name. For health, damage and armor, the bar's
	/// maximum is the character's base value at max level plus the current vanity bonus, the
	/// background spans the full bar, and the value is the current base stat. Speed uses fixed
	/// numbers with no vanity bonus.
	/// </summary>
	private void SetTypeSpecificValues(PlayerBase pb, StatData sd, string s)
	{
		if(s == "HealthLabel")
		{
			sd.StatNameLabel.text = StatAttribute.GetName(StatAttribute.eAttributeType.kMaxHealth).ToUpper();
			sd.vanityStatValue = pb.GetVanityAdditionalAttributeValue(StatAttribute.eAttributeType.kMaxHealth);
			sd.maxAllValue = CharacterData.GetCharacterLevelUpData(pb.ToyType, CharacterData.GetMaxLevel(pb.ToyType)).baseHealth + sd.vanityStatValue;
			sd.maxPlayerValue = sd.maxAllValue;
			sd.statValue = pb.GetBaseHealth();
		}
		else if(s == "DamageLabel")
		{
			sd.StatNameLabel.text = StatAttribute.GetName(StatAttribute.eAttributeType.kDamage).ToUpper();
			sd.vanityStatValue = pb.GetVanityAdditionalAttributeValue(StatAttribute.eAttributeType.kDamage);
			sd.maxAllValue = CharacterData.GetCharacterLevelUpData(pb.ToyType, CharacterData.GetMaxLevel(pb.ToyType)).baseDamage + sd.vanityStatValue;
			sd.maxPlayerValue = sd.maxAllValue;
			sd.statValue = pb.GetBaseDamage();
		}
		else if(s == "SpeedLabel")
		{
			sd.StatNameLabel.text = StatAttribute.GetName(StatAttribute.eAttributeType.kSpeed).ToUpper();
			sd.maxAllValue = maxAllSpeed;
			sd.maxPlayerValue = maxPlayerSpeed;
			sd.statValue = 12.0f;
			sd.vanityStatValue = 0.0f;
		}
		else if(s == "ArmorLabel")
		{
			sd.StatNameLabel.text = StatAttribute.GetName(StatAttribute.eAttributeType.kArmor).ToUpper();
			sd.vanityStatValue = pb.GetVanityAdditionalAttributeValue(StatAttribute.eAttributeType.kArmor);
			sd.maxAllValue = CharacterData.GetCharacterLevelUpData(pb.ToyType, CharacterData.GetMaxLevel(pb.ToyType)).baseArmor + sd.vanityStatValue;
			sd.maxPlayerValue = sd.maxAllValue;
			sd.statValue = pb.GetBaseArmor();
		}
	}
	
	/// <summary>
	/// Shows base plus vanity as a whole number with group separators and sizes three sprites
	/// against maxAllValue. Example: base 1200, bonus 300 and maximum 3000 give the label 1500, a
	/// background of 3000 / 3000 * 297 = 297, a base bar of 1200 / 3000 * 257 = 102 and a vanity
	/// bar of 1500 / 3000 * 257 = 128, all truncated by the int casts.
	/// </summary>
	private void SetStatValue(StatData sd)
	{
		sd.BaseValueLabel.text = string.Format("{0:N0}", (int)(sd.statValue + sd.vanityStatValue));
		
		sd.MaxSprite.width = (int)(sd.maxPlayerValue/sd.maxAllValue*(maxStatSpriteLength+40f));
		sd.BaseSprite.width = (int)(sd.statValue/sd.maxAllValue*maxStatSpriteLength);
		
		// A zero bonus hides the vanity sprite and its label; otherwise the label reads '+'
		// followed by the bonus.
		if(sd.vanityStatValue == 0)
		{
			sd.VanitySprite.enabled = false;
			sd.VanityValueLabel.enabled = false;
		}
		else
		{
			sd.VanitySprite.enabled = true;
			sd.VanityValueLabel.enabled = true;
			
			sd.VanityValueLabel.text = string.Format("+{0:N0}", sd.vanityStatValue);
		}
		
		sd.VanitySprite.width = (int)((sd.statValue + sd.vanityStatValue)/sd.maxAllValue*maxStatSpriteLength);
		// The bonus label sits 5 units past the background's width, measured from the background's
		// position; for example, it is 302 units to the right when the background is 297 wide.
		sd.VanityValueLabel.gameObject.transform.localPosition = sd.MaxSprite.gameObject.transform.localPosition + new Vector3(sd.MaxSprite.width+5, 0, 0);
	}
	
	
	/// <summary>
	/// When a toy is placed, the preview is replaced and both tabs are refilled from the local
	/// player. SetupVanityTab clears the selection, which also refreshes the totals; the game is
	/// then paused again.
	/// </summary>
	public void OnEvent(string eventString, string userData)
	{
		if(eventString == "Runtime_ToyManager_ToyPlaced")
		{
			if (mPlayerModel != null)
			{
				GameObject.Destroy(mPlayerModel.gameObject);
			}

			SyncPlayerStats(PlayerManager.GetInstance().GetLocalNetworkGUID());
			
			SetupVanityTab();
			GameManager.GetInstance().PauseGame(true);
		}
	}	
	
	/// <summary>
	/// Assigns the toy's vanities to pedestals in rows of three, reading indices i + 1 and i + 2,
	/// so the list length must be a multiple of three. Rows with an owned or worn item take slots
	/// from 0 upward, and other rows take slots from a start index after them. Pedestals past the
	/// vanity count stay empty after the Setup(null) reset.
	/// </summary>
	public void FillPedestals(ToyManager.eToy toy)
	{

		foreach(VanityPedestalData pedestal in mPedestals)
		{
			pedestal.mVanityPedestal.Setup(null);
		}
		
		List<VanityInfo> vanities = VanityInfo.GetAllVanitiesForToy(toy);
		// This counter is raised for each row in which none of the three items is owned; what the
		// model wears is not considered here.
		int numberOfRowsWithAtLeastOneOwnedVanity = 0;
		bool rowHasAtLeastOneOwnedVanity = false;
		for(int m = 0; m < vanities.Count; m += 3)
		{
			rowHasAtLeastOneOwnedVanity = PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(vanities[m ].mVanityId)
							|| PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(vanities[m + 1].mVanityId)
							|| PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(vanities[m + 2].mVanityId);
			if(!rowHasAtLeastOneOwnedVanity )
			{
				numberOfRowsWithAtLeastOneOwnedVanity++;
			}
		}
		// First slot for rows without ownership, so such rows are placed after the others.
		// Example: nine vanities with only the middle row unowned give 9 - 3 = 6, so row 0 fills
		// slots 0 to 2, row 1 fills 6 to 8 and row 2 fills 3 to 5.
		int rowWithAtLeastOneOwnedVanitySlotCounter = vanities.Count - (numberOfRowsWithAtLeastOneOwnedVanity*3);
		
		int rowsWithAtLeastOneOwnedVanitySlotCounter = 0;
		for(int i = 0; i < mPedestals.Count; i++)
		{
			if(i >= vanities.Count)
			{
				break;
			}
			// Ownership is decided once per row of three and reused for the row's other two items.
			// The row also counts as owned when the model wears one of its items, so mPlayerModel
			// must already exist before this method runs.
			if(i%3 == 0)
			{
				rowHasAtLeastOneOwnedVanity = PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(vanities[i].mVanityId)
						|| PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(vanities[i + 1].mVanityId)
						|| PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(vanities[i + 2].mVanityId);
						
				rowHasAtLeastOneOwnedVanity |= mPlayerModel.IsVanityEquipped(vanities[i].mVanityId)
						|| mPlayerModel.IsVanityEquipped(vanities[i + 1].mVanityId)
						|| mPlayerModel.IsVanityEquipped(vanities[i + 2].mVanityId);
			}
			
			int slotSelected;//first-come-first-serve: if you own at least one vanity in the page, the page fills up from the beginning with "owned" slots, followed by "notOwned" vanities slots, then the empty slots.
			if(rowHasAtLeastOneOwnedVanity)
			{
				slotSelected = rowsWithAtLeastOneOwnedVanitySlotCounter;
				rowsWithAtLeastOneOwnedVanitySlotCounter++;
			}
			else
			{
				slotSelected = rowWithAtLeastOneOwnedVanitySlotCounter;
				rowWithAtLeastOneOwnedVanitySlotCounter++;
			}
			VanityInfo item = vanities[i];
			VanityPedestal data = mPedestals[slotSelected].mVanityPedestal;
			data.VanityID = item.mVanityId;
			data.VanityScale = item.mClosetScale;
			data.VanityPosOffset = item.mClosetOffset;
			data.VanityRotation = item.mClosetRotation;
			
			GameObject go = null;
			
			// The vanity's prefab is loaded from Resources, and a fresh instance is made for this
			// pedestal.
			go = Resources.Load(item.GetPrefabPathFromVanityID()) as GameObject;	
			go = (GameObject)UnityEngine.GameObject.Instantiate(go);
		
			// Any material replacements needed?
			for(int m=0; m<item.mMaterialReplaceWith.Count; m++)
			{
				Material replaceMat = Resources.Load(item.mMaterialReplaceWith[m]) as Material;
				Utils.Assert(replaceMat != null, "Material replace with not found: " + item.mName + "\n");
				string[] vpPartsToReplace = item.mMaterialToReplace[m].Split('/');
				Utils.swapMaterial(go, vpPartsToReplace[vpPartsToReplace.Length - 1], replaceMat);
			}

			// Clicks on this pedestal come back to OnVanityClickCallback; Setup then takes the new
			// instance.
			data.ClickedDelegate = new VanityPedestal.OnClickedDelegate(OnVanityClickCallback);
			data.Setup(go);
		}
	}

	/// <summary>
	/// Selects a pedestal, or clears the selection when given null. A click on a locked pedestal
	/// only deselects that pedestal and returns, leaving the current selection and card as they
	/// were.
	/// </summary>
	private void OnVanityClickCallback(VanityPedestal pedestal)
	{
		if(pedestal != null)
		{
			foreach(VanityPedestalData data in mPedestals)
			{
				if(pedestal == data.mVanityPedestal && !data.mCanSelect)
				{
					pedestal.selectPedistal(false);
					return;
				}
			}
		}
		foreach(VanityPedestalData data in mPedestals)
		{
			if(data.mVanityPedestal == pedestal)
			{
				data.mVanityPedestal.selectPedistal(true);
				data.mWobbleScript.enabled = true;
				mCurrentSelectedVanity = data;
			}
			else
			{
				data.mVanityPedestal.selectPedistal(false);
				data.mWobbleScript.enabled = false;
				// Subtracting the current x angle sets it to zero and leaves y and z as they are.
				data.mVanityPedestal.transform.localEulerAngles -= new Vector3(data.mVanityPedestal.transform.localEulerAngles.x, 0.0f, 0.0f);
			}
		}
		
		// Each click on a pedestal makes a new card. Older cards drop one panel depth each so the
		// newest draws on top, and because mCurrentInfoCard changes, Update slides the previous
		// card away. With null, the current card becomes null and every card leaves.
		InfoCard newCard = null;
		if(pedestal != null)
		{
			foreach (InfoCard card in mInfoCards)
			{
				card.mPanel.depth--;
			}
			newCard = MakeNewInfoCard(pedestal);
			mInfoCards.Add(newCard);
		}
		else
		{
			mCurrentSelectedVanity = null;
		}
		
		mCurrentInfoCard = newCard;
		
		UpdateTotalStats();
	}

	/// <summary>
	/// Advances and wraps using nine pedestals per page. With 27 pedestals, 27 / 9.0 = 3, so the
	/// pages run 0, 1, 2 and then return to 0.
	/// </summary>
	private void OnVanityNextPageCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		
		mVanityPage++;
		if(mVanityPage >= (mPedestals.Count/9.0f))
		{
			mVanityPage = 0;
		}
		UpdateEquipLabels();

	}
	
	/// <summary>
	/// With 27 pedestals, stepping back from page 0 wraps to (int)(27 / 9.0) - 1 = 2.
	/// </summary>
	private void OnVanityPrevPageCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
	
		mVanityPage--;
		if(mVanityPage < 0)
		{
			mVanityPage = (int)(mPedestals.Count/9.0f) - 1;
		}			
		UpdateEquipLabels();
	}
	
	/// <summary>
	/// Applies the selected vanity to the preview and the local player, pushes it to the toy and
	/// marks the save dirty so the save-if-dirty mode set by Open writes it. The card's button then
	/// reads Remove or Equip, depending on whether the id is equipped after the call.
	/// </summary>
	private void OnEquipCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		SoundBank.playSound2d(Vector3.zero, 306, 1f, false);

		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();

		mPlayerModel.EquipVanity(mCurrentSelectedVanity.mVanityPedestal.VanityID);
		pb.EquipVanity(mCurrentSelectedVanity.mVanityPedestal.VanityID);
		pb.ReSyncVanityEquippedToToy();
		// Done after equipping so anything the call added to the model also sits on the NGUI
		// layer.
		Utils.SetLayerRecurse(mPlayerModel.gameObject, LayerMask.NameToLayer("NGUI"));
		
		ToyManager.GetInstance().SetAutoSaveDirty();
		
		UpdateEquipLabels();
		UpdateTotalStats();
		if(pb != null)
		{
			if(pb.IsVanityEquipped(mCurrentSelectedVanity.mVanityPedestal.VanityID))
			{
				mCurrentInfoCard.mEquipLabel.text = "Remove";
			}
			else
			{
				mCurrentInfoCard.mEquipLabel.text = "Equip";
			}
		}
	}
	
	/// <summary>
	/// The two tab handlers only swap which tab is active; Update moves the tab buttons to match.
	/// </summary>
	private void OnStatsButtonCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		
		mVanityTab.SetActive(false);
		mStatsTab.SetActive(true);
	}
	
	private void OnVanityButtonCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		
		mVanityTab.SetActive(true);
		mStatsTab.SetActive(false);
	}
	
	/// <summary>
	/// Eases each animated piece toward its target with x += (target - x) * rate * dt, on unscaled
	/// time clamped to 0.08 s so a slow frame cannot jump far. At 60 fps a rate of 10 closes about
	/// a sixth of the gap per frame.
	/// </summary>
	public void Update()
	{
		float deltaTime = Mathf.Min(Time.unscaledDeltaTime, 0.08f);

		
		//pedestal shrink up and down
		for(int n = 0; n < mPedestals.Count; n++)
		{
			VanityPedestal vp = mPedestals[n].mVanityPedestal;
			// Only pedestals on the current page grow back to their original scale; the rest
			// shrink toward zero.
			int pedestalsPerPage = mPedestals.Count/kNumPages;
			if(n >= pedestalsPerPage*mVanityPage && n<(pedestalsPerPage*(mVanityPage+1)))
			{
				vp.transform.localScale += (vp.mOriginalScale - vp.transform.localScale)*17.0f*deltaTime;
			}
			else
			{
				vp.transform.localScale += (Vector3.zero- vp.transform.localScale)*17.0f*deltaTime;
			}
		}
		
		//update the pedestal root position for the current page
		Vector3 pos = mPedestalRootOriginalPos + new Vector3(-mVanityPage*kVanityPageSpacing,0.0f,0.0f);
		// Page 1 targets 150 units left of the original root position, and page 2 targets 300
		// units left.
		mVanityPedestalRoot.transform.localPosition += (pos - mVanityPedestalRoot.transform.localPosition)*10.0f*deltaTime;
		
		
		//iterate over the page icons and make the current one bigger and less transparent
		for(int q = 0; q < mPageIcons.Count; q++)
		{
			UISprite sp = mPageIcons[q];
			float sc = 1.0f;
			float a = 0.2f;
			if(mVanityPage == q)
			{
				sc = 1.33f;
				a = 0.66f;
			}
				
			sp.transform.localScale += ((Vector3.one*sc) - sp.transform.localScale) * 10.0f * deltaTime;
			sp.alpha += (a - sp.alpha)* 10.0f * deltaTime;
		}
		
		//smooth the infocards on the left
		for (int j = 0; j < mInfoCards.Count; j++)
		{
			InfoCard card = mInfoCards[j];
			if (mCurrentInfoCard == card)
			{
				Vector3 target = mInfoCardTemplate.mCardGO.transform.localPosition;
				card.mCardGO.transform.localPosition += (target-card.mCardGO.transform.localPosition)*9.0f*deltaTime;
			}
			else
			{
				Vector3 target = mInfoCardTemplate.mCardGO.transform.localPosition + new Vector3(0.0f,15.0f,0.0f);
				card.mCardGO.transform.localPosition += (card.mCardGO.transform.localPosition - target)*16.0f*deltaTime;
				if (Vector3.Distance(card.mCardGO.transform.localPosition, target) > 400)
				{
					UnityEngine.GameObject.Destroy(card.mCardGO);
					mInfoCards.Remove(card);
					// Stepping j back keeps the next card from being skipped after the removal.
					j--;
				}
			}
		}
		
		// Tab buttons
		if(mVanityTab.activeInHierarchy)
		{
			Vector3 target = new Vector3(mVanityTabButton.transform.localPosition.x, kTabButtonUpY, mVanityTabButton.transform.localPosition.z);
			mVanityTabButton.transform.localPosition += (target - mVanityTabButton.transform.localPosition) * 10f * deltaTime;
		
			target = new Vector3(mStatsTabButton.transform.localPosition.x, kTabButtonDownY, mStatsTabButton.transform.localPosition.z);
			mStatsTabButton.transform.localPosition += (target - mStatsTabButton.transform.localPosition) * 10f * deltaTime;
		}
		else if(mStatsTab.activeInHierarchy)
		{
			Vector3 target = new Vector3(mStatsTabButton.transform.localPosition.x, kTabButtonUpY, mStatsTabButton.transform.localPosition.z);
			mStatsTabButton.transform.localPosition += (target - mStatsTabButton.transform.localPosition) * 10f * deltaTime;
		
			target = new Vector3(mVanityTabButton.transform.localPosition.x, kTabButtonDownY, mVanityTabButton.transform.localPosition.z);
			mVanityTabButton.transform.localPosition += (target - mVanityTabButton.transform.localPosition) * 10f * deltaTime;
		}
		
		// Horizontal drag spins the preview: each pixel moved adds -0.05 degrees per frame to the
		// velocity, so a 20-pixel move right adds -1.
		if(Input.GetMouseButton(0))
		{
			//initial touch
			if(mPreviousMousePosition == new Vector3(-1, -1, 0))
			{
				mPreviousMousePosition = Input.mousePosition;
			}
			Vector3 delta = Input.mousePosition - mPreviousMousePosition;
			mRotatePlayerVelocity += -(delta.x) * 0.05f;
			mPreviousMousePosition = Input.mousePosition;
		}
		else
		{
			mPreviousMousePosition = new Vector3(-1, -1, 0);
		}

		if(mPlayerModel != null)
		{
				mPlayerModel.transform.localEulerAngles += new Vector3(0.0f, mRotatePlayerVelocity, 0.0f);	
		}
			
		// Velocity loses 15 percent per frame, so a spin of 1 degree per frame falls below 0.1
		// after about 15 frames.
		mRotatePlayerVelocity *= 0.85f;//drag
	}

	/// <summary>
	/// Shows the equipped marker only on pedestals that are on the current page and whose id the
	/// local player has equipped. With no local player, the markers are left as they were.
	/// </summary>
	private void UpdateEquipLabels()
	{
		//iterate over each pedestal
		for(int i = 0; i < mPedestals.Count; i++)
		{
			VanityPedestalData data = mPedestals[i];
			//for each pedestal, see if it is on the current page, if so, see if the player has equipped it. if both tru, enable the outline
			PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
			if(pb != null)
			{
				int pedestalsPerPage = mPedestals.Count/kNumPages;//integer division, so it is floored
				int minPedestalOnCurPage = pedestalsPerPage*mVanityPage;
				int maxPedestalOnCurPage = pedestalsPerPage*(mVanityPage+1);
				if(pb.IsVanityEquipped(data.mVanityPedestal.VanityID) && i>=minPedestalOnCurPage && i<maxPedestalOnCurPage)
				{
					data.mEquippedLabel.SetActive(true);
				}
				else
				{
					data.mEquippedLabel.SetActive(false);
				}
			}
		}
		
	}
	
	/// <summary>
	/// Fills the seven total rows for the local player. The two percent types and speed are
	/// skipped, and j counts the skips so far, so i - j packs the remaining seven types into rows 0
	/// to 6 in enum order. With no selection, both labels show the current value and the arrows are
	/// hidden.
	/// </summary>
	private void UpdateTotalStats()
	{
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		int j = 0;
		if(mCurrentSelectedVanity == null)
		{
			for(int i = 0; i < 10; i++)
			{
				StatAttribute.eAttributeType type = (StatAttribute.eAttributeType)i;
				if(type == StatAttribute.eAttributeType.kDamagePercent || type == StatAttribute.eAttributeType.kMaxHealthPercent || type == StatAttribute.eAttributeType.kSpeed)
				{
					j++;//skip
				}
				else
				{
					int val = pb.GetPlayerStatValueFromType((StatAttribute.eAttributeType)i);
					
					mVanityTabTotalStats[i-j].NewLabel.color = TEXT_COLOR;
					mVanityTabTotalStats[i-j].NewLabel.text = "" + val;
					mVanityTabTotalStats[i-j].UpArrow.SetActive(false);
					mVanityTabTotalStats[i-j].DownArrow.SetActive(false);
					mVanityTabTotalStats[i-j].NeutralArrow.SetActive(false);
					mVanityTabTotalStats[i-j].ValueLabel.color = TEXT_COLOR;
					mVanityTabTotalStats[i-j].ValueLabel.text = "" + val;
					mVanityTabTotalStats[i-j].Icon.spriteName = StatAttribute.GetIconName(type);
				}
			}
		}
		else
		{
			// With a selection, each row compares the selected vanity's bonus with the bonus the
			// player now gets from the vanity in the same slot type. Example: against a worn item
			// giving 5 armor, a selected one giving 8 shows '+3' in green with the up arrow, one
			// giving 2 shows '-3' in red with the down arrow, and an equal one shows '0'. The
			// value label keeps the current total either way.
			VanityInfo selVI = VanityInfo.GetVanityInfoByID(mCurrentSelectedVanity.mVanityPedestal.VanityID);
			for(int i = 0; i < 10; i++)
			{
				StatAttribute.eAttributeType type = (StatAttribute.eAttributeType)i;
				if(type == StatAttribute.eAttributeType.kDamagePercent || type == StatAttribute.eAttributeType.kMaxHealthPercent || type == StatAttribute.eAttributeType.kSpeed)
				{
					j++;//skip
				}
				else
				{
					// Both bonuses are truncated to whole numbers before they are compared.
					int currentBonusVJVal = (int)pb.GetVanityAdditionalAttributeValueByVanityType(selVI.mType, type);
					int selectedBonusVJVal = (int)selVI.GetAdditionalAttributeValue(type);
					
					int val = pb.GetPlayerStatValueFromType((StatAttribute.eAttributeType)i);
					
					int diff = selectedBonusVJVal - currentBonusVJVal;
					if(diff > 0)
					{
						mVanityTabTotalStats[i-j].NewLabel.text = "" + "+" + diff;
						mVanityTabTotalStats[i-j].NewLabel.color = GREEN;
						mVanityTabTotalStats[i-j].UpArrow.SetActive(true);
						mVanityTabTotalStats[i-j].DownArrow.SetActive(false);
				
						mVanityTabTotalStats[i-j].ValueLabel.color = TEXT_COLOR;
						mVanityTabTotalStats[i-j].ValueLabel.text = "" + val;
						mVanityTabTotalStats[i-j].DownArrow.SetActive(false);
						mVanityTabTotalStats[i-j].UpArrow.SetActive(true);
						mVanityTabTotalStats[i-j].NeutralArrow.SetActive(false);
					}
					else if(diff == 0)
					{
						mVanityTabTotalStats[i-j].NewLabel.text = "" + diff;
						mVanityTabTotalStats[i-j].NewLabel.color = TEXT_COLOR;
						mVanityTabTotalStats[i-j].UpArrow.SetActive(false);
						mVanityTabTotalStats[i-j].DownArrow.SetActive(false);
						
						mVanityTabTotalStats[i-j].ValueLabel.color = TEXT_COLOR;
						mVanityTabTotalStats[i-j].ValueLabel.text = "" + val;
						mVanityTabTotalStats[i-j].DownArrow.SetActive(false);
						mVanityTabTotalStats[i-j].UpArrow.SetActive(false);
						mVanityTabTotalStats[i-j].NeutralArrow.SetActive(false);
					}
					else
					{
						mVanityTabTotalStats[i-j].NewLabel.text = "" + diff;
						mVanityTabTotalStats[i-j].NewLabel.color = RED;
						mVanityTabTotalStats[i-j].UpArrow.SetActive(false);
						mVanityTabTotalStats[i-j].DownArrow.SetActive(true);
						
						mVanityTabTotalStats[i-j].ValueLabel.color = TEXT_COLOR;
						mVanityTabTotalStats[i-j].ValueLabel.text = "" + val;
						mVanityTabTotalStats[i-j].DownArrow.SetActive(true);
						mVanityTabTotalStats[i-j].UpArrow.SetActive(false);
						mVanityTabTotalStats[i-j].NeutralArrow.SetActive(false);
					}
					mVanityTabTotalStats[i-j].Icon.spriteName = StatAttribute.GetIconName(type);
				}
			}
		}
	}
	
	/// <summary>
	/// Clones the template card beside it and fills it for the pedestal's vanity. Up to three
	/// positive bonuses are listed in enum order, with '%' for percent types, and leftover slots
	/// show '---' with no icon; a vanity with two positive bonuses fills two slots and shows '---'
	/// in the third. Returns null for a null pedestal.
	/// </summary>
	private InfoCard MakeNewInfoCard(VanityPedestal pedestal)
	{
		if (pedestal == null) 
		{
			return null;
		}
		
		InfoCard newCard = new InfoCard();
		newCard.mCardGO = (GameObject)UnityEngine.GameObject.Instantiate(mInfoCardTemplate.mCardGO);
		newCard.mCardGO.transform.SetParent(mInfoCardTemplate.mCardGO.transform.parent, false);
		newCard.mCardGO.transform.localPosition = mInfoCardTemplate.mCardGO.transform.localPosition;
		newCard.mVanityName = Utils.findChildRecurse(newCard.mCardGO, "VanityTitle").GetComponent<UILabel>();
		newCard.mStats = new List<StatNodeData>();
		newCard.mEquipLabel = Utils.findChildRecurse(newCard.mCardGO, "EquipButtonLabel").GetComponent<UILabel>();
		newCard.mPanel = newCard.mCardGO.GetComponent<UIPanel>();
		newCard.mAttackIcon = Utils.findChildRecurse(newCard.mCardGO, "AttackIcon").GetComponent<UISprite>();
		newCard.mNoAttackLabel = Utils.findChildRecurse(newCard.mCardGO, "EmptyLabel");
		
		ButtonScript button = null;
		button = Utils.findChildRecurse(newCard.mCardGO, "EquipButton").GetComponent<ButtonScript>();
		// The card's own equip button also goes to OnEquipCallback, which acts on the current
		// selection.
		button.MouseUpCallback = new ButtonScript.OnClickCallback(OnEquipCallback);
		
		for (int n = 1; n <= 3; n++)
		{
			StatNodeData cardData = new StatNodeData();
			cardData.mGO = Utils.findChildRecurse(newCard.mCardGO, "Stat"+n);
			cardData.ValueLabel = Utils.findChildRecurse(cardData.mGO, "Label").GetComponent<UILabel>();
			cardData.Icon = Utils.findChildRecurse(cardData.mGO, "Icon").GetComponent<UISprite>();
			newCard.mStats.Add(cardData);
		}
		
		
		VanityInfo vinfo = VanityInfo.GetVanityInfoByID(pedestal.VanityID);
		newCard.mVanityName.text = vinfo.mName;
		
		int nextCardStatSlotToFill = 0;
		for(int m = 0; m < 10; m++)
		{
			StatAttribute.eAttributeType type = (StatAttribute.eAttributeType)m;
			int val = (int)vinfo.GetAdditionalAttributeValue(type);
			if(val > 0 && nextCardStatSlotToFill < newCard.mStats.Count)
			{
				string percentText = string.Empty;
				if(StatAttribute.IsAPercent(type))
				{
					percentText = "%";
				}
				newCard.mStats[nextCardStatSlotToFill].ValueLabel.text = " +" + val + percentText;
				newCard.mStats[nextCardStatSlotToFill].Icon.spriteName = StatAttribute.GetIconName(type);
				newCard.mStats[nextCardStatSlotToFill].mGO.SetActive(true);
				nextCardStatSlotToFill++;
			}
		}
		//fill in the rest of the unused stat slots with placeholder text and missing icons
		while(nextCardStatSlotToFill < newCard.mStats.Count)
		{
			newCard.mStats[nextCardStatSlotToFill].ValueLabel.text = "---";
			newCard.mStats[nextCardStatSlotToFill].Icon.spriteName = string.Empty;
			newCard.mStats[nextCardStatSlotToFill].mGO.SetActive(true);
			nextCardStatSlotToFill++;
		}
		
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		if(pb != null)
		{
			if(pb.IsVanityEquipped(pedestal.VanityID))
			{
				newCard.mEquipLabel.text = "Remove";
			}
			else
			{
				newCard.mEquipLabel.text = "Equip";
			}
		}
		// A vanity that adds an attack shows that attack's icon. Otherwise the card shows a faded
		// sphere at one third alpha and the empty label.
		if (!string.IsNullOrEmpty(vinfo.mAddAttackId))
		{
			newCard.mAttackIcon.spriteName = AttackInfo.GetAttackInfo(vinfo.mAddAttackId).mIcon;
			newCard.mAttackIcon.color = Color.white;
			newCard.mNoAttackLabel.SetActive(false);
		}
		else
		{
			newCard.mAttackIcon.spriteName = "grayscale_sphere";
			newCard.mAttackIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.33f);
			newCard.mNoAttackLabel.SetActive(true);
		}
		// The card starts 400 units below the template, and Update raises it into place.
		newCard.mCardGO.transform.localPosition += new Vector3(0.0f, -400.0f, 0.0f);
		newCard.mCardGO.SetActive(true);
		return newCard;
	}
}
