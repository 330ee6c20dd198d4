/*
 * Runs a dash attack as a per-frame state machine: approach the target, dash toward it while
 * firing the weapon once, wait for the animation to return to default, then finish.
 * setCurrentAttackState must be called before start, because start reads the attack state info and
 * weapon it sets. Every exit goes through stop, which sends a configured state message for the
 * exit reason and releases the target slot. GetTaskState writes the target GUID, the attack index
 * and the transform, and SetTaskStateFromStream reads them back in that same order.
 */
using UnityEngine;

namespace LogicSystem
{
	public class Task_DashAttack : Task
	{
		const int kState_MoveTowardsTarget		= 0;
		const int kState_DashAttack				= 1;
		const int kState_DashEnd				= 2;
		/// <summary>
		/// State ids are only keys for registerStateHandler, so the gap before 6 has no effect.
		/// </summary>
		const int kState_Done					= 6;

		Animator mAnimComponent;
		NavMeshAgent mNavMeshAgent;
		Transform mTransform;
		LogicCore mLogicCore;

		bool mbDone;
		bool mbWasAborted;
		EnemyLogicTypes.LogicInfo mLogicInfo;

		float mfNavRefreshDelay;

		EnemyLogicTypes.AttackState mCurAttackStateInfo;
		int miAttackStateIx						= -1;

		Weapon mCurWeapon;
		bool mbFireWeapon;


		/// <summary>
		/// Aim point for the dash, refreshed from getEnemyPos only while target tracking is active.
		/// </summary>
		Vector3 mTargetPosition;
		Vector3 mTargetDir;
		bool mbTrackTarget						= false;

		bool mbTargetMustBeValidated			= true;
		int miTargetSlotIx						= -1;

		const float kDefaultDashSpeed			= 60.0f;
		float mfDashDuration;
		Vector3 mDashTargetPos;
		/// <summary>
		/// Holds the agent's acceleration from before beginDashForward raised it to 100.
		/// </summary>
		float mfOrigAcceleration;

		public Task_DashAttack()
		{
			
		}

		public void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
		{
			SetTaskID(id);
			mAnimComponent		= anim;
			mNavMeshAgent		= navAgent;
			mTransform			= transform;
			mLogicCore			= logicCore;
			mLogicInfo			= mLogicCore.getLogicInfo();

			initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());
			
			registerStateHandler(kState_MoveTowardsTarget, stateMoveTowardsTarget);
			registerStateHandler(kState_DashAttack,		stateDashAttack);
            registerStateHandler(kState_DashEnd,		stateDashEnd);
			
			registerStateHandler(kState_Done,			stateDone);
		}

		/* 
		 * get/set task state is used for multiplayer with everyone synced in local mode 
		 */
		public override byte[] GetTaskState()
		{
			mParamPacket.Clear();
			string guid = string.Empty;
			Transform targetTransform = GetTargetTransform();
			if (targetTransform != null)
			{
				guid = PlayerManager.GetInstance().GetNetworkGUIDByTransform(targetTransform);
			}

			mParamPacket.AddStringParam(guid);
			mParamPacket.AddIntParam(miAttackStateIx);
			// Must stay last, so the reader can take the GUID and the int before calling
			// getTransformParams.
			addTransformPacket(mLogicCore.transform);
			return mParamPacket.GetStream();
		}

		public override void SetTaskStateFromStream(byte[] b)
		{
			mParamPacket.AddParamsFromStream(b);
			string guid = mParamPacket.GetStringParam();
			PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);

			Transform playerTransform = null;
			if (playerController != null)
			{
				playerTransform = playerController.getPlayerTransform();
			}

			int ix = mParamPacket.GetIntParam();
			// Runs before setup so the weapon and attack state match the sender's before anything
			// else is restored.
			setCurrentAttackState(ix);

			Vector3 pos = Vector3.zero;
			Vector3 rot = Vector3.zero;
			getTransformParams(out pos, out rot);

			setup(playerTransform, pos, rot);
		}

		public void setup(Transform t, Vector3 slamPos, Vector3 slamRot)
		{
			SetTargetTransform(t);
			// Writes local position and rotation, which are relative to the parent when there is
			// one.
			mLogicCore.transform.localPosition = slamPos;
			mLogicCore.transform.localEulerAngles = slamRot;
		}

		public override string DebugStateDump()
		{
			return base.DebugStateDump() + " t: " + GetTargetTransform().gameObject.name + "\n";
		}

		public override void start()
		{
			base.start();
			mbDone = false;
			// If an earlier state cancelled this task, it ends at once with the OnCancel message.
			// Otherwise it dashes right away when the target can be attacked, and approaches it
			// when it cannot.
			if (checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurAttackStateInfo.mGetParamMessage))
			{
				stop(EnemyLogicTypes.MessageConditionals.OnCancel);
				return;
			}
			else if (canAttack(mLogicCore, mCurWeapon))
			{
				mLogicCore.stopNavigation();
				changeState(kState_DashAttack);
			}
			else
			{
				changeState(kState_MoveTowardsTarget);
			}
		}

		public void setCurrentAttackState(int ix)
		{
			miAttackStateIx = ix;
			mCurAttackStateInfo = mLogicCore.getCurrentAttackBehavior().mAttackStates[ix];
			mCurWeapon = mLogicCore.getWeapon(ix);
		}
		
		public override void update()
		{
			if (!mbDone)
			{
				runStates();
			}
		}
		
		public override void abort()
		{
			mbWasAborted = true;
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
			// The slot is released only while the target still exists, but the index is reset
			// either way.
			if (miTargetSlotIx != -1)
			{
				Transform t = GetTargetTransform();
				if (t != null)
				{
					Utils.releaseSlotInTransform(mLogicCore.transform, t, miTargetSlotIx);
				}
			}
			miTargetSlotIx = -1;

			// Only a server or an offline peer clears the target. Connected clients keep the
			// target they got from the synced stream.
			if(Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Disconnected) 
				SetTargetTransform(null);
		}

		void checkStopType(EnemyLogicTypes.MessageConditionals message)
		{
			// Sends only the first message whose condition matches the exit reason. If none
			// matches, nothing is sent.
			foreach (EnemyLogicTypes.StateMessage sm in mCurAttackStateInfo.mSetParamMessage)
			{
				if (message == sm.mCondition)
				{
					mLogicCore.sendStateMessage(sm.mName, sm.mValue);
					break;
				}
			}
		}

		void stop(EnemyLogicTypes.MessageConditionals message)
		{
			// The message goes out before the target and events are reset, so the exit is reported
			// while the task's state is still intact.
			checkStopType(message);
			resetCurrentTarget();
			mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
			mLogicCore.resetAllEvents();
			mLogicCore.stopNavigation();
			changeState(kState_Done);
		}

		bool isValidTarget()
		{
			if (mbTargetMustBeValidated)
			{
				Transform targetTransform = GetTargetTransform();
				GameObject obj = targetTransform != null ? targetTransform.gameObject : null;
				if(obj == null)
				{
					return false;
				}
			}
			return true;
		}

		void updateTargetPositionToTrack()
		{
			mbTrackTarget = false;
			// Tracking runs only during the first mfTrackTargetTime seconds of the current state.
			// For example, with 0.5, the aim point follows the enemy for half a second and then
			// stays frozen for the rest of the dash. A value of 0 or less leaves mTargetPosition
			// unchanged.
			if (mCurAttackStateInfo.mfTrackTargetTime > 0.0f)
			{
				if (currentStateTime() <= mCurAttackStateInfo.mfTrackTargetTime)
				{
					Transform t = GetTargetTransform();
					if (t != null)
					{
						mbTrackTarget = true;
						mTargetPosition = mLogicCore.getEnemyPos();
						mTargetDir = t.forward;
					}
				}
			}
		}

		//
		// movement toward target state
		//
		void stateMoveTowardsTarget(bool bFirstFrame)
		{
			Transform targetTransform = GetTargetTransform();
			if (targetTransform == null)
			{
				stop(EnemyLogicTypes.MessageConditionals.OnExit); // switch state to something else
				return;
			}

			Vector3 targetPos = targetTransform.position;

			if (bFirstFrame && isValidTarget())
			{
				float speed = mCurAttackStateInfo.mfMovementSpeed * GetRandomRange(0.95f, 1.05f);
				if (mLogicCore.mScaleMovement)
				{
					speed *= mLogicCore.mfScale;
				}
				mLogicCore.startNavigation(targetPos, speed);
				int anim = EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miLocomotionStates);
				mAnimComponent.SetInteger(AnimationStates.sAnimationState, anim);
				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[anim];
				mfNavRefreshDelay = 1.0f;
			}

			mLogicCore.updateTargetHeadLookAt(targetTransform);

			// A squared distance below 100 means within 10 units. A result of -1 means every slot
			// around the target is taken.
			if (mLogicCore.useTargetSlots() && miTargetSlotIx == -1 && Utils.distanceSquared(mLogicCore.transform.position, targetPos) < 100)
			{
				miTargetSlotIx = Utils.reserveSlotInTransform(mLogicCore.transform, targetTransform);
				if (miTargetSlotIx == -1)
				{
					stop(EnemyLogicTypes.MessageConditionals.OnExit); // something else picked the last slot
					return;
				}
			}

			if (canAttack(mLogicCore, mCurWeapon))
			{
				mLogicCore.stopNavigation();
				changeState(kState_DashAttack);
			}
			else
			{
				// When no valid path exists, the target is recorded as unroutable for this core
				// before the task exits.
				if (!mLogicCore.pathValid())
				{
					mLogicCore.registerUnroutableInstance(GetTargetObject());
					stop(EnemyLogicTypes.MessageConditionals.OnExit);
					return;
				}

				if (mLogicCore.navigationDone(1.0f) || !isValidTarget())
				{
					stop(EnemyLogicTypes.MessageConditionals.OnExit); // switch state to something else
					return;
				}

				mfNavRefreshDelay -= Time.deltaTime;
				if (mfNavRefreshDelay <= 0.0f)
				{
					bool foundTarget = true;
					// Retargeting is tried only while the weapon can fire. Otherwise the refresh
					// ends the task.
					if (mCurWeapon.canFire())
					{
						EnemyLogicTypes.AttackBehavior a = mLogicCore.getCurrentAttackBehavior();
						if (mLogicCore.setupCurrentTarget(a.meTargetTypes, a.mfRadius))
						{
							foundTarget = false;
							changeState(kState_MoveTowardsTarget);
						}
					}
					if (foundTarget)
					{
						stop(EnemyLogicTypes.MessageConditionals.OnExit);
						return;
					}
				}
			}
		}

		//
		// dash attack state
		//
		void stateDashAttack(bool bFirstFrame)
		{
			if (bFirstFrame)
			{
				mbFireWeapon = true;

				mCurWeapon.onBeginAttack(mLogicCore.transform);

				int anim = EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miAnimationStates);
				mAnimComponent.SetInteger(AnimationStates.sAnimationState, anim);
				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[anim];
				mLogicCore.copyWeaponData(mCurWeapon);

				// Once the dash begins, the head stops following the target and looks straight
				// ahead.
				mLogicCore.setHeadLookAtStraightAhead();
			}

			//
			// track target in the specified time
			//
			if (mbFireWeapon)
			{
				updateTargetPositionToTrack();
				if (mbTrackTarget)
				{
					Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, 10.0f);
				}
			}

			//
			// fire weapon right away rather than waiting for animation
			//
			if (mbFireWeapon && inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurWeapon.mAttackInfo.mProjectileFireTime))
			{
				// The dash goal is the direction from this transform to the aim point, scaled by
				// the weapon's range and added to the current position.
				Vector3 overdriveTarget = mTransform.position + Utils.direction(mTransform.position, mTargetPosition) * mCurWeapon.mAttackInfo.mRange;
				beginDashForward(overdriveTarget);
				mbFireWeapon = false;
				// Fires at the aim point with no target transform, and passes the core's override
				// hitbox layer.
				mCurWeapon.fire(mLogicCore.transform, mLogicCore.mWeaponJoint.transform, Vector3.zero, mTargetPosition, true, null, mLogicCore.getOverrideHitboxLayer());
				mCurWeapon.onEndAttack(mLogicCore.transform);
				if (mCurAttackStateInfo.mCoolOffTimer != null)
				{
					mLogicCore.startCoolOffTimer(mCurAttackStateInfo.mCoolOffTimer.mId, mCurAttackStateInfo.mCoolOffTimer.mfDuration);
				}
			}

			// Movement starts only after firing. When it reports done, the task moves to DashEnd.
			if (!mbFireWeapon && dashAttackMove())
			{
				changeState(kState_DashEnd);
				return;
			}
		}

		void stateDashEnd(bool bFirstFrame)
		{
			if (bFirstFrame)
			{
				mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
				mLogicCore.stopNavigation();
			}

			if (mAnimComponent.IsInTransition(0))
			{
				// Waits until layer 0 is transitioning into the default state, then ends the task
				// with OnExit.
				if (mAnimComponent.GetNextAnimatorStateInfo(0).nameHash == mLogicCore.animatorDefaultStateNameHash())
				{
					stop(EnemyLogicTypes.MessageConditionals.OnExit);
				}
			}
		}

		//
		// done state
		//
		void stateDone(bool bFirstFrame)
		{
			if (bFirstFrame)
			{
				mbDone = true;
			}
		}

		void beginDashForward(Vector3 targetPos)
		{
			// The dash time limit is distance divided by projectile speed. For example, 30 units
			// at a speed of 60 gives 0.5 seconds.
			mfDashDuration = Vector3.Distance(mTransform.position, targetPos) / mCurWeapon.mAttackInfo.mProjectileSpeed;
			mDashTargetPos = targetPos;

			
			mfOrigAcceleration = mNavMeshAgent.acceleration;
			// A high acceleration makes the agent reach dash speed almost at once.
			mNavMeshAgent.acceleration		= 100.0f;
		}

		bool dashAttackMove()
		{
			bool done		= false;

			Vector3 pos			= mTransform.position;
			Vector3 overdrive	= mDashTargetPos;
			// Flattening the goal to the current height keeps the dash horizontal.
			overdrive.y			= pos.y;

			Vector3 dir			= Utils.direction(pos, overdrive);
			// Each frame's step is projectile speed times frame time along the direction. For
			// example, a speed of 60 at 0.016 seconds gives 0.96 units for a unit-length
			// direction.
			dir = dir * mCurWeapon.mAttackInfo.mProjectileSpeed * Time.deltaTime;

			mNavMeshAgent.Move(dir);

			pos = mTransform.position;

			mfDashDuration -= Time.deltaTime;
			// The dash ends within 3 units of the goal or when its time runs out, whichever comes
			// first, so a blocked agent still finishes.
			if (Vector3.Distance(pos, overdrive) < 3.0f || mfDashDuration <= 0.0f)
			{
				done = true;
			}

			return done;
		}


	}
}
