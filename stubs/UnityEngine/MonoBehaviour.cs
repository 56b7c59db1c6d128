// Stand-in for UnityEngine.MonoBehaviour and coroutines, written for this project; not Unity's code.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A script. The player loop calls its Awake, OnEnable, Start, Update, OnGUI, OnDisable and
    /// OnDestroy methods by name, and steps its coroutines after Update.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool Started;
        internal bool EnableCalled;
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.Done = true;
                Coroutines.Remove(coroutine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in Coroutines)
            {
                coroutine.Done = true;
            }
            Coroutines.Clear();
        }

        /// <summary>Resumes every coroutine whose wait is over; called once a frame after Update.</summary>
        internal void StepCoroutines()
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (!coroutine.Done && coroutine.Started)
                {
                    try
                    {
                        coroutine.Step();
                    }
                    catch (System.Exception e)
                    {
                        // As in Unity, a failing coroutine is logged and ends; the frame goes on.
                        coroutine.Done = true;
                        Debug.LogException(e);
                    }
                }
                coroutine.Started = true;
            }
            Coroutines.RemoveAll(c => c.Done);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>
    /// A running routine: `yield return null` waits a frame, WaitForSeconds waits that long, and a
    /// nested routine or Coroutine is waited for until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
        private float _resumeTime;
        private Coroutine _waitFor;
        internal bool Done;
        internal bool Started;

        internal Coroutine(IEnumerator routine)
        {
            _routines.Push(routine);
        }

        internal void Step()
        {
            if (Time.time < _resumeTime || (_waitFor != null && !_waitFor.Done))
            {
                return;
            }
            _waitFor = null;
            while (_routines.Count > 0)
            {
                var routine = _routines.Peek();
                if (!routine.MoveNext())
                {
                    _routines.Pop();
                    continue;
                }
                switch (routine.Current)
                {
                    case WaitForSeconds wait:
                        _resumeTime = Time.time + wait.Seconds;
                        return;
                    case IEnumerator nested:
                        _routines.Push(nested);
                        continue;
                    case Coroutine other:
                        _waitFor = other;
                        return;
                    default:
                        return;
                }
            }
            Done = true;
        }
    }
}
