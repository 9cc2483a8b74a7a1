// Stand-in for Unity's Component, Behaviour and MonoBehaviour, and the message dispatch: messages (Awake, Update,
// SendMessage targets ...) are found by reflection on every component class, private and inherited ones too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;
        internal bool destroying;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string tag) { return go.CompareTag(tag); }

        /// <summary>
        /// Unity's Component also has TryGetComponent, which reports whether a component was found
        /// instead of returning null; this stub has no such method.
        /// </summary>
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return go.GetComponents(type); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { return go.GetComponentInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return go.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return go.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { go.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { go.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { go.BroadcastMessage(methodName, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            go.BroadcastMessage(methodName, parameter, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) { return; }
                enabledFlag = value;
                if (go != null) { EngineHost.Refresh(this); }
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = value == null ? Messages.NoArg(GetType(), methodName) : null;
            if (m == null) { m = Messages.WithArg(GetType(), methodName, value); }
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }

        // As in Unity, only coroutines started by name can be stopped by name.
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.methodName == methodName); }

        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

        public void Invoke(string methodName, float time) { Coroutines.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Coroutines.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Coroutines.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Coroutines.CancelInvoke(this, methodName); }
        /// <summary>
        /// Unity also has a parameterless IsInvoking that reports whether any invoke is pending on
        /// the behaviour; this stub has only the overload that takes a method name.
        /// </summary>
        public bool IsInvoking(string methodName) { return Coroutines.IsInvoking(this, methodName); }
    }

    // Finds message methods by name on a class and its bases (any access; the core's own classes are skipped) and calls
    // them; exceptions are logged and the caller carries on, as Unity does.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> found = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<(Type, string), MethodInfo> noArg = new Dictionary<(Type, string), MethodInfo>();

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject);
        }

        // Most derived first, so an override or a hiding method wins.
        static MethodInfo[] All(Type type, string name)
        {
            MethodInfo[] result;
            if (found.TryGetValue((type, name), out result)) { return result; }
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsCore(t)) { continue; }
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition) { list.Add(m); }
                }
            }
            result = list.ToArray();
            found[(type, name)] = result;
            return result;
        }

        internal static MethodInfo NoArg(Type type, string name)
        {
            MethodInfo result;
            if (noArg.TryGetValue((type, name), out result)) { return result; }
            foreach (MethodInfo m in All(type, name))
            {
                if (m.GetParameters().Length == 0) { result = m; break; }
            }
            noArg[(type, name)] = result;
            return result;
        }

        // A one-parameter method that accepts the value, else a parameterless one.
        internal static MethodInfo WithArg(Type type, string name, object value)
        {
            foreach (MethodInfo m in All(type, name))
            {
                ParameterInfo[] p = m.GetParameters();
                if (p.Length != 1) { continue; }
                Type pt = p[0].ParameterType;
                if (value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(value)) { return m; }
            }
            return NoArg(type, name);
        }

        internal static bool Has(Type type, string name) { return NoArg(type, name) != null; }

        internal static bool Send(Object target, string name, bool hasArg, object arg)
        {
            MethodInfo m = hasArg ? WithArg(target.GetType(), name, arg) : NoArg(target.GetType(), name);
            if (m == null) { return false; }
            Call(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            return true;
        }

        internal static void Send(Object target, string name)
        {
            MethodInfo m = NoArg(target.GetType(), name);
            if (m != null) { Call(target, m, null); }
        }

        // A message returning IEnumerator (Start, OnCollisionEnter ...) runs as a coroutine of its behaviour.
        internal static void Call(Object target, MethodInfo m, object[] args)
        {
            try
            {
                IEnumerator routine = m.Invoke(target, args) as IEnumerator;
                MonoBehaviour mb = target as MonoBehaviour;
                if (routine != null && mb != null) { mb.StartCoroutine(routine); }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
