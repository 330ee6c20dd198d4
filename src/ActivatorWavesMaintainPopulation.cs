/*
 * Keeps a set number of targets alive by drawing them from the activators in order. Start puts
 * every activator into population mode, and the trigger enter builds their entries. Each frame the
 * live targets across all activators are counted, and the shortfall is filled through NextEnemy.
 * When an activator runs out, the next one supplies the new target count, and after the last one
 * this object destroys itself.
 */
using UnityEngine;
using System;

public class ActivatorWavesMaintainPopulation : Triggerable 
{
	[Serializable]
	public class ActivatorData
	{
		public Activator activator;
		public int currentPopulation;
	}

	public ActivatorData[] mActivators;
	private NetworkView mNetworkView;

	private int mMaintainPopulation;
	private bool mbOn;
	private bool mbTriggered;
	private int mCurrentActivator = -1;

	// Use this for initialization
	void Start () 
	{
		mNetworkView = this.gameObject.GetComponent<NetworkView> ();
		foreach (var act in mActivators)
		{
			act.activator.SetModeForMaintainPopulation();
		}
	}

	void NextEnemy()
	{
		// A failed spawn only moves to the next activator, so that frame adds one target fewer
		// than the shortfall.
		bool spawned = mActivators[mCurrentActivator].activator.SpawnNextTarget ();
		if (!spawned) 
		{
			++mCurrentActivator;
			if (mCurrentActivator < mActivators.Length) 
			{
				mMaintainPopulation = mActivators [mCurrentActivator].currentPopulation;
			}
			else
			{
				mbOn = false;
				GameObject.Destroy (gameObject);
			}
		}
	}
	// Update is called once per frame
	void Update ()
	{
		if (mActivators.Length == 0)
			return;
		
		if (mbOn)
		{
			if (mCurrentActivator == -1)
			{
				mCurrentActivator = 0;
				mMaintainPopulation = mActivators[mCurrentActivator].currentPopulation;
			}
			int currentPopulation = GetCurrentPopulation();
			// With a target of 3 and 1 alive, this calls NextEnemy twice; mbOn going false stops
			// the loop after the object is destroyed.
			for (int i = mMaintainPopulation - currentPopulation; i > 0 && mbOn; --i)
			{
				NextEnemy();
			}
		}
	}

	private int GetCurrentPopulation()
	{
		int count = 0;
		for (int i = 0; i < mActivators.Length; ++i) 
		{
			int alive = mActivators [i].activator.GetAliveCount ();
			count += alive;
		}
			
		return count;
	}

	#region implemented abstract members of Triggerable
	public override void OnTriggerSwitchEnter ()
	{
		mbOn = true;
		if (!mbTriggered)
		{
			foreach (var act in mActivators)
			{
				// This builds each activator's entries, which SpawnNextTarget needs before it can
				// activate any of them.
				act.activator.OnTriggerSwitchEnter();
			}
			mbTriggered = false;

		}
	}
	public override void OnTriggerSwitchExit ()
	{
		mbOn = false;
	}
	public override NetworkView GetNetworkView ()
	{
		return mNetworkView;
	}
	#endregion
}
