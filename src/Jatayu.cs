/*
 * Sets up the Jatayu player character. Start fills a seven-entry weapon table, gives each weapon
 * its sound indices, effects and attack script, and registers a hit-box trigger that passes
 * wing-flap events to the scripts that respond to them. Awake records the staff, helmet and outfit
 * child objects as the default gear. Each frame, Update switches back to the default attack when
 * the current weapon can no longer fire, and then runs the base update. The two summon weapons are
 * built by the createWeapon override, which returns null for any other weapon type.
 */
using UnityEngine;

public class Jatayu : PlayerBase
{
	public GameObject 		mJumpDustFx;
	public GameObject 		mLandDustFx;
    public GameObject       mSuperAttackCoreFx;
    /// <summary>
    /// Kept after Start so wingFlap can still reach the wing-flap attack script; it is assigned
    /// only in the attack4 block.
    /// </summary>
    Jatayu_WingFlapAttack   mWingFlapAttack = null;
    /// <summary>
    /// Stays null until createWeapon builds a wind summon. Each such call replaces it, so only the
    /// most recently built wind summon receives wing-flap events.
    /// </summary>
    Jatayu_WindSetSummon    mWingFlapWindSet = null;

    protected override void Start()
	{
        // Runs before any weapon is built; every attack script below is initialised with
        // transform, mAnimComponent, mNavMeshAgent and mWeaponJoint as they stand after this call.
        base.Start();
        // Slot indices are fixed: getSuperAttackWeapon returns slot 4, and slots 5 and 6 hold the
        // summons, so a resize or reorder must keep those in step.
        mAttacks = new Weapon[7];

        setMoveSpeed(mfSpeed);

        {   // default attack
		    AttackInfo ai = AttackInfo.GetAttackInfo("jatayu_default_attack");
		    mAttacks[0] = new Weapon(
		    ai,
		    Weapon.eType.kJatayuStaffAttack,
		    null,
		    "DefaultAttack",
		    AnimationStates.sDefaultAttack,
		    null,
		    null);
            // Min and max are the same, so the fire sound index range collapses to the single
            // entry 164.
            mAttacks[0].miFireSfxMinIx =164;
            mAttacks[0].miFireSfxMaxIx = 164;

		    mAttacks[0].mAttackScript = (new Jatayu_BasicAttack());
		    mAttacks[0].mAttackScript.initialize(mAttacks[0], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
		    // Slot 0 becomes the default attack; isDoingSpecialAttack reports true whenever
		    // mCurWeapon differs from mDefaultWeapon.
		    SetDefaultAttack(mAttacks[0]);
	    }

        {   // attack2
	        AttackInfo ai = AttackInfo.GetAttackInfo("jatayu_attack_1");
            mAttacks[1] = new Weapon(
            ai,
            Weapon.eType.kJatayuStaffShoot,
            mProjectile2Prefab,
            "Attack1",
            AnimationStates.sAttack1,
            GetPlayerController().beginSpecialAttack2,
            GetPlayerController().stopSpecialAttack2);
            // The same charge effect prefab is also given to slot 4 and to the fire summon.
            mAttacks[1].mChargeFx = mChargeAttackFxPrefab;
            mAttacks[1].miFireSfxMinIx = 38;
            mAttacks[1].miFireSfxMaxIx = 38;
            mAttacks[1].miAttackStartSfxMinIx = 8;
            mAttacks[1].miAttackStartSfxMaxIx = 8;
            mAttacks[1].setCancelable();
            mAttacks[1].mAttackScript = new Jatayu_ChargeAttack();
            mAttacks[1].mAttackScript.initialize(mAttacks[1], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        {   // attack3
            AttackInfo ai = AttackInfo.GetAttackInfo("jatayu_attack_2" );
            // The spin attack reuses mProjectile2Prefab and the fire sound 38 from slot 1, but it
            // is driven by the one-shot begin/end callbacks.
            mAttacks[2] = new Weapon(
                    ai,
                    Weapon.eType.kJatayu_Spin_Attack,
                    mProjectile2Prefab,
                    "Attack2",
                    AnimationStates.sAttack2,
                    GetPlayerController().beginOneShotAttack,
                    GetPlayerController().endOneShotAttack
                    );
            mAttacks[2].miFireSfxMinIx = 38;
            mAttacks[2].miFireSfxMaxIx = 38;
            mAttacks[2].setCancelable();

		    mAttacks[2].mAttackScript = (new Jatayu_SpinAttack());
		    mAttacks[2].mAttackScript.initialize(mAttacks[2], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        {   // attack4
            AttackInfo ai = AttackInfo.GetAttackInfo("jatayu_attack_3");
            mAttacks[3] = new Weapon(
                    ai,
                    Weapon.eType.kJatayu_Wing_Flap_Attack,
                    null,
                    "Attack3",
                    AnimationStates.sAttack3,
                    GetPlayerController().beginContinuousInputAttack,
                    GetPlayerController().endContinuousInputAttack
                    );
            mAttacks[3].miFireSfxMinIx = 98;
            mAttacks[3].miFireSfxMaxIx = 98;
            mAttacks[3].miAttackStartSfxMinIx = 8;
            mAttacks[3].miAttackStartSfxMaxIx = 8;
            mAttacks[3].setCancelable();

            // Held in a field as well as in the weapon, because wingFlap calls this script
            // directly.
            mWingFlapAttack = new Jatayu_WingFlapAttack();
            mAttacks[3].mAttackScript = mWingFlapAttack;
		    mAttacks[3].mAttackScript.initialize(mAttacks[3], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }
        
        {   // attack5
            AttackInfo ai = AttackInfo.GetAttackInfo("jatayu_attack_4" );
            mAttacks[4] = new Weapon(
                    ai,
                    Weapon.eType.kJatayuSuperAttack,
                    mProjectile3Prefab,
                    "Attack4",
                    AnimationStates.sJatayuSuperAttack,
                    GetPlayerController().beginSpecialAttack3,
                    GetPlayerController().endSpecialAttack3
                    );
            // Slot 4 is the only weapon given trail and dust effects, and getSuperAttackWeapon
            // returns it.
            mAttacks[4].mChargeFx = mChargeAttackFxPrefab;
            mAttacks[4].mPlayerTrailFx = mSuperAttackFxPrefab;
            mAttacks[4].mAuxFx1 = mJumpDustFx;
            mAttacks[4].mAuxFx2 = mLandDustFx;

            mAttacks[4].mAttackScript = new Jatayu_SuperAttack();
            mAttacks[4].mAttackScript.initialize(mAttacks[4], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        {   // attack6 Wind Summon
            // Built through createWeapon, so this call is also what sets mWingFlapWindSet.
            mAttacks[5] = createWeapon(Weapon.eType.kJatayu_Wind_Summon);
        }

        {   // attack7 Fire Summon
            mAttacks[6] = createWeapon(Weapon.eType.kJatayu_Fire_Summon);
        }

        // register custom functions
        HitBoxController hbc = GetComponent<HitBoxController>();
        // wingFlap forwards each trigger to whichever of the two wing-flap scripts currently
        // exist.
        hbc.registerCustomTriggerFunction( "jatayu_wing_flap", wingFlap );

        // These calls come after every slot in mAttacks has been filled.
        selectDefaultAttack();

        UpdateWeaponAggregateStatsData();
        SyncAttackSlots();
        SyncVanityAttack();
	}

    protected override void Awake()
    {
        base.Awake();

        mDefaultWeaponGOs.Add(Utils.findChildRecurse(gameObject, "jatayu_staff"));
        mDefaultHelmetGO = Utils.findChildRecurse(gameObject, "jatayu_helmet");
        mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "jatayu_bracers"));
        mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "jatayu_shoulderpads"));
        mDefaultOutfitGOs.Add(Utils.findChildRecurse(gameObject, "jatayu_buckle"));
    }
	
	protected override void Update ()
	{
        // mCurWeapon is dereferenced without a check, so it must be set before the first frame.
        // Falling back before base.Update means the base update already sees the default weapon in
        // the same frame.
        if (!mCurWeapon.canFire())
        {
            selectDefaultAttack();
        }
		
		base.Update();
	}

    protected override bool canAutoTarget()
    {
        // Auto-targeting is allowed whichever weapon is active.
        return true;
    }

    public override bool isDoingSpecialAttack()
    {
        // Any weapon other than the default counts as a special attack, including both summons.
        return (mCurWeapon != mDefaultWeapon)? true:false;
    }
    
    public override Weapon getSuperAttackWeapon()
    {
        return mAttacks[4];
    }

    void wingFlap( string eventName, float time)
    {
        // Both checks are needed because either script can be missing, and when both exist a
        // single event reaches both of them.
        if (mWingFlapAttack != null)
        {
            mWingFlapAttack.wingFlap(eventName, time);
        }

        if (mWingFlapWindSet != null)
        {
            mWingFlapWindSet.wingFlap(eventName, time);
        }
    }

    protected override Weapon createWeapon( Weapon.eType type )
    {
        // Stays null for any type other than the two summons handled below.
        Weapon result = null;

        if (type == Weapon.eType.kJatayu_Wind_Summon)
        {
            AttackInfo ai = AttackInfo.GetAttackInfo("jatayu_wind_summon");
            // The wind summon shares the "Attack3" animation, the continuous-input callbacks and
            // the start sound 8 with the wing-flap attack in slot 3.
            result = new Weapon(
                                ai ,
                                type ,
                                null ,
                                "Attack3" ,
                                AnimationStates.sAttack3 ,
                                GetPlayerController().beginContinuousInputAttack ,
                                GetPlayerController().endContinuousInputAttack
                );
            result.miFireSfxMinIx = 38;
            result.miFireSfxMaxIx = 38;
            result.miAttackStartSfxMinIx = 8;
            result.miAttackStartSfxMaxIx = 8;
            result.setCancelable();

            // Each call creates a new script and overwrites the field, so the previously built
            // wind summon stops receiving wingFlap events.
            mWingFlapWindSet = new Jatayu_WindSetSummon();
            result.mAttackScript = mWingFlapWindSet;
            result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }
        else if (type == Weapon.eType.kJatayu_Fire_Summon)
        {
            AttackInfo ai = AttackInfo.GetAttackInfo("jatayu_fire_summon");
            // Loaded from Resources on every call; Resources.Load returns null when no asset
            // exists at this path.
            GameObject prefab = Resources.Load<GameObject>("Characters/Jatayu/orb_projectile_fire");
            // The fire summon reuses the "Attack1" animation and the special-attack-2 begin/stop
            // callbacks of the slot 1 charge shot.
            result = new Weapon(
                                ai,
                                type,
                                prefab,
                                "Attack1",
                                AnimationStates.sAttack1,
                                GetPlayerController().beginSpecialAttack2,
                                GetPlayerController().stopSpecialAttack2
                 );
            result.mChargeFx = mChargeAttackFxPrefab;
            result.miFireSfxMinIx = 38;
            result.miFireSfxMaxIx = 38;
            result.miAttackStartSfxMinIx = 8;
            result.miAttackStartSfxMaxIx = 8;
            result.setCancelable();

            result.mAttackScript = new Jatayu_FireSetSummon();
            result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
        }

        return result;
    }

}
