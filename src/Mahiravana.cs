/*
 * Builds a player character's eight attack weapons in Start. Each weapon comes from an AttackInfo
 * looked up by name and is paired with an attack script, which is initialized with the character's
 * transform, animation component, nav agent and weapon joint. Update falls back to the default
 * attack whenever the current weapon cannot fire. setMirage registers a mirage: while both its
 * Transform and SlotController are set, enemy targeting and slot lookups go to the mirage and
 * canBeAttacked reports false, and either getter clears the mirage once one of the two reads null.
 * createWeapon builds the projectile and item-summon weapon types.
 */
using LogicSystem;
using System;
using UnityEngine;

public class Mahiravana : PlayerBase
{
    // Slots of mAttacks.
    private enum Type { kAttackType_Default, kAttackType_Special1, kAttackType_Special2, kAttackType_Special3, kAttack_Super, kAttackType_Item1, kAttackType_Item2, kAttackType_Item3 }

    /// <summary>
    /// Enemies target this while a mirage is active; it is kept together with
    /// mMirageSlotController, and a null in either one ends the mirage on the next getter call.
    /// </summary>
    private Transform mMirageTransform = null;
    private SlotController mMirageSlotController = null;
    /// <summary>
    /// Every setMirage call recomputes this: it is false only while both mirage references are
    /// non-null.
    /// </summary>
    private bool mbCanBeAttacked = true;

    protected override void Start()
    {
        // The base setup runs first; every weapon below hands inherited members such as
        // mAnimComponent, mNavMeshAgent and mWeaponJoint to its attack script.
        base.Start();

        // There is one entry per Type value, indexed by casting the Type to int, so adding a slot
        // to the enum means growing this array too.
        mAttacks = new Weapon[8];

        setMoveSpeed(mfSpeed);

        CharacterData cd = CharacterData.GetCharacterData(ToyType);

        // default/B
        AttackInfo ai = AttackInfo.GetAttackInfo("mahiravana_default_attack");
        // The default attack passes null for both begin and end callbacks, unlike every other slot
        // built here.
        mAttacks[(int)Type.kAttackType_Default] = new Weapon(ai, Weapon.eType.kMahiravana_DefaultAttack,
            this.mProjectile1Prefab, "DefaultAttack", AnimationStates.sDefaultAttack, null, null);
        // It is registered as the default before selectDefaultAttack runs at the end of Start.
        SetDefaultAttack(mAttacks[(int)Type.kAttackType_Default]);
        mAttacks[(int)Type.kAttackType_Default].mAttackScript = new Mahiravana_BasicAttack();
        // The script gets its weapon only after being stored on it, and each slot repeats this
        // assign-then-initialize pair.
        mAttacks[(int)Type.kAttackType_Default].mAttackScript.initialize(mAttacks[(int)Type.kAttackType_Default], this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        // Fire and impact sounds are given as min/max index pairs; the default attack is the only
        // weapon in this class that sets impact sounds.
        mAttacks[(int)Type.kAttackType_Default].miFireSfxMinIx = 183;
        mAttacks[(int)Type.kAttackType_Default].miFireSfxMaxIx = 185;
        mAttacks[(int)Type.kAttackType_Default].miImpactSfxMinIx = 176;
        mAttacks[(int)Type.kAttackType_Default].miImpactSfxMaxIx = 180;

        // y
        ai = AttackInfo.GetAttackInfo("mahiravana_special_attack_1");
        // Special1 and Special2 both use the controller's beginSpecialAttack2/stopSpecialAttack2
        // pair, Special3 and the item summons use the one-shot pair, and the super uses
        // beginSpecialAttack3/endSpecialAttack3.
        mAttacks[(int)Type.kAttackType_Special1] = new Weapon(ai, Weapon.eType.kMahiravana_SpecialAttack1,
            this.mProjectile2Prefab, "Attack1", AnimationStates.sAttack1,
            new Weapon.BeginAttackCallback(this.GetPlayerController().beginSpecialAttack2),
            new Weapon.EndAttackCallback(this.GetPlayerController().stopSpecialAttack2));
        // Only Special1 gets a charge effect; Special2, Special3 and the super set mChargeFx to
        // null.
        mAttacks[(int)Type.kAttackType_Special1].mChargeFx = this.mChargeAttackFxPrefab;
        mAttacks[(int)Type.kAttackType_Special1].setCancelable();
        // Special1, Special2 and Special3 all require a target position, while the item summons
        // set this to false.
        mAttacks[(int)Type.kAttackType_Special1].mbRequiresTargetPos = true;
        mAttacks[(int)Type.kAttackType_Special1].mAttackScript = new Mahiravana_SpecialAttack1();
        mAttacks[(int)Type.kAttackType_Special1].mAttackScript.initialize(mAttacks[(int)Type.kAttackType_Special1], this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        mAttacks[(int)Type.kAttackType_Special1].miFireSfxMinIx = 175;
        mAttacks[(int)Type.kAttackType_Special1].miFireSfxMaxIx = 175;


        // x
        ai = AttackInfo.GetAttackInfo("mahiravana_special_attack_2");
        mAttacks[(int)Type.kAttackType_Special2] = new Weapon(ai, Weapon.eType.kMahiravana_SpecialAttack2,
            this.mProjectile3Prefab, "Attack2", AnimationStates.sAttack2,
            new Weapon.BeginAttackCallback(this.GetPlayerController().beginSpecialAttack2),
            new Weapon.EndAttackCallback(this.GetPlayerController().stopSpecialAttack2));
        mAttacks[(int)Type.kAttackType_Special2].mChargeFx = null;
        mAttacks[(int)Type.kAttackType_Special2].setCancelable();
        mAttacks[(int)Type.kAttackType_Special2].mbRequiresTargetPos = true;
        mAttacks[(int)Type.kAttackType_Special2].mAttackScript = new Mahiravana_SpecialAttack2();
        mAttacks[(int)Type.kAttackType_Special2].mAttackScript.initialize(mAttacks[(int)Type.kAttackType_Special2], this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        mAttacks[(int)Type.kAttackType_Special2].miFireSfxMinIx = 183;
        mAttacks[(int)Type.kAttackType_Special2].miFireSfxMaxIx = 185;

        // lb
        GameObject prefab = (Resources.Load("Characters/mahiravana/mahiravana_mirage", typeof(GameObject)) as GameObject);
        ai = AttackInfo.GetAttackInfo("mahiravana_special_attack_3");
        // Unlike Special1 and Special2, Special3 is never made cancelable.
        mAttacks[(int)Type.kAttackType_Special3] = new Weapon(ai, Weapon.eType.kMahiravana_SpecialAttack3,
            prefab, "Attack3", AnimationStates.sAttack3,
            new Weapon.BeginAttackCallback(this.GetPlayerController().beginOneShotAttack),
            new Weapon.EndAttackCallback(this.GetPlayerController().endOneShotAttack));
        mAttacks[(int)Type.kAttackType_Special3].mChargeFx = null;
        mAttacks[(int)Type.kAttackType_Special3].mbRequiresTargetPos = true;
        mAttacks[(int)Type.kAttackType_Special3].mAttackScript = new Mahiravana_SpecialAttack3();
        mAttacks[(int)Type.kAttackType_Special3].mAttackScript.initialize(mAttacks[(int)Type.kAttackType_Special3], this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        mAttacks[(int)Type.kAttackType_Special3].miFireSfxMinIx = 26;
        mAttacks[(int)Type.kAttackType_Special3].miFireSfxMaxIx = 26;

        // rb
        ai = AttackInfo.GetAttackInfo("mahiravana_special_attack_4");
        // The super's projectile prefab is loaded here; the super sets no sound indexes.
        prefab = (Resources.Load("Prefabs/Effects/mahiravana_super_projectile", typeof(GameObject)) as GameObject);
        mAttacks[(int)Type.kAttack_Super] = new Weapon(ai, Weapon.eType.kMahiravana_SpecialAttack4,
            prefab, "Attack4", AnimationStates.sAttack4,
            new Weapon.BeginAttackCallback(this.GetPlayerController().beginSpecialAttack3),
            new Weapon.EndAttackCallback(this.GetPlayerController().endSpecialAttack3));
        mAttacks[(int)Type.kAttack_Super].mChargeFx = null;
        mAttacks[(int)Type.kAttack_Super].mAttackScript = new Mahiravana_SuperAttack();
        mAttacks[(int)Type.kAttack_Super].mAttackScript.initialize(mAttacks[(int)Type.kAttack_Super], this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

        // The item slots come from the createWeapon override below, one summon type per slot.
        mAttacks[(int)Type.kAttackType_Item1] = createWeapon(Weapon.eType.kMahiravana_DarknessSet_Summon);
        mAttacks[(int)Type.kAttackType_Item2] = createWeapon(Weapon.eType.kMahiravana_MetalSet_Summon);
        mAttacks[(int)Type.kAttackType_Item3] = createWeapon(Weapon.eType.kMahiravana_BoneSet_Summon);

        // The default is selected only after all eight slots are built.
        selectDefaultAttack();

        mAttackEnemyTask.enableQuickAbort();

        // Aggregate stats are recomputed once every slot exists, and then the attack slots and
        // vanity attack are synced.
        UpdateWeaponAggregateStatsData();

        SyncAttackSlots();
        SyncVanityAttack();
    }

    // Use this for initialization
    protected void Awake()
    {
        base.Awake();

        // Grab all our default gameobjects
        mDefaultWeaponGOs.Add(Utils.findChildRecurse(this.gameObject, "mahi_staff"));
        mDefaultHelmetGO = Utils.findChildRecurse(this.gameObject, "RG_Mahiravana_mesh_helmet");
        mDefaultOutfitGOs.Add(Utils.findChildRecurse(this.gameObject, "RG_Mahiravana_mesh_bracers"));
        mDefaultOutfitGOs.Add(Utils.findChildRecurse(this.gameObject, "RG_Mahiravana_mesh_shoulders"));
    }

    protected override void Update()
    {
        // Switching here, before base.Update, means the base update already sees the default
        // weapon on the frame the current one stops being able to fire.
        if (!mCurWeapon.canFire())
        {
            selectDefaultAttack();
        }
        base.Update();
    }

    protected override bool canAutoTarget()
    {
        // Auto-targeting is always allowed for this character.
        return true;
    }

    public override bool isDoingSpecialAttack()
    {
        // Any weapon other than the default counts, including the super and the item summons.
        if (mCurWeapon == mDefaultWeapon)
            return false;
        else
            return true;
    }

    public override Weapon getSuperAttackWeapon()
    {
        return mAttacks[(int)Type.kAttack_Super];
    }

    public override Transform getTransformForEnemiesToTarget()
    {
        // If either reference reads null (for the Transform, Unity's equality also treats a
        // destroyed object as null), setMirage clears both and restores mbCanBeAttacked to true.
        // Example: the mirage object is destroyed, its Transform compares null, the mirage is
        // cleared and the base target is returned.
        if (mMirageSlotController == null || mMirageTransform == null)
        {
            setMirage(null, null);
        }

        if (mMirageTransform != null)
        {
            return mMirageTransform;
        }

        return base.getTransformForEnemiesToTarget();
    }

    public override SlotController getSlotController()
    {
        // This uses the same clearing rule as getTransformForEnemiesToTarget, so whichever getter
        // is called first ends a broken mirage.
        if (mMirageSlotController == null || mMirageTransform == null)
        {
            setMirage(null, null);
        }

        if (mMirageSlotController != null)
        {
            return mMirageSlotController;
        }

        return base.getSlotController();
    }

    /// <summary>
    /// Passing only one non-null value stores it but leaves the player attackable, and the next
    /// getter call clears it.
    /// </summary>
    public void setMirage(Transform t, SlotController sc)
    {
        mMirageSlotController = sc;
        mMirageTransform = t;
        if (mMirageSlotController != null && mMirageTransform != null)
        {
            mbCanBeAttacked = false;
        }
        else
        {
            mbCanBeAttacked = true;
        }
    }

    public override bool canBeAttacked()
    {
        return mbCanBeAttacked;
    }

    /// <summary>
    /// Returns null for any type not handled below. The three projectile types differ only in their
    /// AttackInfo name: each has no prefab, uses the default animation, is interruptible and uses
    /// the basic attack script. The three summons share the summon animation, one-shot callbacks
    /// and start and fire sounds; all are cancelable and need no target position.
    /// </summary>
    protected override Weapon createWeapon(Weapon.eType type)
    {
        Weapon weapon = null;

        if (type == Weapon.eType.kMahiravana_DarkProjectile)
        {
            AttackInfo ai = AttackInfo.GetAttackInfo("mahiravana_dark_projectile");
            weapon = new Weapon(ai, type,
                null, "DefaultAttack", AnimationStates.sDefaultAttack, null, null);
            weapon.miFireSfxMinIx = 183;
            weapon.miFireSfxMaxIx = 185;
            weapon.mbCanBeInterrupted = true;
            weapon.mAttackScript = new Mahiravana_BasicAttack();
            weapon.mAttackScript.initialize(weapon, this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        else if (type == Weapon.eType.kMahiravana_MetalProjectile)
        {
            AttackInfo ai = AttackInfo.GetAttackInfo("mahiravana_metal_projectile");
            weapon = new Weapon(ai, type,
                null, "DefaultAttack", AnimationStates.sDefaultAttack, null, null);
            weapon.miFireSfxMinIx = 183;
            weapon.miFireSfxMaxIx = 185;
            weapon.mbCanBeInterrupted = true;
            weapon.mAttackScript = new Mahiravana_BasicAttack();
            weapon.mAttackScript.initialize(weapon, this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        else if (type == Weapon.eType.kMahiravana_SkullProjectile)
        {
            AttackInfo ai = AttackInfo.GetAttackInfo("mahiravana_skull_projectile");
            weapon = new Weapon(ai, type,
                null, "DefaultAttack", AnimationStates.sDefaultAttack, null, null);
            weapon.miFireSfxMinIx = 183;
            weapon.miFireSfxMaxIx = 185;
            weapon.mbCanBeInterrupted = true;
            weapon.mAttackScript = new Mahiravana_BasicAttack();
            weapon.mAttackScript.initialize(weapon, this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        else if (type == Weapon.eType.kMahiravana_DarknessSet_Summon)
        {
            AttackInfo ai = AttackInfo.GetAttackInfo("mahiravana_darkness_summon");
            weapon = new Weapon(ai, type,
                null, "SummonAttack", AnimationStates.sSummonAttack,
                new Weapon.BeginAttackCallback(this.GetPlayerController().beginOneShotAttack),
                new Weapon.EndAttackCallback(this.GetPlayerController().endOneShotAttack));
            weapon.miFireSfxMinIx = 98;
            weapon.miFireSfxMaxIx = 101;
            weapon.miAttackStartSfxMinIx = 98;
            weapon.miAttackStartSfxMaxIx = 101;
            weapon.setCancelable();
            weapon.mbRequiresTargetPos = false;
            weapon.mAttackScript = new Mahiravana_DarknessSummonAttack();
            weapon.mAttackScript.initialize(weapon, this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        else if (type == Weapon.eType.kMahiravana_MetalSet_Summon)
        {
            AttackInfo ai = AttackInfo.GetAttackInfo("mahiravana_metal_summon");
            weapon = new Weapon(ai, type,
                null, "SummonAttack", AnimationStates.sSummonAttack,
                new Weapon.BeginAttackCallback(this.GetPlayerController().beginOneShotAttack),
                new Weapon.EndAttackCallback(this.GetPlayerController().endOneShotAttack));
            weapon.miFireSfxMinIx = 98;
            weapon.miFireSfxMaxIx = 101;
            weapon.miAttackStartSfxMinIx = 98;
            weapon.miAttackStartSfxMaxIx = 101;
            weapon.setCancelable();
            weapon.mbRequiresTargetPos = false;
            weapon.mAttackScript = new Mahiravana_MetalSummonAttack();
            weapon.mAttackScript.initialize(weapon, this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        else if (type == Weapon.eType.kMahiravana_BoneSet_Summon)
        {
            AttackInfo ai = AttackInfo.GetAttackInfo("mahiravana_bone_summon");

            GameObject prefab = (Resources.Load("Prefabs/Effects/mahiravana_bone_summon_projectile", typeof(GameObject)) as GameObject);
            weapon = new Weapon(ai, type,
                prefab, "SummonAttack", AnimationStates.sSummonAttack,
                new Weapon.BeginAttackCallback(this.GetPlayerController().beginOneShotAttack),
                new Weapon.EndAttackCallback(this.GetPlayerController().endOneShotAttack));
            weapon.miFireSfxMinIx = 98;
            weapon.miFireSfxMaxIx = 101;
            weapon.miAttackStartSfxMinIx = 98;
            weapon.miAttackStartSfxMaxIx = 101;
            // Only the bone summon overrides the projectile fire time, and it does so on the
            // weapon's AttackInfo after construction.
            weapon.mAttackInfo.mProjectileFireTime = 1.75f;
            weapon.setCancelable();
            weapon.mbRequiresTargetPos = false;
            weapon.mAttackScript = new Mahiravana_BoneSummonAttack();
            weapon.mAttackScript.initialize(weapon, this.transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        return weapon;
    }
}
