/*
 * Tests the voxel mesher, texturer and object generators against brute-force checks computed
 * straight from the input grids. Every test draws on a few fixed shapes, built by Fill in the cell
 * order of Cells. Solid and Dirs recount the exposed voxel sides, and CheckMesh checks any
 * generated mesh quad by quad against that count. The serial generator's quad count, taken through
 * SerialQuads, is the reference that both parallel generators must match. Tests also check the
 * null results for all-empty grids and the colours, atlases and fractures that the generators
 * attach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exterminator;
using UnityEngine;
using Xunit;

public class VoxelLibraryTests
{
    // 3x3x3 solid; a 3-long floor with a post on its right end; two cubes with a gap (the middle
    // slice holds no face, which the parallel face compaction must skip); an irregular 4x3x3 lump.
    static readonly Vector3Int Cube = new Vector3Int(3, 3, 3), Step = new Vector3Int(3, 2, 1), Pair = new Vector3Int(3, 1, 1), Lump = new Vector3Int(4, 3, 3);
    /// <summary>
    /// Tests pick shapes by index (0 cube, 1 step, 2 pair, 3 lump), so reordering this array
    /// changes what each test checks. In Lump, a cell is empty when (x*y+z)%3 is 0 and is otherwise
    /// 1 or 2 by the parity of x+z; for example (1,1,1) gives 2%3, which is nonzero, so the cell
    /// holds 1+0=1.
    /// </summary>
    static readonly (Vector3Int Size, byte[] Grid)[] Shapes =
    {
        (Cube, Fill(Cube, (x, y, z) => 1)),
        (Step, Fill(Step, (x, y, z) => y == 0 || x == 2 ? 1 : 0)),
        (Pair, Fill(Pair, (x, y, z) => x != 1 ? 2 : 0)),
        (Lump, Fill(Lump, (x, y, z) => (x * y + z) % 3 != 0 ? 1 + (x + z) % 2 : 0)),
    };
    /// <summary>
    /// One material is shared by all tests; the parallel test asserts that the generated object
    /// does not reuse this instance.
    /// </summary>
    static readonly Material Mat = new Material(Shader.Find("Standard"));

    /// <summary>
    /// Cells yields x fastest, then y, then z. That matches the flat index x + y*s.x + z*s.x*s.y
    /// used by Solid, so element i of the array is cell i.
    /// </summary>
    static byte[] Fill(Vector3Int s, Func<int, int, int, int> f) => Cells(s).Select(p => (byte)f(p.x, p.y, p.z)).ToArray();

    /// <summary>
    /// Out-of-range coordinates count as empty, so sides on the grid boundary are exposed; for
    /// Cube, (3,0,0) is outside, so the +x side of (2,0,0) counts.
    /// </summary>
    static bool Solid(byte[] g, Vector3Int s, Vector3Int p) =>
        p.x >= 0 && p.y >= 0 && p.z >= 0 && p.x < s.x && p.y < s.y && p.z < s.z && g[p.x + p.y * s.x + p.z * s.x * s.y] != 0;

    /// <summary>
    /// The six face neighbours, used both to count exposed sides and to test fracture adjacency.
    /// </summary>
    static readonly Vector3Int[] Dirs = { Vector3Int.left, Vector3Int.right, Vector3Int.down, Vector3Int.up, new Vector3Int(0, 0, -1), new Vector3Int(0, 0, 1) };

    static IEnumerable<Vector3Int> Cells(Vector3Int s) =>
        from z in Enumerable.Range(0, s.z) from y in Enumerable.Range(0, s.y) from x in Enumerable.Range(0, s.x) select new Vector3Int(x, y, z);

    // Each quad: 4 vertices and 6 indices of its own, one flat normal, both triangles wound to
    // face it; together the quads cover exactly the exposed voxel sides. With uv3d the UVs address
    // the 3D colour map at voxel centres (the stand-in Mesh gives back only x and y). Returns quads.
    static int CheckMesh(Mesh mesh, byte[] g, Vector3Int s, float scale, bool uv3d)
    {
        Vector3[] v = mesh.vertices, n = mesh.normals;
        int[] t = mesh.triangles;
        Vector2[] uv = mesh.uv;
        // The quad count comes from the vertex count; the next two asserts fail unless there are
        // exactly 4 vertices and 6 indices per quad.
        int quads = v.Length / 4;
        Assert.Equal(quads * 4, v.Length);
        Assert.Equal(quads * 6, t.Length);
        float area = 0;
        for (int q = 0; q < quads; q++)
        {
            Vector3 normal = n[4 * q];
            for (int k = 0; k < 4; k++)
            {
                Assert.Equal(normal, n[4 * q + k]);
                // Equal dot products with the normal mean all four corners lie in one plane
                // perpendicular to it, to 4 decimal places.
                Assert.Equal(Vector3.Dot(v[4 * q], normal), Vector3.Dot(v[4 * q + k], normal), 4);
                if (uv3d)
                {
                    // Undoes the scale, then steps half a voxel back along the normal to the
                    // voxel-centre plane; a top face at y=1 with normal up gives c.y=0.5, so the
                    // UV y must be 0.5/s.y.
                    Vector3 c = v[4 * q + k] / scale - normal * 0.5f;
                    Assert.Equal(c.x / s.x, uv[4 * q + k].x, 4);
                    Assert.Equal(c.y / s.y, uv[4 * q + k].y, 4);
                }
            }
            for (int k = 0; k < 6; k += 3)
            {
                int a = t[6 * q + k], b = t[6 * q + k + 1], c = t[6 * q + k + 2];
                // Indices must stay inside the quad's own four vertices, so no vertex is shared
                // between quads.
                Assert.All(new[] { a, b, c }, i => Assert.InRange(i, 4 * q, 4 * q + 3));
                // The normalised cross product of the triangle's edges must equal the quad normal,
                // so each triangle is wound to face outward along it.
                Assert.True((Vector3.Cross(v[b] - v[a], v[c] - v[a]).normalized - normal).magnitude < 1e-4f, "winding of quad " + q);
            }
            // The parallelogram spanned from corner 0 to corners 1 and 3, divided by scale
            // squared, gives the quad's area in voxel sides; this takes corners 1 and 3 as
            // adjacent to corner 0.
            area += Vector3.Cross(v[4 * q + 1] - v[4 * q], v[4 * q + 3] - v[4 * q]).magnitude / (scale * scale);
        }
        // Each solid cell adds one for every empty or out-of-grid neighbour; the solid 3x3x3 cube
        // gives 54, which equals six faces of 3x3.
        int exposed = Cells(s).Where(p => Solid(g, s, p)).Sum(p => Dirs.Count(d => !Solid(g, s, p + d)));
        // The total quad area must equal the exposed-side count.
        Assert.Equal(exposed, area, 3);
        return quads;
    }

    /// <summary>
    /// Reference count used throughout: the serial generator's vertex count divided by four.
    /// </summary>
    static int SerialQuads(byte[] g, Vector3Int s) => new DestructibleVoxelObjectGenerator().Generate(g, s, 0.25f, Mat).Mesh.vertexCount / 4;

    [Fact]
    public void MesherMergesGridIntoQuadMesh()
    {
        var mesher = new VoxelMesher();
        var result = mesher.GenerateMeshData(Shapes[0].Grid, Cube, 0.5f, false);

        // The solid cube merges into one 3x3 face per side, six in all.
        Assert.Equal(6, result.Faces.Length);
        Assert.All(result.Faces, f => Assert.Equal(new Vector2Int(3, 3), f.Size));
        Assert.Null(result.Colors);
        Mesh mesh = mesher.GenerateMesh(result);
        Assert.Equal(6, CheckMesh(mesh, Shapes[0].Grid, Cube, 0.5f, false));

        // An all-zero grid gives null data, and GenerateMesh returns null for null data.
        Assert.Null(mesher.GenerateMeshData(new byte[27], Cube, 0.5f, true));
        Assert.Null(mesher.GenerateMesh(null));
    }

    [Fact]
    public void MesherAmbientOcclusionShadesCornersAndKeepsShadesUnmerged()
    {
        var mesher = new VoxelMesher();
        var (size, grid) = Shapes[1];
        // Up-facing faces in row y=0 are the floor's top; only x=0 and x=1 expose their tops,
        // because the post sits on x=2.
        Face[] FloorTops(VoxelMesher.VoxelMeshingResult r) => r.Faces.Where(f => f.Side == Side.Up && f.Position.y == 0).ToArray();
        // Under open air the floor's top is one 2-wide face; with occlusion the cell next to the
        // post is shaded differently, so the top splits in two.
        Assert.Equal(new Vector2Int(2, 1), FloorTops(mesher.GenerateMeshData(grid, size, 1f, false)).Single().Size);
        Assert.Equal(2, FloorTops(mesher.GenerateMeshData(grid, size, 1f, true)).Length);

        // Each vertex is shaded by the two edge neighbours and the diagonal one of its corner, in
        // the layer in front of the face: 3 minus the filled count, 0 when both edges are filled.
        (size, grid) = Shapes[3];
        Mesh mesh = mesher.GenerateMesh(mesher.GenerateMeshData(grid, size, 1f, true));
        CheckMesh(mesh, grid, size, 1f, false);
        Vector3[] v = mesh.vertices, n = mesh.normals;
        Color32[] colors = mesh.colors32;
        var seen = new HashSet<int>();
        for (int i = 0; i < v.Length; i++)
        {
            // Vertices come in groups of four, so i & ~3 is the quad's first vertex (i=6 gives 4).
            // Corners 0 and 2 are taken as opposite, so their midpoint is the face centre, and d
            // points toward this corner.
            Vector3 centre = (v[i & ~3] + v[(i & ~3) + 2]) / 2, d = v[i] - centre;
            var o = new Vector3Int(Math.Sign(d.x), Math.Sign(d.y), Math.Sign(d.z));
            // The face's cell at this corner, then the cell in front of it.
            Vector3Int front = Vector3Int.FloorToInt(v[i] - (Vector3)o * 0.5f - n[i] * 0.5f + n[i]);
            // o is zero along the normal and ±1 on the two in-plane axes. a and b each zero one of
            // those axes, giving the two edge neighbours, and o itself is the diagonal.
            int[] axes = new[] { 0, 1, 2 }.Where(k => o[k] != 0).ToArray();
            Vector3Int a = o, b = o;
            a[axes[0]] = 0;
            b[axes[1]] = 0;
            bool sa = Solid(grid, size, front + a), sb = Solid(grid, size, front + b), sc = Solid(grid, size, front + o);
            // With sa true, sb false and sc true, the shade is 3-1-0-1=1.
            int shade = sa && sb ? 0 : 3 - (sa ? 1 : 0) - (sb ? 1 : 0) - (sc ? 1 : 0);
            seen.Add(shade);
            Assert.Equal((Color32)new Color(shade / 3f, shade / 3f, shade / 3f), colors[i]);
        }
        // All four shade levels from 0 to 3 occur in Lump, so the loop above exercises every case.
        Assert.Equal(4, seen.Count);

        // The same mesher without occlusion again gives no colours, not the last call's.
        Assert.Null(mesher.GenerateMeshData(Shapes[0].Grid, Cube, 1f, false).Colors);
    }

    [Fact]
    public void TexturerPacksFaceTexturesIntoAtlas()
    {
        // Face values index into this palette; index 0 is the default colour.
        var palette = new Color32[] { default, Color.red, Color.green, Color.blue, Color.gray };
        // Builds a new list on each call, so each GenerateTexture call gets its own list; faces 0
        // and 2 match in size and values.
        List<FaceTextureData> Faces() => new List<FaceTextureData>
        {
            new FaceTextureData { Size = new Vector2Int(3, 2), Values = new byte[] { 1, 2, 3, 4, 1, 2 } },
            new FaceTextureData { Size = new Vector2Int(1, 1), Values = new byte[] { 4 } },
            new FaceTextureData { Size = new Vector2Int(3, 2), Values = new byte[] { 1, 2, 3, 4, 1, 2 } },
        };
        var faces = Faces();
        var result = new VoxelTexturer().GenerateTexture(Faces(), palette, true, 1, 64);

        // Equal faces share a slot; each rect covers just its face's texels, inside the atlas.
        Assert.Equal(result.FaceUvs[0], result.FaceUvs[2]);
        Texture2D atlas = result.Texture;
        Color32[] pixels = atlas.GetPixels32();
        for (int i = 0; i < faces.Count; i++)
        {
            Rect r = result.FaceUvs[i];
            Assert.True(r.xMin >= 0 && r.yMin >= 0 && r.xMax <= 1 && r.yMax <= 1);
            // Rect size times atlas size must equal the face's texel count, so the rect leaves out
            // the surrounding ring.
            Assert.Equal(faces[i].Size.x, r.width * atlas.width, 3);
            Assert.Equal(faces[i].Size.y, r.height * atlas.height, 3);
            // Converts the rect origin to texel coordinates; rounding absorbs float error.
            int x0 = (int)Math.Round(r.x * atlas.width), y0 = (int)Math.Round(r.y * atlas.height);
            // The ring of texels around the rect repeats the face's edge colours.
            for (int y = -1; y <= faces[i].Size.y; y++)
                for (int x = -1; x <= faces[i].Size.x; x++)
                {
                    // Clamping maps ring positions to the nearest edge texel; for example (-1,-1)
                    // is checked against the face value at (0,0).
                    int fx = Math.Clamp(x, 0, faces[i].Size.x - 1), fy = Math.Clamp(y, 0, faces[i].Size.y - 1);
                    Assert.Equal(palette[faces[i].Values[fx + fy * faces[i].Size.x]], pixels[x0 + x + (y0 + y) * atlas.width]);
                }
        }

        // Without optimizeUvs every face gets its own slot; an atlas too small gives null.
        var copies = new VoxelTexturer().GenerateTexture(Faces(), palette, false, 1, 64);
        Assert.NotEqual(copies.FaceUvs[0], copies.FaceUvs[2]);
        // With 4 as the last argument instead of 64, the same faces do not fit and the result is
        // null.
        Assert.Null(new VoxelTexturer().GenerateTexture(Faces(), palette, true, 1, 4));
    }

    [Fact]
    public void SerialGeneratorBuildsObjectWithMesh()
    {
        var (size, grid) = Shapes[3];
        var obj = new DestructibleVoxelObjectGenerator().Generate(grid, size, 0.25f, Mat);

        CheckMesh(obj.Mesh, grid, size, 0.25f, false);
        // The object keeps the grid and size it was given; the tuple compares each element.
        Assert.Equal((grid, size), (obj.Grid, obj.Size));
        Assert.Equal(6, SerialQuads(Shapes[0].Grid, Cube));
        // The two separated cubes in Pair cannot merge, so each keeps six faces: 12 in all.
        Assert.Equal(12, SerialQuads(Shapes[2].Grid, Pair));
        // An empty grid still yields an object, but its mesh is null.
        Assert.Null(new DestructibleVoxelObjectGenerator().Generate(new byte[27], Cube, 0.25f, Mat).Mesh);
    }

    [Fact]
    public void ParallelGeneratorBuildsFracturesAndColourMap()
    {
        // A 5x6x5 block with a cave: two colours, fractures both on and off the ground.
        var size = new Vector3Int(5, 6, 5);
        // The cave is the cells with x and y from 1 to 3 and z=2, a 3x3x1 hole in the middle
        // slice; all other cells alternate colours 1 and 2 by the parity of x+y+z.
        byte[] grid = Fill(size, (x, y, z) => y > 0 && y < 4 && x > 0 && x < 4 && z == 2 ? 0 : 1 + (x + y + z) % 2);
        var palette = new Color32[] { default, Color.red, Color.blue };
        var obj = new ParallelDestructibleVoxelObjectGenerator().GenerateDestructibleVoxelObject(
            grid, size, new Vector3Int(5, 0, 10), new Vector3Int(10, 6, 20), 0.2f, Mat, true, palette, false);

        Assert.Equal(SerialQuads(grid, size), CheckMesh(obj.Mesh, grid, size, 0.2f, true));
        Assert.NotSame(Mat, obj.Material);
        // _SizeScale is the grid size over the fourth argument, component by component (5/10, 6/6,
        // 5/20). _Offset is the third argument over the fourth (5/10, 0/6, 10/20).
        Assert.Equal(new Vector4(0.5f, 1, 0.25f, 1), obj.Material.GetVector("_SizeScale"));
        Assert.Equal(new Vector4(0.5f, 0, 0.5f, 0), obj.Material.GetVector("_Offset"));

        List<VoxelObjectFracture> fractures = obj.Fractures.Fractures;
        // Fracture positions are local; adding the fracture's Offset turns them into grid
        // coordinates.
        var cells = fractures.Select(f => f.Positions.Select(p => new Vector3Int(p.x, p.y, p.z) + f.Offset).ToList()).ToList();
        // Sorting both sides by string makes the order comparable; the fractures together must
        // list each solid cell exactly once.
        Assert.Equal(Cells(size).Where(p => Solid(grid, size, p)).OrderBy(p => p.ToString()), cells.SelectMany(c => c).OrderBy(p => p.ToString()));
        Assert.Contains(fractures, f => f.Stable);
        Assert.Contains(fractures, f => !f.Stable);
        bool linked = false;
        for (int i = 0; i < fractures.Count; i++)
        {
            VoxelObjectFracture f = fractures[i];
            Assert.All(f.Positions, p => Assert.True(p.x < f.Size.x && p.y < f.Size.y && p.z < f.Size.z));
            // A fracture is stable exactly when it holds a cell in the ground row y=0.
            Assert.Equal(cells[i].Any(p => p.y == 0), f.Stable);
            for (int j = 0; j < fractures.Count; j++)
            {
                // The neighbour list must hold exactly the other fractures that share a face with
                // this one; i != j excludes the fracture itself.
                bool touch = i != j && cells[i].Any(p => Dirs.Any(d => cells[j].Contains(p + d)));
                Assert.Equal(touch, f.Neighbours.Contains(j));
                linked |= touch;
            }
            // 5 and 30 (5*6) are the row and layer strides of this 5x6x5 grid.
            var counts = cells[i].GroupBy(p => palette[grid[p.x + p.y * 5 + p.z * 30]]).ToDictionary(x => x.Key, x => x.Count());
            // Rubble must give the cell count per colour; both sides are sorted by red, which
            // differs between the two palette colours.
            Assert.Equal(counts.OrderBy(x => x.Key.r), f.FractureRubbleData.Rubble.ToDictionary(x => x.Color, x => x.Count).OrderBy(x => x.Key.r));
            // Rubble entries must be in descending order of count.
            Assert.Equal(f.FractureRubbleData.Rubble.Select(x => x.Count).OrderByDescending(x => x), f.FractureRubbleData.Rubble.Select(x => x.Count));
        }
        // At least one pair of fractures must touch, so the neighbour check is exercised.
        Assert.True(linked);

        // Solid cells carry their palette colour; the cave is filled from its walls.
        Color32[] map = obj.Texture.GetPixels32();
        Assert.Same(obj.Texture, obj.Material.GetTexture("_BaseMap"));
        // The colour map has one texel per cell, indexed like the grid.
        for (int i = 0; i < grid.Length; i++)
            if (grid[i] != 0) Assert.Equal(palette[grid[i]], map[i]);
            else Assert.Contains(map[i], palette.Skip(1));
    }

    [Fact]
    public void ParallelMeshTemplateAndTestGenerateMatchSerialFaceCount()
    {
        foreach (var (size, grid) in Shapes)
        {
            var generator = new ParallelDestructibleVoxelObjectGenerator();
            int serial = SerialQuads(grid, size);
            // Every parallel entry point must match the serial quad count on every shape,
            // including Pair with its empty middle slice.
            Assert.Equal(serial, CheckMesh(generator.GenerateMesh(grid, size, 0.25f), grid, size, 0.25f, true));
            var template = generator.GenerateFractureTemplate(grid, size, Vector3Int.zero, 0.25f, Mat);
            Assert.Equal(serial, CheckMesh(template.Mesh, grid, size, 0.25f, true));
            Assert.Equal(serial, CheckMesh(generator.TestGenerate0(grid, size, Vector3Int.zero, size, 0.25f, Mat).Mesh, grid, size, 0.25f, true));
            // With the seventh argument false and no palette, the object carries neither fractures
            // nor a colour texture.
            var plain = generator.GenerateDestructibleVoxelObject(grid, size, Vector3Int.zero, size, 0.25f, Mat, false, null, true);
            Assert.Equal(serial, plain.Mesh.vertexCount / 4);
            Assert.Null(plain.Fractures);
            Assert.Null(plain.Texture);
        }

        byte[] empty = new byte[27];
        var g = new ParallelDestructibleVoxelObjectGenerator();
        Assert.Null(g.GenerateMesh(empty, Cube, 0.25f));
        Assert.Null(g.GenerateFractureTemplate(empty, Cube, Vector3Int.zero, 0.25f, Mat));
        Assert.Null(g.TestGenerate0(empty, Cube, Vector3Int.zero, Cube, 0.25f, Mat));
        // An empty grid gives a null object even with fracturing on and a palette supplied.
        Assert.Null(g.GenerateDestructibleVoxelObject(empty, Cube, Vector3Int.zero, Cube, 0.25f, Mat, true, new Color32[2], false));
    }

    [Fact]
    public void FullParallelGeneratorMatchesSerialFaceCount()
    {
        foreach (var (size, grid) in Shapes)
        {
            var generator = new FullParallelDestructibleVoxelObjectGenerator();
            // TestGenerate0 returns a nullable job handle; Complete must run before GetResult
            // reads the output.
            generator.TestGenerate0(grid, size, Vector3Int.zero, size, 0.25f, Mat).Value.Complete();
            var obj = generator.GetResult();
            Assert.Equal(SerialQuads(grid, size), CheckMesh(obj.Mesh, grid, size, 0.25f, true));
            // GetResult frees the native buffers, so a second call finds them gone.
            Assert.Throws<ObjectDisposedException>(() => generator.GetResult());
        }
        // For an empty grid no handle is returned at all.
        Assert.Null(new FullParallelDestructibleVoxelObjectGenerator().TestGenerate0(new byte[27], Cube, Vector3Int.zero, Cube, 0.25f, Mat));
    }
}
