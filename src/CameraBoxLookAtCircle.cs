/*
 * Produces camera data that circles a look-at point, turning the camera's horizontal direction
 * toward the target by a limited step per call so it swings smoothly around it.
 */
using System;
using UnityEngine;



public class CameraBoxLookAtCircle : CameraBox
{
	public GameObject LookAtGO;
	public Vector3 LookAtPosition;
	public float Smoothing = 0.01f;
	private Vector3 mPreviousDir;
	
	protected override void Awake()
	{
		base.Awake();
		
	}

	
	public override Vector3[] GetCameraData(Vector3 pos)
	{	
		Vector3[] xyz = new Vector3[3];
		
		float hh = getHeight();
		float dd = getDistance();
		float lookAtHeight = getLookAtHeight();
		float lookAtLROffset = getLookAtLROffset();
		
		Vector3 right = getRight();
		Vector3 LookAtPos = LookAtPosition;
		if (LookAtGO != null)
		{
			LookAtPos = LookAtGO.transform.position;
		}
		
		if (mUsePlayerY)
		{
			PlayerBase xx = PlayerManager.GetInstance().GetLocalPlayerBase();
			
			if (xx != null)
			{
				float y = xx.transform.position.y;
				LookAtPos.y = y;
			}
		}
		
		if (lookAtLROffset != 0) 
		{
			LookAtPos += right * lookAtLROffset;
		}
		
		LookAtPos.y += lookAtHeight;
		
		Vector3 newpos;

		Vector3 dirLookAt2Cam = LookAtPos - pos;
		dirLookAt2Cam.y = 0;
		dirLookAt2Cam.Normalize();
		
		// RotateTowards turns the remembered direction by at most Smoothing radians per call, and
		// the result is stored in mPreviousDir for the next call.
		Vector3 dir = Vector3.RotateTowards(mPreviousDir, dirLookAt2Cam, Smoothing, Smoothing);
		dir.y = 0;
		dir.Normalize();
		
		
		mPreviousDir = dir;
		// The camera sits dd behind the look-at point along dir, at pos.y plus the height; the
		// result array holds the position, the look-at point, and the FOV in x.
		newpos = (LookAtPos + (dir * -dd));
		
		newpos.y = pos.y+hh;
		xyz[0] = newpos;
		xyz[1] = LookAtPos;
		xyz[2] = new Vector3(mFOV, 0, 0);
		
		
		return xyz;
	}
	

	public override void SetPosition(Vector3 pos)
	{	
		base.SetPosition(pos);
		
		CalcVectorInfo();
	}

	public override void OnDrawGizmosSelected() 
	{

		if (IsActive())
		{

			Vector3 pos = this.transform.position;
			pos.y += (this.transform.localScale.y * 0.5f);
			Gizmos.DrawIcon(pos, "active_camera.png", false); 
		}




	}



}
