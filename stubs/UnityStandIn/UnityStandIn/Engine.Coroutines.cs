// Stand-in of Unity's coroutine scheduler and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static partial class Engine
    {
        internal enum CoroutinePhase
        {
            Fixed,
            Update,
            EndOfFrame
        }

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
            public bool cancelled;
        }

        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static bool s_inEndOfFrame;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            // A null routine logs an error and gives null in this stub, unlike Unity, whose
            // StartCoroutine throws a NullReferenceException for a null routine.
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (owner != null ? owner.name : "null") + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, method);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_owner == (object)owner && !co.m_done && match(co))
                {
                    co.m_done = true;
                }
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_owner);
                    co.m_done = true;
                    return;
                }
                if (co.m_done)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0)
                    {
                        co.m_done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction cy)
                {
                    if (!cy.keepWaiting)
                    {
                        continue;
                    }
                }
                else if (y is IEnumerator nested)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                co.m_wait = y;
                co.m_resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds ws)
                {
                    co.m_resumeTime = Time.time + ws.m_seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    co.m_resumeFrame = s_inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                }
                return;
            }
        }

        static bool Ready(Coroutine co, CoroutinePhase phase)
        {
            object w = co.m_wait;
            if (w is WaitForEndOfFrame)
            {
                return phase == CoroutinePhase.EndOfFrame && Time.frameCount >= co.m_resumeFrame;
            }
            if (w is WaitForFixedUpdate)
            {
                return phase == CoroutinePhase.Fixed;
            }
            if (phase != CoroutinePhase.Update)
            {
                return false;
            }
            switch (w)
            {
                case WaitForSeconds _:
                    return Time.frameCount >= co.m_resumeFrame && Time.time >= co.m_resumeTime - 1e-6f;
                case Coroutine c:
                    return c.m_done;
                case AsyncOperation op:
                    return op.isDone;
                case CustomYieldInstruction cy:
                    return !cy.keepWaiting;
                default:
                    return Time.frameCount >= co.m_resumeFrame;
            }
        }

        static void RunCoroutines(CoroutinePhase phase)
        {
            s_inEndOfFrame = phase == CoroutinePhase.EndOfFrame;
            try
            {
                foreach (Coroutine co in s_coroutines.ToArray())
                {
                    bool ready;
                    try
                    {
                        ready = !co.m_done && Ready(co, phase);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, co.m_owner);
                        co.m_done = true;
                        continue;
                    }
                    if (ready)
                    {
                        co.m_wait = null;
                        Advance(co);
                    }
                }
                s_coroutines.RemoveAll(c => c.m_done);
            }
            finally
            {
                s_inEndOfFrame = false;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in s_invokes)
            {
                if (e.owner == (object)owner && (method == null || e.method == method))
                {
                    e.cancelled = true;
                }
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_invokes.Exists(e => !e.cancelled && e.owner == (object)owner && (method == null || e.method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.cancelled || Time.time < e.time - 1e-6f)
                {
                    continue;
                }
                if (Object.IsNull(e.owner))
                {
                    e.cancelled = true;
                    continue;
                }
                if (e.repeat > 0f)
                {
                    e.time += e.repeat;
                }
                else
                {
                    e.cancelled = true;
                }
                Messages.Call(e.owner, e.method);
            }
            s_invokes.RemoveAll(e => e.cancelled);
        }
    }
}
