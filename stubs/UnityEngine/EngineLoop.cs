// Stand-in for the Unity engine: the player loop. It keeps the scene, runs what arrived from the network's peers, the
// lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy), coroutines,
// end-of-frame destroys and level loads. A host program or a test steps it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static List<GameObject> sScene = new List<GameObject>();
        static HashSet<GameObject> sSceneSet = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        static List<Component> sPendingStart = new List<Component>();
        static List<Coroutine> sCoroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
        static List<GameObject> sDeferred;
        static string sPendingLevel;
        static AsyncOperation sPendingLevelOperation;

        // Builds the root objects of the named scene; set by the host. Called inside BuildScene.
        public static Action<string> sceneBuilder;

        // The scenes in build order (Application.loadedLevel, levelCount); set by the host.
        public static string[] sceneNames = new string[0];

        // Points the stand-in at the Resources folder and the persistent-data folder.
        public static void Configure(string resourcesPath, string persistentDataPath)
        {
            Resources.sRootPath = resourcesPath;
            Application.sPersistentDataPath = persistentDataPath;
            System.IO.Directory.CreateDirectory(persistentDataPath);
        }

        // Destroys the whole scene and resets the clock (for a fresh start in the same process, as a test needs).
        public static void Reset()
        {
            foreach (GameObject go in sScene.ToArray())
            {
                if (go.mTransform.mParent == null && !go.mDestroyed)
                {
                    DestroyNow(go);
                }
            }
            sScene.Clear();
            sSceneSet.Clear();
            sPendingStart.Clear();
            sCoroutines.Clear();
            sDestroyQueue.Clear();
            sDeferred = null;
            sPendingLevel = null;
            sPendingLevelOperation = null;
            Time.Reset();
            Input.Reset();
            Network.Reset();
            NetworkViewID.RestartSceneIds();
            GUI.Reset();
            Resources.sCache.Clear();
            Application.sLoadedLevelName = "";
        }

        // Creates objects as a scene load does: every object built inside the action exists before any Awake runs.
        public static void BuildScene(Action build)
        {
            List<GameObject> outer = sDeferred;
            sDeferred = new List<GameObject>();
            try
            {
                build();
            }
            finally
            {
                List<GameObject> built = sDeferred;
                sDeferred = outer;
                foreach (GameObject go in built)
                {
                    if (go.mTransform.mParent == null)
                    {
                        BringToLife(go);
                    }
                }
            }
        }

        // Runs one frame of deltaSeconds (unscaled).
        public static void Step(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);
            Network.RunIncoming();
            RunPendingStarts();
            // Physics steps once a frame by the whole deltaTime here; Unity steps it at a fixed
            // timestep, zero or more times a frame.
            Physics.Simulate(Time.deltaTime);
            RunPendingStarts();
            CallOnLive("Update");
            TickCoroutines();
            foreach (Component c in LiveComponents())
            {
                if (c.IsLive())
                {
                    c.EngineUpdate(Time.deltaTime);
                }
            }
            CallOnLive("LateUpdate");
            GUI.BeginPass();
            // OnGUI runs once a frame here; Unity calls it several times a frame, once for layout
            // and once for each event such as a repaint.
            CallOnLive("OnGUI");
            GUI.EndPass();
            Input.EndFrame();
            ProcessDestroyQueue();
            if (sPendingLevel != null)
            {
                LoadPendingLevel();
            }
        }

        // Sends a message to every live script, as the player does for OnApplicationPause or OnApplicationQuit.
        public static void SendToAll(string message, object value)
        {
            foreach (Component c in LiveComponents())
            {
                if (c is MonoBehaviour && c.IsLive())
                {
                    Messages.Call(c, message, value);
                }
            }
        }

        // ---- the scene ----

        internal static void Register(GameObject go)
        {
            if (sSceneSet.Add(go))
            {
                sScene.Add(go);
                if (sDeferred != null)
                {
                    sDeferred.Add(go);
                }
            }
        }

        internal static bool IsRegistered(GameObject go)
        {
            return sSceneSet.Contains(go) && (sDeferred == null || !HasReference(sDeferred, go));
        }

        internal static GameObject[] SceneObjects()
        {
            return sScene.ToArray();
        }

        internal static List<T> AllComponents<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in sScene)
            {
                foreach (Component c in go.mComponents)
                {
                    if (c is T && !c.mDestroyed)
                    {
                        found.Add((T)c);
                    }
                }
            }
            return found;
        }

        static List<Component> LiveComponents()
        {
            List<Component> found = new List<Component>();
            foreach (GameObject go in sScene)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.mComponents)
                {
                    if (!(c is Transform) && c.IsLive())
                    {
                        found.Add(c);
                    }
                }
            }
            return found;
        }

        static void CallOnLive(string message)
        {
            foreach (Component c in LiveComponents())
            {
                if (c is MonoBehaviour && c.IsLive() && c.mStarted)
                {
                    Messages.Call(c, message, null);
                }
            }
        }

        // Registers a copied or loaded hierarchy with the scene and wakes what is active in it.
        internal static void BringToLife(GameObject root)
        {
            RegisterHierarchy(root);
            if (sDeferred == null && root.activeInHierarchy)
            {
                Wake(root);
            }
        }

        static void RegisterHierarchy(GameObject go)
        {
            go.mIsAsset = false;
            Register(go);
            foreach (Transform child in go.mTransform.mChildren)
            {
                RegisterHierarchy(child.gameObject);
            }
        }

        static void Wake(GameObject go)
        {
            foreach (Component c in go.mComponents.ToArray())
            {
                if (!c.mDestroyed && go.activeInHierarchy)
                {
                    AwakeAndEnable(c);
                }
            }
            foreach (Transform child in go.mTransform.mChildren.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Wake(child.gameObject);
                }
            }
        }

        static void AwakeAndEnable(Component c)
        {
            if (!c.mAwoken)
            {
                c.mAwoken = true;
                c.EngineAwake();
                if (c is MonoBehaviour)
                {
                    Messages.Call(c, "Awake", null);
                }
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.mEnabled && !c.mEnabledCalled && !c.mDestroyed && c.mGameObject.activeInHierarchy)
            {
                c.mEnabledCalled = true;
                if (c is MonoBehaviour)
                {
                    Messages.Call(c, "OnEnable", null);
                }
            }
            if (!c.mStarted && !HasReference(sPendingStart, c))
            {
                sPendingStart.Add(c);
            }
        }

        static void Disable(Component c)
        {
            if (c.mEnabledCalled)
            {
                c.mEnabledCalled = false;
                if (c is MonoBehaviour)
                {
                    Messages.Call(c, "OnDisable", null);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (sDeferred != null && HasReference(sDeferred, c.mGameObject))
            {
                return;
            }
            if (c.mGameObject.activeInHierarchy)
            {
                AwakeAndEnable(c);
            }
        }

        internal static void ChangeActive(GameObject go, bool value)
        {
            bool wasActive = go.activeInHierarchy;
            go.mActiveSelf = value;
            ActiveMayHaveChanged(go, wasActive);
        }

        internal static void ActiveMayHaveChanged(GameObject go, bool wasActive)
        {
            bool nowActive = go.activeInHierarchy;
            if (wasActive == nowActive || go.mIsAsset || !IsRegistered(go))
            {
                return;
            }
            if (nowActive)
            {
                Wake(go);
            }
            else
            {
                Sleep(go);
            }
        }

        static void Sleep(GameObject go)
        {
            foreach (Component c in go.mComponents.ToArray())
            {
                Disable(c);
                StopCoroutines(c as MonoBehaviour);
            }
            foreach (Transform child in go.mTransform.mChildren.ToArray())
            {
                if (child.gameObject.mActiveSelf)
                {
                    Sleep(child.gameObject);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.mGameObject == null || b.mGameObject.mIsAsset || !IsRegistered(b.mGameObject) ||
                !b.mGameObject.activeInHierarchy)
            {
                return;
            }
            if (b.mEnabled)
            {
                AwakeAndEnable(b);
            }
            else
            {
                Disable(b);
            }
        }

        static void RunPendingStarts()
        {
            while (true)
            {
                Component[] pending = sPendingStart.ToArray();
                bool any = false;
                foreach (Component c in pending)
                {
                    if (c.mDestroyed || c.mStarted)
                    {
                        RemoveReference(sPendingStart, c);
                        continue;
                    }
                    if (!c.IsLive())
                    {
                        continue;
                    }
                    RemoveReference(sPendingStart, c);
                    c.mStarted = true;
                    any = true;
                    if (c is MonoBehaviour)
                    {
                        Messages.Call(c, "Start", null);
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            sDestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroyQueue()
        {
            List<KeyValuePair<Object, float>> due = sDestroyQueue.FindAll(p => p.Value <= Time.time);
            sDestroyQueue.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> pair in due)
            {
                if (pair.Key)
                {
                    DestroyNow(pair.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                if (go.mTransform.mParent != null)
                {
                    RemoveReference(go.mTransform.mParent.mChildren, go.mTransform);
                }
                DestroyHierarchy(go);
            }
            else if (c is Transform)
            {
                // Destroying a Transform destroys its whole game object in this stub; Unity
                // refuses to destroy a Transform and logs an error instead.
                DestroyNow(c.gameObject);
            }
            else if (c != null)
            {
                DestroyComponent(c);
                if (c.mGameObject != null)
                {
                    RemoveReference(c.mGameObject.mComponents, c);
                }
            }
            else
            {
                obj.mDestroyed = true;
            }
        }

        static void DestroyHierarchy(GameObject go)
        {
            foreach (Transform child in go.mTransform.mChildren.ToArray())
            {
                DestroyHierarchy(child.gameObject);
            }
            foreach (Component c in go.mComponents.ToArray())
            {
                DestroyComponent(c);
            }
            go.mDestroyed = true;
            if (sSceneSet.Remove(go))
            {
                RemoveReference(sScene, go);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.mDestroyed)
            {
                return;
            }
            Disable(c);
            StopCoroutines(c as MonoBehaviour);
            if (c.mAwoken && c is MonoBehaviour)
            {
                Messages.Call(c, "OnDestroy", null);
            }
            c.mDestroyed = true;
            RemoveReference(sPendingStart, c);
        }

        // Lists of engine objects are searched by reference: Unity's Equals takes any two destroyed objects as equal.
        static bool HasReference<T>(List<T> list, T item) where T : class
        {
            return list.Exists(x => ReferenceEquals(x, item));
        }

        internal static void RemoveReference<T>(List<T> list, T item) where T : class
        {
            int index = list.FindIndex(x => ReferenceEquals(x, item));
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.mGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name +
                    "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.mOwner = owner;
            co.mStack.Push(routine);
            Advance(co);
            if (!co.mDone)
            {
                sCoroutines.Add(co);
            }
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner == null)
            {
                return;
            }
            foreach (Coroutine co in sCoroutines)
            {
                if (ReferenceEquals(co.mOwner, owner))
                {
                    co.mDone = true;
                }
            }
        }

        static void Advance(Coroutine co)
        {
            co.mWaitingOn = null;
            co.mResumeTime = 0.0f;
            co.mResumeFrame = 0;
            while (!co.mDone)
            {
                IEnumerator top = co.mStack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.mDone = true;
                    return;
                }
                if (!more)
                {
                    co.mStack.Pop();
                    if (co.mStack.Count == 0)
                    {
                        co.mDone = true;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator)
                {
                    co.mStack.Push((IEnumerator)yielded);
                    continue;
                }
                if (yielded is WaitForSeconds)
                {
                    co.mResumeTime = Time.time + ((WaitForSeconds)yielded).mSeconds;
                }
                else if (yielded is Coroutine || yielded is AsyncOperation)
                {
                    co.mWaitingOn = yielded;
                }
                co.mResumeFrame = Time.frameCount + 1;
                return;
            }
        }

        static void TickCoroutines()
        {
            foreach (Coroutine co in sCoroutines.ToArray())
            {
                if (!co.mDone && (co.mOwner.mDestroyed || !co.mOwner.mGameObject.activeInHierarchy))
                {
                    co.mDone = true;
                }
                if (co.mDone)
                {
                    continue;
                }
                if (Time.frameCount < co.mResumeFrame || Time.time < co.mResumeTime)
                {
                    continue;
                }
                Coroutine other = co.mWaitingOn as Coroutine;
                AsyncOperation operation = co.mWaitingOn as AsyncOperation;
                if (other != null && !other.mDone || operation != null && !operation.isDone)
                {
                    continue;
                }
                Advance(co);
            }
            sCoroutines.RemoveAll(co => co.mDone);
        }

        // ---- levels ----

        internal static AsyncOperation RequestLevel(string name)
        {
            sPendingLevel = name;
            sPendingLevelOperation = new AsyncOperation();
            return sPendingLevelOperation;
        }

        static void LoadPendingLevel()
        {
            string name = sPendingLevel;
            AsyncOperation operation = sPendingLevelOperation;
            sPendingLevel = null;
            sPendingLevelOperation = null;
            foreach (GameObject go in sScene.ToArray())
            {
                if (go.mTransform.mParent == null && !go.mKeepOnLoad && !go.mDestroyed)
                {
                    DestroyNow(go);
                }
            }
            sDestroyQueue.RemoveAll(p => !p.Key);
            NetworkViewID.RestartSceneIds();
            Application.sLoadedLevelName = name;
            // This log line comes from the stub only; Unity writes nothing to the log when a level
            // loads.
            Debug.Log("Loaded level " + name);
            if (sceneBuilder != null)
            {
                BuildScene(() => sceneBuilder(name));
            }
            operation.mDone = true;
        }
    }

    // Finds and calls the game's message methods (Awake, Update, OnTriggerEnter, SendMessage targets...) by name.
    internal static class Messages
    {
        static Dictionary<KeyValuePair<Type, string>, MethodInfo> sCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo method;
            if (sCache.TryGetValue(key, out method))
            {
                return method;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    {
                        if (method == null || m.GetParameters().Length > method.GetParameters().Length)
                        {
                            method = m;
                        }
                    }
                }
                if (method != null)
                {
                    break;
                }
            }
            sCache[key] = method;
            return method;
        }

        // Calls the named method of one script; returns what it returned (null when it has no such method).
        internal static object Call(Component target, string name, object value)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            object[] args = null;
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length == 1)
            {
                Type p = parameters[0].ParameterType;
                object arg = value;
                if (arg == null && p.IsValueType)
                {
                    arg = Activator.CreateInstance(p);
                }
                else if (arg != null && !p.IsInstanceOfType(arg) && arg is IConvertible && typeof(IConvertible).IsAssignableFrom(p))
                {
                    arg = Convert.ChangeType(arg, p);
                }
                else if (arg != null && !p.IsInstanceOfType(arg))
                {
                    Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name +
                        ": the argument does not fit");
                    return null;
                }
                args = new object[] { arg };
            }
            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour behaviour = target as MonoBehaviour;
            if (routine != null && behaviour != null && method.ReturnType == typeof(IEnumerator))
            {
                behaviour.StartCoroutine(routine);
            }
            return result;
        }

        // Sends a message to every script on the object; returns whether any script had the method.
        internal static bool Send(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.mComponents.ToArray())
            {
                if (c is MonoBehaviour && !c.mDestroyed && Find(c.GetType(), name) != null)
                {
                    received = true;
                    Call(c, name, value);
                }
            }
            return received;
        }
    }
}
