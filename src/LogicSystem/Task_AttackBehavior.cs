/*
 * Drives one enemy attack as a per-frame state machine: it approaches a target or a location, then
 * runs an attack state, then finishes. initialize wires each state constant to a handler through
 * the base Task, and update calls runStates until the Done state sets mbDone. stop is the common
 * exit: it resets the animation parameter, halts navigation and switches to Done. GetTaskState and
 * SetTaskStateFromStream carry the target across the network as a player GUID string.
 */
using UnityEngine;

namespace LogicSystem
{
	public class Task_AttackBehavior : Task
	{
		const int kState_MoveTowardsTarget	= 0;
		const int kState_MeleeAttack		= 1;
		const int kState_DashAttack			= 2;
		const int kState_AmbientAttack		= 3;
		const int kState_RangeAttack		= 4;
		const int kState_GotoLocation		= 5;
		const int kState_Done				= 6;

		Animator mAnimComponent;
		NavMeshAgent mNavMeshAgent;
		Transform mTransform;
		LogicCore mLogicCore;

		bool mbDone;
		bool mbWasAborted;
		EnemyLogicTypes.LogicInfo mLogicInfo;

		float mfTimeout;
		float mfNavRefreshDelay;

		EnemyLogicTypes.AttackState mCurAttackStateInfo;
		int miCurBehaviorEntry = -1;
		int miBehaviorEntryDir = 1;

		Vector3 mGotoLocation;

		Weapon mCurWeapon;
		bool mbFireWeapon;

		/// <summary>
		/// When this is false, isValidTarget accepts any object, including null.
		/// </summary>
		bool mbTargetMustBeValidated		= true;
		/// <summary>
		/// Index of the state entered once the approach or goto-location movement succeeds.
		/// </summary>
		int miStateAfterMoveToTarget		= -1;
		/// <summary>
		/// Slot reserved around the target player; -1 means none is held.
		/// </summary>
		int miTargetSlotIx					= -1;

		public Task_AttackBehavior()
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
			registerStateHandler(kState_MeleeAttack,	stateMeleeAttack);
            registerStateHandler(kState_DashAttack,		stateDashAttack);
            registerStateHandler(kState_AmbientAttack,	stateAmbientAttack);
            registerStateHandler(kState_RangeAttack,	stateRangeAttack);
            registerStateHandler(kState_GotoLocation,	stateGotoLocation);
			
			registerStateHandler(kState_Done,			stateDone);
		}

		/* 
		 * get/set task state is used for multiplayer support where we use an rpc to set the current task state to something valid 
		 */
		public override byte[] GetTaskState()
		{
			mParamPacket.Clear();
			string guid = string.Empty;
			Transform targetTransform = GetTargetTransform();
			if (targetTransform != null)
			{
				// The GUID stays empty when there is no target, so the receiver resolves no player
				// and sets a null target.
				guid = PlayerManager.GetInstance().GetNetworkGUIDByTransform(targetTransform);
			}

			mParamPacket.AddStringParam(guid);
			return mParamPacket.GetStream();
		}

		public override void SetTaskStateFromStream(byte[] b)
		{
			mParamPacket.AddParamsFromStream(b);
			string guid = mParamPacket.GetStringParam();
			// An unknown or empty GUID gives a null controller, and then a null target through
			// setup.
			PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);

			Transform playerTransform = null;
			if (playerController != null)
			{
				playerTransform = playerController.getPlayerTransform();
			}

			setup(playerTransform);
		}

		public void setup(Transform t)
		{
			SetTargetTransform(t);
		}

		public override string DebugStateDump()
		{
			return base.DebugStateDump() + " t: " + GetTargetTransform().gameObject.name + "\n";
		}

		public override void start()
		{
			base.start();
			mbDone = false;
			
			// A zero timeout leaves every timeout countdown switched off, because the states only
			// count down while it is positive.
			mfTimeout = 0.0f;

			miCurBehaviorEntry = -1;
			miBehaviorEntryDir = 1;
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
			stop();
		}
		
		public override bool done()
		{
			return mbDone;
		}

		public bool wasAborted()
		{
			return mbWasAborted;
		}
		
		void stop()
		{
			// Animation parameter 0 sends the animator back toward its default state before the
			// task enters Done.
			mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
			mLogicCore.stopNavigation();
			changeState(kState_Done);
		}

		bool isValidTarget(GameObject obj)
		{
			if (mbTargetMustBeValidated && obj == null)
			{
				return false;
			}
			return true;
		}

		//
		// movement toward target state
		//
		void stateMoveTowardsTarget(bool bFirstFrame)
		{
			bool timeout = false;
			// Navigation aims at the target's position on the first frame only; later frames do
			// not re-aim it.
			if (bFirstFrame && isValidTarget(GetTargetTransform() != null ? GetTargetTransform().gameObject : null))
			{
				// Speed is jittered by plus or minus 5 percent, then scaled. For example, a base
				// speed of 4 becomes 3.8 to 4.2, and with mfScale 2 it becomes 7.6 to 8.4.
				float speed = mCurAttackStateInfo.mfMovementSpeed * GetRandomRange(0.95f, 1.05f);
				if (mLogicCore.mScaleMovement)
				{
					speed *= mLogicCore.mfScale;
				}
				mLogicCore.startNavigation(GetTargetTransform().position, speed);
				int state = EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miLocomotionStates);
				mAnimComponent.SetInteger(AnimationStates.sAnimationState, state);
				// Stores the animator state hash for the chosen integer state so the other helpers
				// can test which state is playing.
				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[state];
				mfNavRefreshDelay = 1.0f;
			}

			// The approach ends once navigation is within 1.0 of its goal or the target stops
			// being valid.
			if (mLogicCore.navigationDone(1.0f) || !isValidTarget(GetTargetTransform() != null ? GetTargetTransform().gameObject : null))
			{
				stop(); // switch state to something else
				return;
			}

			mLogicCore.updateTargetHeadLookAt(GetTargetTransform());

			if (mfTimeout > 0.0f)
			{
				mfTimeout -= Time.deltaTime;
				if (mfTimeout <= 0.0f)
				{
					timeout = true;
				}
			}

			// A squared distance below 100 means within 10 units. The slot is reserved only once
			// per approach, and a result of -1 means no slot was free.
			if (mLogicCore.useTargetSlots() && miTargetSlotIx == -1 && Utils.distanceSquared(mLogicCore.transform.position, GetTargetTransform().position) < 100)
			{
				miTargetSlotIx = PlayerManager.GetInstance().reserveSlotInPlayer(mLogicCore.transform, GetTargetTransform());
				if (miTargetSlotIx == -1)
				{
					stop(); // something else picked the last slot
					return;
				}
			}

			if (canAttack(mLogicCore, mCurWeapon))
			{
				mLogicCore.stopNavigation();
				changeState(miStateAfterMoveToTarget);
			}
			else
			{
				// When the target is not yet attackable, the task asks the logic core for a target
				// once every second. A true result re-enters this state, and a false result stops
				// the task.
				mfNavRefreshDelay -= Time.deltaTime;
				if (mfNavRefreshDelay <= 0.0f)
				{
					bool foundTarget = true;
					EnemyLogicTypes.AttackBehavior a = mLogicCore.getCurrentAttackBehavior();
					if (mLogicCore.setupCurrentTarget(a.meTargetTypes, a.mfRadius))
					{
						foundTarget = false;
						changeState(kState_MoveTowardsTarget);
					}
					if (foundTarget)
					{
						stop();
					}
				}
			}

			if (timeout)
			{
				stop();
			}
		}

		//
		// goto location state
		//
		void stateGotoLocation(bool bFirstFrame)
		{
			bool timeout = false;
			if (bFirstFrame)
			{
				NavMeshHit navMeshHit;
				// Snaps the goto point to the nearest navmesh position within 10 units, searching
				// every area mask. If no point is found, the task stops.
				if (NavMesh.SamplePosition(mGotoLocation, out navMeshHit, 10.0f, int.MaxValue))
				{
					float speed = mCurAttackStateInfo.mfMovementSpeed * GetRandomRange(0.95f, 1.05f);
					if (mLogicCore.mScaleMovement)
					{
						speed *= mLogicCore.mfScale;
					}

					mLogicCore.startNavigation(navMeshHit.position, speed);
					int state = EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miLocomotionStates);
					mAnimComponent.SetInteger(AnimationStates.sAnimationState, state);
					miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[state];
				}
				else
				{
					stop();
					return;
				}
			}

			mLogicCore.updateRandomHeadLookAt();

			if (mfTimeout > 0.0f)
			{
				mfTimeout -= Time.deltaTime;
				if (mfTimeout <= 0.0f)
				{
					timeout = true;
				}
			}

			// Arrival within 1.0 of the navmesh point counts as reaching it and moves the task on
			// to the configured follow-up state.
			if (mLogicCore.navigationDone(1.0f))
			{
				mLogicCore.stopNavigation();
				changeState(miStateAfterMoveToTarget);
			}

			if (timeout)
			{
				stop();
			}
		}

		//
		// melee attack state
		//
		void stateMeleeAttack(bool bFirstFrame)
		{
			bool timeout = false;
			if (bFirstFrame)
			{
				// Arms a single shot for this pass through the state. It is cleared when the
				// weapon fires, so the shot happens only once.
				mbFireWeapon = true;

				mCurWeapon.onBeginAttack(mLogicCore.transform);

				int anim = EnemyLogicTypes.getRandomAnimationState(mCurAttackStateInfo.miAnimationStates);
				mAnimComponent.SetInteger(AnimationStates.sAnimationState, anim);
				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[anim];

				// Passes the parameter, the value 0 and the chosen state hash to the base helper
				// for handling after the animator changes state.
				resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);

				mLogicCore.copyWeaponData(mCurWeapon);
			}

			Transform targetTransform = GetTargetTransform();
			if (targetTransform != null)
			{
				//
				// face target, reevaluate if pitch/yaw allowable for melee attack
				//
				Utils.faceTargetPos(mLogicCore.transform, targetTransform.position);
			}

			// The attack is cancelled as soon as the target can no longer be attacked, checked
			// after turning to face it.
			if (!canAttack(mLogicCore, mCurWeapon))
			{
				stop();
				return;
			}

			//
			// fire weapon right away rather than waiting for animation
			//
			if (mbFireWeapon && inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurWeapon.mAttackInfo.mProjectileFireTime))
			{
				mbFireWeapon = false;
				mCurWeapon.fire(mLogicCore.transform, mLogicCore.mWeaponJoint.transform, Vector3.zero, mLogicCore.getEnemyPos(), true, GetTargetTransform());
				mCurWeapon.onEndAttack(mLogicCore.transform);
			}

			if (currentAnimStateIsChangingToDefault(miCurAnimStateNameHash))
			{
			}

			if (mfTimeout > 0.0f)
			{
				mfTimeout -= Time.deltaTime;
				if (mfTimeout <= 0.0f)
				{
					timeout = true;
				}
			}
		}


		//
		// range attack state
		//
		void stateRangeAttack(bool bFirstFrame)
		{
			if (bFirstFrame)
			{
			}
		}

		//
		// dash attack state
		//
		void stateDashAttack(bool bFirstFrame)
		{
			if (bFirstFrame)
			{
			}
		}

		//
		// ambient state
		//
		void stateAmbientAttack(bool bFirstFrame)
		{
			if (bFirstFrame)
			{
			}
		}

		//
		// done state
		//
		void stateDone(bool bFirstFrame)
		{
			if (bFirstFrame)
			{
				// Setting mbDone here makes update stop calling runStates and makes done report
				// true.
				mbDone = true;
			}
		}
	}
}
