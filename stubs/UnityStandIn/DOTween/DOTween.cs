// Stand-in of DOTween (DG.Tweening): the static entry point and its frame-time runner, with eases, loop types and delegates.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Unset,
        Linear,
        InQuad,
        OutQuad,
        InOutQuad
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>
    /// Creates tweens and runs every top-level one from the engine's frame loop (at the start of each frame,
    /// by Time.deltaTime, or Time.unscaledDeltaTime for SetUpdate(true)). Nested tweens are run by their sequence.
    /// </summary>
    public static partial class DOTween
    {
        static readonly List<Tween> s_tweens = new List<Tween>();

        /// <summary>The ease a new tween gets.</summary>
        public static Ease defaultEaseType = Ease.OutQuad;

        static DOTween()
        {
            Engine.BeforeFrame += Update;
            Engine.OnReset += s_tweens.Clear;
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new TweenerCore<float>(getter, setter, endValue, duration, (a, b, k) => a + (b - a) * k, null));
        }

        /// <summary>Kills the active top-level tweens whose id or target is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in s_tweens.ToArray())
            {
                if (t.active && t.parent == null && targetOrId != null && (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId)))
                {
                    t.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            s_tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            s_tweens.Remove(tween);
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            float udt = Time.unscaledDeltaTime;
            foreach (Tween t in s_tweens.ToArray())
            {
                if (!t.active || t.parent != null)
                {
                    continue;
                }
                try
                {
                    t.Step(t.unscaled ? udt : dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.Kill(false);
                }
            }
            s_tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        internal static float Evaluate(Ease ease, float k)
        {
            switch (ease == Ease.Unset ? defaultEaseType : ease)
            {
                case Ease.InQuad:
                    return k * k;
                case Ease.OutQuad:
                    return -k * (k - 2f);
                case Ease.InOutQuad:
                    return k < 0.5f ? 2f * k * k : -1f + (4f - 2f * k) * k;
                default:
                    return k;
            }
        }
    }
}
