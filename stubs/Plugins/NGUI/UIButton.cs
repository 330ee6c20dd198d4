// Stand-in for the NGUI plug-in: UIButton, a clickable UI object that can be disabled.
using UnityEngine;

public class UIButton : MonoBehaviour
{
    /// <summary>
    /// Whether the button takes touches. As in NGUI, a disabled button turns its collider off, so
    /// touches no longer reach the object; a button without a collider turns itself off.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            if (!enabled)
            {
                return false;
            }
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            if (isEnabled == value)
            {
                return;
            }
            Collider col = GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = value;
            }
            else
            {
                enabled = value;
            }
        }
    }
}
