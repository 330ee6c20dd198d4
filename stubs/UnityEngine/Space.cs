// Stand-in for the Unity engine: Space, the frame a transform's Translate/Rotate works in.

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
