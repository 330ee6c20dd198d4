/*
 * Animates a foot switch plate. On switch enter it slides from wherever it is toward the rest
 * position plus DownOffset, and on exit it slides back to the rest position captured in Awake.
 */
using UnityEngine;

public class FootSwitchVisual : Triggerable
{
	public Vector3 DownOffset = new Vector3(0, -0.4f, 0);
	public float DownAnimationDuration = 0.5f;
	public float UpAnimationDuration = 1.0f;

	Vector3 mStartPosition;
	float mfTimer = 0.0f;
	float mfDuration = 0.0f;
	Vector3 mPos1;
	Vector3 mPos2;
	NetworkView mNetworkView;
	
	void Awake()
	{
		mStartPosition = transform.localPosition;
		mNetworkView = gameObject.GetComponent<NetworkView>();
	}
	
	void Update()
	{
		// A duration of 0 means idle. With a duration of 0.5, the plate is halfway after 0.25 s.
		// Each move starts from the current position, so a reversed press continues without a
		// jump.
		if (mfDuration > 0.0f)
		{
			mfTimer += Time.deltaTime;
			mfTimer = Mathf.Min(mfDuration, mfTimer);
			Vector3 pos = Vector3.Lerp(mPos1, mPos2, mfTimer / mfDuration);
			transform.localPosition = pos;
			
			if (mfTimer >= mfDuration)
			{
				mfDuration = 0.0f;
			}
		}
	}
	
	public override void OnTriggerSwitchEnter()
	{
		mfTimer = 0.0f;
		mfDuration = DownAnimationDuration;
		mPos1 = transform.localPosition;
		mPos2 = mStartPosition + DownOffset;
	}
	
	public override void OnTriggerSwitchExit()
	{
		mfTimer = 0.0f;
		mfDuration = UpAnimationDuration;
		mPos1 = transform.localPosition;
		mPos2 = mStartPosition;
	}
	
	public override NetworkView GetNetworkView()
	{
		return mNetworkView;
	}
}
