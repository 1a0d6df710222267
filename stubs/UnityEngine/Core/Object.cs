// Stand-in for Unity's UnityEngine.Object, ScriptableObject, HideFlags, SendMessageOptions, PrimitiveType, Space and the script attributes (engine stand-in): real identity, destroyed-is-null, Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSave = 4,
        NotEditable = 8,
        HideAndDontSave = 13
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4 }

    public enum Space { World = 0, Self = 1 }

    public class Object
    {
        static int s_NextInstanceID;

        internal int m_InstanceID;
        internal bool m_Destroyed;
        internal bool m_BeingDestroyed;
        internal string m_Name = "";
        HideFlags m_HideFlags;

        /// <summary>
        /// IDs here count up from 1 for every object, so they are always positive, unlike Unity,
        /// where objects created at run time get negative instance IDs.
        /// </summary>
        public Object() { m_InstanceID = ++s_NextInstanceID; }

        internal void StandInNewIdentity() { m_InstanceID = ++s_NextInstanceID; m_Destroyed = false; m_BeingDestroyed = false; }

        public string name
        {
            get { Component c = this as Component; if (c != null && (object)c.m_GameObject != null) return c.m_GameObject.m_Name; return m_Name; }
            set { Component c = this as Component; if (c != null && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        public HideFlags hideFlags { get { return m_HideFlags; } set { m_HideFlags = value; } }

        public int GetInstanceID() { return m_InstanceID; }

        public override int GetHashCode() { return m_InstanceID; }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null) return false;
            return CompareBaseObjects(this, o);
        }

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_Destroyed;
            bool bNull = (object)b == null || b.m_Destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return (object)exists != null && !exists.m_Destroyed; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Copy used by Instantiate for objects that are neither GameObjects nor Components (materials, textures, assets).
        protected internal virtual Object StandInClone() { return (Object)MemberwiseClone(); }

        public static Object Instantiate(Object original) { return StandInEngine.Instantiate(original, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return StandInEngine.Instantiate(original, true, position, rotation); }

        public static void Destroy(Object obj) { StandInEngine.Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { StandInEngine.Destroy(obj, t); }
        public static void DestroyObject(Object obj) { StandInEngine.Destroy(obj, 0f); }
        public static void DestroyObject(Object obj, float t) { StandInEngine.Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { StandInEngine.DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so assets are destroyed as well, unlike
        /// Unity, which refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { StandInEngine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component) go = ((Component)target).m_GameObject;
            if ((object)go != null) go.m_DontDestroyOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in StandInEngine.FindObjects(type, false)) return o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = StandInEngine.FindObjects(type, false);
            Object[] result = (Object[])Array.CreateInstance(type != null && typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
            for (int i = 0; i < found.Count; i++) result[i] = found[i];
            return result;
        }

        public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = StandInEngine.FindObjects(typeof(T), false);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++) result[i] = (T)found[i];
            return result;
        }
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(string className)
        {
            Type t = StandInEngine.FindTypeByName(className, typeof(ScriptableObject));
            if (t == null) { Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name."); return null; }
            return CreateInstance(t);
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            StandInEngine.CallMessage(so, "Awake", null, false, false);
            StandInEngine.CallMessage(so, "OnEnable", null, false, false);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { componentMenu = menuName; }
        public string componentMenu { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
