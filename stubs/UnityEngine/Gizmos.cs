// Stand-in for the Unity engine: Gizmos: the colour is kept, nothing is drawn.
namespace UnityEngine
{
    public sealed class Gizmos
    {
        private static Color sColor = Color.white;

        public static Color color
        {
            get { return sColor; }
            set { sColor = value; }
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }
}
