// Stand-in for UnityEngine.Rigidbody, written for this project; not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A body that Physics.Simulate moves: unless kinematic it falls under gravity and stops, resting,
    /// where it first touches another non-trigger collider.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        private bool _isKinematic;
        /// <summary>A kinematic body is not moved by Physics.Simulate and keeps no velocity.</summary>
        public bool isKinematic
        {
            get => _isKinematic;
            set
            {
                _isKinematic = value;
                if (value)
                {
                    velocity = Vector3.zero;
                }
            }
        }
        [field: NonSerialized] public Vector3 velocity { get; set; }
        /// <summary>Stopped on a collider; it stays until that support is gone or it is given a velocity.</summary>
        [NonSerialized] internal bool Resting;
    }
}
