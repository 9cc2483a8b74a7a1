// Stand-in for Unity's Instantiate and its serialized state: a clone gets new objects and components whose serialized
// fields are copied from the original (project classes: public and [SerializeField] fields of Unity-serializable types;
// the stand-ins' own classes: all instance fields not marked [NonSerialized]); references into the copied hierarchy
// point at the copies, arrays/List<T>/Dictionary are copied element-wise and [Serializable] classes deep-copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly string[] standInAssemblies = { "UnityEngine", "Photon", "Steamworks", "InControl" };
        static readonly Dictionary<Assembly, bool> standIn = new Dictionary<Assembly, bool>();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> plainValue = new Dictionary<Type, bool>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static bool IsStandIn(Type t)
        {
            bool result;
            if (!standIn.TryGetValue(t.Assembly, out result))
            {
                result = Array.IndexOf(standInAssemblies, t.Assembly.GetName().Name) >= 0;
                standIn[t.Assembly] = result;
            }
            return result;
        }

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(GameObject) || t == typeof(ScriptableObject);
        }

        // A new instance through the parameterless constructor (any access), else an uninitialized one.
        internal static object New(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // Whether Unity would serialize a project field of this type.
        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) { return true; }
            if (t.IsArray) { return t.GetArrayRank() == 1 && IsElement(t.GetElementType()); }
            if (IsList(t)) { return IsElement(t.GetGenericArguments()[0]); }
            if (t.IsInterface || t.IsAbstract || t.IsGenericType || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)
                || t.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            return IsMarkedSerializable(t) || (t.IsValueType && IsStandIn(t));
        }

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] are exactly what Unity's serializer reads
        internal static bool IsMarkedSerializable(Type t) { return t.IsSerializable; }
        static bool IsNonSerialized(FieldInfo f) { return f.IsNotSerialized; }
#pragma warning restore SYSLIB0050

        static bool IsElement(Type t) { return !t.IsArray && !IsList(t) && IsSerializable(t); }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (fieldCache.TryGetValue(type, out result)) { return result; }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsCore(t)) { continue; }
                bool own = IsStandIn(t);
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (IsNonSerialized(f) || typeof(Delegate).IsAssignableFrom(f.FieldType)) { continue; }
                    if (own || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && IsSerializable(f.FieldType)))
                    {
                        list.Add(f);
                    }
                }
            }
            result = list.ToArray();
            fieldCache[type] = result;
            return result;
        }

        static bool IsPlainValue(Type t)
        {
            bool result;
            if (plainValue.TryGetValue(t, out result)) { return result; }
            result = true;
            plainValue[t] = true;
            foreach (FieldInfo f in t.GetFields(Declared))
            {
                Type ft = f.FieldType;
                if (!(ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && IsPlainValue(ft)))) { result = false; }
            }
            plainValue[t] = result;
            return result;
        }

        // As Unity's serializer does for a new component or asset: null strings, arrays, lists and [Serializable]
        // plain classes of the project's own serialized fields start empty instead of null.
        internal static void InitSerialized(object target, int depth = 0)
        {
            if (IsStandIn(target.GetType()) || depth > 7) { return; }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(t)) { continue; }
                if (t == typeof(string)) { f.SetValue(target, ""); }
                else if (t.IsArray) { f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0)); }
                else if (IsList(t)) { f.SetValue(target, Activator.CreateInstance(t)); }
                else if (!t.IsValueType && !t.IsAbstract && !t.IsInterface && IsMarkedSerializable(t) && IsSerializable(t)
                    && !IsStandIn(t) && t.Assembly != typeof(object).Assembly)
                {
                    object v = New(t);
                    f.SetValue(target, v);
                    InitSerialized(v, depth + 1);
                }
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType())) { f.SetValue(to, Copy(f.GetValue(from), map)); }
        }

        // map holds original -> copy for the cloned objects and for the plain instances copied so far.
        static object Copy(object v, Dictionary<object, object> map)
        {
            // A null copies as null here, while Unity's serializer has no null for strings,
            // arrays, lists or plain [Serializable] classes and gives the clone an empty value for
            // them instead.
            if (v == null) { return null; }
            object done;
            if (v is Object) { return map.TryGetValue(v, out done) ? done : v; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type) { return v; }
            if (t.IsValueType)
            {
                if (t.Assembly == typeof(object).Assembly || IsPlainValue(t)) { return v; }
                object boxed = RuntimeHelpers.GetObjectValue(v);
                CopyFields(v, boxed, map);
                return boxed;
            }
            // The map keeps a plain instance that is shared in the original shared in the clone,
            // while Unity's serializer, outside [SerializeReference], gives each reference its own
            // copy.
            if (map.TryGetValue(v, out done)) { return done; }
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Array a = (Array)v;
                Array c = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = c;
                for (int i = 0; i < a.Length; i++) { c.SetValue(Copy(a.GetValue(i), map), i); }
                return c;
            }
            if (t.IsGenericType && v is IList && IsList(t))
            {
                IList c = (IList)Activator.CreateInstance(t);
                map[v] = c;
                foreach (object e in (IList)v) { c.Add(Copy(e, map)); }
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary c = (IDictionary)Activator.CreateInstance(t);
                map[v] = c;
                foreach (DictionaryEntry e in (IDictionary)v) { c[Copy(e.Key, map)] = Copy(e.Value, map); }
                return c;
            }
            if (IsMarkedSerializable(t) && t.Assembly != typeof(object).Assembly)
            {
                object c = New(t);
                map[v] = c;
                CopyFields(v, c, map);
                return c;
            }
            return v;
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (original == null) { throw new ArgumentException("The Object you want to instantiate is null."); }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcRoot = original as GameObject;
            if (srcRoot == null && original is Component) { srcRoot = ((Component)original).gameObject; }
            if (srcRoot == null)
            {
                Object copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    Messages.Send(copy, "Awake");
                    Messages.Send(copy, "OnEnable");
                }
                return copy;
            }

            GameObject root = CloneTree(srcRoot, map, false);
            foreach (Component from in map.Keys.OfType<Component>().ToArray())
            {
                Component to = (Component)map[from];
                CopyFields(from, to, map);
                Behaviour b = from as Behaviour;
                if (b != null) { ((Behaviour)to).enabledFlag = b.enabledFlag; }
            }
            root.name = srcRoot.name + "(Clone)";
            Transform src = srcRoot.transform;
            Transform t = root.transform;
            if (parent == null || worldStays)
            {
                t.localPosition = src.position;
                t.localRotation = src.rotation;
                t.localScale = src.lossyScale;
            }
            if (parent != null) { t.SetParent(parent, worldStays); }
            if (hasPose)
            {
                t.position = pos;
                t.rotation = rot;
            }
            // A prefab source always gives an active root here, while Unity copies the root's
            // activeSelf, so an inactive prefab yields an inactive instance.
            root.activeSelfFlag = srcRoot.isPrefab || srcRoot.activeSelfFlag;
            if (root.activeInHierarchy) { EngineHost.RefreshTree(root); }
            return (Object)map[original];
        }

        // New objects and components, no field values yet and no messages.
        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, bool active)
        {
            GameObject dst = new GameObject(src.name, src.transform is RectTransform, active);
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            map[src.transform] = dst.transform;
            for (int i = 1; i < src.components.Count; i++)
            {
                Component from = src.components[i];
                if (from.isDestroyed) { continue; }
                Component to = (Component)New(from.GetType());
                dst.Attach(to);
                map[from] = to;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject c = CloneTree(child.go, map, child.go.activeSelfFlag);
                c.transform.parentTransform = dst.transform;
                dst.transform.children.Add(c.transform);
            }
            return dst;
        }
    }
}
