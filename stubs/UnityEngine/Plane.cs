// Stand-in for the Unity engine: Plane, a unit normal and a distance (points p with Dot(normal, p) + distance == 0).
namespace UnityEngine
{
    public struct Plane
    {
        private Vector3 mNormal;
        private float mDistance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            mNormal = Vector3.Normalize(inNormal);
            mDistance = -Vector3.Dot(mNormal, inPoint);
        }

        public Plane(Vector3 inNormal, float d)
        {
            mNormal = Vector3.Normalize(inNormal);
            mDistance = d;
        }

        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            mNormal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
            mDistance = -Vector3.Dot(mNormal, a);
        }

        public Vector3 normal
        {
            get { return mNormal; }
            set { mNormal = value; }
        }

        public float distance
        {
            get { return mDistance; }
            set { mDistance = value; }
        }

        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
        {
            mNormal = Vector3.Normalize(inNormal);
            mDistance = -Vector3.Dot(mNormal, inPoint);
        }

        public void Set3Points(Vector3 a, Vector3 b, Vector3 c)
        {
            mNormal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
            mDistance = -Vector3.Dot(mNormal, a);
        }

        public float GetDistanceToPoint(Vector3 inPt)
        {
            return Vector3.Dot(mNormal, inPt) + mDistance;
        }

        public bool GetSide(Vector3 inPt)
        {
            return Vector3.Dot(mNormal, inPt) + mDistance > 0f;
        }

        public bool SameSide(Vector3 inPt0, Vector3 inPt1)
        {
            float d0 = GetDistanceToPoint(inPt0);
            float d1 = GetDistanceToPoint(inPt1);
            return (d0 > 0f && d1 > 0f) || (d0 <= 0f && d1 <= 0f);
        }

        // True when the ray hits the plane in front of its origin; enter is the distance along the ray
        // (negative when the plane is behind the ray, 0 when the ray runs parallel to it).
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, mNormal);
            float ndot = -Vector3.Dot(ray.origin, mNormal) - mDistance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
