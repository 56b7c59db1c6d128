using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VoxelAsset : ScriptableObject
{
    private const int AtlasPadding = 2;
    private const int LightmapPadding = 4;
    
    public string Name;

    public float ScaleMultiplier;

    public float LodUnitScaleMultiplier;

    public LodType LodType;

    public bool GenerateDestructibles;
    
    public List<VoxelAssetTreeNode> Nodes;

    public List<VoxelObject> VoxelObjects;
    
    /// <summary>
    /// The first node without a parent is taken as the root; null if there is none.
    /// </summary>
    public VoxelAssetTreeNode Root => Nodes.Find(x => x.Parent == null);

    /// <summary>
    /// Counts each distinct texture once at 4 bytes per pixel, so a 256 by 256 texture adds 262144.
    /// </summary>
    public long TextureSize => VoxelObjects.FindAll(x => x.IsValid).SelectMany(x => x.Lods.ConvertAll(y => y.Texture)).Distinct().Sum(x => x.width * x.height * 4);

    public long VoxelCount => CountVoxels(Root);

    /// <summary>
    /// Throws when VoxelObjects is empty.
    /// </summary>
    public int LodCount => VoxelObjects.Max(x => x.Lods.Count);

    /// <summary>
    /// Every object must have at least lodIndex + 1 entries in Lods, or indexing throws.
    /// </summary>
    public long GetVertexCount(int lodIndex) => VoxelObjects.Sum(x => x.Lods[lodIndex].Mesh ? x.Lods[lodIndex].Mesh.vertexCount : 0);

    /// <summary>
    /// Links children by recursion from the given node; a node without a matching chunk, such as a
    /// shape, ends the branch.
    /// </summary>
    private static void SetChildren(VoxelAssetTreeNode node, List<VoxelAssetTreeNode> nodes, List<NodeChunk> nodeChunks)
    {
        NodeChunk nodeChunk = nodeChunks.Find(x => x.NodeId == node.Id);
        
        if (nodeChunk == null)
        {
            return;
        }

        if (nodeChunk is NTRNChunk)
        {
            var nodeTransformChunk = nodeChunk as NTRNChunk;

            // A child id with no created node yields null here and the next line throws.
            VoxelAssetTreeNode childNode = nodes.Find(x => x.Id == nodeTransformChunk.ChildNodeId);
            
            childNode.Parent = node;
            
            node.Children.Add(childNode);

            SetChildren(childNode, nodes, nodeChunks);
        }

        // Children are added in the chunk's listed order.
        if (nodeChunk is NGRPChunk)
        {
            foreach (int childrenNode in (nodeChunk as NGRPChunk).ChildrenNodes)
            {
                VoxelAssetTreeNode childNode = nodes.Find(x => x.Id == childrenNode);
                
                childNode.Parent = node;
                
                node.Children.Add(childNode);

                SetChildren(childNode, nodes, nodeChunks);
            }
        }
    }

    /// <summary>
    /// Returns null for chunk kinds other than transform, group and shape.
    /// </summary>
    private static VoxelAssetTreeNode CreateNode(NodeChunk nodeChunk)
    {
        if (nodeChunk is NTRNChunk)
        {
            var nodeTransformChunk = nodeChunk as NTRNChunk;

            var transformNode = CreateInstance<TransformNode>();
            transformNode.Id = nodeTransformChunk.NodeId;

            // Only the first frame is used; a transform chunk with no frames throws here.
            var frame = nodeTransformChunk.Frames.First();

            transformNode.Translation = frame.Translation;
            transformNode.Rotation = frame.Rotation;
            transformNode.Scale = frame.Scale;

            return transformNode;
        }

        if (nodeChunk is NGRPChunk)
        {
            var nodeGroupChunk = nodeChunk as NGRPChunk;

            var groupNode = CreateInstance<GroupNode>();
            groupNode.Id = nodeGroupChunk.NodeId;

            return groupNode;
        }

        if (nodeChunk is NSHPChunk)
        {
            var nodeShapeChunk = nodeChunk as NSHPChunk;

            var shapeNode = CreateInstance<ShapeNode>();

            shapeNode.Id = nodeShapeChunk.NodeId;

            return shapeNode;
        }

        return null;
    }

    /// <summary>
    /// Counts voxels from LOD 0 only; a shape's objects are not searched further down the tree.
    /// </summary>
    private long CountVoxels(VoxelAssetTreeNode node)
    {
        if (node == null)
        {
            return 0;
        }

        if (node is ShapeNode)
        {
            // LOD 0 counts full box volume, not filled voxels, and throws if an object has no
            // entry with Index 0.
            return (node as ShapeNode).VoxelObjects.Sum(x => x.GetLodData(0).VoxelCount);
        }

        long count = 0;

        foreach (VoxelAssetTreeNode child in node.Children)
        {
            count += CountVoxels(child);
        }

        return count;
    }
}
