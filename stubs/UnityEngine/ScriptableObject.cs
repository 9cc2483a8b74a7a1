// Stand-in for Unity's ScriptableObject: a data asset; CreateInstance runs its Awake and OnEnable like Unity does.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
            EngineHost.assets.Add(this);
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Cloner.New(type);
            Cloner.InitSerialized(so);
            so.name = "";
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
