// Stand-in of DOTween (DG.Tweening): Tween, Tweener and Sequence, advanced in frame time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween: optional delay, then cycles of CycleDuration (loops; -1 = endless). A top-level tween is run by
    /// DOTween each frame and killed when complete or when its Unity target is destroyed; a nested one is run by its
    /// sequence.
    /// </summary>
    public abstract partial class Tween
    {
        internal object id;
        internal object target;
        internal Sequence parent;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.Unset;
        internal bool unscaled;
        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool complete;
        internal float elapsedDelay;
        internal float position;
        internal int completedLoops;
        internal float localTime;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;

        /// <summary>Length of one cycle.</summary>
        internal abstract float CycleDuration { get; }

        /// <summary>Delay plus all cycles (an endless tween inside a sequence plays once).</summary>
        internal float FullDuration => delay + CycleDuration * Math.Max(1, loops);

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        /// <summary>Called once, when the tween first plays after its delay.</summary>
        internal virtual void Startup()
        {
        }

        /// <summary>Shows the state of the current cycle at 'to', coming from 'from'; 'end' when the cycle ends there.</summary>
        internal abstract void Render(float from, float to, bool end);

        /// <summary>Back to the start of the first cycle (a restarting sequence does this to its children).</summary>
        internal virtual void Reset()
        {
            elapsedDelay = 0f;
            position = 0f;
            completedLoops = 0;
            localTime = 0f;
            complete = false;
        }

        internal void Step(float dt)
        {
            if (!active || !playing || complete)
            {
                return;
            }
            if (parent == null && TargetDestroyed)
            {
                Kill(false);
                return;
            }
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay)
                {
                    return;
                }
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            if (!Begin())
            {
                return;
            }
            int total = parent != null && loops < 0 ? 1 : loops;
            float d = CycleDuration;
            float remaining = dt;
            while (active)
            {
                float to = position + remaining;
                if (to < d)
                {
                    float from = position;
                    position = to;
                    Render(from, to, false);
                    onUpdate?.Invoke();
                    return;
                }
                remaining = to - d;
                Render(position, d, true);
                position = d;
                completedLoops++;
                onUpdate?.Invoke();
                if (total >= 0 && completedLoops >= total)
                {
                    Finish();
                    return;
                }
                if (d <= 0f || !active)
                {
                    return;
                }
                position = 0f;
                Restart();
                if (remaining <= 0f)
                {
                    return;
                }
            }
        }

        bool Begin()
        {
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            return active;
        }

        /// <summary>A new cycle begins (a sequence rewinds its children; a tweener needs nothing).</summary>
        internal virtual void Restart()
        {
        }

        void Finish()
        {
            complete = true;
            onComplete?.Invoke();
            if (parent == null)
            {
                Kill(false);
            }
        }

        internal void Kill(bool completeFirst)
        {
            if (!active)
            {
                return;
            }
            if (completeFirst && !complete && Begin())
            {
                elapsedDelay = delay;
                Render(position, CycleDuration, true);
                position = CycleDuration;
                complete = true;
                onComplete?.Invoke();
                if (!active)
                {
                    return;
                }
            }
            // Killing a nested tween only marks it inactive, so MoveChildren skips it while the
            // sequence runs on.
            active = false;
            playing = false;
            (this as Sequence)?.KillChildren();
            onKill?.Invoke();
            if (parent == null)
            {
                DOTween.Remove(this);
            }
        }
    }

    /// <summary>A tween of one value from its start (read when it first plays) to an end value.</summary>
    public abstract partial class Tweener : Tween
    {
    }

    /// <summary>The tweener of a value of type T, read and written through a getter and a setter.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> m_getter;
        readonly DOSetter<T> m_setter;
        readonly T m_end;
        readonly float m_duration;
        readonly Func<T, T, float, T> m_lerp;
        T m_start;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, object target)
        {
            m_getter = getter;
            m_setter = setter;
            m_end = endValue;
            m_duration = Math.Max(0f, duration);
            m_lerp = lerp;
            this.target = target;
        }

        internal override float CycleDuration => m_duration;

        internal override void Startup()
        {
            if (!TargetDestroyed)
            {
                m_start = m_getter();
            }
        }

        internal override void Render(float from, float to, bool end)
        {
            if (TargetDestroyed)
            {
                return;
            }
            float k = m_duration > 0f ? Mathf.Clamp01(to / m_duration) : 1f;
            // Only Yoyo is handled here. An Incremental loop replays from the same start value, as
            // Restart does, whereas in DOTween each Incremental loop goes on from where the
            // previous one ended.
            if (loopType == LoopType.Yoyo && completedLoops % 2 == 1)
            {
                k = 1f - k;
            }
            m_setter(m_lerp(m_start, m_end, DOTween.Evaluate(ease, k)));
        }

        internal override void Reset()
        {
            base.Reset();
            if (started && !TargetDestroyed)
            {
                m_setter(m_start);
            }
        }
    }

    /// <summary>
    /// A timeline of nested tweens, callbacks and intervals. Its cycles always restart (Yoyo plays forward too).
    /// </summary>
    public sealed partial class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> m_items = new List<KeyValuePair<float, Tween>>();
        readonly List<KeyValuePair<float, TweenCallback>> m_callbacks = new List<KeyValuePair<float, TweenCallback>>();
        float m_intervalEnd;
        float m_lastAppend;

        internal Sequence()
        {
        }

        internal override float CycleDuration
        {
            get
            {
                float d = m_intervalEnd;
                foreach (KeyValuePair<float, Tween> it in m_items)
                {
                    d = Math.Max(d, it.Key + it.Value.FullDuration);
                }
                foreach (KeyValuePair<float, TweenCallback> cb in m_callbacks)
                {
                    d = Math.Max(d, cb.Key);
                }
                return d;
            }
        }

        internal Sequence AddAt(float at, Tween tween, bool append)
        {
            if (tween == null || tween.parent != null || tween == this)
            {
                return this;
            }
            // Only Append moves the point that later Join calls use; an Insert leaves it where the
            // last Append put it. In DOTween, Insert moves that point as well.
            if (append)
            {
                m_lastAppend = at;
            }
            tween.parent = this;
            DOTween.Remove(tween);
            m_items.Add(new KeyValuePair<float, Tween>(at, tween));
            return this;
        }

        internal Sequence AddAppend(Tween tween) => AddAt(CycleDuration, tween, true);

        internal Sequence AddJoin(Tween tween) => AddAt(m_lastAppend, tween, false);

        internal Sequence AddCallback(TweenCallback callback)
        {
            float at = CycleDuration;
            int i = m_callbacks.Count;
            while (i > 0 && m_callbacks[i - 1].Key > at)
            {
                i--;
            }
            m_callbacks.Insert(i, new KeyValuePair<float, TweenCallback>(at, callback));
            return this;
        }

        internal Sequence AddInterval(float interval)
        {
            m_intervalEnd = CycleDuration + Math.Max(0f, interval);
            return this;
        }

        internal override void Render(float from, float to, bool end)
        {
            foreach (KeyValuePair<float, TweenCallback> cb in m_callbacks.ToArray())
            {
                if (cb.Key < from || cb.Key > to || (cb.Key == to && !end))
                {
                    continue;
                }
                MoveChildren(cb.Key);
                if (!active)
                {
                    return;
                }
                cb.Value?.Invoke();
                if (!active)
                {
                    return;
                }
            }
            MoveChildren(to);
        }

        void MoveChildren(float p)
        {
            foreach (KeyValuePair<float, Tween> it in m_items.ToArray())
            {
                Tween c = it.Value;
                float local = Math.Min(p - it.Key, c.FullDuration);
                if (!active || !c.active || c.complete || local < 0f || local < c.localTime)
                {
                    continue;
                }
                float dt = local - c.localTime;
                c.localTime = local;
                c.Step(dt);
            }
        }

        internal override void Restart()
        {
            for (int i = m_items.Count - 1; i >= 0; i--)
            {
                m_items[i].Value.Reset();
            }
        }

        internal override void Reset()
        {
            base.Reset();
            Restart();
        }

        internal void KillChildren()
        {
            foreach (KeyValuePair<float, Tween> it in m_items)
            {
                it.Value.active = false;
                (it.Value as Sequence)?.KillChildren();
            }
        }
    }
}
