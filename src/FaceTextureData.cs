using System.Linq;
using UnityEngine;

/// <summary>
/// The palette indices of the voxels one face covers, x fastest.
/// </summary>
public class FaceTextureData
{
    public Vector2Int Size;

    public byte[] Values;

    public bool IsEqual(FaceTextureData other)
    {
        return Size == other.Size && Values.SequenceEqual(other.Values);
    }
}
