// Stand-in for the Unity engine: the immediate-mode GUI. Nothing is drawn: the texts of the labels and buttons a pass
// draws are kept as the screen's plain state, and a button answers true when the host presses it by its text.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        static List<string> sDrawing = new List<string>();
        static List<string> sDrawn = new List<string>();
        static string sPress;
        static bool sPressed;

        // What the last OnGUI pass drew, in order: a label's text, a button's text in brackets.
        public static string[] drawn
        {
            get { return sDrawn.ToArray(); }
        }

        // Presses, in the next pass, the first button whose text is or begins with text; after the pass, pressed
        // tells whether one was.
        public static void Press(string text)
        {
            sPress = text;
            sPressed = false;
        }

        public static bool pressed
        {
            get { return sPressed; }
        }

        internal static void BeginPass()
        {
            sDrawing = new List<string>();
        }

        internal static void EndPass()
        {
            sDrawn = sDrawing;
            sPress = null;
        }

        internal static void Reset()
        {
            sDrawing = new List<string>();
            sDrawn = new List<string>();
            sPress = null;
            sPressed = false;
        }

        public static void Label(Rect position, string text, string style)
        {
            sDrawing.Add(text);
        }

        public static bool Button(Rect position, string text)
        {
            sDrawing.Add("[" + text + "]");
            if (sPress == null || !text.StartsWith(sPress))
            {
                return false;
            }
            sPress = null;
            sPressed = true;
            return true;
        }

        public static bool Button(Rect position, string text, string style)
        {
            return Button(position, text);
        }

        // The view scrolls only on screen: what is drawn inside is kept whole.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }
    }
}
