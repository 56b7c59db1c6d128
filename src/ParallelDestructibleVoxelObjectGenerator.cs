/*
 * Turns a byte voxel grid, where 0 is empty and other values are material ids, into a Unity mesh
 * and optional data objects. Each public entry point stores the grid, size and scale in fields and
 * runs CalculateVisibilityParallelJob into _parallelVisibility. It then runs
 * GenerateOptimalFacesParallelJob once per axis into per-slice face regions, compacts them, and
 * runs CreateSlicesJob to fill the vertex, index, normal and UV fields that GenerateMesh() copies
 * into a Mesh. The native arrays are TempJob allocations that each call creates and disposes, so
 * these steps must run in order and calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using Exterminator;

public class ParallelDestructibleVoxelObjectGenerator
{
    public class GenerationAsyncResult
    {
        public bool IsCompleted;
        public DestructibleVoxelObject DestructibleVoxelObject;
    }

    /// <summary>
    /// Vertex count above which GenerateMesh switches to 32-bit indices. 16-bit indices only reach
    /// 65535, and at four vertices per face this limit is 16000 faces.
    /// </summary>
    public const int MaxVertexCount = 64000;

    /// <summary>
    /// Mesh buffers filled by CreateSlicesJob and read by GenerateMesh(). Each caller disposes them
    /// right after the mesh is built.
    /// </summary>
    private NativeArray<Vector3> _vertices;
    private NativeArray<int> _triangles;
    private NativeArray<Vector3> _normals;
    private NativeArray<Vector3> _uvs;

    /// <summary>
    /// Input of the latest call. Index, the colour fill-up and GenerateFractures read these, so
    /// they always use the dimensions from that same call.
    /// </summary>
    private byte[] _grid;
    private Vector3Int _size;
    private Material _material;

    /// <summary>
    /// Voxel edge length in mesh units; it also scales the fracture noise frequency.
    /// </summary>
    private float _scaleMultiplier = 0.2f;

    /// <summary>
    /// Per-voxel visibility written by CalculateVisibilityParallelJob and read by all three face
    /// jobs; each caller disposes it once the faces are built.
    /// </summary>
    private NativeArray<FractureVisibilityData> _parallelVisibility;

    /// <summary>
    /// Runs the same pipeline as GenerateFaces and GenerateSlices, but inlined, and it chains the
    /// visibility job and the three face jobs through one JobHandle so they run back to back under
    /// a single Complete. Returns null for an all-zero grid. It does not bake the mesh, set shader
    /// vectors, or build fractures or a texture.
    /// </summary>
    public DestructibleVoxelObject TestGenerate0(byte[] grid, Vector3Int size, Vector3Int offset, Vector3Int originalGridSize, float scaleMultiplier, Material material)
    {
        if (IsGridEmpty(grid))
        {
            return null;
        }

        _grid = grid;
        _size = size;
        _scaleMultiplier = scaleMultiplier;
        _material = UnityEngine.Object.Instantiate(material);

        NativeArray<byte> nativeGrid = new NativeArray<byte>(_grid, Allocator.TempJob);
        _parallelVisibility = new NativeArray<FractureVisibilityData>(_grid.Length, Allocator.TempJob);

        var job = new CalculateVisibilityParallelJob
        {
            Size = _size,
            Grid = nativeGrid,
            Visibility = _parallelVisibility
        };
        // Batch size is 4096 voxels. The returned handle becomes the X face job's dependency, so
        // no face job reads visibility before it is written.
        var handle = job.Schedule(_grid.Length, 4096, default);

        // Faces
        int maxSideLength = Mathf.Max(_size.x, _size.y, _size.z);
        // Stride of each slice's region in the faces buffer: twice the sum of the three face areas
        // of the box. For size (4,3,2) this is (12+8+6)*2 = 52, and with maxSideLength 4 the
        // buffer holds 208 entries.
        int maxFaceCount = (_size.x * _size.y + _size.x * _size.z + _size.y * _size.z) * 2;

        // Zeroed because the face jobs count into it. Its length covers the largest slice count of
        // any axis, so one array serves the X, Y and Z jobs.
        NativeArray<int> counters = new NativeArray<int>(maxSideLength, Allocator.TempJob, NativeArrayOptions.ClearMemory);
        NativeArray<FractureFace> faces = new NativeArray<FractureFace>(maxSideLength * maxFaceCount, Allocator.TempJob);

        var xJob = new GenerateOptimalFacesParallelJob
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.X,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = counters,
            Faces = faces
        };
        // One work item per slice along the axis. Chaining the handle keeps the three axes
        // sequential, since they all write the same counters and faces arrays.
        handle = xJob.Schedule(_size.x, 1, handle);

        var yJob = new GenerateOptimalFacesParallelJob
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.Y,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = counters,
            Faces = faces
        };
        handle = yJob.Schedule(_size.y, 1, handle);


        var zJob = new GenerateOptimalFacesParallelJob
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.Z,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = counters,
            Faces = faces
        };

        handle = zJob.Schedule(_size.z, 1, handle);
        handle.Complete();

        var counterArray = counters.ToArray();
        var counterSum = counterArray.Sum();
        NativeArray<FractureFace> optimized = new NativeArray<FractureFace>(counterSum, Allocator.TempJob);
        int counter = 0;
        // Compacts the per-slice regions, each starting at i * maxFaceCount, into one dense array
        // in slice order.
        for (int i = 0; i < counterArray.Length; i++)
        {
            var count = counterArray[i];
            if (count > 0)
            {
                // With maxFaceCount 52 and counters [3,0,5,0], this copies 3 faces from index 0 to
                // index 0 and 5 faces from index 104 to index 3, giving 8 faces.
                NativeArray<FractureFace>.Copy(faces, i * maxFaceCount, optimized, counter, count);
                counter += count;
            }
        }

        // Once compacted, only optimized is needed, and it feeds CreateSlicesJob.
        nativeGrid.Dispose();
        counters.Dispose();
        faces.Dispose();
        _parallelVisibility.Dispose();

        int facesCount = optimized.Length;
        // Each face becomes a quad of 4 vertices and 2 triangles (6 indices); 100 faces, for
        // example, need 400 vertices and 600 indices.
        int verticesCount = facesCount * 4;
        int indicesCount = facesCount * 2 * 3;

        _vertices = new NativeArray<Vector3>(verticesCount, Allocator.TempJob);
        _triangles = new NativeArray<int>(indicesCount, Allocator.TempJob);
        _normals = new NativeArray<Vector3>(verticesCount, Allocator.TempJob);
        _uvs = new NativeArray<Vector3>(verticesCount, Allocator.TempJob);

        var createQuadsJob = new CreateSlicesJob
        {
            GridSize = _size,
            ScaleMultiplier = _scaleMultiplier,

            Faces = optimized,

            Vertices = _vertices,
            Triangles = _triangles,
            Normals = _normals,
            Uvs = _uvs
        };

        // One work item per face. ScheduleBatchedJobs starts the workers before Complete blocks on
        // them.
        handle = createQuadsJob.Schedule(facesCount, 4096, default);
        JobHandle.ScheduleBatchedJobs();
        handle.Complete();
        optimized.Dispose();

        Mesh mesh = GenerateMesh();
        _vertices.Dispose();
        _triangles.Dispose();
        _normals.Dispose();
        _uvs.Dispose();

        DestructibleVoxelObject destructibleVoxelObject = ScriptableObject.CreateInstance<DestructibleVoxelObject>();
        destructibleVoxelObject.Grid = grid;
        destructibleVoxelObject.Size = size;
        destructibleVoxelObject.Offset = offset;
        destructibleVoxelObject.OriginalGridSize = originalGridSize;
        destructibleVoxelObject.ScaleMultiplier = scaleMultiplier;
        destructibleVoxelObject.Mesh = mesh;
        destructibleVoxelObject.Material = _material;

        return destructibleVoxelObject;
    }

    /// <summary>
    /// Main entry point. It builds the mesh, optionally bakes it as non-convex, and sets _Offset
    /// and _SizeScale on a copied material. It can also add fractures and, when a palette is given,
    /// build a point-sampled 3D colour texture. Returns null for an all-zero grid. The grid layout
    /// is assumed to be size.x*size.y*size.z with x fastest, matching Index.
    /// </summary>
    public DestructibleVoxelObject GenerateDestructibleVoxelObject(byte[] grid, Vector3Int size, Vector3Int offset, Vector3Int originalGridSize, float scaleMultiplier, Material material, bool generateFractures, Color32[] palette, bool bakeMesh)
    {
        if (IsGridEmpty(grid))
        {
            return null;
        }

        _grid = grid;
        _size = size;
        _scaleMultiplier = scaleMultiplier;
        // A copy of the material, so the SetVector and SetTexture calls below change only this
        // object and not the shared asset.
        _material = UnityEngine.Object.Instantiate(material);

        GenerateVisibilityData();
        NativeArray<FractureFace> faces = GenerateFaces();
        // Visibility is only needed by the face jobs; faces is disposed once CreateSlicesJob has
        // consumed it.
        _parallelVisibility.Dispose();

        GenerateSlices(faces);
        faces.Dispose();

        Mesh mesh = GenerateMesh();
        _vertices.Dispose();
        _triangles.Dispose();
        _normals.Dispose();
        _uvs.Dispose();

        // Bakes with Convex false, whereas GenerateMesh(byte[]...) and GenerateFractureTemplate
        // bake with Convex true.
        if (bakeMesh)
        {
            var job = new BakeMeshJob
            {
                MeshId = mesh.GetInstanceID(),
                Convex = false
            };

            var handle = job.Schedule();
            JobHandle.ScheduleBatchedJobs();
            handle.Complete();
        }

        DestructibleVoxelObject destructibleVoxelObject = ScriptableObject.CreateInstance<DestructibleVoxelObject>();
        destructibleVoxelObject.Grid = grid;
        destructibleVoxelObject.Size = size;
        destructibleVoxelObject.Offset = offset;
        destructibleVoxelObject.OriginalGridSize = originalGridSize;
        destructibleVoxelObject.ScaleMultiplier = scaleMultiplier;
        destructibleVoxelObject.Mesh = mesh;
        destructibleVoxelObject.Material = _material;

        // Places this sub-grid inside the original grid in normalized units. On an axis where size
        // is 10, offset is 20 and the original is 40, _SizeScale is 0.25 and _Offset is 0.5.
        Vector4 sizeScale = new Vector4((float)size.x / originalGridSize.x, (float)size.y / originalGridSize.y, (float)size.z / originalGridSize.z, 1);
        Vector4 offsetV = new Vector4((float)offset.x / originalGridSize.x, (float)offset.y / originalGridSize.y, (float)offset.z / originalGridSize.z, 0);
        _material.SetVector("_Offset", offsetV);
        _material.SetVector("_SizeScale", sizeScale);

        if (generateFractures)
        {
            // Runs after the fields hold this call's grid, size and scale, which GenerateFractures
            // reads.
            var fractures = GenerateFractures(palette);
            destructibleVoxelObject.Fractures = fractures;
        }

        // Without a palette no texture is made, and the copied material keeps its own _BaseMap.
        if (palette != null)
        {
            Texture3D materialMap = new Texture3D(size.x, size.y, size.z, TextureFormat.RGBA32, false);
            materialMap.filterMode = FilterMode.Point;
            materialMap.wrapMode = TextureWrapMode.Clamp;

            int gridLength = size.x * size.y * size.z;
            var colorMap = new Color32[gridLength];
            // Linear index i follows the x-fastest, then y, then z order of Index, which is the
            // pixel order SetPixels32 uses for a Texture3D. Id 0 maps to transparent.
            for (int i = 0; i < gridLength; i++)
            {
                byte materialId = grid[i];
                if (materialId != 0)
                {
                    // The palette is indexed by material id, so it needs an entry for every id
                    // present in the grid.
                    colorMap[i] = palette[materialId];
                }
                else
                {
                    colorMap[i] = Color.clear;
                }
            }

            // A copy, so the grid stored on the result keeps its zeros while empty cells are
            // filled here.
            byte[] filtered = grid.ToArray();

            // Four dilation passes. Each empty cell takes the id and colour of the first solid
            // neighbour found in the order -x, +x, -y, +y, -z, +z. Because filtered is updated in
            // place, a cell filled earlier in a pass can seed later cells in the same pass, so
            // colour can spread more than four cells along increasing x, y or z. Only the colour
            // map changes; the mesh is unaffected.
            for (int fillup = 0; fillup < 4; fillup++)
            {
                for (int x = 0; x < size.x; x++)
                {
                    for (int y = 0; y < size.y; y++)
                    {
                        for (int z = 0; z < size.z; z++)
                        {
                            int currentIndex = Index(x, y, z);
                            byte materialId = filtered[currentIndex];
                            if (materialId != 0)
                            {
                                continue;
                            }
                            if (x - 1 >= 0)
                            {
                                var index = Index(x - 1, y, z);
                                materialId = filtered[index];
                                if (materialId != 0)
                                {
                                    filtered[currentIndex] = materialId;
                                    colorMap[currentIndex] = palette[materialId];
                                    continue;
                                }
                            }
                            if (x + 1 < _size.x)
                            {
                                var index = Index(x + 1, y, z);
                                materialId = filtered[index];
                                if (materialId != 0)
                                {
                                    filtered[currentIndex] = materialId;
                                    colorMap[currentIndex] = palette[materialId];
                                    continue;
                                }
                            }
                            if (y - 1 >= 0)
                            {
                                var index = Index(x, y - 1, z);
                                materialId = filtered[index];
                                if (materialId != 0)
                                {
                                    filtered[currentIndex] = materialId;
                                    colorMap[currentIndex] = palette[materialId];
                                    continue;
                                }
                            }
                            if (y + 1 < _size.y)
                            {
                                var index = Index(x, y + 1, z);
                                materialId = filtered[index];
                                if (materialId != 0)
                                {
                                    filtered[currentIndex] = materialId;
                                    colorMap[currentIndex] = palette[materialId];
                                    continue;
                                }
                            }
                            if (z - 1 >= 0)
                            {
                                var index = Index(x, y, z - 1);
                                materialId = filtered[index];
                                if (materialId != 0)
                                {
                                    filtered[currentIndex] = materialId;
                                    colorMap[currentIndex] = palette[materialId];
                                    continue;
                                }
                            }
                            if (z + 1 < _size.z)
                            {
                                var index = Index(x, y, z + 1);
                                materialId = filtered[index];
                                if (materialId != 0)
                                {
                                    filtered[currentIndex] = materialId;
                                    colorMap[currentIndex] = palette[materialId];
                                    continue;
                                }
                            }
                        }
                    }
                }
            }

            materialMap.SetPixels32(colorMap);
            // Uploads to the GPU without mipmaps. Point filtering and clamp keep each voxel's
            // colour from blending with its neighbours or wrapping across edges.
            materialMap.Apply(false);

            destructibleVoxelObject.Texture = materialMap;
            destructibleVoxelObject.Material.SetTexture("_BaseMap", materialMap);
        }

        return destructibleVoxelObject;
    }

    /// <summary>
    /// Builds only a Mesh, bakes it with Convex true and returns it, or returns null for an
    /// all-zero grid. It leaves _material unchanged.
    /// </summary>
    public Mesh GenerateMesh(byte[] grid, Vector3Int size, float scaleMultiplier)
    {
        if (IsGridEmpty(grid))
        {
            return null;
        }

        _grid = grid;
        _size = size;
        _scaleMultiplier = scaleMultiplier;
        GenerateVisibilityData();
        NativeArray<FractureFace> faces = GenerateFaces();
        _parallelVisibility.Dispose();

        GenerateSlices(faces);
        faces.Dispose();


        Mesh mesh = GenerateMesh();
        _vertices.Dispose();
        _triangles.Dispose();
        _normals.Dispose();
        _uvs.Dispose();

        var job = new BakeMeshJob
        {
            MeshId = mesh.GetInstanceID(),
            Convex = true
        };

        var handle = job.Schedule();
        handle.Complete();

        return mesh;
    }

    /// <summary>
    /// Works like GenerateMesh(byte[]...), but wraps the mesh in a new VoxelObjectFractureTemplate
    /// that receives the caller's material itself rather than a copy.
    /// </summary>
    public VoxelObjectFractureTemplate GenerateFractureTemplate(byte[] grid, Vector3Int size, Vector3Int offset, float scaleMultiplier, Material material)
    {
        if (IsGridEmpty(grid))
        {
            return null;
        }

        _grid = grid;
        _size = size;
        _scaleMultiplier = scaleMultiplier;
        GenerateVisibilityData();
        NativeArray<FractureFace> faces = GenerateFaces();
        _parallelVisibility.Dispose();

        GenerateSlices(faces);
        faces.Dispose();

        Mesh mesh = GenerateMesh();
        _vertices.Dispose();
        _triangles.Dispose();
        _normals.Dispose();
        _uvs.Dispose();

        var job = new BakeMeshJob
        {
            MeshId = mesh.GetInstanceID(),
            Convex = true
        };

        var handle = job.Schedule();
        handle.Complete();

        VoxelObjectFractureTemplate voxelObjectFracture = ScriptableObject.CreateInstance<VoxelObjectFractureTemplate>();
        voxelObjectFracture.Grid = grid;
        voxelObjectFracture.Size = size;
        voxelObjectFracture.ScaleMultiplier = scaleMultiplier;
        voxelObjectFracture.Material = material;
        voxelObjectFracture.Mesh = mesh;
        return voxelObjectFracture;
    }

    /// <summary>
    /// Allocates the four mesh buffers as fields, sized at 4 vertices and 6 indices per face, and
    /// fills them with CreateSlicesJob. The caller must then call GenerateMesh() and dispose the
    /// buffers; faces stays owned by the caller.
    /// </summary>
    private void GenerateSlices(NativeArray<FractureFace> faces)
    {
        int faceCount = faces.Length;
        int vertexCount = faceCount * 4;
        int indicesCount = faceCount * 2 * 3;

        _vertices = new NativeArray<Vector3>(vertexCount, Allocator.TempJob);
        _triangles = new NativeArray<int>(indicesCount, Allocator.TempJob);
        _normals = new NativeArray<Vector3>(vertexCount, Allocator.TempJob);
        _uvs = new NativeArray<Vector3>(vertexCount, Allocator.TempJob);
        var createQuadsJob = new CreateSlicesJob
        {
            GridSize = _size,
            ScaleMultiplier = _scaleMultiplier,

            Faces = faces,

            Vertices = _vertices,
            Triangles = _triangles,
            Normals = _normals,
            Uvs = _uvs
        };

        // Completes immediately, so faces can be disposed as soon as this returns.
        var handle = createQuadsJob.Schedule(faceCount, 4096, default);
        handle.Complete();
    }

    /// <summary>
    /// Reads the buffer fields, so it only works between the slice job and the disposals that
    /// follow it. Above MaxVertexCount vertices it switches to 32-bit indices; 20000 faces, for
    /// example, give 80000 vertices.
    /// </summary>
    private Mesh GenerateMesh()
    {
        Mesh mesh = new Mesh();
        if (_vertices.Length > MaxVertexCount)
        {
            mesh.indexFormat = IndexFormat.UInt32;
        }
        mesh.SetVertices(_vertices);
        mesh.SetIndices(_triangles, MeshTopology.Triangles, 0);
        mesh.SetNormals(_normals);
        mesh.SetUVs(0, _uvs);
        return mesh;
    }

    /// <summary>
    /// Copies _grid into a TempJob array for the job and disposes that copy after Complete.
    /// _parallelVisibility stays allocated for GenerateFaces, and the caller must dispose it.
    /// </summary>
    private void GenerateVisibilityData()
    {
        NativeArray<byte> nativeGrid = new NativeArray<byte>(_grid, Allocator.TempJob);
        _parallelVisibility = new NativeArray<FractureVisibilityData>(_grid.Length, Allocator.TempJob);

        var job = new CalculateVisibilityParallelJob
        {
            Size = _size,
            Grid = nativeGrid,
            Visibility = _parallelVisibility
        };

        var handle = job.Schedule(_grid.Length, 4096, default);
        handle.Complete();
        nativeGrid.Dispose();
    }

    /// <summary>
    /// Runs the X, Y and Z face jobs one after another, completing each before scheduling the next,
    /// then compacts the per-slice regions into one array in slice order. _parallelVisibility must
    /// still be allocated, and the caller must dispose the returned TempJob array.
    /// </summary>
    private NativeArray<FractureFace> GenerateFaces()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        int maxSideLength = Mathf.Max(_size.x, _size.y, _size.z);
        int maxFaceCount = (_size.x * _size.y + _size.x * _size.z + _size.y * _size.z) * 2;

        NativeArray<int> counters = new NativeArray<int>(maxSideLength, Allocator.TempJob, NativeArrayOptions.ClearMemory);
        NativeArray<FractureFace> faces = new NativeArray<FractureFace>(maxSideLength * maxFaceCount, Allocator.TempJob);

        var xJob = new GenerateOptimalFacesParallelJob
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.X,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = counters,
            Faces = faces
        };
        var handle = xJob.Schedule(_size.x, 1, default);
        handle.Complete();

        var yJob = new GenerateOptimalFacesParallelJob
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.Y,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = counters,
            Faces = faces
        };
        handle = yJob.Schedule(_size.y, 1, default);
        handle.Complete();


        var zJob = new GenerateOptimalFacesParallelJob
        {
            Direction = GenerateOptimalFacesParallelJob.FaceDirection.Z,
            Size = _size,
            IndexToOffsetMultiplier = maxFaceCount,
            Visibility = _parallelVisibility,
            Counters = counters,
            Faces = faces
        };

        handle = zJob.Schedule(_size.z, 1, default);
        handle.Complete();
        sw.Stop();

        sw.Restart();
        // Each counter holds how many faces its slice region filled, so their sum is the exact
        // length of the result.
        var counterArray = counters.ToArray();
        var counterSum = counterArray.Sum();
        NativeArray<FractureFace> optimized = new NativeArray<FractureFace>(counterSum, Allocator.TempJob);
        int counter = 0;
        for (int i = 0; i < counterArray.Length; i++)
        {
            var count = counterArray[i];
            if (count > 0)
            {
                NativeArray<FractureFace>.Copy(faces, i * maxFaceCount, optimized, counter, count);
                counter += count;
            }
        }
        counters.Dispose();
        faces.Dispose();
        sw.Stop();

        return optimized;
    }

    /// <summary>
    /// Splits the solid voxels into fractures using cellular noise: voxels with the same cell value
    /// form one fracture. The seed is fixed, so the same grid, size and scale give the same split.
    /// Each fracture gets its bounding box, local positions, rubble counts per colour, neighbour
    /// indices and a Stable flag.
    /// </summary>
    private DestructibleVoxelObjectFractures GenerateFractures(Color32[] palette)
    {
        FastNoise fastNoise = new FastNoise(1337);
        fastNoise.SetNoiseType(FastNoise.NoiseType.Cellular);
        fastNoise.SetCellularReturnType(FastNoise.CellularReturnType.CellValue);
        // Frequency grows with voxel scale, from 0.3 at scale 0.2 to 0.6 at 0.4. Since the noise
        // is sampled at voxel indices, larger voxels give cells that span fewer voxels.
        fastNoise.SetFrequency(0.3f * (_scaleMultiplier / 0.2f));

        // Keyed by cell value; each key collects the voxel coordinates of one fracture.
        Dictionary<float, List<byte3>> tempData = new Dictionary<float, List<byte3>>();
        for (byte x = 0; x < _size.x; x++)
        {
            for (byte y = 0; y < _size.y; y++)
            {
                for (byte z = 0; z < _size.z; z++)
                {
                    // Uses the same x-fastest layout as Index. Empty voxels belong to no fracture.
                    if (_grid[x + y * _size.x + z * _size.x * _size.y] != 0)
                    {
                        float cell = fastNoise.GetCellular(x, y, z);
                        if (!tempData.ContainsKey(cell))
                        {
                            tempData.Add(cell, new List<byte3>());
                        }
                        tempData[cell].Add(new byte3(x, y, z));
                    }
                }
            }
        }

        List<VoxelObjectFracture> fractures = new List<VoxelObjectFracture>();

        List<FractureTempData> fracturesInPlaces = new List<FractureTempData>();
        foreach (var kvp in tempData)
        {
            var positions = kvp.Value;

            // Bounding box of the group. Voxels (2,5,1) and (3,5,2), for example, give min
            // (2,5,1), max (3,5,2) and size (2,1,2).
            Vector3Int min = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
            Vector3Int max = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);

            foreach (var pos in positions)
            {
                Vector3Int temp = new Vector3Int(pos.x, pos.y, pos.z);
                min = Vector3Int.Min(min, temp);
                max = Vector3Int.Max(max, temp);
            }
            var size = max - min;
            size += Vector3Int.one;
            byte[] grid = new byte[size.x * size.y * size.z];

            for (int i = 0; i < grid.Length; i++)
            {
                grid[i] = 0;
            }

            // Positions are stored relative to min. The local grid copies each voxel's material id
            // so rubble can be counted per colour.
            List<byte3> localized = new List<byte3>(positions.Count);
            foreach (var pos in positions)
            {
                byte3 localizedPos = pos;
                localizedPos.x -= (byte)min.x;
                localizedPos.y -= (byte)min.y;
                localizedPos.z -= (byte)min.z;
                localized.Add(localizedPos);
                grid[localizedPos.x + localizedPos.y * size.x + localizedPos.z * size.x * size.y] = _grid[Index(pos.x, pos.y, pos.z)];
            }

            FractureTempData tempFracture = new FractureTempData
            {
                Offset = min,
                Size = size,
                Grid = grid,
                Positions = localized
            };

            fracturesInPlaces.Add(tempFracture);
        }

        // Counts voxels per palette colour in the fracture and sorts the colours by count, largest
        // first. For example, 7 voxels of id 3 and 2 of id 5 give two entries in that order,
        // unless both ids map to the same colour, in which case they give one entry of 9.
        for (int i = 0; i < fracturesInPlaces.Count; i++)
        {
            var fracture = fracturesInPlaces[i];
            Dictionary<Color32, int> rubble = new Dictionary<Color32, int>();
            for (int j = 0; j < fracture.Grid.Length; j++)
            {
                var b = fracture.Grid[j];
                if (b != 0)
                {
                    var color = palette[b];
                    if (!rubble.ContainsKey(color))
                    {
                        rubble.Add(color, 0);
                    }
                    rubble[color]++;
                }
            }

            FractureRubbleData fractureRubbleData = new FractureRubbleData();
            fractureRubbleData.Rubble = new List<RubbleData>();

            foreach (var pair in rubble)
            {
                fractureRubbleData.Rubble.Add(new RubbleData { Count = pair.Value, Color = pair.Key });
            }
            fractureRubbleData.Rubble = fractureRubbleData.Rubble.OrderByDescending(x => x.Count).ToList();
            VoxelObjectFracture voxelObjectFracture = new VoxelObjectFracture
            {

                Size = fracture.Size,
                OriginalGridSize = _size,
                Offset = fracture.Offset,
                Positions = fracture.Positions,
                FractureRubbleData = fractureRubbleData
            };
            fractures.Add(voxelObjectFracture);
        }

        // Each pair is tested once (j > i) and added both ways, so Neighbours holds indices into
        // this list and is symmetric. Every test compares each voxel of one fracture with each
        // voxel of the other.
        for (int i = 0; i < fractures.Count; i++)
        {
            for (int j = i + 1; j < fractures.Count; j++)
            {
                if (IsNeighbour(fractures[i], fractures[j]))
                {
                    fractures[i].Neighbours.Add(j);
                    fractures[j].Neighbours.Add(i);
                }
            }

            fractures[i].Stable = IsStable(fractures[i]);
        }

        return new DestructibleVoxelObjectFractures { Fractures = fractures };
    }

    /// <summary>
    /// Adds Offset back to each local position. A fracture is stable when any of its voxels lies in
    /// the grid's bottom layer, at y 0.
    /// </summary>
    private bool IsStable(VoxelObjectFracture fracture)
    {
        for (int j = 0; j < fracture.Positions.Count; j++)
        {
            if ((fracture.Positions[j] + fracture.Offset).y == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Two fractures are neighbours when some voxel of one shares a face with a voxel of the other,
    /// meaning the voxels are equal on two axes and 1 apart on the third. Edge or corner contact
    /// does not count.
    /// </summary>
    private bool IsNeighbour(VoxelObjectFracture first, VoxelObjectFracture second)
    {
        int countOfNeighbourPositions = 0;
        for (int x = 0; x < first.Positions.Count; x++)
        {
            for (int y = 0; y < second.Positions.Count; y++)
            {
                var firstPos = first.Positions[x] + first.Offset;
                var secondPos = second.Positions[y] + second.Offset;

                if (firstPos.x == secondPos.x && firstPos.y == secondPos.y && (firstPos.z == secondPos.z - 1 || firstPos.z == secondPos.z + 1))
                {
                    countOfNeighbourPositions++;
                }
                else if (firstPos.x == secondPos.x && firstPos.z == secondPos.z && (firstPos.y == secondPos.y - 1 || firstPos.y == secondPos.y + 1))
                {
                    countOfNeighbourPositions++;
                }
                else if (firstPos.y == secondPos.y && firstPos.z == secondPos.z && (firstPos.x == secondPos.x - 1 || firstPos.x == secondPos.x + 1))
                {
                    countOfNeighbourPositions++;
                }
            }
        }
        return countOfNeighbourPositions > 0;
    }

    /// <summary>
    /// True for an all-zero grid and for an empty array; the public methods then return null before
    /// touching any field.
    /// </summary>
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

    /// <summary>
    /// Linear index with x fastest, then y, then z, using the current _size. For size (4,3,2),
    /// (1,2,1) gives 1 + 8 + 12 = 21.
    /// </summary>
    private int Index(int x, int y, int z)
    {
        return x + y * _size.x + z * _size.x * _size.y;
    }

    /// <summary>
    /// Holds a fracture's bounding box in grid coordinates, its local material grid and its
    /// positions relative to Offset.
    /// </summary>
    private class FractureTempData
    {
        public Vector3Int Offset;
        public Vector3Int Size;
        public byte[] Grid;
        public List<byte3> Positions;
    }
}
