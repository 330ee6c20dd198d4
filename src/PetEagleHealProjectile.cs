/*
 * A healing orb owned by a pet: it appears above an orbit transform, circles it, and on request
 * flies to the local player, disappearing on contact. launch starts the spawning state, which
 * initialises the Orbit component and immediately hands over to orbiting. FlyToPlayer, called by
 * Pet when player health is low, switches off orbiting and enables the trigger collider. Removal
 * is deferred to the next Update through mDestroy, so the orb leaves its pet's projectile list
 * before being destroyed.
 */
using UnityEngine;

public class PetEagleHealProjectile : EnemyProjectile
{
    public GameObject mStartFxPrefab;

    Pet mOwnerPet = null;
    Transform mOrbitTransform;

    float mFlyDuration = 0f;
    bool mDestroy = false;
    float mT = 0f;

    Orbit mOrbit;
    BoxCollider mCollider;
    SpinAndBob mSpinAndBob;

    private const int kState_Spawning = 0;
    private const int kState_Orbiting = 1;
    private const int kState_FlyToPlayer = 2;


    StateMachine mStateMachine = new StateMachine();

    protected override void Start()
    {
        base.Start();

        mDestroy = false;

        mCollider = gameObject.GetComponent<BoxCollider>();
        // Kept off until the flight, so the orb cannot register contact while orbiting.
        mCollider.enabled = false;

        mOrbit = gameObject.GetComponent<Orbit>();
        mSpinAndBob = gameObject.GetComponent<SpinAndBob>();

        mStateMachine.registerStateHandler(kState_Spawning, stateSpawning);
        mStateMachine.registerStateHandler(kState_Orbiting, stateOrbiting);
        mStateMachine.registerStateHandler(kState_FlyToPlayer, stateFlyToPlayer);
    }

    public override void setOwner(Transform owner)
    {
        base.setOwner(owner);

        mOwnerPet = owner.GetComponent<Pet>();
        mOwnerPet.AddProjectile(this);
    }

    public void launch(Transform orbitTransform, float speed)
    {
        mOrbitTransform = orbitTransform;
        mfSpeed = speed;

        mStateMachine.changeState(kState_Spawning);
    }

    protected override void Update()
    {
        // Deferred destruction: the pet entry is removed before the object is destroyed, and no
        // state runs that frame.
        if (mDestroy)
        {
            mOwnerPet.RemoveProjectile(this);
            Destroy(gameObject);
            return;
        }

        mStateMachine.runStates();
    }

    void stateSpawning(bool bFirstFrame)
    {
        Vector3 localOffset = new Vector3(0f, 4f, 0f);

        if (bFirstFrame)
        {
            Vector3 startSpawnPos = localOffset + mOrbitTransform.position;
            if (mStartFxPrefab != null)
            {
                Utils.spawnOneShotPrefab(mStartFxPrefab, startSpawnPos, 5f);
            }

            float orbitHeight = 0f;
            // The orbit radius varies by ±10% around the weapon's configured radius.
            float orbitRadius = mWeapon.mAttackInfo.mOrbitRadius * Random.Range(0.9f, 1.1f);
            mOrbit.initialize(mOrbitTransform, localOffset, orbitRadius, 100f, orbitHeight, 1f, mWeapon.mAttackInfo.mProjectileChargeTime);

            PlayerProjectile pp = mOrbit.GetComponent<PlayerProjectile>();
            if (pp != null)
            {
                pp.CopyWeaponData(mWeapon.mAttackInfo.mID, null);
            }
        }

        mStateMachine.changeState(kState_Orbiting);
    }

    void stateOrbiting(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
        }
    }

    public void FlyToPlayer()
    {
        PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
        if (playerBase != null)
        {
            Vector3 playerPos = playerBase.GetPosition();
            float dist = Vector3.Distance(transform.position, playerBase.GetPosition());
            // Duration comes from the distance at the moment of the call; e.g. 12 units at speed 6
            // give 2 seconds.
            mFlyDuration = dist / mfSpeed;
        }

        mStateMachine.changeState(kState_FlyToPlayer);
    }

    void stateFlyToPlayer(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            SoundBank.playSound2d(Vector3.zero, 210, 0.9f, false);
            mOrbit.enabled = false;
            mSpinAndBob.enabled = false;
            mCollider.enabled = true;
            mT = 0f;
        }

        PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
        if (playerBase != null)
        {
            Vector3 playerPos = playerBase.GetPosition();
            playerPos.y += 3f;
            // Lerps from the current position each frame with t = mT / mFlyDuration; Vector3.Lerp
            // clamps t, so the orb sits on the point 3 units above the player once mT reaches the
            // duration.
            transform.localPosition = Vector3.Lerp(transform.localPosition, playerPos, mT / mFlyDuration);
        }
        else
        {
            // Losing the local player ends the flight by destroying the orb.
            mDestroy = true;
        }

        mT += Time.deltaTime;
    }

    void OnTriggerEnter(Collider other)
    {
        GameObject hitObject = other.gameObject;
        // Only contact with a player-layer collider during the flight counts.
        if ((mStateMachine.currentState() == kState_FlyToPlayer) && (ObjectLayer.IsPlayerLayer(hitObject.layer)))
        {
            mDestroy = true;
        }
    }
}
