/*
 * Deactivates its GameObject after a delay counted down in Update, or at once when the delay is
 * zero or less; calling deactivate again restarts the countdown.
 */
using UnityEngine;

public class DelayedDeactivator :  MonoBehaviour 
{
	private float mfTimer = 0.0f;
	
	public void deactivate(float delay)
	{
		mfTimer = delay;
		if (delay <= 0.0f)
		{
			this.gameObject.SetActive(false);		
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (mfTimer > 0.0f)
		{
			mfTimer -= Time.deltaTime;
			
			if (mfTimer <= 0.0f)
			{
				mfTimer = 0.0f;
				this.gameObject.SetActive(false);
			}
		}
	}
}
