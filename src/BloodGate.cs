/*
 * Drives a gate that grows and shrinks along its Y scale when named events arrive through the
 * EventManager. OnEvent moves a three-state machine into the close or open state. Update runs that
 * state each frame, animating the gate and then returning to the idle state. While the gate is
 * shut or moving, a NavMeshObstacle on the same object is enabled.
 */
using UnityEngine;

public class BloodGate : MonoBehaviour, IEventListener
{

    const int kState_WaitForEvent = 0;
    const int kState_CloseGate = 1;
    const int kState_OpenGate = 2;

    public string OpenEvent;
    public string ClosedEvent;
    public GameObject mGateObject;
    public Vector3 mfEndPosition;
    /// <summary>
    /// Scale progress from 0 (hidden) to 1 (full height); both animation states share it.
    /// </summary>
    float mfInterpTime;
    StateMachine mStateMachine = new StateMachine();
    void Start()
    {
        EventManager.GetInstance().AddListener(OpenEvent, this);
        EventManager.GetInstance().AddListener(ClosedEvent, this);

        mStateMachine.registerStateHandler(kState_WaitForEvent, waitForEvent);
        mStateMachine.registerStateHandler(kState_CloseGate, onCloseGate);
        mStateMachine.registerStateHandler(kState_OpenGate, onOpenGate);

        mStateMachine.changeState(kState_WaitForEvent);
        mGateObject.SetActive(false);
    }

    void Update()
    {
        mStateMachine.runStates();
    }

    /// <summary>
    /// If both event names are equal, the close branch is checked first and wins.
    /// </summary>
    public void OnEvent(string eventString, string userData)
    {
        if (eventString == ClosedEvent)
        {
            mStateMachine.changeState(kState_CloseGate);
        }
        else if (eventString == OpenEvent)
        {
            mStateMachine.changeState(kState_OpenGate);
        }
    }

    void waitForEvent(bool bFirstFrame)
    {
        if (bFirstFrame)
        {

        }
    }

    /// <summary>
    /// Grows from 0 to full height at 0.8 per second, so a full close takes 1.25 seconds. Progress
    /// is clamped at 1 before the final scale is applied.
    /// </summary>
    void onCloseGate(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            base.gameObject.GetComponent<NavMeshObstacle>().enabled = true;
            mfInterpTime = 0.0f;
            mGateObject.SetActive(true);
        }

        float fSpeed = 0.8f;
        mfInterpTime += Time.deltaTime * fSpeed;
        if (mfInterpTime >= 1.0f)
        {
            mfInterpTime = 1.0f;
            mStateMachine.changeState(kState_WaitForEvent);
        }

        mGateObject.transform.localScale = new Vector3(1.0f, mfInterpTime, 1.0f);
    }

    /// <summary>
    /// Always restarts from full height, even if a close was only part done. The obstacle is turned
    /// off and the gate hidden only once the scale reaches 0.
    /// </summary>
    void onOpenGate(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mfInterpTime = 1.0f;
            SoundBank.playSound2d(transform.position, (int)Sounds.GateOpen, 1.0f, false);
        }


        float fSpeed = 0.8f;
        mfInterpTime -= Time.deltaTime * fSpeed;
        if (mfInterpTime <= 0.0f)
        {
            base.gameObject.GetComponent<NavMeshObstacle>().enabled = false;
            mfInterpTime = 0.0f;
            mStateMachine.changeState(kState_WaitForEvent);
            mGateObject.SetActive(false);
        }

        mGateObject.transform.localScale = new Vector3(1.0f, mfInterpTime, 1.0f);
    }
}
