/*
 * Runs a character-select carousel of toy statues and the steps that follow picking one. Start
 * instantiates six statues under ToyRoot, wires the select-screen buttons and shows the first
 * statue. Prev and next wrap the selected index, and UpdateCurrentToyData shows only that statue,
 * with Play or Preview plus a purchase button chosen by ownership. Confirming spawns a bouncing
 * clone and hides the UI; once the 1.5 second delay runs out, Update places the toy or starts an
 * intro sequence. That intro's completion plays a movie and sets a flag, and the next Update then
 * reopens the shop and the selection UI. Purchase and restore go through the IAP store and grant
 * entitlements.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaceToyScreenManager
{
    /// <summary>
    /// Parent of the statues shown in the carousel; each statue is parented here once in Start and
    /// afterwards only shown or hidden.
    /// </summary>
    private GameObject mToyRoot;
    private GameObject mAvatarRoot;
    /// <summary>
    /// Text of the confirm button, switched between Play and Preview; its parent carries the Wobble
    /// component toggled with it.
    /// </summary>
    private UILabel mPlayButtonLabel;
    private GameObject mCharacterSelectRoot;
    private UILabel mToyNameLabel;

    // Toy selection
    private class ToyButtonData 
    {
        public GameObject mToyGO;
        /// <summary>
        /// Toy identity used for ownership checks, placement, the intro choice and the displayed
        /// name.
        /// </summary>
        public ToyManager.eToy mToyType;
        /// <summary>
        /// Store SKU, matched against purchase.Sku in purchaseSuccessCallback to find which toy was
        /// bought.
        /// </summary>
        public string mSKU;
    };
    /// <summary>
    /// Order of insertion in Start is the cycling order of prev/next, with Rama at index 0.
    /// </summary>
    private List<ToyButtonData> mCharacterList;
    /// <summary>
    /// Kept within 0..Count-1 by the wrap-around in the prev and next handlers.
    /// </summary>
    private int mCurrentSelectedCharacter = 0;
    private GameObject mIntroToySeqRoot;

    /// <summary>
    /// Seconds left before placement; set to 1.5 on confirm and decremented every Update, so it
    /// keeps going negative while idle.
    /// </summary>
    private float mIntroDelay = 0;
    /// <summary>
    /// True while selection is hidden; it stops the carousel spin, hides every statue and routes
    /// Update into the placement branch.
    /// </summary>
    private bool mCharacterPicked = false;
    /// <summary>
    /// Bouncing clone spawned on confirm; non-null means placement is still pending, and it is
    /// destroyed once placement runs.
    /// </summary>
    private GameObject mFallingStatue = null;
    /// <summary>
    /// Intro sequence spawned for a toy that is not Rama and not owned; destroyed by the post-video
    /// cleanup.
    /// </summary>
    private GameObject mStatueIntroSeq = null;
    private GameObject mPlaceToyGO = null;
    private GameObject mCharacterPurchaseButtonGO = null;
    private Camera mIntroToySeqCamera = null;
    /// <summary>
    /// Set by the intro completion callback so the cleanup runs on the following Update.
    /// </summary>
    private bool mCleanupPostVideoDelay = false;
    
    /// <summary>
    /// Must run before Update or any button callback, since they index mCharacterList and use the
    /// objects found here; each lookup chains GetComponent, so a missing child fails here.
    /// </summary>
    public void Start( GameObject introToySeqRootGO ) 
    {
        mIntroToySeqRoot = introToySeqRootGO;
        mToyRoot = Utils.findChildRecurse( mIntroToySeqRoot, "ToyRoot");        
        GameObject topLeft = Utils.findChildRecurse( Utils.GetTopLeftAnchorGO(), "HUDWindow");
        GameObject topRight = Utils.findChildRecurse( Utils.GetTopRightAnchorGO(), "HUDWindow");
        GameObject placeToy = Utils.findChildRecurse( Utils.GetCenterAnchorGO(), "HUDWindow");

        mCharacterSelectRoot = Utils.findChildRecurse( placeToy, "CharacterSelectRoot" );
        mIntroToySeqCamera = Utils.findChildRecurse( mIntroToySeqRoot, "IntroSeqCamera" ).GetComponent<Camera>();

        // character Confirm button
        GameObject characterConfirmButtonGO = Utils.findChildRecurse( mCharacterSelectRoot, "CharacterConfirmButton" );
        characterConfirmButtonGO.GetComponent<ButtonScript>().MouseUpCallback = new ButtonScript.OnClickCallback( OnCharacterConfirmCallback );
        mPlayButtonLabel = Utils.findChildRecurse( characterConfirmButtonGO, "Label" ).GetComponent<UILabel>();

		// character purchase button
        characterConfirmButtonGO = Utils.findChildRecurse( mCharacterSelectRoot, "CharacterPurchaseButton" );
        characterConfirmButtonGO.GetComponent<ButtonScript>().MouseUpCallback = new ButtonScript.OnClickCallback( OnCharacterPurchaseCallback );
		mCharacterPurchaseButtonGO = characterConfirmButtonGO;

        // restore button - hide by default
        GameObject restoreToys = Utils.findChildRecurse(mCharacterSelectRoot, "RestorePurchasesButton");
        restoreToys.GetComponent<ButtonScript>().MouseUpCallback = new ButtonScript.OnClickCallback(OnRestorePurchasesClickCallback);
        // Restore is wired but hidden, so its handler only runs if something else activates the
        // button.
        restoreToys.SetActive(false);

        // next toy button
        GameObject nextToyButtonGO = Utils.findChildRecurse( mCharacterSelectRoot, "NextToyButton" );
        nextToyButtonGO.GetComponent<ButtonScript>().MouseUpCallback = new ButtonScript.OnClickCallback( OnNextToyCallback );

        // prev toy button
        GameObject prevToyButtonGO = Utils.findChildRecurse( mCharacterSelectRoot, "PrevToyButton" );
        prevToyButtonGO.GetComponent<ButtonScript>().MouseUpCallback = new ButtonScript.OnClickCallback( OnPrevToyCallback );

        mPlaceToyGO = Utils.findChildRecurse( placeToy, "PlaceToy" );

        mAvatarRoot = Utils.findChildRecurse( mIntroToySeqRoot, "_AvatarRoot" );

        mToyNameLabel = Utils.findChildRecurse( placeToy, "ToyNameText" ).GetComponent<UILabel>();

        mCharacterList = new List<ToyButtonData>();
        ToyButtonData data;

        // rama
        data = new ToyButtonData();  
        // Each statue is loaded and instantiated once and lives for the manager's lifetime;
        // selection only toggles SetActive.
        data.mToyGO = ( GameObject )GameObject.Instantiate( Resources.Load< GameObject >( "Characters/rama/rama_statue" ));
        data.mToyGO.transform.SetParent( mToyRoot.transform, false );
        data.mToyGO.transform.localScale = new Vector3( 0.55f, 0.55f, 0.55f );
        // Sets the layer on the whole statue hierarchy, not just its root.
        Utils.SetLayerRecurse( data.mToyGO, LayerMask.NameToLayer( "3DHud" ));
        data.mToyType = ToyManager.eToy.Rama;
        data.mSKU = "sku_rama";
		mCharacterList.Add( data );

        // mahiravana
        data = new ToyButtonData();  
        data.mToyGO = ( GameObject )GameObject.Instantiate( Resources.Load< GameObject >( "Characters/Mahiravana/Mahiraravana_statue" ));
        data.mToyGO.transform.SetParent( mToyRoot.transform, false );
        data.mToyGO.transform.localScale = new Vector3( 0.55f, 0.55f, 0.55f );
        Utils.SetLayerRecurse( data.mToyGO, LayerMask.NameToLayer( "3DHud" ));
        data.mToyType = ToyManager.eToy.Mahiravana;
        data.mSKU = "sku_mahiravana";
		mCharacterList.Add( data );

        // hanuman
        data = new ToyButtonData();  
        data.mToyGO = ( GameObject )GameObject.Instantiate( Resources.Load< GameObject >( "Characters/Hanuman/Hanuman_statue" ));
        data.mToyGO.transform.SetParent( mToyRoot.transform, false );
        data.mToyGO.transform.localScale = new Vector3( 0.55f, 0.55f, 0.55f );
        Utils.SetLayerRecurse( data.mToyGO, LayerMask.NameToLayer( "3DHud" ));
        data.mToyType = ToyManager.eToy.Hanuman;
		data.mSKU = "sku_hanuman";
        mCharacterList.Add( data );

        // sugriva
        data = new ToyButtonData();  
        data.mToyGO = ( GameObject )GameObject.Instantiate( Resources.Load< GameObject >( "Characters/Sugriva/Sugriva_statue" ));
        data.mToyGO.transform.SetParent( mToyRoot.transform, false );
        // Sugriva uses 0.53 where the other statues use 0.55.
        data.mToyGO.transform.localScale = new Vector3( 0.53f, 0.53f, 0.53f );
        Utils.SetLayerRecurse( data.mToyGO, LayerMask.NameToLayer( "3DHud" ));
        data.mToyType = ToyManager.eToy.Sugriva;
        data.mSKU = "sku_sugriva";
		mCharacterList.Add( data );

        // sita
        data = new ToyButtonData();  
        data.mToyGO = ( GameObject )GameObject.Instantiate( Resources.Load< GameObject >( "Characters/Sita/Sita_statue" ));
        data.mToyGO.transform.SetParent( mToyRoot.transform, false );
        data.mToyGO.transform.localScale = new Vector3( 0.55f, 0.55f, 0.55f );
        Utils.SetLayerRecurse( data.mToyGO, LayerMask.NameToLayer( "3DHud" ));
        data.mToyType = ToyManager.eToy.Sita;
        data.mSKU = "sku_sita";
		mCharacterList.Add( data );

        // jatayu
        data = new ToyButtonData();  
        data.mToyGO = ( GameObject )GameObject.Instantiate( Resources.Load< GameObject >( "Characters/Jatayu/jatayu_statue" ));
        data.mToyGO.transform.SetParent( mToyRoot.transform, false );
        data.mToyGO.transform.localScale = new Vector3( 0.55f, 0.55f, 0.55f );
        Utils.SetLayerRecurse( data.mToyGO, LayerMask.NameToLayer( "3DHud" ));
        data.mToyType = ToyManager.eToy.Jatayu;
        data.mSKU = "sku_jatayu";
        mCharacterList.Add( data );

        // Index 0 is selected initially, so this shows the Rama statue and its name and button
        // state.
        UpdateCurrentToyData();
    }

    public void Update() 
    {
        if( !mCharacterPicked )
        {
            // Spins the shown statue 25 degrees per second; unscaledDeltaTime keeps it turning
            // even when Time.timeScale is zero.
            mCharacterList[ mCurrentSelectedCharacter ].mToyGO.transform.localEulerAngles += 
                new Vector3( 0, 25.0f, 0 ) * Time.unscaledDeltaTime;
        }
        else
        {
            // Placement waits until the 1.5 second delay set on confirm has elapsed.
            if( mIntroDelay <= 0 )
            {
                // The clone is nulled at the end of this block, so placement runs once per
                // confirm.
                if( mFallingStatue != null )
                {
                    ToyButtonData statueData = mCharacterList[ mCurrentSelectedCharacter ];

                    // If the dalnovia is actually connected, check if we should play intro
                    if( DalnoviaControllerAPI.runningWithRealHardware() )
                    {
                        bool isOwned = PlayerEntitlement.GetPlayerEntitlement().OwnsDigitalToy( statueData.mToyType );

                        // Rama never needs an intro; an owned toy is placed straight away as well.
                        if( statueData.mToyType == ToyManager.eToy.Rama ||
                            isOwned )
                        {
                            // rama or owns the other statues, place toy immediately, no intro video
                            ToyManager.GetInstance().PlaceDigitalToy( statueData.mToyType );
                        }
                        else
                        {
                            switch( statueData.mToyType )
                            {
                                case ToyManager.eToy.Rama:
                                    ToyManager.GetInstance().PlaceDigitalToy( statueData.mToyType );
                                    break;
                                case ToyManager.eToy.Mahiravana:
                                    // Unowned toys get an intro prefab instead of placement;
                                    // ToyManager.PlaceDigitalToy is not called on this path.
                                    mStatueIntroSeq = Utils.spawnOneShotPrefab( Resources.Load< GameObject >( "Prefabs/UI/CharacterStatsScreen/MahiravanaIntroSeq" ), Vector3.zero, 15f );
                                    break;
                                case ToyManager.eToy.Hanuman:
                                    mStatueIntroSeq = Utils.spawnOneShotPrefab( Resources.Load< GameObject >( "Prefabs/UI/CharacterStatsScreen/HanumanIntroSeq" ), Vector3.zero, 15f );
                                    break;
                                case ToyManager.eToy.Sugriva:
                                    mStatueIntroSeq = Utils.spawnOneShotPrefab( Resources.Load< GameObject >( "Prefabs/UI/CharacterStatsScreen/SugrivaIntroSeq" ), Vector3.zero, 15f );
                                    break;
                                case ToyManager.eToy.Sita:
                                    mStatueIntroSeq = Utils.spawnOneShotPrefab( Resources.Load< GameObject >( "Prefabs/UI/CharacterStatsScreen/SitaIntroSeq" ), Vector3.zero, 15f );
                                    break;
                                case ToyManager.eToy.Jatayu:
                                    mStatueIntroSeq = Utils.spawnOneShotPrefab( Resources.Load< GameObject >( "Prefabs/UI/CharacterStatsScreen/JatayuIntroSeq" ), Vector3.zero, 15f );
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // not runnning with real hardware, always place toy
                        ToyManager.GetInstance().PlaceDigitalToy( statueData.mToyType );
                    }

                    // Only true when a case above spawned an intro, since this field is otherwise
                    // null here after each cleanup.
                    if( mStatueIntroSeq != null )
                    {
                        mStatueIntroSeq.transform.SetParent( mAvatarRoot.transform, false );
                        mStatueIntroSeq.GetComponent< IntroScript >().SetIntroCam( mIntroToySeqCamera );
                        // Finishing the intro calls OnStatueIntroCompleteCallback, which plays the
                        // movie and flags the cleanup.
                        mStatueIntroSeq.GetComponent< IntroScript >().begin( new IntroScript.IntroSequenceFinishedCallback( OnStatueIntroCompleteCallback ));
                    }

                    // Spawn effect appears 3 units above the clone's position, taken before the
                    // clone is destroyed.
                    Utils.spawnOneShotPrefab( Resources.Load< GameObject >( "Prefabs/Effects/toy_place_spawn" ), 
                                             mFallingStatue.transform.position + new Vector3( 0, 3, 0), 2f );

                    // Only the clone is destroyed; the original statue stays under ToyRoot, hidden
                    // while mCharacterPicked is true.
                    GameObject.Destroy( mFallingStatue );
                    mFallingStatue = null;
                }
            }
        }

        // Runs every frame in every state, so only the reset to 1.5 on confirm matters.
        mIntroDelay -= Time.unscaledDeltaTime;

        if( mFallingStatue != null )
        {
            // While it still exists, the clone turns slowly at 9 degrees per second.
            mFallingStatue.transform.localEulerAngles += new Vector3( 0, 9.0f, 0 ) * Time.unscaledDeltaTime;
        }

        // Cleanup is deferred to an Update call rather than done inside the intro callback that
        // starts the movie.
        if( mCleanupPostVideoDelay )
        {
            if( mStatueIntroSeq != null )
            {
                UnityEngine.Object.Destroy( mStatueIntroSeq );
                mStatueIntroSeq = null;
            }
            TrailRenderer[] trails = Utils.GetOneShotPrefabRootGO().GetComponentsInChildren<TrailRenderer>( true );
            foreach( TrailRenderer trail in trails )
            {
                // Disables every trail, including inactive ones, under the one-shot prefab root.
                trail.enabled = false;  // this completely clears the trail so that we don't see a gap when a new trail is enabled
            }
            // Opens the toy shop window; closing it calls UIManager.CloseWindow.
            UIManager.GetInstance().ShowToyShopWindow( new UIManager.OnWindowClose( UIManager.GetInstance().CloseWindow ));

            // Restores selection UI and clears mCharacterPicked, so the carousel statue reappears
            // and spins again.
            EnablePlaceToyUI( true );
            mCleanupPostVideoDelay = false;
        }

    }

	private void OnCharacterConfirmCallback( bool isDown, object userData )
    {
        UIManager.GetInstance().PlayGenericButtonClick();

        ToyButtonData characterData = mCharacterList[ mCurrentSelectedCharacter ];

        mIntroDelay = 1.5f;
        GameObject statueGO = characterData.mToyGO;
        // Clones the statue currently on display as the template, so the falling copy looks like
        // the carousel one.
        mFallingStatue = Utils.spawnOneShotPrefab( statueGO, Vector3.zero, 15f );
        mFallingStatue.transform.SetParent( mAvatarRoot.transform, false );
        // After parenting under the avatar root, the world position and local rotation are copied
        // so the clone starts exactly where and how the shown statue was.
        mFallingStatue.transform.position = statueGO.transform.position;
        mFallingStatue.transform.localEulerAngles = statueGO.transform.localEulerAngles;

        Bounce fallingStatueBounce = mFallingStatue.AddComponent< Bounce >();
        // Floor is the negative of the clone's local height, e.g. a local y of 2 gives a
        // floorHeight of -2.
        fallingStatueBounce.floorHeight = -mFallingStatue.transform.localPosition.y;
        fallingStatueBounce.startVelocity = new Vector3( 0, 12.0f, 0 ); 
        fallingStatueBounce.bounceFactor = 0.5f;
        // Bounce is told to ignore pause, matching the unscaled time used elsewhere here.
        fallingStatueBounce.ignorePause = true;

        // Hides the selection UI and marks a character picked, which hides the carousel statue and
        // lets Update count down to placement.
        EnablePlaceToyUI( false );
    }

    private void OnCharacterPurchaseCallback( bool isDown, object userData )
    {
        UIManager.GetInstance().PlayGenericButtonClick();

        // Upsell to GooglePlay
		// only do this if the dalnovia is connected since we can't test it without it
		if( DalnoviaControllerAPI.runningWithRealHardware() )
		{
	        ToyButtonData currentData = mCharacterList[ mCurrentSelectedCharacter ];
	        string sku = currentData.mSKU;
	        // Buys the SKU of the selected toy; the result comes back through the two callbacks
	        // below.
	        GameSingletons.GetInstance().GetIAPStore().PurchaseProduct( sku, 
	            new OpenIABStore.PurchaseSuccessCallback( purchaseSuccessCallback ),
	            new OpenIABStore.PurchaseFailedCallback( purchaseFailedCallback ));
		}
    }

    private void purchaseSuccessCallback( OnePF.Purchase purchase )
    {
        // Grants the first toy whose SKU matches; a null purchase grants nothing but still
        // refreshes the screen.
        if( purchase != null )
        {
            foreach( ToyButtonData data in mCharacterList )
            {
                if( data.mSKU == purchase.Sku )
                {
                    PlayerEntitlement.GetPlayerEntitlement().EntitleDigitalToy( data.mToyType );
                    break;
                }
            }
        }

        // Refreshes the button so a newly owned toy shows Play and hides the purchase button.
        UpdateCurrentToyData();
    }

    private void purchaseFailedCallback( int errorCode, string errorMessage )
    {
        // Shows a fixed message; the error code and text are not shown.
        UIManager.GetInstance().ShowMessageDialogueWindow( "Error", "[FF0000]Could not make a purchase.\nPlease try again later\n[-]", true, null );
    }

    private void OnPrevToyCallback( bool isDown, object userData )
    {
        UIManager.GetInstance().PlayGenericButtonClick();

        mCurrentSelectedCharacter--;
        // Wraps below zero to the last entry, e.g. 0 becomes 5 with six statues.
        if( mCurrentSelectedCharacter < 0 )
        {
            mCurrentSelectedCharacter = mCharacterList.Count - 1;
        }

        UpdateCurrentToyData();
    }

    private void OnNextToyCallback( bool isDown, object userData )
    {
        UIManager.GetInstance().PlayGenericButtonClick();

        mCurrentSelectedCharacter++;
        // Wraps past the end to the first entry, e.g. 5 becomes 0 with six statues.
        if( mCurrentSelectedCharacter >= mCharacterList.Count )
        {
            mCurrentSelectedCharacter = 0;
        }

        UpdateCurrentToyData();
    }

    private void UpdateCurrentToyData()
    {
        for( int i = 0; i < mCharacterList.Count; ++i )
        {
            ToyButtonData data = mCharacterList[ i ];
            // With a character picked every statue is hidden, including the selected one.
            if( i != mCurrentSelectedCharacter || mCharacterPicked )
            {
                data.mToyGO.SetActive( false );
            }
            else
            {
                data.mToyGO.SetActive( true );
                // Resets rotation to -25 degrees so each newly shown statue starts its spin from
                // the same angle.
                data.mToyGO.transform.localEulerAngles = new Vector3( 0, -25, 0 );
                // Rama counts as owned; otherwise ownership comes from the player's entitlements.
                if( data.mToyType == ToyManager.eToy.Rama ||
                    PlayerEntitlement.GetPlayerEntitlement().OwnsDigitalToy( data.mToyType ) )
                {
                    mPlayButtonLabel.text = "Play";
                    Utils.findChildRecurse( mPlayButtonLabel.gameObject, "PlayGlow" ).SetActive( true );
                    mPlayButtonLabel.transform.parent.GetComponent< Wobble >().enabled = true;
                    mCharacterPurchaseButtonGO.SetActive( false );
                }
                else
                {
                    mPlayButtonLabel.text = "Preview";
                    Utils.findChildRecurse( mPlayButtonLabel.gameObject, "PlayGlow" ).SetActive( false );
                    // Preview mode removes the glow, stops the wobble and offers the purchase
                    // button.
                    mPlayButtonLabel.transform.parent.GetComponent< Wobble >().Stop();
					mCharacterPurchaseButtonGO.SetActive( true );
                }
            }
        }
        
        // The name label always follows the selected index, even when every statue is hidden.
        mToyNameLabel.text = CharacterData.GetCharacterData( mCharacterList[ mCurrentSelectedCharacter ].mToyType ).mName;
    }

    void OnStatueIntroCompleteCallback( IntroScript introScript )
    {
        // Picks the movie for the selected toy; Rama and any other value fall to the default
        // movie.
        switch( mCharacterList[ mCurrentSelectedCharacter ].mToyType )
        {
            case ToyManager.eToy.Mahiravana:
                Handheld.PlayFullScreenMovie( "mahiravana_gameplay.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput );
                break;
            case ToyManager.eToy.Hanuman:
                Handheld.PlayFullScreenMovie( "hanuman_gameplay.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput );
                break;
            case ToyManager.eToy.Sugriva:
                Handheld.PlayFullScreenMovie( "sugriva_gameplay.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput );
				break;
			case ToyManager.eToy.Sita:
				Handheld.PlayFullScreenMovie( "sita_gameplay.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput );
				break;
            case ToyManager.eToy.Jatayu:
                Handheld.PlayFullScreenMovie( "Jatayu_Introduction.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput );
                break;
            default:
                Handheld.PlayFullScreenMovie( "gamaya_legends_toys_to_life.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput );
                break;
        }
            
        // Cleanup, shop window and UI restore happen on the next Update.
        mCleanupPostVideoDelay = true;
    }


    public void EnablePlaceToyUI( bool toggle )
    {
        // Selection UI is only usable in digital or invalid toy mode; any other mode always hides
        // it and the name label.
        if( ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kDigital ||
			ToyManager.GetInstance().GetToyMode() == ToyManager.eMode.kInvalid )
        {
            mCharacterSelectRoot.SetActive( toggle );
			// In this branch the PlaceToy object is hidden whatever the toggle; the other branch
			// leaves it unchanged.
			mPlaceToyGO.SetActive( false );
            mToyNameLabel.enabled = toggle;
        }
        else
        {
            mCharacterSelectRoot.SetActive( false );
			mToyNameLabel.enabled = false;
        }

        // Picked is the inverse of the toggle: hiding the UI marks a character picked and hides
        // the statues.
        mCharacterPicked = !toggle;

        UpdateCurrentToyData();
    }

    /// <summary>
    /// Hides all selection UI and marks picked without spawning a clone, so Update's placement
    /// branch finds nothing to place.
    /// </summary>
    public void EnableDeadToyUI()
    {
        mCharacterSelectRoot.SetActive( false );
        mPlaceToyGO.SetActive( false );
        mToyNameLabel.enabled = false;

        mCharacterPicked = true;

        UpdateCurrentToyData();
    }

    private void OnRestorePurchasesClickCallback( bool isDown, object userData )
    {
        // Without real hardware the button does nothing.
        if( DalnoviaControllerAPI.runningWithRealHardware() )
        {
            GameSingletons.GetInstance().GetIAPStore().RestorePurchases( 
                new OpenIABStore.RestorePurchasesSuccessCallback( restorePurchasesSuccessCallback ),
                new OpenIABStore.RestorePurchasesFailedCallback( restorePurchasesFailedCallback ) );
            // Dialog opens without a close option; one of the two callbacks below enables it.
            UIManager.GetInstance().ShowMessageDialogueWindow( "Restoring purchases", "Please wait", false, null );
        }
    }

    private void restorePurchasesSuccessCallback()
    {
        UIManager.GetInstance().GetMessageDialogueWindow().UpdateMessage( "Restore Purchases successful" );
        UIManager.GetInstance().GetMessageDialogueWindow().UpdateCloseButton( true );

        // Entitlements are synced before the refresh so the buttons reflect restored ownership.
        SyncIAPToEntitlements();
        UpdateCurrentToyData();
    }

    // Loop through the SKUs and check their ownership.
    private void SyncIAPToEntitlements()
    {
        // Does nothing without store inventory, and only grants toys, never removes an
        // entitlement.
        OpenIABStore store = GameSingletons.GetInstance().GetIAPStore();
        if( store.HasInventory() )
        {
            foreach( string sku in store.GetToySKUs() )
            {
                if( store.IsOwned( sku ) )
                {
                    ToyManager.eToy toy = store.GetToyForSKU( sku );
                    PlayerEntitlement.GetPlayerEntitlement().EntitleDigitalToy( toy );
                }
            }
        }
    }

    private void restorePurchasesFailedCallback()
    {
        // Replaces the waiting text with an error and enables the close button.
        UIManager.GetInstance().GetMessageDialogueWindow().UpdateMessage( "[FF0000]Could not restore purchases.\nPlease try again later\n[-]" );
        UIManager.GetInstance().GetMessageDialogueWindow().UpdateCloseButton( true );
    }
}
