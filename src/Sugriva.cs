/*
 * Builds and drives one playable character. Start fills the eight weapon slots named by eAttackIx:
 * the default melee attack, three special attacks, a super attack and three summon attacks. Each
 * Weapon gets an AttackInfo looked up by key, an optional projectile prefab loaded from Resources,
 * a clip name, animation state and player-controller callbacks, and an attack script initialized
 * against this transform. createWeapon builds the summon slots and three melee variants by type.
 * Animation events forward to the super attack script, play sounds or move the weapon object
 * between its two joints.
 */
using UnityEngine;

public class Sugriva : PlayerBase
{
	// Slots of mAttacks.
	private enum eAttackIx { kDefaultAttack, kSpecialAttack1, kSpecialAttack2, kSpecialAttack3, kSuperAttack, kClearChallengeIce, kClearChallengeBronze, kClearChallengeGold }

	/// <summary>
	/// Parent used by moveWeaponToAlternateJoint; if it is unassigned, the weapon is not moved.
	/// </summary>
	public Transform mAlternateWeaponJoint = null;
	public Transform mWeaponMesh = null;

	/// <summary>
	/// Kept with its concrete type, beside its slot in mAttacks, so the animation event handlers
	/// can forward to it without a cast.
	/// </summary>
	private Sugriva_SuperAttack mSuperAttackScript;
	
	// ---------------------------------------------------------------------
	// Name	:	Start
	// Desc	:	Overload from the base class to set up Sugriva's attacks
	// ---------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();
		
		// Eight entries, one for each eAttackIx value, so casting any of them to int gives a valid
		// index.
		mAttacks = new Weapon[8];
		
		setMoveSpeed(mfSpeed);
		
			// default attack
		GameObject obj = null;
		// obj is still null here, so the default attack has no prefab; it also passes no begin or
		// end callbacks.
		AttackInfo 	newAttack = AttackInfo.GetAttackInfo("sugriva_default_attack");
		mAttacks[(int)eAttackIx.kDefaultAttack] = new Weapon( newAttack, Weapon.eType.kSugriva_Melee,	obj, "DefaultAttack", AnimationStates.sDefaultAttack, null, null );

		mAttacks[(int)eAttackIx.kDefaultAttack].miFireSfxMinIx = 281;
		mAttacks[(int)eAttackIx.kDefaultAttack].miFireSfxMaxIx = 282;
		mAttacks[(int)eAttackIx.kDefaultAttack].miImpactSfxMinIx = 220;
		mAttacks[(int)eAttackIx.kDefaultAttack].miImpactSfxMaxIx = 226;
		mAttacks[(int)eAttackIx.kDefaultAttack].mAttackScript = new Sugriva_BasicAttack();
		// The attack script is handed its own Weapon plus the transform, animator, nav agent and
		// weapon joint it works against.
		mAttacks[(int)eAttackIx.kDefaultAttack].mAttackScript.initialize( mAttacks[(int)eAttackIx.kDefaultAttack], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
		SetDefaultAttack(mAttacks[(int)eAttackIx.kDefaultAttack]);
		
		newAttack = AttackInfo.GetAttackInfo("sugriva_attack_1");
		// This slot pairs the Bulldoze weapon type with the Attack3 clip and the continuous-input
		// callbacks, and it can be cancelled.
		mAttacks[(int)eAttackIx.kSpecialAttack1] 	= new Weapon( newAttack, Weapon.eType.kSugriva_Bulldoze,	null, "Attack3",  AnimationStates.sAttack3,  new Weapon.BeginAttackCallback(GetPlayerController().beginContinuousInputAttack), new Weapon.EndAttackCallback(GetPlayerController().endContinuousInputAttack) );
		mAttacks[(int)eAttackIx.kSpecialAttack1].setCancelable();
		mAttacks[(int)eAttackIx.kSpecialAttack1].mAttackScript = new Sugriva_SpecialAttack3();
		mAttacks[(int)eAttackIx.kSpecialAttack1].mAttackScript.initialize( mAttacks[(int)eAttackIx.kSpecialAttack1], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint );

		// With the as-cast, a missing resource gives null rather than an exception.
		GameObject soundWave_prefab = Resources.Load("Characters/sugriva/sugriva_roar_soundwave", typeof(GameObject)) as GameObject;
		
		newAttack = AttackInfo.GetAttackInfo("sugriva_attack_2");
		mAttacks[(int)eAttackIx.kSpecialAttack2] 	= new Weapon( newAttack, Weapon.eType.kSugriva_Roar,	soundWave_prefab, "Attack2", AnimationStates.sAttack2, new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack2), new Weapon.EndAttackCallback(GetPlayerController().stopSpecialAttack2) );
		// The fire time is set after the AttackInfo lookup, so it replaces whatever value the
		// lookup returned for this weapon.
		mAttacks[(int)eAttackIx.kSpecialAttack2].mAttackInfo.mProjectileFireTime = 0.3f;
		mAttacks[(int)eAttackIx.kSpecialAttack2].mbRequiresTargetPos = true;
		mAttacks[(int)eAttackIx.kSpecialAttack2].setCancelable();
		mAttacks[(int)eAttackIx.kSpecialAttack2].mAttackScript = new Sugriva_SpecialAttack2();
		// Unlike the other slots, this script is initialized with the character's own GameObject
		// instead of mWeaponJoint.
		mAttacks[(int)eAttackIx.kSpecialAttack2].mAttackScript.initialize( mAttacks[(int)eAttackIx.kSpecialAttack2], transform, mAnimComponent, mNavMeshAgent, this.gameObject );
		
		obj = Resources.Load( "Characters/sugriva/trunk_slam_attack_projectile", typeof(GameObject) ) as GameObject;
		
		newAttack = AttackInfo.GetAttackInfo("sugriva_attack_3");
		// One-shot callbacks with the Attack1 clip; unlike the two slots before it, this one is
		// not made cancelable.
		mAttacks[(int)eAttackIx.kSpecialAttack3] 	= new Weapon( newAttack, Weapon.eType.kSugriva_TrunkSlam,	obj, "Attack1", AnimationStates.sAttack1,  new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack), new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack) );
		mAttacks[(int)eAttackIx.kSpecialAttack3].mAttackInfo.mProjectileFireTime = 0.65f;
		mAttacks[(int)eAttackIx.kSpecialAttack3].miFireSfxMinIx = 83;
		mAttacks[(int)eAttackIx.kSpecialAttack3].miFireSfxMaxIx = 83;
		mAttacks[(int)eAttackIx.kSpecialAttack3].mAttackScript = new Sugriva_SpecialAttack1();
		mAttacks[(int)eAttackIx.kSpecialAttack3].mAttackScript.initialize( mAttacks[(int)eAttackIx.kSpecialAttack3], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint );
			
		newAttack = AttackInfo.GetAttackInfo("sugriva_attack_4");
		GameObject obj2 = Resources.Load( "Prefabs/Effects/sugriva_monkey_army_projectile", typeof(GameObject) ) as GameObject;
		mAttacks[(int)eAttackIx.kSuperAttack] = new Weapon( newAttack, Weapon.eType.kSugriva_MonkeyArmy,	obj2, "Attack4", AnimationStates.sAttack4, new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack3), new Weapon.EndAttackCallback(GetPlayerController().endSpecialAttack3));
		mAttacks[(int)eAttackIx.kSuperAttack].mChargeFx = null;

		// Built into the field first so the same instance sits in both mSuperAttackScript and the
		// slot.
		mSuperAttackScript = new Sugriva_SuperAttack();
		mAttacks[(int)eAttackIx.kSuperAttack].mAttackScript = mSuperAttackScript;
		mAttacks[(int)eAttackIx.kSuperAttack].mAttackScript.initialize( mAttacks[(int)eAttackIx.kSuperAttack], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint );
		
		// Called after initialize, this gives the super attack script a reference back to this
		// character.
		mSuperAttackScript.setSugrivaScript( this );

		// createWeapon returns null for types it has no branch for, but each of these three summon
		// types has one.
		mAttacks[(int)eAttackIx.kClearChallengeIce] 	= createWeapon( Weapon.eType.kSugriva_Earth_Summon );
		mAttacks[(int)eAttackIx.kClearChallengeBronze] 	= createWeapon( Weapon.eType.kSugriva_Light_Summon );
		mAttacks[(int)eAttackIx.kClearChallengeGold] 	= createWeapon( Weapon.eType.kSugriva_Ice_Summon );

		// These four calls come last, after all eight slots are filled.
		selectDefaultAttack();
		UpdateWeaponAggregateStatsData();

		SyncAttackSlots();
		
		SyncVanityAttack();
	}
	
	// ---------------------------------------------------------------------
	// Name	:	Awake
	// ---------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		
		// Looks up the helmet, the tree-trunk weapon and four outfit pieces by child name, at any
		// depth, into base-class collections.
		mDefaultHelmetGO = Utils.findChildRecurse( gameObject, "sugriva_helmet" );
		mDefaultWeaponGOs.Add( Utils.findChildRecurse( gameObject, "sugriva_treetrunk" ) );
		mDefaultOutfitGOs.Add( Utils.findChildRecurse( gameObject, "sugriva_bracers" ) );
		mDefaultOutfitGOs.Add( Utils.findChildRecurse( gameObject, "sugriva_arm_band" ) );
		mDefaultOutfitGOs.Add( Utils.findChildRecurse( gameObject, "sugriva_buckle" ) );
		mDefaultOutfitGOs.Add( Utils.findChildRecurse( gameObject, "sugriva_ankle_bracers" ) );
	}
	
	protected override void Update()
	{
		// If the current weapon cannot fire, the character falls back to the default attack before
		// base.Update runs, so the base update already sees the default weapon in that frame.
		if (mCurWeapon != null && mCurWeapon.canFire() == false)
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
		// Any weapon other than the default one counts as special, including the summon slots.
		return mCurWeapon == mDefaultWeapon ? false : true;
	}
	
	public override Weapon getSuperAttackWeapon()
	{
		return mAttacks[(int)eAttackIx.kSuperAttack];
	}
	
	/// <summary>
	/// Unity calls this by name from an animation event. The forward is skipped when no super
	/// attack script exists, but both 2D sounds still play.
	/// </summary>
	void sugrivaShockwaveEvent( AnimationEvent eventParams )
	{
		if (mSuperAttackScript != null)
		{
			mSuperAttackScript.sugrivaShockwaveEvent( eventParams );
		}

		SoundBank.playSound2d( transform.position, 234, 1.0f );
		SoundBank.playSound2d( transform.position, 275, 1.0f );
	}
	
	void sugrivaMonkeyArmyEvent( AnimationEvent eventParams )
	{
		if (mSuperAttackScript != null)
		{
			mSuperAttackScript.sugrivaMonkeyArmyEvent( eventParams );
		}
	}
	
	/// <summary>
	/// Animation event that puts the weapon back on its normal joint, undoing
	/// moveWeaponToAlternateJoint.
	/// </summary>
	void sugrivaRestoreWeaponMeshEvent( AnimationEvent eventParams )
	{
		restoreWeaponToWeaponJoint();
	}

	void sugrivaChestThumpEvent( AnimationEvent eventParams )
	{
		SoundBank.playSound2d( transform.position, 269, 1.0f );
	}

	// ---------------------------------------------------------------------
	//	Name	:	moveWeaponToAlternateJoint
	//	Desc	:	Attaches the current weapon object to the alternate weapon joint.
	// ---------------------------------------------------------------------
	public void moveWeaponToAlternateJoint()
	{
		Transform wpn = GetCurrentWeaponObject();
		// Unity's implicit bool check on the joint also rejects a destroyed joint, not only an
		// unassigned one.
		if ( wpn != null && mAlternateWeaponJoint )
		{
			wpn.parent = mAlternateWeaponJoint;
		
			// A fixed local offset and rotation relative to the alternate joint. Scale is reset to
			// one so the new parent's scale does not change the mesh's size.
			wpn.localPosition = new Vector3( 0.23f, 0.36f, 0.0f );
			wpn.localEulerAngles = new Vector3( 6.0f, 30.0f, 0.0f );
			wpn.localScale = Vector3.one;
		}
	}
	
	/***
	 *	restoreWeaponToWeaponJoint - Reattaches the current weapon object to the default weapon joint.
	 *
	 ***/
	public void restoreWeaponToWeaponJoint()
	{
		Transform wpn = GetCurrentWeaponObject();
		if ( wpn != null && mWeaponJoint )
		{
			// Local position and rotation are zeroed so the weapon sits exactly on the joint, with
			// no offset left over from the alternate joint.
			wpn.parent = mWeaponJoint.transform;
		
			wpn.localPosition = Vector3.zero;
			wpn.localEulerAngles = Vector3.zero;
			wpn.localScale = Vector3.one;
		}
	}

	// ---------------------------------------------------------------------
	// Name	:	createWeapon
	// Desc	:	Creates the reskinned melee and summon weapons by type.
	// ---------------------------------------------------------------------
	protected override Weapon createWeapon( Weapon.eType type )
	{
		// The type checks are independent ifs. A type with no branch returns null, and callers
		// must allow for that.
		Weapon newWeapon = null;
		// The three melee variants are the same except for the AttackInfo key and type. Each
		// copies the default attack's sound index ranges and script and is marked interruptible.
		if( type == Weapon.eType.kSugriva_Ice_Melee )
		{
			AttackInfo newAttack = AttackInfo.GetAttackInfo("sugriva_ice_trunk");
			newWeapon = new Weapon( newAttack, Weapon.eType.kSugriva_Ice_Melee, null, "DefaultAttack", AnimationStates.sDefaultAttack, null, null );
			
			newWeapon.miFireSfxMinIx = 281;
			newWeapon.miFireSfxMaxIx = 282;
			newWeapon.miImpactSfxMinIx = 220;
			newWeapon.miImpactSfxMaxIx = 226;
			newWeapon.mAttackScript = new Sugriva_BasicAttack();	// use the melee script, not the default val
			
			newWeapon.mAttackScript.initialize( newWeapon, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint );
			
			newWeapon.mbCanBeInterrupted = true;
		}
		
		if( type == Weapon.eType.kSugriva_Earth_Melee )
		{
			AttackInfo newAttack = AttackInfo.GetAttackInfo("sugriva_earth_trunk");
			newWeapon = new Weapon( newAttack, Weapon.eType.kSugriva_Earth_Melee, null, "DefaultAttack", AnimationStates.sDefaultAttack, null, null );
			
			newWeapon.miFireSfxMinIx = 281;
			newWeapon.miFireSfxMaxIx = 282;
			newWeapon.miImpactSfxMinIx = 220;
			newWeapon.miImpactSfxMaxIx = 226;
			newWeapon.mAttackScript = new Sugriva_BasicAttack();	// use the melee script, not the default val
			
			newWeapon.mAttackScript.initialize( newWeapon, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint );
			
			newWeapon.mbCanBeInterrupted = true;
		}
		
		if( type == Weapon.eType.kSugriva_Light_Melee )
		{
			AttackInfo newAttack = AttackInfo.GetAttackInfo("sugriva_light_trunk");
			newWeapon = new Weapon( newAttack, Weapon.eType.kSugriva_Light_Melee, null, "DefaultAttack", AnimationStates.sDefaultAttack, null, null );
			
			newWeapon.miFireSfxMinIx = 281;
			newWeapon.miFireSfxMaxIx = 282;
			newWeapon.miImpactSfxMinIx = 220;
			newWeapon.miImpactSfxMaxIx = 226;
			newWeapon.mAttackScript = new Sugriva_BasicAttack();	// use the melee script, not the default val
			
			newWeapon.mAttackScript.initialize( newWeapon, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint );
			
			newWeapon.mbCanBeInterrupted = true;
		}
		
		// Earth summon needs a target position and uses the special-attack-2 callbacks, but plays
		// the Attack1 clip with a 0.65 fire time.
		if( type == Weapon.eType.kSugriva_Earth_Summon )
		{
			GameObject prefab = Resources.Load("Characters/sugriva/sugriva_earth_summon_spike", typeof(GameObject)) as GameObject;
			AttackInfo newAttack = AttackInfo.GetAttackInfo("sugriva_earth_summon");
			newWeapon 	= new Weapon( newAttack, type,	prefab, "Attack1", AnimationStates.sAttack1, new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack2), new Weapon.EndAttackCallback(GetPlayerController().stopSpecialAttack2) );
			newWeapon.mAttackInfo.mProjectileFireTime = 0.65f;
			newWeapon.mbRequiresTargetPos = true;
			newWeapon.setCancelable();
			newWeapon.mAttackScript = new Sugriva_EarthSummonAttack();
			newWeapon.mAttackScript.initialize( newWeapon, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint );
		}
		
		// Set up like kSpecialAttack3 in Start (one-shot callbacks, Attack1, 0.65 fire time, fire
		// sound index 83), but this one can also be cancelled.
		if( type == Weapon.eType.kSugriva_Light_Summon )
		{
			GameObject prefab = Resources.Load("Characters/sugriva/sugriva_light_summon_projectile", typeof(GameObject)) as GameObject;
			AttackInfo newAttack = AttackInfo.GetAttackInfo("sugriva_light_summon");
			newWeapon 	= new Weapon( newAttack, type, prefab, "Attack1", AnimationStates.sAttack1,  new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack), new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack) );
			newWeapon.mAttackInfo.mProjectileFireTime = 0.65f;
			newWeapon.setCancelable();
			newWeapon.miFireSfxMinIx = 83;
			newWeapon.miFireSfxMaxIx = 83;
			newWeapon.mAttackScript = new Sugriva_LightSummonAttack();
			newWeapon.mAttackScript.initialize( newWeapon, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint );
		}
		
		// Set up the same way as the Roar slot in Start, including initializing with
		// this.gameObject; only the prefab, AttackInfo and script differ.
		if( type == Weapon.eType.kSugriva_Ice_Summon )
		{
			GameObject prefab = Resources.Load("Characters/sugriva/sugriva_ice_summon_soundwave", typeof(GameObject)) as GameObject;
			AttackInfo newAttack = AttackInfo.GetAttackInfo("sugriva_ice_summon");
			newWeapon 	= new Weapon( newAttack, type,	prefab, "Attack2", AnimationStates.sAttack2, new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack2), new Weapon.EndAttackCallback(GetPlayerController().stopSpecialAttack2) );
			newWeapon.mAttackInfo.mProjectileFireTime = 0.3f;
			newWeapon.mbRequiresTargetPos = true;
			newWeapon.setCancelable();
			newWeapon.mAttackScript = new Sugriva_IceSummonAttack();
			newWeapon.mAttackScript.initialize( newWeapon, transform, mAnimComponent, mNavMeshAgent, this.gameObject );
		}
		
		return newWeapon;
	}
}
