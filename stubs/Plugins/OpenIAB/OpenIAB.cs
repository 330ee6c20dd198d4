// Stand-in for the OpenIAB billing plug-in: the billing calls, answered by a billing service that takes no payment.
using System.Collections.Generic;

namespace OnePF
{
	/// <summary>
	/// The billing calls. Each answers later through OpenIABEventManager's events, as the native
	/// store does. The stand-in's billing service answers unpaid: there is no store account on this
	/// machine, so billing setup reports billing not supported, a purchase fails, an inventory query
	/// or a restore fails and nothing is owned. Only a test's own call to TestSetBillingService can
	/// give it a store (listings, owned purchases, purchases that go through).
	/// </summary>
	public static class OpenIAB
	{
		// Google Play billing response codes, as the store reports them.
		private const int kResultError = 6;
		private const int kResultBillingUnavailable = 3;
		private const int kResultItemUnavailable = 4;
		private const int kResultItemAlreadyOwned = 7;

		private const string kNoStoreError = "Billing service unavailable on this device";

		private static bool sBillingSupported;
		private static bool sPurchasesSucceed;
		private static Dictionary<string, SkuDetails> sCatalog = new Dictionary<string, SkuDetails>();
		private static Dictionary<string, Purchase> sOwned = new Dictionary<string, Purchase>();

		private static bool sSetUp;

		/// <summary>
		/// For tests only: what the billing service offers from now on. billingSupported gives a
		/// store; catalog lists products with their prices; owned are purchases the user already
		/// has; purchasesSucceed lets a purchase of a listed product go through. Nothing else in
		/// the game or the host calls this. Calling it with false, false, null, null restores the
		/// unpaid service.
		/// </summary>
		public static void TestSetBillingService(bool billingSupported, bool purchasesSucceed, SkuDetails[] catalog, Purchase[] owned)
		{
			sBillingSupported = billingSupported;
			sPurchasesSucceed = purchasesSucceed;
			sSetUp = false;
			sCatalog.Clear();
			sOwned.Clear();
			if (catalog != null)
			{
				foreach (SkuDetails skuDetails in catalog)
				{
					sCatalog[skuDetails.Sku] = skuDetails;
				}
			}
			if (owned != null)
			{
				foreach (Purchase purchase in owned)
				{
					sOwned[purchase.Sku] = purchase;
				}
			}
		}

		public static void init()
		{
			sSetUp = sBillingSupported;
			if (sSetUp)
			{
				OpenIABEventManager.PostBillingSupported();
			}
			else
			{
				OpenIABEventManager.PostBillingNotSupported(kNoStoreError);
			}
		}

		public static void queryInventory(string[] skus)
		{
			if (!sSetUp)
			{
				OpenIABEventManager.PostQueryInventoryFailed(kNoStoreError);
				return;
			}

			List<SkuDetails> details = new List<SkuDetails>();
			List<Purchase> purchases = new List<Purchase>();
			foreach (string sku in skus)
			{
				SkuDetails skuDetails;
				if (sCatalog.TryGetValue(sku, out skuDetails))
				{
					details.Add(skuDetails);
				}
				Purchase purchase;
				if (sOwned.TryGetValue(sku, out purchase))
				{
					purchases.Add(purchase);
				}
			}
			OpenIABEventManager.PostQueryInventorySucceeded(new Inventory(details, purchases));
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			if (!sSetUp)
			{
				OpenIABEventManager.PostPurchaseFailed(kResultBillingUnavailable, kNoStoreError);
			}
			else if (!sCatalog.ContainsKey(sku))
			{
				OpenIABEventManager.PostPurchaseFailed(kResultItemUnavailable, "Item unavailable: " + sku);
			}
			else if (sOwned.ContainsKey(sku))
			{
				OpenIABEventManager.PostPurchaseFailed(kResultItemAlreadyOwned, "Item already owned: " + sku);
			}
			else if (!sPurchasesSucceed)
			{
				OpenIABEventManager.PostPurchaseFailed(kResultError, "Payment declined");
			}
			else
			{
				Purchase purchase = Purchase.CreateFromSku(sku);
				sOwned[sku] = purchase;
				OpenIABEventManager.PostPurchaseSucceeded(purchase);
			}
		}

		/// <summary>
		/// Uses up an owned consumable so it can be bought again.
		/// </summary>
		public static void consumeProduct(Purchase purchase)
		{
			if (sSetUp && purchase != null && sOwned.Remove(purchase.Sku))
			{
				OpenIABEventManager.PostConsumePurchaseSucceeded(purchase);
			}
			else
			{
				OpenIABEventManager.PostConsumePurchaseFailed(sSetUp ? "Item not owned" : kNoStoreError);
			}
		}

		/// <summary>
		/// Brings back the user's earlier purchases; an inventory query then reports them.
		/// </summary>
		public static void restoreTransactions()
		{
			if (!sSetUp)
			{
				OpenIABEventManager.PostRestoreFailed(kNoStoreError);
				return;
			}
			OpenIABEventManager.PostRestoreSucceeded();
		}
	}
}
