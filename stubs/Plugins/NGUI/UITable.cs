// Stand-in for the NGUI plug-in: UITable, arranges its children in columns (its settings are kept).
using UnityEngine;

public class UITable : MonoBehaviour
{
    // Children per row; 0 puts every child on one row.
    public int columns = 0;
    // Space around each child, in UI units.
    public Vector2 padding = Vector2.zero;
}
