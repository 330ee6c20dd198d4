// Stand-in for the Unity engine: Object, the base of every engine object, with Unity's == for destroyed objects,
// Instantiate as a deep copy of a hierarchy, Destroy at the end of the frame and the Find functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Engine objects carry an instance id, a name and a destroyed flag, and == and the bool
    /// conversion treat a destroyed object like null. Destroy schedules removal through EngineLoop
    /// and DestroyImmediate removes at once. FindObjectsOfType walks the active scene objects and
    /// their live components and returns an array of the requested type. Instantiate deep-copies a
    /// GameObject's hierarchy, then walks every copied script and repoints its fields (including
    /// arrays, Lists and the game's own [Serializable] objects) from the originals to their copies
    /// before placing the clone and bringing it to life.
    /// </summary>
    public class Object
    {
        static int sNextInstanceId = 1;

        internal int mInstanceId;
        internal bool mDestroyed;
        internal string mName = "";

        public Object()
        {
            mInstanceId = sNextInstanceId++;
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return mName;
        }

        internal virtual void SetName(string value)
        {
            mName = value;
        }

        public int GetInstanceID()
        {
            return mInstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return mInstanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(o, null) && other != null)
            {
                return false;
            }
            return this == o;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.mDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0.0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0.0f);
        }

        public static void DestroyObject(Object obj, float t)
        {
            Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, whereas Unity refuses to destroy an asset
        /// unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                go.transform.root.gameObject.mKeepOnLoad = true;
            }
        }

        // ---- Find ----

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    found.Add(go);
                }
                foreach (Component c in go.mComponents)
                {
                    if (type.IsInstanceOfType(c) && !c.mDestroyed)
                    {
                        found.Add(c);
                    }
                }
            }
            return (Object[])TypedArray(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found);
        }

        // An array of the given element type holding the items, so that a cast to that type's array holds.
        internal static Array TypedArray(Type elementType, IList items)
        {
            Array result = Array.CreateInstance(elementType, items.Count);
            items.CopyTo(result, 0);
            return result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T));
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            Object copy = Clone(original, parent, true, position, rotation);
            return copy;
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, false, Vector3.zero, Quaternion.identity, instantiateInWorldSpace);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation,
            bool worldSpace = false)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null)
            {
                sourceObject = sourceComponent.gameObject;
            }
            // An object that is neither a GameObject nor a Component is copied field by field
            // here, so the copy shares whatever reference-type fields point at, whereas Unity
            // copies such an object through serialization.
            if (sourceObject == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.mInstanceId = sNextInstanceId++;
                copy.mName = original.mName + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CopyHierarchy(sourceObject, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                RepointFields(pair.Value, map);
            }
            clone.mName = sourceObject.mName + "(Clone)";
            Transform t = clone.transform;
            if (parent != null)
            {
                t.SetParentRaw(parent);
                if (worldSpace)
                {
                    t.position = sourceObject.transform.localPosition;
                    t.rotation = sourceObject.transform.localRotation;
                }
            }
            if (placed)
            {
                t.position = position;
                t.rotation = rotation;
            }
            EngineLoop.BringToLife(clone);
            if (sourceComponent != null)
            {
                return (Object)map[sourceComponent];
            }
            return clone;
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = GameObject.CreateBare(source.mName);
            map[source] = copy;
            copy.mActiveSelf = source.mActiveSelf;
            copy.mTag = source.mTag;
            copy.mLayer = source.mLayer;
            foreach (Component c in source.mComponents)
            {
                if (c.mDestroyed)
                {
                    continue;
                }
                Component cc;
                if (c is Transform)
                {
                    cc = copy.transform;
                    copy.transform.CopyTransformState((Transform)c);
                }
                else
                {
                    cc = (Component)c.MemberwiseClone();
                    cc.mInstanceId = sNextInstanceId++;
                    cc.ResetLifecycle();
                    cc.mGameObject = copy;
                    ResetUnserialized(cc);
                    copy.mComponents.Add(cc);
                }
                map[c] = cc;
            }
            foreach (Transform child in source.transform.mChildren)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        // Unity copies a script's serialized data only: a field holding an object it never serializes (a Dictionary,
        // a LinkedList, a state machine, a task...) starts as a new script's does, not shared with the original's.
        static void ResetUnserialized(Component copy)
        {
            Type type = copy.GetType();
            if (type.Assembly == typeof(Object).Assembly)
            {
                return;
            }
            object fresh = null;
            for (Type t = type; t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(copy);
                    if (value == null || value is string || value is Array || value is Object || value is Delegate ||
                        value.GetType().IsValueType || IsList(value.GetType()) || IsSerializedClass(value.GetType()))
                    {
                        continue;
                    }
                    fresh = fresh ?? Activator.CreateInstance(type, true);
                    f.SetValue(copy, f.GetValue(fresh));
                }
            }
        }

        // One of the game's own [Serializable] classes, whose objects are serialized data (the framework's collections
        // are marked so too, but Unity serializes none of them but List).
        internal static bool IsSerializedClass(Type type)
        {
            return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) &&
                !typeof(Object).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("System");
        }

        static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        static void RepointFields(object target, Dictionary<object, object> map)
        {
            if (target is GameObject || target is Transform)
            {
                return;
            }
            for (Type t = target.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(target);
                    if (value == null || f.IsInitOnly && !f.FieldType.IsArray)
                    {
                        continue;
                    }
                    object mapped = MapValue(value, map);
                    if (!ReferenceEquals(mapped, value))
                    {
                        f.SetValue(target, mapped);
                    }
                }
            }
        }

        // The copy's value of a field: an object of the copied hierarchy becomes its copy; arrays, lists and the game's
        // own [Serializable] objects (serialized data, which Unity copies) are copied with their items mapped the same way.
        static object MapValue(object value, Dictionary<object, object> map)
        {
            object mapped;
            if (map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            if (value is Array)
            {
                Array array = (Array)value;
                Array copy = (Array)array.Clone();
                if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        object item = copy.GetValue(i);
                        copy.SetValue(item == null ? null : MapValue(item, map), i);
                    }
                }
                return copy;
            }
            Type type = value.GetType();
            if (IsList(type))
            {
                IList list = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(item == null ? null : MapValue(item, map));
                }
                return copy;
            }
            if (IsSerializedClass(type))
            {
                object copy = sMemberwiseClone.Invoke(value, null);
                map[value] = copy;
                RepointFields(copy, map);
                return copy;
            }
            return value;
        }

        static readonly MethodInfo sMemberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
