/*
 * Fires arrows in full circles while a spin animation plays: each volley sends ten arrows at
 * 36-degree steps around the caster, volleys repeat on a timer, and the attack ends after thirty
 * arrows. A pool of ghost effects built once in initialize plays one effect per fourth arrow and
 * is rewound to its first entry at each start.
 */
using UnityEngine;
using System.Collections.Generic;

internal class Rama_SpinAttack : AttackScript
{
    const int kMaxArrowsPerRotation = 10;
    const int kMaxRotations = 3;
    const int kMaxArrows = kMaxArrowsPerRotation * kMaxRotations;
    const int kMaxFx = 4;
    const int kArrowsPerFx = 4;
    const float kFxTime = 1.5f;

    const int kState_Spin = 1;

    int miNumArrowsShot = 0;
    Vector3 mShootDir;
    float mfFireFrequency;
    float mfRotateByDeg;
    /// <summary>
    /// Pooled in initialize and left inactive until fireArrows switches them on; holds up to kMaxFx
    /// entries, fewer if a spawned prefab lacks a CompositeEffect.
    /// </summary>
    private List<CompositeEffect> mGhostFxList = new List<CompositeEffect>();
    private int miGhostFxIx = 0;
    
    #region AttackScript overrides
    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        GameObject spinAttackGhostPrefab = Resources.Load("Prefabs/Effects/rama_spinattack_ghost_fx") as GameObject;
        for (int ii = 0; ii < kMaxFx; ++ii)
        {
            GameObject go = Instantiate(spinAttackGhostPrefab) as GameObject;
            CompositeEffect effect = go.GetComponent<CompositeEffect>();
            if (effect != null)
            {
                mGhostFxList.Add(effect);
            }
            go.SetActive(false);
        }
        mStateMachine.registerStateHandler(kState_Spin, stateSpin);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        miNumArrowsShot = 0;
        miGhostFxIx = 0;
        mfRotateByDeg = 36f;
        // The first volley comes 0.1 s into the animation; stateSpin then spaces later volleys
        // 0.25 s apart.
        mfFireFrequency = 0.1f;
        base.start(enemy, targetPos, bShootAtPos);

        mStateMachine.changeState(kState_Spin);
    }
    #endregion AttackScript overrides

    #region internal functions
    void stateSpin(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mShootDir = mTransform.forward;
        }
        if (inAnimState(mWeapon.miAnimState))
        {
            mfFireFrequency -= Time.deltaTime;
            if (mfFireFrequency <= 0f)
            {
                mfFireFrequency = 0.25f;
                fireArrows();
            }

            // Checked on the same frame as the volley, so the attack ends right after the 30th
            // arrow.
            if (miNumArrowsShot >= kMaxArrows)
            {
                mAnimComponent.SetBool(mWeapon.mControlParam, false);
                stop();
                mbShootAtPos = false;
                mbShootProjectile = false;
                mStateMachine.changeState(kStateWaitForAnimToEnd);
            }
        }
    }

    void fireArrows()
    {
        for (int ii = 0; ii < kMaxArrowsPerRotation; ++ii)
        {
            // True only for the 30th arrow, which the weapon receives as its last shot.
            bool lastShot = miNumArrowsShot == (kMaxArrows - 1);
            Vector3 myPos = mTransform.position;
            Vector3 targetPos = myPos + mShootDir * mWeapon.mAttackInfo.mRange;
            targetPos.y = myPos.y + 3f;
            mWeapon.fire(mTransform, mWeaponJoint.transform, Vector3.zero, targetPos, lastShot);
            ++miNumArrowsShot;
            
            // Arrows 4, 8, 12 and 16 each trigger the next ghost effect; once the pool is used up,
            // the rest of the cast plays none.
            if (miGhostFxIx < mGhostFxList.Count && (miNumArrowsShot % kArrowsPerFx == 0))
            {
                CompositeEffect effect = mGhostFxList[miGhostFxIx];
                Transform effectTransform = effect.transform;
                effect.gameObject.SetActive(true);
                effect.start(0.1f, mTransform, null, myPos, Vector3.zero, 1.0f);
                effect.stop(kFxTime);
                Utils.faceTargetPos(effectTransform, targetPos, 100f);
                ++miGhostFxIx;
            }
            
            mShootDir = Quaternion.Euler(0f, mfRotateByDeg, 0f) * mShootDir;
        }
        // Ten 36-degree steps bring the direction back to where the volley began, so this half
        // step offsets the next one: volley one starts at 0 degrees, volley two at 18 and volley
        // three at 36.
        mShootDir = Quaternion.Euler(0f, mfRotateByDeg / 2f, 0f) * mShootDir;
    }
    #endregion internal functions
}
