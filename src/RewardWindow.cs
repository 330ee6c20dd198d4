/*
 * Plays a reward-chest reveal inside a UI camera. Open spawns the chest under a 3D proxy and
 * restarts a six-state machine that Update runs each frame: spawning, tapping, opening, coin
 * release, item release and item display. Update counts mStateTimer down, and the timed states
 * leave when it reaches zero. Update itself leaves the tapping state once enough chest taps
 * arrive. Start must run before Open, since it caches the prefabs, proxies, labels and buttons
 * used later. The close button undoes the HUD changes, hides the window, returns control through
 * the close callback or the window manager and fires the completion event.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class RewardWindow : WindowBase
{
    /// <summary>
    /// Chest taps needed before Update moves the machine from tapping to opening; with 1, the first
    /// tap opens the chest.
    /// </summary>
    public const int kNumTapsToOpenChest = 1;

    /// <summary>
    /// Countdown between single coins thrown during item display; unlike mStateTimer, only
    /// stateItemDisplay lowers it, and Open does not reset it.
    /// </summary>
    float mTimer;
    string mEventOnComplete;
    int mNumberOfTaps;
    private SlotMachine.LootData mLootData;
    /// <summary>
    /// Item position taken from the vanity data; the item display state eases the item's local
    /// position toward it after reparenting.
    /// </summary>
    private Vector3 mLocalOffset;
    /// <summary>
    /// Item scale right after setup, before it is shrunk to a tenth; item release grows the item
    /// back toward this value.
    /// </summary>
    private Vector3 mLocalOriginalScale;

    /// <summary>
    /// Parent for the chest, glow and effects, and the default point coins are thrown from; the
    /// opening and coin states wobble it.
    /// </summary>
    private GameObject mItem3DProxy;
    /// <summary>
    /// Parent the item moves to for display; its SpinAndBob is switched on at that moment.
    /// </summary>
    private GameObject mItem3DProxy2;

    private GameObject mChest;
    private GameObject mChestItem;
    private GameObject mCloseButton;
    private GameObject mTapButton;

    private UILabel mSelectedToyName;
    private UILabel mSelectedItemName;
    private UILabel mSelectedItemDescription;
    private UIPanel mItemInfoPanel;
    private AudioSource mRewardChestSFX;
    GameObject mChestItemPrefab;

    /// <summary>
    /// State ids registered in Start; the sequence passes through them in ascending order.
    /// </summary>
    private const int kState_Spawning = 0;
    private const int kState_Tapping = 1;
    private const int kState_Opening = 2;
    private const int kState_CoinRelease = 3;
    private const int kState_ItemRelease = 4;
    private const int kState_DisplayItem = 5;
    /// <summary>
    /// Seconds left in the current timed state; a state sets it on its start frame, and Update
    /// lowers it before the handlers run.
    /// </summary>
    private float mStateTimer;
    /// <summary>
    /// Depth returned when Show raised the center anchor panel, passed back by Hide.
    /// </summary>
    private int mCenterAnchorPanelDepth;

    GameObject coinPrefab;
    GameObject chestPrefab;
    GameObject openingFXPrefab;
    GameObject itemFXPrefab;
    GameObject glowFXPrefab;
    GameObject mBackGlow;

    private StateMachine mStateMachine;


    // Use this for initialization
    public void Start()
    {
        mNumberOfTaps = 0;

        GameObject uiGO = Utils.GetCenterAnchorGO();
        mRootGO = Utils.findChildRecurse(uiGO, "RewardWindow");
        float zOffset = mRootGO.transform.localPosition.z;
        mRootGO.transform.localPosition = new Vector3(0.0f, 0.0f, zOffset);
        mRootGO.transform.localScale = Vector3.one;

        GameObject cameraGO = Utils.findChildRecurse(mRootGO, "Camera");

        // Handlers are registered before the first changeState so that the spawning state has a
        // handler to run.
        mStateMachine = new StateMachine();
        mStateMachine.registerStateHandler(kState_Spawning, new StateMachine.stateHandler(stateSpawning));
        mStateMachine.registerStateHandler(kState_Tapping, new StateMachine.stateHandler(stateTapping));
        mStateMachine.registerStateHandler(kState_Opening, new StateMachine.stateHandler(stateOpening));
        mStateMachine.registerStateHandler(kState_CoinRelease, new StateMachine.stateHandler(stateCoinRelease));        
        mStateMachine.registerStateHandler(kState_ItemRelease, new StateMachine.stateHandler(stateItemRelease));
        mStateMachine.registerStateHandler(kState_DisplayItem, new StateMachine.stateHandler(stateItemDisplay));

        mStateMachine.changeState(kState_Spawning);

        coinPrefab = Resources.Load("Prefabs/UI/RewardScreenCoin") as GameObject;
        chestPrefab = Resources.Load("Level/FireDungeon/Props/reward_chest") as GameObject;
        openingFXPrefab = Resources.Load("Prefabs/Effects/reward_chest_opening") as GameObject;
        itemFXPrefab = Resources.Load("Prefabs/Effects/reward_chest_item") as GameObject;
        glowFXPrefab = Resources.Load("Prefabs/Effects/reward_glow") as GameObject;

        GameObject itemGO;
        itemGO = Utils.findChildRecurse(cameraGO, "ItemDialogue");
        mItem3DProxy = Utils.findChildRecurse(cameraGO, "3DProxy");
        mItem3DProxy2 = Utils.findChildRecurse(cameraGO, "3DProxy2");

        itemGO = Utils.findChildRecurse(cameraGO, "ItemInfoCard");
        mSelectedToyName = Utils.findChildRecurse(itemGO, "ToyLabel").GetComponent<UILabel>();
        mSelectedItemName = Utils.findChildRecurse(itemGO, "NameLabel").GetComponent<UILabel>();
        mSelectedItemDescription = Utils.findChildRecurse(itemGO, "DescriptionLabel").GetComponent<UILabel>();
        mItemInfoPanel = itemGO.GetComponent<UIPanel>();
        mItemInfoPanel.gameObject.SetActive(false);

        mCloseButton = Utils.findChildRecurse(cameraGO, "CloseButton");
        ButtonScript buttonScript = mCloseButton.GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback(OnCloseButtonClickCallback);

        mTapButton = Utils.findChildRecurse(cameraGO, "ChestTapButton");
        buttonScript = mTapButton.GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback(OnChestButtonClickCallback);                

        cameraGO = Utils.findChildRecurse(mRootGO, "Camera");
        Camera cam = cameraGO.GetComponent<Camera>();
        cam.enabled = true;

        // Both buttons start hidden; tapping shows the chest button and item display shows the
        // close button.
        mCloseButton.gameObject.SetActive(false);
        mTapButton.gameObject.SetActive(false);

        Hide();
    }

    public override bool DisableGameInput()
    {
        return true;
    }

    /// <summary>
    /// Passes straight on to tapping; the start-frame block does nothing.
    /// </summary>
    void stateSpawning(bool bStartFrame)
    {

        if (bStartFrame)
        {
        }

        mStateMachine.changeState(kState_Tapping);

    }

    void stateTapping(bool bStartFrame)
    {
        // On entry it starts the chest sound, kept so closing can stop it, shows the tap button,
        // and places a glow behind the chest, pushed 70 units along z before setup.
        if (bStartFrame)
        {
            mRewardChestSFX = SoundBank.playSound2d(Vector3.zero, 235, 1.0f, false);
            mTapButton.gameObject.SetActive(true);

            mBackGlow = Object.Instantiate(glowFXPrefab) as GameObject;
            mBackGlow.transform.localPosition += new Vector3(0.0f, 0.0f, 70.0f);
            this.SetupItemInUI(mBackGlow, 1.0f, false);
            Attach3D(mBackGlow);
        }

        // Runs every frame while waiting for taps, keeping the chest's animations stopped until
        // opening plays them.
        Utils.StopAnimationRecurse(mChest);
    }

    /// <summary>
    /// Entry stops the chest's bobbing, wobbles the proxy about z (amount 5, speed 20), removes the
    /// glow and tap button, starts the opening effect for 4 seconds and plays the chest animation;
    /// two seconds later the machine moves on to coin release.
    /// </summary>
    void stateOpening(bool bStartFrame)
    {
        if (bStartFrame)
        {
            SoundBank.playSound2d(Vector3.zero, 302, 1.0f, false);

            mChest.GetComponent<RewardChestTap>().StopBob();            

            Wobble wobble = mItem3DProxy.AddComponent<Wobble>();
            wobble.AmountPerAxis = new Vector3(0, 0, 5.0f);
            wobble.Speed = 20.0f;

            Object.Destroy(mBackGlow);
            mTapButton.gameObject.SetActive(false);

            mStateTimer = 2.0f;

            GameObject fx = Utils.spawnOneShotPrefab(openingFXPrefab, Vector3.zero, 4.0f);
            this.SetupItemInUI(fx, 1, false);
            Utils.SetLayerRecurse(fx, ObjectLayer.kNGUI);
            Attach3D(fx);

            // Reuses fx to hold the chest's animated child, the same child Open stopped.
            fx = Utils.findChildRecurse(mChest.gameObject, "reward_chest");
            Utils.PlayAnimationRecurse(fx);
        }

        if (mStateTimer <= 0.0f)
        {
            mStateMachine.changeState(kState_CoinRelease);
        }

    }

    /// <summary>
    /// Throws 15 coins from the proxy, slows the wobble from 20 to 6 and waits one second.
    /// </summary>
    void stateCoinRelease(bool bStartFrame)
    {
        if (bStartFrame)
        {
            ThrowCoins(15);

            mItem3DProxy.GetComponent<Wobble>().Speed = 6.0f;
            mStateTimer = 1.0f;
        }

        if (mStateTimer <= 0.0f)
        {
            mStateMachine.changeState(kState_ItemRelease);
        }
    }

   

    void stateItemRelease(bool bStartFrame)
    {
        if (bStartFrame)
        {
            SoundBank.playSound2d(Vector3.zero, 213, 1, false);            
            SoundBank.playSound2d(Vector3.zero, 305, 1, false);

            // The wobble is removed and the z angle zeroed, so the item appears upright rather
            // than at whatever tilt the wobble left.
            Object.Destroy(mItem3DProxy.GetComponent<Wobble>());
            Vector3 angles = mItem3DProxy.transform.localEulerAngles;
            angles.z = 0.0f;
            mItem3DProxy.transform.localEulerAngles = angles;

            
            GameObject fx = Utils.spawnOneShotPrefab(itemFXPrefab, Vector3.zero, 4.0f);
            Attach3D(fx);
            Utils.SetLayerRecurse(fx, ObjectLayer.kNGUI);

            mChestItem = Instantiate(mChestItemPrefab) as GameObject;
		    // Swap out the Material.
		    VanityInfo vanityInfo = VanityInfo.GetVanityInfoByID(mLootData.lootID);
            
		    if (!VanityInfo.IsNotRealVanity(mLootData.lootID))
		    {
			    // Both vanity lists are read with the same index, so mMaterialToReplace must hold
			    // at least as many entries as mMaterialReplaceWith; only the last path segment
			    // names the material to swap, e.g. "A/B/C" gives "C".
			    for (int i = 0; i < vanityInfo.mMaterialReplaceWith.Count; i++)
			    {
				    Material mat = Resources.Load(vanityInfo.mMaterialReplaceWith[i]) as Material;
				    string[] splitLine = vanityInfo.mMaterialToReplace[i].Split('/');
				    string matName = splitLine[splitLine.Length - 1];
				    Utils.swapMaterial(mChestItem, matName, mat);
			    }
		    }

            // vanityInfo is read here for every loot id, including ids that IsNotRealVanity
            // accepts, so the lookup must find an entry for those as well.
            mLocalOffset = vanityInfo.mRewardOffset;
            mChestItem.transform.localPosition = mLocalOffset;
            this.SetupItemInUI(mChestItem, vanityInfo.mRewardScale, false);
            Attach3D(mChestItem);
            mChestItem.transform.localEulerAngles = vanityInfo.mRewardRotation;
            
            // Scale is read after SetupItemInUI and Attach3D so that the growth below targets the
            // final scale; the item then starts at a tenth of it.
            mLocalOriginalScale = mChestItem.transform.localScale;
            mChestItem.transform.localScale *= 0.1f;

            // Non-real rewards get 20 extra coins from the proxy at the moment the item appears.
            if (VanityInfo.IsNotRealVanity(mLootData.lootID))
            {
                ThrowCoins(20);
            }

            // The chest is removed once the item replaces it; this state lasts 1.66 seconds.
            Object.Destroy(mChest);
            
            mStateTimer = 1.66f;
        }

        // Each frame closes 5 × deltaTime of the gap to full scale. At 60 frames per second that
        // is about 8.3% per frame, so starting from 0.1, the scale passes 0.9 of full in roughly
        // 0.4 seconds.
        mChestItem.transform.localScale += (mLocalOriginalScale - mChestItem.transform.localScale) * 5.0f * Time.deltaTime;

        if (mStateTimer <= 0.0f)
        {            
            mStateMachine.changeState(kState_DisplayItem);
        }
    }

    void stateItemDisplay(bool bStartFrame)
    {
        if (bStartFrame)
        {            
            // Setting transform.parent keeps the item's world position, so its local position
            // under the second proxy starts wherever that leaves it, and the easing below slides
            // it to mLocalOffset.
            mChestItem.transform.parent = mItem3DProxy2.transform;
            mItem3DProxy2.GetComponent<SpinAndBob>().enabled = true;

            mCloseButton.gameObject.SetActive(true);
            UpdateItemInfo(mLootData);
            mItemInfoPanel.gameObject.SetActive(true);
            // The panel starts transparent and fades in below.
            mItemInfoPanel.alpha = 0.0f;
        }

        float koeff = 8.0f;
        // Same easing as the growth, at 8 per second; e.g. an alpha of 0 rises to about 0.13 on
        // the first frame at 60 fps.
        mChestItem.transform.localPosition += (Vector3.zero + mLocalOffset - mChestItem.transform.localPosition) * koeff * Time.deltaTime;
        mItemInfoPanel.alpha += (1.0f - mItemInfoPanel.alpha) * koeff * Time.deltaTime;

        // Non-real rewards keep dropping one coin from the second proxy every 0.75 seconds for as
        // long as this state lasts; a coin falls whenever mTimer is at or below zero.
        if (mTimer <= 0.0f && VanityInfo.IsNotRealVanity(mLootData.lootID))
        {            
            ThrowCoins(1, mItem3DProxy2.transform.position);           
            mTimer = 0.75f;
        }

        mTimer -= Time.deltaTime;
    }

    /// <summary>
    /// The default spawn point is the first proxy.
    /// </summary>
    void ThrowCoins(int numCoins)
    {
        ThrowCoins(numCoins, mItem3DProxy.transform.position);
    }

    /// <summary>
    /// Each coin gets the UI layer setup at scale 1 and is then placed at the given world position.
    /// </summary>
    void ThrowCoins(int numCoins, Vector3 position)
    {
        for (int i = 0; i < numCoins; i++)
        {
            GameObject go = Instantiate(coinPrefab) as GameObject;
            this.SetupItemInUI(go, 1.0f, false);
            go.transform.position = position;
        }
    }

    /// <summary>
    /// Puts a spawned object on the UI layers at the given scale. The spin branch adds a SpinAndBob
    /// that only spins, at 50, turning around its local axis for non-real rewards, and removes any
    /// Pickup component.
    /// </summary>
    void SetupItemInUI(GameObject go, float scale, bool spin)
    {
        Utils.SetLayerRecurse(go, ObjectLayer.kNGUI);
        Utils.SetLayerParticlesRecurse(go, "NGUIParticles");
        Utils.SetScaleRecurseWithParticles(go, scale);

        if (spin)
        {
            SpinAndBob sab = go.AddComponent<SpinAndBob>();
            sab.SpinSpeed = 50;
            sab.BobSpeed = 0;
            sab.BobAmplitude = 0;
            if (VanityInfo.IsNotRealVanity(this.mLootData.lootID))
            {
                sab.RotateAroundLocalAxis = true;
            }
            Object.Destroy(go.GetComponent<Pickup>());
        }        
    }

    public override void Show()
    {
        base.Show();
        // Raises the center anchor panel to depth 1 while the window is shown and keeps the depth
        // SetPanelDepth returns, so Hide can put it back.
        mCenterAnchorPanelDepth = Utils.SetPanelDepth(Utils.GetCenterAnchorPanel(), 1);
    }

    public override void Hide()
    {
        base.Hide();
        Utils.SetPanelDepth(Utils.GetCenterAnchorPanel(), mCenterAnchorPanelDepth);
    }    

    /// <summary>
    /// Loads the item prefab now but instantiates it only during item release. The chest is turned
    /// 180 degrees about y, tilted 20 degrees about x and scaled up 25 times. Its animation is
    /// stopped so it stays closed until the opening state plays it.
    /// </summary>
    public void Open(string[] text, UIManager.OnWindowClose closeCallback, string[] eventsOnTextEnd, string eventOnComplete, string itemPrefabPath, SlotMachine.LootData lootData)
    {
        mLootData = lootData;
        mCloseCallback = closeCallback;
        mRootGO.SetActive(true);        
        mEventOnComplete = eventOnComplete;
        // This push is matched by the pop in the close callback.
        UIManager.GetInstance().GetHUDWindow().PushCurrentState("RewardWindow");
        UIManager.GetInstance().GetHUDWindow().GreyOutHUD(true);

        mChestItemPrefab = Resources.Load(itemPrefabPath) as GameObject;

        mChest = Object.Instantiate(chestPrefab) as GameObject;
        Transform t = mChest.transform;
        t.localEulerAngles += new Vector3(20.0f, 180.0f, 0.0f);
        t.localScale *= 25.0f;
        GameObject anim = Utils.findChildRecurse(mChest, "reward_chest");
        Utils.StopAnimationRecurse(anim);

        SetupItemInUI(mChest, 1.0f, false);

        mChest.AddComponent<RewardChestTap>();
        Attach3D(mChest);

        // Restart the sequence and clear whatever an earlier opening left behind.
        mNumberOfTaps = 0;
        if (mChestItem != null)
        {
            Object.Destroy(mChestItem);
        }
        mCloseButton.gameObject.SetActive(false);
        mItemInfoPanel.gameObject.SetActive(false);
        mStateMachine.changeState(kState_Spawning);
    }

    /// <summary>
    /// Setting parent would keep the world position, so re-applying the saved local position puts
    /// the object at the same offset from the proxy instead. The chest alone is then placed 50
    /// units below the proxy centre and shrunk to 0.007 of its local scale.
    /// </summary>
    void Attach3D(GameObject go)
    {
        if (go != null)
        {
            Vector3 localPos = go.transform.localPosition;
            go.transform.parent = mItem3DProxy.transform;
            go.transform.localPosition = localPos;

            if (go == mChest)
            {
                mChest.transform.localPosition = new Vector3(0.0f, -50.0f, 0.0f);
                mChest.transform.localScale *= 0.007f;
            }
        }
    }

    /// <summary>
    /// Ignored while the window is hidden. Each tap counts toward kNumTapsToOpenChest and plays the
    /// chest's tap reaction; Update, not this callback, changes the state.
    /// </summary>
    void OnChestButtonClickCallback(bool isDown, object userData)
    {    
        if (this.IsHidden())
        {
            return;
        }

        UIManager.GetInstance().PlayGenericButtonClick();

        mNumberOfTaps++;

        mChest.GetComponent<RewardChestTap>().TapChest();
    }

    //**********
    //* Close button callback.
    private void OnCloseButtonClickCallback(bool isDown, object userData)
    {
        // Stops the sound started in tapping, reverses the HUD grey-out and state push from Open,
        // turns game input back on and hides the window. The close callback runs once and is
        // cleared; without one, the window manager closes the window. The completion event fires
        // last in both cases. The revealed item stays until the next Open removes it.
        UIManager.GetInstance().PlayGenericButtonClick();

        if (mRewardChestSFX != null)
        {
            mRewardChestSFX.Stop();
        }

        UIManager.GetInstance().GetHUDWindow().GreyOutHUD(false);
        UIManager.GetInstance().GetHUDWindow().PopCurrentState("RewardWindow");

        GameManager.GetInstance().EnableInput(true);
        Hide();

        // Invoke the callback.
        if (mCloseCallback != null)
        {
            mCloseCallback();
            mCloseCallback = null;
        }
        else
        {
            UIManager.GetInstance().CloseWindow();
        }

        EventManager.GetInstance().TriggerEvent(mEventOnComplete, null);
    }

    /// <summary>
    /// Non-real rewards show no toy name, and {value_x_count} in the description becomes value
    /// times count, e.g. value 10 and count 3 give 30. Other ids must have vanity data, which the
    /// assert checks, and they show the owning character's name with 's.
    /// </summary>
    public void UpdateItemInfo(SlotMachine.LootData lootData)
    {        
        string selectedId = lootData.lootID;
        int count = lootData.count;
        VanityInfo vanityInfo = VanityInfo.GetVanityInfoByID(selectedId);

        if (VanityInfo.IsNotRealVanity(selectedId))
        {            
            mSelectedToyName.text = string.Empty;
            mSelectedItemName.text = vanityInfo.mName;
            mSelectedItemDescription.text = vanityInfo.mDescription;
            mSelectedItemDescription.text = mSelectedItemDescription.text.Replace("{value_x_count}", (vanityInfo.mValue * count).ToString());
            return;
        }

        Utils.Assert(vanityInfo != null, "No vanity info found for vanity id: " + selectedId);

        mSelectedToyName.text = CharacterData.GetCharacterData(vanityInfo.mToyType).mName + "\'s";
        mSelectedItemName.text = vanityInfo.mName;
        mSelectedItemDescription.text = vanityInfo.mDescription;
    }

    public void Update()
    {
        // The timer is lowered before the handlers run, so a timer set on a start frame begins
        // falling on the next Update; the tap check runs after the handlers.
        mStateTimer -= Time.deltaTime;
        mStateMachine.runStates();

        if (mStateMachine.currentState() == kState_Tapping && mNumberOfTaps >= kNumTapsToOpenChest) 
        {
            mStateMachine.changeState(kState_Opening);
        }
    }
}
