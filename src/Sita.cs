using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Archer heroine with twin bows: a bow shot, the bow throw, the quick strike dash, the thousand
/// arcs sweep, the super attack and the sun summon. The thrown bows fly along the two spline paths
/// under her; the bow throw animation's events are routed to both bow-throwing scripts.
/// </summary>
public class Sita : PlayerBase
{
	private const string kLeftBowName = "sita_bow_left";
	private const string kRightBowName = "sita_bow_right";
	private const string kLeftBowPathName = "LeftBowThrowPath";
	private const string kRightBowPathName = "RightBowThrowPath";

	/// <summary>
	/// Roots of the spline paths the thrown bows follow; each carries a SplineController and a
	/// SplineInterpolator. Looked up by name under the character when not set.
	/// </summary>
	public Transform mLeftBowPathRoot = null;
	public Transform mRightBowPathRoot = null;

	private Sita_BowThrowAttack mBowThrowAttack = null;
	private Sita_BowThrowAttack mSunSummonAttack = null;
	private TrailRenderer[] mTrailRenderers = new TrailRenderer[0];

	protected override void Start()
	{
		base.Start();

		// Slots: 0 bow shot, 1 bow throw, 2 quick strike, 3 thousand arcs, 4 super attack
		// (getSuperAttackWeapon relies on this), 5 sun summon.
		mAttacks = new Weapon[6];

		setMoveSpeed(mfSpeed);

		AttackInfo attackInfo = AttackInfo.GetAttackInfo("sita_default_attack");
		mAttacks[0] = new Weapon(attackInfo, Weapon.eType.kArrow, mProjectile1Prefab, "DefaultAttack", AnimationStates.sDefaultAttack, null, null);
		mAttacks[0].miFireSfxMinIx = 2;
		mAttacks[0].miFireSfxMaxIx = 7;
		mAttacks[0].miImpactSfxMinIx = 65;
		mAttacks[0].miImpactSfxMaxIx = 72;
		SetDefaultAttack(mAttacks[0]);
		mAttacks[0].mAttackScript = new Sita_BasicAttack();
		mAttacks[0].mAttackScript.initialize(mAttacks[0], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

		attackInfo = AttackInfo.GetAttackInfo("sita_attack_1");
		mAttacks[1] = new Weapon(attackInfo, Weapon.eType.kSita_Bow_Throw, null, "Attack1", AnimationStates.sAttack1,
			new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
			new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));
		mAttacks[1].setCancelable();
		mBowThrowAttack = new Sita_BowThrowAttack();
		mAttacks[1].mAttackScript = mBowThrowAttack;
		mAttacks[1].mAttackScript.initialize(mAttacks[1], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

		// The dash heads for the point the player picks, so it needs a target position.
		attackInfo = AttackInfo.GetAttackInfo("sita_attack_2");
		mAttacks[2] = new Weapon(attackInfo, Weapon.eType.kSita_Quick_Strike, null, "Attack2", AnimationStates.sAttack2,
			new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack2),
			new Weapon.EndAttackCallback(GetPlayerController().stopSpecialAttack2));
		mAttacks[2].setCancelable();
		mAttacks[2].mbRequiresTargetPos = true;
		mAttacks[2].mAttackScript = new Sita_QuickStrikeAttack();
		mAttacks[2].mAttackScript.initialize(mAttacks[2], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

		attackInfo = AttackInfo.GetAttackInfo("sita_attack_3");
		mAttacks[3] = new Weapon(attackInfo, Weapon.eType.kSita_Thousand_Arcs, null, "Attack3", AnimationStates.sAttack3,
			new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
			new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));
		mAttacks[3].setCancelable();
		mAttacks[3].mAttackScript = new Sita_ThousandArcsAttack();
		mAttacks[3].mAttackScript.initialize(mAttacks[3], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

		attackInfo = AttackInfo.GetAttackInfo("sita_attack_4");
		mAttacks[4] = new Weapon(attackInfo, Weapon.eType.kSita_Pinaka_Shockwave, mProjectile3Prefab, "Attack4", AnimationStates.sAttack4,
			new Weapon.BeginAttackCallback(GetPlayerController().beginSpecialAttack3),
			new Weapon.EndAttackCallback(GetPlayerController().endSpecialAttack3));
		mAttacks[4].mChargeFx = mSuperAttackFxPrefab;
		mAttacks[4].mAttackScript = new Sita_SuperAttack();
		mAttacks[4].mAttackScript.initialize(mAttacks[4], transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);

		mAttacks[5] = createWeapon(Weapon.eType.kSita_Sun_Summon);

		// Both bow-throwing scripts get the hands the bows leave from and the two flight paths,
		// then copies of the bows she holds.
		Transform leftHand = GetBowHand(0);
		Transform rightHand = GetBowHand(1);
		if (mLeftBowPathRoot != null && mRightBowPathRoot != null)
		{
			mBowThrowAttack.setParams(leftHand, rightHand, mLeftBowPathRoot, mRightBowPathRoot);
			if (mSunSummonAttack != null)
			{
				mSunSummonAttack.setParams(leftHand, rightHand, mLeftBowPathRoot, mRightBowPathRoot);
			}
		}
		else
		{
			Debug.LogError("Sita: missing bow throw paths " + kLeftBowPathName + " / " + kRightBowPathName + "\n");
		}
		refreshThrownBows();

		HitBoxController hbc = GetComponent<HitBoxController>();
		hbc.registerCustomTriggerFunction("sita_bow_throw", bowThrow);
		hbc.registerCustomTriggerFunction("sita_bow_catch", bowCatch);

		selectDefaultAttack();

		mAttackEnemyTask.enableQuickAbort();

		// The aggregate stats and slots are synced only after all weapons exist.
		UpdateWeaponAggregateStatsData();
		SyncAttackSlots();
		SyncVanityAttack();

		setTrailVisibility(false);
	}

	/// <summary>
	/// Finds the twin bows, the bow paths and the trails by child name, so these names must match
	/// the model's hierarchy.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		GameObject leftBow = Utils.findChildRecurse(gameObject, kLeftBowName);
		GameObject rightBow = Utils.findChildRecurse(gameObject, kRightBowName);
		if (leftBow != null && rightBow != null)
		{
			mDefaultWeaponGOs.Add(leftBow);
			mDefaultWeaponGOs.Add(rightBow);
		}

		if (mLeftBowPathRoot == null)
		{
			GameObject go = Utils.findChildRecurse(gameObject, kLeftBowPathName);
			mLeftBowPathRoot = (go != null) ? go.transform : null;
		}
		if (mRightBowPathRoot == null)
		{
			GameObject go = Utils.findChildRecurse(gameObject, kRightBowPathName);
			mRightBowPathRoot = (go != null) ? go.transform : null;
		}

		mTrailRenderers = GetComponentsInChildren<TrailRenderer>(true);
	}

	/// <summary>
	/// Checked before base.Update so a weapon with no shots left never gets another frame of use.
	/// </summary>
	protected override void Update()
	{
		if (mCurWeapon != null && !mCurWeapon.canFire())
		{
			selectDefaultAttack();
		}

		base.Update();
	}

	protected override bool canAutoTarget()
	{
		return true;
	}

	/// <summary>
	/// Any weapon other than the default counts as a special attack.
	/// </summary>
	public override bool isDoingSpecialAttack()
	{
		return (mCurWeapon != mDefaultWeapon);
	}

	public override Weapon getSuperAttackWeapon()
	{
		return mAttacks[4];
	}

	/// <summary>
	/// Trail length in seconds of the streaks her bows leave; 0 clears the trail.
	/// </summary>
	public void setTrailTime(float time)
	{
		foreach (TrailRenderer trail in mTrailRenderers)
		{
			if (trail != null)
			{
				trail.time = time;
			}
		}
	}

	public void setTrailVisibility(bool bVisible)
	{
		foreach (TrailRenderer trail in mTrailRenderers)
		{
			if (trail != null)
			{
				trail.enabled = bVisible;
			}
		}
	}

	/// <summary>
	/// A new bow vanity changes the bows that get thrown.
	/// </summary>
	protected override void EquipWeaponVanity(VanityInfo vi)
	{
		base.EquipWeaponVanity(vi);
		refreshThrownBows();
	}

	protected override void UnequipWeaponVanity()
	{
		base.UnequipWeaponVanity();
		refreshThrownBows();
	}

	/// <summary>
	/// Builds Sita's alternate weapons; any other type returns null.
	/// </summary>
	protected override Weapon createWeapon(Weapon.eType type)
	{
		Weapon result = null;

		if (type == Weapon.eType.kSita_Sun_Summon)
		{
			AttackInfo attackInfo = AttackInfo.GetAttackInfo("sita_sun_summon");
			result = new Weapon(attackInfo, type, null, "SummonAttack", AnimationStates.sSummonAttack,
				new Weapon.BeginAttackCallback(GetPlayerController().beginOneShotAttack),
				new Weapon.EndAttackCallback(GetPlayerController().endOneShotAttack));
			result.setCancelable();
			result.mbRequiresTargetPos = false;

			mSunSummonAttack = new Sita_SunSummonAttack();
			result.mAttackScript = mSunSummonAttack;
			result.mAttackScript.initialize(result, transform, mAnimComponent, mNavMeshAgent, mWeaponJoint);
		}

		return result;
	}

	/// <summary>
	/// Animation event at the moment the bows leave her hands. Only the script whose throw is
	/// running acts on it; the launch projectiles take the weapon's current stats first.
	/// </summary>
	void bowThrow(string eventName, float time)
	{
		if (mBowThrowAttack != null)
		{
			mBowThrowAttack.refreshWeaponData();
			mBowThrowAttack.bowThrow(eventName, time);
		}
		if (mSunSummonAttack != null)
		{
			mSunSummonAttack.refreshWeaponData();
			mSunSummonAttack.bowThrow(eventName, time);
		}
	}

	void bowCatch(string eventName, float time)
	{
		if (mBowThrowAttack != null)
		{
			mBowThrowAttack.bowCatch(eventName, time);
		}
		if (mSunSummonAttack != null)
		{
			mSunSummonAttack.bowCatch(eventName, time);
		}
	}

	/// <summary>
	/// Gives both bow-throwing scripts fresh copies of the bows she currently holds.
	/// </summary>
	private void refreshThrownBows()
	{
		List<GameObject> bows = GetAllCurrentWeaponObjects();
		if (mBowThrowAttack != null)
		{
			mBowThrowAttack.refreshWeapons(bows);
		}
		if (mSunSummonAttack != null)
		{
			mSunSummonAttack.refreshWeapons(bows);
		}
	}

	/// <summary>
	/// The joint holding bow ix (0 left, 1 right): the bows themselves are swapped by vanity items,
	/// their joints stay. Falls back to the weapon joint, then to the character.
	/// </summary>
	private Transform GetBowHand(int ix)
	{
		if (ix < mDefaultWeaponGOs.Count && mDefaultWeaponGOs[ix] != null && mDefaultWeaponGOs[ix].transform.parent != null)
		{
			return mDefaultWeaponGOs[ix].transform.parent;
		}
		if (mWeaponJoint != null)
		{
			return mWeaponJoint.transform;
		}
		return transform;
	}
}
