/*
 * Computes a fixed camera shot for a box. The look-at point is LookAtPosition, raised and shifted
 * sideways by the box's settings, and the camera is placed behind that point along the box's yawed
 * forward direction.
 */
using UnityEngine;

public class CameraBoxSimpleFixed : CameraBox
{
	public Vector3 LookAtPosition = new Vector3();
	public float Smoothing = 0.01f;
	
	private Vector3 mPreviousDir = new Vector3();
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	public override Vector3[] GetCameraData( Vector3 pos )
	{
		// Slot 0 holds the camera position, slot 1 the look-at point, and slot 2 packs the field
		// of view into its x component.
		Vector3[] data = new Vector3[3];
		
		float height = getHeight();
		float distance = getDistance();
		float lookAtHeight = getLookAtHeight();
		float lookAtLROffset = getLookAtLROffset();
		Vector3 right = getRight();
		
		Vector3 lookAtPos = LookAtPosition;
		lookAtPos.y += lookAtHeight;
		lookAtPos += right * lookAtLROffset;
		
		Transform boxTransform = this.transform;

		float fRot = mForwardVectorRotation + boxTransform.localEulerAngles.y;
		Transform temp = Utils.GetTransformTemp();
		temp.Rotate( new Vector3( 0, fRot+90, 0 ) );
		// The camera is pulled back from the look-at point by distance, then raised by height. For
		// example, distance 10 and height 3 give a point 10 units back and 3 units up.
		Vector3 camPos = lookAtPos - ( temp.forward * distance );
		
		camPos.y += height;
		
		data[0] = camPos;
		data[1] = lookAtPos;
		data[2] = new Vector3( mFOV, 0, 0 );
		
		return data;
	}
	
	public override void SetPosition( Vector3 pos )
	{
		base.SetPosition( pos );
		CalcVectorInfo();
	}
	
	public override void OnDrawGizmosSelected()
	{
		if( IsActive() )
		{
			Vector3 pos = transform.position;
			
			// adjust up
			pos.y += transform.localScale.y * 0.5f;
			Gizmos.DrawIcon( pos, "active_camera.png", false );
		}
	}
	
	public override void CopyCameraBoxDataFrom( CameraBox cameraBox )
	{
		base.CopyCameraBoxDataFrom( cameraBox );
		
		// The cast yields null for any other box type, so the source must be a
		// CameraBoxSimpleFixed.
		CameraBoxSimpleFixed cb = cameraBox as CameraBoxSimpleFixed;
		LookAtPosition = cb.LookAtPosition;
		Smoothing = cb.Smoothing;
	}

}
