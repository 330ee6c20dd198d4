using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lets the player skip a cut scene. While the scene runs (from StartEvent to EndEvent) the HUD
/// shows its skip button. Skipping fades the screen out, replays at once the events RecordCutScene
/// saved for this scene (GameData/CutScenes/CutSceneName.txt: the switches, pickups and the end
/// event the scene would have raised), with the HUD in skipping mode so the scene's own fades and
/// dialogues pass straight through, then fades back in.
/// </summary>
public class SkipCutScene : MonoBehaviour, IEventListener
{
	private const string kCutScenePath = "GameData/CutScenes/";

	public string StartEvent;
	public string EndEvent;
	public string CutSceneName;

	private bool mbPlaying = false;
	private bool mbSkipping = false;
	private float mfFadeDuration = 1.0f;

	void Start()
	{
		EventManager.GetInstance().AddListener(StartEvent, this);
		EventManager.GetInstance().AddListener(EndEvent, this);
	}

	void OnDestroy()
	{
		EventManager.GetInstance().RemoveListener(StartEvent, this);
		EventManager.GetInstance().RemoveListener(EndEvent, this);
		if (mbPlaying)
		{
			ReleaseHud();
		}
	}

	public void OnEvent(string eventString, string userData)
	{
		if (eventString == StartEvent && !mbPlaying)
		{
			mbPlaying = true;
			UIManager.GetInstance().GetHUDWindow().SetCutSceneToSkip(this);
		}
		else if (eventString == EndEvent && mbPlaying)
		{
			mbPlaying = false;
			ReleaseHud();
		}
	}

	/// <summary>
	/// Ignored unless the scene is running and not already being skipped.
	/// </summary>
	public void Skip(float fade)
	{
		if (!mbPlaying || mbSkipping)
		{
			return;
		}
		mbSkipping = true;
		mfFadeDuration = fade;

		UIManager.GetInstance().ScreenFadeOut(fade, Color.black, Color.black, OnSkipFadeOutCompleted, null);
	}

	private void OnSkipFadeOutCompleted(object userData)
	{
		HUDWindow hud = UIManager.GetInstance().GetHUDWindow();
		hud.SetCutSceneSkipping(true);

		// The start event already happened; everything after it is raised now, in recorded order.
		// The recording ends with EndEvent, which closes the scene; it is raised here too if the
		// recording lacks it.
		List<string> events = LoadRecordedEvents();
		bool bEndRaised = false;
		foreach (string eventString in events)
		{
			if (eventString == StartEvent)
			{
				continue;
			}
			EventManager.GetInstance().TriggerEvent(eventString, null);
			if (eventString == EndEvent)
			{
				bEndRaised = true;
			}
		}
		if (!bEndRaised)
		{
			EventManager.GetInstance().TriggerEvent(EndEvent, null);
		}

		hud.SetCutSceneSkipping(false);
		mbPlaying = false;
		ReleaseHud();

		UIManager.GetInstance().ScreenFadeIn(mfFadeDuration, Color.black, Color.black, OnSkipFadeInCompleted, null);
	}

	private void OnSkipFadeInCompleted(object userData)
	{
		mbSkipping = false;
	}

	private List<string> LoadRecordedEvents()
	{
		List<string> events = new List<string>();
		if (string.IsNullOrEmpty(CutSceneName))
		{
			return events;
		}

		TextAsset textAsset = Resources.Load(kCutScenePath + CutSceneName, typeof(TextAsset)) as TextAsset;
		if (textAsset == null || string.IsNullOrEmpty(textAsset.text))
		{
			Debug.LogError("SkipCutScene: no recorded events for " + CutSceneName + "\n");
			return events;
		}

		string[] lines = textAsset.text.Split('\n');
		foreach (string line in lines)
		{
			string eventString = line.Trim();
			if (eventString.Length > 0)
			{
				events.Add(eventString);
			}
		}
		return events;
	}

	private void ReleaseHud()
	{
		UIManager uiManager = UIManager.GetInstance();
		if (uiManager != null && uiManager.GetHUDWindow() != null)
		{
			uiManager.GetHUDWindow().SetCutSceneToSkip(null);
		}
	}
}
