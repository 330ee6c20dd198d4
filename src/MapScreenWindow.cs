/*
 * Runs the level-select map: on Open it builds the map and starts the music, marks levels locked,
 * new or votable, and shows an info card for the chosen level with difficulty, stars and a Start
 * or Vote button. Start must run first, since it caches the card's children, wires the button
 * callbacks, initializes each MapScreenLevel and hides the window. Update then eases the slider,
 * lock jiggle and button tint toward the state the handlers set, and follows the server's vote. A
 * chosen level goes through ChangeLevel to a fade-out whose callback calls Close with the level
 * ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapScreenWindow : WindowBase 
{
	const float kNewLevelDelay = 0.66f;

	ScrollViewerWindow mScrollViewer;

	class Chapter
	{
		public GameObject ChapterGO = null;
		public UIPanel ChapterPanel = null;
	};
	List<Chapter> mChapters;
	int mCurrentChapter = 0;

	string mChosenLevelID = null;

	GameObject 	mLevelInfoCard = null;
	UILabel		mLevelName = null;
	GameObject	mLevelInfoButtonGO = null;
	UILabel		mLevelInfoButtonLabel = null;
	UISprite	mLevelInfoButtonSprite = null;
	MapScreenLevel[] mMapScreenLevels = null;

	GameObject	mDifficultyLevelGO = null;
	GameObject 	mEasyGO = null;
	GameObject 	mNormalGO = null;
	GameObject 	mHardGO = null;
	UILabel		mHardLabel = null;
	Collider	mHardGOCollider = null;	
	GameObject	mLockGO = null;
	GameObject 	mSliderGO = null;
	UISprite	mSliderSprite = null;
	UISprite[] 	mStars = new UISprite[3];
	UISprite[]	mStarFill = new UISprite[3];

	GameObject	mVanityThumbnailGO = null;
	UITexture	mVanityThumbnailTexture = null;	

	Color mDifficultyColor = Color.white;

	/// <summary>
	/// kNumDifficulties stands as the not-yet-read value; Update overwrites it from the entitlement
	/// each frame.
	/// </summary>
	Level.eDifficulty mDifficulty = Level.eDifficulty.kNumDifficulties;
	/// <summary>
	/// Positive while a Hard press is being rejected; the jiggle animation keeps running until this
	/// falls to -0.2.
	/// </summary>
	float mLockJiggleTimer = 0.0f;
	/// <summary>
	/// Counts up toward kNewLevelDelay while non-negative; -1 means no sound is pending.
	/// </summary>
	float mNewLevelSfxTimer = 0.0f;
    ClientServer mClientServer = null;

	int	mCenterAnchorPanelDepth = 0;

	readonly Color BLACK = new Color( 0.0f, 0.0f, 0.0f );
	readonly Color WHITE = new Color( 1.0f, 1.0f, 1.0f );
	readonly Color GREY = new Color( 0.4f, 0.4f, 0.4f );
	readonly Color EASYCOLOR = new Color( 0.5f, 1.0f, 0.6f );
	readonly Color MEDCOLOR = new Color( 1.0f, 1.0f, 1.0f );
	readonly Color HARDCOLOR = new Color( 1.0f, 0.6f, 0.7f );

	public void Start()
	{
		mScrollViewer = UIManager.GetInstance().GetScrollViewerWindow();

		GameObject centerAnchorGO = Utils.GetCenterAnchorGO();

		mRootGO = Utils.findChildRecurse( centerAnchorGO, "MapScreenWindow" );
		mRootGO.transform.localPosition = new Vector3( 0.0f, 0.0f, mRootGO.transform.localPosition.z );

		mLevelInfoCard 			= Utils.findChildRecurse( mRootGO, "LevelInfoCard" );
		mLevelInfoCard.SetActive(false);
		mLevelName				= Utils.findChildRecurse( mLevelInfoCard, "NameLabel" ).GetComponent<UILabel>();
		GameObject buttonGO		= Utils.findChildRecurse( mLevelInfoCard, "StartButton" );
		mLevelInfoButtonGO 		= buttonGO;
		buttonGO.GetComponent<ButtonScript>().MouseUpCallback = OnStartLevelCallback;
		mLevelInfoButtonLabel	= Utils.findChildRecurse( buttonGO, "NameLabel" ).GetComponent<UILabel>();
		mLevelInfoButtonSprite	= Utils.findChildRecurse( buttonGO, "Background" ).GetComponent<UISprite>();

		mSliderGO 				= Utils.findChildRecurse( mLevelInfoCard, "Slider" );
		mSliderSprite 			= mSliderGO.GetComponent<UISprite>();

		Utils.findChildRecurse( mLevelInfoCard, "CloseButton" ).GetComponent<ButtonScript>().MouseUpCallback = OnCloseLevelInfoCard;

		// Marker1 drives Normal and Marker2 drives Easy, so the marker numbers do not follow
		// difficulty order.
		mNormalGO				= Utils.findChildRecurse( mLevelInfoCard, "Marker1" );
		mNormalGO.GetComponent<ButtonScript>().MouseUpCallback = OnNormalSelection;
		mEasyGO					= Utils.findChildRecurse( mLevelInfoCard, "Marker2" );
		mEasyGO.GetComponent<ButtonScript>().MouseUpCallback = OnEasySelection;
		mHardGO					= Utils.findChildRecurse( mLevelInfoCard, "Marker3" );
		mHardGO.GetComponent<ButtonScript>().MouseUpCallback = OnHardSelection;
		mHardGOCollider			= mHardGO.GetComponent<Collider>();

		for( int i = 0; i < mStars.Length; ++i)
		{
			//Assumes its stars 1-n and nothing else like leveldata
			mStars[i] = Utils.findChildRecurse( mLevelInfoCard, "Star" + (i+1) ).GetComponent<UISprite>( );
			mStarFill[i] = Utils.findChildRecurse( mStars[i].gameObject, "Gold" + (i+1) ).GetComponent<UISprite>( );	
		}

		mDifficultyLevelGO		= Utils.findChildRecurse( mLevelInfoCard, "Controls" );
		mHardLabel				= Utils.findChildRecurse( mDifficultyLevelGO, "HardLabel" ).GetComponent<UILabel>();
		mLockGO					= Utils.findChildRecurse( mDifficultyLevelGO, "lock" );

		mVanityThumbnailGO		= Utils.findChildRecurse( mLevelInfoCard, "VanityThumbnail" );
		mVanityThumbnailTexture = mVanityThumbnailGO.GetComponent<UITexture>();
		
		// Collects every active MapScreenLevel in the scene, not only those under this window.
		mMapScreenLevels = GameObject.FindObjectsOfType<MapScreenLevel>();

		// Initialize the levels.
		for( int i = 0; i < mMapScreenLevels.Length; ++i )
		{
			mMapScreenLevels[i].Initialize();
		}

		mClientServer = GameSingletons.GetInstance().GetClientServer();
		mChapters = new List<Chapter>();
		Chapter chapter1 = new Chapter();
		chapter1.ChapterGO = Utils.findChildRecurse( mRootGO, "Chapter1" );
		chapter1.ChapterPanel = chapter1.ChapterGO.GetComponent<UIPanel>();
		
		mChapters.Add( chapter1 );
		
		Chapter chapter2 = new Chapter();
		chapter2.ChapterGO = Utils.findChildRecurse ( mRootGO, "Chapter2" );
		chapter2.ChapterPanel = chapter2.ChapterGO.GetComponent<UIPanel>();
		
		mChapters.Add( chapter2 );

		// Both chapters stay active; Update places them horizontally from the scroll viewer's tab
		// positions.
		foreach( Chapter chapter in mChapters )
		{
			chapter.ChapterGO.SetActive(true);
		}

		GameObject settingsButton = Utils.findChildRecurse( mRootGO, "SettingsButton" );
		settingsButton.GetComponent<ButtonScript>().MouseUpCallback = OnSettingsButtonCallback;

		Hide();
	}

	public void OpenChapter( int chapter )
	{
		mCurrentChapter = chapter;
		PlayerEntitlement.GetPlayerEntitlement().SetMapChapter( mCurrentChapter );
	}

	//! This function is called when the UI is required to shift levels.
	public void StartSwitchLevel( )
	{
		// Hide all the map screen elements.
		this.Close(string.Empty);
		mScrollViewer.Close();
	}

	public void SetLevelChosen( string levelID )
	{
		mChosenLevelID = levelID;
	}

	public void Open( UIManager.OnWindowClose closeCallback )
	{
		Camera.main.transform.localPosition = new Vector3( 10000.0f, 10000.0f, 10000.0f );

		BackgroundMusic musicSource = BackgroundMusic.GetInstance();
		Utils.Assert( musicSource != null, "No BackgroundMusic component found!" );
		musicSource.changeSource1( Resources.Load( "Audio/Music/map_screen", typeof( AudioClip ) ) as AudioClip );
		// Both music sources get the map clip before it fades in over 2 seconds, capped at 0.35.
		musicSource.changeSource2( musicSource.mSource1.clip );
		musicSource.mfMaxVolume = 0.35f;
		musicSource.fadein(2.00f);

		mScrollViewer.MakeMap();
		UIManager.GetInstance().ShowScrollViewerWindow( UIManager.GetInstance().CloseWindow );

		ToyManager.GetInstance().EnableUI(false);

		// Invoked once by Close and then cleared; when null, Close falls back to
		// UIManager.CloseWindow.
		mCloseCallback = closeCallback;

		UIManager.GetInstance().GetMessageWindow().Show();

		////////////////
		//Server Code//
		/////////////
		if( Network.isServer == true )
		{
		}
		else if( Network.isClient == true )
		{
			//Go ask servier / pilot to sync.
            //Ask our server where he is. What he is doing.
            mClientServer.ClientSyncWorldLobby();

            // Get current state
            mClientServer.ClientSyncWorldLobbyState();
		}

		// Applies any voted level the client state already holds before the first Update, so the
		// map opens with the right levels accessible.
		UpdateSyncWithServer();
		GameManager.GetInstance().GetGameInput().Hide();

		// Pushes the center anchor panel to depth -1 and keeps the returned depth so Close can
		// restore it.
		mCenterAnchorPanelDepth = Utils.SetPanelDepth( Utils.GetCenterAnchorPanel(), -1 );

		// Sync levels.
		SyncLevels();

		Show();
	}

	/// <summary>
	/// Recomputes the lock state from progress and plays the new-area effect for each level
	/// unlocked but not yet seen. A level with threshold 3 stays locked at max progress 2 and opens
	/// at 3; an empty ID counts as locked, while an ID with no LevelData counts as unlocked. Every
	/// level is made accessible here, and UpdateSyncWithServer may narrow that once a vote exists.
	/// </summary>
	void SyncLevels()
	{
		// Setup the states.
		foreach( MapScreenLevel mapScreenLevel in mMapScreenLevels )
		{
			bool isLocked = false;

			string levelID = mapScreenLevel.LevelID;

			if( levelID != null && levelID.Length > 0 )
			{
				LevelData levelData = LevelData.GetLevelDataFromLevelID( levelID );

				if( levelData != null )
				{
					isLocked = levelData.miUnlockThreshold > PlayerEntitlement.GetPlayerEntitlement().GetLevelMaxProgress();

					// Show the sparkles for unlocked yet unseen.
					if( !isLocked && PlayerEntitlement.GetPlayerEntitlement().IsLevelNewlyUnlocked( levelID ) )
					{
						// Grants Easy only when no save data exists, so existing progress is kept.
						if( PlayerEntitlement.GetPlayerEntitlement().GetLevelSaveData( levelID ) == null )
						{
							PlayerEntitlement.GetPlayerEntitlement().UnlockLevel( levelID, Level.eDifficulty.kEasy );
						}

						GameObject particlePrefab = Resources.Load( "Prefabs/Effects/map_new_area", typeof(GameObject) ) as GameObject;
						Utils.spawnOneShotPrefabWithParent( particlePrefab, mapScreenLevel.transform, Vector3.zero , Vector3.zero, 4.0f );

						// Marking the level seen stops the sparkles from repeating on the next
						// sync.
						PlayerEntitlement.GetPlayerEntitlement().SetLevelSeenUnlocked( levelID );

						// Restarts the delayed sound in Update; several new levels in one sync
						// still produce a single sound.
						mNewLevelSfxTimer = 0.0f;
					}
				}		
			}
			else
			{
				isLocked = true;
			}

			//Dont want things to grey out right away.. 
			mapScreenLevel.SetLocked(isLocked);
			mapScreenLevel.SetAccessible( true ); //Easier to just default to true now anyway I think
		}
	}

	public void IncrementNextLevel()
	{
		// Raises max progress by one, unlocks levels up to the new value, then resyncs so the map
		// shows the unlock effect at once.
		PlayerEntitlement.GetPlayerEntitlement().SetLevelProgress( PlayerEntitlement.GetPlayerEntitlement().GetLevelMaxProgress() + 1 );

		LevelData.UnlockLevels( PlayerEntitlement.GetPlayerEntitlement().GetLevelMaxProgress() );

		SyncLevels();
	}

	/// <summary>
	/// Undoes Open: it restores the panel depth, unloads the thumbnail texture, shows game input
	/// and hides the message window and scroll viewer. goingToLevel only feeds analytics, and
	/// StartSwitchLevel passes an empty string.
	/// </summary>
	public void Close( string goingToLevel )
	{			
		AnalyticsSendQuitMapScreen( goingToLevel );

		Utils.SetPanelDepth( Utils.GetCenterAnchorPanel(), mCenterAnchorPanelDepth );
		Resources.UnloadAsset( mVanityThumbnailTexture.mainTexture );

		GameManager.GetInstance().GetGameInput().Show();
		UIManager.GetInstance().GetMessageWindow().Hide();
		Hide();
		mScrollViewer.Close();

		if( mCloseCallback != null )
		{
			// Cleared after the call so a later Close does not run it again.
			mCloseCallback();
			mCloseCallback = null;
		}
		else
		{
			UIManager.GetInstance().CloseWindow();
		}

		ToyManager.GetInstance().EnableUI(true); 
		GameSingletons.GetInstance().ExitMapScreen();
	}

	/// <summary>
	/// With no voted level, the accessibility set by SyncLevels stays as it is. Once a level has
	/// been voted, only that level, VanityCloset and TabletLibrary stay accessible.
	/// </summary>
	private void UpdateSyncWithServer()
	{
        string levelId = mClientServer.GetCurrentVotedLevelID();
        if (string.IsNullOrEmpty(levelId) == true)
		{
			if( mClientServer.GetVoteTimer() >= 0.0f )
			{
			}
		}
		else
		{
			foreach( MapScreenLevel mapScreenLevel in mMapScreenLevels )
			{
				if( mapScreenLevel.LevelID == "VanityCloset" || mapScreenLevel.LevelID == "TabletLibrary" ||
					mapScreenLevel.LevelID == levelId )
				{
					mapScreenLevel.SetAccessible(true);
				}
				else
				{
					mapScreenLevel.SetAccessible(false);
				}
			}
		}
	}
	public void Update()
	{
		// Read each frame, so a difficulty chosen through the card's handlers shows on the next
		// frame.
		mDifficulty = PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty();

		for( int i = 0; i < mChapters.Count; ++i )
		{
			mChapters[i].ChapterGO.transform.localPosition = new Vector3( mScrollViewer.GetTabPositionMap(i), mChapters[i].ChapterGO.transform.localPosition.y, 0.0f );
		}

		Vector3 sliderLocPos = Vector3.zero;
		if( mDifficulty == Level.eDifficulty.kEasy ){ sliderLocPos = mEasyGO.transform.localPosition; }
		if( mDifficulty == Level.eDifficulty.kNormal){ sliderLocPos = mNormalGO.transform.localPosition; }
		// The Hard check runs last, so a running lock jiggle pulls the slider to the Hard marker
		// even when another difficulty is set.
		if( mDifficulty == Level.eDifficulty.kHard || mLockJiggleTimer > 0.0f ){ sliderLocPos = mHardGO.transform.localPosition; }

		// Closes a share of the gap each frame: at 60 fps, 10 x 1/60 is about 17 percent, which
		// gives an eased slide.
		mSliderGO.transform.localPosition += ( sliderLocPos - mSliderGO.transform.localPosition) * 10.0f * Time.deltaTime;

		//{{ Locked rotation animation
		float rot = mLockGO.transform.localEulerAngles.z;
		// Euler z comes back in the range 0 to 360, so angles over 180 are shifted into -180 to
		// 180 before easing. While the timer is above -0.2, the target flips between +20 and -20
		// degrees with the sign of sin(timer x 50), and rot moves halfway there each frame; after
		// that it eases back to 0. A press sets 0.075, so a jiggle lasts about 0.275 seconds.
		if( mLockJiggleTimer > -0.2f )
		{
			float targetRot = Mathf.Sign( Mathf.Sin( mLockJiggleTimer * 50.0f ) );
			if( rot > 180 ) rot -= 360;
			rot += ( ( targetRot * 20 ) - rot ) * 0.5f;
		}
		else
		{
			if( rot > 180 ) rot -= 360;
			rot += ( 0 - rot ) * 0.5f;
		}
		mLockGO.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, rot );
		mLockJiggleTimer -= Time.deltaTime;
		//}}


		Dictionary<string,string> votesMap = mClientServer.GetMapVote();
		UpdateSyncWithServer();

		if( Network.peerType == NetworkPeerType.Disconnected )
		{
			foreach (string key in votesMap.Keys) 
			{
				Debug.Log("Player: " + key + " : vote : " + votesMap[key] + "\n");
			}
		}

		//New level area sound
		if( mNewLevelSfxTimer >= 0.0f )
		{
			mNewLevelSfxTimer += Time.deltaTime;

			// Plays once after the delay; -1 then keeps it from replaying until SyncLevels resets
			// the timer.
			if( mNewLevelSfxTimer >= kNewLevelDelay  )
			{
				SoundBank.playSound2d( Vector3.zero, 131, 0.8f, false );
				mNewLevelSfxTimer = -1.0f;
			}
		}

		//Difficulty color tinting
		mLevelInfoButtonSprite.color += ( mDifficultyColor - mLevelInfoButtonSprite.color ) * 8.0f * Time.deltaTime;
		mSliderSprite.color += ( mDifficultyColor - mSliderSprite.color ) * 8.0f * Time.deltaTime;
	}

	/// <summary>
	/// Fills the card for mChosenLevelID, so SetLevelChosen must run first. Bonus levels hide the
	/// difficulty controls and stars and show a thumbnail; a level with no LevelData keeps the
	/// previous name and is treated as non-bonus.
	/// </summary>
	public void ShowLevelInfoCard()
	{
		bool showDifficulty = true;

		LevelData ld = LevelData.GetLevelDataFromLevelID( mChosenLevelID );

		if ( ld != null )
		{
			mLevelName.text = ld.mName;
			showDifficulty = ( ld.mType != LevelData.LevelType.Bonus );
		}

		PlayerEntitlement.LevelSaveData levelDataSave = PlayerEntitlement.GetPlayerEntitlement().GetLevelSaveData( mChosenLevelID );

		if ( levelDataSave != null )
		{
			// Hard stays locked until the save data reaches it, and a current Hard choice then
			// drops to Normal.
			if ( levelDataSave.mMaxDifficultyUnlocked != Level.eDifficulty.kHard )
			{
				mLockGO.SetActive( true );
				if( PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty() == Level.eDifficulty.kHard )
				{
					PlayerEntitlement.GetPlayerEntitlement().SetCurrentDifficulty( Level.eDifficulty.kNormal );
                }
			}
			else
			{
                mLockGO.SetActive(false);
			}

			bool[] starArray = levelDataSave.mStars;
			// Fills stars from the left by count, not by position: mStars {false, true, true}
			// gives a count of two, so Gold1 and Gold2 light up.
			int starCount = (starArray[0] ? 1 : 0) + (starArray[1] ? 1 : 0) + (starArray[2] ? 1 : 0);

			for( int i = 0; i < starArray.Length; ++i)
			{
				mStars[i].gameObject.SetActive( showDifficulty );
				mStarFill[i].gameObject.SetActive( false );
				
				if ( starCount > 0 )
				{
					mStarFill[i].gameObject.SetActive( true );
					starCount--;
				}
			}
		}
		else
		{
			// Without save data, only the fills are cleared; the star outlines keep their previous
			// visibility.
			for( int i = 0; i < mStars.Length; ++i)
			{
				mStarFill[i].gameObject.SetActive( false );
			}
		}

		mDifficultyLevelGO.SetActive( showDifficulty );
		mVanityThumbnailGO.SetActive( !showDifficulty );

		// !showDifficulty can only be true when LevelData was found, so ld is not null here. The
		// old texture is unloaded before the new one is loaded.
		if( !showDifficulty && !string.IsNullOrEmpty( ld.mThumbnailName ) )
		{
			Resources.UnloadAsset( mVanityThumbnailTexture.mainTexture );
			mVanityThumbnailTexture.mainTexture = Resources.Load( ld.mThumbnailName ) as Texture;
		}

		mDifficulty = PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty();

		// Bonus levels always use the neutral color; a difficulty outside the three cases leaves
		// the previous color.
		if( mDifficulty == Level.eDifficulty.kEasy && showDifficulty )
		{
			mDifficultyColor = EASYCOLOR;
		}
		else if( mDifficulty == Level.eDifficulty.kNormal || !showDifficulty )
		{
			mDifficultyColor = MEDCOLOR;
		}
		else if( mDifficulty == Level.eDifficulty.kHard && showDifficulty )
		{
			mDifficultyColor = HARDCOLOR;
		}

		mLevelInfoCard.SetActive(true);

		
		// Clients see Start for VanityCloset and TabletLibrary, which bypass voting, and otherwise
		// a button driven by the lobby state. SetLevelInfoCardButton changes only the label and
		// tint, so only the loading-phase branch makes a hidden button active again.
		if( Network.isClient == true )
		{
			if( mChosenLevelID == "VanityCloset" || mChosenLevelID == "TabletLibrary" )
			{
				SetLevelInfoCardButton( true );
			}
			else
			{
				int worldLobbyState = mClientServer.GetWorldLobbyState();
                if (worldLobbyState == (int)ClientServer.WorldLobbyConstants.eState.State_Start)
				{
					SetLevelInfoCardButton(false);
				}
                else if (worldLobbyState == (int)ClientServer.WorldLobbyConstants.eState.State_VotingPhase)
				{
					if( mClientServer.GetVoteTimer() >= 0.0f )
					{
						SetLevelInfoCardButton(false);
					}
					else
					{
						mLevelInfoButtonGO.gameObject.SetActive( false );
					}
				}
                else if (worldLobbyState == (int)ClientServer.WorldLobbyConstants.eState.State_ActiveGame)
				{
					mLevelInfoButtonGO.gameObject.SetActive(false);
				}
                else if (worldLobbyState == (int)ClientServer.WorldLobbyConstants.eState.State_LoadingPhase)
				{
					if( mClientServer.IsLevelLoadedAndReadyOnServer() )
					{
						mLevelInfoButtonGO.gameObject.SetActive( true );
						SetLevelInfoCardButton( true );
					}
					else
					{
						mLevelInfoButtonGO.gameObject.SetActive( false );
					}
				}
			}
		}
		else
		{
			//Host and Single Player can click right away.
			SetLevelInfoCardButton(true);
		}
	}
	
	/// <summary>
	/// true shows Start on white and false shows Vote on green; Update then eases the tint toward
	/// the difficulty color.
	/// </summary>
	void SetLevelInfoCardButton( bool startOrVote )
	{
		if( startOrVote )
		{
			mLevelInfoButtonLabel.text = "Start";
			mLevelInfoButtonSprite.color = Color.white;
		}
		else
		{
			mLevelInfoButtonLabel.text = "Vote";
			mLevelInfoButtonSprite.color = Color.green;
		}
	}

	/// <summary>
	/// Clients go straight to VanityCloset or TabletLibrary, vote for the chosen level when no vote
	/// is set, or else follow the already voted level whatever was chosen. Offline play starts the
	/// chosen level; a host gets no action here.
	/// </summary>
	void OnStartLevelCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		if( Network.isClient == true )
		{
			//DO not clear map if the server has already decided.. a little silly that its used to track state as well
			if( mChosenLevelID == "VanityCloset" || mChosenLevelID == "TabletLibrary" )
			{
				this.ChangeLevel( mChosenLevelID );
			}
			else if( string.IsNullOrEmpty( mClientServer.GetCurrentVotedLevelID() ) == true )
			{
				mClientServer.ClientSetMapVote( mChosenLevelID );
				this.CloseLevelInfoCard();
			}
			else
			{
				this.ChangeLevel( mClientServer.GetCurrentVotedLevelID() );
			}
		}
		else if( Network.peerType == NetworkPeerType.Disconnected )
		{
			this.ChangeLevel( mChosenLevelID );
		}
	}

	/// <summary>
	/// Passes levelID as userData so OnScreenFadeOutCompleted can hand it to Close for analytics
	/// once the screen has faded out.
	/// </summary>
	private void ChangeLevel( string levelID )
	{
		// Fade the music.
		if( BackgroundMusic.GetInstance() != null )
		{
			BackgroundMusic.GetInstance().fadeout(2.00f);
		}

		GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut( levelID, null, false, OnScreenFadeOutCompleted, levelID );
	}

	void OnScreenFadeOutCompleted( object userData )
	{
		string levelID = userData as string;

		this.Close( levelID );
	}

	/// <summary>
	/// Reports toy usage and the map exit with the destination level, then resets the in-game toy
	/// timer.
	/// </summary>
	void AnalyticsSendQuitMapScreen( string levelID )
	{
		// Submit analytics of current toy being used
		ToyManager.GetInstance().AnalyticsSendToyUsage();

		ToyManager.eToy currentToyType = ToyManager.GetInstance().GetCurrentToyType();

		Analytics.GetInstance().SendHitEvent( "QuitMapScreen", levelID );

		ToyManager.GetInstance().ResetToyTimeInGame();
	}

	void OnCloseLevelInfoCard( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		CloseLevelInfoCard();
	}

	private void CloseLevelInfoCard()
	{
		mLevelInfoCard.SetActive( false );
	}

	void OnEasySelection( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		PlayerEntitlement.GetPlayerEntitlement().SetCurrentDifficulty( Level.eDifficulty.kEasy );
		mDifficultyColor = EASYCOLOR;
	}
	void OnNormalSelection( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		PlayerEntitlement.GetPlayerEntitlement().SetCurrentDifficulty( Level.eDifficulty.kNormal );
		mDifficultyColor = MEDCOLOR;
	}

	void OnHardSelection( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		// While Hard is locked, a press only starts the lock jiggle and the difficulty stays as it
		// is.
		if( mLockGO.activeInHierarchy )
		{
			mLockJiggleTimer = 0.075f;
			return;
		}

		PlayerEntitlement.GetPlayerEntitlement().SetCurrentDifficulty( Level.eDifficulty.kHard );
		mDifficultyColor = HARDCOLOR;
	}
	void OnSettingsButtonCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		UIManager.GetInstance().ShowSettingsWindow(UIManager.GetInstance().CloseWindow);
	}

}
