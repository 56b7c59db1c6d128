/*
 * Writes small .vox files in memory and reads them with VoxReader. The helpers nest chunks as id,
 * content length, children length, content and children, and Read wraps them as children of MAIN
 * behind the header. One test checks the tree, sizes, counts and face colours VoxelAsset.Build
 * makes from the chunks. Another checks that bad lengths are rejected and unknown chunks skipped,
 * and a theory checks rotation bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class VoxImportTests
{
    [Fact]
    public void BuildsTreeAndObjectsFromVox()
    {
        // Model 0: colours 1, 2 along x; model 1: colours 1, 2, 3 up the file's z, which is Unity's y.
        List<Chunk> chunks = Read(
            Size(2, 1, 1), Xyzi(0, 0, 0, 1, 1, 0, 0, 2),
            Size(1, 1, 3), Xyzi(0, 0, 0, 1, 0, 0, 1, 2, 0, 0, 2, 3),
            Trn(0, 1), Grp(1, 2, 4), Trn(2, 3), Shp(3, 0), Trn(4, 5, "_t", "1 2 3", "_r", "86"), Shp(5, 1),
            Part("RGBA", bw => { for (int i = 0; i < 1024; i++) bw.Write((byte)(i / 4 + 1)); }));
        var asset = ScriptableObject.CreateInstance<VoxelAsset>();
        // Scale 0.1, and true builds destructible data; the rebuild with false below leaves it
        // null.
        asset.Build(chunks, "Test", 0.1f, true, new Material(Shader.Find("Standard")));

        VoxelAssetTreeNode root = asset.Root, group = root.Children.Single();
        Assert.Equal(0, root.Id);
        Assert.IsType<GroupNode>(group);
        Assert.Same(root, group.Parent);
        Assert.Equal(new[] { 2, 4 }, group.Children.Select(x => x.Id));
        Assert.All(group.Children, x => Assert.Same(group, x.Parent));
        var transform = (TransformNode)group.Children[1];
        // The file's (1, 2, 3) becomes (1, 3, 2) with y and z swapped; byte 86 gives 90 degrees
        // about z with x mirrored.
        Assert.Equal((new Vector3(1, 3, 2), Quaternion.Euler(0, 0, 90), new Vector3(-1, 1, 1)), (transform.Translation, transform.Rotation, transform.Scale));
        Assert.Equal(new[] { 0, 1 }, group.Children.Select(x => ((ShapeNode)x.Children.Single()).VoxelObjects.Single().Id));

        // Model 1's file size (1, 1, 3) becomes (1, 3, 1).
        Assert.Equal(new Vector3Int(1, 3, 1), asset.VoxelObjects[1].Lods[0].Size);
        Assert.All(asset.VoxelObjects, x => Assert.NotEmpty(x.DestructibleVoxelObject.Fractures.Fractures));
        Assert.Equal(5, asset.VoxelCount);
        Assert.Equal(1, asset.LodCount);
        // Each model is one box of 6 quads.
        Assert.Equal(48, asset.GetVertexCount(0));
        // TextureSize counts 4 bytes per pixel.
        Assert.Equal(asset.VoxelObjects.Sum(x => x.Lods[0].Texture.width * x.Lods[0].Texture.height * 4), asset.TextureSize);

        // A face shows the colours of the voxels it covers, in order along its first axis.
        Assert.Equal(new byte[] { 1, 2 }, Sample(asset.VoxelObjects[0], Vector3.up, 0.25f, 0.75f));
        Assert.Equal(new byte[] { 1, 2, 3 }, Sample(asset.VoxelObjects[1], Vector3.left, 1 / 6f, 0.5f, 5 / 6f));

        asset.Build(chunks, "Test", 0.1f, false, new Material(Shader.Find("Standard")));
        Assert.All(asset.VoxelObjects, x => Assert.Null(x.DestructibleVoxelObject));
    }

    [Fact]
    public void RejectsBadLengthsAndSkipsUnknownChunks()
    {
        // XYZI claims 100 voxels but holds only 4 more bytes; the nTRN's attributes claim one pair
        // whose first string has length -1.
        Assert.Throws<InvalidDataException>(() => Read(Size(1, 1, 1), Part("XYZI", bw => { bw.Write(100); bw.Write(0); })));
        Assert.Throws<InvalidDataException>(() => Read(Part("nTRN", bw => { bw.Write(0); bw.Write(1); bw.Write(-1); })));

        // NOTE and its child ABCD are unknown, so both are skipped; only SIZE remains, with y and
        // z swapped.
        List<Chunk> chunks = Read(Part("NOTE", bw => bw.Write(new byte[7]), Part("ABCD", bw => bw.Write(3))), Size(1, 2, 3));
        Assert.Equal(new Vector3Int(1, 3, 2), Assert.IsType<SizeChunk>(Assert.Single(chunks)).Size);
    }

    [Theory]
    [InlineData(22, 90, 1)]
    [InlineData(86, 90, -1)]
    [InlineData(0, 0, 1)]
    public void RotationByteGivesRotationAndMirror(byte b, float angleZ, float scaleX)
    {
        RotationField.VoxMatrixByteToTransform(b, out Quaternion rotation, out Vector3 scale);
        Assert.Equal(Quaternion.Euler(0, 0, angleZ), rotation);
        Assert.Equal(new Vector3(scaleX, 1, 1), scale);
    }

    /// <summary>
    /// Takes the first vertex with the normal and the next three as one quad. It moves f along the
    /// edge to vertex q + 1 and halfway along the edge to q + 3, then reads the red value of that
    /// UV's pixel, row by row. On a two-voxel edge, f = 0.25 lands mid first voxel.
    /// </summary>
    private static IEnumerable<byte> Sample(VoxelObject voxelObject, Vector3 normal, params float[] along)
    {
        Mesh mesh = voxelObject.Lods[0].Mesh;
        var texture = (Texture2D)voxelObject.Lods[0].Texture;
        Color32[] pixels = texture.GetPixels32();
        Vector2[] uv = mesh.uv;
        int q = Array.IndexOf(mesh.normals, normal);
        return along.Select(f =>
        {
            Vector2 p = uv[q] + (uv[q + 1] - uv[q]) * f + (uv[q + 3] - uv[q]) * 0.5f;
            return pixels[(int)(p.x * texture.width) + (int)(p.y * texture.height) * texture.width].r;
        });
    }

    private static List<Chunk> Read(params byte[][] chunks)
    {
        byte[] main = Part("MAIN", bw => { }, chunks.SelectMany(x => x).ToArray());
        // Header "VOX ", version 150, then MAIN, whose empty content leaves its children as the
        // whole body.
        return VoxReader.Read(new MemoryStream(Bytes(bw => { bw.Write(Encoding.ASCII.GetBytes("VOX ")); bw.Write(150); bw.Write(main); })));
    }

    private static byte[] Size(int x, int y, int z) => Part("SIZE", bw => { bw.Write(x); bw.Write(y); bw.Write(z); });

    /// <summary>
    /// The count is the byte count over 4, one voxel per x, y, z and colour index.
    /// </summary>
    private static byte[] Xyzi(params byte[] voxels) => Part("XYZI", bw => { bw.Write(voxels.Length / 4); bw.Write(voxels); });

    /// <summary>
    /// Node id, empty attributes, child id, reserved -1, layer 0, and one frame holding the given
    /// key-value strings.
    /// </summary>
    private static byte[] Trn(int id, int child, params string[] frame) =>
        Part("nTRN", bw => { bw.Write(id); Dict(bw); bw.Write(child); bw.Write(-1); bw.Write(0); bw.Write(1); Dict(bw, frame); });

    private static byte[] Grp(int id, params int[] children) =>
        Part("nGRP", bw => { bw.Write(id); Dict(bw); bw.Write(children.Length); Array.ForEach(children, bw.Write); });

    /// <summary>
    /// Node id, empty attributes, then one model with its id and empty attributes.
    /// </summary>
    private static byte[] Shp(int id, int model) => Part("nSHP", bw => { bw.Write(id); Dict(bw); bw.Write(1); bw.Write(model); Dict(bw); });

    private static void Dict(BinaryWriter bw, params string[] pairs)
    {
        // Pair count, then each string as an int length and its UTF-8 bytes.
        bw.Write(pairs.Length / 2);
        foreach (byte[] bytes in pairs.Select(Encoding.UTF8.GetBytes))
        {
            bw.Write(bytes.Length);
            bw.Write(bytes);
        }
    }

    private static byte[] Part(string id, Action<BinaryWriter> write, byte[] children = null)
    {
        byte[] content = Bytes(write);
        children ??= new byte[0];
        return Bytes(bw => { bw.Write(Encoding.ASCII.GetBytes(id)); bw.Write(content.Length); bw.Write(children.Length); bw.Write(content); bw.Write(children); });
    }

    private static byte[] Bytes(Action<BinaryWriter> write)
    {
        var stream = new MemoryStream();
        using (var bw = new BinaryWriter(stream))
        {
            write(bw);
        }
        // ToArray still works after disposing the writer has closed the stream.
        return stream.ToArray();
    }
}
