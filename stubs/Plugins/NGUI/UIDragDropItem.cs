// Stand-in for the NGUI plug-in: UIDragDropItem, marks a UI object that may be dragged (the drag and drop messages come from UICamera).
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
}
