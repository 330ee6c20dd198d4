using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's analytics: event hits (a category and a label) sent through the GUAnalytics
/// component. GameSingletons creates this before the component exists, so hits sent before
/// Initialize finds it are held and sent, in order, once it does.
/// </summary>
public class Analytics
{
	private static Analytics sInstance;

	private GUAnalytics mGUAnalytics;
	private List<KeyValuePair<string, string>> mPendingHits = new List<KeyValuePair<string, string>>();

	public Analytics()
	{
		sInstance = this;
	}

	public static Analytics GetInstance()
	{
		return sInstance;
	}

	public void Initialize()
	{
		mGUAnalytics = Object.FindObjectOfType<GUAnalytics>();
		if (mGUAnalytics == null)
		{
			Debug.LogWarning("Analytics: no GUAnalytics component, hits are held");
			return;
		}

		foreach (KeyValuePair<string, string> hit in mPendingHits)
		{
			mGUAnalytics.sendEventHit(hit.Key, hit.Value);
		}
		mPendingHits.Clear();
	}

	public void SendHitEvent(string category, string label)
	{
		// A destroyed component compares equal to null, so its hits are held as well.
		if (mGUAnalytics == null)
		{
			mPendingHits.Add(new KeyValuePair<string, string>(category, label));
			return;
		}
		mGUAnalytics.sendEventHit(category, label);
	}
}
