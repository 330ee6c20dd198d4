/*
 * Summon attack that shows a charge effect just above the attacker on its first frame in the
 * weapon's animation state. When the fire time is reached, it fades the effect, fires the weapon
 * and stops. The state machine is off until then and afterwards only waits for the animation to
 * end.
 */
using UnityEngine;

public class Jatayu_FireSetSummon : AttackScript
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
        // Re-armed on every start so the charge effect appears once per attack.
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
                        // The charge effect sits 6 units above the attacker.
                        offset.y = 6.0f;
                        GameObject fx = Utils.spawnOneShotPrefab(mWeapon.mChargeFx, Vector3.zero, 0f);
                        fx.transform.localPosition = mTransform.position + offset;
                        SoundBank.playSound(mTransform.position, 158, 1.0f, false);
                        mChargeFx = fx;
                    }

                    // Cleared whether or not a charge prefab exists, so the spawn is tried only
                    // once.
                    mbSpawnChargeFx = false;
                }

                float normalizedTime = this.normalizedTime();
                // Fires when the clip fraction reaches the fire time; for example, 0.3 fires after
                // 30% of the animation.
                if (mbShootProjectile && normalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime)
                {
                    if (mChargeFx != null)
                    {
                        // The effect fades over one second as the weapon fires.
                        Utils.softKillFx(mChargeFx, 1.0f);
                        mChargeFx = null;
                    }

                    fireWeapon(Vector3.zero, true);
                    stop();
                    // Re-enabled after stop so that waiting for the animation end is the final
                    // state.
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }
        return updateResult;
    }
}
