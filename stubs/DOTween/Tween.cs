// Stand-in for DOTween (Tween, Tweener, TweenCallback, LoopType, Ease), written for this project;
// not the maker's code.
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>Linear, and OutQuad (DOTween's default ease).</summary>
    public enum Ease
    {
        Linear,
        OutQuad
    }

    /// <summary>
    /// Something that plays over the player loop's time. A new tween plays on its own at once;
    /// one appended to a Sequence is played by the sequence instead.
    /// </summary>
    public abstract class Tween
    {
        internal object Target;
        internal float Duration;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal Ease Ease = Ease.OutQuad;
        internal TweenCallback OnCompleteCallback;
        internal float Elapsed;
        internal bool Active = true;

        protected Tween(object target, float duration)
        {
            Target = target;
            Duration = duration;
            DOTween.Playing.Add(this);
        }

        /// <summary>The length of every loop together (infinite for endless loops).</summary>
        internal float FullDuration => Loops < 0 ? float.PositiveInfinity : Duration * Loops;

        /// <summary>Moves the tween on by deltaTime; true once it has completed or been killed.</summary>
        internal abstract bool Advance(float deltaTime);

        public void Kill()
        {
            Active = false;
        }

        /// <summary>Calls OnComplete; an error in it is logged and play goes on, as DOTween does.</summary>
        internal void Complete()
        {
            Active = false;
            try
            {
                OnCompleteCallback?.Invoke();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    /// <summary>Tweens one value from where it is when it starts playing to an end value.</summary>
    public class Tweener : Tween
    {
        private readonly Action _startup;
        private readonly Action<float> _apply;
        private bool _started;

        /// <summary>startup reads the start value; apply sets the value at an eased position 0..1.</summary>
        internal Tweener(object target, float duration, Action startup, Action<float> apply) : base(target, duration)
        {
            _startup = startup;
            _apply = apply;
        }

        internal override bool Advance(float deltaTime)
        {
            if (Active && Target is UnityEngine.Object o && o == null)
            {
                Active = false;
            }
            if (!Active)
            {
                return true;
            }
            if (!_started)
            {
                _started = true;
                _startup?.Invoke();
            }
            Elapsed += deltaTime;
            bool done = Elapsed >= FullDuration - 1e-5f;
            int loop = done ? Loops - 1 : Duration > 0.0f ? (int)(Elapsed / Duration) : 0;
            float t = done || Duration <= 0.0f ? 1.0f : Elapsed / Duration - loop;
            if (LoopType == LoopType.Yoyo && loop % 2 == 1)
            {
                t = 1.0f - t;
            }
            _apply?.Invoke(Ease == Ease.Linear ? t : 1.0f - (1.0f - t) * (1.0f - t));
            if (done)
            {
                Complete();
            }
            return done;
        }
    }
}
