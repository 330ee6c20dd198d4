// Stand-in for the Unity engine: Animator (Mecanim) kept as plain state: parameters, triggers and the state last asked for.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public struct AnimatorStateInfo
    {
        internal int mFullPathHash;
        internal int mShortNameHash;
        internal float mNormalizedTime;
        internal float mLength;

        public int fullPathHash { get { return mFullPathHash; } }
        public int nameHash { get { return mFullPathHash; } }
        public int shortNameHash { get { return mShortNameHash; } }
        public float normalizedTime { get { return mNormalizedTime; } }
        public float length { get { return mLength; } }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == mFullPathHash || hash == mShortNameHash;
        }
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : Behaviour
    {
        // Without a controller asset every state plays for this many seconds before its normalized time reaches 1.
        private const float kStateLength = 1.0f;
        private const string kBaseLayerPrefix = "Base Layer.";

        private float mSpeed = 1.0f;
        private AnimatorUpdateMode mUpdateMode = AnimatorUpdateMode.Normal;
        // Parameters by hash, in parallel lists so that a copied Animator gets its own.
        private List<int> mFloatIds = new List<int>();
        private List<float> mFloatValues = new List<float>();
        private List<int> mIntIds = new List<int>();
        private List<int> mIntValues = new List<int>();
        private List<int> mBoolIds = new List<int>();
        private List<bool> mBoolValues = new List<bool>();
        private List<int> mTriggers = new List<int>();

        private int mStateFullPathHash;
        private int mStateShortHash;
        private float mStateTime;
        private bool mInTransition;
        private int mNextFullPathHash;
        private int mNextShortHash;
        private float mNextTime;
        private float mTransitionDuration;
        private float mTransitionElapsed;

        // One fixed hash per string: the CRC-32 of its UTF-8 bytes, the same in every process.
        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name ?? string.Empty);
            uint crc = 0xFFFFFFFFu;
            for (int i = 0; i < bytes.Length; ++i)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; ++bit)
                {
                    crc = ((crc & 1u) != 0) ? ((crc >> 1) ^ 0xEDB88320u) : (crc >> 1);
                }
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public float speed
        {
            get { return mSpeed; }
            set { mSpeed = value; }
        }

        public AnimatorUpdateMode updateMode
        {
            get { return mUpdateMode; }
            set { mUpdateMode = value; }
        }

        public void SetFloat(string name, float value) { SetParam(mFloatIds, mFloatValues, StringToHash(name), value); }
        public void SetFloat(int id, float value) { SetParam(mFloatIds, mFloatValues, id, value); }
        public float GetFloat(string name) { return GetParam(mFloatIds, mFloatValues, StringToHash(name)); }
        public float GetFloat(int id) { return GetParam(mFloatIds, mFloatValues, id); }

        public void SetInteger(string name, int value) { SetParam(mIntIds, mIntValues, StringToHash(name), value); }
        public void SetInteger(int id, int value) { SetParam(mIntIds, mIntValues, id, value); }
        public int GetInteger(string name) { return GetParam(mIntIds, mIntValues, StringToHash(name)); }
        public int GetInteger(int id) { return GetParam(mIntIds, mIntValues, id); }

        public void SetBool(string name, bool value) { SetParam(mBoolIds, mBoolValues, StringToHash(name), value); }
        public void SetBool(int id, bool value) { SetParam(mBoolIds, mBoolValues, id, value); }
        public bool GetBool(string name) { return GetParam(mBoolIds, mBoolValues, StringToHash(name)); }
        public bool GetBool(int id) { return GetParam(mBoolIds, mBoolValues, id); }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            if (!mTriggers.Contains(id))
            {
                mTriggers.Add(id);
            }
        }

        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { mTriggers.Remove(id); }

        // State machine behaviours live in the controller asset, and there is none: no state has any.
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            return null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return MakeStateInfo(mStateFullPathHash, mStateShortHash, mStateTime);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            if (!mInTransition)
            {
                return new AnimatorStateInfo();
            }
            return MakeStateInfo(mNextFullPathHash, mNextShortHash, mNextTime);
        }

        public bool IsInTransition(int layerIndex)
        {
            return mInTransition;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int fullPath;
            int shortName;
            HashStateName(stateName, out fullPath, out shortName);
            EnterState(fullPath, shortName, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            EnterState(stateNameHash, stateNameHash, normalizedTime);
        }

        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int fullPath;
            int shortName;
            HashStateName(stateName, out fullPath, out shortName);
            StartTransition(fullPath, shortName, transitionDuration, normalizedTime);
        }

        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            StartTransition(stateNameHash, stateNameHash, transitionDuration, normalizedTime);
        }

        internal override void EngineUpdate(float deltaTime)
        {
            float dt = (mUpdateMode == AnimatorUpdateMode.UnscaledTime) ? Time.unscaledDeltaTime : deltaTime;
            float advance = dt * mSpeed;
            mStateTime += advance;
            if (mInTransition)
            {
                mNextTime += advance;
                mTransitionElapsed += advance;
                // The transition's duration is a fraction of the current state's length, as in Mecanim.
                if (mTransitionElapsed >= mTransitionDuration * kStateLength)
                {
                    mInTransition = false;
                    EnterState(mNextFullPathHash, mNextShortHash, mNextTime / kStateLength);
                }
            }
        }

        private static void SetParam<T>(List<int> ids, List<T> values, int id, T value)
        {
            int index = ids.IndexOf(id);
            if (index < 0)
            {
                ids.Add(id);
                values.Add(value);
            }
            else
            {
                values[index] = value;
            }
        }

        private static T GetParam<T>(List<int> ids, List<T> values, int id)
        {
            int index = ids.IndexOf(id);
            return (index >= 0) ? values[index] : default(T);
        }

        private static void HashStateName(string stateName, out int fullPath, out int shortName)
        {
            int dot = stateName.LastIndexOf('.');
            if (dot >= 0)
            {
                fullPath = StringToHash(stateName);
                shortName = StringToHash(stateName.Substring(dot + 1));
            }
            else
            {
                fullPath = StringToHash(kBaseLayerPrefix + stateName);
                shortName = StringToHash(stateName);
            }
        }

        private void StartTransition(int fullPath, int shortName, float transitionDuration, float normalizedTime)
        {
            if (transitionDuration <= 0.0f)
            {
                EnterState(fullPath, shortName, normalizedTime);
                return;
            }
            mInTransition = true;
            mNextFullPathHash = fullPath;
            mNextShortHash = shortName;
            mNextTime = float.IsNegativeInfinity(normalizedTime) ? 0.0f : normalizedTime * kStateLength;
            mTransitionDuration = transitionDuration;
            mTransitionElapsed = 0.0f;
        }

        private void EnterState(int fullPath, int shortName, float normalizedTime)
        {
            bool sameState = (fullPath == mStateFullPathHash);
            mInTransition = false;
            mStateFullPathHash = fullPath;
            mStateShortHash = shortName;
            if (float.IsNegativeInfinity(normalizedTime))
            {
                // Playing the state already playing keeps its time, as Unity does.
                if (!sameState)
                {
                    mStateTime = 0.0f;
                }
            }
            else
            {
                mStateTime = normalizedTime * kStateLength;
            }
        }

        private AnimatorStateInfo MakeStateInfo(int fullPath, int shortName, float time)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.mFullPathHash = fullPath;
            info.mShortNameHash = shortName;
            info.mLength = kStateLength;
            info.mNormalizedTime = time / kStateLength;
            return info;
        }
    }
}
