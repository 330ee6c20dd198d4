/*
 * A summon attack that aims at a point along the direction to the target, scaled by the weapon's
 * range. It plays one of two random sounds at start. Each continuing update waits until the
 * animator enters the weapon's state, then turns toward the target once. When the animation's
 * normalized time reaches the fire time, it fires a projectile offset 4 units up. It then enables
 * the state machine to wait for the clip to finish.
 */
using UnityEngine;

public class Sugriva_IceSummonAttack : AttackScript
{
    private bool mbInAnimState;
    private bool mbFaceTarget;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mbRunStateMachine = false;
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        float range = mWeapon.mAttackInfo.mRange;
        Vector3 startPos = mTransform.position;
        // The range replaces the actual distance to the target, so a close target still gets the
        // full-range point.
        targetPos = startPos + (Utils.direction(mTransform.position, targetPos) * range);
        base.start(enemy, targetPos, bShootAtPos);

        mbRunStateMachine = false;
        mbInAnimState = false;
        mbFaceTarget = true;
        mbAbortIfEnemyIsDead = false;

        SoundBank.playRandomSound2d(mTransform.position, 276, 277, UnityEngine.Random.Range(0.75f, 1f), false);
    }

    public override int update()
    {
        int status = base.update();
        if (status == UpdateStatus.kStatus_Continue)
        {
            // Once entering the animation state is seen, later frames keep treating the attack as
            // in that state.
            if (!mbInAnimState)
            {
                if (inAnimState(mWeapon.miAnimState))
                {
                    mbInAnimState = true;
                }
            }

            if (mbInAnimState && mbFaceTarget)
            {
                mbFaceTarget = false;
                Utils.faceTargetPos(mTransform, mAttackTargetPos, 100f);
            }

            if (mbInAnimState)
            {
                float fNormalizedTime = normalizedTime();
                // Both conditions must hold: the projectile is still pending and the fire time has
                // been reached.
                if (mbShootProjectile && (fNormalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime))
                {
                    fireWeapon(new Vector3(0, 4, 0), true);
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }

        return status;
    }

}
