/*
 * A modal panel under the centre UI anchor that pauses the game and hides the HUD while shown,
 * offering only a button back to the start screen. Start wires that button and leaves the panel
 * hidden. Open and Close must be paired: Close pops the HUD state that Open pushed, restores the
 * HUD and unpauses the game.
 */
using UnityEngine;

public class ConnectToAshikorWindow : WindowBase
{
	public ConnectToAshikorWindow()
	{
	}

	public void Start()
	{
		mRootGO = Utils.GetCenterAnchorGO();
		mRootGO = Utils.findChildRecurse( mRootGO, "ConnectToAshikorWindow" );
		mRootGO.transform.localPosition = Vector3.zero;

        ButtonScript mainMenuButton = Utils.findChildRecurse(mRootGO, "MainMenuButton").GetComponent<ButtonScript>();
        mainMenuButton.MouseUpCallback = new ButtonScript.OnClickCallback(OnBackToMainMenuClick);

		// Starts inactive; only Open reactivates the root object.
		Hide();
	}

    public void Open(UIManager.OnWindowClose closeCallback)
    {
        mCloseCallback = closeCallback;
        UIManager.GetInstance().GetHUDWindow().PushCurrentState("ConnectToAshikorWindow");
        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
        GameManager.GetInstance().PauseGame(true);
        mRootGO.SetActive(true);
    }

    public void Close()
    {
        Hide();
        UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
        UIManager.GetInstance().GetHUDWindow().PopCurrentState("ConnectToAshikorWindow");
        GameManager.GetInstance().PauseGame(false);
        // A caller-supplied callback replaces the default UIManager.CloseWindow call and is then
        // cleared, so it runs at most once per Open.
        if (mCloseCallback != null)
        {
            mCloseCallback();
            mCloseCallback = null;
        }
        else
        {
            UIManager.GetInstance().CloseWindow();
        }
    }

    private void OnBackToMainMenuClick(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();

        // The panel is not closed here; Close runs from the fade-out callback, so the panel stays
        // up while the level switch begins.
        GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut("StartScreen", null, false, OnScreenFadeOutCompleted, null);
    }

    private void OnScreenFadeOutCompleted(object userData)
    {
        //skip the close animation
        Close();
    }
}
