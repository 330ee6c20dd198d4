/*
 * Warps the local player to this object's position and rotation when the named event fires, after
 * Start has registered the listener.
 */
using UnityEngine;

public class CutSceneTeleportPlayer : MonoBehaviour, IEventListener
{	
	public string TeleportPlayerOnEvent;
	
	// Use this for initialization
	void Start ()
	{
		RegisterEvents();
	}
	
	private void RegisterEvents()
	{
		EventManager.GetInstance().AddListener(TeleportPlayerOnEvent, this);
	}
	
	private void RemoveEvents()
	{
		EventManager.GetInstance().RemoveListener(TeleportPlayerOnEvent, this);
	}
	
	public void OnEvent(string eventString, string userData)
	{
		if(TeleportPlayerOnEvent == eventString)
		{
			PlayerBase localPlayer = PlayerManager.GetInstance().GetLocalPlayerBase();
			
			// Warp the player to cutscene position
			if(localPlayer != null && this != null)
			{
				localPlayer.warpToLocation(this.transform.position, transform.rotation);
			}
		}
	}
}
