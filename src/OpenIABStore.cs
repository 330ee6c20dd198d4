using UnityEngine;
using System.Collections.Generic;
using OnePF;

/// <summary>
/// The game's in-app store over OpenIAB: gold and gem packs (consumables) and the digital toys.
/// Initialize starts billing setup; once billing is supported the inventory (listings and the
/// user's purchases) is queried, and the store counts as initialized when it has arrived. Failed
/// setup or a failed first query is retried from Update. Every answer comes later, through
/// OpenIABEventManager's events, and is passed to the callbacks given with the request.
/// </summary>
public class OpenIABStore
{
	public delegate void PurchaseSuccessCallback(Purchase purchase);
	public delegate void PurchaseFailedCallback(int errorCode, string errorMessage);
	public delegate void QueryInventorySuccessCallback();
	public delegate void QueryInventoryFailedCallback();
	public delegate void RestorePurchasesSuccessCallback();
	public delegate void RestorePurchasesFailedCallback();

	private const float kRetryDelay = 60.0f;
	private const int kErrorPurchaseInProgress = -1008;

	private static readonly string[] kConsumableSKUs =
	{
		"sku_gold_pack_1",
		"sku_gold_pack_2",
		"sku_gold_pack_3",
		"sku_gem_pack_1",
		"sku_gem_pack_2",
		"sku_gem_pack_3"
	};

	private static readonly string[] kToySKUs =
	{
		"sku_rama",
		"sku_mahiravana",
		"sku_hanuman",
		"sku_sugriva",
		"sku_sita",
		"sku_jatayu"
	};

	// Same order as kToySKUs.
	private static readonly ToyManager.eToy[] kToysForSKUs =
	{
		ToyManager.eToy.Rama,
		ToyManager.eToy.Mahiravana,
		ToyManager.eToy.Hanuman,
		ToyManager.eToy.Sugriva,
		ToyManager.eToy.Sita,
		ToyManager.eToy.Jatayu
	};

	private class InventoryRequest
	{
		public QueryInventorySuccessCallback mSuccess;
		public QueryInventoryFailedCallback mFailed;
	}

	private bool mbBillingSupported;
	private bool mbSetupPending;
	private bool mbLoggedSetupFailure;
	private float mfRetryTimer;

	private Inventory mInventory;
	// Inventory answers come in the order the queries went out.
	private Queue<InventoryRequest> mInventoryRequests = new Queue<InventoryRequest>();

	private bool mbPurchasePending;
	private PurchaseSuccessCallback mPurchaseSuccessCallback;
	private PurchaseFailedCallback mPurchaseFailedCallback;

	private RestorePurchasesSuccessCallback mRestoreSuccessCallback;
	private RestorePurchasesFailedCallback mRestoreFailedCallback;

	public void Initialize()
	{
		OpenIABEventManager.billingSupportedEvent += billingSupported;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupported;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceeded;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailed;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceeded;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailed;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceeded;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailed;
		OpenIABEventManager.restoreSucceededEvent += restoreSucceeded;
		OpenIABEventManager.restoreFailedEvent += restoreFailed;

		startSetup();
	}

	/// <summary>
	/// Retries, every 60 s of real time, the setup or the first inventory query that failed.
	/// </summary>
	public void Update()
	{
		if (IsInitialized() || mbSetupPending || mInventoryRequests.Count > 0)
		{
			return;
		}

		mfRetryTimer -= Time.unscaledDeltaTime;
		if (mfRetryTimer <= 0.0f)
		{
			if (mbBillingSupported)
			{
				QueryInventory(null, null);
			}
			else
			{
				startSetup();
			}
		}
	}

	public bool IsInitialized()
	{
		return mbBillingSupported && mInventory != null;
	}

	public bool HasInventory()
	{
		return mInventory != null;
	}

	/// <summary>
	/// The store's listing of the product, or null without an inventory or when it is not listed.
	/// </summary>
	public SkuDetails GetSkuDetails(string sku)
	{
		if (mInventory == null)
		{
			return null;
		}
		return mInventory.GetSkuDetails(sku);
	}

	public string[] GetToySKUs()
	{
		return (string[])kToySKUs.Clone();
	}

	public bool IsOwned(string sku)
	{
		return mInventory != null && mInventory.HasPurchase(sku);
	}

	public ToyManager.eToy GetToyForSKU(string sku)
	{
		int index = System.Array.IndexOf(kToySKUs, sku);
		if (index < 0)
		{
			return ToyManager.eToy.None;
		}
		return kToysForSKUs[index];
	}

	/// <summary>
	/// One purchase at a time: a second one while the first is unanswered fails at once.
	/// </summary>
	public void PurchaseProduct(string sku, PurchaseSuccessCallback successCallback, PurchaseFailedCallback failedCallback)
	{
		if (mbPurchasePending)
		{
			if (failedCallback != null)
			{
				failedCallback(kErrorPurchaseInProgress, "Another purchase is in progress");
			}
			return;
		}

		mbPurchasePending = true;
		mPurchaseSuccessCallback = successCallback;
		mPurchaseFailedCallback = failedCallback;
		OpenIAB.purchaseProduct(sku);
	}

	/// <summary>
	/// Refreshes the inventory; either callback may be null.
	/// </summary>
	public void QueryInventory(QueryInventorySuccessCallback successCallback, QueryInventoryFailedCallback failedCallback)
	{
		InventoryRequest request = new InventoryRequest();
		request.mSuccess = successCallback;
		request.mFailed = failedCallback;
		mInventoryRequests.Enqueue(request);
		OpenIAB.queryInventory(getAllSKUs());
	}

	/// <summary>
	/// Restores earlier purchases, then refreshes the inventory; success is reported once the
	/// refreshed inventory is here, so ownership can be read from it.
	/// </summary>
	public void RestorePurchases(RestorePurchasesSuccessCallback successCallback, RestorePurchasesFailedCallback failedCallback)
	{
		mRestoreSuccessCallback = successCallback;
		mRestoreFailedCallback = failedCallback;
		OpenIAB.restoreTransactions();
	}

	private void startSetup()
	{
		mbSetupPending = true;
		mfRetryTimer = kRetryDelay;
		OpenIAB.init();
	}

	private static string[] getAllSKUs()
	{
		string[] skus = new string[kConsumableSKUs.Length + kToySKUs.Length];
		kConsumableSKUs.CopyTo(skus, 0);
		kToySKUs.CopyTo(skus, kConsumableSKUs.Length);
		return skus;
	}

	private void billingSupported()
	{
		mbSetupPending = false;
		mbBillingSupported = true;
		QueryInventory(null, null);
	}

	private void billingNotSupported(string error)
	{
		mbSetupPending = false;
		mbBillingSupported = false;
		mfRetryTimer = kRetryDelay;
		if (!mbLoggedSetupFailure)
		{
			mbLoggedSetupFailure = true;
			Debug.Log("OpenIABStore: billing not supported: " + error);
		}
	}

	private void queryInventorySucceeded(Inventory inventory)
	{
		mInventory = inventory;
		if (mInventoryRequests.Count > 0)
		{
			InventoryRequest request = mInventoryRequests.Dequeue();
			if (request.mSuccess != null)
			{
				request.mSuccess();
			}
		}
	}

	private void queryInventoryFailed(string error)
	{
		mfRetryTimer = kRetryDelay;
		Debug.Log("OpenIABStore: inventory query failed: " + error);
		if (mInventoryRequests.Count > 0)
		{
			InventoryRequest request = mInventoryRequests.Dequeue();
			if (request.mFailed != null)
			{
				request.mFailed();
			}
		}
	}

	/// <summary>
	/// A gold or gem pack is consumed at once so it can be bought again; the purchase is reported
	/// as made either way, since it was paid for.
	/// </summary>
	private void purchaseSucceeded(Purchase purchase)
	{
		if (System.Array.IndexOf(kConsumableSKUs, purchase.Sku) >= 0)
		{
			OpenIAB.consumeProduct(purchase);
		}

		PurchaseSuccessCallback successCallback = mPurchaseSuccessCallback;
		clearPurchase();
		if (successCallback != null)
		{
			successCallback(purchase);
		}
	}

	private void purchaseFailed(int errorCode, string error)
	{
		Debug.Log("OpenIABStore: purchase failed (" + errorCode + "): " + error);
		PurchaseFailedCallback failedCallback = mPurchaseFailedCallback;
		clearPurchase();
		if (failedCallback != null)
		{
			failedCallback(errorCode, error);
		}
	}

	private void clearPurchase()
	{
		mbPurchasePending = false;
		mPurchaseSuccessCallback = null;
		mPurchaseFailedCallback = null;
	}

	private void consumePurchaseSucceeded(Purchase purchase)
	{
		Debug.Log("OpenIABStore: consumed " + purchase.Sku);
	}

	private void consumePurchaseFailed(string error)
	{
		Debug.LogWarning("OpenIABStore: could not consume a purchase: " + error);
	}

	private void restoreSucceeded()
	{
		RestorePurchasesSuccessCallback successCallback = mRestoreSuccessCallback;
		RestorePurchasesFailedCallback failedCallback = mRestoreFailedCallback;
		mRestoreSuccessCallback = null;
		mRestoreFailedCallback = null;
		QueryInventory(
			delegate()
			{
				if (successCallback != null)
				{
					successCallback();
				}
			},
			delegate()
			{
				if (failedCallback != null)
				{
					failedCallback();
				}
			});
	}

	private void restoreFailed(string error)
	{
		Debug.Log("OpenIABStore: restore failed: " + error);
		RestorePurchasesFailedCallback failedCallback = mRestoreFailedCallback;
		mRestoreSuccessCallback = null;
		mRestoreFailedCallback = null;
		if (failedCallback != null)
		{
			failedCallback();
		}
	}
}
