/*
 * Periodically releases a ring of eagle projectiles from this object's position. Start builds a
 * weapon from the eagle attack info. Each time the countdown runs out, Update spawns five eagles
 * spaced 72 degrees apart and launches each one 150 units outward. Each eagle gets that weapon's
 * damage and the aggregate stats of the PlayerProjectile on this same object, and the timer then
 * restarts from spawnRate.
 */
using UnityEngine;
using System.Collections.Generic;

// Eagle Summoning code extension for Jatayu
public class Jatayu_FireSummonEagleSpawn : MonoBehaviour
{
    public float spawnRate;
    public GameObject EaglePrefab = null;
    /// <summary>
    /// Starts at zero, so the first ring spawns on the first Update.
    /// </summary>
    private float mTimer = 0.0f;

    List<GameObject> mEagles = new List<GameObject>();

    StatAttribute.AggregateData aggregateData = null;
    AttackInfo eagleAttackInfo = null;
    Weapon eagleWeapon = null;

    private float angleRotation = 0.0f;

    void Start()
    {
        eagleAttackInfo = AttackInfo.GetAttackInfo("jatayu_fire_summon_eagle");

        eagleWeapon = new Weapon(eagleAttackInfo,
            Weapon.eType.kJatayu_Fire_Summon_Eagle,
            null,
            "SummonAttack",
            AnimationStates.sAnimationState,
            null,
            null);
    }

    void Update()
    {
        mTimer -= Time.deltaTime;

        if(mTimer <= 0.0f)
        {
            int numToSpawn = 5;

            for(int i=0; i<numToSpawn; i++)
            {
                GameObject go = Utils.spawnOneShotPrefab(EaglePrefab, transform.position, eagleAttackInfo.mAttackDuration+1.0f);
                // Integer division gives 360 / 5 = 72, so the eagles face 0, 72, 144, 216 and 288
                // degrees, each plus the current angleRotation.
                go.transform.localEulerAngles =  new Vector3(0, ((360 / numToSpawn) *i)+angleRotation, 0);        
                PlayerProjectile eaglePP = go.GetComponent<PlayerProjectile>();
                eaglePP.CopyWeaponData(eagleWeapon.mAttackInfo.mID, this.GetComponent<PlayerProjectile>().GetAggregateStatData());
                eaglePP.setDuration(eagleAttackInfo.mAttackDuration);

                float theta = go.transform.localEulerAngles.y;
                // Turns the yaw angle into an XZ direction using cos for X and sin for Z, then
                // places the end point 150 units out from this object.
                Vector3 end = new Vector3(Mathf.Cos(theta*Mathf.Deg2Rad), 0.0f,  Mathf.Sin(theta*Mathf.Deg2Rad))*150.0f + transform.position;
                eaglePP.launch(transform.position, end, eagleAttackInfo.mProjectileSpeed, eagleWeapon.GetDamage(), true);

                CompositeEffect ce = go.GetComponent<CompositeEffect>();
                ce.setLifetime(eagleAttackInfo.mAttackDuration);
                mEagles.Add(go);
            }
            SoundBank.playSound(transform.position, 99);
            // Each ring is turned a further 36 degrees (72 / 2), so consecutive rings interleave:
            // 0, 36, 72 and so on.
            angleRotation += (360 / numToSpawn) / 2;
            mTimer = spawnRate;
        }
    }
}
