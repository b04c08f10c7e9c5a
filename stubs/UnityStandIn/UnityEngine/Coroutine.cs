// Stand-in of Unity's coroutine types and yield instructions.
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly string m_method;
        internal readonly IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal int m_resumeFrame;
        internal float m_resumeTime;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            m_owner = owner;
            m_root = routine;
            m_method = method;
            m_stack.Push(routine);
        }

        internal bool Contains(IEnumerator e) => ReferenceEquals(m_root, e);
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed partial class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly System.Func<bool> m_predicate;

        public WaitUntil(System.Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting => !m_predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly System.Func<bool> m_predicate;

        public WaitWhile(System.Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting => m_predicate();
    }

    /// <summary>Waits on the unscaled frame clock (so stepped tests need no real time).</summary>
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f)
                {
                    m_until = Time.unscaledTime + waitTime;
                }
                // Unity measures this wait with Time.realtimeSinceStartup and no tolerance. This
                // stub reads Time.unscaledTime instead and stops waiting once it is within 1e-6 of
                // the target.
                if (Time.unscaledTime < m_until - 1e-6f)
                {
                    return true;
                }
                m_until = -1f;
                return false;
            }
        }
    }

    /// <summary>An operation that finishes later; yield it in a coroutine to wait until isDone.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        System.Action<AsyncOperation> m_completed;
        public bool isDone { get; protected set; }
        public float progress { get; protected set; }
        /// <summary>
        /// Setting this false has no effect here. In Unity it holds a scene load at progress 0.9
        /// with isDone false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        /// <summary>Subscribing after completion calls the handler at once, as Unity does.</summary>
        public event System.Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    m_completed += value;
                }
            }
            remove { m_completed -= value; }
        }

        /// <summary>Marks the operation done and fires completed (call on the main thread).</summary>
        protected internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            progress = 1f;
            isDone = true;
            System.Action<AsyncOperation> c = m_completed;
            m_completed = null;
            if (c != null)
            {
                try
                {
                    c(this);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
