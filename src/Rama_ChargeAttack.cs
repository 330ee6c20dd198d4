/*
 * Performs a charged shot in two states: charge accumulates time while the weapon animation plays
 * and then clears the control parameter, and shoot-arrow waits for the attack_1_end animation to
 * reach the fire time before firing once and handing off to wait for the animation end.
 */
using UnityEngine;

internal class Rama_ChargeAttack : AttackScript
{
    const int kState_Charge = 1;
    const int kState_ShootArrow = 2;
    float mfCharge;
    bool mbSpawnChargeFx = true;
    int miShootArrowAnimState = Animator.StringToHash("Base Layer.attack_1_end");

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mStateMachine.registerStateHandler(kState_Charge, stateCharge);
        mStateMachine.registerStateHandler(kState_ShootArrow, stateShootArrow);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        // Reset before base.start so every cast spawns the charge effect again and counts charge
        // from zero.
        mbSpawnChargeFx = true;
        mfCharge = 0;
        base.start(enemy, targetPos, bShootAtPos);
        mStateMachine.changeState(kState_Charge);
    }

    void stateCharge(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
        }

        if (inAnimState(mWeapon.miAnimState))
        {
            if (mbSpawnChargeFx)
            {
                Vector3 chargeFxPos = mWeaponJoint.transform.position;
                // The effect is placed 3 units ahead of the weapon joint along the caster's
                // facing.
                chargeFxPos += mTransform.forward * 3f;
                Utils.spawnOneShotPrefab(mWeapon.mChargeFx, chargeFxPos, 3f);
                mbSpawnChargeFx = false;
            }

            // Only frames spent in the weapon animation state count; with a 1.5 s charge time at
            // 60 fps the switch happens after about 90 such frames.
            mfCharge += Time.deltaTime;
            if (mfCharge >= mWeapon.mAttackInfo.mProjectileChargeTime)
            {
                mAnimComponent.SetBool(mWeapon.mControlParam, false);
                mStateMachine.changeState(kState_ShootArrow);
            }
        }
    }

    void stateShootArrow(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
        }

        if (inAnimState(miShootArrowAnimState))
        {
            if (mbShootProjectile)
            {
                float t = normalizedTime();
                if (t >= mWeapon.mAttackInfo.mProjectileFireTime)
                {
                    fireWeapon(Vector3.zero, true);
                    stop();
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }
    }
}
