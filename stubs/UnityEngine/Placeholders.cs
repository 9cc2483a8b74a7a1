// Stand-in for Unity's imported assets: blank placeholders for missing art and prefabs (DESIGN "Missing art and prefabs"): a prefab of a component type whose
// serialized references that are still null get a blank object of the field's type (a child GameObject named after the
// field carrying that component, or a blank asset), down through [Serializable] classes and ScriptableObject assets;
// project component types get their own references filled the same way. Null arrays and lists become empty, null strings
// empty, as Unity loads them. Each type is filled once per path, so there are no cycles. Placeholder objects carry a
// RectTransform (a Transform too), so UI code finds one where it expects it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        internal static GameObject MakePrefab(Type componentType, HashSet<Type> path)
        {
            GameObject go = new GameObject(componentType.Name, true, false);
            go.isPrefab = true;
            if (typeof(Component).IsAssignableFrom(componentType)) { go.AddComponent(componentType); }
            FillObject(go, path);
            return go;
        }

        static void FillObject(GameObject go, HashSet<Type> path)
        {
            foreach (Component c in go.components.ToArray())
            {
                Type t = c.GetType();
                if (Cloner.IsStandIn(t) || !path.Add(t)) { continue; }
                FillFields(c, go, path);
                path.Remove(t);
            }
        }

        // Only the project's own fields are filled; the stand-ins' fields keep what their classes set up.
        static void FillFields(object target, GameObject owner, HashSet<Type> path)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                if (Cloner.IsStandIn(f.DeclaringType)) { continue; }
                object v = f.GetValue(target);
                if (v == null || (v is Object uo && uo == null))
                {
                    v = Blank(f.FieldType, f.Name, owner, path);
                    if (v != null) { f.SetValue(target, v); }
                }
                else if (IsNestedClass(v.GetType()) && path.Add(v.GetType()))
                {
                    FillFields(v, owner, path);
                    path.Remove(v.GetType());
                }
            }
        }

        static bool IsNestedClass(Type t)
        {
            return !t.IsValueType && !typeof(Object).IsAssignableFrom(t) && Cloner.IsMarkedSerializable(t) && !Cloner.IsStandIn(t)
                && t.Assembly != typeof(object).Assembly && !t.IsArray;
        }

        static object Blank(Type t, string name, GameObject owner, HashSet<Type> path)
        {
            if (t == typeof(string)) { return ""; }
            if (t.IsArray) { return Array.CreateInstance(t.GetElementType(), 0); }
            if (Cloner.IsList(t)) { return Activator.CreateInstance(t); }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (owner == null || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))) { return BlankAsset(t, name, path); }
                if (t.IsAbstract || path.Contains(t) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) { return null; }
                GameObject child = new GameObject(name, true, true);
                child.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject)) { return child; }
                Component c = child.GetComponent(t) ?? child.AddComponent(t);
                FillObject(child, path);
                return c;
            }
            if (t.IsAbstract || t.IsInterface || t.IsValueType || !Cloner.IsMarkedSerializable(t) || !Cloner.IsSerializable(t) || path.Contains(t)) { return null; }
            object instance = Cloner.New(t);
            if (!Cloner.IsStandIn(t))
            {
                path.Add(t);
                FillFields(instance, owner, path);
                path.Remove(t);
            }
            return instance;
        }

        // A blank asset: a prefab for component and GameObject types, a filled ScriptableObject, or a bare instance of
        // another asset type (AudioClip, Sprite, Material ...).
        internal static object BlankAsset(Type t, string name, HashSet<Type> path)
        {
            if (t.IsAbstract || path.Contains(t) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
            {
                return null;
            }
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                GameObject prefab = MakePrefab(t, path);
                prefab.name = name;
                return t == typeof(GameObject) ? (object)prefab : prefab.GetComponent(t);
            }
            Object asset = (Object)Cloner.New(t);
            asset.name = name;
            if (!Cloner.IsStandIn(t))
            {
                path.Add(t);
                FillFields(asset, null, path);
                path.Remove(t);
            }
            if (asset is ScriptableObject)
            {
                Messages.Send(asset, "Awake");
                Messages.Send(asset, "OnEnable");
            }
            return asset;
        }
    }
}
