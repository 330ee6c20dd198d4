/*
 * Moves a character toward a fixed point or a moving Transform, as a state machine run by the Task
 * base class. initialize stores the components and registers the four state handlers, and it must
 * run before start. start can first wait for the Animator's idle state or go straight to moving. A
 * NavMeshAgent is used when present, else a CharacterController is steered directly; both paths
 * end through stop, which enters kDone. kDone sets mbDone once the animation settles, after which
 * update does nothing.
 */
using UnityEngine;

public class Task_GotoLocation : Task
{
    /// <summary>
    /// Counts consecutive applyMove frames whose CharacterController velocity has a squared
    /// magnitude below 0.1; it resets on the first kMove frame and on any faster frame, and 10 such
    /// frames stop the task.
    /// </summary>
    private int                miStuckCounter;
    private Vector3            mTargetPos;
    /// <summary>
    /// The target position the current path was planned for; stateNavigate replans when mTargetPos
    /// drifts more than 2 units from it.
    /// </summary>
    private Vector3            mTargetOldPos;
    private Vector3            mPreviousPos;
    private float              mfSpeed;
    /// <summary>
    /// Seconds left before kMove gives up; 0 disables it, and only the Transform overload of start
    /// can set it above 0.
    /// </summary>
    private float              mfTimeOut;
    private bool               mbApplyGravity;
    private bool               mbSpecialWalk;
    private Animator           mAnimComponent;
    private CharacterController mCharacterController;
    private NavMeshAgent       mNavMeshAgent;
    private Transform          mTransform;
    /// <summary>
    /// Set only by stateDone; once true, update skips the state machine.
    /// </summary>
    private bool               mbDone;
    private bool               mbCheckAndStopIfPlayersAreFarApart;
    private bool               mbWasAborted;
    private enum eState {kWaitForIdle, kMove, kNavigate, kDone};

    public Task_GotoLocation()
    {
    }

    public void setSpecialWalk(bool bEnable)
    {
        mbSpecialWalk = bEnable;
    }

    public void initialize(Transform transform, Animator anim, CharacterController charCtrl, NavMeshAgent navAgent, bool applyGravity)
    {
        mAnimComponent = anim;
        mCharacterController = charCtrl;
        mNavMeshAgent  = navAgent;
        mTransform = transform;
        mbApplyGravity = applyGravity;
        mbSpecialWalk = false;

        registerStateHandler((int)eState.kWaitForIdle, new stateHandler(stateWaitForIdle));
        registerStateHandler((int)eState.kMove,        new stateHandler(stateMove));
        registerStateHandler((int)eState.kNavigate,    new stateHandler(stateNavigate));
        registerStateHandler((int)eState.kDone,        new stateHandler(stateDone));
    }

    /// <summary>
    /// stop runs first, so the state briefly becomes kDone before being replaced. With
    /// bResetAnimation false the Speed parameter is left as it was and movement starts this call.
    /// </summary>
    public void start(Transform targetTransform, float speedPerSec, float timeOutSeconds, bool bResetAnimation)
    {
        mfSpeed       = speedPerSec;
        mfTimeOut     = timeOutSeconds;
        mTargetTransform = targetTransform;
        mTargetOldPos = mTargetTransform.position;
        mTargetPos    = mTargetOldPos;
        mbDone        = false;
        mbWasAborted  = false;
        // stop the task and play idle
        stop(bResetAnimation);

        if (bResetAnimation)
        {
            changeState((int)eState.kWaitForIdle);
        }
        else
        {
            startMoving();
        }
    }

    /// <summary>
    /// Fixed-point overload with no timeout and no Transform tracking.
    /// </summary>
    public void start(Vector3 targetPos, float speedPerSec, bool bResetAnimation)
    {
        mTargetPos    = targetPos;
        mTargetOldPos = mTargetPos;
        mfSpeed       = speedPerSec;
        mfTimeOut     = 0f;
        mTargetTransform = null;
        mbDone        = false;
        mbWasAborted  = false;
        // stop the task and play idle
        stop(bResetAnimation);

        if (bResetAnimation)
        {
            changeState((int)eState.kWaitForIdle);
        }
        else
        {
            startMoving();
        }
    }

    /// <summary>
    /// Ignored once done. The previous target is kept in mTargetOldPos so stateNavigate can see the
    /// jump, and the Transform is cleared so stateNavigate and applyMove stop overwriting
    /// mTargetPos.
    /// </summary>
    public void updateTargetPos(Vector3 targetPos, float speedPerSec)
    {
        if (!mbDone)
        {
            mTargetOldPos = mTargetPos;
            mTargetPos    = targetPos;
            mfSpeed       = speedPerSec;
            mfTimeOut     = 0f;
            mTargetTransform = null;
        }
    }

    public override void update()
    {
        if (mbDone)
        {
            return;
        }
        
        runStates();
    }

    /// <summary>
    /// done() only turns true later, when stateDone sees the idle or hit-react animation.
    /// </summary>
    public override void abort()
    {
        mbWasAborted = true;
        stop(true);
    }

    public override bool done()
    {
        return mbDone;
    }

    public bool wasAborted()
    {
        return mbWasAborted;
    }

    public Vector3 getCurrentTargetPos()
    {
        // Needs a NavMeshAgent; the agent's destination can differ from the requested point after
        // setNavMeshAgentTarget snaps it to the mesh.
        return mNavMeshAgent.destination;
    }

    // private functions

    private void stateWaitForIdle(bool bFirstFrame)
    {
        // This state ends once layer 0 reports the idle state, or at once when there is no
        // Animator.
        if (mAnimComponent == null || mAnimComponent.GetCurrentAnimatorStateInfo(0).fullPathHash == AnimationStates.sIdle)
        {
            startMoving();
        }
    }

    // Navigates with a NavMeshAgent, else moves with a CharacterController, else stops.
    private void startMoving()
    {
        if (mNavMeshAgent != null)
        {
            changeState((int)eState.kNavigate);
        }
        else if (mCharacterController != null)
        {
            changeState((int)eState.kMove);
        }
        else
        {
            stop(true);
        }
    }

    private void stateMove(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            if (mAnimComponent != null)
            {
                if (mbSpecialWalk)
                {
                    mAnimComponent.SetBool("SpecialWalk", true);
                }
                else
                {
                    mAnimComponent.SetFloat("Speed", mfSpeed);
                }
                // Each move start picks a playback rate between 0.9 and 1.05.
                mAnimComponent.speed = Random.Range(0.9f, 1.05f);
            }

            miStuckCounter = 0;
        }

        applyMove();

        // handle a timeout, to make sure we're not an orphan
        if (mfTimeOut > 0f)
        {
            // For example, a 3 second timeout at 60 frames per second expires after about 180
            // frames.
            mfTimeOut -= Time.deltaTime;
            if (mfTimeOut <= 0f)
            {
                mfTimeOut = 0f;
                stop(true);
            }
        }
    }

    /// <summary>
    /// Any unusable path counts as finished, as does being within 1 unit, because the squared
    /// distance is compared with 1.
    /// </summary>
    bool navigationDone()
    {
        if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid)
        {
            return true;
        }

        if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathPartial)
        {
            return true;
        }

        // if our target is changed, our path is no good to us
        if (mNavMeshAgent.isPathStale || !mNavMeshAgent.hasPath)
        {
            return true;
        }

        // Check if we've reached the destination
        float dist = Utils.distanceSquared(mTransform.position, mTargetPos);
        if (dist <= 1.0f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Plans a path at mfSpeed times speedMul. If planning fails or is partial, the target is moved
    /// to the nearest walkable point within 8 units and planning is retried. Only a complete path
    /// is given to the agent, and it returns false otherwise.
    /// </summary>
    bool setNavMeshAgentTarget(float speedMul)
    {
        mNavMeshAgent.areaMask = GameSingletons.GetInstance().GetWalkableMask();
        mNavMeshAgent.speed = mfSpeed * speedMul;

        NavMeshPath path = new NavMeshPath();
        // Calculate a path to the target.
        bool bSuccess = mNavMeshAgent.CalculatePath(mTargetPos, path);
        if (path.status == NavMeshPathStatus.PathPartial)
        {
            bSuccess = false;
        }

        if (!bSuccess || path.status == NavMeshPathStatus.PathInvalid)
        {
            // try to sample a position
            NavMeshHit hit;
            if (NavMesh.SamplePosition(mTargetPos, out hit, 8f, mNavMeshAgent.areaMask))
            {
                mTargetPos = hit.position;
                bSuccess = mNavMeshAgent.CalculatePath(mTargetPos, path);
            }
        }

        if (path.status == NavMeshPathStatus.PathInvalid || path.status == NavMeshPathStatus.PathPartial)
        {
            bSuccess = false;
        }

        if (path.status == NavMeshPathStatus.PathComplete)
        {
            // Clears any old path before the new one is assigned.
            mNavMeshAgent.ResetPath();
            // Set the path to the agent.
            mNavMeshAgent.SetPath(path);
            mNavMeshAgent.Resume();
            // Old and new target become equal, so the replan check stays false until the target
            // moves again.
            mTargetPos = mNavMeshAgent.destination;
            mTargetOldPos = mTargetPos;
            bSuccess = true;
        }

        return bSuccess;
    }

    private void stateNavigate(bool bFirstFrame)
    {
        if (mTargetTransform != null)
        {
            // Recomputed every frame while a Transform is tracked, so the replan check below sees
            // its movement.
            mTargetPos = Utils.getEnemyNavigablePos(mTargetTransform.gameObject, mTransform);
        }
        if (bFirstFrame)
        {
            // set up animations
            if (mAnimComponent != null)
            {
                if (mbSpecialWalk)
                {
                    mAnimComponent.SetBool("SpecialWalk", true);
                }
                else
                {
                    mAnimComponent.SetFloat("Speed", mfSpeed);
                }
            }

            if (!setNavMeshAgentTarget(1f))
            {
                stop(true);
                return;
            }

            mbCheckAndStopIfPlayersAreFarApart = false;
        }

        // Squared distance over 4 means more than 2 units: a move from (0,0,0) to (3,0,0) gives 9
        // and replans, while 1.5 units gives 2.25 and does not. If replanning fails, mTargetOldPos
        // is unchanged, so it is tried again next frame.
        if (Utils.distanceSquared(mTargetPos, mTargetOldPos) > 4f)
        {
            setNavMeshAgentTarget(1f);
        }

        // While a path is still being calculated, hasPath can be false, which navigationDone would
        // take as finished.
        if (!mNavMeshAgent.pathPending && navigationDone())
        {
            stop(true);
        }
    }

    /// <summary>
    /// Waits for layer 0 to show idle or hit react before reporting done; with no Animator it
    /// finishes at once.
    /// </summary>
    private void stateDone(bool bFirstFrame)
    {
        if (mAnimComponent != null)
        {
            AnimatorStateInfo animInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
            if (animInfo.nameHash == AnimationStates.sIdle || animInfo.nameHash == AnimationStates.sHitReact)
            {
                mbDone = true;
                // A zero speed also makes applyMove do nothing if kMove is entered again without a
                // new start.
                mfSpeed = 0.0f;
            }
        }
        else
        {
            mbDone = true;
            mfSpeed = 0.0f;
        }
    }

    private void applyMove()
    {
        Vector3 currentPos = mTransform.position;
        // At speed 0 nothing moves and the stuck counter does not run, so kMove ends only by
        // timeout or by a call from outside.
        if (mfSpeed > 0.0f)
        {
            if (mTargetTransform != null)
            {
                mTargetOldPos = mTargetPos;
                mTargetPos    = mTargetTransform.position;
            }
            Vector3 targetPos = mTargetPos;

            Vector3 dir = Utils.direction(currentPos, targetPos);

            dir = dir * mfSpeed * Time.deltaTime;

            if (mbApplyGravity)
            {
                // Gravity is added as a fixed displacement each frame; it is not built up as
                // falling velocity.
                dir = dir + Physics.gravity * Time.deltaTime;
            }
            mCharacterController.Move(dir);

            // detect if we're stuck with the character controller...
            if (mCharacterController.velocity.sqrMagnitude < 0.1f)
            {
                miStuckCounter++;
            }
            else
            {
                miStuckCounter = 0;
            }

            currentPos = mTransform.position;

            Utils.faceTargetPos(mTransform, targetPos);

            // stop when close enough to the target, or when stuck
            if (Vector3.Distance(currentPos, targetPos) < 0.25f || miStuckCounter >= 10)
            {
                // Goes through stop, so the Speed parameter is reset before kDone.
                stop(true);
            }
        }
    }

    /// <summary>
    /// Every path that ends the task comes here. It clears and halts the agent and always enters
    /// kDone. The Speed parameter is zeroed only when bResetAnimation is true.
    /// </summary>
    private void stop(bool bResetAnimation)
    {
        if (mAnimComponent != null && bResetAnimation)
        {
            mAnimComponent.SetFloat("Speed", 0.0f);
        }
        if (mNavMeshAgent != null)
        {
            mNavMeshAgent.ResetPath();
            mNavMeshAgent.Stop();
        }

        changeState((int)eState.kDone);
    }
}
