// Stand-in for DG.Tweening (DOTween, with its UI/Audio modules and the Pro text shortcuts): tweens move
// their target's value from its start to the end value over their duration as EngineLoop ticks, with
// delays, loops, sequences and callbacks in order (eases are linear; an AnimationCurve ease is evaluated).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween of a value from its start (read when the tween starts) to an end value.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly DOGetter<T1> getter;
        readonly DOSetter<T1> setter;
        readonly T1 endValue;
        readonly Func<T1, T1, float, T1> lerp;
        readonly Func<T1, T1, T1> add;
        internal Func<T1, float, T1> shape;
        T1 from, to;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T1 endValue, float duration, Func<T1, T1, float, T1> lerp, Func<T1, T1, T1> add)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.add = add;
        }

        protected override void Startup()
        {
            from = getter();
            to = isRelative && add != null ? add(from, endValue) : endValue;
        }

        protected override void ApplyFraction(float fraction)
        {
            float eased = Eases.Evaluate(this, fraction);
            setter(shape != null ? shape(from, fraction) : lerp(from, to, eased));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct NoOptions { }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc,
        InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    /// <summary>
    /// Time model: after the delay, position runs from 0 to duration x loops (Yoyo loops run back);
    /// OnStart and OnPlay when it first starts, OnUpdate each update, OnStepComplete per loop,
    /// OnComplete at the end (then killed unless SetAutoKill(false)), OnKill when killed.
    /// </summary>
    public abstract class Tween
    {
        internal float duration, delay, delayLeft, position;
        internal int loops = 1, completedLoops, renderedLoop;
        internal LoopType loopType;
        internal AnimationCurve easeCurve;
        internal bool isRelative, autoKill = true, independentUpdate, playing = true, killed, started, playedOnce, complete, backwards, gotoMode, failed;
        internal Sequence parent;
        internal object target;
        internal TweenCallback onStart, onPlay, onUpdate, onComplete, onKill, onStepComplete, onRewind;

        protected Tween() { TweenManager.active.Add(this); }

        protected virtual void Startup() { }
        protected abstract void ApplyFraction(float fraction);
        internal virtual void OnLoopRestart() { }

        internal float Full { get { return loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1); } }

        /// <summary>As DOTween's safe mode: an error inside a callback is logged as a warning and the tween goes on.</summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogWarning("DOTween: a tween callback failed, safe mode goes on (" + e.GetType().Name + ": " + e.Message + (e.StackTrace == null ? "" : " " + e.StackTrace.Split('\n')[0].Trim()) + ")"); }
        }

        internal void Update(float dt)
        {
            if (killed || !playing) return;
            var unityTarget = target as UnityEngine.Object;
            if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
            {
                Kill(false);
                return;
            }
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f) return;
                dt = -delayLeft;
                delayLeft = 0f;
            }
            SetPosition(position + (backwards ? -dt : dt), false, false);
        }

        /// <summary>
        /// Moves to the position (delay excluded), firing the callbacks passed on the way; a Goto fires
        /// OnUpdate and OnComplete but not OnStart/OnPlay or a sequence's own callbacks, as DOTween does.
        /// </summary>
        internal void SetPosition(float p, bool nested, bool isGoto)
        {
            if (failed) return;
            float full = Full;
            gotoMode = isGoto;
            position = p = Mathf.Clamp(p, 0f, full);
            if (p < full) complete = false;
            if (!started)
            {
                started = true;
                try { Startup(); }
                catch (Exception e) { Fail(e); }
            }
            if (!isGoto && !playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
                Fire(onPlay);
            }
            Render(p);
            if (failed)
            {
                if (!nested) Kill(false);
                return;
            }
            Fire(onUpdate);
            int done = duration > 0f ? (int)(p / duration) : (loops < 0 ? 0 : Math.Max(loops, 1));
            if (loops > 0) done = Math.Min(done, loops);
            while (completedLoops < done)
            {
                completedLoops++;
                Fire(onStepComplete);
            }
            if (!backwards && p >= full && !complete)
            {
                complete = true;
                Fire(onComplete);
                if (nested) return;
                if (autoKill) Kill(false);
                else playing = false;
            }
            else if (backwards && p <= 0f && !nested)
            {
                playing = false;
                completedLoops = 0;
                Fire(onRewind);
            }
        }

        void Render(float p)
        {
            int loop = duration > 0f ? (int)Math.Floor(p / duration) : 0;
            if (loops > 0 && loop >= loops) loop = loops - 1;
            while (renderedLoop < loop)
            {
                Apply(renderedLoop, duration);
                renderedLoop++;
                if (loopType == LoopType.Restart) OnLoopRestart();
            }
            renderedLoop = loop;
            Apply(loop, p - loop * duration);
        }

        void Apply(int loop, float local)
        {
            float fraction = duration > 0f ? Mathf.Clamp01(local / duration) : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) fraction = 1f - fraction;
            if (failed) return;
            try { ApplyFraction(fraction); }
            catch (Exception e) { Fail(e); }
        }

        /// <summary>As DOTween's safe mode: a tween whose target is missing stops (a sequence goes on without it).</summary>
        void Fail(Exception e)
        {
            failed = true;
            Debug.LogWarning("DOTween: a tween's target is missing or destroyed, the tween stops (" + e.GetType().Name + ": " + e.Message + ")");
        }

        internal void Kill(bool complete)
        {
            if (killed) return;
            if (complete && !this.complete && loops >= 0) SetPosition(Full, parent != null, false);
            if (killed) return;
            killed = true;
            playing = false;
            TweenManager.active.Remove(this);
            Fire(onKill);
        }
    }

    public class Tweener : Tween
    {
        protected override void ApplyFraction(float fraction) { }
    }

    /// <summary>Tweens and callbacks placed on a timeline; it plays them as its position passes them.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        internal float lastStart;

        internal Sequence() { }

        internal Sequence Add(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                TweenManager.active.Remove(tween);
                tween.parent = this;
                if (tween.loops < 0) tween.loops = 1;
                duration = Math.Max(duration, at + tween.delay + tween.Full);
            }
            items.Add(new Item { at = at, tween = tween, callback = callback });
            lastStart = at;
            return this;
        }

        internal void Prepend(float interval)
        {
            foreach (Item i in items) i.at += interval;
            duration += interval;
            lastStart += interval;
        }

        protected override void ApplyFraction(float fraction)
        {
            float t = fraction * duration;
            foreach (Item i in items.ToArray())
            {
                if (i.callback != null)
                {
                    if (t < i.at) i.fired = false;
                    else if (!i.fired && !backwards && !gotoMode)
                    {
                        i.fired = true;
                        Fire(i.callback);
                    }
                    continue;
                }
                float start = i.at + i.tween.delay;
                if (t >= start) i.tween.SetPosition(t - start, true, gotoMode);
                else if (i.tween.started) i.tween.SetPosition(0f, true, gotoMode);
            }
        }

        internal override void OnLoopRestart()
        {
            for (int n = items.Count - 1; n >= 0; n--)
            {
                Item i = items[n];
                i.fired = false;
                if (i.tween != null && i.tween.started)
                {
                    i.tween.completedLoops = 0;
                    i.tween.renderedLoop = 0;
                    i.tween.SetPosition(0f, true, gotoMode);
                }
            }
        }
    }

    static class TweenManager
    {
        internal static readonly List<Tween> active = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.Updating += Update;
            EngineLoop.Resetting += () => active.Clear();
        }

        static void Update(float unscaledDelta)
        {
            foreach (Tween t in active.ToArray())
                t.Update(t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }

    /// <summary>Eases are linear here (end values are exact); an AnimationCurve ease is evaluated.</summary>
    static class Eases
    {
        internal static float Evaluate(Tween t, float x) { return t.easeCurve != null ? t.easeCurve.Evaluate(x) : x; }
    }

    public static class DOTween
    {
        public static Sequence Sequence() { return new Sequence(); }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t), (a, b) => a + b);
        }

        public static TweenerCore<Vector2, Vector2, NoOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2, Vector2, NoOptions>(getter, setter, endValue, duration, Vector2.LerpUnclamped, (a, b) => a + b);
        }

        internal static TweenerCore<Vector3, Vector3, NoOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, NoOptions>(getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);
        }

        internal static TweenerCore<Color, Color, NoOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, NoOptions>(getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t), (a, b) => a + b);
        }

        internal static TweenerCore<Quaternion, Quaternion, NoOptions> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
        {
            return new TweenerCore<Quaternion, Quaternion, NoOptions>(getter, setter, endValue, duration, (a, b, t) => Quaternion.Lerp(a, b, t), (a, b) => a * b);
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// The ease argument is ignored and the tween stays linear; DOTween applies the named ease,
        /// and its default ease is OutQuad, not linear.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.easeCurve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.easeCurve = animCurve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; t.delayLeft = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independentUpdate = isIndependentUpdate; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { t.onRewind = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { return s.Add(s.duration, t, null); }
        public static Sequence Join(this Sequence s, Tween t) { return s.Add(s.lastStart, t, null); }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { return s.Add(atPosition, t, null); }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
        public static Sequence PrependInterval(this Sequence s, float interval) { s.Prepend(interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { return s.Add(s.duration, null, callback); }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { return s.Add(atPosition, null, callback); }
    }

    /// <summary>Called on a null tween (one never made) they do nothing, as DOTween's own extensions do.</summary>
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null) return null;
            if (!t.killed && !t.playing && !(t.complete && !t.backwards))
            {
                t.playing = true;
                if (t.playedOnce) Tween.Fire(t.onPlay);
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }
        public static void PlayForward(this Tween t) { if (t == null) return; t.backwards = false; t.Play(); }
        public static void PlayBackwards(this Tween t) { if (t == null) return; t.backwards = true; t.Play(); }
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.Kill(complete); }
        public static void Complete(this Tween t) { if (t != null && !t.killed && t.loops >= 0) t.SetPosition(t.Full, false, false); }
        /// <summary>Back to the start, paused, ready to play forward again; fires OnRewind.</summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || t.killed) return;
            t.backwards = false;
            t.Goto(0f);
            t.delayLeft = includeDelay ? t.delay : 0f;
            Tween.Fire(t.onRewind);
        }
        public static bool IsPlaying(this Tween t) { return t != null && t.playing && !t.killed; }
        public static int CompletedLoops(this Tween t) { return t != null ? t.completedLoops : 0; }
        public static float Duration(this Tween t, bool includeLoops = true) { return t == null ? 0f : includeLoops ? t.Full : t.duration; }

        /// <summary>Jumps to the position (delay skipped); plays from there if andPlay, else pauses.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || t.killed) return;
            t.delayLeft = 0f;
            if (to < t.position) { t.renderedLoop = 0; t.completedLoops = 0; }
            t.SetPosition(to, t.parent != null, true);
            if (!t.killed) t.playing = andPlay;
        }
    }

    /// <summary>The shortcuts the game uses (core, UI and Audio modules, Pro text): each tweens one property of its target.</summary>
    public static class ShortcutExtensions
    {
        static readonly System.Random shakeRandom = new System.Random(0);

        static Tweener On(this Tween t, object target) { t.target = target; return (Tweener)t; }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).On(target);
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.To(() => target.color.a, x => { Color c = target.color; c.a = x; target.color = c; }, endValue, duration).On(target);
        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.To(() => target.volume, x => target.volume = x, endValue, duration).On(target);
        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.To(() => target.color, x => target.color = x, endValue, duration).On(target);
        /// <summary>
        /// snapping is ignored here and in every other shortcut that takes it; when it is true,
        /// DOTween rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.value, x => target.value = x, endValue, duration).On(target);
        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration).On(target);
        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => new Vector2(target.preferredWidth, target.preferredHeight), x => { target.preferredWidth = x.x; target.preferredHeight = x.y; }, endValue, duration).On(target);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).On(target);
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration).On(target);
        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration).On(target);
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.position, x => target.position = x, endValue, duration).On(target);
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration).On(target);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration).On(target);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration).On(target);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration).On(target);
        /// <summary>
        /// mode is ignored, so this always turns the shortest way; in DOTween, FastBeyond360 and
        /// the axis-add modes can turn past 360 degrees.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            target.DOLocalRotateQuaternion(Quaternion.Euler(endValue), duration);
        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            DOTween.To(() => target.localRotation, x => target.localRotation = x, endValue, duration).On(target);

        /// <summary>Fast turns the shortest way to the end rotation; LocalAxisAdd turns by the angles about the local axes.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // FastBeyond360 and WorldAxisAdd fall back to the shortest turn here. In DOTween,
            // FastBeyond360 turns through the full given angles, even beyond 360 degrees, and
            // WorldAxisAdd adds them about the world axes.
            if (mode != RotateMode.LocalAxisAdd) return DOTween.To(() => target.rotation, x => target.rotation = x, Quaternion.Euler(endValue), duration).On(target);
            Quaternion from = Quaternion.identity;
            return DOTween.To(() => { from = target.localRotation; return Vector3.zero; }, x => target.localRotation = from * Quaternion.Euler(x), endValue, duration).On(target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration).On(target);
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration).On(target);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration).On(target);
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration).On(target);

        /// <summary>Swings around the start value (read when the tween starts) and ends on it.</summary>
        static Tweener Punch(Transform target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 punch, float duration, int vibrato)
        {
            var t = DOTween.To(get, set, Vector3.zero, duration);
            t.shape = (start, f) => start + punch * ((float)Math.Sin(f * Math.PI * Math.Max(1, vibrato)) * (1f - f));
            return t.On(target);
        }

        /// <summary>Jitters around the start value, fading out, and ends on it.</summary>
        static Tweener Shake(Transform target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 strength, float duration)
        {
            var t = DOTween.To(get, set, Vector3.zero, duration);
            t.shape = (start, f) => f >= 1f ? start : start + Vector3.Scale(strength, new Vector3(Jitter(), Jitter(), Jitter())) * (1f - f);
            return t.On(target);
        }

        static float Jitter() { return (float)(shakeRandom.NextDouble() * 2.0 - 1.0); }

        /// <summary>
        /// elasticity is ignored: the sine always swings as far past the start as toward the punch,
        /// like DOTween with elasticity 1. With elasticity 0, DOTween swings only between the punch
        /// and the start.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Punch(target, () => target.localScale, x => target.localScale = x, punch, duration, vibrato);
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            Punch(target, () => target.localPosition, x => target.localPosition = x, punch, duration, vibrato);
        /// <summary>
        /// vibrato, randomness and fadeOut are ignored here. Each update picks a fresh random
        /// offset from a generator with a fixed seed, and the shake always fades out. In DOTween,
        /// vibrato and randomness shape the shake, and it keeps full strength when fadeOut is
        /// false.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            Shake(target, () => target.localPosition, x => target.localPosition = x, new Vector3(strength, strength, strength), duration);
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            Shake(target, () => target.localEulerAngles, x => target.localEulerAngles = x, new Vector3(strength, strength, strength), duration);
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            target.DOShakeAnchorPos(duration, new Vector2(strength, strength), vibrato, randomness, snapping, fadeOut);
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            Shake(target, () => target.anchoredPosition3D, x => target.anchoredPosition3D = x, strength, duration);
    }
}
