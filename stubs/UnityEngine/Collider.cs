// Stand-in for UnityEngine physics (Collider, BoxCollider, MeshCollider), written for this project;
// not Unity's code.
namespace UnityEngine
{
    /// <summary>
    /// A collider. Physics sees it as an axis-aligned box in world space while it is enabled and
    /// its GameObject is active in the hierarchy.
    /// </summary>
    public abstract class Collider : Behaviour
    {
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The box in local space; false when there is none (a MeshCollider without a mesh).</summary>
        internal abstract bool TryGetLocalBox(out Vector3 min, out Vector3 max);

        internal bool TryGetWorldBox(out Box box)
        {
            box = default;
            if (!TryGetLocalBox(out var min, out var max))
            {
                return false;
            }
            box = Box.Transform(transform.localToWorldMatrix, min, max);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool TryGetLocalBox(out Vector3 min, out Vector3 max)
        {
            min = center - size * 0.5f;
            max = center + size * 0.5f;
            return true;
        }
    }

    /// <summary>Physics uses the box of the mesh's bounds, convex or not.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override bool TryGetLocalBox(out Vector3 min, out Vector3 max)
        {
            var mesh = sharedMesh;
            bool has = mesh != null;
            min = has ? mesh.bounds.min : Vector3.zero;
            max = has ? mesh.bounds.max : Vector3.zero;
            return has;
        }
    }
}
