using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fires a different event when a listened-for event reaches a given count.
/// </summary>
public class EventRemapper : MonoBehaviour, IEventListener {

    // public list of events to remap
    [System.Serializable]
    public class EventRemapperData
    {
        public string ListenForEvent;
        public int TriggerAtCount;
        public string TriggerEvent;
    }

    private class RuntimeEventRemapperData
    {
        public Dictionary<int, string> RemappedEvent;
        public int EventTriggeredCount;
    }

    public EventRemapperData[] EventsToRemap;

    private Dictionary<string, RuntimeEventRemapperData> mRuntimeEventsToRemap = new Dictionary<string, RuntimeEventRemapperData>();
    
	// Use this for initialization
	void Start () {

        ConvertToRuntimeData();
        RegisterEvents();
	}

    void OnDestroy()
    {
        RemoveEvents();
    }

    /// <summary>
    /// ConvertToRuntimeData to RuntimeData format, which is
    /// a lookup key of event name, with the event count as the
    /// subkey to lookup the event to triger.
    /// </summary>
    void ConvertToRuntimeData()
    {
        // Each count may appear only once per event name; a duplicate count makes Add throw.
        foreach (EventRemapperData erd in EventsToRemap)
        {
            RuntimeEventRemapperData data;
            if (!mRuntimeEventsToRemap.ContainsKey(erd.ListenForEvent))
            {
                data = new RuntimeEventRemapperData();
                data.EventTriggeredCount = 0;
                data.RemappedEvent = new Dictionary<int, string>();
                mRuntimeEventsToRemap[erd.ListenForEvent] = data;
            }
            else
            {
                data = mRuntimeEventsToRemap[erd.ListenForEvent];
            }

            // Counts are 1-based: TriggerAtCount 1 fires on the first occurrence, 3 on the third.
            // A count of 0 or less never fires.
            data.RemappedEvent.Add(erd.TriggerAtCount, erd.TriggerEvent);
        }
    }

	void RegisterEvents()
    {
        foreach (string eventString in mRuntimeEventsToRemap.Keys)
        {
            EventManager.GetInstance().AddListener(eventString, this);
        }
    }

    void RemoveEvents()
    {
        foreach (string eventString in this.mRuntimeEventsToRemap.Keys)
        {
            EventManager.GetInstance().RemoveListener(eventString, this);
        }
    }


    public void OnEvent(string eventString, string userData)
    {
		if(mRuntimeEventsToRemap.ContainsKey(eventString))
		{
            // look up the event to map it to
            RuntimeEventRemapperData data = mRuntimeEventsToRemap[eventString];

            // get count of times event has been triggered
            int count = data.EventTriggeredCount;
            // The counter never resets, so each remapped event fires at most once.
            count++;
            data.EventTriggeredCount = count;

            if (data.RemappedEvent.ContainsKey(count))
            {
                // trigger remapped event
                string triggerEvent = data.RemappedEvent[count];
                // The remapped event carries no user data.
                EventManager.GetInstance().TriggerEvent(triggerEvent, null);
            }            	
		}
		
	}
	
}
