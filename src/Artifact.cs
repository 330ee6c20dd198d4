/*
 * Runs a destructible object that registers itself through the player manager as targetable. At
 * start it saves its renderers' materials and takes its starting Health as the maximum. A small
 * state machine spends two seconds in the appear state before idling. Enemy projectiles entering
 * its trigger deal damage, briefly swap in a shared flash material, clamp Health at zero and hide
 * one piece per damage stage. The hit then switches to the hit state, or at zero health to the
 * destroyed state, which destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Artifact : MonoBehaviour
{
    private const int kState_Appear = 0;
    private const int kState_Idle = 1;
    private const int kState_Hit = 2;
    private const int kState_Destroyed = 3;
    private StateMachine mStateMachine = new StateMachine();

    public int Health;
    private int MaxHealth;
    public GameObject[] Pieces;

    private float mfTimer;
    private int mCurrentStage;
    private Dictionary<GameObject, List<Material>> mOriginalMaterials = new Dictionary<GameObject, List<Material>>();
    private float mFlashTimer;
    /// <summary>
    /// Static, so it is loaded from Resources only by the first instance that finds it null and is
    /// then shared by all instances.
    /// </summary>
    private static Material mFlashMaterial;

    void Start ()
    {
        if(mFlashMaterial == null)
        {
            mFlashMaterial = Resources.Load("Prefabs/Characters/HitDamageRedFlashMat") as Material;          
        }
        GameSingletons.GetInstance().GetPlayerManager().RegisterTargetableByEnemy(gameObject);
        mStateMachine.registerStateHandler(kState_Appear, stateAppear);
        mStateMachine.registerStateHandler(kState_Idle, stateIdle);
        mStateMachine.registerStateHandler(kState_Hit, stateHit);
        mStateMachine.registerStateHandler(kState_Destroyed, stateDestroyed);
        mStateMachine.changeState(kState_Appear);
        mOriginalMaterials.Clear();
        // The originals are saved before any hit can swap in the flash material, which lets Update
        // put them back afterwards.
        Utils.saveMaterialsOffRenderers(this.gameObject, mOriginalMaterials);
        // The Health value set on the component becomes the maximum that SyncDamageStates divides
        // into stages.
        MaxHealth = Health;
    }

    void Update()
    {
        mStateMachine.runStates();
        if(mFlashTimer > 0)
        {
            mFlashTimer -= Time.deltaTime;
            // Materials are restored only on the frame the timer crosses zero; a new hit resets it
            // to 0.075 and keeps the flash material on.
            if(mFlashTimer <= 0)
            {
                Utils.loadMaterialsOffRenderers(this.gameObject, mOriginalMaterials);
            }
        }
    }

    private void stateAppear(bool bFirstFrame)
    {
        if(bFirstFrame)
        {
            mfTimer = 2f;
        }

        mfTimer -= Time.deltaTime;
        if(mfTimer <= 0)
        {
            mStateMachine.changeState(kState_Idle);
        }
    }

    private void stateIdle(bool bFirstFrame)
    {
        if(bFirstFrame)
        {

        }
    }

    private void stateHit(bool bFirstFrame)
    {
        if(bFirstFrame)
        {

        }
    }

    private void stateDestroyed(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            Destroy(gameObject);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == ObjectLayer.kEnemyProjectile ||
            other.gameObject.layer == ObjectLayer.kPickableEnemyProjectile)
        {
            HitBox hitbox = other.gameObject.GetComponent<HitBox>();
            if (hitbox != null)
            {
                // DebugCheats.addToEnemyDamage is added on top of the hitbox damage for every
                // qualifying hit.
                int totalDamage = hitbox.GetDamage() + DebugCheats.addToEnemyDamage;
                setDamage(totalDamage, hitbox.GetWeaponType(), hitbox.GetDamageType());
            }
        }
    }
    
    void setDamage(int damage, Weapon.eType weaponType, Weapon.eHitType hitType)
    {
        mFlashTimer = 0.075f;
        Utils.setMaterialOnAllRenderers(gameObject, mFlashMaterial);
        Health -= damage;
        Health = Mathf.Max(0, Health);
        SyncDamageStates();
        // A hit of zero damage that leaves Health above zero keeps the current state.
        if (Health <= 0)
        {
            mStateMachine.changeState(kState_Destroyed);
        }
        else if (damage >= 1)
        {
            mStateMachine.changeState(kState_Hit);
        }
    }

    /// <summary>
    /// Returns the damage stage. With MaxHealth 100 and 4 pieces the interval is 25, and at Health
    /// 60 the loop steps 100 to 75 to 50, stops at stage 1 and hides Pieces[0]. At full health it
    /// stops at stage 0 and hides nothing. At Health 0 it reaches stage 4, which is not below the
    /// piece count, so no piece is hidden.
    /// </summary>
    int SyncDamageStates()
    {
        int iNumStates = Pieces.Length;
        float interval = ((float)MaxHealth / (float)iNumStates);
        float health_percent = (float)Health / (float)MaxHealth;
        float fCurrentState = (iNumStates * health_percent);
        int iCurrentState = -1;
        float checkHealth = MaxHealth;
        do
        {
            checkHealth -= interval;
            iCurrentState++;
        }
        while (checkHealth >= Health);

        if (iCurrentState != 0 && iCurrentState < iNumStates)
        {
            if(Pieces[iCurrentState-1].activeSelf)
                Pieces[iCurrentState-1].SetActive(false);
        }
        return iCurrentState;
    }

    public bool isDead()
    {
        return Health <= 0;
    }
}
