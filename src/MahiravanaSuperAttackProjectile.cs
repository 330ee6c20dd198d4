/*
 * Runs a super attack in two timed phases. launch plays the start effect, keeps the target list
 * and starts an UnleashDelay countdown. When that countdown expires, Update spawns a streak
 * projectile toward each target, or eight outward at random when the list is empty, and restarts
 * the countdown with DeathDelay. When the second countdown expires, the child particle systems are
 * stopped, isDone turns true and the object is destroyed five seconds later. Nothing happens until
 * launch sets a positive timer.
 */
using LogicSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

//--------------------------------------------------------------------------------
public class MahiravanaSuperAttackProjectile : PlayerProjectile {

    public GameObject UnderworldStreakProjectile;
    /// <summary>
    /// Both delays are in seconds and are counted down by Update with Time.deltaTime.
    /// </summary>
    public float UnleashDelay;
    public float DeathDelay;

    /// <summary>
    /// Update only counts down while this is positive. Example: an UnleashDelay of 1 and a
    /// DeathDelay of 2 give streaks about 1 second after launch and the stop about 2 seconds later.
    /// A zero or negative delay leaves the timer idle, so that phase never fires and mbDone stays
    /// false.
    /// </summary>
    private float mfTimer;
    private List<LogicCore> mTargetObjects;
    private bool mbDone;
    private bool mbUnleash = true;

    protected override void Start()
    {
        // do not call base
    }

    protected override void Update()
    {
        if (mfTimer > 0.0f)
        {
           mfTimer -= Time.deltaTime;

           if (mfTimer <= 0.0f)
           {
               if (mbUnleash)
               {
                   spawnStreakProjectiles();
                   mfTimer = DeathDelay;
                   mbUnleash = false;
               }
               else
               {
                   ParticleSystem[] pss = gameObject.GetComponentsInChildren<ParticleSystem>();
                   if ( pss != null )
                   {
                       foreach (ParticleSystem ps in pss)
                       {
                           ps.Stop();
                       }
                   }
                   mbDone = true;
                   // The object lingers for five seconds after isDone turns true.
                   Destroy(gameObject, 5.0f);
               }
           }
        }
    }

    //--------------------------------------------------------------------------------
    public void launch(Vector3 pos, List<LogicCore> affectedObjects)
    {
        // Play start fx
        if (mStartFxPrefab != null)
        {
            Vector3 vTargetRotation = new Vector3(90f, 0f, 0f);
            Utils.spawnOneShotPrefab(mStartFxPrefab, pos, vTargetRotation, 4.0f);
        }

        // This stores a reference to the caller's list, so entries the caller changes before the
        // unleash are the ones that get targeted.
        mTargetObjects = affectedObjects;


        mfTimer = UnleashDelay;
        mbUnleash = true;
    }

    public bool isDone()
    {        
        return mbDone;
    }

    private void spawnStreakProjectiles()
    {
        Vector3 startPos = transform.position;
        float randomness = 1.0f;
        float delayToTarget = 5.0f;

        // hacky, but we need to ensure attack info data exists		
        string attackName = "mahiravana_underworld_projectile";
        AttackInfo ai = AttackInfo.GetAttackInfo(attackName);
        // The Weapon is built only for what its constructor does, and the reference is then
        // dropped; ai is still read below for the projectile speed.
        if (!Weapon.weaponExists(attackName))
        {
            Weapon w = new Weapon(ai, Weapon.eType.kMahiravana_Underworld_Portal, null, null, -1, null, null);
            w = null;
        }

        spawnShockwave(startPos);

        float fProjSpeed = ai.mProjectileSpeed;

        // With no targets, eight streaks fly outward instead.
        if (mTargetObjects.Count == 0)
        {
            for (int ix = 0; ix < 8; ++ix)
            {
                // spawn a sphere around us at flailing range
                Vector3 randomStart = UnityEngine.Random.onUnitSphere;
                // The vector is not renormalized after y is zeroed, so the end point lands up to
                // 40 units away. Example: (0.6, 0.8, 0) becomes (0.6, 0, 0), giving an end point
                // 24 units out and 4 up.
                randomStart.y = 0;      // force on the XZ plane
                Vector3 endPos = startPos + (randomStart * 40.0f);
                endPos.y += 4.0f;

                // The projectile is spawned at the origin; launchCurvedPath then supplies the real
                // start and end.
                GameObject go = Utils.spawnOneShotPrefab(UnderworldStreakProjectile, Vector3.zero, 0.0f);
                PlayerProjectile projec = go.GetComponent<PlayerProjectile>();

                Vector3 randomCircleStart = UnityEngine.Random.onUnitSphere;
                Vector3 randomCircleEnd = UnityEngine.Random.onUnitSphere;

                projec.launchCurvedPath(startPos, endPos, randomness, delayToTarget,
                    randomCircleStart, randomCircleEnd, fProjSpeed, 0, true);
                // Damage data comes from this projectile's mWeapon aggregate stats under the
                // underworld attack name.
                projec.CopyWeaponData(attackName, mWeapon.mAggregateStatsData);
            }
        }
        else
        {
            foreach (LogicCore tagret in mTargetObjects)
            {
                // Null entries are skipped.
                if (tagret != null)
                {
                    Vector3 endPos = tagret.transform.position;
                    
                    // Streaks aim at the focus point when there is one, and otherwise 4 units
                    // above the target's position.
                    if (tagret.mTargetFocusPoint != null)
                    {
                        endPos = tagret.mTargetFocusPoint.position;
                    }
                    else
                    {
                        endPos.y += 4.0f;
                    }

                    GameObject go = Utils.spawnOneShotPrefab(UnderworldStreakProjectile, Vector3.zero, 0.0f);
                    PlayerProjectile projec = go.GetComponent<PlayerProjectile>();

                    Vector3 randomCircleStart = UnityEngine.Random.onUnitSphere;
                    Vector3 randomCircleEnd = UnityEngine.Random.onUnitSphere;

                    projec.launchCurvedPath(startPos, endPos, randomness, delayToTarget,
                        randomCircleStart, randomCircleEnd, fProjSpeed, 0, true);
                    projec.CopyWeaponData(attackName, mWeapon.mAggregateStatsData);

                    // spawn a kraken fx below the target that fades out after a delay
                    Vector3 worldPos = endPos + new Vector3(0, -4, 0); 
                    GameObject go2 = Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("mahiravana_super_kraken"), worldPos, 6f);

                    if (go2 != null)
                    {
                        FadeObject fade = go2.GetComponent<FadeObject>();
                        fade.StartDelay = 2f;
                        fade.fadeOut();

                        Animator anim = go2.GetComponent<Animator>();
                        if (anim != null)
                        {
                            anim.speed = UnityEngine.Random.Range(1.5f, 2f);
                        }
                    }
                }
            }
        }
    }

}
