/*
 * Turns press and drag callbacks on this object into touch events. Each event is forwarded, with
 * the current position and touch count, to the client-server object on a server peer, or to the
 * local player's controller otherwise. While a touch is held, Update also repeats a continue event
 * every second frame.
 */
using UnityEngine;

public class GameInput : MonoBehaviour 
{
	public enum eTouchEvent
	{
		kNone,
		kBeginTouch,
		kContinueTouch,
		kDragTouch,
		kEndTouch,
	}
	
	BoxCollider	mBoxCollider;
	Vector2		mTouchStartPos;
	Vector2		mTouchCurPos;
	eTouchEvent	mTouchEvent;
	bool		mbTouching;
	bool		mEnable = true;
	bool		mbMouseRightButtonDown = false;
	
	/// <summary>
	/// Number of frames between repeated continue events. A drag resets the countdown, so continue
	/// events fire only while the touch stays still.
	/// </summary>
	const int	kContinueTouchInterval = 2;
	int			miContinueTouchDelay = 0;
    
	void Start() 
	{
		GameManager.GetInstance().RegisterGameInput(this);
		if (mBoxCollider == null)
		{
			mBoxCollider = GetComponent<BoxCollider>();
		}
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public void EnableInput(bool toggle)
	{
		mEnable = toggle;
		mBoxCollider.enabled = toggle;
	}
	
	public bool IsTouching()
	{
		return mbTouching;
	}
	
	public eTouchEvent GetTouchEvent()
	{
		return mTouchEvent;
	}
	
	public Vector2 GetTouchPos()
	{
		return mTouchCurPos;
	}
	
	void ProcessInput(eTouchEvent type)
	{
		// While input is disabled the event is dropped entirely and mTouchEvent keeps its old
		// value.
		if (mEnable == false)
			return;
		
		mTouchEvent = type;
		if (Network.peerType == NetworkPeerType.Server)
		{
			GameSingletons.GetInstance().GetClientServer().ProcessInput(type, mTouchCurPos, getNumTouches());
		}
		else
		{
			// On a non-server peer with no local controller, the event is dropped.
			PlayerController pc = PlayerManager.GetInstance().GetLocalPlayerController();
			if (pc != null)
			{
				pc.processInput(type, mTouchCurPos, getNumTouches());
			}					
		}
	}
	
	void Update()
	{
		if (mbTouching)
		{
			miContinueTouchDelay--;
			if (miContinueTouchDelay <= 0)
			{
				ProcessInput(eTouchEvent.kContinueTouch);
				miContinueTouchDelay = kContinueTouchInterval;
			}				
		}
		
		GameManager.GetInstance().AddDebugText("gameinput enabled: " + mEnable);
	}
	
	void OnClick()
	{		
	}
	
	void OnPress(bool isDown)
	{
		bool bMouseIsDown = true;
		
		// send begin touch event
		mTouchEvent = eTouchEvent.kNone;		
		// Only a press that arrives while not already touching begins a touch. A repeated press is
		// forwarded as kNone.
		if (mbTouching == false && isDown == true)
		{			
			mTouchStartPos = getCurrentTouchPos();
			mTouchCurPos = mTouchStartPos;
			mTouchEvent = eTouchEvent.kBeginTouch;
			miContinueTouchDelay = kContinueTouchInterval; 
		}
		
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXEditor)            
		{
            
            // Once set, the right-button flag stays latched until the touch ends, so getNumTouches
            // reports 2 for the rest of the press.
            if (mbMouseRightButtonDown == false)
            {
                mbMouseRightButtonDown = (Input.GetMouseButtonDown(1) == bMouseIsDown) ? true : false;
            }            
		}
		
		// send end touch event
		if (mbTouching == true && isDown == false)
		{
			mTouchCurPos = getCurrentTouchPos();
			mTouchEvent = eTouchEvent.kEndTouch;
			mbMouseRightButtonDown = false;
		}
		
		// This is set before forwarding, so after an end event Update sends no further continue
		// events.
		mbTouching = isDown;	
		
		ProcessInput(mTouchEvent);
	}
	
	void OnDrag(Vector2 delta)
	{
		if (mbTouching)
		{	
			mTouchCurPos = getCurrentTouchPos();
			ProcessInput(eTouchEvent.kDragTouch);
			miContinueTouchDelay = kContinueTouchInterval; 
		}
	}
	
	int getNumTouches()
	{
		int numTouches = 0;
		
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXEditor)
		{
			numTouches = (mbMouseRightButtonDown) ? 2 : 1;
		}
		else
		{
			numTouches = UICamera.touchCount;
		}
		return numTouches;
	}
	
	Vector2 getCurrentTouchPos()
	{
		System.Collections.Generic.List<UICamera.MouseOrTouch> touches = UICamera.activeTouches;
		// With no active touches, the current touch's own position is returned. Otherwise the
		// average is used: touches at (0,0) and (10,20) give (5,10).
		Vector2 result = UICamera.currentTouch.pos;
		Vector2 total = Vector2.zero;
		int count = 0;

		foreach (UICamera.MouseOrTouch i in touches)
		{
			++count;
			total += i.pos;
		}

		if (count > 0)
		{
			result.x = total.x / count;
			result.y = total.y / count;
		}

		return result;
	}
}
