/*
 * Summons a ring of orbiting projectiles: at the fire time of the weapon animation it spawns three
 * projectile instances, each given an Orbit around the caster at evenly spaced angles, then
 * recharges the weapon and waits for the animation to end. The starting angle is kept across
 * casts, so successive rings are rotated against each other.
 */
using UnityEngine;


internal class Rama_LightningSummonAttack : AttackScript
{
    const int kState_Summon = 1;

    private GameObject mFxPrefab;
    /// <summary>
    /// Angle of the first projectile in the next ring; advanced by 45 degrees after each cast.
    /// </summary>
    private float mfStartAngle;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mFxPrefab = EffectManager.getEffectPrefab("rama_lightning_summon_fx");
        mStateMachine.registerStateHandler(kState_Summon, stateSummon);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        mStateMachine.changeState(kState_Summon);
    }

    void stateSummon(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            Vector3 additionalFxSpawnLoc = new Vector3(0f, 4, 0f);
            Vector3 FxLoc = additionalFxSpawnLoc + mTransform.position;
            Utils.spawnOneShotPrefab(mFxPrefab, FxLoc, 4.0f);
        }

        if (inAnimState(mWeapon.miAnimState))
        {
            if (mbShootProjectile)
            {
                float t = normalizedTime();
                if (t >= mWeapon.mAttackInfo.mProjectileFireTime)
                {
                    float kArrowSpawnHeight = 4f;
                    Vector3 skyPosition = new Vector3(0f, kArrowSpawnHeight, 0f);
                    float kArrowOrbitRadius = mWeapon.mAttackInfo.mOrbitRadius;
                    // With a start angle of 0 the ring uses 0, 120 and 240 degrees; the next cast
                    // starts at 45 and uses 45, 165 and 285.
                    float angle = mfStartAngle;

                    int numArrows = 3;
                    for (int i = 0; i < numArrows; i++)
                    {
                        GameObject go = UnityEngine.Object.Instantiate(mWeapon.mProjectilePrefab) as GameObject;
                        Orbit o = go.GetComponent<Orbit>();
                        if (o != null)
                        {
                            o.initialize(mTransform, skyPosition,
                                         kArrowOrbitRadius, mWeapon.mAttackInfo.mProjectileSpeed, angle, 1f, mWeapon.mAttackInfo.mProjectileChargeTime);
                            PlayerProjectile pp = o.GetComponent<PlayerProjectile>();
                            if (pp != null)
                            {
                                pp.CopyWeaponData(mWeapon.mAttackInfo.mID, null);
                            }
                        }
                        else
                        {
                            // An instance without an Orbit is discarded, but the angle still
                            // advances, so the remaining projectiles keep their spacing.
                            Destroy(go);
                        }
                        angle += 360f / (float)(numArrows);
                    }

                    mAnimComponent.SetBool(mWeapon.mControlParam, false);
                    // Clearing mbShootProjectile keeps the ring from being spawned again on later
                    // frames of the same animation.
                    mbShootProjectile = false;
                    mbShootAtPos = false;
                    mWeapon.recharge();
                    mfStartAngle += 45f;
                    stop();
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }
    }
}
