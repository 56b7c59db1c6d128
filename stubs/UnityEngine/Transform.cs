// Stand-in for UnityEngine.Transform, written for this project; not Unity's code.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation and scale of a GameObject, relative to its parent.</summary>
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public IEnumerator GetEnumerator()
        {
            // The stub enumerates the live Children list, so calling SetParent on a child inside a
            // foreach over this transform throws InvalidOperationException. Unity's enumerator
            // walks children by index and does not throw there.
            return Children.GetEnumerator();
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (parent == _parent && !(parent is null))
            {
                return;
            }
            var position = this.position;
            var rotation = this.rotation;
            var scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            DetachFromParent();
            _parent = parent;
            if (parent is null)
            {
                if (!PlayerLoop.Roots.Contains(gameObject))
                {
                    PlayerLoop.Roots.Add(gameObject);
                }
            }
            else
            {
                PlayerLoop.Roots.Remove(gameObject);
                parent.Children.Add(this);
            }
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                var parentScale = parent is null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
            PlayerLoop.ActivationChanged(gameObject, was);
        }

        internal void DetachFromParent()
        {
            if (!(_parent is null))
            {
                _parent.Children.Remove(this);
                _parent = null;
            }
        }

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.worldToLocalMatrix.MultiplyPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale
        {
            get
            {
                var parentScale = _parent is null ? Vector3.one : _parent.lossyScale;
                return Vector3.Scale(parentScale, localScale);
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent is null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void LookAt(Vector3 worldPosition)
        {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 0.0f)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }
    }
}
