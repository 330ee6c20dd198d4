using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The enemy AI data model. DataFileParser fills the maps from GameData/LogicCore/*.logicinfo.txt:
/// states first (cool-off timers, attack and idle states), then the behaviors that list those
/// states by name, then one logic info that names its behaviors and its animation states. Every
/// LogicCore sharing a logic id reads the same objects.
/// </summary>
public static class EnemyLogicTypes
{
	/// <summary>
	/// Key of the behavior a logic info starts with, when its line names no event.
	/// </summary>
	public const string kDefaultBehavior = "defaultBehavior";

	/// <summary>
	/// One hit react list per Weapon.eHitType, kNormal to kMax; the parser clamps to this range.
	/// </summary>
	public const int kHitReactTableSize = (int)Weapon.eHitType.kMax + 1;

	// Attack behaviors carry no scan frequency line in the data; these are their scan delays.
	public const float kDefaultCombatScanFrequency = 0.5f;
	public const float kDefaultIdleScanFrequency = 1.0f;

	public enum TargetType
	{
		None,
		Player,
		Enemy,
		Npc,
		UserType,
		Custom
	}

	public enum IdleType
	{
		Stationary,
		RandomWalk,
		Patrol,
		Spawn,
		Horde,
		WaitForEvent,
		Teleport,
		Death,
		DirectedWalk,
		Turret,
		Follow,
		Timer
	}

	public enum AttackType
	{
		Melee,
		Range,
		Dash
	}

	public enum SequenceType
	{
		Random,
		Loop,
		PingPong,
		Event
	}

	/// <summary>
	/// When a state message applies: setparam messages are sent when a task stops for the matching
	/// reason; getparam messages with CancelOnEquals cancel a task when the stored value matches.
	/// </summary>
	public enum MessageConditionals
	{
		OnExit,
		OnCancel,
		Aborted,
		CancelOnEquals
	}

	public enum CustomTargetSearchType
	{
		Closest,
		Random
	}

	public static Dictionary<string, LogicInfo> sLogicInfoMap = new Dictionary<string, LogicInfo>();
	public static Dictionary<string, AttackState> sAttackStates = new Dictionary<string, AttackState>();
	public static Dictionary<string, IdleState> sIdleStates = new Dictionary<string, IdleState>();
	public static Dictionary<string, IntroBehavior> sIntroBehaviors = new Dictionary<string, IntroBehavior>();
	public static Dictionary<string, IdleBehavior> sIdleBehaviors = new Dictionary<string, IdleBehavior>();
	public static Dictionary<string, FollowBehavior> sFollowBehaviors = new Dictionary<string, FollowBehavior>();
	public static Dictionary<string, FleeBehavior> sFleeBehaviors = new Dictionary<string, FleeBehavior>();
	public static Dictionary<string, AttackBehavior> sAttackBehaviors = new Dictionary<string, AttackBehavior>();
	public static Dictionary<string, CoolOffTimer> sCoolOffTimerMap = new Dictionary<string, CoolOffTimer>();

	public class CoolOffTimer
	{
		public string mName;
		// Animator.StringToHash of the name.
		public int mId;
		public float mfDuration;
	}

	public class StateMessage
	{
		public string mName;
		public int mValue;
		public MessageConditionals mCondition;
	}

	public class SpawnInfo
	{
		// Hash of the animation state's short name; Task_Spawn maps it through mAnimationStatesMap.
		public int miAnimationState;
		// Normalized time into the spawn animation at which the spawn happens.
		public float miSpawnTime;
		public string mSpawnFromChildName;
		public string mWaveEndEvent;
	}

	public class AttackState
	{
		public string mName;
		public bool mbNeedsToBeResolved;
		public string mAttackInfoId;
		public AttackType meType;
		// Animation state hashes as parsed; resolveAllData turns them into the logic info's
		// animation state entries (the values of the Animator's state parameter).
		public int[] miAnimationStates;
		public int[] miLocomotionStates;
		public float mfMovementSpeed;
		public float mfWeight = 1.0f;
		public float mfTimeOut;
		public float[] mfTimeOutRange;
		public float mfEasyModeMultiplier = 1.0f;
		public float mfNormalModeMultiplier = 1.0f;
		public float mfHardModeMultiplier = 1.0f;
		public string mSendEventName;
		public float mfSendEventTime;
		public string mSendEventTag;
		public bool mbMoveWithinRange;
		public bool mbCanInterruptHitReact;
		public int miHitEnergyMod;
		public CoolOffTimer mCoolOffTimer;
		public float mfTrackTargetTime;
		public float mfTrackTargetSpeed;
		public float mfTargetLeadDistance;
		public List<StateMessage> mSetParamMessage = new List<StateMessage>();
		public List<StateMessage> mGetParamMessage = new List<StateMessage>();
	}

	public class IdleState
	{
		public string mName;
		public bool mbNeedsToBeResolved;
		public string mAttackInfoId;
		public IdleType meType;
		public SequenceType meSequenceType = SequenceType.Loop;
		// Animation state hashes as parsed; resolveAllData turns them into entries.
		public int[] miAnimationStates;
		// Full-path hash ("Base Layer." + name), compared with the Animator's current state.
		public int miEndAnimationState;
		public float mfMovementSpeed;
		public float mfTimeOut;
		public float[] mfTimeOutRange;
		public float mfEasyModeMultiplier = 1.0f;
		public float mfNormalModeMultiplier = 1.0f;
		public float mfHardModeMultiplier = 1.0f;
		public List<TargetType> meTargetTypes = new List<TargetType>();
		public string mGameObjectTargetTag;
		public CustomTargetSearchType mCustomTargetType;
		public string mWaveEndEvent;
		public bool mWaveEndEventAddToTriggeredQueue;
		public bool mbHoldAnimState;
		public string mTimerName;
		public List<SpawnInfo> mSpawnInfos = new List<SpawnInfo>();
		public string mSendEventName;
		public float mfSendEventTime;
		public string mSendEventTag;
		public float mfMaxDistance;
		public float mfMinDistance;
		public float mfDistanceToStop;
		public float mfTrackTargetTime;
		public float mfTrackTargetSpeed;
		public float mfTargetLeadDistance;
		public List<StateMessage> mSetParamMessage = new List<StateMessage>();
		public List<StateMessage> mGetParamMessage = new List<StateMessage>();

		public float getGameDifficultyModifier(Level.eDifficulty difficulty)
		{
			if (difficulty == Level.eDifficulty.kEasy)
			{
				return mfEasyModeMultiplier;
			}
			else if (difficulty == Level.eDifficulty.kHard)
			{
				return mfHardModeMultiplier;
			}

			return mfNormalModeMultiplier;
		}
	}

	public class IntroBehavior
	{
		public string mName;
		public List<IdleState> mIdleStates = new List<IdleState>();
	}

	public class IdleBehavior
	{
		public string mName;
		public List<IdleState> mIdleStates = new List<IdleState>();
		public SequenceType meSequenceType = SequenceType.Loop;
		public float mfRadius;
		// 0 loops forever.
		public int miLoopCount;
		public string mStartEvent;
		public string mStopEvent;
	}

	/// <summary>
	/// How far a follower may stray from its target. The override radii replace the normal ones
	/// while the override is on, when the data gave them.
	/// </summary>
	public class Leash
	{
		public float mfMinRadius;
		public float mfMaxRadius;
		public float mfAbortRadius;
		public float mfOverrideMinRadius;
		public float mfOverrideMaxRadius;
		public float mfOverrideAbortRadius;
		public bool mbOverrideEnabled;

		public void EnableOverride(bool toggle)
		{
			mbOverrideEnabled = toggle;
		}

		public float GetMinRadius()
		{
			return (mbOverrideEnabled && mfOverrideMinRadius > 0) ? mfOverrideMinRadius : mfMinRadius;
		}

		public float GetMaxRadius()
		{
			return (mbOverrideEnabled && mfOverrideMaxRadius > 0) ? mfOverrideMaxRadius : mfMaxRadius;
		}

		public float GetAbortRadius()
		{
			return (mbOverrideEnabled && mfOverrideAbortRadius > 0) ? mfOverrideAbortRadius : mfAbortRadius;
		}
	}

	public class FollowBehavior
	{
		public string mName;
		public List<IdleState> mIdleStates = new List<IdleState>();
		public List<TargetType> meTargetTypes = new List<TargetType>();
		public Leash mLeash;
	}

	public class FleeBehavior
	{
		public string mName;
		// Index 0 is the proximity flee state, index 1 the health-drop flee state.
		public IdleState[] mIdleStates = new IdleState[2];
		public List<TargetType> meTargetTypes = new List<TargetType>();
		public float mfMinDistance;
		public float mfMaxDistance;
		public float mfHealthDropPercent;
	}

	public class AttackBehavior
	{
		public string mName;
		public List<AttackState> mAttackStates = new List<AttackState>();
		// Combat idle states, played while no attack is valid.
		public List<IdleState> mIdleStates = new List<IdleState>();
		public List<TargetType> meTargetTypes = new List<TargetType>();
		public string mUserTypeTarget;
		public float mfRadius;
		public float mfAbortRadius;
		public float mfCombatScanFrequency = kDefaultCombatScanFrequency;
		public float mfIdleScanFrequency = kDefaultIdleScanFrequency;
	}

	public class HitReactEntry
	{
		// The least hit energy that plays this react.
		public int miEnergyThreshold;
		// Animation state entry of the react.
		public int miHitReactState;
		public Weapon.eHitType meRemappedReactType;
	}

	public class HitReactEntryList : List<HitReactEntry>
	{
	}

	public class LogicInfo
	{
		public string mName;
		public string mUserType;
		public bool mbNeedsToBeResolved;
		// Behaviors by the event that switches to them; kDefaultBehavior is the starting one.
		public Dictionary<string, IntroBehavior> mIntroBehaviors = new Dictionary<string, IntroBehavior>();
		public Dictionary<string, IdleBehavior> mIdleBehaviors = new Dictionary<string, IdleBehavior>();
		public Dictionary<string, FollowBehavior> mFollowBehaviors = new Dictionary<string, FollowBehavior>();
		public Dictionary<string, FleeBehavior> mFleeBehaviors = new Dictionary<string, FleeBehavior>();
		public Dictionary<string, AttackBehavior> mAttackBehaviors = new Dictionary<string, AttackBehavior>();
		// Short-name hash to entry, and entry to full-path hash.
		public Dictionary<int, int> mAnimationStatesMap = new Dictionary<int, int>();
		public Dictionary<int, int> mAnimationStatesReverseMap = new Dictionary<int, int>();
		public HitReactEntryList[] mHitReactTable = new HitReactEntryList[kHitReactTableSize];
		public List<KeyValuePair<float, string>> mHealthTriggerThresholds;
		public int miDefaultState;
		// 0 or less: no death animation.
		public int miDeathState;
		public float mfDeathStateTimeOut;
		public float mfDeathTimer;
		public float mAbortMovementSpeed;
		// Layer mask of the projectile layers that damage this enemy.
		public int mEnemyTypes;
		public float mConfusionSpellMultiplier = 1.0f;

		public IntroBehavior getDefaultIntroBehavior()
		{
			IntroBehavior behavior;
			mIntroBehaviors.TryGetValue(kDefaultBehavior, out behavior);
			return behavior;
		}

		public IdleBehavior getDefaultIdleBehavior()
		{
			IdleBehavior behavior;
			mIdleBehaviors.TryGetValue(kDefaultBehavior, out behavior);
			return behavior;
		}

		public FollowBehavior getDefaultFollowBehavior()
		{
			FollowBehavior behavior;
			mFollowBehaviors.TryGetValue(kDefaultBehavior, out behavior);
			return behavior;
		}

		public FleeBehavior getDefaultFleeBehavior()
		{
			FleeBehavior behavior;
			mFleeBehaviors.TryGetValue(kDefaultBehavior, out behavior);
			return behavior;
		}

		public AttackBehavior getDefaultAttackBehavior()
		{
			AttackBehavior behavior;
			mAttackBehaviors.TryGetValue(kDefaultBehavior, out behavior);
			return behavior;
		}

		/// <summary>
		/// Picks the react for a hit: of the entries listed for the hit type, the one with the
		/// highest energy threshold that the hit energy reaches. Returns false when the hit
		/// reaches none, so the enemy shrugs the hit off.
		/// </summary>
		public bool getHitReactData(Weapon.eHitType hitType, int damage, int hitEnergy, out int animState, out Weapon.eHitType reactType)
		{
			animState = -1;
			reactType = hitType;

			HitReactEntryList entries = mHitReactTable[Mathf.Clamp((int)hitType, 0, kHitReactTableSize - 1)];
			if (entries == null)
			{
				return false;
			}

			HitReactEntry best = null;
			foreach (HitReactEntry entry in entries)
			{
				if (hitEnergy >= entry.miEnergyThreshold && (best == null || entry.miEnergyThreshold > best.miEnergyThreshold))
				{
					best = entry;
				}
			}

			if (best == null)
			{
				return false;
			}

			animState = best.miHitReactState;
			reactType = best.meRemappedReactType;
			return true;
		}
	}

	/// <summary>
	/// Turns the animation state hashes of every state the logic info's behaviors use into the
	/// logic info's animation state entries. A state is resolved once, by the first logic info
	/// that uses it. Returns false when a state names an animation the logic info did not list.
	/// </summary>
	public static bool resolveAllData(LogicInfo logicInfo)
	{
		bool bResolved = true;

		foreach (IntroBehavior behavior in logicInfo.mIntroBehaviors.Values)
		{
			bResolved &= resolveIdleStates(logicInfo, behavior.mIdleStates);
		}

		foreach (IdleBehavior behavior in logicInfo.mIdleBehaviors.Values)
		{
			bResolved &= resolveIdleStates(logicInfo, behavior.mIdleStates);
		}

		foreach (FollowBehavior behavior in logicInfo.mFollowBehaviors.Values)
		{
			bResolved &= resolveIdleStates(logicInfo, behavior.mIdleStates);
		}

		foreach (FleeBehavior behavior in logicInfo.mFleeBehaviors.Values)
		{
			bResolved &= resolveIdleStates(logicInfo, behavior.mIdleStates);
		}

		foreach (AttackBehavior behavior in logicInfo.mAttackBehaviors.Values)
		{
			bResolved &= resolveIdleStates(logicInfo, behavior.mIdleStates);

			foreach (AttackState state in behavior.mAttackStates)
			{
				if (state == null || !state.mbNeedsToBeResolved)
				{
					continue;
				}

				int[] animationStates;
				int[] locomotionStates;
				if (resolveAnimationStates(logicInfo, state.mName, state.miAnimationStates, out animationStates) &&
					resolveAnimationStates(logicInfo, state.mName, state.miLocomotionStates, out locomotionStates))
				{
					state.miAnimationStates = animationStates;
					state.miLocomotionStates = locomotionStates;
					state.mbNeedsToBeResolved = false;
				}
				else
				{
					bResolved = false;
				}
			}
		}

		return bResolved;
	}

	private static bool resolveIdleStates(LogicInfo logicInfo, IList<IdleState> states)
	{
		bool bResolved = true;

		foreach (IdleState state in states)
		{
			if (state == null || !state.mbNeedsToBeResolved)
			{
				continue;
			}

			int[] animationStates;
			if (resolveAnimationStates(logicInfo, state.mName, state.miAnimationStates, out animationStates))
			{
				state.miAnimationStates = animationStates;
				state.mbNeedsToBeResolved = false;
			}
			else
			{
				bResolved = false;
			}
		}

		return bResolved;
	}

	private static bool resolveAnimationStates(LogicInfo logicInfo, string stateName, int[] hashes, out int[] entries)
	{
		entries = null;
		if (hashes == null)
		{
			return true;
		}

		entries = new int[hashes.Length];
		for (int i = 0; i < hashes.Length; ++i)
		{
			if (!logicInfo.mAnimationStatesMap.TryGetValue(hashes[i], out entries[i]))
			{
				Debug.LogError("Logic info " + logicInfo.mName + ": state " + stateName + " uses an animation state that is not listed with animationstate");
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// One of the state's animation entries, at random; 0 (the Animator's resting value) when the
	/// state lists none.
	/// </summary>
	public static int getRandomAnimationState(int[] animationStates)
	{
		if (animationStates == null || animationStates.Length == 0)
		{
			return 0;
		}

		return animationStates[UnityEngine.Random.Range(0, animationStates.Length)];
	}

	/// <summary>
	/// The layer of a layer name as the data files write it (lower case); -1 for an unknown name,
	/// as LayerMask.NameToLayer gives.
	/// </summary>
	public static int getLayer(string name)
	{
		switch (name.Trim().ToLower())
		{
			case "default":
				return ObjectLayer.kDefault;
			case "player":
				return ObjectLayer.kPlayer;
			case "remoteplayer":
				return ObjectLayer.kRemotePlayer;
			case "enemy":
				return ObjectLayer.kEnemy;
			case "npc":
				return ObjectLayer.kNPC;
			case "playerprojectile":
				return ObjectLayer.kPlayerProjectile;
			case "enemyprojectile":
				return ObjectLayer.kEnemyProjectile;
			case "pickableenemyprojectile":
				return ObjectLayer.kPickableEnemyProjectile;
			case "godprojectile":
				return ObjectLayer.kGodProjectile;
			case "smashableobject":
				return ObjectLayer.kSmashableObject;
			case "targetablebyenemy":
				return ObjectLayer.kTargetableByEnemy;
		}

		Debug.LogError("Unknown layer " + name);
		return -1;
	}

	/// <summary>
	/// The projectile layer of a damage source: "player" gives PlayerProjectile, "enemy"
	/// EnemyProjectile, "npc" NPCProjectile, "god" GodProjectile. Any other name is read as a
	/// layer name.
	/// </summary>
	public static int getProjectileLayer(string name)
	{
		switch (name.Trim().ToLower())
		{
			case "player":
				return ObjectLayer.kPlayerProjectile;
			case "enemy":
				return ObjectLayer.kEnemyProjectile;
			case "pickableenemy":
				return ObjectLayer.kPickableEnemyProjectile;
			case "npc":
				return ObjectLayer.kNPCProjectile;
			case "god":
				return ObjectLayer.kGodProjectile;
		}

		return getLayer(name);
	}

	public static AttackType getAttackType(string name)
	{
		switch (name.Trim().ToLower())
		{
			case "melee":
				return AttackType.Melee;
			case "range":
				return AttackType.Range;
			case "dash":
				return AttackType.Dash;
		}

		throw new System.ArgumentException("Unknown attack type " + name);
	}

	public static IdleType getIdleType(string name)
	{
		switch (name.Trim().ToLower())
		{
			case "stationary":
				return IdleType.Stationary;
			case "randomwalk":
				return IdleType.RandomWalk;
			case "patrol":
				return IdleType.Patrol;
			case "spawn":
				return IdleType.Spawn;
			case "horde":
				return IdleType.Horde;
			case "waitforevent":
				return IdleType.WaitForEvent;
			case "teleport":
				return IdleType.Teleport;
			case "death":
				return IdleType.Death;
			case "directedwalk":
				return IdleType.DirectedWalk;
			case "turret":
				return IdleType.Turret;
			case "follow":
				return IdleType.Follow;
			case "timer":
				return IdleType.Timer;
		}

		throw new System.ArgumentException("Unknown idle type " + name);
	}

	/// <summary>
	/// An unknown name gives None, which finds no target.
	/// </summary>
	public static TargetType getTargetType(string name)
	{
		switch (name.Trim().ToLower())
		{
			case "player":
				return TargetType.Player;
			case "enemy":
				return TargetType.Enemy;
			case "npc":
				return TargetType.Npc;
			case "usertype":
				return TargetType.UserType;
			case "custom":
				return TargetType.Custom;
		}

		Debug.LogError("Unknown target type " + name);
		return TargetType.None;
	}

	public static CustomTargetSearchType getCustomType(string name)
	{
		switch (name.Trim().ToLower())
		{
			case "closest":
				return CustomTargetSearchType.Closest;
			case "random":
				return CustomTargetSearchType.Random;
		}

		throw new System.ArgumentException("Unknown custom target search type " + name);
	}

	public static SequenceType getSequenceType(string name)
	{
		switch (name.Trim().ToLower())
		{
			case "random":
				return SequenceType.Random;
			case "loop":
				return SequenceType.Loop;
			case "pingpong":
				return SequenceType.PingPong;
			case "event":
				return SequenceType.Event;
		}

		throw new System.ArgumentException("Unknown sequence type " + name);
	}

	public static MessageConditionals getMessageConditional(string name)
	{
		switch (name.Trim().ToLower())
		{
			case "onexit":
				return MessageConditionals.OnExit;
			case "oncancel":
				return MessageConditionals.OnCancel;
			case "aborted":
				return MessageConditionals.Aborted;
			case "cancelonequals":
				return MessageConditionals.CancelOnEquals;
		}

		throw new System.ArgumentException("Unknown message conditional " + name);
	}
}
