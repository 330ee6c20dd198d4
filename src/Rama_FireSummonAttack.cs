/*
 * Casts a fire summon: start plays a telegraph sound and enters the summon state, which spawns a
 * swirl effect above the caster on its first frame and fires the weapon once the animation reaches
 * the fire time.
 */
using UnityEngine;

internal class Rama_FireSummonAttack : AttackScript
{
    const int kState_Summon = 1;
    private GameObject mFxPrefab;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        // Looked up once here so each cast reuses the same prefab reference.
        mFxPrefab = EffectManager.getEffectPrefab("rama_fire_summon_swirl");
        mStateMachine.registerStateHandler(kState_Summon, stateSummon);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        mStateMachine.changeState(kState_Summon);

        SoundBank.playSound(mTransform.position, SoundBank.eSfxId.RAMA_FIRESUMMON_AOE_TELEGRAPH, 1f, false);
    }

    void stateSummon(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // The swirl sits 4 units above the caster's position at cast time.
            Vector3 additionalFxSpawnLoc = new Vector3(0f, 4, 0f);
            Vector3 FxLoc = additionalFxSpawnLoc + mTransform.position;
            Utils.spawnOneShotPrefab(mFxPrefab, FxLoc, 4.0f);

            // Forced on here so the fire check below runs on every cast, whatever the flag held
            // before.
            mbShootProjectile = true;
        }

        if (inAnimState(mWeapon.miAnimState))
        {
            if (mbShootProjectile)
            {
                float t = normalizedTime();
                if (t >= mWeapon.mAttackInfo.mProjectileFireTime)
                {
                    fireWeapon(Vector3.zero, true);
                    mAnimComponent.SetBool(mWeapon.mControlParam, false);
                    stop();
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }
    }
}
