/*
 * Fades the whole object's alpha in or out over mfFadeDuration seconds once its configured event
 * arrives. OnEvent only raises a flag; Update advances mfTime, turns it into a 0–1 fraction and
 * applies the matching alpha.
 */
using UnityEngine;

public class EventDrivenFade : MonoBehaviour, IEventListener {

	public float mfFadeDuration = 1f;
	public string mFadeInEvent;
	public string mFadeOutEvent;
	
	private bool mbStartFadeIn = false;
	private bool mbStartFadeOut = false;
	
	public float mfTime;
	
	// Use this for initialization
	void Start () {
	
		mfTime = 0;
		
		RegisterEvents();
		
	}
	
	// Update is called once per frame
	void Update () {

		if(mfFadeDuration > 0)
		{
			if(mbStartFadeIn || mbStartFadeOut)
			{
				
				mfTime += Time.deltaTime;
				// Clamped so the fraction caps at 1. With a 1-second duration, 0.9 plus a 0.2 step
				// becomes 1.0, ending exactly at alpha 1 or 0.
				mfTime = Mathf.Min(mfTime, mfFadeDuration);
				
				float percentage = mfTime / mfFadeDuration;
				float alpha=0;
				
				if(mbStartFadeIn)
				{
					alpha = percentage;
				}
				else if(mbStartFadeOut)
				{
					alpha = 1f - percentage;
				}
				
				Utils.setObjectAlpha(gameObject, alpha);
				
				if(percentage >= 1f)
				{
					// With the duration at zero the outer check fails, so later frames and later
					// events leave alpha unchanged.
					mfFadeDuration = 0f;
				}
			}
		}
		
	}

	
	void RegisterEvents()
    {
        EventManager.GetInstance().AddListener(mFadeInEvent, this );
        EventManager.GetInstance().AddListener(mFadeOutEvent, this );
    }

    void RemoveEvents()
    {
        EventManager.GetInstance().RemoveListener(mFadeInEvent, this);
        EventManager.GetInstance().RemoveListener(mFadeOutEvent, this);
    }


    public void OnEvent(string eventString, string userData)
    {
		if(mFadeInEvent == eventString)
		{
			mbStartFadeIn = true;
		}
		
		if(mFadeOutEvent == eventString)
		{
			mbStartFadeOut = true;
		}
	}
	
}
