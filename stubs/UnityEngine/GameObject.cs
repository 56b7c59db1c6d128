// Stand-in for UnityEngine.GameObject, written for this project; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A scene object: a Transform, a list of components, a tag and an active flag. A new
    /// GameObject is a root of the loaded scene unless the host marks it as a prefab.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;
        /// <summary>A prefab asset: outside the scene, never awake, only cloned.</summary>
        internal bool IsPrefab;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            AttachComponent(transform);
            PlayerLoop.Roots.Add(this);
        }

        public Transform transform { get; }

        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not one defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// No range check here; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || IsDestroyed)
                {
                    return false;
                }
                var parent = transform.parent;
                return parent == null ? !IsPrefab : parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// A plain string comparison; Unity also reports an error when the tag is not defined,
        /// which this stub never does.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            _activeSelf = value;
            PlayerLoop.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            AttachComponent(component);
            PlayerLoop.ComponentAdded(component);
            return component;
        }

        private void AttachComponent(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
        }

        internal void RemoveComponent(Component component)
        {
            Components.Remove(component);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.IsDestroyed);
        }

        public T[] GetComponents<T>()
        {
            return Components.Where(c => c is T && !c.IsDestroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !IsPrefab)
            {
                return;
            }
            result.AddRange(GetComponents<T>());
            foreach (var child in transform.Children)
            {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        /// <summary>
        /// Inactive objects are searched too, unlike Unity's default, which returns only components
        /// on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var component = t.gameObject.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default;
        }

        internal override void DestroyNow()
        {
            if (IsDestroyed)
            {
                return;
            }
            foreach (var child in transform.Children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (var component in Components.ToList())
            {
                component.DestroyNow();
            }
            transform.DetachFromParent();
            PlayerLoop.Roots.Remove(this);
            base.DestroyNow();
        }

        /// <summary>
        /// Clones this object and its children with every component. References that point into
        /// the cloned hierarchy are pointed at the clone's own parts.
        /// </summary>
        internal GameObject CloneHierarchy(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var loading = PlayerLoop.Loading;
            PlayerLoop.Loading = true;
            var clone = CloneShallow(map);
            clone.name = name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component original && !(original is Transform))
                {
                    bool script = original is MonoBehaviour;
                    CopyFields(original, pair.Value, original.GetType(), script ? typeof(MonoBehaviour) : typeof(Component), script, map);
                }
            }
            clone.transform.SetParent(parent, false);
            PlayerLoop.Loading = loading;
            if (!loading)
            {
                PlayerLoop.AwakeHierarchy(clone);
            }
            return clone;
        }

        private GameObject CloneShallow(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name);
            clone.tag = tag;
            clone.layer = layer;
            clone._activeSelf = _activeSelf;
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            foreach (var component in Components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType());
                clone.AttachComponent(copy);
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)copy).SetEnabledSilently(behaviour.enabled);
                }
                map[component] = copy;
            }
            foreach (var child in transform.Children)
            {
                var childClone = child.gameObject.CloneShallow(map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }
    }
}
