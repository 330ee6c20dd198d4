/*
 * Extends the bow-throw attack so both thrown bows drop sun bombs. setParams swaps in the sun bow
 * projectile, and start loads the bomb prefab and builds a Weapon from the bomb's attack info.
 * While mbBowThrown is set, update spawns a bomb at each bow on a fixed interval, then defers to
 * the base update.
 */
using UnityEngine;
using LogicSystem;

class Sita_SunSummonAttack : Sita_BowThrowAttack
{
    const int kNumBombs = 7;

    float mTimer = 0.0f;
    GameObject mProjectilePrefab = null;
    Weapon mSunBombWeapon = null;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
    }

    public override void destroy()
    {
        base.destroy();
    }

    // BowThrow override
    public override void setParams(Transform leftWeapon, Transform rightWeapon, Transform leftBowPathRoot, Transform rightBowPathRoot)
    {
        // Stores bows and path roots and caches their spline components; both bow projectiles come
        // from the sun projectile prefab and are left as they were if it fails to load.
        mLeftWeapon = leftWeapon;
        mRightWeapon = rightWeapon;

        mLeftBowThrowPathRoot = leftBowPathRoot;
        mRightBowThrowPathRoot = rightBowPathRoot;

        mLeftBowSplineController = mLeftBowThrowPathRoot.GetComponent<SplineController>();
        mRightBowSplineController = mRightBowThrowPathRoot.GetComponent<SplineController>();
        mLeftBowSplineInterpolator = mLeftBowThrowPathRoot.GetComponent<SplineInterpolator>();
        mRightBowSplineInterpolator = mRightBowThrowPathRoot.GetComponent<SplineInterpolator>();

        GameObject prefab = (GameObject)Resources.Load("Prefabs/Items/sita_sun_bow_throw_projectile");
        if (prefab != null)
        {
            mLeftBowProjectile = GameObject.Instantiate(prefab) as GameObject;
            mRightBowProjectile = GameObject.Instantiate(prefab) as GameObject;
        }
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);

        // Loaded on every start; the Weapon built below is only read here for its attack duration.
        mProjectilePrefab = Resources.Load<GameObject>("Characters/sita/sita_sun_summon_projectile");

        AttackInfo attackInfo = AttackInfo.GetAttackInfo("sita_sun_summon_bomb");
        mSunBombWeapon = new Weapon(
            attackInfo,
            Weapon.eType.kSita_Sun_Summon_Bomb,
            null,
            "SummonAttack",                  /* triggerParam */
            AnimationStates.sAnimationState,                   /* controlParam */
            null,                   /* targetableEnemyTag */
            null                 /* targetableTags */
        );
    }

    public override int update()
    {
        if (mbBowThrown)
        {
            mTimer -= Time.deltaTime;
            // A pair spawns whenever the countdown reaches zero, one bomb at each bow's current
            // position.
            if( mTimer <= 0.0f)
            {
                GameObject newWep = Utils.spawnOneShotPrefab(mProjectilePrefab, mLeftBow.transform.position, Vector3.zero, 0.0f);
                PlayerProjectile newPP = newWep.GetComponentInChildren<PlayerProjectile>();
                // Each bomb takes its stats from the attacking weapon and its lifetime from the
                // bomb's attack info, and spawns a shockwave when it dies.
                newPP.CopyWeaponData("sita_sun_summon_bomb", mWeapon.mAggregateStatsData);
                newPP.setDuration(mSunBombWeapon.mAttackInfo.mAttackDuration);
                newPP.spawnShockwaveOnDeath();

                newWep = Utils.spawnOneShotPrefab(mProjectilePrefab, mRightBow.transform.position, Vector3.zero, 0.0f);
                newPP = newWep.GetComponentInChildren<PlayerProjectile>();
                newPP.CopyWeaponData("sita_sun_summon_bomb", mWeapon.mAggregateStatsData);
                newPP.setDuration(mSunBombWeapon.mAttackInfo.mAttackDuration);
                newPP.spawnShockwaveOnDeath();

                // 1.1 / 7 is about 0.157 seconds, so roughly seven pairs fall over 1.1 seconds of
                // bow flight.
                mTimer = 1.1f / kNumBombs;      // thrown THROUGHOUT attack
            }
        }

        return base.update();
    }
}
