/*
 * Spin attack that spawns a particle effect two units above the attacker at start and fires the
 * weapon once the animation passes its fire time. It then hands off to the state machine to wait
 * for the animation end. A short sound delay counts down on every update, whatever the attack
 * state, and plays the sound once when it crosses zero.
 */
using UnityEngine;

public class Jatayu_SpinAttack : AttackScript
{
    /// <summary>
    /// Starts at 0.3 seconds, so the first 0.3 seconds of updates also end with the sound.
    /// </summary>
    private float mSfxDelay = 0.3f;

    public override void initialize(Weapon weapon, UnityEngine.Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mbRunStateMachine = false;
    }
    

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        // The state machine stays off until the weapon fires.
        mbRunStateMachine = false;
        Vector3 fxOffset = this.mTransform.position + new Vector3(0, 2.0f, 0);
        Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("jatayu_spin_particle_fx"), fxOffset, Vector3.zero, 3.0f);
    }

    public override int update()
    {
        int updateResult = base.update();
        if (updateResult == kUFRV_InAction)
        {
            if(inAnimState(mWeapon.miAnimState))
            {
                float normalizedTime = this.normalizedTime();
                if (mbShootProjectile && normalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime)
                {
                    fireWeapon(Vector3.zero, true);
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                    // Re-arms the delay so the sound follows the hit by 0.3 seconds.
                    mSfxDelay = 0.3f;
                }
            }
        }

        // Runs outside the in-action check, so the countdown finishes even after the attack has
        // moved on. It goes idle once the delay drops to zero or below.
        if(mSfxDelay > 0.0f)
        {
            mSfxDelay -= Time.deltaTime;
            if(mSfxDelay <= 0.0f)
            {
                SoundBank.playSound(mTransform.position, 103, 1.0f, -1.0f, false);
            }
            
        }

        return updateResult;
    }
}
