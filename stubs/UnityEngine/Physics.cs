// Stand-in for the Unity engine: Physics (placeholder until the physics part lands).
namespace UnityEngine
{
    public static class Physics
    {
        internal static void Simulate(float deltaTime)
        {
        }
    }
}
