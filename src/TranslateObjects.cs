/*
 * Moves one object through several event-started translations plus one started by a trigger
 * switch, each eased from the position held when it starts. Update advances each active entry of
 * mTranslateDatas and then TriggerTranslateData, so when several are active, the last one written
 * sets the position for that frame. Entries with mbSetBackOnPlayerDeath react to player death:
 * their progress is pushed back once, and they pause until a toy is placed.
 */
using UnityEngine;

public class TranslateObjects : Triggerable, IEventListener 
{
	public GameObject mGameObject;
	public TranslateData[] mTranslateDatas;
	public TranslateData TriggerTranslateData = new TranslateData();

	public bool TriggerOnlyOnce;
	private bool mbStopTriggering;
	private bool mbApplySetBackOffset;

	private NetworkView mNetworkView;

	[System.Serializable]
	public class TranslateData
	{
		public string EventToTranslateOn;
		public string EventToSendOnFinish;
		public float mfDuration = 1f;
		public RotationType mTranslationType = RotationType.Linear;
		public Vector3 mTranslationAmount;
		public string mSoundName;
		public float mfStartDelay;
		public bool mbSetBackOnPlayerDeath;
		/// <summary>
		/// Only the length of mSetBackOffset is used, as a fraction of the full move distance.
		/// </summary>
		public Vector3 mSetBackOffset;

		//private
		[HideInInspector] public bool mEventRecieved;
		[HideInInspector] public Vector3 mCurrentPosition;
		[HideInInspector] public float mfInterpTime;
		[HideInInspector] public Vector3 mEndPosition;
		[HideInInspector] public float mfStartTimer;
	}

	void Start()
	{
		mNetworkView = this.gameObject.GetComponent<NetworkView>();

		// The death and toy-placed events are subscribed to only when some entry uses the
		// set-back.
		bool bListenForDeath = false;
		foreach (TranslateData td in mTranslateDatas)
		{
			EventManager.GetInstance().AddListener(td.EventToTranslateOn, this);

			if(td.mbSetBackOnPlayerDeath)
			{
				bListenForDeath = true;
			}
		}		

		if(bListenForDeath)
		{
			EventManager.GetInstance().AddListener("Runtime_Player_Died", this);
			EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyPlaced", this);
		}

		if (mGameObject == null)
		{
			mGameObject = this.gameObject;
		}
	}

	private void UpdateTranslateData(TranslateData td)
	{
		if (td.mfStartTimer > 0f)
		{
			td.mfStartTimer -= Time.deltaTime;
			return;
		}

		if(td.mfInterpTime < 1f)
		{
			if(mbApplySetBackOffset)
			{
				if(td.mbSetBackOnPlayerDeath)
				{
					float moveBackMag = td.mSetBackOffset.magnitude;
					float fulldistanceMag = (td.mEndPosition - td.mCurrentPosition).magnitude;
					// The set-back is a share of the whole path; for example, an offset of length
					// 2 on a 10-unit move removes 0.2 of progress, clamped at 0.
					td.mfInterpTime -= (moveBackMag/fulldistanceMag);
					td.mfInterpTime = Mathf.Clamp(td.mfInterpTime,0f,1f);
				}
			}
		}

		// While paused, entries with set-back stop progressing; other entries keep moving.
		if(!mbPauseMovement || !td.mbSetBackOnPlayerDeath)
		{
			td.mfInterpTime += Time.deltaTime * 1/td.mfDuration;
		}

		if(td.mfInterpTime >= 1f)
		{
			td.mfInterpTime = 1f;
			EventManager.GetInstance().TriggerEvent(td.EventToSendOnFinish, null);
			td.mEventRecieved = false;

			// Any entry finishing sets the stop flag, which blocks later switch triggers but not
			// event-started moves.
			if(TriggerOnlyOnce)
			{
				mbStopTriggering = true;
			}
		}

		float t = 0f;
		if(td.mTranslationType == RotationType.Linear)
		{
			t = td.mfInterpTime;
		}
		else if(td.mTranslationType == RotationType.SinEaseIn)
		{
			t = Utils.SineEaseIn(0f,1f,td.mfInterpTime,1f);
		}
		else if(td.mTranslationType == RotationType.SinEaseOut)
		{
			t = Utils.SineEaseOut(0f,1f,td.mfInterpTime,1f);
		}
		else if(td.mTranslationType == RotationType.SinEaseInOut)
		{
			t = Utils.SineEaseInOut(0f,1f,td.mfInterpTime,1f);
		}

		mGameObject.transform.localPosition = Vector3.Lerp(td.mCurrentPosition,td.mEndPosition,t);
	}

	private bool mbPauseMovement;

	void Update()
	{
		foreach(TranslateData td in mTranslateDatas)
		{
			if(td.mEventRecieved)
			{
				UpdateTranslateData(td);
			}
		}

		// The set-back lasts one frame and is cleared before TriggerTranslateData updates, so the
		// switch-triggered move is never set back.
		if(mbApplySetBackOffset)
		{
			mbApplySetBackOffset = false;
		}

		if(TriggerTranslateData.mEventRecieved)
		{
			UpdateTranslateData(TriggerTranslateData);
		}
	}

	public void OnEvent(string eventString, string userData) 
	{
		if(mGameObject != null)
		{
			foreach(TranslateData td in mTranslateDatas)
			{
				// An event that arrives while its entry is still moving is ignored; each new start
				// reloads the start delay.
				if(eventString == td.EventToTranslateOn && !td.mEventRecieved)
				{
					td.mEventRecieved = true;
					td.mfInterpTime = 0;
					td.mCurrentPosition = mGameObject.transform.localPosition;
					td.mEndPosition = td.mCurrentPosition + td.mTranslationAmount;
					td.mfStartTimer = td.mfStartDelay;
					if(td.mSoundName != null && td.mSoundName.Length > 0)
					{
						SoundBank.playSound(td.mCurrentPosition, td.mSoundName );
					}
				}
			}

			if(eventString == "Runtime_Player_Died")
			{
				mbApplySetBackOffset = true;
				mbPauseMovement = true;
			}
			else if(eventString == "Runtime_ToyManager_ToyPlaced")
			{
				mbPauseMovement = false;
			}
		}
	}

	public override void OnTriggerSwitchEnter()
	{
		if ( !mbStopTriggering && !TriggerTranslateData.mEventRecieved)
		{
			// Switch-triggered moves never set mfStartTimer, so they begin on the next Update.
			TriggerTranslateData.mEventRecieved = true;
			TriggerTranslateData.mfInterpTime = 0;
			TriggerTranslateData.mCurrentPosition = mGameObject.transform.localPosition;
			TriggerTranslateData.mEndPosition = TriggerTranslateData.mCurrentPosition + TriggerTranslateData.mTranslationAmount;

			if(TriggerTranslateData.mSoundName != null && TriggerTranslateData.mSoundName.Length > 0)
			{
				SoundBank.playSound(mGameObject.transform.position, TriggerTranslateData.mSoundName );
			}
		}
	}

	public override NetworkView GetNetworkView()
	{
		return mNetworkView;
	}

	public enum RotationType {
		SinEaseIn,
		SinEaseOut,
		SinEaseInOut,
		Linear
	};
}
