/*
 * Fades every renderer material under the object between alpha 0 and 1. A fade starts from
 * fadeIn/fadeOut, from AutoFadeIn, or from events through EventManager delegates. Update counts
 * mfTimer down from the fade's length and maps the remaining time to alpha. It uses unscaled time
 * when IgnorePause is set, so the fade still runs while game time is scaled.
 */
using UnityEngine;

public class FadeObject : MonoBehaviour {
	
	public float FadeInTime = 1f;
	public float FadeOutTime = 1f;
	
	public string FadeInEvent;
	public string FadeOutEvent;
	
	public float StartDelay = 0f;
	public bool AutoFadeIn = false;
    public bool IgnorePause = false;
	
	
	private float mfTimer = 0f;
	private bool mbFadeIn = false;
	private bool mbRun =  false;
	
	private Renderer[] mRenderers= null;
	
	public void fadeIn()
	{
		mbFadeIn = true;
		mbRun= true;
		mfTimer = FadeInTime;
	}
	
	public void fadeOut()
	{
		mbFadeIn = false;
		mbRun = true;
		mfTimer = FadeOutTime;
	}
	
	
	void Start () {
		RegisterEvents();
		
		if(FadeInTime > 0)
		{
			// The object starts invisible whenever a fade-in length is set, even without
			// AutoFadeIn.
			setObjectAlpha(gameObject, 0);
		}
		
		if(AutoFadeIn)
		{
			fadeIn();
		}
		
	}
	
	// Update is called once per frame
	void Update () {
	
		float dt;
		if(IgnorePause) {
			dt = Time.unscaledDeltaTime;	
		}
		else {
			dt = Time.deltaTime;
		}
		
		
		if(mbRun)
		{
			if(StartDelay > 0f)
			{
				// StartDelay is consumed in place, so it only holds back the first fade; later
				// fades begin at once.
				StartDelay -= dt;
				return;
			}
			
			
			mfTimer -= dt;
			mfTimer = Mathf.Max(mfTimer, 0f);
			
			float alpha= 0;
			// When the timer hits zero, alpha snaps to the exact end value and the run stops.
			if(mfTimer <=0 )
			{
				mbRun = false;
				if(mbFadeIn)
				{
					alpha = 1;
				}
				else
				{
					alpha = 0;
				}
			}
			else if(mbFadeIn)
			{
				// With FadeInTime 2 and 0.5 seconds left, alpha is 1 - 0.25 = 0.75.
				alpha = 1f - Mathf.Lerp(0, 1, ( mfTimer / FadeInTime ) );
			}
			else
			{
				alpha = Mathf.Lerp(0, 1, ( mfTimer / FadeOutTime ) );
			}
			
			setObjectAlpha(gameObject, alpha);
			
		}
		
	}

    void OnDestroy()
    {
        RemoveEvents();
    }

    void RegisterEvents()
    {
        if (EventManager.GetInstance() != null)
        {
            // Each call wraps the method in a new delegate. Removal still matches because
            // EventData.isEqual compares delegates by target and method.
            if (FadeInEvent.Length > 0) EventManager.GetInstance().AddListener(FadeInEvent, new EventManager.EventDelegate(OnFadeIn));
            if (FadeOutEvent.Length > 0) EventManager.GetInstance().AddListener(FadeOutEvent, new EventManager.EventDelegate(OnFadeOut));
        }
    }

    void RemoveEvents()
    {
        if (EventManager.GetInstance() != null)
        {
            if (FadeInEvent.Length > 0) EventManager.GetInstance().RemoveListener(FadeInEvent, new EventManager.EventDelegate(OnFadeIn));
            if (FadeOutEvent.Length > 0) EventManager.GetInstance().RemoveListener(FadeOutEvent, new EventManager.EventDelegate(OnFadeOut));
        }
    }
	
	// Add a set object alpha function to the renderers and materials of the selected object.
	// This is used to fade other objects.
	private void setObjectAlpha(GameObject go, float alpha)
	{
		if(go != null)
		{
			if(mRenderers == null)
			{
				// The renderer list is cached on the first call, so renderers added later are not
				// faded.
				mRenderers = go.GetComponentsInChildren<Renderer>(true);
			}
			
			foreach(Renderer renderer in mRenderers)
			{
				for(int j =0; j< renderer.materials.Length; ++j)
				{
					Color c = renderer.materials[j].color;
					c.a = alpha;
					renderer.materials[j].color = c;
				}
			}
		}
	}

    public void OnFadeIn(string eventString, string userData)
    {
		fadeIn();
	}
	
    public void OnFadeOut(string eventString, string userData)
    {
		fadeOut();
	}
	
}
