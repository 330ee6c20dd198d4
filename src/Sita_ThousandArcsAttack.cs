/*
 * Runs a timed area attack with a single state. Its first frame enables all hitboxes and spawns an
 * ambient effect and one damage projectile. That projectile is scaled to the attack range's
 * diameter. Each frame then spawns a new slash-trail effect every 0.05 seconds and, after 0.15
 * seconds, one motion-blur ghost. When the attack duration runs out, the ambient effect fades, the
 * weapon recharges and hitboxes turn off before waiting for the animation to end.
 */
using UnityEngine;
using LogicSystem;

class Sita_ThousandArcsAttack : AttackScript
{
    const int kState_Attack = 1;

    /// <summary>
    /// Ghost spawn delay and trail interval below are in seconds.
    /// </summary>
    const float kGhostSpawnDelay = 0.15f;
    const int kNumGhosts = 1;               // use motion blur creatively in place of extra slash ghosts
    const float kTrailDelay = 0.05f;

    float mfTimer = 0.0f;
    float mfGhostSpawnDelay = 0.0f;
    int miNumGhostsToSpawn = 0;

    GameObject mGhostObjectPrefab;
    GameObject mTrailsFxPrefab;
    HitBoxController mHitBoxController = null;

    GameObject mProjectilePrefab;

    float mfTrailsDelay = 0.0f;

    GameObject mAmbientFx = null;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        mGhostObjectPrefab = EffectManager.getEffectPrefab("sita_motionblur_quickstrike");
        mTrailsFxPrefab = EffectManager.getEffectPrefab("sita_thousand_arc_left");

        mProjectilePrefab = Resources.Load("Prefabs/Items/sita_thousand_arcs_projectile") as GameObject;

        mStateMachine.registerStateHandler(kState_Attack, stateAttack);

        mHitBoxController = transform.GetComponent<HitBoxController>();
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        mbAutoFaceTarget = false;

        mStateMachine.changeState(kState_Attack);

        // Reset per attack; with kNumGhosts at 1 a single ghost appears 0.15 seconds in.
        miNumGhostsToSpawn = kNumGhosts;
    }

    void stateAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // The attack lasts the attack info's duration, with hitboxes enabled the whole time.
            mfTimer = mWeapon.mAttackInfo.mAttackDuration;
            mfGhostSpawnDelay = kGhostSpawnDelay;

            spawnTrails();
            spawnProjectile();

            if (mHitBoxController != null)
            {
                mHitBoxController.enableAllHitBoxes();
            }

            Vector3 fxPos = Vector3.zero;

            fxPos = mTransform.position;
            fxPos.y += 2.0f;

            mAmbientFx = Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("sita_thousand_arcs_ambient_fx"), fxPos, 0.0f);
        }

        if (miNumGhostsToSpawn > 0)
        {
            mfGhostSpawnDelay -= Time.deltaTime;
            if (mfGhostSpawnDelay <= 0.0f)
            {
                spawnGhostObject(5);                        // extra wide angle

                mfGhostSpawnDelay = kGhostSpawnDelay;
                miNumGhostsToSpawn--;
            }
        }

        // Trails run independently of the ghost count, one new effect every kTrailDelay for the
        // whole attack.
        mfTrailsDelay -= Time.deltaTime;
        if (mfTrailsDelay <= 0.0f)
        {
            spawnTrails();
            mfTrailsDelay = kTrailDelay;
        }
        
        mfTimer -= Time.deltaTime;
        // On timeout the ambient effect fades over a second and is dropped before the weapon
        // recharges.
        if (mfTimer <= 0.0f)
        {
            if (mAmbientFx != null)
            {
                Utils.softKillFx(mAmbientFx, 1.0f);
                mAmbientFx = null;
            }

            mWeapon.recharge();
            if (mHitBoxController != null)
            {
                mHitBoxController.disableAllHitBoxes();
            }
            mStateMachine.changeState(kStateWaitForAnimToEnd);
        }
    }

    void spawnTrails()
    {
        if (mTrailsFxPrefab != null)
        {
            GameObject newFx = Utils.spawnOneShotPrefab(mTrailsFxPrefab, Vector3.zero, 2.0f);
            if (newFx != null)
            {
                CompositeEffect emitterManager = newFx.GetComponent<CompositeEffect>();
                if (emitterManager != null)
                {
                    Vector3 savedPos = Vector3.zero;

                    // second pass scale - scale*2 fx
                    float offset = 4.75f;
					// Example: a range of 9.5 gives 9.5 / 4.75 * 2 = 4, passed as the effect's
					// offset.
					offset = mWeapon.mAttackInfo.mRange / offset * 2.0f;	// keep only 2 slashes

                    savedPos.y = 3.0f;                                  // shoulder height

                    Vector3 savedEuler = Vector3.zero;
                    // Random roll between -160 and -20 degrees and yaw between 0 and 90 vary each
                    // trail's slash angle.
                    savedEuler.z = UnityEngine.Random.Range(-160.0f, -20.0f);
                    savedEuler.y = UnityEngine.Random.Range(0.0f, 90.0f);
                    emitterManager.setLifetime(0.2f);                   // let the reset overlap

                    emitterManager.start(
                        0.1f,
                        null,
                        mTransform,          // centersOn
                        savedPos,            // localOffset
                        Vector3.forward,
                        offset               // offset
                    );
                    newFx.transform.localEulerAngles = savedEuler;
                }
            }
        }
    }

    void spawnGhostObject(int pose)
    {
        if (mGhostObjectPrefab != null)
        {
            Vector3 curPos = mTransform.position;
            Quaternion curRot = mTransform.rotation;

            GameObject ghostObj = Utils.spawnOneShotPrefab(mGhostObjectPrefab, Vector3.zero, 3.0f);
            if (ghostObj != null)
            {
                ghostObj.transform.position = curPos;
                ghostObj.transform.rotation = curRot;

                // start
                GhostEffect ghostEffect = ghostObj.GetComponent<GhostEffect>();
                if (ghostEffect != null)
                {
                    ghostEffect.AutoStart = false;
                    // Visible for 80% of the attack time left when it spawns; a 2-second attack
                    // spawning it near 0.15 seconds gives about 1.48 seconds.
                    ghostEffect.VisibleTime = mfTimer * 0.8f;
                    ghostEffect.startEffect(pose);
                }
            }
        }
    }

    void spawnProjectile()
    {
        if (mProjectilePrefab != null)
        {
            Vector3 startPos = mTransform.position;
            // Raised 3 units above the attacker's position.
            startPos.y += 3.0f;

            GameObject projObj = Utils.spawnOneShotPrefab(mProjectilePrefab, startPos, mWeapon.mAttackInfo.mAttackDuration);
            if (projObj != null)
            {
                Vector3 scale = Vector3.one;
                // Range 5 gives a uniform scale of 10.
                scale = scale * mWeapon.mAttackInfo.mRange * 2.0f;         // +/- = so diameter
                projObj.transform.localScale = scale;

                // hook it up for damage
                PlayerProjectile projScript = projObj.GetComponent<PlayerProjectile>();
                if (projScript != null)
                {
                    projScript.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
                }
            }
        }
    }
};
