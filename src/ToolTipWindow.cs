/*
 * Builds a tooltip window from the scene hierarchy, shows a message on a caller's panel with an
 * optional action button, and closes it after kAutoCloseTimer seconds or when that button is
 * clicked. Start must run before Open, since Open uses the objects Start finds. Open pushes a HUD
 * state that Close pops, and Close then runs a one-shot close callback or asks UIManager to close
 * the window.
 */
using UnityEngine;


public class ToolTipWindow : WindowBase 
{
    public delegate void OnActionButtonCallback( object userData );

	/// <summary>
	/// Open resets the countdown to this many seconds, and Update closes the window once the
	/// countdown drops below zero.
	/// </summary>
	private const float kAutoCloseTimer = 2.5f;

	private UILabel mMessageLabel = null;
	private GameObject mActionButtonGO = null;
	private OnActionButtonCallback mActionCallback = null;
	private object mActionCallbackUserData = null;
	private float mAutoCloseTimer = kAutoCloseTimer;

	public ToolTipWindow()
	{
	}
	
	public override bool ClosePreviousWindow()
	{
		return false;
	}

	public void Start()
	{
		mRootGO = Utils.findChildRecurse( Utils.GetCenterAnchorGO(), "ToolTipWindow" );
		mRootGO.transform.localPosition = Vector3.zero;
		ButtonScript buttonScript;
		mActionButtonGO = Utils.findChildRecurse( mRootGO, "ActionButton" );
		buttonScript = mActionButtonGO.GetComponent< ButtonScript >();
		buttonScript.MouseUpCallback = OnActionClickCallback;
		mMessageLabel = Utils.findChildRecurse( mRootGO, "MessageLabel" ).GetComponent< UILabel >();
		Hide();
	}
	
	public void Open( UIPanel panel, Vector3 screenPos, string message, OnActionButtonCallback actionCallback, object userData )
	{
		// Reparenting onto the caller's panel makes screenPos a position local to that panel; SetZ
		// below then overwrites only its z.
		mRootGO.transform.parent = panel.transform;
		mRootGO.transform.localPosition = screenPos;
		mMessageLabel.text = message;
		mAutoCloseTimer = kAutoCloseTimer;
		// With no callback the button is hidden, so a callback kept from an earlier Open cannot be
		// clicked.
		if ( actionCallback != null )
		{
			mActionCallback = actionCallback;
			mActionCallbackUserData = userData;
			mActionButtonGO.SetActive( true );
		}
		else
		{
			mActionButtonGO.SetActive( false );
		}
		// This push is paired with the pop in Close, under the same type name.
		UIManager.GetInstance().GetHUDWindow().PushCurrentState( typeof( ToolTipWindow ).Name );
		SetZ( -200.0f );
		Show();
	}

	public void Update()
	{
		mAutoCloseTimer -= Time.deltaTime;
		if ( mAutoCloseTimer < 0.0f )
		{
			mAutoCloseTimer = kAutoCloseTimer;
			Close();
		}
	}

	public void SetZ( float z )
	{
		Vector3 pos = mRootGO.transform.localPosition;
		pos.z = z;
		mRootGO.transform.localPosition = pos;
	}

	public void Close()
	{
		Hide();
		UIManager.GetInstance().GetHUDWindow().PopCurrentState( typeof( ToolTipWindow ).Name );
		if ( mCloseCallback != null )
		{
			mCloseCallback();
			mCloseCallback = null;
		}
		else
		{
			UIManager.GetInstance().CloseWindow();
		}
	}

	private void OnActionClickCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		Close();
		// Close runs first, so the callback runs with the tooltip already hidden and its HUD state
		// popped.
		if ( mActionCallback != null )
		{
			mActionCallback( mActionCallbackUserData );
		}
	}
}
