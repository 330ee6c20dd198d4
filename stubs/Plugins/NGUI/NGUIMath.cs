// Stand-in for the NGUI plug-in: NGUIMath, the UI geometry helpers (computed from the widgets' sizes and transforms).
using UnityEngine;

public static class NGUIMath
{
    /// <summary>
    /// Where a pivot sits on a rectangle: (0,0) is bottom-left, (1,1) top-right.
    /// </summary>
    internal static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        Vector2 v = Vector2.zero;

        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom)
        {
            v.x = 0.5f;
        }
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight)
        {
            v.x = 1f;
        }

        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right)
        {
            v.y = 0.5f;
        }
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight)
        {
            v.y = 1f;
        }
        return v;
    }

    /// <summary>
    /// The bounds of every active, enabled widget at or under trans, in trans's local space; an
    /// empty bounds at the origin when there is none.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
        Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        bool isSet = false;

        for (int i = 0; i < widgets.Length; ++i)
        {
            UIWidget w = widgets[i];
            if (!w.enabled)
            {
                continue;
            }
            Vector3[] corners = w.WorldCorners();
            for (int j = 0; j < 4; ++j)
            {
                Vector3 v = trans.InverseTransformPoint(corners[j]);
                vMax = Vector3.Max(v, vMax);
                vMin = Vector3.Min(v, vMin);
            }
            isSet = true;
        }

        if (isSet)
        {
            Bounds b = new Bounds(vMin, Vector3.zero);
            b.Encapsulate(vMax);
            return b;
        }
        return new Bounds(Vector3.zero, Vector3.zero);
    }

    /// <summary>
    /// Moves a UI object so that it shows over where the main camera sees target.
    /// </summary>
    public static void OverlayPosition(this Transform trans, Transform target)
    {
        Camera worldCam = Camera.main;
        if (worldCam == null || target == null)
        {
            return;
        }
        Vector3 screenPos = worldCam.WorldToScreenPoint(target.position);
        Vector3 worldPos = UICamera.ScreenToWorld(trans.gameObject, new Vector2(screenPos.x, screenPos.y));
        Transform parent = trans.parent;
        Vector3 localPos = (parent != null) ? parent.InverseTransformPoint(worldPos) : worldPos;
        localPos.z = trans.localPosition.z;
        trans.localPosition = localPos;
    }
}
