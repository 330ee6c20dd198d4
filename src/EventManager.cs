/*
 * A single bus that maps event strings to lists of listeners, which are either IEventListener
 * objects or delegates. TriggerEvent calls each listener for the string, then every global
 * listener, and on a server also forwards the event to clients. RemoveListener only queues an
 * entry, and Update's FlushRemovedListeners applies the queue once per frame. Because of this, a
 * listener can unregister during a callback without changing the list being walked, but it may
 * still receive events until the next flush.
 */
using UnityEngine;
using System.Collections.Generic;

// singleton event manager 
public class EventManager : MonoBehaviour {
	
	// public delegate to invoke event
	public delegate void EventDelegate(string eventString, string userData);

	// class structure for event data
	public class EventData{
		public IEventListener mListener;
		public EventDelegate mDelegate;
		
		public EventData(IEventListener listener)
		{
			mListener = listener; 
			mDelegate = null;
		}
		
		public EventData(EventDelegate fn)
		{
			mListener = null;
			mDelegate = fn;
		}
		
		public void TriggerEvent(string eventName, string userData)
		{
			if(mListener != null)
			{
				mListener.OnEvent(eventName, userData);
			}
			else if(mDelegate != null)
			{
				mDelegate(eventName, userData);
			}
		}
		
		public bool isEqual(EventData other)
		{
			// Delegate == compares target and method, so a freshly built delegate for the same
			// method on the same object matches the registered one. This lets callers create a new
			// delegate when removing.
			if((other.mDelegate == this.mDelegate) && 
			   (other.mListener == this.mListener))
			{
				return true;
			}
			return false;
		}
		
	}
	
	private NetworkView mNetworkView = null;
	
	//The singleton instance.
	private static EventManager mSingleton = null;
	private Dictionary<string, List<EventData> > mEvents = new Dictionary<string, List<EventData>>();
	private Dictionary<string, List<EventData> > mRemovedListeners = new Dictionary<string, List<EventData>>();
	private List<EventData> mGlobalListeners = new List<EventData>();
	
	/// <summary>
	/// The first instance constructed becomes the singleton; until then GetInstance returns null.
	/// Later instances leave the singleton unchanged.
	/// </summary>
	public EventManager(){
		if(mSingleton == null){
			mSingleton = this;
			
			if(mNetworkView == null && GameSingletons.GetInstance() != null)
			{
				mNetworkView = GameSingletons.GetInstance().GetNetworkView(); 
			}
    	}
	}
	
	//called to return a reference to the EventManager singleton.
	public static EventManager GetInstance(){
		return mSingleton;	
	}
	

    public void AddListener(string eventString, IEventListener el)
    {
		
		if(!string.IsNullOrEmpty(eventString))
		{
			if(!mEvents.ContainsKey(eventString) )
			{
				mEvents.Add(eventString, new List<EventData>());
			}
	        // Duplicates are allowed. A listener added twice is called twice per trigger, and one
	        // queued removal later drops both, since the flush removes every matching entry.
	        mEvents[eventString].Add( new EventData(el) );
		}

    }
	
    public void AddListener(string eventString, EventDelegate fn)
    {
		
		if(!string.IsNullOrEmpty(eventString))
		{
			if(!mEvents.ContainsKey(eventString) )
			{
				mEvents.Add(eventString, new List<EventData>());
			}
	        mEvents[eventString].Add( new EventData(fn) );
		}

    }

    public void AddGlobalListener(IEventListener el)
    {
        mGlobalListeners.Add(new EventData(el));
    }

    public void RemoveGlobalListener(IEventListener el)
    {
        EventData removed = new EventData(el);
        // Working on a copy leaves any foreach over the old list in TriggerEvent undisturbed.
        mGlobalListeners = new List<EventData>(mGlobalListeners);
        mGlobalListeners.RemoveAll(ed => ed.isEqual(removed));
    }


		
	public void RemoveListener(string eventString, IEventListener el){
		
		if(!string.IsNullOrEmpty(eventString))
		{
			List<EventData> pending = new List<EventData>();
			
			if(mRemovedListeners.ContainsKey(eventString))
			{
				pending = mRemovedListeners[eventString];
			}
			else
			{
				mRemovedListeners.Add(eventString, pending);
			}
			
			// Nothing leaves mEvents here. The entry waits until the next FlushRemovedListeners.
			pending.Add( new EventData(el) );
			mRemovedListeners[eventString] = pending;
		}
		
	}
		
	public void RemoveListener(string eventString, EventDelegate fn){
		
		if(!string.IsNullOrEmpty(eventString))
		{
			List<EventData> pending = new List<EventData>();
			
			if(mRemovedListeners.ContainsKey(eventString))
			{
				pending = mRemovedListeners[eventString];
			}
			else
			{
				mRemovedListeners.Add(eventString, pending);
			}
			
			pending.Add( new EventData(fn) );
			mRemovedListeners[eventString] = pending;
		}
		
	}
		

	public void RemoteTriggerEvent(string eventString, string userData)
	{
		TriggerEvent(eventString, userData);
	}
	
	public void TriggerEvent(string eventString, string userData = null){

		if(!string.IsNullOrEmpty(eventString))
		{
			if(DebugCheats.logEvents)
			{
				Debug.Log(Time.frameCount+" Event Triggered: '" + eventString + "'\n");
			}
			
	        if( mEvents.ContainsKey(eventString) )
	        {
	            foreach( EventData l in mEvents[eventString] )
	            {
	                l.TriggerEvent(eventString, userData);
	            }

                // Global listeners run only for strings that have an entry in mEvents. A string
                // with no per-event registration never reaches them.
                foreach (EventData ed in mGlobalListeners)
                {
                    ed.TriggerEvent(eventString, userData);
                }
	        }
			
			// on server, send event out to all clients
			if(Network.peerType == NetworkPeerType.Server && mNetworkView != null)
			{
				ClientServer cs = GameSingletons.GetInstance().GetClientServer();
				if(cs != null)
				{
					cs.ServerEvent(mNetworkView.viewID, eventString, userData);
				}
			}
		}
    }
	
	public void ClearEvents()
	{
		if(DebugCheats.logEvents)
		{
			Debug.Log("All Events Cleared\n");
		}
		// Pending removals are kept; at the next flush they find no list and are dropped.
		mEvents.Clear();
		mGlobalListeners.Clear();
	}
	
	public void FlushRemovedListeners()
	{
		
		foreach(string eventString in mRemovedListeners.Keys)
		{
			foreach(EventData removedEvent in mRemovedListeners[eventString])
			{
				if(mEvents.ContainsKey(eventString))
				{
					List<EventData> events = mEvents[eventString];
					// Walking backwards keeps indices valid while entries are removed.
					for(int i=events.Count-1; i>=0; i--)
					{
						EventData ed = events[i];
						if(ed.isEqual(removedEvent))
						{
							events.RemoveAt(i);
						}
					}
                    events.Remove(removedEvent);
				}
			}
		}
		
		mRemovedListeners.Clear();
	}
	
	// Update is called once per frame
	void Update () {
		
		FlushRemovedListeners();
		
	}
	
}
