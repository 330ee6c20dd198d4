/*
 * Shows one of several stage objects for a gate, with the index rising as keys, events or dead
 * enemies count up. Reaching the last stage marks the gate opened and can enable a walkable layer.
 * Each key pickup entering the trigger adds one stage, and each listed event adds one, with the
 * last of them opening the gate fully. Enemies open it at once when all are gone.
 */
using UnityEngine;
using System.Collections.Generic;


public class LockedGate : MonoBehaviour, IEventListener 
{
	public GameObject[] Stages;
	public bool OpenedByKeys = false;
	
	public EnemyBase[] OpenedByEnemies;
	
	public string[] OpenedByEvents;
	/// <summary>
	/// -1 leaves the walkable mask unchanged.
	/// </summary>
	public int EnableLayerOnUnlock;

	
	private int mNumKeysReceived = 0;
	private bool mOpened = false;
	List<string> mEventsRemaining;

	private void Start()
	{
		SyncStage();
		
		if(OpenedByEvents.Length > 0)
		{
			mEventsRemaining = new List<string>();
			
			foreach(string eventToListen in OpenedByEvents)
			{
				EventManager.GetInstance().AddListener(eventToListen, this);
				mEventsRemaining.Add(eventToListen);
			}
		}
	}
	
	private void Update()
	{
		if(OpenedByKeys == true)
		{
			// placeholder
		}
		else if(OpenedByEnemies.Length > 0)
		{
			CheckOpenedByEnemies();
		}
		else if(OpenedByEvents.Length > 0)
		{
			// placeholder
		}
	}
	
	private void CheckOpenedByEnemies()
	{
		if(mOpened == false)
		{
			int numOpenTriggers = 0;
			
			foreach(EnemyBase enemy in OpenedByEnemies)
			{
				// A destroyed enemy reference compares equal to null in Unity, so it counts as
				// defeated.
				if(enemy == null || enemy.IsDead())
				{
					numOpenTriggers++;
				}
			}
			
			if(OpenedByEnemies.Length == numOpenTriggers)
			{
				mNumKeysReceived = Stages.Length; // always open the gate no matter how many keys it has
				SyncStage();
			}
		}
	}
	
	private void OnTriggerEnter(Collider other)
	{
		if(mOpened == false)
		{
			PickupGateKey key = other.gameObject.GetComponent<PickupGateKey>();
			
			if(key != null)
			{
				mNumKeysReceived++;
				SyncStage();
			}
		}
	}

	
	public void OnEvent(string eventString, string userData)
	{
		// Runs backward because matched names are removed. Example with 4 stages and 3 events: the
		// first two advance to stages 1 and 2, and the third jumps to stage 3 and opens the gate.
		for(int i = mEventsRemaining.Count - 1; i >= 0 ; --i)
		{
			string eventToListen = mEventsRemaining[i];
			
			if(eventString == eventToListen)
			{
				EventManager.GetInstance().RemoveListener(eventToListen, this);
				mEventsRemaining.Remove(eventToListen);
				if(mEventsRemaining.Count == 0)
				{
					mNumKeysReceived = Stages.Length; // always open the gate no matter how many keys it has
					SyncStage();
				}
				else
				{
					mNumKeysReceived++;
					SyncStage();
				}
			}
		}

	}
	
	private void SyncStage()
	{
		// first disable all the stages
		foreach(GameObject obj in Stages)
		{
			obj.SetActive(false);
		}
		
		// Clamps to the last stage; e.g. 3 stages and 5 keys shows Stages[2] and opens the gate.
		if(mNumKeysReceived >= Stages.Length)
		{
			mNumKeysReceived = Stages.Length - 1;
		}
		
		//then enable corresponding stage
		Stages[mNumKeysReceived].SetActive(true);
		Utils.PlayAnimationRecurse(Stages[mNumKeysReceived]);
		
		// finally check to see if the gate should be opened after this syncing
		if(mNumKeysReceived == Stages.Length - 1)
		{
			mOpened = true;
			if(EnableLayerOnUnlock != -1)
			{
				GameSingletons.GetInstance().EnableWalkableMask(EnableLayerOnUnlock);
			}
		}
	}
}
