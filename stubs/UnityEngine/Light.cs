// Stand-in for the Unity engine: Light as plain state.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        private float mIntensity = 1.0f;

        public float intensity
        {
            get { return mIntensity; }
            set { mIntensity = value; }
        }
    }
}
