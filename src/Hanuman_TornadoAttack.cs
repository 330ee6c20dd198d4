/*
 * Runs a timed tornado spin. start arms the spin state and a countdown taken from the attack
 * duration, update runs the state machine, and updateTaskLocation steers the attacker only after
 * spinning has begun. Each frame in the weapon's animation state enables the big hit box and
 * drains the countdown. When it hits zero, stop disables the hit box, clears and stops the nav
 * agent, fades the effect, recharges the weapon and waits for the animation to end.
 */
using UnityEngine;

class Hanuman_TornadoAttack : AttackScript
{
    private const int kState_Spin = 1;
    private const int kState_GotoLocation = 2;
    private const float kSpinTime = 5.0f;
    /// <summary>
    /// ID that a child HitBox must have to be chosen in initialize as the hit box enabled during
    /// the spin.
    /// </summary>
    private const int kBigHotBoxID = 10;

    /// <summary>
    /// Set by the first move request after the agent is configured; later requests only retarget.
    /// </summary>
    private bool mbSetNavMesh;
    /// <summary>
    /// Remaining attack time, shared by the spin and move states so that moving never extends it.
    /// </summary>
    private float mfTimer;
    private PlayerController mPlayerController;
    private HitBox mBigHitBox;
    private CompositeEffect mEffect;
    /// <summary>
    /// Turns true only once the spin is in its animation state, which gates updateTaskLocation.
    /// </summary>
    private bool mbSpinning;

    public override void initialize(Weapon weapon, UnityEngine.Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mPlayerController = PlayerManager.GetInstance().GetLocalPlayerController();
        // Inactive children are searched too; if more than one box matches, the last one found
        // wins.
        HitBox[] hitBoxes = mTransform.gameObject.GetComponentsInChildren<HitBox>(true);
        foreach(HitBox box in hitBoxes)
        {
            if(box.ID == kBigHotBoxID)
            {
                mBigHitBox = box;
            }
        }
        mStateMachine.registerStateHandler(kState_Spin, stateSpin);
        mStateMachine.registerStateHandler(kState_GotoLocation, stateGotoLocation);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos, float speed)
    {
        base.start(enemy, targetPos, bShootAtPos, speed);
        miUpdateFnReturnValue = kUFRV_InAction;
        mStateMachine.changeState(kState_Spin);
        mbSpinning = false;
        mbSetNavMesh = false;
        // Zero duration falls back to 1 second; a duration of 2.5 gives a countdown of 2.5
        // seconds.
        mfTimer = mWeapon.mAttackInfo.mAttackDuration == 0.0f ? 1.0f : mWeapon.mAttackInfo.mAttackDuration;
    }

    public override int update()
    {
        mCurAnimatorStateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);

        mStateMachine.runStates();

        return miUpdateFnReturnValue;
    }

    public override void updateTaskLocation(Vector3 pos)
    {
        if(mbSpinning)
        {
            if (!mbSetNavMesh)
            {
                // Zero multiplier means 1; for example, mfSpeed 8 times a multiplier of 2 gives an
                // agent speed of 16.
                float moveSpeedMultiplier = mWeapon.mAttackInfo.mMoveSpeedMultiplier == 0.0f ? 1.0f : mWeapon.mAttackInfo.mMoveSpeedMultiplier;
                mNavMeshAgent.walkableMask = GameSingletons.GetInstance().GetWalkableMask();
                mNavMeshAgent.speed = mfSpeed * moveSpeedMultiplier;
                mNavMeshAgent.Resume();
                // Unlimited acceleration puts the agent at full speed immediately.
                mNavMeshAgent.acceleration = System.Single.MaxValue;
                mNavMeshAgent.SetDestination(pos);
                mStateMachine.changeState(kState_GotoLocation);
                mbSetNavMesh = true;
            }
            else
            {
                // Only the destination changes here; the speed, mask and acceleration from the
                // first request remain.
                mNavMeshAgent.SetDestination(pos);
                mStateMachine.changeState(kState_GotoLocation);
            }
        }
    }

    private void stateSpin(bool bFirstFrame)
    {
        if (bFirstFrame)
        {

            // Spawned only on the spin's first frame; mEffect holds it so stop can fade and
            // destroy it.
            GameObject effect = Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("hanuman_tornado"), Vector3.zero, Vector3.zero, 0.0f);
            if(effect != null)
            {
                mEffect = effect.GetComponent<CompositeEffect>();
                if(mEffect != null)
                {
                    mEffect.start(0.5f, mTransform, mTransform, Vector3.zero, Vector3.zero, 1.0f);
                }
            }

            SoundBank.playSound(mTransform.position, 83, UnityEngine.Random.Range(0.75f, 1.0f), -1.0f, false);
            SoundBank.playSoundWithDelay(mTransform.position, 138, UnityEngine.Random.Range(0.75f, 1.0f), -1.0f, 1.0f, false);
        }

        
        // Damage and timing wait until the animator is actually in the weapon's state.
        if (inAnimState(mWeapon.miAnimState))
        {
            mBigHitBox.enable();
            mfTimer -= Time.deltaTime;
            mbSpinning = true;
            if (mfTimer <= 0.0f)
            {
                stop();
            }
        }
    }

    private void stateGotoLocation(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // Resumes the agent whenever this state is entered.
            mNavMeshAgent.Resume();
        }

        if (inAnimState(mWeapon.miAnimState))
        {
            mBigHitBox.enable();
            if (!mNavMeshAgent.pathPending && navigationDone())
            {
            }

            mfTimer -= Time.deltaTime;
            if (mfTimer <= 0.0f)
            {
                stop();
            }
        }
    }

    /// <summary>
    /// Finished means under one unit left, with infinity excluded, or an invalid path.
    /// </summary>
    private bool navigationDone()
    {
        float remainingDistance = mNavMeshAgent.remainingDistance;
        if (remainingDistance != System.Single.PositiveInfinity && remainingDistance < 1.0f)
            return true;

        if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid)
            return true;

        return false;
    }

    public override void stop()
    {
        base.stop();
        mBigHitBox.disable();
        if (mNavMeshAgent != null)
        {
            mNavMeshAgent.ResetPath();
            mNavMeshAgent.Stop();
        }

        // The effect fades over one second and is destroyed three seconds later. Nulling the field
        // stops a repeated stop from touching it again.
        if(mEffect != null)
        {
            mEffect.stop(1.0f);
            GameObject.Destroy(mEffect.gameObject, 3.0f);
            mEffect = null;
        }
        
        mWeapon.recharge();
        mStateMachine.changeState(kStateWaitForAnimToEnd);
    }
}
