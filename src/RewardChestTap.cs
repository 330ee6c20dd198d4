/*
 * Sets the chest's scale each frame to its original scale times a constant bob between 0.899 and
 * 1.101 times a tap squash. TapChest snaps the squash to 0.85, at most once per 0.1 s, and a
 * per-frame spring pulls it back to 1. StopBob damps the bob velocity to 75 percent each frame.
 */
using UnityEngine;

public class RewardChestTap : MonoBehaviour
{
	float mScale = 1.0f;
	float mScaleAccelSpeed = 0.015f;
	float mScaleTarget;
	float mScaleVel;
	bool mScaleStop;
		
	float mChestBobScale;
	float mChestBobFriction = 1.0f;
	float mChestBobScaleVel;
	
	float mTapTimer;
	
	Vector3 mOriginalScale;
	
	void Start ()
	{
		mScaleTarget = mScale;
		
		mOriginalScale = transform.localScale;
		
		mChestBobScale = 1.05f;
		mChestBobScaleVel = 0.0f;
	}	
	
	// Update is called once per frame
	void Update ()
	{
		//update the scale of the chest as requested
		if( !mScaleStop )
		{
			// This spring is frame-based: after a tap, velocity becomes (0 + 0.015) * 0.85 =
			// 0.01275, so the scale goes from 0.85 to about 0.863 on the first frame.
			mScaleVel += Mathf.Sign( mScaleTarget - mScale ) * mScaleAccelSpeed;
			mScaleVel *= 0.85f;
		
			mScale += mScaleVel;
		}
		
		if( Mathf.Abs( mScale - mScaleTarget ) < mScaleAccelSpeed && Mathf.Abs( mScaleVel) < mScaleAccelSpeed )
		{
			mScaleVel = 0;
			mScaleStop = true;
		}
		
		mTapTimer -= Time.deltaTime;
		
		float cheatFactor = 0.5f;
		
		if( mChestBobScale > 1.0f )
		{
			mChestBobScaleVel -= cheatFactor * Time.deltaTime;
		}
		else
		{
			mChestBobScaleVel += cheatFactor * Time.deltaTime;
		}
		
		mChestBobScaleVel *= mChestBobFriction;
		mChestBobScale += mChestBobScaleVel * Time.deltaTime;
		mChestBobScale = Mathf.Clamp( mChestBobScale, 0.899f, 1.101f );
		
		transform.localScale = mOriginalScale * mChestBobScale * mScale;
	}
	
	public void TapChest()
	{
		if( mTapTimer <= 0 )
		{
			mScale = 0.85f;
			mTapTimer = 0.1f;
			mScaleStop = false;
		}
	}
	
	public void StopBob()
	{
		mChestBobFriction = 0.75f;
	}
	
}
