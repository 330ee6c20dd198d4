/*
 * Runs a shop screen in which six statue objects turn together as the left mouse button drags
 * sideways, and each full turn of drag pays the player one coin. Start finds the statues, the
 * buttons and the bonus labels, fills those labels with fixed numbers, and hides the window.
 * RotateToys turns the statues on each Update and tracks the total drag angle; each full turn
 * throws a coin effect at a random statue and adds one coin to the player's stored total. The buy
 * button hides the statues until the purchase window's close callback shows them again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToyShopWindow : WindowBase
{
	private GameObject mToyRootGO = null;
	private Vector3 mPreviousMousePosition = Vector3.zero;
	private List< GameObject > mToyShopToys = null;
	/// <summary>
	/// Signed running total of drag rotation in degrees; it is zeroed each time it reaches ±360.
	/// </summary>
	private float mRotationBonusCoinAngles = 0.0f;

	public ToyShopWindow() : base()
	{
	}
	
	public void Start()
	{
		mRootGO = Utils.findChildRecurse( Utils.GetCenterAnchorGO(), "ToyShopWindow" );
		mRootGO.transform.localPosition = Vector3.zero;

		mToyRootGO = Utils.findChildRecurse( mRootGO, "Toys" );

		mToyShopToys = new List< GameObject >();
		mToyShopToys.Add( Utils.findChildRecurse( mRootGO, "rama_statue_root" ) );
		mToyShopToys.Add( Utils.findChildRecurse( mRootGO, "hanuman_statue_root" ) );
		mToyShopToys.Add( Utils.findChildRecurse( mRootGO, "mahiravana_statue_root" ) );
		mToyShopToys.Add( Utils.findChildRecurse( mRootGO, "sugriva_statue_root" ) );
		mToyShopToys.Add( Utils.findChildRecurse( mRootGO, "sita_statue_root" ) );
		mToyShopToys.Add( Utils.findChildRecurse( mRootGO, "jatayu_statue_root" ) );

		GameObject buttonGO;
		ButtonScript buttonScript;

		buttonGO = Utils.findChildRecurse( mRootGO, "BuyButton" );
		buttonScript = buttonGO.GetComponent< ButtonScript >();
		buttonScript.MouseUpCallback = this.OnBuyCallback;

		buttonGO = Utils.findChildRecurse( mRootGO, "CloseButton" );
		buttonScript = buttonGO.GetComponent< ButtonScript >();
		buttonScript.MouseUpCallback = this.OnCloseButtonCallback;

		GameObject bonusGO = Utils.findChildRecurse( mRootGO, "Bonus" );
		UILabel label = Utils.findChildRecurse( bonusGO, "GoldCountLabel" ).GetComponent< UILabel >();
		// N0 formats with group separators and no decimals for the current culture, e.g. 700000
		// shows as 700,000 under en-US.
		label.text = string.Format( "{0:N0}", 700000 );

		GameObject bonusCoinGO = Utils.findChildRecurse( bonusGO, "Red" );
		label = Utils.findChildRecurse( bonusCoinGO, "GemCountLabel" ).GetComponent< UILabel >();
		label.text = string.Format( "{0:N0}", 1500 );

		bonusCoinGO = Utils.findChildRecurse( bonusGO, "Green" );
		label = Utils.findChildRecurse( bonusCoinGO, "GemCountLabel" ).GetComponent< UILabel >();
		label.text = string.Format( "{0:N0}", 1500 );

		bonusCoinGO = Utils.findChildRecurse( bonusGO, "Yellow" );
		label = Utils.findChildRecurse( bonusCoinGO, "GemCountLabel" ).GetComponent< UILabel >();
		label.text = string.Format( "{0:N0}", 1500 );

		Hide();
	}
	
	public void Open( UIManager.OnWindowClose closeCallback )
	{
		mCloseCallback = closeCallback;
		mToyRootGO.SetActive( true );
		// Resetting the total stops rotation from an earlier visit from counting toward the next
		// coin.
		mRotationBonusCoinAngles = 0.0f;
		Show();
	}
	
	public void Close()
	{
		Hide();
		if ( mCloseCallback != null )
		{
			mCloseCallback();
			mCloseCallback = null;
		}
		else
		{
			UIManager.GetInstance().CloseWindow();
		}
	}
	
	public void Update()
	{
		RotateToys();
	}

	private void RotateToys()
	{
		if ( Input.GetMouseButton( 0 ) == true )
		{
			// (-1,-1,0) means no drag is under way; on the first held frame the previous position
			// becomes the current one, so the delta is zero and the statues don't jump.
			if ( mPreviousMousePosition == new Vector3( -1.0f, -1.0f, 0.0f ) )
			{
				mPreviousMousePosition = Input.mousePosition;
			}
	
	        Vector3 mouseDelta = Input.mousePosition - mPreviousMousePosition;
	        // At 0.1 degrees per pixel of horizontal movement, a 50-pixel drag to the right turns
	        // every statue 5 degrees the opposite way around its local Y axis.
	        float yAngle = mouseDelta.x * 0.1f;
	
			foreach ( GameObject go in mToyShopToys )
			{
				go.transform.localEulerAngles += new Vector3( 0, -yAngle, 0 );
			}

			mRotationBonusCoinAngles += yAngle;
			// The total is zeroed instead of reduced by 360, so any overshoot is lost: 359.5 plus
			// a 1-degree step gives 360.5, pays a coin, and starts again from 0. A steady
			// 3600-pixel drag one way pays one coin.
			if ( mRotationBonusCoinAngles >= 360.0f || mRotationBonusCoinAngles <= -360.0f )
			{
				mRotationBonusCoinAngles = 0.0f;
				// The int overload of Random.Range excludes its upper bound, so index always falls
				// inside the list.
				int index = Random.Range( 0, mToyShopToys.Count );
				ThrowCoins( 1, mToyShopToys[ index ].transform.position ); 
				GiveGoldToPlayer( 1 );
			}

			mPreviousMousePosition = Input.mousePosition;
		}
		else
		{
			mPreviousMousePosition = new Vector3( -1.0f, -1.0f, 0.0f );
		}
	}

	private void GiveGoldToPlayer( int goldCount )
	{
		SoundBank.playSound2d( Vector3.zero, SoundBank.CoinSound, 1.0f, false );
		// Reads the stored coin total, adds to it and writes it back; SetDirty then marks it
		// changed and the local player's coin text is updated.
		int coinCount = PlayerEntitlement.GetPlayerEntitlement().GetCoins();
		coinCount += goldCount;
		PlayerEntitlement.GetPlayerEntitlement().SetCoins( coinCount );
		PlayerEntitlement.GetPlayerEntitlement().SetDirty();
		UIManager.GetInstance().SetCoinText( PlayerManager.GetInstance().GetLocalNetworkGUID(), coinCount );
	}

	private void ThrowCoins( int numCoins, Vector3 position )
	{
		GameObject coinParticle = Resources.Load( "Prefabs/UI/RewardScreenCoin" ) as GameObject;
		for ( int i = 0; i < numCoins; i++ )
		{
			GameObject burstCoinGO = (GameObject)GameObject.Instantiate( coinParticle );
			SetupItemInUI( burstCoinGO, 1.0f );
			burstCoinGO.transform.position = position;
		}
	}
	
	private void SetupItemInUI( GameObject go, float scale )
	{
		Utils.SetLayerRecurse( go, ObjectLayer.kNGUI );
		Utils.SetLayerParticlesRecurse( go, "NGUIParticles" );
		Utils.SetScaleRecurseWithParticles( go, scale );
	}

	private void OnBuyCallback( bool isDown, object userData )
	{
		mToyRootGO.SetActive( false );
		UIManager.GetInstance().ShowCreditCardPurchaseWindow( CreditCardPurchaseClose );
	}

	private void CreditCardPurchaseClose()
	{
		UIManager.GetInstance().CloseWindow();
		mToyRootGO.SetActive( true );
	}

	private void OnCloseButtonCallback( bool isDown, object userData )
	{
		Close();
	}
}
