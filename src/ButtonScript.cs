/*
 * Relays the UI events this GameObject receives, such as press, click, hover, drag, drop and
 * scroll, to delegates set from code, each receiving the shared UserData object. A static flag
 * shared by all instances gates clicks, double clicks, presses and hovers, while drag, drop and
 * scroll callbacks still fire when it is off. Copy lets another button take over the same wiring.
 */
using UnityEngine;

public class ButtonScript : MonoBehaviour
{
    private const int WHEEL_DELTA = 0x0078; // 120
    private object mUserData = null; // Passes back to callback fns.

    public delegate void OnClickCallback(bool isDown, object userData);
    public delegate void OnDoubleClickCallback(object userData);
    public delegate void OnDropCallback(GameObject root, GameObject drag, object userData);
    public delegate void OnScrollCallback(float delta, object userData);
    public delegate void OnMoveCallback(Vector2 delta, object userData);

    private OnClickCallback mClickCallback = null; 
    private OnClickCallback mMouseClickCallback = null; 
    private OnClickCallback mMouseUpCallback = null; 
    private OnClickCallback mMouseDownCallback = null; 
    private OnClickCallback mMouseHoverCallback = null; 
    private OnScrollCallback mMouseWheelCallback = null;
    private OnMoveCallback mMouseMoveCallback = null;
    private OnDoubleClickCallback mDoubleClickCallback = null ;
    private OnDropCallback mDropCallback = null ;
    private bool mEnableDrop = true ;

    /// <summary>
    /// Copies user data and every callback, but not the mEnableDrop setting.
    /// </summary>
    public void Copy(ButtonScript dest)
    {
        dest.mUserData = mUserData;
        dest.mClickCallback = mClickCallback;
        dest.mDoubleClickCallback = mDoubleClickCallback;
        dest.mMouseClickCallback = mMouseClickCallback;
        dest.mMouseUpCallback = mMouseUpCallback;
        dest.mMouseDownCallback = mMouseDownCallback;
        dest.mMouseHoverCallback = mMouseHoverCallback;
        dest.mMouseWheelCallback = mMouseWheelCallback;
        dest.mMouseMoveCallback = mMouseMoveCallback;
        dest.mDropCallback = mDropCallback;
    }

    /// <summary>
    /// One switch for the whole game: ToggleButtons(false) silences every ButtonScript and also
    /// AttackButton, which checks IsClickable.
    /// </summary>
    private static bool sEnableButtons = true;
    
    public static void ToggleButtons( bool toggle ) {
        sEnableButtons = toggle;
    }
    static public bool IsClickable() {
        return sEnableButtons;
    }

    /// <summary>
    /// The same object is passed to every callback below.
    /// </summary>
    public object UserData {
        get { return mUserData; }
        set { mUserData = value; }
    }

    public OnClickCallback ClickCallback {
        get { return mClickCallback; }
        set { mClickCallback = value; }
    }

    public OnClickCallback MouseClickCallback {
        get { return mMouseClickCallback; }
        set { mMouseClickCallback = value; }
    }

    public OnClickCallback MouseUpCallback {
        get { return mMouseUpCallback; }
        set { mMouseUpCallback = value; }
    }

    public OnClickCallback MouseDownCallback {
        get { return mMouseDownCallback; }
        set { mMouseDownCallback = value; }
    }

    public OnClickCallback MouseHoverCallback {
        get { return mMouseHoverCallback; }
        set { mMouseHoverCallback = value; }
    }

    public OnScrollCallback MouseWheelCallback {
        get { return mMouseWheelCallback; }
        set { mMouseWheelCallback = value; }
    }

    public OnMoveCallback MouseMoveCallback {
        get { return mMouseMoveCallback; }
        set { mMouseMoveCallback = value; }
    }

    public OnDoubleClickCallback DoubleClickCallback {
        get { return mDoubleClickCallback; }
        set { mDoubleClickCallback = value; }
    }

    public OnDropCallback DropCallback {
        get { return mDropCallback; }
        set { mDropCallback = value; }
    }

    /// <summary>
    /// Lets drops be ignored without removing DropCallback.
    /// </summary>
    public void EnableDrop(bool toggle) {
        mEnableDrop = toggle;
    }


    /// <summary>
    /// MouseUpCallback is raised from the click event, not from a release in OnPress, and always
    /// receives isDown false.
    /// </summary>
    void OnClick() {
        if(!sEnableButtons) {
            return;
        }
        if (mMouseUpCallback != null) {
            bool isDown = false;
            mMouseUpCallback(isDown, mUserData); 
        }
    }
    void OnDoubleClick() {
        if(!sEnableButtons) {
            return;
        }

        if (mDoubleClickCallback != null) {
            mDoubleClickCallback(mUserData);
        }
    }
    /// <summary>
    /// Not gated by the global switch, so dragging still works while buttons are off.
    /// </summary>
    void OnDrag(Vector2 delta) {

        if ( mMouseMoveCallback != null ) {
            mMouseMoveCallback(delta, mUserData);
        }
    }

    void OnDrop(GameObject drag)
    {
        // Needs both mEnableDrop and a callback; the callback gets this button's GameObject as
        // root and the dragged object.
        if ( mEnableDrop && mDropCallback != null)
        {
            mDropCallback(gameObject, drag, mUserData);
        }
    }


    void OnPress( bool isDown ) {
        if(!sEnableButtons) {
            return;
        }

        // Only the down edge is forwarded, calling MouseDown, Click and MouseClick in that order
        // with isDown true; a release here does nothing.
        if (isDown) {
            if (mMouseDownCallback != null) {
                mMouseDownCallback(isDown, mUserData);
            }
            if (mClickCallback != null) {
                mClickCallback(isDown, mUserData);
            }
            if (mMouseClickCallback != null) {
                mMouseClickCallback(isDown, mUserData);
            }
        }
    }

    /// <summary>
    /// Wheel delta is passed through unscaled and ungated.
    /// </summary>
    void OnScroll(float delta) {

        if (mMouseWheelCallback != null) {
            mMouseWheelCallback(delta, mUserData);
        }
    }
    void OnHover(bool isOver ) {

        if(!sEnableButtons) {
            return;
        }

        // Passes isOver as the bool argument, true on enter and false on exit.
        if (mMouseHoverCallback != null) {
            mMouseHoverCallback(isOver, mUserData);
        }
    }
}
