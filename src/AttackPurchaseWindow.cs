/*
 * Runs the window where a player buys a toy's extra attacks with coins. Start caches the labels of
 * three attack slots and of a confirmation dialogue, saves their placeholder templates and hides
 * the window; Open pauses the game, hides the HUD and fills everything through SyncData. A slot's
 * Buy button checks prerequisites and coins, then opens the confirmation dialogue or hides the
 * window for a gold purchase or store error whose close reshows it. Confirming spends coins,
 * grants the attack and resyncs; closing undoes the pause and HUD state and runs the close
 * callback.
 */
using UnityEngine;

public class AttackPurchaseWindow : WindowBase
{
    private ToyManager.eToy mToy ;

    private UILabel mToyNameLabel ;
    private UILabel mPlayerCoinLabel ;
    private UILabel mFreeTitleLabel ;
    private string mFreeInfoTitleOriginalText ;
    private string mReachLevelTextOriginalText ;

    class AttackData
    {
        public UISprite   attackSprite ;
        
        public GameObject notOwnedRootGO ;
        public UILabel    notOwnedAttackNameLabel ;
        public UILabel    reachLevelLabel ;
        public UILabel    reachLevelTextLabel ;
        public GameObject coin3DRootGO ;
        public UILabel    goldPriceLabel ;
        public ButtonScript buyButtonScript ;
        
        public GameObject ownedRootGO ;
        public UILabel    ownedAttackNameLabel ;
    }
    /// <summary>
    /// Slot i shows special attack i+1, since entry 0 of the toy's special attacks is the base
    /// attack and gets no slot.
    /// </summary>
    private AttackData[] mAttackDatas = new AttackData[3] ;

    class AttackPurchaseDialogueData
    {
        public GameObject mRootGO ;
        public UILabel mMessageLabel ;
        public UILabel mPriceTextLabel;
        public ButtonScript mBuyButtonScript;
    }
    private AttackPurchaseDialogueData mAttackPurchaseDialogueData = new AttackPurchaseDialogueData();

    public override bool DisableGameInput()
    {
        return true;
    }

    public void Start()
    {
        // This local hides the inherited gameObject property and is reused for whichever child was
        // looked up last.
        GameObject gameObject;

        GameObject baseGameObject = Utils.GetCenterAnchorGO();
        mRootGO = Utils.findChildRecurse(baseGameObject, "AttackPurchaseWindow");
        mRootGO.transform.localPosition = Vector3.zero;

        ButtonScript buttonScript;

        gameObject = Utils.findChildRecurse(mRootGO, "AttackWindow" );
        mToyNameLabel = Utils.findChildRecurse(gameObject, "ToyNameLabel").GetComponent<UILabel>() ;
        mPlayerCoinLabel = Utils.findChildRecurse(gameObject, "CoinText").GetComponent<UILabel>() ;
        buttonScript = Utils.findChildRecurse(gameObject, "CloseButton").GetComponent<ButtonScript>() ;
        buttonScript.MouseUpCallback = OnCloseCallback ;

        GameObject attacksGameObject = Utils.findChildRecurse(gameObject, "Attacks") ;
        for(int i=0;i<mAttackDatas.Length;++i)
        {
            // Children must be named Attack0 to Attack2 to match the three slots.
            GameObject attackRootGO = Utils.findChildRecurse(attacksGameObject, "Attack"+i ) ;
            
            AttackData attackData = new AttackData() ;

            attackData.attackSprite = Utils.findChildRecurse(attackRootGO, "AttackIcon").GetComponent<UISprite>();

            GameObject notOwnedRootGO  = Utils.findChildRecurse(attackRootGO, "NotOwned") ;
            attackData.notOwnedRootGO = notOwnedRootGO ;
            attackData.notOwnedAttackNameLabel  = Utils.findChildRecurse(notOwnedRootGO, "AttackNameLabel").GetComponent<UILabel>() ;
            attackData.reachLevelLabel          = Utils.findChildRecurse(notOwnedRootGO, "ReachLevel"    ).GetComponent<UILabel>() ;
            attackData.reachLevelTextLabel      = Utils.findChildRecurse(notOwnedRootGO, "ReachLevelText").GetComponent<UILabel>() ;
            buttonScript = Utils.findChildRecurse(notOwnedRootGO, "BuyButton").GetComponent<ButtonScript>() ;
            buttonScript.MouseUpCallback = OnBuyClickCallback ;
            attackData.buyButtonScript     = buttonScript ;
            attackData.goldPriceLabel      = Utils.findChildRecurse(notOwnedRootGO, "GoldPriceLabel").GetComponent<UILabel>() ;
            attackData.coin3DRootGO        = Utils.findChildRecurse(notOwnedRootGO, "Coin3D") ;

            GameObject ownedRootGO = Utils.findChildRecurse(attackRootGO, "Owned");
            attackData.ownedRootGO         = ownedRootGO ;
            attackData.ownedAttackNameLabel     = Utils.findChildRecurse(ownedRootGO, "AttackNameLabel").GetComponent<UILabel>() ;

            // Each pass overwrites this, so the template kept is the last slot's text and SyncData
            // fills every slot from it; the raw text is saved because the labels get overwritten
            // with filled-in text.
            mReachLevelTextOriginalText =attackData.reachLevelTextLabel.text ;

            mAttackDatas[i] = attackData ;
        }

        // Looked up under the AttackWindow child, which gameObject still holds here.
        GameObject freeGameObject = Utils.findChildRecurse(gameObject, "FreeSide");
        mFreeTitleLabel = Utils.findChildRecurse(freeGameObject, "FreeTitleLabel").GetComponent<UILabel>() ;
        // Kept so each Open can substitute a new toy name into the untouched template.
        mFreeInfoTitleOriginalText = mFreeTitleLabel.text ;

        gameObject = Utils.findChildRecurse(mRootGO, "AttackPurchaseDialogue") ;
        mAttackPurchaseDialogueData.mRootGO = gameObject ;
        mAttackPurchaseDialogueData.mPriceTextLabel = Utils.findChildRecurse(gameObject, "PriceText").GetComponent<UILabel>() ;
        mAttackPurchaseDialogueData.mMessageLabel = Utils.findChildRecurse(gameObject, "MessageLabel").GetComponent<UILabel>() ;
        buttonScript = Utils.findChildRecurse(gameObject, "BuyButton").GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = OnAttackBuyButtonClickCallback;
        mAttackPurchaseDialogueData.mBuyButtonScript = buttonScript ;
        buttonScript = Utils.findChildRecurse(gameObject, "CancelButton").GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = OnAttackBuyCancelButtonClickCallback;

        // Stays hidden until Open.
        Hide();
    }

    public void Open(ToyManager.eToy toy, AttackInfo ai2, UIManager.OnWindowClose closeCallback)
    {
        mToy = toy ;
        mCloseCallback = closeCallback;

        // PushCurrentState here is paired with PopCurrentState in OnCloseCallback, as is the pause
        // below.
        UIManager.GetInstance().GetHUDWindow().PushCurrentState("AttackPurchaseWindow");
        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
        // Each visit starts with the confirmation dialogue closed, whatever state it was left in.
        mAttackPurchaseDialogueData.mRootGO.SetActive(false);
        GameManager.GetInstance().PauseGame(true);

        SyncData();

        CharacterData cd = CharacterData.GetCharacterData(toy);
        mToyNameLabel.text = cd.mName;
        string strInfoTitle = mFreeInfoTitleOriginalText.Replace("{toy_name}",cd.mName);
        mFreeTitleLabel.text = strInfoTitle ;
        Show();
    }

    void SyncData()
    {
        SyncCoins();

        CharacterData cd = CharacterData.GetCharacterData(mToy);

        // Precondition: the toy has at most four special attacks, since entry index goes to slot
        // index-1 of three; slots past the last attack keep whatever they showed before.
        for(int index=0;index<cd.mSpecialAttackInfos.Count;++index)
        {
            if(index==0) continue; // skip the base attack

            AttackInfo ai = cd.mSpecialAttackInfos[index] ;

            AttackData attackData = mAttackDatas[index-1] ;

            int grantedLevel = CharacterData.GetRequiredLevelForAttackGrant(mToy,ai.mID) ;
            attackData.attackSprite.spriteName     = ai.mIcon;
            attackData.notOwnedAttackNameLabel.text     = ai.mName ;
            attackData.ownedAttackNameLabel.text        = ai.mName ;
            attackData.reachLevelLabel.text        = grantedLevel.ToString();
            // With a template such as "Reach level {attack_granted_level} as {toy_name}", grant
            // level 5 gives "Reach level 5 as" followed by the toy name.
            string reachLevelText = mReachLevelTextOriginalText.Replace("{attack_granted_level}",grantedLevel.ToString());
            reachLevelText = reachLevelText.Replace("{toy_name}",cd.mName);

            attackData.reachLevelTextLabel.text   = reachLevelText ;

            PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase() ;
            // Without a local player base, the owned and not-owned groups keep their previous
            // visibility.
            if (pb!=null)
            {
                bool bAttackOwned = pb.IsAttackOwned(ai.mID);
                if(bAttackOwned)
                {
                    attackData.ownedRootGO.SetActive(true);
                    attackData.notOwnedRootGO.SetActive(false);
                }
                else
                {
                    attackData.ownedRootGO.SetActive(false);
                    attackData.notOwnedRootGO.SetActive(true);
                    int price = CharacterData.GetAttackPrice(mToy,ai.mID);
                    attackData.goldPriceLabel.text   = string.Format("{0:N0}",price);
                    // The AttackInfo travels on the buy button so OnBuyClickCallback knows which
                    // attack was picked.
                    attackData.buyButtonScript.UserData = ai ;
                }
            }
        }
    }
    
    private void OnCloseCallback(bool isDown, object userData)
    {
        // Closing restores kAutoSave mode whichever path follows.
        ToyManager.GetInstance().SetAutoSaveMode(ToyManager.eAutoSaveMode.kAutoSave);
        UIManager.GetInstance().PlayGenericButtonClick();
        UIManager.GetInstance().GetHUDWindow().PopCurrentState("AttackPurchaseWindow");
        Hide();

        // The callback given to Open runs once and is cleared, so a later close with no new Open
        // falls back to CloseWindow.
        if(mCloseCallback!=null)
        {
            mCloseCallback() ;
            mCloseCallback = null;
        }
        else
        {
            UIManager.GetInstance().CloseWindow();
        }
        GameManager.GetInstance().PauseGame(false);
    }

    private void OnBuyClickCallback(bool isDown, object userData)
    {
        AttackInfo ai = (AttackInfo)userData;

        PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase() ;
        
        // Attacks with mSaveID 0 or 1 skip the prerequisite check; from 2 up,
        // hasPrerequisitesForAttack must pass.
        if( (ai.mSaveID > 1) && (!pb.hasPrerequisitesForAttack(ai)))
        {
            string strErrorMessage = "You must obtain all available lower level attacks before obtaining this attack.";
            UIManager.GetInstance().ShowMessageDialogueWindow("Could not buy yet", strErrorMessage, true, null);
        }
        else
        {
            int cost = CharacterData.GetAttackPrice(mToy, ai.mID) ;
        
            int numCoins = PlayerManager.GetInstance().GetLocalPlayerBase().GetNumCoins();
            // Equal coins are enough: 500 coins buy a 500-coin attack, while 499 take the other
            // branch.
            if(numCoins>=cost)
            {
                ShowAttackPurchaseDialogueData(ai);
            }
            else
            {
                // The window hides itself; the gold or store window's close callback reshows it.
                Hide();

                // On real hardware with an uninitialised IAP store, a connection error replaces
                // the gold offer.
                if(DalnoviaControllerAPI.runningWithRealHardware() && !GameSingletons.GetInstance().GetIAPStore().IsInitialized())
                {
                    UIManager.GetInstance().ShowMessageDialogueWindow("Could not connect to store", "[FF0000]Please check internet connection\nOr try again later[-]", true, OnMessageDialogueNotEnoughGoldClickCallback);
                }
                else
                {
                    string gold_message = "Sorry, you don't have enough gold to unlock {note_color}{attack_name}{end_color}.";
                    gold_message = gold_message.Replace("{attack_name}",ai.mName);
                    // {attack_name} is filled before the remaining color placeholders go to
                    // GlobalData.ReplaceColor.
                    gold_message = GlobalData.ReplaceColor(gold_message);
        
                    UIManager.GetInstance().ShowGoldPurchaseWindow(false, gold_message, OnMessageDialogueNotEnoughGoldClickCallback);
                }
            }
        }
    }

    /// <summary>
    /// The price is recomputed rather than read from the slot label, and the AttackInfo is handed
    /// to the dialogue's Buy button for the confirm step.
    /// </summary>
    void ShowAttackPurchaseDialogueData(AttackInfo ai)
    {
        mAttackPurchaseDialogueData.mRootGO.SetActive(true);
        
        string messageText = "{default_color}Buy "+ai.mName+" for{end_color}"; 
        mAttackPurchaseDialogueData.mMessageLabel.text = GlobalData.ReplaceColor(messageText);

        int cost = CharacterData.GetAttackPrice(mToy, ai.mID) ;
        mAttackPurchaseDialogueData.mPriceTextLabel.text   = string.Format("{0:N0}",cost);

        mAttackPurchaseDialogueData.mBuyButtonScript.UserData = ai ;

        // Every slot's Coin3D is hidden while the dialogue is open and shown again by
        // CloseAttackPurchaseDialogueData.
        foreach(AttackData ad in mAttackDatas)
        {
            ad.coin3DRootGO.SetActive(false);
        }
    }

    void CloseAttackPurchaseDialogueData()
    {
        mAttackPurchaseDialogueData.mRootGO.SetActive(false);

        foreach(AttackData ad in mAttackDatas)
        {
            ad.coin3DRootGO.SetActive(true);
        }
    }

    void SyncCoins()
    {
        int numCoins = PlayerManager.GetInstance().GetLocalPlayerBase().GetNumCoins();
        mPlayerCoinLabel.text = string.Format("{0:N0}",numCoins);
    }

    private void OnMessageDialogueNotEnoughGoldClickCallback()
    {
        // Closes the gold or message window, refreshes the coin label so it matches the current
        // count, then reshows this window.
        UIManager.GetInstance().CloseWindow();
        SyncCoins();
        Show();
    }

    private void OnAttackBuyButtonClickCallback(bool isDown, object userData)
    {
        AttackInfo ai = (AttackInfo)userData;

        int cost = CharacterData.GetAttackPrice(mToy, ai.mID) ;

        PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase() ;
        if ( pb != null )
        {
            int numCoins = PlayerManager.GetInstance().GetLocalPlayerBase().GetNumCoins();
            // Coins are checked again at confirm, so nothing is spent when the count has fallen
            // below the price.
            if(numCoins>=cost)
            {
                // Coins are removed before the attack is granted and passed to
                // AddToAvailableAttackSlot; SyncData then flips the slot to owned and refreshes
                // the coin label through SyncCoins.
                pb.RemoveCoins(cost);

                pb.EntitleAttack(ai.mID) ;

                pb.AddToAvailableAttackSlot(ai.mID);

                SoundBank.playSound2d(Vector3.zero,212, 0.9F, false);
                SyncData();
            }
        }        

        // The dialogue closes whether or not the purchase went through.
        CloseAttackPurchaseDialogueData();        
    }

    private void OnAttackBuyCancelButtonClickCallback(bool isDown, object userData)
    {
        CloseAttackPurchaseDialogueData();        
    }
}
