/*
 * Turns mGameObject's local Euler angles by a set amount when a listed event arrives, or, through
 * TriggerRotationData, when a trigger switch is entered. Each RotationData captures the current
 * angles and adds mRotationAmountVector, or else mRotationAmount on Y. Update then eases toward
 * that end over mfDuration seconds. Without a stop event a rotation ends once and sends
 * EventToSendOnFinish; with one, it chains further steps of the same size until the stop event
 * arrives.
 */
using UnityEngine;

public class RotateObject : Triggerable, IEventListener
{
    [System.Serializable]
    public class RotationData
    {
        public string EventToRotateOn;
        public float mRotationAmount;
        public Vector3 mRotationAmountVector;
        public string EventToStopRotation;
        [HideInInspector]
        public bool mEventRecieved;
        [HideInInspector]
        public Vector3 mCurrentRotation;
        [HideInInspector]
        public float mfInterpTime;
        [HideInInspector]
        public Vector3 mEndRotation;
        public float mfDuration = 1.0f;
        public RotationType mRotationType = RotationType.Linear;
    }

    public RotationData[] RotationDatas;
    public GameObject mGameObject;
    public string EventToSendOnFinish;
    public float SendEventDelay;
    public bool TriggerOnlyOnce;
    bool mbStopTriggering;

    public RotationData TriggerRotationData = new RotationData();

    NetworkView mNetworkView; // can be null, do not access directly

    // Use this for initialization
    void Start()
    {
        mNetworkView = gameObject.GetComponent<NetworkView>();

        foreach (RotationData rd in RotationDatas)
        {
            EventManager.GetInstance().AddListener(rd.EventToRotateOn, this);
            // The stop event is listened for only when one is named; an empty name also selects
            // the run-once branch in UpdateRotationData.
            if (rd.EventToStopRotation != null && rd.EventToStopRotation.Length > 0)
            {
                EventManager.GetInstance().AddListener(rd.EventToStopRotation, this);
            }
        }

        if (mGameObject == null)
        {
            mGameObject = gameObject;
        }
    }

    /// <summary>
    /// Selects the easing curve that UpdateRotationData applies to progress; Linear uses the
    /// progress unchanged.
    /// </summary>
    public enum RotationType
    {
        SinEaseIn,
        SinEaseOut,
        SinEaseInOut,
        Linear,
    }

    void UpdateRotationData(RotationData rd)
    {
        // Progress is normalized to the range 0 to 1; for example, an mfDuration of 2 and a 0.5 s
        // frame advance it by 0.25.
        rd.mfInterpTime += Time.deltaTime * 1.0f / rd.mfDuration;

        if (rd.mfInterpTime >= 1)
        {
            if (rd.EventToStopRotation == null || rd.EventToStopRotation.Length == 0)
            {
                rd.mEventRecieved = false;
                // Clamping to 1 makes the final frame land exactly on mEndRotation.
                rd.mfInterpTime = 1;
                EventManager.GetInstance().TriggerEvent(EventToSendOnFinish, null);

                // When TriggerOnlyOnce is set, any rotation finishing here, not only the trigger
                // one, blocks later switch triggers.
                if (TriggerOnlyOnce)
                {
                    mbStopTriggering = true;
                }
            }
            else
            {
                // Chaining starts the next step from the last end; for example, 90 degrees per
                // step goes 0 to 90, then 90 to 180.
                rd.mfInterpTime = 0;
                rd.mCurrentRotation = rd.mEndRotation;
                if (rd.mRotationAmountVector != Vector3.zero)
                {
                    rd.mEndRotation = rd.mCurrentRotation + rd.mRotationAmountVector;
                }
                else
                {
                    rd.mEndRotation = rd.mCurrentRotation + new Vector3(0, rd.mRotationAmount, 0);
                }
            }
        }

        /*
         * The possible ways to interpolate are Sine In, Sine Out, Sine In/Out, or Linear
         */
        float val = 0;
        if (rd.mRotationType == RotationType.Linear)
        {
            val = rd.mfInterpTime;
        }
        else if (rd.mRotationType == RotationType.SinEaseIn)
        {
            val = Utils.SineEaseIn(0, 1.0f, rd.mfInterpTime, 1.0f);
        }
        else if (rd.mRotationType == RotationType.SinEaseOut)
        {
            val = Utils.SineEaseOut(0, 1.0f, rd.mfInterpTime, 1.0f);
        }
        else if (rd.mRotationType == RotationType.SinEaseInOut)
        {
            val = Utils.SineEaseInOut(0, 1.0f, rd.mfInterpTime, 1.0f);
        }
        // The Lerp applies the eased fraction to each Euler component separately.
        mGameObject.transform.localEulerAngles = Vector3.Lerp(rd.mCurrentRotation, rd.mEndRotation, val);
    }

    // Update is called once per frame
    void Update()
    {
        foreach (RotationData rd in RotationDatas)
        {
            if (rd.mEventRecieved)
            {
                UpdateRotationData(rd);
            }
        }

        // The switch-driven rotation runs beside the event-driven ones and all of them write the
        // same transform, so whichever updates last in a frame sets the angles.
        if (TriggerRotationData.mEventRecieved)
        {
            UpdateRotationData(TriggerRotationData);
        }
    }

    public void OnEvent(string eventString, System.String userData)
    {
        foreach (RotationData rd in RotationDatas)
        {
            if (eventString == rd.EventToRotateOn)
            {
                // A repeated start event restarts from the object's present angles, even in the
                // middle of a rotation.
                rd.mEventRecieved = true;
                rd.mfInterpTime = 0;
                rd.mCurrentRotation = mGameObject.transform.localEulerAngles;
                if (rd.mRotationAmountVector != Vector3.zero)
                {
                    rd.mEndRotation = rd.mCurrentRotation + rd.mRotationAmountVector;
                }
                else
                {
                    rd.mEndRotation = rd.mCurrentRotation + new Vector3(0, rd.mRotationAmount, 0);
                }
            }
            else if (rd.EventToStopRotation != null && eventString == rd.EventToStopRotation)
            {
                // Stopping also sends EventToSendOnFinish, the same event that a completed run
                // sends.
                rd.mEventRecieved = false;
                EventManager.GetInstance().TriggerEvent(EventToSendOnFinish, null);
            }

        }
    }

    public override void OnTriggerSwitchEnter()
    {
        // Switch entries are ignored while a trigger rotation is still running or after
        // TriggerOnlyOnce has taken effect.
        if (!mbStopTriggering && !TriggerRotationData.mEventRecieved)
        {
            TriggerRotationData.mEventRecieved = true;
            TriggerRotationData.mfInterpTime = 0;
            TriggerRotationData.mCurrentRotation = mGameObject.transform.localEulerAngles;
            if (TriggerRotationData.mRotationAmountVector != Vector3.zero)
            {
                TriggerRotationData.mEndRotation = TriggerRotationData.mCurrentRotation + TriggerRotationData.mRotationAmountVector;
            }
            else
            {
                TriggerRotationData.mEndRotation = TriggerRotationData.mCurrentRotation + new Vector3(0, TriggerRotationData.mRotationAmount, 0);
            }
        }
    }

    public override NetworkView GetNetworkView()
    {
        return mNetworkView;
    }
}
