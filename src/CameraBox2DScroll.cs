/*
 * Treats the box as a scrolling strip: the box's local z scale, turned by its yaw and placed at
 * its position, gives an axis. The camera follows the position passed to SetPosition rather than
 * the argument of GetCameraData, and faces along mForwardVectorRotation plus the box's own yaw.
 * The selected gizmo draws the axis, the last closest point and that direction.
 */
using UnityEngine;

public class CameraBox2DScroll : CameraBox
{
	//collider forward vector using scale
	private Vector3 mAxisStart;
	private Vector3 mAxisEnd;
	private float mAxisDistance;

	private Vector3 mClosestPoint;

	protected override void Awake()
	{
		base.Awake();
		CalcAxis();
	}

	private void CalcAxis()
	{
		// Each end lies half the z scale from the centre. Scale z 40, yaw 0 and position (10,0,0)
		// give start (10,0,20), end (10,0,-20) and a distance of 40.
		mAxisStart = new Vector3(0.0f, 0.0f, transform.localScale.z * 0.5f);
		mAxisEnd = new Vector3(0.0f, 0.0f, -transform.localScale.z * 0.5f);
		mAxisStart = Quaternion.Euler(0.0f, transform.localEulerAngles.y, 0.0f) * mAxisStart;
		mAxisEnd = Quaternion.Euler(0.0f, transform.localEulerAngles.y, 0.0f) * mAxisEnd;
		
		mAxisStart += transform.position;
		mAxisEnd += transform.position;
		
		mAxisDistance = (mAxisEnd - mAxisStart).magnitude;
	}

	/// <summary>
	/// Ignores pos and uses mPosInBox instead, so SetPosition must run first, as
	/// GetCurrentCameraBox does.
	/// </summary>
	public override Vector3[] GetCameraData(Vector3 pos)
	{
		Vector3[] pArray = new Vector3[3];
		
		float fHeight = getHeight();
		float fDistance = getDistance();
		float fLookAtHeight = getLookAtHeight();
		float fLookAtLROffset = getLookAtLROffset();
		
		Vector3 vRight = getRight();

		Vector3 vCameraPosMinusHeight = mPosInBox;
		vCameraPosMinusHeight.y += fLookAtHeight;
		// vRight comes from CalcVectorInfo, which does not include the box's yaw.
		vCameraPosMinusHeight += vRight * fLookAtLROffset;
		
		// In this class only the selected gizmo reads mClosestPoint.
		mClosestPoint = Utils.closestPointOnLine(mAxisStart, mAxisEnd, mPosInBox, true);
		
		Transform trans0 = transform;
		
		// Unlike the base class, the box's yaw is added here, so rotating the box turns the
		// camera. The camera then stands mfDistance back from the look-at point rather than from
		// the raw position.
		float fForward = mForwardVectorRotation + trans0.localEulerAngles.y;

		Transform forwardTemp = Utils.GetTransformTemp();
		forwardTemp.Rotate(new Vector3(0.0f, fForward + 90, 0.0f));

		Vector3 vCameraPos = vCameraPosMinusHeight - (forwardTemp.forward * fDistance);
		vCameraPos.y += fHeight;
		
		pArray[0] = vCameraPos;
		pArray[1] = vCameraPosMinusHeight;
		pArray[2] = new Vector3(mFOV, 0, 0);

		return pArray;
	}

	public override void SetPosition(Vector3 pos)
	{
		base.SetPosition(pos);
		// Rebuilds the vectors on every position update.
		CalcVectorInfo();
	}

	public override void OnDrawGizmosSelected()
	{
		// Recomputed here so that the drawn axis follows the box while it is moved in the editor,
		// whereas Awake computes it only once.
		CalcAxis();
		
		if(IsActive())
		{
			Vector3 pos = transform.position;
			pos.y += transform.localScale.y * 0.5f;
			Gizmos.DrawIcon(pos, "active_camera.png", false);
		}
		
		Gizmos.color = Utils.darkPurple;
		Gizmos.DrawLine(mAxisStart, mAxisEnd);
		Gizmos.DrawWireSphere(mAxisStart, 2.0f);
		Gizmos.DrawWireSphere(mAxisEnd, 2.0f);
		
		Gizmos.color = Utils.deepPink;
		Gizmos.DrawWireSphere(mClosestPoint, 1.0f);
		
		Vector3 rayDir = Vector3.zero;
		rayDir = new Vector3(1, 0, 0);
		rayDir = Quaternion.Euler(0, mForwardVectorRotation, 0) * rayDir;
		rayDir = Quaternion.Euler(0, transform.localEulerAngles.y, 0) * rayDir;
		rayDir *= 10.0f;
		
		Gizmos.color = Utils.pink;
		Gizmos.DrawRay(mAxisStart, rayDir);
	}

}
