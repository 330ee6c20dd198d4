// Stand-in for the Unity engine: Rect, a 2D rectangle (x, y, width, height).
namespace UnityEngine
{
    public struct Rect
    {
        private float mXMin;
        private float mYMin;
        private float mWidth;
        private float mHeight;

        public Rect(float x, float y, float width, float height)
        {
            mXMin = x;
            mYMin = y;
            mWidth = width;
            mHeight = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            mXMin = position.x;
            mYMin = position.y;
            mWidth = size.x;
            mHeight = size.y;
        }

        public Rect(Rect source)
        {
            mXMin = source.mXMin;
            mYMin = source.mYMin;
            mWidth = source.mWidth;
            mHeight = source.mHeight;
        }

        public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }

        public void Set(float x, float y, float width, float height)
        {
            mXMin = x;
            mYMin = y;
            mWidth = width;
            mHeight = height;
        }

        public float x
        {
            get { return mXMin; }
            set { mXMin = value; }
        }

        public float y
        {
            get { return mYMin; }
            set { mYMin = value; }
        }

        public Vector2 position
        {
            get { return new Vector2(mXMin, mYMin); }
            set
            {
                mXMin = value.x;
                mYMin = value.y;
            }
        }

        public Vector2 center
        {
            get { return new Vector2(x + mWidth / 2f, y + mHeight / 2f); }
            set
            {
                mXMin = value.x - mWidth / 2f;
                mYMin = value.y - mHeight / 2f;
            }
        }

        public Vector2 min
        {
            get { return new Vector2(xMin, yMin); }
            set
            {
                xMin = value.x;
                yMin = value.y;
            }
        }

        public Vector2 max
        {
            get { return new Vector2(xMax, yMax); }
            set
            {
                xMax = value.x;
                yMax = value.y;
            }
        }

        public float width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public float height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public Vector2 size
        {
            get { return new Vector2(mWidth, mHeight); }
            set
            {
                mWidth = value.x;
                mHeight = value.y;
            }
        }

        // Setting a side keeps the opposite side where it is.
        public float xMin
        {
            get { return mXMin; }
            set
            {
                float oldXMax = xMax;
                mXMin = value;
                mWidth = oldXMax - mXMin;
            }
        }

        public float yMin
        {
            get { return mYMin; }
            set
            {
                float oldYMax = yMax;
                mYMin = value;
                mHeight = oldYMax - mYMin;
            }
        }

        public float xMax
        {
            get { return mWidth + mXMin; }
            set { mWidth = value - mXMin; }
        }

        public float yMax
        {
            get { return mHeight + mYMin; }
            set { mHeight = value - mYMin; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point, bool allowInverse)
        {
            if (!allowInverse)
            {
                return Contains(point);
            }
            bool xAxis = (width < 0f && point.x <= xMin && point.x > xMax) || (width >= 0f && point.x >= xMin && point.x < xMax);
            bool yAxis = (height < 0f && point.y <= yMin && point.y > yMax) || (height >= 0f && point.y >= yMin && point.y < yMax);
            return xAxis && yAxis;
        }

        /// <summary>
        /// Only this overload exists here; Unity also has Overlaps(Rect, bool allowInverse), which
        /// first flips rects of negative width or height before testing.
        /// </summary>
        public bool Overlaps(Rect other)
        {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }

        public static bool operator ==(Rect lhs, Rect rhs)
        {
            return lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
        }

        public static bool operator !=(Rect lhs, Rect rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            if (!(other is Rect))
            {
                return false;
            }
            Rect r = (Rect)other;
            return x.Equals(r.x) && y.Equals(r.y) && width.Equals(r.width) && height.Equals(r.height);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
