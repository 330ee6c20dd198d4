/*
 * Moves its GameObject around a center point in the XZ plane at a constant angular speed.
 * Meanwhile the radius eases from mfOrbitRadius1 to mfOrbitRadius2, optionally ping-ponging back
 * and forth. initialize sets it up from code with a starting radius of 0 and starts any
 * PlayerProjectile on the object with autoDestructDelay. Once the epicenter becomes null, the
 * orbit either shortens the projectile's life and disables itself, or destroys its GameObject.
 */
using UnityEngine;

public class Orbit : MonoBehaviour
{
	// orbit radius
	public float mfOrbitRadius1;
	public float mfOrbitRadius2;
	// mid point of the orbit
	public Transform mEpicenter;
	// time in seconds it takes to tween between radius
	public float mfRadiusTweenDuration;
	
	// orbit speed
	public float mfOrbitSpeed;
	
	public Vector3 mCenterOffset;
	
	public bool mbPingPong;
	public bool mbLocalSpace;
	
	private float mfRadiusTweenTime;
	private float mfAutoDestructDelay;

	private float mfAngle;
	private float mfCurRadius;
	
	private bool mbReverse;
	private PlayerProjectile mProjectile;
	private Vector3 mFixedCenter;
	
	void Start()
	{
		if ( mEpicenter == null )
		{
			mEpicenter = transform;
		}
		// Captured once, so an object orbiting its own transform keeps a fixed center even though
		// it moves every frame.
		mFixedCenter = transform.position;
	}
	
	void Update()
	{
		bool bShouldDestroy = false;
		
		if ( mEpicenter != null )
		{
			// elapse time for tweening
			mfRadiusTweenTime += Time.deltaTime;
			// The clamp keeps t at 1 or below after the tween ends, so the radius holds at
			// mfOrbitRadius2 when not ping-ponging.
			mfRadiusTweenTime = Mathf.Min( mfRadiusTweenTime, mfRadiusTweenDuration );
			
			// compute radius
			float t = mfRadiusTweenTime / mfRadiusTweenDuration;
			
			t = mbReverse ? 1.0f - t : t;
			t = Utils.SineEaseIn( 0.0f, 1.0f, t, 1 );
			
			mfCurRadius = Mathf.Lerp( mfOrbitRadius1, mfOrbitRadius2, t );
			
			if ( mbPingPong )
			{
				// At either end of the tween, the timer restarts and the direction flips. With a
				// 2-second duration, t reaches 1 after 2 seconds and then heads back toward 0 over
				// the next 2.
				if ( t >= 1.0f || t <= 0.0f )
				{
					mfRadiusTweenTime = 0.0f;
					mbReverse = mbReverse ? false : true;
				}
			}
			
			Vector3 center;
			if ( mbLocalSpace )
			{
				center = mCenterOffset;
			}
			else
			{
				// When the epicenter is this object, the position saved in Start is used. Using
				// the moving transform would make the center shift every frame.
				center = ( mEpicenter == transform ? mFixedCenter : mEpicenter.position ) + mCenterOffset;
			}
			
			// compute angle
			mfAngle += mfOrbitSpeed * Time.deltaTime;
			
			// make rotation
			float fA = 0.017453292f * mfAngle;
			Vector3 pos = Vector3.zero;
			pos.x = center.x + mfCurRadius * Mathf.Cos( fA );
			pos.y = center.y;
			pos.z = center.z + mfCurRadius * Mathf.Sin( fA );
		
			// The result is written to localPosition in both modes; in local-space mode the center
			// is just the offset.
			transform.localPosition = pos;
		}
		else 
		{
			bShouldDestroy = true;
		}
		
		if ( bShouldDestroy )
		{
			if ( mProjectile != null )
			{
				// If a projectile is attached, it gets 0.1 seconds to finish and this component
				// stops. Otherwise the whole GameObject is destroyed right away.
				mProjectile.setDuration(0.1f);
				this.enabled = false;
			}
			else
			{
				GameObject.Destroy( this.gameObject );
			}
		}
	}
	
	/// <summary>
	/// The radius tweens from 0 out to orbitRadius over radiusTweenDuration, and ping-pong is
	/// switched off. startAngle is in degrees.
	/// </summary>
	public void initialize(Transform epicenter, Vector3 centerOffset, float orbitRadius, float orbitSpeed, float startAngle, float radiusTweenDuration, float autoDestructDelay)
	{
		mEpicenter		 = epicenter;
		mfOrbitRadius2		 = orbitRadius; 
		mfOrbitRadius1 = 0.0f;
		mfOrbitSpeed	 = orbitSpeed;
		mfAngle = startAngle;

		mfCurRadius = 0.0f;
		mfRadiusTweenDuration = radiusTweenDuration;
		mfRadiusTweenTime = 0.0f;
		mfAutoDestructDelay = autoDestructDelay; 
		

		mCenterOffset	= centerOffset;
		mbReverse = false;
		mbPingPong	= false;
		
		setupProjectile();
	}
	
	void setupProjectile()
	{
		mProjectile = gameObject.GetComponent< PlayerProjectile >();
		if ( mProjectile != null )
		{
			mProjectile.launchStatic( transform.position, mfAutoDestructDelay, Vector3.zero, true );
		}
	}
};
