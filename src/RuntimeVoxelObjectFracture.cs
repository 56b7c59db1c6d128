/*
 * Runtime counterparts of fracture data: rubble colour counts, a fracture placed in an object with
 * a box collider, and the serialized fracture record.
 */
using System.Collections.Generic;
using UnityEngine;
using Exterminator;

[System.Serializable]
public class RubbleData
{
    public int Count;
    public Color32 Color;
}

public class RuntimeVoxelObjectFracture
{
    public VoxelObjectFracture Data;

    public Vector3Int Offset;
    public BoxCollider Collider;
    public float ScaleMultiplier;

    public List<RuntimeVoxelObjectFracture> Neighbours = new List<RuntimeVoxelObjectFracture>();

    /// <summary>
    /// Integer division rounds down, so Offset (2,0,0) with Size (5,3,4) gives (4,1,2).
    /// </summary>
    public Vector3Int Center
    {
        get
        {
            return Offset + (Data.Size / 2);
        }
    }

    /// <summary>
    /// The box covers the fracture's bounding box in local units. Offset (2,0,0), Size (4,2,2) and
    /// ScaleMultiplier 0.2 give center (0.8,0.2,0.2) and size (0.8,0.4,0.4).
    /// </summary>
    public void AttachCollider(GameObject gameObject)
    {
        Collider = gameObject.AddComponent<BoxCollider>();

        var size = Data.Size;
        var offset = Offset;

        Vector3 boxSize = new Vector3(size.x, size.y, size.z) * ScaleMultiplier;
        Vector3 boxOffset = new Vector3(offset.x + 0.5f * size.x, offset.y + 0.5f * size.y, offset.z + 0.5f * size.z) * ScaleMultiplier;
        Collider.center = boxOffset;
        Collider.size = boxSize;

    }

    /// <summary>
    /// Does nothing when no collider is attached, and clears the field so a repeat call also does
    /// nothing.
    /// </summary>
    public void DetachCollider()
    {
        if (Collider != null)
        {
            Object.Destroy(Collider);
            Collider = null;
        }
    }
}

[System.Serializable]
public class VoxelObjectFracture
{
    public static Vector3Int MaxSize = new Vector3Int(MaxSide, MaxSide, MaxSide);
    private const int MaxSide = 6;

    public Vector3Int Size;
    public Vector3Int OriginalGridSize;
    public Vector3Int Offset;
    public List<byte3> Positions;
    public List<int> Neighbours = new List<int>();
    public FractureRubbleData FractureRubbleData;
    public bool Stable;
}
