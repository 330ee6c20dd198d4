/*
 * Sets up Rama's weapons and appearance. Awake collects the default hair, bow and outfit child
 * objects by name. Start, after base.Start, fills an eight-slot attack table, picks the default
 * attack, hands the spirits prefab to the super attack task, and syncs stats and slots.
 * createWeapon builds the arrow and summon variants by weapon type. Each frame, Update falls back
 * to the default attack when the current weapon cannot fire, before the base update runs.
 */
using UnityEngine;

public class Rama : PlayerBase {

	// Use this for initialization
  protected override void Start () {
    base.Start();

    // Slot layout: 0 is the default arrow, 1 the charged arrow, 2 the freeze charge arrow, 3 the
    // spin attack and 4 the super attack (returned by getSuperAttackWeapon); slots 5 to 7 hold the
    // poison, lightning and fire summons from createWeapon.
    mAttacks = new Weapon[8];

    setMoveSpeed(mfSpeed);

    CharacterData characterData = CharacterData.GetCharacterData(ToyType);
    
    AttackInfo attackInfo = AttackInfo.GetAttackInfo("rama_default_attack");
    // The fire sound index range is 2 to 7 and the impact range 65 to 72; the arrow variants in
    // createWeapon reuse the same fire range.
    mAttacks[0] = new Weapon(attackInfo, Weapon.eType.kArrow, mProjectile1Prefab, "DefaultAttack", AnimationStates.sDefaultAttack);
    mAttacks[0].miFireSfxMinIx = 2;
    mAttacks[0].miFireSfxMaxIx = 7;
    SetDefaultAttack(mAttacks[0]);

    // Each attack script receives its own weapon plus this character's transform, animator, nav
    // mesh agent and weapon joint.
    mAttacks[0].mAttackScript = new Rama_BasicAttack();
    mAttacks[0].mAttackScript.initialize(mAttacks[0], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

    mAttacks[0].miImpactSfxMinIx = 65;
    mAttacks[0].miImpactSfxMaxIx = 72;

    attackInfo = AttackInfo.GetAttackInfo("rama_attack_1");
    // The charged arrow is cancelable, needs a target position, and routes start and end through
    // the controller's special attack 2 callbacks, so GetPlayerController must return a controller
    // by this point.
    mAttacks[1] = new Weapon(attackInfo, Weapon.eType.kChargeArrow, mProjectile2Prefab, "Attack1", AnimationStates.sAttack1,
      new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack2),
      new Weapon.EndAttackCallback(GetPlayerController().stopSpecialAttack2));
    mAttacks[1].mChargeFx = mChargeAttackFxPrefab;
    mAttacks[1].miFireSfxMinIx = 38;
    mAttacks[1].miFireSfxMaxIx = 38;
    mAttacks[1].miAttackStartSfxMinIx = 8;
    mAttacks[1].miAttackStartSfxMaxIx = 8;
    mAttacks[1].setCancelable();
    mAttacks[1].mbRequiresTargetPos = true;
    mAttacks[1].mAttackScript = new Rama_ChargeAttack();
    mAttacks[1].mAttackScript.initialize(mAttacks[1], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

    attackInfo = AttackInfo.GetAttackInfo("rama_attack_2");
    GameObject projectilePrefab = Resources.Load("Characters/rama/charge_projectile_rama_freeze", typeof(GameObject)) as GameObject;
    // The freeze arrow and spin attack load their projectile prefabs from Resources by path, and
    // the freeze arrow also loads its charge effect there. Slot 2 gets no attack script, while
    // slot 3 gets the spin script.
    mAttacks[2] = new Weapon(attackInfo, Weapon.eType.kRamaChargeArrowFreeze, projectilePrefab, "Attack2", AnimationStates.sAttack2,
      new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
      new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));
    mAttacks[2].mChargeFx = Resources.Load("Characters/rama/charge_attack_fx_rama_freeze", typeof(GameObject)) as GameObject;
    mAttacks[2].miFireSfxMinIx = 38;
    mAttacks[2].miFireSfxMaxIx = 38;
    mAttacks[2].miAttackStartSfxMinIx = 8;
    mAttacks[2].miAttackStartSfxMaxIx = 8;

    attackInfo = AttackInfo.GetAttackInfo("rama_attack_3");
    projectilePrefab = Resources.Load("Characters/rama/spin_arrow_projectile", typeof(GameObject)) as GameObject; 
    mAttacks[3] = new Weapon(attackInfo, Weapon.eType.kRamaSpinAttack, projectilePrefab, "Attack3", AnimationStates.sAttack3,
      new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
      new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));
    mAttacks[3].miFireSfxMinIx = 38;
    mAttacks[3].miFireSfxMaxIx = 38;
    mAttacks[3].miAttackStartSfxMinIx = 8;
    mAttacks[3].miAttackStartSfxMaxIx = 8;
    mAttacks[3].mAttackScript = new Rama_SpinAttack();
    mAttacks[3].mAttackScript.initialize(mAttacks[3], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

    attackInfo = AttackInfo.GetAttackInfo("rama_attack_4");
    // The super attack charges with mSuperAttackFxPrefab and uses the special attack 3 callbacks;
    // it gets no attack script here.
    mAttacks[4] = new Weapon(attackInfo, Weapon.eType.kRamaSuperAttack, mProjectile3Prefab, "Attack4", AnimationStates.sAttack4,
      new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack3),
      new Weapon.EndAttackCallback(GetPlayerController().endSpecialAttack3));
    mAttacks[4].mChargeFx = mSuperAttackFxPrefab;

    // Slots 5 to 7 come from createWeapon, so a type it does not handle would leave a null slot.
    mAttacks[5] = createWeapon(Weapon.eType.kRama_PoisonSet_Summon);
    mAttacks[6] = createWeapon(Weapon.eType.kRama_LightningSet_Summon);
    mAttacks[7] = createWeapon(Weapon.eType.kRama_FireSet_Summon);

    selectDefaultAttack();

    mAttackEnemyTask.enableQuickAbort();

    GameObject ramaSpirits = Resources.Load("Characters/rama/rama_super_attack_spirits", typeof(GameObject)) as GameObject;
    mSuperAttackTask.setRamaSpiritObject(ramaSpirits);

    // Stats and slot sync run last, after all eight weapons are built.
    UpdateWeaponAggregateStatsData();
    SyncAttackSlots();
    SyncVanityAttack();

    // Both animator state behaviours receive the visibility and hitbox controllers. GetBehaviour
    // returns null when the animator lacks that behaviour, so each call is guarded.
    RamaAnimStateBehavior_JogLoop behaviorScript = mAnimComponent.GetBehaviour<RamaAnimStateBehavior_JogLoop>();
    if (behaviorScript != null)
      behaviorScript.initialize(GetComponent<VisibilityController>(), GetComponent<HitBoxController>());

    RamaAnimStateBehavior_Idle idleScript = mAnimComponent.GetBehaviour<RamaAnimStateBehavior_Idle>();
    if (idleScript != null)
      idleScript.initialize(GetComponent<VisibilityController>(), GetComponent<HitBoxController>());
  }

  /// <summary>
  /// Declared without override, so it hides the base Awake. base.Awake runs first, then the default
  /// helmet, weapon and outfit objects are found by child name.
  /// </summary>
  protected void Awake()
  {
    base.Awake();

    mDefaultHelmetGO = Utils.findChildRecurse(gameObject, "rama_hair_beads");
    mDefaultWeaponGOs.Add(Utils.findChildRecurse(gameObject, "rama_bow"));
    mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "rama_arm_beads"));
    mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "rama_anklets"));
    mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "rama_wrist_beads"));
    mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "rama_buckle"));
  }

  protected override void Update() {

    // The check runs every frame, before base.Update.
    if (!mCurWeapon.canFire()) {
      
      // only allow switch to default attack if in current weapon, the ammo has been depleted
      selectDefaultAttack();
    }

    base.Update();
  }

  protected override bool canAutoTarget() {
    return true;
  }

  /// <summary>
  /// Any weapon other than the default, summons included, counts as special.
  /// </summary>
  public override bool isDoingSpecialAttack() {
    return (mCurWeapon != mDefaultWeapon);
  }

  public override Weapon getSuperAttackWeapon() {
    return mAttacks[4];
  }

  /// <summary>
  /// Builds the six weapon types handled below, and any other type returns null. The three arrow
  /// variants share the default-attack animation and the fire sound range 2 to 7, are interruptible
  /// and use the basic attack script.
  /// </summary>
  protected override Weapon createWeapon(Weapon.eType type) {
    Weapon result = null;

    if ( type == Weapon.eType.kRama_FireArrow ) {
      AttackInfo attackInfo = AttackInfo.GetAttackInfo("rama_fire_arrow");
      result = new Weapon(attackInfo, type, null, "DefaultAttack", AnimationStates.sDefaultAttack);
      result.miFireSfxMinIx = 2;
      result.miFireSfxMaxIx = 7;
      result.mbCanBeInterrupted = true;
      result.mAttackScript = new Rama_BasicAttack();
      result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
    }
    else if ( type == Weapon.eType.kRama_PoisonArrow ) {
      AttackInfo attackInfo = AttackInfo.GetAttackInfo("rama_poison_arrow");
      result = new Weapon(attackInfo, type, null, "DefaultAttack", AnimationStates.sDefaultAttack);
      result.miFireSfxMinIx = 2;
      result.miFireSfxMaxIx = 7;
      result.mbCanBeInterrupted = true;
      result.mAttackScript = new Rama_BasicAttack();
      result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
    }
    else if ( type == Weapon.eType.kRama_LightningArrow ) {
      AttackInfo attackInfo = AttackInfo.GetAttackInfo("rama_lightning_arrow");
      result = new Weapon(attackInfo, type, null, "DefaultAttack", AnimationStates.sDefaultAttack);
      result.miFireSfxMinIx = 2;
      result.miFireSfxMaxIx = 7;
      result.mbCanBeInterrupted = true;
      result.mAttackScript = new Rama_BasicAttack();
      result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
    }
    else if ( type == Weapon.eType.kRama_PoisonSet_Summon ) {
      // The poison summon is set up like the charged arrow in slot 1: cancelable, target position
      // required, charge script, and special attack 2 callbacks.
      AttackInfo attackInfo = AttackInfo.GetAttackInfo("rama_poison_charge");
      result = new Weapon(attackInfo, type, null, "Attack1", AnimationStates.sAttack1,
        new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack2),
        new Weapon.EndAttackCallback(GetPlayerController().stopSpecialAttack2));

      result.mChargeFx = mChargeAttackFxPrefab;
      result.miFireSfxMinIx = 38;
      result.miFireSfxMaxIx = 38;
      result.miAttackStartSfxMinIx = 8;
      result.miAttackStartSfxMaxIx = 8;
      result.setCancelable();
      result.mbRequiresTargetPos = true;
      result.mAttackScript = new Rama_ChargeAttack();
      result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
    }
    else if ( type == Weapon.eType.kRama_LightningSet_Summon ) {
      // The lightning and fire summons use the summon animation and the one-shot callbacks, and
      // need no target position.
      AttackInfo attackInfo = AttackInfo.GetAttackInfo("rama_lightning_summon");
      result = new Weapon(attackInfo, type, null, "SummonAttack", AnimationStates.sSummonAttack,
        new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
        new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));

      result.miFireSfxMinIx = 38;
      result.miFireSfxMaxIx = 38;
      result.miAttackStartSfxMinIx = 8;
      result.miAttackStartSfxMaxIx = 8;
      result.setCancelable();
      result.mbRequiresTargetPos = false;
      result.mAttackScript = new Rama_LightningSummonAttack();
      result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
    }
    else if ( type == Weapon.eType.kRama_FireSet_Summon ) {
      AttackInfo attackInfo = AttackInfo.GetAttackInfo("rama_fire_summon");
      result = new Weapon(attackInfo, type, null, "SummonAttack", AnimationStates.sSummonAttack,
        new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
        new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));

      // The fire summon uses the index range 98 to 101 for both fire and attack-start sounds,
      // where the other summons use 38 and 8.
      result.miFireSfxMinIx = 98;
      result.miFireSfxMaxIx = 101;
      result.miAttackStartSfxMinIx = 98;
      result.miAttackStartSfxMaxIx = 101;
      result.setCancelable();
      result.mbRequiresTargetPos = false;
      result.mAttackScript = new Rama_FireSummonAttack();
      result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
    }
    
    return result;
  }
}
