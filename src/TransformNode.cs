/*
 * A scene-graph node holding the translation, rotation and scale from a transform chunk's first
 * frame.
 */
using UnityEngine;

public class TransformNode : VoxelAssetTreeNode
{
    public Vector3 Translation;
    public Quaternion Rotation;
    public Vector3 Scale;
}
