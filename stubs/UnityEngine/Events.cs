// Stand-in for Unity's engine API: UnityEngine.Events (UnityAction delegates, UnityEvent with runtime listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Always 0 in this stub, which keeps no listeners set up in the Inspector; in Unity it
        /// counts those persistent listeners.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        public abstract void RemoveAllListeners();
        /// <summary>Number of runtime listeners (for tests).</summary>
        public abstract int listenerCount { get; }
    }

    /// <summary>Listeners are called in the order added; Invoke works on a snapshot, so listeners may add or
    /// remove listeners while it runs.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) => m_Calls.Remove(call);
        public override void RemoveAllListeners() => m_Calls.Clear();
        public override int listenerCount => m_Calls.Count;
        public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
        public override void RemoveAllListeners() => m_Calls.Clear();
        public override int listenerCount => m_Calls.Count;
        public void Invoke(T0 arg0) { foreach (var c in m_Calls.ToArray()) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> m_Calls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) { if (call != null) m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) => m_Calls.Remove(call);
        public override void RemoveAllListeners() => m_Calls.Clear();
        public override int listenerCount => m_Calls.Count;
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in m_Calls.ToArray()) c(arg0, arg1); }
    }
}
