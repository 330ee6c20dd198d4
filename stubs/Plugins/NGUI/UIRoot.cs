// Stand-in for the NGUI plug-in: UIRoot, the root of the UI that converts screen pixels into UI units.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    /// <summary>
    /// The UI's height in UI units, whatever the screen's height in pixels (fixed-size scaling,
    /// the scaling the game's own pixel conversions assume).
    /// </summary>
    public int manualHeight = 720;

    // As NGUI's root does, scales the UI so that its height spans 2 world units: UI objects moved in world space
    // (the HUD's pickup trails) move at the speeds the game gives them.
    void Awake()
    {
        transform.localScale = Vector3.one * (2f / manualHeight);
    }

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
