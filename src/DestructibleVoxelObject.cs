/*
 * Holds a voxel asset's mesh, material, grid and related data as a ScriptableObject.
 * GenerateInstance spawns a scene object from it, sharing the same Mesh between the MeshFilter and
 * a non-convex MeshCollider. The Rigidbody is kinematic, which Unity requires for non-convex mesh
 * colliders, and the added DestructibleVoxelObjectInstance is pointed back at this asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestructibleVoxelObject : ScriptableObject
{
    public Mesh Mesh;
    public Material Material;
    public Vector3Int Size;
    public Vector3Int Offset;
    public Vector3Int OriginalGridSize;
    public byte[] Grid;
    public float ScaleMultiplier;
    public Texture3D Texture;
    public DestructibleVoxelObjectFractures Fractures;
    public DestructibleVoxelObjectInstance GenerateInstance()
    {
        GameObject obj = new GameObject("DestructibleVoxelObject");
        var filter = obj.AddComponent<MeshFilter>();
        var mr = obj.AddComponent<MeshRenderer>();
        filter.sharedMesh = Mesh;
        mr.sharedMaterial = Material;
        var mc = obj.AddComponent<MeshCollider>();
        mc.convex = false;
        mc.sharedMesh = Mesh;
        var rb = obj.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        var instance = obj.AddComponent<DestructibleVoxelObjectInstance>();
        instance.DestructibleVoxelObject = this;
        return instance;
    }

}

[System.Serializable]
public class DestructibleVoxelObjectFractures
{
    public List<VoxelObjectFracture> Fractures;
}
