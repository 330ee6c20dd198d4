/*
 * Moves a target GameObject along a spline built from the SplineNode children of SplineRoot,
 * started and paused by named events. Start sorts the nodes by name, gives them times 0, 1, 2 and
 * so on in the SplineInterpolator, registers each node's StartOnEvent with the EventManager, and
 * enters the Reset state. A matching OnEvent switches the state machine to Once, where UpdateTime
 * moves the target forward by a distance each frame and fires percentage and end events. At a node
 * that waits on an event the machine drops to Paused, and the next matching event resumes it.
 * After the last node the machine reaches Stopped and listeners are removed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[RequireComponent(typeof(SplineInterpolator))]
public class SplineController : MonoBehaviour, IEventListener
{
    public GameObject GameObjectToControl;
    public bool EnableGOOnExecute = false;
    public bool DisableGOOnCompletion = false;
    public bool DisableInputOnExecute = false;
    public bool DisableEaseToNode = false;
    public bool SmoothCameraAfterFinish = false;
    public GameObject SplineRoot;
    public bool LinearInterpolation = false;
    public float DebugPreview = 0;
    float mPrevDebugPreview = 0;

    SplineInterpolator mSplineInterp;
    /// <summary>
    /// Sorting uses string.CompareTo, so "Node10" sorts before "Node2"; node names must sort in
    /// path order.
    /// </summary>
    SplineNode[] mSplineNodes; // Sorted by name
    /// <summary>
    /// Current segment index in the interpolator; segment i runs from mSplineNodes[i-1] to
    /// mSplineNodes[i], hence it starts at 1.
    /// </summary>
    int mCurrentIdx = 1;
    StateMachine mStateMachine;
    float mCurrentTime = 0;
    /// <summary>
    /// Set once the final segment has been reached; CheckEvent and State_Paused then look at the
    /// end of the segment instead of its start.
    /// </summary>
    bool mbLastNode = false;
    /// <summary>
    /// Never cleared in this class, so the activation block in State_Once runs at most once per
    /// component.
    /// </summary>
    bool mFirstTime = false;
    /// <summary>
    /// Events that arrived while not matching the waiting node; State_Paused rechecks them so an
    /// event that fired early can still release a later pause.
    /// </summary>
    List<string> mAlreadyTriggeredEvents = new List<string>();

    public enum eState
    {
        Reset,
        Paused,
        Stopped,
        Once,
    }

    // Use this for initialization
    void Start()
    {
        Utils.Assert(GameObjectToControl != null, "SplineController: Missing Game Object to Control on: " + gameObject.name + "\n");
        mSplineInterp = GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;
        mSplineInterp.Reset();

        mSplineNodes = GetSplineNodes();

        if (mSplineNodes != null)
            AddPointsSplineInterpolator(mSplineInterp, mSplineNodes);

        // The target stays hidden until State_Once activates it on the first run.
        if (EnableGOOnExecute)
            GameObjectToControl.SetActive(false);

        mbLastNode = false;
        RegisterEvents();
        mStateMachine = new StateMachine();
        mStateMachine.registerStateHandler((int)eState.Reset, State_Reset);
        mStateMachine.registerStateHandler((int)eState.Paused, State_Paused);
        mStateMachine.registerStateHandler((int)eState.Stopped, State_Stopped);
        mStateMachine.registerStateHandler((int)eState.Once, State_Once);
        mStateMachine.changeState((int)eState.Reset);
    }

    /// <summary>
    /// Rebuilds the interpolator from the cached nodes, re-reading their current transforms, then
    /// rewinds to the start; it does nothing before Start has run.
    /// </summary>
    public void RefreshPoints()
    {
        if (mSplineInterp != null && mSplineNodes != null)
        {
            mSplineInterp.Reset();
            AddPointsSplineInterpolator(mSplineInterp, mSplineNodes);
            mbLastNode = false;
            Reset();
        }
    }

    void RegisterEvents()
    {
        if (mSplineNodes != null)
        {
            foreach (SplineNode node in mSplineNodes)
            {
                EventManager.GetInstance().AddListener(node.StartOnEvent, this);
            }
        }
    }

    void RemoveEvents()
    {
        if (mSplineNodes != null)
        {
            foreach (SplineNode node in mSplineNodes)
            {
                EventManager.GetInstance().RemoveListener(node.StartOnEvent, this);
            }
        }
    }

    /// <summary>
    /// Node times are spaced exactly 1 apart (0, 1, 2...), which GetHermiteByDistanceByPercentage
    /// relies on when it turns a time into a percentage through a segment. Ease is always (0,1)
    /// here, and tension comes from each node.
    /// </summary>
    void AddPointsSplineInterpolator(SplineInterpolator interp, SplineNode[] trans)
    {
        float Speed = 1;
        float fTime = 0;
        for (int count = 0; count < trans.Length; count++)
        {
            SplineNode node = trans[count];
            Transform t = node.transform;
            fTime = Speed * count;
            interp.AddPoint(t.position, t.rotation, fTime, new Vector2(0, 1), new Vector2(node.TensionIn, node.TensionOut));
        }
        interp.FinishAddingPoints();
    }

    void StartSpline()
    {
        if (mSplineNodes.Length > 0)
        {
            mStateMachine.changeState((int)eState.Once);
        }
    }

    /// <summary>
    /// Picks the node whose StartOnEvent gates the next movement: the start node of the current
    /// segment, or the end node once the last segment is reached.
    /// </summary>
    bool CheckEvent(string eventString)
    {
        int nodeIdx = mCurrentIdx - 1;
        if (mbLastNode)
            nodeIdx = mCurrentIdx;

        SplineNode node = mSplineNodes[nodeIdx];
        return (node.StartOnEvent == eventString);
    }

    /// <summary>
    /// A non-matching event is queued rather than dropped, because it may be the one a later node
    /// waits on.
    /// </summary>
    public void OnEvent(string eventString, string userData)
    {
        if (CheckEvent(eventString))
        {
            StartSpline();
        }
        else
        {
            mAlreadyTriggeredEvents.Add(eventString);
        }
    }

    public void Reset()
    {
        RemoveEvents();
        // Removals are only queued, and the flush drops every matching entry, so it runs before
        // the listeners are added again.
        EventManager.GetInstance().FlushRemovedListeners();
        RegisterEvents();
        // Returns to the idle Reset state, so the spline will not move until a start event
        // arrives.
        mStateMachine.changeState((int)eState.Reset);
        mCurrentIdx = 1;
        mCurrentTime = 0;
    }

    SplineNode[] GetSplineNodes()
    {
        if (SplineRoot != null)
        {
            // GetComponentsInChildren also returns a SplineNode on SplineRoot itself, and it skips
            // inactive children.
            List<Component> comList = new List<Component>(SplineRoot.GetComponentsInChildren(typeof(SplineNode)));
            List<SplineNode> nodeList = comList.ConvertAll<SplineNode>(delegate(Component c)
            {
                return c as SplineNode;
            });

            nodeList.Sort(delegate(SplineNode a, SplineNode b)
            {
                return a.name.CompareTo(b.name);
            });

            return nodeList.ToArray();
        }
        return null;
    }

    // Update is called once per frame
    void Update()
    {
        // Don't update when the game is paused
        if (GameManager.GetInstance().IsGamePaused()) return;

        // Behave like a ordinary transform
        if (mSplineInterp.GetNumPoints() < 4)
            return;

        // Fewer than 4 interpolator points returns early above, so the index arithmetic in the
        // states always has a segment to read.
        mStateMachine.runStates();
    }

    public void State_Reset(bool bFirstFrame)
    {
    }

    /// <summary>
    /// The position passes through CameraShake.AddCameraShake before it is applied, while the
    /// rotation is applied unchanged.
    /// </summary>
    void UpdatePos(Vector3 pos, Quaternion rot)
    {
        // Apply Camera Shake
        pos = CameraShake.AddCameraShake(pos);

        GameObjectToControl.transform.position = pos;
        GameObjectToControl.transform.rotation = rot;
    }

    /// <summary>
    /// Holds the target at the start of the current segment (t 0), or at its end (t 1) after the
    /// last node, while waiting for the gating event.
    /// </summary>
    public void State_Paused(bool bFirstFrame)
    {
        // Set position to beginning or end
        if (!mbLastNode)
            UpdatePos(mSplineInterp.GetHermite(mCurrentIdx, 0), mSplineInterp.GetRotation(mCurrentIdx, 0));
        else
            UpdatePos(mSplineInterp.GetHermite(mCurrentIdx, 1), mSplineInterp.GetRotation(mCurrentIdx, 1));

        foreach (string s in mAlreadyTriggeredEvents)
        {
            if (CheckEvent(s))
            {
                StartSpline();
            }
        }
    }

    public void State_Stopped(bool bFirstFrame)
    {
    }

    public void State_Once(bool bFirstFrame)
    {
        // Only on the entry frame of the very first segment, the first time it runs, does this
        // activate the target.
        if (bFirstFrame && !mFirstTime && mCurrentIdx == 1)
        {
            mFirstTime = true;
            GameObjectToControl.SetActive(true);

            if (DisableInputOnExecute)
                GameManager.GetInstance().EnableInput(false);
        }
        // Input is disabled again on every frame, not just on entry, so anything that turns it
        // back on mid-run is overridden.
        if (DisableInputOnExecute)
        {
            GameManager.GetInstance().EnableInput(false);
        }
        UpdateTime();
    }

    void CheckEventsAtPercentages(float startTime, float endTime)
    {
        // Fraction of the way through the segment. For example startTime 2, endTime 3 and
        // mCurrentTime 2.5 give per 0.5, so every unfired event with percent up to 50 fires this
        // frame.
        float per = (mCurrentTime - startTime) / (endTime - startTime);
        if (mCurrentIdx - 1 < mSplineNodes.Length)
        {
            SplineNode node = mSplineNodes[mCurrentIdx - 1];
            if (node.EventsAtPercentages != null)
            {
                for (int idx = node.EventsAtPercentages.Count - 1; idx >= 0; idx--)
                {
                    SplineNode.EventAtPercentage e = node.EventsAtPercentages[idx];
                    if (!e.IsParsed() && per * 100 >= e.percent)
                    {
                        EventManager.GetInstance().TriggerEvent(e.eventName, null);
                        e.SetAsParsed();
                    }
                }
            }
        }
    }

    /// <summary>
    /// prevPos, delta and dist record the target's movement over the last frame.
    /// </summary>
    Vector3 prevPos;
    Vector3 delta;
    float dist;
    void UpdateTime()
    {
        SplineInterpolator.SplineInterpolatorNode startNode = mSplineInterp.GetNode(mCurrentIdx);
        SplineInterpolator.SplineInterpolatorNode endNode = mSplineInterp.GetNode(mCurrentIdx + 1);

        CheckEventsAtPercentages(startNode.Time, endNode.Time);

        int numPoints = mSplineInterp.GetNumPoints();
        // mCurrentTime can pass endNode.Time because GetHermiteByDistance may step one increment
        // beyond it.
        if (mCurrentTime >= endNode.Time)
        {
            // Normal advance. If GetNumPoints returns 6, indices 1 and 2 advance here, and at
            // index 3 the next branch marks the last node.
            if (mCurrentIdx < numPoints - 3)
            {
                if (!string.IsNullOrEmpty(mSplineNodes[mCurrentIdx - 1].TriggerEventOnEnd))
                {
                    EventManager.GetInstance().TriggerEvent(mSplineNodes[mCurrentIdx - 1].TriggerEventOnEnd, null);
                }

                // The next node waits on an event, so the machine pauses; mCurrentIdx is still
                // incremented, and CheckEvent then reads that node as mCurrentIdx-1.
                if (!string.IsNullOrEmpty(mSplineNodes[mCurrentIdx].StartOnEvent))
                {
                    mStateMachine.changeState((int)eState.Paused);
                }

                mCurrentIdx++;
            }
            else if (!mbLastNode)
            {
                //go to 'halt' state until an event triggers the end of the sequence
                mbLastNode = true;
                if (!string.IsNullOrEmpty(mSplineNodes[mCurrentIdx - 1].TriggerEventOnEnd))
                {
                    EventManager.GetInstance().TriggerEvent(mSplineNodes[mCurrentIdx - 1].TriggerEventOnEnd, null);
                }

                if (!string.IsNullOrEmpty(mSplineNodes[mCurrentIdx].StartOnEvent))
                {
                    mStateMachine.changeState((int)eState.Paused);
                }
            }
            else if (mbLastNode)//end sequence 
            {
                // The machine stops and the target snaps to interpolator point numPoints-2,
                // listeners are removed, and any percentage events that were never reached are
                // fired now, each logged as skipped, so listeners receive every event even when
                // movement jumped past it.
                mStateMachine.changeState((int)eState.Stopped);
                UpdatePos(mSplineInterp.GetNode(numPoints - 2).Point, mSplineInterp.GetNode(numPoints - 2).Rot);
                RemoveEvents();

                // Parse all missing events from 0 to mCurrentIdx node
                for (int idx = 0; idx <= mCurrentIdx; idx++)
                {
                    SplineNode node = mSplineNodes[idx];
                    if (node.EventsAtPercentages != null)
                    {
                        for (int j = node.EventsAtPercentages.Count - 1; j >= 0; j--)
                        {
                            SplineNode.EventAtPercentage e = node.EventsAtPercentages[j];
                            if (!e.IsParsed())
                            {
                                EventManager.GetInstance().TriggerEvent(e.eventName, null);
                                e.SetAsParsed();
                                Debug.Log(gameObject.name + " Event SKIPPED! : " + e.eventName + " : " + idx + " : " + j + "/" + node.EventsAtPercentages.Count + "\n");
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(mSplineNodes[mCurrentIdx].TriggerEventOnEnd))
                {
                    EventManager.GetInstance().TriggerEvent(mSplineNodes[mCurrentIdx].TriggerEventOnEnd, null);
                }

                // Clean-up mirrors the start flags: the target is hidden, input is restored, and
                // the camera is snapped unless smooth follow-through was requested.
                if (DisableGOOnCompletion)
                    GameObjectToControl.SetActive(false);

                if (DisableInputOnExecute)
                {
                    GameManager.GetInstance().EnableInput(true);
                }

                if (!SmoothCameraAfterFinish)
                {
                    PlayerController.SnapCameraImmediate();
                }
            }
        }
        Vector3 pos = Vector3.zero;
        Quaternion rot = Quaternion.identity;
        float newT = 0;
        // The position is found by distance, not by raw time. The returned time becomes the new
        // mCurrentTime, so progress per frame depends on the speed profile and not on a fixed time
        // step.
        GetHermiteByDistanceByPercentage(mSplineInterp, mCurrentIdx, mCurrentTime, ref pos, ref rot, ref newT, false);
        mCurrentTime = newT;

        UpdatePos(pos, rot);

        delta = pos - prevPos;
        dist = delta.magnitude;

        prevPos = pos;
    }

    /// <summary>
    /// With times spaced 1 apart, t-(index-1) is the fraction through the segment. The second
    /// output of each speed query is used as a percent mark, so nextPercent maps the current
    /// fraction between those marks, and Lerp (clamped to 0..1) blends the two speeds. For example,
    /// marks 0.2 and 0.6 at fraction 0.4 give the midpoint speed.
    /// </summary>
    void GetHermiteByDistanceByPercentage(SplineInterpolator interp, int index, float t, ref Vector3 pos, ref Quaternion rot, ref float newT, bool gizmos)
    {
        SplineInterpolator.SplineInterpolatorNode startNode = interp.GetNode(index);
        SplineInterpolator.SplineInterpolatorNode endNode = interp.GetNode(index + 1);

        SplineNode startSplineNode = mSplineNodes[index - 1];
        SplineNode endSplineNode = mSplineNodes[index];

        float currentPercent = t - (index - 1);
        float currentStartSpeed = 0;
        float currentEndSpeed = 0;
        startSplineNode.GetCurrentSpeed(currentPercent, ref currentStartSpeed, ref currentEndSpeed);

        float nextStartSpeed = 0;
        float nextEndSpeed = 1;
        startSplineNode.GetNextSpeed(currentPercent, ref nextStartSpeed, ref nextEndSpeed);
        if (nextStartSpeed == -1)  // -1 is used to indicate that it should match the end marker, which may have no event to override it.
            nextStartSpeed = endSplineNode.Speed;

        float nextPercent = (currentPercent - currentEndSpeed) / (nextEndSpeed - currentEndSpeed);
        float speed = Mathf.Lerp(currentStartSpeed, nextStartSpeed, nextPercent);

        float newMaxDist = 1;
        // speed is a distance per frame, so above 30 fps it is used as is. Below 30 fps it is
        // scaled up, so at 15 fps a speed of 0.1 becomes 0.2 and the target keeps its 30 fps pace.
        float frameRate = 1 / Time.deltaTime;

        //// Under 30 fps
        if (frameRate < 30)
        {
            newMaxDist = speed * (30 / frameRate);
            speed = newMaxDist;
        }

        // This call passes the controller's own mCurrentIdx and mCurrentTime, not the index and t
        // parameters.
        GetHermiteByDistance(mSplineInterp, mCurrentIdx, mCurrentTime, speed, ref pos, ref rot, ref newT, false);
    }

    // if maxDistance <= 0 then it returns the exact position at time t
    void GetHermiteByDistance(SplineInterpolator interp, int index, float t, float maxDistance, ref Vector3 pos, ref Quaternion rot, ref float newT, bool gizmos)
    {
        Vector3 hPos = Vector3.zero;
        Quaternion hRot = Quaternion.identity;
        GetHermite(interp, index, t, ref hPos, ref hRot, gizmos);

        if (maxDistance > 0)
        {
            SplineInterpolator.SplineInterpolatorNode endNode = interp.GetNode(index + 1);
            //keep sampling Hermite at diff time till we are as close as possible
            float internalStep = 0.05f;
            Vector3 hPos2 = Vector3.zero;
            Quaternion hRot2 = Quaternion.identity;
            GetHermite(interp, index, t + internalStep, ref hPos2, ref hRot2, gizmos);
            int looper = 0;
            float subDist = (hPos2 - hPos).magnitude;
            // First check our steps are small enough
            while (subDist > (maxDistance * 0.25f) && internalStep > 0.001f)
            {
                internalStep *= 0.25f;
                GetHermite(interp, index, t + internalStep, ref hPos2, ref hRot2, gizmos);
                subDist = (hPos2 - hPos).magnitude;
            }
            looper = 0;
            float dist = 0;
            // Stops on reaching the distance, on passing the segment end (t may end one step past
            // it), or after 101 steps. The cap limits how far one frame can travel at small step
            // sizes.
            while (dist < maxDistance && t <= endNode.Time)
            {
                t += internalStep;
                hPos2 = Vector3.zero;
                hRot2 = Quaternion.identity;
                GetHermite(interp, index, t, ref hPos2, ref hRot2, gizmos);

                dist += (hPos2 - hPos).magnitude;

                hPos = hPos2;
                hRot = hRot2;

                looper++;
                if (looper > 100)
                    break;
            }
        }

        pos = hPos;
        rot = hRot;
        newT = t;
    }

    void GetHermite(SplineInterpolator interp, int index, float t, ref Vector3 pos, ref Quaternion rot, bool gizmos)
    {
        SplineInterpolator.SplineInterpolatorNode startNode = interp.GetNode(index);
        SplineInterpolator.SplineInterpolatorNode endNode = interp.GetNode(index + 1);

        startNode = interp.GetNode(index);
        endNode = interp.GetNode(index + 1);

        // Converts global time to 0..1 within the segment; for a segment from time 2 to 3, t 2.25
        // gives 0.25 before easing.
        float newT = (t - startNode.Time) / (endNode.Time - startNode.Time);

        if (!DisableEaseToNode)
        {
            newT = MathUtils.Ease(newT, startNode.EaseIO.x, startNode.EaseIO.y);
        }

        if (LinearInterpolation)
        {
            pos = interp.GetLinear(index, newT);
            rot = interp.GetRotationLinear(index, newT);
        }
        else
        {
            // The curve uses the start node's out tension and the end node's in tension, matching
            // the (TensionIn, TensionOut) pairs added in AddPointsSplineInterpolator.
            float startTension = startNode.TensionIO.y;
            float endTension = endNode.TensionIO.x;

            pos = interp.GetHermite(index, newT, startTension, endTension);
            rot = interp.GetRotation(index, newT);
        }
    }

    /// <summary>
    /// Draws each segment in the editor in cycling colours, with a sphere at every segment end. It
    /// rebuilds this component's SplineInterpolator from the current node transforms each time.
    /// </summary>
    void OnDrawGizmos()
    {
        SplineNode[] nodes = GetSplineNodes();

        if (nodes == null || nodes.Length < 2)
            return;

        SplineInterpolator interp = GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;
        interp.Reset();

        AddPointsSplineInterpolator(interp, nodes);

        Vector3 newPos = Vector3.zero;
        Quaternion newRot = Quaternion.identity;

        for (int count = 1; count <= interp.GetNumPoints() - 3; count++)
        {
            int col = count % 3;
            if (col == 0)
                Gizmos.color = Color.magenta;
            if (col == 1)
                Gizmos.color = Color.grey;
            if (col == 2)
                Gizmos.color = Color.yellow;

            List<SplineNode.EventAtPercentage> EventsToOrder = new List<SplineNode.EventAtPercentage>(nodes[count - 1].EventsAtPercentages);
            EventsToOrder.Sort();

            Vector3 prevPos = interp.GetNode(count).Point;
            float step = 1.0f / 20.0f;
            // The sampling is finer (0.01) while a segment still has event markers to place, so
            // each marker lands close to its percentage. It returns to 0.05 once all of them are
            // drawn.
            if (EventsToOrder.Count > 0)
                step = 1.0f / 100.0f;
            float increment = 1.0f;
            float globalTime = 0;


            globalTime = (count - 1) * increment;

            while (globalTime <= count * increment)
            {
                GetHermite(interp, count, globalTime, ref newPos, ref newRot, true);

                Gizmos.DrawLine(newPos, prevPos);

                float localPerc = globalTime - ((count - 1) * increment);
                // Draw event gizmos
                foreach (SplineNode.EventAtPercentage e in EventsToOrder)
                {
                    bool drawn = e.OnDrawGizmos(prevPos, localPerc);
                    if (drawn)
                    {
                        // Each marker is drawn once and then removed from the copy. The break is
                        // required because changing a list while iterating it with foreach throws.
                        EventsToOrder.Remove(e);
                        break;
                    }
                }

                if (EventsToOrder.Count == 0)
                {
                    step = 0.05f;
                }

                prevPos = newPos;

                globalTime += step;
            }

            globalTime = count * increment;
            GetHermite(interp, count, globalTime, ref newPos, ref newRot, true);

            Gizmos.DrawLine(newPos, prevPos);

            Gizmos.DrawSphere(newPos, 0.1f);
        }

        // Only when DebugPreview changes in the inspector does it clamp negative values to 0 and
        // move the target to the eased spline pose at that time.
        if (mPrevDebugPreview != DebugPreview)
        {
            if (DebugPreview < 0)
                DebugPreview = 0;
            mPrevDebugPreview = DebugPreview;
            Vector3 hPos = interp.GetHermiteAtTime(DebugPreview, !DisableEaseToNode);
            Quaternion hRot = interp.GetRotationAtTime(DebugPreview, !DisableEaseToNode);

            UpdatePos(hPos, hRot);
        }
    }
}
