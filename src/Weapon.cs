using UnityEngine;
using System;
using System.Collections.Generic;

public class Weapon {
	private static Dictionary<String, Weapon> sWeapon = new Dictionary<String, Weapon>();

	public delegate void BeginAttackCallback( Transform player );
	public delegate void EndAttackCallback( Transform player );

	public const float kArrow1SpeedPerSecond = 100.0f;
	public const float kArrow2SpeedPerSecond = 100.0f;
	public const float kArrow3SpeedPerSecond = 120.0f;
	public const float kArrowChargeDelaySeconds = 2.0f;
	public const float kFreezeArrowChargeDelaySeconds = 0.5f;
	public const float kSuperArrowChargeDelaySeconds = 3.0f;
	public const float kHanumanSuperTornadoDelaySeconds = 5.0f;
	public const float kBoulderSpeedPerSecond = 90.0f;
	public const float kDashSpeedPerSecond = 80.0f;
	public const float kFireballSpeedPerSecond = 18.0f;
	public const float kJatayuGreenOrbSpeedPerSecond = 140.0f;

    public const string kDefaultAttackParam = "DefaultAttack";
    public const string kAttack1Param = "Attack1";
    public const string kAttack2Param = "Attack2";
    public const string kAttack3Param = "Attack3";
    public const string kAttack4Param = "Attack4";
    public const string kAttack5Param = "Attack5";
    public const string kAttack6Param = "Attack6";
    public const string kSummonAttackParam = "SummonAttack";
	public const string kInterruptParam = "Interrupt";

	public AttackInfo	mAttackInfo;			// Attack Info that contains the essential
												// info of the weapon/attack
	public eType		meType;					// What type of attack we will use

	public GameObject			mProjectilePrefab;		// Prefab for the projectile of the attack
	public GameObject			mChargeFx;				// Optional prefab attached to the player during charging
	public GameObject			mPlayerTrailFx;			// Optional prefab attached to the player during and after an attack.
	public GameObject			mPeriodicFx;			// Optional prefab that the player instantiated periodically
	public float				mfPeriodicFxDelay;		// Delay in seconds between periodic effect spawns
	public float				mfProjectileScale = 1f;		// Default scale of the projectile
	private float				mDamageMultiplier	= 1.0f;
	private float				mfCurRechargeDelay;		// Current recharge delay value in seconds
	public string				mControlParam;			// Animation parameter controlling the attack
	public int					miAnimationControlParamId;	// id of the control parameter
	public int					miAnimationTransitionValue; // value to assign to animator state
	public int					miAnimState;				// a unique id associated with the animation controller state this weapon uses
	private bool				mbLoopable;			// Can the attack button be held down to loop attack
	public bool					mbCancelable;		// Foreign data determines if it can be canceled
	public string				mProjectileStaticMeshName;	// Name of the child mesh under the weapon joint used as the projectile's starting transform
	public bool					mbRequiresTargetPos;	// less used
	public bool					mbCanBeInterrupted;	// Can hit reactions interrupt the weapon attack.
	public bool					mbPlaySound2d;

	// Sound
	public int miFireSfxMinIx		= -1;		// Index range for sounds to play upon firing a projectile.
	public int miFireSfxMaxIx		= -1;		// This value is used even if we are not firing a projectile.

	public int miAttackStartSfxMinIx  = -1;		// Index range for sounds to play at the beginning of an attack.
	public int miAttackStartSfxMaxIx  = -1;		// used for continuous sounds (i.e. Asura looping charge sound)

	public int miImpactSfxMinIx     = -1;		// Index range for sounds to play at the end of an attack.
	public int miImpactSfxMaxIx     = -1;

	// Where to spawn projectiles from if we have a deformable one.
	public Transform mOverrideWeaponTransform;

	// Allow us to add component-specific data to this weapon.
	public StatAttribute.AggregateData mAggregateStatsData;

	// Attack Effects
	public AttackScript mAttackScript;
	public GameObject mAuxFx1;				// i.e. Bennu spawning bird effect
	public GameObject mAuxFx2;				// i.e. Bennu spawning bird effect

    private Dictionary<int, CompositeEffect> mEffectMap = new Dictionary<int, CompositeEffect>();

	private BeginAttackCallback	mBeginCallback = null;	// animation callback function to invoke from within this weapon
	private EndAttackCallback		mEndCallback = null;	// animation callback function to invoke from within this weapon

	public Weapon( AttackInfo ai, eType type, GameObject prefab = null, String param = "",
						int animState = 0, 
						BeginAttackCallback beginCallback = null, 
						EndAttackCallback endCallback = null )
	{
		// Registers this weapon under its attack id; a later weapon with the same id replaces the
		// earlier entry.
		String key = ai.mID;
		Weapon.sWeapon[key] = this;
		
		this.mAttackInfo = ai;
		this.meType = type;
		// Writes the type back onto the shared attack info so readers of it see the same type as
		// this weapon.
		this.mAttackInfo.mWeaponType = type;
	
		// Determine if there is already a prefab or we need to load the resource based on the id passed in from attack info
		if ( prefab != null && prefab is GameObject ) {
			this.mProjectilePrefab =  prefab;			
		}
		else if ( ai.mProjectilePrefab != null && ai.mProjectilePrefab.Length > 0 ) {
			this.mProjectilePrefab = (GameObject) Resources.Load( "Prefabs/Items/" + ai.mProjectilePrefab );			
		}
		
		this.mControlParam = param;
		this.miAnimState = animState;
		this.mBeginCallback = beginCallback;
		this.mEndCallback = endCallback;

		// Do it this way to get the list of visual effects even if there is no projectile
		foreach ( KeyValuePair<int, string> effect in ai.mEffectMap ) // doesn't enforce order, so directly index
		{
			GameObject originalEffect = Resources.Load( "Prefabs/Effects/" + effect.Value ) as GameObject;

			if (originalEffect != null) 
			{
				// Each weapon keeps its own effect instance, created once here and then started
				// and stopped rather than spawned per attack.
				GameObject effectObject = GameObject.Instantiate(originalEffect) as GameObject;

				CompositeEffect effectComponent = effectObject.GetComponent<CompositeEffect>();
				if ( effectComponent != null ) {
					mEffectMap[effect.Key] = effectComponent;
					effectComponent.init();
					// Kept inactive until startEffect runs it.
					effectObject.SetActive(false);
				}
				else {
					Debug.LogError( "Effect " + effect.Value + " does not have a CompositeEffect component!" );
					// An instance without a CompositeEffect is destroyed at once so it does not
					// stay in the scene unreferenced.
					GameObject.Destroy(effectObject);
				}
			}
		}
	}

	public static void initialize()
	{
		// These prefabs are not included in the directory and get added to the directory
		// via assets bundle 2.0
		//
		if ( sHitTypeFxMap.Count == 0 ) {
			sHitTypeFxMap[eHitType.kFire] 	= Resources.Load( "Prefabs/Effects/fire_hit_spark" ) as GameObject;
			sHitTypeFxMap[eHitType.kHeal] 	= Resources.Load( "Prefabs/Effects/heal_hit_spark" ) as GameObject;
			sHitTypeFxMap[eHitType.kCrit] 	= Resources.Load( "Prefabs/Effects/crit_hit_spark" ) as GameObject;
		}
	}


	#region hit type fx lookup
	private static Dictionary<eHitType,GameObject> 	sHitTypeFxMap = new Dictionary<eHitType,GameObject>();
	/// <summary>
	/// Returns null for hit types with no loaded effect, including every type before initialize()
	/// runs.
	/// </summary>
	public static GameObject GetFxForHitType( eHitType type )
	{
		GameObject go = null;
		if ( sHitTypeFxMap.TryGetValue( type, out go ) ) {
			return go;
		}
		
		return null;
	}
	#endregion

	#region enumerations
	public enum eHitType {
		kNormal = 0,
		kStun,
		kFreeze,
		kPushBackStun,
		kSleep,
		kFire,
		kSuper,
		kHeal,
		kCrit,
		kMax
	};

	public enum eType {					// List of weapons/attacks that exist on the player
		kNone,							// just a place holder if we haven't defined the weapon
		kArrow,							// Bow and Arrow attack
		kChargeArrow,					// Charged arrow that return when release
		kMelee,							// Melee Attack
		kLoopingMelee,					// Melee attack that is looped while holding the attack button down
		kSpinningAttack,				// Spinner attack on rama
		kBoulder,						// Throws a boulder for long distnace
		kDashAttack,					// Throws a tiny boulder in the direction of the dash
		kFlyerFireball,					// Enemy flyer fireball
		kRamaChargeArrowFreeze,			// Freezing charge arrow

		kRamaSuperAttack,				// Very much delayed light bomb that hits a lot of targets
		kRamaRainDownArrow,				// Call down a lot of arrows at a locatino
		kHanumanGroundSlam,				// big spinning slam, tornado - doesn't have a super
		kHanumanSuperAttack,			// Takes longer to fire off Delayed Cyclone
		kHanumanBonusTornadoAttack,		// A tornado where we will let it roll over the enemies
		kMidBossFireBreathe,			// Revenant Mid Boss Fire breathe attack
		kMidBossOverheadAttack,			// vertical swipe originally one test animation
		kMidBossChargeAttack,			// The original charge attack

		kFireballBoulder,				// Moving fire ball boulder used in boss 4
		kJatayuStaffAttack,
		kJatayuStaffShoot,
		kJatayuSuperAttack,

		kChargeSwipe,

		kAgniEyeBeam,

		kLevelMechanic_FloorHazardJet,
		kLevelMechanic_FloorFire,
		kLevelMechanic_FireProjectile,
		kLevelMechanic_FloatingFireMace,
		kLevelMechanic_SentinelMace,
		kLevelMechanic_FireJetHead,
		kFireDungeonGuard_SwordStab,
		kFireDungeonGuard_SwordSwipe,
		kFireDungeonGuard_BowAttack,

		kFireDungeonGuard_BowAttack_Special,		// Red arrow attack
		kFireDungeonLavaMonster_Big_GroundFire,	// Fire dungeon boss attack AOE
		kFireDungeonLavaMonster_Fire_Claw_Attack,	// Fire dungeon main attack!
		kFireDungeon_Lava_Ball,

		kFireDungeonLavaMonster_Lava_River,
		kFireDungeonLavaMonster_Lava_Spike,

		kRamaSpinAttack,			// Ramas AOE Spin Attack
		kLevelMechanic_FloorHazardSpikes,

		kFlyerDashAttack,		// Asura Flyer dashes

		kMahiravana_DefaultAttack,
		kMahiravana_SpecialAttack1,
		kMahiravana_SpecialAttack2,
		kMahiravana_SpecialAttack3,
		kMahiravana_SpecialAttack4,
		kMahiravana_Underworld_Portal,
		kRama_FireArrow,
		kRama_PoisonArrow,
		kRama_LightningArrow,
		kLavaMonster_Death_Shockwave,

		kRama_FireSet_Summon,
		kRama_LightningSet_Summon,
		kRama_PoisonSet_Summon,

		kMahiravana_SkullProjectile,
		kMahiravana_DarkProjectile,
		kMahiravana_MetalProjectile,
		kMahiravana_BoneSet_Summon,
		kMahiravana_DarknessSet_Summon,
		kMahiravana_MetalSet_Summon,

		kMahiravana_SnakeProjectile,

		kSugriva_Melee,
		kHanuman_Fire_Melee,
		kHanuman_Bear_Melee,
		kHanuman_Wind_Melee,
		kSugriva_TrunkSlam,
		kSugriva_Roar,
		kSugriva_Bulldoze,
		kSugriva_MonkeyArmy,
		kBuffalo_Asura_Overhead_Smash_Shockwave,
		kBuffalo_Asura_Overhead_Smash,

		kSugriva_Earth_Melee,
		kSugriva_Ice_Melee,
		kSugriva_Light_Melee,

		kGod_Attack,
		kPetEagle_DamageAttack,
		kPetEagle_HealAttack,
		kPetEagle_GoldAttack,
		kTree_Sage_Spell,		

		kSage_Asura_SpiritBall,
		kSage_Asura_SelfDestruct_Shockwave,

		// Sita
		kSita_Melee,				// Sita's currently non working sword weapon
		kSita_Bow_Throw,
		kSita_Quick_Strike,
		kSita_Thousand_Arcs,
		kSita_Pinaka_Shockwave,
		kSita_Sun_Summon,
		kSita_Lightning_Summon,
		kSita_Earth_Summon,

		// Hanuman
		kHanuman_Fire_Summon,
		kHanuman_Wind_Summon,
		kHanuman_Bear_Summon,

		// Hanuman AOE Attacks
		kHanuman_Fire_Summon_aoe,

		// Sugriva
		kSugriva_Earth_Summon,
		kSugriva_Ice_Summon,
		kSugriva_Light_Summon,
		kSugriva_Earth_Summon_Showckwave,

		// Sita Pinaka weapons
		kSita_Sun_Summon_Bomb,
		
		// Jatayu
		kJatayu_Spin_Attack,
		kJatayu_Wing_Flap_Attack,

		//Four arms asura
		kFourarmsAsura_Chakra_Attack,
		kFourarmsAsura_Aoe_Chakra_Attack,
		kFourarmsAsura_Staff_Attack,
		kFourarmsAsura_Dagger_Attack,

		//Fire Dungeon
		kFireDungeonBowGuard_ShortRange_FireHazard,
		kFireDungeonBowGuard_ShortRange_Arrow,

		// Jatayu
		kJatayu_Wind_Summon,  
		kJatayu_Fire_Summon,
		kJatayu_Fire_Summon_Eagle,

	};


	#endregion

	/// <summary>
	/// Drops every registered weapon, so weapons must be constructed again for the next level.
	/// </summary>
	public static void StartSwitchLevel()
	{
		Weapon.sWeapon.Clear();
	}

	public static bool weaponExists( String id )
	{
		return Weapon.sWeapon.ContainsKey( id );
	}

	/// <summary>
	/// Asserts when the id is missing; if the assert does not stop execution, the dictionary lookup
	/// that follows throws KeyNotFoundException.
	/// </summary>
	public static Weapon GetWeaponReadOnly( String id )
	{
		if ( !Weapon.sWeapon.ContainsKey( id ) ) {
			Utils.Assert( Weapon.sWeapon.ContainsKey( id ), "Missing weapon from attack id: " + id + "\n" );
		}
		return Weapon.sWeapon[id];
	}
	
	public static Weapon.eType GetTypeFromString( String s )
	{
		// Enum names begin with "k", so "Arrow" resolves to kArrow. Matching ignores case, and an
		// unknown name makes Enum.Parse throw.
		String tmp = "k" + s;
		Weapon.eType type = (Weapon.eType)Enum.Parse( typeof(Weapon.eType), tmp, true );
		return type;
	}
	
	public static Weapon.eHitType GetHitTypeByString( String s )
	{
		// Matching is exact and case sensitive; unknown strings, null, "crit" and "normal" all
		// return kNormal.
		if ( s == "stun" )
			return Weapon.eHitType.kStun;
		else if ( s == "freeze" )
			return Weapon.eHitType.kFreeze;
		else if ( s == "pushbackstun" )
			return Weapon.eHitType.kPushBackStun;
		else if ( s == "sleep" )
			return Weapon.eHitType.kSleep;
		else if ( s == "fire" )
			return Weapon.eHitType.kFire;
		else if ( s == "super" )
			return Weapon.eHitType.kSuper;
		else if ( s == "heal" )
			return Weapon.eHitType.kHeal;
		return Weapon.eHitType.kNormal;
	}
	
	public void destroy()
	{
		// The id stays registered: weapons of one kind share it and its read-only data, and a
		// level switch clears the registry.

		foreach (var pair in mEffectMap) {
			CompositeEffect effect = pair.Value;
			
			// The effect object may already have been destroyed by the scene; Unity's overloaded
			// null check catches that.
			if ( effect != null && effect.gameObject != null ) {
				GameObject.Destroy( effect.gameObject );
			}
		}

		mOverrideWeaponTransform = null;

		mEffectMap.Clear();
	}

	public bool loopable()
	{
		return mbLoopable;
	}
	
	public void recharge()
	{
		float longerCooldown = 0.0f;
		if (mAggregateStatsData != null)
		{
			// Cooldown percent shortens the cooldown. Example: a 10 second timer with 25 percent
			// gives 2.5, so the delay becomes 7.5 seconds.
			longerCooldown = GetChargeTimer() * (mAggregateStatsData.mfCoolDownPercent / 100f);
		}
		// Starts the countdown that Update decrements and canFire checks against zero.
		mfCurRechargeDelay = GetChargeTimer() - longerCooldown;
	}

	/// <summary>
	/// Pet eagle attacks take their cooldown from the equipped pet's level, looked up from its
	/// saved experience; other weapons use the attack info timer.
	/// </summary>
	private float GetChargeTimer()
	{
		// Pet Logic
		bool isPetEagle = meType == eType.kPetEagle_DamageAttack ||
		                  meType == eType.kPetEagle_HealAttack ||
		                  meType == eType.kPetEagle_GoldAttack;
		if (isPetEagle)
		{
			PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
			if (player != null && player.GetPet() != null)
			{
				Pet pet = player.GetPet();
				PetData currentPet = PetData.GetPetData(pet.GetPetData().mID);
				int experience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(currentPet.mSaveID);
				int level = currentPet.GetLevelForExperience(experience);
				return currentPet.GetChargeTimeAtLevel(level);	
			}
		}

		// Without a pet, the attack info timer is used.
		return mAttackInfo.mChargeTimer;
	}
	
	public bool canFire() 
	{
		bool isPetEagle = meType == eType.kPetEagle_DamageAttack ||
		                  meType == eType.kPetEagle_HealAttack ||
		                  meType == eType.kPetEagle_GoldAttack;
		if (isPetEagle)
		{
			// For pet eagle attacks, firing is also blocked while the pet already has its level's
			// maximum number of active projectiles, even if the cooldown has expired.
			int equippedPet = PlayerEntitlement.GetPlayerEntitlement().GetEquippedPetSaveID();
			if (equippedPet > 0)
			{
				PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
				if (player != null)
				{
					Pet pet = player.GetPet();
					
					if (pet != null)
					{
						PetData currentPet = PetData.GetPetDataBySaveID(equippedPet);
						int experience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(equippedPet);
						int level = currentPet.GetLevelForExperience(experience);
						int maxProjectiles = currentPet.GetMaxProjectilesAtLevel(level);	
						if (pet.GetNumActiveProjectiles() >= maxProjectiles)
						{
							return false;
						}
					}
				}	
			}
		}
			
		
		// Cooldown is done once the remaining delay reaches zero; Update clamps it at zero.
		return mfCurRechargeDelay <= 0.0f;
	}

	public float getCurRechargeValueNormalized()
	{
		float longerCooldown = 0.0f;	
		if (mAggregateStatsData != null)
		{
			longerCooldown = GetChargeTimer() * (mAggregateStatsData.mfCoolDownPercent / 100f);
		}
		// Returns remaining cooldown as a fraction of the full cooldown for this weapon, using the
		// same reduction as recharge(). Example: timer 10, cooldown percent 20 gives a divisor of
		// 8; 4 seconds left returns 0.5. A zero timer or a 100 percent reduction makes the divisor
		// zero.
		return mfCurRechargeDelay / (GetChargeTimer() - longerCooldown);
	}
	
	public void setCancelable()
	{
		mbCancelable = true;
	}
	
	public bool isCancelable()
	{
		return mbCancelable;
	}

	public void SetDamageMultiplier(float multiplier)
	{
		mDamageMultiplier = multiplier;
	}

	public int GetDamage()
	{		

		// Pet logic
		int damage = mAttackInfo.mDamage;
		if (meType == eType.kPetEagle_DamageAttack)
		{
			PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
			if (player != null && player.GetPet() != null)
			{
				Pet pet = player.GetPet();
				PetData currentPet = PetData.GetPetData(pet.GetPetData().mID);
				int experience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(currentPet.mSaveID);
				int level = currentPet.GetLevelForExperience(experience);
				// For the damage pet the per-level value replaces the attack info damage entirely.
				damage = currentPet.GetValueAtLevel(level);
			}
		}

		// The multiplier applies after the debug bonus is added, and the result is truncated
		// toward zero. Example: multiplier 1.5, damage 7, bonus 0 gives 10.
		return (int)(mDamageMultiplier * (damage + DebugCheats.addToEnemyDamage));
	}

	public int GetHealPercent()
	{
		// Pet logic
		if (meType == eType.kPetEagle_HealAttack)
		{
			PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
			if (player != null && player.GetPet() != null)
			{
				Pet pet = player.GetPet();
				PetData currentPet = PetData.GetPetData(pet.GetPetData().mID);
				int experience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(currentPet.mSaveID);
				int level = currentPet.GetLevelForExperience(experience);
				// The heal pet uses the same per-level value table as a percentage.
				return currentPet.GetValueAtLevel(level);
			}
		}

		return mAttackInfo.mHealPercent;
	}
	
	public void BeginAttack( Transform player )
	{
		if( mBeginCallback != null )
			mBeginCallback( player );
	}
	
	public void EndAttack( Transform player )
	{
		if( mEndCallback != null )
			mEndCallback( player );
	}
	
	public void fire( Transform source, Transform weaponJoint, Vector3 sourceOffset, 
					Vector3 targetPos, bool bRecharge, Transform target = null, int overrideLayer = 0 )
	{
		// Override transform, when set, replaces the weapon joint as the spawn point; the source
		// offset is added in either case.
		Vector3 firePos = mOverrideWeaponTransform != null ? mOverrideWeaponTransform.position : weaponJoint.position;
		firePos += sourceOffset;

		// Play some sounds when firing the attack.
		if ( mbPlaySound2d )
			SoundBank.playRandomSound2d( firePos, mAttackInfo.mProjectileFireSfxMin, mAttackInfo.mProjectileFireSfxMax, 
				UnityEngine.Random.Range( 0.75f, 1.0f ), -1.0f, false );
		else
			SoundBank.playRandomSound( firePos, mAttackInfo.mProjectileFireSfxMin, mAttackInfo.mProjectileFireSfxMax, 
				UnityEngine.Random.Range( 0.75f, 1.0f ), -1.0f, false );
		
		// fire an arrow projectile
		if( meType == eType.kArrow ||
		   meType == eType.kChargeArrow ||
		   meType == eType.kRamaChargeArrowFreeze ||
		   meType == eType.kRamaSpinAttack ||
           meType == eType.kRama_FireArrow ||
           meType == eType.kRama_PoisonArrow ||
           meType == eType.kRama_LightningArrow ||      
           meType == eType.kRama_PoisonSet_Summon )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}

            // Charged and poison summon arrows fly level with the shooter instead of climbing
            // toward a raised target.
            if ( ( meType == eType.kChargeArrow ) ||
                ( meType == eType.kRama_PoisonSet_Summon ) )
            {
                // Target an arrow strike at the same relative height of the player so it 
                // doesn't go too high into the air in the event the actual target is a 
                // flyer on the ground.
                targetPos.y = firePos.y;
            }
			
			// The final flag is set only for charged, freezing and poison summon arrows.
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), 
						meType == eType.kChargeArrow || 
						meType == eType.kRamaChargeArrowFreeze ||
						meType == eType.kRama_PoisonSet_Summon );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
		}
		else if ( meType == eType.kMahiravana_DefaultAttack ||
		         meType == eType.kMahiravana_SkullProjectile ||
		         meType == eType.kMahiravana_SnakeProjectile )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			// Curved flight with random control directions, so repeated shots take different arcs.
			proj.launchCurvedPath( firePos, targetPos, -8.0f, 8.0f, 
			                      UnityEngine.Random.onUnitSphere,
			                      UnityEngine.Random.onUnitSphere,
			                      mAttackInfo.mProjectileSpeed, 
			                      GetDamage(), false );
			proj.setTarget( target );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kMahiravana_DarkProjectile )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			Vector3 direction = Utils.direction( firePos, targetPos );
			// Aims along the target direction but always travels the full attack range, whatever
			// the target's distance.
			targetPos = firePos + direction * mAttackInfo.mRange;
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), false );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kMahiravana_MetalProjectile ) // 2 bouncing metal projectiles
		{
			Vector3 direction = Utils.direction( firePos, targetPos );
			targetPos = firePos + direction * mAttackInfo.mRange;

			// Two projectiles with their own random curves head to the same range-limited point.
			for ( int i = 0; i < 2; i++ )
			{
				GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
				
				PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
				proj.setOwner( source );
				proj.launchCurvedPath( firePos, targetPos, -8.0f, 8.0f, 
				                      UnityEngine.Random.onUnitSphere,
				                      UnityEngine.Random.onUnitSphere,
				                      mAttackInfo.mProjectileSpeed, 
				                      GetDamage(), false );
				proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

				if ( overrideLayer != 0 ) {
					obj.layer = overrideLayer;
				}
			}
		}
		else if ( meType == eType.kMahiravana_SpecialAttack1 )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), true );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kMahiravana_SpecialAttack2 )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), true );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kMahiravana_SpecialAttack3 )
		{
			// Spawns three units in front of the source and ignores the weapon joint position.
			firePos = source.position + source.forward * 3.0f;
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			Vector3 force = Vector3.zero;
			force.y += 4.0f;
			proj.launchStatic( firePos, mAttackInfo.mProjectileChargeTime, force, true );

			// move to source side midway and then need to track source until the dest time is up and stay in one position
			proj.transform.forward = source.forward;
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}

			// And she's at.
			SoundBank.playSound2d( firePos, 182, 1f, false );

			Mahiravana mahi = source.GetComponent<Mahiravana>();
			if ( mahi != null )
			{
				// The Mahiravana component is given the spawned object as its mirage.
				mahi.setMirage( obj.transform, obj.GetComponent<SlotController>() );
			}
		}
		else if ( meType == eType.kRamaSuperAttack )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			
			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		
			// Fire straight up then high into the air.. Straight up is a little complicated so we are going to do it this way
			// because we cannot play the charge up animation again after its been actived unless we want tto construct a loop around
			// the whole thing so we can play before spawning this subsequent projectile
			targetPos = firePos;
			targetPos.y += 100.0f;
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), false );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			if ( proj.mStartFxPrefab != null ) {
				Vector3 forcePerSecond = new Vector3(kBoulderSpeedPerSecond, 0f, 0f); 
				GameObject startObj = Utils.spawnOneShotPrefab( proj.mStartFxPrefab, firePos, forcePerSecond, 4f );
			}		
		}
		else if ( meType == eType.kMelee )
		{
			if ( mProjectilePrefab != null ) // use a standardized melee prefab for either type
			{
				Vector3 pos = source.forward;
				pos *= 4.0f;
				// Pushes the hitbox four units forward from the weapon joint.
				firePos = firePos + pos;	// bring out of the main player mech into a visible area for hit detection
				GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, (float)0.8 );
				Projectile proj = obj.GetComponent<Projectile>();
				proj.setOwner( source );
				proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

				if ( overrideLayer != 0 ) {
					obj.layer = overrideLayer;
				}
			}
		}

		else if ( meType == eType.kChargeSwipe )
		{
			if ( mProjectilePrefab != null ) // use a standardized melee prefab for either type
			{
				Vector3 pos = source.forward;
				pos *= 4.0f;
				// Offset from the source body rather than the weapon joint.
				firePos = source.position + pos + sourceOffset; // center around player instead of weaponJoint
																// Bennu charge for some reason has it's weaponJoint far away from his body.
				GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, (float)0.8 );
				Projectile proj = obj.GetComponent<Projectile>();
				proj.setOwner( source );
				proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

				if ( overrideLayer != 0 ) {
					obj.layer = overrideLayer;
				}
			}
		}
		else if ( meType == eType.kHanumanGroundSlam || meType == eType.kSugriva_TrunkSlam || meType == eType.kHanuman_Fire_Summon )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, mAttackInfo.mProjectileChargeTime );
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
			proj.spawnShockwaveOnDeath();
			// A very short lifetime makes the shockwave spawned on death appear almost at once.
			proj.setDuration( .1f );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}

			if ( proj.mStartFxPrefab != null ) {			
				GameObject startObj = Utils.spawnOneShotPrefab( proj.mStartFxPrefab, firePos, Vector3.zero, 4f );
			}
		}

		else if ( meType == eType.kSugriva_Roar )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );

			// Flattens the target to the fire height so the projectile travels horizontally.
			targetPos.y = firePos.y;
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), false );

			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			// Ramas gonna stare at the guy.
			Utils.faceTargetPos( obj.transform, targetPos, 100f );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}

		else if ( meType == eType.kHanumanBonusTornadoAttack )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, mAttackInfo.mProjectileChargeTime );
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
			proj.spawnShockwaveOnDeath();
			proj.setDuration( .1f );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}

			if ( proj.mStartFxPrefab != null ) {			
				Vector3 forcePerSecond = new Vector3(kBoulderSpeedPerSecond, 0f, 0f); 
				GameObject startObj = Utils.spawnOneShotPrefab( proj.mStartFxPrefab, firePos, forcePerSecond, 4f );
			}

		}
		else if ( meType == eType.kHanumanSuperAttack )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, mAttackInfo.mProjectileChargeTime );
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
			proj.spawnShockwaveOnDeath();
			proj.setDuration( .1f );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}

			if ( proj.mStartFxPrefab != null ) {			
				Vector3 forcePerSecond = new Vector3(kBoulderSpeedPerSecond, 0f, 0f);
				// The start effect is placed on the ground under the fire position instead of at
				// the joint height.
				Vector3 pos = GameManager.GetInstance().GetGroundPosAt( firePos ); 
				GameObject startObj = Utils.spawnOneShotPrefab( proj.mStartFxPrefab, pos, forcePerSecond, 4f );
			}

		}
		else if ( meType == eType.kJatayuStaffAttack )
		{
			if ( mProjectilePrefab != null ) // use a standardized melee prefab for either type
			{
				GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, Vector3.zero, 2.0f );
				
				// The hitbox is parented to the weapon joint and zeroed locally, so it follows the
				// staff for its two second life.
				obj.transform.parent = weaponJoint;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.identity;
				
				PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
				proj.setOwner( source );
				proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

				if ( overrideLayer != 0 ) {
					obj.layer = overrideLayer;
				}
			}
		}
		else if ( meType == eType.kJatayuStaffShoot )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), true );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kJatayu_Fire_Summon )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), true );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kBoulder ) // this one doesn't use target and can hit multiple enemies
		{
			Quaternion qRot = Quaternion.identity;
			Vector3 vScale = Vector3.one;
			// When a child mesh with this name exists, the projectile takes its transform and the
			// mesh is destroyed, so the visible boulder seems to leave the hand.
			Transform meshTransform = weaponJoint.FindChild( mProjectileStaticMeshName );
			if ( meshTransform != null ) {
				firePos = meshTransform.position;
				qRot = meshTransform.rotation;
				vScale = meshTransform.lossyScale;
				GameObject.DestroyImmediate( meshTransform.gameObject );
			}
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, qRot.eulerAngles, 0.0f );
			obj.transform.localScale = vScale;
			Rigidbody rb = obj.GetComponent<Rigidbody>();
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setDuration( 10.0f );
			proj.setOwner( source );
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );			// 7-25 added data

			if ( rb != null ) {
			
				// just add some forward force to go forward initially before the physics can determine what to do with the rest of it
				Vector3 pos = Utils.direction( firePos, targetPos );
				
				// Gives the throw a small upward tilt before normalising so the boulder leaves the
				// ground.
				pos.y = 0.2f;		// last min hack to make the sure the thing in the air 0.5 felt too.. and 0.1 was not high enuf
				pos.Normalize();
				Vector3 forcePerSecond = pos * mAttackInfo.mProjectileSpeed; 
				rb.AddForce( forcePerSecond, ForceMode.Impulse );
			
				// rotate boulder as well to get some extra stuff going
				rb.AddTorque( source.right * mAttackInfo.mProjectileSpeed * 2 );
			}

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
	
		// This is a separate if chain, so these checks also run after any branch of the chain
		// above; since every branch tests a different type, at most one branch runs.
		if ( meType == eType.kFlyerFireball )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0f );
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setDuration( 3.0f );
			proj.setOwner( source );
			Vector3 direction = Utils.direction( firePos, targetPos );
			proj.setMove( direction, mAttackInfo.mProjectileSpeed );
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );			// 7-25 added data

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kSage_Asura_SpiritBall )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0f );
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setDuration( 3.0f );
			proj.setOwner( source );
			Vector3 direction = Utils.direction( firePos, targetPos );
			proj.setMove( direction, mAttackInfo.mProjectileSpeed );
			proj.setTarget( target );
			proj.setTargetOffset( new Vector3( 0f, 3f, 0f ) );
			// Overrides the three second duration set above with the attack duration.
			proj.setDuration( mAttackInfo.mAttackDuration );
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );			// 7-25 added data

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kMidBossFireBreathe )
		{
			GameObject obj = Utils.spawnOneShotPrefabWithParent( mProjectilePrefab, weaponJoint, sourceOffset, Vector3.zero, 0.0f );
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setDuration( 2.0f );
			proj.setOwner( source );
			proj.SetCausesRepeatDamage();
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );	// 7-25 added data

			Vector3 lookatOffset = new Vector3( 0f, 1.5f, 0f );		// didn't work with luga
			proj.SetLookAt( weaponJoint, targetPos, lookatOffset );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}

		else if ( meType == eType.kLevelMechanic_FireJetHead )
		{
			GameObject obj = Utils.spawnOneShotPrefabWithParent( mProjectilePrefab, weaponJoint, sourceOffset, Vector3.zero, 5.0f );
			// The damaging component is a "HitBox" child found under the weapon joint, not one on
			// the spawned object.
			EnemyProjectile proj = Utils.findChildRecurse( weaponJoint.gameObject, "HitBox" ).GetComponent<EnemyProjectile>();
			proj.setDuration( 2.5f ); 
			proj.setOwner( source );
			proj.SetCausesRepeatDamage();
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );	// 7-25 added data

			// Keeps the jet aimed along the joint's forward direction.
			proj.SetLookAt( weaponJoint, weaponJoint.position + weaponJoint.forward, Vector3.zero );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kFireDungeonGuard_BowAttack )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setOwner( source );
			
			Vector3 direction = Utils.direction( firePos, targetPos );
			// Travel distance is capped at one and a half times the attack range.
			proj.setMove( direction, mAttackInfo.mProjectileSpeed, mAttackInfo.mRange * 1.5f,
				targetPos );
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );			// 7-25 added data

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kFireDungeonBowGuard_ShortRange_Arrow )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setOwner( source );
			
			Vector3 groundPos = GameManager.GetInstance().GetGroundPosAt(targetPos);
			Vector3 direction = Utils.direction( firePos, groundPos );

			// Range limit equals the distance to the ground point below the target.
			float ymax = Vector3.Distance(firePos, groundPos);
			
			proj.setMove( direction, mAttackInfo.mProjectileSpeed, ymax, targetPos );
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );			// 7-25 added data

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kPetEagle_DamageAttack )
		{
			PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
			Pet pet = null;
			if (player != null)
			{
				pet = player.GetPet();
			}
			
			if (pet != null)
			{
				// Array length is the pet's projectile cap at its level, so no more than that many
				// targets are collected and unused slots stay null.
				Transform[] targets = new Transform[pet.GetPetData().GetMaxProjectilesAtLevel(pet.GetLevel())];
				List<GameObject> allEnemies = LogicSystem.QueryManager.findInstanceByTag( "Enemy" );
				if( allEnemies != null )
				{
					int numFound = 0;
					foreach( GameObject enemy in allEnemies )
					{
						if ( enemy != null )
						{
							Vector3 enemyPos = enemy.transform.position;
							
							float dist = Utils.distanceSquared( firePos, enemyPos );
							// Compares squared distances against the squared range, avoiding a
							// square root for each enemy.
							if ( dist <= mAttackInfo.mRange * mAttackInfo.mRange )
							{
								targets[numFound] = enemy.transform;
								numFound++;
								
								// Stops scanning once every slot is filled so numFound never
								// indexes past the array.
								if (numFound >= targets.Length)
								{
									break;
								}
							}
						}
					}
				}
				
				// Fire off at all the targets
				foreach (Transform enemyTarget in targets)
				{
					// Skips empty slots when fewer enemies than the cap were within range.
					if (enemyTarget != null)
					{
						GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
						PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
						
						proj.setOwner( source );
						
						proj.launchCurvedPath( firePos, enemyTarget.position, 0.0f, 0.0f, 
						                      Vector3.zero,
						                      Vector3.zero,
						                      mAttackInfo.mProjectileSpeed, 
						                      GetDamage(), true );
						
						proj.setTarget( enemyTarget );
						proj.setTargetOffset( new Vector3( 0f, 2f, 0f ) );

						proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );				
						
						if ( overrideLayer != 0 ) {
							obj.layer = overrideLayer;
						}
					}
				}
			}
		}
		else if ( meType == eType.kPetEagle_HealAttack )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			PetEagleHealProjectile proj = obj.GetComponent<PetEagleHealProjectile>();
			
			proj.setOwner( source );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
			
			proj.launch( source, mAttackInfo.mProjectileSpeed ); 
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
		}
		else if ( meType == eType.kPetEagle_GoldAttack )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			
			proj.setOwner( source );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
			
			// Snaps the target to the ground below it.
			targetPos = GameManager.GetInstance().GetGroundPosAt( targetPos );
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), true ); 
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
		}
		else if ( meType == eType.kFireDungeonLavaMonster_Big_GroundFire )
		{
			Vector3 pos = GameManager.GetInstance().GetGroundPosAt( firePos ); 
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, pos, Vector3.zero, 0.0f );
			EnemyProjectile proj = obj.GetComponentInChildren<EnemyProjectile>();
			proj.setOwner( source );

			proj.CopyEnemyWeaponData( this, mAggregateStatsData );	// 7-25 added data

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}

		else if ( meType == eType.kFireDungeonLavaMonster_Lava_River )
		{
			Vector3 pos = GameManager.GetInstance().GetGroundPosAt( source.position ); 
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, pos, Vector3.zero, 0.0f );
			EnemyProjectile proj = obj.GetComponentInChildren<EnemyProjectile>();
			proj.setOwner( source );

			proj.CopyEnemyWeaponData( this, mAggregateStatsData );	// 7-25 added data

			Quaternion lookat = Quaternion.LookRotation( targetPos - obj.transform.position, Vector3.up );
			// Zeroing x and z removes pitch and roll so the river lies flat, facing the target
			// horizontally; the remaining quaternion is not renormalised.
			lookat.x = 0;
			lookat.z = 0;
			obj.transform.localRotation = lookat;

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kFireDungeonLavaMonster_Lava_Spike )
		{
			Vector3 pos = GameManager.GetInstance().GetGroundPosAt( firePos ); 
			// Raised slightly above the ground.
			pos.y += 0.4f;
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, pos, Vector3.zero, 0.0f );
			EnemyProjectile proj = obj.GetComponentInChildren<EnemyProjectile>();
			proj.setOwner( source );

			proj.CopyEnemyWeaponData( this, mAggregateStatsData );	// 7-25 added data

			GroundSpike spike = obj.GetComponent<GroundSpike>();
			if ( spike != null ) 
				spike.sprout( source.forward, mAttackInfo.mRange, 5.0f, 0f, source, mAttackInfo.mID, mAggregateStatsData );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kBuffalo_Asura_Overhead_Smash )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 5.0f );
			EnemyProjectile proj = obj.GetComponentInChildren<EnemyProjectile>();
			if ( proj != null ) {
				proj.setOwner( source );
				proj.CopyEnemyWeaponData( this, mAggregateStatsData );	// 7-25 added data
			}

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kTree_Sage_Spell )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0f );
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setDuration( 3.0f ); 
			proj.setOwner( source );
			Vector3 direction = Utils.direction( firePos, targetPos );
			proj.setMove( direction, mAttackInfo.mProjectileSpeed, Vector3.Distance(firePos, targetPos) );
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );			// 7-25 added data

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kSugriva_Earth_Summon )
		{
			Vector3 pos = GameManager.GetInstance().GetGroundPosAt( firePos );
			pos.y += 0.4f;
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, pos, Vector3.zero, 0f );
			PlayerProjectile proj = obj.GetComponentInChildren<PlayerProjectile>();
			proj.setOwner( source );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
			proj.setDuration( mAttackInfo.mAttackDuration );
			proj.spawnShockwaveOnDeath();

			GroundSpike spike = obj.GetComponent<GroundSpike>();
			if ( spike != null )
			{
				// Spike lasts a hundredth of a second longer than the projectile.
				float dur = spike.sprout( source.forward, mAttackInfo.mRange, mAttackInfo.mAttackDuration + 0.01f, 0f, source, mAttackInfo.mID, mAggregateStatsData );
			}

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}

		else if ( meType == eType.kSugriva_Light_Summon )
		{
			// Seven independent projectiles, each with its own random landing point and lifetime.
			for ( int i = 0; i < 7; i++ )
			{
				// each has a randomized dissapear time and a randomized end location.  move over time and fire a fireball which you cannot be hit by
				// move along a guassian path with time

				float dissapearTimer = UnityEngine.Random.value * .5f - .25f + mAttackInfo.mAttackDuration;

				GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, weaponJoint.position + new Vector3 (0, 1.5f, 0),	Vector3.zero, 0f );
				PlayerProjectile proj = obj.GetComponentInChildren<PlayerProjectile>();
				proj.setOwner( source );
				proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
				proj.setDuration( dissapearTimer );
				proj.spawnShockwaveOnDeath();

				Vector3 randomPos = Utils.randomNavigablePointNearPosition(obj.transform.position, 
					new Vector3 ( mAttackInfo.mRange, 0, mAttackInfo.mRange ),
                    GameSingletons.GetInstance().GetWalkableMask() );

				Vector3 start;
				start = new Vector3 ();
				float yaccel = -18.5f;
				// Horizontal velocity covers the offset to the random point in exactly
				// dissapearTimer seconds, so the projectile lands as its duration ends.
				start.x = ( randomPos.x - obj.transform.position.x) / dissapearTimer ;
				start.z = ( randomPos.z - obj.transform.position.z) / dissapearTimer;
				// Vertical launch speed chosen so a body under constant acceleration yaccel
				// reaches randomPos.y at t = dissapearTimer: from y = v*t + 0.5*a*t^2, v = (dy -
				// 0.5*a*t^2) / t. Example: t = 1, a = -18.5, dy = 0 gives v = 9.25.
				start.y = (-.5f * yaccel * dissapearTimer * dissapearTimer + randomPos.y - obj.transform.position.y) / dissapearTimer; ;

				Bounce bounce = obj.GetComponent<Bounce> ();
				// Floor height is relative to the spawn position, matching the relative dy used
				// for the launch velocity.
				bounce.floorHeight = randomPos.y - obj.transform.position.y;
				// Bounce takes gravity as a positive magnitude scaled by 0.025, so 18.5 becomes
				// 0.4625; this scale and yaccel must be changed together or the landing point
				// drifts.
				bounce.gravity = -yaccel * 0.025f;
				bounce.startVelocity = start;

				if ( overrideLayer != 0 ) {
					obj.layer = overrideLayer;
				}
			}
		}

		else if ( meType == eType.kSugriva_Ice_Summon )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			targetPos.y = firePos.y;
			proj.launch( firePos, targetPos, mAttackInfo.mProjectileSpeed, GetDamage(), false );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );

			// Ramas gonna stare at the guy.
			Utils.faceTargetPos( obj.transform, targetPos, 100f );

			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kMahiravana_BoneSet_Summon )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0.0f );
			obj.transform.SetParent( source, true );
			PlayerProjectile proj = obj.GetComponent<PlayerProjectile>();
			proj.setOwner( source );
			proj.launch( Vector3.zero, Vector3.zero, 0f, GetDamage(), false );
			proj.CopyWeaponData( mAttackInfo.mID, mAggregateStatsData );
			// Damage is reset to the base attack damage after launch, so the multiplier and pet
			// scaling from GetDamage are not kept.
			proj.setDamage( mAttackInfo.mDamage );
			proj.setDuration( mAttackInfo.mAttackDuration );
			// Parented with world position kept, then zeroed locally, which places it on the
			// source.
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localEulerAngles = Vector3.zero;
		}

		else if ( meType == eType.kFourarmsAsura_Chakra_Attack )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0f );
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setDuration( 3.0f );
			proj.setOwner( source );
			Vector3 direction = Utils.direction( firePos, targetPos );
			proj.setMove( direction, mAttackInfo.mProjectileSpeed );
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );			// 7-25 added data
			proj.setTarget( target );
			proj.setTargetOffset( new Vector3( 0f, 3f, 0f ) );
			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}
		else if ( meType == eType.kFourarmsAsura_Aoe_Chakra_Attack )
		{
			GameObject obj = Utils.spawnOneShotPrefab( mProjectilePrefab, firePos, Vector3.zero, 0f );
			EnemyProjectile proj = obj.GetComponent<EnemyProjectile>();
			proj.setDuration( 3.0f );
			proj.setOwner( source );
			Vector3 direction = Utils.direction( firePos, targetPos );
			proj.setMove( direction, mAttackInfo.mProjectileSpeed );
			proj.CopyEnemyWeaponData( this, mAggregateStatsData );			// 7-25 added data
			proj.mfShockwaveDuration = mAttackInfo.mAttackDuration;
			// target is dereferenced here with no null check; the shot goes straight toward the
			// ground under it.
			proj.fireStraight( firePos,  GameManager.GetInstance().GetGroundPosAt(target.position), false );
			if ( overrideLayer != 0 ) {
				obj.layer = overrideLayer;
			}
		}

		// play a sound after firing
		if ( miFireSfxMinIx >= 0 && miFireSfxMaxIx >= 0 ) 
		{
			if ( mbPlaySound2d )
				SoundBank.playRandomSound2d( firePos, miFireSfxMinIx, miFireSfxMaxIx, 1.0f, false );
			else
				SoundBank.playRandomSound( firePos, miFireSfxMinIx, miFireSfxMaxIx, 1.0f, false );
		}

		// Cooldown starts only if the caller asks for it, after the projectiles are spawned.
		if ( bRecharge ) {
			recharge();
		}
	}
	
	public void Update( string guid, int slotID )
	{
		Update( guid, slotID, 1.0f );
	}
	
	public void Update( string guid, int slotID, float timeScale )
	{
		// Null is treated as empty so the GUID comparison below still works.
		if( guid == null )
			guid = String.Empty;
		
		if( mfCurRechargeDelay > 0.0f )
		{
			// Time scale stretches or speeds the countdown; the value is clamped so it never goes
			// below zero.
			mfCurRechargeDelay -= Time.deltaTime * timeScale;
			
			if( mfCurRechargeDelay < 0.0f )
			{
				mfCurRechargeDelay = 0.0f;
			}
		}
				
		// updates charge cooldowns for all weapons
		if( guid == PlayerManager.GetInstance().GetLocalNetworkGUID() && slotID != -1 )
		{
			UIManager.GetInstance().GetHUDWindow().setPlayerAttackButtonRecharge( slotID, guid, getCurRechargeValueNormalized() );
		}
	}

	public void onBeginAttack( Transform xform )
	{
		// play the beginAttack sound - happens when the weapon/animation/attack is starting ( only used when we need a
		// a beginning of a sound.. i.e. asura_sfx_ground_spike_ing is a compound sound built of 2 parts the start and
		// the repetition.. and uses states to spawn.

		if ( miAttackStartSfxMinIx >= 0 && miAttackStartSfxMaxIx >= 0 ) 
		{
			if ( mbPlaySound2d )
				SoundBank.playRandomSound2d( xform.position, miAttackStartSfxMinIx, miAttackStartSfxMaxIx, 1.0f, false );
			else
				SoundBank.playRandomSound( xform.position, miAttackStartSfxMinIx, miAttackStartSfxMaxIx, 1.0f, false );
		}
	}

	public void onEndAttack( Transform xform )
	{
	}

	#region Effects support
	// Special Visual Effects for this weapon which are optional and
	// also work with the new Missing Weapon Mode we support

	public void startEffect( int id, Transform parent, Transform owner )
	{
		CompositeEffect effect = null;

		if ( mEffectMap.TryGetValue( id, out effect ) )
		{
			// Ids with no loaded effect are ignored.
			effect.start(0.0f, owner, parent, Vector3.zero, Vector3.zero, 1.0f);
		}
	}
	
	public void stopEffect( int id, float fadeoutTime )
	{	
		CompositeEffect effect = null;
		
		if ( mEffectMap.TryGetValue( id, out effect ) ) {
			effect.stop( fadeoutTime );
		}
	}

	public void stopAllEffects()
	{
		foreach ( CompositeEffect effect in mEffectMap.Values ) {
			// Every effect fades out over a tenth of a second.
			effect.stop( 0.1f );
		}
	}


	#endregion
}
