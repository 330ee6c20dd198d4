/*
 * Describes one attack's tuning data and keeps a static registry of attacks. Register stores each
 * AttackInfo by mID and also groups it by mToyType, so it must run before GetAttackInfo or
 * GetAllAttackInfoForToyType can find that attack. Hit energy comes from mHitEnergyTable, where
 * each entry gives a value for hits up to its distance.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackInfo {
	/// <summary>
	/// Default of mUnlockedByValue, marking that no unlock value was set.
	/// </summary>
	public const int kUnlockedByValueInvalid = int.MinValue;
	
	//Saved vars
	public string mID;
	public int mSaveID;

	//Attack data
	public string mName;
	public string mDescription;
	public string mAnimName;
	public string mIcon;
	public int mDamage;
	public int mHealPercent;
	public int mDamageOverTime;
	public float mDamageOverTimeInterval;
	public float mDamageOverTimeDuration;
    public float mContagionRadius;
    public int mContagionLayers;
    public float mConfusionSpellDuration;
	public string mDamageOverTimeFx;
	public Color mDamageOverTimeColorTint = Color.black;
	public Weapon.eType mWeaponType;
	public Weapon.eHitType mDamageType;
	public float mDamagePushBackDistance;
	public float mRange;
	public float mMinRange;
	public float mShockwaveSize;
	public float mDetectEnemiesRange;
	public float mProjectileFireTime;
	public float mProjectileSpeed;
	public float mProjectileChargeTime;
	public string mProjectilePrefab;
	public List<AttackInfo.HitEnergyEntry> mHitEnergyTable = new List<AttackInfo.HitEnergyEntry>();
	
	public float mChargeTimer;
	public float mDeathTimer;
	public float mAttackDuration;
	public float mMoveSpeedMultiplier;
	public float mEnemySleepDuration = 3.0f;
	public float mEnemyFreezeDuration = 3.0f;
	
	//Price and unlocking
	public int mUnlockedByValue = kUnlockedByValueInvalid;
	public string mUnlockedBy;
	public int mPrice;
	public bool mUpgradable; // True if this attack can be upgraded.
	public int mUpgradePrice;

    public bool mDefaultAttack;  // If false, the attack counts as a special attack.

    public float mDashDistance;

    public float mHitBoxDelay;

    public string mStartSfxMin;
    public string mStartSfxMax;
    public string mProjectileFireSfxMin;
    public string mProjectileFireSfxMax;

    public List<string> mProjectilePrefabs = new List<string>();
    public List<string> mProjectileJoints = new List<string>();
    public float mOrbitRadius;

	//Player power ups
	public ToyManager.eToy mToyType = ToyManager.eToy.None;
	public float mDamageMultiplier = 1.0f;
	public float mBaseDamageMultiplier = 1.0f;
    public Buff.eType mActivateBuff = Buff.eType.kInvalid;
	
	//Hit effects
	public Dictionary<int, string> mEffectMap = new Dictionary<int, string>(); //Map between effect types and FX prefab
	
	private static Dictionary<string, AttackInfo> mAttackInfos = new Dictionary<string, AttackInfo>();
    static private Dictionary<ToyManager.eToy, List<AttackInfo>> mToyAttackInfoMap = new Dictionary<ToyManager.eToy, List<AttackInfo>>();
	
	/// <summary>
	/// One row of the hit energy table: miValue applies to hits at distance mfDistance or closer.
	/// </summary>
	public struct HitEnergyEntry {
		public float mfDistance;
		public int miValue;
		
	}

	/// <summary>
	/// A float.MaxValue distance matches any hit, so this row yields 1 whenever no tighter row
	/// applies.
	/// </summary>
	public void addDefaultHitEnergyEntry() {
		HitEnergyEntry entry = new HitEnergyEntry();
		entry.mfDistance = float.MaxValue;
		entry.miValue = 1;
		mHitEnergyTable.Add(entry);
	}
	
	/// <summary>
	/// Picks the row with the smallest mfDistance still at or above distance; on equal distances
	/// the later row wins. With rows 5→3, 10→2 and the default, distance 7 skips 5, takes 10 and
	/// returns 2, while distance 20 falls to the default's 1. An empty table returns 0.
	/// </summary>
	public int getHitEnergy(float distance) {
		int retVal = 0;
		float minVal = float.MaxValue;
		foreach(AttackInfo.HitEnergyEntry entry in mHitEnergyTable) {
			if((entry.mfDistance <= minVal) &&(distance <= entry.mfDistance)) {
				minVal = entry.mfDistance;
				retVal = entry.miValue;
			}
		}
		return retVal;	
	}

	public static void Register(AttackInfo ai)
	{
        // Dictionary.Add throws on a duplicate mID before the toy list is touched, so a repeat
        // leaves the toy map unchanged.
        mAttackInfos.Add(ai.mID, ai);

        List<AttackInfo> toyList = null;
        if(!mToyAttackInfoMap.TryGetValue(ai.mToyType, out toyList))
        {
            toyList = new List<AttackInfo>();
            mToyAttackInfoMap[ai.mToyType] = toyList;
        }
        toyList.Add(ai);
	}

    public static AttackInfo GetAttackInfo(string attackID)
    {
        if(mAttackInfos.ContainsKey(attackID))
        {
            return mAttackInfos[attackID];
        }

        //Otherwise assert
        Utils.Assert(false, "Couldn't find attack info for: " + attackID + "\n");
        // An unknown ID asserts and then yields null.
        return null;
    }

    public static List<AttackInfo> GetAllAttackInfoForToyType(ToyManager.eToy toy)
    {
        List<AttackInfo> toyList = null;
        if(!mToyAttackInfoMap.TryGetValue(toy, out toyList))
        {
        }
        // Null when no attack was registered for that toy; otherwise the registry's own list, so
        // changes to it affect later lookups.
        return toyList;
    }
};
