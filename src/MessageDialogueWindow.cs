/*
 * Shows a message box with a title, message text and an optional close button. Start caches the
 * labels and the label color, then hides the box. Open fills the text, hides the HUD under a
 * pushed state and shows the box. Close reverses those steps, then hands off to the stored
 * callback or to UIManager.CloseWindow.
 */
using UnityEngine;

public class MessageDialogueWindow : WindowBase 
{
	UILabel mTitleLabel = null;
	UILabel mMessageLabel = null;
	Color mMessageLabelColor;

	ButtonScript mCloseButtonScript = null;

	public override bool ClosePreviousWindow()
	{
		return false;
	}

	public void Start()
	{
		mRootGO = Utils.findChildRecurse( Utils.GetCenterAnchorGO(), "MessageDialogueWindow" );
		mRootGO.transform.localPosition = Vector3.zero;

		GameObject closeButtonGameObject = Utils.findChildRecurse( mRootGO, "CloseButton" );
		mCloseButtonScript = closeButtonGameObject.GetComponent<ButtonScript>();
		mCloseButtonScript.MouseUpCallback = OnCloseClickCallback;

		mTitleLabel = Utils.findChildRecurse( mRootGO, "TitleLabel" ).GetComponent<UILabel>();
		mMessageLabel = Utils.findChildRecurse( mRootGO, "MessageLabel" ).GetComponent<UILabel>();

		mMessageLabelColor = mMessageLabel.color;

		Hide();
	}

	public void Open( string title, string message, bool closeButton, UIManager.OnWindowClose closeCallback )
	{
		mTitleLabel.text = GlobalData.ReplaceColor( GlobalData.defaultTextColor + title + GlobalData.endTextColor );
		mMessageLabel.text = GlobalData.ReplaceColor( GlobalData.defaultTextColor + message + GlobalData.endTextColor );
		mCloseButtonScript.gameObject.SetActive( closeButton );

		mCloseCallback = closeCallback;

		// The pushed state is popped in Close under the same name, so each Open needs a matching
		// Close.
		UIManager.GetInstance().GetHUDWindow().PushCurrentState( "MessageDialogueWindow" );
		UIManager.GetInstance().GetHUDWindow().EnableHUD( false );

		SetZ( -200.0f );

		// Restores the label color captured in Start, so a color set on the label while it was
		// shown does not carry into the next message.
		mMessageLabel.color = mMessageLabelColor;

		Show();
	}

	public void SetZ( float z )
	{
		Vector3 position = mRootGO.transform.localPosition;
		position.z = z;
		mRootGO.transform.localPosition = position;
	}

	public void UpdateMessage( string message )
	{
		mMessageLabel.text = GlobalData.ReplaceColor( GlobalData.defaultTextColor + message + GlobalData.endTextColor );
	}

	public void UpdateCloseButton( bool toggle )
	{
		mCloseButtonScript.gameObject.SetActive(toggle);
	}

	public void Close()
	{
		Hide();

		UIManager.GetInstance().GetHUDWindow().EnableHUD( true );
		UIManager.GetInstance().GetHUDWindow().PopCurrentState( "MessageDialogueWindow" );	

		if( mCloseCallback != null )
		{
			// The callback is cleared before it runs, so a callback that reopens this dialog keeps
			// the new callback it sets.
			UIManager.OnWindowClose callback = mCloseCallback;
			mCloseCallback = null;
			callback();
		}
		else
		{
			UIManager.GetInstance().CloseWindow();
		}
	}

	void OnCloseClickCallback( bool isDown, object userData )
	{
		UIManager.GetInstance().PlayGenericButtonClick();

		Close();
	}
}
