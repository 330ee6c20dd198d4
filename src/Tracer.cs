/*
 * Moves its object back and forth between two local positions after a start delay, drawing a
 * TrailRenderer trail. init sets the endpoints and caches the trail time, and Update advances a
 * linear interpolation. At either end, restart flips direction, resets the clock, snaps to the far
 * endpoint and restores the trail time.
 */
using UnityEngine;

public class Tracer : MonoBehaviour
{
	private TrailRenderer mTrailRenderer;

	private Vector3 mFrom;
	private Vector3 mTo;
	private float mfDuration;
	private float mfTime;
	private int miResetCounter;
	private float mfTrailTime;
	private float mfStartDelay;
	private float mfOrigDuration;
	private bool mbForward = true;

	void Update()
	{
		if(mfStartDelay > 0)
		{
			mfStartDelay -= Time.deltaTime;
			return;
		}

		if(mfDuration > 0)
		{
			mfTime += Time.deltaTime;
			// With a duration of 2 s, after 1 s t is 0.5: halfway forward, or halfway from mTo
			// back toward mFrom.
			float t = mfTime / mfDuration;
			t = Mathf.Clamp(t,0f,1f);
			if(!mbForward){
				t = 1f - t;
			}
			Vector3 lerped = Vector3.Lerp(mFrom,mTo,t);
			transform.localPosition = lerped;

			if(mbForward)
			{
				if(t >= 1f){
					restart();
				}
			}
			else if(!mbForward && t <= 0f)
			{
				restart();
			}
		}
	}

	public void init(Vector3 from, Vector3 to, float duration,float startDelay)
	{
		mbForward = true;
		mFrom = from;
		mTo = to;
		transform.localPosition = from;

		mfDuration = duration;
		mfStartDelay = startDelay;
		mfOrigDuration = duration;

		if(mTrailRenderer == null)
		{
			mTrailRenderer = GetComponent<TrailRenderer>();
			mfTrailTime = mTrailRenderer.time;
		}
	}

	void restart()
	{
		mbForward = !mbForward;

		mfDuration = mfOrigDuration;
		mfTime = 0;
		transform.localPosition = mbForward ? mFrom : mTo;

		mTrailRenderer.time = mfTrailTime;
	}
}
