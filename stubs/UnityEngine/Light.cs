// Stand-in for the Unity engine: Light as plain state.
namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public class Light : Behaviour
    {
        private LightType mType = LightType.Point;
        private float mIntensity = 1.0f;
        private Color mColor = Color.white;
        private float mRange = 10.0f;
        private float mSpotAngle = 30.0f;

        public LightType type
        {
            get { return mType; }
            set { mType = value; }
        }

        public float intensity
        {
            get { return mIntensity; }
            set { mIntensity = value; }
        }

        public Color color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public float range
        {
            get { return mRange; }
            set { mRange = value; }
        }

        public float spotAngle
        {
            get { return mSpotAngle; }
            set { mSpotAngle = value; }
        }
    }
}
