// Stand-in for the NGUI plug-in: UIRoot, the root of the UI that converts screen pixels into UI units.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    /// <summary>
    /// The UI's height in UI units, whatever the screen's height in pixels (fixed-size scaling,
    /// the scaling the game's own pixel conversions assume).
    /// </summary>
    public int manualHeight = 720;

    /// <summary>
    /// UI units per screen pixel for the root above the given object, or 1 when there is none.
    /// </summary>
    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        return (root != null) ? root.PixelSizeAdjustment() : 1f;
    }

    internal float PixelSizeAdjustment()
    {
        int screenHeight = Screen.height;
        if (screenHeight <= 0)
        {
            return 1f;
        }
        return (float)manualHeight / screenHeight;
    }
}
