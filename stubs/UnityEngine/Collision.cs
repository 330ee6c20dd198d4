// Stand-in for the Unity engine: Collision, what OnCollisionEnter/Exit receive.

namespace UnityEngine
{
    public class Collision
    {
        private Collider mCollider;

        // other is the collider that was hit, seen from the receiver.
        internal Collision(Collider other)
        {
            mCollider = other;
        }

        public GameObject gameObject
        {
            get { return mCollider != null ? mCollider.gameObject : null; }
        }
    }
}
