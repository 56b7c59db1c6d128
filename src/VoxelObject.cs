/*
 * Holds one model's per-LOD data plus an optional destructible version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[Serializable]
public class VoxelObject
{
    public int Id;
    
    public DestructibleVoxelObject DestructibleVoxelObject;

    /// <summary>
    /// True only when there is at least one LOD and every LOD has a mesh.
    /// </summary>
    public bool IsValid => Lods != null && Lods.Count > 0 ? Lods.All(x => x.Mesh) : false;

    /// <summary>
    /// Matches each entry's Index field rather than its list position, and returns null when no
    /// entry matches.
    /// </summary>
    public VoxelObjectLodData GetLodData(int index) => Lods.Find(x => x.Index == index);

    public List<VoxelObjectLodData> Lods = new List<VoxelObjectLodData>();
}
