using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Throws copies of both bows along spline paths; the animation events bowThrow and bowCatch start
/// and end the flight.
/// </summary>
internal class Sita_BowThrowAttack : AttackScript
{
    const int kState_Throw = 1;
    // how long it takes the bowman to throw the bow.
    protected const float kThrowDuration = 1.1f;
    // We directly fetch the weapons held here because
    // we have to tell the alt-representation of these weapons (the bows!) to fire.
    protected Transform mLeftWeapon;
    protected Transform mRightWeapon;
    // For each bow, there exist points which define the path the bow will point along
    // in its thrown path.
    protected Transform mLeftBowThrowPathRoot;
    protected Transform mRightBowThrowPathRoot;

    protected SplineController mLeftBowSplineController;
    protected SplineController mRightBowSplineController;
    protected SplineInterpolator mLeftBowSplineInterpolator;
    protected SplineInterpolator mRightBowSplineInterpolator;
    // These are the bow GameObjects that we create when the bow gets thrown.
    protected GameObject mLeftBow;
    protected GameObject mRightBow;
    protected bool mbBowCaught;
    protected bool mbBowThrown;
    /// <summary>
    /// Curve length is the number of spline points minus two, used as the time span of the
    /// interpolator.
    /// </summary>
    float mfLeftBowCurveLength;
    float mfRightBowCurveLength;
    float mfLeftBowTime;
    float mfRightBowTime;
    float mfThrowStartTime;
    Vector3 mLeftRot;
    Vector3 mRightRot;
    // The projectile prefab that actually launches enemies backwards. This is different from the weapon projectile.
    protected GameObject mLeftBowProjectile;
    protected GameObject mRightBowProjectile;
    DelayedDeactivator mLeftDelayDeactivator;
    DelayedDeactivator mRightDelayDeactivator;

    #region AttackScript overrides
    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mStateMachine.registerStateHandler(kState_Throw, stateThrow);
    }

    // This is needed to destroy the copies of the bow created each attack.
    // Without it, bows would begin to pile up.
    public override void destroy()
    {
        base.destroy();

        if (mLeftBow != null)
        {
            GameObject.Destroy(mLeftBow);
            mLeftBow = null;
        }
        if (mRightBow != null)
        {
            GameObject.Destroy(mRightBow);
            mRightBow = null;
        }

        if (mLeftBowProjectile != null)
        {
            Destroy(mLeftBowProjectile);
            mLeftBowProjectile = null;
        }

        if (mRightBowProjectile != null)
        {
            Destroy(mRightBowProjectile);
            mRightBowProjectile = null;
        }
    }
    #endregion AttackScript overrides
    
    //We store references to all the required transforms for this animation:
    //Weapons: These are the ones used to determine where the bow should spawn.
    //BowPathRoot: This is the root which holds the spline points
    //  for a given bow that defines the arc of its thrown path.
    public virtual void setParams(Transform leftWeapon, Transform rightWeapon, Transform leftBowPathRoot, Transform rightBowPathRoot)
    {
        mLeftWeapon = leftWeapon;
        mRightWeapon = rightWeapon;
        mLeftBowThrowPathRoot = leftBowPathRoot;
        mRightBowThrowPathRoot = rightBowPathRoot;

        // leftBowPathRoot and rightBowPathRoot must be non-null and carry SplineController and
        // SplineInterpolator components.
        mLeftBowSplineController = mLeftBowThrowPathRoot.GetComponent<SplineController>();
        mRightBowSplineController = mRightBowThrowPathRoot.GetComponent<SplineController>();
        
        mLeftBowSplineInterpolator = mLeftBowThrowPathRoot.GetComponent<SplineInterpolator>();
        mRightBowSplineInterpolator = mRightBowThrowPathRoot.GetComponent<SplineInterpolator>();

        //Load the Prefabs, then spawn the copies that will travel along the path as a child of each bow.
        GameObject prefab = ((GameObject)Resources.Load("Prefabs/Items/" + "sita_bow_throw_projectile"));
        if (prefab != null)
        {
            // One launch projectile per bow, created once and reparented onto each new bow copy.
            mLeftBowProjectile = (GameObject)GameObject.Instantiate(prefab);
            mRightBowProjectile = (GameObject)GameObject.Instantiate(prefab);
        }
    }

    /// <summary>
    /// Both projectiles must exist and carry PlayerProjectile; otherwise nothing is copied.
    /// </summary>
    public void refreshWeaponData()
    {
        if (mLeftBowProjectile != null && mRightBowProjectile != null)
        {
            PlayerProjectile pp = mLeftBowProjectile.GetComponent<PlayerProjectile>();
            pp.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);

            pp = mRightBowProjectile.GetComponent<PlayerProjectile>();
            pp.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
        }
    }

    //When a new weapon is created, we need to refresh the bows.
    public void refreshWeapons(List<GameObject> weaponGOs)
    {
        // Needs at least two weapon objects: index 0 becomes the left bow and index 1 the right.
        if (weaponGOs != null && weaponGOs.Count >= 2)
        {
            //Left bow / projectile:
            if (mLeftBowProjectile != null)
            {
                // The projectile is detached before the old bow is destroyed so it is not
                // destroyed along with it.
                mLeftBowProjectile.transform.parent = null;
            }
            if (mLeftBow != null)
            {
                Destroy(mLeftBow);
                mLeftBow = null;
            }


            GameObject go = weaponGOs[0];
            mLeftBow = ((GameObject)GameObject.Instantiate(go));
            mLeftDelayDeactivator = mLeftBow.AddComponent<DelayedDeactivator>();
            // Assumes setParams already created the projectile; without it this line throws.
            mLeftBowProjectile.transform.parent = mLeftBow.transform;
            mLeftBowProjectile.transform.localPosition = Vector3.zero;
            // The copies stay hidden until bowThrow shows them.
            mLeftBow.SetActive(false);

            //Right bow/ projectile:
            if (mRightBowProjectile != null)
            {
                mRightBowProjectile.transform.parent = null;
            }
            if (mRightBow != null)
            {
                Destroy(mRightBow);
                mRightBow = null;
            }

            go = weaponGOs[1];
            mRightBow = ((GameObject)GameObject.Instantiate(go));
            mRightDelayDeactivator = mRightBow.AddComponent<DelayedDeactivator>();
            mRightBowProjectile.transform.parent = mRightBow.transform;
            mRightBowProjectile.transform.localPosition = Vector3.zero;
            mRightBow.SetActive(false);
        }
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        // Facing is set once on the first frame of the throw, not tracked during flight.
        mbAutoFaceTarget = false;
        mStateMachine.changeState(kState_Throw);
        mbBowCaught = false;

        // The point count must be at least three, or the curve length is zero or negative and the
        // bows stay put.
        mfLeftBowCurveLength = (float)mLeftBowSplineInterpolator.GetNumPoints() - 2;
        mfRightBowCurveLength = (float)mRightBowSplineInterpolator.GetNumPoints() - 2;
    }

    void stateThrow(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            setEnemyPos();
            // Turns toward the enemy at once so the spline paths, which are children of the
            // character, aim at the target.
            Utils.faceTargetPosImmediate(mTransform, mEnemyLastPos);
            mLeftBowSplineController.RefreshPoints();
            mRightBowSplineController.RefreshPoints();

            mfLeftBowTime = 0f;
            mfRightBowTime = 0f;

            mbBowThrown = false;
            mbBowCaught = false;

            SoundBank.playSound2d(mTransform.position, SoundBank.eSfxId.SITA_OMNI_LAUNCH, Random.Range(0.75f, 1.0f), false);
        }
        if (inAnimState(mWeapon.miAnimState))
        {
            // The attack ends only when the catch event arrives, not on a timer.
            if (mbBowCaught)
            {
                mAnimComponent.SetBool(mWeapon.mControlParam, false);
                mWeapon.recharge();
                mStateMachine.changeState(kStateWaitForAnimToEnd);
            }
        }

        if (mbBowThrown)
        {
            // Time advances at curve length divided by 1.1 seconds, so a path of 4 segments is
            // crossed in 1.1 seconds at any point count.
            mfLeftBowTime += Time.deltaTime * (mfLeftBowCurveLength / kThrowDuration);
            mfRightBowTime += Time.deltaTime * (mfRightBowCurveLength / kThrowDuration);
            Vector3 pos = mLeftBowSplineInterpolator.GetHermiteAtTime(mfLeftBowTime, false);

            if (mLeftBow != null)
            {
                mLeftBow.transform.position = pos;
                // Spins 60 degrees per frame, so the spin speed follows frame rate; the right bow
                // turns the opposite way.
                mLeftRot.y += 60f;
                mLeftBow.transform.localEulerAngles = mLeftRot;
            }
            pos = mRightBowSplineInterpolator.GetHermiteAtTime(mfRightBowTime, false);
            if (mRightBow != null)
            {
                mRightBow.transform.position = pos;
                mRightRot.y -= 60f;
                mRightBow.transform.localEulerAngles = mRightRot;
            }
        }
    }

    //Called by event sent by animation at key point which fires bow
    public void bowThrow(string eventName, float time)
    {
        // Events arriving outside the throw state are ignored.
        if (mStateMachine.currentState() == kState_Throw)
        {
            mbBowThrown = true;
            if (mLeftBow != null && mRightBow != null)
            {
            	mLeftBow.SetActive(true);
            	mRightBow.SetActive(true);

                Utils.setVisibilityOfMeshes(mLeftBow, true);
                Utils.setVisibilityOfMeshes(mRightBow, true);

                // Rotation is reset before it is read back so every throw starts its spin from
                // zero.
                mLeftBow.transform.localEulerAngles = Vector3.zero;
                mLeftBow.transform.position = mLeftWeapon.position;
                mLeftRot = mLeftBow.transform.localEulerAngles;

                mRightBow.transform.localEulerAngles = Vector3.zero;
                mRightBow.transform.position = mRightWeapon.position;
                mRightRot = mRightBow.transform.localEulerAngles;
            }

            SoundBank.playSound2d(mTransform.position, SoundBank.eSfxId.SITA_OMNI_THROW, Random.Range(0.75f, 1.0f), false);

            mfThrowStartTime = Time.realtimeSinceStartup;
        }
    }

    //called by event sent by animation at key point when bow comes back
    public void bowCatch(string eventName, float time)
    {
        if (mStateMachine.currentState() == kState_Throw)
        {
            mbBowCaught = true;
            mbBowThrown = false;

            if (mLeftBow != null && mRightBow != null)
            {
                 // Meshes are hidden at once, and the objects are deactivated one second later so
                 // effects under them can finish.
                 Utils.setVisibilityOfMeshes(mLeftBow, false);
                 Utils.setVisibilityOfMeshes(mRightBow, false);

                 if(mLeftDelayDeactivator != null)
                 {
                    mLeftDelayDeactivator.deactivate(1f);
                 }
                 if (mRightDelayDeactivator != null)
                 {
                    mRightDelayDeactivator.deactivate(1f);
                 }
            }

            SoundBank.playSound2d(mTransform.position, SoundBank.eSfxId.SITA_OMNI_RETURN, Random.Range(0.75f, 1.0f), false);
        }
    }
}
