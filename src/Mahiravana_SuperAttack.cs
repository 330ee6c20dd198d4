/*
 * Runs a boss super attack as a two-state sequence: start aims five units ahead and enters the
 * conjure state, which puts each in-range object found with the Enemy tag into a super attack
 * state and plays effects. When the weapon animation reaches the projectile fire time, conjure
 * spawns the projectile with that tagged list and hands over to unleash. Unleash waits until the
 * projectile is done or gone, then releases the tagged enemies, recharges the weapon and stops.
 * The tagged list is shared by begin, fire and end, so they must run in that order.
 */
using UnityEngine;
using System.Collections.Generic;
using LogicSystem;

public class Mahiravana_SuperAttack : AttackScript
{
    private const int kState_Conjure = 1;
    private const int kState_Unleash = 2;
    /// <summary>
    /// Set in fireSuperProjectile and reset to null in beginSuperAttack; the unleash state polls it
    /// to decide when the attack ends.
    /// </summary>
    private MahiravanaSuperAttackProjectile mProjectile;

    private Vector3 mStartPos;

    /// <summary>
    /// Enemies put into the super attack state by beginSuperAttack; the same list is handed to the
    /// projectile and walked by endSuperAttack to undo that state.
    /// </summary>
    private List<LogicCore> mAffectedObjects = new List<LogicCore>();

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        // The flag is cleared here and only set again in start.
        mbRunStateMachine = false;
        mStateMachine.registerStateHandler(kState_Conjure, stateConjure);
        mStateMachine.registerStateHandler(kState_Unleash, stateUnleash);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        // The caller's target position is ignored: the attack always aims at a point 5 units in
        // front of the caster.
        targetPos = mTransform.position + mTransform.forward * 5f;
        base.start(enemy, targetPos, bShootAtPos);
        mbRunStateMachine = true;
        miUpdateFnReturnValue = kStateShootProjectile;
        mStateMachine.changeState(kState_Conjure);

        // Captured after base.start so both effects spawn where the caster stood when the attack
        // began.
        mStartPos = mTransform.position;
        SoundBank.playSound2d(mTransform.position, SoundBank.eSfxId.MAHIRAVANA_SUPERATTACK_CAST, 1f, false);
    }

    private void stateConjure(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            beginSuperAttack();

            Vector3 fxPos = mStartPos + new Vector3(0f, 0f, 0f);
            Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("mahiravana_supercut"), fxPos, 5f);
        }

        if (inAnimState(mWeapon.miAnimState))
        {
            float t = normalizedTime();
            // fireSuperProjectile clears mbShootProjectile, so this block runs at most once per
            // cast.
            if (mbShootProjectile &&
                t >= mWeapon.mAttackInfo.mProjectileFireTime)
            {
                Vector3 fxPos = mStartPos + new Vector3(0f, 0f, 0f);
                GameObject krakenFX = Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("mahiravana_super_kraken"), fxPos, 6f);
                SoundBank.playSound2d(mTransform.position, SoundBank.eSfxId.MAHIRAVANA_SUPERATTACK_CROW, 1f, false);
                if (krakenFX != null)
                {
                    krakenFX.transform.localScale = new Vector3(2f, 2f, 2f);
                    FadeObject fo = krakenFX.GetComponent<FadeObject>();
                    if (fo != null)
                    {
                        fo.StartDelay = 2.5f;
                        fo.fadeOut();
                        fo = null;
                    }
                }

                if (mAnimComponent != null)
                {
                    mAnimComponent.SetBool(mWeapon.mControlParam, false);
                }
                fireSuperProjectile();
                mStateMachine.changeState(kState_Unleash);
            }
        }
    }

    private void stateUnleash(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
        }

        // A null projectile also ends the attack, so tagged enemies are still released rather than
        // left in the super attack state.
        if (mProjectile == null ||
            mProjectile.isDone())
        {
            endSuperAttack();
            mStateMachine.changeState(kStateWaitForAnimToEnd);
        }
    }

    private void beginSuperAttack()
    {
        mProjectile = null;
        // Compares squared distances; with a range of 10, rangeSquared is 100 and an enemy 8 units
        // away (64) is included.
        float rangeSquared = mWeapon.mAttackInfo.mRange * mWeapon.mAttackInfo.mRange;
        List<GameObject> enemies = QueryManager.findInstanceByTag("Enemy");

        mAffectedObjects.Clear();

        if (enemies != null)
        {
            Vector3 myPos = mTransform.position;
            foreach (GameObject enemy in enemies)
            {
                if (enemy != null)
                {
                    Vector3 enemyPos = enemy.transform.position;
                    float distanceToEnemy = Utils.distanceSquared(myPos, enemyPos);
                    if (distanceToEnemy <= rangeSquared)
                    {
                        LogicCore core = enemy.GetComponent<LogicCore>();
                        core.OnSuperAttack(0.04f);
                        mAffectedObjects.Add(core);
                    }
                }
            }
        }
    }

    private void endSuperAttack()
    {
        // Cores destroyed since the cast began compare equal to null in Unity and are skipped.
        foreach (LogicCore core in mAffectedObjects)
        {
            if (core != null)
            {
                core.OnSuperAttackEnd();
            }
        }
        mAffectedObjects.Clear();
        mWeapon.recharge();
        stop();
    }

    private void fireSuperProjectile()
    {
        Vector3 startPos = mWeaponJoint.transform.position;
        // The spawn point is the weapon joint dropped onto the ground and lifted 2 units, so the
        // joint's animated height does not change the launch height.
        startPos = GameManager.GetInstance().GetGroundPosAt(startPos);
        startPos.y += 2f;
        GameObject go = Utils.spawnOneShotPrefab(mWeapon.mProjectilePrefab, startPos, Vector3.zero, 0f);
        MahiravanaSuperAttackProjectile sap = go.GetComponent<MahiravanaSuperAttackProjectile>();
        sap.setOwner(mTransform);
        sap.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
        sap.launch(startPos, mAffectedObjects);
        mProjectile = sap;
        mbShootProjectile = false;
    }
}
