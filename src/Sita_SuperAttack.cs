/*
 * Runs a two-phase super attack driven partly by animation events. Join slows every enemy within
 * attack range through OnSuperAttack and spins a bow energy effect for the charge time. It then
 * clears the weapon's control bool and moves to Unleash. The sita_bow_break event fires a volley
 * at the slowed enemies plus ten scattered shots and arms a one-second end timer. When that timer
 * expires, Unleash releases the enemies kept in mAffectedObjects and recharges the weapon.
 */
using UnityEngine;
using LogicSystem;
using System.Collections.Generic;

public class Sita_SuperAttack : AttackScript
{
    const int kState_Join = 1;
    const int kState_Unleash = 2;
    Vector3 mStartPos = Vector3.zero;

    float mfChargeTimer = 0.0f;

    int miBowState;
    GameObject mBowEnergyFx = null;


    List<LogicCore> mAffectedObjects = new List<LogicCore>();

    Vector3 mBowEnergyRot = Vector3.zero;
    float mfRotationSpeed = 0.0f;

    float mfEndTimer = 0.0f;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        // Kept off until start so no state handler runs before the attack begins.
        mbRunStateMachine = false;
        mStateMachine.registerStateHandler(kState_Join, stateJoin);
        mStateMachine.registerStateHandler(kState_Unleash, stateUnleash);

        HitBoxController hbc = transform.GetComponent<HitBoxController>();
        // sita_bow_join spawns the charge effect and sita_bow_break fires the volley; both come
        // from the HitBoxController's custom triggers.
        hbc.registerCustomTriggerFunction("sita_bow_join", bowJoin);
        hbc.registerCustomTriggerFunction("sita_bow_break", bowBreak);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        mbAutoFaceTarget = false;
        mbRunStateMachine = true;
        miUpdateFnReturnValue = 2;

        mStateMachine.changeState(kState_Join);

        mStartPos = mTransform.position;

        mBowEnergyRot = Vector3.zero;
        mfRotationSpeed = 1.1f;

        // face the camera
        if ((Camera.main != null))
        {
            // Turns the attacker toward the main camera, if one exists, instead of the target.
            Vector3 facePos = Camera.main.transform.position;

            Utils.faceTargetPosImmediate(mTransform, facePos);
        }
    }

    void stateJoin(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            beginSuperAttack();

            // Join lasts the weapon's projectile charge time, after which the control bool is
            // cleared and Unleash begins.
            mfChargeTimer = mWeapon.mAttackInfo.mProjectileChargeTime;
            SoundBank.playSound2d(mTransform.position, 171, UnityEngine.Random.Range(0.75f, 1.0f)); 
        }
        if (mBowEnergyFx != null)
        {
            mBowEnergyRot.y += mfRotationSpeed * Time.deltaTime;
            // Added per frame, not per second, so spin-up depends on frame rate: after 60 frames
            // the speed is 1.1 + 180 = 181.1 degrees per second.
            mfRotationSpeed += 3.0f;        // grow faster each frame

            mBowEnergyFx.transform.localEulerAngles = mBowEnergyRot;
        }

        mfChargeTimer -= Time.deltaTime;
        if (mfChargeTimer <= 0.0f)
        {
            if (mAnimComponent != null)
            {
                mAnimComponent.SetBool(mWeapon.mControlParam, false);
            }
            mStateMachine.changeState(kState_Unleash);
        }
    }


    void stateUnleash(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
        }

        // Unleash does nothing until bowBreak arms mfEndTimer; one second later the enemies are
        // released and the weapon recharges.
        if (mfEndTimer > 0.0f)
        {
            mfEndTimer -= Time.deltaTime;
            if (mfEndTimer <= 0.0f)
            {
                mfEndTimer = 0.0f;
                endSuperAttack();
                mStateMachine.changeState(kStateWaitForAnimToEnd);
            }
        }
    }

    void beginSuperAttack()
    {
        // Squared range against squared distances; every Enemy-tagged object in range is slowed
        // and remembered for release in endSuperAttack.
        float fRangeSqr = mWeapon.mAttackInfo.mRange * mWeapon.mAttackInfo.mRange;

        List<GameObject> targets = LogicSystem.QueryManager.findInstanceByTag("Enemy");
        mAffectedObjects.Clear();
        if (targets != null)
        {
            Vector3 startPos = mTransform.position;
            foreach (GameObject obj in targets)
            {
                if (obj != null)
                {
                    Vector3 targetPos = obj.transform.position;
                    float curDistSq = Utils.distanceSquared(startPos, targetPos);
                    if (curDistSq <= fRangeSqr)
                    {
                        LogicCore lc = obj.GetComponent<LogicCore>();
                        lc.OnSuperAttack(0.04f);         // temp value used: slows everything using the "ActionableScaler" or whatever the mod's name was to 4% instead of 0

                        mAffectedObjects.Add(lc);
                    }
                }
            }
        }
    }

    void endSuperAttack()
    {
        // Entries destroyed since the slow began are skipped.
        foreach (LogicCore lc in mAffectedObjects)
        {
            if (lc != null)
            {
                lc.OnSuperAttackEnd();
            }
        }

        mAffectedObjects.Clear();

        mWeapon.recharge();
    }

    /// <summary>
    /// Fires from 6 units above the attacker: one projectile per affected enemy, aimed at its focus
    /// point when set, then ten more at points on a circle of attack-range radius.
    /// </summary>
    void fireSuperProjectile()
    {
        Vector3 startPos = mTransform.position;
        startPos.y += 6.0f;

        float fRange = mWeapon.mAttackInfo.mRange;

        // get all the centers of the targets on the list
        if (mAffectedObjects.Count > 0)
        {
            foreach (LogicCore lc in mAffectedObjects)
            {
                if (lc != null)
                {
                    Vector3 targetPos = lc.transform.position;
                    if (lc.mTargetFocusPoint != null)
                    {
                        targetPos = lc.mTargetFocusPoint.position;
                    }

                    spawnProjectile(startPos, targetPos);
                }
            }
        }

        float angle = 10.0f;
        int numRandomProj = 10;

        // distribute the rest of the projectiles around the center point
        for (int ix = 0; ix < numRandomProj; ix++)
        {
            // Angles start at 10 degrees and grow by 45 to 75 each time, so the tenth point lands
            // between 415 and 685 degrees, wrapping past a full turn.
            Vector3 targetPos = Utils.angleToPointOnCircleXZ(startPos, fRange, angle);
            angle += UnityEngine.Random.Range(45.0f, 75.0f);
            spawnProjectile(startPos, targetPos);
        }

        mbShootProjectile = false;
    }

    void spawnProjectile(Vector3 startPos, Vector3 targetPos)
    {
        GameObject newWep = Utils.spawnOneShotPrefab(mWeapon.mProjectilePrefab, startPos, Vector3.zero, 0.0f);
        if (newWep != null)
        {
            PlayerProjectile newPP = newWep.GetComponent<PlayerProjectile>();
            newPP.setOwner(mTransform);
            newPP.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
            newPP.launch(startPos, targetPos, mWeapon.mAttackInfo.mProjectileSpeed, mWeapon.mAttackInfo.mDamage, false);
        }
    }

    void bowBreak(string eventName, float time)
    {
        if (mBowEnergyFx != null)
        {
            // The charge effect fades over a second while the volley and shockwave fire.
            Utils.softKillFxAndInChildren(mBowEnergyFx, 1.0f);
        }
        
        fireSuperProjectile();

        Vector3 effectPos = mTransform.position;
        effectPos.y += 5.0f;

        Vector3 rot = Vector3.zero;
        rot.x = 90.0f;          // because of ground conform

        Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("sita_super_shockwave"), effectPos, rot, 5.0f);
        SoundBank.playSound2d(mTransform.position, 234, UnityEngine.Random.Range(0.75f, 1.0f)); 

        // Arms the one-second countdown that stateUnleash waits on.
        mfEndTimer = 1.0f;
    }

    void bowJoin(string eventName, float time)
    {
        // Only spawns when no charge effect is held, so a repeated join event adds nothing.
        if (mBowEnergyFx == null)
        {
            Vector3 effectPos = mTransform.position;
            effectPos.y += 6.5f;

            // spawn charge
            mBowEnergyFx = Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("sita_bow_join_fx"), effectPos, 0.0f);

            SoundBank.playSound2d(mTransform.position, 38, UnityEngine.Random.Range(0.75f, 1.0f));
            SoundBank.playSound2d(mTransform.position, 250, UnityEngine.Random.Range(0.75f, 1.0f)); 
        }
    }
};
