// Stand-in for the Unity engine: Animator (Mecanim): parameters, triggers and the state last asked for; with a
// controller asset (AnimatorController.cs) its transitions, exit times and clip events drive the base layer.
using System.Collections.Generic;
using System.Reflection;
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
        // The length in seconds of a state the controller lacks (every state, without a controller).
        private const float kStateLength = 1.0f;
        // How long a played-out state takes to go to its exit state.
        private const float kExitTransitionLength = 0.1f;
        private const string kBaseLayerPrefix = "Base Layer.";

        // The controller asset's resource path (Animators/NAME); empty for none.
        public string controller;

        private AnimatorController mController;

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
            // Unity returns the first behaviour of type T found in the controller, but this
            // returns null even when a controller is loaded, so callers never get one.
            return null;
        }

        internal override void EngineAwake()
        {
            Begin();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored here, as layer is in Play and CrossFade. One state is tracked
            // whatever layer is asked for, where Unity keeps one per layer.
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
            // Without a controller the state is still entered by its hashes and reports a length
            // of kStateLength, while Unity's Animator with no controller plays nothing and logs a
            // warning.
            EnterState(fullPath, shortName, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // The one hash becomes both the full path and the short name, so IsName on the state
            // info matches only a name that hashes to that value. Unity resolves the hash to the
            // state and reports that state's own full path and short name hashes.
            EnterState(stateNameHash, stateNameHash, normalizedTime);
        }

        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int fullPath;
            int shortName;
            HashStateName(stateName, out fullPath, out shortName);
            // The transition's duration is a fraction of the current state's length, as in Mecanim.
            StartTransition(fullPath, shortName, transitionDuration * LengthOf(mStateFullPathHash), normalizedTime);
        }

        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            StartTransition(stateNameHash, stateNameHash, transitionDuration * LengthOf(mStateFullPathHash), normalizedTime);
        }

        internal override void EngineUpdate(float deltaTime)
        {
            bool controlled = Begin();
            // AnimatePhysics is stepped with the frame's delta, the same as Normal here, unlike
            // Unity, which advances it in the physics loop.
            float dt = (mUpdateMode == AnimatorUpdateMode.UnscaledTime) ? Time.unscaledDeltaTime : deltaTime;
            float advance = dt * mSpeed;
            // Clip events belong to the state whose time runs on: the next one during a transition.
            int eventState = mInTransition ? mNextFullPathHash : mStateFullPathHash;
            float eventFrom = mInTransition ? mNextTime : mStateTime;
            mStateTime += advance;
            if (mInTransition)
            {
                mNextTime += advance;
                mTransitionElapsed += advance;
            }
            if (controlled)
            {
                FireEvents(eventState, eventFrom, eventFrom + advance);
            }
            if (mInTransition)
            {
                if (mTransitionElapsed >= mTransitionDuration)
                {
                    EnterState(mNextFullPathHash, mNextShortHash, mNextTime / LengthOf(mNextFullPathHash));
                }
            }
            else if (controlled)
            {
                FollowController();
            }
        }

        // Loads the controller the first time the Animator runs with one, starting in its default state.
        private bool Begin()
        {
            if (mController == null && !string.IsNullOrEmpty(controller))
            {
                mController = AnimatorController.Load(controller);
                EnterState(mController.mDefault.mFullPathHash, mController.mDefault.mShortNameHash, 0.0f);
            }
            return mController != null;
        }

        // Takes the first transition that fits the current state and whose condition holds; otherwise a state that
        // has played out and no longer holds goes on to its exit state.
        private void FollowController()
        {
            AnimatorController.State state = mController.Find(mStateFullPathHash);
            foreach (AnimatorController.Transition t in mController.mTransitions)
            {
                bool fromFits = (t.mFrom == null) ? t.mTo != state : t.mFrom.Contains(state);
                if (fromFits && ConditionHolds(t))
                {
                    if (t.mCondition == AnimatorController.Condition.Trigger)
                    {
                        mTriggers.Remove(t.mParameter);
                    }
                    // A matching transition switches at once, at time 0, with no blend, where a
                    // Unity transition blends over its duration. Only the exit from a played-out
                    // state blends, over kExitTransitionLength.
                    EnterState(t.mTo.mFullPathHash, t.mTo.mShortNameHash, 0.0f);
                    return;
                }
            }
            if (state != null && mStateTime >= state.mLength && !Holds(state))
            {
                StartTransition(state.mExit.mFullPathHash, state.mExit.mShortNameHash, kExitTransitionLength, 0.0f);
            }
        }

        // A state keeps looping while it is the default state, exits to itself, or a lasting condition leads to it.
        private bool Holds(AnimatorController.State state)
        {
            if (state == mController.mDefault || state.mExit == state)
            {
                return true;
            }
            foreach (AnimatorController.Transition t in mController.mTransitions)
            {
                if (t.mTo == state && t.mCondition != AnimatorController.Condition.Trigger && ConditionHolds(t))
                {
                    return true;
                }
            }
            return false;
        }

        private bool ConditionHolds(AnimatorController.Transition t)
        {
            switch (t.mCondition)
            {
                case AnimatorController.Condition.Bool:
                    return GetBool(t.mParameter);
                case AnimatorController.Condition.Trigger:
                    return mTriggers.Contains(t.mParameter);
                case AnimatorController.Condition.IntEquals:
                    return GetInteger(t.mParameter) == (int)t.mValue;
                case AnimatorController.Condition.FloatGreater:
                    return GetFloat(t.mParameter) > t.mValue;
                default:
                    return GetFloat(t.mParameter) < t.mValue;
            }
        }

        // Fires the state's clip events whose time, on any loop of the state, lies in [from, to).
        private void FireEvents(int fullPath, float from, float to)
        {
            foreach (AnimatorController.ClipEvent e in mController.mEvents)
            {
                float length = e.mState.mLength;
                if (e.mState.mFullPathHash == fullPath &&
                    Mathf.CeilToInt((to - e.mTime) / length) > Mathf.CeilToInt((from - e.mTime) / length))
                {
                    SendEvent(e);
                }
            }
        }

        // Calls the event's function on every script of this object that has it, with the argument it takes.
        private void SendEvent(AnimatorController.ClipEvent e)
        {
            bool received = false;
            foreach (Component c in gameObject.mComponents.ToArray())
            {
                MethodInfo method = (c is MonoBehaviour && !c.mDestroyed) ? Messages.Find(c.GetType(), e.mFunction) : null;
                if (method == null)
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                System.Type type = (parameters.Length == 1) ? parameters[0].ParameterType : null;
                object argument = null;
                if (type == typeof(AnimationEvent))
                {
                    AnimationEvent animationEvent = new AnimationEvent();
                    animationEvent.time = e.mTime;
                    animationEvent.stringParameter = e.mString;
                    animationEvent.intParameter = e.mInt;
                    animationEvent.floatParameter = e.mFloat;
                    argument = animationEvent;
                }
                else if (type == typeof(string))
                {
                    argument = e.mString;
                }
                else if (type == typeof(int))
                {
                    argument = e.mInt;
                }
                else if (type == typeof(float))
                {
                    argument = e.mFloat;
                }
                received = true;
                Messages.Call(c, e.mFunction, argument);
            }
            if (!received)
            {
                Debug.LogError("AnimationEvent '" + e.mFunction + "' on animator " + name + " has no receiver!");
            }
        }

        private float LengthOf(int fullPath)
        {
            AnimatorController.State state = (mController != null) ? mController.Find(fullPath) : null;
            return (state != null) ? state.mLength : kStateLength;
        }

        private static void SetParam<T>(List<int> ids, List<T> values, int id, T value)
        {
            // Setting a name not seen before creates the parameter, and reading one never set
            // gives 0 or false. Unity's Animator knows only its controller's parameters and logs a
            // warning for any other name. Each type keeps its own lists, so here the same hash can
            // hold a float and a bool at once.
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
            mNextTime = float.IsNegativeInfinity(normalizedTime) ? 0.0f : normalizedTime * LengthOf(fullPath);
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
                mStateTime = normalizedTime * LengthOf(fullPath);
            }
        }

        private AnimatorStateInfo MakeStateInfo(int fullPath, int shortName, float time)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.mFullPathHash = fullPath;
            info.mShortNameHash = shortName;
            info.mLength = LengthOf(fullPath);
            info.mNormalizedTime = time / info.mLength;
            return info;
        }
    }
}
