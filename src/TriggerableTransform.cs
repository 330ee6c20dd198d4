/*
 * Animates local position, rotation and scale between start and end values, each enabled
 * separately. An enter plays the animation forward and an exit plays it backward; a countdown
 * timer from AnimDuration sets progress, and an enter arriving while already triggered is held
 * until the next backward run ends.
 */
using UnityEngine;

public class TriggerableTransform : Triggerable
{
	public Vector3 StartPosition;
	public Vector3 EndPosition;
	public Vector3 StartRotation;
	public Vector3 EndRotation;
	public Vector3 StartScale = Vector3.one;
	public Vector3 EndScale = Vector3.one;
	public float AnimDuration;
	public bool AnimatePosition = false;
	public bool AnimateRotation = false;
	public bool AnimateScale = false;
	
	private bool mbTriggered = false;
	private bool mbAnimateForward = true;
	private float mfTimer = 0;
	private float mfReverseTimer = 0;
	private bool mbPendingTriggered = false;
	
	void Start () 
	{
		
	}
	
	void Update () 
	{
		animate();
	}
	
	void animate()
	{
		if (mfTimer > 0)
		{		
			mfTimer -= Time.deltaTime;
			mfTimer = Mathf.Max(0, mfTimer);
			
			// Forward progress is the elapsed fraction and backward is the remaining fraction;
			// with AnimDuration 2 and 0.5 s left, forward gives 0.75 and backward 0.25 before
			// easing.
			float percent = mbAnimateForward ? (1-(mfTimer/AnimDuration)) : ((mfTimer/AnimDuration));
			percent = Utils.SineEaseIn(0, 1, percent, 1);
						
			if (AnimatePosition)
			{
				Vector3 newPos = Vector3.Lerp(StartPosition, EndPosition, percent);
				transform.localPosition = newPos;
			}
			
			if (AnimateRotation)
			{
				Vector3 newRot = Vector3.Lerp(StartRotation, EndRotation, percent);
				// Euler angles are lerped per component, so the rotation follows the raw angle
				// values given.
				transform.localEulerAngles = newRot;			
			}
			
			if (AnimateScale)
			{
				Vector3 newScale = Vector3.Lerp(StartScale, EndScale, percent);
				transform.localScale = newScale;				
			}
			
			if (percent >= 1 || percent <= 0)
			{
				mfTimer = 0;
				// Only the end of a backward run clears mbTriggered, so a held enter is replayed
				// here.
				if (mbAnimateForward == false)
				{
					mbTriggered = false;
					if (mbPendingTriggered)
					{
						mbPendingTriggered = false;
						OnTriggerSwitchEnter();
					}
				}
			}
		}
	}
	
	public override void OnTriggerSwitchEnter()
	{
		if (mbTriggered == false)
		{
			mbTriggered = true;
			mbAnimateForward = true;
			if (mfTimer <= 0)
			{
				mfTimer = AnimDuration;
			}
		}
		else
		{
			mbPendingTriggered = true;
		}
	}
	
	public override void OnTriggerSwitchExit()
	{
		mbAnimateForward = false;
		if (mfTimer <= 0)
		{
			mfTimer = AnimDuration;
		}
		else
		{
			// Reversing mid-run keeps the current pose: with AnimDuration 2 and 0.5 s left going
			// forward (progress 0.75), the timer becomes 1.5 and backward progress is 1.5 / 2 =
			// 0.75.
			mfTimer = AnimDuration - mfTimer;
		}		
	}

	public override NetworkView GetNetworkView() { return null; }
}
