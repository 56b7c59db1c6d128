using UnityEngine;

/// <summary>
/// One merged quad of voxel sides. Position is the minimum cell it covers; Size is its two extents
/// in the order that VoxelMesher gives for each side.
/// </summary>
public class Face
{
    public Vector3Int Position;
    public Vector2Int Size;
    public Side Side;
    public byte AmbientOcclusion;
}
