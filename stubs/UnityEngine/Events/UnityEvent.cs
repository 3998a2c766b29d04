// Stands in for Unity's engine (UnityEngine.Events): UnityAction delegates and UnityEvents with their listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();
        public void RemoveAllListeners() => m_Listeners.Clear();
        public int GetPersistentEventCount() => 0;
        protected void Invoke(object[] args)
        {
            foreach (var l in m_Listeners.ToArray()) l.DynamicInvoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);
        public void Invoke() { foreach (var l in m_Listeners.ToArray()) ((UnityAction)l)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (var l in m_Listeners.ToArray()) ((UnityAction<T0>)l)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => m_Listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var l in m_Listeners.ToArray()) ((UnityAction<T0, T1>)l)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => m_Listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var l in m_Listeners.ToArray()) ((UnityAction<T0, T1, T2>)l)(arg0, arg1, arg2); }
    }
}
