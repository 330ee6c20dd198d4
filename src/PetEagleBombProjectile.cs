/*
 * A bomb thrown by a pet along a randomized curved path, which then counts down with an
 * accelerating flash and explodes. launchCurvedPath sets up a cubic Bezier and enters the
 * launching state. The state machine, run from Update, moves to the countdown when the flight time
 * runs out and to the explosion when the weapon's death timer expires. Original renderer materials
 * are saved in Start so flashing can swap in a shared white material and restore them. The bomb
 * registers with its owning Pet in setOwner and unregisters just before it destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class PetEagleBombProjectile : PlayerProjectile 
{
    public GameObject mFlashingGO;

    Pet mOwnerPet = null;

    /// <summary>
    /// Shared by all bombs and loaded once on the first Start.
    /// </summary>
    static Material mFlashMaterial;
    float mTimer;

    bool mFlashToggle;
    float mFlashTimer;
    const float kStartFlashTimer = 0.1f;
    const float kEndFlashTimer = 0.001f;

    private const int kState_Launching = 0;
    private const int kState_CountDown = 1;
    private const int kState_Explode = 2;

    /// <summary>
    /// Materials per renderer GameObject, captured before any flashing and restored on each
    /// off-toggle and before exploding.
    /// </summary>
    Dictionary<GameObject, List<Material>> mOriginalMaterials = new Dictionary<GameObject, List<Material>>();

    StateMachine mStateMachine = new StateMachine();

    protected override void Start()
    {
        base.Start();

        if (mFlashMaterial == null)
        {
            mFlashMaterial = Resources.Load("Prefabs/Characters/CountDownWhiteFlashMat") as Material;
        }

        if (mFlashingGO == null)
        {
            // Without an assigned child, the whole projectile flashes.
            mFlashingGO = gameObject;
        }

        mOriginalMaterials.Clear();
        Utils.saveMaterialsOffRenderers(mFlashingGO, mOriginalMaterials, false);

        mStateMachine.registerStateHandler(kState_Launching, stateLaunching);
        mStateMachine.registerStateHandler(kState_CountDown, stateCountDown);
        mStateMachine.registerStateHandler(kState_Explode, stateExplode);
    }

    public override void setOwner(Transform owner)
    {
        base.setOwner(owner);

        // The owner must carry a Pet component; the bomb joins its projectile list so Show, Hide
        // and warps reach it.
        mOwnerPet = owner.GetComponent<Pet>();
        mOwnerPet.AddProjectile(this);
    }

    protected override void Update()
    {
        mStateMachine.runStates();
    }

    /// <summary>
    /// Flight time is distance over speed; e.g. 20 units at speed 10 take 2 seconds. The two
    /// control points sit 30–50% and 60–80% along the straight line and are pushed out along their
    /// given directions by one shared random distance.
    /// </summary>
    public override void launchCurvedPath(Vector3 start, Vector3 end, float minCurve, float maxCurve, Vector3 controlPointDir1, Vector3 controlPointDir2, float speed, int damage, bool explodeAtTarget)
    {
        float dist = Vector3.Distance(start, end);
        mfDuration = dist / speed;

        mDir = Utils.direction(start, end);
        mfSpeed = speed;
        miDamage = damage;
        mTargetPos = end;

        transform.localPosition = start;
        transform.LookAt(end);

        float controlT1 = Random.Range(0.3f, 0.5f);
        float controlT2 = Random.Range(0.6f, 0.8f);
        mCurveControlPoint1 = Vector3.Lerp(start, end, controlT1);
        mCurveControlPoint2 = Vector3.Lerp(start, end, controlT2);
        float curveDist = Random.Range(minCurve, maxCurve);
        mCurveControlPoint1 += controlPointDir1 * curveDist;
        mCurveControlPoint2 += controlPointDir2 * curveDist;

        mCurveStart = start;
        mCurveEnd = end;
        mfTotalDuration = mfDuration;
        mbCurve = true;

        if (mStartFxPrefab != null)
        {
            Utils.spawnOneShotPrefab(mStartFxPrefab, start, 5f);
        }

        mStateMachine.changeState(kState_Launching);
    }

    void stateLaunching(bool bFirstFrame)
    {
        if (mfDuration > 0f && !mbDestroyed)
        {
            mfDuration -= Time.deltaTime;

            Vector3 pos = transform.position;

            mfDuration = Mathf.Max(mfDuration, 0f);
            // Progress runs from 0 at launch to 1 when the remaining duration reaches zero; the
            // clamp above keeps it from passing 1.
            float curveT = 1f - (mfDuration / mfTotalDuration);

            pos = Utils.Bezier3(mCurveStart, mCurveControlPoint1, mCurveControlPoint2, mCurveEnd, curveT);
            transform.localPosition = pos;

            applyLocalSpin();

            if (mfDuration <= 0f)
            {
                if (mDeathFxPrefab != null)
                {
                    Utils.spawnOneShotPrefab(mDeathFxPrefab, pos + mDeathFxOffset, 2f);
                }

                mStateMachine.changeState(kState_CountDown);
            }
        }
    }

    /// <summary>
    /// Flashes by alternating the white material with the saved ones; the interval shrinks linearly
    /// from 0.1 s at the start of the countdown to 0.001 s as it reaches zero.
    /// </summary>
    void stateCountDown(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mTimer = mWeapon.mAttackInfo.mDeathTimer;
            mFlashTimer = kStartFlashTimer;
            mFlashToggle = true;
            Utils.setMaterialOnAllRenderers(mFlashingGO, mFlashMaterial, false);
        }

        if (mFlashTimer > 0f)
        {
            mFlashTimer -= Time.deltaTime;
            if (mFlashTimer <= 0f)
            {
                float startDeathTimer = mWeapon.mAttackInfo.mDeathTimer;
                // The fraction elapsed is (mTimer - D) / (0 - D). Example: death timer D = 2 and
                // mTimer = 1 give 0.5, so the next interval is 0.1 + 0.5 × (0.001 - 0.1) ≈ 0.05 s.
                mFlashTimer = ((mTimer - startDeathTimer) / (0f - startDeathTimer)) * (kEndFlashTimer - kStartFlashTimer) + kStartFlashTimer;

                if (mFlashToggle)
                {
                    mFlashToggle = false;
                    Utils.loadMaterialsOffRenderers(mFlashingGO, mOriginalMaterials, false);
                }
                else
                {
                    mFlashToggle = true;
                    Utils.setMaterialOnAllRenderers(mFlashingGO, mFlashMaterial, false);
                }
            }
        }

        mTimer -= Time.deltaTime;
        if (mTimer < 0f)
        {
            Utils.loadMaterialsOffRenderers(mFlashingGO, mOriginalMaterials, false);
            mStateMachine.changeState(kState_Explode);
        }
    }

    void stateExplode(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            spawnShockwave(transform.position);

            // Unregistering before destroy keeps the pet's list and active count from holding the
            // removed bomb.
            mOwnerPet.RemoveProjectile(this);
            destroy();
        }
    }
}
