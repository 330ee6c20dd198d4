// Stand-in for the NGUI plug-in: UIPanel, the container that orders and clips the widgets under it (nothing is drawn).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    protected float mAlpha = 1f;
    protected int mDepth = 0;
    protected Vector4 mClipRange = Vector4.zero;
    protected Vector2 mClipOffset = Vector2.zero;

    /// <summary>
    /// The panel's alpha, from 0 to 1.
    /// </summary>
    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    /// <summary>
    /// The clip rectangle: centre x, centre y, width, height.
    /// </summary>
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    /// <summary>
    /// The height of what the panel shows: its clip rectangle's when it clips, otherwise the
    /// screen's in UI units.
    /// </summary>
    public float height
    {
        get
        {
            if (mClipRange.z > 0f && mClipRange.w > 0f)
            {
                return mClipRange.w;
            }
            return Screen.height * UIRoot.GetPixelSizeAdjustment(gameObject);
        }
    }
}
