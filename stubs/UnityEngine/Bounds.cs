// Stand-in for the Unity engine: Bounds, an axis-aligned bounding box (center and extents).
namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 mCenter;
        private Vector3 mExtents;

        public Bounds(Vector3 center, Vector3 size)
        {
            mCenter = center;
            mExtents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return mCenter; }
            set { mCenter = value; }
        }

        public Vector3 size
        {
            get { return mExtents * 2f; }
            set { mExtents = value * 0.5f; }
        }

        public Vector3 extents
        {
            get { return mExtents; }
            set { mExtents = value; }
        }

        public Vector3 min
        {
            get { return mCenter - mExtents; }
            set { SetMinMax(value, max); }
        }

        public Vector3 max
        {
            get { return mCenter + mExtents; }
            set { SetMinMax(min, value); }
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            mExtents = (max - min) * 0.5f;
            mCenter = min + mExtents;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public void Expand(float amount)
        {
            amount *= 0.5f;
            mExtents += new Vector3(amount, amount, amount);
        }

        public void Expand(Vector3 amount)
        {
            mExtents += amount * 0.5f;
        }

        public bool Intersects(Bounds bounds)
        {
            Vector3 aMin = min;
            Vector3 aMax = max;
            Vector3 bMin = bounds.min;
            Vector3 bMax = bounds.max;
            return aMin.x <= bMax.x && aMax.x >= bMin.x
                && aMin.y <= bMax.y && aMax.y >= bMin.y
                && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 aMin = min;
            Vector3 aMax = max;
            return point.x >= aMin.x && point.x <= aMax.x
                && point.y >= aMin.y && point.y <= aMax.y
                && point.z >= aMin.z && point.z <= aMax.z;
        }

        // The squared distance from the point to the box (0 inside).
        public float SqrDistance(Vector3 point)
        {
            return (ClosestPoint(point) - point).sqrMagnitude;
        }

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 aMin = min;
            Vector3 aMax = max;
            return new Vector3(
                Mathf.Clamp(point.x, aMin.x, aMax.x),
                Mathf.Clamp(point.y, aMin.y, aMax.y),
                Mathf.Clamp(point.z, aMin.z, aMax.z));
        }

        public bool IntersectRay(Ray ray)
        {
            float distance;
            return IntersectRay(ray, out distance);
        }

        // Slab test. distance is where the ray enters the box; negative when the ray starts inside it.
        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 origin = ray.origin;
            Vector3 dir = ray.direction;
            Vector3 aMin = min;
            Vector3 aMax = max;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1E-12f)
                {
                    if (origin[i] < aMin[i] || origin[i] > aMax[i])
                    {
                        distance = 0f;
                        return false;
                    }
                }
                else
                {
                    float inv = 1f / dir[i];
                    float t1 = (aMin[i] - origin[i]) * inv;
                    float t2 = (aMax[i] - origin[i]) * inv;
                    if (t1 > t2)
                    {
                        float tmp = t1;
                        t1 = t2;
                        t2 = tmp;
                    }
                    tMin = Mathf.Max(tMin, t1);
                    tMax = Mathf.Min(tMax, t2);
                    if (tMin > tMax)
                    {
                        distance = 0f;
                        return false;
                    }
                }
            }
            if (tMax < 0f)
            {
                distance = 0f;
                return false;
            }
            distance = float.IsNegativeInfinity(tMin) ? 0f : tMin;
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs)
        {
            return lhs.center == rhs.center && lhs.extents == rhs.extents;
        }

        public static bool operator !=(Bounds lhs, Bounds rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            if (!(other is Bounds))
            {
                return false;
            }
            Bounds b = (Bounds)other;
            return center.Equals(b.center) && extents.Equals(b.extents);
        }

        public override int GetHashCode()
        {
            return center.GetHashCode() ^ (extents.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return string.Format("Center: {0}, Extents: {1}", mCenter, mExtents);
        }
    }
}
