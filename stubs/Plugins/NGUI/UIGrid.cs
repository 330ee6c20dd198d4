// Stand-in for the NGUI plug-in: UIGrid, lays its children out in fixed-size cells.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    // Cells per line; 0 puts every child on one line.
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    // Inactive children take no cell.
    public bool hideInactive = true;

    void Start()
    {
        Reposition();
    }

    /// <summary>
    /// Places the children in cells from the grid's origin, right then down (or down then right
    /// for a vertical grid), in child order; each child keeps its depth (z).
    /// </summary>
    public void Reposition()
    {
        Transform myTrans = transform;
        int x = 0;
        int y = 0;

        for (int i = 0; i < myTrans.childCount; ++i)
        {
            Transform t = myTrans.GetChild(i);
            if (hideInactive && !t.gameObject.activeSelf)
            {
                continue;
            }

            float depth = t.localPosition.z;
            t.localPosition = (arrangement == Arrangement.Horizontal) ?
                new Vector3(cellWidth * x, -cellHeight * y, depth) :
                new Vector3(cellWidth * y, -cellHeight * x, depth);

            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }
}
