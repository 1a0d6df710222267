// Stand-in for Unity's UnityEngine.Resources, TextAsset, AssetBundle, AsyncOperation, AssetBundleRequest and ResourceRequest (engine stand-in): data files from StandInSettings.ResourcesPath, blank placeholders for art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load first returns an asset registered under the path. If there is none, it builds
    /// a prefab from a .prefab text file, then a TextAsset from a data file, then a blank art
    /// placeholder. It searches the resources folder with the path as written and then ignoring
    /// case. Prefab and art loads register what they make, so later loads of the same path return
    /// that object. Async operations finish on the next frame, and asset bundles are always empty.
    /// </summary>
    public class TextAsset : Object
    {
        byte[] m_Bytes;
        string m_Text;

        public TextAsset() { m_Bytes = new byte[0]; name = ""; }
        internal TextAsset(string assetName, byte[] data) { m_Bytes = data ?? new byte[0]; name = assetName; }

        public byte[] bytes { get { return m_Bytes; } }
        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                    m_Text = Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
                }
                return m_Text;
            }
        }
        public override string ToString() { return text; }
    }

    // Completes on the frame after the one it was made in (or at once when made done).
    public class AsyncOperation : YieldInstruction, IStandInWait
    {
        readonly int m_StartFrame;
        readonly bool m_DoneAtOnce;

        internal AsyncOperation() : this(false) { }
        internal AsyncOperation(bool doneAtOnce) { m_StartFrame = Time.frameCount; m_DoneAtOnce = doneAtOnce; allowSceneActivation = true; }

        /// <summary>
        /// Ignores allowSceneActivation, while in Unity setting it false holds an operation at
        /// progress 0.9 and not done.
        /// </summary>
        public bool isDone { get { return m_DoneAtOnce || Time.frameCount != m_StartFrame; } }
        /// <summary>
        /// Jumps from 0 to 1, while Unity reports progress in between.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; }
        bool IStandInWait.keepWaiting { get { return !isDone; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object m_Asset;
        internal AssetBundleRequest(Object asset) { m_Asset = asset; }
        public Object asset { get { return m_Asset; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Object m_Asset;
        internal ResourceRequest(Object asset) { m_Asset = asset; }
        public Object asset { get { return m_Asset; } }
    }

    // Real bundles are not read here: a bundle holds no assets.
    public class AssetBundle : Object
    {
        public AssetBundle() { name = ""; }

        public Object mainAsset { get { return null; } }
        public Object Load(string assetName) { return null; }
        public Object Load(string assetName, Type type) { return null; }
        public AssetBundleRequest LoadAsync(string assetName, Type type) { return new AssetBundleRequest(null); }
        public void Unload(bool unloadAllLoadedObjects) { }

        public static AssetBundle CreateFromFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = path.Substring(7);
            if (!File.Exists(path)) return null;
            return new AssetBundle { name = Path.GetFileNameWithoutExtension(path) };
        }
    }

    public sealed class Resources
    {
        static readonly string[] s_Extensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml", ".yml" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        // Prefabs and other assets that a scene or a test hands in under a Resources path (scenes are not here).
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static void StandInRegister(string path, Object asset)
        {
            GameObject go = asset as GameObject;
            if ((object)go != null) StandInEngine.MakeAsset(go);
            s_Registered[Key(path)] = asset;
        }

        static string Key(string path) { return path.Replace('\\', '/').Trim('/'); }

        internal static void StandInClearRegistered() { s_Registered.Clear(); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            Object registered;
            if (s_Registered.TryGetValue(Key(path), out registered))
            {
                if (type.IsInstanceOfType(registered)) return registered;
                if (registered is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)registered).GetComponent(type);
            }
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                string prefabFile = FindPath(path + ".prefab", false);
                if (prefabFile != null)
                {
                    GameObject prefab = LoadPrefab(path, prefabFile);
                    return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : prefab;
                }
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                string file = FindDataFile(path);
                if (file != null) return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            return Art(path, type);
        }

        /// <summary>
        /// Loads at once, and only the returned request waits a frame; Unity loads in the
        /// background.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var found = new List<Object>();
            Type type = systemTypeInstance ?? typeof(Object);
            // Only text assets are gathered here, so any other type gives an empty array, while
            // Unity would load assets of that type from the folder.
            if (type != typeof(Object) && type != typeof(TextAsset)) return found.ToArray();
            string dir = FindPath(path ?? "", true);
            if (dir == null) return found.ToArray();
            var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
                if (Array.IndexOf(s_Extensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                    found.Add(new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file)));
            return found.ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type) { return StandInEngine.FindObjects(type, true).ToArray(); }
        /// <summary>
        /// Frees nothing in this stub; only the returned operation completes a frame later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
        /// <summary>
        /// Does nothing in this stub, while Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        // Art is a blank placeholder file whose extension says its kind; the load gives a blank placeholder of that kind.
        static readonly Tuple<Type, string[], Func<Object>>[] s_Art =
        {
            Tuple.Create(typeof(Texture2D), new[] { ".png", ".jpg", ".tga", ".psd" }, (Func<Object>)(() => new Texture2D(2, 2, TextureFormat.ARGB32, false))),
            Tuple.Create(typeof(Material), new[] { ".mat" }, (Func<Object>)(() => new Material(new Shader()))),
            Tuple.Create(typeof(Shader), new[] { ".shader" }, (Func<Object>)(() => new Shader())),
            Tuple.Create(typeof(AudioClip), new[] { ".wav", ".ogg", ".mp3" }, (Func<Object>)(() => new AudioClip())),
        };

        static Object Art(string path, Type type)
        {
            foreach (Tuple<Type, string[], Func<Object>> kind in s_Art)
            {
                if (!type.IsAssignableFrom(kind.Item1)) continue;
                foreach (string ext in kind.Item2)
                {
                    if (FindPath(path + ext, false) == null) continue;
                    Object made = kind.Item3();
                    string key = Key(path);
                    made.name = key.Substring(key.LastIndexOf('/') + 1);
                    s_Registered[key] = made;
                    return made;
                }
            }
            return null;
        }

        // A prefab data file, one line each:
        //   Type                           a component on the root (once: a repeated line adds nothing)
        //   child/path: Type               a component on a child (made as needed); "child/path:" makes the child only
        //   child/path: @path              the child as a copy of another prefab file (a pooled panel)
        //   [child/path:] Type.member = v  a field or property of that object's component (Type "GameObject": the object);
        //                                  Type.member.inner = v sets one of the object that member holds (a material's shader)
        //   include file                   the lines of another file under the Resources folder (a shared layout)
        // A value is a path in the prefab ("." the root) for a GameObject, Transform or component, "@path" for another
        // resource, values separated by spaces for the fields of a struct (Vector3, Color) or a serializable class, text
        // for a number, bool, enum or string, and items separated by commas for an array or a List.
        static GameObject LoadPrefab(string path, string file)
        {
            GameObject root = new GameObject(Path.GetFileNameWithoutExtension(file));
            root.SetActive(false);
            var assignments = new List<KeyValuePair<GameObject, string>>();
            foreach (string raw in PrefabLines(file, 0))
            {
                string line = raw;
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                GameObject target = root;
                int eq = line.IndexOf('=');
                int colon = line.IndexOf(':');
                if (colon >= 0 && (eq < 0 || colon < eq))
                {
                    string childPath = line.Substring(0, colon).Trim();
                    line = line.Substring(colon + 1).Trim();
                    if (line.StartsWith("@", StringComparison.Ordinal)) { PrefabCopy(root, childPath, line.Substring(1)); continue; }
                    target = PrefabChild(root, childPath, true);
                    eq = line.IndexOf('=');
                }
                if (eq >= 0) { assignments.Add(new KeyValuePair<GameObject, string>(target, line)); continue; }
                if (line.Length == 0) continue;
                Type componentType = StandInEngine.FindTypeByName(line, typeof(Component));
                if (componentType == null) Debug.LogError("Prefab " + path + ": no component type " + line);
                else if (Array.FindIndex(target.GetComponents<Component>(), c => c.GetType() == componentType) < 0) target.AddComponent(componentType);
            }
            foreach (KeyValuePair<GameObject, string> a in assignments) PrefabAssign(path, root, a.Key, a.Value);
            StandInRegister(path, root);
            return root;
        }

        static IEnumerable<string> PrefabLines(string file, int depth)
        {
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (depth < 8 && line.StartsWith("include ", StringComparison.Ordinal))
                {
                    string included = FindPath(line.Substring(8).Trim(), false);
                    if (included == null) { Debug.LogError("Prefab " + file + ": no file " + line.Substring(8).Trim()); continue; }
                    foreach (string inner in PrefabLines(included, depth + 1)) yield return inner;
                }
                else yield return line;
            }
        }

        // "child/path: @path": the child is a copy of another prefab, made inside this one (so not awoken).
        static void PrefabCopy(GameObject root, string childPath, string path)
        {
            int slash = childPath.LastIndexOf('/');
            Transform parent = PrefabChild(root, slash < 0 ? "" : childPath.Substring(0, slash), true).transform;
            StandInEngine.Instantiate(Load(path, typeof(GameObject)), false, Vector3.zero, Quaternion.identity, parent).name = childPath.Substring(slash + 1);
        }

        static GameObject PrefabChild(GameObject root, string childPath, bool make)
        {
            GameObject target = root;
            if (childPath.Length == 0 || childPath == ".") return root;
            foreach (string part in childPath.Split('/'))
            {
                Transform child = target.transform.Find(part);
                if (child == null)
                {
                    if (!make) return null;
                    child = new GameObject(part).transform;
                    child.parent = target.transform;
                }
                target = child.gameObject;
            }
            return target;
        }

        static void PrefabAssign(string path, GameObject root, GameObject target, string line)
        {
            int eq = line.IndexOf('=');
            string left = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
            int dot = left.IndexOf('.');
            string typeName = dot < 0 ? "" : left.Substring(0, dot), member = left.Substring(dot + 1);
            object owner = typeName == "GameObject" ? (object)target : null;
            if (owner == null)
            {
                Type componentType = StandInEngine.FindTypeByName(typeName, typeof(Component));
                owner = componentType == null ? null : target.GetComponent(componentType);
            }
            if (owner == null) { Debug.LogError("Prefab " + path + ": no component " + typeName + " on " + target.name); return; }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            for (int inner; owner != null && (inner = member.IndexOf('.')) > 0; member = member.Substring(inner + 1))
            {
                FieldInfo holder = owner.GetType().GetField(member.Substring(0, inner), flags);
                owner = holder != null ? holder.GetValue(owner) : owner.GetType().GetProperty(member.Substring(0, inner), flags)?.GetValue(owner, null);
            }
            if (owner == null) { Debug.LogError("Prefab " + path + ": no member " + left); return; }
            FieldInfo field = owner.GetType().GetField(member, flags);
            PropertyInfo property = field == null ? owner.GetType().GetProperty(member, flags) : null;
            Type memberType = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
            if (memberType == null) { Debug.LogError("Prefab " + path + ": no member " + left); return; }
            try
            {
                object v = PrefabValue(root, memberType, value);
                if (field != null) field.SetValue(owner, v); else property.SetValue(owner, v, null);
            }
            catch (Exception e) { Debug.LogError("Prefab " + path + ": " + left + " = " + value + ": " + e.Message); }
        }

        static object PrefabValue(GameObject root, Type type, string value)
        {
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                string[] items = value.Length == 0 ? new string[0] : value.Split(',');
                Array array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(PrefabValue(root, element, items[i].Trim()), i);
                if (type.IsArray) return array;
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in array) list.Add(item);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value.StartsWith("@", StringComparison.Ordinal)) return Load(value.Substring(1), type);
                GameObject go = PrefabChild(root, value, false);
                if (go == null) throw new ArgumentException("no object " + value);
                if (type == typeof(GameObject)) return go;
                if (type == typeof(Transform)) return go.transform;
                return go.GetComponent(type);
            }
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type.IsPrimitive) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            string[] numbers = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            object made = Activator.CreateInstance(type);
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < numbers.Length && i < fields.Length; i++)
                fields[i].SetValue(made, PrefabValue(root, fields[i].FieldType, numbers[i]));
            return made;
        }

        static string FindDataFile(string path)
        {
            string exact = FindPath(path, false);
            if (exact != null) return exact;
            foreach (string ext in s_Extensions)
            {
                string file = FindPath(path + ext, false);
                if (file != null) return file;
            }
            return null;
        }

        // Looks up a path under ResourcesPath, first as written, then ignoring case (Unity's Resources ignore case).
        static string FindPath(string relative, bool directory)
        {
            string root = StandInSettings.ResourcesPath;
            relative = relative.Replace('\\', '/').Trim('/');
            string direct = relative.Length == 0 ? root : Path.Combine(root, relative);
            if (directory ? Directory.Exists(direct) : File.Exists(direct)) return direct;
            if (!Directory.Exists(root)) return null;
            string current = root;
            string[] parts = relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                string match = null;
                IEnumerable<string> entries = last && !directory ? Directory.EnumerateFiles(current) : Directory.EnumerateDirectories(current);
                foreach (string entry in entries)
                    if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase)) { match = entry; break; }
                if (match == null) return null;
                current = match;
            }
            return current;
        }
    }
}
