/*
 * Summon attack that fires the main weapon once the summon animation passes its fire time and, at
 * the same moment, spawns a separate area projectile at the weapon joint. The area weapon is built
 * in initialize from its own attack info. The spawned projectile takes its ID, damage and duration
 * from that weapon but its aggregate stats from the main weapon. After firing, the state machine
 * only waits for the animation to end.
 */
using UnityEngine;

class Hanuman_FireSummonAttack : AttackScript
{
    const int kState_Summon = 1;

    Weapon mAoeWeapon;

    public override void initialize(Weapon weapon, UnityEngine.Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        GameObject effect = Resources.Load("Prefabs/Effects/hanuman_fire_summon_effect", typeof(GameObject)) as GameObject;
        AttackInfo deflectWeaponInfo = AttackInfo.GetAttackInfo("hanuman_fire_summon_aoe");
        // Built once per script. It is used here only for its attack info and damage when the area
        // projectile is launched.
        mAoeWeapon = new Weapon(deflectWeaponInfo, Weapon.eType.kHanuman_Fire_Summon_aoe, effect, "SummonAttack", AnimationStates.sAnimationState);
        
        mStateMachine.registerStateHandler(kState_Summon, stateSummon);

    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        // The summon still plays out if the target dies partway through the animation.
        mbAbortIfEnemyIsDead = false;
        mStateMachine.changeState(kState_Summon);
    }

    private void stateSummon(bool bFirstFrame)
    {
        if (bFirstFrame)
        {

        }

        if (inAnimState(mWeapon.miAnimState) && mbShootProjectile)
        {
            AnimatorStateInfo curAnimState = mAnimComponent.GetCurrentAnimatorStateInfo(0);
            // normalizedTime is the fraction of the clip played; for example, a fire time of 0.4
            // fires once 40% of the animation has run.
            if (curAnimState.normalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime)
            {
                mWeapon.fire(mTransform, mWeaponJoint.transform, Vector3.zero, mTransform.position, true);

                GameObject EffectPrefab = Resources.Load<GameObject>("Prefabs/Effects/hanuman_fire_summon_effect");
                EffectPrefab = Utils.spawnOneShotPrefab(EffectPrefab, mWeaponJoint.transform.position, 0);
                PlayerProjectile newProjectile = EffectPrefab.GetComponent<PlayerProjectile>();
                // The spawned effect must carry a PlayerProjectile. Its attack ID comes from the
                // area weapon, while its stats come from the main weapon.
                newProjectile.CopyWeaponData(mAoeWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
                newProjectile.launch(mWeaponJoint.transform.position, mWeaponJoint.transform.position, 0, mAoeWeapon.GetDamage(), false);
                newProjectile.setDuration(mAoeWeapon.mAttackInfo.mAttackDuration);

                mbShootAtPos = true;
                // Clearing mbShootProjectile makes the fire block run only once per start.
                mbShootProjectile = false;
                mStateMachine.changeState(kStateWaitForAnimToEnd);
            }
        }


    }
}
