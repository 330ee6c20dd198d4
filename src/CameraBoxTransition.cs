/*
 * Blends between two camera boxes as the tracked position moves along this box's local z axis. The
 * axis endpoints are found in world space and the position is projected onto the axis. The
 * fraction travelled then interpolates every camera parameter from mCamera1 toward mCamera2. Both
 * child boxes are first moved to the same position, so their getters reflect it. Awake computes
 * the axis once, and the gizmo pass recomputes it.
 */
using UnityEngine;

public class CameraBoxTransition : CameraBox
{
	public CameraBox mCamera1 = null;
	public CameraBox mCamera2 = null;
	
	private Vector3 mAxisStart = new Vector3( 0, 0, 0 );
	private Vector3 mAxisEnd = new Vector3( 0, 0, 0 );
	private float mAxisDistance = 0;
	private Vector3 mClosestPoint = new Vector3();
	
	// Use this for initialization
	protected override void Awake () {
		// Both cameras must be assigned, and CalcVectorInfo skips the whole blend if either is
		// missing.
		Utils.Assert( mCamera1 != null && mCamera2 != null, "Transition missing 2 Cameras" );
		
		base.Awake();
		
		CalcAxis();
	}
	
	protected override void CalcVectorInfo()
	{
		if( mCamera1 != null && mCamera2 != null)
		{
			//how much of the way are we?
			mClosestPoint = Utils.closestPointOnLine( mAxisStart, mAxisEnd, mPosInBox, true );
			float distance = (mClosestPoint - mAxisStart).magnitude;
			// perc is 0 at mAxisStart, on mCamera1's side, and 1 at mAxisEnd. For example, a
			// closest point 3 units from the start of a 12-unit axis gives 0.25.
			float perc = distance / mAxisDistance;
		
			//set positions of cam1 & cam2 without going through parameter properties
			mCamera1.SetPosition( mPosInBox );
			mCamera2.SetPosition( mPosInBox );
		
			//lerp height, distance, and right vectors
			mfHeight = ( mCamera2.getHeight() - mCamera1.getHeight() ) * ( perc ) + mCamera1.getHeight();
			mfDistance = ( mCamera2.getDistance() - mCamera1.getDistance() ) * ( perc ) + mCamera1.getDistance();
			mfLookAtHeight = ( mCamera2.getLookAtHeight() - mCamera1.getLookAtHeight() ) * ( perc ) + mCamera1.getLookAtHeight();
			mfLookAtLROffset = ( mCamera2.getLookAtLROffset() - mCamera1.getLookAtLROffset() ) * ( perc ) + mCamera1.getLookAtLROffset();
			// Right and forward vectors are blended component-wise with no renormalising, so
			// midway results can be shorter than unit length.
			mRightVector = ( mCamera2.getRight() - mCamera1.getRight() ) * ( perc ) + mCamera1.getRight();
			mForwardVector = ( mCamera2.getForward() - mCamera1.getForward() ) * ( perc ) + mCamera1.getForward();
		}
	}
	
	public override void SetPosition( Vector3 pos )
	{
		base.SetPosition( pos );
		CalcVectorInfo();
	}
	
	void CalcAxis()
	{
		// The endpoints lie half the z scale in front of and behind the centre, are turned by the
		// yaw only, and are then offset to the world position. For example, a z scale of 20 gives
		// a 20-unit axis.
		mAxisStart = new Vector3( 0, 0, transform.localScale.z * 0.5f );
		mAxisEnd = new Vector3( 0, 0, -transform.localScale.z * 0.5f  );
		
		mAxisStart = Quaternion.Euler( 0,transform.localEulerAngles.y ,0 ) * mAxisStart;
		mAxisEnd = Quaternion.Euler( 0,transform.localEulerAngles.y ,0 ) * mAxisEnd;
		
		mAxisStart = mAxisStart + transform.position;
		mAxisEnd = mAxisEnd + transform.position;
		
		mAxisDistance = ( mAxisEnd - mAxisStart ).magnitude;
	}
	
	public override void OnDrawGizmosSelected()
	{
		CalcAxis();
		
		if( IsActive() )
		{
			Vector3 pos = transform.position;
			
			// adjust up
			pos.y += transform.localScale.y * 0.5f;
			Gizmos.DrawIcon( pos, "active_camera.png", false );
		}
		
		Gizmos.color = Utils.pink;
		
		Gizmos.DrawSphere( mClosestPoint, 1.0f );
		
		
		//axis
		Gizmos.DrawLine( mAxisStart, mAxisEnd );
		Gizmos.DrawCube( mAxisStart, new Vector3( 2.0f, 2.0f, 2.0f ) );
		Gizmos.DrawCube( mAxisEnd, new Vector3( 2.0f, 2.0f, 2.0f ) );
		
		//cams
		Gizmos.color = Utils.deepPink;
		if( mCamera1 != null )
		{
			Gizmos.DrawWireCube( mCamera1.transform.position, new Vector3( 2.0f, 2.0f, 2.0f ) );
			Gizmos.DrawLine( mCamera1.transform.position, mAxisStart );
		}
		
		if( mCamera2 != null )
		{
			Gizmos.DrawWireCube( mCamera2.transform.position, new Vector3( 2.0f, 2.0f, 2.0f ) );
			Gizmos.DrawLine( mCamera2.transform.position, mAxisEnd );
		}
	}
}
