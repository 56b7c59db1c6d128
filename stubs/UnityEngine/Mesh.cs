// Stand-in for UnityEngine.Mesh (and UnityEngine.Rendering.IndexFormat), written for this project;
// not Unity's code.
using System;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32,
    }
}

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles,
    }

    /// <summary>
    /// Mesh data, no drawing. As in Unity, arrays are copied in and out, setting the vertices
    /// recomputes the bounds, and data that does not fit the vertices is refused with an error.
    /// </summary>
    public sealed class Mesh : Object
    {
        private const int MaxUInt16Vertices = 65535;

        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Color32[] _colors = new Color32[0];
        private Vector3[] _uv = new Vector3[0];
        private int[] _triangles = new int[0];

        public Mesh()
        {
            name = "";
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Bounds bounds { get; set; }

        public int vertexCount => _vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                if (indexFormat == IndexFormat.UInt16 && value.Length > MaxUInt16Vertices)
                {
                    Debug.LogError("Mesh " + name + " keeps its vertices: " + value.Length + " are more than 16-bit indices reach; set indexFormat to UInt32.");
                    return;
                }
                _vertices = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            set => _normals = Fits(value.Length, "normals") ? (Vector3[])value.Clone() : _normals;
        }

        public Color32[] colors32
        {
            get => (Color32[])_colors.Clone();
            set => _colors = value == null ? new Color32[0] : Fits(value.Length, "colors32") ? (Color32[])value.Clone() : _colors;
        }

        /// <summary>UV channel 0, the only one the project fills, as 2D coordinates.</summary>
        public Vector2[] uv
        {
            get => Array.ConvertAll(_uv, v => (Vector2)v);
            set => _uv = Fits(value.Length, "uv") ? Array.ConvertAll(value, v => (Vector3)v) : _uv;
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                if (value.Length % 3 != 0 || Array.Exists(value, i => i < 0 || i >= _vertices.Length))
                {
                    Debug.LogError("Mesh " + name + " keeps its triangles: the new indices do not come in threes or point past the vertices.");
                    return;
                }
                _triangles = (int[])value.Clone();
            }
        }

        public void SetVertices(NativeArray<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        public void SetNormals(NativeArray<Vector3> inNormals)
        {
            normals = inNormals.ToArray();
        }

        /// <summary>Sets UV channel 0 (the project passes no other channel).</summary>
        public void SetUVs(int channel, NativeArray<Vector3> uvs)
        {
            _uv = Fits(uvs.Length, "uv") ? uvs.ToArray() : _uv;
        }

        /// <summary>Sets the triangles of submesh 0, the only one (the project passes no other).</summary>
        public void SetIndices(NativeArray<int> indices, MeshTopology topology, int submesh)
        {
            triangles = indices.ToArray();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>A per-vertex array must be empty or have one item per vertex; otherwise an error.</summary>
        private bool Fits(int length, string what)
        {
            if (length == 0 || length == _vertices.Length)
            {
                return true;
            }
            Debug.LogError("Mesh " + name + " keeps its " + what + ": " + length + " given for " + _vertices.Length + " vertices.");
            return false;
        }
    }
}
