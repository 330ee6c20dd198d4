// Stand-in for the Unity engine: legacy Animation component, AnimationState, AnimationClip, AnimationEvent and AnimationCurve as plain state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public struct Keyframe
    {
        private float mTime;
        private float mValue;

        public Keyframe(float time, float value)
        {
            mTime = time;
            mValue = value;
        }

        public float time
        {
            get { return mTime; }
            set { mTime = value; }
        }

        public float value
        {
            get { return mValue; }
            set { mValue = value; }
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] mKeys;

        public AnimationCurve(params Keyframe[] keys)
        {
            mKeys = (keys != null) ? (Keyframe[])keys.Clone() : new Keyframe[0];
            Array.Sort(mKeys, (a, b) => a.time.CompareTo(b.time));
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])mKeys.Clone(); }
            set { mKeys = (value != null) ? (Keyframe[])value.Clone() : new Keyframe[0]; }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        // Linear interpolation between the surrounding keys, clamped to the first and last key.
        public float Evaluate(float time)
        {
            if (mKeys.Length == 0)
            {
                return 0.0f;
            }
            if (time <= mKeys[0].time)
            {
                return mKeys[0].value;
            }
            // Between two keys the value here follows a straight line, unlike Unity, which follows
            // the keys' tangents. Keyframe(time, value) leaves those tangents at 0 in Unity, so
            // for keys (0, 0) and (1, 1) Unity gives 0.15625 at time 0.25 (3t² − 2t³), while this
            // loop gives 0.25. Curves made by Linear come out the same in both.
            for (int i = 1; i < mKeys.Length; ++i)
            {
                if (time <= mKeys[i].time)
                {
                    Keyframe a = mKeys[i - 1];
                    Keyframe b = mKeys[i];
                    float span = b.time - a.time;
                    float t = (span > 0.0f) ? (time - a.time) / span : 1.0f;
                    return a.value + (b.value - a.value) * t;
                }
            }
            return mKeys[mKeys.Length - 1].value;
        }
    }

    public sealed class AnimationEvent
    {
        private float mTime;
        private string mStringParameter = string.Empty;
        private float mFloatParameter;
        private int mIntParameter;

        public float time
        {
            get { return mTime; }
            set { mTime = value; }
        }

        public string stringParameter
        {
            get { return mStringParameter; }
            set { mStringParameter = value; }
        }

        public float floatParameter
        {
            get { return mFloatParameter; }
            set { mFloatParameter = value; }
        }

        public int intParameter
        {
            get { return mIntParameter; }
            set { mIntParameter = value; }
        }

    }

    public class AnimationClip : Object
    {
        private float mLength;
        private bool mLegacy;
        private List<AnimationCurve> mCurves = new List<AnimationCurve>();

        public AnimationClip()
        {
        }

        // The clip lasts as long as its longest curve, or the length it was given.
        public float length
        {
            get { return mLength; }
        }

        public bool legacy
        {
            get { return mLegacy; }
            set { mLegacy = value; }
        }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            // The path, type and property name are ignored and the curve is only added, so the
            // clip never moves anything, and a second curve for the same property stays beside the
            // first. Unity replaces that curve, and removes it when curve is null; a null curve
            // throws here at curve.keys.
            mCurves.Add(curve);
            Keyframe[] keys = curve.keys;
            if (keys.Length > 0 && keys[keys.Length - 1].time > mLength)
            {
                mLength = keys[keys.Length - 1].time;
            }
        }
    }

    // A handle on one clip entry of an Animation; the entry itself lives in the component, so a copied component gets its own.
    public sealed class AnimationState
    {
        private Animation mOwner;
        private string mName;

        internal AnimationState(Animation owner, string name)
        {
            mOwner = owner;
            mName = name;
        }

        public float length { get { return Entry.Length; } }

        public float speed
        {
            get { return Entry.mSpeed; }
            set { Animation.ClipEntry e = Entry; e.mSpeed = value; Entry = e; }
        }

        public float time
        {
            get { return Entry.mTime; }
            set { Animation.ClipEntry e = Entry; e.mTime = value; Entry = e; }
        }

        public float normalizedTime
        {
            get { Animation.ClipEntry e = Entry; return (e.Length > 0.0f) ? e.mTime / e.Length : 0.0f; }
            set { Animation.ClipEntry e = Entry; e.mTime = value * e.Length; Entry = e; }
        }

        private Animation.ClipEntry Entry
        {
            get { return mOwner.GetEntry(mName); }
            set { mOwner.SetEntry(mName, value); }
        }
    }

    public class Animation : Behaviour
    {
        internal struct ClipEntry
        {
            public AnimationClip mClip;
            public string mName;
            public float mSpeed;
            public float mTime;
            public bool mEnabled;

            public float Length
            {
                get { return (mClip != null) ? mClip.length : 0.0f; }
            }
        }

        private List<ClipEntry> mEntries = new List<ClipEntry>();
        private AnimationClip mClip;
        private bool mPlayAutomatically = true;

        public AnimationClip clip
        {
            get { return mClip; }
            set { mClip = value; }
        }

        public AnimationState this[string name]
        {
            get { return (IndexOf(name) >= 0) ? new AnimationState(this, name) : null; }
        }

        public bool isPlaying
        {
            get
            {
                foreach (ClipEntry entry in mEntries)
                {
                    if (entry.mEnabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            int index = IndexOf(newName);
            if (index >= 0)
            {
                mEntries.RemoveAt(index);
            }
            mEntries.Add(NewEntry(clip, newName));
        }

        public bool Play()
        {
            return Play(PlayMode.StopSameLayer);
        }

        public bool Play(PlayMode mode)
        {
            if (mClip == null)
            {
                return false;
            }
            if (IndexOf(mClip.name) < 0)
            {
                mEntries.Add(NewEntry(mClip, mClip.name));
            }
            return Play(mClip.name, mode);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        // All clips share one layer here, so both modes stop every other clip.
        public bool Play(string animation, PlayMode mode)
        {
            int index = IndexOf(animation);
            if (index < 0)
            {
                return false;
            }
            for (int i = 0; i < mEntries.Count; ++i)
            {
                ClipEntry entry = mEntries[i];
                if (i == index)
                {
                    if (!entry.mEnabled)
                    {
                        entry.mTime = 0.0f;
                    }
                    entry.mEnabled = true;
                }
                else
                {
                    entry.mEnabled = false;
                }
                mEntries[i] = entry;
            }
            return true;
        }

        public void Stop()
        {
            for (int i = 0; i < mEntries.Count; ++i)
            {
                ClipEntry entry = mEntries[i];
                entry.mEnabled = false;
                entry.mTime = 0.0f;
                mEntries[i] = entry;
            }
        }

        // As in Unity, the default clip plays when the component comes alive (Play Automatically is on by default).
        internal override void EngineAwake()
        {
            if (mClip != null && IndexOf(mClip.name) < 0)
            {
                mEntries.Add(NewEntry(mClip, mClip.name));
            }
            if (mPlayAutomatically && mClip != null)
            {
                Play(mClip.name);
            }
        }

        internal override void EngineUpdate(float deltaTime)
        {
            for (int i = 0; i < mEntries.Count; ++i)
            {
                ClipEntry entry = mEntries[i];
                if (!entry.mEnabled)
                {
                    continue;
                }
                // Only the clip's time runs on and no curve is sampled onto the object, unlike
                // Unity, which writes the clip's animated properties every frame.
                entry.mTime += deltaTime * entry.mSpeed;
                // A clip plays once and stops when its time runs out.
                if (entry.mTime >= entry.Length || entry.mTime < 0.0f)
                {
                    entry.mEnabled = false;
                    entry.mTime = 0.0f;
                }
                mEntries[i] = entry;
            }
        }

        internal ClipEntry GetEntry(string name)
        {
            int index = IndexOf(name);
            return (index >= 0) ? mEntries[index] : NewEntry(null, name);
        }

        internal void SetEntry(string name, ClipEntry entry)
        {
            int index = IndexOf(name);
            if (index >= 0)
            {
                mEntries[index] = entry;
            }
        }

        private static ClipEntry NewEntry(AnimationClip clip, string name)
        {
            ClipEntry entry = new ClipEntry();
            entry.mClip = clip;
            entry.mName = name;
            entry.mSpeed = 1.0f;
            return entry;
        }

        private int IndexOf(string name)
        {
            for (int i = 0; i < mEntries.Count; ++i)
            {
                if (mEntries[i].mName == name)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
