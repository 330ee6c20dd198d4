// Stand-in for the Unity engine: Rigidbody and ForceMode.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    // A point mass: forces change velocity by ForceMode; Physics.Simulate moves a non-kinematic
    // body's transform by its velocity (with gravity when useGravity) and turns it by its angular
    // velocity. Torque is taken about a unit inertia scaled by mass.
    public class Rigidbody : Component
    {
        private Vector3 mVelocity = Vector3.zero;
        private Vector3 mAngularVelocity = Vector3.zero;
        private float mMass = 1f;
        private bool mUseGravity = true;
        private bool mIsKinematic;
        // Continuous forces (Force, Acceleration) wait here as accelerations for the next step.
        private Vector3 mPendingAcceleration = Vector3.zero;
        private Vector3 mPendingAngularAcceleration = Vector3.zero;

        public float mass
        {
            get { return mMass; }
            set { mMass = value; }
        }

        public bool useGravity
        {
            get { return mUseGravity; }
            set { mUseGravity = value; }
        }

        public bool isKinematic
        {
            get { return mIsKinematic; }
            set { mIsKinematic = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            ApplyTo(ref mVelocity, ref mPendingAcceleration, force, mode);
        }

        public void AddTorque(Vector3 torque)
        {
            ApplyTo(ref mAngularVelocity, ref mPendingAngularAcceleration, torque, ForceMode.Force);
        }

        private void ApplyTo(ref Vector3 velocity, ref Vector3 pending, Vector3 amount, ForceMode mode)
        {
            float mass = mMass > 0f ? mMass : 1f;
            switch (mode)
            {
                case ForceMode.Force:
                    pending += amount / mass;
                    break;
                case ForceMode.Acceleration:
                    pending += amount;
                    break;
                case ForceMode.Impulse:
                    velocity += amount / mass;
                    break;
                case ForceMode.VelocityChange:
                    velocity += amount;
                    break;
            }
        }

        // One physics step: pending forces act for deltaTime, then the body moves.
        internal void Step(float deltaTime)
        {
            if (mIsKinematic)
            {
                mPendingAcceleration = Vector3.zero;
                mPendingAngularAcceleration = Vector3.zero;
                return;
            }
            mVelocity += mPendingAcceleration * deltaTime;
            mAngularVelocity += mPendingAngularAcceleration * deltaTime;
            mPendingAcceleration = Vector3.zero;
            mPendingAngularAcceleration = Vector3.zero;
            if (mUseGravity)
            {
                mVelocity += Physics.gravity * deltaTime;
            }
            Transform t = transform;
            t.position = t.position + mVelocity * deltaTime;
            float angle = mAngularVelocity.magnitude * deltaTime * (float)(180.0 / Math.PI);
            if (angle > 0f)
            {
                t.rotation = Quaternion.AngleAxis(angle, mAngularVelocity.normalized) * t.rotation;
            }
        }
    }
}
