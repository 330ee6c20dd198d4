// Stand-in for the Unity engine: Random, one shared generator (System.Random); setting seed makes runs repeatable.
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        private static int mSeed = Environment.TickCount;
        private static System.Random mGenerator = new System.Random(mSeed);

        public static int seed
        {
            get { return mSeed; }
            set
            {
                mSeed = value;
                mGenerator = new System.Random(value);
            }
        }

        // A float in [0, 1], both ends included.
        public static float value
        {
            get { return (float)(mGenerator.Next(0, int.MaxValue) / (double)(int.MaxValue - 1)); }
        }

        // A float in [min, max], both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // An int in [min, max): max is excluded (if min > max, in (max, min]; if equal, min).
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return (int)mGenerator.NextInt64(min, max);
            }
            if (min > max)
            {
                return (int)(min - mGenerator.NextInt64(0, (long)min - max));
            }
            return min;
        }

        [Obsolete("Use Random.Range instead")]
        public static float RandomRange(float min, float max)
        {
            return Range(min, max);
        }

        [Obsolete("Use Random.Range instead")]
        public static int RandomRange(int min, int max)
        {
            return Range(min, max);
        }

        // A point inside the sphere of radius 1, evenly spread.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        // A point on the sphere of radius 1, evenly spread.
        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sqrMag = p.sqrMagnitude;
                    if (sqrMag <= 1f && sqrMag > 1E-06f)
                    {
                        return p / Mathf.Sqrt(sqrMag);
                    }
                }
            }
        }

        // A point inside the circle of radius 1, evenly spread.
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
