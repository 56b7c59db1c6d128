/*
 * A base scene-graph node with the file's node Id and its parent and child links; a null Parent
 * marks the root.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoxelAssetTreeNode : ScriptableObject
{
    public int Id;

    public VoxelAssetTreeNode Parent;

    public List<VoxelAssetTreeNode> Children = new List<VoxelAssetTreeNode>();
}
