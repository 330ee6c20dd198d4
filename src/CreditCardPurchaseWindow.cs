/*
 * A payment panel offering Apple Pay and Amazon payment buttons, stacked over the current window
 * instead of replacing it. Start wires each option's BuyButton and hides the panel. Open hides the
 * HUD, pushes a HUD state, sets the panel's depth and reveals Apple Pay only when StripeAPI
 * reports it enabled. Close reverses the HUD changes and runs either the caller's callback or
 * UIManager.CloseWindow.
 */
using UnityEngine;

public class CreditCardPurchaseWindow : WindowBase
{
	private ButtonScript mCloseButtonScript = null;
	GameObject mApplePayRootGO = null;

	public CreditCardPurchaseWindow()
	{
	}

	/// <summary>
	/// Returning false leaves the window beneath open, so this panel is shown on top of it.
	/// </summary>
	public override bool ClosePreviousWindow()
	{
		return false;
	}

	public void Start()
	{
		mRootGO = Utils.findChildRecurse( Utils.GetCenterAnchorGO(), "CreditCardPurchaseWindow" );
		mRootGO.transform.localPosition = Vector3.zero;

		GameObject closeButton = Utils.findChildRecurse( mRootGO, "CloseButton" );
		mCloseButtonScript = closeButton.GetComponent< ButtonScript >();
		mCloseButtonScript.MouseUpCallback = OnCloseClickCallback;

		GameObject purchaseOptionsRootGO = Utils.findChildRecurse( mRootGO, "PurchaseOptions" );
		
		GameObject applepayGO = Utils.findChildRecurse( purchaseOptionsRootGO, "ApplePay" );
		ButtonScript button = Utils.findChildRecurse( applepayGO, "BuyButton" ).GetComponent< ButtonScript >();
		button.MouseUpCallback = OnApplePayClickCallback;
		mApplePayRootGO = applepayGO;
		// Apple Pay stays hidden until Open finds it enabled; nothing in this class hides it again
		// after that.
		mApplePayRootGO.SetActive( false );
		
		GameObject amazonGO = Utils.findChildRecurse( purchaseOptionsRootGO, "AmazonPayment" );
		button = Utils.findChildRecurse( amazonGO, "BuyButton" ).GetComponent< ButtonScript >();
		button.MouseUpCallback = OnAmazonPaymentClickCallback;

		GameObject stripeGO = Utils.findChildRecurse( purchaseOptionsRootGO, "Stripe" );
		button = Utils.findChildRecurse( stripeGO, "BuyButton" ).GetComponent< ButtonScript >();
		button.MouseUpCallback = OnStripeClickCallback;
		stripeGO.SetActive( false ); //We're not using stripe for purchasing any longer
		
		Hide();
	}

	public void Open( UIManager.OnWindowClose closeCallback )
	{
		mCloseCallback = closeCallback;
		UIManager.GetInstance().GetHUDWindow().PushCurrentState("CreditCardPurchaseWindow");

		UIManager.GetInstance().GetHUDWindow().EnableHUD( false );

		// Applied on every Open; x and y stay at the zero set in Start.
		SetZ ( -600.0f );

		if( StripeAPI.IsApplePayEnabled() == true )
		{
			mApplePayRootGO.SetActive( true );
		}

		Show();
	}

	/// <summary>
	/// Only z changes; x and y keep their current local values.
	/// </summary>
	public void SetZ( float z )
	{
		Vector3 p = mRootGO.transform.localPosition;
		p.z = z;
		mRootGO.transform.localPosition = p;
	}

	public void Close()
	{
		Hide();
		UIManager.GetInstance().GetHUDWindow().EnableHUD( true );
        UIManager.GetInstance().GetHUDWindow().PopCurrentState("CreditCardPurchaseWindow");
		
		// Either the caller's callback or the default window close runs, never both, and the
		// callback is dropped after one use.
		if( mCloseCallback != null )
		{
			mCloseCallback();
			mCloseCallback = null;
		}
		else
		{
			UIManager.GetInstance().CloseWindow();
		}
	}

	private void OnApplePayClickCallback ( bool isDown, object userData )
	{
		// Availability is checked again at click time, because the button may still be showing
		// from an earlier Open.
		if( StripeAPI.IsApplePayEnabled() == true )
		{
			bool purchaseStarted = StripeAPI.Purchase("Starter Pack", 99.99f);
			// The panel closes only when StripeAPI reports that the purchase started; on false it
			// stays open so the player can try again.
			if (purchaseStarted == true)
			{
				Close ();
			}
		}
		else
		{
			//Show message dialogue
			UIManager.GetInstance().ShowMessageDialogueWindow( "Apple Pay", "Please setup Apple Pay under Settings", true, UIManager.GetInstance().CloseWindow );
		}
	}

	private void OnAmazonPaymentClickCallback ( bool isDown, object userData )
	{
		AmazonPayment.GetInstance().ShowAmazonPayments ();
	}

	private void OnStripeClickCallback ( bool isDown, object userData )
	{
	}

	/// <summary>
	/// Plays the click sound before closing; Close itself plays no sound.
	/// </summary>
	private void OnCloseClickCallback ( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		Close();
	}
}
