/*
 * Fires a delayed burst of ground spikes for the super attack. launch plays an optional start
 * effect, stores the objects to strike and arms a timer. Update counts that timer down; when it
 * reaches zero, the projectile spawns one rising spike under each stored object and ten more at
 * random ground points around the owner, then destroys itself. Each spike is a PlayerProjectile
 * that takes this projectile's owner, weapon ID and aggregate stats.
 */
using UnityEngine;
using System.Collections.Generic;

public class JatayuSuperAttackProjectile : Projectile
{
    public GameObject mStartFxPrefab = null;
    public GameObject mDeathFxPrefab = null;

    public GameObject mGroundSpikeProjectilePrefab = null;
    public float mfGroundSpikeRadius = 0.0f;

    public float mfGroundSpikeSpeed = 0.0f;
    public float mfGroundSpikeDelayAfterLaunch = 0.0f;
    public int miDamage = 0;

    float mfTimer = 0.0f;
    List<LogicSystem.LogicCore> mAffectedObjects = null;

	/// <summary>
	/// Left empty, so Projectile's own Start is never run for this type.
	/// </summary>
	protected override void Start ()
    {
	}

    protected override void Update()
    {
        // The timer is zero until launch is called, so an unlaunched projectile does nothing. A
        // delay of zero or less also leaves it idle, because the countdown never starts.
        if (mfTimer > 0.0f)
        {
            mfTimer -= Time.deltaTime;
            if (mfTimer <= 0.0f)
            {
                spawnGroundSpikeProjectiles();
                Destroy(transform.gameObject);
            }
        }
    }

    public void launch(Vector3 pos, List<LogicSystem.LogicCore> affectedObjects)
    {
        if (null != mStartFxPrefab)
        {
            Vector3 effectRotation = new Vector3(90f, 0.0f, 0.0f);
            Utils.spawnOneShotPrefab(mStartFxPrefab, pos, effectRotation, 4.0f);
        }

        mAffectedObjects = affectedObjects;
        mfTimer = mfGroundSpikeDelayAfterLaunch;
    }

    GameObject spawnGroundSpikeProjectile(Vector3 start, Vector3 end, Transform target)
    {
        GameObject go = Utils.spawnOneShotPrefab(mGroundSpikeProjectilePrefab, start, Vector3.zero, 0.0f);
        PlayerProjectile proj = go.GetComponent<PlayerProjectile>();
        proj.setOwner(mOwner);
        // Speed is scaled by a random factor between 0.8 and 1.0; for example, a speed of 50
        // yields a value between 40 and 50.
        proj.launch(start, end, mfGroundSpikeSpeed * Random.Range( 0.8f, 1.0f ), miDamage, false);
        proj.CopyWeaponData(mWeaponID, mWeapon.mAggregateStatsData);        
        if (null != proj.mStartFxPrefab)
        {
            Utils.spawnOneShotPrefab(proj.mStartFxPrefab, start, 4.0f);
        }

        SoundBank.playRandomSound(start, 159, 161, 1.0f);

        return go;
    }

    void spawnGroundSpikeProjectiles()
    {
        Vector3 start;

        Vector3 pos = mOwner.localPosition;

        if (mAffectedObjects != null)
        {
            foreach (var core in mAffectedObjects)
            {
                if (core != null)
                {
                    Transform target = core.transform;
                    Vector3 end = core.transform.position;

                    // Each spike starts on the ground directly below its target and flies 80 units
                    // straight up through the target's position.
                    start = GameManager.GetInstance().GetGroundPosAt(end);
                    end.y += 80;
                    GameObject go = spawnGroundSpikeProjectile(start, end, target);
                }
            }
        }
        // Ten more spikes are placed at random integer offsets from -30 to 29 in X and Z around
        // the owner, because the integer Random.Range excludes its maximum.
        for (int i = 0; i < 10; ++i)
        {
            Vector3 end = Vector3.zero;

            start.x = pos.x + UnityEngine.Random.Range(-30, 30);
            start.y = pos.y;
            start.z = pos.z + UnityEngine.Random.Range(-30, 30);

            // The random point is snapped to the ground height, and the spike then rises 80 units
            // from there.
            start = GameManager.GetInstance().GetGroundPosAt(start);
            end = start;
            end.y = end.y + 80;

            spawnGroundSpikeProjectile(start, end, null);
        }
    }
}
