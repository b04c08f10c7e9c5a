// Stand-in of Unity's message dispatch: finds Awake/Update/... along the base-class chain, non-public included.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    public static class Messages
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_cache = new ConcurrentDictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The most-derived parameterless method of that name, or null.</summary>
        public static MethodInfo Find(Type type, string name)
        {
            return s_cache.GetOrAdd((type, name), k =>
            {
                for (Type t = k.Item1; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name == k.Item2 && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
                        {
                            return m;
                        }
                    }
                }
                return null;
            });
        }

        public static bool Has(object target, string name) => target != null && Find(target.GetType(), name) != null;

        /// <summary>Calls the message; an exception is logged. Returns what it returned (e.g. an IEnumerator).</summary>
        public static object Call(object target, string name)
        {
            MethodInfo m = target == null ? null : Find(target.GetType(), name);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as UnityEngine.Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as UnityEngine.Object);
            }
            return null;
        }

        /// <summary>Calls a message on a behaviour; an IEnumerator result (e.g. IEnumerator Start) runs as a coroutine.</summary>
        internal static void Send(MonoBehaviour b, string name)
        {
            if (Call(b, name) is System.Collections.IEnumerator e)
            {
                Engine.StartCoroutine(b, e, name);
            }
        }
    }
}
