/*
 * Sets an Animator integer parameter when named events fire. Each AnimationStateData entry maps an
 * event name to a value. Start fetches the Animator and subscribes to every entry's event, and
 * OnDestroy unsubscribes them.
 */
using UnityEngine;
using System;

public class CutSceneAnimationState: MonoBehaviour, IEventListener
{
	[Serializable]
		public class AnimationStateData
	{
		public string	ChangeOnEvent;
		public int		AnimationStateValue;
	}
	
	public AnimationStateData[] States;
	
	private Animator mAnimComponent;
	
    // Use this for initialization
    void Start() 
	{
		mAnimComponent = gameObject.GetComponent<Animator>();
		RegisterEvents();	
    }

    void RegisterEvents()
    {
		foreach(AnimationStateData state in States)
		{
        	EventManager.GetInstance().AddListener(state.ChangeOnEvent, this); 
		}
    }
	
    void RemoveEvents()
    {
		foreach(AnimationStateData state in States)
		{
        	EventManager.GetInstance().RemoveListener(state.ChangeOnEvent, this); 
		}
    }	
	
    void OnDestroy()
    {
		RemoveEvents();
    }

    public void OnEvent(string eventString, string userData)
    {
		// Every matching entry is applied in array order, so when event names repeat the last
		// entry's value wins.
		foreach(AnimationStateData state in States)
		{
			if (state.ChangeOnEvent == eventString)
			{
				mAnimComponent.SetInteger(AnimationStates.sAnimationState, state.AnimationStateValue);
			}
		}
    }
    
}
