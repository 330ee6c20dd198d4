// Stand-in for the Unity engine: NavMeshAgent on an open, flat floor.
using System;

namespace UnityEngine
{
    // Walks its transform in a straight line over the floor toward its destination, at up to
    // speed, gaining speed by acceleration and turning toward its heading by angularSpeed. The
    // floor is flat at the height the agent stands on: the walk and Move are horizontal, and a
    // destination is taken at the agent's height. A path set this frame is pending until the
    // engine's update after Update, so pathPending reads false from the next frame on.
    public class NavMeshAgent : Behaviour
    {
        private float mSpeed = 3.5f;
        private float mAcceleration = 8f;
        private float mAngularSpeed = 120f;
        private float mBaseOffset;
        private int mAreaMask = -1;
        private bool mUpdatePosition = true;
        private bool mUpdateRotation = true;

        private Vector3 mDestination;
        private bool mHasDestination;
        private bool mHasPath;
        private bool mPathPending;
        private bool mStopped;
        private float mCurrentSpeed;
        // The agent's own position: the transform's while updatePosition is on, its own otherwise.
        private Vector3 mPosition;

        public float speed
        {
            get { return mSpeed; }
            set { mSpeed = value; }
        }

        public float acceleration
        {
            get { return mAcceleration; }
            set { mAcceleration = value; }
        }

        public float angularSpeed
        {
            get { return mAngularSpeed; }
            set { mAngularSpeed = value; }
        }

        public float baseOffset
        {
            get { return mBaseOffset; }
            set { mBaseOffset = value; }
        }

        public int areaMask
        {
            get { return mAreaMask; }
            set { mAreaMask = value; }
        }

        // Unity 5 keeps the older name for the area mask.
        public int walkableMask
        {
            get { return mAreaMask; }
            set { mAreaMask = value; }
        }

        public bool updatePosition
        {
            get { return mUpdatePosition; }
            set
            {
                if (value && !mUpdatePosition)
                {
                    // The transform catches up with where the agent went meanwhile.
                    transform.position = mPosition;
                }
                else if (!value && mUpdatePosition)
                {
                    mPosition = transform.position;
                }
                mUpdatePosition = value;
            }
        }

        public bool updateRotation
        {
            get { return mUpdateRotation; }
            set { mUpdateRotation = value; }
        }

        public Vector3 destination
        {
            get { return mHasDestination ? mDestination : CurrentPosition(); }
        }

        public bool isOnNavMesh
        {
            get { return isActiveAndEnabled; }
        }

        public bool pathPending
        {
            get { return mPathPending; }
        }

        public bool hasPath
        {
            get { return mHasPath; }
        }

        public bool isPathStale
        {
            get { return false; }
        }

        public NavMeshPathStatus pathStatus
        {
            get { return NavMeshPathStatus.PathComplete; }
        }

        // The straight distance left on the floor; 0 without a path.
        public float remainingDistance
        {
            get { return mHasPath ? HorizontalOffset(CurrentPosition(), mDestination).magnitude : 0f; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            Vector3 position = CurrentPosition();
            mDestination = new Vector3(target.x, position.y, target.z);
            mHasDestination = true;
            mHasPath = true;
            mPathPending = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return NavMesh.CalculatePath(CurrentPosition(), targetPosition, mAreaMask, path);
        }

        public bool SetPath(NavMeshPath path)
        {
            Vector3[] corners = path.Corners;
            if (path.status != NavMeshPathStatus.PathComplete || corners.Length == 0)
            {
                return false;
            }
            Vector3 end = corners[corners.Length - 1];
            mDestination = new Vector3(end.x, CurrentPosition().y, end.z);
            mHasDestination = true;
            mHasPath = true;
            mPathPending = false;
            return true;
        }

        public void ResetPath()
        {
            mHasPath = false;
            mPathPending = false;
            mHasDestination = false;
        }

        public void Stop()
        {
            mStopped = true;
            mCurrentSpeed = 0f;
        }

        public void Resume()
        {
            mStopped = false;
        }

        // Puts the agent at position with no path.
        public bool Warp(Vector3 newPosition)
        {
            mPosition = newPosition;
            transform.position = newPosition;
            mCurrentSpeed = 0f;
            ResetPath();
            return true;
        }

        // Moves by offset over the floor, keeping the path.
        public void Move(Vector3 offset)
        {
            Vector3 position = CurrentPosition();
            position.x += offset.x;
            position.z += offset.z;
            Place(position);
        }

        internal override void EngineUpdate(float deltaTime)
        {
            mPathPending = false;
            if (!mHasPath || mStopped || deltaTime <= 0f)
            {
                return;
            }
            Vector3 position = CurrentPosition();
            Vector3 toGo = HorizontalOffset(position, mDestination);
            float distance = toGo.magnitude;
            if (distance <= 1e-4f)
            {
                mCurrentSpeed = 0f;
                return;
            }
            float speedChange = mAcceleration * deltaTime;
            if (Math.Abs(mSpeed - mCurrentSpeed) <= speedChange)
            {
                mCurrentSpeed = mSpeed;
            }
            else
            {
                mCurrentSpeed += mSpeed > mCurrentSpeed ? speedChange : -speedChange;
            }
            float step = mCurrentSpeed * deltaTime;
            Vector3 heading = toGo / distance;
            if (step >= distance)
            {
                position.x = mDestination.x;
                position.z = mDestination.z;
                mCurrentSpeed = 0f;
            }
            else if (step > 0f)
            {
                position += heading * step;
            }
            Place(position);
            if (mUpdateRotation && step > 0f)
            {
                Transform t = transform;
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(heading), mAngularSpeed * deltaTime);
            }
        }

        private Vector3 CurrentPosition()
        {
            return mUpdatePosition ? transform.position : mPosition;
        }

        private void Place(Vector3 position)
        {
            mPosition = position;
            if (mUpdatePosition)
            {
                transform.position = position;
            }
        }

        private static Vector3 HorizontalOffset(Vector3 from, Vector3 to)
        {
            return new Vector3(to.x - from.x, 0f, to.z - from.z);
        }
    }
}
