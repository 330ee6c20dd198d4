// Stand-in for the Unity engine: RenderSettings (ambient light and fog) as plain global state.
namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4
    }
}

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public sealed class RenderSettings
    {
        private static UnityEngine.Rendering.AmbientMode sAmbientMode = UnityEngine.Rendering.AmbientMode.Skybox;
        private static Color sAmbientLight = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        private static Color sAmbientSkyColor = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        private static Color sAmbientEquatorColor = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        private static Color sAmbientGroundColor = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        private static float sAmbientIntensity = 1.0f;
        private static FogMode sFogMode = FogMode.ExponentialSquared;
        private static Color sFogColor = Color.gray;
        private static float sFogDensity = 0.01f;
        private static float sFogStartDistance;
        private static float sFogEndDistance = 300.0f;

        /// <summary>
        /// Values are process-wide and outlast scene changes; in Unity each scene saves its own
        /// RenderSettings.
        /// </summary>
        public static UnityEngine.Rendering.AmbientMode ambientMode { get { return sAmbientMode; } set { sAmbientMode = value; } }
        public static Color ambientLight { get { return sAmbientLight; } set { sAmbientLight = value; } }
        public static Color ambientSkyColor { get { return sAmbientSkyColor; } set { sAmbientSkyColor = value; } }
        public static Color ambientEquatorColor { get { return sAmbientEquatorColor; } set { sAmbientEquatorColor = value; } }
        public static Color ambientGroundColor { get { return sAmbientGroundColor; } set { sAmbientGroundColor = value; } }
        public static float ambientIntensity { get { return sAmbientIntensity; } set { sAmbientIntensity = value; } }
        /// <summary>
        /// No fog switch exists here; in Unity RenderSettings.fog turns fog on or off, and fogMode
        /// only picks how it thickens.
        /// </summary>
        public static FogMode fogMode { get { return sFogMode; } set { sFogMode = value; } }
        public static Color fogColor { get { return sFogColor; } set { sFogColor = value; } }
        public static float fogDensity { get { return sFogDensity; } set { sFogDensity = value; } }
        public static float fogStartDistance { get { return sFogStartDistance; } set { sFogStartDistance = value; } }
        public static float fogEndDistance { get { return sFogEndDistance; } set { sFogEndDistance = value; } }
    }
}
