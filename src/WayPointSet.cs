/*
 * Holds waypoint transforms plus four configured base names. Each add method stores its base name
 * joined to an integer id with a hyphen, keyed by that id. A null or empty base name stores
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class WayPointSet : MonoBehaviour
{
    public Transform[] mWayPoints;

    public string mStartEvent;
    public string mFinishEvent;

    public string mStartBehavior;
    public string mFinishBehavior;

    public Dictionary<int, string> mStartEventMap = new Dictionary<int, string>();
    public Dictionary<int, string> mFinishEventMap = new Dictionary<int, string>();

    public Dictionary<int, string> mStartBehaviorMap = new Dictionary<int, string>();
    public Dictionary<int, string> mFinishBehaviorMap = new Dictionary<int, string>();

    /// <summary>
    /// Example: mStartEvent "arrive" with id 7 stores "arrive-7" under key 7. Calling again with
    /// the same id overwrites the entry instead of throwing.
    /// </summary>
    public void addStartEvent(int GO_id)
    {
        if (!string.IsNullOrEmpty(mStartEvent))
        {
            mStartEventMap[GO_id] = mStartEvent + "-" + GO_id;
        }
    }

    public void addFinishEvent(int GO_id)
    {
        if (!string.IsNullOrEmpty(mFinishEvent))
        {
            mFinishEventMap[GO_id] = mFinishEvent + "-" + GO_id;
        }
    }

    public void addStartBehavior(int GO_id)
    {
        if (!string.IsNullOrEmpty(mStartBehavior))
        {
            mStartBehaviorMap[GO_id] = mStartBehavior + "-" + GO_id;
        }
    }

    public void addFinishBehavior(int GO_id)
    {
        if (!string.IsNullOrEmpty(mFinishBehavior))
        {
            mFinishBehaviorMap[GO_id] = mFinishBehavior + "-" + GO_id;
        }
    }
}
