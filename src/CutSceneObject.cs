/*
 * Shows, hides or destroys its GameObject in response to three named events. Start can hide the
 * object at first. If SendEventsOnlyToThis is set, it appends that object's instance id to each
 * non-empty event name before subscribing. Then only events raised under the suffixed names reach
 * this component.
 */
using UnityEngine;
using System;

public class CutSceneObject: MonoBehaviour, IEventListener
{
	public string 		ShowOnEvent;
	public string 		HideOnEvent;
	public string		DestroyOnEvent;
	public bool	  		StartHidden;
	public GameObject	SendEventsOnlyToThis = null;

    // Use this for initialization
    void Start() 
	{
		if (StartHidden)
		{
			gameObject.SetActive(false);	
		}
		
		if (SendEventsOnlyToThis != null)
		{
			MakeEventsUniqueToGameObject(SendEventsOnlyToThis);	
		}
		RegisterEvents();		
    }
	
	void MakeEventsUniqueToGameObject(GameObject go)
	{
		if (!String.IsNullOrEmpty(ShowOnEvent))
		{
			// For example, "open" with instance id 1234 becomes "open1234".
			ShowOnEvent += go.GetInstanceID();
		}
		if (!String.IsNullOrEmpty(HideOnEvent))
		{
			HideOnEvent += go.GetInstanceID();
		}
		if (!String.IsNullOrEmpty(DestroyOnEvent)) 
		{
			DestroyOnEvent += go.GetInstanceID();
		}
	}

    void RegisterEvents()
    {
        EventManager.GetInstance().AddListener(ShowOnEvent, this);
        EventManager.GetInstance().AddListener(HideOnEvent, this);
        EventManager.GetInstance().AddListener(DestroyOnEvent, this);
    }
	
    void RemoveEvents()
    {
        EventManager.GetInstance().RemoveListener(ShowOnEvent, this);
        EventManager.GetInstance().RemoveListener(HideOnEvent, this);
        EventManager.GetInstance().RemoveListener(DestroyOnEvent, this);
    }	
	
    public void OnEvent(string eventString, string userData)
    {
		if (ShowOnEvent == eventString)
		{
			if (this != null)
			{
				gameObject.SetActive(true);	
			}
		}
		else if (HideOnEvent == eventString)
		{
			if (this != null)
			{
				gameObject.SetActive(false);	
			}
		}
		else if (DestroyOnEvent == eventString)
		{
			// Listeners are removed here because this component has no OnDestroy to unsubscribe
			// them.
			RemoveEvents();	
			if (this != null)
			{
				DestroyObject(gameObject);
			}
		}
    }
    
}
