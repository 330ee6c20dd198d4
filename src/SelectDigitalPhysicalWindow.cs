/*
 * Runs a window that pauses the game, hides the HUD and toy UI, and offers a digital-mode button.
 * Open pushes a HUD state and Close pops it, then runs the stored callback or falls back to
 * UIManager.CloseWindow.
 */
using UnityEngine;

public class SelectDigitalPhysicalWindow : WindowBase
{
	public override bool DisableGameInput() { return true; }

	public void Start()
	{
		GameObject anchor = Utils.GetCenterAnchorGO();
		mRootGO = Utils.findChildRecurse(anchor, "SelectDigitalPhysicalWindow");
		mRootGO.transform.localPosition = Vector3.zero;


		GameObject digitalButton = Utils.findChildRecurse(mRootGO, "DigitalButton");
		ButtonScript script = digitalButton.GetComponent<ButtonScript>();
		script.MouseUpCallback = OnDigitalButtonClickCallback;


		Hide();
	}

	public void Open(UIManager.OnWindowClose closeCallback)
	{
		mCloseCallback = closeCallback;

		UIManager.GetInstance().GetHUDWindow().PushCurrentState("SelectDigitalPhysical");
		UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
		ToyManager.GetInstance().EnableUI(false);
		GameManager.GetInstance().PauseGame(true);

		mRootGO.SetActive(true);
	}

	public void Close()
	{
		Hide();
		UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
		UIManager.GetInstance().GetHUDWindow().PopCurrentState("SelectDigitalPhysical");
		ToyManager.GetInstance().EnableUI(true);
		GameManager.GetInstance().PauseGame(false);

		if (mCloseCallback != null)
		{
			mCloseCallback();
			mCloseCallback = null;
		}
		else
		{
			// With no callback, asks UIManager to close its current window instead.
			UIManager.GetInstance().CloseWindow();
		}
	}

	void OnDigitalButtonClickCallback(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();
        // Tells the start screen, when one exists, that the choice has been made; this handler
        // doesn't close the window itself.
        if (StartScreen.GetInstance() != null)
        {
            StartScreen.GetInstance().SetStatePhysicalDigitalSelected();
        }

        ToyManager.GetInstance().SetToyMode(ToyManager.eMode.kDigital);
	}
}
