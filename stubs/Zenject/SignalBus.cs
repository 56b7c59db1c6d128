// Stand-in for Zenject's SignalBus and SignalBusInstaller, written for this project; not the
// maker's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    /// <summary>
    /// Passes declared signals to their subscribers in subscription order. Firing or subscribing
    /// to an undeclared signal throws, and so does unsubscribing a callback that is not there.
    /// </summary>
    public class SignalBus
    {
        private readonly HashSet<Type> _declared;
        private readonly List<(Type Signal, Delegate Callback, Action<object> Call)> _subscriptions = new List<(Type, Delegate, Action<object>)>();

        internal SignalBus(HashSet<Type> declared)
        {
            _declared = declared;
        }

        public void Fire<T>(T signal)
        {
            CheckDeclared(typeof(T), "fire");
            foreach (var subscription in _subscriptions.Where(s => s.Signal == typeof(T)).ToList())
            {
                subscription.Call(signal);
            }
        }

        public void Subscribe<T>(Action callback)
        {
            Add(typeof(T), callback, signal => callback());
        }

        public void Subscribe<T>(Action<T> callback)
        {
            Add(typeof(T), callback, signal => callback((T)signal));
        }

        public void Unsubscribe<T>(Action callback)
        {
            Remove(typeof(T), callback, true);
        }

        public void TryUnsubscribe<T>(Action callback)
        {
            Remove(typeof(T), callback, false);
        }

        public void TryUnsubscribe<T>(Action<T> callback)
        {
            Remove(typeof(T), callback, false);
        }

        private void Add(Type signal, Delegate callback, Action<object> call)
        {
            CheckDeclared(signal, "subscribe to");
            // A callback that is already subscribed is added again, so it then runs twice per
            // Fire. Zenject's SignalBus rejects such a duplicate subscription.
            _subscriptions.Add((signal, callback, call));
        }

        private void Remove(Type signal, Delegate callback, bool throwIfMissing)
        {
            int index = _subscriptions.FindIndex(s => s.Signal == signal && s.Callback.Equals(callback));
            if (index >= 0)
            {
                _subscriptions.RemoveAt(index);
            }
            else if (throwIfMissing)
            {
                throw new InvalidOperationException("This callback is not subscribed to " + signal.Name + ", so it cannot be unsubscribed.");
            }
        }

        private void CheckDeclared(Type signal, string action)
        {
            if (!_declared.Contains(signal))
            {
                // Zenject reports an undeclared signal with its own ZenjectException, where this
                // stub throws InvalidOperationException.
                throw new InvalidOperationException("Cannot " + action + " " + signal.Name + ": no installer declared it as a signal.");
            }
        }
    }

    public static class SignalBusInstaller
    {
        /// <summary>Binds one SignalBus that knows the signals the container declares.</summary>
        public static void Install(DiContainer container)
        {
            container.Bind<SignalBus>().FromInstance(new SignalBus(container.DeclaredSignals)).AsSingle();
        }
    }
}
