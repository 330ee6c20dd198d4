// Stand-in for the Unity engine: Input, the keys, mouse and touches of this frame, fed by the host.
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

        public static void SetMouseButton(int button, bool held, Vector3 position)
        {
            sButtonDown[button] = held && !sButtonHeld[button];
            sButtonHeld[button] = held;
            mousePosition = position;
        }

        public static void SetTouches(params Touch[] touches)
        {
            sTouches = new List<Touch>(touches);
        }

        internal static void EndFrame()
        {
            sDown.Clear();
            sUp.Clear();
            for (int i = 0; i < sButtonDown.Length; i++)
            {
                sButtonDown[i] = false;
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
