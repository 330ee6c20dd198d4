/*
 * A player character that builds an eight-slot weapon table in Start and creates elemental melee
 * and summon weapons through createWeapon. After base.Start, each slot gets its AttackInfo,
 * animation state, begin and end callbacks from the player controller, and effects; then the
 * default attack is selected and stats and slots are synced. Awake gathers the named child objects
 * used as default helmet, weapon and outfit. Each Update falls back to the default attack whenever
 * the current weapon cannot fire, then runs the base update.
 */
using UnityEngine;

public class Hanuman : PlayerBase
{
	public GameObject mDashTrailFx = null;
	public GameObject mSuperAttackCoreFx = null;
	public GameObject mDashPeriodicFx = null;
	public float mfDashPeriodicFxDelay = 0.0f;

	public Hanuman ()
	{

	}
	
	protected override void Start()
	{
		base.Start();
		
		// The indices matter: getSuperAttackWeapon returns slot 3, and slots 5 to 7 hold the
		// summons.
		mAttacks = new Weapon[8];
		
		setMoveSpeed(mfSpeed);
		
	    GameObject goAttackPrefab;
		// Attack data is fetched by id string, one lookup per slot.
		AttackInfo info = AttackInfo.GetAttackInfo("hanuman_default_attack");
	    mAttacks[0] = new Weapon(info,
					   Weapon.eType.kLoopingMelee, null, "Attack1", 
					   AnimationStates.sPunchAttack,
	                   null,
	                   null);
		 
		
		mAttacks[0].miFireSfxMinIx = 281;
		mAttacks[0].miFireSfxMaxIx = 282;
		mAttacks[0].miImpactSfxMinIx = 220;
		mAttacks[0].miImpactSfxMaxIx = 226;
		
		// isDoingSpecialAttack compares the current weapon against this default.
		SetDefaultAttack(mAttacks[0]);
		
		info = AttackInfo.GetAttackInfo("hanuman_attack_1");
		// The callbacks are bound to the controller returned at Start time.
		mAttacks[1] = new Weapon(info, 
					   Weapon.eType.kDashAttack, mProjectile2Prefab, "Attack2", 
					   AnimationStates.sDashAttackDash,
	                   new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack2),
	                   new Weapon.EndAttackCallback(GetPlayerController().stopSpecialAttack2));
		mAttacks[1].mChargeFx = mChargeAttackFxPrefab; 
		mAttacks[1].mPlayerTrailFx = mDashTrailFx;
		mAttacks[1].mPeriodicFx = mDashPeriodicFx;
		mAttacks[1].mfPeriodicFxDelay = mfDashPeriodicFxDelay;
		
		mAttacks[1].setCancelable();
		mAttacks[1].mbRequiresTargetPos = true;
		
		// If nothing exists at this Resources path, the load yields null and null is handed to the
		// Weapon.
		goAttackPrefab = (GameObject)Resources.Load("Characters/hanuman/ground_slam_attack_projectile",  typeof(GameObject));
		
		info = AttackInfo.GetAttackInfo("hanuman_attack_2");
		mAttacks[2] = new Weapon(info, 
					   Weapon.eType.kHanumanGroundSlam, goAttackPrefab, "Attack4", 
					   AnimationStates.sHanumanGroundSlam,
	                   new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
	                   new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));
		mAttacks[2].mChargeFx = mChargeAttackFxPrefab; 
		mAttacks[2].mPlayerTrailFx = mDashTrailFx;
		
		
		// Fire time is overridden after construction on the weapon's AttackInfo; the same 0.39 s
		// is used by slot 4 and the summons.
		mAttacks[2].mAttackInfo.mProjectileFireTime = 0.39f;
		
		mAttacks[2].miFireSfxMinIx = 83;
		mAttacks[2].miFireSfxMaxIx = 83;
						
		info = AttackInfo.GetAttackInfo("hanuman_attack_4");
		mAttacks[3] = new Weapon(info, 
					   Weapon.eType.kHanumanSuperAttack, mProjectile3Prefab, "Attack3", 
					   AnimationStates.sSuperAttackCharge,
	                   new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack3),
	                   new Weapon.EndAttackCallback(GetPlayerController().endSpecialAttack3));
		mAttacks[3].mChargeFx = mChargeAttackFxPrefab; 
		
		// The super attack uses mSuperAttackCoreFx in the trail slot, not mDashTrailFx.
		mAttacks[3].mPlayerTrailFx = mSuperAttackCoreFx;
		
		info = AttackInfo.GetAttackInfo("hanuman_attack_3");
		mAttacks[4] = new Weapon(info,
					   Weapon.eType.kSpinningAttack, null,
						"Attack6", AnimationStates.sHanumanTornadoAttackLoop,
	                   new Weapon.BeginAttackCallback(GetPlayerController().beginContinuousInputAttack),
	                   new Weapon.EndAttackCallback(GetPlayerController().endContinuousInputAttack));
		
		mAttacks[4].mAttackInfo.mProjectileFireTime = 0.39f;
		
		// The script receives transform, animator, nav agent and weapon joint as they stand after
		// base.Start.
		mAttacks[4].mAttackScript = new Hanuman_TornadoAttack();
		mAttacks[4].mAttackScript.initialize(mAttacks[4], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
		
		// createWeapon handles all three summon types, so none of these slots is left null.
		mAttacks[5] = createWeapon(Weapon.eType.kHanuman_Bear_Summon);
		mAttacks[6] = createWeapon(Weapon.eType.kHanuman_Fire_Summon);
		mAttacks[7] = createWeapon(Weapon.eType.kHanuman_Wind_Summon);
		
		selectDefaultAttack();
		
		mAttackEnemyTask.enableQuickAbort();
		
		// Runs after all eight slots are filled, so every weapon is included.
		UpdateWeaponAggregateStatsData();
		
		SyncAttackSlots();
		SyncVanityAttack();
	}
	
	protected void Awake()
	{
		base.Awake();
		
		// Named children are looked up once here; the bracers go into the weapon list and the
		// other three items into the outfit list.
		mDefaultHelmetGO = Utils.findChildRecurse(gameObject, "hanuman_helmet");
		
		mDefaultWeaponGOs.Add(Utils.findChildRecurse(gameObject, "hanuman_bracers"));
		
		mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "hanuman_arm_band"));
		mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "hanuman_buckle"));
		mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "hanuman_ankle_bracers"));
	}
	
	protected override void Update()
	{
		// mCurWeapon is set by selectDefaultAttack in Start, which Unity runs before the first
		// Update.
		if(mCurWeapon.canFire() == false)
		{
			selectDefaultAttack();
		}
		
		base.Update();
	}
	
	protected override bool canAutoTarget()
	{
		return true;
	}
	
	public override bool isDoingSpecialAttack()
	{
		// Any current weapon other than mDefaultWeapon counts as a special attack.
		if(mCurWeapon == mDefaultWeapon)
		{
			return false;
		}
		
		return true;
	}
	
	public override Weapon getSuperAttackWeapon()
	{
		return mAttacks[3];
	}
	
	/// <summary>
	/// Returns null for any type not matched below; each match builds a new Weapon, so repeated
	/// calls give separate instances. The three melee variants differ only in their AttackInfo id,
	/// sharing sounds, the punch animation and mbCanBeInterrupted.
	/// </summary>
	protected override Weapon createWeapon(Weapon.eType type)
	{
		Weapon result = null;
		
		if(type == Weapon.eType.kHanuman_Fire_Melee)
		{
			AttackInfo info = AttackInfo.GetAttackInfo("hanuman_fire_melee");
			result = new Weapon(info,
					   type, null, "Attack1", 
					   AnimationStates.sPunchAttack,
	                   null,
	                   null);
			
			result.miImpactSfxMinIx = 220;
			result.miImpactSfxMaxIx = 226;
			result.miFireSfxMinIx = 281;
			result.miFireSfxMaxIx = 282;
			result.mbCanBeInterrupted = true;
		}
		if(type == Weapon.eType.kHanuman_Wind_Melee)
		{
			AttackInfo info = AttackInfo.GetAttackInfo("hanuman_wind_melee");
			result = new Weapon(info,
					   type, null, "Attack1", 
					   AnimationStates.sPunchAttack,
	                   null,
	                   null);
			
			result.miImpactSfxMinIx = 220;
			result.miImpactSfxMaxIx = 226;
			result.miFireSfxMinIx = 281;
			result.miFireSfxMaxIx = 282;
			result.mbCanBeInterrupted = true;
		}
		if(type == Weapon.eType.kHanuman_Bear_Melee)
		{
			AttackInfo info = AttackInfo.GetAttackInfo("hanuman_bear_melee");
			result = new Weapon(info,
					   type, null, "Attack1", 
					   AnimationStates.sPunchAttack,
	                   null,
	                   null);
			
			result.miImpactSfxMinIx = 220;
			result.miImpactSfxMaxIx = 226;
			result.miFireSfxMinIx = 281;
			result.miFireSfxMaxIx = 282;
			result.mbCanBeInterrupted = true;
		}
		if(type == Weapon.eType.kHanuman_Bear_Summon)
		{
			AttackInfo info = AttackInfo.GetAttackInfo("hanuman_bear_summon");
			// The bear summon uses the continuous-input callbacks and tornado loop animation; fire
			// and wind use the one-shot ground slam path.
			result = new Weapon(info, 
					   type, null, "Attack6",
						AnimationStates.sHanumanTornadoAttackLoop,
	                   new Weapon.BeginAttackCallback(GetPlayerController().beginContinuousInputAttack),
	                   new Weapon.EndAttackCallback(GetPlayerController().endContinuousInputAttack));
			

			result.mAttackInfo.mProjectileFireTime = 0.39f;
			
			result.mAttackScript = new Hanuman_BearSummonAttack();
			result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
		}
		if(type == Weapon.eType.kHanuman_Fire_Summon)
		{
			GameObject goAttackPrefab  = (GameObject)Resources.Load("Characters/hanuman/fire_summon_attack_projectile",  typeof(GameObject));
			AttackInfo info = AttackInfo.GetAttackInfo("hanuman_fire_summon");
			result = new Weapon(info, 
					   type, goAttackPrefab, "Attack4", 
					   AnimationStates.sHanumanGroundSlam,
	                   new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
	                   new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));
			result.mChargeFx = mChargeAttackFxPrefab; 
			result.mPlayerTrailFx = mDashTrailFx;
		
			result.mAttackInfo.mProjectileFireTime = 0.39f;
		
			result.miFireSfxMinIx = 83;
			result.miFireSfxMaxIx = 83;
			
			// Each summon gets its own attack script, initialized with the new weapon and this
			// character's components.
			result.mAttackScript = new Hanuman_FireSummonAttack();
			result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
		}
		if(type == Weapon.eType.kHanuman_Wind_Summon)
		{
			GameObject goAttackPrefab  = (GameObject)Resources.Load("Characters/hanuman/fire_summon_attack_projectile",  typeof(GameObject));
			AttackInfo info = AttackInfo.GetAttackInfo("hanuman_wind_summon");
			result = new Weapon(info, 
					   type, goAttackPrefab, "Attack4", 
					   AnimationStates.sHanumanGroundSlam,
	                   new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
	                   new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));
			result.mChargeFx = mChargeAttackFxPrefab; 
			result.mPlayerTrailFx = mDashTrailFx;
		
			result.mAttackInfo.mProjectileFireTime = 0.39f;
		
			result.miFireSfxMinIx = 83;
			result.miFireSfxMaxIx = 83;
			
			result.mAttackScript = new Hanuman_WindSummonAttack();
			result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
		}
		
		return result;
	}
}
