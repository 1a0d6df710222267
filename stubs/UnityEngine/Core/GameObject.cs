// Stand-in for Unity's UnityEngine.GameObject (engine stand-in): real components, activation, tags/layers, Find and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        string m_Tag = "Untagged";
        int m_Layer;
        bool m_IsStatic;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            m_Name = name;
            GameObject previous = Component.t_Constructing;
            Component.t_Constructing = this;
            try { m_Transform = new Transform(); }
            finally { Component.t_Constructing = previous; }
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            StandInEngine.RegisterGameObject(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws a
        /// UnityException when the tag is not defined in the tag manager.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        /// <summary>
        /// Any int is stored as the layer here, unlike Unity, which accepts only 0 to 31 and logs
        /// an error for other values.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        public bool isStatic { get { return m_IsStatic; } set { m_IsStatic = value; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            StandInEngine.RefreshActivation(this);
        }

        public void SetActiveRecursively(bool state)
        {
            if (m_Destroyed) return;
            SetFlagRecursively(m_Transform, state);
            StandInEngine.RefreshActivation(this);
        }

        static void SetFlagRecursively(Transform t, bool state)
        {
            t.m_GameObject.m_ActiveSelf = state;
            foreach (Transform c in t.m_Children.ToArray()) SetFlagRecursively(c, state);
        }

        // Components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return StandInEngine.AddComponent(this, componentType, true); }

        public Component AddComponent(string className)
        {
            Type t = StandInEngine.FindTypeByName(className, typeof(Component));
            if (t == null) { Debug.LogError("AddComponent: class '" + className + "' not found!"); return null; }
            return AddComponent(t);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && StandInEngine.TypeHasName(c.GetType(), type)) return c;
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            StandInEngine.CollectComponents(this, type, list, false, false);
            return list.ToArray();
        }

        public T[] GetComponents<T>() { return StandInEngine.Collect<T>(this, false, true, false); }

        public Component GetComponentInChildren(Type type) { return StandInEngine.FindInChildren(this, type); }

        public T GetComponentInChildren<T>() { return (T)(object)StandInEngine.FindInChildren(this, typeof(T)); }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            StandInEngine.CollectComponents(this, type, list, true, includeInactive);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return StandInEngine.Collect<T>(this, true, false, false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return StandInEngine.Collect<T>(this, true, includeInactive, false); }

        public Component GetComponentInParent(Type type) { return StandInEngine.FindInParent(this, type); }
        public T GetComponentInParent<T>() { return (T)(object)StandInEngine.FindInParent(this, typeof(T)); }
        public T[] GetComponentsInParent<T>() { return StandInEngine.Collect<T>(this, false, false, true); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return StandInEngine.Collect<T>(this, false, includeInactive, true); }

        // Unity 4 shortcut properties
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
        public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }

        // Messages
        public void SendMessage(string methodName) { StandInEngine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver, 0); }
        public void SendMessage(string methodName, object value) { StandInEngine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver, 0); }
        public void SendMessage(string methodName, SendMessageOptions options) { StandInEngine.SendMessage(this, methodName, null, false, options, 0); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { StandInEngine.SendMessage(this, methodName, value, true, options, 0); }
        public void SendMessageUpwards(string methodName) { StandInEngine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver, -1); }
        public void SendMessageUpwards(string methodName, object value) { StandInEngine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver, -1); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { StandInEngine.SendMessage(this, methodName, null, false, options, -1); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { StandInEngine.SendMessage(this, methodName, value, true, options, -1); }
        public void BroadcastMessage(string methodName) { StandInEngine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver, 1); }
        public void BroadcastMessage(string methodName, object parameter) { StandInEngine.SendMessage(this, methodName, parameter, true, SendMessageOptions.RequireReceiver, 1); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { StandInEngine.SendMessage(this, methodName, null, false, options, 1); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { StandInEngine.SendMessage(this, methodName, parameter, true, options, 1); }

        // Finding
        public static GameObject Find(string name) { return StandInEngine.FindGameObject(name); }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// A tag that no object carries just gives null here (and an empty array in
        /// FindGameObjectsWithTag), unlike Unity, which throws a UnityException when the tag is not
        /// defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in StandInEngine.LiveGameObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in StandInEngine.LiveGameObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }
    }
}
