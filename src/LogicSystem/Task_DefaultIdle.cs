/*
 * Holds an enemy in its default animation state for a fixed two seconds, then stops navigation and
 * marks itself done. Its network state carries only the target's network id, which
 * SetTaskStateFromStream turns back into a target transform through setup. initialize must run
 * first, because it caches the animator and logic info and registers the idle and done handlers.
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
 	// Task_DefaultIdle
 	// - Idle.
	//


	public class Task_DefaultIdle : Task {

		const int kState_Idle 		= 0;
		const int kState_Done 		= 6;

		Animator 					mAnimComponent;
		UnityEngine.NavMeshAgent			mNavMeshAgent;
		Transform					mTransform;
		LogicCore					mLogicCore;

		bool 						mbDone;
 		bool 						mbWasAborted;

 		EnemyLogicTypes.LogicInfo	mLogicInfo;
 		float 						mfTimeout;

 		public Task_DefaultIdle() {
 		}

		public void initialize( Transform transform, Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id) {

			SetTaskID(id);

			mAnimComponent = anim;
			mNavMeshAgent  = navAgent;
			mTransform     = transform;
			mLogicCore     = logicCore;

			mLogicInfo     = mLogicCore.getLogicInfo();

			initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());

			registerStateHandler( kState_Idle, 	new stateHandler( stateIdle 	) );
			registerStateHandler(kState_Done, 	new stateHandler( stateDone		));
		}

		public override byte[] GetTaskState() {
			mParamPacket.Clear();

			// Stays empty when there is no target. A lookup that finds no player controller on the
			// reading side results in a null target.
			string sTargetId = string.Empty;
			Transform t = GetTargetTransform();
			if (t != null) {
				sTargetId = PlayerManager.GetInstance().GetNetworkGUIDByTransform(t);
			}
			mParamPacket.AddStringParam( sTargetId );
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
			setup(t);
		}

		public void setup(Transform t) {
			SetTargetTransform(t);
		}

		public override string DebugStateDump() {
			Transform t = GetTargetTransform();
			return base.DebugStateDump() + " t: " + (t != null ? t.gameObject.name : "null") + "\n";
		}

 		public override void start() {
 			base.start();
 			mbDone = false;
			// The duration is fixed and does not come from the logic info. At 60 fps it lasts
			// about 120 frames.
			mfTimeout = 2f;
 			changeState( kState_Idle );
 		}

 		public override void update() {
 			// Once done is set, runStates is no longer called, so the done handler's flag is final
 			// until the next start.
 			if (mbDone == false) {
 				runStates();
 			}
 		}

 		public override void abort() {
 			mbWasAborted = true;
 			// An abort ends the task the same way a timeout does. wasAborted is the only way to
 			// tell the two apart afterwards.
 			stop();
 		}

 		public override bool done() {
 			return mbDone;
 		}

 		public bool wasAborted() {
			return mbWasAborted;
  		}

		void stateIdle( bool bFirstFrame ) {
			if (bFirstFrame == true)
				mAnimComponent.SetInteger(AnimationStates.sAnimationState, mLogicInfo.miDefaultState);

			mfTimeout -= Time.deltaTime;
			if (mfTimeout <= 0f) {
				stop ();
			}
		}

		void stateDone( bool bFirstFrame ) {
			mbDone = true;
		}

		/// <summary>
		/// Unlike Task_Death, ending an idle triggers no follow-up step on the logic core.
		/// </summary>
		void stop() {
			mLogicCore.stopNavigation();
			changeState(kState_Done);
		}
	}
}
