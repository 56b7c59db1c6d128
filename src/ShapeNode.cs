/*
 * A scene-graph node listing the voxel objects of the models it shows.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShapeNode : VoxelAssetTreeNode
{
    public List<VoxelObject> VoxelObjects = new List<VoxelObject>();
}
