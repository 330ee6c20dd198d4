/*
 * Turns one named walkable mask on when its enable event arrives and off on its disable event.
 * Both listeners are registered at start, and the enable check wins if both events share a name.
 */
using UnityEngine;

public class EnableNavArea : MonoBehaviour, IEventListener 
{
	
	public string mEvent;
	public string mDisableEvent;
	
	public string mNavAreaName;
	
	// Use this for initialization
	void Start()
	{
		EventManager.GetInstance().AddListener(mEvent, this);
		EventManager.GetInstance().AddListener(mDisableEvent, this);
	}
	
	public void OnEvent(string eventString, string userData)
	{
		if ( eventString == mEvent )	
		{
			GameSingletons.GetInstance().EnableWalkableMask(mNavAreaName);
		}
		else if ( eventString == mDisableEvent)
		{
			GameSingletons.GetInstance().DisableWalkableMask(mNavAreaName);
		}
	}
}
