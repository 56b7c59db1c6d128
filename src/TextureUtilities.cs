/*
 * Builds a point-filtered, repeating RGBA32 texture by looking up each byte in a palette.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class TextureUtilities
{
    public static Texture2D CreateTempTexture(int width, int height, byte[] values, Color32[] palette)
    {
        Color32[] colors = new Color32[values.Length];

        for (int i = 0; i < values.Length; i++)
        {
            // Each byte is a palette index, so a 256-entry palette covers every value.
            colors[i] = palette[values[i]];
        }

        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        
        texture.wrapMode = TextureWrapMode.Repeat;
        texture.filterMode = FilterMode.Point;

        // The colors array must hold width × height entries, ordered row by row from the
        // bottom-left.
        texture.SetPixels32(colors);
        
        return texture;
    }
}
