// Stand-in for the Unity engine: Component and Behaviour, the parts a GameObject is made of.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;
        internal bool mAwoken;
        internal bool mStarted;
        internal bool mEnabledCalled;

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject != null ? mGameObject.mTransform : null; }
        }

        public string tag
        {
            get { return mGameObject.tag; }
            set { mGameObject.tag = value; }
        }

        internal override string GetName()
        {
            return mGameObject != null ? mGameObject.name : mName;
        }

        internal override void SetName(string value)
        {
            if (mGameObject != null)
            {
                mGameObject.name = value;
            }
            else
            {
                mName = value;
            }
        }

        internal void ResetLifecycle()
        {
            mAwoken = false;
            mStarted = false;
            mEnabledCalled = false;
            mDestroyed = false;
        }

        // Whether this component takes part in the frame (its object is active and, for a Behaviour, it is enabled).
        internal virtual bool IsLive()
        {
            return mGameObject != null && !mDestroyed && mGameObject.activeInHierarchy;
        }

        // Hooks for the engine's own components: no-ops by default.
        internal virtual void EngineAwake()
        {
        }

        internal virtual void EngineUpdate(float deltaTime)
        {
        }

        public bool CompareTag(string tag)
        {
            return mGameObject.CompareTag(tag);
        }

        public Component GetComponent(Type type)
        {
            return mGameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return mGameObject.GetComponent(type);
        }

        public Component[] GetComponents(Type type)
        {
            return mGameObject.GetComponents(type);
        }

        public T[] GetComponents<T>()
        {
            return mGameObject.GetComponents<T>();
        }

        public Component GetComponentInChildren(Type type)
        {
            return mGameObject.GetComponentInChildren(type);
        }

        public T GetComponentInChildren<T>()
        {
            return mGameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return mGameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return mGameObject.GetComponentsInChildren(type);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return mGameObject.GetComponentsInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return mGameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return mGameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public Component GetComponentInParent(Type type)
        {
            return mGameObject.GetComponentInParent(type);
        }

        public T GetComponentInParent<T>()
        {
            return mGameObject.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName)
        {
            mGameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            mGameObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            mGameObject.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            mGameObject.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName)
        {
            mGameObject.BroadcastMessage(methodName);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            mGameObject.BroadcastMessage(methodName, parameter);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            mGameObject.BroadcastMessage(methodName, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            mGameObject.BroadcastMessage(methodName, parameter, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value)
                {
                    return;
                }
                mEnabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return mEnabled && IsLive(); }
        }

        internal override bool IsLive()
        {
            return mEnabled && base.IsLive();
        }
    }
}
