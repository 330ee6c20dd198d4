/*
 * Fires a single projectile 1.5 units below the usual spawn point once the weapon's animation
 * reaches its fire time. It then calls stop and switches to the state machine, which waits for the
 * animation to end.
 */
using UnityEngine;

public class Sugriva_SpecialAttack1 : AttackScript
{
    private Vector3 mProjectileOffset = new Vector3(0f, -1.5f, 0f);

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mbRunStateMachine = false;
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);

        mbAbortIfEnemyIsDead = false;
        mbRunStateMachine = false;
    }

    public override int update()
    {
        int status = base.update();
        if (status == UpdateStatus.kStatus_Continue)
        {
            if (inAnimState(mWeapon.miAnimState))
            {
                float fNormalizedTime = normalizedTime();
                // The fire-time check runs only while the animator is in the weapon's state.
                // Normalized time is the fraction of the clip played.
                if (mbShootProjectile && (fNormalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime))
                {
                    fireWeapon(mProjectileOffset, true);
                    // stop runs before the state machine is enabled. The animation still finishes
                    // in the wait state.
                    stop();
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }

        return status;
    }

}
