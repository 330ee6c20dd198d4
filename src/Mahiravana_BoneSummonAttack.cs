/*
 * Runs a one-shot summon. start enters the Spin state and sets a default timer. Spin's first frame
 * fires the weapon and plays two sounds, the second one after a 1 second delay, each with a random
 * value between 0.75 and 1. It then switches straight to kStateWaitForAnimToEnd, so the summon
 * fires exactly once per start.
 */
using UnityEngine;

class Mahiravana_BoneSummonAttack : AttackScript
{
    private const int kState_Spin = 1;
    private const int kState_GotoLocation = 2;

    private const float kSpinTime = 5.0f;

    private const int kBigHotBoxID = 10;

    private bool mbSetNavMesh;

    private float mfTimer;
    private PlayerController mPlayerController;
    private HitBox mBigHitBox;
    private CompositeEffect mEffect;
	private bool mbSpinning;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

		// Only Spin is registered; kState_GotoLocation has no handler.
		mStateMachine.registerStateHandler(kState_Spin, new StateMachine.stateHandler(stateSpin));
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos, float speed)
    {
        base.start(enemy, targetPos, bShootAtPos, speed);
        
		miUpdateFnReturnValue = kUpdateReturn_Continue;
		
		mStateMachine.changeState(kState_Spin);
		
		mbSpinning = false;
		
		mbAbortIfEnemyIsDead = false;
		
		// A zero attack duration becomes 1 second.
		mfTimer = mWeapon.mAttackInfo.mAttackDuration == 0.0f ? 1.0f : mWeapon.mAttackInfo.mAttackDuration;
    }


    private void stateSpin(bool bFirstFrame)
    {
        if ( bFirstFrame )
        {
            // Because the state changes below within the same frame, this handler never runs a
            // second time.
            fireWeapon(Vector3.zero, true);
			
			SoundBank.playSound(mTransform.position, 83, UnityEngine.Random.Range(0.75f, 1.0f), -1.0f, false);
			SoundBank.playSoundWithDelay(mTransform.position, 138, UnityEngine.Random.Range(0.75f, 1.0f), -1.0f, 1.0f, false);

			mStateMachine.changeState(kStateWaitForAnimToEnd);
        }
    }
}
