// Stand-in for the Unity engine: colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider).
using System;

namespace UnityEngine
{
    // A collider's shape is kept as an axis-aligned box in world space: its centre is the
    // transform's world point of the local centre, its size the local size scaled by lossyScale.
    public class Collider : Component
    {
        private bool mEnabled = true;
        private bool mIsTrigger;

        public bool enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        public bool isTrigger
        {
            get { return mIsTrigger; }
            set { mIsTrigger = value; }
        }

        public Bounds bounds
        {
            get { return new Bounds(WorldCenter(), WorldSize()); }
        }

        // The Rigidbody on this object or the nearest parent that has one, as Unity attaches it.
        internal Rigidbody AttachedRigidbody()
        {
            Transform t = transform;
            while (t != null)
            {
                Rigidbody body = t.GetComponent<Rigidbody>();
                if (body != null)
                {
                    return body;
                }
                t = t.parent;
            }
            return null;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!mEnabled)
            {
                return false;
            }
            float distance;
            if (!IntersectRay(ray, maxDistance, out distance))
            {
                return false;
            }
            hitInfo = new RaycastHit(this, ray.GetPoint(distance));
            return true;
        }

        // The local centre of the shape; the base collider has none.
        internal virtual Vector3 LocalCenter()
        {
            return Vector3.zero;
        }

        // The local size of the shape's box, before scaling.
        internal virtual Vector3 LocalSize()
        {
            return Vector3.one;
        }

        internal Vector3 WorldCenter()
        {
            return transform.TransformPoint(LocalCenter());
        }

        internal Vector3 WorldSize()
        {
            Vector3 scale = transform.lossyScale;
            Vector3 size = LocalSize();
            return new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z));
        }

        // The ray's first entry into the shape within maxDistance; a ray starting inside finds
        // nothing, as in Unity.
        internal virtual bool IntersectRay(Ray ray, float maxDistance, out float distance)
        {
            // This test runs on the world-space axis-aligned bounds, so a rotated box, or a
            // capsule's rounded ends, is hit as that enclosing box; Unity instead tests each
            // collider's real oriented shape.
            Bounds box = bounds;
            Vector3 min = box.min;
            Vector3 max = box.max;
            Vector3 origin = ray.origin;
            Vector3 dir = ray.direction;
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            bool entered = false;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = dir[axis];
                float lo = min[axis];
                float hi = max[axis];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    entered = true;
                }
                if (t2 < tExit)
                {
                    tExit = t2;
                }
                if (tEnter > tExit)
                {
                    return false;
                }
            }
            if (!entered || tEnter < 0f || tEnter > maxDistance)
            {
                return false;
            }
            distance = tEnter;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 mCenter = Vector3.zero;
        private Vector3 mSize = Vector3.one;

        public Vector3 center
        {
            get { return mCenter; }
            set { mCenter = value; }
        }

        public Vector3 size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        internal override Vector3 LocalCenter()
        {
            return mCenter;
        }

        internal override Vector3 LocalSize()
        {
            return mSize;
        }
    }

    public class SphereCollider : Collider
    {
        private Vector3 mCenter = Vector3.zero;
        private float mRadius = 0.5f;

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

        internal override Vector3 LocalCenter()
        {
            return mCenter;
        }

        internal override Vector3 LocalSize()
        {
            return new Vector3(mRadius * 2f, mRadius * 2f, mRadius * 2f);
        }

        internal override bool IntersectRay(Ray ray, float maxDistance, out float distance)
        {
            Vector3 scale = transform.lossyScale;
            float worldRadius = mRadius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            Vector3 center = WorldCenter();
            Vector3 offset = ray.origin - center;
            float b = Vector3.Dot(offset, ray.direction);
            float c = Vector3.Dot(offset, offset) - worldRadius * worldRadius;
            float discriminant = b * b - c;
            distance = 0f;
            if (c <= 0f || discriminant < 0f)
            {
                return false;
            }
            float t = -b - (float)Math.Sqrt(discriminant);
            if (t < 0f || t > maxDistance)
            {
                return false;
            }
            distance = t;
            return true;
        }
    }

    /// <summary>
    /// This stub has no direction member, so the axis can't be switched to X or Z as it can in
    /// Unity, and raycasts use the base box test rather than the capsule's shape.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        private Vector3 mCenter = Vector3.zero;
        private float mRadius = 0.5f;
        private float mHeight = 2f;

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

        internal override Vector3 LocalCenter()
        {
            return mCenter;
        }

        internal override Vector3 LocalSize()
        {
            // Upright along local Y, Unity's default direction.
            return new Vector3(mRadius * 2f, Math.Max(mHeight, mRadius * 2f), mRadius * 2f);
        }
    }
}
