// Stand-in for the Unity engine: Input, the keys, mouse and touches of this frame, fed by the host. As on a device,
// the fingers (put down, moved and lifted by the NGUI stand-in's touch delivery) are the touches, and finger 0 is
// also mouse button 0 and the mouse position.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        B = 98,
        C = 99,
        D = 100,
        K = 107,
        L = 108,
        N = 110,
        P = 112,
        R = 114,
        V = 118,
        X = 120,
        Y = 121,
        Z = 122
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;

        public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
        {
            this.fingerId = fingerId;
            this.position = position;
            this.deltaPosition = deltaPosition;
            this.phase = phase;
        }
    }

    public static class Input
    {
        static HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        static HashSet<KeyCode> sDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> sUp = new HashSet<KeyCode>();
        static bool[] sButtonHeld = new bool[3];
        static bool[] sButtonDown = new bool[3];
        static List<Touch> sTouches = new List<Touch>();

        public static Vector3 mousePosition { get; set; }

        public static Vector3 acceleration { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return sDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return sUp.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return sButtonHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return sButtonDown[button];
        }

        public static int touchCount
        {
            get { return sTouches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            return sTouches[index];
        }

        // ---- fed by the host: what the player's hands do in the coming frame ----

        public static void PressKey(KeyCode key)
        {
            sHeld.Add(key);
            sDown.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            sHeld.Remove(key);
            sUp.Add(key);
        }

        // A finger goes down: a touch that Began, and finger 0 presses mouse button 0 there.
        public static void TouchDown(int fingerId, Vector2 position)
        {
            sTouches.RemoveAll(t => t.fingerId == fingerId);
            sTouches.Add(new Touch(fingerId, position, Vector2.zero, TouchPhase.Began));
            if (fingerId == 0)
            {
                sButtonDown[0] = !sButtonHeld[0];
                sButtonHeld[0] = true;
                mousePosition = position;
            }
        }

        // A finger that is down moves: its touch has Moved (or still Began) by the movement of this frame.
        public static void TouchMove(int fingerId, Vector2 position)
        {
            int i = sTouches.FindIndex(t => t.fingerId == fingerId);
            if (i < 0)
            {
                return;
            }
            Touch touch = sTouches[i];
            touch.deltaPosition += position - touch.position;
            touch.position = position;
            if (touch.phase == TouchPhase.Stationary)
            {
                touch.phase = TouchPhase.Moved;
            }
            sTouches[i] = touch;
            if (fingerId == 0)
            {
                mousePosition = position;
            }
        }

        // A finger lifts: its touch has Ended for the coming frame, and finger 0 releases mouse button 0.
        public static void TouchUp(int fingerId)
        {
            int i = sTouches.FindIndex(t => t.fingerId == fingerId);
            if (i < 0)
            {
                return;
            }
            Touch touch = sTouches[i];
            touch.phase = TouchPhase.Ended;
            sTouches[i] = touch;
            if (fingerId == 0)
            {
                sButtonHeld[0] = false;
            }
        }

        internal static void EndFrame()
        {
            sDown.Clear();
            sUp.Clear();
            for (int i = 0; i < sButtonDown.Length; i++)
            {
                sButtonDown[i] = false;
            }
            // An ended touch is gone; the others stay where they are until they move.
            sTouches.RemoveAll(t => t.phase == TouchPhase.Ended);
            for (int i = 0; i < sTouches.Count; i++)
            {
                sTouches[i] = new Touch(sTouches[i].fingerId, sTouches[i].position, Vector2.zero, TouchPhase.Stationary);
            }
        }

        internal static void Reset()
        {
            EndFrame();
            sHeld.Clear();
            sButtonHeld = new bool[3];
            sTouches.Clear();
            mousePosition = Vector3.zero;
            acceleration = Vector3.zero;
        }
    }
}
