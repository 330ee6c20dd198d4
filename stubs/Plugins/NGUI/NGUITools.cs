// Stand-in for the NGUI plug-in: NGUITools, the helper functions on game objects.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Destroys an object. A game object (or a transform's game object) is detached from its
    /// parent at once, so its parent's children no longer count it; the destroy itself lands at
    /// the end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj == null)
        {
            return;
        }
        GameObject go = null;
        if (obj is Transform)
        {
            go = ((Transform)obj).gameObject;
        }
        else if (obj is GameObject)
        {
            go = (GameObject)obj;
        }

        if (go != null)
        {
            go.transform.parent = null;
            Object.Destroy(go);
        }
        else
        {
            Object.Destroy(obj);
        }
    }

    internal static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        Transform t = go.transform;
        while (t != null)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
            t = t.parent;
        }
        return null;
    }

    /// <summary>
    /// NGUI's test for a live object: it exists and is active in the hierarchy.
    /// </summary>
    internal static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    internal static bool GetActive(Behaviour mb)
    {
        return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }
}
