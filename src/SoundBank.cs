/*
 * Plays audio clips from a fixed pool of AudioSources, chosen by index into mSounds or by name
 * through mSoundNames. One tagged scene bank is current and is reached through static wrappers.
 * Start builds the name map, makes this bank current by its GameObject name, instantiates the pool
 * under a shared root and seeds a per-clip-name table of the last source used. Each static call
 * resolves its id, with random ranges inclusive of the max. playSoundInternal then drops
 * near-simultaneous repeats and distant 3D sounds, takes the first idle source and scales volume
 * by the master volume. The delayed and pitch-varied paths skip those filters.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundBank : MonoBehaviour
{
	// Publics
	public int miNumSimulataneousSounds = 10;
	/// <summary>
	/// Indexed by integer sound id; each clip's name also keys sLastPlayedSounds.
	/// </summary>
	public AudioClip[] mSounds;
	/// <summary>
	/// Entry i names mSounds[i]; if a name appears twice, the later index wins in the map.
	/// </summary>
	public string[] mSoundNames;
	/// <summary>
	/// Used whenever a call passes a max distance of zero or less.
	/// </summary>
	public float mfDefaultRange = 150;
	/// <summary>
	/// Must carry an AudioSource; one copy is made per pool slot.
	/// </summary>
	public GameObject mSfxSourcePrefab;

	// Internals
	private Dictionary<string, int> mSoundNamesToIdMap = new Dictionary<string, int>();

	/// <summary>
	/// Static, so it multiplies every later play and outlives a change of current bank.
	/// </summary>
	private static float sMasterVolume = 1.0f;

	// Statics
	private static SoundBank mCurSoundBank = null;
	/// <summary>
	/// Parent of every pooled source; DebugEnableAudio toggles it to silence them all.
	/// </summary>
	private static GameObject sSoundBankRootGO;
	/// <summary>
	/// Static pool replaced by each bank's Start; instance methods on any bank read it.
	/// </summary>
	private static AudioData[] mAudioSources;
	private const float kMinTimeToRepeatSound = 0.01f;
	/// <summary>
	/// With 0.2 a varied repeat starts after up to 0.2 s, at a pitch between 0.7 and 1.3.
	/// </summary>
	private const float kSoundVariance = 0.2f;
	
	/// <summary>
	/// Keyed by clip name, so clips sharing a name share one entry. playSoundInternal reads it with
	/// the indexer, so a clip must have been seeded by some bank's Start before it is played.
	/// </summary>
	private static Dictionary<string, AudioSource> sLastPlayedSounds = new Dictionary<string, AudioSource>();

	// Sound ids callers name through SoundBank, each the SoundNames id of the same sound.
	public const int CoinSound = SoundNames.health_pickup_3;	// the id Pickup and GoldPurchaseWindow play for gold
	/// <summary>
	/// Values are SoundNames ids, so they pick the right clip only when mSounds follows that
	/// numbering.
	/// </summary>
	public static class eSFXId
	{
		public const int kSFXSuperAttack1 = SoundNames.rama_super_attack_wind_up;
		public const int kSFXSuperAttack1Fire = SoundNames.rama_super_attack_raindown;
		public const int kSFXSuperAttack2 = SoundNames.hanuman_super_attack_wind_up;
		public const int kSFXSuperAttack3 = SoundNames.rama_super_shockwave_blast;	// as Jatayu_SuperAttack plays at the same beat
		public const int kSFXJatauyWeaponFire = SoundNames.jatayu_super_attack;	// as Jatayu_SuperAttack plays at the same beat
	}
	public static class eSfxId
	{
		public const int MAHIRAVANA_SUPERATTACK_CAST = SoundNames.mahi_super_spell;
		public const int MAHIRAVANA_SUPERATTACK_CROW = SoundNames.mahi_super_kraken;
		public const int RAMA_FIRESUMMON_AOE_TELEGRAPH = SoundNames.fire_start;
		public const int SITA_OMNI_LAUNCH = SoundNames.sita_bow_release;
		public const int SITA_OMNI_THROW = SoundNames.sita_bow_throw;
		public const int SITA_OMNI_RETURN = SoundNames.sita_bow_catch;
	}
	public static class eSound
	{
		public const int VANITY_CLOSET_STATUE_TURN = SoundNames.vanity_tree_rumble_turn_1;
		public const int VANITY_CLOSET_STATUE_SLAM = SoundNames.tree_grind_stop;
		public const int VANITY_CLOSET_EXIT_TELE = SoundNames.portal;
	}

	/// <summary>
	/// Rescales each pooled source from its stored base volume, e.g. base 0.5 with master 0.8 gives
	/// 0.4. The pool must already exist, which needs a bank's Start to have run.
	/// </summary>
	public static void SetMasterVolume(float volume)
	{
		sMasterVolume = volume;

		foreach (AudioData audioData in mAudioSources)
		{
			audioData.audioSource.volume = audioData.volume * sMasterVolume;
		}
	}

	// Use this for initialization
	void Start()
	{
		int iIndex = 0;
		foreach (string soundName in mSoundNames)
		{
			mSoundNamesToIdMap[soundName] = iIndex;
			++iIndex;
		}

		// Store the current sound bank
		setCurrentSoundBank(transform.gameObject.name);

		sSoundBankRootGO = GameSingletons.GetInstance().GetSoundBankRootGO();

		// Sources made by an earlier bank stay under the root but are no longer in the pool.
		mAudioSources = new AudioData[miNumSimulataneousSounds];

		for(int i = 0; i < miNumSimulataneousSounds; i++)
		{
			mAudioSources[i] = new AudioData();

			GameObject sfx = Instantiate(mSfxSourcePrefab) as GameObject;
			mAudioSources[i].audioSource = sfx.GetComponent<AudioSource>();
			mAudioSources[i].volume = sMasterVolume;
			sfx.transform.parent = sSoundBankRootGO.transform;
		}
		
		foreach (AudioClip item in mSounds)
		{
			// Checked first because the dictionary is static and another bank may already have
			// seeded the same name.
			if (!sLastPlayedSounds.ContainsKey(item.name))
			{
				sLastPlayedSounds.Add(item.name, null);
			}
		}
	}

	public static void DebugEnableAudio(bool toggle)
	{
		sSoundBankRootGO.SetActive(toggle);
	}

	/// <summary>
	/// Returns the first idle source in pool order, or null when all are busy.
	/// </summary>
	private AudioData findFreeAudioSource()
	{
		foreach(AudioData audioData in mAudioSources)
		{
			if(audioData.audioSource.isPlaying == false)
			{
				return audioData;
			}
		}
		// No sources free so return no source and fail silently
		return null;
	}

	public AudioSource playSoundInternal(Vector3 pos, int soundId, float volume, float maxDistance, bool b2D, bool bLooping, bool allowPitchVariance)
	{
		// Only the upper bound is checked; names resolve to non-negative ids.
		if(soundId < mSounds.Length)
		{
			AudioSource lastPlayedSound = sLastPlayedSounds[mSounds[soundId].name];
			
			// Stops the same clip from stacking when it started on its last source under 0.01 s
			// ago at volume above 0.4. With pitch variance, the request is replayed slightly
			// delayed and detuned instead, and that source is not returned.
			if (lastPlayedSound != null && 
				lastPlayedSound.isPlaying && 
				lastPlayedSound.clip.name == mSounds[soundId].name &&
				lastPlayedSound.time < kMinTimeToRepeatSound &&
				lastPlayedSound.volume > 0.4f)
			{
				if (allowPitchVariance)
				{
					playSoundInternalWithVariance(pos, soundId, volume, maxDistance, kSoundVariance, bLooping);
				}
				
				return null;
			}

			// Example: with the default range of 150 and the camera 200 away, 40000 > 22500, so
			// the sound is culled. 2D and looping sounds, or no main camera, skip this test.
			float fDistance = (maxDistance <= 0.0f) ? mfDefaultRange : maxDistance;
			if (!b2D && !bLooping && Camera.main != null && Utils.distanceSquared(pos, Camera.main.transform.position) > fDistance*fDistance)
			{
				return null;
			}
			
			AudioData audioData = findFreeAudioSource();
			AudioSource audioSource = null;
			
			if(audioData != null)
			{
				audioData.volume = volume;
				audioSource = audioData.audioSource;
				audioSource.transform.localPosition = pos;
				audioSource.maxDistance = fDistance;
				audioSource.pitch = 1.0f;

				AudioClip audioClip = mSounds[soundId];
				// An unloaded clip starts loading and this request is dropped, though the source
				// was already moved and given its volume; later requests play once it has loaded.
				if (audioClip.loadState != AudioDataLoadState.Loaded)
				{
					audioClip.LoadAudioData();
					return null;
				}
				audioSource.clip = audioClip;
				audioSource.loop = bLooping;
				audioSource.volume = (volume * sMasterVolume);
				// 0 makes the source fully 2D and 1 fully 3D.
				audioSource.spatialBlend = b2D ? 0.0f : 1.0f;
				audioSource.Play();

				// Recorded so the repeat filter can spot a second request for this clip.
				sLastPlayedSounds[audioClip.name] = audioSource;
			}
			else
			{
				// Fail silently on not having an open source to play the sound on
			}
		    return audioSource;
		}
		else
		{
			// Fail silently on an invalid Sound ID
			return null;
		}
	}
	
	/// <summary>
	/// Same setup as playSoundInternal but with no repeat, distance or load checks; PlayDelayed
	/// starts it after delaySeconds.
	/// </summary>
	public AudioSource playSoundInternalWithDelay(Vector3 pos, int soundId, float volume, float maxDistance, float delaySeconds, bool b2D, bool bLooping)
	{
		if(soundId < mSounds.Length)
		{
			AudioData audioData = findFreeAudioSource();
			AudioSource audioSource = null;
			
			if(audioData != null)
			{
				audioData.volume = volume;
				audioSource = audioData.audioSource;
				audioSource.transform.localPosition = pos;
				audioSource.pitch = 1.0f;
				if(maxDistance > 0.0f) 
				{ 
					audioSource.maxDistance = maxDistance; 
				}
				else
				{
					audioSource.maxDistance = mfDefaultRange; 
				}
				
				AudioClip audioClip = mSounds[soundId];
				audioSource.clip = audioClip;
				audioSource.loop = bLooping;
				audioSource.spatialBlend = b2D ? 0.0f : 1.0f;
				audioSource.volume = (volume * sMasterVolume);
				audioSource.PlayDelayed(delaySeconds);

				sLastPlayedSounds[audioClip.name] = audioSource;
			}
			else
			{
				// Fail silently on not having an open source to play the sound on
			}
			
		    return audioSource;
		}
		else
		{
			// Fail silently on an invalid Sound ID
			return null;
		}
	}
	
	/// <summary>
	/// Always plays through the current bank in 3D. Pitch is 1 ± 1.5 × variance, so with variance
	/// 0.2 fClampedVariance is 0.3 and pitch falls in 0.7–1.3.
	/// </summary>
	public AudioSource playSoundInternalWithVariance(Vector3 pos, int soundId, float volume, float maxDistance, float variance, bool bLooping)
	{
		if(mCurSoundBank != null && soundId >= 0)
		{
			AudioSource audioSource = mCurSoundBank.playSoundInternalWithDelay(pos, soundId, volume, maxDistance, Random.value * variance, false, bLooping);
			if (audioSource != null)
			{
				float fClampedVariance = variance * 1.5f;
				
				audioSource.pitch = (Random.value * (fClampedVariance * 2.0f)) + (1.0f - fClampedVariance);
			}
			
			return audioSource;
		}
		return null;
	}
	
	public void LoadAudioClip(int soundId)
	{
		if (soundId < mSounds.Length)
		{
			AudioClip audioClip = mSounds[soundId];
			if (audioClip != null)
			{
				audioClip.LoadAudioData();
			}
			else
			{
                Debug.LogError("Sound missing: " + soundId + "\n");
			}
		}
	}
	
	public void UnloadAudioClip(int soundId)
	{
		if (soundId < mSounds.Length)
		{
			AudioClip audioClip = mSounds[soundId];
			audioClip.UnloadAudioData();
		}
	}

	// Static Methods
	public static bool setCurrentSoundBank(string name)
	{	
		// Searches only active tagged objects; the first one with a matching name becomes current,
		// and false leaves the current bank unchanged.
		GameObject[] soundBanks = GameObject.FindGameObjectsWithTag("SoundBank");
		foreach(GameObject go in soundBanks)
		{
			if(go.name == name)
			{
				mCurSoundBank = go.GetComponent<SoundBank>();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 3D with pitch variance allowed; passing 0 as max distance selects mfDefaultRange.
	/// </summary>
	public static AudioSource playSound(Vector3 pos, int soundId, float volume = 1.0f, bool bLooping = false)
	{
		if(mCurSoundBank != null)
		{
			return mCurSoundBank.playSoundInternal(pos, soundId, volume, 0.0f, false, bLooping, true);
		}
		return null;
	}
	
	public static AudioSource playSound(Vector3 pos, int soundId, float volume, float maxDistance, bool bLooping)
	{
		if(mCurSoundBank != null)
		{
			return mCurSoundBank.playSoundInternal(pos, soundId, volume, maxDistance, false, bLooping, true);
		}
		return null;
	}
	
	public static AudioSource playSound(Vector3 pos, int soundId, float volume, float maxDistance, bool bLooping, bool allowPitchVariance)
	{
		if(mCurSoundBank != null)
		{
			return mCurSoundBank.playSoundInternal(pos, soundId, volume, maxDistance, false, bLooping, allowPitchVariance);
		}
		return null;
	}
	
	public static AudioSource playSoundWithDelay(Vector3 pos, int soundId, float volume, float maxDistance, float startDelay, bool bLooping)
	{
		if(mCurSoundBank != null)
		{
			return mCurSoundBank.playSoundInternalWithDelay(pos, soundId, volume, maxDistance, startDelay, false, bLooping);
		}
		return null;
	}
	
	/// <summary>
	/// Random.Range on ints excludes the max, so the +1 makes maxSoundId inclusive: 198 and 199
	/// give one of the two.
	/// </summary>
	public static AudioSource playRandomSound(Vector3 pos, int minSoundId, int maxSoundId, float volume = 1.0f, bool bLooping = false)
	{	
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int randomSoundId = Random.Range(minSoundId, maxSoundId+1);
			source = mCurSoundBank.playSoundInternal(pos, randomSoundId, volume, 0.0f, false, bLooping, true);
		}
		return source;
	}
	
	public static AudioSource playRandomSound(Vector3 pos, int minSoundId, int maxSoundId, float volume, float maxDistance, bool bLooping)
	{
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int randomSoundId = Random.Range(minSoundId, maxSoundId+1);
			source = mCurSoundBank.playSoundInternal(pos, randomSoundId, volume, maxDistance, false, bLooping, true);
		}
		
		return source;
	}

	public static AudioSource playSound(Vector3 pos, string soundId, float volume = 1.0f, float maxDistance = -1.0f, bool bLooping = false)
	{
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int soundIdInt = getSoundIdFromName(soundId);
			if(soundIdInt >= 0)
			{
				source = mCurSoundBank.playSoundInternal(pos, soundIdInt, volume, maxDistance, false, bLooping, true);
			}
		}
		
		return source;
	}
	
	public static AudioSource playSound(Vector3 pos, string soundId, float volume, float maxDistance, bool bLooping, bool allowPitchVariance)
	{
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int soundIdInt = getSoundIdFromName(soundId);
			if(soundIdInt >= 0)
			{
				source = mCurSoundBank.playSoundInternal(pos, soundIdInt, volume, maxDistance, false, bLooping, allowPitchVariance);
			}
		}
		
		return source;
	}
	
	/// <summary>
	/// Takes numSounds consecutive ids from the named one, e.g. id 5 with 3 sounds picks 5, 6 or 7;
	/// 1 or fewer plays the named sound alone.
	/// </summary>
	public static AudioSource playRandomSound(Vector3 pos, string minSoundId, int numSounds, float volume, float maxDistance, bool bLooping = false)
	{
		AudioSource source = null;

		if(mCurSoundBank != null)
		{
			int minSoundIdInt = getSoundIdFromName(minSoundId);
			int maxSoundIdInt = -1;
			
			if(minSoundIdInt >= 0)
			{
                maxSoundIdInt = (numSounds > 1) ? minSoundIdInt+(numSounds-1) : -1; 
				if(maxSoundIdInt >= 0)
				{
					int randomSoundId = Random.Range(minSoundIdInt, maxSoundIdInt+1);
					source = mCurSoundBank.playSoundInternal(pos, randomSoundId, volume, maxDistance, false, bLooping, true);
				}
				else
				{
					source = mCurSoundBank.playSoundInternal(pos, minSoundIdInt, volume, maxDistance, false, bLooping, true);
				}
			}
		}
		
		return source;
	}
	
	/// <summary>
	/// Both names must sit at consecutive indices in mSounds for the random pick to stay among the
	/// intended clips.
	/// </summary>
	public static AudioSource playRandomSound(Vector3 pos, string minSoundId, string maxSoundId, float volume, float maxDistance = -1.0f, bool bLooping = false)
	{
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int minSoundIdInt = getSoundIdFromName(minSoundId);
			int maxSoundIdInt = getSoundIdFromName(maxSoundId);
			
			if(minSoundIdInt >= 0)
			{
				if(maxSoundIdInt >= 0)
				{
					int randomSoundId = Random.Range(minSoundIdInt, maxSoundIdInt+1);
					source = mCurSoundBank.playSoundInternal(pos, randomSoundId, volume, maxDistance, false, bLooping, true);
				}
				else
				{
					source = mCurSoundBank.playSoundInternal(pos, minSoundIdInt, volume, maxDistance, false, bLooping, true);
				}
			}
		}
		
		return source;
	}
	
	public static AudioSource playSoundWithDelay(Vector3 pos, string soundId, float volume, float maxDistance, float startDelay, bool bLooping)
	{
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int soundIdInt = getSoundIdFromName(soundId);
			if(soundIdInt >= 0)
			{
				source = mCurSoundBank.playSoundInternalWithDelay(pos, soundIdInt, volume, maxDistance, startDelay, false, bLooping);
			}
		}
		
		return source;
	}
	
	/// <summary>
	/// Returns -1 when there is no current bank, the name is null or it is unknown; every caller
	/// tests for a value of 0 or more.
	/// </summary>
	public static int getSoundIdFromName(string name)
	{
		if(mCurSoundBank != null && name != null)
		{
			int id = -1;
			if (mCurSoundBank.mSoundNamesToIdMap.TryGetValue(name, out id))
			{
				return id;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// The 2D flag skips distance culling and sets spatialBlend to 0; the position is still applied
	/// to the source.
	/// </summary>
	public static AudioSource playSound2d(Vector3 pos, int soundId, float volume = 1.0f, bool bLooping = false)
	{
		if(mCurSoundBank != null)
		{
			return mCurSoundBank.playSoundInternal(pos, soundId, volume, 0.0f, true, bLooping, true);
		}
		return null;
	}
	
	public static AudioSource playSound2d(Vector3 pos, int soundId, float volume, float maxDistance, bool bLooping)
	{
		if(mCurSoundBank != null)
		{
			return mCurSoundBank.playSoundInternal(pos, soundId, volume, maxDistance, true, bLooping, true);
		}
		return null;
	}

	public static AudioSource playSoundWithDelay2d(Vector3 pos, int soundId, float volume, float maxDistance, float startDelay, bool bLooping)
	{
		if(mCurSoundBank != null)
		{
			return mCurSoundBank.playSoundInternalWithDelay(pos, soundId, volume, maxDistance, startDelay, true, bLooping);
		}
		return null;
	}
	
	/// <summary>
	/// Pitch variance is off here, so a repeat inside the 0.01 s window is dropped instead of
	/// replayed.
	/// </summary>
	public static AudioSource playRandomSound2d(Vector3 pos, int minSoundId, int maxSoundId, float volume = 1.0f, bool bLooping = false)
	{	
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int randomSoundId = Random.Range(minSoundId, maxSoundId+1);
			source = mCurSoundBank.playSoundInternal(pos, randomSoundId, volume, 0.0f, true, bLooping, false);
		}
		return source;
	}
	
	public static AudioSource playRandomSound2d(Vector3 pos, int minSoundId, int maxSoundId, float volume, float maxDistance, bool bLooping)
	{
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int randomSoundId = Random.Range(minSoundId, maxSoundId+1);
			source = mCurSoundBank.playSoundInternal(pos, randomSoundId, volume, maxDistance, true, bLooping, false);
		}
		
		return source;
	}
	
	public static AudioSource playRandomSound2d(Vector3 pos, string minSoundId, string maxSoundId, float volume, float maxDistance, bool bLooping)
	{
		AudioSource source = null;
		
		// As in the 3D version, an unknown min name plays nothing and an unknown max name plays the min sound alone.
		int minSoundIdInt = getSoundIdFromName(minSoundId);
		int maxSoundIdInt = getSoundIdFromName(maxSoundId);
		
		
		// Without a current bank both ids are already -1, so the extra test changes nothing.
		if(mCurSoundBank != null && minSoundIdInt >= 0)
		{
			// Example: names at 10 and 12 give 10–12; an unknown max gives Range(10, 11), which is
			// always 10.
			int randomSoundId = Random.Range(minSoundIdInt, (maxSoundIdInt >= 0 ? maxSoundIdInt : minSoundIdInt)+1);
			source = mCurSoundBank.playSoundInternal(pos, randomSoundId, volume, maxDistance, true, bLooping, false);
		}
		
		return source;
	}

	public static AudioSource playSound2d(Vector3 pos, string soundId, float volume, float maxDistance, bool bLooping)
	{
		AudioSource source = null;
		
		
		if(mCurSoundBank != null)
		{
			int soundIdInt = getSoundIdFromName(soundId);
			if(soundIdInt >= 0)
			{
				source = mCurSoundBank.playSoundInternal(pos, soundIdInt, volume, maxDistance, true, bLooping, false);
			}
		}
		
		return source;
	}
	
	public static AudioSource playSoundWithDelay2d(Vector3 pos, string soundId, float volume, float maxDistance, float startDelay, bool bLooping)
	{
		AudioSource source = null;
		
		if(mCurSoundBank != null)
		{
			int soundIdInt = getSoundIdFromName(soundId);
			if(soundIdInt >= 0)
			{
				source = mCurSoundBank.playSoundInternalWithDelay(pos, soundIdInt, volume, maxDistance, startDelay, true, bLooping);
			}
		}
		
		return source;
	}

	/// <summary>
	/// Name-based entry that SoundBankData uses to preload whole groups; unknown names are skipped
	/// silently.
	/// </summary>
	public static void LoadAudioClip(string soundId)
	{
		if (mCurSoundBank != null)
		{
			int soundIdInt = getSoundIdFromName(soundId);
			if (soundIdInt >= 0)
			{
		        mCurSoundBank.LoadAudioClip(soundIdInt);
		    }
		}
	}	

	public static void UnloadAudioClip(string soundId)
	{
		if (mCurSoundBank != null)
		{
			int soundIdInt = getSoundIdFromName(soundId);
			if (soundIdInt >= 0)
			{
		        mCurSoundBank.UnloadAudioClip(soundIdInt);
		    }
		}
	}	

	/// <summary>
	/// Pairs a pooled source with the base volume last requested on it, so SetMasterVolume can
	/// rescale without compounding.
	/// </summary>
	private class AudioData
	{
		public AudioSource audioSource;
		public float volume;
	}
}
