/*
 * Base class for tasks that combines an integer-keyed state machine, a tracked target, a seeded
 * random source, helpers that watch layer 0 of an Animator, and a parameter packet for serializing
 * task state. Subclasses register a handler per state, call changeState, and call runStates each
 * update. runStates applies the pending state, refreshes the animator flags, then runs the handler
 * with a first-frame flag. Target checks go through components cached when the target is set, and
 * random draws come from mRandom, so two tasks with the same seed draw the same sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using LogicSystem;

public class Task
{
    public enum ePriority
    {
        eNormal     = 0,
        eMedium     = 1,
        eHigh       = 2,
    }

    /// <summary>
    /// runStates reads this with the indexer, so running before a handler is registered for the
    /// current state (including the initial -1) throws KeyNotFoundException.
    /// </summary>
    private Dictionary<int, stateHandler> mStateHandlers = new Dictionary<int, stateHandler>();
    protected delegate void stateHandler(bool bFirstFrame);
    /// <summary>
    /// -1 means no state change is pending.
    /// </summary>
    protected int miNextState = - 1;
    protected int miCurState = - 1;
    protected bool mbFirstFrame = false;    
    int             mTaskID = -1;    
    /// <summary>
    /// Seeded with 0 so draws are repeatable even before SetRandomSeed replaces it.
    /// </summary>
    protected System.Random mRandom = new System.Random(0);
    int mRandomSeed = 0;

    protected Transform mTargetTransform;
    PlayerBase mTargetPlayerBase;
    LogicCore mTargetLogicCore;
    MirageObject mTargetMirageObject;

    protected RPCTaskParamPacket mParamPacket = new RPCTaskParamPacket();

    public Task()
    {        
    }

    public virtual Transform GetTransformParam() { return null; }
    public virtual byte[] GetTaskState()
    {
        return mParamPacket.GetStream();
    }

    public virtual void SetTaskStateFromStream(byte[] b)
    {

    }
    public virtual void updateTaskLocation(Vector3 pos) { }

    public void SetTaskID(int id)
    {
        mTaskID = id;
    }

    public int GetTaskID()
    {
        return mTaskID;
    }

    Task.ePriority  mPriority;
    public void SetPriority(Task.ePriority priority)
    {
        mPriority = priority;
    }

    public Task.ePriority GetPriority()
    {
        return mPriority;
    }

    public void SetTargetTransform(Transform targetT)
    {
        mTargetTransform = targetT;
        // Components are looked up once here; isValidTarget relies on these cached references
        // rather than querying the target again.
        if (mTargetTransform != null)
        {
            mTargetPlayerBase = mTargetTransform.GetComponent<PlayerBase>();
            mTargetLogicCore = mTargetTransform.GetComponent<LogicCore>();
            mTargetMirageObject = mTargetTransform.GetComponent<MirageObject>();
        }
        else
        {
            mTargetLogicCore = null;
            mTargetPlayerBase = null;
            mTargetMirageObject = null;
        }
    }


    /// <summary>
    /// Checks run in order: a PlayerBase counts only while it can be attacked; otherwise the
    /// LogicCore's death state decides, and a MirageObject alone is always valid. For example, a
    /// target with an unattackable PlayerBase and a living LogicCore is valid.
    /// </summary>
    public bool isValidTarget()
    {
        if (mTargetTransform == null)
        {
            return false;
        }
        else if (mTargetPlayerBase != null && mTargetPlayerBase.canBeAttacked())
        {
            return !mTargetPlayerBase.isDead();

        }
        else if (mTargetLogicCore != null)
        {
            return (!mTargetLogicCore.IsDead());
        }
        else if (mTargetMirageObject != null)
        {
            return true;
        }

        return false;
    }

    public float getTargetSpeed()
    {
        // Targets without a LogicCore report zero speed.
        if (mTargetLogicCore != null)
            return mTargetLogicCore.getNavigationSpeed();

        return 0.0f;
    }

    public bool canAttack(LogicCore logicCore, Weapon curWeapon, float rangeMul = 1.0f)
    {
        // Range and weapon checks are left to the caller's LogicCore; this only adds the target
        // validity gate.
        if (isValidTarget())
        {
            return logicCore.canAttack(curWeapon, rangeMul);
        }

        return false;
    }

    public Transform GetTargetTransform()
    {
        return mTargetTransform;
    }

    public GameObject GetTargetObject()
    {
        if (mTargetTransform != null)
            return mTargetTransform.gameObject;

        return null;
    }

    public void SetRandomSeed(int randomSeed)
    {
        mRandomSeed = randomSeed;
        mRandom = new System.Random(mRandomSeed);
    }

    public int GetRandomSeed()
    {
        return mRandomSeed;
    }

    protected int GetRandomRange(int start, int end)
    {
        // System.Random excludes the upper bound, so (0, 3) yields 0, 1 or 2.
        return mRandom.Next(start, end);
    }

    protected float GetRandomRange(float start, float end)
    {
        // NextDouble lies in [0, 1), so (2, 4) with a draw of 0.5 gives 3 and never 4.
        return (start + (float)mRandom.NextDouble() * (end - start));
    }

    public virtual void start() { }

    public virtual void update() { }

    public virtual void abort() { }

    public virtual void abortImmediate()
    {
        // By default an immediate abort does the same as a normal one.
        abort();
    }
    public virtual bool done() { return true; }

    public virtual bool canAbort()
    {
        return true;
    }

    protected void registerStateHandler(int state, stateHandler fn)
    {
        // The indexer replaces any handler already registered for the state.
        mStateHandlers[state] = fn;
    }

    protected void changeState(int newState)
    {
        // Deferred until the next runStates; the last call before then wins, and asking for the
        // current state again still re-enters it with a fresh first frame.
        miNextState = newState;
    }

    protected int currentState()
    {
        return miCurState;
    }

    protected void runStates()
    {       
        if( miNextState != -1 )
        {                        
            mbFirstFrame = true;           
            miCurState = miNextState;
            miNextState = -1;
        }
        
        // Animator flags are refreshed before the handler runs so it sees this frame's state.
        runAnimHelpers();

        stateHandler fn = mStateHandlers[miCurState];
        if (fn != null)
            fn(mbFirstFrame);
        
        // Cleared after the handler so only the first run in a state sees true.
        mbFirstFrame = false;
    }

    protected bool checkIfTaskCancelledByPreviousState(ref LogicCore lc, List<EnemyLogicTypes.StateMessage> paramList)
    {
        foreach(EnemyLogicTypes.StateMessage sm in paramList)
        {
            // Returns on the first CancelOnEquals message whose named value in the LogicCore
            // matches; an empty list gives false.
            if(sm.mCondition == EnemyLogicTypes.MessageConditionals.CancelOnEquals
                && lc.getStateMessage(sm.mName) == sm.mValue)
            {
                return true;
            }
        }

        return false;
    }

    private int miAnimParam = -1;
    private int miAnimState = -1;
    private int miDefaultAnimState = -1;
    private int miAnimParamResetValue = -1;
    protected int miCurAnimStateNameHash = -1;

    private bool mbResetAnimParamAfterStateChange = false;
    private bool mbAnimStateComplete = false;
    private bool mbStateEndTransitionInProgress = false;
    private bool mbEnteredSpecificAnimState = false;
    private bool mbExitedSpecificAnimState = false;
    private int miSpecificAnimState = 0;    

    int mLastAnimState;
    int mCurrentAnimState;
    bool mAnimStatedChanged;

    

    Animator    mAnimComp = null;
    protected void initAnimHelpers(Animator animComp, int defaultAnimState)
    {
        mAnimComp = animComp;
        miDefaultAnimState = defaultAnimState;
        // Recording the starting hash keeps the first runAnimHelpers call from reporting a change;
        // this must run before the query helpers, which use mAnimComp without a null check.
        mLastAnimState = mAnimComp.GetCurrentAnimatorStateInfo(0).fullPathHash;
    }

    protected void setCurrentAnimState(int state)
    {
        miAnimState = state;
        mbStateEndTransitionInProgress = false;
        mbAnimStateComplete = false;
    }

	protected void resetAnimParamAfterStateChange(int param, int value, int curState)
    {
        mbResetAnimParamAfterStateChange = true;
        miAnimParam = param;
        // Once the animator reaches curState, runAnimHelpers writes value to the
        // AnimationStates.sAnimationState integer parameter and clears the request.
        miAnimState = curState;
        miAnimParamResetValue = value;
        mbStateEndTransitionInProgress = false;
        mbAnimStateComplete = false;
    }

    protected bool inDefaultAnimState()
    {
        return inAnimState(miDefaultAnimState);
    }

    protected bool inAnimState(int state)
    {
        if (mAnimComp.GetCurrentAnimatorStateInfo(0).fullPathHash == state)
        {
            return true;
        }

        return false;
    }

    protected bool inAnimStateAndTimeElapsed(int state, float time)
    {
        // normalizedTime counts completed loops, so 1.0 means one full play and looping states
        // keep rising past it.
        AnimatorStateInfo si = mAnimComp.GetCurrentAnimatorStateInfo(0);
        if (si.fullPathHash == state
            && si.normalizedTime >= time)
        {
            return true;
        }

        return false;
    }

    protected bool inAnimStateAndTimeNotElapsed(int state, float time)
    {
        AnimatorStateInfo si = mAnimComp.GetCurrentAnimatorStateInfo(0);
        if (si.fullPathHash == state
            && si.normalizedTime < time)
        {
            return true;
        }

        return false;
    }

    protected float currentStateTime()
    {
        AnimatorStateInfo si = mAnimComp.GetCurrentAnimatorStateInfo(0);
        float time = si.normalizedTime;
        
        // Keeps only the fraction for looping states: 2.3 becomes 0.3 and 2.0 becomes 0, while
        // exactly 1.0 is left as 1.
        if(time > 1)
        {
            time -= (int)time;
        }

        return time;
    }

    protected bool currentAnimStateIsChangingToDefault(int curState)
    {
        bool bInState = false;

        // -1 accepts whatever state is current.
        if(curState == -1)
        {
            bInState = true;
        }
        else if(mAnimComp.GetCurrentAnimatorStateInfo(0).fullPathHash == curState)
        {
            bInState = true;
        }

        // True only while layer 0 is mid-transition and the transition's target is the default
        // state.
        if(bInState && mAnimComp.IsInTransition(0))
        {
            if( mAnimComp.GetNextAnimatorStateInfo(0).fullPathHash == miDefaultAnimState)
            {
                return true;
            }
        }

        return false;
    }

    private void runAnimHelpers()
    {
        if (mAnimComp != null)
        {
            mCurrentAnimState = mAnimComp.GetCurrentAnimatorStateInfo(0).fullPathHash;

            // mAnimStatedChanged is true only on the frame the layer 0 state hash differs from the
            // previous run.
            if (mCurrentAnimState != mLastAnimState)
            {
                mAnimStatedChanged = true;
                mLastAnimState = mCurrentAnimState;
            }
            else
            {
                mAnimStatedChanged = false;
            }
            

            updateSpecificAnimState();
        }

        if (mAnimComp != null)
        {
            if (mbResetAnimParamAfterStateChange && inAnimState(miAnimState))
            {
                mAnimComp.SetInteger(AnimationStates.sAnimationState, miAnimParamResetValue);
                mbResetAnimParamAfterStateChange = false;
            }

            // Completion takes two sightings: first the tracked state transitioning toward the
            // default, then the default state itself; the flag stays set until setCurrentAnimState
            // or resetAnimParamAfterStateChange clears it.
            if (mbAnimStateComplete == false)
            {
                if (inAnimState(miAnimState) && currentAnimStateIsChangingToDefault(miAnimState))
                {
                    mbStateEndTransitionInProgress = true;
                }

                if (mbStateEndTransitionInProgress == true && inAnimState(miDefaultAnimState))
                {
                    mbAnimStateComplete = true;
                    mbStateEndTransitionInProgress = false;
                }
            }

            
        }
    }

    protected bool currentAnimStateEnded()
    {
        return mbAnimStateComplete;
    }

    protected void setSpecificAnimState(int state)
    {
        miSpecificAnimState = state;
        mbEnteredSpecificAnimState = false;
        mbExitedSpecificAnimState = false;
    }

    protected void updateSpecificAnimState()
    {
        // A state of 0 disables tracking; entry and exit each latch once until
        // setSpecificAnimState resets them.
        if (mbEnteredSpecificAnimState == false && miSpecificAnimState != 0 && inAnimState(miSpecificAnimState))
        {
            mbEnteredSpecificAnimState = true;
        }

        if (mbEnteredSpecificAnimState && mbExitedSpecificAnimState == false && inAnimState(miSpecificAnimState) == false)
        {
            mbExitedSpecificAnimState = true;
        }
    }

    protected bool didEnterAndExitSpecificAnimState()
    {
        if (mbEnteredSpecificAnimState && mbExitedSpecificAnimState)
        {
            return true;
        }

        return false;
    }

    
	protected void addTransformPacket( Transform t )
    {
        // Writes local position, then local Euler angles, as six floats; getTransformParams reads
        // them back in the same order, so the two must change together.
        Vector3 pos = t.localPosition;
        mParamPacket.AddFloatParam(pos.x);
        mParamPacket.AddFloatParam(pos.y);
        mParamPacket.AddFloatParam(pos.z);        
        Vector3 rot = t.localEulerAngles;
        mParamPacket.AddFloatParam(rot.x);
        mParamPacket.AddFloatParam(rot.y);
        mParamPacket.AddFloatParam(rot.z);
    }

    protected void getTransformParams(out Vector3 pos, out Vector3 rot)
    {
        pos = Vector3.zero;
        rot = Vector3.zero;
        pos.x = mParamPacket.GetFloatParam();
        pos.y = mParamPacket.GetFloatParam();
        pos.z = mParamPacket.GetFloatParam();
        rot.x = mParamPacket.GetFloatParam();
        rot.y = mParamPacket.GetFloatParam();
        rot.z = mParamPacket.GetFloatParam();
    }

    public virtual string DebugStateDump()
    {        
        return " rand seed: " + mRandomSeed;
    }
}
