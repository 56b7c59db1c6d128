// Stand-in for Zenject's SceneContext and MonoInstaller, written for this project; not the maker's
// code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    /// <summary>A scene script whose InstallBindings adds bindings to the scene's container.</summary>
    public class MonoInstaller : MonoBehaviour
    {
        internal DiContainer InstallContainer;

        protected DiContainer Container => InstallContainer;

        public virtual void InstallBindings()
        {
        }
    }

    /// <summary>
    /// The scene's container. Awake runs the installers, injects every script of the scene
    /// (inactive ones included) and resolves the non-lazy, ticked, initialized and disposed
    /// singles; Start initializes, Update ticks, OnDestroy disposes.
    /// </summary>
    public class SceneContext : MonoBehaviour
    {
        [SerializeField] private List<MonoInstaller> _monoInstallers = new List<MonoInstaller>();
        private readonly DiContainer _container = new DiContainer();
        private List<ITickable> _tickables = new List<ITickable>();
        private List<IInitializable> _initializables = new List<IInitializable>();
        private List<IDisposable> _disposables = new List<IDisposable>();

        public List<MonoInstaller> Installers => _monoInstallers;

        public DiContainer Container => _container;

        private void Awake()
        {
            foreach (var installer in _monoInstallers)
            {
                installer.InstallContainer = _container;
                installer.InstallBindings();
            }
            foreach (var root in PlayerLoop.Roots.ToList())
            {
                foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    _container.Inject(behaviour);
                }
            }
            _tickables = _container.ResolveAll<ITickable>();
            _initializables = _container.ResolveAll<IInitializable>();
            _disposables = _container.ResolveAll<IDisposable>();
        }

        private void Start()
        {
            foreach (var initializable in _initializables)
            {
                initializable.Initialize();
            }
        }

        private void Update()
        {
            foreach (var tickable in _tickables)
            {
                tickable.Tick();
            }
        }

        private void OnDestroy()
        {
            foreach (var disposable in _disposables)
            {
                disposable.Dispose();
            }
        }
    }
}
