/*
 * Moves the owner along a straight, eased path from where it stands to the target transform's
 * position, then waits one second and finishes. initialize registers the three state handlers.
 * start either cancels at once or enters the patrol state. Every exit goes through stop, which
 * clears the animation parameter, passes the message to the base class and switches to the done
 * state, whose handler sets the done flag.
 */
namespace LogicSystem
{
	public class Task_Patrol : Task_LogicSystem
	{
		const int	kState_Patrol				=	5;
		const int	kState_HoldAtWaypoint		=	6;
		const int	kState_Done					=	10;

		UnityEngine.Vector3 mStartPos;
		UnityEngine.Vector3 mTargetPos;

		float mfTime;
		/// <summary>
		/// Shared by both active states: the patrol state stores its travel time here, and the hold
		/// state reuses it as a one-second countdown.
		/// </summary>
		float mfDuration;
		float mfSpeed;

		Weapon mCurWeapon;

		public Task_Patrol()
		{
		}
		
		public override void	initialize			(UnityEngine.Transform transform, UnityEngine.Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id)
		{
			base.initialize(transform, anim, navAgent, logicCore, id);
		
			registerStateHandler(kState_Patrol, statePatrol);
			registerStateHandler(kState_HoldAtWaypoint, stateHoldAtWaypoint);
			registerStateHandler(kState_Done, stateDone);
		}

		public override void start()
		{
			base.start();

			// The idle weapon is fetched before the cancel check, so it is already set when the
			// patrol state copies its data on entry.
			mCurWeapon = mLogicCore.getIdleWeapon(miCurIdleStateIx);

			if(checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurIdleStateInfo.mGetParamMessage))
			{
                // Early cancel state.
				stop(EnemyLogicTypes.MessageConditionals.OnCancel);
				return;
			}
			
			changeState(kState_Patrol);
		}

        public override void abort()
		{
			mbWasAborted = true;
			stop(EnemyLogicTypes.MessageConditionals.Aborted);
		}

		void statePatrol(bool bFirstFrame)
		{
			if(bFirstFrame)
			{
				// Start and target are captured once per leg, so a target that moves later does
				// not bend the path.
				mStartPos = mLogicCore.transform.position;
				mTargetPos = GetTargetTransform().position;

				mfTime = 0.0f;
				// Time to cover the XZ distance at the idle movement speed, e.g. 10 units at speed
				// 4 gives 2.5 seconds. A zero distance makes this zero and t below is then taken as 1.
				mfDuration = Utils.distanceXZ(mTargetPos, mStartPos) / mCurIdleStateInfo.mfMovementSpeed;

				mLogicCore.copyWeaponData(mCurWeapon);
			}

			Utils.faceTargetPos(mLogicCore.transform, mTargetPos, 2.0f);

			mfTime += UnityEngine.Time.deltaTime;
			// Clamping to mfDuration keeps the ratio at 1 or below, so a long frame cannot push
			// the lerp past the target.
			mfTime = UnityEngine.Mathf.Clamp(mfTime, 0.0f, mfDuration);
			float t = mfDuration > 0.0f ? mfTime/mfDuration : 1.0f;

			t = Utils.SineEaseInOut(0.0f, 1.0f, t, 1.0f);

			mLogicCore.transform.position = UnityEngine.Vector3.Lerp(mStartPos, mTargetPos, t);

			bool bDone = t >= 1.0f;

			if (bDone)
			{
				// The leg ends once the eased t reaches 1, and the one-second hold runs before
				// stop.
				changeState(kState_HoldAtWaypoint);
			}
		}

		// transition state.
		void stateHoldAtWaypoint(bool bFirstFrame)
		{
			if(bFirstFrame)
			{
				mfDuration = 1.0f;
			}

			mfDuration -= UnityEngine.Time.deltaTime;

			if(mfDuration <= 0.0f)
			{
				stop(EnemyLogicTypes.MessageConditionals.OnExit);
			}
		}

		// Transition state
		void stateDone(bool bFirstFrame)
		{
			mbDone = true;
		}

		public override void stop(EnemyLogicTypes.MessageConditionals message)
		{
			mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
			base.stop(message);
			// Switching to the done state after the base stop lets that state's handler set mbDone
			// on its next run.
			changeState(kState_Done);
		}
	}
}
