// Stand-in for UnityEngine.Object, written for this project; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object: destroyed objects compare equal to null, Destroy takes effect at
    /// the end of the frame, and Instantiate clones a GameObject with its children and components.
    /// </summary>
    public class Object
    {
        private static int _nextInstanceId = 1;
        private readonly int _instanceId = _nextInstanceId++;
        internal bool IsDestroyed;

        public virtual string name { get; set; }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsDestroyed;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsDestroyed;
            bool bNull = ReferenceEquals(b, null) || b.IsDestroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                PlayerLoop.QueueDestroy(obj);
            }
        }

        /// <summary>Destroys the object now, not at the end of the frame.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                obj.DestroyNow();
            }
        }

        /// <summary>Called at the end of the frame in which Destroy was called.</summary>
        internal virtual void DestroyNow()
        {
            IsDestroyed = true;
        }

        /// <summary>Every component of type T on the active objects of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return PlayerLoop.ActiveComponents().OfType<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CloneObject(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)CloneObject(original, null);
            var transform = clone is GameObject go ? go.transform : (clone as Component)?.transform;
            if (transform != null)
            {
                transform.position = position;
                transform.rotation = rotation;
            }
            return clone;
        }

        private static Object CloneObject(Object original, Transform parent)
        {
            if (original is GameObject go)
            {
                return go.CloneHierarchy(parent);
            }
            if (original is Component component)
            {
                var cloneObject = component.gameObject.CloneHierarchy(parent);
                int index = component.gameObject.Components.IndexOf(component);
                return cloneObject.Components[index];
            }
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, clone, original.GetType(), typeof(Object), false, null);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>
        /// Copies the fields declared between type and stopType (exclusive) from source to target.
        /// With serializedOnly, only public and [SerializeField] fields are copied, as Unity does for
        /// scripts. Lists and arrays are copied; engine objects found in map are replaced by their
        /// clones.
        /// </summary>
        internal static void CopyFields(object source, object target, Type type, Type stopType, bool serializedOnly, Dictionary<Object, Object> map)
        {
            for (var t = type; t != null && t != stopType; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || serializedOnly && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    if (field.IsInitOnly && serializedOnly)
                    {
                        continue;
                    }
                    field.SetValue(target, Remap(field.GetValue(source), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map != null && map.TryGetValue(o, out var clone) ? clone : o;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }
    }

    /// <summary>An engine object that lives as data, outside any scene.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }
}
