/*
 * An attack that fires at its target unchanged. On each continuing update while the animator is in
 * the weapon's state, it checks the fire time. When reached, it spawns a ground effect, fires a
 * projectile 1.5 units down, starts the state machine waiting for the animation end, and plays a
 * sound. Unlike the summon attacks, the animation state is checked every frame rather than
 * latched.
 */
using UnityEngine;

public class Sugriva_LightSummonAttack : AttackScript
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
                if (mbShootProjectile && (fNormalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime))
                {
                    GameObject effectPrefab = Resources.Load<GameObject>("Prefabs/Effects/sugriva_light_summon_effect");
                    // Takes X and Z from the weapon joint and the height from the owner, so the
                    // effect sits at ground level under the joint.
                    Vector3 effectPos = new Vector3(mWeaponJoint.transform.position.x, mTransform.position.y, mWeaponJoint.transform.position.z);
                    // The effect is a one-shot with a 3-second lifetime.
                    Utils.spawnOneShotPrefab(effectPrefab, effectPos, 3f);
                    fireWeapon(mProjectileOffset, true);
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);

                    SoundBank.playSound2d(mTransform.position, 8);
                }
            }
        }

        return status;
    }

}
