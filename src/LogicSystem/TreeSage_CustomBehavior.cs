/*
 * Custom attack choice for the tree sage: attack 4, the worm attack, is taken whenever its own
 * timer has run out and the HordeSpawner can spawn. Otherwise attacks 0 to 3 are chosen by where
 * the target stands around the body, each firing from a matching hand joint. Every pick must pass
 * canUseWeapon or becomes -1. initialize and destroy add and remove the events that start and stop
 * worm spawning, and destroy also removes the worms.
 */
using UnityEngine;

namespace LogicSystem
{
	public class TreeSage_CustomBehavior : CustomBehavior 
	{	
		private const string kSpawnWormsEvent = "tree_sage_spawn_worms";
		private const string kStopSpawningEvent = "tree_sage_stop_spawning_worms";
		private const string kKillAllWormsEvent = "tree_sage_kill_all_worms";

		public Transform BackLeftHandWeaponJoint;
		public Transform FrontLeftHandWeaponJoint;
		public Transform BackRightHandWeaponJoint;
		public Transform FrontRightHandWeaponJoint;

		/// <summary>
		/// Seconds between worm-attack picks; also the delay before the first one after initialize.
		/// </summary>
		public float WormSpawnDelay;

		private HordeSpawner mWormSpawner;
		private float mfWormSpawnTimer;

		void Update()
		{
			if (mfWormSpawnTimer > 0f)
			{
				mfWormSpawnTimer -= Time.deltaTime;
			}
		}

		public override void initialize(LogicCore lc)
		{
			base.initialize(lc);
			mfWormSpawnTimer = WormSpawnDelay;
			mWormSpawner = gameObject.GetComponent<HordeSpawner>();
			if (mWormSpawner != null)
			{
				string localEventName = kSpawnWormsEvent;
				// The listener uses the name as converted for this gameObject; destroy converts it
				// the same way to remove it.
				localEventName = Utils.ConvertEventNameToLocalEventName(localEventName,gameObject);
				EventManager.GetInstance().AddListener(localEventName,
				                                       new EventManager.EventDelegate(OnEventSpawnWorms) );

				localEventName = kStopSpawningEvent;
				localEventName = Utils.ConvertEventNameToLocalEventName(localEventName,gameObject);
				EventManager.GetInstance().AddListener(localEventName,
				                                       new EventManager.EventDelegate(OnEventStopSpawningWorms) );
			}
		}

		public override void destroy()
		{
			base.destroy();
			if (mWormSpawner != null)
			{
				string localEventName = kSpawnWormsEvent;
				localEventName = Utils.ConvertEventNameToLocalEventName(localEventName,gameObject);
				EventManager.GetInstance().RemoveListener(localEventName,
				                                       new EventManager.EventDelegate(OnEventSpawnWorms) );
				
				localEventName = kStopSpawningEvent;
				localEventName = Utils.ConvertEventNameToLocalEventName(localEventName,gameObject);
				EventManager.GetInstance().RemoveListener(localEventName,
				                                       new EventManager.EventDelegate(OnEventStopSpawningWorms) );

				mWormSpawner.destroyAllSpawnedInstances();
			}
		}

		public override int selectAttack(Transform transform, Transform targetTransform, EnemyLogicTypes.AttackBehavior ab, Weapon[] weapons)
		{
			int ret = -1;
			Transform weaponJointTransform = null;
			if (mfWormSpawnTimer <= 0f && mWormSpawner != null && mWormSpawner.canSpawn())
			{
				// The timer restarts as soon as 4 is picked, even if canUseWeapon rejects it
				// below.
				mfWormSpawnTimer = WormSpawnDelay;
				ret = 4;
			}
			if (ret < 0)
			{
				// Example: a target at 30 degrees while facing 100 gives -70, wrapped to 290.
				// Angles above 215 and below 325, and exactly 45, fall in no band and leave -1.
				float angle = Utils.angleBetweenPointsXZ(transform.position, targetTransform.position);
				angle -= transform.localEulerAngles.y; // convert to local angle.
				if (angle < 0f)
				{
					angle += 360f;
				}

				if (angle > 90f && angle <= 135f) // back right
				{
					ret = 3;
					weaponJointTransform = FrontLeftHandWeaponJoint;
				}
				else if (angle > 135f && angle <= 215f) // front
				{
					ret = 2;
					weaponJointTransform = BackLeftHandWeaponJoint;
				}
				else if (angle > 45f && angle <= 90f) // front right
				{
					ret = 1;
					weaponJointTransform = FrontRightHandWeaponJoint;
				}
				else if (angle < 45f || angle >= 325f) // front left
				{
					ret = 0;
					weaponJointTransform = BackRightHandWeaponJoint;
				}
			}
			if (ret >= 0)
			{
				Weapon w = weapons[ret];
				EnemyLogicTypes.AttackState ats = ab.mAttackStates[ret];
				// Only the first joint chosen for a weapon is kept; later picks leave the override
				// alone.
				if (weaponJointTransform != null && w.mOverrideWeaponTransform == null)
				{
					w.mOverrideWeaponTransform = weaponJointTransform;
				}
				if (!canUseWeapon(w, targetTransform, ats))
				{
					ret = -1;
				}
			}
			return ret;
		}

		/// <summary>
		/// Refuses when the attack's cool-off timer is running, when the attack does not move into
		/// range and LogicCore reports the target out of range, or when the weapon cannot fire yet.
		/// </summary>
		bool canUseWeapon(Weapon w, Transform targetTransform, EnemyLogicTypes.AttackState attackState)
		{
			// Cool off
			if (attackState.mCoolOffTimer != null && mLogicCore.isCoolOffTimerRunning(attackState.mCoolOffTimer.mId))
			{
				return false;
			}

			// Distance
			if (!attackState.mbMoveWithinRange && !mLogicCore.isTargetWithinRange(w, 1.0f, targetTransform.position, 1.5f))
			{
				return false;
			}

			// weapon cool down
			if (!w.canFire())
			{
				return false;
			}
			
			return true;
		}

		void OnEventSpawnWorms(string eventString, string userData)
		{
			if (mWormSpawner != null)
			{
				// Worms spawn at the front right hand joint's position at the moment the event
				// arrives.
				mWormSpawner.setSpawnPosition(FrontRightHandWeaponJoint.position, 3f);
				mWormSpawner.startSpawning();
			}
		}

		void OnEventStopSpawningWorms(string eventString, string userData)
		{
			if (mWormSpawner != null)
			{
				mWormSpawner.stopSpawning();
			}
		}
	}
}
