/*
 * A super attack driven by animation events. start moves the weapon to an alternate joint;
 * setSugrivaScript must be called first, because the script reference is used directly. On its
 * first frame, the super-move state finds every Enemy-tagged object within mRange, calls
 * OnSuperAttack(0.04) on each and records them. The shockwave event clears the weapon's animator
 * bool and opens a portal effect. The army event fires projectiles at each recorded enemy and six
 * around a circle, ends the attack on those enemies, recharges the weapon, returns to waiting for
 * the animation end and triggers the fade-out event.
 */
using UnityEngine;
using System.Collections.Generic;
using LogicSystem;

public class Sugriva_SuperAttack : AttackScript
{
    private const int kState_SuperMove = 1;
    private const int kState_Unleash = 2;

    private Vector3 mStartPos;
    private Vector3 mProjectileStartOffset = new Vector3(0f, 0f, 5f);
    private bool mbArmyUnleashed = false;
    /// <summary>
    /// Holds the enemies that beginSuperAttack caught, so the firing and ending steps act on that
    /// same set.
    /// </summary>
    private List<LogicCore> mAffectedObjects = new List<LogicCore>();
    
    private Sugriva mSurgrivaScript;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mbRunStateMachine = false;

        // Only the super-move state is registered here. The rest of the attack runs from the
        // animation event methods below.
        mStateMachine.registerStateHandler(kState_SuperMove, stateSuperMove);
    }

    public void setSugrivaScript(Sugriva script)
    {
        mSurgrivaScript = script;
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        // Set before base.start runs.
        mbAutoFaceTarget = false;

        base.start(enemy, targetPos, bShootAtPos);

        mbRunStateMachine = true;
        miUpdateFnReturnValue = UpdateStatus.kStatus_Continue;
        mStateMachine.changeState(kState_SuperMove);

        mStartPos = mTransform.position;
        mbArmyUnleashed = false;

        mSurgrivaScript.moveWeaponToAlternateJoint();
    }

    void stateSuperMove(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            beginSuperAttack();
        }
    }

    void beginSuperAttack()
    {
        float range = mWeapon.mAttackInfo.mRange;
        // Compares squared values to avoid square roots. Example: a range of 10 becomes 100, so an
        // enemy at squared distance 81 is caught.
        range *= range;

        List<GameObject> allEnemies = QueryManager.findInstanceByTag("Enemy");

        // Clears any earlier set so only enemies in range on this start are affected.
        mAffectedObjects.Clear();
        if (allEnemies != null)
        {
            Vector3 startPos = mTransform.position;
            foreach (GameObject curEnemy in allEnemies)
            {
                if (curEnemy != null)
                {
                    Vector3 endPos = curEnemy.transform.position;
                    float distanceToEnemy = Utils.distanceSquared(startPos, endPos);
                    if (distanceToEnemy <= range)
                    {
                        LogicCore core = curEnemy.GetComponent<LogicCore>();
                        core.OnSuperAttack(0.04f);
                        mAffectedObjects.Add(core);
                    }
                }
            }
        }
    }

    void endSuperAttack()
    {
        foreach (LogicCore core in mAffectedObjects)
        {
            if (core != null)
            {
                core.OnSuperAttackEnd();
            }
        }

        mAffectedObjects.Clear();
        mWeapon.recharge();
        base.stop();
    }


    void fireSuperProjectile()
    {
        // Only the Z of the offset is used, so projectiles start 5 units ahead of the owner, the
        // same offset the portal effect uses.
        Vector3 startPos = mTransform.position + (mTransform.forward * mProjectileStartOffset.z);
        float range = mWeapon.mAttackInfo.mRange;

        // Spawn projectiles at target
        if (mAffectedObjects.Count > 0)
        {
            foreach (LogicCore curEnemy in mAffectedObjects)
            {
                if (curEnemy != null)
                {
                    Vector3 endPos = curEnemy.transform.position;
                    // Projectiles aim at the enemy's focus point when it has one, otherwise at its
                    // origin.
                    if(curEnemy.mTargetFocusPoint != null)
                    {
                        endPos = curEnemy.mTargetFocusPoint.position;
                    }
                    spawnProjectile(startPos, endPos);
                }
            }
        }

        // Spawn projectiles on circle
        float curAngle = 0;
        for (int i = 0; i < 6; i++)
        {
            // Points lie on a circle of radius mRange. The first angle is 0, and each later one
            // advances by a random 45 to 75.
            Vector3 projectileTarget = Utils.angleToPointOnCircleXZ(startPos, range, curAngle);
            curAngle += UnityEngine.Random.Range(45f, 75f);
            spawnProjectile(startPos, projectileTarget);
        }

        mbShootProjectile = false;
    }

    void spawnProjectile(Vector3 startPos, Vector3 targetPos)
    {
        GameObject projectile = Utils.spawnOneShotPrefab(mWeapon.mProjectilePrefab, startPos);

        if (projectile != null)
        {
            // A single random factor for all three axes keeps the shape and varies the size by up
            // to 10%.
            float projectileScale = UnityEngine.Random.Range(0.9f, 1.1f);
            projectile.transform.localScale = new Vector3(projectileScale, projectileScale, projectileScale);

            PlayerProjectile script = projectile.GetComponent<PlayerProjectile>();
            script.setOwner(mTransform);
            // Copies the attack ID and aggregate stats onto the projectile before launching it.
            script.CopyWeaponData( mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData );
            script.launch(startPos, targetPos, mWeapon.mAttackInfo.mProjectileSpeed, mWeapon.mAttackInfo.mDamage, false);
        }
    }

    public void sugrivaShockwaveEvent(AnimationEvent eventParams)
    {
        if (mAnimComponent != null)
        {
            // Clearing the weapon's control parameter lets the animator leave the super attack
            // pose.
            mAnimComponent.SetBool(mWeapon.mControlParam, false);
        }

        // The portal is parented to the owner 5 units ahead and lasts 4 seconds.
        Utils.spawnOneShotPrefabWithParent(EffectManager.getEffectPrefab("sugriva_super_portal_fx"), mTransform, mProjectileStartOffset, Vector3.zero, 4f);
    }

    public void sugrivaMonkeyArmyEvent(AnimationEvent eventParams)
    {
        mbArmyUnleashed = true;
        fireSuperProjectile();
        // Projectiles go out before endSuperAttack clears the affected list they read.
        endSuperAttack();
        // Set after base.stop inside endSuperAttack, so the animation plays out in the wait state.
        mStateMachine.changeState(kStateWaitForAnimToEnd);
        EventManager.GetInstance().TriggerEvent("sugriva_super_fade_out");
    }
}
