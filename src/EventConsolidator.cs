/*
 * Collects the events named in ListenForEvents and, once all have arrived, fires TriggerEvent on
 * the following Update. Start registers with EventManager, OnEvent records arrivals, and Update
 * fires, resets and optionally unregisters.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventConsolidator : MonoBehaviour, IEventListener
{
	public string TriggerEvent;
	public bool TriggerOnlyOnce;


	public List<string> ListenForEvents = new List<string> ();
	HashSet<string> mEvents = new HashSet<string> ();

	bool readyToTrigger = false;
	// Use this for initialization
	void Start ()
	{
		RegisterEvents ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (readyToTrigger) {
			EventManager.GetInstance ().TriggerEvent (TriggerEvent, null);
			readyToTrigger = false;
			// Clearing means every listed event must arrive again before the next trigger.
			mEvents.Clear ();
			if (TriggerOnlyOnce) {
				RemoveEvents ();
			}
		}

	}
	void RegisterEvents ()
	{
		foreach (var i in ListenForEvents) {
			EventManager.GetInstance ().AddListener (i, this);
		}


	}

	void RemoveEvents ()
	{
		foreach (var i in ListenForEvents) {
			EventManager.GetInstance ().RemoveListener (i, this);
		}
	}


	public void OnEvent (string eventString, string userData)
	{
		if (ListenForEvents.Contains (eventString)) {
			mEvents.Add (eventString);
		}
		// The set ignores repeats, so with list A,B, receiving A twice gives count 1; only B then
		// makes 2.
		if (mEvents.Count == ListenForEvents.Count) {

			readyToTrigger = true;
		}
	}
}
