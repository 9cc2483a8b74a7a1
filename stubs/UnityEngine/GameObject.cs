// Stand-in for Unity's GameObject: a component list (Transform first), AddComponent honouring [RequireComponent] and
// running Awake/OnEnable at once when active, the GetComponent family, SetActive with OnEnable/OnDisable through the
// hierarchy, tags, layers, SendMessage/BroadcastMessage, and Find by name, path or tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isPrefab;
        internal bool keepOnLoad;
        internal bool destroying;
        Transform m_Transform;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) { AddComponent(t); }
        }

        internal GameObject(string name, bool rectTransform, bool active)
        {
            this.name = name;
            activeSelfFlag = active;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            Attach(m_Transform);
            EngineHost.gameObjects.Add(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is accepted and stored. Unity logs an error for a layer outside the range 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag. Unity throws a UnityException when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parentTransform)
                {
                    if (!t.go.activeSelfFlag) { return false; }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || isDestroyed) { return; }
            activeSelfFlag = value;
            Transform p = m_Transform.parentTransform;
            if (p == null || p.go.activeInHierarchy) { EngineHost.RefreshTree(this); }
        }

        // Plain attach, no messages: used for the Transform and by Instantiate.
        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            EngineHost.components.Add(c);
        }

        internal void ReplaceTransform(Transform t)
        {
            m_Transform = t;
            components[0] = t;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) { m_Transform.BecomeRect(); }
                return m_Transform;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) { AddComponent(req); }
                }
            }
            Component c = (Component)Cloner.New(componentType);
            Cloner.InitSerialized(c);
            Attach(c);
            EngineHost.Refresh(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T) { return (T)(object)c; }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) { return c; }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            Collect(this, found, false, false);
            return found.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) { found.Add(c); }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (Component c in GetComponentsInChildren<Component>(includeInactive))
            {
                if (type.IsInstanceOfType(c)) { return c; }
            }
            return null;
        }

        // Self first, then the children depth-first; inactive objects only with includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, found, true, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.parentTransform)
            {
                if (!t.go.activeInHierarchy) { continue; }
                T c = t.go.GetComponent<T>();
                if (c != null) { return c; }
            }
            return default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_Transform; t != null; t = t.parentTransform)
            {
                Component c = t.go.activeInHierarchy ? t.go.GetComponent(type) : null;
                if (c != null) { return c; }
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.parentTransform)
            {
                if (includeInactive || t.go.activeInHierarchy) { Collect(t.go, found, false, true); }
            }
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool recurse, bool includeInactive)
        {
            if (recurse && !includeInactive && !go.activeInHierarchy) { return; }
            foreach (Component c in go.components)
            {
                if (c is T) { found.Add((T)(object)c); }
            }
            if (!recurse) { return; }
            foreach (Transform child in go.m_Transform.children)
            {
                Collect(child.go, found, true, includeInactive);
            }
        }

        public void SendMessage(string methodName) { Send(methodName, false, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Send(methodName, true, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, false, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, true, value, options); }
        public void BroadcastMessage(string methodName) { Broadcast(methodName, false, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { Broadcast(methodName, true, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { Broadcast(methodName, false, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            Broadcast(methodName, true, parameter, options);
        }

        void Send(string methodName, bool hasArg, object arg, SendMessageOptions options)
        {
            if (!SendHere(methodName, hasArg, arg) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        void Broadcast(string methodName, bool hasArg, object arg, SendMessageOptions options)
        {
            if (!BroadcastHere(methodName, hasArg, arg) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        // Every component of an active object whose class declares the method receives it, enabled or not.
        internal bool SendHere(string methodName, bool hasArg, object arg)
        {
            if (isDestroyed || !activeInHierarchy) { return false; }
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!c.isDestroyed && Messages.Send(c, methodName, hasArg, arg)) { received = true; }
            }
            return received;
        }

        internal bool BroadcastHere(string methodName, bool hasArg, object arg)
        {
            bool received = SendHere(methodName, hasArg, arg);
            foreach (Transform child in m_Transform.children.ToArray())
            {
                if (child.go.activeSelfFlag && child.go.BroadcastHere(methodName, hasArg, arg)) { received = true; }
            }
            return received;
        }

        // An active object by name, or by path ("a/b/c"; a leading '/' anchors it at a root).
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in EngineHost.gameObjects)
            {
                if (go.isDestroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) { continue; }
                Transform t = go.m_Transform;
                int i = parts.Length - 2;
                for (; i >= 0; i--)
                {
                    t = t.parentTransform;
                    if (t == null || t.name != parts[i]) { break; }
                }
                if (i < 0 && (!name.StartsWith("/") || t.parentTransform == null)) { return go; }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in EngineHost.gameObjects)
            {
                // A tag that no object carries just gives an empty array here, so
                // FindGameObjectWithTag returns null. Unity throws a UnityException when the tag
                // is not defined in the project's tag list.
                if (!go.isDestroyed && go.m_Tag == tag && go.activeInHierarchy) { found.Add(go); }
            }
            return found.ToArray();
        }
    }
}
