// Stand-in for the Unity engine: GeometryUtility (camera frustum planes and box tests).
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far, each with its normal pointing into the frustum,
        // from the camera's transform, field of view (or orthographic size), aspect and clip planes.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 position = t.position;
            Vector3 forward = t.forward;
            Vector3 right = t.right;
            Vector3 up = t.up;
            float near = camera.nearClipPlane;
            float far = camera.farClipPlane;
            float aspect = camera.aspect;
            Plane[] planes = new Plane[6];
            if (camera.orthographic)
            {
                float halfHeight = camera.orthographicSize;
                float halfWidth = halfHeight * aspect;
                planes[0] = new Plane(right, position - right * halfWidth);
                planes[1] = new Plane(-right, position + right * halfWidth);
                planes[2] = new Plane(up, position - up * halfHeight);
                planes[3] = new Plane(-up, position + up * halfHeight);
            }
            else
            {
                float halfHeight = (float)Math.Tan(camera.fieldOfView * 0.5f * Math.PI / 180.0);
                float halfWidth = halfHeight * aspect;
                // Each side plane passes through the camera and holds one frustum edge direction.
                Vector3 leftEdge = forward - right * halfWidth;
                Vector3 rightEdge = forward + right * halfWidth;
                Vector3 bottomEdge = forward - up * halfHeight;
                Vector3 topEdge = forward + up * halfHeight;
                planes[0] = new Plane(Vector3.Cross(up, leftEdge).normalized, position);
                planes[1] = new Plane(Vector3.Cross(rightEdge, up).normalized, position);
                planes[2] = new Plane(Vector3.Cross(bottomEdge, right).normalized, position);
                planes[3] = new Plane(Vector3.Cross(right, topEdge).normalized, position);
            }
            planes[4] = new Plane(forward, position + forward * near);
            planes[5] = new Plane(-forward, position + forward * far);
            return planes;
        }

        // True when the box is inside or crosses every plane (on the normal's side).
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float reach = Math.Abs(n.x) * extents.x + Math.Abs(n.y) * extents.y + Math.Abs(n.z) * extents.z;
                if (planes[i].GetDistanceToPoint(center) + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
