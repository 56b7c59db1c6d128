// Stand-in for UnityEngine.Renderer, MeshRenderer and MeshFilter, written for this project; not
// Unity's code.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Draws nothing; keeps its material and property block, and knows its world bounds.</summary>
    public class Renderer : Behaviour
    {
        /// <summary>Replaced on every SetPropertyBlock, never changed in place (Instantiate shares it).</summary>
        private MaterialPropertyBlock _properties = new MaterialPropertyBlock();

        public Material sharedMaterial { get; set; }

        /// <summary>The world box around the MeshFilter's mesh bounds; a point when there is no mesh.</summary>
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return Box.Transform(transform.localToWorldMatrix, mesh.bounds.min, mesh.bounds.max).ToBounds();
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            var copy = new MaterialPropertyBlock();
            copy.CopyFrom(properties);
            _properties = copy;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(_properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
