/*
 * Times repeated voxel mesh generation from one random grid, run either serially or as parallel
 * job chains, and shows the last mesh on a MeshFilter. Generate builds the grid from the size and
 * fill flags, frees the mesh currently shown, makes ten meshes from that same grid, logs the
 * elapsed milliseconds and assigns the final mesh to _meshFilter. Update's keys and the four
 * public Generate methods do nothing but set the _parallel and fill flags and call Generate. The
 * shown mesh is owned here and destroyed on the next Generate or in OnDestroy.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FractureGenerationBenchmark : MonoBehaviour
{
    [SerializeField]
    private Vector3Int _gridSize;
    [SerializeField]
    private float _fillProbability;
    [SerializeField]
    private bool _fillCenter;
    [SerializeField]
    private bool _fillCenterRandom;
    [SerializeField]
    private Material _material;
    [SerializeField]
    private bool _parallel;
    [SerializeField]
    private MeshFilter _meshFilter;
    [SerializeField]
    private Mesh _mesh;
    
    /// <summary>
    /// Setting a size makes the grid a cube of that edge, so 5 gives (5, 5, 5); it takes effect on
    /// the next Generate rather than regenerating at once.
    /// </summary>
    public int FractureSize
    {
        set
        {
            _gridSize = Vector3Int.one * value;
        }
    }

    private void OnDestroy() 
    {
        DestroyVoxelFracture();
    }

    private void Update() 
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
            GenerateSimple();
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            GenerateParallel();
        }

        // A and S set the same flags as GenerateSimpleWithFill and GenerateParallelWithFill.
        if (Input.GetKeyDown(KeyCode.A))
        {
            _parallel = false;
            _fillCenter = true;
            _fillCenterRandom = true;
            Generate();
        }
        
        if (Input.GetKeyDown(KeyCode.S))
        {
            _parallel = true;
            _fillCenter = true;
            _fillCenterRandom = true;
            Generate();
        }
    }

    public void GenerateSimple()
    {
        _parallel = false;
        _fillCenter = false;
        _fillCenterRandom = false;
        Generate();
    }
    
    public void GenerateParallel()
    {
        _parallel = true;
        _fillCenter = false;
        _fillCenterRandom = false;
        Generate();
    }
    
    public void GenerateSimpleWithFill()
    {
        _parallel = false;
        _fillCenter = true;
        _fillCenterRandom = true;
        Generate();
    }
    
    public void GenerateParallelWithFill()
    {
        _parallel = true;
        _fillCenter = true;
        _fillCenterRandom = true;
        Generate();
    }

    /// <summary>
    /// The flags stay in the fields, so a later run from the editor button reuses whatever mode the
    /// last call set.
    /// </summary>
    [EditorButton]
    public void Generate()
    {
        byte[] grid = new byte[_gridSize.x * _gridSize.y * _gridSize.z];
        for (int x = 0; x < _gridSize.x; x++)
        {
            for (int y = 0; y < _gridSize.y; y++)
            {
                for (int z = 0; z < _gridSize.z; z++)
                {
                    // Flat index with x fastest: in a 4×4×4 grid, cell (1, 2, 3) is 1 + 2·4 + 3·16
                    // = 57.
                    int index = x + y * _gridSize.x + z * _gridSize.x * _gridSize.y;
                    // Shell cells are filled at random with _fillProbability; interior cells are
                    // random with _fillCenterRandom, solid with only _fillCenter, and empty
                    // otherwise, so the default mode yields a hollow shell.
                    if (x == 0 || y == 0 || z == 0 || x == _gridSize.x - 1 || y == _gridSize.y - 1 || z == _gridSize.z - 1)
                    {
                        grid[index] = (byte)(Random.value <= _fillProbability ? 1 : 0);
                    }
                    else if (_fillCenter)
                    {
                        if (_fillCenterRandom)
                        {
                            grid[index] = (byte)(Random.value <= _fillProbability ? 1 : 0);
                        }
                        else
                        {
                            grid[index] = 1;
                        }
                    }
                    else
                    {
                        grid[index] = 0;
                    }
                }
            }
        }

        DestroyVoxelFracture();

        Color32[] colors = new Color32[16 * 16];
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = Color.white;
        }
        
        // The measured time covers all ten generations, including the GetResult mesh builds on the
        // parallel path, but not the grid fill or the previous mesh's release.
        Stopwatch watch = new Stopwatch();
        watch.Start();
        DestructibleVoxelObject voxelObject = null;
        int itemCount = 10;
        if (_parallel)
        {
            // Every element is written in the loop below before CompleteAll reads the array, which
            // is why uninitialized allocation is used; the TempJob array is disposed once the
            // results are taken.
            var handlesArray = new Unity.Collections.NativeArray<Unity.Jobs.JobHandle>(itemCount, Unity.Collections.Allocator.TempJob, Unity.Collections.NativeArrayOptions.UninitializedMemory);
            var parallelArray = new FullParallelDestructibleVoxelObjectGenerator[itemCount];
            for (int i = 0; i < itemCount; i++)
            {
                var generator = new FullParallelDestructibleVoxelObjectGenerator();
                // All ten generators read the same grid array, and nothing is waited on inside
                // this loop.
                var handle = generator.TestGenerate0(grid, _gridSize, Vector3Int.zero, _gridSize, 0.2f, _material);
                // TestGenerate0 returns null for an all-empty grid: nothing is scheduled and there is
                // no result to take.
                handlesArray[i] = handle ?? default;
                parallelArray[i] = handle.HasValue ? generator : null;
            }

            // ScheduleBatchedJobs flushes the scheduled chains to worker threads, and CompleteAll
            // blocks until every chain has finished.
            Unity.Jobs.JobHandle.ScheduleBatchedJobs();
            Unity.Jobs.JobHandle.CompleteAll(handlesArray);
            
            // GetResult builds the Mesh and frees the native buffers, so it must run after
            // completion and once per generator. Only the last mesh is kept, and no result's own
            // material copy is used.
            for (int i = 0; i < itemCount; i++)
            {
                if (voxelObject != null)
                {
                    Destroy(voxelObject.Mesh);
                }
                voxelObject = parallelArray[i]?.GetResult();
                if (voxelObject != null)
                {
                    Destroy(voxelObject.Material);
                }
            }
            
            handlesArray.Dispose();
        }
        else
        {
            for(int i = 0; i < itemCount; i++)
            {
                // Only the last mesh is kept.
                if (voxelObject != null)
                {
                    Destroy(voxelObject.Mesh);
                }
                // Each iteration makes a new generator and result from the same grid, so ten
                // meshes are built and nine destroyed.
                voxelObject = new DestructibleVoxelObjectGenerator().Generate(grid, _gridSize, 0.2f, _material);
            }
        }
        watch.Stop();
        Debug.Log("Generation: " + watch.ElapsedMilliseconds + "ms");

        // voxelObject stays null if the grid was empty on the parallel path; on the serial path
        // its Mesh is null then.
        _meshFilter.sharedMesh = voxelObject != null ? voxelObject.Mesh : null;
    }

    /// <summary>
    /// Destroys the mesh the filter shows, which Generate created, and clears the reference so a
    /// second call does nothing.
    /// </summary>
    private void DestroyVoxelFracture()
    {
        if (_meshFilter.sharedMesh != null)
        {
            Destroy(_meshFilter.sharedMesh);
            _meshFilter.sharedMesh = null;
        }
    }
}
