using UnityEngine;

/// <summary>
/// One object's voxels as palette indices, x fastest, then y, then z; 0 is empty.
/// </summary>
public class GridData
{
    public byte[] Values;

    public Vector3Int Size;
}
