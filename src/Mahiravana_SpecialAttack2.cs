/*
 * Runs a special attack with the state machine off; the base update drives it. start plays a
 * random sound from a range. update fires the weapon once the weapon's animation reaches its
 * normalized fire time. It then stops and switches the state machine on in kStateWaitForAnimToEnd
 * to finish the animation.
 */
using UnityEngine;

public class Mahiravana_SpecialAttack2 : AttackScript
{
    public override void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        mbRunStateMachine = false;
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);

        // Forced off again after base.start so the firing phase runs through update alone.
        mbRunStateMachine = false;
		
		mbAbortIfEnemyIsDead = false;
		
		SoundBank.playRandomSound2d(mTransform.position, 172, 174, 1.0f, false);
    }
	
    public override int update()
    {
        int updateFnReturn = base.update();

        if (updateFnReturn == kUpdateReturn_Continue)
        {
            if (inAnimState(mWeapon.miAnimState))
            {
                float normTime = normalizedTime();

                // For example, a fire time of 0.4 fires on the first frame at or past 40% of the
                // clip.
                if (mbShootProjectile && normTime >= mWeapon.mAttackInfo.mProjectileFireTime)
                {
                    fireWeapon(Vector3.zero, true);
                    stop();

                    // Re-enabled so the wait-for-animation state runs on later frames.
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }

        return updateFnReturn;
    }
}
