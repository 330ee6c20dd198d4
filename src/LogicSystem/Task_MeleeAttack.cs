/*
 * Moves an enemy into melee range of its target and performs one attack with the weapon tied to
 * the chosen attack entry. setCurrentAttackState must run before start, since start reads the
 * entry and its weapon. start then cancels, attacks at once if in range, or walks toward the
 * target when the entry allows it. Moving may reserve a slot around the target and re-checks
 * range, path and validity each frame. The attack state fires once at the animation's fire time,
 * and every exit goes through stop.
 */
using UnityEngine;

namespace LogicSystem
{
public class Task_MeleeAttack : Task
{
    private const int kState_MoveTowardsTarget = 0;
    private const int kState_MeleeAttack = 1;

    private const int kState_Done = 6;

    /// <summary>
    /// Index into the current attack behaviour's mAttackStates and into the logic core's weapons;
    /// -1 until setCurrentAttackState runs.
    /// </summary>
    private int miAttackStateIx = -1;
    private bool mbTargetMustBeValidated = true;
    /// <summary>
    /// The slot reserved around the target, or -1 when none is held; resetCurrentTarget releases
    /// it.
    /// </summary>
    private int miTargetSlotIx = -1;

    private Animator mAnimComponent = null;
    private NavMeshAgent mNavMeshAgent = null;
    private Transform mTransform = null;
    private LogicCore mLogicCore = null;

    private bool mbDone = false;
    private bool mbWasAborted = false;

    EnemyLogicTypes.LogicInfo mLogicInfo;

    /// <summary>
    /// Seconds until the next re-acquisition check while moving; set to one second when a move
    /// starts.
    /// </summary>
    private float mfNavRefreshDelay = 0.0f;

    EnemyLogicTypes.AttackState mCurAttackStateInfo;
    Weapon mCurWeapon                   = null;
    /// <summary>
    /// Armed on the attack's first frame and cleared when the weapon fires, so each pass through
    /// the attack state fires only once.
    /// </summary>
    bool mbFireWeapon                   = false;
    Vector3 mTargetPosition;
    Vector3 mTargetDir;
    bool mbTrackTarget                  = false;

    public Task_MeleeAttack()
    {
    }

    // MUST CALL SUPERCLASS'S VERSION OF THIS FUNCTION!!!
    public void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
    {
        SetTaskID(id);

        mAnimComponent = anim;
        mNavMeshAgent = navAgent;
        mTransform = transform;
        mLogicCore = logicCore;

        mLogicInfo = mLogicCore.getLogicInfo();

        initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());

        registerStateHandler(kState_MoveTowardsTarget, new stateHandler(stateMoveTowardsTarget));
        registerStateHandler(kState_MeleeAttack, new stateHandler(stateMeleeAttack));

        registerStateHandler(kState_Done, new stateHandler(stateDone));
    }

    /// <summary>
    /// Serialises the target GUID, the attack entry index and the logic core's transform;
    /// SetTaskStateFromStream reads them back in this order.
    /// </summary>
    public override byte[] GetTaskState()
    {
        mParamPacket.Clear();

        string playerGUID = string.Empty;
        Transform trans = GetTargetTransform();
        if (trans != null)
        {
            playerGUID = PlayerManager.GetInstance().GetNetworkGUIDByTransform(trans);
        }

        mParamPacket.AddStringParam(playerGUID);
        mParamPacket.AddIntParam(miAttackStateIx);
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
        int i = mParamPacket.GetIntParam();
        // Applying the received entry sets the same weapon and hit energy modifier as the
        // sender's.
        setCurrentAttackState(i);

        Vector3 pos = Vector3.zero;
        Vector3 rot = Vector3.zero;
        getTransformParams(out pos, out rot);

        setup(trans, pos, rot);
    }

    public void setup(Transform t, Vector3 slamPos, Vector3 slamRot)
    {
        SetTargetTransform(t);
        mLogicCore.transform.localPosition = slamPos;
        mLogicCore.transform.localEulerAngles = slamRot;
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

        mbDone = false;

        // The cancel check comes first, then a target already in range is attacked at once. Only
        // an out-of-range target with mbMoveWithinRange set leads to movement; otherwise the task
        // cancels.
        if (checkIfTaskCancelledByPreviousState(
                ref mLogicCore,
                mCurAttackStateInfo.mGetParamMessage))
        {
            stop(EnemyLogicTypes.MessageConditionals.OnCancel);
        }
        else if (canAttack(mLogicCore, mCurWeapon))
        {
            mLogicCore.stopNavigation();
            changeState(kState_MeleeAttack);
        }
        else
        {
            if (mCurAttackStateInfo.mbMoveWithinRange)
            {
                changeState(kState_MoveTowardsTarget);
            }
            else
            {
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
            }
        }
	}

    //-------------------------------------------------------
    public void setCurrentAttackState(int ix)
    {
        // The entry and the weapon are looked up by the same index, and the entry's hit energy
        // modifier is applied to the logic core; stop sets it back to 0.
        miAttackStateIx      = ix;
        mCurAttackStateInfo  = mLogicCore.getCurrentAttackBehavior().mAttackStates[ix];
        mCurWeapon           = mLogicCore.getWeapon(ix);
        mLogicCore.setHitEnergyMod(mCurAttackStateInfo.miHitEnergyMod);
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
        mbWasAborted = true;
        stop(EnemyLogicTypes.MessageConditionals.Aborted);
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
    private void resetCurrentTarget()
    {
        // Release Slot if we were using one
        if (miTargetSlotIx != -1)
        {
            // The slot is released against the current target transform; if that transform is
            // gone, the index is still cleared below.
            Transform targetTransform = GetTargetTransform();
            if (targetTransform != null)
            {
                Utils.releaseSlotInTransform(mLogicCore.transform, targetTransform, miTargetSlotIx);
            }
        }
        miTargetSlotIx = -1;

        // Only a server or an unconnected game clears the target; on a client, the target set from
        // the network stream stays.
        if (Network.peerType == NetworkPeerType.Server ||
            Network.peerType == NetworkPeerType.Disconnected)
        {
            SetTargetTransform(null);
        }
    }
    //-------------------------------------------------------
    private void checkStopType(EnemyLogicTypes.MessageConditionals message)
    {
        // Check Stop Type
        foreach (EnemyLogicTypes.StateMessage stateMsg in mCurAttackStateInfo.mSetParamMessage)
        {
            if (message == stateMsg.mCondition)
            {
                mLogicCore.sendStateMessage(stateMsg.mName, stateMsg.mValue);
                break;
            }
        }
    }
    //-------------------------------------------------------
    private void stop(EnemyLogicTypes.MessageConditionals message)
    {
        // The state message is sent first, while the entry is still current. Then the slot,
        // animation, events, navigation and hit energy modifier are reset before the done state.
        checkStopType(message);

        resetCurrentTarget();
        mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
        mLogicCore.resetAllEvents();
        mLogicCore.stopNavigation();
        mLogicCore.setHitEnergyMod(0);
        changeState(kState_Done);
    }
    //-------------------------------------------------------
    private void updateTargetPositionToTrack()
    {
        mbTrackTarget = false;

        // Are we tracking a position?
        if ((mCurAttackStateInfo.mfTrackTargetTime > 0.0f) && (currentStateTime() <= mCurAttackStateInfo.mfTrackTargetTime))
        {
            // The aim point comes from the logic core's getEnemyPos, not from the target
            // transform's position, and is refreshed only inside the tracking window.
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
    void playAttackStartSfx(Vector3 pos)
    {
        if (mCurWeapon != null)
        {
            AttackInfo aInfo = mCurWeapon.mAttackInfo;
            // The start sound is picked at random between the weapon's min and max start sounds,
            // with a random value from 0.75 to 1.0 passed along; without a weapon nothing plays.
            SoundBank.playRandomSound(pos, aInfo.mStartSfxMin, aInfo.mStartSfxMax, Random.Range(0.75f, 1.0f));
        }
    }
    //-------------------------------------------------------
    private void stateMoveTowardsTarget(bool bFirstFrame)
    {
        Transform targetTransform = GetTargetTransform();
        // A lost target ends the move before anything reads its position.
        if( targetTransform == null )
        {
            stop(EnemyLogicTypes.MessageConditionals.OnExit);
            return;
        }

        Vector3 targetPosition = targetTransform.position;        

        if (bFirstFrame)
        {
            // Navigation and the locomotion animation start only if the target is valid on the
            // first frame. The speed gets the same random factor of 0.95 to 1.05 and optional
            // scaling as in the random walk.
            if (isValidTarget())
            {
                float speed = mCurAttackStateInfo.mfMovementSpeed * GetRandomRange(0.95f, 1.05f);
                if( mLogicCore.mScaleMovement )
                    speed *= mLogicCore.mfScale;

                mLogicCore.startNavigation(targetPosition, speed);

                // Set up animation as long as we're not transitioning from a different state.
                int randomAnimationState = EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miLocomotionStates);
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, randomAnimationState);
                miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[randomAnimationState];

                mfNavRefreshDelay = 1.0f;
            }
        }

        mLogicCore.updateTargetHeadLookAt(targetTransform);

        if (mLogicCore.useTargetSlots())
        {
            if (miTargetSlotIx == -1)
            {
                // If we are within X distance of the target and in valid radius, start checking for slots
                if (Utils.distanceSquared(mLogicCore.transform.position, targetPosition) < 100.0f)
                {
                    // A slot is requested once the enemy is within 10 units (squared distance
                    // under 100); if none is free, the task ends with OnExit.
                    miTargetSlotIx = Utils.reserveSlotInTransform(mLogicCore.transform, targetTransform);
                    if (miTargetSlotIx == -1)
                    {
                        // No available slots.
                        stop(EnemyLogicTypes.MessageConditionals.OnExit);
                        return;
                    }
                }
            }
        }

        // If we are close enough to the target to attack, then just attack!
        if (canAttack(mLogicCore, mCurWeapon))
        {
            mLogicCore.stopNavigation();
            changeState(kState_MeleeAttack);
        }
        else
        {
            // Check our path to see if we can actually make it there
            if (mLogicCore.pathValid() == false)
            {
                // An unreachable path is reported to the logic core with the target object before
                // the task stops.
                mLogicCore.registerUnroutableInstance(GetTargetObject());
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
                return;
            }

            // Check if what we are targeting is valid
            if (isValidTarget() == false)
            {
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
                return;
            }

            // Did we actually reach our destination?
            if (mLogicCore.navigationDone())
            {
                // Reaching the navigation goal while still unable to attack also ends the task.
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
                return;
            }

            // About once a second, if the weapon can fire, the logic core searches for a target
            // within the attack behaviour's radius. Finding one re-enters the move state;
            // otherwise, or when the weapon cannot fire, the task ends.
            mfNavRefreshDelay -= Time.deltaTime;
            if (mfNavRefreshDelay <= 0.0f)
            {
                bool bKeepAttempting = true;

                if (mCurWeapon.canFire())
                {
                    // Can no longer see target? Forget who it is when we are at or past the end of the defined combat range
                    EnemyLogicTypes.AttackBehavior behavior = mLogicCore.getCurrentAttackBehavior();
                    if (mLogicCore.setupCurrentTarget(behavior.meTargetTypes, behavior.mfRadius))
                    {
                        bKeepAttempting = false;    // Found something, see if we can make it there
                        changeState(kState_MoveTowardsTarget);
                    }
                }

                if (bKeepAttempting)
                {
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);
                    return;
                }
            }
        }
    }
    //-------------------------------------------------------
    private void stateMeleeAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mbFireWeapon = true;
            mCurWeapon.onBeginAttack(mLogicCore.transform);

            // Set up animation as long as we're not transitioning from a different state.
            int randomAnimationState = EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miAnimationStates);
            mAnimComponent.SetInteger(AnimationStates.sAnimationState, randomAnimationState);
            miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[randomAnimationState];
            resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);
            // The hash passed here is what didEnterAndExitSpecificAnimState checks below to end
            // the attack.
            setSpecificAnimState(miCurAnimStateNameHash);

            mLogicCore.copyWeaponData(mCurWeapon);
            mLogicCore.setHeadLookAtStraightAhead();
            playAttackStartSfx(mTransform.position);
        }

        updateTargetPositionToTrack();
        if (mbTrackTarget)
        {
            Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, 10.0f);
        }

        // Time to spawn projectile and play sound?
        if (mbFireWeapon && inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurWeapon.mAttackInfo.mProjectileFireTime))
        {
            // Once the animation reaches mProjectileFireTime, the weapon fires from the weapon
            // joint toward the tracked position and the attack is ended on the weapon. A cool-off
            // timer then starts with the entry's id and duration, if the entry has one.
            mbFireWeapon = false;
            mCurWeapon.fire(mLogicCore.transform, mLogicCore.mWeaponJoint.transform, Vector3.zero, mTargetPosition, true, null, mLogicCore.getOverrideHitboxLayer());
            mCurWeapon.onEndAttack(mLogicCore.transform);
            if (mCurAttackStateInfo.mCoolOffTimer != null)
            {
                mLogicCore.startCoolOffTimer(mCurAttackStateInfo.mCoolOffTimer.mId, mCurAttackStateInfo.mCoolOffTimer.mfDuration);
            }
        }

        // Check if what we are attacking is still valid
        if (isValidTarget() == false)
        {
            stop(EnemyLogicTypes.MessageConditionals.OnExit);
            return;
        }

        // If the target stays valid, the state lasts until the attack animation has been entered
        // and then left.
        if (didEnterAndExitSpecificAnimState())
        {
            stop(EnemyLogicTypes.MessageConditionals.OnExit);
            return;
        }
    }
    //-------------------------------------------------------
    private void stateDone(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // Once mbDone is set, update stops calling runStates.
            mbDone = true;
        }
    }
}
}
