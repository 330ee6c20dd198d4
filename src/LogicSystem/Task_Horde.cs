/*
 * Drives an enemy through a horde-spawning sequence on top of the Task_LogicSystem state machine.
 * start first checks whether a previous state cancelled the task. If not, it enters the spawning
 * state when the HordeSpawner can spawn, or a waiting state that polls the spawner for up to one
 * second. The spawning state plays a randomly chosen spawn animation, places the spawn point ahead
 * of the enemy and starts the spawner once the animation reaches its spawn time. It ends the task
 * on the first frame the spawner reports it can no longer spawn, and every exit path goes through
 * stop, which lands in the done state.
 */
using UnityEngine;

namespace LogicSystem
{
public class Task_Horde : Task_LogicSystem
{
    private const int kState_Spawning = 0;
    private const int kState_Waiting = 1;
    private const int kState_Done = 6;

    private HordeSpawner mHordeSpawner = null;
    private GameObject mGameObject = null;
    int miChosenSpawnAnimation = 0;

    public Task_Horde()
    {
    }

    // MUST CALL SUPERCLASS'S VERSION OF THIS FUNCTION!!!
    public void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id, HordeSpawner hs, GameObject gameObject)
    {
        // The base initialize stores the transform, animator, agent and logic core and fetches the
        // logic info whose animation maps stateSpawning reads, so it has to run before these
        // handlers are used.
        base.initialize(transform, anim, navAgent, logicCore, id);

        mHordeSpawner = hs;
        mGameObject = gameObject;

        registerStateHandler(kState_Spawning,   new stateHandler(stateSpawning));
        registerStateHandler(kState_Waiting,    new stateHandler(stateWaiting));
        registerStateHandler(kState_Done,       new stateHandler(stateDone));
    }

    //------------------------------------------------------
	// MUST CALL SUPERCLASS'S VERSION OF THIS FUNCTION!!!
    public override void start()
    {
		base.start();

        // mCurIdleStateInfo must already be set through setCurrentIdleState before start, because
        // both this cancel check and the spawn animation choice read it.
        if (checkIfTaskCancelledByPreviousState(
                ref mLogicCore,
                mCurIdleStateInfo.mGetParamMessage))
        {
            stop(EnemyLogicTypes.MessageConditionals.OnCancel);
        }
        else
        {
            // Make sure we can actually spawn a guy
            if (mHordeSpawner.canSpawn() == false)
            {
                mfTimeout = 1.0f;

                // The one-second window is set here and again on the waiting state's first frame;
                // if no spawn frees up within it the task exits with OnExit.
                changeState(kState_Waiting);
            }
            else
            {
                changeState(kState_Spawning);
            }
        }
	}

    //-------------------------------------------------------
    public override void abort()
    {
        mbWasAborted = true;
        stop(EnemyLogicTypes.MessageConditionals.Aborted);        
    }

    //-------------------------------------------------------
    private void stateSpawning(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // Select animation
            miChosenSpawnAnimation = Random.Range(0, mCurIdleStateInfo.mSpawnInfos.Count);
            // The index from Random.Range covers 0 to Count-1 of mSpawnInfos. The entry's
            // animation id goes through mAnimationStatesMap to get the Animator integer, and the
            // reverse map turns that into the state name hash that the spawn-time check compares
            // against.
            int animState = mLogicInfo.mAnimationStatesMap[mCurIdleStateInfo.mSpawnInfos[miChosenSpawnAnimation].miAnimationState];
            mAnimComponent.SetInteger(AnimationStates.sAnimationState, animState);
            miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[animState];
            resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);

            // Set spawn postition
            Vector3 position     = mTransform.position + mTransform.forward * 4.0f;
            // The spawn point is 4 units ahead along the enemy's forward axis as it is on the
            // first frame; later frames do not move it.
            mHordeSpawner.setSpawnPosition(position, 10.0f);
        }

        updateTargetPositionToTrack();
        // Facing happens only inside the tracking window set by updateTargetPositionToTrack and
        // only when the entry's track speed is positive.
        if (mbTrackTarget && 
            mCurIdleStateInfo.mfTrackTargetSpeed > 0)
        {
            Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, mCurIdleStateInfo.mfTrackTargetSpeed);
        }

        // time to spawn
        if (inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurIdleStateInfo.mSpawnInfos[miChosenSpawnAnimation].miSpawnTime))
            mHordeSpawner.startSpawning();

        // Checked every frame, so the task ends on the first frame the spawner can no longer
        // spawn.
        if (mHordeSpawner.canSpawn() == false)
        {
            stop(EnemyLogicTypes.MessageConditionals.OnExit);
            return;
        }
        
    }
    //-------------------------------------------------------
    private void stateWaiting(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mfTimeout = 1.0f;
        }

        mfTimeout -= Time.deltaTime;

        updateTargetPositionToTrack();
        if (mbTrackTarget)
        {
            Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, 10.0f);
        }

        // A spawner that can spawn again switches to the spawning state before the timeout is
        // considered.
        if (mHordeSpawner.canSpawn())
        {
            changeState(kState_Spawning);
        }
        else
        {
            if (mfTimeout <= 0.0f)
            {
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
                return;
            }
        }
    }
    //-------------------------------------------------------
    private void stateDone(bool bFirstFrame)
    {
        mbDone = true;
    }
    //-------------------------------------------------------
	// MUST CALL SUPERCLASS'S VERSION OF THIS FUNCTION!!!
    public override void stop(EnemyLogicTypes.MessageConditionals message)
    {
        // The spawner is stopped and the animator parameter reset to 0 before the base stop sends
        // the state message, stops navigation and clears events; only then does the task enter the
        // done state, whose handler sets mbDone.
        mHordeSpawner.stopSpawning();

        mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
        base.stop(message);
        changeState(kState_Done);
    }
}
}
