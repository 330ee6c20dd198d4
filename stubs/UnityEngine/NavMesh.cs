// Stand-in for the Unity engine: NavMesh queries, NavMeshHit, NavMeshPath and NavMeshPathStatus.
// The navigation mesh is an open, flat floor: every point is on it and every path is straight.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public struct NavMeshHit
    {
        private Vector3 mPosition;

        internal NavMeshHit(Vector3 position)
        {
            mPosition = position;
        }

        public Vector3 position
        {
            get { return mPosition; }
        }
    }

    public class NavMeshPath
    {
        private Vector3[] mCorners = new Vector3[0];
        private NavMeshPathStatus mStatus = NavMeshPathStatus.PathInvalid;

        public NavMeshPath()
        {
        }

        public NavMeshPathStatus status
        {
            get { return mStatus; }
        }

        internal Vector3[] Corners
        {
            get { return mCorners; }
        }

        // A straight path from start to end.
        internal void SetStraight(Vector3 start, Vector3 end)
        {
            mCorners = new Vector3[] { start, end };
            mStatus = NavMeshPathStatus.PathComplete;
        }
    }

    public static class NavMesh
    {
        // Area indices by name: Unity's three built-in areas, then other names in order of first ask.
        private static readonly Dictionary<string, int> mAreas = new Dictionary<string, int>
        {
            { "Walkable", 0 },
            { "Not Walkable", 1 },
            { "Jump", 2 }
        };

        // The floor is everywhere, so the nearest point on it is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            if (maxDistance < 0f)
            {
                hit = new NavMeshHit();
                return false;
            }
            hit = new NavMeshHit(sourcePosition);
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.SetStraight(sourcePosition, targetPosition);
            return true;
        }

        public static int GetAreaFromName(string areaName)
        {
            int index;
            if (!mAreas.TryGetValue(areaName, out index))
            {
                index = mAreas.Count;
                mAreas.Add(areaName, index);
            }
            return index;
        }

        public static int GetNavMeshLayerFromName(string layerName)
        {
            return GetAreaFromName(layerName);
        }
    }
}
