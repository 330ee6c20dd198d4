/*
 * Moves the object once from where it stands to PostIntroPosition after an intro event, using a
 * three-state machine. It waits until the event arrives, then interpolates the position. At the
 * end it fires EndMovementEvent once. If IntroMovementEvent is empty, no listener is added and the
 * object stays in the waiting state.
 */
using UnityEngine;

public class AgniMovement : MonoBehaviour, IEventListener
{
	const int kState_WaitForEvent = 0;
	const int kState_MoveUp = 1;
	const int kState_Done = 10;

	public string IntroMovementEvent;
	public string EndMovementEvent;
	public Transform PostIntroPosition;

	private Vector3 mStartPosition;
	private float mfInterpTime;
	public float mfSpeed = 0.3f;
	private StateMachine mStateMachine = new StateMachine ();

	void Start()
	{
		if (IntroMovementEvent != null && IntroMovementEvent.Length > 0)
		{
			EventManager.GetInstance ().AddListener (IntroMovementEvent, this);

		}
		mStateMachine.registerStateHandler (kState_WaitForEvent, new StateMachine.stateHandler (waitForEvent));
		mStateMachine.registerStateHandler (kState_MoveUp, new StateMachine.stateHandler (moveUp));
		mStateMachine.registerStateHandler (kState_Done, new StateMachine.stateHandler (done));
		mStateMachine.changeState (kState_WaitForEvent);
	}
	// Update is called once per frame
	void Update () 
	{
		mStateMachine.runStates ();
	}

	#region IEventListener implementation
	public void OnEvent (string eventString, string userData)
	{
		if (eventString == IntroMovementEvent) 
		{
			mStateMachine.changeState(kState_MoveUp);
		}
	}
	#endregion

	#region states
	private void waitForEvent(bool bFirstFrame)
	{}
	private void moveUp(bool bFirstFrame)
	{
		if (bFirstFrame) 
		{
			mStartPosition = transform.position;
			// Removing the listener on entry means a repeated intro event cannot restart the move.
			EventManager.GetInstance().RemoveListener(IntroMovementEvent, this);
		}
		// The move takes 1/mfSpeed seconds; at the default 0.3 that is about 3.3 s.
		mfInterpTime += Time.deltaTime * mfSpeed;
		if (mfInterpTime >= 1f) 
		{
			// Clamping before the lerp, which still runs this frame, lands the object exactly on
			// the target.
			mfInterpTime = 1f;
			mStateMachine.changeState(kState_Done);
		}

		transform.position = Vector3.Lerp(mStartPosition, PostIntroPosition.position, mfInterpTime);
	}
	private void done(bool bFirstFrame)
	{
		if (bFirstFrame) 
		{
			if (EndMovementEvent != null && EndMovementEvent.Length > 0)
				EventManager.GetInstance ().TriggerEvent (EndMovementEvent, null);
		}
	}
	#endregion
}
