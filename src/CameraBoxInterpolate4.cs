/*
 * Blends four corner camera settings across the box by bilinear weighting of the position's place
 * along two axes: the box's local Z (axis 1) and local X (axis 2), both built in world space by
 * CalcAxis. Each SetPosition runs CalcVectorInfo. It projects the position onto each axis, turns
 * the two projections into weights, and mixes all four entries of mCameraSettings into the
 * inherited height, distance, look-at, FOV and yaw fields.
 */
using System;
using UnityEngine;



public class CameraBoxInterpolate4 : CameraBox
{

	/// <summary>
	/// Exactly four entries are read, indices 0 to 3, so every slot must be filled.
	/// </summary>
	public CameraSettingData[] mCameraSettings = new CameraSettingData[4];

	private Vector3 mAxis1Start = new Vector3();
	private Vector3 mAxis1End = new Vector3();
	private Vector3 mAxis2Start = new Vector3();
	private Vector3 mAxis2End = new Vector3();

	private Vector3 mClosestPoint1;
	private Vector3 mClosestPoint2;

	[Serializable]
	public class CameraSettingData 
	{
		public float ForwardVectorRotation = 0;
		public float Height = 20;
		public float Distance = 60; 
		public float LookAtHeight = 5;
		public float LookAtLROffset = 0;
		public float FOV = 30; 

		public int DebugIndex = 0;
		
		public override string ToString()
		{
			return "i: " + DebugIndex + " f: " + ForwardVectorRotation + " h: " + Height + " d: " + Distance + " : " + LookAtHeight + "\n";
		}
	}




	protected override void Awake()
	{
		base.Awake();

		CalcAxis();
	}

	protected override void CalcVectorInfo()
	{	
		mClosestPoint1 = Utils.closestPointOnLine(mAxis1Start, mAxis1End, mPosInBox, true);
		mClosestPoint2 = Utils.closestPointOnLine(mAxis2Start, mAxis2End, mPosInBox, true);

		float cp1dist = Utils.closestPointOnLineWeight(mAxis1Start, mAxis1End, mClosestPoint1, true);
		float cp2dist = Utils.closestPointOnLineWeight(mAxis2Start, mAxis2End, mClosestPoint2, true);

		// With u = cp1dist and v = cp2dist, entries 0 to 3 get weights (1-u)(1-v), (1-u)v, uv and
		// u(1-v), which add up to 1 for any u and v. For u = 0.25 and v = 0.5 the weights are
		// 0.375, 0.375, 0.125 and 0.125, so heights 20, 40, 60 and 80 blend to 40.
		float w0 = 1-cp1dist; float w1 = 1-cp2dist; float c0 = w0*w1;
		float x0 = 1-cp1dist; float y0 = cp2dist; float x1 = x0*y0;
		float x2 = cp1dist; float y2 = cp2dist; float y3 = x2*y2;
		float x3 = cp1dist; float y4 = 1-cp2dist; float y5 = x3*y4;
		
		float totalCoeff = c0 + x1 + y3 + y5;
		// Yaw is mixed as plain degrees with the same weights, then turned into movement vectors
		// below.
		float fwdRot = 
			(mCameraSettings[0].ForwardVectorRotation * c0 +
			 mCameraSettings[1].ForwardVectorRotation * x1 +
			 mCameraSettings[2].ForwardVectorRotation * y3 +
			 mCameraSettings[3].ForwardVectorRotation * y5);
		mfHeight = 
			(mCameraSettings[0].Height * c0 +
			 mCameraSettings[1].Height * x1 +
			 mCameraSettings[2].Height * y3 +
			 mCameraSettings[3].Height * y5);
		mfDistance = 
			(mCameraSettings[0].Distance * c0 +
			 mCameraSettings[1].Distance * x1 +
			 mCameraSettings[2].Distance * y3 +
			 mCameraSettings[3].Distance * y5);
		mfLookAtHeight = 
			(mCameraSettings[0].LookAtHeight * c0 +
			 mCameraSettings[1].LookAtHeight * x1 +
			 mCameraSettings[2].LookAtHeight * y3 +
			 mCameraSettings[3].LookAtHeight * y5);
		mfLookAtLROffset = 
			(mCameraSettings[0].LookAtLROffset * c0 +
			 mCameraSettings[1].LookAtLROffset * x1 +
			 mCameraSettings[2].LookAtLROffset * y3 +
			 mCameraSettings[3].LookAtLROffset * y5);

		mFOV = 
			(mCameraSettings[0].FOV * c0 +
			 mCameraSettings[1].FOV * x1 +
			 mCameraSettings[2].FOV * y3 +
			 mCameraSettings[3].FOV * y5);

		Transform xtf = Utils.GetTransformTemp();
		// Yaw plus 90 degrees on the shared temporary transform yields the right and forward
		// vectors.
		xtf.Rotate(new Vector3(0, fwdRot + 90, 0));
		mRightVector 	= xtf.right;
		mForwardVector 	= xtf.forward;

	}

	public override void SetPosition(Vector3 pos)
	{	
		base.SetPosition(pos);

		CalcVectorInfo();
	}

	private void CalcAxis()
	{
		// Unlike the other boxes, both axes run from the negative half-scale to the positive one,
		// before the local yaw and world position are applied.
		mAxis1Start = new Vector3(0, 0, -transform.localScale.z * 0.5f);
		mAxis1End = new Vector3(0, 0, transform.localScale.z * 0.5f);
		mAxis2Start = new Vector3(-transform.localScale.x * 0.5f, 0, 0);
		mAxis2End = new Vector3(transform.localScale.x * 0.5f, 0, 0);
		
		mAxis1Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxis1Start;
		mAxis1End = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxis1End;		
		mAxis1Start += transform.position;
		mAxis1End += transform.position;

		mAxis2Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxis2Start;
		mAxis2End = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxis2End;	
		mAxis2Start += transform.position;
		mAxis2End += transform.position;
	}
	
	
	
	/// <summary>
	/// Recomputes the axes, then draws the active icon and both projected points.
	/// </summary>
	public override void OnDrawGizmosSelected() 
	{
		CalcAxis();
		
		if (IsActive())
		{

			Vector3 pos = this.transform.position;
			pos.y += (this.transform.localScale.y * 0.5f);
			Gizmos.DrawIcon(pos, "active_camera.png", false); 
		}

		Gizmos.color = Utils.darkPurple;
		Gizmos.DrawSphere(mClosestPoint1, 1);		

		Gizmos.color = Utils.purple;
		Gizmos.DrawSphere(mClosestPoint2, 1);		


		Vector3 v3Start = Vector3.zero;
		Color c = Utils.purple;
		float colorIncrease = 0.5f/mCameraSettings.Length;

		
		for (int i = 0; i < mCameraSettings.Length; i++)
		{
			CameraSettingData csd = mCameraSettings[i];
			c.r += colorIncrease;
			c.g += colorIncrease;
			c.b += colorIncrease;
			Gizmos.color = c;
			

			v3Start = new Vector3(1, 0, 0);
			v3Start = Quaternion.Euler(0, csd.ForwardVectorRotation, 0) * v3Start;
			v3Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * v3Start;
			v3Start *= 10;
		}
		




	}



}
