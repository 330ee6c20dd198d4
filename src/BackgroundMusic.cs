/*
 * Plays level and event music through two AudioSources and fades between them. Awake registers for
 * every music event, and OnEvent crossfades to that event's clip. Each frame, Update does three
 * jobs on unscaled time: it replays the current source after a delay once it stops, runs a slow
 * whole-mix fade that drives mfMainVolume, and runs a fast crossfade from mSource to mDest. Output
 * volume is the crossfade share × mfMaxVolume × mfMainVolume × mfMasterVolume. When no crossfade
 * is running, mbSetVolume flags that this product must be reapplied to the current source.
 */
using UnityEngine;
using System;

public class BackgroundMusic : MonoBehaviour, IEventListener
{
    private const float kEventCrossfadeTime = 2f;
    private const float kLevelFadeInTime = 2f;
    /// <summary>
    /// Awake writes this over the inspector's mfMaxVolume. Level or event data replaces it later
    /// with its own volume.
    /// </summary>
    private const float kMaxVolumeOverride = 0.35f;

    public AudioSource mSource1;
    public AudioSource mSource2;
    public float mfMaxVolume = 1f;

    float mfTime;
    float mfDuration;
    /// <summary>
    /// Sentinel states: -2 means the first stop, which waits 1 s; -1 means a replay has happened,
    /// so the next wait is a random 5–10 s; a positive value is a countdown.
    /// </summary>
    float mfLoopDelay = -2f;
    float mfMainVolume = 1f;
    /// <summary>
    /// -1 means unset. Start fills it from the player's music setting unless SetMasterVolume ran
    /// first.
    /// </summary>
    float mfMasterVolume = -1f;
    
    AudioSource mSource;
    AudioSource mDest;
    AudioSource mCurrentSource;
    AudioClip mCurrentLevelMusic;

    float mfMainFadeDuration;
    float mfMainFadeTime;
    float mfFadeTimeMul;
    bool mbSetVolume;

    private static BackgroundMusic sSingleton;
    /// <summary>
    /// Lazy lookup. If no object exists it logs an error and returns null, and the next call
    /// searches again.
    /// </summary>
    public static BackgroundMusic GetInstance()
    {
        if (sSingleton == null)
        {
            var song = FindObjectOfType<BackgroundMusic>();
            sSingleton = song;

            if (song == null)
            {
                Debug.LogError("No background music object found! Enable 'Level_Bg_Music' under _LevelRoot to get rid of this error, or unpause to continue (you may see this error a couple times, unpause again). Note that unpausing may cause more errors later on.");
            }
        }
        
        return sSingleton;
    }

    public void SetMasterVolume(float volume)
    {
        mfMasterVolume = volume;
        mbSetVolume = true;
    }

    void Awake()
    {
        if (sSingleton == null)
        {
            sSingleton = this;
        }

        mCurrentSource = mSource1;

        var events = BackgroundMusicData.GetAllEvents();
        foreach (var e in events)
        {
            EventManager.GetInstance().AddListener(e, this);
        }

        mfMaxVolume = kMaxVolumeOverride;
    }


    public void OnEvent(string eventString, string userData)
    {
        var musicData = BackgroundMusicData.GetEventMusic(eventString);
        if (musicData != null)
        {
            // The event clip also becomes mCurrentLevelMusic, so resumeLevelMusic later returns to
            // this clip.
            mCurrentLevelMusic = Resources.Load<AudioClip>(musicData.mMusicPath);

            mfMaxVolume = musicData.mVolume;
            crossfadeToClip(mCurrentLevelMusic, kEventCrossfadeTime);
        }
    }

    // Use this for initialization
    void Start()
    {
        if (mfMasterVolume == -1f)
        {
            mfMasterVolume = PlayerEntitlement.GetPlayerEntitlement().GetMusicVolume();
        }

        mbSetVolume = true;
        mSource1.enabled = true;
        mSource2.enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Trace: a clip ends with the delay at -2, so it is set to 1; after 1 s of countdown the
        // source plays and the delay becomes -1. The next stop picks a random 5–10 s wait.
        if (!mCurrentSource.isPlaying)
        {
            if (mfLoopDelay == -2f)
            {
                mfLoopDelay = 1f;
            }
            else if (mfLoopDelay == -1f)
            {
                mfLoopDelay = UnityEngine.Random.RandomRange(5f, 10f);
            }
            else
            {
                mfLoopDelay -= Time.unscaledDeltaTime;

                if (mfLoopDelay < 0)
                {
                    mfLoopDelay = -1f;

                    mCurrentSource.Play();
                    mbSetVolume = true;
                }
            }
        }

        // Slow fade in/out
        if (mfMainFadeDuration > 0f)
        {
            // mfFadeTimeMul is +1 for fadein and -1 for fadeout. Example: fadein(2) after 1 s
            // gives a ratio of 0.5, so half volume. Reaching 0 or 1 ends the fade.
            mfMainFadeTime += mfFadeTimeMul * Time.unscaledDeltaTime;
            mfMainFadeTime = Mathf.Clamp(mfMainFadeTime, 0f, mfMainFadeDuration);

            float fadeRatio = mfMainFadeTime / mfMainFadeDuration;

            if (fadeRatio >= 1f || fadeRatio <= 0f)
            {
                mfMainFadeDuration = 0f;
            }

            mfMainVolume = fadeRatio;
            mbSetVolume = true;
        }

        // Faster fade in/out
        if (mfDuration > 0f)
        {
            // Example: duration 2 after 0.5 s gives ratio 0.25, so mSource plays at 0.75 and mDest
            // at 0.25 of full volume.
            mfTime += Time.unscaledDeltaTime;

            mfTime = Mathf.Min(mfDuration, mfTime);

            float interpRatio = mfTime / mfDuration;
            
            float source1Mul = 1f - interpRatio;
            float source2Mul = interpRatio;
            
            mSource.volume = source1Mul * mfMaxVolume * mfMainVolume * mfMasterVolume;
            mDest.volume = source2Mul * mfMaxVolume * mfMainVolume * mfMasterVolume;

            // When the crossfade finishes, mDest becomes the current source and the old one is
            // paused.
            if (mfTime >= mfDuration)
            {
                mCurrentSource = mDest;
                mCurrentSource.volume = mfMaxVolume * mfMainVolume * mfMasterVolume;
                mSource.Pause();

                mfTime = 0f;
                mfDuration = 0f;
            }
        }
        // fix volume sliders
        else if (mbSetVolume)
        {
            mbSetVolume = false;
            mCurrentSource.volume = mfMainVolume * mfMaxVolume * mfMasterVolume;
        }
    }

    /// <summary>
    /// Nothing here calls Play. If the current source is stopped, Update starts it after the loop
    /// delay.
    /// </summary>
    public void playLevelMusic()
    {
        string id = GameSingletons.GetInstance().GetCurrentLevelID();
        var musicData = BackgroundMusicData.GetLevelMusic(id);

        if (musicData != null)
        {
            mCurrentSource.clip = Resources.Load<AudioClip>(musicData.mMusicPath);
            mCurrentLevelMusic = mCurrentSource.clip;

            mfMaxVolume = musicData.mVolume;
            fadein(kLevelFadeInTime);
        }
    }

    public void crossfade(float duration)
    {
        mfDuration = duration;
        mfTime = 0f;

        mSource = mCurrentSource;
        // The destination is whichever source is not current.
        mDest = mCurrentSource == mSource1 ? mSource2 : mSource1;

        mDest.Play();
    }

    public void crossfadeToClip(AudioClip clip, float duration)
    {
        if (mCurrentSource == mSource1)
        {
            mSource2.clip = clip;
        }
        else
        {
            mSource1.clip = clip;
        }

        crossfade(duration);
    }

    public void fadeout(float duration)
    {
        mfMainFadeDuration = duration;
        // Starting the time at the full duration makes the ratio begin at 1 and fall to 0.
        mfMainFadeTime = mfMainFadeDuration;
        mfMainVolume = 1f;
        mfFadeTimeMul = -1f;
    }

    public bool isDoneFadingOut()
    {
        // This is true only once the clamp has brought the volume exactly to 0. It is also true
        // straight after fadein resets the volume.
        return mfMainVolume == 0f;
    }

    public void fadein(float duration)
    {
        mfMainFadeDuration = duration;
        mfMainFadeTime = 0f;
        mfMainVolume = 0f;
        mfFadeTimeMul = 1f;
    }

    public void changeSource1(AudioClip clip)
    {
        mSource1.clip = clip;
        // Resetting the delay to -2 makes the next stop wait only 1 s before replay.
        mfLoopDelay = -2f;
    }

    public void changeSource2(AudioClip clip)
    {
        mSource2.clip = clip;
        mfLoopDelay = -2f;
    }

    public void resumeLevelMusic(float duration)
    {
        crossfadeToClip(mCurrentLevelMusic, duration);
    }
}
