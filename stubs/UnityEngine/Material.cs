// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader, written for this project;
// not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named shader; Find gives the same object for the same name.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out var shader))
            {
                shader = new Shader { name = name };
                _shaders[name] = shader;
            }
            return shader;
        }
    }

    /// <summary>
    /// A shader and its named properties. The property table is replaced on every change, never
    /// changed in place, so a copy made by Instantiate may share it safely.
    /// </summary>
    public class Material : Object
    {
        private Dictionary<string, object> _properties = new Dictionary<string, object>();

        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Shader shader { get; set; }

        public void SetVector(string name, Vector4 value)
        {
            Set(name, value);
        }

        public Vector4 GetVector(string name)
        {
            return _properties.TryGetValue(name, out var value) && value is Vector4 vector ? vector : Vector4.zero;
        }

        public void SetTexture(string name, Texture value)
        {
            Set(name, value);
        }

        public Texture GetTexture(string name)
        {
            return _properties.TryGetValue(name, out var value) ? value as Texture : null;
        }

        private void Set(string name, object value)
        {
            _properties = new Dictionary<string, object>(_properties) { [name] = value };
        }
    }

    /// <summary>Per-renderer property values; Renderer.SetPropertyBlock copies them.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();

        public void SetVector(string name, Vector4 value)
        {
            _vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            return _vectors.TryGetValue(name, out var value) ? value : Vector4.zero;
        }

        internal void CopyFrom(MaterialPropertyBlock source)
        {
            _vectors.Clear();
            if (source != null)
            {
                foreach (var pair in source._vectors)
                {
                    _vectors[pair.Key] = pair.Value;
                }
            }
        }
    }
}
