/*
 * Moves the enemy toward its current follow target until it is within a leash radius picked at
 * start. With a NavMeshAgent, the first frame starts navigation, and every 0.5 s
 * setupCurrentTarget is re-run with the follow behavior's target types. A successful retarget
 * re-enters the follow state, and a failed one ends the task. Without an agent, the enemy steps
 * each frame straight toward a point 2.5 units above the target at the idle state's speed. stop
 * tells the logic core that following is done and resets the animation integer.
 */
using UnityEngine;
using static EnemyLogicTypes;

namespace LogicSystem {
    /////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////
    ////////////////////////
    //
    //
 	//
 	// Task_Follow
	//


	public class Task_Follow : Task_LogicSystem {

		const int kState_Follow 	= 4;
		const int kState_Done 		= 6;
		Vector3 		mStartPosition;
		float			mfNavRefreshDelay;
		float			mfReturnRadius;

		bool 			mbTargetMustBeValidated = true;

 		public Task_Follow() {
 		}

 		public override void initialize( Transform transform, Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id) {

			base.initialize(transform, anim, navAgent, logicCore, id);

			registerStateHandler( kState_Follow, 	new stateHandler( stateFollow 	) );
			registerStateHandler(kState_Done, 	new stateHandler( stateDone		));
		}

 		public override void start() {
 			base.start();

 			if (checkIfTaskCancelledByPreviousState( ref mLogicCore, mCurIdleStateInfo.mGetParamMessage) == true ||
 				GetTargetTransform() == null) {
 				stop(MessageConditionals.OnCancel);
 			}
 			else {
 				FollowBehavior fb = mLogicCore.getCurrentFollowBehavior();
 				// Example: a leash of 2 to 4 might give 3.1. That value is the navigationDone
 				// radius on the navmesh path, and its square, 9.61, is the XZ threshold on the
 				// direct path.
 				mfReturnRadius = UnityEngine.Random.Range(fb.mLeash.GetMinRadius(), fb.mLeash.GetMaxRadius() );
 				changeState( kState_Follow );
			}
 		}

 		public override void abort() {
 			mbWasAborted = true;
 			stop(MessageConditionals.Aborted);
 		}

 		public override void setCurrentIdleState(int entry, bool bInCombat, bool bIsIntroDone, bool bIsFleeing) {
			miCurIdleStateIx = entry;
			mbInCombat = bInCombat;
			mbIntroDone = bIsIntroDone;

			// Idle state info comes from the follow behavior's own list, so entry must be a valid
			// index into mIdleStates.
			mCurIdleStateInfo = mLogicCore.getCurrentFollowBehavior().mIdleStates[entry];
		}

		bool isValidTarget(GameObject obj) {

			// When validation is off, any object passes, including null.
			if (mbTargetMustBeValidated == true) {
				if (obj == null) {
					return false;
				}
			}
			return true;
		}

		void stateFollow( bool bFirstFrame ) {

			Transform t = GetTargetTransform();
			if (t == null) {
				stop(MessageConditionals.OnExit);
				return;
			}

			Vector3 targetPosition = t.position;

			float fSpeed = 0f;
			if (bFirstFrame == true) {
				mStartPosition = mLogicCore.transform.position;

				// For an invalid target the first frame starts no navigation or animation, and
				// mfNavRefreshDelay keeps whatever value it had before.
				if (isValidTarget(t.gameObject))
				{
					fSpeed = mCurIdleStateInfo.mfMovementSpeed * GetRandomRange(0.95f, 1.05f);
					if (mLogicCore.mScaleMovement) {
						fSpeed *= mLogicCore.mfScale;
					}
					if (mNavMeshAgent != null) {
						mLogicCore.startNavigation(targetPosition, fSpeed);
					}

					int iAnimState = EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
					mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);
					miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

					mfNavRefreshDelay = 0.5f;
				}
			}

			if (mNavMeshAgent != null) {

				mLogicCore.updateTargetHeadLookAt(t);

				// Arrival within the leash radius, or the target failing validation, ends the
				// follow before any refresh is attempted.
				if (mLogicCore.navigationDone(mfReturnRadius) || isValidTarget(t.gameObject) == false) {
					stop(MessageConditionals.OnExit);
					return;
				}

				mfNavRefreshDelay -= Time.deltaTime;
				if (mfNavRefreshDelay <= 0f) {
					bool bExitOut = true;

					// The search range of 100000 means the retarget depends on the target types,
					// not on distance.
					if (mLogicCore.setupCurrentTarget(mLogicCore.getCurrentFollowBehavior().meTargetTypes, 100000f) == true) {
					bExitOut = false;
					changeState(kState_Follow);
					}

					if (bExitOut == true) {
						stop(MessageConditionals.OnExit);
						return;
					}

				}

			}
			else { // POOR MAN'S DIRECT FOLLOW
				// The raised point is used for facing, head look-at and movement. The arrival test
				// uses only X and Z, so the added height does not affect it.
				targetPosition.y += 2.5f;
				Utils.faceTargetPos(mLogicCore.transform, targetPosition, 5f);
				mLogicCore.updateTargetHeadLookAt(targetPosition);

				bool bDone = Utils.distanceSquaredXZ(mLogicCore.transform.position, targetPosition) < mfReturnRadius * mfReturnRadius;
				if (bDone == false) {

					Vector3 delta = (targetPosition - mLogicCore.transform.position).normalized;
					// Example: speed 3 at a 0.02 s frame moves 0.06 units. The direct path applies
					// neither the speed jitter nor mfScale.
					delta = delta * (Time.deltaTime * mCurIdleStateInfo.mfMovementSpeed);

					mLogicCore.transform.position = mLogicCore.transform.position + delta;
				}
				else {
					stop(MessageConditionals.OnExit);
				}
			}
		}

		void stateDone( bool bFirstFrame ) {
			mbDone = true;
		}

 		public override void stop(MessageConditionals message) {

			base.stop(message);
			// The core is told following ended before the state switches to done, on every exit
			// path including abort and cancel.
			mLogicCore.DoneFollowing();
			mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
			changeState(kState_Done);
		}
	}
}
