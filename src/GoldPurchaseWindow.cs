/*
 * Runs a modal shop window for gold or gem packs bought through an in-app store, plus a toy option
 * that opens a separate toy shop window. Start looks up every button and label once and hides the
 * window. Open fills the chosen currency's labels with store prices, or fixed prices off real
 * hardware, and shows it. Buy buttons carry their SKU as user data, and a successful purchase maps
 * that SKU to an amount credited to the player's entitlement. Update slides the panel in, fades a
 * tint and lets mouse drags spin the toy models for a coin bonus.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoldPurchaseWindow : WindowBase 
{
    /// <summary>
    /// The displayed toy price is the separate kToyPackPriceString, so changing one does not update
    /// the other.
    /// </summary>
    public const float              kToyPackPrice           = 99.99f;
    /// <summary>
    /// Each currency has this many option rows, named Option0 to Option2. Start wires indices 0 to
    /// 2 by hand, so raising this alone only adds empty array slots.
    /// </summary>
    const int                       kNumPurchaseOptions     = 3;
    const float                     kTintEndAlpha           = 0.5f;
    /// <summary>
    /// Height at which the slide anchor starts on each Open. Update eases it from here toward 0
    /// over 1.5 seconds.
    /// </summary>
    const float                     kSlideStartHeight       = 400.0f;
    const string                    kToyPackPriceString     = "$99.99 USD";

    /// <summary>
    /// Gold credited per SKU in GiveGold and shown in the option labels. Pack N matches
    /// sku_gold_pack_N.
    /// </summary>
    const int                       kGoldPack01Value        = 5000;
    const int                       kGoldPack02Value        = 30000;
    const int                       kGoldPack03Value        = 70000;
    public const int                kGoldToyPackValue       = 700000;

    /// <summary>
    /// Each gem pack credits this amount to each of three shard types, so pack 1 gives 70 of each,
    /// and all three of its labels show 70.
    /// </summary>
    const int                       kGemPack01Value         = 70;
    const int                       kGemPack02Value         = 400;
    const int                       kGemPack03Value         = 1000;
    public const int                kGemToyPackValue        = 1500;

    
    /// <summary>
    /// The purchase callbacks read this again when a result arrives. GiveGold matches only gold
    /// SKUs and GiveGems only gem SKUs, so a SKU of the other kind credits nothing.
    /// </summary>
    bool                            mGoldOrGems             = false; //false if we will buy gold. true if we will buy gems.

    ButtonScript                    mCloseButtonScript      = null;
    UILabel                         mStaticTitleLabel       = null;
    UILabel                         mTitleLabel             = null;
    GameObject                      mSlideAnchor            = null;
    UISprite                        mTint                   = null;
    GameObject                      mGoldPurchaseOptionGO   = null;
    GameObject                      mGemPurchaseOptionGO    = null;

    float                           mSlideInTimer           = 0.0f;

    /// <summary>
    /// Label references for each option row, filled once in Start. The array index matches the
    /// OptionN child name.
    /// </summary>
    GoldOptionData[]                mGoldOptionDatas        = new GoldOptionData[kNumPurchaseOptions];
    GemOptionData[]                 mGemOptionDatas         = new GemOptionData[kNumPurchaseOptions];
    ToyOptionData                   mToyOptionData          = new ToyOptionData();

    List<GameObject>                mToyShopToys            = null;
    /// <summary>
    /// (-1,-1) marks that no drag is in progress. RotateToys returns to it whenever the left button
    /// is up, so the next drag starts with zero displacement.
    /// </summary>
    Vector3                         mPreviousMousePosition  = new Vector3(-1.0f, -1.0f, 0.0f);

    /// <summary>
    /// Signed rotation in degrees accumulated across drags. It is reset to 0 by Open and after each
    /// bonus.
    /// </summary>
    float                           mRotationBonusCoinAngles = 0.0f;

    //Unity Functions
    //-----------------------------------------------------------------------------------------------------

    // Use this for initialization
    public void Start() 
    {
        mRootGO = Utils.findChildRecurse(Utils.GetCenterAnchorGO(), "GoldPurchaseWindow");
        // Centres the window. Its z is set again by SetZ in Open.
        mRootGO.transform.localPosition = Vector3.zero;

        //close button.
        ButtonScript buttonScript;
        GameObject closeButtonGO = Utils.findChildRecurse(mRootGO, "CloseButton");
        mCloseButtonScript = closeButtonGO.GetComponent<ButtonScript>();
        // Buttons report through MouseUpCallback with (isDown, userData). The close handler
        // ignores both.
        mCloseButtonScript.MouseUpCallback = OnCloseClickCallback;

        // static title label
        GameObject go = Utils.findChildRecurse(mRootGO, "StaticTitle");
        mStaticTitleLabel = go.GetComponent<UILabel>();
        
		//title label
		go = Utils.findChildRecurse(mRootGO, "TitleLabel");
		mTitleLabel = go.GetComponent<UILabel>();

        //slide anchor
        mSlideAnchor = Utils.findChildRecurse(mRootGO, "SlideAnchor");

        //fake background tint
        go = Utils.findChildRecurse(mRootGO, "BlackBackground");
        mTint = go.GetComponent<UISprite>();

        //purchase stuff.
        go = Utils.findChildRecurse(mRootGO, "GoldPurchaseOptions");
        mGoldPurchaseOptionGO = go;

        // 1
        int optionNum = 0;
        optionNum = 0;
        mGoldOptionDatas[optionNum] = new GoldOptionData();

        GameObject goldPurchaseGO = Utils.findChildRecurse(go, "Option" + optionNum.ToString());

        buttonScript = Utils.findChildRecurse(goldPurchaseGO, "BuyButton").GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = OnPurchaseGoldCallback;
        // The SKU travels on the button as UserData. OnPurchaseGoldCallback casts it back to a
        // string and hands it to the store.
        buttonScript.UserData = "sku_gold_pack_1";
        
        GameObject labelGO = Utils.findChildRecurse(goldPurchaseGO, "GoldLabel");
        mGoldOptionDatas[optionNum].goldAmountLabel = labelGO.GetComponent<UILabel>();

        GameObject priceLabelGO = Utils.findChildRecurse(goldPurchaseGO, "PriceLabel");
        mGoldOptionDatas[optionNum].priceLabel = priceLabelGO.GetComponent<UILabel>();

        // 2 
        optionNum = 1;
        mGoldOptionDatas[optionNum] = new GoldOptionData();

        goldPurchaseGO = Utils.findChildRecurse(go, "Option" + optionNum.ToString());

        buttonScript = Utils.findChildRecurse(goldPurchaseGO, "BuyButton").GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = OnPurchaseGoldCallback;
        buttonScript.UserData = "sku_gold_pack_2";
        
        labelGO = Utils.findChildRecurse(goldPurchaseGO, "GoldLabel");
        mGoldOptionDatas[optionNum].goldAmountLabel = labelGO.GetComponent<UILabel>();

        priceLabelGO = Utils.findChildRecurse(goldPurchaseGO, "PriceLabel");
        mGoldOptionDatas[optionNum].priceLabel = priceLabelGO.GetComponent<UILabel>();

        // 3 
        optionNum = 2;
        mGoldOptionDatas[optionNum] = new GoldOptionData();

        goldPurchaseGO = Utils.findChildRecurse(go, "Option" + optionNum.ToString());

        buttonScript = Utils.findChildRecurse(goldPurchaseGO, "BuyButton").GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = OnPurchaseGoldCallback;
        buttonScript.UserData = "sku_gold_pack_3";

        labelGO = Utils.findChildRecurse(goldPurchaseGO, "GoldLabel");
        mGoldOptionDatas[optionNum].goldAmountLabel = labelGO.GetComponent<UILabel>();

        priceLabelGO = Utils.findChildRecurse(goldPurchaseGO, "PriceLabel");
        mGoldOptionDatas[optionNum].priceLabel = priceLabelGO.GetComponent<UILabel>();

        // 1
        go = Utils.findChildRecurse(mRootGO, "GemPurchaseOptions");
        mGemPurchaseOptionGO = go;

        optionNum = 0;
        mGemOptionDatas[optionNum] = new GemOptionData();
        
        goldPurchaseGO = Utils.findChildRecurse(go, "Option" + optionNum.ToString());
        
        buttonScript = Utils.findChildRecurse(goldPurchaseGO, "BuyButton").GetComponent<ButtonScript>();
        // Gem buttons share the gold handler. The split between gold and gems happens later in
        // purchaseGoldOrGem, based on mGoldOrGems.
        buttonScript.MouseUpCallback = OnPurchaseGoldCallback;
        buttonScript.UserData = "sku_gem_pack_1";

        // Each gem row has Red, Green and Yellow subtrees, each with its own GemCountLabel.
        GameObject gems = Utils.findChildRecurse(goldPurchaseGO, "Gems");
        GameObject red = Utils.findChildRecurse(gems, "Red");
        labelGO = Utils.findChildRecurse(red, "GemCountLabel");
        mGemOptionDatas[optionNum].redAmountLabel = labelGO.GetComponent<UILabel>();
        
        GameObject green = Utils.findChildRecurse(gems, "Green");
        labelGO = Utils.findChildRecurse(green, "GemCountLabel");
        mGemOptionDatas[optionNum].greenAmountLabel = labelGO.GetComponent<UILabel>();
        
        GameObject yellow = Utils.findChildRecurse(gems, "Yellow");
        labelGO = Utils.findChildRecurse(yellow, "GemCountLabel");
        mGemOptionDatas[optionNum].yellowAmountLabel = labelGO.GetComponent<UILabel>();
        
        priceLabelGO = Utils.findChildRecurse(goldPurchaseGO, "PriceLabel");
        mGemOptionDatas[optionNum].priceLabel = priceLabelGO.GetComponent<UILabel>();

        // 2
        optionNum = 1;
        mGemOptionDatas[optionNum] = new GemOptionData();

        goldPurchaseGO = Utils.findChildRecurse(go, "Option" + optionNum.ToString());

		buttonScript = Utils.findChildRecurse(goldPurchaseGO, "BuyButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnPurchaseGoldCallback;
		buttonScript.UserData = "sku_gem_pack_2";

        gems = Utils.findChildRecurse(goldPurchaseGO, "Gems");
        red = Utils.findChildRecurse(gems, "Red");
        labelGO = Utils.findChildRecurse(red, "GemCountLabel");
        mGemOptionDatas[optionNum].redAmountLabel = labelGO.GetComponent<UILabel>();
        
        green = Utils.findChildRecurse(gems, "Green");
        labelGO = Utils.findChildRecurse(green, "GemCountLabel");
        mGemOptionDatas[optionNum].greenAmountLabel = labelGO.GetComponent<UILabel>();
        
        yellow = Utils.findChildRecurse(gems, "Yellow");
        labelGO = Utils.findChildRecurse(yellow, "GemCountLabel");
        mGemOptionDatas[optionNum].yellowAmountLabel = labelGO.GetComponent<UILabel>();

        priceLabelGO = Utils.findChildRecurse(goldPurchaseGO, "PriceLabel");
		mGemOptionDatas[optionNum].priceLabel = priceLabelGO.GetComponent<UILabel>();

        // 3
        optionNum = 2;
        mGemOptionDatas[optionNum] = new GemOptionData();

        goldPurchaseGO = Utils.findChildRecurse(go, "Option" + optionNum.ToString());

		buttonScript = Utils.findChildRecurse(goldPurchaseGO, "BuyButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnPurchaseGoldCallback;
		buttonScript.UserData = "sku_gem_pack_3";

        gems = Utils.findChildRecurse(goldPurchaseGO, "Gems");
        red = Utils.findChildRecurse(gems, "Red");
        labelGO = Utils.findChildRecurse(red, "GemCountLabel");
        mGemOptionDatas[optionNum].redAmountLabel = labelGO.GetComponent<UILabel>();
        
        green = Utils.findChildRecurse(gems, "Green");
        labelGO = Utils.findChildRecurse(green, "GemCountLabel");
        mGemOptionDatas[optionNum].greenAmountLabel = labelGO.GetComponent<UILabel>();
        
        yellow = Utils.findChildRecurse(gems, "Yellow");
        labelGO = Utils.findChildRecurse(yellow, "GemCountLabel");
        mGemOptionDatas[optionNum].yellowAmountLabel = labelGO.GetComponent<UILabel>();

        priceLabelGO = Utils.findChildRecurse(goldPurchaseGO, "PriceLabel");
		mGemOptionDatas[optionNum].priceLabel = priceLabelGO.GetComponent<UILabel>();
       
        
        // Toy option stuff
        go = Utils.findChildRecurse(mRootGO, "ToyOption");
        mToyOptionData = new ToyOptionData();


        // The toy button carries no SKU. Its callback opens the toy shop window instead of buying
        // here.
        buttonScript = Utils.findChildRecurse(go, "BuyButton").GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = OnPurchaseToyCallback;

        priceLabelGO = Utils.findChildRecurse(go, "PriceLabel");
        mToyOptionData.priceLabel = priceLabelGO.GetComponent<UILabel>();

        // List of toys
        mToyShopToys = new List<GameObject>();
        mToyShopToys.Add(Utils.findChildRecurse(go, "rama_statue_root"));
        mToyShopToys.Add(Utils.findChildRecurse(go, "hanuman_statue_root"));
        mToyShopToys.Add(Utils.findChildRecurse(go, "mahiraravana_statue_root"));
        mToyShopToys.Add(Utils.findChildRecurse(go, "sugriva_statue_root"));
        mToyShopToys.Add(Utils.findChildRecurse(go, "sita_statue_root"));
        mToyShopToys.Add(Utils.findChildRecurse(go, "jatayu_statue_root"));

        // The window starts hidden. Within this class, Show is called only from Open.
        Hide();
    }
    //-----------------------------------------------------------------------------------------------------
    public override bool ClosePreviousWindow() // override
    {
        // never close the previous mode when we open the menu up
        return false;
    }
    //-----------------------------------------------------------------------------------------------------
    public void Open(bool goldOrGems, string message, UIManager.OnWindowClose closeCallback)
    {
        // Open depends on the objects and labels Start looked up, so Start must have run first.
        mGoldOrGems = goldOrGems;
        // Close invokes this callback once and then clears it. If the callback is null, Close
        // falls back to UIManager.CloseWindow.
        mCloseCallback = closeCallback;

        //setup hud look
        UIManager.GetInstance().GetHUDWindow().PushCurrentState("GoldPurchaseWindow");
        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);

        SetZ(0.0f);

        //reset slide in animation
        mSlideAnchor.transform.localPosition = new Vector3(0.0f, kSlideStartHeight, 0.0f);
        mTint.alpha = 0.0f;
        mSlideInTimer = 0.0f;

        //reset toy animation
        mRotationBonusCoinAngles = 0.0f;

        // Both option groups are hidden first, and only the chosen currency's group is re-enabled
        // below.
        mGoldPurchaseOptionGO.SetActive(false);
        mGemPurchaseOptionGO.SetActive(false);

        mToyOptionData.priceLabel.text = kToyPackPriceString;

        

        if (mGoldOrGems == false) //gold
        {
            mStaticTitleLabel.text = "Get More Gold";
            mTitleLabel.text = message;
            mGoldPurchaseOptionGO.SetActive(true);
            // On real hardware, prices come from the store's SKU details. Otherwise fixed prices
            // are written.
            if (DalnoviaControllerAPI.runningWithRealHardware())
            {
                // If the store is not initialized, an error dialogue is shown whose close callback
                // also closes this window. The labels keep whatever text they held before.
                if (GameSingletons.GetInstance().GetIAPStore().IsInitialized() == false)
                {
                    UIManager.GetInstance().ShowMessageDialogueWindow(
                        "Could not connect to store", 
                        "[FF0000]Please check internet connection\nOr try again later[-]",
                        true, OnMessageDialogueClosedCallback);
                    
                }
                else
                {
                    OnePF.SkuDetails skuDetails = null;


                    skuDetails = GameSingletons.GetInstance().GetIAPStore().GetSkuDetails("sku_gold_pack_1");
                   
                    // {0:N0} adds group separators and no decimals, so 30000 shows as 30,000 in an
                    // en-US culture.
                    mGoldOptionDatas[0].goldAmountLabel.text = string.Format("{0:N0}", kGoldPack01Value);
                    // Price text is the store's price followed by its currency code, separated by
                    // a space.
                    mGoldOptionDatas[0].priceLabel.text = string.Format("{0} {1}", skuDetails.Price, skuDetails.CurrencyCode);

                    skuDetails = GameSingletons.GetInstance().GetIAPStore().GetSkuDetails("sku_gold_pack_2");
                    mGoldOptionDatas[1].goldAmountLabel.text = string.Format("{0:N0}", kGoldPack02Value);
                    mGoldOptionDatas[1].priceLabel.text = string.Format("{0} {1}", skuDetails.Price, skuDetails.CurrencyCode);

                    skuDetails = GameSingletons.GetInstance().GetIAPStore().GetSkuDetails("sku_gold_pack_3");
                    mGoldOptionDatas[2].goldAmountLabel.text = string.Format("{0:N0}", kGoldPack03Value);
                    mGoldOptionDatas[2].priceLabel.text = string.Format("{0} {1}", skuDetails.Price, skuDetails.CurrencyCode);
                }
                
            }
            else
            {
                //debug should never happen
                mGoldOptionDatas[0].goldAmountLabel.text = string.Format("{0:N0}", kGoldPack01Value);
                mGoldOptionDatas[0].priceLabel.text = "$0.99 USD";

                mGoldOptionDatas[1].goldAmountLabel.text = string.Format("{0:N0}", kGoldPack02Value);
                mGoldOptionDatas[1].priceLabel.text = "$4.99 USD";

                mGoldOptionDatas[2].goldAmountLabel.text = string.Format("{0:N0}", kGoldPack03Value);
                mGoldOptionDatas[2].priceLabel.text = "$9.99 USD";
            }

           
            
        }
        else //gem
        {
			mStaticTitleLabel.text = "Get More Gems";
			mTitleLabel.text = message;
            mGemPurchaseOptionGO.SetActive(true);
            

			if (DalnoviaControllerAPI.runningWithRealHardware())
			{
				if (GameSingletons.GetInstance().GetIAPStore().IsInitialized() == false)
				{
					UIManager.GetInstance().ShowMessageDialogueWindow(
                        "Could not connect to store", 
						"[FF0000]Please check internet connection\nOr try again later[-]",
						true, OnMessageDialogueClosedCallback);
					
				}
				else
				{
					OnePF.SkuDetails skuDetails = null;


                    skuDetails = GameSingletons.GetInstance().GetIAPStore().GetSkuDetails("sku_gem_pack_1");

                    // All three shard labels of a gem pack receive the same value, matching the
                    // three equal grants in GiveGems.
                    mGemOptionDatas[0].redAmountLabel.text = string.Format("{0:N0}", kGemPack01Value);
                    mGemOptionDatas[0].greenAmountLabel.text = string.Format("{0:N0}", kGemPack01Value);
                    mGemOptionDatas[0].yellowAmountLabel.text = string.Format("{0:N0}", kGemPack01Value);
                    mGemOptionDatas[0].priceLabel.text = string.Format("{0} {1}", skuDetails.Price, skuDetails.CurrencyCode);
                    
                    skuDetails = GameSingletons.GetInstance().GetIAPStore().GetSkuDetails("sku_gem_pack_2");
                    mGemOptionDatas[1].redAmountLabel.text = string.Format("{0:N0}", kGemPack02Value);
                    mGemOptionDatas[1].greenAmountLabel.text = string.Format("{0:N0}", kGemPack02Value);
                    mGemOptionDatas[1].yellowAmountLabel.text = string.Format("{0:N0}", kGemPack02Value);
                    mGemOptionDatas[1].priceLabel.text = string.Format("{0} {1}", skuDetails.Price, skuDetails.CurrencyCode);
                    
                    skuDetails = GameSingletons.GetInstance().GetIAPStore().GetSkuDetails("sku_gem_pack_3");
                    mGemOptionDatas[2].redAmountLabel.text = string.Format("{0:N0}", kGemPack03Value);
                    mGemOptionDatas[2].greenAmountLabel.text = string.Format("{0:N0}", kGemPack03Value);
                    mGemOptionDatas[2].yellowAmountLabel.text = string.Format("{0:N0}", kGemPack03Value);
                    mGemOptionDatas[2].priceLabel.text = string.Format("{0} {1}", skuDetails.Price, skuDetails.CurrencyCode);
				}
				
			}
			else
			{
				//debug should never happen
                mGemOptionDatas[0].redAmountLabel.text = string.Format("{0:N0}", kGemPack01Value);
                mGemOptionDatas[0].greenAmountLabel.text = string.Format("{0:N0}", kGemPack01Value);
                mGemOptionDatas[0].yellowAmountLabel.text = string.Format("{0:N0}", kGemPack01Value);
                mGemOptionDatas[0].priceLabel.text = "$0.99 USD";

                mGemOptionDatas[1].redAmountLabel.text = string.Format("{0:N0}", kGemPack02Value);
                mGemOptionDatas[1].greenAmountLabel.text = string.Format("{0:N0}", kGemPack02Value);
                mGemOptionDatas[1].yellowAmountLabel.text = string.Format("{0:N0}", kGemPack02Value);
                mGemOptionDatas[1].priceLabel.text = "$4.99 USD";

                mGemOptionDatas[2].redAmountLabel.text = string.Format("{0:N0}", kGemPack03Value);
                mGemOptionDatas[2].greenAmountLabel.text = string.Format("{0:N0}", kGemPack03Value);
                mGemOptionDatas[2].yellowAmountLabel.text = string.Format("{0:N0}", kGemPack03Value);
                mGemOptionDatas[2].priceLabel.text = "$9.99 USD";
			}

            
        }

        // Show still runs after the store error dialogue is raised, so the window stays open until
        // that dialogue's callback closes it.
        Show();
    }
    //-----------------------------------------------------------------------------------------------------
    public void SetZ(float z)
    {
        // Only z changes. x and y keep the centred position set in Start.
        Vector3 pos = mRootGO.transform.localPosition;
        pos.z = z;
        mRootGO.transform.localPosition = pos;
    }
    //-----------------------------------------------------------------------------------------------------
    public void Close()
    {
        // Undoes Open: hides the window, re-enables the HUD and pops the HUD state that Open
        // pushed.
        Hide();
        UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
        UIManager.GetInstance().GetHUDWindow().PopCurrentState("GoldPurchaseWindow");

        // The callback is cleared after use, so a later Close without a new Open falls through to
        // UIManager.CloseWindow.
        if (mCloseCallback != null)
        {
            mCloseCallback();
            mCloseCallback = null;
        }
        else
        {
            UIManager.GetInstance().CloseWindow();
        }

        // The HUD coin text is refreshed from the entitlement on every close, which picks up gold
        // granted while the window was open.
        int coinCount = 0;
        coinCount = PlayerEntitlement.GetPlayerEntitlement().GetCoins();
        UIManager.GetInstance().GetHUDWindow().SetCoinText(PlayerManager.GetInstance().GetLocalNetworkGUID(), coinCount);
    }
    //-----------------------------------------------------------------------------------------------------    
    void OnCloseClickCallback(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();
        Close();
    }
    //-----------------------------------------------------------------------------------------------------
    public void Update() 
    {
        // Unscaled time keeps the slide and the fade moving even when game time is paused or
        // scaled.
        mSlideInTimer += Time.unscaledDeltaTime;

        //slide in animation
        float height = Utils.ElasticEaseOut(kSlideStartHeight, -kSlideStartHeight, mSlideInTimer, 1.5f);
        mSlideAnchor.transform.localPosition = new Vector3(0.0f, height, 0.0f);

        //tint animation
        mTint.alpha += (kTintEndAlpha - mTint.alpha) * 7.0f * Time.unscaledDeltaTime;

        RotateToys();
    }
    //-----------------------------------------------------------------------------------------------------
    void RotateToys()
    {
        // This reads the left mouse button directly rather than a UI event, so a drag anywhere on
        // screen spins the toys.
        if (Input.GetMouseButton(0) == true)
        {
            // On the first held frame the previous position is seeded with the current one, so
            // that frame's displacement is zero.
            if (mPreviousMousePosition == new Vector3(-1.0f, -1.0f, 0.0f))
            {
                mPreviousMousePosition = Input.mousePosition;
            }

            Vector3 displacement = Input.mousePosition - mPreviousMousePosition;
            // Horizontal drag converts at 0.1 degrees per pixel. A 100-pixel drag to the right
            // turns each toy by -10 degrees about y.
            float xz = displacement.x * 0.1f;

            foreach (var toyGO in mToyShopToys)
            {
                toyGO.transform.localEulerAngles += new Vector3(0.0f, -xz, 0.0f);
            }

            //now check total rotation bonus
            mRotationBonusCoinAngles += xz;
            if (mRotationBonusCoinAngles >= 360.0f || mRotationBonusCoinAngles <= -360.0f)
            {
                // Resetting to 0 instead of subtracting 360 discards any excess past the threshold
                // in that frame.
                mRotationBonusCoinAngles = 0.0f;
                int toyIndex = UnityEngine.Random.Range(0, mToyShopToys.Count);
                // One coin effect spawns at the chosen toy's world position, and one gold is
                // credited immediately.
                ThrowCoins(1, mToyShopToys[toyIndex].transform.position);
                GiveGoldToPlayer(1);
            }

            mPreviousMousePosition = Input.mousePosition;
        }
        else
        {  
            mPreviousMousePosition = new Vector3(-1.0f, -1.0f, 0.0f);
        }
    }
    //-----------------------------------------------------------------------------------------------------
    void ThrowCoins(int numCoins, Vector3 position)
    {
        // The prefab is loaded on each call. Each copy is moved onto the UI layers and scale
        // before it is placed at the given world position.
        GameObject rewardCoinPrefab = Resources.Load("Prefabs/UI/RewardScreenCoin") as GameObject;
        for (int index = 0; index < numCoins; index++)
        {
            GameObject go = GameObject.Instantiate(rewardCoinPrefab) as GameObject;
            SetupItemInUI(go, 1.0f);
            go.transform.position = position;
        }
    }

    //-----------------------------------------------------------------------------------------------------
    void SetupItemInUI(GameObject go, float scale)
    {
        // Applies the UI object layer and the UI particle layer to the object and all its
        // children, then sets its scale, including particles.
        Utils.SetLayerRecurse(go, ObjectLayer.kNGUI);
        Utils.SetLayerParticlesRecurse(go, "NGUIParticles");
        Utils.SetScaleRecurseWithParticles(go, scale);
    }
    //-----------------------------------------------------------------------------------------------------    
    void OnMessageDialogueClosedCallback()
    {
        // Runs when the store error dialogue closes. It calls UIManager.CloseWindow and then
        // closes this window through Close.
        UIManager.GetInstance().CloseWindow();
        Close();
    }
    //-----------------------------------------------------------------------------------------------------    
    void OnPurchaseGoldCallback(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();

        // userData is the SKU string set in Start. The cast throws if a button's UserData is not a
        // string.
        string sku = (string)userData;

        if (DalnoviaControllerAPI.runningWithRealHardware() == true)
        {
            if (GameSingletons.GetInstance().GetIAPStore().IsInitialized() == true)
            {
                // Credit is granted only in purchaseSuccessCallback. A failure shows an error
                // dialogue and leaves this window open.
                GameSingletons.GetInstance().GetIAPStore().PurchaseProduct(sku, purchaseSuccessCallback, purchaseFailedCallback);
            }
            else
            {
                UIManager.GetInstance().ShowMessageDialogueWindow(
                    "Could not connect to store", 
                    "[FF0000]Please check internet connection\nOr try again later[-]", 
                    true, OnMessageDialogueClosedCallback);
            }
        }
        else
        {
            //Debug just give player some money or gems
            UIManager.GetInstance().ShowMessageDialogueWindow(
                "Debug bought gold/gems",
                "Thanks for buying gems",
                true, UIManager.GetInstance().CloseWindow);
            // Off real hardware, the SKU is credited at once without the store, and the dialogue's
            // close action only calls UIManager.CloseWindow.
            purchaseGoldOrGem(sku);
        }

        
    }
    //-----------------------------------------------------------------------------------------------------
    void purchaseSuccessCallback(OnePF.Purchase purchase)
    {
        string sku = purchase.Sku;

        Debug.Log("ogold pucrahse: " + purchase + " : " + sku + "\n");

        // Credits using the SKU that the store reports, not the button that was pressed.
        purchaseGoldOrGem(sku);

        //query inventory
        if (DalnoviaControllerAPI.runningWithRealHardware() == true)
        {
            // Re-queries the store inventory after crediting, with no callbacks, so nothing here
            // handles the result.
            GameSingletons.GetInstance().GetIAPStore().QueryInventory(null, null);
        }
    }
    //-----------------------------------------------------------------------------------------------------
    void purchaseGoldOrGem(string sku)
    {
        if (mGoldOrGems == false)
        {
            GiveGold(sku);
        }
        else
        {
            GiveGems(sku);
        }
    }
    //-----------------------------------------------------------------------------------------------------    
    void GiveGold(string sku)
    {
        // An unknown SKU leaves the amount at 0, and nothing is granted.
        int goldAmount = 0;
        if (sku == "sku_gold_pack_1")
        {
            goldAmount = kGoldPack01Value;
        }
        else if (sku == "sku_gold_pack_2")
        {
            goldAmount = kGoldPack02Value;
        }
        else if (sku == "sku_gold_pack_3")
        {
            goldAmount = kGoldPack03Value;
        }

        if (goldAmount > 0)
        {
            GiveGoldToPlayer(goldAmount);
        }
    }
    //-----------------------------------------------------------------------------------------------------
    void GiveGoldToPlayer(int goldCount)
    {
        // Shared by pack purchases and the one-coin rotation bonus. It reads the coin total, adds
        // to it, writes it back and marks the entitlement dirty.
        SoundBank.playSound2d(Vector3.zero, 143, 1.0f, false);
        int goldAmount = PlayerEntitlement.GetPlayerEntitlement().GetCoins();
        goldAmount += goldCount;
        PlayerEntitlement.GetPlayerEntitlement().SetCoins(goldAmount);

        PlayerEntitlement.GetPlayerEntitlement().SetDirty();

        // Coin text is updated through UIManager here, whereas Close updates it through the HUD
        // window.
        UIManager.GetInstance().SetCoinText(PlayerManager.GetInstance().GetLocalNetworkGUID(), goldAmount);
    }
    //-----------------------------------------------------------------------------------------------------
    void GiveGems(string sku)
    {
        int gemAmount = 0;
        if (sku == "sku_gem_pack_1")
        {
            gemAmount = kGemPack01Value;
        }
        else if (sku == "sku_gem_pack_2")
        {
            gemAmount = kGemPack02Value;
        }
        else if (sku == "sku_gem_pack_3")
        {
            gemAmount = kGemPack03Value;
        }

        if (gemAmount > 0)
        {
            // The same amount goes to each of three shard types, so sku_gem_pack_2 adds 400 to
            // each.
            PlayerEntitlement.GetPlayerEntitlement().AddGemShard(Pickup.eType.kGemMin, gemAmount);
            PlayerEntitlement.GetPlayerEntitlement().AddGemShard(Pickup.eType.kGemShardHealth, gemAmount);
            PlayerEntitlement.GetPlayerEntitlement().AddGemShard(Pickup.eType.kGemShardLoot, gemAmount);

            PlayerEntitlement.GetPlayerEntitlement().SetDirty();

            // Only the gem text is resynced. The coin display is not touched.
            UIManager.GetInstance().GetHUDWindow().SyncGemText();
        }
    }
    //-----------------------------------------------------------------------------------------------------
    void purchaseFailedCallback(int errorCode, string errorMessage)
    {
        // The error dialogue has no close callback, so this window stays open for another attempt.
        UIManager.GetInstance().ShowMessageDialogueWindow(
            "Error",
            "[FF0000]Could not make a purchase.\nPlease try again later\n[-]",
            true, null);
    }    
    //-----------------------------------------------------------------------------------------------------
    void OnPurchaseToyCallback(bool isDown, object userData)
    {
        // Ignores its arguments and opens the toy shop with UIManager.CloseWindow as that window's
        // close action. This window is not closed here.
        UIManager.GetInstance().ShowToyShopWindow(UIManager.GetInstance().CloseWindow);
    }

    /// <summary>
    /// The amount and price labels of one gold option row, found in Start and written in Open.
    /// </summary>
    class GoldOptionData
    {
        public UILabel goldAmountLabel;
        public UILabel priceLabel;
    }

    /// <summary>
    /// The three shard-count labels and the price label of one gem option row.
    /// </summary>
    class GemOptionData
    {
        public UILabel redAmountLabel;
        public UILabel greenAmountLabel;
        public UILabel yellowAmountLabel;
        public UILabel priceLabel;
    }

    /// <summary>
    /// The toy option's price label, set to kToyPackPriceString on every Open.
    /// </summary>
    class ToyOptionData
    {
        public UILabel priceLabel;
    }
}
