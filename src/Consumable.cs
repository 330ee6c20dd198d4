using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for timed consumables: each use runs active time, then charge time, and only then can be
/// used again. Registered templates hold the data, and per-use instances are copies.
/// </summary>
public class Consumable
{
	public enum eType
	{
		kNone = 0,		// default None, not valid
		kBerserkPotion,
		kFireGod,
		kHealthPotion,
		kInvinciblePotion,
		kMax
	}
	
	public eType	mType;				// type
	public string	mName;				// name of consumable
	public string	mDescription;		// how does it affect the world?
	public string	mIcon;
	public int 		mPrice;				// how much the item costs
	public float	mActiveTime;		// how long the effect is active
	public float	mChargeTime;		// how long it takes to be usable again
	public string	mShopAssetPath;		// path to shop asset
	public float	mShopScale;			// how much to scale the shop art

	protected float 	mActiveTimeLeft;	// how long until the effect is gone
	protected Transform	mParentT;			// the player
	protected int		mSlotID;			// slots 1-3 used to figure out which anim to play
	protected GameObject mFXGO;				// effect game object
	protected float		mChargeTimeLeft;	// how long until we can use it agains
	
	protected static int guid = 0;  //guid to increment for debugging purposes
	
	protected void Copy(Consumable c)
	{
		mType = c.mType;
		mName = c.mName;
		mDescription = c.mDescription;
		mIcon = c.mIcon;
		mPrice = c.mPrice;
		mActiveTime = c.mActiveTime;
		mChargeTime = c.mChargeTime;
		mShopAssetPath = c.mShopAssetPath;
		mShopScale = c.mShopScale;
	}
	
	/// <summary>
	/// Empties the template registry, so every type must be registered again before lookups work.
	/// </summary>
	public static void StartSwitchLevel()
	{
		sConsumables.Clear();
	}
	
	public static string GetConsumableIcon(eType t)
	{
		if (sConsumables.ContainsKey(t) == false)
			Utils.Assert(sConsumables.ContainsKey(t), "Missing consumable from type: " + t + "\n");
			
		return sConsumables[t].mIcon;
	}
	
	/// <summary>
	/// Builds the subclass for the type and copies the template's data into it. Runtime timers
	/// start at zero, so the new instance is usable at once.
	/// </summary>
	public static Consumable GetNewConsumable(eType t)
	{
		if (sConsumables.ContainsKey(t) == false)
			Utils.Assert(sConsumables.ContainsKey(t), "Missing consumable from type: " + t + "\n");
		
		Consumable temp = GetConsumableFromType(t);
		temp.Copy(sConsumables[t]);
		
		return temp;
	}
	
	public bool IsFinishedUsing()
	{
		return (mChargeTimeLeft <= 0.0f && mActiveTimeLeft <= 0.0f);
	}
	
	private bool IsActive()
	{
		return (mActiveTimeLeft > 0.0f);
	}
	
	/// <summary>
	/// Charge only counts down once the active time is over. Going under zero ends the effect in
	/// that frame, and the charge is clamped to 0.
	/// </summary>
	public virtual void Update(float deltaTime)
	{
		if (IsActive() == true)
		{
			mActiveTimeLeft -= deltaTime;
			if (mActiveTimeLeft <= 0.0f)
				FinishedUsing();
		}
		else if (mChargeTimeLeft > 0.0f)
		{
			mChargeTimeLeft -= deltaTime;
			if (mChargeTimeLeft < 0.0f)
				mChargeTimeLeft = 0.0f;
		}
	}
	
	public float GetChargeTimeLeft()
	{
		return mChargeTimeLeft;
	}
	
	/// <summary>
	/// Ignored while active or charging, so repeated taps cannot restart the effect.
	/// </summary>
	public void Use(Transform t, int slotID)
	{
		if (mChargeTimeLeft <= 0.0f && mActiveTimeLeft <= 0.0f)
		{
			mParentT = t;
			mSlotID = slotID;
			StartUsing();
		}
	}
	
	public virtual void StartUsing()
	{
		mActiveTimeLeft = mActiveTime;
	}
	
	/// <summary>
	/// Subclasses must call this before undoing their own effect. It detaches from the player,
	/// fades the effect over 2 seconds and starts the recharge.
	/// </summary>
	public virtual void FinishedUsing()
	{
		mParentT = null;
		if (mFXGO != null)
		{
			Utils.softKillFx(mFXGO, 2.0f);
			mFXGO = null;
		}
		mChargeTimeLeft = mChargeTime;
	}
	
	/// <summary>
	/// Raises zero or negative times to 0.0001 so every use still runs one update and reaches
	/// FinishedUsing. A type registered twice makes Dictionary.Add throw.
	/// </summary>
	public static void Register(Consumable cd)
	{
		if (cd.mActiveTime <= 0.0f)
			cd.mActiveTime = 0.0001f;
		
		if (cd.mChargeTime <= 0.0f)
			cd.mChargeTime = 0.0001f;
			
		sConsumables.Add(cd.mType, cd);
	}
	
	public static List<eType> GetAllConsumables()
	{
		return new List<eType>(sConsumables.Keys);
	}
	
	/// <summary>
	/// Unknown ids assert and return kMax, which has no template.
	/// </summary>
	public static eType GetTypeFromID(string id)
	{
		switch (id)
		{
			case "berserkpotion":
				return eType.kBerserkPotion;
			case "firegod":
				return eType.kFireGod;				
			case "healthpotion":
				return eType.kHealthPotion;
			case "invinciblepotion":
				return eType.kInvinciblePotion;
				
		}
		Utils.Assert(false, "Couldn't find consumable with id: " + id + "\n");
		return eType.kMax;
	}
	
	/// <summary>
	/// Returns null for kNone and kMax.
	/// </summary>
	private static Consumable GetConsumableFromType(eType t)
	{
		Consumable temp = null;
		switch(t)
		{
			case eType.kBerserkPotion:
				temp = new BerserkPotionConsumable();
				break;
			case eType.kFireGod:
				temp = new FireGodConsumable();
				break;
			case eType.kHealthPotion:
				temp = new HealthPotionConsumable();
				break;
			case eType.kInvinciblePotion:
				temp = new InvinciblePotionConsumable();
				break;
		}
		return temp;
	}
	
	private static Dictionary<eType, Consumable> sConsumables = new Dictionary<Consumable.eType, Consumable>();
}
