/*
 * Runs a metal summon once the weapon's animation passes its fire time. It fires the weapon,
 * spawns a start effect 3 units above the character that lives 4 seconds, and clears the animator
 * control flag. It then stops and waits for the animation to end. mbShootProjectile is armed in
 * start and only checked here, and the state changes away after firing, so each start fires once.
 */
using UnityEngine;

class Mahiravana_MetalSummonAttack : AttackScript
{
    private const int kState_Summon = 1;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        mStateMachine.registerStateHandler(kState_Summon, stateSummon);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);

        mbShootProjectile = true;

        mStateMachine.changeState(kState_Summon);
		
		SoundBank.playSound(mTransform.position, 91, 1.0f, false);
    }

    private void stateSummon(bool bFirstFrame)
    {
        // Waits until the weapon's own animation is playing and the shot is still armed.
        if (inAnimState(mWeapon.miAnimState) && mbShootProjectile)
        {
            float t = normalizedTime();

            // For example, a fire time of 0.3 fires on the first frame whose normalized time
            // reaches 0.3.
            if ( t >= mWeapon.mAttackInfo.mProjectileFireTime)
            {
                fireWeapon(Vector3.zero, true);

                Vector3 pos = mTransform.position;
				pos.y += 3.0f;

                Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("mahiravana_metal_summon_start_fx")
                                                    , pos
                                                    , Vector3.zero
                                                    , 4.0f);


                mAnimComponent.SetBool( mWeapon.mControlParam, false );

                stop();
                mStateMachine.changeState(kStateWaitForAnimToEnd);
            }
        }
    }
}
