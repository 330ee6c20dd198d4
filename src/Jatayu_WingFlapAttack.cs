/*
 * Runs an aimed wing-flap attack that waits for a target location before attacking. start shows
 * the range circle and stays in WaitForInput. The first updateTaskLocation call runs base start
 * toward the given point and enters Attack; later calls only move the aim point. While the
 * weapon's animation state plays, Attack turns toward the aim point and counts down mfTimer. Each
 * wingFlap call made while the timer is positive launches one projectile forward at weapon range,
 * growing from a flattened scale. When the timer expires, the weapon recharges, the stop event
 * fires and the state moves to kStateWaitForAnimToEnd.
 */
using UnityEngine;

class Jatayu_WingFlapAttack : AttackScript
{
    private const int kState_Attack = 1;
    private const int kState_WaitForInput = 2;

    private bool mbSetNavMesh;

    private float mfTimer;
    private PlayerController mPlayerController;
    private Vector3 mCurLookAtPos;
    private GameObject mProjectilePrefab;

    private string mWingFlapFxStartEvent;
    private string mWingFlapFxStopEvent;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        mPlayerController = PlayerManager.GetInstance().GetLocalPlayerController();

        mStateMachine.registerStateHandler(kState_Attack, stateAttack);
        mStateMachine.registerStateHandler(kState_WaitForInput, stateWaitForInput);

        mProjectilePrefab = Resources.Load("Prefabs/Items/jatayu_wing_flap_projectile") as GameObject;

        // Event names are converted once for the owning object and reused for the start and stop
        // triggers.
        mWingFlapFxStartEvent = Utils.ConvertEventNameToLocalEventName("jatayu_wing_flap_attack_start", transform.gameObject);
        mWingFlapFxStopEvent = Utils.ConvertEventNameToLocalEventName("jatayu_wing_flap_attack_stop", transform.gameObject);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos, float speed)
    {
        // Only the speed is stored here; base.start runs later in updateTaskLocation.
        mfSpeed = speed;

        mbAutoFaceTarget = false;
        miUpdateFnReturnValue = kUpdateReturn_Continue;

        mStateMachine.changeState(kState_WaitForInput);

        // A zero attack duration becomes 1 second.
        mfTimer = mWeapon.mAttackInfo.mAttackDuration == 0.0f ? 1.0f : mWeapon.mAttackInfo.mAttackDuration;

        mCurLookAtPos = mTransform.position + mTransform.forward * 10.0f;

        mPlayerController.showWeaponRangeCircle(mTransform.position, mWeapon.mAttackInfo.mRange);

        mbShootAtPos = true;
    }

    public override int update()
    {
        // Refreshes animator layer 0 info so inAnimState checks this frame's animation.
        mCurAnimatorStateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);

        mStateMachine.runStates();

        return miUpdateFnReturnValue;
    }

    public override void updateTaskLocation(Vector3 pos)
    {
        mCurLookAtPos = pos;

        // Only the first location begins the attack; later calls just move the aim point that
        // stateAttack turns toward.
        if ( mStateMachine.currentState() == kState_WaitForInput )
        {
            base.start(null, mCurLookAtPos, true, mfSpeed);

            mbAutoFaceTarget = false;

            mStateMachine.changeState(kState_Attack);
            Utils.faceTargetPosImmediate(mTransform, mCurLookAtPos);
        }
    }

    private void stateWaitForInput(bool bFirstFrame)
    {
    }

    private void stateAttack(bool bFirstFrame)
    {
        if( bFirstFrame ) 
        {
            mPlayerController.showWeaponRangeCircle( mTransform.position, mWeapon.mAttackInfo.mRange );
			EventManager.GetInstance().TriggerEvent(mWingFlapFxStartEvent, string.Empty);
        }

        if ( inAnimState(mWeapon.miAnimState) )
        {
            Utils.faceTargetPos(mTransform, mCurLookAtPos, 8.0f);

            mfTimer -= Time.deltaTime;

            if (mfTimer <= 0.0f)
            {
                mWeapon.recharge();
                EventManager.GetInstance().TriggerEvent(mWingFlapFxStopEvent, string.Empty);
                mStateMachine.changeState(kStateWaitForAnimToEnd);
            }
        }
    }

    private void spawnProjectile()
    {
        if ( mProjectilePrefab != null )
        {
            Vector3 origin = mTransform.position;
            // The end point is weapon range along the facing; both points are then lifted 5 units
            // so the shot flies level.
            Vector3 endPos = origin + mTransform.forward * mWeapon.mAttackInfo.mRange;

            origin.y += 5.0f;
            endPos.y = origin.y;

            GameObject go = Utils.spawnOneShotPrefab(mProjectilePrefab
                                                , Vector3.zero
                                                , 0.0f);

            if ( go != null )
            {
                PlayerProjectile proj = go.GetComponent<PlayerProjectile>();

                if (proj != null)
                {
                    proj.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
                    // Damage is passed as 0.
                    proj.launch(origin, endPos, mWeapon.mAttackInfo.mProjectileSpeed, 0, false);

                    proj.mbAnimateScale = true;
                    proj.transform.localScale = Vector3.zero;
                    // Scale animates from (0.5, 1, 0.5) to one, starting from zero size.
                    proj.mStartScale = new Vector3(0.5f, 1.0f, 0.5f);
                    proj.mEndScale = Vector3.one;

                    SoundBank.playSound(mTransform.position, 99, 1.0f, -1.0f, false);
                }
            }
        }
    }

    public override void stop()
    {
        base.stop();

        mPlayerController.hideWeaponRangeCircle();
        mStateMachine.changeState(kStateWaitForAnimToEnd);
    }

    public void wingFlap(string eventName, float time)
    {
        // Once the timer has expired, further flaps are ignored.
        if (mfTimer > 0.0f)
        {
            spawnProjectile();
        }
    }
}
