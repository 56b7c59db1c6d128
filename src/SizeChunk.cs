/*
 * Reads a model's three 32-bit dimensions, storing the second as z and the third as y.
 */
using System.IO;
using UnityEngine;

public class SizeChunk : Chunk
{
    public Vector3Int Size;

    protected override void DeserializeContent(BinaryReader br)
    {
        Size = new Vector3Int();
        Size.x = br.ReadInt32();
        Size.z = br.ReadInt32();
        Size.y = br.ReadInt32();
    }
}
