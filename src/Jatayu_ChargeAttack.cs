/*
 * Charged attack that spawns a charge effect high above the attacker on its first frame in the
 * weapon's animation state. At the fire time, it fades that effect, fires the weapon and stops.
 * The state machine stays off until firing, after which it only waits for the animation to end.
 */
using UnityEngine;

public class Jatayu_ChargeAttack : AttackScript
{
    private bool mbSpawnChargeFx;
    private GameObject mChargeFx;

    public override void initialize(Weapon weapon, UnityEngine.Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mbRunStateMachine = false;
        
    }
    

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        mbRunStateMachine = false;
        // Re-armed on each start so the charge effect spawns once per attack.
        mbSpawnChargeFx = true;
    }

    public override int update()
    {
        int updateResult = base.update();
        if (updateResult == kUFRV_InAction)
        {
            if(inAnimState(mWeapon.miAnimState))
            {
                if (mbSpawnChargeFx)
                {
                    if (mWeapon.mChargeFx != null)
                    {
                        Vector3 offset = Vector3.zero;
                        // The charge effect is placed 16 units above the attacker.
                        offset.y = 16.0f;
                        GameObject fx = Utils.spawnOneShotPrefab(mWeapon.mChargeFx, Vector3.zero, 0f);
                        fx.transform.localPosition = mTransform.position + offset;
                        SoundBank.playSound(mTransform.position, 158, 1.0f, false);
                        mChargeFx = fx;
                    }

                    // Cleared even when the weapon has no charge prefab, so the spawn is attempted
                    // only once per start.
                    mbSpawnChargeFx = false;
                }

                float normalizedTime = this.normalizedTime();
                // Fires once the clip fraction reaches the fire time; a fire time of 0.7 fires at
                // 70% of the animation.
                if (mbShootProjectile && normalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime)
                {
                    if(mChargeFx != null)
                    {
                        // The charge effect fades out over one second instead of vanishing at the
                        // moment of firing.
                        Utils.softKillFx(mChargeFx, 1.0f);
                        mChargeFx = null;
                    }

                    fireWeapon(Vector3.zero, true);
                    stop();
                    // The state machine is re-enabled after stop, so waiting for the animation end
                    // is the last state set.
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }
        return updateResult;
    }
}
