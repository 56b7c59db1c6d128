/*
 * Packs per-face grids of palette indices into one point-filtered atlas and returns a UV rect for
 * every input face. Faces are gathered into a list of texture entries, deduplicated only when
 * optimizeUvs is set, while a map records which entry each input face uses. Each entry gets a
 * one-texel border, becomes a temporary texture and is packed. Each face's rect is then inset by
 * one texel, and a failed pack returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoxelTexturer
{
    /// <summary>
    /// FaceUvs is indexed like the input face list.
    /// </summary>
    public class VoxelTexturingResult
    {
        public Texture2D Texture;
        public Rect[] FaceUvs;
    }

    private Color32[] _palette;

    public VoxelTexturingResult GenerateTexture(List<FaceTextureData> faceTextureDatas, Color32[] palette, bool optimizeUvs, int padding, int maxTextureSize)
    {
        _palette = palette;

        List<FaceTextureData> faceTextures = new List<FaceTextureData>();
        Dictionary<int, int> facesToTextures = new Dictionary<int, int>();
        for (int i = 0; i < faceTextureDatas.Count; i++)
        {
            facesToTextures.Add(i, i);
        }

        for (int faceIndex = 0; faceIndex < faceTextureDatas.Count; faceIndex++)
        {
            FaceTextureData face = faceTextureDatas[faceIndex];
            if (optimizeUvs)
            {
                // Linear search over the entries kept so far, so cost grows with the square of the
                // face count; a match reuses that entry's index.
                int index = faceTextures.FindIndex(x => x.IsEqual(face));
                if (index >= 0)
                {
                    facesToTextures[faceIndex] = index;
                }
                else
                {
                    faceTextures.Add(face);
                    facesToTextures[faceIndex] = faceTextures.Count - 1;
                }
            }
            else
            {
                faceTextures.Add(face);
                facesToTextures[faceIndex] = faceTextures.Count - 1;
            }
        }

        // Wrap texture data in a padding of 1 voxel to force real color sampling at shader level
        for (int index = 0; index < faceTextures.Count; index++)
        {
            FaceTextureData data = faceTextures[index];

            // Example: a 3x2 face becomes 5x4, and source texel (x, y) lands at (x + 1) + (y + 1)
            // * 5.
            Vector2Int paddedSize = new Vector2Int(data.Size.x + 2, data.Size.y + 2);
            var paddedValues = new byte[paddedSize.x * paddedSize.y];

            // Center
            for (int x = 0; x < data.Size.x; x++)
            {
                for (int y = 0; y < data.Size.y; y++)
                {
                    paddedValues[x + 1 + (y + 1) * paddedSize.x] = data.Values[x + y * data.Size.x];
                }
            }

            // Corners
            paddedValues[0] = data.Values[0];
            // Along with the first corner set above, each padded corner copies the nearest source
            // corner texel.
            paddedValues[paddedSize.x - 1] = data.Values[data.Size.x - 1];
            paddedValues[paddedSize.x - 1 + (paddedSize.y - 1) * paddedSize.x] = data.Values[data.Size.x - 1 + (data.Size.y - 1) * data.Size.x];
            paddedValues[(paddedSize.y - 1) * paddedSize.x] = data.Values[(data.Size.y - 1) * data.Size.x];

            // Horrizontal borders
            for (int x = 0; x < data.Size.x; x++)
            {
                paddedValues[x + 1] = data.Values[x];
            }
            for (int x = 0; x < data.Size.x; x++)
            {
                paddedValues[x + 1 + (paddedSize.y - 1) * paddedSize.x] = data.Values[x + (data.Size.y - 1) * data.Size.x];
            }

            // Vertical borders
            for (int y = 0; y < data.Size.y; y++)
            {
                // With the top and bottom rows above, these left and right columns make the border
                // repeat the face's own edge texels, so sampling at a face edge reads its own
                // colors.
                paddedValues[(y + 1) * paddedSize.x] = data.Values[y * data.Size.x];
            }
            for (int y = 0; y < data.Size.y; y++)
            {
                paddedValues[paddedSize.x - 1 + (y + 1) * paddedSize.x] = data.Values[data.Size.x - 1 + y * data.Size.x];
            }

            data.Size = paddedSize;
            data.Values = paddedValues;
        }

        var textures = faceTextures.ConvertAll((x) => TextureUtilities.CreateTempTexture(x.Size.x, x.Size.y, x.Values, _palette));
        Texture2D mosaic = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        // Point filtering keeps texels from blending with neighbouring faces in the atlas.
        mosaic.wrapMode = TextureWrapMode.Repeat;
        mosaic.filterMode = FilterMode.Point;
        // PackTextures resizes the atlas and returns one rect per texture in 0-1 UV units, in list
        // order.
        var uvs = mosaic.PackTextures(textures.ToArray(), padding, maxTextureSize);
        // The atlas holds copies of the pixels, so the per-face textures are freed at once.
        textures.ForEach(x => Object.DestroyImmediate(x));
        if (uvs == null)
        {
            Object.DestroyImmediate(mosaic);
            return null;
        }
        // Uploads the packed pixels without updating mipmaps; the atlas was created with none.
        mosaic.Apply(false);

        Rect[] faceUvs = new Rect[faceTextureDatas.Count];

        // One texel in UV units; for a 256-wide atlas this is 1/256, so a 5-texel padded rect
        // shrinks back to its 3 source texels.
        float uvOffsetX = 1f / mosaic.width;
        float uvOffsetY = 1f / mosaic.height;
        for (int i = 0; i < faceTextureDatas.Count; i++)
        {
            // facesToTextures turns an input face index into its packed entry, which may be
            // shared.
            Rect uv = uvs[facesToTextures[i]];
            uv.min += new Vector2(uvOffsetX, uvOffsetY);
            uv.max -= new Vector2(uvOffsetX, uvOffsetY);
            faceUvs[i] = uv;
        }

        return new VoxelTexturingResult()
        {
            Texture = mosaic,
            FaceUvs = faceUvs
        };
    }
}
