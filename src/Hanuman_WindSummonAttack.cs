/*
 * Summon attack that spawns a wind effect at the caster on start. Once the animation passes its
 * fire time, it fires the weapon and sends five tornado projectiles outward in evenly spaced
 * directions. Each tornado is a nav agent steered to a walkable point about 25 units away, carries
 * the weapon's damage, and lasts for the attack duration. After spawning, the state machine only
 * waits for the animation to end.
 */
using System.Collections.Generic;
using UnityEngine;

class Hanuman_WindSummonAttack : AttackScript
{
    const int kState_Summon = 1;

    /// <summary>
    /// Holds every tornado object spawned by this script.
    /// </summary>
    List<GameObject> mTornadoProjectiles = new List<GameObject>();

    public override void initialize(Weapon weapon, UnityEngine.Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mStateMachine.registerStateHandler(kState_Summon, stateSummon);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        // The summon completes even if the target has died.
        mbAbortIfEnemyIsDead = false;
        mStateMachine.changeState(kState_Summon);

        GameObject effectPrefab = Resources.Load<GameObject>("Prefabs/Effects/hanuman_wind_summon_effect");
        Utils.spawnOneShotPrefab(effectPrefab, mTransform.position, 5.0f);
    }

    private void stateSummon(bool bFirstFrame)
    {
        if (bFirstFrame)
        {

        }

        if (inAnimState(mWeapon.miAnimState) && mbShootProjectile)
        {
            AnimatorStateInfo curAnimState = mAnimComponent.GetCurrentAnimatorStateInfo(0);
            // Fires once the clip fraction played reaches the fire time; for example, 0.5 means
            // halfway through.
            if (curAnimState.normalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime)
            {
                //cast summon spell around caster
                mWeapon.fire(mTransform, mWeaponJoint.transform, Vector3.zero, mTransform.position, true);

                int toSpawn = 5;
                for (int i = 0; i < toSpawn; ++i)
                {
                    GameObject prefab = Resources.Load<GameObject>("Characters/hanuman/hanuman_wind_summon_projectile");
                    GameObject spawnedNode = Utils.spawnOneShotPrefab(prefab, mTransform.position, 0);

                    float randomOffset = 0;
                    // Spacing is 360 / 5 = 72 degrees, so i from 0 to 4 gives 0, 72, 144, 216 and
                    // 288 degrees. With randomOffset at 0, the random term adds nothing.
                    float angle = (((360.0f / ((float)toSpawn)) * i) + (UnityEngine.Random.value * randomOffset * 2.0f) - randomOffset) * Mathf.Deg2Rad;
                    // The horizontal unit direction is scaled to 25 units from the caster.
                    Vector3 destinationPos = mTransform.position + new Vector3(1.0f * Mathf.Cos(angle), 0.0f, 1.0f * Mathf.Sin(angle)).normalized * 25.0f;
                    
                    NavMeshHit navHit;
                    // Snaps the target onto the walkable nav mesh within 100 units, giving the
                    // agent a reachable destination.
                    NavMesh.SamplePosition(destinationPos, out navHit, 100, GameSingletons.GetInstance().GetWalkableMask());

                    //launch projectile each in a different direction
                    spawnedNode.transform.LookAt(destinationPos);

                    NavMeshAgent agent = spawnedNode.GetComponent<NavMeshAgent>();
                    // Toggling the agent off and on places it afresh at the spawn position before
                    // a destination is set.
                    agent.enabled = false;
                    agent.enabled = true;
                    agent.SetDestination(navHit.position);
                    agent.speed = mWeapon.mAttackInfo.mProjectileSpeed;

                    PlayerProjectile newProjectile = spawnedNode.GetComponent<PlayerProjectile>();
                    newProjectile.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
                    newProjectile.launch(mWeaponJoint.transform.position, mWeaponJoint.transform.position, 0, mWeapon.GetDamage(), false);    
                    // The projectile ends 0.01 seconds before the effect's lifetime; for example,
                    // a 4.0-second attack gives 3.99 and 4.0.
                    newProjectile.setDuration(mWeapon.mAttackInfo.mAttackDuration - 0.01f);

                    CompositeEffect effect = spawnedNode.GetComponent<CompositeEffect>();
                    effect.mfAutoLifetime = mWeapon.mAttackInfo.mAttackDuration;

                    mTornadoProjectiles.Add(spawnedNode);

                    SoundBank.playSound(mTransform.position, 138, UnityEngine.Random.Range(0.7f, 0.9f), -1.0f, false, true);
                }

                mStateMachine.changeState(kStateWaitForAnimToEnd);
            }
        }
    }
}
