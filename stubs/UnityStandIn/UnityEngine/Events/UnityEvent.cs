// Stand-in of Unity's UnityEngine.Events: UnityAction delegates and UnityEvent (runtime listeners, and the inspector's through UnityEditor.Events).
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
    public abstract partial class UnityEventBase
    {
        [NonSerialized]
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        /// <summary>Listeners set in the inspector (UnityEventTools.AddPersistentListener); they stay on RemoveAllListeners
        /// and, in a copy made by Instantiate, call the copy's own target.</summary>
        [NonSerialized]
        internal readonly List<Delegate> m_persistent = new List<Delegate>();

        public void RemoveAllListeners() => m_listeners.Clear();
        public int GetPersistentEventCount() => m_persistent.Count;
        internal int ListenerCount => m_listeners.Count;

        protected void Add(Delegate d)
        {
            if (d != null)
            {
                m_listeners.Add(d);
            }
        }

        protected void Remove(Delegate d)
        {
            int i = m_listeners.LastIndexOf(d);
            if (i >= 0)
            {
                m_listeners.RemoveAt(i);
            }
        }

        /// <summary>Calls every listener but those whose target object was destroyed; an exception in one is logged
        /// and the others still run.</summary>
        protected void Fire(Action<Delegate> call)
        {
            List<Delegate> all = new List<Delegate>(m_persistent);
            all.AddRange(m_listeners);
            foreach (Delegate d in all)
            {
                if (d.Target is Object target && target == null)
                {
                    continue;
                }
                try
                {
                    call(d);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Fire(d => ((UnityAction)d)());
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Fire(d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Fire(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Fire(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
    }
}

namespace UnityEditor.Events
{
    /// <summary>What the inspector does when a listener is set on an event (the start builds the scene in code).</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call)
        {
            unityEvent.m_persistent.Add(call);
        }
    }
}
