// Stand-in for the NGUI plug-in: UICamera, the event system that turns touches into messages on UI objects.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NGUI's event system. There is no screen to raycast into: the host names the object a touch
/// lands on (Press, Tap, Drag, Drop, Hover, Scroll) and the touch is then processed as NGUI
/// processes it, sending OnPress, OnDrag, OnClick, OnDoubleClick, OnDrop, OnHover and OnScroll
/// to the touched objects. While a message is delivered, currentTouch and currentTouchID name the
/// touch, and a touch that is held counts in touchCount and activeTouches until it is released.
/// An object whose collider is disabled, whose button is disabled or that is inactive is not hit,
/// so it receives nothing. Every finger put down, moved and lifted is also Input's touch (and
/// finger 0 Input's mouse button 0), as a device reports it, whatever it lands on.
/// </summary>
public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;             // current position, in screen pixels
        public Vector2 lastPos;         // position at the previous event
        public Vector2 delta;           // movement since the previous event
        public Vector2 totalDelta;      // movement since the press
        public GameObject last;         // the object under the touch at the previous event
        public GameObject current;      // the object under the touch now
        public GameObject pressed;      // the object the touch went down on
        public GameObject dragged;      // the object being dragged
        public float clickTime = 0f;    // when the last click of this finger happened
        public bool clickable = true;   // false once the touch moved too far to be a click
        public bool dragStarted = false;
    }

    // NGUI's touch thresholds, in screen pixels.
    private const float kTouchDragThreshold = 40f;
    private const float kTouchClickThreshold = 40f;
    // Two clicks closer than this make a double click.
    private const float kDoubleClickTime = 0.35f;
    private const int kNoTouchID = -100;

    /// <summary>
    /// The touch whose message is being delivered; null between deliveries.
    /// </summary>
    public static MouseOrTouch currentTouch = null;

    /// <summary>
    /// The finger of the touch whose message is being delivered.
    /// </summary>
    public static int currentTouchID = kNoTouchID;

    /// <summary>
    /// The touches now on the screen.
    /// </summary>
    public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();

    private static Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
    private static GameObject mHover = null;

    /// <summary>
    /// How many touches are pressing an object.
    /// </summary>
    public static int touchCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < activeTouches.Count; ++i)
            {
                if (activeTouches[i].pressed != null)
                {
                    ++count;
                }
            }
            return count;
        }
    }

    /////////////////////////////////////////////
    /// Touch delivery (the host's input)
    /////////////////////////////////////////////

    /// <summary>
    /// Puts a finger down on target at a screen position: OnPress(true) goes to target. The touch
    /// stays down until Release or Drop. Returns false when target can't be hit (then nothing is
    /// pressed).
    /// </summary>
    public static bool Press(GameObject target, Vector2 screenPos, int touchID = 0)
    {
        MouseOrTouch touch;
        if (mTouches.TryGetValue(touchID, out touch) && activeTouches.Contains(touch))
        {
            Release(touchID);
        }
        if (!mTouches.TryGetValue(touchID, out touch))
        {
            touch = new MouseOrTouch();
            mTouches[touchID] = touch;
        }
        activeTouches.Add(touch);
        Input.TouchDown(touchID, screenPos);

        GameObject hit = IsHittable(target) ? target : null;
        touch.pos = screenPos;
        touch.lastPos = screenPos;
        touch.delta = Vector2.zero;
        touch.totalDelta = Vector2.zero;
        touch.last = hit;
        touch.current = hit;
        touch.pressed = hit;
        touch.dragged = hit;
        touch.clickable = true;
        touch.dragStarted = false;

        Begin(touch, touchID);
        Notify(touch.pressed, "OnPress", true);
        End();
        return hit != null;
    }

    /// <summary>
    /// Puts a finger down on target, at the point of the screen where target shows.
    /// </summary>
    public static bool Press(GameObject target)
    {
        return Press(target, ScreenPointOf(target), 0);
    }

    /// <summary>
    /// Moves a finger that is down to a new screen position, still over the object it pressed.
    /// Once it has moved far enough the drag starts and the pressed object gets OnDrag(delta).
    /// </summary>
    public static void Move(Vector2 screenPos, int touchID = 0)
    {
        MouseOrTouch touch = GetActiveTouch(touchID);
        if (touch == null)
        {
            return;
        }
        MoveTo(touch, touchID, screenPos, touch.current);
    }

    /// <summary>
    /// Lifts a finger where it is: OnPress(false) to the pressed object, then OnClick (and
    /// OnDoubleClick after a recent click) unless the touch was dragged too far.
    /// </summary>
    public static void Release(int touchID = 0)
    {
        MouseOrTouch touch = GetActiveTouch(touchID);
        if (touch == null)
        {
            return;
        }
        ReleaseTouch(touch, touchID);
    }

    /// <summary>
    /// Moves a finger that is down onto another object and lifts it there: a touch dragged onto
    /// another object drops what it dragged, and that object gets OnDrop(dragged).
    /// </summary>
    public static void Drop(GameObject over, int touchID = 0)
    {
        MouseOrTouch touch = GetActiveTouch(touchID);
        if (touch == null)
        {
            return;
        }
        GameObject hit = IsHittable(over) ? over : null;
        MoveTo(touch, touchID, (over != null) ? ScreenPointOf(over) : touch.pos, hit);
        ReleaseTouch(touch, touchID);
    }

    /// <summary>
    /// A tap: press and release on target. Returns false when target can't be hit.
    /// </summary>
    public static bool Tap(GameObject target)
    {
        return Tap(target, ScreenPointOf(target));
    }

    public static bool Tap(GameObject target, Vector2 screenPos)
    {
        bool hit = Press(target, screenPos, 0);
        Release(0);
        return hit;
    }

    /// <summary>
    /// A drag: press on target, move by delta screen pixels, release. Returns false when target
    /// can't be hit.
    /// </summary>
    public static bool Drag(GameObject target, Vector2 delta)
    {
        Vector2 start = ScreenPointOf(target);
        bool hit = Press(target, start, 0);
        Move(start + delta, 0);
        Release(0);
        return hit;
    }

    /// <summary>
    /// The pointer moves over target (null: over nothing): OnHover(false) to the object it
    /// leaves, OnHover(true) to target.
    /// </summary>
    public static void Hover(GameObject target)
    {
        GameObject hit = IsHittable(target) ? target : null;
        if (hit == mHover)
        {
            return;
        }
        Notify(mHover, "OnHover", false);
        mHover = hit;
        Notify(mHover, "OnHover", true);
    }

    /// <summary>
    /// The scroll wheel turns over target: OnScroll(delta).
    /// </summary>
    public static void Scroll(GameObject target, float delta)
    {
        if (IsHittable(target))
        {
            Notify(target, "OnScroll", delta);
        }
    }

    /////////////////////////////////////////////
    /// Touch processing, as NGUI does it
    /////////////////////////////////////////////

    private static MouseOrTouch GetActiveTouch(int touchID)
    {
        MouseOrTouch touch;
        if (mTouches.TryGetValue(touchID, out touch) && activeTouches.Contains(touch))
        {
            return touch;
        }
        return null;
    }

    private static void MoveTo(MouseOrTouch touch, int touchID, Vector2 screenPos, GameObject over)
    {
        touch.lastPos = touch.pos;
        touch.pos = screenPos;
        touch.delta = touch.pos - touch.lastPos;
        touch.current = over;
        Input.TouchMove(touchID, screenPos);

        if (touch.pressed == null || (touch.delta.sqrMagnitude == 0f && touch.current == touch.last))
        {
            touch.last = touch.current;
            return;
        }

        Begin(touch, touchID);
        touch.totalDelta += touch.delta;
        float mag = touch.totalDelta.sqrMagnitude;

        // The drag starts at once when the touch has left the object, or when it has moved far
        // enough; its first OnDrag carries all the movement so far.
        if (!touch.dragStarted && (touch.last != touch.current || mag > kTouchDragThreshold * kTouchDragThreshold))
        {
            touch.dragStarted = true;
            touch.delta = touch.totalDelta;
        }

        if (touch.dragStarted)
        {
            Notify(touch.dragged, "OnDrag", touch.delta);
            touch.last = touch.current;

            if (mag > kTouchClickThreshold * kTouchClickThreshold)
            {
                touch.clickable = false;
            }
        }
        End();
    }

    private static void ReleaseTouch(MouseOrTouch touch, int touchID)
    {
        Input.TouchUp(touchID);
        Begin(touch, touchID);
        if (touch.pressed != null)
        {
            Notify(touch.pressed, "OnPress", false);

            float drag = kTouchDragThreshold * kTouchDragThreshold;
            if (touch.dragged == touch.current || (touch.clickable && touch.totalDelta.sqrMagnitude < drag))
            {
                if (touch.clickable && touch.pressed == touch.current)
                {
                    float time = Time.realtimeSinceStartup;
                    Notify(touch.pressed, "OnClick", null);
                    if (touch.clickTime > 0f && touch.clickTime + kDoubleClickTime > time)
                    {
                        Notify(touch.pressed, "OnDoubleClick", null);
                    }
                    touch.clickTime = time;
                }
            }
            else if (touch.dragStarted)
            {
                Notify(touch.current, "OnDrop", touch.dragged);
            }
        }
        End();

        touch.dragStarted = false;
        touch.pressed = null;
        touch.dragged = null;
        touch.last = null;
        touch.current = null;
        activeTouches.Remove(touch);
    }

    private static void Begin(MouseOrTouch touch, int touchID)
    {
        currentTouch = touch;
        currentTouchID = touchID;
    }

    private static void End()
    {
        currentTouch = null;
        currentTouchID = kNoTouchID;
    }

    /// <summary>
    /// Sends a message to a live object, as NGUI notifies: no receiver is required.
    /// </summary>
    private static void Notify(GameObject go, string funcName, object obj)
    {
        if (!NGUITools.GetActive(go))
        {
            return;
        }
        if (obj == null)
        {
            go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// What NGUI's raycast would hit: an active object whose collider (if it has one) and button
    /// (if it has one) are enabled.
    /// </summary>
    public static bool IsHittable(GameObject go)
    {
        if (!NGUITools.GetActive(go))
        {
            return false;
        }
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled)
        {
            return false;
        }
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled)
        {
            return false;
        }
        return true;
    }

    /////////////////////////////////////////////
    /// Screen <-> UI space
    /////////////////////////////////////////////

    /// <summary>
    /// The world point under a screen position in the UI that holds go. The UI root sits at the
    /// screen's centre and counts pixelSizeAdjustment UI units per pixel; each UI under the root
    /// (its child: the camera _MainUI, or the title screen's UI, moved with a camera of its own)
    /// shows centred on the screen wherever it stands.
    /// </summary>
    internal static Vector3 ScreenToWorld(GameObject go, Vector2 screenPos)
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        if (root == null && go.layer == LayerMask.NameToLayer("NGUI"))
        {
            // Outside the UI, an object on the UI's layer is placed by the UI's camera.
            root = Object.FindObjectOfType<UIRoot>();
        }
        float adjustment = (root != null) ? root.PixelSizeAdjustment() : 1f;
        Vector3 local = new Vector3((screenPos.x - Screen.width * 0.5f) * adjustment,
                                    (screenPos.y - Screen.height * 0.5f) * adjustment, 0f);
        return (root != null) ? root.transform.TransformPoint(local + CameraPosition(root, go)) : local;
    }

    /// <summary>
    /// The screen position where a UI object shows; the screen's centre for an object outside
    /// the UI.
    /// </summary>
    public static Vector2 ScreenPointOf(GameObject go)
    {
        return ScreenPointOf(go, go.transform.position);
    }

    /// <summary>
    /// The screen position a fraction across a UI object, from the left (0) to the right (1) edge
    /// of its widgets, through their middle: where a touch sets a slider to that value.
    /// </summary>
    public static Vector2 ScreenPointOf(GameObject go, float across)
    {
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
        Vector3 local = new Vector3(Mathf.Lerp(b.min.x, b.max.x, across), b.center.y, 0f);
        return ScreenPointOf(go, go.transform.TransformPoint(local));
    }

    // The screen position where a world point of go's UI shows.
    private static Vector2 ScreenPointOf(GameObject go, Vector3 world)
    {
        Vector2 centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        if (root == null)
        {
            return centre;
        }
        float adjustment = root.PixelSizeAdjustment();
        Vector3 local = root.transform.InverseTransformPoint(world) - CameraPosition(root, go);
        return new Vector2(centre.x + local.x / adjustment, centre.y + local.y / adjustment);
    }

    // Where the root's child that holds go (the camera drawing it) stands in the root; zero for the
    // root itself or an object outside it.
    private static Vector3 CameraPosition(UIRoot root, GameObject go)
    {
        Transform t = go.transform;
        while (t.parent != null && t.parent != root.transform)
        {
            t = t.parent;
        }
        return (t.parent != null) ? t.localPosition : Vector3.zero;
    }
}
