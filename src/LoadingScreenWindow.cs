/*
 * Runs a pausing loading overlay with a spinning icon, an animated label and one rotating tip.
 * Start must run before Open or ShowCloseButton, since it caches the child objects and sorts the
 * tip children by name. Open shows the loading part and the next saved tip, ShowCloseButton swaps
 * the loading part for the close button, and the close button's handler hides the window and
 * unpauses the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingScreenWindow : MonoBehaviour 
{
	class AlphabeticalSortByName : IComparer<GameObject>
	{
	    public int Compare( GameObject x, GameObject y )
	    {
	        return x.name.CompareTo( y.name );
	    }
	};

	AlphabeticalSortByName mAlphabeticalSortByName = new AlphabeticalSortByName();

	GameObject	mRootGO;
	GameObject	mLoadingRootGO;
	GameObject	mLoadingIconGO;
	UILabel		mLoadingLabel;
	GameObject	mCloseButtonGO;

	GameObject mMessagesRoot;
	List<GameObject> mMessages;

	Vector3 mRotation;
	float	mTimer;
	int		mLabelState;

	public void Start()
	{	
		mRootGO			= gameObject;
		mLoadingRootGO 	= Utils.findChildRecurse( mRootGO, "LoadingRoot" );
		mLoadingIconGO	= Utils.findChildRecurse( mLoadingRootGO, "LoadingIcon" );
		mLoadingLabel	= Utils.findChildRecurse( mLoadingRootGO, "LoadingLabel" ).GetComponent<UILabel>();

		mCloseButtonGO = Utils.findChildRecurse( mRootGO, "CloseButton" );

		ButtonScript buttonScript = mCloseButtonGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnCloseButton;

		mMessages = new List<GameObject>();
		mMessagesRoot = Utils.findChildRecurse( mRootGO, "Messages" );

		for( int i = 0, imax = mMessagesRoot.transform.childCount; i < imax; ++i )
		{
			mMessages.Add( mMessagesRoot.transform.GetChild(i).gameObject );
		}

		// Sorting by name makes the stored tip index point at the same message whatever the child
		// order in the hierarchy.
		mMessages.Sort( mAlphabeticalSortByName );
	}

	public void Open() 
	{
		mRootGO.SetActive( true );
		mLoadingRootGO.SetActive( true );
		mCloseButtonGO.SetActive( false );

		// Shows the stored tip and saves the next one, wrapping to 0: with 3 tips and a stored
		// index of 2, tip 2 shows and 0 is saved; a stored 5 is out of range, so tip 0 shows and 1
		// is saved.
		int index = PlayerEntitlement.GetPlayerEntitlement().GetLoadingScreenTipIndex();

		if( index >= mMessages.Count )
		{
			index = 0;
		}

		for( int i = 0; i < mMessages.Count; ++i )
		{
			mMessages[i].SetActive( i == index );
		}

		++index;

		if( index >= mMessages.Count )
		{
			index = 0;
		}

		PlayerEntitlement.GetPlayerEntitlement().SetLoadingScreenTipIndex( index );

		GameManager.GetInstance().PauseGame(true);		
	}

	public void ShowCloseButton() 
	{
		if( mRootGO.activeInHierarchy )
		{
			GameManager.GetInstance().PauseGame(true);		
		}

		mLoadingRootGO.SetActive( false );
		mCloseButtonGO.SetActive( true );		
	}

	public void Close()
	{
		mRootGO.SetActive( false );

		UIManager.GetInstance().ScreenFadeIn( 2.0f, Color.black, Color.black, OnScreenFadeInCompleted, null );
	}

	void OnScreenFadeInCompleted( object userData )
	{
		GameManager.GetInstance().GetGameInput().EnableInput( true );		
	}

	public void Update()
	{
		if( mLoadingIconGO != null )
		{
			mRotation = mLoadingIconGO.transform.localEulerAngles;

			--mRotation.z;

			mLoadingIconGO.transform.localEulerAngles = mRotation;
		}

		if( mLoadingLabel != null )
		{
			mTimer -= Time.unscaledDeltaTime;		

			if( mTimer < 0.0f )
			{
				// Ticks once a second on unscaled time, so the label keeps animating while the
				// game is paused. State 3 resets to 0 before the increment, so after the first
				// pass the cycle runs through states 1, 2 and 3.
				mTimer = 1.0f;

				if( mLabelState == 0 )
				{
					mLoadingLabel.text = "Loading";
				}
				else if( mLabelState == 1 )
				{
					mLoadingLabel.text = "Loading.";
				}
				else if( mLabelState == 2 )
				{
					mLoadingLabel.text = "Loading..";
				}
				else if( mLabelState == 3 )
				{
					mLabelState = 0;
					mLoadingLabel.text = "Loading...";
				}

				++mLabelState;
			}
		}

		if( mRootGO.activeInHierarchy && !GameManager.GetInstance().IsGamePaused() )
		{
			GameManager.GetInstance().PauseGame(true);		
		}
	}

	public void OnCloseButton( bool isDown, object userData )
	{
		GameSingletons.GetInstance().HideLoadingScreenWindow();
		GameManager.GetInstance().PauseGame(false);
	}
}
