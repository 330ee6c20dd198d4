/*
 * Chooses which trigger volume drives the camera and supplies that volume's camera placement. A
 * collider on a GameObject named _CameraBoxTrigger that overlaps a box makes the box the shared
 * current box when no box is current or when its priority is strictly higher. Leaving a box clears
 * the current box only if that box was current. Callers get the current box from
 * GetCurrentCameraBox, or pick one by position with GetCamBoxForPos, which scans the array that
 * LevelStart fills. GetCameraData then gives the camera position, the look-at point and the field
 * of view, and derived boxes override it and the virtual getters.
 */
using UnityEngine;

public class CameraBox : MonoBehaviour
{
	public float mfHeight = 20.0f;
	public float mfDistance = 60.0f;

	public float mfLookAtLROffset = 0.0f;

	public float mfLookAtHeight = 5.0f;

	public float mForwardVectorRotation = 90;//in degrees
	public int miPriority = 0;

	public float mFOV = 30.0f;

	protected BoxCollider mCollider;
	
	protected Vector3 mRightVector;
	protected Vector3 mForwardVector;

	protected bool mActive = false;

	/// <summary>
	/// Shared by every box: the box whose settings the camera uses now, or null when there is none.
	/// Only Activate, OnTriggerExit and Update write it.
	/// </summary>
	private static CameraBox mCurrentCameraBox = null;
	private static CameraBox mPreviousCameraBox = null;
	private static CameraBox[] mCamBoxes;

	protected Vector3 mPosInBox;

	protected float mDebugChange_ForwardVectorRotation = 0;

	public bool mUsePlayerY = false;

	public static CameraBox DebugCurrentCameraBox = null;

	/// <summary>
	/// Must run before GetCamBoxForPos, which iterates mCamBoxes. Boxes created after this call are
	/// not in the array.
	/// </summary>
	public static void LevelStart()
	{
		mCamBoxes = FindObjectsOfType(typeof(CameraBox)) as CameraBox[];
	}

	protected virtual void Awake()
	{
		// mCollider stays null when there is no BoxCollider, and containsPoint then returns false.
		mCollider = gameObject.GetComponent<BoxCollider>();
		Rigidbody ourRB = gameObject.GetComponent<Rigidbody>();
		// Unity sends trigger messages only when one of the two colliders has a Rigidbody. Making
		// it kinematic and turning off gravity keeps the box from moving.
		if(ourRB == null)
		{
			ourRB = gameObject.AddComponent<Rigidbody>();
			ourRB.isKinematic = true;
			ourRB.useGravity = false;
		}
	}

	protected virtual void Start()
	{
		// Cached so that Update notices edits to mForwardVectorRotation, including the one
		// CopyCameraBoxDataFrom makes, and rebuilds the vectors.
		mDebugChange_ForwardVectorRotation = mForwardVectorRotation;
		CalcVectorInfo();
	}

	public virtual Vector3[] GetCameraData(Vector3 pos)
	{
		Vector3[] pArray = new Vector3[3];

		float fHeight = getHeight();
		float fDistance = getDistance();
		float fLookAtHeight = getLookAtHeight();
		float fLookAtLROffset = getLookAtLROffset();

		Vector3 vRight = getRight();
		Vector3 vForward = getForward();
		Vector3 vBackwards = vForward * -1.0f;

		Vector3 vCameraPosMinusHeight = pos;
		Vector3 vCameraPos = pos + (vBackwards * fDistance);

		vCameraPosMinusHeight = pos;

		if(fLookAtLROffset != 0.0f)
			vCameraPosMinusHeight = vCameraPosMinusHeight + (vRight * fLookAtLROffset);

		vCameraPosMinusHeight.y += fLookAtHeight;

		// This overwrites the y from the backward step, so the height does not depend on any tilt
		// of the forward vector. Example: pos (0,0,0), forward (0,0,1), distance 60, height 20 and
		// look-at height 5 put the camera at (0,20,-60), looking at (0,5,0).
		vCameraPos.y = pos.y + fHeight;

		pArray[0] = vCameraPos;
		pArray[1] = vCameraPosMinusHeight;
		// Only x carries data, so callers read the field of view from element 2.
		pArray[2] = new Vector3(mFOV, 0, 0);

		return pArray;
	}

	protected virtual void CalcVectorInfo()
	{
		Transform tempObj = Utils.GetTransformTemp();
		
		// Adding 90 makes forward point the way +X does when turned by mForwardVectorRotation,
		// which is the direction the gizmo ray draws.
		tempObj.Rotate(new Vector3(0.0f, mForwardVectorRotation + 90, 0.0f));
		
		mRightVector = tempObj.right;
		mForwardVector = tempObj.forward;
	}

	protected virtual void Update()
	{
		if(mDebugChange_ForwardVectorRotation != mForwardVectorRotation)
		{
			mDebugChange_ForwardVectorRotation = mForwardVectorRotation;
			CalcVectorInfo();
		}
		
		if(IsActive())
		if(DebugCheats.showCameraInfo)
		{
			string sStr = "Priority: " + miPriority +
				"\nHeight: " + mfHeight +
				"\nDistance: " + mfDistance +
				"\nLook At Height: " + mfLookAtHeight +
				"\nForward Vector: " + mForwardVector +
				"\n";

			GameManager.GetInstance().GetUIManager().SetDebugText(sStr);
		}

		// Drops a current box whose GameObject was deactivated, so that another box can become
		// current on its next trigger stay.
		if(mCurrentCameraBox != null)
		if(!mCurrentCameraBox.gameObject.activeInHierarchy)
		{
			mCurrentCameraBox = null;
		}
	}

	public virtual Vector3 getRight()
	{
		return mRightVector;
	}

	public virtual Vector3 getForward()
	{
		return mForwardVector;
	}

	public virtual int getPriority()
	{
		return miPriority;
	}

	public virtual float getHeight()
	{
		return mfHeight;
	}

	public virtual float getDistance()
	{
		return mfDistance;
	}

	public virtual float getLookAtHeight()
	{
		return mfLookAtHeight;
	}

	public virtual float getLookAtLROffset()
	{
		return mfLookAtLROffset;
	}

	public virtual bool containsPoint(Vector3 pos)
	{
		if(mCollider != null)
		if(mCollider.gameObject.activeInHierarchy)
		{
			// Collider.Raycast does not hit a collider from a ray that starts inside it. A hit on
			// a ray aimed at the centre therefore means pos is outside, and a miss means pos is
			// inside.
			Ray boxRay;
			boxRay = new Ray();
			boxRay.origin = pos;
			boxRay.direction = (mCollider.bounds.center - pos).normalized;

			RaycastHit hit;
			if(mCollider.Raycast(boxRay, out hit, float.MaxValue))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		return false;
	}

	public virtual void SetPosition(Vector3 pos)
	{
		mPosInBox = pos;
	}

	public static CameraBox GetCurrentCameraBox(Vector3 pos)
	{
		// Hands the position to the box, and CameraBox2DScroll uses it as its look-at base.
		if(mCurrentCameraBox != null)
		{   
			mCurrentCameraBox.SetPosition(pos);
		}
		return mCurrentCameraBox;
	}

	protected virtual void Activate()
	{
		if(mCurrentCameraBox != null)
		{   
			mPreviousCameraBox = mCurrentCameraBox;

			if(mPreviousCameraBox.IsActive())
				mPreviousCameraBox.SetAsActive(false);
		}
		
		mCurrentCameraBox = this;
		DebugCurrentCameraBox = mCurrentCameraBox;

		SetAsActive(true);
	}

	protected virtual void OnTriggerEnter(Collider other)
	{	
		// Enter reuses the Stay rules so that the priority test also runs on the first overlapping
		// frame.
		if(other.gameObject.name == "_CameraBoxTrigger")
		{
			OnTriggerStay(other);
		}
	}
	
	protected virtual void OnTriggerStay(Collider other)
	{	
		if(other.gameObject.name == "_CameraBoxTrigger")
		{
			if(mCurrentCameraBox != null)
			{
				// Only a strictly higher priority wins. A priority 2 box that overlaps while a
				// priority 1 box is current takes over, but another priority 1 box does not.
				if(miPriority > mCurrentCameraBox.miPriority)
				{
					Activate();
				}
			}
			else
			{
				Activate();
			}
		}
	}

	protected virtual void OnTriggerExit(Collider other)
	{	
		if(other.gameObject.name == "_CameraBoxTrigger")
		{
			// Leaving a box that is not current changes nothing. After the current box is cleared,
			// the next Stay from any box still overlapped makes that box current.
			if(mCurrentCameraBox == this)
			{
				if(IsActive())
				{
					SetAsActive(false);
				}

				mCurrentCameraBox = null;
				DebugCurrentCameraBox = mCurrentCameraBox;
			}
		}
	}

	protected virtual void SetAsActive(bool toggle)
	{
		mActive = toggle;
	}

	protected virtual bool IsActive()
	{
		return mActive;
	}
	
	public virtual void OnDrawGizmosSelected()
	{
		Vector3 rayDir = new Vector3(1, 0, 0);
		rayDir = Quaternion.Euler(0, mForwardVectorRotation, 0) * rayDir;
		rayDir *= 10.0f;
		
		Vector3 pos = transform.position;
		pos.y += transform.localScale.y * 0.5f;
		
		if(IsActive())
		{
			Gizmos.DrawIcon(pos, "active_camera.png", false);
		}
		
		Gizmos.DrawCube(pos, new Vector3(2 , 2 , 2));
		Gizmos.DrawRay(pos, rayDir);
	}

	public static CameraBox GetCamBoxForPos(Vector3 pos)
	{
		CameraBox pReturnBox = null;
		// Because this starts at -1, a box with a priority below 0 is never returned. On a tie the
		// first box found is kept, since the test is strictly greater.
		int iPriority = -1;
		
		foreach(CameraBox camBox in mCamBoxes)
		{
			if(camBox != null)
				if(camBox.containsPoint(pos))
			{
				if(camBox.getPriority()>iPriority || camBox == null)
				{
					pReturnBox = camBox;
					iPriority = camBox.getPriority();
				}
			}
		}

		if(pReturnBox != null)
		if(pReturnBox.GetType() == typeof(CameraBoxInterpolate))
		{
			CameraBoxInterpolate pBox = pReturnBox as CameraBoxInterpolate;
			pBox.SetPosition(pos);
		}

		return pReturnBox;
	}
	
	public static void SetCurrentCameraBox(Vector3 pos)
	{
		CameraBox pCurrentCameraBox = GetCamBoxForPos(pos);
		if(pCurrentCameraBox != null)
		{
			pCurrentCameraBox.Activate();
		}
	}

	/// <summary>
	/// Copies the tuning values but not mUsePlayerY. The vectors catch up on the next Update,
	/// because the cached rotation no longer matches.
	/// </summary>
	public virtual void CopyCameraBoxDataFrom(CameraBox cameraBox)
	{
		mForwardVectorRotation = cameraBox.mForwardVectorRotation;
		
		miPriority = cameraBox.miPriority;
		
		mfHeight = cameraBox.mfHeight;
		mfDistance = cameraBox.mfDistance;
		
		mfLookAtHeight = cameraBox.mfLookAtHeight;
		mfLookAtLROffset = cameraBox.mfLookAtLROffset;
		
		mFOV = cameraBox.mFOV;
	}
}
