using UnityEngine;

/// <summary>
/// Spins about Y, bobs on local Y and sways on local X, all relative to a start position. Angles
/// are in degrees and speeds in degrees per second.
/// </summary>
public class SpinAndBob : MonoBehaviour
{
	public float XBounceSpeed;
	public float XBounceAmplitude;
	public float SpinSpeed = 1f;
	public float BobSpeed = 1f;
	public float BobAmplitude = 1f;
	public bool RotateAroundLocalAxis;
	public bool StartAtRandomBobHeight;
	public bool IgnorePause;

	public Transform OriginTransform;
	
	//Spin amount in degrees
	private float mfSpinAngle ;
	//Bob amount in degrees
	private float mfBobAngle ;
	private float mfBounceAngleX ;

	//Base position to start the bob from
	private Vector3 mStartPos ;

	private Vector3 startRot;
	private Vector3 currentRot;
	bool mStartPosSet ;
	
	// Use this for initialization
	void Start ()
	{
		//set up our initial spin position so that all gems arent spinning 
		//at the same point
		if(SpinSpeed != 0)		
			mfSpinAngle = Random.Range (0, 360) ;
		if(StartAtRandomBobHeight == false)
		{
			mfBobAngle = 0 ;
		}
		else
		{
			// A random phase keeps instances from bobbing in step.
			mfBobAngle  = Random.value * 360 ;
		}
		mfBounceAngleX = 0;
		
	}
	
	   
	// Update is called once per frame
	void Update ()
	{
		float deltaTime;
		// Unscaled time keeps the motion going while Time.timeScale is 0.
		if (IgnorePause)
		{
			deltaTime = Time.unscaledDeltaTime;
		}
		else
		{
			deltaTime = Time.deltaTime ;
		}
		
		// An origin is re-read every frame so the motion follows it. Without one, the base is
		// cached on the first Update rather than in Start.
		if (OriginTransform != null)
		{
			mStartPos = OriginTransform.localPosition;
		}
		else if (!mStartPosSet)
		{
			//cache the start position
			mStartPos = transform.localPosition;
			mStartPosSet = true ;	
		}
		
		if (SpinSpeed != 0)
		{
			//increment our "angle" which is used to determine the Y pos
			mfSpinAngle += SpinSpeed * deltaTime;
			if( mfSpinAngle > 360)
			{
				mfSpinAngle -= 360 ;
			}
		}
		
	   // Rotation is incremental: SpinSpeed degrees per second, applied every frame.
	   transform.Rotate(new Vector3(0f, SpinSpeed * deltaTime, 0f), RotateAroundLocalAxis ? Space.Self : Space.World);
		
		Vector3 newPos;
		// With both bob and sway active the whole position is rebuilt from mStartPos. Otherwise it
		// starts from the current local position, so an axis that isn't animated keeps its value.
		if (BobSpeed != 0 && BobAmplitude > 0 && XBounceSpeed != 0 && XBounceAmplitude > 0 )
		{
			newPos = mStartPos ; //can't fetchbecause of the y
		}
		else
		{
			newPos = transform.localPosition ; //can't fetchbecause of the y
		}
		
		if (BobSpeed != 0 && BobAmplitude > 0)
		{
			mfBobAngle += BobSpeed * deltaTime ;
			if (mfBobAngle > 360)
			{
				mfBobAngle -= 360 ;
			}
			// Gives a sine around the start height. For example, BobSpeed 90 is one full cycle
			// every 4 s, swinging mStartPos.y ± BobAmplitude.
			newPos.y = mStartPos.y + (Mathf.Sin (mfBobAngle * Mathf.Deg2Rad) * BobAmplitude);
		}
		
		if (XBounceSpeed != 0 && XBounceAmplitude > 0)
		{
			mfBounceAngleX += XBounceSpeed * deltaTime;
			if( mfBounceAngleX > 360)
			{
				mfBounceAngleX -= 360 ;
			}
			newPos.x = mStartPos.x + (Mathf.Sin(mfBounceAngleX * Mathf.Deg2Rad) * XBounceAmplitude);

		
            transform.localPosition = newPos;
		}
		transform.localPosition = newPos ;
	}
}
