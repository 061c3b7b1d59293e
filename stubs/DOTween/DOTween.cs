// Stand-in for the DOTween tweening library, written from this project's callers; not DOTween's
// code. Tweens move their targets over scaled time, stepped by the engine stand-in each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only two easing values exist here, unlike DOTween's Ease, which has many more.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutBack
    }

    public abstract class Tween
    {
        internal Object target;
        internal float delay;
        internal float elapsed;
        internal bool killed;
        internal TweenCallback onComplete;

        internal abstract float Duration { get; }

        /// <summary>
        /// Moves to the given time since the start; true once complete.
        /// </summary>
        internal bool Goto(float time)
        {
            if (killed || (target is not null && target == null))
            {
                killed = true;
                return true;
            }

            elapsed = time;
            if (time < delay)
            {
                return false;
            }

            Apply(time - delay);
            if (killed || time - delay < Duration)
            {
                return killed;
            }

            killed = true;
            onComplete?.Invoke();
            return true;
        }

        internal abstract void Apply(float time);
    }

    public class Tweener : Tween
    {
        internal float duration;
        internal Func<object> getter;
        internal Action<object> setter;
        internal Func<object, object, float, object> lerp;
        internal object startValue;
        internal object endValue;
        bool begun;

        internal override float Duration => duration;

        internal override void Apply(float time)
        {
            if (!begun)
            {
                begun = true;
                startValue ??= getter();
            }

            // Progress is applied linearly. DOTween applies an ease curve instead, OutQuad by
            // default, so here values move evenly over the duration.
            setter(lerp(startValue, endValue, duration > 0 ? Math.Min(1, time / duration) : 1));
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float start, Tween tween)> items = new List<(float, Tween)>();
        readonly List<(float time, TweenCallback callback)> callbacks = new List<(float, TweenCallback)>();
        float length;

        internal override float Duration => length;

        internal IEnumerable<Tween> Items => items.Select(i => i.tween);

        public Sequence Append(Tween tween)
        {
            DOTween.tweens.Remove(tween);
            items.Add((length, tween));
            length += tween.delay + tween.Duration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            length += interval;
            return this;
        }

        /// <summary>
        /// The callback runs on a later step, once the sequence reaches it.
        /// </summary>
        public Sequence AppendCallback(TweenCallback callback)
        {
            callbacks.Add((length, callback));
            return this;
        }

        internal override void Apply(float time)
        {
            foreach ((float start, Tween tween) in items)
            {
                if (time >= start && !tween.killed)
                {
                    tween.Goto(time - start);
                }
            }

            foreach ((float at, TweenCallback callback) in callbacks.Where(c => c.time <= time).ToArray())
            {
                callbacks.Remove((at, callback));
                callback();
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            tweens.Add(sequence);
            return sequence;
        }

        internal static void Step(float dt)
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.Goto(tween.elapsed + dt))
                {
                    tweens.Remove(tween);
                }
            }
        }

        internal static void Clear() => tweens.Clear();

        /// <summary>
        /// Unlike DOTween's public To, which takes only a getter, a setter, an end value and a
        /// duration, this one is internal and needs a target and an interpolation function.
        /// </summary>
        internal static Tweener To<T>(Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            var tweener = new Tweener
            {
                target = target,
                duration = duration,
                getter = () => getter(),
                setter = v => setter((T)v),
                endValue = endValue,
                lerp = (a, b, t) => lerp((T)a, (T)b, t)
            };
            tweens.Add(tweener);
            return tweener;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.Lerp);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(target, () => target.position, v => target.position = v, endValue, duration, Vector3.Lerp);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            DOTween.To(target, () => target.position.y, v => target.position = new Vector3(target.position.x, v, target.position.z), endValue, duration, (a, b, t) => a + (b - a) * t);

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            DOTween.To(target, () => target.rotation, v => target.rotation = v, endValue, duration, Quaternion.Lerp);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.To(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration,
                (a, b, t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t));

        /// <summary>
        /// Stops every tween of this target, inside sequences too, without completing it.
        /// </summary>
        public static void DOKill(this Transform target)
        {
            foreach (Tween tween in DOTween.tweens.Concat(DOTween.tweens.OfType<Sequence>().SelectMany(s => s.Items)).ToArray())
            {
                if (ReferenceEquals(tween.target, target))
                {
                    tween.killed = true;
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
            return tween;
        }

        /// <summary>
        /// The easing stays linear here.
        /// </summary>
        public static T SetEase<T>(this T tween, Ease ease, float overshoot = 1.70158f) where T : Tween => tween;

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        /// <summary>
        /// Jumps the target to the given value and tweens it back to where it was.
        /// </summary>
        public static Tweener From(this Tweener tween)
        {
            object here = tween.getter();
            tween.setter(tween.endValue);
            tween.startValue = tween.endValue;
            tween.endValue = here;
            return tween;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// Holds the namespace that MainMenu names; nothing here uses it.
    /// </summary>
    public struct VectorOptions
    {
    }
}
