// Stand-in for the Unity engine: GameObject, with its hierarchy, name, tag, layer, active state, components
// and messages. A script added gets Unity's defaults for its serialized fields (SetSerializedDefaults).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        // How many levels of nested [Serializable] objects get an instance.
        internal const int kSerializedDepth = 3;

        internal List<Component> mComponents = new List<Component>();
        internal Transform mTransform;
        internal bool mActiveSelf = true;
        internal string mTag = "Untagged";
        internal int mLayer;
        internal bool mIsAsset;
        internal bool mKeepOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            Init(name);
            EngineLoop.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        GameObject(bool bare)
        {
        }

        void Init(string name)
        {
            mName = name;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
        }

        // A game object outside the lifecycle until EngineLoop.BringToLife (used by Instantiate and the prefab loader).
        internal static GameObject CreateBare(string name)
        {
            GameObject go = new GameObject(true);
            go.Init(name);
            return go;
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public string tag
        {
            get { return mTag; }
            // Any string is taken as a tag here; Unity throws a UnityException when the tag is not
            // defined in the Tag Manager.
            set { mTag = value; }
        }

        public int layer
        {
            get { return mLayer; }
            // Any int is kept here; Unity logs an error for a layer outside 0 to 31.
            set { mLayer = value; }
        }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!mActiveSelf)
                {
                    return false;
                }
                Transform parent = mTransform.mParent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value)
            {
                return;
            }
            EngineLoop.ChangeActive(this, value);
        }

        public bool CompareTag(string tag)
        {
            // Compares the strings as they are; Unity also logs an error when the tag is not
            // defined in the Tag Manager.
            return mTag == tag;
        }

        // ---- components ----

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return mTransform;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.mGameObject = this;
            if (c is MonoBehaviour)
            {
                SetSerializedDefaults(c, kSerializedDepth);
            }
            mComponents.Add(c);
            foreach (object attribute in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent rc = (RequireComponent)attribute;
                // Only the first type a RequireComponent names is added here; Unity also adds its
                // second and third types.
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null)
                {
                    AddComponent(rc.m_Type0);
                }
            }
            if (!mIsAsset && EngineLoop.IsRegistered(this))
            {
                EngineLoop.ComponentAdded(c);
            }
            return c;
        }

        // Unity's defaults for the serialized (public, not [NonSerialized]) fields still null: "" for a string, an
        // empty array or List, a new instance of a [Serializable] plain class, its fields defaulted the same way.
        internal static void SetSerializedDefaults(object target, int depth)
        {
            foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.GetValue(target) != null)
                {
                    continue;
                }
                Type type = f.FieldType;
                object value = null;
                if (type == typeof(string))
                {
                    value = "";
                }
                else if (type.IsArray && type.GetArrayRank() == 1)
                {
                    value = Array.CreateInstance(type.GetElementType(), 0);
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    value = Activator.CreateInstance(type);
                }
                else if (depth > 0 && Object.IsSerializedClass(type) && !type.IsAbstract && !type.IsGenericType &&
                    type.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(type);
                    SetSerializedDefaults(value, depth - 1);
                }
                if (value != null)
                {
                    f.SetValue(target, value);
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in mComponents)
            {
                if (c.GetType().Name == type && !c.mDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            Collect(type, found, false, false);
            return (Component[])ToArray(type, found);
        }

        public T[] GetComponents<T>()
        {
            return (T[])(object)GetComponents(typeof(T));
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            Collect(type, found, true, includeInactive);
            return found.Count > 0 ? found[0] : null;
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T), false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            Collect(type, found, true, includeInactive);
            return (Component[])ToArray(type, found);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return (T[])(object)GetComponentsInChildren(typeof(T), false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return (T[])(object)GetComponentsInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                if (t.gameObject.activeInHierarchy || t == mTransform)
                {
                    Component c = t.gameObject.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        internal void Collect(Type type, List<Component> found, bool recurse, bool includeInactive)
        {
            if (recurse && !includeInactive && !activeInHierarchy && !mIsAsset)
            {
                return;
            }
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                {
                    found.Add(c);
                }
            }
            if (recurse)
            {
                foreach (Transform child in mTransform.mChildren)
                {
                    if (includeInactive || child.gameObject.mActiveSelf)
                    {
                        child.gameObject.Collect(type, found, true, includeInactive);
                    }
                }
            }
        }

        // An array whose element type is the asked type (interfaces as Component), so that casts to T[] hold.
        internal static Array ToArray(Type type, List<Component> found)
        {
            return TypedArray(type.IsInterface || typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), found);
        }

        // ---- messages ----

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = Broadcast(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        bool Broadcast(string methodName, object parameter)
        {
            if (!activeInHierarchy)
            {
                return false;
            }
            bool received = Messages.Send(this, methodName, parameter);
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                received |= child.gameObject.Broadcast(methodName, parameter);
            }
            return received;
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                bool rooted = name.StartsWith("/");
                string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
                foreach (GameObject go in EngineLoop.SceneObjects())
                {
                    if (go.mName == parts[0] && go.activeInHierarchy && (!rooted || go.mTransform.mParent == null))
                    {
                        Transform t = go.mTransform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.mName == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// An undefined tag just finds nothing here; Unity throws a UnityException for a tag the
        /// Tag Manager does not define.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.mTag == tag && go.activeInHierarchy)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }

    }
}
