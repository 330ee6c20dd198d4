/*
 * Runs an aimed wing-flap attack that waits for a target location before attacking. start shows
 * the range circle and stays in WaitForInput. The first updateTaskLocation call runs base start
 * toward that point and enters Attack; later calls only move the aim point. While the weapon's
 * animation state plays, Attack turns toward the aim point and counts down mfTimer. Each wingFlap
 * call made while the timer is positive spawns two projectiles, each of which walks a NavMeshAgent
 * toward a point 25 units along the aim direction. When the timer expires, the weapon recharges,
 * the stop event fires and the state moves to kStateWaitForAnimToEnd.
 */
using UnityEngine;

class Jatayu_WindSetSummon : AttackScript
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

        // The local player's controller is cached for showing and hiding the range circle.
        mPlayerController = PlayerManager.GetInstance().GetLocalPlayerController();

        mStateMachine.registerStateHandler(kState_Attack, stateAttack);
        mStateMachine.registerStateHandler(kState_WaitForInput, stateWaitForInput);

        mProjectilePrefab = Resources.Load("Prefabs/Items/jatayu_wind_set_projectile") as GameObject;

        // Both event names are converted once for the owning object and reused on every attack.
        mWingFlapFxStartEvent = Utils.ConvertEventNameToLocalEventName("jatayu_wing_flap_attack_start", transform.gameObject);
        mWingFlapFxStopEvent = Utils.ConvertEventNameToLocalEventName("jatayu_wing_flap_attack_stop", transform.gameObject);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos, float speed)
    {
        // base.start is not called here; it runs later in updateTaskLocation with the speed stored
        // now.
        mfSpeed = speed;

        mbAutoFaceTarget = false;
        miUpdateFnReturnValue = kUpdateReturn_Continue;

        mStateMachine.changeState(kState_WaitForInput);

        // An attack duration of 0 falls back to 1 second.
        mfTimer = mWeapon.mAttackInfo.mAttackDuration == 0.0f ? 1.0f : mWeapon.mAttackInfo.mAttackDuration;

        // The default aim is 10 units straight ahead until a location arrives.
        mCurLookAtPos = mTransform.position + mTransform.forward * 10.0f;

        mPlayerController.showWeaponRangeCircle(mTransform.position, mWeapon.mAttackInfo.mRange);

        mbShootAtPos = true;
    }

    public override int update()
    {
        // Refreshes animator layer 0 state info before running states, so inAnimState checks this
        // frame's animation.
        mCurAnimatorStateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);

        mStateMachine.runStates();

        return miUpdateFnReturnValue;
    }

    public override void updateTaskLocation(Vector3 pos)
    {
        mCurLookAtPos = pos;

        // Only the first location after start begins the attack; later calls only update
        // mCurLookAtPos, which stateAttack keeps turning toward.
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
        if (bFirstFrame)
        {
            mPlayerController.showWeaponRangeCircle(mTransform.position, mWeapon.mAttackInfo.mRange);
            EventManager.GetInstance().TriggerEvent(mWingFlapFxStartEvent, string.Empty);
        }

        if (inAnimState(mWeapon.miAnimState))
        {
            // The character keeps turning toward the latest aim point at a rate of 8 while the
            // animation plays.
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
        if (mProjectilePrefab != null)
        {
            Vector3 origin = mTransform.position;
            // The end point lies at weapon range along the facing, then both points are raised 5
            // units so the flight stays level.
            Vector3 endPos = origin + mTransform.forward * mWeapon.mAttackInfo.mRange;

            origin.y += 5.0f;
            endPos.y = origin.y;
            
            for (int i = 0; i < 2; ++i)
            {
                GameObject go = Utils.spawnOneShotPrefab(mProjectilePrefab
                                                    , Vector3.zero
                                                    , 10.0f);

                if (go != null)
                {
                    PlayerProjectile proj = go.GetComponent<PlayerProjectile>();

                    if (proj != null)
                    {
                        proj.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
                        // Damage is passed as 0 to launch.
                        proj.launch(origin, endPos, mWeapon.mAttackInfo.mProjectileSpeed, 0, false);
                        proj.mbAnimateScale = true;
                        // Scale starts at zero, and the projectile animates it up because
                        // mbAnimateScale is set.
                        proj.transform.localScale = Vector3.zero;
                        
                        SoundBank.playSound(mTransform.position, 99, 1.0f, -1.0f, false);
                    }
                    
                    // The point 25 units from the character toward the aim uses the full 3D
                    // direction. It is snapped to the nearest walkable navmesh point within 25
                    // units.
                    Vector3 actualEndPos = mTransform.position + (mCurLookAtPos - mTransform.position).normalized * 25.0f;
                    NavMeshHit navHit;
                    NavMesh.SamplePosition(actualEndPos, out navHit, 25.0f, GameSingletons.GetInstance().GetWalkableMask()); 

                    go.transform.LookAt(actualEndPos);

                    NavMeshAgent agent = go.GetComponent<NavMeshAgent>();
                    agent.enabled = false;
                    agent.enabled = true;
                    // The agent moves at the weapon's projectile speed toward the snapped point.
                    agent.SetDestination(navHit.position);
                    agent.speed = mWeapon.mAttackInfo.mProjectileSpeed;
                }
            }
        }
    }

    public override void stop()
    {
        base.stop();

        mPlayerController.hideWeaponRangeCircle();
        // Hides the range circle and hands over to the wait-for-animation state.
        mStateMachine.changeState(kStateWaitForAnimToEnd);
    }

    public void wingFlap(string eventName, float time)
    {
        // Flaps that arrive after the timer has run out spawn nothing.
        if (mfTimer > 0.0f)
        {
            spawnProjectile();
        }
    }
}
