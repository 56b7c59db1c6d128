// Stand-in for Zenject's DiContainer and its bind calls, written for this project; not the maker's
// code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Holds the bindings that installers make and resolves them: single instances are created
    /// lazily (parameterless constructor) and get their own [Inject] members filled.
    /// </summary>
    public class DiContainer
    {
        private readonly Dictionary<Type, List<Binding>> _contracts = new Dictionary<Type, List<Binding>>();
        internal readonly HashSet<Type> DeclaredSignals = new HashSet<Type>();

        public ConcreteBinderGeneric<T> Bind<T>()
        {
            return AddBinding<T>(typeof(T));
        }

        public ConcreteBinderGeneric<T> BindInterfacesAndSelfTo<T>()
        {
            return AddBinding<T>(typeof(T).GetInterfaces().Append(typeof(T)).ToArray());
        }

        public void DeclareSignal<T>()
        {
            DeclaredSignals.Add(typeof(T));
        }

        private ConcreteBinderGeneric<T> AddBinding<T>(params Type[] contracts)
        {
            var binding = new Binding { Type = typeof(T) };
            foreach (var contract in contracts)
            {
                if (!_contracts.TryGetValue(contract, out var list))
                {
                    _contracts[contract] = list = new List<Binding>();
                }
                list.Add(binding);
            }
            return new ConcreteBinderGeneric<T>(binding);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        private object Resolve(Type contract)
        {
            if (!_contracts.TryGetValue(contract, out var list))
            {
                // Zenject throws its own ZenjectException for a missing binding and for the count
                // check below. This stub throws InvalidOperationException instead.
                throw new InvalidOperationException("No binding for " + contract.Name + "; bind it in an installer first.");
            }
            if (list.Count > 1)
            {
                throw new InvalidOperationException(list.Count + " bindings for " + contract.Name + ", where one is needed.");
            }
            return Get(list[0]);
        }

        /// <summary>Every instance bound to the contract, in binding order.</summary>
        internal List<T> ResolveAll<T>()
        {
            return _contracts.TryGetValue(typeof(T), out var list) ? list.Select(Get).Cast<T>().ToList() : new List<T>();
        }

        private object Get(Binding binding)
        {
            if (binding.Instance != null)
            {
                return binding.Instance;
            }
            if (binding.FromHierarchy)
            {
                var found = PlayerLoop.Roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).FirstOrDefault(binding.Type.IsInstanceOfType);
                if (found == null)
                {
                    throw new InvalidOperationException("The scene holds no " + binding.Type.Name + " to bind.");
                }
                binding.Instance = binding.Single ? found : null;
                return found;
            }
            // Only a parameterless constructor is used, so constructor parameters are never
            // injected, and a type without one makes Activator throw. Zenject fills constructor
            // arguments from the container.
            var created = Activator.CreateInstance(binding.Type);
            binding.Instance = binding.Single ? created : null;
            Inject(created);
            return created;
        }

        /// <summary>Fills the [Inject] fields and properties of the object, its base types' included.</summary>
        public void Inject(object injectable)
        {
            // Only [Inject] fields and properties are filled here, while Zenject also calls
            // methods marked [Inject].
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = injectable.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(flags).Where(f => f.IsDefined(typeof(InjectAttribute))))
                {
                    field.SetValue(injectable, Resolve(field.FieldType));
                }
                foreach (var property in type.GetProperties(flags).Where(p => p.IsDefined(typeof(InjectAttribute))))
                {
                    property.SetValue(injectable, Resolve(property.PropertyType));
                }
            }
        }
    }

    internal sealed class Binding
    {
        public Type Type;
        public object Instance;
        public bool Single;
        public bool FromHierarchy;
    }

    /// <summary>The fluent part of a bind call: where the instance comes from and how many there are.</summary>
    public sealed class ConcreteBinderGeneric<T>
    {
        private readonly Binding _binding;

        internal ConcreteBinderGeneric(Binding binding)
        {
            _binding = binding;
        }

        public ConcreteBinderGeneric<T> FromInstance(T instance)
        {
            _binding.Instance = instance;
            return this;
        }

        public ConcreteBinderGeneric<T> FromComponentInHierarchy()
        {
            _binding.FromHierarchy = true;
            return this;
        }

        public ConcreteBinderGeneric<T> AsSingle()
        {
            _binding.Single = true;
            return this;
        }
    }
}
