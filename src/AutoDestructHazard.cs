/*
 * Turns the object into a timed damage hazard. Start builds a Weapon from the attack info for
 * AttackId, arms the child HitBox with it and passes the attack ID to a child EnemyProjectile if
 * one exists. Update counts Lifetime down and then shuts the hazard off.
 */
using UnityEngine;

public class AutoDestructHazard : MonoBehaviour {

	public string AttackId;
	public float Lifetime;
	public Weapon.eType WeaponType;
	public bool CausesRepeatDamage;

	Weapon mWeapon;
	ParticleSystem[] mFxList;
	HitBox mHitBox;

	// Use this for initialization
	void Start () 
	{
		var attackInfo = AttackInfo.GetAttackInfo(AttackId);
		mWeapon = new Weapon(attackInfo, WeaponType, null, string.Empty, 0, null, null);

		mHitBox = GetComponentInChildren<HitBox>();
		mHitBox.SetDataFromWeapon(mWeapon, null);
		mHitBox.enable();

		var enemyProjectile = GetComponentInChildren<EnemyProjectile>();
		if (enemyProjectile != null)
		{
			enemyProjectile.SetWeaponID(mWeapon.mAttackInfo.mID);

			if(CausesRepeatDamage)
			{
				enemyProjectile.SetCausesRepeatDamage();
			}
		}

		mFxList = gameObject.GetComponentsInChildren<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update () {

		// A Lifetime of zero or less never expires. Once it drops to zero this check fails, so the
		// shutdown below runs only once.
		if (Lifetime > 0f)
		{
			Lifetime -= Time.deltaTime;
			if (Lifetime <= 0f)
			{
				foreach (var fx in mFxList)
				{
					fx.Stop();
				}

				if (mHitBox != null)
				{
					mHitBox.disable();
				}
				// The two-second delay lets particles already emitted live on after Stop halts
				// emission.
				Destroy(gameObject, 2f);
			}
		}
	}
}
