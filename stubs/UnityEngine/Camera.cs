// Stand-in for the Unity engine: Camera with a simple perspective or orthographic projection onto Screen.width x Screen.height; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        private const string kMainCameraTag = "MainCamera";

        private float mFieldOfView = 60.0f;
        private bool mOrthographic;
        private float mOrthographicSize = 5.0f;
        private float mNearClipPlane = 0.3f;
        private float mFarClipPlane = 1000.0f;
        private Rect mRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        private float mDepth;
        private int mCullingMask = -1;
        private CameraClearFlags mClearFlags = CameraClearFlags.Skybox;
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

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (Camera camera in EngineLoop.AllComponents<Camera>())
                {
                    if (camera.IsLive())
                    {
                        cameras.Add(camera);
                    }
                }
                return cameras.ToArray();
            }
        }

        public static int allCamerasCount
        {
            get { return allCameras.Length; }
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

        public Rect rect
        {
            get { return mRect; }
            set { mRect = value; }
        }

        public Rect pixelRect
        {
            get
            {
                return new Rect(mRect.x * TargetWidth, mRect.y * TargetHeight, mRect.width * TargetWidth, mRect.height * TargetHeight);
            }
        }

        public int pixelWidth
        {
            get { return (int)(mRect.width * TargetWidth); }
        }

        public int pixelHeight
        {
            get { return (int)(mRect.height * TargetHeight); }
        }

        public float aspect
        {
            get
            {
                float h = mRect.height * TargetHeight;
                return (h > 0.0f) ? (mRect.width * TargetWidth) / h : 1.0f;
            }
        }

        public float depth
        {
            get { return mDepth; }
            set { mDepth = value; }
        }

        public int cullingMask
        {
            get { return mCullingMask; }
            set { mCullingMask = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return mClearFlags; }
            set { mClearFlags = value; }
        }

        public Color backgroundColor
        {
            get { return mBackgroundColor; }
            set { mBackgroundColor = value; }
        }

        public RenderTexture targetTexture
        {
            get { return mTargetTexture; }
            set { mTargetTexture = value; }
        }

        // Nothing is drawn: a render into a target texture leaves it cleared to the background colour.
        public void Render()
        {
            if (mTargetTexture != null && mClearFlags != CameraClearFlags.Nothing && mClearFlags != CameraClearFlags.Depth)
            {
                mTargetTexture.Fill(mBackgroundColor);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            float halfWidth = halfHeight * aspect;
            float vx = (halfWidth != 0.0f) ? 0.5f + local.x / (2.0f * halfWidth) : 0.5f;
            float vy = (halfHeight != 0.0f) ? 0.5f + local.y / (2.0f * halfHeight) : 0.5f;
            return new Vector3(vx, vy, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            float halfWidth = halfHeight * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2.0f * halfWidth, (position.y - 0.5f) * 2.0f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + position.x * pixels.width, pixels.y + position.y * pixels.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            float vx = (pixels.width != 0.0f) ? (position.x - pixels.x) / pixels.width : 0.0f;
            float vy = (pixels.height != 0.0f) ? (position.y - pixels.y) / pixels.height : 0.0f;
            return new Vector3(vx, vy, position.z);
        }

        // A ray from the near plane through the screen point: from the eye for a perspective camera, straight ahead for an orthographic one.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = ScreenToViewportPoint(position);
            Vector3 origin = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, mNearClipPlane));
            if (mOrthographic)
            {
                return new Ray(origin, transform.forward);
            }
            Vector3 far = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, mNearClipPlane + 1.0f));
            return new Ray(origin, far - origin);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            return ScreenPointToRay(ViewportToScreenPoint(position));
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
    }
}
