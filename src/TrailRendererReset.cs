/*
 * Clears a TrailRenderer trail over two frames. ResetTrail arms the reset, the next Update saves
 * the trail time and sets it to 0, and the following Update restores it. -1 marks the time as not
 * yet saved.
 */
using UnityEngine;

public class TrailRendererReset : MonoBehaviour
{
	private TrailRenderer mTrailRenderer;
	private float mTime;
	private bool mResetting = false;

	void Start()
	{
		mTrailRenderer = GetComponent<TrailRenderer>();
		if(mTrailRenderer == null)
		{
			enabled = false;
		}
	}

	void Update()
	{
		if(mResetting)
		{
			//the way to do it...
			//works on iOS and android
			if(mTime == -1)
			{
				mTime = mTrailRenderer.time;
				mTrailRenderer.time = 0;
			}
			else
			{
				mTrailRenderer.time = mTime;
				mResetting = false;
			}
		}
	}

	public void ResetTrail()
	{
		if(!mResetting)
		{
			mTime = -1;
		}
		mResetting = true;
	}
}
