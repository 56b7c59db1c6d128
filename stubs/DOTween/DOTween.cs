// Stand-in for DOTween's DOTween and DOVirtual classes, written for this project; not the maker's
// code.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Plays every tween that plays on its own, once a frame after the engine's updates.</summary>
    public static class DOTween
    {
        internal static readonly List<Tween> Playing = new List<Tween>();

        static DOTween()
        {
            PlayerLoop.LateUpdate += Update;
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        private static void Update(float deltaTime)
        {
            foreach (var tween in Playing.ToArray())
            {
                if (Playing.Contains(tween) && tween.Advance(deltaTime))
                {
                    Playing.Remove(tween);
                }
            }
        }

        /// <summary>Kills the tweens that play on their own with this target; returns how many.</summary>
        internal static int Kill(object target)
        {
            int count = 0;
            foreach (var tween in Playing)
            {
                if (tween.Active && ReferenceEquals(tween.Target, target))
                {
                    tween.Kill();
                    count++;
                }
            }
            return count;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            return new Tweener(null, delay, null, null) { OnCompleteCallback = callback };
        }
    }
}
