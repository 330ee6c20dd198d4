// Stand-in for the Unity engine: the immediate-mode GUI: nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
    public class GUI
    {
        public static void Label(Rect position, string text, string style)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static bool Button(Rect position, string text, string style)
        {
            return false;
        }
    }
}
