/*
 * A scene-graph node that only groups children and adds no data of its own.
 */
using UnityEngine;

public class GroupNode : VoxelAssetTreeNode
{
}
