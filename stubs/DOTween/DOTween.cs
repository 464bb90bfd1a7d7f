// Stand-in for DOTween (DG.Tweening): RectTransform anchor tweens run over frames (linear), with completion callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { OutExpo }

    public delegate void TweenCallback();

    public class Tween
    {
        internal Component target;
        internal float duration, elapsed;
        internal Action<float> apply;
        internal TweenCallback onComplete;
    }

    public class Tweener : Tween
    {
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration)
        {
            var from = target.anchorMin;
            return TweenRunner.Add(target, duration, t => target.anchorMin = Vector2.Lerp(from, endValue, t));
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
        {
            var from = target.anchorMax;
            return TweenRunner.Add(target, duration, t => target.anchorMax = Vector2.Lerp(from, endValue, t));
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Ignores the ease, so every tween in this stub runs linearly; DOTween applies the chosen
        /// ease, and OutQuad by default when none is set.
        /// </summary>
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween { return tween; }
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween { tween.onComplete = action; return tween; }
    }

    // Lives on the kept "[DOTween]" object and advances every tween each frame; a tween whose target is gone ends.
    class TweenRunner : MonoBehaviour
    {
        static readonly List<Tween> theTweens = new List<Tween>();
        static TweenRunner theRunner;

        static TweenRunner() { Engine.Resetting += () => { theTweens.Clear(); theRunner = null; }; }

        internal static Tweener Add(Component target, float duration, Action<float> apply)
        {
            if (theRunner == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                theRunner = go.AddComponent<TweenRunner>();
            }
            var tween = new Tweener { target = target, duration = duration, apply = apply };
            theTweens.Add(tween);
            return tween;
        }

        void Update()
        {
            foreach (var tween in theTweens.ToArray())
            {
                if (tween.target == null) { theTweens.Remove(tween); continue; }
                tween.elapsed += Time.deltaTime;
                float t = tween.duration > 0 ? Mathf.Clamp01(tween.elapsed / tween.duration) : 1;
                tween.apply(t);
                if (t < 1) continue;
                theTweens.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }
    }
}
