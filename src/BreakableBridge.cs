/*
 * Runs a three-stage breakable obstacle: initial, hittable and broken, each shown by its own child
 * object. With a start event set, it waits in the initial stage until that event arrives.
 * Otherwise it is hittable at once. Player projectiles entering the trigger lower its health. At
 * zero or below, the state machine switches to broken, which plays effects and sounds. When the
 * broken animation ends, it optionally enables a walkable layer and fires the finished event once.
 */
using UnityEngine;

public class BreakableBridge : MonoBehaviour, IEventListener, ITargetableByPlayer
{

    const int kState_Initial = 0;
    const int kState_Hittable = 1;
    const int kState_Broken = 2;
    public GameObject mInitialGO;
    public GameObject mHitableGO;
    public GameObject mBrokenGO;
    public ParticleSystem[] mParticles;
    public int mMaxHealth;      // enough HP to get to final stage
    public GameObject mDeathFx; // play this FX when we actually die
    public GameObject mHitFx;   // play this when hit
    public Transform mHitFxLocator;
    public PlingController mPlingController;
    public string mEnableLayerOnUnlock;
    public string mStartEvent;
    public string mEventOnFinished;

    bool mbDeathSoundPlayed = false;
    int mCurHealth;
    public bool IsDead() { return mCurHealth <= 0; }
    public bool IsTargetable() { return true; }
    Vector3 mDeathFxCenterOffset;
    Vector3 mDeathFxStartPos;
    bool mFinished;
    /// <summary>
    /// Just reports mFinished.
    /// </summary>
    bool IsFinished() { bool bTemp = true; return mFinished == bTemp; }
    int mCurrentStageIndex;
    StateMachine mStateMachine = new StateMachine();
    // UNITY FUNCTIONS
    void Start()
    {
        RegisterEvents();
        mStateMachine.registerStateHandler(kState_Initial, State_Initial);
        mStateMachine.registerStateHandler(kState_Hittable, State_Hittable);
        mStateMachine.registerStateHandler(kState_Broken, State_Broken);
        // An empty or null start event skips the waiting stage.
        if ((mStartEvent != null) && (mStartEvent != string.Empty)) {
            mStateMachine.changeState(kState_Initial);
        }
        else {
            mStateMachine.changeState(kState_Hittable);
        }
        mFinished = false;
        mHitableGO.SetActive(false);
        mBrokenGO.SetActive(false);
    }

    void Update()
    {
        mStateMachine.runStates();
    }

    // private Functions
    void State_Initial(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mCurrentStageIndex = 0;
            SyncStage();
        }
    }

    void State_Hittable(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mCurrentStageIndex = 1;
            SyncStage();
            // Health is reset each time this state is entered. With mMaxHealth 10 and hits of 4,
            // health goes 10, 6, 2, -2, so it breaks on the third hit. A max of 0 breaks on the
            // first hittable frame.
            mCurHealth = mMaxHealth; //--enough HP to get to final stage
        }

        if (mPlingController != null)
        {
            // Turned on every frame while hittable, and off just before switching to broken.
            mPlingController.Toggle(true);
        }

        if (IsDead() == true)
        {
            if (mPlingController != null)
            {
                mPlingController.Toggle(false);
            }
            mStateMachine.changeState(kState_Broken);
        }
    }

    void State_Broken(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mCurrentStageIndex = 2;
            SyncStage();
            spawnDeathFx();
            SoundBank.playSound(transform.position, (int)Sounds.WoodBreak, Random.Range(0.7f, 1.0f), false);
        }

        // mBrokenGO must carry an Animator on its root object.
        Animator animator = mBrokenGO.GetComponent<Animator>();
        // The second sound plays once, at 60% of the animation, at the position stored by
        // spawnDeathFx.
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.6f && !mbDeathSoundPlayed)
        {
            mbDeathSoundPlayed = true;
            SoundBank.playSound(mDeathFxStartPos, (int)Sounds.ExplodeHole, 1.0f, 250.0f, false);
        }

        // mFinished guards this branch, so the layer unlock and the finished event happen once
        // only.
        if ((IsFinished() == false) && 
            (Utils.IsAnimationPlayingRecurse(mBrokenGO) == false))
        {
            //--animation has completed:
            mFinished = true;
            if (string.IsNullOrEmpty(mEnableLayerOnUnlock) == false)
            {
                GameSingletons.GetInstance().EnableWalkableMask(mEnableLayerOnUnlock);
            }
            EventManager.GetInstance().TriggerEvent(mEventOnFinished, null);
        }
    }

    /// <summary>
    /// Places the effect at the collider's bounds centre, or 3 units above the object if there is
    /// no collider. Example: position (5,0,5) and bounds centre (5,2,6) give an offset of (0,2,1),
    /// so the effect spawns at (5,2,6).
    /// </summary>
    void spawnDeathFx()
    {
        mDeathFxStartPos = transform.position;
        mDeathFxCenterOffset = Vector3.zero;
        mDeathFxCenterOffset.y = 3.0f; //--hard code this error case
        if (transform.GetComponent<Collider>() != null)
        {
            mDeathFxCenterOffset = transform.GetComponent<Collider>().bounds.center;
            mDeathFxCenterOffset = mDeathFxCenterOffset - mDeathFxStartPos;
        }
        Vector3 spawnPos = transform.position + mDeathFxCenterOffset;
        Vector3 deathFxDir = Vector3.zero;
        if (mDeathFx != null)
        {
            GameObject deathFxGO = Utils.spawnOneShotPrefab(mDeathFx, spawnPos, 5.0f);
            CompositeEffect ce = deathFxGO.GetComponent<CompositeEffect>();
            if (ce != null)
            {
                ce.start(0.0f, transform, null, 
                    spawnPos, deathFxDir, 1.0f);
            }
        }
    }

    /// <summary>
    /// Hits count only while hittable, not finished, and above zero health, so extra hits in the
    /// frame of breaking are ignored.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (IsFinished() == false && 
            (mStateMachine.currentState() == kState_Hittable) &&
            (mCurHealth > 0))
        {
            int otherLayer = other.gameObject.layer;
            if (otherLayer == ObjectLayer.kPlayerProjectile)
            {
                HitBox hitBox = other.gameObject.GetComponent<HitBox>();
                // The debug cheat value is added to every hit's damage.
                int ShotPower = hitBox.GetDamage() + DebugCheats.addToPlayerDamage;
                mCurHealth -= ShotPower;
                if (mHitFx != null)
                {
                    Vector3 hitFxPos = (mHitFxLocator != null) ? mHitFxLocator.position : transform.position;
                    Utils.spawnOneShotPrefab(mHitFx, hitFxPos, 5.0f);
                }
                SoundBank.playSound(transform.position, (int)Sounds.StakeHit, Random.Range(0.7f, 1.0f), false);
            }
        }
    }

    // IEventListener
    void RegisterEvents()
    {
        if ((mStartEvent != null) && (mStartEvent != string.Empty))
        {
            EventManager.GetInstance().AddListener(mStartEvent, this);
        }
    }
    public void OnEvent(string eventString, string userData)
    {
        if (eventString == mStartEvent)
        {
            mStateMachine.changeState(kState_Hittable);
        }
    }


    /// <summary>
    /// Hides all three stage objects, then shows and plays the one for mCurrentStageIndex (0
    /// initial, 1 hittable, 2 broken). After finishing it leaves the objects as they are.
    /// </summary>
    void SyncStage()
    {
        if (IsFinished() == false)
        {
            mInitialGO.SetActive(false);
            mHitableGO.SetActive(false);
            mBrokenGO.SetActive(false);
            if (mCurrentStageIndex == 0)
            {
                mInitialGO.SetActive(true);
                Utils.PlayAnimationRecurse(mInitialGO);
            }
            else if (mCurrentStageIndex == 1)
            {
                mHitableGO.SetActive(true);
                Utils.PlayAnimationRecurse(mHitableGO);
            }
            else if (mCurrentStageIndex == 2)
            {
                mBrokenGO.SetActive(true);
                Utils.PlayAnimationRecurse(mBrokenGO);
            }
        }
    }
}
