using UnityEngine;

public class CutSceneTitle : MonoBehaviour, IEventListener
{	
	private string mTitleText; // Text being displayed as title. It's either derived from the current level data or set by TitleTextOverride
	public string TitleTextOverride;
	public string ShowOnEvent;
	public string HideOnEvent;

	public float FadeInTime = 4.0f;
	public float FadeOutTime = 4.0f;
	public Color TitleColor = Color.white;
	
	// Use this for initialization
	void Start ()
	{
		RegisterEvents();
		
		// An empty override counts the same as an unset one, so the level name is used.
		if(string.IsNullOrEmpty(TitleTextOverride))
		{
			// If no title text override is set that means we want to use the current level name as title
			LevelData ld = LevelData.GetLevelDataFromLevelID(GameSingletons.GetInstance().GetCurrentLevelID());
			// If no level data is found for the current ID, mTitleText stays unset and the label
			// gets no text.
			if(ld != null)
			{
				mTitleText = ld.mName;
			}
		}
		else
		{
			mTitleText = TitleTextOverride;
		}
	}
	
	/// <summary>
	/// Unregisters so the event manager no longer holds this listener once the object is destroyed.
	/// </summary>
	void OnDestroy()
	{
		RemoveEvents();
	}
	
	private void RegisterEvents()
	{
		EventManager.GetInstance().AddListener(ShowOnEvent, this);
		EventManager.GetInstance().AddListener(HideOnEvent, this);
	}
	
	private void RemoveEvents()
	{
		EventManager.GetInstance().RemoveListener(ShowOnEvent, this);
		EventManager.GetInstance().RemoveListener(HideOnEvent, this);
	}
	
	public void OnEvent(string eventString, string userData)
	{
		// Show and hide use the same label call. The boolean picks the direction and each
		// direction has its own duration.
		if(ShowOnEvent == eventString)
		{
			UIManager.GetInstance().GetHUDWindow().ShowLevelTitleLabel(mTitleText, 
				true,
				FadeInTime,
				TitleColor
			);
		}
		else if(HideOnEvent == eventString)
		{
			UIManager.GetInstance().GetHUDWindow().ShowLevelTitleLabel(mTitleText, 
				false,
				FadeOutTime,
				TitleColor
			);
		}
	}
}
