/*
 * Runs one ranged attack for an enemy: it moves into weapon range if needed, plays an attack
 * animation, fires once at the weapon's projectile fire time, and finishes when that animation has
 * been entered and left. start reads the attack state info and weapon that setCurrentAttackState
 * stores, then cancels, moves toward the target or attacks directly. Every exit runs through stop,
 * which sends the matching state message, releases any reserved target slot, resets events,
 * animation and navigation, and enters the done state. GetTaskState and SetTaskStateFromStream
 * carry the target's network id, the attack index and the owner's local transform so another peer
 * can rebuild the same attack.
 */
using System;

namespace LogicSystem
{
    /// <summary>
    /// This task specifies a range attack that an enemy AI executes.
    /// </summary>
    public class Task_RangeAttack : Task
    {
		// States.
		const int kState_MoveTowardsTarget		=	0;
		const int kState_RangeAttack			=	1;
		const int kState_Done					=	6;

        UnityEngine.Animator mAnimComponent;
        UnityEngine.NavMeshAgent mNavMeshAgent;
        /// <summary>
        /// Used only as the position for the attack start sound; all movement and firing use
        /// mLogicCore.transform.
        /// </summary>
        UnityEngine.Transform mTransform;

        LogicCore mLogicCore;
        // The done flag.
        bool	mbDone;
        // The was aborted flag.
        bool	mbWasAborted	=	false;
        EnemyLogicTypes.LogicInfo mLogicInfo;

        /// <summary>
        /// The same index selects both the behavior's attack state and the logic core's weapon. It
        /// stays -1 until setCurrentAttackState runs.
        /// </summary>
        int		miAttackStateIx				= -1;

        /// <summary>
        /// Seconds left before the move state checks again whether to keep chasing. It is set to 1
        /// on the move state's first frame.
        /// </summary>
        float	mfNavRefreshDelay			= 0.0f;

        EnemyLogicTypes.AttackState	mCurAttackStateInfo;
        Weapon		mCurWeapon;

        bool	mbTargetMustBeValidated		= true;

        /// <summary>
        /// The slot reserved around the target transform. -1 means none is held, and
        /// resetCurrentTarget releases it.
        /// </summary>
        int     miTargetSlotIx				= -1;

        /// <summary>
        /// Armed on the attack's first frame and cleared after the single shot, so each attack
        /// fires once.
        /// </summary>
        bool	mbFireWeapon				=	false;
        UnityEngine.Vector3 mFireDirection;

        UnityEngine.Vector3 mTargetPosition;
        UnityEngine.Vector3 mTargetDir;

        /// <summary>
        /// Recomputed every attack frame. While true, mTargetPosition and mTargetDir hold fresh
        /// target data; otherwise they keep their last values.
        /// </summary>
        bool	mbTrackTarget				=	false;

        public Task_RangeAttack()
        {
        }

        public void initialize(UnityEngine.Transform transform, UnityEngine.Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id)
        {
            SetTaskID(id);
            mAnimComponent					=	anim;
            mNavMeshAgent					=	navAgent;
            mTransform						=	transform;
            mLogicCore						=	logicCore;
            mLogicInfo						=	mLogicCore.getLogicInfo();

            initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());

			// Register state handlers.
			registerStateHandler(kState_MoveTowardsTarget, stateMoveTowardsTarget);
			registerStateHandler(kState_RangeAttack, stateRangeAttack);
			registerStateHandler(kState_Done, stateDone);
        }

        public override byte[] GetTaskState()
        {
            // The write order (string id, int index, transform) must match the read order in
            // SetTaskStateFromStream. When there is no target, an empty id is written.
            mParamPacket.Clear();

            string netGUID				=	string.Empty;
            UnityEngine.Transform targetTransform = GetTargetTransform();

            if(targetTransform != null)
            {
                netGUID						=	PlayerManager.GetInstance().GetNetworkGUIDByTransform(targetTransform);
            }

            mParamPacket.AddStringParam(netGUID);
            mParamPacket.AddIntParam(miAttackStateIx);
            addTransformPacket(mLogicCore.transform);

            return mParamPacket.GetStream();
        }

        public override void SetTaskStateFromStream(byte[] b)
        {
            mParamPacket.AddParamsFromStream(b);

            string netGUID					=	mParamPacket.GetStringParam();

            // If no player controller matches the id, the target stays null.
            PlayerController pc				=	PlayerManager.GetInstance().GetPlayerController(netGUID);

            UnityEngine.Transform playerXform		=	null;

            if(pc != null)
            {
                playerXform					=	pc.getPlayerTransform();
            }
            int attackStateIx				=	mParamPacket.GetIntParam();

            // Restores the attack info and weapon before the transform is applied.
            setCurrentAttackState(attackStateIx);

            UnityEngine.Vector3 slamPos		=	UnityEngine.Vector3.zero;
            UnityEngine.Vector3 slamRot		=	UnityEngine.Vector3.zero;

            getTransformParams(out slamPos, out slamRot);

            setup(playerXform, slamPos, slamRot);
        }

        public void setup(UnityEngine.Transform t, UnityEngine.Vector3 slamPos, UnityEngine.Vector3 slamRot)
        {
            SetTargetTransform(t);

            // Local position and Euler angles are set directly, snapping the owner to the sender's
            // pose.
            mLogicCore.transform.localPosition	=	slamPos;
            mLogicCore.transform.localEulerAngles	=	slamRot;
        }

        public override string DebugStateDump()
        {
            return base.DebugStateDump() + " t: " + GetTargetTransform().gameObject.name + "\n";
        }

        public override void start()
        {
            base.start();

            mbDone						=	false;

			// The cancel check runs before the range check, so a cancel message wins even when the
			// target is in range.
			if(checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurAttackStateInfo.mGetParamMessage))
			{
                // Early cancel state.
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
                return;
            }
            // See if we can attack.
            else if(!canAttack(mLogicCore, mCurWeapon, 0.9f))
			{
			    // Move closer to our target.
                if(mCurAttackStateInfo.mbMoveWithinRange)
                {
					changeState(kState_MoveTowardsTarget);
					return;
                }
				else
				{
					// give up.
					stop(EnemyLogicTypes.MessageConditionals.OnCancel);
					return;
				}
			}
			else
			{
				// Navigation stops so the owner stands still while the attack plays.
				mLogicCore.stopNavigation();
			    changeState(kState_RangeAttack);
			}
        }

        public void setCurrentAttackState(int ix)
        {
            miAttackStateIx				=	ix;
            mCurAttackStateInfo			=	mLogicCore.getCurrentAttackBehavior().mAttackStates[ix];
            mCurWeapon					=	mLogicCore.getWeapon(ix);
        }

        public override void update()
        {
            // Once the done state has run, update stops calling the state handlers.
            if(!mbDone)
            {
                runStates();
            }
        }

        public override void abort()
        {
            mbWasAborted				=	true;
            stop(EnemyLogicTypes.MessageConditionals.Aborted);
        }

        public override bool done()
        {
            return mbDone;
        }

        public bool wasAborted()
        {
            return mbWasAborted;
        }

        void resetCurrentTarget()
        {
            // A held slot is released only if the target transform still exists, but the index is
            // cleared either way.
            if(miTargetSlotIx != -1)
            {
                UnityEngine.Transform targetTransform = GetTargetTransform();

                if(targetTransform != null)
                {
                    Utils.releaseSlotInTransform(mLogicCore.transform, targetTransform, miTargetSlotIx);
                }
            }
            miTargetSlotIx				=	-1;

            // Only a server or an offline game drops the target reference; a client keeps the
            // target that SetTaskStateFromStream gave it.
            if(UnityEngine.Network.peerType == UnityEngine.NetworkPeerType.Server ||
                UnityEngine.Network.peerType == UnityEngine.NetworkPeerType.Disconnected)
            {
                SetTargetTransform(null);
            }
        }

        void checkStopType(EnemyLogicTypes.MessageConditionals message)
        {
            // Sends the first configured message whose condition matches the stop reason; any
            // later matches are ignored.
            foreach(EnemyLogicTypes.StateMessage m in mCurAttackStateInfo.mSetParamMessage)
            {
                if(message == m.mCondition)
                {
                    mLogicCore.sendStateMessage(m.mName, m.mValue);
                    break;
                }
            }
        }

        void stop(EnemyLogicTypes.MessageConditionals message)
        {
            checkStopType(message);

            resetCurrentTarget();
            mLogicCore.resetAllEvents();

            mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
            mLogicCore.stopNavigation();

            changeState(kState_Done);

            // Disarming the weapon here means a stopped attack cannot fire on a later attack
            // frame.
            mbFireWeapon				=	false;
        }

        bool isValidTarget(UnityEngine.GameObject obj)
        {
            // Only null is rejected, and only while validation is on; any non-null object counts
            // as valid.
            if(mbTargetMustBeValidated && (obj == null))
            {
                return false;
            }

            return true;
        }

        void updateTargetPositionToTrack()
        {
            mbTrackTarget				=	false;

            // Tracking holds only for the first mfTrackTargetTime seconds of the current state,
            // and a time of zero or below disables it. For example, with 0.5, state time 0.3
            // tracks and 0.6 does not.
            if(mCurAttackStateInfo.mfTrackTargetTime > 0.0f && currentStateTime() <= mCurAttackStateInfo.mfTrackTargetTime)
            {
                UnityEngine.Transform targetTransform = GetTargetTransform();

                if(targetTransform != null)
                {
                    mbTrackTarget		=	true;
                    // Position comes from the logic core's enemy position, and direction from the
                    // target's forward vector; the direction is used later to lead the shot.
                    mTargetPosition		=	mLogicCore.getEnemyPos();
                    mTargetDir			=	targetTransform.forward;
                }
            }
        }

        #region audio
        void playAttackStartSfx(UnityEngine.Vector3 pos)
        {
            if(mCurWeapon != null)
            {
                AttackInfo ai				=	mCurWeapon.mAttackInfo;

                SoundBank.playRandomSound(pos,
                    ai.mStartSfxMin, ai.mStartSfxMax,	// sound name bounds
                    UnityEngine.Random.Range(0.75f, 1.0f),	// volume / distance
                    -1.0f,													// max distance
                    false);
            }
        }
        #endregion
        #region states

        /// <summary>
        /// State for moving towards a target.
        /// </summary>
        /// <param name="bFirstFrame">If set to <c>true</c> b first frame.</param>
        void stateMoveTowardsTarget(bool bFirstFrame)
        {
            UnityEngine.Transform targetTransform		=	GetTargetTransform();

            if(targetTransform == null)
            {
                // Something weird happened, we can't get transform for target
                // Give up, to attack.
                stop(EnemyLogicTypes.MessageConditionals.OnExit);

                return;
            }

            UnityEngine.Vector3 targetPos	=	targetTransform.position;

            // Navigation is aimed only on the first frame, at where the target was then. Later
            // frames rely on the refresh below to re-aim.
            if(bFirstFrame && isValidTarget(targetTransform.gameObject))
            {
                float moveSpeed				=	mCurAttackStateInfo.mfMovementSpeed * GetRandomRange(0.95f, 1.05f);

                if(mLogicCore.mScaleMovement)
                {
                    moveSpeed *= mLogicCore.mfScale;
                }

                mLogicCore.startNavigation(targetPos, moveSpeed);

                int randomAnimationState	=	EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miLocomotionStates);

                mAnimComponent.SetInteger(AnimationStates.sAnimationState, randomAnimationState);
                miCurAnimStateNameHash		=	mLogicInfo.mAnimationStatesReverseMap[randomAnimationState];

                mfNavRefreshDelay			=	1.0f;
            }
            mLogicCore.updateTargetHeadLookAt(targetTransform);

            if(mLogicCore.useTargetSlots() && miTargetSlotIx == -1)
            {
                // Within 10 units (checked squared against 100), a slot around the target is
                // reserved once. Failing to get one ends the attack with OnExit.
                if(Utils.distanceSquared(mLogicCore.transform.position, targetPos) < 10.0f * 10.0f)
                {
                    miTargetSlotIx			=	Utils.reserveSlotInTransform(mLogicCore.transform, targetTransform);

                    if(miTargetSlotIx == -1)
                    {
                        // No valid slots, give up to move somwehere else.
                        stop(EnemyLogicTypes.MessageConditionals.OnExit);
                        return;
                    }
                }
            }

            if(canAttack(mLogicCore, mCurWeapon, 0.9f))
            {
				mLogicCore.stopNavigation();
                // We are in range, so start fireing.
                changeState(kState_RangeAttack);
            }
            else
            {
                if(!mLogicCore.pathValid())
                {
                    // An invalid path marks the target as unroutable in the logic core before the
                    // attack ends.
                    mLogicCore.registerUnroutableInstance(GetTargetObject());
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);
                    return;
                }
                // Reaching the navigation goal while still unable to attack also ends the attack.
                if(mLogicCore.navigationDone(1.0f) || !isValidTarget(targetTransform.gameObject))
                {
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);
                    return;
                }

                // Sample until we can shoot.
                mfNavRefreshDelay			-= UnityEngine.Time.deltaTime;

                // About once per second, if the weapon can fire and the logic core finds a target
                // for the current behavior, changing to this same state restarts the chase toward
                // the fresh position. Otherwise the attack ends.
                if(mfNavRefreshDelay <= 0.0f)
                {
                    bool bExit				=	true;

                    if(mCurWeapon.canFire())
                    {
                        EnemyLogicTypes.AttackBehavior ab	=	mLogicCore.getCurrentAttackBehavior();

                        if(mLogicCore.setupCurrentTarget(ab.meTargetTypes, ab.mfRadius))
                        {
                            bExit			=	false;
                            // Reset state so we can start updated state.
                            changeState(kState_MoveTowardsTarget);
                        }
                    }

                    if(bExit)
                    {
                        stop(EnemyLogicTypes.MessageConditionals.OnExit);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Range attack state.
        /// </summary>
        /// <param name="bFirstFrame">If set to <c>true</c> b first frame.</param>
        void stateRangeAttack(bool bFirstFrame)
        {
            if(bFirstFrame)
            {
                mbFireWeapon			=	true;
                mCurWeapon.onBeginAttack(mLogicCore.transform);

                int randomAnimationState	=	EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miAnimationStates);

                mAnimComponent.SetInteger(AnimationStates.sAnimationState, randomAnimationState);

                miCurAnimStateNameHash		=	mLogicInfo.mAnimationStatesReverseMap[randomAnimationState];

                resetAnimParamAfterStateChange(	AnimationStates.sAnimationState, 0,
                                               miCurAnimStateNameHash);

                // Force state since default animation state calculation will not
                // properly calculate the correct value.
                setSpecificAnimState(miCurAnimStateNameHash);

                // Weapon data is copied once, when the attack begins.
                mLogicCore.copyWeaponData(mCurWeapon);

                mLogicCore.setHeadLookAtStraightAhead();

                playAttackStartSfx(mTransform.position);
            }

            updateTargetPositionToTrack();

            if(mbTrackTarget)
            {
                if(mCurAttackStateInfo.mfTrackTargetSpeed > 0.0f)
                {
                    Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, mCurAttackStateInfo.mfTrackTargetSpeed);
                }

                mLogicCore.updateTargetHeadLookAt(mTargetPosition);
            }

            // Fires once, on the first frame the animator is in the chosen attack state and the
            // weapon's projectile fire time has elapsed.
            if(mbFireWeapon &&
                inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurWeapon.mAttackInfo.mProjectileFireTime))
            {
                mbFireWeapon			=	false;

                if(mCurAttackStateInfo.mfTargetLeadDistance > 0.0f)
                {
                    // Verify that the current target is moving, if so lead in the direction the target
                    // is moving, otherwise don't lead since, it won't matter much unless your accuracy sucks.
                    float distance		=	getTargetSpeed() > 0.0f ? mCurAttackStateInfo.mfTargetLeadDistance : 0;
                    mTargetPosition		=	mTargetPosition + mTargetDir * distance;
                }

                // we are firing!
                mCurWeapon.fire(mLogicCore.transform, mLogicCore.mWeaponJoint.transform,
                    UnityEngine.Vector3.zero, mTargetPosition,
                    true, GetTargetTransform(), mLogicCore.getOverrideHitboxLayer());

                mCurWeapon.onEndAttack(mLogicCore.transform);

                // A configured cool-off timer starts at the moment of firing, not when the attack
                // ends.
                if(mCurAttackStateInfo.mCoolOffTimer != null)
                {
                    mLogicCore.startCoolOffTimer(mCurAttackStateInfo.mCoolOffTimer.mId, mCurAttackStateInfo.mCoolOffTimer.mfDuration);
                }
            }

            // The attack ends once the forced attack animation state has been entered and then
            // left.
            if(didEnterAndExitSpecificAnimState())
            {
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
                return;
            }
        }

        /// <summary>
        /// Transition state.
        ///
        /// Clean up for state machine.
        /// </summary>
        /// <param name="bFirstFrame">If set to <c>true</c> b first frame.</param>
        void stateDone(bool bFirstFrame)
        {
            // Setting mbDone only on the first frame is enough, since update stops running states
            // once it is set.
            if (bFirstFrame)
            {
                mbDone					=	true;
            }
        }
        #endregion
    }
}
