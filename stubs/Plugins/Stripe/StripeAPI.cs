// Stand-in for the Stripe payments plug-in: no Apple Pay on this machine, and no payment is ever taken.
using UnityEngine;

/// <summary>
/// Keeps what Init is given. There is no Apple Pay here, so IsApplePayEnabled answers false, and
/// a purchase never starts: Purchase answers false and nothing is charged.
/// </summary>
public static class StripeAPI
{
	private static string sPublishableKey;
	private static string sMerchantId;
	private static string sChargeUrl;

	public static void Init(string publishableKey, string merchantId, string chargeUrl)
	{
		sPublishableKey = publishableKey;
		sMerchantId = merchantId;
		sChargeUrl = chargeUrl;
	}

	public static bool IsApplePayEnabled()
	{
		return false;
	}

	public static bool Purchase(string productName, float amount)
	{
		Debug.Log("Stripe: purchase of " + productName + " (" + amount.ToString("0.00") + ") not started: no Apple Pay on this machine");
		return false;
	}
}
