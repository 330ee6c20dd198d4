/*
 * Holds one editable text note on a Unity object, empty by default.
 */
using UnityEngine ;

public class UINotes : MonoBehaviour
{
    public string text = string.Empty ;
}
