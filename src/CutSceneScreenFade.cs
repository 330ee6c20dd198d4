/*
 * Fades the screen out or in when named events arrive, then announces that the fade has finished
 * by triggering another named event. Start registers this listener under both trigger names.
 * OnEvent compares the incoming name with each trigger and passes that fade's time and colors to
 * the UI manager. It also passes a completion callback, which raises the matching end event.
 */
using UnityEngine;

public class CutSceneScreenFade : MonoBehaviour, IEventListener
{	
	public string FadeOutOnEvent;
	public string EventOnFadeOutEnd;
	public Color FadeOutStartColor = Color.black;
	public Color FadeOutEndColor = Color.black;
	public float FadeOutTime = 1.0f;
	
	public string FadeInOnEvent;
	public string EventOnFadeInEnd;
	public Color FadeInStartColor = Color.black;
	public Color FadeInEndColor = Color.black;
	public float FadeInTime = 1.0f;
	
	// Use this for initialization
	void Start ()
	{
		RegisterEvents();
	}
	
	private void RegisterEvents()
	{
		EventManager.GetInstance().AddListener(FadeInOnEvent, this);
		EventManager.GetInstance().AddListener(FadeOutOnEvent, this);
	}
	
	private void RemoveEvents()
	{
		EventManager.GetInstance().RemoveListener(FadeInOnEvent, this);
		EventManager.GetInstance().RemoveListener(FadeOutOnEvent, this);
	}
	
	public void OnEvent(string eventString, string userData)
	{
		// If both trigger names are the same, only the fade out runs, because the fade-in check is
		// in the else branch.
		if(FadeOutOnEvent == eventString)
		{
			GameSingletons.GetInstance().GetUIManager().ScreenFadeOut(FadeOutTime,FadeOutStartColor,FadeOutEndColor, OnScreenFadeOutCompleted, null);	
		}
		else if(FadeInOnEvent == eventString)
		{
			GameSingletons.GetInstance().GetUIManager().ScreenFadeIn(FadeInTime,FadeInStartColor,FadeInEndColor, OnScreenFadeInCompleted, null);	
		}
	}
	
	/// <summary>
	/// The UI manager calls this when the fade out completes, and userData is ignored.
	/// </summary>
	private void OnScreenFadeOutCompleted(object userData)
	{
		EventManager.GetInstance().TriggerEvent(EventOnFadeOutEnd);
	}
	
	private void OnScreenFadeInCompleted(object userData)
	{
		EventManager.GetInstance().TriggerEvent(EventOnFadeInEnd);
	}
}
