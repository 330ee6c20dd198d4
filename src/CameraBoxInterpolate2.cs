/*
 * Blends camera settings from two keyframed axes through the box: axis 1 along its local Z and
 * axis 2 along its local X, both built by CalcAxis in world space. Each SetPosition runs
 * CalcVectorInfo. It projects the position onto axis 1 and interpolates the bracketing keyframes
 * into the inherited fields, does the same for axis 2 into locals, and then sets every output to
 * the midpoint of the two results. Each axis has its own reused two-slot array and lookup method,
 * and the two differ only in the keyframe list they read.
 */
using System;
using UnityEngine;



public class CameraBoxInterpolate2 : CameraBox
{


	public int NumAxis1CameraSettings = 2;
	public bool[] mAxis1InspectorFoldOuts = new bool[1];
	/// <summary>
	/// Axis 1 keyframes, sorted by Normalized percentage from mAxis1Start (+z/2) toward mAxis1End
	/// (-z/2); the list must hold at least one entry.
	/// </summary>
	public CameraSettingData[] mAxis1CameraSettings;

	public int NumAxis2CameraSettings = 2;
	public bool[] mAxis2InspectorFoldOuts = new bool[1];
	/// <summary>
	/// Axis 2 keyframes, sorted the same way from mAxis2Start (+x/2) toward mAxis2End (-x/2); the
	/// list must hold at least one entry.
	/// </summary>
	public CameraSettingData[] mAxis2CameraSettings;
	
	private CameraSettingData[] mAxis1CSDs = new CameraSettingData[2]; // allocate just one time
	private CameraSettingData[] mAxis2CSDs = new CameraSettingData[2]; // allocate just one time
	
	private Vector3 mAxis1Start = new Vector3();
	private Vector3 mAxis1End = new Vector3();
	private float  mAxis1Distance = 0;

	private Vector3 mAxis2Start = new Vector3();
	private Vector3 mAxis2End = new Vector3();
	private float  mAxis2Distance = 0;

	/// <summary>
	/// Outline points for the editor gizmo, set by CalcAxis from the X values of the axis 2 ends
	/// and the Z values of the axis 1 ends, at the height of the axis 1 start.
	/// </summary>
	private Vector3 mDebugDrawPt1 = new Vector3(); 
	private Vector3 mDebugDrawPt2 = new Vector3();
	private Vector3 mDebugDrawPt3 = new Vector3(); 
	private Vector3 mDebugDrawPt4 = new Vector3();
	

	
	/// <summary>
	/// The last projected point on each axis; the gizmo draws only the axis 1 point.
	/// </summary>
	private Vector3 mAxis1ClosestPoint;
	private Vector3 mAxis2ClosestPoint;
	
	[Serializable]
	public class CameraSettingData 
	{
		public float ForwardVectorRotation = 0;
		public float Height = 20;
		public float Distance = 60; 
		public float LookAtHeight = 5;
		public float LookAtLROffset = 0;
		public float FOV = 30; 
		
		[Range(0.0f, 100.0f)] public float Normalized = 0.0f;
		public int DebugIndex = 0;
		
		public override string ToString()
		{
			return "i: " + DebugIndex + " f: " + ForwardVectorRotation + " h: " + Height + " d: " + Distance + " : " + LookAtHeight + " n: " + Normalized + "\n";
		}
	}
	
	
	
	
	protected override void Awake()
	{
		base.Awake();
		
		CalcAxis();
		
		
	}
	
	protected override void CalcVectorInfo()
	{	
		float fwdRotY1 = 0;
		float fwdRotZ = 0;
		float t2 = 0;
		
		mAxis1ClosestPoint = Utils.closestPointOnLine(mAxis1Start, mAxis1End, mPosInBox, true);
		Transform xtf;
		
		float closestPointDist = (mAxis1ClosestPoint - mAxis1Start).magnitude;
		// Fraction along axis 1, e.g. 25 units from mAxis1Start on an 80-unit axis gives 0.3125.
		float normalized = closestPointDist / mAxis1Distance;
		
		CameraSettingData[] csd = GetAxis1CameraSettingData(normalized);
		
		if (csd[0] != null && csd[1] != null)
		{
			float csd0Normalized = (float) csd[0].Normalized/100.0f;
			float csd1Normalized = (float) csd[1].Normalized/100.0f;
			
			// Equal bounds come from a single keyframe or from a point outside the first-to-last
			// keyframe range; that keyframe is copied, so t2 never divides by zero.
			if (csd0Normalized == csd1Normalized)
			{
				Transform tf = this.transform; 
				
				float y = tf.localEulerAngles.y;
				fwdRotY1 = (float) csd[0].ForwardVectorRotation + y;
				
				mfHeight 			= csd[0].Height;
				mfDistance 			= csd[0].Distance;
				mfLookAtHeight 		= csd[0].LookAtHeight;
				mfLookAtLROffset 	= csd[0].LookAtLROffset;
				mFOV 				= csd[0].FOV;
			}
			else
			{
				// With keyframes at 20% and 60% and normalized 0.5, t2 = 0.3/0.4 = 0.75, so FOVs
				// 30 and 50 give 45.
				t2 = (normalized - csd0Normalized)/(csd1Normalized - csd0Normalized);
				
				Transform tf = this.transform; 
				
				float y = tf.localEulerAngles.y;
				float fwdVecRot1 = csd[0].ForwardVectorRotation + y;
				float fwdVecRot2 = csd[1].ForwardVectorRotation + y;
				fwdRotY1 = (fwdVecRot2-fwdVecRot1) * t2 + fwdVecRot1;
				
				mfHeight 			= (csd[1].Height - csd[0].Height) * t2 + csd[0].Height;
				mfDistance 			= (csd[1].Distance - csd[0].Distance) * t2 + csd[0].Distance;
				mfLookAtHeight 		= (csd[1].LookAtHeight - csd[0].LookAtHeight) * t2 + csd[0].LookAtHeight;
				mfLookAtLROffset 	= (csd[1].LookAtLROffset - csd[0].LookAtLROffset) * t2 + csd[0].LookAtLROffset;
				mFOV 				= (csd[1].FOV - csd[0].FOV) * t2 + csd[0].FOV;
				
			}
			
			
			xtf = Utils.GetTransformTemp();
			xtf.Rotate(new Vector3(0, fwdRotY1 + 90, 0));
			mRightVector 	= xtf.right;
			mForwardVector 	= xtf.forward;
			
			
		}


		// Axis 2 results go into locals seeded with the CameraSettingData defaults (height 20,
		// distance 60, look-at height 5, offset 0, FOV 30). fwdRotY2, fwdRotY3, fwdRotY4,
		// lookAtLROffset2 and fwdRotZ2 hold height, distance, look-at height, left-right offset
		// and FOV, and fwdRotZ holds the axis 2 yaw.
		float fwdRotY2 = 20;
		float fwdRotY3 = 60;
		float fwdRotY4 = 5;
		float lookAtLROffset2 = 0;
		float fwdRotZ2 = 30;

		mAxis2ClosestPoint = Utils.closestPointOnLine(mAxis2Start, mAxis2End, mPosInBox, true);
		
		float closestPointDist2 = (mAxis2ClosestPoint - mAxis2Start).magnitude;
		// Measured against the length of axis 2, which comes from the box's X scale.
		float normalized2 = closestPointDist2 / mAxis2Distance;
		
		CameraSettingData[] csd2 = GetAxis2CameraSettingData(normalized2);
		
		if (csd2[0] != null && csd2[1] != null)
		{
			float csd0Normalized2 = (float) csd2[0].Normalized/100.0f;
			float csd1Normalized2 = (float) csd2[1].Normalized/100.0f;
			
			// The same single-keyframe or out-of-range case as for axis 1, copying one keyframe.
			if (csd0Normalized2 == csd1Normalized2)
			{
				Transform tf = this.transform; 
				
				float y = tf.localEulerAngles.y;
				fwdRotZ = (float) csd2[0].ForwardVectorRotation + y;

				fwdRotY2= csd2[0].Height;
				fwdRotY3 = csd2[0].Distance;
				fwdRotY4 = csd2[0].LookAtHeight;
				lookAtLROffset2 = csd2[0].LookAtLROffset;
				fwdRotZ2 = csd2[0].FOV;
			}
			else
			{
				// t2 is reused here for axis 2, then fixed at 0.5 for the final blend.
				t2 = (normalized2 - csd0Normalized2)/(csd1Normalized2 - csd0Normalized2);
				
				Transform tf = this.transform; 
				
				float y = tf.localEulerAngles.y;
				float fwdVecRot1 = csd2[0].ForwardVectorRotation + y;
				float fwdVecRot2 = csd2[1].ForwardVectorRotation + y;
				fwdRotZ = (fwdVecRot2-fwdVecRot1) * t2 + fwdVecRot1;

				fwdRotY2 	= (csd2[1].Height - csd2[0].Height) * t2 + csd2[0].Height;
				fwdRotY3 	= (csd2[1].Distance - csd2[0].Distance) * t2 + csd2[0].Distance;
				fwdRotY4 	= (csd2[1].LookAtHeight - csd2[0].LookAtHeight) * t2 + csd2[0].LookAtHeight;
				lookAtLROffset2 = (csd2[1].LookAtLROffset - csd2[0].LookAtLROffset) * t2 + csd2[0].LookAtLROffset;
				fwdRotZ2 	= (csd2[1].FOV - csd2[0].FOV) * t2 + csd2[0].FOV;
				
			}
			
			
			xtf = Utils.GetTransformTemp();
			xtf.Rotate(new Vector3(0, fwdRotZ + 90, 0));
			mRightVector 	= xtf.right;
			mForwardVector 	= xtf.forward;
			
			
		}

		// A weight of 0.5 makes every output the plain average of the two axes: axis 1 height 20
		// and axis 2 height 40 give 30, and yaws 10 and 50 give 30.
		t2 = .5f;

		fwdRotY1 = (fwdRotZ - fwdRotY1) * t2 + fwdRotY1;

		mfHeight 			= (fwdRotY2 - mfHeight) * t2 + mfHeight;
		mfDistance 			= (fwdRotY3 - mfDistance) * t2 + mfDistance;
		mfLookAtHeight 		= (fwdRotY4 - mfLookAtHeight) * t2 + mfLookAtHeight;
		mfLookAtLROffset 	= (lookAtLROffset2 - mfLookAtLROffset) * t2 + mfLookAtLROffset;
		mFOV 				= (fwdRotZ2 - mFOV) * t2 + mFOV;




		// The averaged yaw plus 90 degrees is applied to a shared temporary transform, whose right
		// and forward axes become the box's movement vectors.
		xtf = Utils.GetTransformTemp();
		xtf.Rotate(new Vector3(0, fwdRotY1 + 90, 0));
		mRightVector 	= xtf.right;
		mForwardVector 	= xtf.forward;

	}
	
	// Assume mCameraSettings are in order of normalized lowest to highest
	// return array of { CameraSettingData1, CameraSettingData2 }
	// the two possibles CameraSettingData that encapsulate the normalized value
	private CameraSettingData[] GetAxis1CameraSettingData(float normalized)
	{
		// Slot 0 ends as the last axis 1 keyframe at or below the value and slot 1 as the first
		// above it; keyframes at 0, 50 and 100 with value 0.7 give {50, 100}.
		mAxis1CSDs[0] = null;
		mAxis1CSDs[1] = null;
		
		mAxis1CSDs[0] = mAxis1CameraSettings[0];
		if (mAxis1CameraSettings.Length == 1)
		{
			mAxis1CSDs[1] = mAxis1CameraSettings[0];
			return mAxis1CSDs;
		}
		
		float n = 0;
		
		foreach(CameraSettingData csd in mAxis1CameraSettings)
		{
			n = (float) csd.Normalized/100.0f;
			
			if (normalized < n)
			{
				mAxis1CSDs[1] = csd;
				return mAxis1CSDs;
			}
			mAxis1CSDs[0] = csd;
			
		}
		// No keyframe lies above the value, so slot 0 already holds the last keyframe and both
		// slots match.
		mAxis1CSDs[1] = mAxis1CameraSettings[mAxis1CameraSettings.Length-1];
		
		return mAxis1CSDs;
		
		
	}

	private CameraSettingData[] GetAxis2CameraSettingData(float normalized)
	{
		// Mirrors the axis 1 lookup over mAxis2CameraSettings, filling mAxis2CSDs.
		mAxis2CSDs[0] = null;
		mAxis2CSDs[1] = null;
		
		mAxis2CSDs[0] = mAxis2CameraSettings[0];
		if (mAxis2CameraSettings.Length == 1)
		{
			mAxis2CSDs[1] = mAxis2CameraSettings[0];
			return mAxis2CSDs;
		}
		
		float n = 0;
		
		foreach(CameraSettingData csd in mAxis2CameraSettings)
		{
			n = (float) csd.Normalized/100.0f;
			
			if (normalized < n)
			{
				mAxis2CSDs[1] = csd;
				return mAxis2CSDs;
			}
			mAxis2CSDs[0] = csd;
			
		}
		mAxis2CSDs[1] = mAxis2CameraSettings[mAxis2CameraSettings.Length-1];
		
		return mAxis2CSDs;
		
		
	}
	
	public override void SetPosition(Vector3 pos)
	{	
		base.SetPosition(pos);
		
		CalcVectorInfo();
	}


	private void CalcAxis()
	{

		// Axis 1 spans the box's Z scale from +z/2 to -z/2, is turned by local yaw only and
		// shifted to the world position; a scale of 100 gives a 100-unit axis.
		mAxis1Start = new Vector3(0, 0, transform.localScale.z * 0.5f);
		mAxis1End = new Vector3(0, 0, -transform.localScale.z * 0.5f);
		
		
		mAxis1Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxis1Start;
		mAxis1End = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxis1End;
		
		mAxis1Start += transform.position;
		mAxis1End += transform.position;
		
		mAxis1Distance = (mAxis1End - mAxis1Start).magnitude;
		
		
		// Axis 2 spans the X scale the same way, so both axes cross at the box centre.
		mAxis2Start = new Vector3(transform.localScale.x * 0.5f, 0, 0);
		mAxis2End = new Vector3(-transform.localScale.x * 0.5f, 0, 0);
		
		
		mAxis2Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxis2Start;
		mAxis2End = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxis2End;
		
		mAxis2Start += transform.position;
		mAxis2End += transform.position;
		
		mAxis2Distance = (mAxis2End - mAxis2Start).magnitude;



		// Corners combine the world X of the axis 2 ends with the world Z of the axis 1 ends, all
		// at the height of the axis 1 start.
		mDebugDrawPt1 = new Vector3(mAxis2Start.x, mAxis1Start.y, mAxis1Start.z); 
		mDebugDrawPt2 = new Vector3(mAxis2End.x, mAxis1Start.y, mAxis1Start.z);
		mDebugDrawPt3 = new Vector3(mAxis2End.x, mAxis1Start.y, mAxis1End.z); 
		mDebugDrawPt4 = new Vector3(mAxis2Start.x, mAxis1Start.y, mAxis1End.z);


	}
	
	
	
	public override void OnDrawGizmosSelected() 
	{
		// Recomputes both axes on each draw so the gizmo follows edits to the transform.
		CalcAxis();
		
		if (IsActive())
		{
			
			Vector3 pos = this.transform.position;
			pos.y += (this.transform.localScale.y * 0.5f);
			Gizmos.DrawIcon(pos, "active_camera.png", false); 
		}
		
		
		Gizmos.color = Utils.darkPurple;
		Gizmos.DrawSphere(mAxis1ClosestPoint, 1);		
		

		// Draws the outline and its corners in dark purple, then each axis with spheres and
		// 10-unit yaw rays for each keyframe.
		Gizmos.DrawLine(mDebugDrawPt1, mDebugDrawPt2);
		Gizmos.DrawLine(mDebugDrawPt2, mDebugDrawPt3);
		Gizmos.DrawLine(mDebugDrawPt3, mDebugDrawPt4);
		Gizmos.DrawLine(mDebugDrawPt4, mDebugDrawPt1);
		Gizmos.DrawWireSphere(mDebugDrawPt1, 2);
		Gizmos.DrawWireSphere(mDebugDrawPt2, 2);
		Gizmos.DrawWireSphere(mDebugDrawPt3, 2);
		Gizmos.DrawWireSphere(mDebugDrawPt4, 2);




		Gizmos.DrawLine(mAxis1Start, mAxis1End);
		Gizmos.DrawWireSphere(mAxis1Start, 2);
		Gizmos.DrawWireSphere(mAxis1End, 2);
		Vector3 v3Start = Vector3.zero;
		if (mAxis1CameraSettings.Length == 1)
		{
			Gizmos.color = Utils.makeColor(255, 128, 255); // pink;
			
			CameraSettingData csd = mAxis1CameraSettings[0];
			v3Start = new Vector3(1, 0, 0);
			v3Start = Quaternion.Euler(0, csd.ForwardVectorRotation, 0) * v3Start;
			v3Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * v3Start;
			v3Start *= 10;
			
			Gizmos.DrawSphere(mAxis1Start, 1);
			Gizmos.DrawRay(mAxis1Start, v3Start);
			
			
		}
		else if (mAxis1CameraSettings.Length >= 2)
		{
			float d = 0.0f;
			Vector3 v3WorldPos1 = mAxis1Start;
			Vector3 v3Dir = (mAxis1End - mAxis1Start).normalized;
			
			Color c = Utils.purple;
			// The brightening step for each keyframe is 0.5/count per channel, e.g. 0.25 for two
			// keyframes.
			float colorIncrease = 0.5f/mAxis1CameraSettings.Length;
			
			
			for (int i = 0; i < mAxis1CameraSettings.Length; i++)
			{
				c.r += colorIncrease;
				c.g += colorIncrease;
				c.b += colorIncrease;
				Gizmos.color = c;
				
				CameraSettingData csd = mAxis1CameraSettings[i];
				// The keyframe's percentage times the axis length gives its distance from
				// mAxis1Start.
				d = (float) csd.Normalized/100.0f * mAxis1Distance; 
				v3WorldPos1 = mAxis1Start + (v3Dir * d);
				v3Start = new Vector3(1, 0, 0);
				v3Start = Quaternion.Euler(0, csd.ForwardVectorRotation, 0) * v3Start;
				v3Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * v3Start;
				v3Start *= 10;
				
				Gizmos.DrawSphere(v3WorldPos1, 1);
				Gizmos.DrawRay(v3WorldPos1, v3Start);
			}
		}




		// Axis 2 is drawn in dark red, while its keyframe markers switch to pink or the
		// brightening purple.
		Gizmos.color = Utils.darkRed;
		Gizmos.DrawLine(mAxis2Start, mAxis2End);
		Gizmos.DrawWireSphere(mAxis2Start, 2);
		Gizmos.DrawWireSphere(mAxis2End, 2);
		Vector3 v3Start2 = Vector3.zero;
		if (mAxis2CameraSettings.Length == 1)
		{
			Gizmos.color = Utils.makeColor(255, 128, 255); // pink;
			
			CameraSettingData csd = mAxis2CameraSettings[0];
			v3Start2 = new Vector3(1, 0, 0);
			v3Start2 = Quaternion.Euler(0, csd.ForwardVectorRotation, 0) * v3Start2;
			v3Start2 = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * v3Start2;
			v3Start2 *= 10;
			
			Gizmos.DrawSphere(mAxis2Start, 1);
			Gizmos.DrawRay(mAxis2Start, v3Start2);
			
			
		}
		else if (mAxis2CameraSettings.Length >= 2)
		{
			float d = 0.0f;
			Vector3 v3WorldPos1 = mAxis2Start;
			Vector3 v3Dir = (mAxis2End - mAxis2Start).normalized;
			
			Color c = Utils.purple;
			float colorIncrease = 0.5f/mAxis2CameraSettings.Length;
			
			
			for (int i = 0; i < mAxis2CameraSettings.Length; i++)
			{
				c.r += colorIncrease;
				c.g += colorIncrease;
				c.b += colorIncrease;
				Gizmos.color = c;
				
				CameraSettingData csd = mAxis2CameraSettings[i];
				d = (float) csd.Normalized/100.0f * mAxis2Distance; 
				v3WorldPos1 = mAxis2Start + (v3Dir * d);
				v3Start2 = new Vector3(1, 0, 0);
				v3Start2 = Quaternion.Euler(0, csd.ForwardVectorRotation, 0) * v3Start2;
				v3Start2 = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * v3Start2;
				v3Start2 *= 10;
				
				Gizmos.DrawSphere(v3WorldPos1, 1);
				Gizmos.DrawRay(v3WorldPos1, v3Start2);
			}
		}
		


		
		
		
		
	}
	
	
	
}
