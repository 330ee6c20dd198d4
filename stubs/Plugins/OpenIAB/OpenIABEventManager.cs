// Stand-in for the OpenIAB billing plug-in: the component that delivers the billing service's answers as events.
using UnityEngine;
using System;
using System.Collections.Generic;
using OnePF;

/// <summary>
/// The billing calls (OnePF.OpenIAB) answer through these events. As the native store's messages
/// do, answers arrive on a later frame, in order, from this component's Update; with no
/// OpenIABEventManager in the scene they wait until there is one. It survives level loads.
/// </summary>
public class OpenIABEventManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<Inventory> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<Purchase> purchaseSucceededEvent;
	public static event Action<int, string> purchaseFailedEvent;
	public static event Action<Purchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;
	public static event Action restoreSucceededEvent;
	public static event Action<string> restoreFailedEvent;

	private static Queue<Action> sPendingAnswers = new Queue<Action>();

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		// Answers posted while these run wait for the next frame.
		int count = sPendingAnswers.Count;
		for (int i = 0; i < count; ++i)
		{
			sPendingAnswers.Dequeue()();
		}
	}

	internal static void PostBillingSupported()
	{
		sPendingAnswers.Enqueue(() => { if (billingSupportedEvent != null) billingSupportedEvent(); });
	}

	internal static void PostBillingNotSupported(string error)
	{
		sPendingAnswers.Enqueue(() => { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); });
	}

	internal static void PostQueryInventorySucceeded(Inventory inventory)
	{
		sPendingAnswers.Enqueue(() => { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory); });
	}

	internal static void PostQueryInventoryFailed(string error)
	{
		sPendingAnswers.Enqueue(() => { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); });
	}

	internal static void PostPurchaseSucceeded(Purchase purchase)
	{
		sPendingAnswers.Enqueue(() => { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); });
	}

	internal static void PostPurchaseFailed(int errorCode, string error)
	{
		sPendingAnswers.Enqueue(() => { if (purchaseFailedEvent != null) purchaseFailedEvent(errorCode, error); });
	}

	internal static void PostConsumePurchaseSucceeded(Purchase purchase)
	{
		sPendingAnswers.Enqueue(() => { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); });
	}

	internal static void PostConsumePurchaseFailed(string error)
	{
		sPendingAnswers.Enqueue(() => { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); });
	}

	internal static void PostRestoreSucceeded()
	{
		sPendingAnswers.Enqueue(() => { if (restoreSucceededEvent != null) restoreSucceededEvent(); });
	}

	internal static void PostRestoreFailed(string error)
	{
		sPendingAnswers.Enqueue(() => { if (restoreFailedEvent != null) restoreFailedEvent(error); });
	}
}
