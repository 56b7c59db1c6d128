/*
 * Stores the mesh, material, texture and grid sizes for one LOD of a voxel object.
 */
using System;
using UnityEngine;

[Serializable]
public class VoxelObjectLodData
{
    public int Index;
    
    public float Distance;

    public float ScreenRelativeTransitionHeight;
    
    public Vector3Int Size;
    
    public Vector3Int OriginalSize;

    public Vector3Int Offset;

    public Vector3Int BoundsSize;

    /// <summary>
    /// Counts every cell in the Size box, empty cells included: a size of 4 × 5 × 6 gives 120.
    /// </summary>
    public long VoxelCount => Size.x * Size.y * Size.z;

    public Mesh Mesh;
    
    public Material Material;
    
    public Texture Texture;
}
