/*
 * Keeps a pool of fracture instances and a cache of pre-built fragment meshes, keyed by scale
 * multiplier and then by grid size. Start pre-instantiates inactive instances and, for every size
 * from _minSize up to VoxelObjectFracture.MaxSize on each axis, builds _perSizeCount random
 * blob-shaped grids and turns them into meshes. Request pops a pooled instance or creates one and
 * gives it a random cached mesh for the fracture's size; Release puts it back inactive under the
 * pool. Meshes are shared by all instances and destroyed only in OnDestroy.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Assets.Scripts.Core;

public class FracturePool : SceneSingleton<FracturePool>
{
    [SerializeField]
    private VoxelObjectFractureInstance _prefab;
    [SerializeField]
    private int _initialCount;
    [SerializeField]
    private int _minSize = 1;
    [SerializeField]
    private int _perSizeCount = 4;
    [SerializeField]
    private float[] _scaleMultipliers;
    [SerializeField]
    private Transform _previewParent;
    [SerializeField]
    private Material _previewMaterial;

    private List<VoxelObjectFractureInstance> _pool = new List<VoxelObjectFractureInstance>();
    /// <summary>
    /// Scale multiplier, then size, then candidate meshes; GetMesh picks one at random, so
    /// instances of the same size can look different.
    /// </summary>
    private Dictionary<float, Dictionary<Vector3Int, List<Mesh>>> _meshes = new Dictionary<float, Dictionary<Vector3Int, List<Mesh>>>();

    /// <summary>
    /// A flat list of every cached mesh, filled in Start alongside _meshes.
    /// </summary>
    [SerializeField]
    private List<Mesh> _generatedMeshes;
    
    /// <summary>
    /// Lays out every cached size for the first scale multiplier under _previewParent at size ·
    /// MaxSize.x · multiplier · 2, and needs Start to have filled _meshes first.
    /// </summary>
    [EditorButton]
    private void PreviewMeshes()
    {
        float scaleMultiplier = _meshes.Keys.First();
        Vector3Int maxSize = VoxelObjectFracture.MaxSize;
        for (int x = _minSize; x <= maxSize.x; x++)
        {
            for(int y = _minSize; y <= maxSize.y; y++)
            {
                for (int z = _minSize; z <= maxSize.z; z++)
                {
                    var size = new Vector3Int(x, y, z);
                    var mesh = GetMesh(scaleMultiplier, size);
                    if (mesh != null)
                    {
                        GameObject instance = new GameObject(size.ToString());
                        instance.AddComponent<MeshFilter>().sharedMesh = mesh;
                        instance.AddComponent<MeshRenderer>().sharedMaterial = _previewMaterial;
                        instance.transform.SetParent(_previewParent);
                        var position = new Vector3(size.x, size.y, size.z) * maxSize.x * scaleMultiplier * 2;
                        instance.transform.localPosition = position;
                    }
                }
            }
        }
    }

    private void Start()
    {
        // Pooled instances are parked inactive under the pool's transform, the same state Release
        // leaves them in.
        for (int i = 0; i < _initialCount; i++)
        {
            var instance = CreateInstance();
            _pool.Add(instance);
            instance.gameObject.SetActive(false);
            instance.transform.SetParent(transform);
        }

        _generatedMeshes = new List<Mesh>();

        Vector3Int maxSize = VoxelObjectFracture.MaxSize;
        for (int i = 0; i < _scaleMultipliers.Length; i++)
        {
            float scaleMultiplier = _scaleMultipliers[i];
            var map = new Dictionary<Vector3Int, List<Mesh>>();
            // Sizes are inclusive on each axis: with _minSize 1, MaxSize (4, 4, 4) and
            // _perSizeCount 4, each multiplier gets 64 sizes and up to 256 meshes.
            for(int x = _minSize; x <= maxSize.x; x++)
            {
                for(int y = _minSize; y <= maxSize.y; y++)
                {
                    for (int z = _minSize; z <= maxSize.z; z++)
                    {
                        var size = new Vector3Int(x, y, z);
                        var meshList = new List<Mesh>();
                        for(int j = 0; j < _perSizeCount; j++)
                        {
                            var grid = GenerateGrid(size);
                            var mesh = GenerateMesh(grid, size, scaleMultiplier);
                            // A null mesh is left out, so a size's list can hold fewer than
                            // _perSizeCount meshes.
                            if (mesh != null)
                            {
                                mesh.name = size.ToString();
                                meshList.Add(mesh);
                                _generatedMeshes.Add(mesh);
                            }
                        }

                        map.Add(size, meshList);
                    }
                }
            }

            // Values in _scaleMultipliers must be distinct, since Dictionary.Add throws on a
            // repeated key, and Request must pass one of these exact values.
            _meshes.Add(scaleMultiplier, map);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        foreach(var keyValuePair in _meshes)
        {
            foreach(var keyValue in keyValuePair.Value)
            {
                foreach(var meshInList in keyValue.Value)
                {
                    Destroy(meshInList);
                }
            }
        }
    }

    /// <summary>
    /// Pops from the end of the list so nothing shifts; a pooled instance comes back inactive and
    /// parented to the pool, so the caller must activate and place it.
    /// </summary>
    public VoxelObjectFractureInstance Request(VoxelObjectFracture voxelObjectFracture, float scaleMultiplier)
    {
        VoxelObjectFractureInstance instance = null;
        if(_pool.Count > 0)
        {
            instance = _pool.Last();
            _pool.RemoveAt(_pool.Count - 1);
        }
        else
        {
            instance = CreateInstance();
        }

        Mesh mesh = GetMesh(scaleMultiplier, voxelObjectFracture.Size);
        
        instance.Mesh = mesh;

        return instance;
    }

    /// <summary>
    /// The list has no duplicate check, so each instance must be released once per Request or it
    /// would be handed out twice.
    /// </summary>
    public void Release(VoxelObjectFractureInstance instance)
    {
        _pool.Add(instance);
        instance.gameObject.SetActive(false);
        instance.transform.SetParent(transform);
    }

    private VoxelObjectFractureInstance CreateInstance()
    {
        return Instantiate(_prefab);
    }

    /// <summary>
    /// A size missing from the map is clamped per axis to MaxSize, so with MaxSize (4, 4, 4) a size
    /// (9, 2, 3) uses the (4, 2, 3) meshes.
    /// </summary>
    private Mesh GetMesh(float scaleMultiplier, Vector3Int size)
    {
        if (!_meshes.ContainsKey(scaleMultiplier))
        {
            Debug.LogError("No ScaleMultiplier Meshes " + scaleMultiplier);
        }
        var map = _meshes[scaleMultiplier];
        if (!map.ContainsKey(size))
        {
            size = Vector3Int.Min(size, VoxelObjectFracture.MaxSize);
        }

        var meshes = map[size];
        return meshes[Random.Range(0, meshes.Count)];
    }

    /// <summary>
    /// Builds a rough ball: cells within half of maxDist from the centre are solid, farther ones
    /// solid with probability 1 − distance/maxDist. For size 4, maxDist is 2; cell (1, 1, 1) is
    /// 0.87 away (ratio 0.43) and always solid, cell (0, 1, 1) is 1.66 away (ratio 0.83, about 17%
    /// chance), and corner (0, 0, 0) at ratio 1.30 is never solid.
    /// </summary>
    private byte[] GenerateGrid(Vector3Int size)
    {
        byte[] grid = new byte[size.x * size.y * size.z];
        
        // Cell centres (pos below) run from 0.5 to size - 0.5, so for size 4 the centre is 2,
        // between cells 1 and 2.
        Vector3 center = new Vector3(size.x * 0.5f, size.y * 0.5f, size.z * 0.5f);
        float maxDist = Mathf.Max(size.x, Mathf.Max(size.y, size.z)) * 0.5f;
        
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    int i = x + y * size.x + z * size.x * size.y;
                    
                    Vector3 pos = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);
                    Vector3 diff = center - pos;
                    float diffMag = diff.magnitude;
                    float diffShape = diffMag / maxDist;

                    if (diffShape <= 0.5f)
                    {
                        grid[i] = 1;
                    }
                    else
                    {
                        grid[i] = (byte)(Random.value > diffShape ? 1 : 0);
                    }
                }
            }
        }
        
        // Forces the middle cell on so the grid is never empty: for size (2, 2, 2) every cell has
        // ratio 0.87 and may come out empty, but cell (1, 1, 1), index 7, is always set.
        grid[size.x / 2 + (size.y / 2) * size.x + (size.z / 2) * size.x * size.y] = 1;
        
        return grid;
    }

    private Mesh GenerateMesh(byte[] grid, Vector3Int size, float scaleMultiplier)
    {
        var voxelObjectGenerator = new ParallelDestructibleVoxelObjectGenerator();
        return voxelObjectGenerator.GenerateMesh(grid, size, scaleMultiplier);
    }
}
