// Stand-in for the Unity engine: RaycastHit.

namespace UnityEngine
{
    public struct RaycastHit
    {
        private Collider mCollider;
        private Vector3 mPoint;

        internal RaycastHit(Collider collider, Vector3 point)
        {
            mCollider = collider;
            mPoint = point;
        }

        public Collider collider
        {
            get { return mCollider; }
        }

        /// <summary>
        /// Always the collider's transform here; Unity returns the attached Rigidbody's transform
        /// first when the collider has one.
        /// </summary>
        public Transform transform
        {
            get { return mCollider != null ? mCollider.transform : null; }
        }

        public Vector3 point
        {
            get { return mPoint; }
        }
    }
}
