// Stand-in for the Unity engine: RaycastHit.

namespace UnityEngine
{
    public struct RaycastHit
    {
        private Collider mCollider;
        private Vector3 mPoint;
        private Vector3 mNormal;
        private float mDistance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            mCollider = collider;
            mPoint = point;
            mNormal = normal;
            mDistance = distance;
        }

        public Collider collider
        {
            get { return mCollider; }
        }

        public Vector3 point
        {
            get { return mPoint; }
        }

        public float distance
        {
            get { return mDistance; }
        }
    }
}
