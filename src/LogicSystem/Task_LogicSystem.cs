/*
 * Base class for enemy tasks that share a logic core, animator and agent and act on one idle-style
 * state entry. A subclass calls initialize once and gets an entry through setCurrentIdleState,
 * either locally or from a network stream via SetTaskStateFromStream. It is then started and
 * stepped by update, which runs its registered handlers until mbDone is set. The flags choose
 * whether the entry comes from the flee, attack, idle or intro behaviour. stop sends whichever
 * state message the entry attaches to the stop reason, then halts navigation and clears events.
 */
using UnityEngine;

namespace LogicSystem
{
//-------------------------------------------------------
public class Task_LogicSystem : Task
{
    public Task_LogicSystem()
    {
    }

    protected Animator mAnimComponent = null;
    protected NavMeshAgent mNavMeshAgent = null;
    protected Transform mTransform = null;
    protected LogicCore mLogicCore = null;

    protected bool mbDone = false;
    protected bool mbWasAborted = false;

    // Input State
    protected int miCurIdleStateIx = -1;
    protected EnemyLogicTypes.LogicInfo mLogicInfo;
    /// <summary>
    /// The entry chosen by setCurrentIdleState; start and the subclasses' handlers read its
    /// timeouts, tracking window and messages from here.
    /// </summary>
    protected EnemyLogicTypes.IdleState mCurIdleStateInfo;

    // State
    protected bool mbInCombat = false;
    protected bool mbFleeing = false;
    protected bool mbIntroDone = true;
    protected bool mbTrackTarget = false;
    /// <summary>
    /// Copied from the chosen attack or idle behaviour, set to 0 for fleeing, and left unchanged
    /// for intro entries.
    /// </summary>
    protected float mfRadius = 0.0f;
    /// <summary>
    /// Set when an entry is chosen: a value from mfTimeOutRange when that range exists, otherwise
    /// mfTimeOut.
    /// </summary>
    protected float mfTimeout = 0.0f;
    protected Vector3 mTargetPosition;
    protected Vector3 mTargetDir;

    protected string mFinishEvent = null;
    protected string mFinishBehavior = null;
    protected bool mbEventSent = false; // cheating. because of multiple regirsters of update, an event can get sent more than once!

    //-------------------------------------------------------
    // MUST CALL SUPERCLASS'S VERSION OF THIS FUNCTION!!!
    public virtual void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
    {
        // Stores the shared components and fetches the logic info once; subclasses register their
        // state handlers after calling this.
        SetTaskID(id);

        mAnimComponent = anim;
        mNavMeshAgent = navAgent;
        mTransform = transform;
        mLogicCore = logicCore;

        mLogicInfo = mLogicCore.getLogicInfo();

        initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());
    }


    public override byte[] GetTaskState()
    {
        // The stream layout is target GUID, entry index, in-combat, intro-done, fleeing, then the
        // logic core's transform. SetTaskStateFromStream reads the same fields in the same order,
        // so both must change together.
        mParamPacket.Clear();

        string playerGUID = string.Empty;
        Transform trans = GetTargetTransform();
        if (trans != null)
        {
            playerGUID = PlayerManager.GetInstance().GetNetworkGUIDByTransform(trans);
        }

        mParamPacket.AddStringParam(playerGUID);
        mParamPacket.AddIntParam(miCurIdleStateIx);
        mParamPacket.AddBoolParam(mbInCombat);
        mParamPacket.AddBoolParam(mbIntroDone);
        mParamPacket.AddBoolParam(mbFleeing);

        addTransformPacket(mLogicCore.transform);
        return mParamPacket.GetStream();
    }

    public override void SetTaskStateFromStream(byte[] b)
    {
        mParamPacket.AddParamsFromStream(b);

        string playerGUID = mParamPacket.GetStringParam();
        PlayerController controller = PlayerManager.GetInstance().GetPlayerController(playerGUID);

        Transform trans = null;
        if (controller != null)
        {
            trans = controller.getPlayerTransform();
        }
        // An unknown GUID leaves the target null, but the entry, flags and transform are still
        // applied.
        int i = mParamPacket.GetIntParam();
        bool bCombat = mParamPacket.GetBoolParam();
        bool bIntroDone = mParamPacket.GetBoolParam();
        bool bFleeing = mParamPacket.GetBoolParam();
        setCurrentIdleState(i, bCombat, bIntroDone, bFleeing);

        Vector3 pos = Vector3.zero;
        Vector3 rot = Vector3.zero;
        getTransformParams(out pos, out rot);

        setup(trans, pos, rot);
    }

    public virtual void setup(Transform t, Vector3 slamPos, Vector3 slamRot)
    {
        SetTargetTransform(t);
        // Position and rotation are written as local values, overwriting the enemy's own with
        // those from the stream.
        mLogicCore.transform.localPosition = slamPos;
        mLogicCore.transform.localEulerAngles = slamRot;
    }

    public virtual void setCurrentIdleState(int entry, bool bInCombat, bool bIsIntroDone, bool bFleeing)
    {
        miCurIdleStateIx = entry;
        mbInCombat       = bInCombat;
        mbIntroDone      = bIsIntroDone;
        mbFleeing        = bFleeing;

        // Fleeing outranks combat, and combat outranks the intro check; e.g. with bFleeing and
        // bInCombat both true, the flee behaviour's entry is used.
        if (bFleeing)
        {
            EnemyLogicTypes.FleeBehavior behavior = mLogicCore.getCurrentFleeBehavior();
            mCurIdleStateInfo = behavior.mIdleStates[miCurIdleStateIx];
            mfRadius          = 0;
        }
        else if (bInCombat)
        {
            EnemyLogicTypes.AttackBehavior behavior = mLogicCore.getCurrentAttackBehavior();
            mCurIdleStateInfo = behavior.mIdleStates[miCurIdleStateIx];
            mfRadius          = behavior.mfRadius;
        }
        else
        {
            if (bIsIntroDone)
            {
                EnemyLogicTypes.IdleBehavior behavior = mLogicCore.getCurrentIdleBehavior();
                mCurIdleStateInfo = behavior.mIdleStates[miCurIdleStateIx];
                mfRadius          = behavior.mfRadius;
            }
            else
            {
                EnemyLogicTypes.IntroBehavior behavior = mLogicCore.getCurrentIntroBehavior();
                mCurIdleStateInfo = behavior.mIdleStates[miCurIdleStateIx];
            }
        }

        // For a range such as {1, 3}, GetRandomRange draws the timeout from 1 to 3; without a
        // range the fixed mfTimeOut is used.
        if (mCurIdleStateInfo.mfTimeOutRange != null)
        {
            mfTimeout = GetRandomRange(mCurIdleStateInfo.mfTimeOutRange[0], mCurIdleStateInfo.mfTimeOutRange[1]);
        }
        else
        {
            mfTimeout = mCurIdleStateInfo.mfTimeOut;
        }
    }

    public virtual void setFinishEvent(string evt)
    {
        mFinishEvent = evt;
    }

    public virtual void setFinishBehavior(string evt)
    {
        mFinishBehavior = evt;
    }

    public virtual void executeFinishActions()
    {
        // The finish event and the finish behaviour are triggered independently, each with a null
        // argument; a null or empty name is skipped.
        if (!string.IsNullOrEmpty(mFinishEvent))
        {
            EventManager.GetInstance().TriggerEvent(mFinishEvent, null);
        }

        if (!string.IsNullOrEmpty(mFinishBehavior))
        {
            EventManager.GetInstance().TriggerEvent(mFinishBehavior, null);
        }
    }

    public override string DebugStateDump()
    {
        return base.DebugStateDump() + " t: " + GetTargetTransform().gameObject.name + "\n";
    }


    //-------------------------------------------------------
    // MUST CALL SUPERCLASS'S VERSION OF THIS FUNCTION!!!
    public override void start()
    {
		base.start();

        // Resetting on every start keeps a reused task from carrying over the done flag, the
        // sent-event flag or an old animation state hash.
        mbEventSent = false;
        mbDone = false;
        miCurAnimStateNameHash = -1;
    }
    //-------------------------------------------------------
    public override void update()
    {
        // update active states
        if (mbDone == false)
        {
            runStates();
        }
    }
    //-------------------------------------------------------
    public override bool done()
    {
        return (mbDone);
    }

    //-------------------------------------------------------
    public bool wasAborted()
    {
        return (mbWasAborted);
    }

    //-------------------------------------------------------
    public void updateTargetPositionToTrack()
    {
        // Are we tracking a position?
        mbTrackTarget = false;
        // Tracking runs only during the first mfTrackTargetTime seconds of the current state and
        // only while a target transform exists; e.g. with 0.5 the target is followed for half a
        // second after each state change. The position comes from the logic core's getEnemyPos and
        // the direction from the target's forward.
        if ((mCurIdleStateInfo.mfTrackTargetTime > 0.0f) && (currentStateTime() <= mCurIdleStateInfo.mfTrackTargetTime))
        {
            Transform targetTransform = GetTargetTransform();
            if (targetTransform != null)
            {
                mbTrackTarget = true;
                mTargetPosition.Set(mLogicCore.getEnemyPos().x, mLogicCore.getEnemyPos().y, mLogicCore.getEnemyPos().z);
                mTargetDir = targetTransform.forward;
            }
        }
    }
        //-------------------------------------------------------
    private void checkStopType(EnemyLogicTypes.MessageConditionals message)
    {
        // Check Stop Type
        foreach (EnemyLogicTypes.StateMessage stateMsg in mCurIdleStateInfo.mSetParamMessage)
        {
            // Only the first message whose condition equals the stop reason is sent.
            if (message == stateMsg.mCondition)
            {
                mLogicCore.sendStateMessage(stateMsg.mName, stateMsg.mValue);
                break;
            }
        }
    }
    //-------------------------------------------------------
    public virtual void stop(EnemyLogicTypes.MessageConditionals message) 
    {
        // This stop does not change state; subclasses such as Task_Horde call it and then enter
        // their own done state.
        checkStopType(message);

        mLogicCore.stopNavigation();
        mLogicCore.resetAllEvents();
    }
}
}
