// Stand-in for the DOTween tween engine: float tweens stepped by the engine's frame, with ease,
// speed-based duration, update and complete callbacks, and Kill.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public enum Ease { Linear, InOutQuad }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal TweenCallback onUpdate, onComplete;
        /// <summary>
        /// Tweens default to linear here; DOTween's default ease is OutQuad unless its settings
        /// change it.
        /// </summary>
        internal Ease ease = Ease.Linear;
        internal bool speedBased, active = true;
        internal abstract bool Step(float deltaTime);
        internal abstract void Finish();
    }

    public abstract class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            UnityEngine.Engine.FrameEnded += () =>
            {
                foreach (var t in tweens.ToArray())
                    if (t.active && !t.Step(UnityEngine.Time.deltaTime)) tweens.Remove(t);
            };
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var tween = new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration);
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween t) { tweens.Remove(t); }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>When set, the duration is read as units per second.</summary>
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.speedBased = isSpeedBased; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Accepts a null or finished tween; with complete, jumps to the end and runs OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            t.active = false;
            DOTween.Remove(t);
            if (complete) t.Finish();
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    /// <summary>
    /// Only floats are tweened in this stub whatever the type arguments, while DOTween's
    /// TweenerCore works on the types it is given.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly DOGetter<float> getter;
        readonly DOSetter<float> setter;
        readonly float endValue, duration;
        float startValue, elapsed, length;
        bool begun;

        internal TweenerCore(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        /// <summary>Starts from the getter's value on its first frame; false once complete.</summary>
        internal override bool Step(float deltaTime)
        {
            if (!begun)
            {
                begun = true;
                startValue = getter();
                length = speedBased ? (duration > 0 ? Math.Abs(endValue - startValue) / duration : 0) : duration;
            }
            elapsed += deltaTime;
            float t = length <= 0 ? 1f : Math.Min(1f, elapsed / length);
            float eased = ease == Ease.InOutQuad ? (t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t)) : t;
            setter(startValue + (endValue - startValue) * eased);
            onUpdate?.Invoke();
            if (t < 1f) return true;
            active = false;
            onComplete?.Invoke();
            return false;
        }

        internal override void Finish()
        {
            setter(endValue);
            onComplete?.Invoke();
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }
}
