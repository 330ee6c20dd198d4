/*
 * Plays an enemy's death and then hands off to the logic core's post-death step. start arms a
 * timeout from the logic info and enters the death state, which sets the death animation integer
 * and trigger. The task ends when that timeout counts down to zero or, if there is no timeout,
 * once the death animation has passed 0.9 of its time. Ending stops navigation, switches to the
 * done state and calls doPostDeath. For network sync, GetTaskState writes the target's network id
 * and then the core's transform, and SetTaskStateFromStream reads them back in that order and
 * applies them through setup. initialize must run before start.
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
 	// Task_Death
 	// - Death.
	//


	public class Task_Death : Task {

		const int kState_Death 	= 0;
		const int kState_Done 	= 6;

		Animator 					mAnimComponent;
		UnityEngine.NavMeshAgent			mNavMeshAgent;
		Transform					mTransform;
		LogicCore					mLogicCore;

		bool 						mbDone;
 		bool 						mbWasAborted;

 		EnemyLogicTypes.LogicInfo	mLogicInfo;

 		/// <summary>
 		/// Seconds left before the death state forces stop. If it is zero or less when start runs,
 		/// the animation-time check decides the end instead.
 		/// </summary>
 		float						mfTimeout 		= 0f;

 		public Task_Death() {
 		}

		public void initialize( Transform transform, Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id) {

			SetTaskID(id);

			mAnimComponent = anim;
			mNavMeshAgent  = navAgent;
			mTransform     = transform;
			mLogicCore     = logicCore;

			// Cached once here; start reads mfDeathStateTimeOut from it, so start depends on
			// initialize having run.
			mLogicInfo     = mLogicCore.getLogicInfo();

			initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());

			registerStateHandler( kState_Death, 	new stateHandler( stateDeath 	) );
			registerStateHandler(kState_Done, 		new stateHandler( stateDone		));
		}

		public override byte[] GetTaskState() {
			mParamPacket.Clear();
			// An empty id is sent when there is no target. The reading side leaves the target null
			// whenever the player lookup returns no controller.
			string sTargetId = string.Empty;
			Transform t = GetTargetTransform();
			if (t != null) {
				sTargetId = PlayerManager.GetInstance().GetNetworkGUIDByTransform(t);
			}
			mParamPacket.AddStringParam( sTargetId );
			// The transform packet follows the string, and SetTaskStateFromStream must read the
			// two in this same order.
			addTransformPacket( mLogicCore.transform );
			return mParamPacket.GetStream();
		}

		public override void SetTaskStateFromStream(byte[] b) {

			mParamPacket.AddParamsFromStream(b);
			string playerId = mParamPacket.GetStringParam();

			PlayerController pc = PlayerManager.GetInstance().GetPlayerController(playerId);
			Transform t = null;
			if (pc != null) {
				t = pc.getPlayerTransform();
			}
			Vector3 slamPos = Vector3.zero;
			Vector3 slamRot = Vector3.zero;
			getTransformParams(out slamPos, out slamRot);

			setup(t, slamPos, slamRot);
		}

		public void setup(Transform t, Vector3 slamPos, Vector3 slamRot) {
			SetTargetTransform(t);
			// These are local values, so the pose is applied relative to the core's parent rather
			// than in world space.
			mLogicCore.transform.localPosition  = slamPos;
			mLogicCore.transform.localEulerAngles = slamRot;
		}

		public override string DebugStateDump() {
			Transform t = GetTargetTransform();
			return base.DebugStateDump() + " t: " + (t != null ? t.gameObject.name : "null") + "\n";
		}

 		public override void start() {
 			base.start();
 			mbDone = false;
 			mfTimeout = mLogicInfo.mfDeathStateTimeOut;
 			changeState( kState_Death );
 		}

 		public override void update() {
 			if (mbDone == false) {
 				runStates();
 			}
 		}

 		public override void abort() {
 			mbWasAborted = true;
 			stop();
 		}

 		public override bool done() {
 			return mbDone;
 		}

 		public bool wasAborted() {
			return mbWasAborted;
  		}

		/// <summary>
		/// Callers that check canAbort will not interrupt a death, but abort itself still ends the
		/// task through stop.
		/// </summary>
		public override bool canAbort() {
			return false;
		}

		void stateDeath( bool bFirstFrame ) {
			if (bFirstFrame == true) {
				int iAnimState 	= mLogicInfo.miDeathState;

				mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);

				// Converts the integer animation state into the name hash that the anim helpers
				// compare against. miDeathState must be a key in the map.
				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

				resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);
				setSpecificAnimState(miCurAnimStateNameHash);

				mAnimComponent.SetTrigger("death");

			}

			// Example: with a timeout of 1.5, stop runs on the first frame where the summed
			// deltaTime reaches 1.5 s. With a timeout of 0, only the animation reaching 0.9 ends
			// the state.
			if (mfTimeout > 0f) {
				mfTimeout -= Time.deltaTime;
				if (mfTimeout <= 0f) {
					stop();
				}
			}
			else if ( inAnimStateAndTimeElapsed(miCurAnimStateNameHash, 0.9f ) ) {
				stop ();
			}
		}

		void stateDone( bool bFirstFrame ) {
			mbDone = true;
		}

		void stop() {
			mLogicCore.stopNavigation();
			changeState(kState_Done);
			// Runs after the switch to the done state, so the task has already moved to
			// kState_Done when the post-death step begins.
			mLogicCore.doPostDeath();
		}
	}
}
