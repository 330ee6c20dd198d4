/*
 * Runs one playable toy character as a Unity component: level-based stats, health, attack and
 * consumable slots, buffs, a pet and cosmetic vanity items, plus the movement and attack tasks
 * that act on them. Local input, network and HUD requests (gotoLocation, attackEnemy,
 * shootAtTarget, doSuperAttack) either restart the running task or store a single pending task in
 * mNextTaskInfo and abort the current one. Update runs the current task each frame and starts the
 * pending one once the task is done. Final stats are built on demand from per-level base values
 * plus buff and vanity bonuses, and copied into mAggregateStatsData whenever buffs, vanities or
 * level change. When a toy tag is attached, experience, owned attacks, vanities and health are
 * read from it and written back as they change.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerBase : MonoBehaviour {

    /// <summary>
    /// Event name raised through EventManager with a null payload when a tagged toy's health
    /// reaches zero in setDamage.
    /// </summary>
    public const string kPlayerDied = "Runtime_Player_Died";

    /// <summary>
    /// Slot count for mWeaponsInSlots. The last index is kept for the vanity full-set attack:
    /// AddToAvailableAttackSlot stops one short of it and AddToVanityAttackSlot writes only to it.
    /// </summary>
    public const int kNumAttackSlots = 5;
    public const int kNumConsumableSlots = 2;
    public const int kMaxNumBuffIcons = 8;
    /// <summary>
    /// Rate factor for the trailing damage bar: each frame after the delay it closes
    /// kDamageBarReduceSpeed * deltaTime of the gap, so at 50 fps a 30 point gap shrinks by 3
    /// points on the first frame.
    /// </summary>
    const float kDamageBarReduceSpeed = 5f;
    /// <summary>
    /// Seconds the trailing damage bar holds still after a hit or heal before it starts catching up
    /// with current health.
    /// </summary>
    const float kDamageHealthDelay = 0.75f;
    /// <summary>
    /// Regen is applied in pulses this many seconds apart; each pulse adds the regen stat times
    /// this value, truncated to an int.
    /// </summary>
    const float kRegenTimerCooldown = 1.5f;
    public float mfAutoAttackMinDistance = 10.0f;
    public const float kWalkSpeed = 3.6f;
    public const float kRunSpeed = 15.0f;
    public float mfSpeed = 15f;
    public float mfIdleBreakDelay = 10;
    /// <summary>
    /// A hit plays the hit-react animation only when the damage left after armor is strictly
    /// greater than this, so with 1 a one-point hit never interrupts the player.
    /// </summary>
    public int miHitReactDamageThreshold = 1;

    bool mbIsAlien;

    /// <summary>
    /// Pairs an attack ID with the Weapon resolved from mAttacks by GetWeapon; an empty slot has an
    /// empty ID and a null weapon.
    /// </summary>
    public class WeaponSlot {
        public string attackID;
        public Weapon weapon;
    }
    /// <summary>
    /// The array is allocated here but its WeaponSlot objects are created in Awake, and code
    /// indexes into them without null checks.
    /// </summary>
    protected WeaponSlot [] mWeaponsInSlots = new WeaponSlot[kNumAttackSlots];

    /// <summary>
    /// Holds the consumable type equipped in each slot, with kNone for an empty slot; how many of
    /// each type the player owns is kept in mOwnedConsumables.
    /// </summary>
    protected Consumable.eType [] mConsumablesInSlots = new Consumable.eType[kNumConsumableSlots];

    public ToyManager.eToy ToyType;
    float mfIdleBreakTimer;

	public GameObject mProjectile1Prefab;
	public GameObject mProjectile2Prefab;
	public GameObject mProjectile3Prefab;
    public GameObject mChargeAttackFxPrefab;
    public GameObject mSuperAttackFxPrefab;
	public GameObject mWeaponJoint;
	public GameObject mAppearFxPrefab;
	public GameObject mHitFx;
    public GameObject mLevelUpFxPrefab;
    public GameObject mVanityEquipFxPrefab;
    public List<GameObject> mVanityOutfitMeshs = new List<GameObject>();
    protected Texture mCurrentVanityOutfitTexture;
    List<GameObject> mCurrentVanityHelmetGOs = new List<GameObject>();
    List<GameObject> mCurrentVanityWeaponGOs = new List<GameObject>();
    List<GameObject> mCurrentVanityOutfitGOs = new List<GameObject>();

    protected List<GameObject> mDefaultOutfitGOs = new List<GameObject>();
    protected List<GameObject> mDefaultWeaponGOs = new List<GameObject>();
    protected GameObject mDefaultHelmetGO;
    
    /// <summary>
    /// Snapshot of each renderer's materials, restored after the red hit flash ends and after
    /// outfit changes. It is re-taken after an outfit is equipped or removed, so a restore keeps
    /// the current outfit's materials.
    /// </summary>
    Dictionary<GameObject, List<Material>> mOriginalMaterials = new Dictionary<GameObject, List<Material>>();

	protected Animator mAnimComponent;
    protected CharacterController mCharacterController;
    protected NavMeshAgent mNavMeshAgent;
    protected PlayerController mPlayerController;
    protected SlotController mSlotController;

    /// <summary>
    /// Applied to the current weapon both when it is set here and whenever SetCurrentWeapon
    /// switches weapons, so a new weapon picks up the active multiplier.
    /// </summary>
    float mfDamageMultiplier = 1f;

	protected Weapon [] mAttacks;
	protected Weapon mCurWeapon;
    bool mbNoDamage;

    protected Pet mPet;
    protected GameObject mPetSelectRing;

    /// <summary>
    /// Unscaled move speed; getMoveSpeed multiplies it by the debug speed multiplier before handing
    /// it to tasks.
    /// </summary>
    protected float mfMoveSpeed = PlayerBase.kRunSpeed;

    protected int mLevel = 1;
    protected int mBaseHealth;
    protected int mBaseDamage;
    protected int mBaseArmor;
    protected int mBaseCrit;
    protected int mBaseRegen;
    protected int mBaseCooldown;
    protected int mBaseSpeed;
    protected int mBaseLuck;

    protected int mExperience;

    /// <summary>
    /// -1 marks health as not yet set; Start fills it with max health unless LoadSaveData or
    /// setToyTag set a real value first.
    /// </summary>
    protected int miCurHealth = -1;
    protected UISprite mHealthBar;
    protected UISprite mHealthDamageBar;
    protected UILabel mHealthBarText;
    protected GameObject mLevelUpFxGO;

	/// <summary>
	/// Each task object is created once in Start and reused; mCurTask points to one of them or is
	/// null while idle.
	/// </summary>
	protected Task_GotoLocation mGotoLocationTask;
	protected Task_AttackEnemy mAttackEnemyTask;
	protected Task_SuperAttack mSuperAttackTask;
	protected Task mCurTask;

    public enum eMoveSpeed { kSlow, kFast }
    public enum eTask { kNone, kGotoLocation, kAttackEnemy, kShootAtLocation, kSuperAttack };

    /// <summary>
    /// Holds at most one pending task; each setter overwrites whatever was queued. Because it is a
    /// struct stored in a field, calling its methods on mNextTaskInfo changes the field in place.
    /// </summary>
    protected struct NextTaskInfo {
		public eTask meNextTask;
		public GameObject mEnemy;
		public bool mbUseDefaultWeapon;
		public Vector3 mTargetPos;
        public eMoveSpeed mSpeedType;
        public float mSpeedPerSec;
        public bool mbResetAnimation;

        /// <summary>
        /// Clears only the task kind and enemy. Position, speed and flag fields keep their old
        /// values, but every setter writes the fields its task kind reads.
        /// </summary>
        public void reset() {
            mEnemy = null;
            meNextTask = eTask.kNone;
        }
        public void SetSuperAttack() {
            meNextTask = eTask.kSuperAttack;
        }
        public void SetShootAtLocation(Vector3 targetPos, bool bUseDefaultWeapon) {
			meNextTask = eTask.kShootAtLocation;
			mTargetPos = targetPos;
			mbUseDefaultWeapon = bUseDefaultWeapon;
        }
		public void SetGotoLocation(Vector3 targetPos, float speedPerSec, bool bResetAnimation) {
			meNextTask = eTask.kGotoLocation;
			mTargetPos = targetPos;
            mSpeedPerSec = speedPerSec;
			mbResetAnimation = bResetAnimation;
        }
        public void SetAttackEnemy(GameObject enemy, bool bUseDefaultWeapon) {
            meNextTask = eTask.kAttackEnemy;
            mEnemy = enemy;
			mbUseDefaultWeapon = bUseDefaultWeapon;
        }
    }
    /// <summary>
    /// The pending task, consumed by switchToNextTaskIfAny once mCurTask is null.
    /// </summary>
    protected NextTaskInfo mNextTaskInfo;

    /// <summary>
    /// Trigger damage and heals are only taken while this frame counter is 0; Update lowers it by
    /// one per frame.
    /// </summary>
    protected int miDamageWait;
    /// <summary>
    /// Health value the trailing damage bar shows. A value of 0 leaves the bar alone; setDamage
    /// raises it to the pre-hit health and Update lets it fall back to current health.
    /// </summary>
    protected float mHealthAtDamage = 0f;

    protected GameObject mSelectRing;
    protected string mVanityAttackId;

    float mFlashTimer;
    /// <summary>
    /// Shared by all player instances and loaded once, in the first Start that finds it null.
    /// </summary>
    static Material mFlashMaterial;

    //------------------AUTO ATTACK--------------------//
	protected Vector3 mAutoAttackCenter;
    /// <summary>
    /// True after an attack or super-attack task is started from the queue, false after a goto task
    /// starts.
    /// </summary>
    protected bool mbCanAutoAttack;

    //------------------ATTACKS--------------------//
    protected bool mbDefaultWeaponOverridden;
    /// <summary>
    /// Kept so UnequipWeaponVanity can restore the default weapon after a vanity override replaced
    /// mDefaultWeapon.
    /// </summary>
    protected Weapon mOrigDefaultWeapon;
    protected Weapon mDefaultWeapon;
    //--------------CHARACTER DATA-----------------//
    protected CharacterData mCharacterData;

    /// <summary>
    /// Set by setDamage on a hit react; Update calls stop at the start of the next frame to cancel
    /// whatever the player was doing.
    /// </summary>
    protected bool mStopNextFrame;
    float mHealthRegenTimer;
    float mDamageHealthTimer;

    /// <summary>
    /// Set when a networked shoot request arrives; the next Update drops the current task at once
    /// so the queued shot starts that frame.
    /// </summary>
    protected bool mRemoteTaskRequest;

    GameObject mEnemySelectionCursorPrefab;

    //-----------------Vanities----------------------//
    VanityInfo mEquippedHelmetInfo;
    /// <summary>
    /// Equipped vanity infos per slot, read by GetVanityAdditionalAttributeValueByVanityType and by
    /// the full-set attack check in SyncVanityAttack.
    /// </summary>
    VanityInfo mEquippedWeaponInfo;
    VanityInfo mEquippedOutfitInfo;

    ToyNfcTag mToyTag;

    /// <summary>
    /// When non-empty, GetNetworkGUID returns this instead of asking the PlayerController.
    /// </summary>
    string mGUIDOverride;

    /// <summary>
    /// Per-attribute sum of bonuses from all equipped vanities, rebuilt by
    /// UpdateVanityAdditionalAttributeCache after every vanity change so stat queries don't walk
    /// the vanity list.
    /// </summary>
    protected StatAttribute mVanityAdditionalAttributeCache = new StatAttribute();
    /// <summary>
    /// Snapshot of final stat values refreshed by UpdateAggregateStatsData, handed to weapons and
    /// to the attack task when it starts.
    /// </summary>
    protected StatAttribute.AggregateData mAggregateStatsData = new StatAttribute.AggregateData();

    protected virtual void Awake() {
        // Runs first so the base stats for ToyType and the current level are loaded before
        // anything reads max health or damage.
        SyncLevel();
        mCharacterController = transform.GetComponent<CharacterController>();
		mNavMeshAgent = transform.GetComponent<NavMeshAgent>();
        mSlotController = GetComponent<SlotController>();
        mAnimComponent = transform.GetComponent<Animator>();


        // Every slot gets a WeaponSlot object so later code can read mWeaponsInSlots[i].weapon
        // directly.
        for (int i = 0; i < kNumAttackSlots; i++) {
            mWeaponsInSlots[i] = new PlayerBase.WeaponSlot();
        }
        for (int i = 0; i < kNumConsumableSlots; i++) {
            mConsumablesInSlots[i] = Consumable.eType.kNone;
        }
		// The marker ring is parented to the player, sits 0.25 units above its origin and starts
		// hidden; SyncUI shows it only for the local player.
		GameObject selectRingPrefab = (GameObject)Resources.Load("Prefabs/UI/Player_Marker");
		mSelectRing = (GameObject)Instantiate(selectRingPrefab);
		mSelectRing.SetActive(false);
		mSelectRing.transform.parent = transform;
		mSelectRing.transform.localPosition = new Vector3(0f, 0.25f, 0f);
		mSelectRing.transform.localRotation = Quaternion.identity;
        setSelectRingState(false);
    }

	/// <summary>
	/// Gives every non-null weapon in mAttacks the player's aggregate stats; it returns early when
	/// no attacks have been set up yet.
	/// </summary>
	public void UpdateWeaponAggregateStatsData(){
		if(mAttacks == null){
			return;
		}

		for(int i=0; i<mAttacks.Length; i++){
			Weapon wp = mAttacks[i];
            if (wp != null)
            {
                wp.mAggregateStatsData = mAggregateStatsData;
            }
		}
	}

    public void setSelectRingState(bool toggle) {
        if (toggle) {
            showSelectRing();
        }
        else {
            hideSelectRing();
        }
    }

    /// <summary>
    /// Creates the movement and attack tasks, prepares the hit flash, sets the starting health and
    /// syncs the HUD. It runs after Awake, so the component references fetched there are available.
    /// </summary>
    protected virtual void Start() {
        if (mFlashMaterial == null) {
            mFlashMaterial = Resources.Load("Prefabs/Characters/HitDamageRedFlashMat") as Material;
        }
        // The dictionary is cleared before the snapshot so entries from an earlier snapshot don't
        // remain.
        mOriginalMaterials.Clear();
        Utils.saveMaterialsOffRenderers(gameObject, mOriginalMaterials, true);

        // Stops the player's own capsule and box colliders from colliding with its
        // CharacterController.
        if (mCharacterController != null) {
            Collider col = transform.GetComponent<CapsuleCollider>();
            Physics.IgnoreCollision(col, mCharacterController);
            col = transform.GetComponent<BoxCollider>();
            if (col != null) {
                Physics.IgnoreCollision(col, mCharacterController);
            }
            Transform arrow = transform.FindChild("arrow_mesh");
            if (arrow != null) {
                arrow.gameObject.SetActive(false);
            }
        }

        setIdle();

        mGotoLocationTask = new Task_GotoLocation();
        mGotoLocationTask.initialize(transform, mAnimComponent, mCharacterController, mNavMeshAgent, true);

        // The loaded prefab is deactivated before cloning, so the enemy cursor instance made below
        // starts inactive, as Instantiate copies the active state.
        GameObject cursorPrefab = (GameObject)Resources.Load("Prefabs/UI/Enemy_Marker");
        cursorPrefab.SetActive(false);

        mAttackEnemyTask = new Task_AttackEnemy();
        mAttackEnemyTask.initialize(transform, mAnimComponent, GetComponent<HitBoxController>(), mNavMeshAgent, mWeaponJoint, true, getMoveSpeed());
        mEnemySelectionCursorPrefab = (GameObject)Instantiate(cursorPrefab);
        mAttackEnemyTask.setSelectionCursor(mEnemySelectionCursorPrefab);

        mSuperAttackTask = new Task_SuperAttack();
        mSuperAttackTask.initialize(transform, mAnimComponent, mWeaponJoint);

        // The player starts with no running task, no remote abort request and no damage wait.
        mCurTask = null;
        mRemoteTaskRequest = false;
        miDamageWait = 0;

        // -1 means no save data or toy tag set health earlier, so the player starts at full
        // health.
        if (miCurHealth == -1) {
            miCurHealth = GetMaxHealth();
        }
        SyncUI();
    }

    /// <summary>
    /// Tears the player down in order: attack scripts of every weapon, the pet, active buffs, the
    /// enemy cursor instance, then this game object through the Object.Destroy overload.
    /// </summary>
    public virtual void Destroy() {
        foreach (Weapon wp in mAttacks) {
            if (wp != null) {
                AttackScript script = wp.mAttackScript;
                if (script != null) {
                    script.destroy();
                }
            }
        }
        DestroyPet();
        ClearBuffs();
        Destroy(mEnemySelectionCursorPrefab);
        Destroy(gameObject);
    }

    /// <summary>
    /// Per-frame order: pending stop, remote abort, task update and hand-off, hit flash, damage
    /// wait, trailing bar, animation flags, consumables, buffs, regen, weapon cooldowns and toy
    /// health cache.
    /// </summary>
    protected virtual void Update() {
        // Set by a hit react in setDamage, so the stop happens one frame after the hit.
        if (mStopNextFrame) {
            mStopNextFrame = false;
            stop();
        }

        // Drops the current task here so the task queued by RemoteShootAtTarget is started by
        // switchToNextTaskIfAny in this same frame.
        if (mRemoteTaskRequest) {
            if (mCurTask != null) {
                mCurTask.abort();
                mCurTask = null;
            }
            mRemoteTaskRequest = false;
        }

        // Runs the current task and clears it once done, ending the special attack on the
        // controller for the super attack and hiding the selection cursor for goto and attack
        // tasks.
        if (mCurTask != null) {
            mCurTask.update();
            if (mCurTask.done()) {
                if (mCurTask == mSuperAttackTask) {
                    GetPlayerController().endSpecialAttack3(transform);
                }
                if (mCurTask == mGotoLocationTask || mCurTask == mAttackEnemyTask) {
                    GetPlayerController().hideSelectionCursor(GetNetworkGUID());
                }
                mCurTask = null;
            }
        }

        // Starts the pending task, if any, only when nothing else is running.
        if (mCurTask == null) {
            switchToNextTaskIfAny();
        }

        // Counts down the 0.075 second red flash set by setDamage, then puts back the materials
        // saved in mOriginalMaterials.
        if (mFlashTimer > 0f) {
            mFlashTimer -= Time.deltaTime;
            if (mFlashTimer <= 0f) {
                Utils.loadMaterialsOffRenderers(gameObject, mOriginalMaterials, true);
            }
        }

        if (miDamageWait > 0) {
            miDamageWait--;
            if (miDamageWait < 0) {
                miDamageWait = 0;
            }
        }

        // Draws the trailing damage bar. Example: max 200, bar at 150 after a hit to 120 shows
        // 0.75; after 0.75 s each frame moves it 5 * deltaTime of the 30 point gap toward 120.
        if (mHealthDamageBar != null && mHealthAtDamage > 0f) {
            float percent = mHealthAtDamage / GetMaxHealth();
            mHealthDamageBar.fillAmount = percent;
            if (mDamageHealthTimer <= 0f) {
                mHealthAtDamage += (miCurHealth - mHealthAtDamage) * kDamageBarReduceSpeed * Time.deltaTime;
            }
            mDamageHealthTimer -= Time.deltaTime;
            // Keeps the trailing bar from dropping below current health, such as after a heal or a
            // large step.
            if (mHealthAtDamage < miCurHealth) {
                mHealthAtDamage = miCurHealth;
            }
        }

        // Clears the HitReact flag once the animator has entered the hit-react state, so one hit
        // plays the reaction only once.
        AnimatorStateInfo curAnimInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
        if (curAnimInfo.nameHash == AnimationStates.sHitReact) {
            mAnimComponent.SetBool("HitReact", false);
        }

        runIdleBreak();

        // Walks backward because finished consumables are removed from the list during the loop.
        for (int i = mCurActiveConsumables.Count - 1; i >= 0; i--) {
            Consumable cn = mCurActiveConsumables[i];
            cn.Update(Time.deltaTime);
            if (cn.IsFinishedUsing()) {
                mCurActiveConsumables.Remove(cn);
                // When the last owned unit of this type has been used up, its slot is emptied.
                if (mOwnedConsumables[cn.mType] <= 0) {
                    int slotID = GetSlotIDForConsumable(cn.mType);
                    EditConsumableSlot(slotID, Consumable.eType.kNone);
                }
            }
        }

        // Walks backward for the same reason; each expired buff triggers a recompute of the
        // aggregate stats so its bonus disappears.
        for (int i = mCurActiveBuffs.Count - 1; i >= 0; i--) {
            Buff buff = mCurActiveBuffs[i];
            buff.Update(Time.deltaTime);
            if (buff.IsFinishedUsing()) {
                mCurActiveBuffs.Remove(buff);
                UpdateAggregateStatsData();
            }
        }

        // Keeps the level-up effect 4 units above the player each frame.
        if (mLevelUpFxGO != null) {
            mLevelUpFxGO.transform.localPosition = transform.position + new Vector3(0f, 4f, 0f);
        }

        // Regen pulse: with regen 3 and a 1.5 s cooldown, (int)(3 * 1.5) = 4 health every 1.5 s,
        // capped at max health, with a pulse effect shown. A result of 0 gives no heal and no
        // effect.
        mHealthRegenTimer -= Time.deltaTime;
        if (mHealthRegenTimer <= 0f) {
            mHealthRegenTimer = kRegenTimerCooldown;
            int regen = (int)(GetRegen() * kRegenTimerCooldown);
            if (regen != 0) {
                miCurHealth += regen;
                miCurHealth = Mathf.Min(GetMaxHealth(), miCurHealth);
                SyncHealth();
                Utils.spawnOneShotPrefabWithParent(Resources.Load<GameObject>("Prefabs/Effects/regen_pulse"), transform, new Vector3(0f, 3f, 0f), Vector3.zero, 1f);
            }
        }

        // Sums the tick speeds of the two cooldown buffs; the value passed to weapons is at least
        // 1, so with no buffs cooldowns tick at normal speed.
        float cooldownTickSpeed = 0f;
        Buff cooldownBuff = HasBuff(Buff.eType.kCooldownRefreshBuff);
        if (cooldownBuff != null) {
            cooldownTickSpeed += (cooldownBuff as CooldownBuff).mCooldownTickSpeed;
        }
        cooldownBuff = HasBuff(Buff.eType.kCooldownSpeedBuff);
        if (cooldownBuff != null) {
            cooldownTickSpeed += (cooldownBuff as CooldownBuff).mCooldownTickSpeed;
        }

        for (int i = 0; i < mWeaponsInSlots.Length; i++) {
            Weapon wp = mWeaponsInSlots[i].weapon;
            if (wp != null) {
                // Each slotted weapon is updated with the player's GUID and its slot index.
                wp.Update(GetNetworkGUID(), i, Mathf.Max(1f, cooldownTickSpeed));
            }
        }

        if (mToyTag != null) {
            // Keeps ToyManager's cached health and regen for this toy tag current every frame.
            ToyManager.GetInstance().UpdateToyCachedHealth(this, mToyTag, miCurHealth, GetRegen());
        }
    }

    public virtual Transform getTransformForEnemiesToTarget() {
        return transform;
    }

    public virtual SlotController getSlotController() {
        return mSlotController;
    }

    public virtual bool canBeAttacked() {
        return true;
    }

	/// <summary>
	/// Counts down only while the animator is in idle; at zero it sets IdleBreak and restarts the
	/// timer. In any other state the flag is cleared and the timer reset, so the break needs
	/// mfIdleBreakDelay seconds of uninterrupted idle.
	/// </summary>
	private bool runIdleBreak() {
        if (mAnimComponent.GetCurrentAnimatorStateInfo(0).nameHash == AnimationStates.sIdle) {
            mfIdleBreakTimer -= Time.deltaTime;
            if (mfIdleBreakTimer <= 0) {
                mAnimComponent.SetBool("IdleBreak", true);
                mfIdleBreakTimer = mfIdleBreakDelay;
				return true;
            }
        }
        else {
            mAnimComponent.SetBool("IdleBreak", false);
            mfIdleBreakTimer = mfIdleBreakDelay;
		}
		return false;
    }

    public int GetLevel() {
        return mLevel;
    }

    public Vector3 GetPosition() {
        return transform.position;
    }
    public Quaternion GetRotation() {
        return transform.rotation;
    }
    public CharacterData GetCharacterData() {
        return mCharacterData;
    }
    public void TogglePlayer(bool toggle) {
        gameObject.SetActive(toggle);
    }
    public bool IsPlayerActive() {
        return gameObject.activeInHierarchy;
    }

    public bool GetIsAlien() {
        return false;
    }
    public void SetIsAlien(bool isAlien) {
        mbIsAlien = isAlien;
    }

    protected Weapon defaultWeapon() {
		return mDefaultWeapon;
	}

    /// <summary>
    /// Linear search of mAttacks by attack ID; a miss raises an assertion and returns null.
    /// </summary>
    protected Weapon GetWeapon(string attackID) {
        foreach (Weapon wp in mAttacks) {
            if (wp != null)
            {
                if (wp.mAttackInfo.mID == attackID)
                {
                    return wp;
                }
            }
        }
        Utils.Assert(false, "Couldn't find attack id: " + attackID + "\n");
        return null;
    }

    /// <summary>
    /// Spawns the appear effect 4 units above the player with a 5 second lifetime; nothing happens
    /// when no prefab is assigned.
    /// </summary>
    public void playAppearFx() {
        if (mAppearFxPrefab != null) {
            Vector3 pos = transform.position;
            pos.y += 4.0f;
            Utils.spawnOneShotPrefab(mAppearFxPrefab, pos, 5f);
        }
    }

    /// <summary>
    /// Returns the GUID override first, then the PlayerController's GUID, and null when neither is
    /// available.
    /// </summary>
    public string GetNetworkGUID() {
        if (!string.IsNullOrEmpty(mGUIDOverride)) {
            return mGUIDOverride;
        }

        if(GetPlayerController() != null) {
	        return GetPlayerController().GetNetworkGUID();
        }

        return null;
    }

    /// <summary>
    /// Local players bind the left HUD health widgets and show their marker ring; health, coins,
    /// experience and level text are then pushed for every player.
    /// </summary>
    private void SyncUI() {
        if (IsLocalPlayer()) {
            mHealthBar = UIManager.GetInstance().GetHUDWindow().getLeftHealthBar();
            mHealthDamageBar = UIManager.GetInstance().GetHUDWindow().getLeftHealthDamageBar();
            mHealthBarText = UIManager.GetInstance().GetHUDWindow().getLeftHealthLabel();
            setSelectRingState( true );
        }
        SyncHealth ();

        int prevExp = 0;
        int maxExp = 0;

        // The experience bar runs from the threshold of the previous level entry to that of the
        // current one; a missing entry leaves that bound at 0.
        CharacterData.CharacterLevelUpData lud = CharacterData.GetCharacterLevelUpData (ToyType, mLevel - 1);
        if( lud != null ) {
            prevExp = lud.experience;
        }
        CharacterData.CharacterLevelUpData lud2 = CharacterData.GetCharacterLevelUpData (ToyType, mLevel);
        if( lud2 != null ) {
            maxExp = lud2.experience;
        }

        UIManager.GetInstance().SetCoinText (GetNetworkGUID (), PlayerEntitlement.GetPlayerEntitlement ().GetCoins ());
        UIManager.GetInstance ().SetExperienceText (GetNetworkGUID(), mExperience, prevExp, maxExp);
        UIManager.GetInstance ().SetLevelText(GetNetworkGUID(), mLevel);

    }

    /// <summary>
    /// Returns health on a 0 to 100 scale: 50 of 200 gives 25.
    /// </summary>
    public float GetCurrentHealthPercentage() {
        return ((float)miCurHealth / (float)GetMaxHealth())*100.0f;
    }

    /// <summary>
    /// setDamage clamps health at 0, so exactly 0 means dead.
    /// </summary>
    public bool isDead() {
        return miCurHealth <= 0;
    }

    /// <summary>
    /// While a vanity weapon overrides the default, only the saved original changes; the override
    /// stays active until UnequipWeaponVanity restores that original.
    /// </summary>
    protected void SetDefaultAttack(Weapon w)
    {
        if(!mbDefaultWeaponOverridden)
        {
            mDefaultWeapon = w;   
        }

        mOrigDefaultWeapon = w;
    }

    /// <summary>
    /// Stores the multiplier and pushes it to the current weapon at once; later weapons get it
    /// through SetCurrentWeapon.
    /// </summary>
    public void SetDamageMultiplier(float multiplier) {
        mfDamageMultiplier = multiplier;
		if (mCurWeapon != null) {
	        mCurWeapon.SetDamageMultiplier( mfDamageMultiplier );
		}
    }

    public void SetInvincible(bool toggle) {
        mbNoDamage = toggle;
    }

    /// <summary>
    /// Every switch of the current weapon goes through here so the new weapon carries the player's
    /// damage multiplier.
    /// </summary>
    private void SetCurrentWeapon(Weapon w) {
        mCurWeapon = w;
        if (mCurWeapon != null) {
            mCurWeapon.SetDamageMultiplier(mfDamageMultiplier);
        }
    }

    /// <summary>
    /// Ends the current weapon's attack, falls back to the default weapon and clears all five
    /// attack button highlights.
    /// </summary>
    public virtual void selectDefaultAttack() {
        if (mCurWeapon != null) {
            mCurWeapon.EndAttack(transform);
        }
        SetCurrentWeapon(mDefaultWeapon);
        UIManager.GetInstance().GetHUDWindow().setPlayerAttackButtonState(GetNetworkGUID(),
                                                                    false, false, false, false, false);
    }

    /// <summary>
    /// Fills slots in the order of the owned attacks list, skipping empty IDs and default attacks,
    /// so the first non-default attack lands in slot 0.
    /// </summary>
    protected void SyncAttackSlots() {
        int i = 0;
        List<string> ownedAttacks = GetOwnedAttacks();
        for (int ix = 0; ix < ownedAttacks.Count; ix++) {
            if (!string.IsNullOrEmpty(ownedAttacks[ix])) {
                AttackInfo ai = AttackInfo.GetAttackInfo(ownedAttacks[ix]);
                if (!ai.mDefaultAttack) {
                    EditAttackSlot(i, ownedAttacks[ix]);
                    i++;
                }
            }
        }
        UIManager.GetInstance().GetHUDWindow().setPlayerUI(GetNetworkGUID());
    }

    /// <summary>
    /// Same as selectSpecialAttack but without sending the cast to the server, for requests that
    /// came in over the network.
    /// </summary>
    public bool RemoteSelectSpecialAttack(int attackNum) {
        return InternalSelectSpecialAttack(attackNum, false);
    }

    public bool selectSpecialAttack(int attackNum) {
        return InternalSelectSpecialAttack(attackNum, true);
    }

    /// <summary>
    /// attackNum is 1-based. Returns false while a special attack runs, for an empty slot or when
    /// the weapon can't fire; the last case also reverts to the default weapon.
    /// </summary>
    bool InternalSelectSpecialAttack(int attackNum, bool client) {
        bool bOk = true;
        if(isSpecialAttackInProgress()) {
            bOk = false;
            return bOk;
        }

        int attackIndex = attackNum - 1;
        Weapon wp = mWeaponsInSlots[attackIndex].weapon;
        if(wp != null) {
            if( wp.canFire() ) {
                // Selecting a different weapon ends the old attack, starts the new one and
                // highlights only its button.
                if (mCurWeapon != wp) {
                    if (mCurWeapon != null) {
                        mCurWeapon.EndAttack(transform);
                    }

                    // Weapons that need a target position keep the running attack task; other
                    // weapons stop it.
                    if(!wp.mbRequiresTargetPos) {
                        stopAttackEnemyTask();
                    }

                    wp.BeginAttack (transform);

                    // Only locally made selections are forwarded to the server, using the 1-based
                    // attack number.
                    if (client) {
                        GameSingletons.GetInstance().GetClientServer().ClientCastSpell(attackNum);
                    }

                    SetCurrentWeapon(wp);
                    UIManager.GetInstance().GetHUDWindow().setPlayerAttackButtonState(GetNetworkGUID(),
                                                                                attackIndex == 0,
                                                                                attackIndex == 1,
                                                                                attackIndex == 2,
                                                                                attackIndex == 3,
                                                                                attackIndex == 4);
                }
                else if (mCurWeapon.isCancelable()) {
                    // Selecting the already-active weapon a second time cancels it, when
                    // cancelable, and goes back to the default weapon.
                    clearAllTasks();
                    selectDefaultAttack();
                }
            }
            else {
                // A weapon that can't fire yet resets to the default weapon and reports failure.
                selectDefaultAttack();
                bOk = false;
            }
        }
        else {
            bOk = false;
        }
        return bOk;
    }

    public bool RemoteSelectConsumable(int slotNum) {
        return InternalSelectConsumable(slotNum, false);
    }

    public bool selectConsumable(int slotNum) {
        return InternalSelectConsumable(slotNum, true);
    }

    bool IsConsumableTypeActive(Consumable.eType type) {
        foreach (Consumable cn in mCurActiveConsumables) {
            if (cn.mType == type) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// slotNum is 1-based. Succeeds only when the slot holds a type, no consumable of that type is
    /// active and at least one is owned; one unit is spent and a new consumable is started with the
    /// 0-based slot index.
    /// </summary>
    bool InternalSelectConsumable(int slotNum, bool client) {
        bool bOk = false;
        int slotIndex = slotNum - 1;
        Consumable.eType type = mConsumablesInSlots[slotIndex];
        if (type != Consumable.eType.kNone) {
            if (!IsConsumableTypeActive(type) &&
                mOwnedConsumables[type] > 0) {
                mOwnedConsumables[type]--;
                Consumable cn = Consumable.GetNewConsumable(type);

                mCurActiveConsumables.Add(cn);
                cn.Use(transform, slotIndex);
                UIManager.GetInstance().GetHUDWindow().setPlayerUI(GetNetworkGUID());

                bOk = true;
            }
        }
        else {
            bOk = false;
        }

        return bOk;
    }

    private void CloseConsumablesWindow() {
        UIManager.GetInstance().CloseWindow();
    }

    /// <summary>
    /// Sets health to max and refreshes the HUD; LevelUp calls this so every new level starts at
    /// full health.
    /// </summary>
    public void RestoreFullHealth() {
        miCurHealth = GetMaxHealth();
        SyncHealth();
    }

    /// <summary>
    /// Adds up this attribute's bonus over all active buffs; 0 when no buffs are active.
    /// </summary>
    private float GetStatBonusByBuffs(StatAttribute.eAttributeType eType) {
        float stat = 0.0f;
        foreach (Buff buff in mCurActiveBuffs) {
            stat += buff.GetBonusStatValue(eType);
        }
        return stat;
    }

    /// <summary>
    /// Final stat value. Flat stats add base, buff and vanity bonuses, each truncated to int.
    /// Damage and max health also apply the percent bonuses; percent types without their own branch
    /// return 0.
    /// </summary>
    public int GetPlayerStatValueFromType(StatAttribute.eAttributeType eType) {
        if (eType == StatAttribute.eAttributeType.kArmor) {
            return mBaseArmor + (int)GetStatBonusByBuffs(eType) + (int)GetVanityAdditionalAttributeValue(eType);
        }
        else if (eType == StatAttribute.eAttributeType.kDamage) {
            // Damage = (base * (1 + vanity% / 100) + vanity flat + buff flat) * (1 + buff% / 100).
            // Example: base 10, vanity 20%, vanity +2, buff +3, buff 50%: (12 + 2 + 3) * 1.5 =
            // 25.5, truncated to 25.
            int damage = (int)GetStatBonusByBuffs(eType);
            float percentBase = (GetStatBonusByBuffs(StatAttribute.eAttributeType.kDamagePercent) / 100.0f) + 1.0f;

            int vanityDamage = (int)GetVanityAdditionalAttributeValue(eType);
            float vanityDamagePercentBase = (GetVanityAdditionalAttributeValue(StatAttribute.eAttributeType.kDamagePercent) / 100.0f) + 1.0f;

            return (int)((((float)mBaseDamage) * vanityDamagePercentBase + vanityDamage + (float)damage) * percentBase);
        }
        else if (eType == StatAttribute.eAttributeType.kMaxHealth) {
            // Same shape as damage: base 100, vanity 10%, no flat bonuses and a 20% buff give 100
            // * 1.1 * 1.2 = 132.
            int health = (int)GetStatBonusByBuffs(eType);
            float percentBase = (GetStatBonusByBuffs(StatAttribute.eAttributeType.kMaxHealthPercent) / 100.0f) + 1.0f;

            int vanityHealth = (int)GetVanityAdditionalAttributeValue(eType);
            float vanityHealthPercentBase = (GetVanityAdditionalAttributeValue(StatAttribute.eAttributeType.kMaxHealthPercent) / 100.0f) + 1.0f;

            return (int)((((float)mBaseHealth) * vanityHealthPercentBase + vanityHealth + health) * percentBase);
        }
        else if (eType == StatAttribute.eAttributeType.kRegen) {
            return mBaseRegen + (int)GetStatBonusByBuffs(eType) + (int)GetVanityAdditionalAttributeValue(eType);
        }
        else if (eType == StatAttribute.eAttributeType.kCriticalPercent) {
            return mBaseCrit + (int)GetStatBonusByBuffs(eType) + (int)GetVanityAdditionalAttributeValue(eType);
        }
        else if (eType == StatAttribute.eAttributeType.kCoolDownPercent) {
            return mBaseCooldown + (int)GetStatBonusByBuffs(eType) + (int)GetVanityAdditionalAttributeValue(eType);
        }
        else if (eType == StatAttribute.eAttributeType.kSpeed) {
            return mBaseSpeed + (int)GetStatBonusByBuffs(eType) + (int)GetVanityAdditionalAttributeValue(eType);
        }
        else if (eType == StatAttribute.eAttributeType.kLuck) {
            return mBaseLuck + (int)GetStatBonusByBuffs(eType) + (int)GetVanityAdditionalAttributeValue(eType);
        }

        return 0;
    }

    /// <summary>
    /// Returns the bonus of the vanity equipped in the given slot type only, or 0 when that slot is
    /// empty.
    /// </summary>
    public float GetVanityAdditionalAttributeValueByVanityType(VanityInfo.eVanityType vType, StatAttribute.eAttributeType buff)
    {
        if(vType == VanityInfo.eVanityType.kFullHelm && mEquippedHelmetInfo != null)
        {
            return mEquippedHelmetInfo.GetAdditionalAttributeValue(buff);
        }

		if(vType == VanityInfo.eVanityType.kWeapon && mEquippedWeaponInfo != null)
		{
			return mEquippedWeaponInfo.GetAdditionalAttributeValue(buff);
		}

		if(vType == VanityInfo.eVanityType.kOutfit && mEquippedOutfitInfo != null)
		{
			return mEquippedOutfitInfo.GetAdditionalAttributeValue(buff);
		}

		return 0f;
    }

	/// <summary>
	/// Recomputes every field of the aggregate snapshot from GetPlayerStatValueFromType; callers
	/// run this after buffs, vanities or level change.
	/// </summary>
	private void UpdateAggregateStatsData()
	{
		mAggregateStatsData.mfArmor 			= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kArmor);
		mAggregateStatsData.mfDamage 			= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kDamage);
		mAggregateStatsData.mfDamagePercent 	= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kDamagePercent);
		mAggregateStatsData.mfMaxHealth 		= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kMaxHealth);
		mAggregateStatsData.mfMaxHealthPercent 	= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kMaxHealthPercent);
		mAggregateStatsData.mfRegen 			= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kRegen);
		mAggregateStatsData.mfSpeed 			= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kSpeed);
		mAggregateStatsData.mfCriticalPercent 	= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kCriticalPercent);
		mAggregateStatsData.mfCoolDownPercent 	= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kCoolDownPercent);
		mAggregateStatsData.mfLuck 				= GetPlayerStatValueFromType(StatAttribute.eAttributeType.kLuck);
	}

	public StatAttribute.AggregateData GetAggregateStatsData(){
		return mAggregateStatsData;
	}

    /// <summary>
    /// Reads the cached vanity sum rather than walking the equipped vanities.
    /// </summary>
    public float GetVanityAdditionalAttributeValue(StatAttribute.eAttributeType buff)
    {
        return mVanityAdditionalAttributeCache.GetValue(buff);
    }

    public int GetMaxHealth() {
        return GetPlayerStatValueFromType(StatAttribute.eAttributeType.kMaxHealth);
    }

    public int GetDamage() {
        return GetPlayerStatValueFromType(StatAttribute.eAttributeType.kDamage);
    }

    public int GetArmor() {
        return GetPlayerStatValueFromType(StatAttribute.eAttributeType.kArmor);
    }

    public int GetRegen() {
        return GetPlayerStatValueFromType(StatAttribute.eAttributeType.kRegen);
    }

    public int GetBaseHealth()
    {
        return mBaseHealth;
    }

    public int GetBaseDamage() {
        return mBaseDamage;
    }

    public int GetBaseArmor() {
        return mBaseArmor;
    }

    public int GetBaseCrit() {
        return mBaseCrit;
    }
    public int GetBaseRegen() {
        return mBaseRegen;
    }
    public int GetBaseSpeed() {
        return mBaseSpeed;
    }
    public int GetBaseCooldown() {
        return mBaseCooldown;
    }
    public int GetBaseLuck() {
        return mBaseLuck;
    }

    /// <summary>
    /// Removes any current pet, records the choice with the entitlement, and spawns a new pet
    /// unless the save ID is 0.
    /// </summary>
    public void EquipPet(int petSaveID) {
        DestroyPet();

        PlayerEntitlement.GetPlayerEntitlement().EquipPet(petSaveID);

        if (petSaveID != 0) {
			CreatePet(petSaveID);
		}
        
    }
    public Pet GetPet() {
        return mPet;
    }
    public int GetNumCoins() {
        return PlayerEntitlement.GetPlayerEntitlement().GetCoins();
    }
    /// <summary>
    /// Also adds the amount to the gold tally counter; the coin text is not refreshed here.
    /// </summary>
    public void AddCoins(int val) {
        int coins = PlayerEntitlement.GetPlayerEntitlement().GetCoins();
        coins += val;
        PlayerEntitlement.GetPlayerEntitlement().SetCoins(coins);
        PlayerEntitlement.GetPlayerEntitlement().AddTallyCount("tally_counter_gold", val);
    }
    /// <summary>
    /// Subtracts without a floor and pushes the new total to the HUD coin text.
    /// </summary>
    public void RemoveCoins(int val) {
        int coins = PlayerEntitlement.GetPlayerEntitlement().GetCoins();
        coins -= val;
        PlayerEntitlement.GetPlayerEntitlement().SetCoins(coins);

        UIManager.GetInstance().SetCoinText(GetNetworkGUID(), coins);
    }

    /// <summary>
    /// Dispatches a collected pickup by type: health, gold, experience, attack gems, vanity gems,
    /// shard gems, secrets, buffs, or an error log for anything unhandled.
    /// </summary>
    public virtual void pickupCollected(Pickup.eType type, int val) {
        if (type == Pickup.eType.kHealth) {
            // val is a percent of max health: 25 with max 200 heals 50, capped at max.
            miCurHealth += (int)(GetMaxHealth() * (val / 100.0f));
            miCurHealth = Mathf.Min(GetMaxHealth(), miCurHealth);
            SyncHealth();
        }
        else if(type == Pickup.eType.kGoldCoin) {
            float multiplier = 1.0f;
            Buff b = HasBuff (Buff.eType.kGoldBonusBuff);
            if (b != null) {
                multiplier = b.mValue;
            }
            // Luck scales the amount and a gold buff multiplies it: val 5, luck 2, buff 1.5 gives
            // (5 + 10) * 1.5 = 22.
            int valFinal = (int)((val + (val * (mAggregateStatsData.mfLuck * 1.0f))) * multiplier);
            AddCoins(valFinal);
            UIManager.GetInstance().GetHUDWindow().AddPickupTrailToDisplay(this.transform, type, valFinal);
        }
        else if (type == Pickup.eType.kMana) {
            float multiplier = 1.0f;
            Buff b = HasBuff (Buff.eType.kExpBonusBuff);
            if (b != null) {
                multiplier = b.mValue;
            }
            int valFinal = (int)((val + (val * (mAggregateStatsData.mfLuck * 1.0f))) * multiplier);
            AddExperience (valFinal);
            UIManager.GetInstance().GetHUDWindow().AddPickupTrailToDisplay(this.transform, type, valFinal);
        }else if (type >= Pickup.eType.kGem_Attack_Flip_Jar && type <= Pickup.eType.kGem_Attack_Unlimited_Fireworks) {
            pickupCollectedAttacks(type);
        }else if(type >= Pickup.eType.kGem_Vanity_Mohawk_Swan_Float && type <= Pickup.eType.kGem_Vanity_Shroom_1_Outfit) {
            // Whether the vanity is also equipped at once is taken from the debug flag.
            pickupCollectedVanity(type, DebugCheats.equipOnPickup);
        }
        else if (type >= Pickup.eType.kFirstGem && type <= Pickup.eType.kLastGem) {
            float multiplier = 1.0f;
            Buff b = HasBuff (Buff.eType.kShardBonusBuff);
            if (b != null) {
                multiplier = (b as ShardBuff).mShardMultiplier;
            }

            // Repeats the gem award once per whole step below the multiplier: 2 gives two awards
            // and 1.5 also gives two, since i runs 0 and 1.
            for (int i = 0; i < multiplier; i++) {
                pickupCollectedGem (type, val);
                UIManager.GetInstance ().GetHUDWindow ().AddPickupTrailToDisplay (this.transform, type, val);
            }
        }
        else if(type == Pickup.eType.kSecretScroll) {
            UIManager.GetInstance().GetTallyScreenWindow().AddSecret(false);
        }
        else if (type == Pickup.eType.kFireGodRoomKey || type == Pickup.eType.kTablet) {
		}
		else if(type >= Pickup.eType.kBuffFirstType && type <= Pickup.eType.kBuff_selfish_shooter) {
            pickupCollectedBuff(type);
            // Recomputes the aggregate after the buff is applied so its bonus counts at once.
            UpdateAggregateStatsData();
        }else{
            Debug.LogError("Player couldn't find what to do with this pickup: " + type + "\n");
		}
    }

    /// <summary>
    /// Adds experience, capped at the threshold of the entry one below the max level cap, saves it
    /// to the toy tag, then levels up to whatever level that experience reaches.
    /// </summary>
    void AddExperience(int exp)
	{
		// Players already at the level cap gain nothing.
		if(mLevel == GlobalData.maxLevelCap){
			//Don't gain exp past the max level cap for this toy
			return;
		}

		CharacterData.CharacterLevelUpData lud = CharacterData.GetCharacterLevelUpData (ToyType, GlobalData.maxLevelCap - 1);

        mExperience += exp;

        if( lud != null ) {
            mExperience = Mathf.Min(mExperience, lud.experience);
        }

        syncExperienceToToyTag();

        int levelUpAt = CharacterData.GetLevelForExperience (ToyType, mExperience);
        LevelUp (levelUpAt, true, true); //level up sound and saving on disk
    }

    public int GetExperience() {
        return mExperience;
    }

    /// <summary>
    /// Returns the experience threshold of the current level entry, or -1 when there is none.
    /// </summary>
    public int GetExperienceNeededForLevelUp() {
        CharacterData.CharacterLevelUpData lud = CharacterData.GetCharacterLevelUpData(ToyType, mLevel);
        if (lud != null) {
            return lud.experience;
        }
        return -1;
    }

    /// <summary>
    /// Acts only when the level changes and level + 1 does not exceed the toy's max level. It
    /// reloads base stats, plays the effect, heals to full, recomputes the aggregate and refreshes
    /// the UI.
    /// </summary>
    void LevelUp(int level, bool fromPickup, bool saveToToyTag) {
        if (mLevel != level && (level + 1) <= CharacterData.GetMaxLevel(ToyType)) {
            mLevel = level;

            SyncLevel();
            if (mLevelUpFxPrefab != null) {
                mLevelUpFxGO = Utils.spawnOneShotPrefab(mLevelUpFxPrefab, Vector3.zero, 5.0f);
            }

			RestoreFullHealth();
            UpdateAggregateStatsData();

			//update toy cache
            if (mToyTag != null && saveToToyTag) {
                ToyManager.GetInstance().RequestCommitToyDataToTag();
            }

            if (fromPickup) {
               Analytics.GetInstance().SendHitEvent("LevelUp", getToyID().ToString() + ":" + mLevel );
            }

            SyncUI();
        }
    }
    /// <summary>
    /// Rebuilds level from stored experience by starting at level 1, so LevelUp sees a change
    /// whenever the experience reaches a higher level, then respawns the equipped pet.
    /// </summary>
    void ReconstructPlayer() {
        mLevel = 1;
        int levelUpAt = CharacterData.GetLevelForExperience(ToyType, mExperience);
        LevelUp(levelUpAt, false, false);
        SyncLevel();
        UpdateAggregateStatsData();

        //Create pet
        int petSaveID = PlayerEntitlement.GetPlayerEntitlement ().GetEquippedPetSaveID ();
        if (petSaveID > 0) {
            CreatePet (petSaveID);
        }
        
    }

    /// <summary>
    /// Loads the pet from its data entry's asset path, places it 3 units to the player's right and
    /// 5 up, then snaps it to the ground height. It is hidden at once if a cut scene is playing.
    /// </summary>
    void CreatePet(int petSaveID) {
        PetData pd = PetData.GetPetDataBySaveID (petSaveID);
        string assetPath = pd.mAssetPath;

        GameObject go = Resources.Load (assetPath) as GameObject;
        GameObject newPetGO = (GameObject)Instantiate (go);
        mPet = newPetGO.GetComponent<Pet> ();
        mPet.SetPetSaveID(petSaveID, this);
        
        //offset position a bit
        Vector3 vecOffset = transform.localPosition + (transform.right* 3.0f);
        vecOffset.y += 5.0f;
        newPetGO.transform.localPosition = vecOffset;
        Vector3 ppos = GameManager.GetInstance ().GetGroundPosAt (newPetGO.transform.localPosition);
        newPetGO.transform.localPosition = ppos;

        Debug.Log(" player base: " + name + " : " + transform.localPosition + " : " + newPetGO.name + " : " + newPetGO.transform.localPosition + " : groundpos: " + ppos + "\n"); 	

        CreatePetMarker (newPetGO, pd);

        if ( UIManager.GetInstance().GetHUDWindow().IsCutScenePlaying() ) {
            mPet.Hide();
        }

    }
    /// <summary>
    /// The marker sits under the floating pet at -mFloatHeight + 0.25 and starts hidden; its line
    /// fades from opaque white to transparent.
    /// </summary>
    void CreatePetMarker(GameObject petGO, PetData pd) {
        GameObject markerPrefab = (GameObject)Resources.Load("Prefabs/UI/Pet_Marker");
        mPetSelectRing = (GameObject)Instantiate(markerPrefab);
        mPetSelectRing.SetActive(false);
        mPetSelectRing.transform.parent = petGO.transform;
        mPetSelectRing.transform.localPosition = new Vector3(0f, -pd.mFloatHeight + 0.25f, 0f);
        mPetSelectRing.transform.localRotation = Quaternion.identity;
        mPetSelectRing.transform.localScale = Vector3.one;

        Color prevColor = Color.white;
        Color endColor = Color.white;

        prevColor.a = 1.0f;
        endColor.a = 0.0f;

        LineRenderer lr = Utils.findChildRecurse(mPetSelectRing, "circle").GetComponent<LineRenderer>();
        lr.SetColors(prevColor, endColor);

    }

    void DestroyPet() {
        if (mPet != null) {
            Destroy(mPet.gameObject);
            mPet = null;
        }
    }

    /// <summary>
    /// Copies the base stats of the current level's entry into the base fields; the local player's
    /// level text is updated as well.
    /// </summary>
    void SyncLevel() {
        CharacterData.CharacterLevelUpData data = CharacterData.GetCharacterLevelUpData(ToyType, mLevel);
        mBaseHealth = data.baseHealth;
        mBaseArmor = data.baseArmor;
        mBaseDamage = data.baseDamage;
        mBaseCrit = data.baseCrit;
        mBaseRegen = data.baseRegen;
        mBaseSpeed = data.baseSpeed;
        mBaseCooldown = data.baseCooldown;
        mBaseLuck = data.baseLuck;

        if (IsLocalPlayer()) {
            UIManager.GetInstance().SetLevelText(GetNetworkGUID(), mLevel);
        }
    }

	/// <summary>
	/// Picks up a buff: if one of the same type is active it is used again, otherwise a new one
	/// starts and current health rises by the max health gained.
	/// </summary>
	private void pickupCollectedBuff(Pickup.eType type)
    {
		string buffID = Pickup.GetBuffIDByType(type);
		Buff.eType buffType = Buff.GetTypeFromID (buffID);
		if(!string.IsNullOrEmpty(buffID))
        {
            Buff b = HasBuff(buffType);
            if (b == null)
            {
                int oldHealth = GetMaxHealth();
		    	Buff buff = Buff.GetNewBuff(buffType);
                buff.Use(gameObject.transform, GetNetworkGUID(), this);
		    	mCurActiveBuffs.Add(buff);

                // Keeps the missing-health gap: max 100 to 120 with health 80 gives 100.
                miCurHealth += (GetMaxHealth() - oldHealth);
            }
		    else
            {
                b.Use(gameObject.transform, GetNetworkGUID(), this);
            }
		}
	}

    /// <summary>
    /// Grants the attack for good, then puts it in the first free or matching regular slot.
    /// </summary>
    private void pickupCollectedAttacks(Pickup.eType type) {
		string attackID = Pickup.GetAttackIDByType(type);

        if(!string.IsNullOrEmpty(attackID))
        {
            EntitleAttack(attackID);
	        AddToAvailableAttackSlot(attackID);
        }
    }

    /// <summary>
    /// Grants the vanity through entitlement; when equipping, it also toggles it on and writes all
    /// vanity slots to the tag.
    /// </summary>
    private void pickupCollectedVanity(Pickup.eType type, bool equip) {
        string vanityID = Pickup.GetVanityIDByType(type);

        if (!string.IsNullOrEmpty(vanityID)) {
            GameSingletons.GetInstance().GetPlayerEntitlement().EntitleVanity(vanityID);

            if (equip) {
                //auto equip it
                EquipVanity(vanityID);
				ReSyncVanityEquippedToToy();
            }
        }
    }

    private void pickupCollectedGem(Pickup.eType type, int count) {
        if (type >= Pickup.eType.kFirstGem && type <= Pickup.eType.kLastGem) {
            PlayerEntitlement.GetPlayerEntitlement().AddGemShard(type, count);
        }
    }

    public virtual void enableHealthBar(bool bEnable) {
		if (mHealthBar != null) {
			if (bEnable) {
				mHealthBar.enabled = true;
			}
			else {
				mHealthBar.enabled = false;
			}
		}
	}

    /// <summary>
    /// Stops the running task at once and drops any pending one, leaving the player idle.
    /// </summary>
    protected void clearAllTasks() {
        if (mCurTask != null) {
			mCurTask.abortImmediate();
            mCurTask = null;
        }
        mNextTaskInfo.reset();
    }

    /// <summary>
    /// Stops only the attack-enemy task; other running tasks continue.
    /// </summary>
    protected void stopAttackEnemyTask() {
        if(mCurTask == mAttackEnemyTask) {
            mCurTask.abortImmediate();
            mCurTask = null;
        }
    }

	/// <summary>
	/// Starts the pending task unless the hit reaction is still playing. Goto disables auto attack
	/// and records the destination; attack, shoot and super attack enable it. Unless told to use
	/// the default weapon, attacks use the current weapon.
	/// </summary>
	private void switchToNextTaskIfAny() {
        AnimatorStateInfo curAnimInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
		if (curAnimInfo.nameHash == AnimationStates.sHitReact) { //wait till recovered from hitreact
			return;
		}

		if (mNextTaskInfo.meNextTask == eTask.kGotoLocation) {
			mGotoLocationTask.start(mNextTaskInfo.mTargetPos, getMoveSpeed(), true);
			mAutoAttackCenter = mNextTaskInfo.mTargetPos;
			mCurTask = mGotoLocationTask;
			mNextTaskInfo.reset();
			mbCanAutoAttack = false;
		}
		else if (mNextTaskInfo.meNextTask == eTask.kAttackEnemy) {
			Weapon wp = mNextTaskInfo.mbUseDefaultWeapon ? defaultWeapon() : mCurWeapon;
            mAttackEnemyTask.start(mNextTaskInfo.mEnemy, wp, mAggregateStatsData, getMoveSpeed(), false);
			mCurTask = mAttackEnemyTask;
			mNextTaskInfo.reset();
			mbCanAutoAttack = true;
		}
		else if (mNextTaskInfo.meNextTask == eTask.kShootAtLocation) {
			Weapon wp = mNextTaskInfo.mbUseDefaultWeapon ? defaultWeapon() : mCurWeapon;
			mAttackEnemyTask.start(mNextTaskInfo.mTargetPos, wp, mAggregateStatsData, getMoveSpeed());
			mCurTask = mAttackEnemyTask;
			mNextTaskInfo.reset();
			mbCanAutoAttack = true;
		}
		else if (mNextTaskInfo.meNextTask == eTask.kSuperAttack) {
            mSuperAttackTask.start(mCurWeapon);
			mCurTask = mSuperAttackTask;
            mNextTaskInfo.reset();
			mbCanAutoAttack = true;
        }
        else {
			//no task.
		}
	}

    /// <summary>
    /// Same as gotoLocation but without forwarding the request to the server.
    /// </summary>
    public void RemoteTaskGotoLocation(Vector3 targetPos, eMoveSpeed speedType) {
        internalGotoLocation(targetPos, speedType);
    }

    /// <summary>
    /// Moves locally and, when a client-server link exists, sends the move to the server.
    /// </summary>
    public virtual void gotoLocation(Vector3 targetPos, eMoveSpeed speedType) {
        internalGotoLocation(targetPos, speedType);
        ClientServer cs = GameSingletons.GetInstance().GetClientServer();
        if ( cs != null ) {
            cs.ClientTaskGotoLocation(targetPos, speedType);
        }
    }
    /// <summary>
    /// Three cases: already walking retargets, idle starts walking at once, any other task queues
    /// the walk and aborts that task unless a special attack is running, so special attacks finish
    /// first.
    /// </summary>
    public virtual void internalGotoLocation(Vector3 targetPos, eMoveSpeed speedType) {
        if (mCurTask == mGotoLocationTask) {
            // Retargets only when the new point is more than 1 unit from the current target
            // (squared distance over 1), so small repeated clicks don't restart the path.
            if (Utils.distanceSquared(targetPos, mGotoLocationTask.getCurrentTargetPos()) > 1f) {
                mGotoLocationTask.start(targetPos, getMoveSpeed(), false);
                mAutoAttackCenter = targetPos;
                mNextTaskInfo.reset();
            }
        }
        else if (mCurTask == null) {
            mGotoLocationTask.start(targetPos, getMoveSpeed(), true);
            mAutoAttackCenter = targetPos;
            mNextTaskInfo.reset();
            mCurTask = mGotoLocationTask;
            mbCanAutoAttack = false;
        }
        else {
            mNextTaskInfo.SetGotoLocation(targetPos, getMoveSpeed(), true);
            if (!isSpecialAttackInProgress() && mCurTask != null) {
                mCurTask.abort();
            }
        }
	}

    /// <summary>
    /// Does nothing without a current weapon. While already attacking it restarts the task only for
    /// a new enemy; otherwise the attack is queued and the running task aborted.
    /// </summary>
    public virtual void attackEnemy( GameObject enemy, bool bUseDefaultWeapon ) {

        if( mCurWeapon == null ) {
            return;
        }

        if (mCurTask == mAttackEnemyTask) {
            GameObject prevEnemy = mAttackEnemyTask.getEnemy();
            if (prevEnemy != enemy) {
				bool bResetAnimation = true;
				mAttackEnemyTask.start(enemy, bUseDefaultWeapon ? defaultWeapon() : mCurWeapon, mAggregateStatsData, getMoveSpeed(), bResetAnimation);
            }
            mNextTaskInfo.reset();
        }
        else {
            mNextTaskInfo.SetAttackEnemy(enemy, bUseDefaultWeapon);
            if (mCurTask != null) {
                mCurTask.abort();
            }
        }
    }

    /// <summary>
    /// On success the next Update drops the running task at once so the queued shot starts that
    /// frame.
    /// </summary>
    public void RemoteShootAtTarget(Vector3 targetPos) {
        if (internalShootAtTarget(targetPos)) {
            mRemoteTaskRequest = true;
        }
    }
    /// <summary>
    /// Queues a shot at the position using the current weapon and aborts the running task; returns
    /// false without a current weapon.
    /// </summary>
    public bool internalShootAtTarget(Vector3 targetPos) {
        if (mCurWeapon == null) {
            return false;
        }
        mNextTaskInfo.SetShootAtLocation(targetPos, false);
        if (mCurTask != null) {
            mCurTask.abort();
        }
        return true;
    }
    public void shootAtTarget(Vector3 targetPos) {
        if (internalShootAtTarget(targetPos)) {
            ClientServer cs = GameSingletons.GetInstance().GetClientServer();
            if (cs != null) {
                cs.ClientShootAtTarget(targetPos);
            }
        }
	}
    /// <summary>
    /// Queues the super attack, which switchToNextTaskIfAny starts with the current weapon once the
    /// aborted task is gone.
    /// </summary>
    public virtual void doSuperAttack() {
        mNextTaskInfo.SetSuperAttack();
        if (mCurTask != null) {
            mCurTask.abort();
        }
    }

    //Stuff that is saved in profile
    protected List<string> mOwnedAttacks = new List<string>();

    /// <summary>
    /// Grants the attack and writes the highest owned save ID to the toy tag.
    /// </summary>
    public void EntitleAttack(string attackID) {
        EntitleAttackInternal(attackID);
		syncAttacksOwnedToToyTag();
	}

	/// <summary>
	/// Adds the attack only if it belongs to this toy type and is not owned yet, and tracks the
	/// highest save ID granted.
	/// </summary>
	void EntitleAttackInternal(string attackID){
        AttackInfo ai = AttackInfo.GetAttackInfo(attackID);

		if(ai.mToyType == ToyType){
			if (!IsAttackOwned (attackID)) {
				mOwnedAttacks.Add(attackID);

				if(ai.mSaveID > miOwnedAttackMaxSaveId){
					miOwnedAttackMaxSaveId = ai.mSaveID;
				}
			}
		}      
	}

	/// <summary>
	/// Highest save ID among owned attacks, -1 when none; the toy tag stores this single number as
	/// its owned-attacks value.
	/// </summary>
	protected int miOwnedAttackMaxSaveId = -1;

	/// <summary>
	/// True only when this attack's save ID comes right after the highest owned one: max 2 allows
	/// save ID 3 but not 4.
	/// </summary>
	public bool hasPrerequisitesForAttack(AttackInfo ai)
	{
		if(miOwnedAttackMaxSaveId == ai.mSaveID - 1)
		{
			return true;
		}

		return false;
	}

    public bool IsAttackOwned(string attackID) {
        return mOwnedAttacks.Contains(attackID);
    }
    public List<string> GetOwnedAttacks() {
        return mOwnedAttacks;
    }
    public WeaponSlot [] GetWeaponsInSlots() {
        return mWeaponsInSlots;
    }
    /// <summary>
    /// Returns the first slot holding this type, or -1 when none does.
    /// </summary>
    public int GetSlotIDForConsumable(Consumable.eType type) {
        //find the slot
        int slotIndex = 0;
        foreach (Consumable.eType t in mConsumablesInSlots) {
            if (t == type) {
                return slotIndex;
            }
            else {
                slotIndex++;
            }
        }
        return -1;
    }
    public Consumable.eType [] GetConsumablesInSlots() {
        return mConsumablesInSlots;
    }

    /// <summary>
    /// Uses the first empty regular slot or one already holding this attack, skipping the last slot
    /// kept for the vanity attack; false when all regular slots hold other attacks.
    /// </summary>
    public bool AddToAvailableAttackSlot(string attackID) {
        for (int i = 0; i < mWeaponsInSlots.Length - 1; i++) {
            string id = mWeaponsInSlots[i].attackID;
            if (string.IsNullOrEmpty(id) || id == attackID) {
                EditAttackSlot(i, attackID);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Always writes to the last slot, replacing whatever is there.
    /// </summary>
    public void AddToVanityAttackSlot(string attackID) {
        EditAttackSlot(mWeaponsInSlots.Length - 1, attackID);
    }

	/// <summary>
	/// Clears the first slot holding this ID and returns its index, or -1 when no slot matches.
	/// </summary>
	public int RemoveAttack(string attackID){
		for (int i = 0; i < mWeaponsInSlots.Length; i++) {
			string id = mWeaponsInSlots[i].attackID;

			if( id == attackID ) {
				EditAttackSlot(i, null);
				return i;
			}
		}
		return -1;
	}

    /// <summary>
    /// An empty or null ID clears the slot. Otherwise the slot is filled only when the attack
    /// belongs to this toy, and the weapon comes from GetWeapon. The HUD is refreshed either way.
    /// </summary>
    public void EditAttackSlot(int slotID, string attackID) {
        if (string.IsNullOrEmpty(attackID)) {
			mWeaponsInSlots[slotID].attackID = string.Empty;
			mWeaponsInSlots[slotID].weapon = null;
        }
        else {
            AttackInfo ai = AttackInfo.GetAttackInfo(attackID);
            if (ai.mToyType == this.getToyID()) {
				mWeaponsInSlots[slotID].attackID = attackID;
				mWeaponsInSlots[slotID].weapon = GetWeapon(attackID);
            }
        }

        UIManager.GetInstance().GetHUDWindow().setPlayerUI(GetNetworkGUID());
    }

    //Consumables
    protected Dictionary<Consumable.eType, int> mOwnedConsumables = new Dictionary<Consumable.eType, int>();

    /// <summary>
    /// Adds one owned unit of the type, creating the entry at 1 the first time, and returns the new
    /// count.
    /// </summary>
    public int EntitleConsumable(Consumable.eType t) {
        if (!mOwnedConsumables.ContainsKey(t)) {
            mOwnedConsumables.Add(t, 1);
        }
        else {
            mOwnedConsumables[t]++;
        }

        int res = mOwnedConsumables[t];

        return res;
    }

    public int GetConsumableCount(Consumable.eType t) {
        int count = 0;
        if (mOwnedConsumables.ContainsKey(t)) {
            count = mOwnedConsumables[t];
        }
        return count;
    }

    /// <summary>
    /// True when a slot is empty or already holds this type, the same test
    /// AddToAvailableConsumableSlot uses to pick a slot.
    /// </summary>
    public bool HasConsumableSlotAvailable(Consumable.eType t) {
        for (int i = 0; i < mConsumablesInSlots.Length; i++) {
            Consumable.eType slotType = mConsumablesInSlots[i];
            if (slotType == Consumable.eType.kNone || slotType == t) {
                return true;
            }
        }
        return false;
    }

    public bool AddToAvailableConsumableSlot(Consumable.eType t) {
        for (int i = 0; i < mConsumablesInSlots.Length; i++) {
            Consumable.eType slotType = mConsumablesInSlots[i];
            if (slotType == Consumable.eType.kNone || slotType == t) {
                EditConsumableSlot(i, t);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Equipping a type the player doesn't own raises an assertion; kNone is allowed as a way to
    /// clear the slot.
    /// </summary>
    public void EditConsumableSlot(int slotID, Consumable.eType t) {
        bool bCheck = true;
        if (t != Consumable.eType.kNone) {
            Utils.Assert(mOwnedConsumables.ContainsKey(t) == bCheck, "Can't equip consumable cause player doesn't own: " + GetNetworkGUID() + " : " + t + "\n");
        }
        mConsumablesInSlots[slotID] = t;

        UIManager.GetInstance().GetHUDWindow().setPlayerUI(GetNetworkGUID());

    }
    

    /// <summary>
    /// An attack task reports its own special-attack state; the super attack task always counts as
    /// special.
    /// </summary>
    bool isSpecialAttackInProgress() {
        if (mCurTask == null) {
            return false;
        }
        Task_AttackEnemy eTask = mCurTask as Task_AttackEnemy;

        if (eTask != null) {
            if (eTask.isSpecialAttackInProgress()) {
                return true;
            }
        }
        else if (mCurTask == mSuperAttackTask) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only acts while a task is running: a special attack in progress recharges the current
    /// weapon, then every task is cleared and the default weapon selected.
    /// </summary>
    public virtual void stop() {
        if (mCurTask != null) {
            if (this.isSpecialAttackInProgress()) {
                mCurWeapon.recharge();
            }
            clearAllTasks();
            selectDefaultAttack();
        }
    }

    public virtual void stopGotoLocation() {
        if (mCurTask != null && mCurTask == mGotoLocationTask) {
            mCurTask.abort();
        }
    }

    /// <summary>
    /// Warps the nav agent as well as the transform so the agent does not pull the player back to
    /// its old position. The pet follows unless a cut scene is playing.
    /// </summary>
    public virtual void warpToLocation(Vector3 pos, Quaternion rot) {
        mNavMeshAgent.Warp(pos);
        transform.localPosition = pos;
        transform.localRotation = rot;
        GetPlayerController().warpToLocation(pos, rot);

        if (mPet != null && !UIManager.GetInstance().GetHUDWindow().IsCutScenePlaying()) {
            mPet.Show();
            mPet.warpToLocation(pos, rot);
        }
    }

    /// <summary>
    /// Only enemy projectiles, pickable enemy projectiles and god projectiles can hurt the player.
    /// </summary>
    protected virtual bool objectCanHurtPlayer(int otherLayer) {
        if (otherLayer == ObjectLayer.kEnemyProjectile || otherLayer == ObjectLayer.kPickableEnemyProjectile || otherLayer == ObjectLayer.kGodProjectile) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// One-time hit on entering a trigger. It is ignored while damage wait is running, during a
    /// super attack or when dead. Hit boxes with a heal percent heal, all others deal their damage
    /// plus the debug bonus.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if (DebugCheats.ignoreCollisions) {
            return;
        }

        if (miDamageWait == 0) {
            int otherLayer = other.gameObject.layer;
            if (objectCanHurtPlayer(otherLayer)) {
                if (mCurTask != mSuperAttackTask) {
                    if (!isDead()) {
                        HitBox hitBox = other.gameObject.GetComponent<HitBox>();
                        if (hitBox != null) {
							Weapon.eHitType hitType = hitBox.GetDamageType();
                            int healPercent = hitBox.GetHealPercent();

                            if (healPercent > 0) {
                                applyHeal(healPercent, hitType);
                            }
                            else {
                                int damage = hitBox.GetDamage() + DebugCheats.addToEnemyDamage;
                                setDamage(damage, hitBox.GetWeaponType(), hitType);
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Runs while the player stays in a trigger and deals only repeat damage, so hazards without it
    /// hurt only on entry; the same guards apply.
    /// </summary>
    void OnTriggerStay(Collider other) {
        if (DebugCheats.ignoreCollisions) {
            return;
        }

        if (miDamageWait == 0) {
            int otherLayer = other.gameObject.layer;
            if (objectCanHurtPlayer(otherLayer)) {
                if (mCurTask != mSuperAttackTask) {
                    if (!isDead()) {
                        HitBox hitBox = other.gameObject.GetComponent<HitBox>();
                        if (hitBox != null) {
                            int repeatDamage = hitBox.GetRepeatDamage();
                            if (repeatDamage > 0) {
                                int damage = repeatDamage + DebugCheats.addToEnemyDamage;
                                setDamage(damage, hitBox.GetWeaponType(), hitBox.GetDamageType());
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Compares GUIDs, so a player without a GUID counts as local only when the local GUID is also
    /// null.
    /// </summary>
    public bool IsLocalPlayer() {
        return GetNetworkGUID() == PlayerManager.GetInstance().GetLocalNetworkGUID();
    }

    /// <summary>
    /// Only the local player's HUD bar and text are updated: 120 of 200 fills the bar to 0.6 and
    /// shows "120 / 200".
    /// </summary>
    private void SyncHealth() {
        if (IsLocalPlayer()) {
            if (mHealthBar != null) {
                float percent = (float)miCurHealth / (float)GetMaxHealth();
                mHealthBar.fillAmount = percent;
            }

            if( mHealthBarText != null ){
                mHealthBarText.text = string.Format("{0} / {1}", miCurHealth, GetMaxHealth());
            }
        }
    }

    /// <summary>
    /// Plays the hit-type effect and heals a percent of max health, 10 with max 300 giving 30,
    /// capped at max. It also starts the trailing-bar delay.
    /// </summary>
    void applyHeal(int healPercent, Weapon.eHitType hitType) {
        Vector3 v = transform.position;
        Vector3 fwd = transform.forward;
        fwd.y += 3f;
        v += fwd;

		GameObject fxPrefab = Weapon.GetFxForHitType (hitType);
		if (fxPrefab == null) {
			fxPrefab = mHitFx;
		}
		Utils.spawnOneShotPrefab(fxPrefab, v, 2.0f);

        mDamageHealthTimer = kDamageHealthDelay;
        miCurHealth += (int)(GetMaxHealth() * (healPercent / 100.0f));
        miCurHealth = Mathf.Min(miCurHealth, GetMaxHealth());
        SyncHealth();
    }

    /// <summary>
    /// Applies a hit: scales and rounds the damage, subtracts armor, flashes red, updates health
    /// and the trailing bar, maybe plays the hit react, and handles death for tagged toys.
    /// </summary>
    void setDamage(int damage, Weapon.eType weaponType, Weapon.eHitType hitType) {
        // Rounded to nearest and at least 1 after armor: 7 * 1.5 = 10.5, + 0.5 gives 11, armor 3
        // leaves 8. Armor 20 still leaves 1 unless invincibility or god mode set it to 0.
        damage = (int)(((float)damage * GlobalData.enemyDamageMultiplier) + 0.5f);
        damage = (int)Mathf.Max(1, damage - (GetArmor() * 1.0f));
        if (mbNoDamage || DebugCheats.godMode) {
            damage = 0;
        }

        Vector3 v = transform.position;
        Vector3 fwd = transform.forward;
        fwd.y += 3f;
        v += fwd;

		GameObject fxPrefab = Weapon.GetFxForHitType (hitType);
		if (fxPrefab == null) {
			fxPrefab = mHitFx;
		}
		Utils.spawnOneShotPrefab(fxPrefab, v, 2.0f);

        mFlashTimer = 0.075f;
		Utils.setMaterialOnAllRenderers(gameObject, mFlashMaterial, true);

		// The bar keeps the highest pre-hit health, so rapid hits show the combined loss.
		mHealthAtDamage = Mathf.Max(mHealthAtDamage, miCurHealth);
        mDamageHealthTimer = kDamageHealthDelay;
        miCurHealth -= damage;
        miCurHealth = Mathf.Max(0, miCurHealth);
        SyncHealth();
        if (damage >= 1) {
            bool bDoHitReact = true;
            if (weaponType == Weapon.eType.kMidBossFireBreathe) {
                bDoHitReact = false;
            }
            // Fire-breath hits never trigger the hit reaction; others do only above the threshold,
            // and that also stops the current action next frame.
            if (bDoHitReact && damage > miHitReactDamageThreshold) {
                mAnimComponent.SetBool("HitReact", true);
                mStopNextFrame = true;
            }

			if (weaponType == Weapon.eType.kBoulder) {
				SoundBank.playSound(transform.position, 215, 1.0f, false);
				SoundBank.playSound(transform.position, 127, 1.0f, false);
			}
        }

		//update toy cache
        if (isDead() && mToyTag != null) {
            // Marks the toy as dead, records a death tally and analytics, raises the died event
            // and disables the player through PlayerManager.
            ToyManager.GetInstance().registerToyAsDead(mToyTag);

            //analytics
            PlayerEntitlement.GetPlayerEntitlement().AddTallyCount("tally_counter_deaths");
            AnalyticsSendToyDeath();

            EventManager.GetInstance().TriggerEvent(kPlayerDied, null);
            PlayerManager.GetInstance().TogglePlayer(GetNetworkGUID(), false);
        }

    }
    /// <summary>
    /// Sends the death count for the current level and the toy's time in game times 10, truncated:
    /// 12.34 becomes 123.
    /// </summary>
    void AnalyticsSendToyDeath() {
        string curLevel = GameSingletons.GetInstance().GetCurrentLevelID();
        int count = PlayerEntitlement.GetPlayerEntitlement().GetTallyCount(curLevel, "tally_counter_deaths");        
        int timeInGame = (int)(ToyManager.GetInstance().GetToyTimeInGame() * 10f);
        Analytics.GetInstance().SendHitEvent("ToyDeath:" + count, getToyID().ToString() + ":" + timeInGame);    
    }


    void OnCollisionEnter(Collision other) {
    }

    private void setIdle() {
        mAnimComponent.SetFloat("Speed", 0);
        mfIdleBreakTimer = mfIdleBreakDelay;
    }
    private void setWalk() {
        mAnimComponent.SetFloat("Speed", kWalkSpeed);
    }
    void setTired() {
        mAnimComponent.SetBool("Tired", true);
    }

	/// <summary>
	/// Forwards a new target position to the running task, if any.
	/// </summary>
	public void updateTaskLocation(Vector3 pos) {
		if (mCurTask != null) {
			mCurTask.updateTaskLocation(pos);
		}
	}

    public float getCurrentWeaponRange() {
        if (mCurWeapon != null) {
            return mCurWeapon.mAttackInfo.mRange;
        }
        return 0f;
    }
    protected virtual bool canAutoTarget() {
        return true;
    }
    public virtual bool isDoingSpecialAttack() {
        return false;
    }
    public virtual Weapon getSuperAttackWeapon() {
        return mCurWeapon;
    }
    /// <summary>
    /// Picks the first object found within range of the center, not the nearest, and attacks it
    /// through the controller with the default weapon. Without a tag override it checks enemies
    /// before smashable objects.
    /// </summary>
    void autoTarget(Vector3 center, float rangeOverride, string tagOverride) {
        if (!canAutoTarget()) {
            return;
        }
        if (mCurWeapon == null) {
            return;
        }
        // A range override of 0 uses the current weapon's range; the range is squared to match the
        // squared distances.
        float maxDistance = (rangeOverride == 0f) ? (mCurWeapon.mAttackInfo.mRange) : rangeOverride;
        maxDistance *= maxDistance;

        //base tags

        if (tagOverride == null) {
            GameObject[] targets = GameObject.FindGameObjectsWithTag("Enemy");
            Vector3 v = center;
            foreach (GameObject go in targets) {
                Vector3 vp = go.transform.position;
                float distSq = Utils.distanceSquared(v, vp);
                if (distSq <= maxDistance) {
                    GetPlayerController().attackEnemy(transform, go, true);
                    return;
                }
            }
            targets = GameObject.FindGameObjectsWithTag("SmashableObject");
            v = center;
            foreach (GameObject go in targets) {
                Vector3 vp = go.transform.position;
                float distSq = Utils.distanceSquared(v, vp);
                if (distSq <= maxDistance) {
                    GetPlayerController().attackEnemy(transform, go, true);
                    return;
                }
            }
        }
        else {
            GameObject[] targets = GameObject.FindGameObjectsWithTag(tagOverride);
            Vector3 v = center;
            foreach (GameObject go in targets) {
                Vector3 vp = go.transform.position;
                float distSq = Utils.distanceSquared(v, vp);
                // With a tag override, the larger horizontal collider extent is added as extra
                // radius, 1.5 without a collider: range 10 and extent 3 allow squared distances up
                // to 100 + 9 = 109.
                const float kDelta = 1.5f;
                float extraRadiusSq = kDelta; //account for big enemy elephant
                Collider c = go.GetComponent<Collider>();
                if (c != null) {
                    extraRadiusSq = Mathf.Max(c.bounds.extents.x, c.bounds.extents.z);
                }

                if (distSq <= maxDistance + (extraRadiusSq * extraRadiusSq)) {
                    GetPlayerController().attackEnemy(transform, go, true);
                    return;
                }
            }
        }

    }

    protected void setMoveSpeed(float speed) {
        mfMoveSpeed = speed;
    }
    /// <summary>
    /// All movement tasks read speed through this, so the debug multiplier scales every move.
    /// </summary>
    protected float getMoveSpeed() {
        return mfMoveSpeed * DebugCheats.moveSpeedMultiplier;
    }

    /// <summary>
    /// Shows the player's ring and, if a pet exists, the pet's ring together.
    /// </summary>
    public void showSelectRing() {
        if (mSelectRing != null) {
            mSelectRing.SetActive(true);
        }
        if (mPetSelectRing != null) {
            mPetSelectRing.SetActive(true);
        }
    }
    public void hideSelectRing() {
        if (mSelectRing != null) {
            mSelectRing.SetActive(false);
        }
        if (mPetSelectRing != null) {
            mPetSelectRing.SetActive(false);
        }
    }

    public ToyManager.eToy getToyID() {
        return ToyType;
    }

    /// <summary>
    /// Goes through setDamage, so the death path runs as for a real hit, unless invincibility or
    /// god mode set the damage to 0.
    /// </summary>
    public void debugKill() {
        setDamage(100000, Weapon.eType.kNone, Weapon.eHitType.kNormal);
    }

    //=============SAVE LOAD==============//

    public class SaveData {
        /// <summary>
        /// Profile snapshot: level, experience, health, slotted attack IDs, consumable slots and
        /// counts, and three vanity IDs in helmet, weapon, outfit order.
        /// </summary>
        public int coins;
        public int level;
        public int experience;
        public int health;
        public string[] attacksInSlot = new string[PlayerBase.kNumAttackSlots];
        public Consumable.eType[] consumablesInSlot = new Consumable.eType[PlayerBase.kNumConsumableSlots];
        public Dictionary<Consumable.eType, int> consumableCounts = new Dictionary<Consumable.eType, int>();
        public int petSaveID;
        public string[] equippedVanities = new string[3];
    }

    /// <summary>
    /// Copies slot contents and consumable counts into new arrays and a new dictionary.
    /// </summary>
    public SaveData GetSaveData() {
        SaveData data = new SaveData();
        data.level = mLevel;
        data.experience = mExperience;
        data.health = miCurHealth;
        for (int i = 0; i < mWeaponsInSlots.Length; i++) {
            string attackID = mWeaponsInSlots[i].attackID;
            data.attacksInSlot[i] = attackID;
        }

        foreach (Consumable.eType t in mOwnedConsumables.Keys) {
            data.consumableCounts.Add(t, mOwnedConsumables[t]);
        }

        for (int i = 0; i < mConsumablesInSlots.Length; i++) {
            Consumable.eType type = mConsumablesInSlots[i];
            data.consumablesInSlot[i] = type;
        }

        // Assigns the array reference, so the snapshot shares the live vanity array.
        data.equippedVanities = mEquippedVanity;

        return data;
    }

    /// <summary>
    /// Order matters: level and stats first, then attacks, then consumable counts, so the ownership
    /// check in EditConsumableSlot passes when slots are filled.
    /// </summary>
    public void LoadSaveData(SaveData sd) {
        mExperience = sd.experience;
        mLevel = sd.level;
        miCurHealth = sd.health;
        SyncLevel();

        for (int i = 0; i < sd.attacksInSlot.Length; i++) {
            if (!string.IsNullOrEmpty(sd.attacksInSlot[i])) {
                EntitleAttack(sd.attacksInSlot[i]);
            }
        }
        
        // Rebuilds each count by granting one unit at a time.
        foreach (Consumable.eType type in sd.consumableCounts.Keys) {
            int count = sd.consumableCounts[type];
            for (int i = 0; i < count; i++) {
                EntitleConsumable(type);
            }
        }

        for (int i = 0; i < sd.consumablesInSlot.Length; i++) {
            EditConsumableSlot(i, sd.consumablesInSlot[i]);
        }

        for (int i = 0; i < sd.equippedVanities.Length; i++) {
            if (!string.IsNullOrEmpty(sd.equippedVanities[i])) {
                EquipVanityInternal(sd.equippedVanities[i]);
            }
        }
    }

    public void SetPlayerController(PlayerController pc) {
        mPlayerController = pc;
    }
    public PlayerController GetPlayerController() {
        return mPlayerController;
    }


	/// <summary>
	/// Loads this toy's character data and grants its starting attacks without writing to a toy
	/// tag.
	/// </summary>
	public void LoadCharacterData(){
		mCharacterData = CharacterData.GetCharacterData(ToyType);
		
		foreach(string starterAttackID in mCharacterData.mStartingAttacks){
			EntitleAttackInternal(starterAttackID);
		}
	}

    /// <summary>
    /// The player layer and a camera box trigger are set up for the local player; SetAsRemote uses
    /// the remote layer, including the wing mesh of one toy type.
    /// </summary>
    public void SetAsLocal() {
        gameObject.layer = ObjectLayer.kPlayer;        
        CameraBoxSelector.CreateCameraBoxTriggerGO();
    }
    public void SetAsRemote() {
        gameObject.layer = ObjectLayer.kRemotePlayer;
        if( getToyID() == ToyManager.eToy.Jatayu) {
            //change wings to remote player
            GameObject g = Utils.findChildRecurse(gameObject, "wing_mesh");
            g.layer = ObjectLayer.kRemotePlayer;
        }
        CameraBoxSelector.CreateCameraBoxTriggerGO();
    }

    //--------------Vanities Toggle-----------------
    protected string[] mEquippedVanity = new string[3];

    /// <summary>
    /// Slot order is helmet at 0, weapon at 1, outfit at 2; an empty slot holds null or an empty
    /// string.
    /// </summary>
    public string[] GetEquippedVanities() {
        return mEquippedVanity;
    }
    public bool IsVanityEquipped(string vanity) {
        foreach (string equippedVanity in mEquippedVanity) {
            if (!string.IsNullOrEmpty(equippedVanity) && equippedVanity == vanity) {
                return true;
            }
        }
        return false;
    }

    public void EquipVanity(string vanity)
    {
        EquipVanityInternal(vanity);
    }

    /// <summary>
    /// Toggles a vanity: equipping the ID already in its slot removes it, any other ID replaces
    /// what is there. Unknown IDs and other toys' vanities are ignored, and stats and UI are
    /// refreshed after a change.
    /// </summary>
    void EquipVanityInternal(string vanity) {
        VanityInfo vi = VanityInfo.GetVanityInfoByToyAndID(this.getToyID(), vanity);
        if (vi != null && vi.mToyType == this.getToyID()) {
            if (vi.mType == VanityInfo.eVanityType.kFullHelm) {
                if (vanity == mEquippedVanity[0]) {
                    UnequipHelmetVanity();
                    mEquippedHelmetInfo = null;
                }
                else {
                    EquipHelmetVanity(vi);
                    mEquippedHelmetInfo = vi;
                }
            }
            else if (vi.mType == VanityInfo.eVanityType.kWeapon) {
                if (vanity == mEquippedVanity[1]) {
                    UnequipWeaponVanity();
                    mEquippedWeaponInfo = null;
                }
                else {
                    EquipWeaponVanity(vi);
                    mEquippedWeaponInfo = vi;
                }
            }
            else if (vi.mType == VanityInfo.eVanityType.kOutfit) {
                if (vanity == mEquippedVanity[2]) {
                    UnequipOutfitVanity();
                    mEquippedOutfitInfo = null;
                }
                else {
                    EquipOutfitVanity(vi);
                    mEquippedOutfitInfo = vi;
                }
            }

            // The cache is rebuilt before the aggregate because the stat formulas read vanity
            // bonuses from it.
            UpdateVanityAdditionalAttributeCache();
			UpdateAggregateStatsData();

            SyncUI();
        }
    }

    /// <summary>
    /// Clears the cache and re-adds the summed vanity bonus for each of the first ten attribute
    /// types.
    /// </summary>
    public void UpdateVanityAdditionalAttributeCache()
    {
        mVanityAdditionalAttributeCache.Clear();

        for (int i = 0; i < 10; i++) {
            float val = SyncVanityAdditionalAttributes((StatAttribute.eAttributeType)i);
            mVanityAdditionalAttributeCache.Add(((StatAttribute.eAttributeType)i), val);
        }
    }

    /// <summary>
    /// Removes any helmet, records the new ID, attaches asset i to joint i and hides the default
    /// helmet. The asserts require joints to be defined and to match the asset count.
    /// </summary>
    void EquipHelmetVanity(VanityInfo vi) {
        bool bCheck = true;
        UnequipHelmetVanity();

        Utils.Assert(vi.mAttachJoints != null, "Undefined attach joint: " + vi.mName + "\n");
        Utils.Assert(vi.mAttachJoints.Count == vi.mAssetPaths.Count, "Mismatched number of assets and attachjoints: " + vi.mName + "\n");

        Utils.Assert(string.IsNullOrEmpty(mEquippedVanity[0]) == bCheck, "Helmet still equipped");
        mEquippedVanity[0] = vi.mVanityId;
        //attach to attach joint
        List<GameObject> attachJoints = new List<GameObject>();
        foreach (string jointName in vi.mAttachJoints) {
            GameObject attachPointGO = Utils.findChildRecurse(gameObject, jointName);
            Utils.Assert( attachPointGO != null, "Couldn't find joint: " + jointName + "\n" );
            attachJoints.Add(attachPointGO);
        }
        
        int i = 0;
        foreach (string assetPath in vi.mAssetPaths) {
            GameObject prefab = Resources.Load(assetPath) as GameObject;
            GameObject asset = (GameObject)Instantiate(prefab);

            // Each replacement material is cloned and renamed with a helmet tag, then swapped in
            // for the material named by the last path segment: "A/B/Mat" targets "Mat".
            for (int ix = 0; ix < vi.mMaterialReplaceWith.Count; ix++) {
                Material mat = Resources.Load(vi.mMaterialReplaceWith[ix]) as Material;
                Utils.Assert(mat != null, "Material replace with not found: " + vi.mName + "\n");

                mat = (Material)Instantiate(mat);
                mat.name = mat.name.Replace("(Clone)", "(Helmet)(Clone)");

                string [] matParts = vi.mMaterialToReplace[ix].Split('/');
                string noneQualifiedMat = matParts[matParts.Length-1];
                
                Utils.swapMaterial(asset, noneQualifiedMat, mat);
            }
        
            asset.transform.parent = attachJoints[i].transform;
            asset.transform.localPosition = Vector3.zero;
            asset.transform.localRotation = Quaternion.identity;
            asset.transform.localScale = Vector3.one;

            asset.layer = ObjectLayer.kPlayer;

            mCurrentVanityHelmetGOs.Add(asset);

            Utils.spawnOneShotPrefab(mVanityEquipFxPrefab, asset.transform.position, 2.0f);

            i++;
        }
        

        if (mDefaultHelmetGO != null) {
            mDefaultHelmetGO.SetActive(false);
        }

    }
    /// <summary>
    /// Clears the slot, destroys the spawned helmet pieces and shows the default helmet again.
    /// </summary>
    void UnequipHelmetVanity() {
        string s = mEquippedVanity[0];
        if (!string.IsNullOrEmpty(s)) {
            mEquippedVanity[0] = string.Empty;
            VanityInfo vi = VanityInfo.GetVanityInfoByID(s);

            if (mCurrentVanityHelmetGOs != null) {
                // Removing the current item and stepping the index back drains the list from the
                // front.
                for (int i = 0; i < mCurrentVanityHelmetGOs.Count; i++) {
                    GameObject outfit = mCurrentVanityHelmetGOs[i];
                    mCurrentVanityHelmetGOs.Remove(outfit);
                    i--;

                    Destroy(outfit);
                }
            }
            
            if (mDefaultHelmetGO != null) {
                mDefaultHelmetGO.SetActive(true);
            }

        }
    }

	/// <summary>
	/// Same attach and material steps as the helmet, plus per-asset effects, hiding the default
	/// weapon meshes and an optional default weapon override built by createWeapon.
	/// </summary>
	protected virtual void EquipWeaponVanity(VanityInfo vi)
	{
		bool bCheck = true;
        UnequipWeaponVanity();

        Utils.Assert(vi.mAttachJoints != null, "Undefined attach joint: " + vi.mName + "\n");
        Utils.Assert(vi.mAttachJoints.Count == vi.mAssetPaths.Count, "Mismatched number of assets and attachjoints: " + vi.mName + "\n");

        Utils.Assert(string.IsNullOrEmpty(mEquippedVanity[1]) == bCheck, "Weapon still equipped");
        mEquippedVanity[1] = vi.mVanityId;
        //attach to attach joint
        List<GameObject> attachJoints = new List<GameObject>();
        foreach (string jointName in vi.mAttachJoints) {
            GameObject attachPointGO = Utils.findChildRecurse(gameObject, jointName);
            Utils.Assert(attachPointGO != null, "Couldn't find joint: " + jointName + "\n");
            attachJoints.Add(attachPointGO);
        }
        int i = 0;
        foreach (string assetPath in vi.mAssetPaths) {
            GameObject prefab = Resources.Load(assetPath) as GameObject;
            GameObject asset = (GameObject)Instantiate(prefab);
        
            for (int ix = 0; ix < vi.mMaterialReplaceWith.Count; ix++) {
                Material mat = Resources.Load(vi.mMaterialReplaceWith[ix]) as Material;
                Utils.Assert(mat != null, "Material replace with not found: " + vi.mName + "\n");

                mat = (Material)Instantiate(mat);
                mat.name = mat.name.Replace("(Clone)", "(Weapon)(Clone)");

                string[] matParts = vi.mMaterialToReplace[ix].Split('/');
                string noneQualifiedMat = matParts[matParts.Length - 1];

                Utils.swapMaterial(asset, noneQualifiedMat, mat);
            }
        
            asset.transform.parent = attachJoints[i].transform;
            asset.transform.localPosition = Vector3.zero;
            asset.transform.localRotation = Quaternion.identity;
            asset.transform.localScale = Vector3.one;

            asset.layer = ObjectLayer.kPlayer;

            mCurrentVanityWeaponGOs.Add(asset);

            Utils.spawnOneShotPrefab(mVanityEquipFxPrefab, asset.transform.position, 2.0f);

            // Asset i gets effect i only when the effect list has an entry at that index and the
            // effect prefab exists.
            if (i < vi.mEffectInfo.Count) {
                VanityInfo.EffectInfo eff = vi.mEffectInfo[i];
                if (eff != null) {
                    GameObject effectPrefab = EffectManager.getEffectPrefab(eff.mName);
                    if (effectPrefab != null)
                    {
                        Utils.spawnOneShotPrefabWithParent(effectPrefab, asset.transform, eff.mOffset, Vector3.zero, 0f);
                    }
                }
            }

            i++;
        }
        

        foreach (GameObject go in mDefaultWeaponGOs) {
            go.SetActive(false);
        }

        // An override makes the created weapon both current and default and marks the default as
        // overridden, so SetDefaultAttack will not replace it.
        if (vi.mDefaultWeaponOverride != Weapon.eType.kNone)
        {
            Weapon wp = createWeapon(vi.mDefaultWeaponOverride);
            wp.mAggregateStatsData = mAggregateStatsData;
            SetCurrentWeapon(wp);
            mDefaultWeapon = wp;

            mbDefaultWeaponOverridden = true;
        }

		UpdateWeaponAggregateStatsData();
    }

    /// <summary>
    /// Prefers the first vanity weapon mesh, then the first default weapon mesh, and returns null
    /// when neither exists.
    /// </summary>
    protected Transform GetCurrentWeaponObject()
    {
        if (mCurrentVanityWeaponGOs.Count > 0) {
            return mCurrentVanityWeaponGOs[0].transform;
        }
        else if (mDefaultWeaponGOs.Count > 0) {
            return mDefaultWeaponGOs[0].transform;
        }

        return null;
    }

    protected List<GameObject> GetAllCurrentWeaponObjects()
    {
        if (mCurrentVanityWeaponGOs.Count > 0) {
            return mCurrentVanityWeaponGOs;
        }
        else if (mDefaultWeaponGOs.Count > 0) {
            return mDefaultWeaponGOs;
        }
        return null;
    }

    /// <summary>
    /// Destroys the vanity weapon meshes, shows the default ones again, and restores and selects
    /// the original default weapon. Weapons get the aggregate stats even when nothing was equipped.
    /// </summary>
    protected virtual void UnequipWeaponVanity() {
        string s = mEquippedVanity[1];
        if (!string.IsNullOrEmpty(s)) {
            mEquippedVanity[1] = string.Empty;

            VanityInfo vi = VanityInfo.GetVanityInfoByID(s);
            

            if (mCurrentVanityWeaponGOs != null) {
                for (int i = 0; i < mCurrentVanityWeaponGOs.Count; i++) {
                    GameObject outfit = mCurrentVanityWeaponGOs[i];
                    mCurrentVanityWeaponGOs.Remove(outfit);
                    i--;

                    Destroy(outfit);
                }
            }

            foreach (GameObject go in mDefaultWeaponGOs) {
                go.SetActive(true);
            }

            mbDefaultWeaponOverridden = false;
            mDefaultWeapon = mOrigDefaultWeapon;
            SetCurrentWeapon(mDefaultWeapon);
        }

		UpdateWeaponAggregateStatsData();
    }

    /// <summary>
    /// Materials are reset to the saved snapshot first so the swaps below start from the pre-outfit
    /// materials. Default outfit meshes are hidden, and joints named "default" show the default
    /// mesh whose name matches the asset path instead of spawning one.
    /// </summary>
    protected virtual void EquipOutfitVanity(VanityInfo vi) {
        bool bCheck = true;
        UnequipOutfitVanity();

        Utils.Assert(vi.mAttachJoints != null, "Undefined attach joint: " + vi.mName + "\n");
        Utils.Assert(vi.mAttachJoints.Count == vi.mAssetPaths.Count, "Mismatched number of assets and attachjoints: " + vi.mName + "\n");
        Utils.Assert(vi.mAssetPaths != null, "No outfit defined: " + vi.mName + "\n");
        Utils.Assert(string.IsNullOrEmpty(mEquippedVanity[2]) == bCheck, "Outfit still equipped");
        mEquippedVanity[2] = vi.mVanityId;

        Utils.loadMaterialsOffRenderers(gameObject, mOriginalMaterials, true);

        foreach (GameObject go in mDefaultOutfitGOs) {
            go.SetActive(false);
        }
        //attach to attach joint
        List<GameObject> attachJoints = new List<GameObject>();
        for (int i = 0; i < vi.mAttachJoints.Count; i++) {
            string jointName = vi.mAttachJoints[i];

            if (jointName == "default") {
                attachJoints.Add(null);
            }
            else {
                GameObject attachPointGO = Utils.findChildRecurse(gameObject, jointName);
                Utils.Assert(attachPointGO != null, "Couldn't find joint: " + jointName + "\n");
                attachJoints.Add(attachPointGO);
            }
        }

        for (int i = 0; i < attachJoints.Count; i++) {
            string assetPath = vi.mAssetPaths[i];
            // A null joint entry comes from a "default" joint name, so a default mesh is shown
            // instead of a new asset.
            if (attachJoints[i] == null) {
                //default
                foreach (GameObject go in mDefaultOutfitGOs) {
                    if (go.name == assetPath) {
                        go.SetActive(true);
                        break;
                    }
                }
            }
            else {
                GameObject prefab = Resources.Load(assetPath) as GameObject;
                GameObject asset = (GameObject)Instantiate(prefab);
            
                asset.transform.parent = attachJoints[i].transform;
                asset.transform.localPosition = Vector3.zero;
                asset.transform.localRotation = Quaternion.identity;
                asset.transform.localScale = Vector3.one;

                asset.layer = ObjectLayer.kPlayer;

                mCurrentVanityOutfitGOs.Add(asset);

                Utils.spawnOneShotPrefab(mVanityEquipFxPrefab, asset.transform.position, 2.0f);
            }
        }

        // Material swaps here run over the whole character, not only the spawned assets.
        for (int i = 0; i < vi.mMaterialReplaceWith.Count; i++) {
            Material mat = Resources.Load(vi.mMaterialReplaceWith[i]) as Material;
            Utils.Assert(mat != null, "Material replace with not found: " + vi.mName + "\n");

            mat = (Material)Instantiate(mat);

            string[] matParts = vi.mMaterialToReplace[i].Split('/');
            string noneQualifiedMat = matParts[matParts.Length - 1];

            Utils.swapMaterial(gameObject, noneQualifiedMat, mat);
        }

        // The snapshot is retaken with the outfit materials so a hit flash restores them rather
        // than the base ones.
        mOriginalMaterials.Clear();
        Utils.saveMaterialsOffRenderers(gameObject, mOriginalMaterials, true);
    }

    /// <summary>
    /// Restores the saved materials, clears the slot, destroys the spawned outfit pieces and shows
    /// the default meshes. It then reverses each swap by finding the cloned replacement by name
    /// plus "(Clone)" and putting back the material loaded from mMaterialToReplace.
    /// </summary>
    protected virtual void UnequipOutfitVanity() {
        string s = mEquippedVanity[2];
        if (!string.IsNullOrEmpty(s)) {
            Utils.loadMaterialsOffRenderers(gameObject, mOriginalMaterials, true);

            VanityInfo vi = VanityInfo.GetVanityInfoByID(s);
            mEquippedVanity[2] = string.Empty;


            if (mCurrentVanityOutfitGOs != null) {
                for (int i = 0; i < mCurrentVanityOutfitGOs.Count; i++) {
                    GameObject outfit = mCurrentVanityOutfitGOs[i];
                    mCurrentVanityOutfitGOs.Remove(outfit);
                    i--;

                    Destroy(outfit);
                }
            }
            foreach (GameObject go in mDefaultOutfitGOs) {
                go.SetActive(true);
            }
            for (int i = 0; i < vi.mMaterialReplaceWith.Count; i++) {
                Material mat = Resources.Load(vi.mMaterialToReplace[i]) as Material;
                Utils.Assert(mat != null, "Material replace with not found: " + vi.mName + "\n");

                string[] matParts = vi.mMaterialReplaceWith[i].Split('/');
                string noneQualifiedMat = matParts[matParts.Length - 1];

                Utils.swapMaterial(gameObject, noneQualifiedMat + "(Clone)", mat);
            }

            mOriginalMaterials.Clear();
            Utils.saveMaterialsOffRenderers(gameObject, mOriginalMaterials, true);
        }
    }

    /// <summary>
    /// Sums one attribute's bonus over all three equipped vanities; empty slots add nothing.
    /// </summary>
    float SyncVanityAdditionalAttributes(StatAttribute.eAttributeType buff) {
        float value = 0.0f;
        foreach (string vanityID in mEquippedVanity) {
            if (!string.IsNullOrEmpty(vanityID)) {
                VanityInfo vi = VanityInfo.GetVanityInfoByToyAndID(ToyType, vanityID);
                value += vi.GetAdditionalAttributeValue(buff);
            }
        }
        return value;
    }

    /// <summary>
    /// Starts or refreshes the buff the weapon's attack activates, keeping the missing-health gap
    /// when max health changes, then recomputes the aggregate. The aggregate is recomputed even
    /// when the attack has no buff.
    /// </summary>
    public void CreateBuff(Weapon w) {
        Buff.eType buffType = w.mAttackInfo.mActivateBuff;
        if (buffType != Buff.eType.kInvalid) {
            Buff b = HasBuff(buffType);
            if (b == null)
            {
                int oldHealth = GetMaxHealth();
                Buff buff = Buff.GetNewBuff(w.mAttackInfo.mActivateBuff);
                buff.Use(gameObject.transform, GetNetworkGUID(), this);
                mCurActiveBuffs.Add(buff);

                miCurHealth += (GetMaxHealth() - oldHealth);
            }
            else
            {
                b.Use(gameObject.transform, GetNetworkGUID(), this);
            }
        }

        UpdateAggregateStatsData();
    }

    /// <summary>
    /// Copies a buff from another giver, updating an existing buff of the same type or adding a new
    /// one, and keeps the missing-health gap as in CreateBuff.
    /// </summary>
    public void TransferBuff(Transform giverT, Buff originalBuff) {
        Buff b = HasBuff(originalBuff.mType);
        if (b == null) {
            int oldHealth = GetMaxHealth();
            Buff buff = Buff.GetNewBuff(originalBuff.mType);
            buff.Transfer(originalBuff, giverT, transform, GetNetworkGUID(), this);
            mCurActiveBuffs.Add(buff);

            miCurHealth += (GetMaxHealth() - oldHealth);
        }
        else {
            b.Transfer(originalBuff, giverT, transform, GetNetworkGUID(), this);
        }

        UpdateAggregateStatsData();
    }


    /// <summary>
    /// Returns the first active buff of the type, or null; only one buff per type is added.
    /// </summary>
    public Buff HasBuff(Buff.eType buffType) {
        foreach (Buff b in mCurActiveBuffs) {
            if (b.mType == buffType) {
                return b;
            }
        }
        return null;
    }

    /// <summary>
    /// Calls End on every active buff.
    /// </summary>
    public void ClearBuffs() {
        foreach (Buff b in mCurActiveBuffs) {
            b.End();
        }
    }

    //--------SYNCING TO TOY TAG------------//
    protected List<Buff> mCurActiveBuffs = new List<Buff>();
    /// <summary>
    /// Active consumables are updated each frame in Update and removed when finished;
    /// IsConsumableTypeActive stops a second of the same type from starting.
    /// </summary>
    protected List<Consumable> mCurActiveConsumables = new List<Consumable>();


    /// <summary>
    /// Attaches a tag and rebuilds the player from it. A different owner ID marks the toy as alien;
    /// experience, attacks, vanities and health come from the tag. A null tag only clears the
    /// reference.
    /// </summary>
    public void setToyTag(ToyNfcTag tag) {
        mToyTag = tag;
        if (mToyTag != null) {
            //check if the tag has the correct owner name
            if (tag.OwnerId != PlayerEntitlement.GetPlayerEntitlement().GetOwnerId())
            {
                SetIsAlien(true);
            }

            // Set up experience before reconstructing the player.			
            mExperience = mToyTag.XP;
            // Experience is read before this call because ReconstructPlayer derives the level from
            // it.
            ReconstructPlayer();

			//Entitle attacks.
            int attacksOwned = mToyTag.AttacksOwned;
            // The tag stores a single number: every attack of this toy type with a save ID from 1
            // up to it is granted, so 3 grants save IDs 1, 2 and 3.
            if (attacksOwned > 0) {
                List<AttackInfo> attackInfos = AttackInfo.GetAllAttackInfoForToyType((ToyManager.eToy)mToyTag.ToyType);
                if (attackInfos != null) {
                    foreach (AttackInfo ai in attackInfos) {
                        if (ai.mSaveID <= attacksOwned && ai.mSaveID > 0) {
                            EntitleAttackInternal(ai.mID);
                        }
                    }
                }
            }

            // Equip vanity.
            for (int i = 0; i < 3; i++) {
                // A save ID of 0 means an empty slot; other IDs are looked up per toy type and
                // equipped without writing back to the tag.
                int saveID = mToyTag.getVanityItemInSlot(i);
                VanityInfo vi = null;
                if (saveID > 0) {
                    vi = VanityInfo.GetVanityInfoBySaveID(ToyType, saveID);
                }

                if (vi != null) {
                    EquipVanityInternal(vi.mVanityId);
                }
            }



			// Registers max health and regen with the cache, then takes current health from the
			// cache rather than starting at full.
			ToyManager.GetInstance().AddToyCachedHealth(this, mToyTag, GetMaxHealth(), GetRegen());
			miCurHealth = ToyManager.GetInstance().GetToyCachedHealth(mToyTag);
            SyncUI();
        }
    }


    /// <summary>
    /// Writes experience to the tag and to the entitlement's experience cache keyed by the tag's
    /// UUID.
    /// </summary>
    void syncExperienceToToyTag() {
        if (mToyTag != null) {
            mToyTag.XP = mExperience;
            PlayerEntitlement.GetPlayerEntitlement().SetActualExpCache(mToyTag.Id.getUUIDAsUint(), mExperience);
        }
    }

    /// <summary>
    /// Writes only once at least one attack has been granted, since -1 means none.
    /// </summary>
    void syncAttacksOwnedToToyTag() {
        if (mToyTag != null && miOwnedAttackMaxSaveId >= 0) {
            mToyTag.AttacksOwned = miOwnedAttackMaxSaveId;
            ToyManager.GetInstance().RequestCommitToyDataToTag();
        }
    }

    /// <summary>
    /// Stores the vanity's save ID in the tag slot, or 0 when empty, then re-checks the vanity
    /// full-set attack.
    /// </summary>
    void syncVanityEquippedToToyTag(int slotIx, VanityInfo vi) {
        if (mToyTag != null) {
            if (vi != null) {            
                mToyTag.setVanityItemInSlot(slotIx, vi.mSaveID);
            }
            else {
                mToyTag.setVanityItemInSlot(slotIx, 0);
            }

            SyncVanityAttack();
        }
    }

    /// <summary>
    /// Writes all three vanity slots to the tag in helmet, weapon, outfit order.
    /// </summary>
    public void ReSyncVanityEquippedToToy() {
        for (int i = 0; i < 3; i++) {
            VanityInfo vi = null;
            if (mEquippedVanity[i] != null)
            {
                vi = VanityInfo.GetVanityInfoByID(mEquippedVanity[i]);
            }

            syncVanityEquippedToToyTag(i, vi);
        }
    }

	/// <summary>
	/// Subclasses supply weapons for vanity default weapon overrides; this base returns null.
	/// </summary>
	protected virtual Weapon createWeapon(Weapon.eType type){
		return null;
	}

    /// <summary>
    /// A full matching vanity set puts its attack in the reserved last slot; otherwise the
    /// previously added vanity attack is removed. Nothing happens before mAttacks is set.
    /// </summary>
    public void SyncVanityAttack() {
        if(mAttacks == null)
        {
            return;
        }

		string attackID = 
			VanityInfo.GetVanityAttackIfFullSet(mEquippedHelmetInfo, mEquippedWeaponInfo, mEquippedOutfitInfo);

        if (!string.IsNullOrEmpty(attackID))
        {
			AddToVanityAttackSlot( attackID );
			mVanityAttackId = attackID;
        }
        else
        {
            RemoveAttack( mVanityAttackId );
			mVanityAttackId = attackID;
        }
    }

	/// <summary>
	/// Sets the GUID override that GetNetworkGUID prefers over the controller's GUID.
	/// </summary>
	public void SetGUID( string guid ) {
		mGUIDOverride = guid;
	}

    /// <summary>
    /// Shows or hides the player's renderers, and the pet with it.
    /// </summary>
    public virtual void setVisibility( bool bVisibility ) {
        Utils.setVisibility( gameObject, bVisibility );
        if (mPet != null) {
            if (bVisibility) {
                mPet.Show();
            }
            else {
                mPet.Hide();
            }
        }
    }



}
