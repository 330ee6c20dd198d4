/*
 * A floor tile that reports its ID to a FloorPatternPuzzle when stepped on and switches to the
 * active colour. It reports at most once until a reset. It listens for the lock and reset events:
 * a lock stops further reports, and a reset restores the inactive colour, unlocks the tile and, if
 * it had been stepped on, spins it once about Y.
 */
using UnityEngine;

public class FloorPatternPuzzlePiece : Triggerable
{
	const float kResetTimer = 0.75f;

	public string ResetEvent = null;
	public string LockEvent = null;

	public int ID = 0;
	public FloorPatternPuzzle Puzzle = null;
	public Color InactiveColor;
	public Color ActiveColor;

	bool mbLocked = false;

	bool mbReset = false;
	bool mbActivated = false;
	float mfTimer = 0.0f;

	void Start()
	{
		if (string.IsNullOrEmpty(ResetEvent) == false)
		{
			EventManager.GetInstance().AddListener(ResetEvent, ResetEventDelegate);
		}
		if (string.IsNullOrEmpty(LockEvent) == false)
		{
			EventManager.GetInstance().AddListener(LockEvent, LockEventDelegate);
		}

		Utils.setMaterialColor(gameObject, InactiveColor);
	}

	void OnDestroy()
	{
		// Listeners are removed with the same names and delegates they were added with, so no
		// handler for a destroyed tile stays registered.
		if (string.IsNullOrEmpty(ResetEvent) == false)
		{
			EventManager.GetInstance().RemoveListener(ResetEvent, ResetEventDelegate);
		}
		
		if (string.IsNullOrEmpty(LockEvent) == false)
		{
			EventManager.GetInstance().RemoveListener(LockEvent, LockEventDelegate);
		}
	}

	void Update()
	{
		if (mbReset == true)
		{
			mfTimer -= Time.deltaTime;
			if (mfTimer <= 0.0f)
			{
				mfTimer = 0.0f;
				mbReset = false;
			}

			// t rises from 0 to 1 over kResetTimer, giving one full 360 degree turn; at 0.375 s
			// the raw t is 0.5 before easing.
			float t = mfTimer / kResetTimer;
			t = 1.0f - t;
			t = Utils.NormalizedSineEaseInOut(t);
			Vector3 e = Vector3.zero;
			e.y = Mathf.Lerp(0.0f, 360.0f, t);
			transform.localEulerAngles = e;
		}
	}

	public override void OnTriggerSwitchEnter()
	{
		if (Puzzle != null)
		{
			if (mbLocked == false)
			{
				if (mbActivated == false)
				{
					Utils.setMaterialColor(gameObject, ActiveColor);
					
					Puzzle.pieceWasActivated(ID);
					mbActivated = true;
				}
			}
		}
	}
	
	void LockEventDelegate(string eventString, string userData)
	{
		mbLocked = true;
	}
	
	void ResetEventDelegate(string eventString, string userData)
	{
		Utils.setMaterialColor(gameObject, InactiveColor);
		mbLocked = false;
		if (mbActivated == true)
		{
			mbReset = true;
			mfTimer = kResetTimer;
			mbActivated = false;
		}
	}

	public override NetworkView GetNetworkView()
	{
		return null;
	}
}
