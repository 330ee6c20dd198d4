/*
 * Runs an enemy's idle behaviour as a state machine: update calls runStates until the done state
 * sets mbDone. start resets the sequence position and routes to one of three entry states: waiting
 * for an activator, a timed pre-start delay, or direct activation. Activation calls
 * selectBehavior, which picks the next entry from the logic core's current idle behaviour by its
 * sequence type, loads its timeout and switches to the stationary or random-walk state. Those
 * states call selectBehavior again when they finish, so the enemy keeps cycling through entries.
 * Networked state carries only the target player's GUID.
 */
using UnityEngine;

namespace LogicSystem
{
public class Task_IdleBehavior : Task
{
    /// <summary>
    /// State ids are the keys for the handlers registered in initialize; only the kState_Done
    /// handler sets mbDone.
    /// </summary>
    private const int kState_WaitingToBeActivated = 0;
    private const int kState_ActiveDefault = 1;
    private const int kState_Prestart = 2;
    private const int kState_Stationary = 3;
    private const int kState_RandomWalk = 4;
    private const int kState_Patrol = 5;
    private const int kState_Done = 6;

    /// <summary>
    /// The entry index starts at -1, so the first Loop or PingPong step adds the direction of 1 and
    /// lands on entry 0; only PingPong ever flips miBehaviorEntryDir.
    /// </summary>
    private int miCurBehaviorEntry = -1;
    private int miBehaviorEntryDir = 1;

    private Animator mAnimComponent = null;
    private NavMeshAgent mNavMeshAgent = null;
    private Transform mTransform = null;
    private LogicCore mLogicCore = null;

    private bool mbDone = false;
    private bool mbWasAborted = false;

    private EnemyLogicTypes.LogicInfo mLogicInfo;
    /// <summary>
    /// One countdown serves both the pre-start delay and the current idle entry's time-out.
    /// </summary>
    private float mfTimeout = 0.0f;
    private EnemyLogicTypes.IdleState mCurIdleStateInfo;

    public Task_IdleBehavior()
    {
    }

    // MUST CALL SUPERCLASS'S VERSION OF THIS FUNCTION!!!
    public void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
    {
        // This class derives from Task, not Task_LogicSystem, so it stores its own transform,
        // animator, agent and logic core and registers all seven handlers itself.
        SetTaskID(id);

        mAnimComponent = anim;
        mNavMeshAgent = navAgent;
        mTransform = transform;
        mLogicCore = logicCore;

        mLogicInfo = mLogicCore.getLogicInfo();

        initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());

        registerStateHandler(kState_WaitingToBeActivated,   new stateHandler(stateWaitingToBeActivated));
        registerStateHandler(kState_ActiveDefault,          new stateHandler(stateActiveDefault));
        registerStateHandler(kState_Prestart,               new stateHandler(statePrestart));
        registerStateHandler(kState_Stationary,             new stateHandler(stateStationary));
        registerStateHandler(kState_RandomWalk,             new stateHandler(stateRandomWalk));
        registerStateHandler(kState_Patrol,                 new stateHandler(statePatrol));
        registerStateHandler(kState_Done,                   new stateHandler(stateDone));
    }

    public override byte[] GetTaskState()
    {
        // Only the target player's network GUID is written, as one string; with no target the
        // string stays string.Empty.
        mParamPacket.Clear();

        string playerGUID = string.Empty;
        Transform trans = GetTargetTransform();
        if (trans != null)
        {
            playerGUID = PlayerManager.GetInstance().GetNetworkGUIDByTransform(trans);
        }

        mParamPacket.AddStringParam(playerGUID);
        return mParamPacket.GetStream();
    }

    public override void SetTaskStateFromStream(byte[] b)
    {
        // Reads back the GUID from GetTaskState; if no player controller matches it, the target is
        // set to null.
        mParamPacket.AddParamsFromStream(b);

        string playerGUID = mParamPacket.GetStringParam();
        PlayerController controller = PlayerManager.GetInstance().GetPlayerController(playerGUID);

        Transform trans = null;
        if (controller != null)
        {
            trans = controller.getPlayerTransform();
        }

        setup(trans);
    }

    public void setup(Transform t)
    {
        SetTargetTransform(t);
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

        // Resetting here makes a restarted task begin the sequence again at its first entry, and
        // keeps an old mbDone from ending it at once.
        mbDone = false;
        mfTimeout = 0.0f;
        miCurBehaviorEntry = -1;
        miBehaviorEntryDir = 1;

        // Waiting for an activator takes priority over pre-start; only when neither applies does
        // the idle sequence start straight away.
        if (mLogicCore.WaitToBeEnabledByActivator())
        {
            changeState(kState_WaitingToBeActivated);
        }
        else if (mLogicCore.requiresPreStart())
        {
            changeState(kState_Prestart);
        }
        else
        {
            changeState(kState_ActiveDefault);
        }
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
    public override void abort()
    {
        // mbWasAborted lets callers of wasAborted see that the task ended through abort.
        mbWasAborted = true;
        stop();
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
    private void selectBehavior()
    {
        EnemyLogicTypes.IdleBehavior behavior = mLogicCore.getCurrentIdleBehavior();

        if (behavior.meSequenceType == EnemyLogicTypes.SequenceType.Random)
        {
            // Picks an index from 0 to Count-1 and rerolls once if it matches the current entry,
            // so a repeat is less likely but still possible; e.g. with 2 entries and current entry
            // 1, a roll of 1 is rerolled and may come up 1 again.
            int newIx = Random.Range(0, behavior.mIdleStates.Count);
            if (miCurBehaviorEntry == newIx)
            {
                newIx = Random.Range(0, behavior.mIdleStates.Count);
            }
            miCurBehaviorEntry = newIx;
        }
        else if (behavior.meSequenceType == EnemyLogicTypes.SequenceType.Loop)
        {
            // Loop wraps to 0 after the last entry: with 3 entries the order is 0, 1, 2, 0, 1, 2.
            miCurBehaviorEntry += miBehaviorEntryDir;
            if (miCurBehaviorEntry >= behavior.mIdleStates.Count)
            {
                miCurBehaviorEntry = 0;
            }
        }
        else if (behavior.meSequenceType == EnemyLogicTypes.SequenceType.PingPong)
        {
            miCurBehaviorEntry += miBehaviorEntryDir;
            // PingPong reverses at either end and steps back past the edge, e.g. with 3 entries:
            // 0,1,2,1,0,1. With a single entry the index is clamped back to that entry.
            if (miCurBehaviorEntry >= behavior.mIdleStates.Count ||
                miCurBehaviorEntry < 0)
            {
                miBehaviorEntryDir *= -1;
                miCurBehaviorEntry += (2 * miBehaviorEntryDir);
                miCurBehaviorEntry = Mathf.Clamp(miCurBehaviorEntry, 0, behavior.mIdleStates.Count - 1);
            }
        }
        // The entry's fixed mfTimeOut becomes the countdown. With a value of 0 or less, the
        // stationary state waits for its animation instead and the random walk waits only for
        // navigation.
        mCurIdleStateInfo = behavior.mIdleStates[miCurBehaviorEntry];
        mfTimeout         = behavior.mIdleStates[miCurBehaviorEntry].mfTimeOut;

        // An entry whose type matches none of these three leaves the current state unchanged.
        if (mCurIdleStateInfo.meType == EnemyLogicTypes.IdleType.Stationary)
        {
            changeState(kState_Stationary);
        }
        else if (mCurIdleStateInfo.meType == EnemyLogicTypes.IdleType.Patrol)
        {
            changeState(kState_Patrol);
        }
        else if (mCurIdleStateInfo.meType == EnemyLogicTypes.IdleType.RandomWalk)
        {
            changeState(kState_RandomWalk);
        }

        miCurAnimStateNameHash = -1;
    }
    //-------------------------------------------------------
    private void stateWaitingToBeActivated(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // The logic core is deactivated on the first frame; this handler never changes state
            // itself.
            mLogicCore.SetActive(false);
        }
    }
    //-------------------------------------------------------
    private void stateActiveDefault(bool bFirstFrame)
    {
        // Start Idle behavior
        if (bFirstFrame)
        {
            selectBehavior();
        }
    }
    //-------------------------------------------------------
    private void statePrestart(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // Pre-start waits mfPrestartDelay seconds; e.g. a delay of 0.5 at 60 fps takes about
            // 30 frames before preStartDone is reported and the idle sequence starts.
            mfTimeout = mLogicCore.mfPrestartDelay;
        }

        mfTimeout -= Time.deltaTime;
        if (mfTimeout <= 0.0f)
        {
            mLogicCore.preStartDone();
            changeState(kState_ActiveDefault);
        }
    }
    //-------------------------------------------------------
    private void stateStationary(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // Set up animation as long as we're not transitioning from a different state.
            int randomAnimationState = EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
            // A random animation from the entry's list is set on the Animator, and its name hash
            // is kept for the end-of-animation check below.
            mAnimComponent.SetInteger(AnimationStates.sAnimationState, randomAnimationState);
            miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[randomAnimationState];
            resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);
        }

        // wait for timeout
        if (mfTimeout > 0.0f)
        {
            // With a positive time-out the entry lasts that many seconds; otherwise it lasts until
            // the Animator starts moving from this animation back to the default state.
            mfTimeout -= Time.deltaTime;
            if (mfTimeout <= 0.0f)
            {
                selectBehavior();
            }
        }
        // or wait for animation to finish
        else
        {
            if (currentAnimStateIsChangingToDefault(miCurAnimStateNameHash))
            {
                selectBehavior();
            }
        }
    }
    //-------------------------------------------------------
    private void stateRandomWalk(bool bFirstFrame)
    {
        bool bDoneRandomWalk = false;
        if (bFirstFrame)
        {
            // Builds a random horizontal direction, then a target at a random distance between
            // half the behaviour radius and the full radius from the walk focal point; e.g. a
            // radius of 8 gives a point 4 to 8 units out.
            Vector3 randomRange = new Vector3(GetRandomRange(-1.0f, 1.0f), 0.0f, GetRandomRange(-1.0f, 1.0f));
            randomRange.Normalize();
            randomRange.y = 0.0f;
            float fRadius = mLogicCore.getCurrentIdleBehavior().mfRadius;
            Vector3 targetLoc = mLogicCore.getRandomWalkFocalPoint() + randomRange * GetRandomRange(fRadius * 0.5f, fRadius);
            NavMeshHit hit;
            // The target is snapped to the nearest NavMesh point within 10 units, with every area
            // bit set in the mask. If none is found, control returns to kState_ActiveDefault,
            // whose first frame selects another entry.
            if (NavMesh.SamplePosition(targetLoc, out hit, 10.0f, int.MaxValue))
            {
               // Speed gets a random factor of 0.95 to 1.05 and, when mScaleMovement is set, is
               // multiplied by mfScale; e.g. 2.0 with factor 1.03 and scale 1.5 gives 3.09.
               float speed = mCurIdleStateInfo.mfMovementSpeed * GetRandomRange(0.95f, 1.05f);
               if( mLogicCore.mScaleMovement )
                   speed *= mLogicCore.mfScale;

               mLogicCore.startNavigation(hit.position, speed);

                // Set up animation as long as we're not transitioning from a different state.
                int randomAnimationState = EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, randomAnimationState);
                miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[randomAnimationState];
            }
            else
            {
                // Can't find a point that we can get to. Just stop
                changeState(kState_ActiveDefault);
                return;
            }
        }

        mLogicCore.updateRandomHeadLookAt();

        // A time-out of zero or less never sets bDoneRandomWalk, leaving navigationDone as the
        // only way out.
        if (mfTimeout > 0.0f)
        {
            mfTimeout -= Time.deltaTime;
            if (mfTimeout <= 0.0f)
            {
                bDoneRandomWalk = true;
            }
        }

        // Did we actually reach our destination?
        if (mLogicCore.navigationDone() == true ||
            bDoneRandomWalk)
        {
            // Turn off movement animations
            mLogicCore.stopNavigation();
            // Navigation is stopped before the next entry is selected, so that entry does not
            // start with the agent still heading for the old point.
            selectBehavior();
        }
    }
    //-------------------------------------------------------
    private void statePatrol(bool bFirstFrame)
    {
    }
    //-------------------------------------------------------
    private void stateDone(bool bFirstFrame)
    {
        mbDone = true;
    }
    //-------------------------------------------------------
    private void stop()
    {
        // stop takes no message, unlike the stop of the other tasks; it halts navigation, resets
        // the animation integer to 0 and enters the done state.
        mLogicCore.stopNavigation();
        mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
        changeState(kState_Done);
    }
}
}
