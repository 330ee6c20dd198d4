/*
 * Fades every renderer under this object in, holds it visible, then fades it out, driven by a
 * StateMachine whose handlers are registered in Start and run from Update only while mbRun is set.
 * startEffect sets mbRun and writes an integer to an Animator parameter, and Update writes 0 back
 * to that parameter in its first call on a later frame. The states go Inactive, StartDelay,
 * FadeIn, Visible, FadeOut and back to Inactive with mbRun cleared, so the effect can be started
 * again. Each handler loads its timer when bFirstFrame is true.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class GhostEffect : MonoBehaviour 
{
	public bool AutoStart = false;
	public float StartDelay;
	public float FadeInTime;
	public float VisibleTime;
	public float FadeOutTime;
	
	public string AnimParamName = "AnimationState";
	public int AnimParamValue = 1;
	
	public Animator AnimComponent = null;
	/// <summary>
	/// Hash of AnimParamName; 0 is treated as not yet computed, so setAnimParam can hash the name
	/// itself if it is called before Start.
	/// </summary>
	private int miAnimParam = 0;
	private bool mbRun = false;
	private StateMachine mStateMachine = new StateMachine();
	
	const int kState_Inactive = 1;
	const int kState_FadeIn = 2;
	const int kState_FadeOut = 3;
	const int kState_Visible = 4;
	const int kState_StartDelay = 5;
	
	private float mfTimer = 0.0f;
	private bool mbFadeIn = false;
	/// <summary>
	/// Filled on first use by setObjectAlpha, inactive children included; renderers added after
	/// that call are never faded.
	/// </summary>
	private Renderer[] mRenderers = null;
	
	bool mbResetAnimParam = false;
	/// <summary>
	/// Frame on which the parameter was set; the reset waits until Time.frameCount has moved past
	/// it, so the Animator sees the value for at least one frame.
	/// </summary>
	int miAnimParamSetFrame = -1;
	
	// Use this for initialization
	void Start () 
	{
		miAnimParam = Animator.StringToHash(AnimParamName);
		
		mStateMachine.registerStateHandler(kState_Inactive, new StateMachine.stateHandler(stateInactive));
		mStateMachine.registerStateHandler(kState_Visible, new StateMachine.stateHandler(stateVisible));
		mStateMachine.registerStateHandler(kState_FadeIn, new StateMachine.stateHandler(stateFadeIn));
		mStateMachine.registerStateHandler(kState_FadeOut, new StateMachine.stateHandler(stateFadeOut));
		mStateMachine.registerStateHandler(kState_StartDelay, new StateMachine.stateHandler(stateStartDelay));
		
		// With AutoStart, mbRun is set right after this line, so the next Update's stateInactive
		// moves straight on to StartDelay.
		mStateMachine.changeState(kState_Inactive);
		
		if(AutoStart)
		{
			startEffect(AnimParamValue);
		}
	}
	
	void Update ()
	{
		if(mbRun)
		{
			mStateMachine.runStates();
		}
		
		if(mbResetAnimParam && Time.frameCount > miAnimParamSetFrame)
		{
			AnimComponent.SetInteger(miAnimParam, 0);	
			mbResetAnimParam = false;
		}
	}
	
	private void stateInactive(bool bFirstFrame)
	{
		if(mbRun)
		{
			mStateMachine.changeState(kState_StartDelay);
		}
	}
	
	private void stateStartDelay(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			mfTimer = StartDelay;	
		}
		
		mfTimer -= Time.deltaTime;
		
		// A StartDelay of 0 or less leaves this state on its first frame.
		if(mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_FadeIn);		
		}
	}
	
	private void stateVisible(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			mfTimer = VisibleTime;	
		}
		
		mfTimer -= Time.deltaTime;
		
		if(mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_FadeOut);
		}
	}
	
	private void stateFadeIn(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			mbFadeIn = true;
			mfTimer = FadeInTime;
		}
		
		bool bIsDone = processFade();
		
		if(bIsDone)
		{
			mStateMachine.changeState(kState_Visible);
		}
	}
	
	private void stateFadeOut(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			mbFadeIn = false;
			mfTimer = FadeOutTime;
		}
		
		bool bIsDone = processFade();
		
		if(bIsDone)
		{
			// With mbRun cleared, Update stops running states, and the machine rests in Inactive
			// until startEffect is called again.
			mbRun = false;
			mStateMachine.changeState(kState_Inactive);
		}
	}
	
	private bool processFade()
	{
		bool bIsDone = false;
		mfTimer -= Time.deltaTime;
		// The clamp keeps the timer at or above 0, so the fraction below never goes negative; a
		// zero fade time ends on the first frame without dividing by it.
		mfTimer = Mathf.Max(mfTimer, 0.0f);
		
		float alpha = 0.0f;
		if(mfTimer <= 0.0f)
		{
			bIsDone = true;
			
			if(mbFadeIn)
			{
				alpha = 1.0f;	
			}
			else
			{
				alpha = 0.0f;	
			}
		}
		else
		{
			if(mbFadeIn)
			{
				// Example: FadeInTime 2 with 0.5 s left gives 1 - 0.25 = 0.75.
				alpha = 1.0f - Mathf.Lerp(0.0f, 1.0f, mfTimer / FadeInTime);
			}
			else
			{
				// Alpha equals the fraction of fade time left; e.g. FadeOutTime 1 with 0.25 s left
				// gives 0.25.
				alpha = Mathf.Lerp(0.0f, 1.0f, mfTimer / FadeOutTime);
			}
		}
		
		setObjectAlpha(this.gameObject, alpha);
		return bIsDone;
	}
	
	private void setObjectAlpha(GameObject go, float alpha)
	{
		if(go != null)
		{
			if(mRenderers == null)
			{
				mRenderers = go.GetComponentsInChildren<Renderer>(true);
			}
			
			foreach(Renderer r in mRenderers)
			{
				// Renderer.materials gives the renderer its own material instances, so changing
				// alpha does not alter shared materials.
				for(int n = 0; n < r.materials.Length; ++n)
				{
					Color col = r.materials[n].color;
					col.a = alpha;
					r.materials[n].color = col;
				}
			}
		}
	}
	
	public void startEffect(int animParamValue)
	{
		mbRun = true;
		setAnimParam(animParamValue);	
	}
	
	public void setAnimParam(int val)
	{
		if(AnimComponent != null)
		{
			if(miAnimParam == 0)
			{
				miAnimParam = Animator.StringToHash(AnimParamName);		
			}
			AnimComponent.SetInteger(miAnimParam, val);
			mbResetAnimParam = true;
			miAnimParamSetFrame = Time.frameCount;
		}
	}
}
