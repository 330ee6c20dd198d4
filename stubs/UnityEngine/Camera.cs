// Stand-in for the Unity engine: Camera with a simple perspective projection onto Screen.width x Screen.height; nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private const string kMainCameraTag = "MainCamera";

        private float mFieldOfView = 60.0f;
        private bool mOrthographic;
        private float mOrthographicSize = 5.0f;
        private float mNearClipPlane = 0.3f;
        private float mFarClipPlane = 1000.0f;
        private Rect mRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        private Color mBackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.0f);
        private RenderTexture mTargetTexture;

        // The first enabled camera, on an active object, whose tag is MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in EngineLoop.AllComponents<Camera>())
                {
                    if (camera.IsLive() && camera.gameObject.tag == kMainCameraTag)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float fieldOfView
        {
            get { return mFieldOfView; }
            set { mFieldOfView = value; }
        }

        public bool orthographic
        {
            get { return mOrthographic; }
            set { mOrthographic = value; }
        }

        public float orthographicSize
        {
            get { return mOrthographicSize; }
            set { mOrthographicSize = value; }
        }

        // Width over height of the part of the screen (or target texture) the camera draws to.
        public float aspect
        {
            get { return (PixelHeight > 0.0f) ? PixelWidth / PixelHeight : 1.0f; }
        }

        public float nearClipPlane
        {
            get { return mNearClipPlane; }
            set { mNearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return mFarClipPlane; }
            set { mFarClipPlane = value; }
        }

        // The normalized part of the screen (or target texture) the camera draws to.
        public Rect rect
        {
            get { return mRect; }
            set { mRect = value; }
        }

        public RenderTexture targetTexture
        {
            get { return mTargetTexture; }
            set { mTargetTexture = value; }
        }

        // Nothing is drawn: a render into a target texture leaves it cleared to the background colour.
        public void Render()
        {
            if (mTargetTexture != null)
            {
                mTargetTexture.Fill(mBackgroundColor);
            }
        }

        // Pixel x and y on the screen (from the bottom left) and z, the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            float halfWidth = halfHeight * aspect;
            float vx = (halfWidth != 0.0f) ? 0.5f + local.x / (2.0f * halfWidth) : 0.5f;
            float vy = (halfHeight != 0.0f) ? 0.5f + local.y / (2.0f * halfHeight) : 0.5f;
            return new Vector3(PixelX + vx * PixelWidth, PixelY + vy * PixelHeight, local.z);
        }

        // A ray from the near plane through the screen point: away from the eye for a perspective camera, straight ahead for an orthographic one.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float vx = (PixelWidth != 0.0f) ? (position.x - PixelX) / PixelWidth : 0.5f;
            float vy = (PixelHeight != 0.0f) ? (position.y - PixelY) / PixelHeight : 0.5f;
            Vector3 origin = ViewportToWorldPoint(vx, vy, mNearClipPlane);
            if (mOrthographic)
            {
                return new Ray(origin, transform.forward);
            }
            Vector3 further = ViewportToWorldPoint(vx, vy, mNearClipPlane + 1.0f);
            return new Ray(origin, further - origin);
        }

        private Vector3 ViewportToWorldPoint(float vx, float vy, float distance)
        {
            float halfHeight = HalfHeightAt(distance);
            float halfWidth = halfHeight * aspect;
            Vector3 local = new Vector3((vx - 0.5f) * 2.0f * halfWidth, (vy - 0.5f) * 2.0f * halfHeight, distance);
            return transform.position + transform.rotation * local;
        }

        private float HalfHeightAt(float distance)
        {
            if (mOrthographic)
            {
                return mOrthographicSize;
            }
            return Mathf.Tan(mFieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
        }

        private float TargetWidth
        {
            get { return (mTargetTexture != null) ? mTargetTexture.width : Screen.width; }
        }

        private float TargetHeight
        {
            get { return (mTargetTexture != null) ? mTargetTexture.height : Screen.height; }
        }

        private float PixelX { get { return mRect.x * TargetWidth; } }
        private float PixelY { get { return mRect.y * TargetHeight; } }
        private float PixelWidth { get { return mRect.width * TargetWidth; } }
        private float PixelHeight { get { return mRect.height * TargetHeight; } }
    }
}
