/*
 * Moves an object between its starting local position and that position plus mTranslationAmount,
 * driven by two named events. Start records both ends and registers OnEvent for both names.
 * OnEvent only arms movement and sets its direction, and Update advances a 0 to 1 progress value,
 * eases it and places the object. Reaching either end stops movement and fires the matching finish
 * event.
 */
using UnityEngine;

public class TranslateToggleObject : MonoBehaviour, IEventListener
{
	public float mfDuration = 1;
	public GameObject mGameObject;
	public TranslateObject.RotationType mTranslationType = TranslateObject.RotationType.Linear;
	public string EventToTranslateForward;
	public string EventToTranslateBackward;
	public string EventToSendOnForwardFinish;
	public string EventToSendOnBackwardFinish;
	public Vector3 mTranslationAmount;

	private float mDirection = 1;
	private Vector3 mStartPosition;
	private Vector3 mEndPosition;
	/// <summary>
	/// Progress along the move, 0 at the start position and 1 at the end; a reverse event mid-move
	/// carries on from the current value instead of restarting.
	/// </summary>
	private float mfInterpTime;
	private bool mEventRecieved;

#region MonoBehaviour implementation
	void Start() 
	{
		if(mGameObject == null)
		{				
			mGameObject = gameObject;
		}
		
		mfInterpTime = 0;
		mStartPosition = mGameObject.transform.localPosition;
		mEndPosition = mStartPosition + mTranslationAmount;
		
		EventManager.GetInstance().AddListener(EventToTranslateForward, OnEvent);
		EventManager.GetInstance().AddListener(EventToTranslateBackward, OnEvent);
		
		// With no forward event name the move begins on the first Update, because mDirection
		// starts at 1.
		if (string.IsNullOrEmpty(EventToTranslateForward))
		{
			mEventRecieved = true;
		}
	}

	void Update() 
	{
		if (mEventRecieved)
		{
			// The step is deltaTime divided by mfDuration; with mfDuration 2 at 60 frames a second
			// each step is about 0.0083, so a full move takes about 120 frames.
			mfInterpTime += mDirection * (Time.deltaTime * (1.0f / mfDuration));
			
			// Exact float comparisons hold because mDirection is only ever set to 1 or -1;
			// clamping here before the lerp below lands the object exactly on its end point on the
			// last frame.
			if (mDirection == -1.0f && mfInterpTime < 0)
			{
				mfInterpTime = 0;
				
				mEventRecieved = false;
				EventManager.GetInstance().TriggerEvent(EventToSendOnBackwardFinish, null);
			}
			else if (mDirection == 1.0f && mfInterpTime >= 1.0f)
			{
				mfInterpTime = 1.0f;
		
				mEventRecieved = false;	
				EventManager.GetInstance().TriggerEvent(EventToSendOnForwardFinish, null);
			}

			float fInterp = 0;
			if (mTranslationType == TranslateObject.RotationType.Linear)
			{
				fInterp = mfInterpTime;
			}
			else if (mTranslationType == TranslateObject.RotationType.SinEaseIn)
			{
				fInterp = Utils.SineEaseIn(0, 1, mfInterpTime, 1);
			}
			else if (mTranslationType == TranslateObject.RotationType.SinEaseOut) 
			{
				fInterp = Utils.SineEaseOut(0, 1, mfInterpTime, 1);
			} 
			else if( mTranslationType == TranslateObject.RotationType.SinEaseInOut)
			{
				fInterp = Utils.SineEaseInOut(0, 1, mfInterpTime, 1);		
			}
		
			mGameObject.transform.localPosition = Vector3.Lerp(mStartPosition, mEndPosition, fInterp);
		}
	}
#endregion

#region IEventListener implementation
	public void OnEvent(string eventString, string userData) 
	{
		if (eventString == EventToTranslateForward)
		{
			mEventRecieved = true;							
			mDirection = 1.0f;
		}
		else if (eventString == EventToTranslateBackward)
		{
			mEventRecieved = true;			
			mDirection = -1.0f;
		}
	}
#endregion
}
