// Stand-in for Unity's Object: name, instance id, "destroyed compares equal to null", Destroy at the end of the frame
// (or after a delay in game time), DestroyImmediate, DontDestroyOnLoad, Instantiate and FindObject(s)OfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;

        int instanceId;
        string objectName;
        internal bool isDestroyed;

        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null) { return c.go != null ? c.go.objectName : null; }
                return objectName;
            }
            set
            {
                Component c = this as Component;
                if (c != null) { if (c.go != null) { c.go.objectName = value; } }
                else { objectName = value; }
            }
        }

        public int GetInstanceID()
        {
            if (instanceId == 0) { instanceId = ++lastInstanceId; }
            return instanceId;
        }

        public override int GetHashCode() { return GetInstanceID(); }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (other != null && o == null) { return false; }
            return this == o;
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // As in Unity, a component made with `new` (no GameObject) counts as null.
        static bool IsNull(Object o) { return (object)o == null || o.isDestroyed || (o is Component c && (object)c.go == null); }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull) { return xNull && yNull; }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) { return; }
            EngineHost.ScheduleDestroy(obj, Time.time + Math.Max(0f, t));
        }

        /// <summary>
        /// Both overloads destroy assets too; Unity's DestroyImmediate refuses an asset and logs an
        /// error unless allowDestroyingAssets is true.
        /// </summary>
        public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { EngineHost.DestroyNow(obj); }

        // Keeps the target's whole hierarchy (its root) through Application.LoadLevel.
        public static void DontDestroyOnLoad(Object target)
        {
            // Unity honours DontDestroyOnLoad only for a root GameObject or a component on one,
            // and warns for anything deeper; here a child's root is marked instead.
            GameObject go = target as GameObject;
            if (go == null && target is Component) { go = ((Component)target).gameObject; }
            if (go != null) { go.transform.root.gameObject.keepOnLoad = true; }
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, false, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, true, position, rotation);
        }

        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            T[] result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }

        // Active GameObjects and their components (no prefabs, nothing inactive) and live ScriptableObjects.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in EngineHost.gameObjects.ToArray())
            {
                if (go.isDestroyed || !go.activeInHierarchy) { continue; }
                if (type.IsInstanceOfType(go)) { found.Add(go); }
                foreach (Component c in go.components)
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) { found.Add(c); }
                }
            }
            foreach (ScriptableObject so in EngineHost.assets)
            {
                if (!so.isDestroyed && type.IsInstanceOfType(so)) { found.Add(so); }
            }
            return found.ToArray();
        }
    }
}
