// Stand-in of DOTween (DG.Tweening): the fluent settings, control calls and the shortcut extensions the project uses.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Fluent settings; each returns the tween it was called on.</summary>
    public static partial class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween
        {
            // Settings still apply to a killed tween here, whereas DOTween leaves a tween that is
            // no longer active unchanged.
            if (t != null)
            {
                t.id = id;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null)
            {
                t.loops = loops == 0 ? 1 : loops;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null)
            {
                t.loopType = loopType;
            }
            return t.SetLoops(loops);
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.ease = ease;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null)
            {
                t.delay = Mathf.Max(0f, delay);
            }
            return t;
        }

        /// <summary>True: the tween runs on unscaled time (ignores Time.timeScale).</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null)
            {
                t.unscaled = isIndependentUpdate;
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onStart = action;
            }
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onUpdate = action;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onComplete = action;
            }
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onKill = action;
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t) => s?.AddAppend(t);

        public static Sequence Join(this Sequence s, Tween t) => s?.AddJoin(t);

        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s?.AddAt(atPosition, t, false);

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s?.AddCallback(callback);

        public static Sequence AppendInterval(this Sequence s, float interval) => s?.AddInterval(interval);
    }

    /// <summary>Control calls on a tween.</summary>
    public static partial class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active)
            {
                t.playing = true;
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null)
            {
                t.playing = false;
            }
            return t;
        }

        /// <summary>Kills the tween (firing OnKill); with complete, it first jumps to its end (firing OnComplete).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            // This also kills a tween inside a sequence, which its sequence then skips. DOTween
            // refuses control calls on a nested tween and only logs a message.
            t?.Kill(complete);
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.complete;
    }

    /// <summary>Shortcuts on Unity components.</summary>
    public static partial class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Vector3>(() => target.localScale, v => target.localScale = v, endValue, duration,
                (a, b, k) => a + (b - a) * k, target));
        }

        /// <summary>Kills the top-level tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }

    /// <summary>Shortcuts on UI components (DOTween's UI module).</summary>
    public static partial class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<float>(() => target.alpha, a => target.alpha = a, endValue, duration,
                (a, b, k) => a + (b - a) * k, target));
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<float>(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, (a, b, k) => a + (b - a) * k, target));
        }
    }
}
