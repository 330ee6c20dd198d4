/*
 * Keeps two of the three bridge walkable masks on at any time after the first drop event. Start
 * turns on all three masks. Each drop event then turns off its own bridge's mask and turns the
 * other two back on. The event names are set per instance and all go to one handler.
 */
using UnityEngine;

public class BridgeDrop : MonoBehaviour 
{
	public GameObject Bridges;
	
	// Use this for initialization
	void Start() 
	{
		RegisterEvents();
			
		GameSingletons.GetInstance().EnableWalkableMask("Bridge1");
		GameSingletons.GetInstance().EnableWalkableMask("Bridge2");
		GameSingletons.GetInstance().EnableWalkableMask("Bridge3");		
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	public string DropBridge1Event;
	public string DropBridge2Event;
	public string DropBridge3Event;

	private void RegisterEvents()
	{
		// All three names go to the same OnEvent, which tells them apart only by comparing the
		// name, so the checks there must match these registrations.
		EventManager.GetInstance().AddListener( DropBridge1Event, OnEvent );
		EventManager.GetInstance().AddListener( DropBridge2Event, OnEvent );
		EventManager.GetInstance().AddListener( DropBridge3Event, OnEvent );
	}
	
	public void OnEvent(string eventString, string userData)
	{
		// The branches are tested in order, so if two event fields hold the same name only the
		// first one runs. Each branch leaves only the dropped bridge off: dropping bridge 2 after
		// bridge 1 turns Bridge1 back on.
		if ( eventString == DropBridge1Event )	
		{
			GameSingletons.GetInstance().DisableWalkableMask("Bridge1");
			GameSingletons.GetInstance().EnableWalkableMask("Bridge2");
			GameSingletons.GetInstance().EnableWalkableMask("Bridge3");
		}
		else if ( eventString == DropBridge2Event )
		{
			GameSingletons.GetInstance().DisableWalkableMask("Bridge2");
			GameSingletons.GetInstance().EnableWalkableMask("Bridge1");
			GameSingletons.GetInstance().EnableWalkableMask("Bridge3");
		}
		else if ( eventString == DropBridge3Event )
		{
			GameSingletons.GetInstance().DisableWalkableMask("Bridge3");
			GameSingletons.GetInstance().EnableWalkableMask("Bridge1");
			GameSingletons.GetInstance().EnableWalkableMask("Bridge2");
		}
	}
}
