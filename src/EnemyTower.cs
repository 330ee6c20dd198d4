/*
 * Drives a stationary enemy tower through a small state machine. It can wait for a named intro
 * event, play a two-stage intro that grows the model from zero scale, optionally grow a force
 * field, and then settle into regular behavior: firing a physics projectile on a timer and turning
 * a head toward the nearest player. Damage arrives two ways: player-projectile trigger hits
 * subtract hitbox damage, while a per-instance damage event (acted on only when a force field
 * exists) subtracts a share of starting health sized by the spawner's creep count. Both paths hide
 * partial-break models as health crosses evenly spaced thresholds and can end in die(). For
 * networked play, state, health, start flag and spawner state are written to a parameter stream
 * and read back in the same order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EnemyTower : EnemyBase, IEventListener, IRemoteSync
{
    public GameObject mHitFxPrefab;
    public GameObject mDeathFxPrefab;
    public GameObject mDebrisPrefab;
    public GameObject mDebrisSpawnPoint;
    public float mfProjectileSpeed;
    public GameObject mProjectilePrefab;
    public float mfMaxHeadTrackAngle;
    public GameObject mForceField;
    public GameObject mIntroFxPrefab;
    public GameObject mIntroExplosionFxPrefab;
	public GameObject mScaleProxy;
    public float mfAttackDelaySeconds = 10.0f;
    public bool mbOnlyIfTriggered = false;
    public bool mbShakeWhenHit;
    /// <summary>
    /// Defaults to true so towers that do not need a trigger shoot and track freely; Start clears
    /// it only when mbOnlyIfTriggered is set, and the trigger-switch callbacks flip it afterwards.
    /// </summary>
    private bool mbTriggered = true;
    private float mfAttackTimer;
    private Transform mLastHitByTransform;
    private bool mbSuperAttack;
    private bool mbForceFieldFlickering = false;

    /// <summary>
    /// These state ids are registered in Start and also sent as plain ints by GetTaskState, so both
    /// peers must agree on their values.
    /// </summary>
    private const int kState_WaitForStart = 0;
    private const int kState_IntroPartOne = 1;
    private const int kState_IntroPartTwo = 2;
    private const int kState_ActivateForceField = 3;
    private const int kState_RegularTowerBehavior = 4;
    
    /// <summary>
    /// Each flicker is two renderer toggles, so regularTowerBehavior resets the field after 3 * 2 =
    /// 6 toggles.
    /// </summary>
    private const int NUM_TIMES_TO_FLICKER = 3;
    /// <summary>
    /// Seconds between renderer toggles while flickering.
    /// </summary>
    private float mfForceFieldFlickerSeconds = 0.05f;
    private float mfForceFieldFlickerTimer;
    private int miStartingHealth;
    int miHitCounter = 0;
    private int mFlickerCount = 0;
    private MeshRenderer mForceFieldMeshRenderer;

    private float mfScale;

    private float mfIntroFxTimer;
    const float INTRO_FX_DELAY = 2.5f;
    const float INTRO_EXPLOSION_DELAY = 0.5f;

    private Vector3 mFFEndScale;
    private Vector3 mStartScale;

    private StateMachine mStateMachine = new StateMachine();

    private Transform mHeadTransform;
    private Quaternion mHeadStartRotation;
    private Quaternion mHeadTargetRotation;
    private Transform mSpawnPoint;

    private bool mbUseBrokenModels;
    public GameObject[] mPartialBrokenSteps;
    private int mBrokenModelIndex;
    private int mModelBreakHealthThreshold;
    private int mModelBreakDifference;
    public Transform mBrokenTower;
    public String mIntroEventName;
    public List<string> mLockGatesEvents = new List<string>();
    public List<string> mUnlockGatesEvents = new List<string>();

    public String mEventToStartSpawning;
    
    /// <summary>
    /// The same id builds the tower's Weapon in Start and is copied onto every projectile in
    /// shootProjectile.
    /// </summary>
    static string kWeaponID = "tower_fireball";

    private ISpawnController mTowerSpawner;

    /// <summary>
    /// Created in Start only on a server or client peer; OnEvent checks the peer type before
    /// writing isStarted.
    /// </summary>
    private class StateSyncData
    {
        public bool isStarted;
    };
    private StateSyncData mStateSyncData;
    private RPCTaskParamPacket mParamPacket = new RPCTaskParamPacket();

    public override void Start()
    {
        base.Start();
		mTowerSpawner = (ISpawnController) gameObject.GetComponent<ISpawnController>();
		Utils.Assert(mTowerSpawner != null, "EnemyTower missing SpawnController: " + name + "\n");
		Utils.Assert(mDebrisSpawnPoint != null, "EnemyTower missing mDebrisSpawnPoint: " + name + "\n");

        AttackInfo lWeaponInfo = AttackInfo.GetAttackInfo(kWeaponID);
        Weapon lWeapon = new Weapon(lWeaponInfo, Weapon.eType.kFireballBoulder, null, "Attack1", -1, null, null);
        
        mSpawnPoint = transform.FindChild("spawn_point");
        mHeadTransform = transform.FindChild("bird_tower_head");
        if (mHeadTransform != null)
        {
            // Zeroing the x and z quaternion components leaves only y and w, a rotation about the
            // vertical axis, so head tracking works on yaw alone.
            mHeadStartRotation = mHeadTransform.rotation;
            mHeadStartRotation.x = 0;
            mHeadStartRotation.z = 0;
            mHeadTargetRotation = mHeadStartRotation;
            // Parenting the spawn point to the head makes projectiles leave in whatever direction
            // the head currently faces.
            mSpawnPoint.parent = mHeadTransform;
        }

        mfAttackTimer = mfAttackDelaySeconds;
        mLastHitByTransform = null;

        if (mbOnlyIfTriggered)
        {
            mbTriggered = false;
        }

        if (mPartialBrokenSteps.Length > 0)
        {
            mbUseBrokenModels = true;
            // Health is split into one more band than there are broken steps. For example, 100
            // health with 3 steps gives a difference of 25 and thresholds of 75, 50 and 25; with 2
            // steps, integer division gives 33 and thresholds of 67 and 34.
            mModelBreakDifference = miHealth / (mPartialBrokenSteps.Length + 1);
            mModelBreakHealthThreshold = miHealth - mModelBreakDifference;
        }

        // Kept so that each reflected-projectile hit removes a fixed fraction of the original
        // health, not of the current health.
        miStartingHealth = miHealth;

		// Captured before the intro branch below zeroes the proxy scale, so introPartTwo and
		// ReadyTower have the full size to grow back to.
		mStartScale = mScaleProxy.transform.localScale;
        
        if (mForceField != null)
        {
            mForceFieldMeshRenderer = mForceField.GetComponent<MeshRenderer>();
            mFFEndScale = mForceField.transform.localScale;
            // The field starts at zero scale and hidden; activateForceField grows it back to
            // mFFEndScale.
            mForceField.transform.localScale = Vector3.zero;

            forceFieldOff();
        }

        mStateMachine.registerStateHandler(kState_RegularTowerBehavior, regularTowerBehavior);
        mStateMachine.registerStateHandler(kState_WaitForStart, waitForStart);
        mStateMachine.registerStateHandler(kState_IntroPartOne, introBehavior);
        mStateMachine.registerStateHandler(kState_IntroPartTwo, introPartTwo);
        mStateMachine.registerStateHandler(kState_ActivateForceField, activateForceField);

        // Without an intro event the tower skips both intro states and goes straight to
        // force-field growth or to regular behavior.
        if (mIntroEventName == null || mIntroEventName.Length == 0)
        {
            if (mForceField == null) {
                mStateMachine.changeState(kState_RegularTowerBehavior);
            } else
            {
                mStateMachine.changeState(kState_ActivateForceField);
            }
        }
        else
        {
            EventManager.GetInstance().AddListener(mIntroEventName, this);
            mStateMachine.changeState(kState_WaitForStart);
			// The model stays invisible at zero scale until introPartTwo grows it.
			mScaleProxy.transform.localScale = Vector3.zero;
        }

        RegisterEvents();

        if (Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Client) {
            mStateSyncData = new StateSyncData();
            mStateSyncData.isStarted = false;
        }
    }

    /// <summary>
    /// Appending the instance id gives each tower its own event name (for example
    /// "event_damage_tower_of_evil_1234"), so a damage event reaches only one tower.
    /// </summary>
    private string MakeUniquePerInstance(string s)
    {
        return s + "_" + GetInstanceID();
    }

    public const string kEvent_DamageTowerOfEvil = "event_damage_tower_of_evil";
    private void RegisterEvents()
    {
        EventManager.GetInstance().AddListener(MakeUniquePerInstance( kEvent_DamageTowerOfEvil) , this);
    }

    private void UnregisterEvents()
    {
        EventManager.GetInstance().RemoveListener(MakeUniquePerInstance( kEvent_DamageTowerOfEvil), this);
    }

    public override void Update()
    {
        base.Update();
        
        // Runs the handler registered for the current state; handlers use their bFirstFrame
        // argument for one-time setup.
        mStateMachine.runStates();
    }

    /// <summary>
    /// Only the damage listener is removed here; the intro listener is removed when its event
    /// arrives or when a synced state says the tower has started.
    /// </summary>
    void OnDestroy()
    {
        UnregisterEvents();
    }

    /// <summary>
    /// Intentionally idle; the tower leaves this state only through OnEvent receiving the intro
    /// event.
    /// </summary>
    private void waitForStart(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
        }
    }

    /// <summary>
    /// First intro stage: spawns the intro effect 2 units above the tower, then waits
    /// INTRO_FX_DELAY (2.5 s) before moving to the second stage.
    /// </summary>
    private void introBehavior(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mfIntroFxTimer = 0.0f;

            Vector3 pos = transform.position + new Vector3(0, 2.0f, 0);
            Utils.spawnOneShotPrefab(mIntroFxPrefab, pos, new Vector3(-90.0f, 0, 0), 0.0f);

            SoundBank.playSound(pos, 76, 1.0f, 250.0f, false);
        }

        mfIntroFxTimer += Time.deltaTime;
        if (mfIntroFxTimer > INTRO_FX_DELAY)
        {
            mStateMachine.changeState(kState_IntroPartTwo);
        }
    }

    /// <summary>
    /// Second intro stage: after INTRO_EXPLOSION_DELAY (0.5 s), mfScale climbs at 1 / lfSpeed per
    /// second, clamped to 1. It is eased with BackEaseOut and applied to the model scale, and the
    /// state changes once the eased value reaches 1.
    /// </summary>
    private void introPartTwo(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mfScale = 0.0f;
            mfIntroFxTimer = 0.0f;

            Vector3 pos = transform.position + new Vector3(0, 7.5f, 0);

            if (mIntroExplosionFxPrefab != null)
            {
                Utils.spawnOneShotPrefab(mIntroExplosionFxPrefab, pos, 0.0f);
            }

            SoundBank.playSound(pos, 85, 1.0f, 300.0f, false);
        }

        float lfSpeed = kDefaultTargetRadius; // arbitrary

        mfIntroFxTimer += Time.deltaTime;
        if (mfIntroFxTimer > INTRO_EXPLOSION_DELAY)
        {
            // Progress is deltaTime / lfSpeed per frame, so growth takes lfSpeed seconds after the
            // delay.
            mfScale += Time.deltaTime * (1.0f / lfSpeed);

            if (mfScale > 1.0f)
            {
                mfScale = 1.0f;
            }

            float lfFXLerp = Utils.BackEaseOut(0.0f, 1.0f, mfScale, 1.0f);
            if (lfFXLerp >= 1.0f)
            {
                lfFXLerp = 1.0f;

                if (mForceField == null)
                {
                    mStateMachine.changeState(kState_RegularTowerBehavior);
                } else
                {
                    mStateMachine.changeState(kState_ActivateForceField);
                }
                // ReadyTower snaps the scale to full, and the lerp below at 1 writes the same
                // value, so the last frame does not jump.
                ReadyTower();
            }

            mScaleProxy.transform.localScale = Vector3.Lerp(Vector3.zero, mStartScale, lfFXLerp);
        }
    }

    /// <summary>
    /// Puts the tower in its finished-intro condition. It is called at the end of the intro and
    /// also from SetTaskStateFromStream, which lets a synced tower skip the animation.
    /// </summary>
    private void ReadyTower() {
        mScaleProxy.transform.localScale = mStartScale;

        NavMeshObstacle lNavMeshObstacle = (NavMeshObstacle) gameObject.GetComponent<NavMeshObstacle>();

        if (lNavMeshObstacle != null)
        {
            // Toggling carving off and on makes the obstacle carve again now that the tower has
            // its full scale.
            lNavMeshObstacle.carving = false;
            lNavMeshObstacle.carving = true;
        }

        // Gate-lock events fire once the tower is ready; die fires the matching unlock events.
        foreach (string eventName in mLockGatesEvents)
        {
            EventManager.GetInstance().TriggerEvent(eventName, null);
        }
    }

    /// <summary>
    /// Grows the force field from zero to its authored scale over 1 second with CircEaseOut, then
    /// hands over to regular behavior.
    /// </summary>
    private void activateForceField(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mfScale = 0.0f;
            forceFieldOn();
        }

        float lfSpeed = 1.0f; // arbitrary
        mfScale += Time.deltaTime * (1.0f / lfSpeed);

        // The state change takes effect, but this frame still runs the lerp below with mfScale at
        // 1, leaving the field at full scale.
        if (mfScale > 1.0f)
        {
            mfScale = 1.0f;
            ReadyForceField();
            mStateMachine.changeState(kState_RegularTowerBehavior);
        }

        float lfFXLerp = Utils.CircEaseOut(0.0f, 1.0f, mfScale, 1.0f);
        if (lfFXLerp >= 1.0f)
        {
            lfFXLerp = 1.0f;
        }

        mForceField.transform.localScale = Vector3.Lerp(Vector3.zero, mFFEndScale, lfFXLerp);
    }

    private void ReadyForceField() {
        forceFieldOn();
        mForceField.transform.localScale = mFFEndScale;
    }

    private void regularTowerBehavior(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // The spawn-start event fires once, on entering regular behavior.
            EventManager.GetInstance().TriggerEvent(mEventToStartSpawning, null);
        }

        // The countdown pauses during a super attack. It starts at mfAttackDelaySeconds and resets
        // to it on each expiry whether or not a shot fires. With a delay of 10, the first shot
        // comes 10 s into regular behavior; a delay of 0 or less never counts down at all.
        if (mfAttackTimer > 0.0f && !mbSuperAttack)
        {
            mfAttackTimer -= Time.deltaTime;
            if (mfAttackTimer <= 0.0f)
            {
                mfAttackTimer = mfAttackDelaySeconds;
                // Fires when triggering is not required, or when it is required and the trigger is
                // currently active.
                if (mbOnlyIfTriggered && mbTriggered)
                {
                    shootProjectile();
                } else if (!mbOnlyIfTriggered)
                {
                    shootProjectile();
                }
            }
        }

        if (mHeadTransform != null && mfMaxHeadTrackAngle > 0.0f && mbTriggered)
        {
            Transform lClosest = PlayerManager.GetInstance().getClosestPlayerToPoint(transform.position, 10000.0f);
            if (lClosest != null)
            {
                Quaternion lTargetRotation = Quaternion.LookRotation(lClosest.position - mHeadTransform.position, Vector3.up);
                lTargetRotation.x = 0;
                lTargetRotation.z = 0;
                // Targets more than mfMaxHeadTrackAngle from the rest yaw are ignored, so the head
                // keeps aiming at the last in-range target rather than turning away.
                if (Quaternion.Angle(lTargetRotation, mHeadStartRotation) <= mfMaxHeadTrackAngle)
                {
                    mHeadTargetRotation = lTargetRotation;
                }
                // Slerp with a deltaTime factor moves the head a fraction of the remaining angle
                // each frame, easing toward the target.
                mHeadTransform.rotation = Quaternion.Slerp(mHeadTransform.rotation, mHeadTargetRotation, Time.deltaTime * 1.0f);
            }
        }

        // mfForceFieldFlickerTimer starts at 0, so the first flickering frame toggles at once;
        // later toggles follow every 0.05 s until six have happened.
        if (mbForceFieldFlickering)
        {
            mfForceFieldFlickerTimer -= Time.deltaTime;
            if (mfForceFieldFlickerTimer <= 0.0f) {
                mfForceFieldFlickerTimer = mfForceFieldFlickerSeconds;
                forcefieldFlicker();
                mFlickerCount++;
            }

            if (mFlickerCount >= (NUM_TIMES_TO_FLICKER * 2)) {
                forcefieldReset();
                mFlickerCount = 0;
            }
        }
    }
    
    /// <summary>
    /// The intro listener is removed on receipt, so the intro can start only once; isStarted
    /// records this for state sync.
    /// </summary>
    public void OnEvent(string eventString, string userData)
    {
        if (eventString == mIntroEventName)
        {
            EventManager.GetInstance().RemoveListener(mIntroEventName, this);
            mStateMachine.changeState(kState_IntroPartOne);

            if (Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Client) {
                mStateSyncData.isStarted = true;
            }
        }
        else if (eventString == MakeUniquePerInstance(kEvent_DamageTowerOfEvil)) // ReturnProjectile hit this?
        {
            OnReturnProjectileHit();
        }
    }

    public override void OnTriggerSwitchEnter()
    {
        mbTriggered = true;
    }

    public override void OnTriggerSwitchExit()
    {
        mbTriggered = false;
    }

    /// <summary>
    /// Only a living tower enters super-attack mode, which freezes the attack timer until
    /// OnSuperAttackEnd.
    /// </summary>
    void OnSuperAttack(float speed)
    {
        if (miHealth > 0)
        {
            mbSuperAttack = true;
        }
    }

    void OnSuperAttackEnd()
    {
        mbSuperAttack = false;
    }

    /// <summary>
    /// Acts only on towers with a force field. Each reflected hit removes startingHealth /
    /// totalCreeps, for example 90 / 3 = 30. The tower dies when the hit count reaches the creep
    /// count, regardless of remaining health.
    /// </summary>
    void OnReturnProjectileHit()
    {
        // hack to tell if we're dealing with the fire elemental tower
        if (mForceField != null)
        {
            if (!mbForceFieldFlickering) {
                forcefieldFlicker();
            }

            // Start normally sets the spawner; this lookup covers a call that arrives while it is
            // still null.
            if (mTowerSpawner == null)
                mTowerSpawner = (ISpawnController) GetComponent<ISpawnController>();

            //here we are damaging the tower at a rate of (health/enemycount)
            // so that if this tower spawns 3 enemies, it will take 3 reflection attacks to destroy
            int totalCreeps = 0;
            if ( mTowerSpawner != null ) {
                miHealth -= (int)((float)miStartingHealth / mTowerSpawner.getTotalCreeps());
                totalCreeps = mTowerSpawner.getTotalCreeps();
            }

            if (mbUseBrokenModels)
            {
                // At most one broken step is hidden per hit, even if health has dropped past
                // several thresholds.
                if (mBrokenModelIndex < mPartialBrokenSteps.Length && miHealth <= mModelBreakHealthThreshold)
                {
                    mModelBreakHealthThreshold -= mModelBreakDifference;
                    mPartialBrokenSteps[mBrokenModelIndex].SetActive(false);
                    mBrokenModelIndex++;
                }
            }

            miHitCounter++;
            if (mTowerSpawner != null && miHitCounter >= mTowerSpawner.getTotalCreeps()) {
                die(Vector3.zero);
            } else {
                hitReact(mDebrisSpawnPoint.transform.position, transform.forward);
            }
        }
    }

    /// <summary>
    /// Handles player projectiles. Each hit subtracts hitbox damage, advances the broken-model
    /// steps, and then either kills the tower or plays a hit reaction.
    /// </summary>
    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);

        //if the game object is not active, return.
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (other.gameObject.layer == ObjectLayer.kPlayerProjectile)
        {
            Transform lHitByCharacter = other.transform;
            HitBox lHitBox = other.gameObject.GetComponent<HitBox>();
            if (lHitBox != null)
            {
                Projectile proj = other.gameObject.GetComponent<Projectile>();
                bool causesRepeatDamage = false;
                if (proj != null)
                {
                    causesRepeatDamage = proj.causesRepeatDamage();
                }
                

                
                // The same transform cannot damage the tower twice in a row unless its projectile
                // reports repeat damage; a hit from a different transform always counts.
                if (lHitByCharacter != mLastHitByTransform || causesRepeatDamage)
                {
                    mLastHitByTransform = lHitByCharacter;
                    int lDamage = lHitBox.GetDamage();
                    if (!DebugCheats.enemyGodMode)
                    {
                        // God mode skips only the health change; broken-step checks and hit
                        // reactions still run.
                        miHealth -= lDamage;
                    }

                    if (mbUseBrokenModels)
                    {
                        if (mBrokenModelIndex < mPartialBrokenSteps.Length && miHealth <= mModelBreakHealthThreshold)
                        {
                            mModelBreakHealthThreshold -= mModelBreakDifference;
                            mPartialBrokenSteps[mBrokenModelIndex].SetActive(false);
                            mBrokenModelIndex++;
                        }
                    }
                    
                    if (miHealth <= 0)
                    {
                        die(lHitBox.GetDir());
                    } else
                    {
                        hitReact(lHitBox.transform.position, lHitBox.GetDir());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ends flickering with the field visible and plays a random sound from the 73–75 range.
    /// </summary>
    private void forcefieldReset() {
        mbForceFieldFlickering = false;
        mForceFieldMeshRenderer.enabled = true;

        SoundBank.playRandomSound(transform.position, 73, 75, UnityEngine.Random.Range(0.7f, 1.0f), 200.0f, false);
    }

    private void forcefieldFlicker()
    {
        mbForceFieldFlickering = true;
        mForceFieldMeshRenderer.enabled = !mForceFieldMeshRenderer.enabled;
    }

    private void forceFieldOff()
    {
       mForceFieldMeshRenderer.enabled = false;
    }

    private void forceFieldOn()
    {
        mForceFieldMeshRenderer.enabled = true;
    }

    /// <summary>
    /// Spawns the hit effect, two debris pieces thrown along dir turned by a random yaw of up to
    /// ±30 degrees, and a hit sound. An integer Range(0, 100) below 30 adds a second sound 30% of
    /// the time.
    /// </summary>
    private void hitReact(Vector3 projectilePos, Vector3 dir)
    {
        Vector3 pos = projectilePos;
        Utils.spawnOneShotPrefab(mHitFxPrefab, projectilePos, 2.0f);
        Vector3 scale = Vector3.zero;
        scale.Set(2.0f, 2.0f, 2.0f);
        dir = Quaternion.Euler(0, UnityEngine.Random.Range(-30.0f, 30.0f), 0) * dir;
        Utils.spawnDebris(mDebrisPrefab, pos, 2, 0.1f, 0.2f, 7.0f, 12.0f, 0.0f, 1.0f, dir, 10.0f, scale);
        SoundBank.playRandomSound(pos, 198, 199, UnityEngine.Random.Range(0.7f, 1.0f), 200.0f, false);

        if (UnityEngine.Random.Range(0, 100) < 30)
        {
            SoundBank.playRandomSound(pos, 43, 45, UnityEngine.Random.Range(0.7f, 1.0f), 200.0f, false);
        }

        if (mbShakeWhenHit)
        {
            ShakeObject lShake = (ShakeObject)gameObject.GetComponent< ShakeObject>();
            if (lShake != null)
            {
                lShake.mbStartShaking = true;
            }
        }
    }
    
    /// <summary>
    /// The incoming direction is replaced by a random unit vector whose y is forced to 0.1–0.3
    /// before normalizing, so the five debris pieces fly mostly sideways and slightly upward.
    /// </summary>
    private void die(Vector3 dir)
    {
        if(mTowerSpawner != null)
        {
            mTowerSpawner.Destroy();
        }
        foreach (string eventName in mUnlockGatesEvents)
        {
            EventManager.GetInstance().TriggerEvent(eventName, null);
        }
        // Effects are placed at localPosition raised by 3 units.
        Vector3 pos = transform.localPosition;
        pos.y += 3.0f;
        Utils.spawnOneShotPrefab(mDeathFxPrefab, pos, 5.0f);

        SoundBank.playSound(pos, 82, 1.0f, 300.0f, false);

        Pickup.SpawnPickups(mItemDrops.ToArray(), pos, Quaternion.identity);

        Vector3 scale = Vector3.zero;
        scale.Set(2.0f, 2.0f, 2.0f);
        dir = UnityEngine.Random.onUnitSphere;
        dir.y = UnityEngine.Random.Range(0.1f, 0.3f);
        dir.Normalize();
        Utils.spawnDebris(mDebrisPrefab, pos, 5, 0.15f, 0.7f, 45.0f, 60.0f, 0.0f, 1.0f, dir, 10.0f, scale);
        if (mBrokenTower != null)
            mBrokenTower.gameObject.SetActive(true);
        Destroy();
    }

    /// <summary>
    /// The impulse goes along the spawn point's forward axis, which follows the head, and the
    /// torque about its right axis spins the projectile as it flies.
    /// </summary>
    private void shootProjectile()
    {
        GameObject lProjectileObj = (GameObject)Utils.spawnOneShotPrefab(
            mProjectilePrefab, mSpawnPoint.position, Vector3.zero, 0.0f);
        EnemyProjectile lProjectile = lProjectileObj.GetComponent<EnemyProjectile>();
        lProjectile.setDuration(8.0f);
        lProjectile.CopyWeaponData(kWeaponID, null);
        
        Rigidbody lRigidBody = lProjectileObj.GetComponent<Rigidbody>();
        Vector3 lForce = mSpawnPoint.forward * mfProjectileSpeed;
        lRigidBody.AddForce(lForce, ForceMode.Impulse);
        lRigidBody.AddTorque(mSpawnPoint.right * mfProjectileSpeed);
    }

    /// <summary>
    /// Asks the server for this tower's state through its network view id; it does nothing when
    /// there is no view.
    /// </summary>
    public void syncTaskWithServer() {
        if (mNetworkView != null) {
            GameSingletons.GetInstance().GetClientServer().NPCClientRequestStateSync(mNetworkView.viewID);
        }
    }

    /// <summary>
    /// randomSeed is not used here; only the stream is applied.
    /// </summary>
    public void RemoteSetTask(int randomSeed, byte[] syncStateParamStream) {
        SetTaskStateFromStream(syncStateParamStream);
    }

    /// <summary>
    /// Write order is current state, health, isStarted, then the spawner's own fields;
    /// SetTaskStateFromStream reads them in exactly this order.
    /// </summary>
    public byte[] GetTaskState() {

        // The packet is reused across calls, so it is cleared before writing.
        mParamPacket.Clear();

        mParamPacket.AddIntParam(mStateMachine.currentState());
        mParamPacket.AddIntParam(miHealth);
        mParamPacket.AddBoolParam(mStateSyncData.isStarted);
        mTowerSpawner.GetTaskState(mParamPacket);
        
        return mParamPacket.GetStream();
    }

    public void SetTaskStateFromStream(byte[] b) {
        mParamPacket.AddParamsFromStream(b);

        int lState = mParamPacket.GetIntParam();
        mStateMachine.changeState(lState);
        
        miHealth = mParamPacket.GetIntParam();
        mStateSyncData.isStarted = mParamPacket.GetBoolParam();
		// A tower reported as started drops its intro listener and snaps straight to full scale,
		// and to a full force field when it has one, without replaying the intro.
		if(mStateSyncData.isStarted)
		{
			EventManager.GetInstance().RemoveListener(mIntroEventName, this);
			ReadyTower();
			if (mForceField != null)
			{
				ReadyForceField();
			}
		}
        // The spawner reads last, matching its place in GetTaskState.
        mTowerSpawner.SetTaskStateFromStream(mParamPacket);
    }

}
