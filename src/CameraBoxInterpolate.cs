/*
 * Maps a position inside the box to camera settings by projecting it onto the box's local Z axis
 * and blending between keyframes placed along that axis. Awake builds the axis in world space
 * once. Each SetPosition then runs CalcVectorInfo, which turns the projected point into a 0 to 1
 * fraction, asks GetCameraSettingData for the keyframes on either side, and linearly interpolates
 * height, distance, look-at values, FOV and yaw into the inherited fields. GetCameraSettingData
 * refills one reused array, so a returned pair is only valid until the next lookup.
 */
using System;
using UnityEngine;



public class CameraBoxInterpolate : CameraBox
{
	public int NumCameraSettings;
	public bool[] mInspectorFoldOuts = new bool[1];
	/// <summary>
	/// Keyframes sorted by Normalized, a percentage (0 to 100) of the way from axis start to end;
	/// at least one entry is required because index 0 is read unconditionally.
	/// </summary>
	public CameraSettingData[] mCameraSettings;

	private CameraSettingData[] mCSDs = new CameraSettingData[2]; // allocate just one time

	private Vector3 mAxisStart = new Vector3();
	private Vector3 mAxisEnd = new Vector3();
	private float  mAxisDistance = 0;

	private Vector3 mClosestPoint;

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
		mClosestPoint = Utils.closestPointOnLine(mAxisStart, mAxisEnd, mPosInBox, true);
 
		// Distance from the start over the axis length, e.g. 30 units along a 100-unit axis gives
		// 0.3.
		float dist = (mClosestPoint - mAxisStart).magnitude;
		float normalized = dist / mAxisDistance;


		CameraSettingData[] csd = GetCameraSettingData(normalized);
			
		if (csd[0] != null && csd[1] != null)
		{
			float fwdVecRot = 0.0f;
			float csd0Normalized = (float) csd[0].Normalized/100.0f;
			float csd1Normalized = (float) csd[1].Normalized/100.0f;

			// The bounds are equal with one keyframe, or when the point lies before the first or
			// past the last keyframe; that keyframe is used as is, and t would otherwise divide by
			// zero.
			if (csd0Normalized == csd1Normalized)
			{
				Transform tf = this.transform;

				float y = tf.localEulerAngles.y;
				fwdVecRot = csd[0].ForwardVectorRotation + y;
			
				mfHeight 			= csd[0].Height;
				mfDistance 			= csd[0].Distance;
				mfLookAtHeight 		= csd[0].LookAtHeight;
				mfLookAtLROffset 	= csd[0].LookAtLROffset;
				mFOV 				= csd[0].FOV;
			}
			else
			{
				// Keyframes at 0 and 50 with normalized 0.3 give t = 0.3/0.5 = 0.6, so heights 20
				// and 40 blend to 32.
				float t = (normalized - csd0Normalized)/(csd1Normalized - csd0Normalized);

				Transform tf = this.transform;

				float y = tf.localEulerAngles.y;
				float fwdVecRot1 = csd[0].ForwardVectorRotation + y;
				float fwdVecRot2 = csd[1].ForwardVectorRotation + y;
				fwdVecRot = (fwdVecRot2-fwdVecRot1) * t + fwdVecRot1;

			
				mfHeight 			= (csd[1].Height - csd[0].Height) * t + csd[0].Height;
				mfDistance 			= (csd[1].Distance - csd[0].Distance) * t + csd[0].Distance;
				mfLookAtHeight 		= (csd[1].LookAtHeight - csd[0].LookAtHeight) * t + csd[0].LookAtHeight;
				mfLookAtLROffset 	= (csd[1].LookAtLROffset - csd[0].LookAtLROffset) * t + csd[0].LookAtLROffset;
				mFOV 				= (csd[1].FOV - csd[0].FOV) * t + csd[0].FOV;

			}


			Transform xtf = Utils.GetTransformTemp();
			xtf.Rotate(new Vector3(0, fwdVecRot + 90, 0));
			mRightVector 	= xtf.right;
			mForwardVector 	= xtf.forward;


		}

	}

	// Assume mCameraSettings are in order of normalized lowest to highest
	// return array of { CameraSettingData1, CameraSettingData2 }
	// the two possibles CameraSettingData that encapsulate the normalized value
	private CameraSettingData[] GetCameraSettingData(float normalized)
	{
		// Slot 0 ends as the last keyframe at or below the value and slot 1 as the first above it;
		// keyframes at 0, 50 and 100 with value 0.3 give {0, 50}, while value 1.0 finds none
		// above, so both slots get 100.
		mCSDs[0] = null;
		mCSDs[1] = null;

		mCSDs[0] = mCameraSettings[0];
		if (mCameraSettings.Length == 1)
		{
			mCSDs[1] = mCameraSettings[0];
			return mCSDs;
		}

		float n = 0;

		foreach(CameraSettingData csd in mCameraSettings)
		{
			n = (float) csd.Normalized/100.0f;

			if (normalized < n)
			{
				mCSDs[1] = csd;
				return mCSDs;
			}
			mCSDs[0] = csd;

		}
		mCSDs[1] = mCameraSettings[mCameraSettings.Length-1];

		return mCSDs;


	}

	public override void SetPosition(Vector3 pos)
	{	
		base.SetPosition(pos);

		CalcVectorInfo();
	}

	private void CalcAxis()
	{
		// The axis runs from +z/2 to -z/2 of the local scale, is turned by the local yaw only, and
		// is then shifted to the world position.
		mAxisStart = new Vector3(0, 0, transform.localScale.z * 0.5f);
		mAxisEnd = new Vector3(0, 0, -transform.localScale.z * 0.5f);

		
		mAxisStart = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxisStart;
		mAxisEnd = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * mAxisEnd;
		
		mAxisStart += transform.position;
		mAxisEnd += transform.position;
		
		mAxisDistance = (mAxisEnd - mAxisStart).magnitude;
		
	}
	
	
	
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
		Gizmos.DrawSphere(mClosestPoint, 1);		
		
		Gizmos.DrawLine(mAxisStart, mAxisEnd);
		Gizmos.DrawWireSphere(mAxisStart, 2);
		Gizmos.DrawWireSphere(mAxisEnd, 2);


		
		Vector3 v3Start = Vector3.zero;
		if (mCameraSettings.Length == 1)
		{
			Gizmos.color = Utils.makeColor(255, 128, 255); // pink;

			CameraSettingData csd = mCameraSettings[0];
			v3Start = new Vector3(1, 0, 0);
			v3Start = Quaternion.Euler(0, csd.ForwardVectorRotation, 0) * v3Start;
			v3Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * v3Start;
			v3Start *= 10;
			
			Gizmos.DrawSphere(mAxisStart, 1);
			Gizmos.DrawRay(mAxisStart, v3Start);


		}
		else if (mCameraSettings.Length >= 2)
		{
			float d = 0.0f;
			Vector3 v3WorldPos1 = mAxisStart;
			Vector3 v3Dir = (mAxisEnd - mAxisStart).normalized;

			Color c = Utils.purple;
			// Each keyframe brightens the base purple by 0.5/count per channel; four keyframes
			// step by 0.125.
			float colorIncrease = 0.5f/mCameraSettings.Length;

			
			for (int i = 0; i < mCameraSettings.Length; i++)
			{
				c.r += colorIncrease;
				c.g += colorIncrease;
				c.b += colorIncrease;
				Gizmos.color = c;

				CameraSettingData csd = mCameraSettings[i];
				// Places the keyframe at its percentage of the axis length, matching how
				// CalcVectorInfo measures from mAxisStart.
				d = (float) csd.Normalized/100.0f * mAxisDistance; 
				v3WorldPos1 = mAxisStart + (v3Dir * d);
				v3Start = new Vector3(1, 0, 0);
				v3Start = Quaternion.Euler(0, csd.ForwardVectorRotation, 0) * v3Start;
				v3Start = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * v3Start;
				v3Start *= 10;
				
				Gizmos.DrawSphere(v3WorldPos1, 1);
				Gizmos.DrawRay(v3WorldPos1, v3Start);
			}
		}
		




	}



}
