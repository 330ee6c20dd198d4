/*
 * A steerable charge attack in two phases. start only shows the range circle and parks in an idle
 * wait state. The first updateTaskLocation call starts the charge: it rotates toward the given
 * point, enables every hit box and hides the circle. In the move state, each frame turns slowly
 * toward a look-ahead point built from the latest input direction and sets the nav agent's
 * destination 5 units ahead. A timer then recharges the weapon and stops. stop undoes the nav
 * agent, hit box, effect and sound changes.
 */
using UnityEngine;

internal class Sugriva_SpecialAttack3 : AttackScript
{
	private const int kState_MoveForward = 1;
	private const int kState_WaitForInput = 2;
	private const float kSpinTime = 5f;
	private const int kBigHotBoxID = 10;
	private const float kTurnSpeed = 2.0f;
	private const float kLookAheadDistance = 5.0f;

	private float mfTimer = 0f;
	private PlayerController mPlayerController;
	private GameObject mEffect;
	private Vector3 mMoveDirection;
	private Vector3 mCurTargetPosition;
	private float mOriginalTurnSpeed;
	private bool mbInitNavAgent = true;
	private bool mbInAnimState;
	private AudioSource mSound;

	public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
		base.initialize( weapon, transform, animComp, navAgent, weaponJoint );
		mPlayerController = PlayerManager.GetInstance().GetLocalPlayerController();
		
		mStateMachine.registerStateHandler( kState_MoveForward, new StateMachine.stateHandler(stateMoveForward) );
		mStateMachine.registerStateHandler( kState_WaitForInput, new StateMachine.stateHandler(stateWaitForInput) );
    }
    
    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos, float speed)
    {
        mbAutoFaceTarget = false;
		mStateMachine.changeState( kState_WaitForInput );
		miUpdateFnReturnValue = UpdateStatus.kStatus_Continue;
		mfSpeed = speed;
        mbShootAtPos = true;
        mOriginalTurnSpeed = mNavMeshAgent.angularSpeed;
        // An attack duration of 0 becomes a 1-second charge.
        mfTimer = mWeapon.mAttackInfo.mAttackDuration == 0.0f ? 1.0f : mWeapon.mAttackInfo.mAttackDuration;
		mPlayerController.showWeaponRangeCircle( mTransform.position, mWeapon.mAttackInfo.mRange );
	}
	
	void setNavAgentParams(Vector3 pos, bool bMove)
	{
		if(mbInitNavAgent)
		{
			// A multiplier of 0 counts as 1. Example: projectile speed 20 with multiplier 0 gives
			// an agent speed of 20.
			float speedMul = mWeapon.mAttackInfo.mMoveSpeedMultiplier == 0.0f ? 1f : mWeapon.mAttackInfo.mMoveSpeedMultiplier;
			mNavMeshAgent.areaMask = GameSingletons.GetInstance().GetWalkableMask();
			mNavMeshAgent.speed = mWeapon.mAttackInfo.mProjectileSpeed * speedMul;
			mOriginalTurnSpeed = mNavMeshAgent.angularSpeed;
			// Sets a fixed turn rate and unlimited acceleration, so the agent reaches full speed
			// at once. The original turn rate is saved for stop to restore.
			mNavMeshAgent.angularSpeed = 60f;
            mNavMeshAgent.acceleration = float.MaxValue;
			mbInitNavAgent = false;

		}

		mNavMeshAgent.Resume();
		if(bMove)
		{
			mNavMeshAgent.Move(pos);
			// The agent no longer turns the body. faceTargetPos controls facing.
			mNavMeshAgent.updateRotation = false;
		}
		else
		{
			mNavMeshAgent.SetDestination(pos);
			mNavMeshAgent.updateRotation = false;
		}
	}
	
	public override void updateTaskLocation(Vector3 pos)
	{
		mCurTargetPosition = pos;
		// Only the first input starts the charge. Later inputs just update the target and
		// direction.
		if (mStateMachine.currentState() == kState_WaitForInput)
		{
			startBullDozing();
		}
		
		// This runs after startBullDozing, so the input's direction replaces the forward direction
		// set there.
		mMoveDirection = Utils.direction( mTransform.position, pos );
	}
	
	void startBullDozing()
	{
		mStateMachine.changeState( kState_MoveForward );
		mbInitNavAgent = true;
		base.start( null, mCurTargetPosition, true, mfSpeed );
		mbAutoFaceTarget = false;
		mbInAnimState = false;
		
		// Set rotation
		Vector3 normal = Utils.direction( mTransform.position, mCurTargetPosition );
		Quaternion newRotation = Quaternion.LookRotation( normal, Vector3.up );
		// Dropping the X and Z components keeps the body upright and leaves mostly the yaw.
		newRotation.x = 0f;
		newRotation.z = 0f;
		mTransform.localRotation = newRotation;
		
		mMoveDirection = mTransform.forward;
		
		HitBoxController hbc = mTransform.GetComponent<HitBoxController>();
		if (hbc != null)
		{
			hbc.enableAllHitBoxes();
		}
		mPlayerController.hideWeaponRangeCircle();
	}
	
	void updateTimerAndExit()
	{
		mfTimer -= Time.deltaTime;
		if(mfTimer <= 0.0f)
		{
			mWeapon.recharge();
			stop();
		}
	}
	
	void stateWaitForInput(bool bFirstFrame)
	{
	}
	
	void stateMoveForward(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			// Effect
			mEffect = Utils.spawnOneShotPrefabWithParent(EffectManager.getEffectPrefab("sugriva_bulldoze_fx"), mTransform, new Vector3(0f, 0f, 8f), Vector3.zero, 0f);
		}
		
		if (! mbInAnimState)
		{
			Utils.faceTargetPos( mTransform, mCurTargetPosition, 100f );
			if(inAnimState(mWeapon.miAnimState))
			{
				mbInAnimState = true;
				// The looping sound starts once per charge. stop clears it, so the next charge can
				// start it again.
				if (mSound == null)
				    mSound = SoundBank.playSound2d(mTransform.position, 132, 1f, true);
			}
		}
		
		if (mbInAnimState)
		{
			// The slow turn speed makes steering gradual toward the point the last input set.
			Utils.faceTargetPos( mTransform, mCurTargetPosition, kTurnSpeed );
			
			Vector3 newTargetPos = mTransform.position + (mTransform.forward * kLookAheadDistance);
			
			setNavAgentParams( newTargetPos, false );
			// The next frame turns toward a point 5 units along mMoveDirection, which
			// updateTaskLocation keeps refreshing.
			mCurTargetPosition = mTransform.position + (mMoveDirection * kLookAheadDistance);
		}
		
		updateTimerAndExit();
	}
	
	public override void stop()
    {
		base.stop();

		HitBoxController hbc = mTransform.GetComponent<HitBoxController>();
		if (hbc != null)
		{
			hbc.disableAllHitBoxes();
		}

		if (mNavMeshAgent != null)
		{
			mNavMeshAgent.updateRotation = true;
			mNavMeshAgent.angularSpeed = mOriginalTurnSpeed;
			mNavMeshAgent.ResetPath();
			// Resets the path and stops the agent, so it doesn't keep driving toward the last
			// look-ahead point.
			mNavMeshAgent.Stop();
		}
		
		if (mEffect != null)
		{
			Utils.softKillFx(mEffect, 1f);
			mEffect = null;
		}

		mPlayerController.hideWeaponRangeCircle();
		mStateMachine.changeState(kStateWaitForAnimToEnd);
		
		if (mSound != null)
		{
		    mSound.Stop();
		    mSound = null;
		}
	}
}
