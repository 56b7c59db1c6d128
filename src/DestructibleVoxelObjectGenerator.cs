/*
 * Turns a flat byte voxel grid into a DestructibleVoxelObject. CalculateVisibility marks which
 * faces of each filled voxel border empty space or the grid edge, GenerateFaces greedily merges
 * those exposed faces into rectangles, and CreateSlice writes four vertices and six indices per
 * rectangle into preallocated arrays that GenerateMesh copies into a Unity Mesh. Generate runs
 * these steps in that order and also spawns a GameObject named Test that shows the mesh. The grid,
 * size, scale and the write cursors live in instance fields that each GenerateMeshData call
 * overwrites, so calls on one instance must not overlap.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Exterminator;

public class DestructibleVoxelObjectGenerator
{
    public const int MaxVertexCount = 64000; // max for mesh is 65536
    /// <summary>
    /// Upper bound that ClampFaceSize applies to each merged face dimension.
    /// </summary>
    public const int MaxFaceSize = 256;

    /// <summary>
    /// Per-vertex and index buffers, sized by InitializeArrays and filled by the slice methods.
    /// </summary>
    private Vector3[] _vertices;
    private Color32[] _colors;
    private int[] _triangles;
    private Vector3[] _normals;
    private Vector2[] _uvs;

    /// <summary>
    /// Write cursors into the buffers; the slice methods write at offsets from them, and
    /// CreateSlice advances them by 4 and 6 after each quad.
    /// </summary>
    private int _vertexIndex;
    private int _triangleIndex;

    /// <summary>
    /// Input grid and its dimensions, stored by GenerateMeshData so Index and the face methods can
    /// read them without parameters.
    /// </summary>
    private byte[] _grid;
    private Vector3Int _size;
    /// <summary>
    /// Voxel edge length in mesh units; each GenerateMeshData call replaces the 0.2 initial value.
    /// </summary>
    private float _scaleMultiplier = 0.2f;
    

    /// <summary>
    /// Stores the grid array reference as-is in the asset. When the grid has no non-zero byte,
    /// GenerateMeshData returns null, GenerateMesh then returns null, and the asset gets a null
    /// Mesh.
    /// </summary>
    public DestructibleVoxelObject Generate(byte[] grid, Vector3Int size, float scaleMultiplier, Material material)
    {
        var result = GenerateMeshData(grid, size, scaleMultiplier);
        var mesh = GenerateMesh(result);
        var testobj = new GameObject("Test");
        var filter = testobj.AddComponent<MeshFilter>();
        var mr = testobj.AddComponent<MeshRenderer>();
        filter.sharedMesh = mesh;
        mr.sharedMaterial = material;

        var voxelObject = ScriptableObject.CreateInstance<DestructibleVoxelObject>();
        voxelObject.Grid = grid;
        voxelObject.Size = size;
        voxelObject.ScaleMultiplier = scaleMultiplier;
        voxelObject.Mesh = mesh;
        voxelObject.Material = material;

        return voxelObject;
    }

    /// <summary>
    /// grid.Length is expected to equal size.x*size.y*size.z, because CalculateVisibility sizes its
    /// table by grid.Length but iterates by size. An all-zero grid returns null before any field or
    /// buffer is touched.
    /// </summary>
    private VoxelFractureMeshingResult GenerateMeshData(byte[] grid, Vector3Int size, float scaleMultiplier)
    {
        bool anyExists = false;
        for (int i = 0; i < grid.Length; i++)
        {
            if (grid[i] != 0)
            {
                anyExists = true;
                break;
            }
        }

        if (!anyExists)
            return null;

        _grid = grid;
        _size = size;
        _scaleMultiplier = scaleMultiplier;

        var faces = GenerateFaces();
        int quadCount = faces.Count;

        InitializeArrays(quadCount);

            // Cursors reset so each call fills the buffers from index 0.
            _vertexIndex = 0;
            _triangleIndex = 0;

        // Quads are written in face-list order, so quad k occupies vertices 4k..4k+3.
        for (int k = 0; k < quadCount; k++)
        {
            FractureFace face = faces[k];
            CreateSlice(face);
        }

        var result = new VoxelFractureMeshingResult()
        {
            Vertices = _vertices,
            Colors = _colors,
            Triangles = _triangles,
            Normals = _normals,
            Uvs = _uvs,
            Faces = faces.ToArray(),
        };

        return result;
    }

    private Mesh GenerateMesh(VoxelFractureMeshingResult result)
    {
        // Null result means an empty grid, so there is no mesh to build.
        if (result?.Vertices == null)
            return null;
        //generate mesh
        Mesh mesh = new Mesh();
        // 16-bit indices address at most 65536 vertices, so larger meshes switch to 32-bit
        // indices, and this must happen before the triangles are assigned.
        if (result.Vertices.Length > MaxVertexCount)
            mesh.indexFormat = IndexFormat.UInt32;
        mesh.vertices = result.Vertices;
        mesh.triangles = result.Triangles;
        mesh.normals = result.Normals;
        mesh.uv = result.Uvs;
        mesh.RecalculateBounds();

        return mesh;
    }


    // 1. Visibility step
    // 2. Compression step
    // 3. Mesh generate step (mesh can be instantiated only in main thread, so the rest can be made in other threads)

    private FractureFace GenerateOptimalFaceX(int x, int y, int z, bool left, FractureVisibilityData[] tab, Vector3Int size)
    {
        // Grows a rectangle in the plane of constant x: along y while the next voxel still has the
        // side bit, then by whole z rows while every voxel in the row's y span has it. It returns
        // a zero-size default when the bit is already clear. Example: in a fully filled 1x3x2
        // grid, the Left face at (0,0,0) gets sizeY 3 and sizeZ 2, one face covering all six left
        // faces.
        FractureVisibilityData data = tab[Index(x, y, z)];
        Side side = left ? Side.Left : Side.Right;

        if ((data.Visibility & (byte)side) == 0)
            return default;

        byte sizeY = 1;
        byte sizeZ = 1;

        // Growth stops at the first voxel without the bit; empty voxels have no bits, so gaps and
        // the grid edge end the face.
        for (int i = y + 1; i < size.y; i++)
        {
            if (!IsCorrect(x, i, z, side, tab))
                break;
            sizeY += 1;
        }

        for (int i = z + 1; i < size.z; i++)
        {
            // A z row joins only if all sizeY voxels match, which keeps the face rectangular.
            bool rowCorrect = true;
            for (int j = y; j < y + sizeY; j++)
            {
                if (!IsCorrect(x, j, i, side, tab))
                {
                    rowCorrect = false;
                    break;
                }
            }
            if (!rowCorrect)
                break;
            sizeZ += 1;
        }

        sizeY = ClampFaceSize(sizeY);
        sizeZ = ClampFaceSize(sizeZ);

        // Clearing marks these voxel faces as consumed, so later cells in the scan hit the early
        // return for this side.
        for (int i = y; i < y + sizeY; i++)
        {
            for (int j = z; j < z + sizeZ; j++)
            {
                tab[Index(x, i, j)].ClearSide(side);
            }
        }


        FractureFace face = new FractureFace();
        face.Position = new byte3((byte)x, (byte)y, (byte)z);
        face.Size = new byte2(sizeY, sizeZ);
        face.Side = side;

        return face;
    }

    private FractureFace GenerateOptimalFaceY(int x, int y, int z, bool down, FractureVisibilityData[] tab, Vector3Int size)
    {
        // Same greedy merge for Down and Up faces in the plane of constant y: grows along x first,
        // then adds z rows; Size holds (width in x, depth in z).
        FractureVisibilityData data = tab[Index(x, y, z)];
        Side side = down ? Side.Down : Side.Up;

        if ((data.Visibility & (byte)side) == 0)
            return default;

        byte sizeX = 1;
        byte sizeZ = 1;

        for (int i = x + 1; i < size.x; i++)
        {
            if (!IsCorrect(i, y, z, side, tab))
                break;
            sizeX += 1;
        }

        for (int i = z + 1; i < size.z; i++)
        {
            bool rowCorrect = true;
            for (int j = x; j < x + sizeX; j++)
            {
                if (!IsCorrect(j, y, i, side, tab))
                {
                    rowCorrect = false;
                    break;
                }
            }
            if (!rowCorrect)
                break;
            sizeZ += 1;
        }

        sizeX = ClampFaceSize(sizeX);
        sizeZ = ClampFaceSize(sizeZ);

        for (int i = x; i < x + sizeX; i++)
        {
            for (int j = z; j < z + sizeZ; j++)
            {
                tab[Index(i, y, j)].ClearSide(side);
            }
        }


        FractureFace face = new FractureFace();
        face.Position = new byte3((byte)x, (byte)y, (byte)z);
        face.Size = new byte2(sizeX, sizeZ);
        face.Side = side;
        return face;
    }

    private FractureFace GenerateOptimalFaceZ(int x, int y, int z, bool back, FractureVisibilityData[] tab, Vector3Int size)
    {
        // Same greedy merge for Back and Forward faces in the plane of constant z: grows along x
        // first, then adds y rows; Size holds (width in x, height in y).
        FractureVisibilityData data = tab[Index(x, y, z)];
        Side side = back ? Side.Back : Side.Forward;

        if ((data.Visibility & (byte)side) == 0)
            return default;

        byte sizeX = 1;
        byte sizeY = 1;

        for (int i = x + 1; i < size.x; i++)
        {
            if (!IsCorrect(i, y, z, side, tab))
                break;
            sizeX += 1;
        }

        for (int i = y + 1; i < size.y; i++)
        {
            bool rowCorrect = true;
            for (int j = x; j < x + sizeX; j++)
            {
                if (!IsCorrect(j, i, z, side, tab))
                {
                    rowCorrect = false;
                    break;
                }
            }
            if (!rowCorrect)
                break;
            sizeY += 1;
        }

        sizeX = ClampFaceSize(sizeX);
        sizeY = ClampFaceSize(sizeY);

        for (int i = x; i < x + sizeX; i++)
        {
            for (int j = y; j < y + sizeY; j++)
            {
                tab[Index(i, j, z)].ClearSide(side);
            }
        }


        FractureFace face = new FractureFace();
        face.Position = new byte3((byte) x, (byte) y, (byte) z);
        face.Size = new byte2(sizeX, sizeY);
        face.Side = side;
        return face;
    }

    private bool IsCorrect(int x, int y, int z, Side side, FractureVisibilityData[] tab)
    {
        // True while the voxel still has the side bit; the callers' loop limits keep the
        // coordinates inside the grid.
        if ((tab[Index(x, y, z)].Visibility & (byte)side) == 0)
            return false;
        return true;
    }

    private byte ClampFaceSize(byte size)
    {
        return (byte) Mathf.Min(size, MaxFaceSize);
    }

    private List<FractureFace> GenerateFaces()
    {
        // Scans voxels in x, y, z order and requests all six merged faces at each filled voxel
        // with a visible side. Each request returns a new face or a zero-size default, and the
        // final FindAll drops the zero-size entries. Because merges clear bits in the shared
        // table, a voxel already covered by an earlier face adds nothing for that side.
        List<FractureFace> faces = new List<FractureFace>();

        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
        var tab = CalculateVisibility();
        stopwatch.Stop();

        stopwatch.Restart();
        for (int x = 0; x < _size.x; x++)
        {
            for (int y = 0; y < _size.y; y++)
            {
                for (int z = 0; z < _size.z; z++)
                {
                    // This copy reflects bits that earlier merges cleared, so a voxel whose faces
                    // are all consumed is skipped.
                    FractureVisibilityData data = tab[Index(x, y, z)];

                    if (data.Visibility == 0 || data.Value == 0)
                        continue;

                    faces.Add(GenerateOptimalFaceX(x, y, z, true, tab, _size));
                    faces.Add(GenerateOptimalFaceX(x, y, z, false, tab, _size));

                    faces.Add(GenerateOptimalFaceY(x, y, z, true, tab, _size));
                    faces.Add(GenerateOptimalFaceY(x, y, z, false, tab, _size));

                    faces.Add(GenerateOptimalFaceZ(x, y, z, true, tab, _size));
                    faces.Add(GenerateOptimalFaceZ(x, y, z, false, tab, _size));
                }
            }
        }
        stopwatch.Stop();

        return faces.FindAll(x => x.Size.x != 0 && x.Size.y != 0);
    }

    private FractureVisibilityData[] CalculateVisibility()
    {
        // Builds a table parallel to the grid. Each filled voxel gets its Value and a side bit for
        // every neighbour that is empty or outside the grid, while empty voxels keep 0 and 0.
        // Example: a lone voxel in a 1x1x1 grid gets all six bits.
        FractureVisibilityData[] tab = new FractureVisibilityData[_grid.Length];
        for (int i = 0; i < tab.Length; i++)
        {
            tab[i] = new FractureVisibilityData(0, 0);
        }

        for (int z = 0; z < _size.z; z++)
        {
            for (int y = 0; y < _size.y; y++)
            {
                for (int x = 0; x < _size.x; x++)
                {
                    int i = Index(x, y, z);
                    byte value = _grid[i];
                    if (value > 0)
                    {
                        ref FractureVisibilityData data = ref tab[i];
                        data.Value = value;

                        // The bound test comes first, so Index is only evaluated for a neighbour
                        // inside the grid on that axis.
                        if (x <= 0 || _grid[Index(x - 1, y, z)] == 0) // left
                            data.SetSide(Side.Left);
                        if (x + 1 >= _size.x || _grid[Index(x + 1, y, z)] == 0) // right
                            data.SetSide(Side.Right);

                        if (y <= 0 || _grid[Index(x, y - 1, z)] == 0) // down
                            data.SetSide(Side.Down);

                        if (y + 1 >= _size.y || _grid[Index(x, y + 1, z)] == 0) // up
                            data.SetSide(Side.Up);

                        if (z <= 0 || _grid[Index(x, y, z - 1)] == 0) // back
                            data.SetSide(Side.Back);

                        if (z + 1 >= _size.z || _grid[Index(x, y, z + 1)] == 0) // forward
                            data.SetSide(Side.Forward);
                    }
                }
            }
        }

        return tab;
    }

    private void InitializeArrays(int quadCount)
    {
        // Each quad needs 4 vertices and two triangles of 3 indices, so 10 quads give 40 vertices
        // and 60 indices.
        int vertsCount = quadCount * 4;
        int trisCount = quadCount * 2 * 3;
        _vertices = new Vector3[vertsCount];
        _triangles = new int[trisCount];
        _normals = new Vector3[vertsCount];
        _uvs = new Vector2[vertsCount];
        _colors = new Color32[vertsCount];
    }


    private int Index(int x, int y, int z)
    {
        // Flattens with x varying fastest, then y, then z; for size (4,3,2), voxel (1,2,1) maps to
        // 1 + 2*4 + 1*12 = 21.
        return x + y * _size.x + (z * _size.x * _size.y);
    }

    private void CreateUVs()
    {
        // Every quad gets the full 0..1 UV square whatever its size in voxels, in the same corner
        // order as the CreateVerts methods.
        _uvs[_vertexIndex] = new Vector2(0, 0);
        _uvs[_vertexIndex + 1] = new Vector2(1, 0);
        _uvs[_vertexIndex + 2] = new Vector2(1, 1);
        _uvs[_vertexIndex + 3] = new Vector2(0, 1);
    }

    private void CreateNormals(Vector3 normal)
    {
        // All four vertices share one flat normal, and quads never share vertices, so shading
        // stays per face.
        _normals[_vertexIndex] = normal;
        _normals[_vertexIndex + 1] = normal;
        _normals[_vertexIndex + 2] = normal;
        _normals[_vertexIndex + 3] = normal;
    }

    private void CreateVertsX(float x, float y, float z, float height, float depth)
    {
        // Corners of a quad in the plane x, spanning height along y and depth along z, in voxel
        // units times _scaleMultiplier; with scale 0.2, x=4 puts the plane at 0.8.
        _vertices[_vertexIndex] = new Vector3(x * _scaleMultiplier, (y) * _scaleMultiplier, z * _scaleMultiplier);
        _vertices[_vertexIndex + 1] = new Vector3(x * _scaleMultiplier, (y + height) * _scaleMultiplier, z * _scaleMultiplier);
        _vertices[_vertexIndex + 2] = new Vector3(x * _scaleMultiplier, (y + height) * _scaleMultiplier, (z + depth) * _scaleMultiplier);
        _vertices[_vertexIndex + 3] = new Vector3(x * _scaleMultiplier, y * _scaleMultiplier, (z + depth) * _scaleMultiplier);
    }

    private void CreateVertsY(float x, float y, float z, float width, float depth)
    {
        // Corners in the plane y, spanning width along x and depth along z.
        _vertices[_vertexIndex] = new Vector3(x * _scaleMultiplier, y * _scaleMultiplier, z * _scaleMultiplier);
        _vertices[_vertexIndex + 1] = new Vector3((x + width) * _scaleMultiplier, y * _scaleMultiplier, z * _scaleMultiplier);
        _vertices[_vertexIndex + 2] = new Vector3((x + width) * _scaleMultiplier, y * _scaleMultiplier, (z + depth) * _scaleMultiplier);
        _vertices[_vertexIndex + 3] = new Vector3(x * _scaleMultiplier, y * _scaleMultiplier, (z + depth) * _scaleMultiplier);
    }

    private void CreateVertsZ(float x, float y, float z, float width, float height)
    {
        // Corners in the plane z, spanning width along x and height along y.
        _vertices[_vertexIndex] = new Vector3(x * _scaleMultiplier, y * _scaleMultiplier, z * _scaleMultiplier);
        _vertices[_vertexIndex + 1] = new Vector3((x + width) * _scaleMultiplier, y * _scaleMultiplier, z * _scaleMultiplier);
        _vertices[_vertexIndex + 2] = new Vector3((x + width) * _scaleMultiplier, (y + height) * _scaleMultiplier, z * _scaleMultiplier);
        _vertices[_vertexIndex + 3] = new Vector3(x * _scaleMultiplier, (y + height) * _scaleMultiplier, z * _scaleMultiplier);
    }


    private void CreateLeftSlice(float x, float y, float z, float height, float depth)
    {
        // Left faces lie on the voxel's low-x plane, and their triangles wind opposite to
        // CreateRightSlice's so the two quads face opposite ways.
        CreateVertsX(x, y, z, height, depth);
        _triangles[_triangleIndex] = _vertexIndex + 3;
        _triangles[_triangleIndex + 1] = _vertexIndex + 2;
        _triangles[_triangleIndex + 2] = _vertexIndex;
        _triangles[_triangleIndex + 3] = _vertexIndex + 1;
        _triangles[_triangleIndex + 4] = _vertexIndex;
        _triangles[_triangleIndex + 5] = _vertexIndex + 2;
        CreateNormals(Vector3.left);
    }

    private void CreateRightSlice(float x, float y, float z, float height, float depth)
    {
        // Right faces sit one voxel further along x, on the high-x plane.
        CreateVertsX(x + 1f, y, z, height, depth);
        _triangles[_triangleIndex] = _vertexIndex;
        _triangles[_triangleIndex + 1] = _vertexIndex + 1;
        _triangles[_triangleIndex + 2] = _vertexIndex + 3;
        _triangles[_triangleIndex + 3] = _vertexIndex + 2;
        _triangles[_triangleIndex + 4] = _vertexIndex + 3;
        _triangles[_triangleIndex + 5] = _vertexIndex + 1;
        CreateNormals(Vector3.right);
    }

    private void CreateDownSlice(float x, float y, float z, float width, float depth)
    {
        // Down faces lie on the low-y plane and wind opposite to CreateUpSlice, whose plane is at
        // y+1.
        CreateVertsY(x, y, z, width, depth);
        _triangles[_triangleIndex] = _vertexIndex + 3;
        _triangles[_triangleIndex + 1] = _vertexIndex;
        _triangles[_triangleIndex + 2] = _vertexIndex + 2;
        _triangles[_triangleIndex + 3] = _vertexIndex + 1;
        _triangles[_triangleIndex + 4] = _vertexIndex + 2;
        _triangles[_triangleIndex + 5] = _vertexIndex;
        CreateNormals(Vector3.down);
    }

    private void CreateUpSlice(float x, float y, float z, float width, float depth)
    {
        CreateVertsY(x, y + 1f, z, width, depth);
        _triangles[_triangleIndex] = _vertexIndex;
        _triangles[_triangleIndex + 1] = _vertexIndex + 3;
        _triangles[_triangleIndex + 2] = _vertexIndex + 1;
        _triangles[_triangleIndex + 3] = _vertexIndex + 2;
        _triangles[_triangleIndex + 4] = _vertexIndex + 1;
        _triangles[_triangleIndex + 5] = _vertexIndex + 3;
        CreateNormals(Vector3.up);
    }

    private void CreateBackSlice(float x, float y, float z, float width, float height)
    {
        // Back faces lie on the low-z plane and wind opposite to CreateForwardSlice, whose plane
        // is at z+1.
        CreateVertsZ(x, y, z, width, height);
        _triangles[_triangleIndex] = _vertexIndex;
        _triangles[_triangleIndex + 1] = _vertexIndex + 3;
        _triangles[_triangleIndex + 2] = _vertexIndex + 2;
        _triangles[_triangleIndex + 3] = _vertexIndex + 2;
        _triangles[_triangleIndex + 4] = _vertexIndex + 1;
        _triangles[_triangleIndex + 5] = _vertexIndex;
        CreateNormals(Vector3.back);
    }

    private void CreateForwardSlice(float x, float y, float z, float width, float height)
    {
        CreateVertsZ(x, y, z + 1f, width, height);
        _triangles[_triangleIndex] = _vertexIndex + 1;
        _triangles[_triangleIndex + 1] = _vertexIndex + 2;
        _triangles[_triangleIndex + 2] = _vertexIndex;
        _triangles[_triangleIndex + 3] = _vertexIndex + 3;
        _triangles[_triangleIndex + 4] = _vertexIndex;
        _triangles[_triangleIndex + 5] = _vertexIndex + 2;
        CreateNormals(Vector3.forward);
    }

    private void CreateSlice(FractureFace face)
    {
        // Passes Size as the two in-plane extents in the order each GenerateOptimalFace method
        // stored them, then writes UVs and advances the cursors by one quad.
        byte3 pos = face.Position;
        byte2 size = face.Size;

        switch (face.Side)
        {
            case Side.Left:
                CreateLeftSlice(pos.x, pos.y, pos.z, size.x, size.y);
                break;
            case Side.Right:
                CreateRightSlice(pos.x, pos.y, pos.z, size.x, size.y);
                break;
            case Side.Down:
                CreateDownSlice(pos.x, pos.y, pos.z, size.x, size.y);
                break;
            case Side.Up:
                CreateUpSlice(pos.x, pos.y, pos.z, size.x, size.y);
                break;
            case Side.Back:
                CreateBackSlice(pos.x, pos.y, pos.z, size.x, size.y);
                break;
            case Side.Forward:
                CreateForwardSlice(pos.x, pos.y, pos.z, size.x, size.y);
                break;
            default:
                break;
        }

        CreateUVs();
        _vertexIndex += 4;
        _triangleIndex += 6;
    }

    /// <summary>
    /// Per-voxel scratch entry used while merging faces.
    /// </summary>
    private struct FractureVisibilityData
    {
        /// <summary>
        /// Bit mask of Side values whose faces are exposed and not yet merged into a face.
        /// </summary>
        public byte Visibility;
        /// <summary>
        /// The voxel's grid byte; 0 means empty.
        /// </summary>
        public byte Value;

        public FractureVisibilityData(byte visibility, byte value)
        {
            Visibility = visibility;
            Value = value;
        }

        public void SetSide(Side side)
        {
            // Sets the Side value's bit; setting it twice has no extra effect.
            Visibility |= ((byte)side);
        }

        public void ClearSide(Side side)
        {
            // Clears only that side's bit and leaves the other sides set.
            Visibility &= (byte)~((byte)side);
        }
    }

    /// <summary>
    /// Buffers produced by GenerateMeshData, with lengths fixed by the face count.
    /// </summary>
    private class VoxelFractureMeshingResult
    {
        public Vector3[] Vertices;
        public Color32[] Colors;
        public int[] Triangles;
        public Vector3[] Normals;
        public Vector2[] Uvs;
        /// <summary>
        /// The merged faces, in the order their quads were written.
        /// </summary>
        public FractureFace[] Faces;
    }
}
