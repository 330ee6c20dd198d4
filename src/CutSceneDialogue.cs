/*
 * Shows a cut-scene speech window when its show event fires and destroys itself when the
 * completion event fires. Start hides the object and subscribes to both events. The show handler
 * reactivates the object and opens a portrait window unless the first line is empty or the cut
 * scene is being skipped. It can also stop the local player's movement. On a network server no
 * window opens, and the completion event is raised at once.
 */
using UnityEngine;
using System;

public class CutSceneDialogue: MonoBehaviour, IEventListener
{
	public string   ShowOnEvent;	
	public string   PortraitSpriteName;
	public string   EventOnTextCompletion;
	public string[]	DialogueTexts;
	public string[] EventsOnTextEnd;
	public bool		StopPlayerMovement;
	
	private int mCurrentText;
	
    // Use this for initialization
    void Start() 
	{
		gameObject.SetActive(false);
		RegisterEvents();	
    }

    void RegisterEvents()
    {
        EventManager.GetInstance().AddListener(ShowOnEvent, this); 
        EventManager.GetInstance().AddListener(EventOnTextCompletion, this); 
    }
	
    void RemoveEvents()
    {
		EventManager.GetInstance().RemoveListener(ShowOnEvent, this); 
		EventManager.GetInstance().RemoveListener(EventOnTextCompletion, this); 
    }	
	
	public void setDialogueTexts(string[] texts)
	{
		DialogueTexts = texts;
	}

    public void OnEvent(string eventString, string userData)
    {
		if (this == null)
		{
			return;
		}	
		
		if (ShowOnEvent == eventString)
		{
			if(this!=null)
			{
				gameObject.SetActive(true);
			}
			if (Network.peerType == NetworkPeerType.Server)
			{
				EventManager.GetInstance().TriggerEvent(EventOnTextCompletion, null);
			}
			else if (String.IsNullOrEmpty(DialogueTexts[0]) == false && UIManager.GetInstance().GetHUDWindow().IsCutSceneSkipping() == false)
			{			
				UIManager.GetInstance().ShowSpeechWindowCharacter(DialogueTexts, UIManager.GetInstance().CloseWindow, EventsOnTextEnd, EventOnTextCompletion, PortraitSpriteName);
			}
			if (StopPlayerMovement)
			{
				PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
				if (pb != null)
				{
					pb.stopGotoLocation();
				}	
			}
		}		
		else if (EventOnTextCompletion == eventString)
		{
			if(this!=null)
			{
				Destroy(gameObject);
			}
		}
		
    }
	
	void OnDestroy()
	{
		RemoveEvents();	
	}

}
