/*
 * Pulses a UI widget's alpha between MinAlpha and MaxAlpha by moving a timer up to mfDuration and
 * back to zero, one step per frame.
 */
using UnityEngine;

public class FadeInOut : MonoBehaviour
{
	public float MaxAlpha = 1.0f;
	public float MinAlpha = 0.0f;
	public float mfDuration;
	public UIWidget mWidget;
	public bool RandomStart;
	public bool IgnorePause;
	
	private float mfTime;
	private float mfTimeInc;
	
	// Use this for initialization
	void Start () 
	{
		if (RandomStart)
			mfTime = Random.value * mfDuration;
		else
			mfTime = 0.0f;
		mfTimeInc = 1.0f;
	}

	private void Update()
	{
		float fDt;
		if (IgnorePause)
		{
			fDt = Time.unscaledDeltaTime;
		}
		else
		{
			fDt = Time.deltaTime;
		}
		
		if (mfDuration > 0.0f)
		{
			mfTime += mfTimeInc * fDt;
			if (mfTime >= mfDuration ||
			    mfTime <= 0.0f)
			{
				// Flipping the direction at either end makes the fade ping-pong, so an mfDuration
				// of 2 gives 2 seconds rising and 2 seconds falling.
				mfTimeInc = -mfTimeInc;
			}
			mfTime = Mathf.Clamp(mfTime, 0.0f, mfDuration);
			mWidget.alpha = ((mfTime/mfDuration) * (MaxAlpha-MinAlpha)) + MinAlpha;
		}
	
	}
}
