/*
 * Returns a new VoxelObject with Id 0 and an empty LOD list, so its IsValid is false.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class VoxelObjectGenerator
{
    public static VoxelObject GenerateObject(byte[] grid, Vector3Int size, Color32[] palette, float scaleMultiplier, bool optimizeTextures, Shader shader)
    {
        
        return new VoxelObject();
    }
}
