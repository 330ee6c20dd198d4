/*
 * Runs one special attack for a player character as a small state machine whose handlers are
 * registered in initialize and driven each frame through update and runStates. start picks the
 * first state: a weapon with its own attack script runs that script alone; the Hanuman super
 * attack gets a one-second pre-charge; every other weapon goes straight to the attack state. The
 * attack state runs beginAttack once and then hands each frame to a routine for the weapon type.
 * Each routine watches the animator and a timer, fires the weapon and moves to a wind-down state
 * that restores animation speed and scale. stop then tells nearby enemies the attack is over, and
 * the task reports done once the animator is back at idle or hit react.
 */
using UnityEngine;
using System.Collections.Generic;



//-----------------------------------------------------------------------------
// Task_SuperAttack
//-----------------------------------------------------------------------------
public class Task_SuperAttack : Task
{
    private enum eState
    {
        kPreAttack,
        kAttack,
        kWaitForAttackAnimEnd,
        kRunAttackScript,
        kDone
    }

    /// <summary>
    /// Starting animator speed for the Hanuman attacks; doHanumanSuperAttack raises it from here at
    /// 0.25 per second up to kMaxAnimationSpeed, so the ramp takes (1.3 - 0.6) / 0.25 = 2.8
    /// seconds.
    /// </summary>
    private const float kMinAnimationSpeed      = 0.6f;
    private const float kMaxAnimationSpeed      = 1.3f;
    /// <summary>
    /// Used both as the scale cap while the Hanuman super attack grows the owner and as the shrink
    /// rate per second in stateWaitForAttackAnimEnd, so a full 2.5 shrinks back to 1 in 0.6
    /// seconds.
    /// </summary>
    private const float kMaxScale               = 2.5f;
    /// <summary>
    /// Matches the literal 10 that doRamaSuperAttack divides the charge time by, so all spirits are
    /// spread evenly over the charge.
    /// </summary>
    private const int   kMaxRamaSpirits         = 10;


    //-------------------------------------------------------------------------
    private Animator            mAnimComponent;
    private Transform           mTransform;
    private bool                mbDone = false;
    private GameObject          mWeaponJoint = null;
    /// <summary>
    /// Animator state hash of the weapon's attack animation, compared against the current state
    /// each frame; stop sets it to -1 so it matches no state.
    /// </summary>
    private int                 miAttackState = -1;
    private bool                mbShootProjectile;
    private Weapon              mWeapon;
    private float               mfCharge;
    private bool                mbSpawnChargeFx = false;
    private Vector3             mScale = Vector3.one;
    private float               mfAnimationSpeed = 1.0f;
    /// <summary>
    /// Shared countdown whose meaning depends on the state: pre-charge delay, time left to charge,
    /// the shockwave pause, then the minimum wait after firing that stateWaitForAttackAnimEnd
    /// checks.
    /// </summary>
    private float               mfTimer;
    private List<SwirlObject>   mSwirlObjects = new List<SwirlObject>();
    private Vector3             mCorePos;
    private GameObject          mTrailFx = null;
    private bool                mbPlayFloatAnim = false;
    /// <summary>
    /// Set by beginAttack and cleared by stopAttack, so stop only undoes the animator flag and
    /// arrow mesh if they are still raised.
    /// </summary>
    private bool                mbStopAttack = false;
    /// <summary>
    /// Keeps the enemy end notification to a single send per attack even though both the Hanuman
    /// shockwave and stop call sendSuperAttackEndMessage.
    /// </summary>
    private bool                mbSuperAttackEndMessageSent = false;
    /// <summary>
    /// Set when the Hanuman charge countdown expires and cleared once the shockwave fires, so the
    /// fire block runs on only one frame of the shockwave-end animation.
    /// </summary>
    private bool                mbHanumanShockwavePause = false;
    /// <summary>
    /// One-shot flags for the two Jatayu dust effects; each is cleared when its point in the
    /// animation is passed.
    /// </summary>
    private bool                mbSpawnDust1 = false;
    private bool                mbSpawnDust2 = false;
    private GameObject          mJatayuOrbFx = null;
    private GameObject          mRamaChargeSpiritObj = null;
    /// <summary>
    /// Time left until the next Rama charge spirit is spawned, refilled to a tenth of the charge
    /// time after each spawn.
    /// </summary>
    private float               mfChargeSpiritDelay = 0.0f;
    private int                 miNumChargeSpirits = 0;
    private AttackScript        mCurAttackScript = null;


    //-------------------------------------------------------------------------
    // SwirlObject
    //-------------------------------------------------------------------------
    private class SwirlObject
    {
        /// <summary>
        /// Per-object swirl data: current angle in degrees around the core, current and starting
        /// horizontal radius, an angular speed that grows each frame, and the height gap to the
        /// core used as a rise rate.
        /// </summary>
        public float        mfAngle;
        public float        mfRadius;
        public float        mfStartRadius;
        public float        mfSwirlRate;
        public float        mfDeltaY;
        public GameObject   mObject;
    }
    //-------------------------------------------------------------------------



    //-------------------------------------------------------------------------
    public void initialize(Transform transform, Animator anim, GameObject handJoint)
    {
        // Must run before start, since start calls changeState with the states registered below
        // and the attack routines use the transform, animator and hand joint stored here.
        mAnimComponent = anim;
        mTransform = transform;
        mWeaponJoint = handJoint;

        registerStateHandler((int)eState.kPreAttack,             statePreAttack);
        registerStateHandler((int)eState.kAttack,                stateAttack);
        registerStateHandler((int)eState.kWaitForAttackAnimEnd,  stateWaitForAttackAnimEnd);
        registerStateHandler((int)eState.kRunAttackScript,       stateRunAttackScript);
        registerStateHandler((int)eState.kDone,                  stateDone);
    }

    //-------------------------------------------------------------------------
    public void start(Weapon w)
    {
        // Resets the per-attack fields so the same task can be reused for another weapon after
        // finishing.
        miAttackState            = w.miAnimState;
        mbShootProjectile        = false;
        mbDone                   = false;
        mWeapon                  = w;
        mfCharge                 = 0.0f;
        mbSpawnChargeFx          = true;
        mCurAttackScript         = mWeapon.mAttackScript;

        // A weapon with an attack script skips beginAttack and all per-type logic; the script
        // alone decides when the task ends.
        if (mCurAttackScript != null)
        {
            changeState((int)eState.kRunAttackScript);
        }
        else
        {
            // Only the Hanuman super attack gets the one-second pre-charge of statePreAttack
            // before it attacks.
            if (mWeapon.meType == Weapon.eType.kHanumanSuperAttack)
            {
                changeState((int)eState.kPreAttack);
            }
            else
            {
                changeState((int)eState.kAttack);
            }
        }
    }

    //-------------------------------------------------------------------------
    public override void update()
    {
        // Every state handler receives a bFirstFrame flag, which it uses to run its one-time setup
        // before the per-frame work.
        runStates();
    }

    //-------------------------------------------------------------------------
    public override void abort()
    {
        // Goes through the same cleanup as a normal finish and moves to kDone; done still reports
        // false until stateDone sees the animator at idle or hit react.
        stop();
    }

    //-------------------------------------------------------------------------
    public override bool done()
    {
        return mbDone;
    }

    //-------------------------------------------------------------------------
    public void setRamaSpiritObject(GameObject obj)
    {
        // Optional prefab for the Rama charge spirits; when it is null doRamaSuperAttack still
        // counts the spirits down on schedule but spawns nothing.
        mRamaChargeSpiritObj = obj;
    }

    //-------------------------------------------------------------------------
    void stateRunAttackScript(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // Started once, with a null first argument and a zero vector; afterwards the script is
            // only polled.
            mCurAttackScript.start(null, Vector3.zero, true);
        }

        int state = mCurAttackScript.update();
        
        // When the script reports kState_Stop it is stopped before the task's own stop, which then
        // sends the end message and moves to kDone.
        if (state == (int)AttackScript.State.kState_Stop)
        {
            mCurAttackScript.stop();
            stop();
        }
    }

    //-------------------------------------------------------------------------
    void statePreAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // The charge effect appears 5 units above the owner; the tornado charge effect uses
            // the same point and a 3.0 argument.
            Vector3 pos = mTransform.position;
            pos.y += 5.0f;
            Utils.spawnOneShotPrefab(mWeapon.mChargeFx, pos, 0.0f);

            mfTimer = 1.0f;

            SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack3, 1.0f, 500.0f, false);
            SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack2, 0.5f, 500.0f, false);

            Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("hanuman_super_tornado_charge"), pos, 3.0f);
        }

        mfTimer -= Time.deltaTime;

        // After one second of countdown the normal attack state takes over and runs beginAttack.
        if (mfTimer <= 0.0f)
        {
            changeState((int)eState.kAttack);
        }
    }

    //-------------------------------------------------------------------------
    void stateAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // beginAttack runs before the per-type routine on the same first frame, so a routine
            // that sets mbShootProjectile itself (as Jatayu does) overrides the value beginAttack
            // chose.
            beginAttack();
        }


        // Rama
        if (mWeapon.meType == Weapon.eType.kRamaSuperAttack)
        {
            doRamaSuperAttack(bFirstFrame);
        }
        else if (mWeapon.meType == Weapon.eType.kHanumanGroundSlam)
        {
            doHanumanGroundSlamAttack(bFirstFrame);
        }
        else if(mWeapon.meType == Weapon.eType.kHanumanSuperAttack)
        {
            doHanumanSuperAttack(bFirstFrame);
        }
        else if(mWeapon.meType == Weapon.eType.kHanumanBonusTornadoAttack)
        {
            doHanumanBonusTornadoAttack(bFirstFrame);
        }
        else if (mWeapon.meType == Weapon.eType.kJatayuSuperAttack)
        {
            doJatayuSuperAttack(bFirstFrame);
        }
    }

    //-------------------------------------------------------------------------
    void doJatayuSuperAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mbSpawnDust1              = true;
            mbSpawnDust2              = true;
            mbShootProjectile         = true;

            SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXJatauyWeaponFire, 1.0f, false);
        }

        AnimatorStateInfo asi = mAnimComponent.GetCurrentAnimatorStateInfo(0);

        // Nothing happens until the animator has entered the weapon's attack state; every
        // threshold below is a fraction of that clip's normalized time.
        if (asi.nameHash == miAttackState)
        {
            // At 15% of the clip the first dust effect plays, and the orb is attached to the hand
            // joint at local offset (-2, 0, 0) so it follows the hand.
            if (asi.normalizedTime >= 0.15f && mbSpawnDust1)
            {
                Vector3 rot = new Vector3(90.0f, 0.0f, 0.0f);

                Utils.spawnOneShotPrefab(mWeapon.mAuxFx1, mTransform.position, rot, 4.0f);

                mbSpawnDust1 = false;

                Vector3 offset = Vector3.zero;

                offset.x = -2.0f;

                mJatayuOrbFx = Utils.spawnOneShotPrefab(mWeapon.mChargeFx, Vector3.zero, 0.0f);
                mJatayuOrbFx.transform.parent = mWeaponJoint.transform;
                mJatayuOrbFx.transform.localPosition = offset;

                if (mWeapon.mPlayerTrailFx != null)
                {
                    offset = mTransform.position;
                    offset.y -= 2.0f;
                    // The trail effect is placed 2 units below the owner and is not parented, so
                    // it stays where it was spawned.
                    mTrailFx = Utils.spawnOneShotPrefab(mWeapon.mPlayerTrailFx, offset, 0.0f);
                }
            }

            if (asi.normalizedTime >= 0.64f && mbSpawnDust2)
            {
                Vector3 rot = new Vector3(90.0f, 0.0f, 0.0f);

                Utils.spawnOneShotPrefab(mWeapon.mAuxFx2, mTransform.position, rot, 4.0f);

                mbSpawnDust2 = false;
            }

            // The shot happens at 69% of the clip; mfTimer is set to 3 so the wind-down state
            // waits at least three seconds before it may stop.
            if (asi.normalizedTime >= 0.69f && mbShootProjectile)
            {
                mbShootProjectile      = false;

                SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack3, 1.0f, 500.0f, false);

                mfTimer                = 3.0f;


                fireWeapon(true);
                stopAttack();

                changeState((int)eState.kWaitForAttackAnimEnd);


                // The orb and trail are faded over 3 seconds instead of removed, and the
                // references are cleared so stop does not fade them again.
                if (mJatayuOrbFx != null)
                {
                    Utils.softKillFx(mJatayuOrbFx, 3.0f);
                    mJatayuOrbFx = null;
                }

                if (mTrailFx != null)
                {
                    Utils.softKillFx(mTrailFx, 3.0f);
                    mTrailFx = null;
                }
            }
        }
    }

    //-------------------------------------------------------------------------
    void doHanumanGroundSlamAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // The charge time from the weapon's attack info is used here as a delay before firing.
            mfTimer                = mWeapon.mAttackInfo.mProjectileChargeTime;
            mfAnimationSpeed       = kMinAnimationSpeed;
            mbPlayFloatAnim        = true;
            // The trail for the Hanuman attacks is spawned 13 units above the owner.
            mbHanumanShockwavePause = false;

            if (mWeapon.mPlayerTrailFx != null)
            {
                Vector3 pos = mTransform.position;
                pos.y += 13.0f;
                mTrailFx = Utils.spawnOneShotPrefab(mWeapon.mPlayerTrailFx, pos, 0.0f);
            }   
        }

        AnimatorStateInfo asi = mAnimComponent.GetCurrentAnimatorStateInfo(0);

        if (asi.nameHash == miAttackState)
        {
            mfTimer -= Time.deltaTime;

            if (mfTimer <= 0.0f)
            {
                // mfTimer is left at zero, so the wind-down state may stop as soon as the animator
                // is idle and the scale is back to 1.
                mfTimer             = 0.0f;

                // should be exploded at this point and firing toward the ground
                fireWeapon(true);
                stopAttack();

                SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack3, 1.0f, 500.0f, false);

                if (mTrailFx != null)
                {
                    Utils.softKillFx(mTrailFx, 3.0f);
                    mTrailFx = null;
                }

                changeState((int)eState.kWaitForAttackAnimEnd);
            }
        }
    }

    //-------------------------------------------------------------------------
    void doHanumanSuperAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mfTimer                  = mWeapon.mAttackInfo.mProjectileChargeTime;
            // Growth starts from the owner's current scale; the check below adds 1 per second
            // until x reaches kMaxScale, for example 1.5 seconds from a scale of 1.
            mScale                   = mTransform.localScale;
            mfAnimationSpeed         = kMinAnimationSpeed;
            mbPlayFloatAnim          = true;
            mbHanumanShockwavePause  = false;

            if (mWeapon.mPlayerTrailFx != null)
            {
                Vector3 pos = mTransform.position;
                pos.y += 13.0f;
                mTrailFx = Utils.spawnOneShotPrefab(mWeapon.mPlayerTrailFx, pos, 0.0f);
            }
        }

        // Growth runs every frame in this state, whatever the animator is playing; the step may
        // pass 2.5 slightly before the check stops it.
        if (mScale.x < kMaxScale)
        {
            float scale = mScale.x + 1.0f * Time.deltaTime;
            mScale.Set(scale, scale, scale);

            mTransform.localScale = mScale;
        }

        AnimatorStateInfo asi = mAnimComponent.GetCurrentAnimatorStateInfo(0);

        // This routine compares the attack state against fullPathHash, while the other routines
        // use nameHash, so miAttackState must hold the hash kind the weapon's state uses here.
        if (asi.fullPathHash == miAttackState)
        {
            if (mfAnimationSpeed < kMaxAnimationSpeed)
            {
                mfAnimationSpeed += 0.25f * Time.deltaTime;

                mAnimComponent.speed = mfAnimationSpeed;
            }

            mfTimer -= Time.deltaTime;

            // Once the charge time has run out the control parameter is cleared by stopAttack, and
            // the shot waits for the shockwave-end animation state.
            if (mfTimer <= 0.0f)
            {
                mfTimer = 0.0f;
                mbHanumanShockwavePause = true;
                stopAttack();
            }
        }
        else if (asi.fullPathHash == AnimationStates.sHanumanSuperAttackShockwave)
        {
            // do nothing
        }
        else if (asi.fullPathHash == AnimationStates.sHanumanSuperAttackShockwaveEnd)
        {
            if (mbHanumanShockwavePause)
            {
                // Fires without recharge; the weapon is recharged only after the two-second pause
                // below ends.
                fireWeapon(false);

                Utils.spawnOneShotPrefabWithParent(EffectManager.getEffectPrefab("hanuman_super_tornado_beam"), mTransform, Vector3.zero, Vector3.zero, 3.0f);
                Utils.spawnOneShotPrefabWithParent(EffectManager.getEffectPrefab("hanuman_super_tornado_shockwave"), mTransform, Vector3.zero, Vector3.zero, 3.0f);
                SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack3, 1.0f, 500.0f, false);

                // Animator speed 0 freezes the pose on the shockwave-end state for the two-second
                // timer, so this branch keeps running until the pause ends.
                mAnimComponent.speed    = 0.0f;
                mfTimer                 = 2.0f;
                mbHanumanShockwavePause = false;

                // Enemies are released here, at the shockwave, rather than when the task stops;
                // the sent flag stops stop from sending again.
                sendSuperAttackEndMessage();
            }

            if (mfTimer > 0.0f)
            {
                mfTimer -= Time.deltaTime;

                if (mfTimer <= 0.0f)
                {
                    // Speed is reset to 1 here, but the wind-down state will set it from
                    // mfAnimationSpeed again while that value is still above 1.
                    mAnimComponent.speed        = 1.0f;
                    mfTimer                     = 0.0f;

                    if (mTrailFx != null)
                    {
                        Utils.softKillFx(mTrailFx, 3.0f);
                        mTrailFx = null;
                    }

                    mWeapon.recharge();

                    // mfTimer is zero on entry to the wind-down state, so only the idle check and
                    // the shrink back to scale 1 hold it there.
                    changeState((int)eState.kWaitForAttackAnimEnd);
                }
            }
        }
    }

    //-------------------------------------------------------------------------
    void doHanumanBonusTornadoAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // Same flow as the ground slam: count the charge time down once the attack animation
            // is playing, then fire with recharge and wind down.
            mfTimer = mWeapon.mAttackInfo.mProjectileChargeTime;
            mfAnimationSpeed = kMinAnimationSpeed;
            mbPlayFloatAnim = true;
            mbHanumanShockwavePause = false;

            if (mWeapon.mPlayerTrailFx != null)
            {
                Vector3 pos = mTransform.position;
                pos.y += 13.0f;
                mTrailFx = Utils.spawnOneShotPrefab(mWeapon.mPlayerTrailFx, pos, 0.0f);
            }
        }

        AnimatorStateInfo asi = mAnimComponent.GetCurrentAnimatorStateInfo(0);
        if (asi.nameHash == miAttackState)
        {
            mfTimer -= Time.deltaTime;

            if (mfTimer <= 0.0f)
            {
                mfTimer = 0.0f;

                // should be exploded at this point and firing toward the ground
                fireWeapon(true);
                stopAttack();

                SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack3, 1.0f, 500.0f, false);

                if (mTrailFx != null)
                {
                    Utils.softKillFx(mTrailFx, 3.0f);
                    mTrailFx = null;
                }

                changeState((int)eState.kWaitForAttackAnimEnd);
            }
        }
    }

    //-------------------------------------------------------------------------
    void doRamaSuperAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack1, 1.0f, 500.0f, false);

            // Ten spirits spaced by a tenth of the charge time; with a 2-second charge one appears
            // every 0.2 seconds, and the tenth is due at 2 seconds, about when the shot fires.
            mfChargeSpiritDelay = mWeapon.mAttackInfo.mProjectileChargeTime / 10;
            miNumChargeSpirits = kMaxRamaSpirits;
        }

        AnimatorStateInfo asi = mAnimComponent.GetCurrentAnimatorStateInfo(0);

        if (asi.nameHash == miAttackState)
        {
            // The charge effect is spawned 3.5 units above the hand joint on the first frame the
            // attack animation plays, not on the state's first frame.
            if (mbSpawnChargeFx)
            {
                Vector3 pos = mWeaponJoint.transform.position;
                pos.y += 3.5f;
                Utils.spawnOneShotPrefab(mWeapon.mChargeFx, pos, 0.0f);
                mbSpawnChargeFx = false;
            }

            // charge up loose Rama spirits
            if (miNumChargeSpirits > 0)
            {
                mfChargeSpiritDelay -= Time.deltaTime;

                if (mfChargeSpiritDelay <= 0.0f)
                {
                    if (mRamaChargeSpiritObj != null)
                    {
                        Vector3 point = mWeaponJoint.transform.position;
                        point.y += 3.5f;
                        // Each spirit is spawned at the origin and then launched, with launch
                        // given a random point around the spot above the hand (from
                        // randomPointAroundCenterXZ with 50) and that spot itself.
                        Vector3 position = Utils.randomPointAroundCenterXZ(point, 50);
                        GameObject obj = Utils.spawnOneShotPrefab(mRamaChargeSpiritObj, Vector3.zero, 0.0f);

                        if (obj != null)
                        {
                            PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();

                            proj.launch(position, point, 100.0f, 0, true);
                        }
                    }

                    // The count and the delay advance even when no prefab is set, so the timing
                    // does not depend on the spirit object.
                    miNumChargeSpirits--;
                    mfChargeSpiritDelay = mWeapon.mAttackInfo.mProjectileChargeTime / 10;
                }
            }

            // Charge builds only while the attack animation plays, and the shot needs
            // mbShootProjectile, which beginAttack set only if the weapon has a projectile prefab.
            mfCharge += Time.deltaTime;

            if (mbShootProjectile && mfCharge >= mWeapon.mAttackInfo.mProjectileChargeTime)
            {
                // Three seconds is the least time the wind-down state will wait before it may stop
                // the task.
                mfTimer = 3.0f;

                fireWeapon(true);

                SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack3, 1.0f, 500.0f, false);
                SoundBank.playSound(mTransform.position, (int)SoundBank.eSFXId.kSFXSuperAttack1Fire, 1.0f, 500.0f, false);

                stopAttack();
                changeState((int)eState.kWaitForAttackAnimEnd);
            }
        }
    }

    //-------------------------------------------------------------------------
    void stateWaitForAttackAnimEnd(bool bFirstFrame)
    {
        mfTimer -= Time.deltaTime;

        // Only a speed raised above 1 by the Hanuman ramp is lowered, at 1 per second; for example
        // 1.3 drops to 1 in about 0.3 seconds.
        if (mfAnimationSpeed > 1.0f)
        {
            mfAnimationSpeed -= 1.0f * Time.deltaTime;

            mAnimComponent.speed = mfAnimationSpeed;
        }

        if (mScale.x > 1.0f)
        {
            // The last step may take the scale a little below 1; stop then sets localScale back to
            // exactly Vector3.one.
            float scale = mScale.x - kMaxScale * Time.deltaTime;
            mScale.Set(scale, scale, scale);

            mTransform.localScale = mScale;
        }

        if (mfTimer <= 0.0f)
        {
            AnimatorStateInfo asi = mAnimComponent.GetCurrentAnimatorStateInfo(0);

            // Stopping needs all three: the timer run out, the animator back at idle, and the
            // scale shrunk to 1 or below.
            if (asi.nameHash == AnimationStates.sIdle && mScale.x <= 1.0f)
            {
                stop();
            }
        }
    }

    //-------------------------------------------------------------------------
    void stateDone(bool bFirstFrame)
    {
        // Without an animator the task finishes at once; with one it waits until idle or hit react
        // so the caller does not start something else during the attack animation.
        if (mAnimComponent != null)
        {
            AnimatorStateInfo asi = mAnimComponent.GetCurrentAnimatorStateInfo(0);

            if (asi.nameHash == AnimationStates.sIdle || asi.nameHash == AnimationStates.sHitReact)
            {
                mbDone = true;
            }
        }
        else
        {
            mbDone = true;
        }
    }

    //-------------------------------------------------------------------------
    void setWeaponMeshVisible(bool bVisible, string name)
    {
        if (mTransform != null)
        {
            // Looks up the named child of the owner's transform; if the owner or the child is
            // missing the call does nothing.
            Transform child = mTransform.FindChild(name);

            if (child != null)
            {
                child.gameObject.SetActive(bVisible);
            }
        }
    }

    //-------------------------------------------------------------------------
    void stop()
    {
        // stopAttack only runs if beginAttack raised the attack and nothing has lowered it yet, so
        // the attack-script path and repeated stops do not touch the animator.
        if (mbStopAttack)
        {
            stopAttack();
        }

        sendSuperAttackEndMessage();

        if (mTrailFx != null)
        {
            Utils.softKillFx(mTrailFx, 3.0f);
            mTrailFx = null;
        }

        // Resets the attack hash, scale, animator speed and swirl list so a later start begins
        // from a neutral state.
        miAttackState = -1;
        mTransform.localScale = Vector3.one;
        mAnimComponent.speed = 1.0f;
        mSwirlObjects.Clear();

        if (mJatayuOrbFx != null)
        {
            Utils.softKillFx(mJatayuOrbFx, 3.0f);
            mJatayuOrbFx = null;
        }

        changeState((int)eState.kDone);
    }

    //-------------------------------------------------------------------------
    void beginAttack()
    {
        // A weapon without a projectile prefab does not shoot on the Rama path, which checks this
        // flag before firing.
        mbShootProjectile           = mWeapon.mProjectilePrefab != null;
        mfCharge                    = 0.0f;
        mbStopAttack                = true;

        if (mAnimComponent != null)
        {
            // The weapon's control parameter is raised on the animator here and lowered in
            // stopAttack.
            mAnimComponent.SetBool(mWeapon.mControlParam, true);
        }
      
        setWeaponMeshVisible(true, "arrow_mesh");

        //
        // Send effect to all enemies in range!
        //
        float                      fDistanceSquared = mWeapon.mAttackInfo.mRange * mWeapon.mAttackInfo.mRange;
        // Distances are compared squared to avoid a square root; a range of 20 gives a limit of
        // 400.
        GameObject[]               objs             = GameObject.FindGameObjectsWithTag("Enemy");
        List<GameObject>           targets          = new List<GameObject>();
        Vector3                    pos              = mTransform.position;

        foreach (GameObject obj in objs)
        {
            Vector3 objPos = obj.transform.position;
            float   fDist  = Utils.distanceSquared(pos, objPos);

            if (fDist <= fDistanceSquared)
            {
                // Every tagged enemy within range gets OnSuperAttack with 0.04; enemies without
                // such a handler are skipped without error.
                obj.SendMessage("OnSuperAttack", 0.04f, SendMessageOptions.DontRequireReceiver);
                targets.Add(obj);
            }
        }

        // Re-arms the end message for this attack.
        mbSuperAttackEndMessageSent = false;
    }

    //-------------------------------------------------------------------------
    void stopAttack()
    {
        mbStopAttack                = false;
        
        if (mWeapon != null && mAnimComponent != null)
        {
            // Clearing the control parameter lowers the attack flag set in beginAttack; the arrow
            // mesh is hidden again and the charge is reset.
            mAnimComponent.SetBool(mWeapon.mControlParam, false);
        }

        setWeaponMeshVisible(false, "arrow_mesh");

        mbShootProjectile           = false;
        mfCharge                    = 0.0f;
    }

    //-------------------------------------------------------------------------
    void sendSuperAttackEndMessage()
    {
        if (!mbSuperAttackEndMessageSent)
        {
            // The set of enemies is found again from current positions at the time of the call,
            // not taken from the list built in beginAttack.
            float             fDistanceSquared = mWeapon.mAttackInfo.mRange * mWeapon.mAttackInfo.mRange;
            GameObject[]      objs             = GameObject.FindGameObjectsWithTag("Enemy");
            Vector3           pos              = mTransform.position;

            foreach (GameObject obj in objs)
            {
                Vector3 objPos = obj.transform.position;
                float   fDist = Utils.distanceSquared(pos, objPos);

                if (fDist <= fDistanceSquared)
                {
                    // Besides the message, each enemy's NavMeshAgent is resumed and its
                    // NavMeshObstacle re-enabled, undoing what setupSwirlObjects does to swirled
                    // enemies.
                    obj.SendMessage("OnSuperAttackEnd", null, SendMessageOptions.DontRequireReceiver);

                    NavMeshAgent agent = obj.GetComponent<NavMeshAgent>();

                    if (agent != null)
                    {
                        agent.updatePosition = true;
                        agent.updateRotation = true;
                        agent.Resume();
                    }

                    NavMeshObstacle obstacle = obj.GetComponent<NavMeshObstacle>();

                    if (obstacle != null)
                    {
                        obstacle.enabled = true;
                    }
                }
            }

            mbSuperAttackEndMessageSent = true;
        }
    }

    //-------------------------------------------------------------------------
    void fireWeapon(bool bRecharge)
    {
        // bRecharge is passed through to the weapon; the Hanuman super attack passes false and
        // calls recharge itself after its pause.
        mWeapon.fire(mTransform, mWeaponJoint.transform, Vector3.zero, Vector3.zero, bRecharge);

        PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();

        // create buff on enemies hit
        if (playerBase != null)
        {
            // The buff is created through the local player's base, and only if one exists.
            playerBase.CreateBuff(mWeapon);
        }

        mbShootProjectile = false;
        // Clearing these keeps the Rama branch from firing again on a later frame.
        mfCharge = 0.0f;
    }

    //-------------------------------------------------------------------------
    void updateSwirlObjects()
    {
        // Walks backwards so RemoveAt on destroyed objects does not skip the next entry.
        for (int i = mSwirlObjects.Count - 1; i >= 0; i--)
        {
            SwirlObject swirlObj = mSwirlObjects[i];

            if (swirlObj.mObject == null)
            {
                mSwirlObjects.RemoveAt(i);
                continue;
            }

            // The angular speed grows by one each frame, so the spin speeds up with the frame
            // count, and the angle is wrapped back below 360.
            swirlObj.mfSwirlRate++;
            swirlObj.mfAngle += swirlObj.mfSwirlRate * Time.deltaTime;

            if (swirlObj.mfAngle >= 360.0f)
            {
                swirlObj.mfAngle -= 360.0f;
            }

            // The radius shrinks linearly to zero over the charge time; for example a start radius
            // of 30 with a 3-second charge loses 10 per second and is clamped at 0.
            swirlObj.mfRadius -= (1.0f / mWeapon.mAttackInfo.mProjectileChargeTime) * swirlObj.mfStartRadius * Time.deltaTime;
            swirlObj.mfRadius = Mathf.Max(0.0f, swirlObj.mfRadius);

            Vector3 newPos                 = mCorePos;
            Transform t                    = swirlObj.mObject.transform;

            newPos.y                       = t.position.y;
            newPos.x                       += Mathf.Cos(swirlObj.mfAngle * Mathf.Deg2Rad) * swirlObj.mfRadius;
            newPos.z                       += Mathf.Sin(swirlObj.mfAngle * Mathf.Deg2Rad) * swirlObj.mfRadius;

            // Each object rises by mfDeltaY per second, so it covers the starting gap to the core
            // in about one second and is then held at the core's height.
            newPos.y                       += swirlObj.mfDeltaY * Time.deltaTime * 1.0f;
            newPos.y                       = Mathf.Min(newPos.y, mCorePos.y);

            t.localPosition                = newPos;

            if (mbPlayFloatAnim)
            {
                Animator        animComp = swirlObj.mObject.GetComponent<Animator>();

                if (animComp != null)
                {
                    animComp.SetBool("TornadoFloat", true);
                    animComp.speed = 0.1f;
                }
            }
        }

        // The float animation is set on every current swirl object in a single pass, then switched
        // off so it is not set again each frame.
        if (mbPlayFloatAnim)
        {
            mbPlayFloatAnim = false;
        }
    }

    //-------------------------------------------------------------------------
    void setupSwirlObjects(List<GameObject> objects)
    {
        // The core sits 10 units above the owner; every object's radius, angle and rise rate are
        // measured from it.
        mCorePos = mTransform.position;
        mCorePos.y += 10.0f;

        foreach (GameObject obj in objects)
        {
            EnemyTower et = obj.GetComponent<EnemyTower>();

            // Enemies with an EnemyTower component are never added to the swirl.
            if (et != null)
            {
                // towers are not swirled
                continue;
            }

            SwirlObject         swirlObj = new SwirlObject();
            Vector3             objPos = obj.transform.position;
          
            swirlObj.mObject        = obj;
            // Radius and angle come from the horizontal offset only; an object 3 units along x and
            // 4 along z from the core gets radius 5.
            swirlObj.mfRadius       = Utils.distanceXZ(mCorePos, objPos);
            swirlObj.mfStartRadius  = swirlObj.mfRadius;
            swirlObj.mfSwirlRate    = 0.0f;
            swirlObj.mfDeltaY       = mCorePos.y - objPos.y;

            Vector3 directionVec    = (objPos - mCorePos);
            directionVec.y          = 0.0f;
            directionVec.Normalize();

            swirlObj.mfAngle        = Utils.angleOfVector2D(directionVec.x, directionVec.z);

            NavMeshAgent agent      = obj.GetComponent<NavMeshAgent>();

            if (agent != null)
            {
                // Path-following is halted and the obstacle disabled so the swirl can move the
                // enemy; sendSuperAttackEndMessage turns both back on.
                agent.ResetPath();
                agent.Stop();
            }

            NavMeshObstacle obstacle = obj.GetComponent<NavMeshObstacle>();

            if (obstacle != null)
            {
                obstacle.enabled = false;
            }

            mSwirlObjects.Add(swirlObj);
        }
    }
}
