// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent / UnityEvent<T0> with runtime
// listeners (AddListener/RemoveListener/RemoveAllListeners/Invoke). Runtime listeners are not serialized, so a
// cloned object starts without them, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        List<Delegate> m_Calls;

        List<Delegate> Calls
        {
            get { return m_Calls ?? (m_Calls = new List<Delegate>()); }
        }

        protected void AddCall(Delegate call)
        {
            Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            Calls.Remove(call);
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        // A copy is invoked, so listeners may add or remove listeners while the event runs.
        protected Delegate[] PrepareInvoke()
        {
            return Calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (Delegate call in PrepareInvoke())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in PrepareInvoke())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
