/*
 * Builds a voxel mesh by scheduling a chain of Burst jobs and collecting the result later.
 * TestGenerate0 copies the grid into native memory, then chains per-cell visibility, per-slice
 * face generation along X, Y and Z, a mesh data preparation step and a per-slice vertex step,
 * returning the final handle. Once that handle completes, GetResult turns the native lists into a
 * Mesh, disposes every native buffer and wraps the mesh with the stored grid data in a new
 * DestructibleVoxelObject. The fields carry this state between the two calls, so each instance
 * serves one generation.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;
using Exterminator;

public class FullParallelDestructibleVoxelObjectGenerator
{
    /// <summary>
    /// Above this many vertices GenerateMesh switches the mesh to 32-bit indices, since the default
    /// 16-bit format cannot address more than 65,536 vertices.
    /// </summary>
    public const int MaxVertexCount = 64000;
    
    private NativeList<Vector3> _vertices;
    private NativeList<int> _triangles;
    private NativeList<Vector3> _normals;
    private NativeList<Vector3> _uvs;

    private float _scaleMultiplier = 0.2f;
    private byte[] _grid;
    private Vector3Int _size;
    private Vector3Int _offset;
    private Vector3Int _originalGridSize;
    private Material _material;

    private NativeArray<FractureVisibilityData> _parallelVisibility;
    private NativeArray<byte> _parallelGrid;
    private NativeArray<int> _parallelCounters;
    private NativeArray<FractureFace> _parallelFaces;
    
    /// <summary>
    /// The mesh is built before disposal because it reads the vertex, triangle, normal and UV
    /// lists.
    /// </summary>
    public DestructibleVoxelObject GetResult()
    {
        Mesh mesh = GenerateMesh();

        _parallelGrid.Dispose();
        _parallelCounters.Dispose();
        _parallelFaces.Dispose();
        _parallelVisibility.Dispose();

        _vertices.Dispose();
        _triangles.Dispose();
        _normals.Dispose();
        _uvs.Dispose();
        
        DestructibleVoxelObject voxelObject = ScriptableObject.CreateInstance<DestructibleVoxelObject>();
        voxelObject.Grid = _grid;
        voxelObject.Size = _size;
        voxelObject.Offset = _offset;
        voxelObject.OriginalGridSize = _originalGridSize;
        voxelObject.ScaleMultiplier = _scaleMultiplier;
        voxelObject.Mesh = mesh;
        voxelObject.Material = _material;
        
        return voxelObject;
    }

    public JobHandle? TestGenerate0(byte[] grid, Vector3Int size, Vector3Int offset, Vector3Int originalGridSize,
        float scaleMultiplier, Material material)
    {
        // An all-zero or zero-length grid schedules nothing and leaves the fields unset, so
        // GetResult must not be called for it.
        if (IsGridEmpty(grid))
        {
            return null;
        }
        
        _grid = grid;
        _size = size;
        _offset = offset;
        _originalGridSize = originalGridSize;
        _scaleMultiplier = scaleMultiplier;
        // Each result gets its own copy of the material.
        _material = GameObject.Instantiate(material);
        
        // The NativeArray constructor copies the managed grid, so the jobs work on that copy and
        // the byte array is only kept for the result.
        _parallelGrid = new NativeArray<byte>(_grid, Allocator.TempJob);
        _parallelVisibility = new NativeArray<FractureVisibilityData>(_grid.Length, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
        int maxSide = Mathf.Max(_size.x, _size.y, _size.z);
        // Upper bound on faces in one slice: for size (2, 3, 4), (6 + 8 + 12) · 2 = 52, so with
        // maxSide 4 there are 4 counters and 208 face slots, one block of 52 per slice index.
        int maxFaceCount = (_size.x * _size.y + _size.x * _size.z + _size.y * _size.z) * 2;
        _parallelCounters = new NativeArray<int>(maxSide, Allocator.TempJob, NativeArrayOptions.ClearMemory);
        _parallelFaces = new NativeArray<FractureFace>(maxSide * maxFaceCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
        
        _vertices = new NativeList<Vector3>(Allocator.TempJob);
        _triangles = new NativeList<int>(Allocator.TempJob);
        _normals = new NativeList<Vector3>(Allocator.TempJob);
        _uvs = new NativeList<Vector3>(Allocator.TempJob);
        
        var calculateVisibilityHandle = new CalculateVisibilityParallelJob()
        {
            Size = _size,
            Grid = _parallelGrid,
            Visibility = _parallelVisibility,
        }.Schedule(_grid.Length, 4096);


        // The X, Y and Z face jobs share the same Counters and Faces arrays, so each depends on
        // the previous rather than running side by side; each runs one iteration per slice along
        // its axis.
        var generateFacesXHandle = new GenerateOptimalFacesParallelJob()
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.X,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = _parallelCounters,
            Faces = _parallelFaces
        }.Schedule(_size.x, 1, calculateVisibilityHandle);
        
        var generateFacesYHandle = new GenerateOptimalFacesParallelJob()
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.Y,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = _parallelCounters,
            Faces = _parallelFaces
        }.Schedule(_size.y, 1, generateFacesXHandle);
        
        var generateFacesZHandle = new GenerateOptimalFacesParallelJob()
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.Z,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = _parallelCounters,
            Faces = _parallelFaces
        }.Schedule(_size.z, 1, generateFacesYHandle);
        

        var prepareMeshDataJobHandle = new PrepareMeshDataJob()
        {
            Counters = _parallelCounters,
            Vertices = _vertices,
            Triangles = _triangles,
            Normals = _normals,
            Uvs = _uvs
        }.Schedule(generateFacesZHandle);


        // Runs over maxSide slice indices, covering the longest axis, and its handle ends the
        // chain that callers complete.
        var slicesHandle = new CreateSlicesJob2()
        {
            GridSize = _size,
            ScaleMultiplier = _scaleMultiplier,
            IndexToOffsetMultiplier = maxFaceCount,
            Counters = _parallelCounters,
            Faces = _parallelFaces,

            Vertices = _vertices,
            Triangles = _triangles,
            Normals = _normals,
            Uvs = _uvs
        }.Schedule(maxSide, 4, prepareMeshDataJobHandle);
        
        return slicesHandle;
    }

    private Mesh GenerateMesh()
    {
        Mesh mesh = new Mesh();

        if (_vertices.Length > MaxVertexCount)
        {
            mesh.indexFormat = IndexFormat.UInt32;
        }

        mesh.SetVertices(_vertices.AsArray());
        mesh.SetIndices(_triangles.AsArray(), MeshTopology.Triangles, 0);
        mesh.SetNormals(_normals.AsArray());
        mesh.SetUVs(0, _uvs.AsArray());

        return mesh;
    }
    
    private bool IsGridEmpty(byte[] grid)
    {
        for (int i = 0; i < grid.Length; i++)
        {
            if (grid[i] != 0)
            {
                return false;
            }
        }

        return true;
    }

    private int Index(int x, int y, int z)
    {
        return x + y * _size.x + z * _size.x * _size.y;
    }
}

/// <summary>
/// Wraps Physics.BakeMesh so collider data for the mesh with instance ID MeshId can be baked inside
/// a job; Convex selects a convex bake.
/// </summary>
[BurstCompile]
public struct BakeMeshJob : IJob
{
    public int MeshId;
    public bool Convex;

    public void Execute()
    {
        Physics.BakeMesh(MeshId, Convex);
    }
}

/// <summary>
/// For each cell, records its value and which of its six faces border an empty cell or the grid
/// edge; empty cells get a zeroed entry. Each Execute writes only its own Visibility slot, while
/// Grid is read-only so neighbours can be read from any thread.
/// </summary>
[BurstCompile]
public struct CalculateVisibilityParallelJob : IJobParallelFor
{
    public Vector3Int Size;
    [ReadOnly]
    public NativeArray<byte> Grid;
    public NativeArray<FractureVisibilityData> Visibility;

    private int Index(int x, int y, int z)
    {
        return x + y * Size.x + z * Size.x * Size.y;
    }

    public void Execute(int index)
    {
        var value = Grid[index];
        var visibilityData = new FractureVisibilityData(0, 0);
        if (value > 0)
        {
            visibilityData.Value = value;
            // Inverse of Index: with Size (4, 4, 4), index 57 gives x = 57 % 4 = 1, y = 14 % 4 =
            // 2, z = 57 / 16 = 3.
            int x = index % Size.x;
            int y = (index / (Size.x)) % Size.y;
            int z = (index / (Size.x * Size.y));
            // Bounds are checked before the neighbour is read, so faces on the grid edge count as
            // visible without reading outside the array.
            if (x <= 0 || Grid[Index(x - 1, y, z)] == 0)
            {
                visibilityData.SetSide(Side.Left);
            }
            if (x + 1 >= Size.x || Grid[Index(x + 1, y, z)] == 0)
            {
                visibilityData.SetSide(Side.Right);
            }

            if (y <= 0 || Grid[Index(x, y - 1, z)] == 0)
            {
                visibilityData.SetSide(Side.Down);
            }
            if (y + 1 >= Size.y || Grid[Index(x, y + 1, z)] == 0)
            {
                visibilityData.SetSide(Side.Up);
            }

            if (z <= 0 || Grid[Index(x, y, z - 1)] == 0)
            {
                visibilityData.SetSide(Side.Back);
            }
            if (z + 1 >= Size.z || Grid[Index(x, y, z + 1)] == 0)
            {
                visibilityData.SetSide(Side.Forward);
            }
        }

        Visibility[index] = visibilityData;
    }
}
