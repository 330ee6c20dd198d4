/*
 * Slides Gate by OffsetToOpen with a sine ease once SwitchCount enter notifications have arrived,
 * then switches off any child NavMeshObstacle so agents can path through the opening.
 */
using UnityEngine;

public class TriggerableGate : Triggerable 
{
	public Transform Gate;
	public Vector3 OffsetToOpen = new Vector3(0, -10, 0);
	public float OpenAnimDuration = 1;
	public int SwitchCount = 1;
	
	private float mfTimer;
	private bool mbOpen;
	private bool mbTriggered;
	
	private Vector3 mStartPos = Vector3.zero;
	private Vector3 mEndPos = Vector3.zero;
	
	void Update()
	{
		if (mbTriggered && mbOpen == false)
		{
			mfTimer += Time.deltaTime;
			float fInterpPercent = mfTimer / OpenAnimDuration;
			// Clamped before easing so the ease never receives more than 1; once it reaches 1 the
			// gate counts as open and Update stops moving it.
			fInterpPercent = Mathf.Min(fInterpPercent, 1);
			fInterpPercent = Utils.SineEaseInOut(0, 1, fInterpPercent, 1);
			
			Gate.localPosition = Vector3.Lerp(mStartPos, mEndPos, fInterpPercent);
			
			if (fInterpPercent >= 1)
			{
				mbOpen = true;
				NavMeshObstacle NavObstacle = GetComponentInChildren<NavMeshObstacle>();
				if (NavObstacle != null)
				{
					NavObstacle.carving = false;
					NavObstacle.gameObject.SetActive(false);
				}
			}
		}
	}

	public override void OnTriggerSwitchEnter()
	{
		if (SwitchCount > 0 && mbTriggered == false)
		{			
			// Each enter lowers the count, and exits are not overridden, so it never rises again;
			// with SwitchCount 3 the third enter starts opening from the gate's position at that
			// moment.
			--SwitchCount;
			
			if (SwitchCount == 0)
			{
				mbTriggered = true;
				mStartPos = Gate.localPosition;
				mEndPos = Gate.localPosition + OffsetToOpen;
			}
		}
	}

	public override NetworkView GetNetworkView() { return null; }
}
