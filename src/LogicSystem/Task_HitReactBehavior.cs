/*
 * Runs an enemy's reaction to a hit. start picks one reaction state from the super flag and the
 * damage type, and each state drives the animator through miReactAnimState and its mapped name
 * hash. Normal and stun reactions wait for that animation to be entered and left. A pushback stun
 * navigates the enemy away at high speed, then may sleep. Freeze pauses the animator after a short
 * random delay until the weapon's freeze duration runs out. Sleep waits out the weapon's sleep
 * duration and then the default animation. A super react plays at the given animation speed while
 * the core stays in super attack mode. stop restores animator speed and agent acceleration, clears
 * events, swaps the frozen effect for its end effect, and marks the task done. setup or
 * SetTaskStateFromStream must fill the five reaction parameters before start.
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
 	// Task_HitReactBehavior
 	// - HitReact.
	//


	public class Task_HitReactBehavior : Task {

		const int kState_NormalHitReact 		= 1;
		const int kState_SuperHitReact			= 2;
		const int kState_StunHitReact			= 3;
		const int kState_PushBackStunHitReact	= 4;
		const int kState_SleepHitReact			= 5;
		const int kState_FreezeHitReact			= 6;
		const int kState_Done 					= 7;
		const int kState_SleepAfterPushback		= 8; // after pushback, we go here to wait a little bit before getting up.
		const int kState_WaitForIdle			= 9; // after pushback, we go here to wait for idle state.

		Animator 					mAnimComponent;
		UnityEngine.NavMeshAgent			mNavMeshAgent;
		Transform					mTransform;
		LogicCore					mLogicCore;
		EnemyLogicTypes.LogicInfo	mLogicInfo;

		bool 						mbDone;
 		bool 						mbWasAborted;
		bool						mSuperReact = false;
		/// <summary>
		/// Set to false on the first frame of the pushback, freeze, sleep and super states; stop
		/// sets it back to true.
		/// </summary>
		bool						mbCanAbort = true;

		Weapon.eHitType				mDamageType;

		int 						miReactAnimState;

		float						mfSuperAttackAnimSpeed;

		string						mHitBoxWeaponID;

		/// <summary>
		/// Stored squared so it can be compared with distanceSquared without a square root. For
		/// example, a 3 unit push is stored as 9.
		/// </summary>
		private float				mfPushbackDistanceSq;
		private Vector3				mPushbackStartPos;
		/// <summary>
		/// Shared countdown in seconds for the freeze, sleep and sleep-after-pushback states.
		/// </summary>
		private float				mfTimeOut = 0;

		/// <summary>
		/// Random delay, between 0 and 0.5 s, before the animator speed is set to zero in the
		/// freeze state.
		/// </summary>
		private float				mfFreezeStartTimer;
		/// <summary>
		/// Zero means no speed was captured, and stop only restores the animator speed when this
		/// value is positive.
		/// </summary>
		private float				mfOrigAnimSpeed;
		private float				mfOrigAcceleration;
		private GameObject			mFrozenFx;

 		public Task_HitReactBehavior() {
 		}

		public void initialize( Transform transform, Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id) {

			SetTaskID(id);

			mAnimComponent = anim;
			mNavMeshAgent  = navAgent;
			mTransform     = transform;
			mLogicCore     = logicCore;
			mLogicInfo     = mLogicCore.getLogicInfo();
			initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());

			registerStateHandler( kState_NormalHitReact, 	new stateHandler( stateNormalHitReact ) );
			registerStateHandler( kState_StunHitReact, 		new stateHandler( stateStunHitReact ) );
			registerStateHandler( kState_PushBackStunHitReact, 	new stateHandler( statePushbackStunHitReact ) );
			registerStateHandler( kState_SleepHitReact, 	new stateHandler( stateSleepHitReact ) );
			registerStateHandler( kState_FreezeHitReact, 	new stateHandler( stateFreezeHitReact ) );
			registerStateHandler( kState_SuperHitReact,		new stateHandler( stateSuperAttackReact) );
			registerStateHandler( kState_SleepAfterPushback,new stateHandler( stateSleepAfterPushback) );
			registerStateHandler (kState_WaitForIdle,		new stateHandler( stateWaitForIdle) );
			registerStateHandler(kState_Done, 				new stateHandler( stateDone));
		}


		/// <summary>
		/// The five values are written in a fixed order, which SetTaskStateFromStream reads back in
		/// the same order.
		/// </summary>
		public override byte[] GetTaskState() {
			mParamPacket.Clear();
			mParamPacket.AddBoolParam( mSuperReact );
			mParamPacket.AddIntParam( (int)mDamageType );
			mParamPacket.AddFloatParam( mfSuperAttackAnimSpeed );
			mParamPacket.AddStringParam( mHitBoxWeaponID );
			mParamPacket.AddIntParam( miReactAnimState );

			return mParamPacket.GetStream();
		}



		public override void SetTaskStateFromStream(byte[] b) {
			mParamPacket.AddParamsFromStream(b);
			bool    superReact = mParamPacket.GetBoolParam();
			Weapon.eHitType    damageType = (Weapon.eHitType)mParamPacket.GetIntParam();
			float	superAttackSpeed = mParamPacket.GetFloatParam();
			string	hitBoxWeaponID = mParamPacket.GetStringParam();
			int		animState = mParamPacket.GetIntParam();
			setup(superReact, damageType, superAttackSpeed, hitBoxWeaponID, animState);
		}



		public void setup(bool superReact, Weapon.eHitType damageType, float superAttackAnimSpeed, string hitBoxWeaponID, int animState) {
			mSuperReact = superReact;
			mfSuperAttackAnimSpeed = superAttackAnimSpeed;
			mDamageType = damageType;
			mHitBoxWeaponID = hitBoxWeaponID;
			miReactAnimState = animState;
		}

		public override string DebugStateDump() {
			return base.DebugStateDump() + " mSuperReact: " + mSuperReact + "\n";
		}

 		public override void start() {
 			mbDone = false;
			mbCanAbort = true;
			mfOrigAcceleration = (mNavMeshAgent != null) ? mNavMeshAgent.acceleration : 0f;

			// The hit_react trigger fires for every reaction type, before the reaction state is
			// chosen.
			mAnimComponent.SetTrigger("hit_react");

			// The super flag takes precedence over the damage type. kSuper also leads to the super
			// state, and any type not listed falls back to the normal reaction.
			if (mSuperReact) {
				changeState(kState_SuperHitReact);
			}
			else if (mDamageType == Weapon.eHitType.kNormal) {
				changeState(kState_NormalHitReact);
			}
			else if (mDamageType == Weapon.eHitType.kStun) {
				changeState(kState_StunHitReact);
			}
  			else if (mDamageType == Weapon.eHitType.kPushBackStun) {
				changeState(kState_PushBackStunHitReact);
			}
			else if (mDamageType == Weapon.eHitType.kFreeze) {
				changeState(kState_FreezeHitReact);
			}
			else if (mDamageType == Weapon.eHitType.kSleep) {
				changeState(kState_SleepHitReact);
			}
			else if ( mDamageType == Weapon.eHitType.kSuper ) {
				changeState( kState_SuperHitReact );
			}
			else {
				changeState(kState_NormalHitReact);
			}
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

		public override bool canAbort() {
			return mbCanAbort;
		}

 		public bool wasAborted() {
			return mbWasAborted;
  		}

  		public Weapon.eHitType getDamageType() {
  			return mDamageType;
  		}

		// return if the pushback worked or not
		private bool setPushbackParams() {
			bool bPushbackValid = false;
			float distance = 0f;

			if (mNavMeshAgent != null) {
				if (mDamageType == Weapon.eHitType.kPushBackStun) {

					distance = mLogicCore.getAlternatePushbackDistance();
					if (distance > 0f) {
						mLogicCore.mHitReactPushBackDir = mLogicCore.getAlternatePushbackDir();
						bPushbackValid = true;
					}
					else {

						GameObject attackOwner = mLogicCore.mAttackOwnerGO;
						// The weapon path needs both a live attacker and a weapon id; without them
						// the pushback is not valid.
						if (attackOwner != null && mHitBoxWeaponID != null) {
							Weapon weaponData = Weapon.GetWeaponReadOnly(mHitBoxWeaponID);
							distance = weaponData.mAttackInfo.mDamagePushBackDistance;
							mLogicCore.mHitReactPushBackDir = mLogicCore.transform.position - attackOwner.transform.position;
							bPushbackValid = true;
						}
					}
				}

				if (bPushbackValid) {
					mLogicCore.mbHitReactPushBack = true;

					mLogicCore.mHitReactPushBackDir.Normalize();
					mfPushbackDistanceSq = distance* distance;

					mPushbackStartPos = mLogicCore.transform.position;

					Vector3 target = mLogicCore.mHitReactPushBackDir*distance;
					target += mPushbackStartPos;

					// Speed 100 and acceleration 100 make the push fast. The agent's acceleration
					// from just before the push is saved so that stop can put it back.
					mLogicCore.startNavigation(target, 100f);
					mfOrigAcceleration = mNavMeshAgent.acceleration;
					mNavMeshAgent.acceleration = 100f;
				}
			}
			return bPushbackValid;
		}

		void stateNormalHitReact( bool bFirstFrame ) {
			if (bFirstFrame == true) {
				mLogicCore.stopNavigation();

				int iAnimState 	= miReactAnimState;

				// miReactAnimState must be a key in the reverse map; the resulting hash is what
				// the anim helpers track.
				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

				mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);

				resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);
				setSpecificAnimState(miCurAnimStateNameHash);

		 	}

	    	mLogicCore.faceAttacker();

			// Ends only after the animator has both entered and left the animation registered by
			// setSpecificAnimState.
			if (didEnterAndExitSpecificAnimState() ) {
				stop ();
			}
		}

		void stateStunHitReact( bool bFirstFrame ) {
			if (bFirstFrame == true) {
				mLogicCore.stopNavigation();

				int iAnimState 	= miReactAnimState;

				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

				mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);

				resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);
				setSpecificAnimState(miCurAnimStateNameHash);
			}

	    	mLogicCore.faceAttacker();

			if (didEnterAndExitSpecificAnimState() ) {
				stop ();
			}
		}


		void statePushbackStunHitReact( bool bFirstFrame ) {
			if (bFirstFrame == true) {
				mbCanAbort = false;
				mLogicCore.stopNavigation();

				int iAnimState 	= miReactAnimState;

				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

				mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);

		    	// A failed pushback ends the reaction on its first frame.
		    	if (setPushbackParams() == false) {
		    		stop();
		    	}
			}

	    	mLogicCore.faceAttacker();

	    	if (mLogicCore.mbHitReactPushBack == true) {

	    		float dist = Utils.distanceSquared(mPushbackStartPos, mLogicCore.transform.position);

	    		// The push ends when the travelled squared distance reaches the stored squared
	    		// distance, or when navigation is within 3 units of its goal, whichever comes
	    		// first.
	    		if (dist >= mfPushbackDistanceSq || mLogicCore.navigationDone(3f)) {
	    			mLogicCore.mbHitReactPushBack = false;
	    			mLogicCore.stopNavigation();
	    			// The core decides whether the enemy lies stunned after the push or recovers
	    			// at once.
	    			if (mLogicCore.stunAfterPushback()) {
	    				changeState(kState_SleepAfterPushback);
	    			}
	    			else {
		    			stop();
		    		}
	    		}
	    	}
	    	else {
	    		stop();
	    	}


		}

		void stateSleepAfterPushback( bool bFirstFrame ) {
			if (bFirstFrame == true) {
				// mHitBoxWeaponID must name a weapon here, because its sleep duration sets how
				// long the enemy stays down.
				Weapon weaponData = Weapon.GetWeaponReadOnly(mHitBoxWeaponID);
	            mfTimeOut = weaponData.mAttackInfo.mEnemySleepDuration;
			}

			mfTimeOut -= Time.deltaTime;
            if (mfTimeOut <= 0) {
                // Resetting the integer lets the animator head back to its default state, which
                // stateWaitForIdle then waits for.
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
                changeState(kState_WaitForIdle);
            }

		}

		void stateWaitForIdle( bool bFirstFrame ) {
			if (bFirstFrame == true) {

			}
			// The reaction ends only once the animator is back in its default state.
			if (inDefaultAnimState()) {
				stop();
			}
		}

		void stateFreezeHitReact( bool bFirstFrame ) {
			if (bFirstFrame == true) {
				mbCanAbort = false;

				mLogicCore.faceAttackerImmediate();
				mLogicCore.stopNavigation();
				int iAnimState 	= miReactAnimState;

				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

				mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);

				Weapon weaponData = Weapon.GetWeaponReadOnly(mHitBoxWeaponID);
	            mfTimeOut = weaponData.mAttackInfo.mEnemyFreezeDuration;

				// Example: a delay of 0.3 pauses the animation about 0.3 s after the react
				// animation is entered.
				mfFreezeStartTimer = UnityEngine.Random.Range(0, 0.5f);

	            if (mLogicCore.mFrozenFx != null) {
	            	Vector3 rot = Vector3.zero;
	            	rot.y = UnityEngine.Random.Range(0, 360);
	            	mFrozenFx = Utils.spawnOneShotPrefab( mLogicCore.mFrozenFx, mTransform.position + mLogicCore.mFrozenFxOffset, rot, 0) as GameObject;
	            }
			}

			// The delay counts down only while the react animation is playing, so the pause
			// happens inside that animation.
			if (inAnimState(miCurAnimStateNameHash)) {
				if (mfFreezeStartTimer > 0) {
					mfFreezeStartTimer -= Time.deltaTime;
					if (mfFreezeStartTimer <= 0) {
						mfOrigAnimSpeed = mAnimComponent.speed;
		            	mAnimComponent.speed = 0;
					}
				}
			}

			// The overall freeze timeout runs from the first frame, whether or not the animation
			// has been paused yet.
			mfTimeOut -= Time.deltaTime;

            if (mfTimeOut <= 0) {
            	if (mfOrigAnimSpeed > 0) {
            		mAnimComponent.speed = mfOrigAnimSpeed;
            	}
                stop();
            }
		}

		void stateSleepHitReact( bool bFirstFrame ) {
			if (bFirstFrame == true) {
				mbCanAbort = false;

				mLogicCore.faceAttackerImmediate();
				mLogicCore.stopNavigation();
				int iAnimState 	= miReactAnimState;

				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

				mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);
				Weapon weaponData = Weapon.GetWeaponReadOnly(mHitBoxWeaponID);
	            mfTimeOut = weaponData.mAttackInfo.mEnemySleepDuration;
			}

			mfTimeOut -= Time.deltaTime;
            if (mfTimeOut <= 0) {
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
                changeState(kState_WaitForIdle);
            }
		}

		void stateSuperAttackReact(bool bFirstFrame) {
			if (bFirstFrame) {
				mbCanAbort = false;
				mLogicCore.faceAttackerImmediate();
				mLogicCore.stopNavigation();

				int iAnimState = miReactAnimState;

				miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[iAnimState];

				mAnimComponent.SetInteger(AnimationStates.sAnimationState, iAnimState);
				// The current speed is saved before the super speed is applied, so both this state
				// and stop can restore it.
				mfOrigAnimSpeed = mAnimComponent.speed;
				mAnimComponent.speed = mfSuperAttackAnimSpeed;
			}

			mLogicCore.faceAttacker();

			// The reaction lasts exactly as long as the core stays in super attack mode.
			if (!mLogicCore.superAttackMode()) {
				mAnimComponent.speed = mfOrigAnimSpeed;
				stop();
			}
		}

		void stateDone( bool bFirstFrame ) {
			if (bFirstFrame == true) {
				mbDone = true;
			}
		}

		void stop() {
			// The animator speed is restored only if a positive speed was captured by the freeze
			// or super states.
			if (mfOrigAnimSpeed > 0) {
				mAnimComponent.speed = mfOrigAnimSpeed;
			}
			mbCanAbort = true;
			mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
			if (mNavMeshAgent != null) {
				// Puts back the acceleration saved at start, or the one saved in setPushbackParams
				// if a push happened.
				mNavMeshAgent.acceleration = mfOrigAcceleration;
			}
			mLogicCore.resetAllEvents();
			mLogicCore.stopNavigation();


			// The frozen effect is destroyed, and the end effect, if one is set, is spawned at the
			// frozen effect's last position.
			if (mFrozenFx != null) {
				Vector3 pos = mFrozenFx.transform.position;
				GameObject.Destroy( mFrozenFx);
				mFrozenFx = null;
				if (mLogicCore.mEndFrozenFx != null) {
					Utils.spawnOneShotPrefab( mLogicCore.mEndFrozenFx, pos, 3f) ;
				}
			}

			// Every ending calls this, including abort, before the state switches to done.
			mLogicCore.clearIntroHitReactBehavior();

			changeState(kState_Done);
		}
	}
}
