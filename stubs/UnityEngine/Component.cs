// Stand-in for UnityEngine.Component and Behaviour, written for this project; not Unity's code.
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject?.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        /// <summary>Per-frame work of an engine component (not a script), while it is active.</summary>
        internal virtual void EngineUpdate(float deltaTime)
        {
        }

        internal override void DestroyNow()
        {
            if (IsDestroyed)
            {
                return;
            }
            PlayerLoop.ComponentDestroyed(this);
            gameObject.RemoveComponent(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                PlayerLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>
        /// Not in Unity: changes the flag without the call to PlayerLoop.EnabledChanged that the
        /// enabled setter makes.
        /// </summary>
        internal void SetEnabledSilently(bool value)
        {
            _enabled = value;
        }
    }
}
