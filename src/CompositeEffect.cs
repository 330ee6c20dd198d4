/*
 * Plays a one-shot effect made of child particle systems, an animation, death FX and debris, plus
 * an optional sound, and fades the object's alpha. Callers run init, then start to place and show
 * it, then stop to fade it out. With mbAutoPlay set, Start and Update drive that same sequence
 * after mfAutoStartDelay. mfTime and mfDuration hold whichever fade is running, and a finished
 * fade-out deactivates the object.
 */
using UnityEngine;

public class CompositeEffect : MonoBehaviour {

	public bool mbAutoPlay = false;
	public float mfAutoLifetime = 0.5f;
	public float mfAutoFadeInTime = 0.0f;
	public float mfAutoFadeOutTime = 0.25f;
	public float mfAutoStartDelay = 0;
	public bool mbFading = true;
	public bool mbOrientToParent = false;
	public float mfAnimationSpeed = 1;
	public Vector3 mAutoStartOffset = Vector3.zero;

	public string SoundName;
	
	public bool IgnorePause = false;
	
	float mfTime = 0;
	float mfDuration = 0;
	float mfLifetime = 0;
	bool mbFadeIn = false;
	
	// This is terrible, but it's designed quick for what we need. An easy component-based system would be good for this sort of thing.
	ParticleSystem[] mParticles;
	EnemyDeathFx[] mFxScripts;
	Animation mAnimation;
	bool mbNeedToStart = false;
	Transform mOwner;	
	
	// Use this for initialization
	void Start () {
		if (mbAutoPlay) {
			init();
			// Autoplay keeps the effect invisible until the start delay runs out.
			mfLifetime = mfAutoLifetime;
			mbNeedToStart = true;

			if (mbFading) {
				Utils.setObjectAlpha(gameObject, 0);
			}
		}
	}

	public void init() {
		mParticles = gameObject.GetComponentsInChildren<ParticleSystem>(true);
		mAnimation = gameObject.GetComponentInChildren<Animation>();
		mFxScripts = gameObject.GetComponentsInChildren<EnemyDeathFx>();
	}

	public void start(float fadeInDelay, Transform owner, Transform parent, Vector3 pos, Vector3 hitDir, float scale) {
		// A delay of zero or less falls back to mfAutoFadeInTime.
		mfDuration = (fadeInDelay <= 0) ? mfAutoFadeInTime : fadeInDelay;
		mfTime = 0;
		mbFadeIn = true;
		mOwner = owner;

		if (mAnimation != null) {
			mAnimation["appear"].speed = mfAnimationSpeed;
			mAnimation.Play(PlayMode.StopAll);
		}
		if (mParticles != null) {
			foreach (ParticleSystem ps in mParticles) {
				ps.Clear();
				ps.Play();
			}
		}
		if (mFxScripts != null) {
			foreach (EnemyDeathFx fx in mFxScripts) {
				fx.spawn(pos, hitDir);
			}
		}

		if (mOwner != null) {
			PeriodicSpawner periodic = gameObject.GetComponent<PeriodicSpawner>();
			if (periodic != null) {
				periodic.setOwner(mOwner);
			}
		}

		gameObject.SetActive(true);

		// With no parent given, the effect goes under the shared one-shot root, and pos is local
		// to whichever parent was chosen.
		transform.parent = parent != null ? parent : Utils.GetOneShotPrefabRootGO().transform;
		transform.localPosition = pos;
		if (!mbOrientToParent) {
			transform.localRotation = Quaternion.identity;
		}
		// Scale multiplies the current local scale, so restarting the same object compounds it.
		transform.localScale = transform.localScale * scale;

		// This must follow setting mfDuration: a pending fade-in starts at alpha 0, while an
		// instant start shows at alpha 1.
		initFade();

		// Spawn debris
		Vector3 worldPos = transform.position;

		DebrisEffect[] debrisEffects = GetComponentsInChildren<DebrisEffect>();
		foreach (DebrisEffect debrisEffect in debrisEffects) {
			debrisEffect.spawnDebris(worldPos, hitDir, scale);
		}
		
		// Spawn an FX
		EnemyDeathFx[] fxs = GetComponentsInChildren<EnemyDeathFx>();
		foreach (EnemyDeathFx fx in fxs) {
			fx.spawn(worldPos, hitDir);
		}

		// Play an SFX
		if (SoundName != null && SoundName.Length > 0) {
			SoundBank.playSound(transform.position, SoundName, 1f, -1f, false);
		}

	}
	
	public void setLifetime(float time) {
		mfLifetime = time;
	}

	public void stop(float fadeOutDelay) {
		mfDuration = fadeOutDelay;
		mfTime = 0;
		mbFadeIn = false;
		if (mParticles != null) {
			foreach (ParticleSystem ps in mParticles) {
				ps.Stop();
			}
		}

		// A non-positive delay deactivates the object at once instead of fading.
		if (mfDuration <= 0) {
			gameObject.SetActive(false);
		}
	}

	void initFade() {
		if (mbFading) {
			if (mfDuration > 0) {
				Utils.setObjectAlpha(gameObject, 0);
			} else {
				Utils.setObjectAlpha(gameObject, 1);
			}
		}
	}

	// Update is called once per frame
	void Update () {
		float elapsedTime;
		
		if  (IgnorePause) {
			// Unscaled time keeps the effect running when Time.timeScale is reduced or zero.
			elapsedTime = Time.unscaledDeltaTime;
		} else {
			elapsedTime = Time.deltaTime;
		}
		
		if (mbAutoPlay) {
			mfAutoStartDelay -= elapsedTime;
			if (mfAutoStartDelay <= 0) {
				if (mbNeedToStart) {
					start(mfAutoFadeInTime, null, transform.parent, transform.localPosition + mAutoStartOffset, Vector3.zero, 1.0f);
					mbNeedToStart = false;
				}
				
				// The lifetime only counts after the start delay. When it ends, the fade-out uses
				// mfAutoFadeOutTime and autoplay switches off, so the effect is not restarted.
				mfLifetime -= elapsedTime;
				if (mfLifetime <= 0) {
					stop(mfAutoFadeOutTime);
					mbAutoPlay = false;
				}
			}
		} else if (mfLifetime > 0) {
			// Outside autoplay, a lifetime given through setLifetime counts down and then fades
			// out over mfAutoLifetime.
			mfLifetime -= elapsedTime;
			if (mfLifetime <= 0) {
				stop(mfAutoLifetime);
			}
		}

		if (mfDuration > 0) {
			mfTime += elapsedTime;
			// Clamping keeps perc at most 1. For example, 0.1 s into a 0.25 s fade-out gives perc
			// 0.4 and alpha 0.6.
			mfTime = Mathf.Min(mfTime, mfDuration);

			float perc = mfTime / mfDuration;
			float alpha;
			if (mbFadeIn) {
				alpha = perc;
			} else {
				alpha = 1 - perc;
			}
			if (mbFading) {
				Utils.setObjectAlpha(gameObject, alpha);
			}
			if (perc >= 1) {
				// Zeroing the duration ends the fade, so later frames skip this block until start
				// or stop sets a new one.
				mfDuration = 0;

				// Deactivate the effect if we are done fading out
				if (!mbFadeIn) {
					gameObject.SetActive(false);
				}
			}
		}
	}

	public Transform getOwner() {
		return mOwner;
	}
}
