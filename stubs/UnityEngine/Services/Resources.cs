// Stand-in for Unity's UnityEngine.Resources, TextAsset, AssetBundle, AsyncOperation, AssetBundleRequest and ResourceRequest (engine stand-in): data files from StandInSettings.ResourcesPath, blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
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

        public bool isDone { get { return m_DoneAtOnce || Time.frameCount != m_StartFrame; } }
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
            s_Registered[path.Replace('\\', '/').Trim('/')] = asset;
        }

        internal static void StandInClearRegistered() { s_Registered.Clear(); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            Object registered;
            if (s_Registered.TryGetValue(path.Replace('\\', '/').Trim('/'), out registered))
            {
                if (type.IsInstanceOfType(registered)) return registered;
                if (registered is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)registered).GetComponent(type);
            }
            if (type == typeof(Object) || type == typeof(GameObject))
            {
                string prefabFile = FindPath(path + ".prefab", false);
                if (prefabFile != null) return LoadPrefab(path, prefabFile);
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                string file = FindDataFile(path);
                if (file != null) return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
                if (type == typeof(TextAsset)) return null;
            }
            return Placeholder(path, type);
        }

        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var found = new List<Object>();
            Type type = systemTypeInstance ?? typeof(Object);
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
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
        public static void UnloadAsset(Object assetToUnload) { }

        // Missing art is a blank placeholder named after the path; a missing prefab is an empty GameObject asset.
        static Object Placeholder(string path, Type type)
        {
            string assetName = path.Replace('\\', '/');
            int slash = assetName.LastIndexOf('/');
            if (slash >= 0) assetName = assetName.Substring(slash + 1);
            Object made = null;
            if (type == typeof(Texture2D) || type == typeof(Texture)) made = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            else if (type == typeof(AudioClip)) made = new AudioClip();
            else if (type == typeof(Material)) made = new Material(new Shader());
            else if (type == typeof(GameObject) || type == typeof(Object))
            {
                GameObject prefab = new GameObject(assetName);
                StandInEngine.MakeAsset(prefab);
                made = prefab;
            }
            if (made != null) made.name = assetName;
            return made;
        }

        // A prefab data file: one component type name a line for the root object, or "child/path: Type" for a child.
        static Object LoadPrefab(string path, string file)
        {
            GameObject root = new GameObject(Path.GetFileNameWithoutExtension(file));
            root.SetActive(false);
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                GameObject target = root;
                int colon = line.IndexOf(':');
                if (colon >= 0)
                {
                    foreach (string part in line.Substring(0, colon).Trim().Split('/'))
                    {
                        Transform child = target.transform.Find(part);
                        if (child == null)
                        {
                            child = new GameObject(part).transform;
                            child.parent = target.transform;
                        }
                        target = child.gameObject;
                    }
                    line = line.Substring(colon + 1).Trim();
                }
                Type componentType = StandInEngine.FindTypeByName(line, typeof(Component));
                if (componentType == null) Debug.LogError("Prefab " + path + ": no component type " + line);
                else target.AddComponent(componentType);
            }
            StandInRegister(path, root);
            return root;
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
