// Stand-in for UnityEngine textures (Texture, Texture2D, Texture3D and their enums), written for
// this project; not Unity's code.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    /// <summary>A 2D texture whose pixels are kept, row by row from the bottom.</summary>
    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _pixels = new Color32[width * height];
            name = "";
        }

        public TextureFormat format { get; }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])_pixels.Clone();
        }

        /// <summary>Nothing to upload: the pixels are already where they are read from.</summary>
        public void Apply(bool updateMipmaps = true)
        {
        }

        /// <summary>
        /// Shelf-packs the textures (tallest first), padding pixels apart, into the smallest
        /// power-of-two atlas within maximumAtlasSize on each side; this texture becomes that atlas
        /// and each texture's rect in it is returned in UV space. Null when they do not fit.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            var order = Enumerable.Range(0, textures.Length).OrderByDescending(i => textures[i].height).ThenByDescending(i => textures[i].width).ToArray();
            Vector2Int[] best = null;
            int bestWidth = 0;
            int bestHeight = 0;
            for (int atlasWidth = 1; atlasWidth <= maximumAtlasSize; atlasWidth *= 2)
            {
                var places = Shelve(textures, order, padding, atlasWidth, out int used);
                int atlasHeight = 1;
                while (atlasHeight < used)
                {
                    atlasHeight *= 2;
                }
                long area = (long)atlasWidth * atlasHeight;
                if (places != null && atlasHeight <= maximumAtlasSize && (best == null || area < (long)bestWidth * bestHeight || area == (long)bestWidth * bestHeight && Math.Max(atlasWidth, atlasHeight) < Math.Max(bestWidth, bestHeight)))
                {
                    best = places;
                    bestWidth = atlasWidth;
                    bestHeight = atlasHeight;
                }
            }
            if (best == null)
            {
                return null;
            }
            width = bestWidth;
            height = bestHeight;
            _pixels = new Color32[width * height];
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                var texture = textures[i];
                for (int row = 0; row < texture.height; row++)
                {
                    Array.Copy(texture._pixels, row * texture.width, _pixels, (best[i].y + row) * width + best[i].x, texture.width);
                }
                rects[i] = new Rect((float)best[i].x / width, (float)best[i].y / height, (float)texture.width / width, (float)texture.height / height);
            }
            return rects;
        }

        /// <summary>Places the textures left to right in rows of the given width; null if one is wider.</summary>
        private static Vector2Int[] Shelve(Texture2D[] textures, int[] order, int padding, int atlasWidth, out int used)
        {
            var places = new Vector2Int[textures.Length];
            int x = 0;
            int y = 0;
            int shelf = 0;
            used = 0;
            foreach (int i in order)
            {
                var texture = textures[i];
                if (texture.width > atlasWidth)
                {
                    return null;
                }
                if (x > 0 && x + texture.width > atlasWidth)
                {
                    y += shelf + padding;
                    x = 0;
                    shelf = 0;
                }
                places[i] = new Vector2Int(x, y);
                x += texture.width + padding;
                shelf = Math.Max(shelf, texture.height);
            }
            used = y + shelf;
            return places;
        }
    }

    /// <summary>A 3D texture whose pixels are kept (x fastest, then y, then z).</summary>
    public class Texture3D : Texture
    {
        private readonly Color32[] _pixels;

        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            format = textureFormat;
            _pixels = new Color32[width * height * depth];
            name = "";
        }

        public int depth { get; }

        public TextureFormat format { get; }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void Apply(bool updateMipmaps = true)
        {
        }
    }
}
