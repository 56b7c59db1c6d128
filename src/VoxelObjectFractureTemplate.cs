/*
 * Asset holding a fracture's mesh, material, grid size, voxel bytes and scale multiplier.
 * GenerateInstance builds a new game object that renders the stored mesh and material, has a
 * convex mesh collider on that mesh, and carries a fracture instance component, which it returns.
 */
using UnityEngine;

[System.Serializable]
public class VoxelObjectFractureTemplate : ScriptableObject
{
    public Mesh Mesh;
    public Material Material;
    public Vector3Int Size;
    public byte[] Grid;
    public float ScaleMultiplier;

    public VoxelObjectFractureInstance GenerateInstance()
    {
        var gameObject = new GameObject("Test");
        var meshFilter = gameObject.AddComponent<MeshFilter>();
        var meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshFilter.sharedMesh = Mesh;
        meshRenderer.sharedMaterial = Material;
        var meshCollider = gameObject.AddComponent<MeshCollider>();
        meshCollider.convex = true;
        meshCollider.sharedMesh = Mesh;
        return gameObject.AddComponent<VoxelObjectFractureInstance>();
    }
}
