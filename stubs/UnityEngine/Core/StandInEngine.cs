// Stand-in for the Unity player loop (engine stand-in): the object registry, messages by name, coroutines, Invoke, Instantiate/Destroy, level loads and RunFrame.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class StandInEngine
    {
        // Registry
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();
        static readonly List<string> s_LevelNames = new List<string>();
        static bool s_InFrame;
        static bool s_InEndOfFrame;
        static int s_FixedSteps;
        static string s_PendingLevel;

        sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float time; public float rate; public bool cancelled; }
        sealed class PendingDestroy { public Object obj; public float time; }

        // Length of one frame in (unscaled) seconds; Time.deltaTime is this times Time.timeScale.
        public static float FrameStep = 1f / 60f;
        const int MaxFixedStepsPerFrame = 10;

        public static string loadedLevelName { get; private set; } = "";
        public static int loadedLevel { get; private set; }

        // ---------------------------------------------------------------- the loop

        public static void RunFrame()
        {
            s_InFrame = true;
            try
            {
                // Each frame advances the clocks by exactly FrameStep, unlike Unity, which uses
                // the real time measured since the previous frame.
                Time.s_FrameCount++;
                Time.s_UnscaledDeltaTime = FrameStep;
                Time.s_UnscaledTime += FrameStep;
                Time.s_DeltaTime = FrameStep * Time.s_TimeScale;
                Time.s_Time += Time.s_DeltaTime;

                CallStarts();
                int steps = 0;
                while (Time.s_FixedTime + Time.s_FixedDeltaTime <= Time.s_Time + 1e-5f)
                {
                    // After ten fixed steps in one frame, the fixed clock jumps to the frame time
                    // and the remaining steps are dropped; Unity instead limits this catch-up
                    // through Time.maximumDeltaTime.
                    if (steps++ >= MaxFixedStepsPerFrame) { Time.s_FixedTime = Time.s_Time; break; }
                    Time.s_FixedTime += Time.s_FixedDeltaTime;
                    Time.s_InFixedStep = true;
                    try
                    {
                        ForEachRunning("FixedUpdate");
                        s_FixedSteps++;
                        ResumeCoroutines(Coroutine.Wait.FixedStep);
                    }
                    finally { Time.s_InFixedStep = false; }
                }

                CallStarts();
                ForEachRunning("Update");
                ResumeCoroutines(Coroutine.Wait.NextFrame);
                RunInvokes();
                ForEachRunning("LateUpdate");
                // OnGUI is called once per frame here, whereas Unity calls it once for each GUI
                // event, usually several times a frame.
                ForEachRunning("OnGUI");
                s_InEndOfFrame = true;
                ResumeCoroutines(Coroutine.Wait.EndOfFrame);
                s_InEndOfFrame = false;
                ProcessDestroys();
                if (s_PendingLevel != null)
                {
                    string level = s_PendingLevel;
                    s_PendingLevel = null;
                    DoLoadLevel(level);
                }
                Compact();
            }
            finally
            {
                s_InFrame = false;
                s_InEndOfFrame = false;
                Time.s_InFixedStep = false;
            }
        }

        public static void Reset()
        {
            s_InFrame = false;
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || (object)go.m_Transform.m_Parent != null) continue;
                try { DestroyNow(go); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (GameObject go in s_GameObjects) go.m_Destroyed = true;
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            foreach (Coroutine co in s_Coroutines) co.m_Done = true;
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroys.Clear();
            s_LevelNames.Clear();
            s_PendingLevel = null;
            s_FixedSteps = 0;
            s_InEndOfFrame = false;
            Time.StandInReset();
            Resources.StandInClearRegistered();
            loadedLevelName = "";
            loadedLevel = 0;
        }

        // Application.LoadLevel: inside a frame the load happens at the end of that frame, as in Unity; outside a frame at once.
        internal static void LoadLevelNow(string name)
        {
            if (s_InFrame) { s_PendingLevel = name; return; }
            DoLoadLevel(name);
        }

        /// <summary>
        /// This only tears down the old scene's root objects and records the name and index; no
        /// scene contents are loaded, unlike Unity, which builds the new scene's objects before it
        /// sends OnLevelWasLoaded.
        /// </summary>
        static void DoLoadLevel(string name)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || go.m_BeingDestroyed || (object)go.m_Transform.m_Parent != null || go.m_DontDestroyOnLoad) continue;
                List<GameObject> kept = new List<GameObject>();
                CollectKept(go.m_Transform, kept);
                foreach (GameObject k in kept) k.m_Transform.SetParent(null, true);
                DestroyNow(go);
            }
            int index;
            // The index is the parsed number, or for a name, the order in which that name was
            // first loaded since Reset; it is not a build-settings index as in Unity.
            if (!int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                index = s_LevelNames.IndexOf(name);
                if (index < 0) { index = s_LevelNames.Count; s_LevelNames.Add(name); }
            }
            loadedLevelName = name;
            loadedLevel = index;
            Time.s_LevelLoadTime = Time.s_Time;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy)
                    CallMessage(mb, "OnLevelWasLoaded", index, true, false);
        }

        static void CollectKept(Transform t, List<GameObject> kept)
        {
            foreach (Transform c in t.m_Children)
            {
                if (c.m_GameObject.m_DontDestroyOnLoad) kept.Add(c.m_GameObject);
                else CollectKept(c, kept);
            }
        }

        public static void SendApplicationQuit() { SendToAll("OnApplicationQuit", null, false); }
        public static void SendApplicationPause(bool paused) { SendToAll("OnApplicationPause", paused, true); }
        public static void SendApplicationFocus(bool focused) { SendToAll("OnApplicationFocus", focused, true); }

        static void SendToAll(string message, object value, bool hasValue)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy)
                    CallMessage(mb, message, value, hasValue, false);
        }

        static void CallStarts()
        {
            for (int pass = 0; pass < 8 && s_StartQueue.Count > 0; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_StartQueue.ToArray())
                {
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_OnEnableCalled) continue;
                    mb.m_Started = true;
                    any = true;
                    CallMessage(mb, "Start", null, false, false);
                }
                s_StartQueue.RemoveAll(m => m.m_Destroyed || m.m_Started);
                if (!any) break;
            }
        }

        static void ForEachRunning(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_OnEnableCalled || !mb.m_Started) continue;
                if (FindMethods(mb.GetType(), message).Length == 0) continue;
                CallMessage(mb, message, null, false, true);
            }
        }

        static void Compact()
        {
            s_Behaviours.RemoveAll(m => m.m_Destroyed);
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---------------------------------------------------------------- registry and lookups

        internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }

        // A prefab asset: out of the scene (not found, updated or unloaded), active, its scripts not awoken; Instantiate clones it.
        internal static void MakeAsset(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go.m_Transform, tree);
            foreach (GameObject g in tree)
            {
                s_GameObjects.Remove(g);
                foreach (Component c in g.m_Components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) { s_Behaviours.Remove(mb); s_StartQueue.Remove(mb); StopCoroutines(mb, null, null, null); }
                }
            }
            go.m_ActiveSelf = true;
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                GameObject go = s_GameObjects[i];
                if (!go.m_Destroyed) yield return go;
            }
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            List<Object> list = new List<Object>();
            if (type == null) return list;
            bool wantGameObjects = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (wantGameObjects) list.Add(go);
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in LiveGameObjects())
                    if (go.m_Name == name && go.activeInHierarchy) return go;
                return null;
            }
            bool rooted = name.StartsWith("/", StringComparison.Ordinal);
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? "" : path.Substring(slash + 1);
            foreach (GameObject go in LiveGameObjects())
            {
                if (go.m_Name != first || (rooted && (object)go.m_Transform.m_Parent != null)) continue;
                Transform t = rest.Length == 0 ? go.m_Transform : go.m_Transform.Find(rest);
                if ((object)t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            return null;
        }

        static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();

        internal static Type FindTypeByName(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string key = baseType.FullName + "|" + name;
            Type found;
            lock (s_TypesByName)
                if (s_TypesByName.TryGetValue(key, out found)) return found;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                catch (Exception) { continue; }
                foreach (Type t in types)
                {
                    if (t == null || t.IsAbstract || !baseType.IsAssignableFrom(t)) continue;
                    if (t.Name == name || t.FullName == name) { found = t; break; }
                }
                if (found != null) break;
            }
            if (found != null) lock (s_TypesByName) s_TypesByName[key] = found;
            return found;
        }

        internal static bool TypeHasName(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                if (t.Name == name || t.FullName == name) return true;
            return false;
        }

        // ---------------------------------------------------------------- components

        internal static Component AddComponent(GameObject go, Type type, bool activate)
        {
            if ((object)go == null || go.m_Destroyed) return null;
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + (type != null ? type.Name : "null") + "' is not a concrete Component type.");
                return null;
            }
            if (type == typeof(Transform)) return go.m_Transform;
            if (activate)
            {
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                        if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req, true);
            }
            Component c;
            GameObject previous = Component.t_Constructing;
            Component.t_Constructing = go;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            finally { Component.t_Constructing = previous; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                s_Behaviours.Add(mb);
                s_StartQueue.Add(mb);
                if (activate && go.activeInHierarchy && !go.m_BeingDestroyed)
                {
                    mb.m_Awoken = true;
                    CallMessage(mb, "Awake", null, false, false);
                    RefreshEnabled(mb);
                }
            }
            return c;
        }

        internal static void CollectComponents(GameObject go, Type type, List<Component> list, bool children, bool includeInactive)
        {
            if (children && !includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            if (!children) return;
            foreach (Transform t in go.m_Transform.m_Children)
                if (!t.m_Destroyed) CollectComponents(t.m_GameObject, type, list, true, includeInactive);
        }

        internal static T[] Collect<T>(GameObject go, bool children, bool includeInactive, bool parents)
        {
            List<Component> list = new List<Component>();
            if (parents)
            {
                for (Transform t = go.m_Transform; (object)t != null; t = t.m_Parent)
                    if (includeInactive || t.m_GameObject.activeInHierarchy)
                        CollectComponents(t.m_GameObject, typeof(T), list, false, true);
            }
            else CollectComponents(go, typeof(T), list, children, includeInactive);
            T[] result = new T[list.Count];
            for (int i = 0; i < result.Length; i++) result[i] = (T)(object)list[i];
            return result;
        }

        internal static Component FindInChildren(GameObject go, Type type)
        {
            if (!go.activeInHierarchy) return null;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            foreach (Transform t in go.m_Transform.m_Children)
            {
                Component found = FindInChildren(t.m_GameObject, type);
                if ((object)found != null) return found;
            }
            return null;
        }

        internal static Component FindInParent(GameObject go, Type type)
        {
            for (Transform t = go.m_Transform; (object)t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                foreach (Component c in t.m_GameObject.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        // ---------------------------------------------------------------- activation

        internal static void RefreshEnabled(MonoBehaviour mb)
        {
            GameObject go = mb.m_GameObject;
            if (mb.m_Destroyed || (object)go == null) return;
            bool want = mb.m_Enabled && mb.m_Awoken && !mb.m_BeingDestroyed && !go.m_BeingDestroyed && go.activeInHierarchy;
            if (want && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                if (!mb.m_Started && !s_StartQueue.Contains(mb)) s_StartQueue.Add(mb);
                CallMessage(mb, "OnEnable", null, false, false);
            }
            else if (!want && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                CallMessage(mb, "OnDisable", null, false, false);
            }
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (go.m_Destroyed || go.m_BeingDestroyed) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed || mb.m_BeingDestroyed) continue;
                if (active)
                {
                    if (!go.activeInHierarchy || go.m_Destroyed) break;
                    if (!mb.m_Awoken)
                    {
                        mb.m_Awoken = true;
                        CallMessage(mb, "Awake", null, false, false);
                        if (mb.m_Destroyed) continue;
                    }
                    RefreshEnabled(mb);
                }
                else
                {
                    RefreshEnabled(mb);
                    StopCoroutines(mb, null, null, null);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                RefreshActivation(child.m_GameObject);
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if ((object)srcComp != null) srcGo = srcComp.m_GameObject;
            if ((object)srcGo == null)
            {
                Object copy = original.StandInClone();
                copy.StandInNewIdentity();
                copy.m_Name = original.m_Name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    CallMessage(copy, "Awake", null, false, false);
                    CallMessage(copy, "OnEnable", null, false, false);
                }
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(srcGo, parent, map);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                Component from = pair.Key as Component;
                if ((object)from != null && !(from is Transform)) CopyFields(from, pair.Value, map);
            }
            clone.m_Name = srcGo.m_Name + "(Clone)";
            Transform st = srcGo.m_Transform, ct = clone.m_Transform;
            // With placed set, position and rotation go into the local values, so they match
            // Unity's world-space placement only when no parent is given.
            ct.localPosition = placed ? position : st.position;
            ct.localRotation = placed ? rotation : st.rotation;
            ct.localScale = st.localScale;
            RefreshActivation(clone);
            Object result;
            return map.TryGetValue(original, out result) ? result : clone;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.m_Name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            if ((object)parent != null) go.m_Transform.StandInSetParent(parent);
            go.m_Transform.localPosition = src.m_Transform.localPosition;
            go.m_Transform.localRotation = src.m_Transform.localRotation;
            go.m_Transform.localScale = src.m_Transform.localScale;
            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = AddComponent(go, c.GetType(), false);
                if ((object)cc == null) continue;
                if (c is Behaviour) ((Behaviour)cc).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = cc;
            }
            foreach (Transform child in src.m_Transform.m_Children.ToArray())
                if (!child.m_Destroyed) CloneTree(child.m_GameObject, go.m_Transform, map);
            return go;
        }

        // Fields copied to a clone: for the game's types the ones Unity serializes (public or [SerializeField], not
        // [NonSerialized], of a serializable type); for the stand-ins' own types every field.
        static readonly Dictionary<Type, FieldInfo[]> s_CloneFields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CloneFields(Type type)
        {
            FieldInfo[] fields;
            lock (s_CloneFields)
                if (s_CloneFields.TryGetValue(type, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type k = type; k != null && k != typeof(object) && k != typeof(MonoBehaviour) && k != typeof(Behaviour)
                 && k != typeof(Component) && k != typeof(Object); k = k.BaseType)
            {
                bool own = k.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral) continue;
                    if (own || (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType, true)))
                        list.Add(f);
                }
            }
            fields = list.ToArray();
            lock (s_CloneFields) s_CloneFields[type] = fields;
            return fields;
        }

        static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.Assembly == typeof(Object).Assembly) return true;
            return t.IsSerializable && !IsSystemType(t);
        }

        static bool IsSystemType(Type t) { return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal)); }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CloneFields(from.GetType()))
            {
                try { f.SetValue(to, CloneValue(f.GetValue(from), map, 0)); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            Object o = v as Object;
            if ((object)o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            Array a = v as Array;
            if (a != null)
            {
                if (a.Rank != 1) return a.Clone();
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)v;
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object e in src) copy.Add(CloneValue(e, map, depth + 1));
                return copy;
            }
            if (depth < 7 && t.Assembly != typeof(Object).Assembly && !t.IsGenericType && t.IsSerializable && !IsSystemType(t))
            {
                object copy;
                try { copy = Activator.CreateInstance(t, true); }
                catch (Exception) { copy = RuntimeHelpers.GetUninitializedObject(t); }
                foreach (FieldInfo f in CloneFields(t)) f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        // ---------------------------------------------------------------- Destroy

        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null || obj.m_BeingDestroyed) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            s_PendingDestroys.Add(new PendingDestroy { obj = obj, time = Time.s_Time + Math.Max(delay, 0f) });
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 10 && s_PendingDestroys.Count > 0; pass++)
            {
                List<Object> due = new List<Object>();
                s_PendingDestroys.RemoveAll(p =>
                {
                    if (p.obj.m_Destroyed) return true;
                    if (p.time <= Time.s_Time + 1e-6f) { due.Add(p.obj); return true; }
                    return false;
                });
                if (due.Count == 0) break;
                foreach (Object o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed || obj.m_BeingDestroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null) { DestroyGameObject(go); return; }
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            Component c = obj as Component;
            if ((object)c != null) { DestroyComponent(c); return; }
            obj.m_BeingDestroyed = true;
            if (obj is ScriptableObject)
            {
                CallMessage(obj, "OnDisable", null, false, false);
                CallMessage(obj, "OnDestroy", null, false, false);
            }
            obj.m_Destroyed = true;
        }

        static void CollectTree(Transform t, List<GameObject> list)
        {
            list.Add(t.m_GameObject);
            foreach (Transform c in t.m_Children) CollectTree(c, list);
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go.m_Transform, tree);
            foreach (GameObject g in tree) g.m_BeingDestroyed = true;
            foreach (GameObject g in tree)
                foreach (Component c in g.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_OnEnableCalled && !mb.m_Destroyed)
                    {
                        mb.m_OnEnableCalled = false;
                        CallMessage(mb, "OnDisable", null, false, false);
                    }
                }
            foreach (GameObject g in tree)
                foreach (Component c in g.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_Awoken && !mb.m_Destroyed && !mb.m_BeingDestroyed)
                    {
                        mb.m_BeingDestroyed = true;
                        CallMessage(mb, "OnDestroy", null, false, false);
                    }
                }
            go.m_Transform.StandInSetParent(null);
            tree.Clear();
            CollectTree(go.m_Transform, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    c.m_BeingDestroyed = true;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) { mb.m_OnEnableCalled = false; StopCoroutines(mb, null, null, null); CancelInvoke(mb, null); }
                }
                g.m_Destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            c.m_BeingDestroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    CallMessage(mb, "OnDisable", null, false, false);
                }
                if (mb.m_Awoken) CallMessage(mb, "OnDestroy", null, false, false);
                StopCoroutines(mb, null, null, null);
                CancelInvoke(mb, null);
            }
            c.m_Destroyed = true;
            if ((object)c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
        }

        // ---------------------------------------------------------------- messages by name

        sealed class MessageMethod { public MethodInfo method; public Type parameter; public object optionalDefault; }

        static readonly Dictionary<Type, Dictionary<string, MessageMethod[]>> s_Methods = new Dictionary<Type, Dictionary<string, MessageMethod[]>>();
        static readonly MessageMethod[] s_NoMethods = new MessageMethod[0];

        static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(ScriptableObject)
                || t == typeof(Object) || t == typeof(object);
        }

        static MessageMethod[] FindMethods(Type type, string name)
        {
            Dictionary<string, MessageMethod[]> byName;
            MessageMethod[] found;
            lock (s_Methods)
            {
                if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MessageMethod[]>();
                if (byName.TryGetValue(name, out found)) return found;
            }
            found = s_NoMethods;
            for (Type k = type; k != null && !IsEngineBase(k); k = k.BaseType)
            {
                List<MessageMethod> list = new List<MessageMethod>();
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length > 1 || (ps.Length == 1 && ps[0].ParameterType.IsByRef)) continue;
                    MessageMethod mm = new MessageMethod { method = m };
                    if (ps.Length == 1)
                    {
                        mm.parameter = ps[0].ParameterType;
                        if (ps[0].HasDefaultValue) mm.optionalDefault = ps[0].DefaultValue;
                        else if (mm.parameter.IsValueType) mm.optionalDefault = Activator.CreateInstance(mm.parameter);
                    }
                    list.Add(mm);
                }
                if (list.Count > 0) { found = list.ToArray(); break; }
            }
            lock (s_Methods) byName[name] = found;
            return found;
        }

        static bool TryArgument(Type parameter, object value, out object arg)
        {
            arg = null;
            if (value == null) { if (parameter.IsValueType) arg = Activator.CreateInstance(parameter); return true; }
            if (parameter.IsInstanceOfType(value)) { arg = value; return true; }
            if (value is IConvertible && (parameter.IsPrimitive || parameter.IsEnum || parameter == typeof(string)))
            {
                try
                {
                    arg = parameter.IsEnum ? Enum.ToObject(parameter, value) : Convert.ChangeType(value, parameter, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception) { }
            }
            return false;
        }

        // Calls the method `name` on target (any access, declared in its class or bases). Returns false when there is none.
        internal static bool TryCall(Object target, string name, object value, bool hasValue, out object result)
        {
            result = null;
            MessageMethod[] methods = FindMethods(target.GetType(), name);
            if (methods.Length == 0) return false;
            MethodInfo chosen = null;
            object[] args = null;
            object arg;
            if (hasValue)
                foreach (MessageMethod m in methods)
                    if (m.parameter != null && TryArgument(m.parameter, value, out arg)) { chosen = m.method; args = new object[] { arg }; break; }
            if (chosen == null)
                foreach (MessageMethod m in methods)
                    if (m.parameter == null) { chosen = m.method; args = null; break; }
            if (chosen == null && !hasValue)
                foreach (MessageMethod m in methods) { chosen = m.method; args = new object[] { m.optionalDefault }; break; }
            if (chosen == null)
            {
                Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": the argument does not fit.");
                return false;
            }
            try { result = chosen.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        // Calls a message; an IEnumerator result is started as a coroutine on a MonoBehaviour unless returnResult is set.
        internal static object CallMessage(Object target, string name, object value, bool hasValue, bool returnResult)
        {
            object result;
            if ((object)target == null || !TryCall(target, name, value, hasValue, out result)) return null;
            if (!returnResult)
            {
                IEnumerator routine = result as IEnumerator;
                MonoBehaviour mb = target as MonoBehaviour;
                if (routine != null && mb != null) StartCoroutine(mb, routine, name);
            }
            return result;
        }

        internal static void SendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options, int direction)
        {
            if (go == null || string.IsNullOrEmpty(name)) return;
            bool received = false;
            if (direction == 0) received = SendTo(go, name, value, hasValue);
            else if (direction < 0)
            {
                for (Transform t = go.m_Transform; (object)t != null; t = t.m_Parent)
                    received |= SendTo(t.m_GameObject, name, value, hasValue);
            }
            else received = Broadcast(go, name, value, hasValue);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static bool SendTo(GameObject go, string name, object value, bool hasValue)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                object result;
                if (TryCall(mb, name, value, hasValue, out result))
                {
                    received = true;
                    IEnumerator routine = result as IEnumerator;
                    if (routine != null) StartCoroutine(mb, routine, name);
                }
            }
            return received;
        }

        static bool Broadcast(GameObject go, string name, object value, bool hasValue)
        {
            bool received = SendTo(go, name, value, hasValue);
            foreach (Transform t in go.m_Transform.m_Children.ToArray())
                if (Broadcast(t.m_GameObject, name, value, hasValue)) received = true;
            return received;
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: the routine is null."); return null; }
            if (mb.m_Destroyed || (object)mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_Owner = mb;
            co.m_MethodName = methodName;
            co.m_Routine = routine;
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb, string methodName, IEnumerator routine, Coroutine coroutine)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Done || !ReferenceEquals(co.m_Owner, mb)) continue;
                if (methodName != null && co.m_MethodName != methodName) continue;
                if (routine != null && !ReferenceEquals(co.m_Routine, routine)) continue;
                if (coroutine != null && !ReferenceEquals(co, coroutine)) continue;
                co.m_Done = true;
                co.m_Wait = Coroutine.Wait.None;
            }
        }

        static bool OwnerAlive(Coroutine co)
        {
            MonoBehaviour mb = co.m_Owner;
            return !mb.m_Destroyed && (object)mb.m_GameObject != null && !mb.m_GameObject.m_Destroyed && mb.m_GameObject.activeInHierarchy;
        }

        static void Finish(Coroutine co, bool completed)
        {
            co.m_Done = true;
            co.m_Wait = Coroutine.Wait.None;
            if (!completed) return;
            foreach (Coroutine waiter in co.m_Waiters.ToArray())
                if (!waiter.m_Done && waiter.m_Wait == Coroutine.Wait.Routine) Step(waiter);
            co.m_Waiters.Clear();
        }

        static void Step(Coroutine co)
        {
            if (co.m_Running || co.m_Done) return;
            co.m_Running = true;
            try
            {
                co.m_Wait = Coroutine.Wait.None;
                while (true)
                {
                    if (co.m_Done) return;
                    if (!OwnerAlive(co)) { Finish(co, false); return; }
                    IEnumerator top = co.m_Stack.Peek();
                    bool moved;
                    try { moved = top.MoveNext(); }
                    catch (Exception e) { Debug.LogException(e); Finish(co, false); return; }
                    if (co.m_Done) return;
                    if (!moved)
                    {
                        co.m_Stack.Pop();
                        if (co.m_Stack.Count == 0) { co.m_Running = false; Finish(co, true); return; }
                        continue;
                    }
                    object y = top.Current;
                    IStandInWait custom = y as IStandInWait;
                    if (custom != null) { co.m_Wait = Coroutine.Wait.Custom; co.m_Custom = custom; co.m_Frame = Time.s_FrameCount; return; }
                    Coroutine other = y as Coroutine;
                    if (other != null)
                    {
                        if (other.m_Done || ReferenceEquals(other, co)) { co.m_Wait = Coroutine.Wait.NextFrame; co.m_Frame = Time.s_FrameCount; return; }
                        co.m_Wait = Coroutine.Wait.Routine;
                        other.m_Waiters.Add(co);
                        return;
                    }
                    WaitForSeconds seconds = y as WaitForSeconds;
                    if (seconds != null) { co.m_Wait = Coroutine.Wait.Seconds; co.m_Until = Time.s_Time + seconds.m_Seconds; co.m_Frame = Time.s_FrameCount; return; }
                    if (y is WaitForFixedUpdate) { co.m_Wait = Coroutine.Wait.FixedStep; co.m_FixedStep = s_FixedSteps; return; }
                    if (y is WaitForEndOfFrame)
                    {
                        co.m_Wait = Coroutine.Wait.EndOfFrame;
                        co.m_Frame = s_InFrame && !s_InEndOfFrame ? Time.s_FrameCount : Time.s_FrameCount + 1;
                        return;
                    }
                    IEnumerator nested = y as IEnumerator;
                    if (nested != null) { co.m_Stack.Push(nested); continue; }
                    co.m_Wait = Coroutine.Wait.NextFrame;
                    co.m_Frame = Time.s_FrameCount;
                    return;
                }
            }
            finally { co.m_Running = false; }
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            if (s_Coroutines.Count == 0) return;
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Running) continue;
                if (!OwnerAlive(co)) { Finish(co, false); continue; }
                bool resume = false;
                switch (co.m_Wait)
                {
                    case Coroutine.Wait.FixedStep: resume = phase == Coroutine.Wait.FixedStep && co.m_FixedStep < s_FixedSteps; break;
                    case Coroutine.Wait.EndOfFrame: resume = phase == Coroutine.Wait.EndOfFrame && co.m_Frame <= Time.s_FrameCount; break;
                    case Coroutine.Wait.NextFrame: resume = phase == Coroutine.Wait.NextFrame && co.m_Frame < Time.s_FrameCount; break;
                    case Coroutine.Wait.Seconds: resume = phase == Coroutine.Wait.NextFrame && co.m_Frame < Time.s_FrameCount && Time.s_Time >= co.m_Until; break;
                    case Coroutine.Wait.Custom:
                        if (phase == Coroutine.Wait.NextFrame && co.m_Frame < Time.s_FrameCount)
                        {
                            try { resume = !co.m_Custom.keepWaiting; }
                            catch (Exception e) { Debug.LogException(e); resume = true; }
                        }
                        break;
                }
                if (resume) Step(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---------------------------------------------------------------- Invoke

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float rate)
        {
            if (mb.m_Destroyed || string.IsNullOrEmpty(method)) return;
            s_Invokes.Add(new InvokeEntry { owner = mb, method = method, time = Time.s_Time + Math.Max(delay, 0f), rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (ReferenceEquals(e.owner, mb) && (method == null || e.method == method)) e.cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (!e.cancelled && ReferenceEquals(e.owner, mb) && (method == null || e.method == method)) return true;
            return false;
        }

        static void RunInvokes()
        {
            if (s_Invokes.Count == 0) return;
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.m_Destroyed) { e.cancelled = true; continue; }
                if (Time.s_Time + 1e-6f < e.time) continue;
                if (e.rate < 0f) e.cancelled = true;
                else e.time = e.rate > 0f ? e.time + e.rate : Time.s_Time + 1e-4f;
                CallMessage(e.owner, e.method, null, false, false);
            }
            s_Invokes.RemoveAll(e => e.cancelled);
        }
    }
}
