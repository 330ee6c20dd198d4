/*
 * Shows a save icon in the top-left anchor that spins while saving: Open shows the window and
 * starts the spin, Close stops it and hides the window, and Update turns the icon each frame.
 */
using UnityEngine;

public class SaveToyWindow : WindowBase {

    private GameObject mSaveIconGO;
    private bool mbSaving;
    
    // Use this for initialization.
    public void Start () {

        GameObject uiGO = Utils.GetTopLeftAnchorGO();
        mRootGO = Utils.findChildRecurse(uiGO, "SaveToyWindow");

        mSaveIconGO = Utils.findChildRecurse(mRootGO, "SaveCircle");

        mRootGO.transform.localPosition = Vector3.zero;

        Hide();
	}

    public void Open()
    {
        mCloseCallback = null;
        this.Show();
        mbSaving = true;
    }

    public void Close()
    {
        mbSaving = false;
        this.Hide();
    }

    public override bool ClosePreviousWindow()
    {
        return false;
    }

    // Update is called once per frame
    public void Update() {

        if (mbSaving)
        {
            // Counter clockwise.
            float fRotationSpeedDegreesPerSec = -360.0f;
            // At -360 degrees per second, the icon makes one full turn each second, scaled by
            // frame time.
            mSaveIconGO.transform.Rotate(new Vector3(0.0f, 0.0f, Time.deltaTime * fRotationSpeedDegreesPerSec));
        }
    }
}
