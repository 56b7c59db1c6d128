// Stand-in for DOTween's setting and shortcut extension methods, written for this project; not
// the maker's code.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.OnCompleteCallback = action;
            return tween;
        }

        /// <summary>loops -1 plays forever.</summary>
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween.Loops = loops;
            tween.LoopType = loopType;
            return tween;
        }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.Ease = ease;
            return tween;
        }

        /// <summary>Tweens play from the start, so Play only hands the tween back.</summary>
        public static T Play<T>(this T tween) where T : Tween
        {
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = 0.0f;
            return new Tweener(target, duration, () => start = target.alpha, t => target.alpha = start + (endValue - start) * t);
        }

        /// <summary>snapping is taken and ignored: the project never snaps.</summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0.0f;
            return new Tweener(target, duration, () => start = target.localPosition.y, t =>
            {
                var position = target.localPosition;
                position.y = start + (endValue - start) * t;
                target.localPosition = position;
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return new Tweener(target, duration, () => start = target.localScale, t => target.localScale = Vector3.LerpUnclamped(start, endValue, t));
        }

        /// <summary>Kills the tweens of this target that play on their own; returns how many.</summary>
        public static int DOKill(this Component target)
        {
            return DOTween.Kill(target);
        }
    }
}
