// Stand-in for the NGUI plug-in: UISlider, a value from 0 to 1 set by code or by dragging a touch along it.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public delegate void OnDragFinished();

    /// <summary>
    /// Runs when a touch that moved the slider is lifted.
    /// </summary>
    public OnDragFinished onDragFinished;

    /// <summary>
    /// Run whenever the value changes while the slider is active.
    /// </summary>
    public List<EventDelegate> onChange = new List<EventDelegate>();

    protected float mValue = 1f;
    protected UIWidget mFG;
    // Set while onChange runs, so a change made by a callback does not run it again.
    private static UISlider mCurrent = null;

    public float value
    {
        get { return mValue; }
        set
        {
            float val = Mathf.Clamp01(value);
            if (mValue == val)
            {
                return;
            }
            mValue = val;
            if (mCurrent == null && NGUITools.GetActive(this))
            {
                mCurrent = this;
                EventDelegate.Execute(onChange);
                mCurrent = null;
            }
        }
    }

    /// <summary>
    /// The widget that shows the filled part. Views can't name it, so a slider without one takes
    /// the first widget below it, where NGUI's sliders keep their foreground.
    /// </summary>
    public UIWidget foregroundWidget
    {
        get
        {
            if (mFG == null)
            {
                UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
                for (int i = 0; i < widgets.Length; ++i)
                {
                    if (widgets[i].gameObject != gameObject)
                    {
                        mFG = widgets[i];
                        break;
                    }
                }
            }
            return mFG;
        }
        set { mFG = value; }
    }

    // A touch on the slider sets the value to the point touched, a drag follows the touch, and
    // lifting the touch sets it once more and ends the drag.
    void OnPress(bool isPressed)
    {
        if (UICamera.currentTouch == null)
        {
            return;
        }
        value = ScreenToValue(UICamera.currentTouch.pos);
        if (!isPressed && onDragFinished != null)
        {
            onDragFinished();
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (UICamera.currentTouch != null)
        {
            value = ScreenToValue(UICamera.currentTouch.pos);
        }
    }

    /// <summary>
    /// The value at a screen position: how far along the slider's own widget (left to right) the
    /// point lies.
    /// </summary>
    private float ScreenToValue(Vector2 screenPos)
    {
        UIWidget bg = GetComponent<UIWidget>();
        if (bg == null)
        {
            return mValue;
        }
        Vector3 local = transform.InverseTransformPoint(UICamera.ScreenToWorld(gameObject, screenPos));
        float x0 = -NGUIMath.GetPivotOffset(bg.pivot).x * bg.width;
        return Mathf.Clamp01((local.x - x0) / bg.width);
    }
}
