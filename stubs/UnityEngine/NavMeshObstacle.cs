// Stand-in for the Unity engine: NavMeshObstacle (plain state; the open floor has no holes to carve).

namespace UnityEngine
{
    public class NavMeshObstacle : Behaviour
    {
        private bool mCarving;

        public bool carving
        {
            get { return mCarving; }
            set { mCarving = value; }
        }
    }
}
