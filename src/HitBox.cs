/*
 * Holds the damage data for one hitbox, copied from a weapon, and works out the damage when a hit
 * is resolved. SetDataFromWeapon fills the fields and can arm a repeat-damage timer from the
 * attack's hitbox delay. When the timer runs out, Update raises the apply flag. GetRepeatDamage
 * then pays out damage and re-arms the timer, and the next Update clears the flag. init must run
 * before restoreLayer, or the layer it restores is whatever miOrigLayer held before.
 */
using UnityEngine;

public class HitBox : MonoBehaviour
{
	public enum eType 
	{
		kAttack,
		kGuard,
		kBody
	};				// type of hitbox

	public int		ID;							// unique id
	public eType	BoxType;					// type of hitbox

	/// <summary>
	/// Weapon damage and heal percent for the current swing; both are zero after ResetHitbox.
	/// </summary>
	private int		mDamage					= 0;		
	private int		mHealPercent			= 0;

	/// <summary>
	/// mDamageMultiplier scales the summed damage, while mBaseDamageMultiplier scales only the stat
	/// damage.
	/// </summary>
	private float	mDamageMultiplier		= 1.0f;
	private float	mBaseDamageMultiplier	= 1.0f;
	
	private Weapon	mWeapon					= null;
	private StatAttribute.AggregateData mAggregateStatsData = null;

	private int		miOrigLayer;
	/// <summary>
	/// Counts down in Update while positive; only SetDataFromWeapon and GetRepeatDamage set it to a
	/// value above zero.
	/// </summary>
	private float	mfRepeatDamageTimer		= 0f;
	private bool    mbApplyRepeatDamage     = false;
	private bool	mbRepeatDamageWasApplied = false;

	public void init()
	{
		miOrigLayer = gameObject.layer;
	}

	void Start() 
	{
	
	}

	void Update()
	{
		// Once the timer expires, repeat damage becomes available and stays available until a
		// GetRepeatDamage call is followed by the next Update.
		if(mfRepeatDamageTimer > 0)
		{
			mfRepeatDamageTimer -= Time.deltaTime;
			if(mfRepeatDamageTimer <= 0)
			{
				mbApplyRepeatDamage = true;
				mbRepeatDamageWasApplied = false;
				mfRepeatDamageTimer = 0;
			}
		}
		
		if(mbRepeatDamageWasApplied)
		{
			mbApplyRepeatDamage = false;
		}
	}
	
	public void enable()
	{
		if (gameObject != null)
		{
			gameObject.SetActive(true);
		}
	}
	
	public void disable()
	{
		if (gameObject != null)
		{
			gameObject.SetActive(false);		
		}
	}

	/// <summary>
	/// Clears the weapon-derived data and the repeat-damage timer; the multipliers, stat data and
	/// mbRepeatDamageWasApplied keep their values.
	/// </summary>
	public void ResetHitbox()
	{
		mDamage					= 0;		
		mHealPercent			= 0;
		mWeapon					= null;
		
		mbApplyRepeatDamage		= false;
		mfRepeatDamageTimer		= 0;
	}

	public void SetDataFromWeapon(Weapon w, StatAttribute.AggregateData aggregateData = null)
	{
		if (w != null)
		{
			mAggregateStatsData			= aggregateData;

			mWeapon						= w;
			mDamage						= w.GetDamage();
			mDamageMultiplier			= mWeapon.mAttackInfo.mDamageMultiplier;
			mBaseDamageMultiplier		= mWeapon.mAttackInfo.mBaseDamageMultiplier;
			mHealPercent				= w.GetHealPercent();

			// If the delay is not positive, the timer keeps whatever value it already had.
			if(mWeapon.mAttackInfo != null && mWeapon.mAttackInfo.mHitBoxDelay > 0)
			{
				mfRepeatDamageTimer			= mWeapon.mAttackInfo.mHitBoxDelay;
			}
		}
		else
		{
			ResetHitbox();
		}
	}

	public void SetDamageMultiplier( float val )
	{
		mDamageMultiplier = val;
	}
	
	public string GetWeaponID()
	{
		if (mWeapon != null) 
		{
			return mWeapon.mAttackInfo.mID;
		}
		
		return string.Empty;
	}
	
	public AttackInfo GetAttackInfo()
	{
		if(mWeapon != null)
		{
			return mWeapon.mAttackInfo;
		}
		
		return null;
	}

	public Weapon GetWeapon()
	{
		return mWeapon;
	}

	public int GetDamage()
	{
		bool crit;
		return GetDamage(out crit);
	}

    //crit return value is only valid if aggregate stat data is set on the hitbox.
	public int GetDamage( out bool crit )
	{
       	float dmg = mDamage;
		crit = false;

		//if the entity has stats attached, add/multiply in the entity stat effects
		if (mAggregateStatsData != null)
		{
			float statsDamage = mAggregateStatsData.mfDamage;
			
			//scale the weapon base damage by the multiplier
			statsDamage *= mBaseDamageMultiplier;
			
			//add on base entity stats
			dmg += statsDamage;
			
			//do we have crit
			dmg *= mDamageMultiplier;
			float critChance = mAggregateStatsData.mfCriticalPercent / 100.0f;
			// A critical percent of 25 gives a chance of 0.25; a percent of 0 can still crit when
			// Random.value returns exactly 0.
			crit = (Random.value <= critChance);
			if (crit)
			{
				dmg *= 1.5f;
			}
		}
		else
		{
			// Without stats, rounds half up for positive values, so 10 times 1.25 gives 12.5 plus
			// 0.5, which truncates to 13.
			dmg = (int)((float)dmg * mDamageMultiplier + 0.5f);
		}
		
		if (DebugCheats.printHitboxDamage) Debug.Log("Attack: " + mWeapon.mAttackInfo.mID + " | Damage: " + dmg + " | "+ (crit ? "CRITICAL" : "no crit"));

		return (int)dmg;
	}

	/// <summary>
	/// Returns 0 unless the repeat timer has expired; each payout re-arms the timer for the next
	/// interval.
	/// </summary>
	public int GetRepeatDamage()
	{
		if(mbApplyRepeatDamage)
		{
			mbRepeatDamageWasApplied = true;

			if(mWeapon.mAttackInfo != null && mWeapon.mAttackInfo.mHitBoxDelay > 0)
			{
				mfRepeatDamageTimer = mWeapon.mAttackInfo.mHitBoxDelay;
			}
			return GetDamage();
		}
		return 0;
	}

	public int GetHealPercent()
	{
		return mHealPercent;
	}

	public int GetHitEnergy(float distance)
	{
		if(mWeapon != null)
		{
			return mWeapon.mAttackInfo.getHitEnergy(distance);
		}
		// Without a weapon, the hit energy defaults to 1.
		return 1;
	}
	
	public Weapon.eHitType GetDamageType()
	{
		if(mWeapon != null)
		{
			return mWeapon.mAttackInfo.mDamageType;
		}
		return Weapon.eHitType.kNormal;
	}
	
	public Weapon.eType GetWeaponType()
	{
		if(mWeapon != null)
		{
			return mWeapon.mAttackInfo.mWeaponType;
		}
		else
		{
			return Weapon.eType.kNone;
		}
	}
	
	public float GetConfusionSpellDuration()
	{
		if (mWeapon != null)
		{
			return mWeapon.mAttackInfo.mConfusionSpellDuration;
		}
		
		return 0f;
	}
	
	public Vector3 GetDir()
	{
		return Vector3.zero;
	}

	public void setLayer(int layer)
	{
		gameObject.layer = layer;
	}

	public void restoreLayer()
	{
		gameObject.layer = miOrigLayer;
	}
}
