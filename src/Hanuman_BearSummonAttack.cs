/*
 * Runs a timed spinning attack. start arms the spin state and a countdown taken from the attack
 * duration, update drives the state machine each frame, and updateTaskLocation lets the attacker
 * move toward new positions once the spin has begun. While the weapon's animation state is active,
 * the large hit box stays enabled and the countdown drains. When it reaches zero, stop disables
 * the hit box, halts navigation, fades the tornado effect and recharges the weapon. The spawned
 * effect's rotation is zeroed on every update.
 */
using UnityEngine;

class Hanuman_BearSummonAttack : AttackScript
{
    private const int kState_Spin = 1;
    private const int kState_GotoLocation = 2;
    private const float kSpinTime = 5.0f;
    /// <summary>
    /// A child HitBox must carry this ID to be picked in initialize as the hit box that is enabled
    /// while spinning.
    /// </summary>
    private const int kReallyBigHotBoxID = 30;

    /// <summary>
    /// True after the first move request has set up the nav agent, so later requests only change
    /// the destination.
    /// </summary>
    private bool mbSetNavMesh;
    /// <summary>
    /// Seconds of attack left. It counts down only on frames spent in the weapon's animation state,
    /// in either state.
    /// </summary>
    private float mfTimer;
    private PlayerController mPlayerController;
    private HitBox mBigHitBox;
    private CompositeEffect mEffect;
    /// <summary>
    /// Root object of the spawned tornado effect, kept so update can reset its rotation each frame.
    /// </summary>
    private GameObject mMainFx;
    /// <summary>
    /// Becomes true once the spin is running in its animation state; until then updateTaskLocation
    /// ignores new positions.
    /// </summary>
    private bool mbSpinning;

    public override void initialize(Weapon weapon, UnityEngine.Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mPlayerController = PlayerManager.GetInstance().GetLocalPlayerController();
        // The true argument includes inactive children. If several boxes share the ID, the last
        // one found is kept.
        HitBox[] hitBoxes = mTransform.gameObject.GetComponentsInChildren<HitBox>(true);
        foreach(HitBox box in hitBoxes)
        {
            if(box.ID == kReallyBigHotBoxID)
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
        // Both flags are cleared on every start so movement from a previous use cannot begin
        // before the new spin reaches its animation state.
        mbSpinning = false;
        mbSetNavMesh = false;
        // A zero duration falls back to one second; for example, mAttackDuration 3 gives a
        // three-second countdown, while 0 gives 1.
        mfTimer = mWeapon.mAttackInfo.mAttackDuration == 0.0f ? 1.0f : mWeapon.mAttackInfo.mAttackDuration;
    }

    public override int update()
    {
        if(mMainFx != null)
        {
            // Zeroed every frame so the effect keeps a fixed world orientation whichever way the
            // attacker faces.
            mMainFx.transform.eulerAngles = Vector3.zero;
        }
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
                // A zero multiplier is treated as 1; for example, mfSpeed 10 with a multiplier of
                // 1.5 gives an agent speed of 15.
                float moveSpeedMultiplier = mWeapon.mAttackInfo.mMoveSpeedMultiplier == 0.0f ? 1.0f : mWeapon.mAttackInfo.mMoveSpeedMultiplier;
                mNavMeshAgent.walkableMask = GameSingletons.GetInstance().GetWalkableMask();
                mNavMeshAgent.speed = mfSpeed * moveSpeedMultiplier;
                mNavMeshAgent.Resume();
                // Maximum acceleration lets the agent reach full speed at once instead of ramping
                // up.
                mNavMeshAgent.acceleration = System.Single.MaxValue;
                mNavMeshAgent.SetDestination(pos);
                mStateMachine.changeState(kState_GotoLocation);
                mbSetNavMesh = true;
            }
            else
            {
                // Later calls only retarget the agent; the mask, speed and acceleration stay as
                // the first call set them.
                mNavMeshAgent.SetDestination(pos);
                mStateMachine.changeState(kState_GotoLocation);
            }
        }
    }

    private void stateSpin(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mMainFx = Utils.spawnOneShotPrefab( EffectManager.getEffectPrefab("hanuman_bear_tornado"), Vector3.zero, Vector3.zero, 0.0f);

            if(mMainFx != null)
            {
                mEffect = mMainFx.GetComponent<CompositeEffect>();
                if(mEffect != null)
                {
                    mEffect.start(0.5f, mTransform, mTransform, Vector3.zero, Vector3.zero, 1.0f);
                }
            }
            SoundBank.playSound(mTransform.position, 83, UnityEngine.Random.Range(0.75f, 1.0f), -1.0f, false);
            SoundBank.playSoundWithDelay(mTransform.position, 138, UnityEngine.Random.Range(0.75f, 1.0f), -1.0f, 1.0f, false);

        }

        // The hit box and countdown start only once the animator is in the weapon's state, so time
        // spent transitioning into it does not use up the duration.
        if (inAnimState(mWeapon.miAnimState))
        {
            mBigHitBox.enable();
            mfTimer -= Time.deltaTime;
            mbSpinning = true;
            if(mfTimer <= 0.0f)
            {
                stop();
            }
        }
    }

    private void stateGotoLocation(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // Resumes the agent each time this state is entered.
            mNavMeshAgent.Resume();
        }

        if (inAnimState(mWeapon.miAnimState))
        {
            mBigHitBox.enable();
            if (!mNavMeshAgent.pathPending && navigationDone())
            {
            }

            // The countdown continues from the spin state, so moving does not lengthen the attack.
            mfTimer -= Time.deltaTime;
            if (mfTimer <= 0.0f)
            {
                stop();
            }
        }
    }

    /// <summary>
    /// The path counts as finished when less than one unit remains, or when the path is invalid; an
    /// infinite remainingDistance never counts as arrival.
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
        // Ordering matters: the hit box and agent are shut down first, then the effect fades over
        // one second and its object is destroyed after three. Clearing mEffect keeps a second stop
        // from repeating this.
        mBigHitBox.disable();
        if (mNavMeshAgent != null)
        {
            mNavMeshAgent.ResetPath();
            mNavMeshAgent.Stop();
        }

        if(mEffect != null)
        {
            mEffect.stop(1.0f);
            GameObject.Destroy(mEffect.gameObject, 3.0f);
            mEffect = null;
        }
        
        // The weapon recharges on every stop, whether the timer ran out or another caller ended
        // the attack.
        mWeapon.recharge();
        mStateMachine.changeState(kStateWaitForAnimToEnd);
    }
}
