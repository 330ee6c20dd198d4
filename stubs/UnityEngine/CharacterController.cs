// Stand-in for the Unity engine: CharacterController.
using System;

namespace UnityEngine
{
    // An upright capsule moved by Move. The floor is open and flat at the height the controller
    // stands on, so a downward part of a move (the gravity callers add to stay grounded) is held
    // by the floor; the rest moves the transform. velocity is the last move's actual speed.
    public class CharacterController : Collider
    {
        private Vector3 mCenter = Vector3.zero;
        private float mRadius = 0.5f;
        private float mHeight = 2f;
        private Vector3 mVelocity = Vector3.zero;

        public Vector3 center
        {
            get { return mCenter; }
            set { mCenter = value; }
        }

        public float radius
        {
            get { return mRadius; }
            set { mRadius = value; }
        }

        public float height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public Vector3 velocity
        {
            get { return mVelocity; }
        }

        public void Move(Vector3 motion)
        {
            if (motion.y < 0f)
            {
                motion.y = 0f;
            }
            transform.position = transform.position + motion;
            float deltaTime = Time.deltaTime;
            mVelocity = deltaTime > 0f ? motion / deltaTime : Vector3.zero;
        }

        internal override Vector3 LocalCenter()
        {
            return mCenter;
        }

        internal override Vector3 LocalSize()
        {
            return new Vector3(mRadius * 2f, Math.Max(mHeight, mRadius * 2f), mRadius * 2f);
        }
    }
}
