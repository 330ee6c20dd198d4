/*
 * Tracks one damage-over-time effect on a target. init copies the duration and interval from the
 * AttackInfo, starts the multiplier at 1, attaches an optional effect and tints the target's
 * material. update, called per frame, returns the damage due that frame, ends the visuals once the
 * duration runs out and periodically re-applies the effect to LogicCores in the contagion radius.
 * resetTimer and incMultiplier let repeated hits refresh or stack the effect, and done reports
 * expiry.
 */
using UnityEngine;

namespace LogicSystem
{
	public class DamageOverTime
	{
		/// <summary>
		/// Counted in update calls, not seconds.
		/// </summary>
		const int kContagionCheckInterval = 10;
		private AttackInfo mAttackInfo;

		private float mfTimeOut;
		private float mfDamageIntervalTimer;
		private int miMultiplier;
		// contagion
		private int miContaigianCheckTimer;

		private Transform mOwnerTransform;
		private GameObject mFx;

		public void init(AttackInfo attackInfo, Transform t)
		{
			mAttackInfo = attackInfo;
			mfTimeOut = mAttackInfo.mDamageOverTimeDuration;
			mfDamageIntervalTimer = mAttackInfo.mDamageOverTimeInterval;
			mOwnerTransform = t;
			miMultiplier = 1;
			if (mAttackInfo.mContagionRadius > 0f)
			{
				miContaigianCheckTimer = kContagionCheckInterval;
			}
			if (attackInfo.mDamageOverTimeFx != null)
			{
				GameObject p = EffectManager.getEffectPrefab(attackInfo.mDamageOverTimeFx);
				if (p != null)
				{
					Vector3 offset = Vector3.zero;
					offset.y = 3f;
					mFx = Utils.spawnOneShotPrefabWithParent(p, t, offset, Vector3.zero, 0f);
					ParticleSystem ps = mFx.GetComponentInChildren<ParticleSystem>();
					if (ps != null)
					{
						// Clearing and briefly simulating with restart before Play starts the
						// particles fresh.
						ps.Clear();
						mFx.transform.localPosition = mFx.transform.localPosition;
						ps.Simulate(0.005f, true);
						ps.Play();
					}
				}
				
			}
			Utils.setMaterialEmissiveColor(((GameObject)t.gameObject), mAttackInfo.mDamageOverTimeColorTint);

		}

		public void resetTimer()
		{
			mfTimeOut = mAttackInfo.mDamageOverTimeDuration;
		}

		public void incMultiplier()
		{
			++miMultiplier;
		}

		public int update()
		{
			int ret = 0;
			mfTimeOut -= Time.deltaTime;
			if (mfTimeOut <= 0f)
			{
				if (mFx != null)
				{
					Utils.softKillFx(mFx, 2f);
					mFx = null;
				}
				Utils.resetMaterialEmissiveColor((GameObject) mOwnerTransform.gameObject);
			}
			mfDamageIntervalTimer -= Time.deltaTime;
			if (mfDamageIntervalTimer <= 0f)
			{
				// Example: interval 0.5, damage 4 and multiplier 2 return 8 each time the timer
				// crosses zero, and 0 on other frames.
				mfDamageIntervalTimer = mAttackInfo.mDamageOverTimeInterval;
				ret = mAttackInfo.mDamageOverTime;
			}

			// Contagion
			--miContaigianCheckTimer;
			if (miContaigianCheckTimer <= 0)
			{
				miContaigianCheckTimer = kContagionCheckInterval;

				Collider[] colliders = Physics.OverlapSphere(mOwnerTransform.position, mAttackInfo.mContagionRadius, mAttackInfo.mContagionLayers);
				
				if (colliders != null)
				{
					foreach (Collider c in colliders)
					{
						LogicCore lc = c.GetComponent<LogicCore>();
						if (lc != null)
						{
							lc.applyDamageOverTime(mAttackInfo, false);
						}
					}
				}
			}

			return ret * miMultiplier;
		}

		public bool done()
		{
			if (mfTimeOut <= 0f)
			{
				return true;
			}
			return false;
		}

		public Weapon.eType getWeaponType() { return mAttackInfo.mWeaponType; }
		public string getAttackID() { return mAttackInfo.mID; }
	}
}
