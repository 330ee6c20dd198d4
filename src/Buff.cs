using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Timed player buff read from GameData/buffs.data.txt. Registered templates hold the data, and each
/// use gets a copy. While active a buff adds its attribute bonuses to the player's stats, shows an
/// icon on the local player's HUD, and can pass itself on to other players within its transfer
/// radius. Using a buff that is already active restarts its time.
/// </summary>
public class Buff
{
	public enum eType
	{
		kInvalid = -1,			// no buff (an attack that activates none)
		kArmorBuff = 0,
		kInvincibilityBuff,
		kDamageBuff,
		kGoldDropBuff,
		kExpBonusBuff,
		kCooldownRefreshBuff,
		kCooldownSpeedBuff,
		kRegenBuff,
		kHealBuff,
		kGoldBonusBuff,
		kShardBonusBuff,
		kRamaFireSummonDamageBuff,
		kMax					// unknown id
	}

	public enum eTransferType
	{
		kNone,					// stays with the player who got it
		kOnceWhenActivated,		// passed to the players in range at the moment it is used
		kAlwaysWhenActive		// passed to any player who comes in range while it is active
	}

	/// <summary>
	/// A fade of this length lets the active effect's particles die out after the buff ends.
	/// </summary>
	private const float kFxSoftKillTime = 2.0f;

	private static readonly Vector3 kFxOffset = new Vector3(0.0f, 3.0f, 0.0f);

	public eType			mType = eType.kInvalid;
	public string			mName;
	public string			mDescription;
	public string			mIcon;
	public float			mActiveTime;		// how long the buff lasts
	public string			mActiveFXPath;		// effect shown on the player while active
	public float			mTransferRadius;	// range in which other players receive it
	public eTransferType	mTransferActiveType = eTransferType.kNone;
	public Color			mColor = Color.white;	// HUD label and icon colour
	/// <summary>
	/// The buff's own number: the gold and experience multiplier for the bonus buffs, the heal
	/// percent of max health for the heal buff, and the value the subclasses read.
	/// </summary>
	public float			mValue;

	protected StatAttribute	mAttributeBonuses = new StatAttribute();

	protected float			mActiveTimeLeft;
	protected Transform		mParentT;			// the player carrying the buff
	protected string		mOwnerGUID;
	protected PlayerBase	mPlayer;
	protected GameObject	mFXGO;
	protected BuffIcon		mBuffIcon;
	protected bool			mbEffectStarted;
	/// <summary>
	/// A buff received from another player is not passed on again, so two players in range of each
	/// other don't hand the same buff back and forth.
	/// </summary>
	protected bool			mbReceivedByTransfer;

	private static Dictionary<eType, Buff> sBuffs = new Dictionary<eType, Buff>();

	/// <summary>
	/// Adds a stat bonus that counts while the buff is active; the same attribute given twice sums.
	/// </summary>
	public void AddAttributeBonus(StatAttribute.eAttributeType type, float value)
	{
		mAttributeBonuses.Add(type, value);
	}

	/// <summary>
	/// Zero while the buff is not active.
	/// </summary>
	public float GetBonusStatValue(StatAttribute.eAttributeType type)
	{
		if (!IsActive())
		{
			return 0.0f;
		}

		float value = 0.0f;
		foreach (StatAttribute.Attribute attr in mAttributeBonuses.GetAttributes())
		{
			if (attr.Type == type)
			{
				value += attr.Value;
			}
		}
		return value;
	}

	protected virtual void Copy(Buff b)
	{
		mType = b.mType;
		mName = b.mName;
		mDescription = b.mDescription;
		mIcon = b.mIcon;
		mActiveTime = b.mActiveTime;
		mActiveFXPath = b.mActiveFXPath;
		mTransferRadius = b.mTransferRadius;
		mTransferActiveType = b.mTransferActiveType;
		mColor = b.mColor;
		mValue = b.mValue;
		mAttributeBonuses = b.mAttributeBonuses;
	}

	/// <summary>
	/// Starts the buff on the given player, or restarts its time when it is already running.
	/// </summary>
	public void Use(Transform t, string guid, PlayerBase pb)
	{
		mParentT = t;
		mOwnerGUID = guid;
		mPlayer = pb;
		mbReceivedByTransfer = false;

		mActiveTimeLeft = mActiveTime;
		if (!mbEffectStarted)
		{
			StartEffect();
		}
		Heal();

		if (mTransferActiveType == eTransferType.kOnceWhenActivated)
		{
			TransferToPlayersInRange();
		}
	}

	/// <summary>
	/// Receives a buff from another player: it runs for whatever time the giver's buff has left
	/// (or keeps its own time if that is longer).
	/// </summary>
	public void Transfer(Buff originalBuff, Transform giverT, Transform t, string guid, PlayerBase pb)
	{
		mParentT = t;
		mOwnerGUID = guid;
		mPlayer = pb;
		mbReceivedByTransfer = true;

		mActiveTimeLeft = Mathf.Max(mActiveTimeLeft, originalBuff.mActiveTimeLeft);
		if (!mbEffectStarted && mActiveTimeLeft > 0.0f)
		{
			StartEffect();
			Heal();
		}
	}

	/// <summary>
	/// The heal buff heals mValue percent of max health on each use, as a health pickup of that
	/// value does.
	/// </summary>
	private void Heal()
	{
		if (mType == eType.kHealBuff && mPlayer != null)
		{
			mPlayer.pickupCollected(Pickup.eType.kHealth, (int)mValue);
		}
	}

	public virtual void Update(float deltaTime)
	{
		if (!IsActive())
		{
			return;
		}

		mActiveTimeLeft -= deltaTime;

		if (mBuffIcon != null && mActiveTime > 0.0f)
		{
			mBuffIcon.setPieValue(Mathf.Clamp01(mActiveTimeLeft / mActiveTime));
		}

		if (mActiveTimeLeft <= 0.0f)
		{
			End();
		}
		else if (mTransferActiveType == eTransferType.kAlwaysWhenActive)
		{
			TransferToPlayersInRange();
		}
	}

	public bool IsFinishedUsing()
	{
		return mActiveTimeLeft <= 0.0f;
	}

	private bool IsActive()
	{
		return mActiveTimeLeft > 0.0f;
	}

	/// <summary>
	/// Ends the buff at once: the time runs out, the effect fades, the HUD icon goes, and any
	/// invincibility it gave is taken back.
	/// </summary>
	public virtual void End()
	{
		mActiveTimeLeft = 0.0f;
		if (!mbEffectStarted)
		{
			return;
		}
		mbEffectStarted = false;

		if (mFXGO != null)
		{
			Utils.softKillFx(mFXGO, kFxSoftKillTime);
			mFXGO = null;
		}

		if (mBuffIcon != null)
		{
			mBuffIcon.RemoveFromHud();
			mBuffIcon = null;
		}

		if (mType == eType.kInvincibilityBuff && mPlayer != null)
		{
			mPlayer.SetInvincible(false);
		}
	}

	protected virtual void StartEffect()
	{
		mbEffectStarted = true;

		if (!string.IsNullOrEmpty(mActiveFXPath) && mParentT != null)
		{
			GameObject prefab = Resources.Load(mActiveFXPath) as GameObject;
			if (prefab != null)
			{
				mFXGO = Utils.spawnOneShotPrefabWithParent(prefab, mParentT, kFxOffset, Vector3.zero, 0.0f);
			}
		}

		if (mPlayer != null)
		{
			if (mPlayer.IsLocalPlayer())
			{
				HUDWindow hud = UIManager.GetInstance().GetHUDWindow();
				if (hud != null)
				{
					mBuffIcon = hud.AddBuff(this);
					if (mBuffIcon.mIcon != null && !string.IsNullOrEmpty(mIcon))
					{
						mBuffIcon.mIcon.spriteName = mIcon;
					}
				}
			}

			if (mType == eType.kInvincibilityBuff)
			{
				mPlayer.SetInvincible(true);
			}
		}
	}

	/// <summary>
	/// Hands this buff to every other player within the transfer radius who doesn't already carry
	/// it. A buff that was itself received by transfer is not passed on.
	/// </summary>
	private void TransferToPlayersInRange()
	{
		if (mbReceivedByTransfer || mTransferRadius <= 0.0f || mParentT == null)
		{
			return;
		}

		float radiusSq = mTransferRadius * mTransferRadius;
		foreach (PlayerController pc in PlayerManager.GetInstance().GetPlayerControllers())
		{
			PlayerBase other = pc.getPlayerBase();
			if (other == null || other == mPlayer || other.isDead())
			{
				continue;
			}
			if (other.HasBuff(mType) != null && mTransferActiveType == eTransferType.kAlwaysWhenActive)
			{
				continue;
			}
			if (Utils.distanceSquared(mParentT.position, other.transform.position) <= radiusSq)
			{
				other.TransferBuff(mParentT, this);
			}
		}
	}

	/// <summary>
	/// Raises a zero or negative active time to 0.0001 so every use still runs one update and ends.
	/// A type registered again replaces the earlier template.
	/// </summary>
	public static void Register(Buff b)
	{
		if (b.mActiveTime <= 0.0f)
		{
			b.mActiveTime = 0.0001f;
		}

		sBuffs[b.mType] = b;
	}

	/// <summary>
	/// Builds the subclass for the type and copies the registered template into it. A type with no
	/// template gives a buff of that type with default values.
	/// </summary>
	public static Buff GetNewBuff(eType t)
	{
		Buff temp = GetBuffFromType(t);
		Buff template;
		if (sBuffs.TryGetValue(t, out template))
		{
			temp.Copy(template);
		}
		else
		{
			Debug.LogError("Missing buff from type: " + t + "\n");
			temp.mType = t;
			temp.mActiveTime = 0.0001f;
		}
		return temp;
	}

	/// <summary>
	/// Unknown ids give kMax, which has no template.
	/// </summary>
	public static eType GetTypeFromID(string id)
	{
		switch (id)
		{
			case "armorbuff":
				return eType.kArmorBuff;
			case "invincibilitybuff":
				return eType.kInvincibilityBuff;
			case "damagebuff":
				return eType.kDamageBuff;
			case "golddropbuff":
				return eType.kGoldDropBuff;
			case "expbonusbuff":
				return eType.kExpBonusBuff;
			case "cooldownrefreshbuff":
				return eType.kCooldownRefreshBuff;
			case "cooldownspeedbuff":
				return eType.kCooldownSpeedBuff;
			case "regenbuff":
				return eType.kRegenBuff;
			case "healbuff":
				return eType.kHealBuff;
			case "goldbonusbuff":
				return eType.kGoldBonusBuff;
			case "shardbonusbuff":
				return eType.kShardBonusBuff;
			case "rama_fire_summon_damagebuff":
				return eType.kRamaFireSummonDamageBuff;
		}
		Utils.Assert(false, "Couldn't find buff with id: " + id + "\n");
		return eType.kMax;
	}

	private static Buff GetBuffFromType(eType t)
	{
		switch (t)
		{
			case eType.kGoldDropBuff:
				return new GoldBuff();
			case eType.kCooldownRefreshBuff:
			case eType.kCooldownSpeedBuff:
				return new CooldownBuff();
			case eType.kShardBonusBuff:
				return new ShardBuff();
		}
		return new Buff();
	}
}
