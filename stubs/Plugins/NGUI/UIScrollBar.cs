// Stand-in for the NGUI plug-in: UIScrollBar, a slider that scrolls a view.
using UnityEngine;

public class UIScrollBar : UISlider
{
}
