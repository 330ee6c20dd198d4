using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fires a list of events whenever a listened-for event arrives, while this component is enabled.
/// </summary>
public class EventRetrigger : MonoBehaviour, IEventListener {

    // public list of events to retrigger
    [System.Serializable]
    public class EventRetriggerData
    {
        public string ListenForEvent;
        public string[] TriggerEvents;
    }

    public EventRetriggerData[] EventsToRetrigger;

    private Dictionary<string, EventRetriggerData> mRuntimeEventsToRemap = new Dictionary<string, EventRetriggerData>();
    
    private bool disabled;
	// Use this for initialization
	void Start () {

        ConvertToRuntimeData();
        RegisterEvents();
	}

    /// <summary>
    /// OnDestroy can run before Start; then removals are queued for events never added, and
    /// flushing drops them.
    /// </summary>
    void OnDestroy()
    {
        RemoveEvents();
    }

    void OnDisable()
    {
        disabled = true;
    }

    void OnEnable()
    {
        // Listeners stay registered while disabled; the flag gates OnEvent instead.
        if (disabled)
        {
            disabled = false;
        }
    }

    /// <summary>
    /// ConvertToRuntimeData to RuntimeData format, which is
    /// a lookup key of event name to the events to trigger.
    /// </summary>
    void ConvertToRuntimeData()
    {
        foreach (EventRetriggerData erd in EventsToRetrigger)
        {
            // Each ListenForEvent may appear only once; a duplicate name makes Add throw.
            mRuntimeEventsToRemap.Add(erd.ListenForEvent, erd);
        }
    }

	void RegisterEvents()
    {
        foreach (EventRetriggerData erd in EventsToRetrigger)
        {
            EventManager.GetInstance().AddListener(erd.ListenForEvent, this);
        }
    }

    void RemoveEvents()
    {
        foreach (EventRetriggerData erd in EventsToRetrigger)
        {
            EventManager.GetInstance().RemoveListener(erd.ListenForEvent, this);
        }
    }


    public void OnEvent(string eventString, string userData)
    {
        if (mRuntimeEventsToRemap.ContainsKey(eventString) && ! disabled)
        {
            // look up the events to trigger
            EventRetriggerData data = mRuntimeEventsToRemap[eventString];

            foreach (string evt in data.TriggerEvents)
            {
                EventManager.GetInstance().TriggerEvent(evt, null);
            }
        }	
	}	
}
