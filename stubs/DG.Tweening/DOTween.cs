// Stand-in for DG.Tweening (DOTween): DOScale and DOShakeRotation end after their duration on the host
// clock, apply their end value and call OnComplete (at once when set after the end). From() swaps the
// start and end values. A shake leaves the target turned by its strength (about z) until it ends.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal TweenCallback onComplete;
        internal bool completed;
    }

    public class Tweener : Tween
    {
        internal Transform target;
        internal Vector3 endValue;
        internal Action<Vector3> apply;
        internal Func<Vector3> read;

        internal Tweener(Transform target, Vector3 end, float duration, Func<Vector3> read, Action<Vector3> apply)
        {
            this.target = target;
            endValue = end;
            this.read = read;
            this.apply = apply;
            long endMs = Engine.ClockMs + (long)(duration * 1000);
            Engine.AddTicker(() =>
            {
                if (Engine.ClockMs < endMs) return true;
                if (target) this.apply(endValue);
                completed = true;
                onComplete?.Invoke();
                return false;
            });
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            if (t.completed) action?.Invoke();
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            Vector3 current = t.read();
            t.apply(t.endValue);
            t.endValue = current;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            new Tweener(target, Vector3.one * endValue, duration, () => target.localScale, v => target.localScale = v);

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            var shake = new Tweener(target, target.eulerAngles, duration, () => target.eulerAngles, v => target.eulerAngles = v);
            target.eulerAngles += new Vector3(0, 0, strength);
            return shake;
        }
    }
}
