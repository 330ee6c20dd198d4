/*
 * Walks the enemy toward its target transform, or toward an explicit position given through
 * setTargetPosition. With a NavMeshAgent, the goal is snapped to the navmesh within 10 units and
 * passed to startNavigation at a jittered, optionally scaled speed, and the task ends when
 * navigationDone(1f) reports arrival. Without an agent, the transform is lerped from its start to
 * a point short of the target by the lead distance. That movement is sine-eased over a duration of
 * distance divided by speed. stop resets the animation integer and the target position, so a
 * position set before start is used for one walk only.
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
 	// Task_DirectedWalk
	//


	public class Task_DirectedWalk : Task_LogicSystem {

		const int kState_DirectedWalk 	= 4;
		const int kState_Done 			= 6;
		Vector3 		mStartPosition;
		float 			mfInterpTime;
		float 			mfDuration;

		Vector3			mNoNavTargetPos;

		float			mfOverrideSpeed;

 		public Task_DirectedWalk() {
 		}

 		public override void initialize( Transform transform, Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id) {

			base.initialize(transform, anim, navAgent, logicCore, id);

			registerStateHandler( kState_DirectedWalk, 	new stateHandler( stateDirectedWalk 	) );
			registerStateHandler(kState_Done, 			new stateHandler( stateDone	));
		}

 		public override void start() {
 			base.start();
 			mfInterpTime = 0f;
 			mfDuration = 0f;

 			mNoNavTargetPos = Vector3.zero;

 			// The walk is cancelled at once if the previous state cancelled it or if there is no
 			// target.
 			if (checkIfTaskCancelledByPreviousState( ref mLogicCore, mCurIdleStateInfo.mGetParamMessage) == true ||
 				GetTargetTransform() == null) {
 				stop(MessageConditionals.OnCancel);
 			}
 			else {
 				changeState( kState_DirectedWalk );
 			}
 		}

 		public override void abort() {
 			mbWasAborted = true;
 			stop(MessageConditionals.Aborted);
 		}

		void stateDirectedWalk( bool bFirstFrame ) {

			Transform t = GetTargetTransform();
			if (t == null) {
				stop(MessageConditionals.OnCancel);
				return;
			}

			if (bFirstFrame == true) {

				// An override speed is used only when it is positive; otherwise the idle state's
				// movement speed applies.
				float fSpeed = mfOverrideSpeed > 0f ? mfOverrideSpeed : mCurIdleStateInfo.mfMovementSpeed;

				mStartPosition = mLogicCore.transform.position;

				int iAnimState = EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
				mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);
				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

				mfInterpTime = 0f;
				if (mNavMeshAgent != null) {
					// A zero vector means no explicit target, so a position set to exactly the
					// origin is treated as unset and the target transform is used instead.
					if (mTargetPosition == Vector3.zero) {
						mTargetPosition = t.position;
					}

					UnityEngine.NavMeshHit navMeshHit;
					if (UnityEngine.NavMesh.SamplePosition(mTargetPosition, out navMeshHit, 10.0f, int.MaxValue)) {
						// Example: speed 4, jitter 1.02 and scale 1.5 give 6.12. The jitter and
						// scale apply only on the navmesh path.
						fSpeed *= GetRandomRange(0.95f, 1.05f);
						if (mLogicCore.mScaleMovement) {
							fSpeed *= mLogicCore.mfScale;
						}
						mLogicCore.startNavigation(navMeshHit.position, fSpeed);
					}
				}
				else {
					float dist = Utils.distanceXZ(t.position, mStartPosition);
					if (mCurIdleStateInfo.mfTargetLeadDistance != 0) {
						// Example: start at the origin, target 10 units away on XZ, lead 2. The
						// goal is the point 8 units along the direction to the target.
						mNoNavTargetPos = mStartPosition + (t.position - mStartPosition).normalized * (dist- mCurIdleStateInfo.mfTargetLeadDistance);
					}
					else {
						mNoNavTargetPos = t.position;
					}
					// In the example above, at speed 4 this gives 8 / 4 = 2 seconds of
					// interpolation.
					mfDuration = Utils.distanceXZ(mStartPosition, mNoNavTargetPos) / fSpeed;
				}
			}

			updateTargetPositionToTrack();

			if (mbTrackTarget == true) {
				mLogicCore.updateTargetHeadLookAt(mNavMeshAgent != null ? mTargetPosition : mNoNavTargetPos);
				// The head look-at receives the unflattened point first; the stored target height
				// is then pinned to the start height.
				mTargetPosition.y = mStartPosition.y;
			}

			if (mNavMeshAgent == null ) {

				Utils.faceTargetPos(mLogicCore.transform, mNoNavTargetPos, 2f);

				// Interp version.
				mfInterpTime += Time.deltaTime;
				mfInterpTime = Mathf.Clamp(mfInterpTime, 0.0f, mfDuration);

				// A zero duration happens when the goal coincides with the start. It gives a
				// factor of 1, so the walk ends on its first frame.
				float interpFactor = mfDuration > 0f ? mfInterpTime / mfDuration : 1f;
				interpFactor = Utils.SineEaseInOut(0.0f, 1.0f, interpFactor, 1.0f);
				mLogicCore.transform.position = Vector3.Lerp(mStartPosition, mNoNavTargetPos, interpFactor);

				bool bInterpDone = interpFactor >= 1f;
				if (bInterpDone == true) {
					stop(MessageConditionals.OnExit);
				}
			}
			else {
				if (mLogicCore.navigationDone(1f) == true) {
					stop(MessageConditionals.OnExit);
					// Finish actions run only on the navmesh path, after the task has already
					// switched to done.
					executeFinishActions();
					mTargetPosition = Vector3.zero;
				}
			}
		}

		void stateDone( bool bFirstFrame ) {
			mbDone = true;
		}

 		public override void stop(MessageConditionals message) {

			base.stop(message);

			mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
			// Clearing the position here makes the next start fall back to the target transform
			// unless setTargetPosition is called again.
			mTargetPosition = Vector3.zero;
			changeState(kState_Done);
		}

		public void setTargetPosition(Vector3 pos) {
			mTargetPosition = pos;
		}

		public void setOverrideSpeed(float speed) {
			mfOverrideSpeed = speed;
		}
	}
}
