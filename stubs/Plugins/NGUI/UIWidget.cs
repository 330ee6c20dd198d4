// Stand-in for the NGUI plug-in: UIWidget, the base of every drawn UI element (nothing is drawn; its state is kept).
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    // NGUI never lets a widget shrink below 2 x 2 units.
    private const int kMinSize = 2;

    protected Color mColor = Color.white;
    protected Pivot mPivot = Pivot.Center;
    protected int mWidth = 100;
    protected int mHeight = 100;
    protected int mDepth = 0;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    /// <summary>
    /// A widget's alpha is its color's alpha.
    /// </summary>
    public float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int width
    {
        get { return mWidth; }
        set { mWidth = Mathf.Max(value, kMinSize); }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = Mathf.Max(value, kMinSize); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    /// <summary>
    /// Where the widget's transform sits on its rectangle; it places the corners.
    /// </summary>
    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; }
    }

    /// <summary>
    /// The rectangle's corners in world space: bottom-left, top-left, top-right, bottom-right.
    /// </summary>
    internal Vector3[] WorldCorners()
    {
        Vector2 offset = NGUIMath.GetPivotOffset(mPivot);
        float x0 = -offset.x * mWidth;
        float y0 = -offset.y * mHeight;
        float x1 = x0 + mWidth;
        float y1 = y0 + mHeight;

        Transform t = transform;
        Vector3[] corners = new Vector3[4];
        corners[0] = t.TransformPoint(new Vector3(x0, y0, 0f));
        corners[1] = t.TransformPoint(new Vector3(x0, y1, 0f));
        corners[2] = t.TransformPoint(new Vector3(x1, y1, 0f));
        corners[3] = t.TransformPoint(new Vector3(x1, y0, 0f));
        return corners;
    }
}
