/*
 * Reads a palette chunk into 256 colors, keeping slot 0 transparent black and storing the file's
 * first 255 colors at indices 1 to 255.
 */
using System.IO;
using UnityEngine;

public class RGBAChunk : Chunk
{
    public Color32[] Palette;

    protected override void DeserializeContent(BinaryReader br)
    {
        Palette = new Color32[256];
        Palette[0] = new Color32(0, 0, 0, 0);
        for (int i = 0; i <= 254 ; i++)
        {
            // Color read i lands at slot i + 1.
            Palette[i + 1] = ReadRGBA(br);
        }
        //Skips the last color
        ReadRGBA(br);
    }

    private Color32 ReadRGBA(BinaryReader br)
    {
        return new Color32(br.ReadByte(), br.ReadByte(), br.ReadByte(), br.ReadByte());
    }
}
