// Stand-in for the GUAnalytics analytics plug-in: hits are written to the log, nothing leaves the machine.
using UnityEngine;

/// <summary>
/// The analytics component. Each hit is written to the log with a running hit number; nothing is
/// sent anywhere.
/// </summary>
public class GUAnalytics : MonoBehaviour
{
	private int mHitCount;

	public void sendEventHit(string category, string label)
	{
		mHitCount++;
		Debug.Log("Analytics hit " + mHitCount + ": " + category + " / " + label);
	}
}
