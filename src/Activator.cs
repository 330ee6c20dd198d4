/*
 * Spawns a configured list of target objects on trigger. In wave mode each target is switched on
 * after its activation delay and later sent a disable message after its deactivation delay. In
 * population mode Update does nothing, and an outside caller brings the targets in one at a time
 * through SpawnNextTarget. OnTriggerSwitchEnter builds the per-target entries once from the
 * serialized data. GetAliveCount and AreAllDead let wave controllers poll progress.
 */
using UnityEngine;
using System;

public class Activator : Triggerable
{
	[Serializable]
	public class ActivatorData
	{
		public GameObject Targets;
		public float ActivateDelays;
		public float DeactivateDelays;
	}
	private class TargetObject
	{
		public GameObject mObject;
		public float mfActivateDelay;
		public float mfDeactivateDelay;
		public bool mbActive;
	}

	public ActivatorData[] mActivatorDatas;

	private bool mbOn;
	/// <summary>
	/// Latches after the entries are built, so a later trigger enter does not rebuild them and
	/// restart their delays.
	/// </summary>
	private bool mbTriggered;
	private TargetObject[] mEntries;
	private bool mMaintainPopulation;
	/// <summary>
	/// Starts at -1 so the first SpawnNextTarget call moves to entry 0.
	/// </summary>
	private int mCurrentIndex = -1;

	public void SetModeForMaintainPopulation() { mMaintainPopulation = true; }
	// Use this for initialization
	void Start ()
	{
		// Start only allocates the array with null slots; OnTriggerSwitchEnter fills them, so
		// SpawnNextTarget, GetAliveCount and AreAllDead need a trigger first.
		mEntries = new TargetObject[mActivatorDatas.Length];
		for (int i = 0; i < mActivatorDatas.Length; i++)
		{
			mActivatorDatas [i].Targets.SendMessage ("WillBeEnabledByActivator", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (mMaintainPopulation)
			UpdateMaintainPopulation ();
		else
			UpdateWave ();
	}

	private void UpdateWave()
	{
		if (mbOn && !mbTriggered) 
		{
			for (int i = 0; i < mActivatorDatas.Length; i++)
			{
				ActivatorData dat = mActivatorDatas[i];
				GameObject go = dat.Targets;
				mEntries[i] = new TargetObject();
				mEntries[i].mObject = go;
				mEntries[i].mfActivateDelay = mActivatorDatas[i].ActivateDelays;
				mEntries[i].mfDeactivateDelay = mActivatorDatas[i].DeactivateDelays;
				mEntries[i].mbActive = false;
			}
			mbTriggered = true;
		}

		if (mbTriggered) 
		{
			foreach (TargetObject entry in mEntries)
			{
				if (!entry.mbActive) 
				{
					// A delay of zero or less activates on the first triggered frame; 0.5 with 0.2
					// s frames goes 0.3, 0.1, -0.1, activating on the third frame, and -1 marks it
					// spent.
					if (entry.mfActivateDelay > 0f) 
					{
						entry.mfActivateDelay -= Time.deltaTime;
						if (entry.mfActivateDelay <= 0f) 
						{
							entry.mfActivateDelay = -1f;
							ActivateObject (entry);
						}
					} 
					else 
					{
						ActivateObject (entry);
					}
				} 
				else 
				{
					// Only a positive deactivate delay ever leads to DisabledByActivator; with
					// zero the entry stays active-flagged.
					if (entry.mfDeactivateDelay > 0f) 
					{
						entry.mfDeactivateDelay -= Time.deltaTime;
						if (entry.mfDeactivateDelay <= 0f) 
						{
							entry.mfDeactivateDelay = -1f;
							DeactivateObject (entry);
						}
					}
				} 
			}
		}
	}

	/// <summary>
	/// Ignores both delays and activates one entry per call, returning false once past the last
	/// entry.
	/// </summary>
	public bool SpawnNextTarget()
	{
		mCurrentIndex++;
		if (mCurrentIndex < mEntries.Length) 
		{
			TargetObject entry = mEntries [mCurrentIndex];
			ActivateObject (entry);
			return true;
		}

		return false;
	}
	private void UpdateMaintainPopulation()
	{
	}
	private void ActivateObject(TargetObject entry)
	{
		entry.mObject.SetActive (true);
		entry.mbActive = true;
		entry.mObject.SendMessage ("EnabledByActivator", SendMessageOptions.DontRequireReceiver);
	}
	private void DeactivateObject(TargetObject entry)
	{
		entry.mObject.SendMessage ("DisabledByActivator", SendMessageOptions.DontRequireReceiver);
	}

	public override void OnTriggerSwitchEnter ()
	{
		mbOn = true;
		if (mbOn && !mbTriggered) 
		{
			for (int i = 0; i < mActivatorDatas.Length; i++)
			{
				ActivatorData dat = mActivatorDatas[i];
				GameObject go = dat.Targets;
				mEntries[i] = new TargetObject();
				mEntries[i].mObject = go;
				mEntries[i].mfActivateDelay = mActivatorDatas[i].ActivateDelays;
				mEntries[i].mfDeactivateDelay = mActivatorDatas[i].DeactivateDelays;
				mEntries[i].mbActive = false;
			}
			mbTriggered = true;
		}
	}
	public override void OnTriggerSwitchExit ()
	{
		mbOn = false;
	}
	public override NetworkView GetNetworkView ()
	{
		return null;
	}
	public int GetAliveCount()
	{
		int count = 0;
		foreach (TargetObject entry in mEntries) 
		{
			// Destroyed objects compare equal to null in Unity and are not counted.
			if (entry.mObject != null && entry.mObject.activeSelf)
				count++;
		}
		return count;
	}
	/// <summary>
	/// Returns true when there are no entries. A target still waiting for its activation delay
	/// counts as alive.
	/// </summary>
	public bool AreAllDead()
	{
		foreach (TargetObject entry in mEntries) 
		{
			// An entry holds the result at false only while it has not yet been activated or its
			// object is still active; entries whose object is destroyed are skipped.
			if (entry.mObject != null && (!entry.mbActive || entry.mObject.activeSelf))
				return false;
		}

		return true;
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Utils.deepPink;
		foreach (ActivatorData d in mActivatorDatas)
		{
			GameObject go = d.Targets;
			if (go != null)
			{
				Gizmos.DrawLine(go.transform.position, transform.position);
			}
		}
	}

}
