/*
 * Moves an enemy projectile each frame in one of three ways (straight or target-tracking, curving
 * forward toward a fixed point, or a gravity arc) and removes it through one guarded destroy
 * routine. After spawning, a caller picks the mode with setMove, fireStraight,
 * fireWithForwardCurve or fireParabolic, optionally with a fire delay that holds motion back.
 * Update counts down the duration and distance budgets, while collisions, player-projectile hits
 * and player contact can also call destroy. destroy plays sounds, death effects and an optional
 * shockwave carrying the weapon data from CopyEnemyWeaponData, fires an event, then removes the
 * object once.
 */
using UnityEngine;
using static StatAttribute;

public class EnemyProjectile : Projectile
{
	const float kGravity = 9.8f;

	public	GameObject	mDeathFxPrefab;
	public	int			miHealth = 1;
	public	int			miDamage = 1;
	public	bool		mbDestroyOnPlayerTouch;
	public bool			mbDestroyWhenMaxDistanceReached = false;
	public	bool		mbDestroyOnCollision;
	public LayerMask	mDestroyOnCollisionMask = 0; // Zero mask won't filter
	public float		mfLifetime = 0;
	public float		mfSpeed = 50;
	public string		mEventOnDeath;
	public string		mEventUserDataString;
	public string		mStartSoundName;
	public float		mStartSoundVolume = 1;
	public int			mNumStartSounds = 1;
	public string		mDestroySoundName;
	public int			mNumDestroySounds = 1;
	public bool			mStopSoundOnDeath;
	public float		mSoundRange = -1;

	public	GameObject	mShockwavePrefab;
	public	float		mfShockwaveStartSize = 1;
	public	float		mfShockwaveEndSize = 10;
	public	float		mfShockwaveDuration = 0.5f;
	public	string		mShockwaveSfx;
	public	Vector3		mShockwaveOffset = Vector3.zero;
	public	bool		mbSpawnShockwaveAtGroundPos;

	/// <summary>
	/// Turn rate toward the target in degrees per Update call; zero or less points the direction
	/// straight at the target every frame.
	/// </summary>
	public float    mTrackingSpeed;

    private float       mfDuration;
    private Vector3     mMoveDir;
    private float       mfMaxDistance;
    /// <summary>
    /// Grows by speed times frame time while moving; straight motion only runs while it is below
    /// mfMaxDistance, which only the setMove overloads set.
    /// </summary>
    private float       mfDistanceTravelled;
    private Vector3     mBoxColliderStartSize;
    private Vector3     mBoxColliderEndSize;
    private float       mfSizeTime;
    private float       mfSizeDuration;
    private BoxCollider mBoxCollider;
    /// <summary>
    /// Set at the end of destroy so repeat calls from collisions, triggers or timers do nothing.
    /// </summary>
    private bool        mbDestroyed;
	//sound
	bool mbPlayBoulderSound;
	
	// Look at
	bool mbLookAt = false;
	Transform mWeaponJoint;
	Vector3 mLookAtPos;
	Vector3 mLookAtOffset;

	AudioSource	mStartSoundSource;

	bool mbCausesRepeatDamage;

	Weapon.eType meWeaponType;

	public bool			mbNotDestroyable = false;

	float mfFireDelay = 0;
	float mfDelayCounter = 0;

	float mfParabolicVelX = 0;
	float mfParabolicVelY = 0;
	float mfElapsedTime = 0;
	bool mbParabolicMotion = false;
	bool mbCurvedMotion = false;

	Vector3 mTargetPos;

	protected override void Start()
    {
		base.Start();

		// Stops the capsule collider and the box collider (or, lacking one, the sphere collider)
		// on this same object from colliding with each other.
		Collider colliderBoxOne = this.transform.GetComponent<CapsuleCollider>();
		Collider colliderBoxTwo = this.transform.GetComponent<BoxCollider>();

		if(null == colliderBoxTwo)
		{
			colliderBoxTwo = this.transform.GetComponent<SphereCollider>();
		}
		
		if(colliderBoxTwo != null && colliderBoxOne != null)
		{
			Physics.IgnoreCollision(colliderBoxTwo, colliderBoxOne);
		}
		
		meWeaponType = getWeaponType();
		
		mbPlayBoulderSound = (meWeaponType == Weapon.eType.kBoulder);

		if ( mOwner == null )
			setOwner(transform);

		// A positive lifetime replaces any duration set before Start ran, such as one from
		// setDuration or fireParabolic called right after spawning.
		if ( mfLifetime > 0 )
			mfDuration = mfLifetime;

		if(mStartSoundName != null && mStartSoundName.Length > 0)
		{
			mStartSoundSource = SoundBank.playRandomSound(transform.position, mStartSoundName, mNumStartSounds, mStartSoundVolume, mSoundRange);
		}
	}

	public void SetCausesRepeatDamage()
	{
		mbCausesRepeatDamage = true;
	}

	public override bool causesRepeatDamage() {
		return mbCausesRepeatDamage;
	}

	public void SetLookAt( Transform weaponJoint, Vector3 lookAt, Vector3 lookAtOffset )
	{
		mbLookAt			= true;
		mWeaponJoint 		= weaponJoint;
		mLookAtPos 			= lookAt;
		mLookAtOffset 		= lookAtOffset;
	}
	
	public void NotDestroyable()
	{
		mbNotDestroyable = true;
	}

	protected override void Update()
    {
		updateBoxCollider();

		// While the delay runs, only the collider animation advances; motion, duration and look-at
		// all wait. The counter is never reset, so the delay applies once.
		if(mfFireDelay > 0)
		{
			mfDelayCounter += Time.deltaTime;

			if(mfDelayCounter < mfFireDelay)
			{
				return;
			}
		}

		if(mbParabolicMotion)
		{
			mfElapsedTime += Time.deltaTime;

			// Translates in local space: vertical speed falls by gravity times elapsed time,
			// forward speed stays constant. fireParabolic leaves mfMaxDistance alone, so the
			// straight-motion block below stays off unless setMove was called.
			transform.Translate(0, (mfParabolicVelY - kGravity * mfElapsedTime) * Time.deltaTime, mfParabolicVelX * Time.deltaTime);
		}

		if ( mfDuration > 0 )
        {
            mfDuration -= Time.deltaTime;
            if ( mfDuration <= 0 )
                destroy();
        }

		// A speed of zero or less, or a used-up distance budget, leaves the projectile where it
		// is.
		if ( mfSpeed > 0 && mfMaxDistance > mfDistanceTravelled )
		{
			if(mTarget != null && !mbCurvedMotion)
			{
				mTargetPos = mTarget.position + mTargetOffset;
				
				Vector3 toDir = Utils.direction(transform.position, mTargetPos);

				if(mTrackingSpeed > 0)
				{
					// The turn step is converted to radians and applied once per call, not scaled
					// by frame time.
					mMoveDir = Vector3.RotateTowards(mMoveDir, toDir, Mathf.Deg2Rad * mTrackingSpeed, 0);
				}
				else
				{
					mMoveDir = toDir;
				}
			}

			if(mbCurvedMotion)
			{
				// Curved shots move along their own forward axis and steer it toward the fixed
				// target point, so the path bends instead of aiming directly.
				mMoveDir = gameObject.transform.forward;
				Utils.faceTargetPos3d(transform, mTargetPos, 5);
			}

			Vector3 pos = transform.localPosition;

            pos += mMoveDir * mfSpeed * Time.deltaTime;

            transform.localPosition = pos;

			mfDistanceTravelled += mfSpeed * Time.deltaTime;

			// fireStraight sets this flag, so those shots die on reaching the distance to their
			// aim point.
			if(mbDestroyWhenMaxDistanceReached && mfMaxDistance <= mfDistanceTravelled)
            {
				destroy();
				return;
			}
		}

        // Look At
		if (mbLookAt)
		{
			Vector3 lookAtTarget = mLookAtOffset + mLookAtPos;
			this.transform.LookAt(lookAtTarget);
		}

		applyLocalSpin();
	}

	private void OnSuperAttack(float speed)
	{

	}

	private void OnSuperAttackEnd()
	{

	}

	public void setDuration(float duration)
    {
        mfDuration = duration;
    }

    public void setMove(Vector3 dir, float speedPerSec)
    {
        mMoveDir = dir;
        mfSpeed = speedPerSec;
		// A million units acts as no distance limit; unlike the longer overloads,
		// mfDistanceTravelled is not reset here.
		mfMaxDistance = 1000000;
    }

	public void setMove(Vector3 dir, float speedPerSec, float maxDist)
	{
        mMoveDir = dir;
        mfSpeed = speedPerSec;
        mfMaxDistance = maxDist;
		mfDistanceTravelled = 0;
    }

	public void setMove(Vector3 dir, float speedPerSec, float maxDist, Vector3 lookAtTarget)
	{
		mMoveDir = dir;
		mfSpeed = speedPerSec;
		mfMaxDistance = maxDist;
		mfDistanceTravelled = 0;
		transform.LookAt(lookAtTarget);
	}

    public void animateBoxCollider(Vector3 startSize, Vector3 endSize, float duration)
    {
        mBoxColliderStartSize = startSize;
        mBoxColliderEndSize = endSize;
        mfSizeTime = 0;
        mfSizeDuration = duration;

        // Caching the collider here is what turns on updateBoxCollider; without this call no size
        // animation runs.
        mBoxCollider = transform.GetComponent<BoxCollider>();

        if(mBoxCollider != null)
        {
            mBoxCollider.size = startSize;
        }
    }

	public void fireWithForwardCurve(Vector3 startPos, Vector3 targetPos, Vector3 hitDir, float fireDelay)
	{
		Vector3 direction = Utils.direction(startPos, targetPos);

		mTargetPos = targetPos;

		gameObject.transform.LookAt(startPos + hitDir);

		// Curved shots neither stop nor die at the straight-line distance, because the curved path
		// is longer than it.
		setMove(direction, mfSpeed);

		mbDestroyWhenMaxDistanceReached = false;
		mbCurvedMotion = true;

		mfFireDelay = fireDelay;
	}

	public void setFireDelay(float delay)
	{
		mfFireDelay = delay;
	}

	public void fireStraight(Vector3 startPos, Vector3 targetPos, bool bLookAtTarget)
	{
		Vector3 direction = Utils.direction(startPos, targetPos);
		float totalDist = Vector3.Distance(startPos, targetPos);

		setMove(direction, mfSpeed, totalDist);

		mbDestroyWhenMaxDistanceReached = true;
	}

	public void fireParabolic(Vector3 startPos, Vector3 targetPos, float firingAngle, bool bLookAtTarget)
	{
		mbParabolicMotion = true;

		transform.localPosition = startPos;

		float distance = Vector3.Distance(startPos, targetPos);

		// Squared launch speed from the range formula v² = d·g / sin 2θ. Example: d = 10 and θ =
		// 45° give v² = 98 and v ≈ 9.9, so both velocity parts are ≈ 7.0 and mfDuration ≈ 10 / 7.0
		// ≈ 1.43 s.
		float parabolicInitVel = distance / (Mathf.Sin(2 * firingAngle * Mathf.Deg2Rad) / kGravity); //(Deg2Rad = 0.0174532924f)

		mfParabolicVelX = Mathf.Sqrt (parabolicInitVel) * Mathf.Cos(firingAngle*Mathf.Deg2Rad);
		mfParabolicVelY = Mathf.Sqrt (parabolicInitVel) * Mathf.Sin(firingAngle*Mathf.Deg2Rad);

		// The projectile is destroyed when the horizontal travel time runs out.
		mfDuration = distance / mfParabolicVelX;
		
		mfElapsedTime = 0f;

		if(bLookAtTarget)
		{
			transform.localRotation = Quaternion.LookRotation(targetPos - startPos);
		}
	}

    void updateBoxCollider()
    {
        if(mBoxCollider != null)
        {
            mfSizeTime += Time.deltaTime;
            // Clamping keeps t at most 1, so the size stops at mBoxColliderEndSize.
            mfSizeTime = Mathf.Min(mfSizeTime, mfSizeDuration);
            float t = mfSizeTime / mfSizeDuration;

            mBoxCollider.size = Vector3.Lerp(mBoxColliderStartSize, mBoxColliderEndSize, t);
            Vector3 center = mBoxCollider.center;
            // Centring at half the depth keeps the box's back face at the pivot, so it grows
            // forward: a depth of 10 gives a centre z of 5, spanning 0 to 10.
            center.z = mBoxCollider.size.z/2;
            mBoxCollider.center = center;
        }
    }

	void OnCollisionEnter(Collision collision)
	{

		if(meWeaponType == Weapon.eType.kBoulder)
		{
			// Boulders play their impact sound only on the first collision, and this method never
			// destroys them.
			if(mbPlayBoulderSound)
			{
				mbPlayBoulderSound = false;
				SoundBank.playSound(transform.position, 127);
			}
		}
		else if(meWeaponType == Weapon.eType.kLevelMechanic_FireProjectile)
		{
			destroy();
		}
		else if(mbDestroyOnCollision) 
		{
			bool doDestroy = true;
			
			// A zero mask destroys on any collision; otherwise the other object's layer bit must
			// be in the mask, e.g. layer 8 tests bit 256.
			if(mDestroyOnCollisionMask != 0) // any?
			{
				doDestroy = false;
				int mask = 1 << collision.gameObject.layer;
				if((mask & mDestroyOnCollisionMask) != 0)
					doDestroy = true;
			}
			
			if(doDestroy)
	        	destroy();
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		// Inactive or not-destroyable projectiles ignore all triggers, including player touch.
		if(!gameObject.activeSelf || mbNotDestroyable)
			return;

		int layer = other.gameObject.layer;
		
		bool target = mbDestroyOnPlayerTouch && ObjectLayer.IsPlayerLayer(layer);
		
		// Projectiles starting with zero or less health cannot be shot down. Example: health 1 hit
		// by a player projectile whose hit box deals 1 drops to 0 and is destroyed.
		if (miHealth > 0)
		{
			if (layer == ObjectLayer.kPlayerProjectile)
			{
				HitBox hb = other.gameObject.GetComponent<HitBox>();
				
                if ( hb != null )
				{
					miHealth -= hb.GetDamage();
				}
			}
			
			if (miHealth <= 0 )
			{
				// Kill 
				target = true;
			}
			
		}

		if(target)
            destroy();
	}

	void destroy()
	{
		if(!mbDestroyed){

			Vector3 pos = transform.position;

			spawnShockwave(pos);

			if(mDestroySoundName != null && mDestroySoundName.Length > 0)
			{
				SoundBank.playRandomSound(pos, mDestroySoundName, mNumDestroySounds, 1, mSoundRange);
			}

			if ( mDeathFxPrefab != null )
			{
				Utils.spawnOneShotPrefab( mDeathFxPrefab, transform.position, 5 );
			}
		
			if(meWeaponType == Weapon.eType.kFireballBoulder)
				SoundBank.playRandomSound(pos, 95, 97);
		
			if(mEventOnDeath != null && mEventOnDeath.Length > 0)
			{
				EventManager.GetInstance().TriggerEvent(mEventOnDeath, mEventUserDataString);
			}

			OnDie ();

			float delay = 0;

			ParticleSystem part = transform.gameObject.GetComponent<ParticleSystem>();
		
			// With a particle system, emission stops and meshes hide at once, while removal of the
			// object waits mfSoftKillTime so particles already emitted stay until then.
			if(part != null)
			{
				part.enableEmission = false;
				delay = mfSoftKillTime;

				Utils.setVisibilityOfMeshes(gameObject, false); //don't fade, just turn off.
			}

			if(mStopSoundOnDeath && mStartSoundSource != null)
			{
				mStartSoundSource.Stop();
			}

			GameObject.Destroy(transform.gameObject, delay);

			mbDestroyed = true;
		}
	}

	/// <summary>
	/// Stores the weapon, takes its attack ID and passes the weapon and aggregate data to the hit
	/// box, so damage and any later shockwave use this weapon's stats.
	/// </summary>
	public void CopyEnemyWeaponData(Weapon w, AggregateData aggregateData)
	{
		mWeapon = w;
		
		if ( mWeapon != null )
		{
			SetWeaponID ( mWeapon.mAttackInfo.mID );
		}
		
		
		
		if ( mHitBox != null )
		{
			mHitBox.SetDataFromWeapon(w, aggregateData);
		}
	}
	
	protected void spawnShockwave(Vector3 pos)
	{
		if( mShockwavePrefab == null)
			return;
		
		if(mbSpawnShockwaveAtGroundPos)
		{
			// Snaps the spawn point to the ground below before the offset is added.
			pos = GameManager.GetInstance().GetGroundPosAt(pos);
		}

		pos += mShockwaveOffset;

		if(mShockwavePrefab)
		{
			GameObject swObj = Utils.spawnOneShotPrefab( mShockwavePrefab, pos, 0 );
		
			Shockwave shockwave = swObj.GetComponent<Shockwave>();
	
			float endSize = mfShockwaveEndSize;
		
			// A positive shockwave size on the weapon's attack info overrides mfShockwaveEndSize.
			if(mWeapon != null && mWeapon.mAttackInfo.mShockwaveSize > 0)
			{
				endSize = mWeapon.mAttackInfo.mShockwaveSize;
			}

			shockwave.launch(pos, mfShockwaveStartSize, endSize, mfShockwaveDuration);
			

			// The shockwave takes the projectile's weapon ID and stats when a weapon is set, and
			// always takes its owner.
			if(mWeapon != null)
			{
				shockwave.CopyWeaponData(mWeaponID, mWeapon.mAggregateStatsData);
			}
			shockwave.setOwner(mOwner);
		}

		if(mShockwaveSfx != null)
		{
			SoundBank.playSound(pos, mShockwaveSfx, 1, 300);
		}
	}
}
