/*
 * Slides an object by a fixed offset over mfDuration seconds, with optional sine easing, then
 * fires a finish event. A move starts on the named event, on ManualTrigger, or right away in Start
 * when no event name is set. Each start takes the current local position as the origin, so
 * repeated triggers add the offset again.
 */
using UnityEngine;

public class TranslateObject : MonoBehaviour, IEventListener 
{
	public GameObject mGameObject;
	public float mfDuration = 1f;
	public RotationType mTranslationType = RotationType.Linear;

	public string EventToTranslateOn;
	public string EventToSendOnFinish;
	public float SendEventDelay;

	public Vector3 mTranslationAmount;

	public bool IgnorePause;

	//private
	private Vector3 mCurrentPosition;
	private float mfInterpTime;
	private bool mEventRecieved;
	private Vector3 mEndPosition;

	void Start()
	{
		if (mGameObject == null)
		{
			mGameObject = this.gameObject;
		}

		if (EventToTranslateOn != null && EventToTranslateOn.Length > 0)
		{
			if (EventManager.GetInstance() != null)
			{
				EventManager.GetInstance().AddListener(EventToTranslateOn, this);
			}
		}
		else
		{
			mEventRecieved = true;
			mfInterpTime = 0;
			mCurrentPosition = mGameObject.transform.localPosition;
			mEndPosition = mCurrentPosition + mTranslationAmount;
		}
	}

	void Update()
	{
		float fTime;
		// Unscaled time lets the move continue while the time scale is zero.
		if (IgnorePause)
		{
			fTime = Time.unscaledDeltaTime;
		}
		else
		{
			fTime = Time.deltaTime;
		}

		if(mEventRecieved)
		{
			// Progress grows by frame time over duration; for example, a 0.5 s duration at 60 fps
			// adds about 0.033 per frame and finishes in 30 frames.
			mfInterpTime += fTime * 1/mfDuration;

			if(mfInterpTime >= 1f)
			{
				mfInterpTime = 1f;
				if (EventToSendOnFinish != null && EventToSendOnFinish.Length > 0)
				{
					if (EventManager.GetInstance() != null)
					{
						EventManager.GetInstance().TriggerEvent(EventToSendOnFinish, null);
					}
				}
				// Clearing the flag here still lets the code below place the object exactly at the
				// end position on this frame.
				mEventRecieved = false;
			}

			float t = 0f;
			if(mTranslationType == RotationType.Linear)
			{
				t = mfInterpTime;
			}
			else if(mTranslationType == RotationType.SinEaseIn)
			{
				t = Utils.SineEaseIn(0f,1f,mfInterpTime,1f);
			}
			else if(mTranslationType == RotationType.SinEaseOut)
			{
				t = Utils.SineEaseOut(0f,1f,mfInterpTime,1f);
			}
			else if(mTranslationType == RotationType.SinEaseInOut)
			{
				t = Utils.SineEaseInOut(0f,1f,mfInterpTime,1f);
			}

			mGameObject.transform.localPosition = Vector3.Lerp(mCurrentPosition,mEndPosition,t);
		}
	}

	public void OnEvent(string eventString, string userData) 
	{
		if(eventString == EventToTranslateOn)
		{
			mEventRecieved = true;
			mfInterpTime = 0;
			mCurrentPosition = mGameObject.transform.localPosition;
			mEndPosition = mCurrentPosition + mTranslationAmount;

		}
	}

	//to test in editor
	public void ManualTrigger()
	{
		if (mGameObject == null)
		{
			mGameObject = this.gameObject;
		}

		mEventRecieved = true;
		mfInterpTime = 0;
		mCurrentPosition = mGameObject.transform.localPosition;
		mEndPosition = mCurrentPosition + mTranslationAmount;
	}

	public enum RotationType {
		SinEaseIn,
		SinEaseOut,
		SinEaseInOut,
		Linear
	};
}
