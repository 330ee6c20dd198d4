/*
 * A ground spike grows from mStartScale to mEndScale after a start delay, stays up for its
 * lifetime, then shrinks to zero and destroys itself. sprout places the spike and, through
 * Utils.spawnOneShotPrefab on its own GameObject, spawns further spikes along a jittered direction
 * at ground points from GameManager until the distance runs out. Each spawned spike starts one
 * RiseDuration later, so the line rises in sequence. Update runs the timers in order: start delay,
 * rise (scale lerp, then collider and optional camera shake), lifetime, fall, and a separate
 * countdown that turns the hitbox off.
 */
using UnityEngine;

public class GroundSpike : MonoBehaviour 
{
	public float RiseDuration = 0.02f;
	public float FallDuration = 0.02f;
	public float MinRotation = 0.0f;
	public float MaxRotation = 360.0f;
	public GameObject RiseFx = null;
	
	public Vector3 mStartScale;
	public Vector3 mEndScale;
	public float mfTimer = 0.0f;
	public float mfDuration = 0.0f;
	public float mfLifeTimeDelay = 0.0f;
	
	public string SproutSound1 = null;
	public string SproutSound2 = null;
	
	public float MinGap = 5.0f;
	public float MaxGap = 7.0f;
	private float mfStartDelay = 0.0f;
	public float Jitter;
	public Vector3 ScaleIncreasePerSprout = Vector3.zero;
	
	public float DisableHitboxDelay = 0.0f;
	public bool DoCameraShake = false;
	
	Collider mCollider = null;
	
	/// <summary>
	/// Returns the total forward gap used by this spike and those it spawned, or 0 when distance is
	/// 0 or less. Example: distance 12 with gaps of 6 and 6 spawns two spikes, the last called with
	/// distance 0, returning 6 + 6 + 0 = 12.
	/// </summary>
	public float sprout(Vector3 dir, float distance, float lifeTime, float startDelay, Transform owner, string attackId, StatAttribute.AggregateData statsAggregate)
	{
		Vector3 curPos = transform.position;

		transform.localScale = mStartScale;
		
		mfStartDelay = startDelay;
		// Counted from the sprout call: start delay plus rise plus lifetime, e.g. 0.1 + 0.02 + 1 =
		// 1.12 s.
		mfLifeTimeDelay = mfStartDelay + RiseDuration + lifeTime;
		// Update counts this down from its first frame, not from the end of the start delay.
		DisableHitboxDelay += RiseDuration;
				
		Vector3 angles = Vector3.zero;
		angles.y = Random.Range(MinRotation, MaxRotation);
		transform.localEulerAngles = angles;
		
		if(distance > 0.0f)
		{
			float forwardGap = Random.Range(MinGap, MaxGap);
			
			float remainder = forwardGap;
			
			// Each of x and z is uniform in [-Jitter, Jitter]; y stays 0, so the step stays level.
			Vector3 randomDir = new Vector3((Random.value * Jitter * 2.0f) - Jitter, 0.0f, (Random.value * Jitter * 2.0f) - Jitter);
			// A maxRadiansDelta of π allows a full turn toward dir + randomDir, and a magnitude
			// delta of 0 keeps dir's length.
			Vector3 slope = Vector3.RotateTowards(dir, dir + randomDir, Mathf.PI, 0);
			
			Vector3 nextPos = curPos + (slope * forwardGap);
			
			distance -= forwardGap;
			
			Vector3 targetPosition;
			// When no ground is found, no further spike spawns, yet this gap is still included in
			// the returned total.
			if(GameManager.GetInstance().GetGroundPosAt(nextPos, out targetPosition))
			{
				GameObject sproutObj = Utils.spawnOneShotPrefab(gameObject, targetPosition, 0.0f);
				if(sproutObj != null)
				{
					Projectile proj = sproutObj.GetComponentInChildren<Projectile>();
					proj.setOwner(owner);
					proj.CopyWeaponData(attackId, statsAggregate);
					if(proj is PlayerProjectile)
					{
						(proj as PlayerProjectile).setDuration(AttackInfo.GetAttackInfo(attackId).mAttackDuration + startDelay);
					}
					
					GroundSpike spike = sproutObj.GetComponent<GroundSpike>();
					
					if(spike != null)
					{
						// Delays each later spike by one more rise time, so spikes pop up one
						// after another.
						startDelay += RiseDuration;
						// The spawned spike gets the larger end scale before its own sprout, so it
						// grows to a bigger size.
						spike.mEndScale += ScaleIncreasePerSprout;
						remainder += spike.sprout(dir, distance, lifeTime, startDelay, owner, attackId, statsAggregate);
					}
				}
			}
			
			return remainder;
		}
		else
		{
			return 0.0f;
		}
	}
	
	void Start ()
	{
		mCollider = gameObject.GetComponentInChildren<Collider>();
		if(mCollider != null)
		{
			// Off until the rise completes, so the spike cannot hit anything while it is still
			// growing.
			mCollider.enabled = false;	
		}
	}
	
	void Update ()
	{
		if(mfStartDelay >= 0.0f)
		{
			mfStartDelay -= Time.deltaTime;
			if(mfStartDelay <= 0.0f)
			{
				mfDuration = RiseDuration;
				// -1 marks the start delay as finished, so the >= 0 check above skips this block
				// from then on.
				mfStartDelay = -1.0f;
				
				if(RiseFx != null)
				{
					Vector3 pos = transform.position;
					
					// The effect lasts for the lifetime still left on this spike.
					GameObject go = Utils.spawnOneShotPrefab(RiseFx, pos, mfLifeTimeDelay);
					go.transform.localScale = mEndScale;

					// The sprout sounds play only when RiseFx is set, because they sit inside that
					// check.
					if(SproutSound1!=null && SproutSound1.Length>0)
					{
						SoundBank.playSound(pos, SproutSound1, 1, -1, false);
					}
					
					if(SproutSound2!=null && SproutSound2.Length>0)
					{
						SoundBank.playSound(pos, SproutSound2, 1, -1, false);
					}
				}
			}
		}
		
		if(mfDuration > 0.0f)
		{
			mfTimer += Time.deltaTime;
			mfTimer = Mathf.Clamp(mfTimer, 0.0f, mfDuration);
			
			// Example: RiseDuration 0.02 and 0.01 s elapsed gives t = 0.5, so the scale is
			// halfway.
			float t = mfTimer / mfDuration;
			
			transform.localScale = Vector3.Lerp(mStartScale, mEndScale, t);
			
			if(mfTimer >= mfDuration)
			{
				mfDuration = 0.0f;
				
				if(DoCameraShake)
				{
					CameraShake.StartCameraShake(new CameraShake.CameraShakeData()
					{
						ShakeTime = 0.3f,
						XShake = 0.4f,
						YShake = 0.4f
					});
					DoCameraShake = false;
				}
				// At the end of the fall, the lifetime is already spent, so the collider stays
				// off.
				if(mfLifeTimeDelay > 0.0f && mCollider != null)
				{
					mCollider.enabled = true;
				}
			}
		}
		
		
		
		if(mfLifeTimeDelay > 0.0f)
		{
			mfLifeTimeDelay -= Time.deltaTime;
			
			
			if(mfLifeTimeDelay <= 0.0f)
			{
				// The fall reuses the rise lerp, running from Vector3.one rather than from the
				// current scale.
				mStartScale = Vector3.one;
				mEndScale = Vector3.zero;
				mfDuration = FallDuration;
				mfTimer = 0.0f;
				
				// Waiting twice the fall time lets the shrink finish before the object goes.
				Destroy(gameObject, FallDuration * 2.0f);
			}
		}
		
		if(DisableHitboxDelay > 0.0f)
		{
			DisableHitboxDelay -= Time.deltaTime;
			
			if(DisableHitboxDelay <= 0.0f && mCollider != null)
			{
				mCollider.enabled = false;
				DisableHitboxDelay = 0.0f;
			}
		}
	}
}
