// Stand-in for DOTween's Sequence, written for this project; not the maker's code.
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>Plays its parts one after another; an interval is a part that does nothing.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _parts = new List<Tween>();

        internal Sequence() : base(null, 0.0f)
        {
        }

        public Sequence Append(Tween tween)
        {
            DOTween.Playing.Remove(tween);
            _parts.Add(tween);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            return Append(new Tweener(null, interval, null, null));
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return Append(new Tweener(null, 0.0f, null, null) { OnCompleteCallback = callback });
        }

        /// <summary>
        /// This stub never reads a sequence's own Loops, so SetLoops on a sequence has no effect,
        /// unlike DOTween, which repeats the whole sequence.
        /// </summary>
        internal override bool Advance(float deltaTime)
        {
            if (!Active)
            {
                return true;
            }
            Elapsed += deltaTime;
            float start = 0.0f;
            foreach (var part in _parts)
            {
                if (part.Active && (Elapsed < start || !part.Advance(Elapsed - start - part.Elapsed)))
                {
                    return false;
                }
                start += part.FullDuration;
            }
            Complete();
            return true;
        }
    }
}
