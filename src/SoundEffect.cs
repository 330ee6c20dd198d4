/*
 * Plays a named sound, or a random one from an inclusive name range, at this object's position
 * through SoundBank. It plays once on Start when AutoPlay is set, then again after random delays
 * when RepeatPlay is also set. Each repeat stops the previous source first, and OnDestroy stops
 * the last one only when StopOnDeath is set.
 */
using UnityEngine;

public class SoundEffect : MonoBehaviour
{
	// Publics
	public bool AutoPlay = true;
	public string SoundName;
	/// <summary>
	/// Left empty, Start copies SoundName into it, so the range holds a single sound.
	/// </summary>
	public string MaxSoundName;
	/// <summary>
	/// Zero or below selects the bank's default range.
	/// </summary>
	public float Range = -1f;
	public float Volume = 1f;
	public bool Looping = false;
	public bool PlayAs2D = false;
	public bool StopOnDeath = false;
	public bool RepeatPlay = false;
	public float RepeatPlayDelayMin;
	public float RepeatPlayDelayMax;

	// Internals
	private float mfTimer = 0.0f;
	/// <summary>
	/// Null when the bank dropped or culled the last request.
	/// </summary>
	private AudioSource mSource = null;
	
	// Use this for initialization
	void Start()
	{
		if(MaxSoundName == null || MaxSoundName.Length <= 0)
		{
			MaxSoundName = SoundName;
		}
		
		if(AutoPlay == true)
		{
			playSound();
		
			if(RepeatPlay == true)
			{
				// The timer is armed only inside the AutoPlay branch, so RepeatPlay without
				// AutoPlay never plays. Example: min 2 and max 5 give a first repeat 2–5 s after
				// Start.
				mfTimer = Random.Range(RepeatPlayDelayMin, RepeatPlayDelayMax);
			}
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// A timer at zero means repeating is off.
		if(mfTimer > 0.0f)
		{
			mfTimer -= Time.deltaTime;
			if(mfTimer <= 0.0f)
			{
				mfTimer = Random.Range(RepeatPlayDelayMin, RepeatPlayDelayMax);
				if(mSource != null)
				{
					mSource.Stop();
					mSource = null;
				}
				playSound();
			}
		}
	}
	
	void OnDestroy()
	{
		if(StopOnDeath == true && mSource != null)
		{
			mSource.Stop();
		}
	}

	private void playSound()
	{
		if(SoundName != null && SoundName.Length > 0)
		{
			if(PlayAs2D == true)
			{
				// The 2D path turns pitch variance off, so a near-simultaneous repeat is dropped
				// rather than detuned.
				mSource = SoundBank.playRandomSound2d(transform.position, SoundName, MaxSoundName, Volume, Range, Looping);
			}
			else
			{
				mSource = SoundBank.playRandomSound(transform.position, SoundName, MaxSoundName, Volume, Range, Looping);
			}
		}
	}
}
