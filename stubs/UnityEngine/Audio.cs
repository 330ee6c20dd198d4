// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener: no sound, only the real playing state.
namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public class AudioClip : Object
    {
        // Every clip is a placeholder with no audio data: it plays for this nominal length.
        internal const float kPlaceholderLength = 2.0f;

        private float mLength = kPlaceholderLength;
        private AudioDataLoadState mLoadState = AudioDataLoadState.Unloaded;

        public AudioClip()
        {
        }

        public float length
        {
            get { return mLength; }
        }

        public AudioDataLoadState loadState
        {
            get { return mLoadState; }
        }

        // There is no audio data to read, so loading finishes at once.
        public bool LoadAudioData()
        {
            mLoadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            mLoadState = AudioDataLoadState.Unloaded;
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip mClip;
        private float mVolume = 1.0f;
        private float mPitch = 1.0f;
        private bool mLoop;
        private bool mPlayOnAwake = true;
        private float mSpatialBlend;
        private float mMaxDistance = 500.0f;
        private float mTime;
        private float mDelay;
        private bool mPlaying;
        private bool mPaused;

        public AudioClip clip
        {
            get { return mClip; }
            set { mClip = value; }
        }

        public float volume
        {
            get { return mVolume; }
            set { mVolume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return mPitch; }
            set { mPitch = value; }
        }

        public bool loop
        {
            get { return mLoop; }
            set { mLoop = value; }
        }

        public float spatialBlend
        {
            get { return mSpatialBlend; }
            set { mSpatialBlend = Mathf.Clamp01(value); }
        }

        public float maxDistance
        {
            get { return mMaxDistance; }
            set { mMaxDistance = value; }
        }

        public float time
        {
            get { return mTime; }
            set { mTime = value; }
        }

        public bool isPlaying
        {
            get { return mPlaying && !mPaused; }
        }

        public void Play()
        {
            PlayDelayed(0.0f);
        }

        public void PlayDelayed(float delay)
        {
            if (mClip == null)
            {
                return;
            }
            mPlaying = true;
            mPaused = false;
            mTime = 0.0f;
            mDelay = delay;
        }

        public void Stop()
        {
            mPlaying = false;
            mPaused = false;
            mTime = 0.0f;
            mDelay = 0.0f;
        }

        public void Pause()
        {
            if (mPlaying)
            {
                mPaused = true;
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1.0f);
        }

        // As in Unity: a temporary object with a source plays the clip and is destroyed when the clip ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                return;
            }
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1.0f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * ((Time.timeScale < 0.01f) ? 0.01f : Time.timeScale));
        }

        internal override void EngineAwake()
        {
            if (mPlayOnAwake && mClip != null)
            {
                Play();
            }
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (!mPlaying || mPaused)
            {
                return;
            }
            float dt = deltaTime;
            if (mDelay > 0.0f)
            {
                mDelay -= dt;
                if (mDelay > 0.0f)
                {
                    return;
                }
                dt = -mDelay;
                mDelay = 0.0f;
            }
            // Playback time only moves forward here, by the size of the pitch, whereas in Unity a
            // negative pitch plays the clip backwards.
            mTime += dt * Mathf.Abs(mPitch);
            float length = (mClip != null) ? mClip.length : 0.0f;
            if (mTime >= length)
            {
                if (mLoop)
                {
                    mTime = (length > 0.0f) ? (mTime % length) : 0.0f;
                }
                else
                {
                    mPlaying = false;
                    mTime = 0.0f;
                }
            }
        }
    }
}
