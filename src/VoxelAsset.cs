using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VoxelAsset : ScriptableObject
{
    private const int AtlasPadding = 2;
    private const int LightmapPadding = 4;
    private const int MaxAtlasSize = 4096;
    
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
    /// Fills the asset from the chunks of a .vox file (see VoxReader): one VoxelObject a model, Id
    /// being the model's index, with LOD 0; the nodes linked from the root, each shape holding the
    /// objects of the models it shows. The chunks must hold a palette.
    /// </summary>
    public void Build(List<Chunk> chunks, string name, float scaleMultiplier, bool generateDestructibles, Material material)
    {
        Name = name;
        ScaleMultiplier = scaleMultiplier;
        GenerateDestructibles = generateDestructibles;

        Color32[] palette = chunks.OfType<RGBAChunk>().First().Palette;
        List<SizeChunk> sizes = chunks.OfType<SizeChunk>().ToList();
        List<XYZIChunk> models = chunks.OfType<XYZIChunk>().ToList();

        VoxelObjects = new List<VoxelObject>();

        // Each model is a SIZE chunk followed by its XYZI chunk.
        for (int i = 0; i < models.Count; i++)
        {
            VoxelObjects.Add(CreateVoxelObject(i, CreateGrid(sizes[i].Size, models[i].Voxels), palette, material));
        }

        List<NodeChunk> nodeChunks = chunks.OfType<NodeChunk>().ToList();

        Nodes = nodeChunks.ConvertAll(CreateNode);

        foreach (NSHPChunk shapeChunk in nodeChunks.OfType<NSHPChunk>())
        {
            var shapeNode = (ShapeNode)Nodes.Find(x => x.Id == shapeChunk.NodeId);

            shapeNode.VoxelObjects.AddRange(shapeChunk.ModelIds.Select(x => VoxelObjects[x]));
        }

        // No node has a parent yet, so Root is the first node, the file's root transform; a file
        // without a scene graph has none.
        if (Root != null)
        {
            SetChildren(Root, Nodes, nodeChunks);
        }
    }

    private VoxelObject CreateVoxelObject(int id, GridData grid, Color32[] palette, Material material)
    {
        var data = new VoxelObjectTemporaryData
        {
            Id = id,
            LodIndex = 0,
            LodSettings = new LodSettings { ScaleMultiplier = ScaleMultiplier },
            Grid = grid
        };

        GenerateMeshAndTexture(data, palette);

        var voxelObject = new VoxelObject { Id = data.Id };

        voxelObject.Lods.Add(new VoxelObjectLodData
        {
            Index = data.LodIndex,
            Size = grid.Size,
            OriginalSize = grid.Size,
            Mesh = data.Mesh,
            Material = material,
            Texture = data.Texture
        });

        if (GenerateDestructibles)
        {
            voxelObject.DestructibleVoxelObject = new ParallelDestructibleVoxelObjectGenerator().GenerateDestructibleVoxelObject(
                grid.Values, grid.Size, Vector3Int.zero, grid.Size, ScaleMultiplier, material, true, palette, false);
        }

        return voxelObject;
    }

    /// <summary>
    /// Meshes the grid, packs the textures of all faces into one atlas and moves each face's UVs
    /// into its rect there. An empty grid leaves Mesh and Texture null.
    /// </summary>
    private static void GenerateMeshAndTexture(VoxelObjectTemporaryData data, Color32[] palette)
    {
        var mesher = new VoxelMesher();

        data.MeshingResult = mesher.GenerateMeshData(data.Grid.Values, data.Grid.Size, data.LodSettings.ScaleMultiplier, true);

        if (data.MeshingResult == null)
        {
            return;
        }

        data.FaceTextureDatas = data.MeshingResult.Faces.Select(x => CreateFaceTextureData(x, data.Grid)).ToList();

        var texturingResult = new VoxelTexturer().GenerateTexture(data.FaceTextureDatas, palette, true, AtlasPadding, MaxAtlasSize);

        data.Texture = texturingResult.Texture;
        data.FaceUvs = texturingResult.FaceUvs.ToList();

        Vector2[] uvs = data.MeshingResult.Uvs;

        // Face i owns vertices 4i to 4i + 3, whose UVs span 0 to 1.
        for (int i = 0; i < uvs.Length; i++)
        {
            Rect rect = data.FaceUvs[i / 4];

            uvs[i] = new Vector2(rect.x + uvs[i].x * rect.width, rect.y + uvs[i].y * rect.height);
        }

        data.Mesh = mesher.GenerateMesh(data.MeshingResult);
    }

    /// <summary>
    /// Lays the voxels out x fastest, then y, then z.
    /// </summary>
    private static GridData CreateGrid(Vector3Int size, Voxel[] voxels)
    {
        var grid = new GridData { Values = new byte[size.x * size.y * size.z], Size = size };

        foreach (Voxel voxel in voxels)
        {
            Vector3Int p = voxel.Position;

            grid.Values[p.x + p.y * size.x + p.z * size.x * size.y] = voxel.Value;
        }

        return grid;
    }

    /// <summary>
    /// The palette indices of the voxels a face covers, x fastest in face space. As VoxelMesher lays
    /// out the vertices, the face's first axis runs along y for Left and Right and along x
    /// otherwise, its second along y for Back and Forward and along z otherwise.
    /// </summary>
    private static FaceTextureData CreateFaceTextureData(Face face, GridData grid)
    {
        Vector3Int u = face.Side == Side.Left || face.Side == Side.Right ? new Vector3Int(0, 1, 0) : new Vector3Int(1, 0, 0);
        Vector3Int v = face.Side == Side.Back || face.Side == Side.Forward ? new Vector3Int(0, 1, 0) : new Vector3Int(0, 0, 1);
        var values = new byte[face.Size.x * face.Size.y];

        for (int j = 0; j < face.Size.y; j++)
        {
            for (int i = 0; i < face.Size.x; i++)
            {
                Vector3Int p = face.Position + u * i + v * j;

                values[i + j * face.Size.x] = grid.Values[p.x + p.y * grid.Size.x + p.z * grid.Size.x * grid.Size.y];
            }
        }

        return new FaceTextureData { Size = face.Size, Values = values };
    }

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
