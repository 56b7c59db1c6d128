/*
 * Keeps a voxel object breakable at runtime: each instance holds its own copy of the voxel grid
 * and a list of fracture pieces linked to their neighbours. DestroySphere, DestroyFromBlessing and
 * collisions only queue fractures, and Update hands the queue to DestroyInternal once per frame.
 * DestroyInternal clears the queued voxels, unlinks the pieces, finds pieces no longer connected
 * to a stable piece, remeshes the remaining grid and spawns pooled pieces for everything removed.
 * Grid and Fractures may be assigned before Start; Start builds them from the asset only when they
 * are still null.
 */
using Assets.Scripts.Core;
using ModestTree;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using Exterminator;

public class DestructibleVoxelObjectInstance : MonoBehaviour
{
    [SerializeField]
    private DestructibleVoxelObject _destructibleVoxelObject;
    public bool Dynamic;

    /// <summary>
    /// One byte per voxel, laid out as x + y*Size.x + z*Size.x*Size.y; removed voxels are set to
    /// zero before remeshing.
    /// </summary>
    private byte[] _grid;
    private List<RuntimeVoxelObjectFracture> _fractures;
    /// <summary>
    /// Fracture count taken at the end of Start; DestroyFromBlessing measures progress against it.
    /// </summary>
    private int _originalCount;

    /// <summary>
    /// Fractures already taken out of _fractures but not yet processed; Update drains it each
    /// frame.
    /// </summary>
    private readonly List<RuntimeVoxelObjectFracture> _destroyedFractures = new List<RuntimeVoxelObjectFracture>();

    public byte[] Grid { get { return _grid; } set { _grid = value; } }
    public List<RuntimeVoxelObjectFracture> Fractures { get { return _fractures; } set { _fractures = value; } }
    public DestructibleVoxelObject DestructibleVoxelObject { get { return _destructibleVoxelObject; } set { _destructibleVoxelObject = value; } }
    public float ScaleMultiplier { get { return _destructibleVoxelObject.ScaleMultiplier; } }

    private Mesh Mesh { get { return _destructibleVoxelObject.Mesh; } }
    private Material Material { get { return _destructibleVoxelObject.Material; } }
    private Vector3Int Size { get { return _destructibleVoxelObject.Size; } }
    private Vector3Int Offset { get { return _destructibleVoxelObject.Offset; } }
    private Vector3Int OriginalGridSize { get { return _destructibleVoxelObject.OriginalGridSize; } }


    /// <summary>
    /// At 1 or more every fracture is queued. Below that the target is half the original count
    /// scaled by the value, and only the shortfall is removed at random. For example, with 100
    /// original fractures and 0.5 the target is 25; if 10 are already gone, 15 more are queued. A
    /// negative shortfall queues nothing.
    /// </summary>
    public void DestroyFromBlessing(float normalizedChanneling)
    {
        if(normalizedChanneling >= 1)
        {
            foreach(var fracture in _fractures)
            {
                _destroyedFractures.Add(fracture);
            }
            _fractures.Clear();

            return;
        }
        int originalDestroyTarget = Mathf.FloorToInt(normalizedChanneling * _originalCount * 0.5f);

        // Counts every fracture already taken out of the list, whether by this method,
        // DestroySphere or cluster separation.
        var alreadyDestroyed = _originalCount - _fractures.Count;
        var remainingToDestroy = originalDestroyTarget - alreadyDestroyed;
        for(int i = 0; i < remainingToDestroy; i++)
        {
            var index = UnityEngine.Random.Range(0, _fractures.Count);
            var randomFracture = _fractures[index];
            _destroyedFractures.Add(randomFracture);
            // Swap-back removal moves the last fracture into index, so the list stays dense for
            // the next random pick.
            _fractures.RemoveAtSwapBack(index);

        }
    }

    private void Start()
    {
        if(_destructibleVoxelObject == null)
        {
            return;
        }
        if(_grid == null)
        {
            // The asset grid is cloned so that clearing voxels on this instance leaves the shared
            // asset untouched.
            _grid = _destructibleVoxelObject.Grid.Clone() as byte[];
        }

        if(_fractures == null)
        {
            var voxelObjectFractures = _destructibleVoxelObject.Fractures.Fractures;
            _fractures = new List<RuntimeVoxelObjectFracture>(voxelObjectFractures.Count);

            // Runtime fractures are added in the same order as the asset list, because the
            // neighbour ids resolved below index into _fractures.
            for(int i = 0; i < voxelObjectFractures.Count; i++)
            {
                VoxelObjectFracture fracture = voxelObjectFractures[i];
                var runtimeFracture = new RuntimeVoxelObjectFracture()
                {
                    Data = fracture,
                    Offset = fracture.Offset,
                    ScaleMultiplier = ScaleMultiplier
                };

                _fractures.Add(runtimeFracture);
            }

            foreach(var fracture in _fractures)
            {
                foreach(var neighbourId in fracture.Data.Neighbours)
                {
                    fracture.Neighbours.Add(_fractures[neighbourId]);
                }
            }
        }
        // Runs even when Fractures was preset, so _originalCount always reflects the list this
        // instance starts with.
        _originalCount= _fractures.Count;
    }

    private void Update()
    {
        if (_destroyedFractures.Count == 0)
        {
            return;
        }

        // Processing here, rather than in the queuing calls, batches all hits of one frame into a
        // single remesh.
        DestroyInternal(_destroyedFractures);
        _destroyedFractures.Clear();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(!Dynamic)
        {
            return;
        }
        float relativeVelocity = collision.relativeVelocity.magnitude;
        // Only impacts faster than 5 carve holes. The radius grows linearly from 0.2 at speed 5 to
        // 0.5 at speed 8, and Mathf.Lerp clamps beyond that; speed 6.5 gives t = 0.5 and radius
        // 0.35.
        if (relativeVelocity > 5)
        {
            for (int i = 0; i < collision.contactCount; i++)
            {
                ContactPoint contact = collision.GetContact(i);
                DestroySphere(contact.point, Mathf.Lerp(0.2f, 0.5f, (relativeVelocity - 5) / 3));
            }
        }
    }

    /// <summary>
    /// Queues every fracture that has at least one voxel within reach of a world-space sphere.
    /// Matching fractures are only moved to the queue here; grid and mesh change in the next
    /// Update.
    /// </summary>
    public void DestroySphere(Vector3 point, float radius)
    {
        var localToWorld = transform.localToWorldMatrix;
        float voxelDiagonal = 0.7f * ScaleMultiplier;
        // Offset from a voxel's corner to its centre, so distances are measured from voxel
        // centres.
        Vector3 halfVector = new Vector3(0.5f * ScaleMultiplier, 0.5f * ScaleMultiplier, 0.5f * ScaleMultiplier);

        for (int i = 0; i < _fractures.Count; i++)
        {
            RuntimeVoxelObjectFracture fracture = _fractures[i];
            Vector3Int center = fracture.Center;

            float distance = (localToWorld.MultiplyPoint(new Vector3(center.x * ScaleMultiplier, center.y * ScaleMultiplier, center.z * ScaleMultiplier) + halfVector) - point).magnitude;

            Vector3Int size = fracture.Data.Size;

            var largestSide = Math.Max(size.x, Math.Max(size.y, size.z));
            // Coarse bound on the fracture's extent from its centre. For example, a 4x2x3 fracture
            // at scale 0.1 gives 4 * 0.07 = 0.28, so with radius 0.3 it is skipped when the centre
            // is farther than 0.58.
            float maxDistance = largestSide * voxelDiagonal;
            if (distance > radius + maxDistance)
            {
                continue;
            }

            // A centre inside the sphere queues the whole fracture without checking its voxels.
            if (distance <= radius)
            {
                _destroyedFractures.Add(fracture);
                _fractures.RemoveAtSwapBack(i);
                // RemoveAtSwapBack placed the last fracture at i, so i is stepped back to test
                // that one too.
                i--;
                continue;
            }


            bool isInReach = false;

            var offset = fracture.Offset;
            // Fine test: the fracture counts as hit as soon as one voxel centre lies within radius
            // plus voxelDiagonal.
            foreach(var localPosition in fracture.Data.Positions)
            {
                byte3 position = localPosition + offset;

                distance = (localToWorld.MultiplyPoint(new Vector3(position.x, position.y, position.z) * ScaleMultiplier + halfVector) - point).magnitude;
                if (distance > radius + voxelDiagonal)
                {
                    continue;
                }

                isInReach = true;
                break;
            }

            if (isInReach)
            {
                _destroyedFractures.Add(fracture);
                _fractures.RemoveAtSwapBack(i);
                i--;
            }
        }
    }

    /// <summary>
    /// The list passed in is both read and extended: fractures of unsupported clusters are appended
    /// so they are spawned as loose pieces with the directly destroyed ones.
    /// </summary>
    private void DestroyInternal(List<RuntimeVoxelObjectFracture> destroyedFractures)
    {
        if (destroyedFractures.Count == 0)
        {
            return;
        }

        foreach (var destroyedFracture in destroyedFractures)
        {
            destroyedFracture.DetachCollider();
            RemoveFractureFromGrid(destroyedFracture);
            // Links are removed on both sides so the support search below cannot pass through a
            // destroyed piece.
            foreach (var neighbour in destroyedFracture.Neighbours)
            {
                neighbour.Neighbours.Remove(destroyedFracture);
            }
        }

        // Fractures not reachable from any stable fracture through the remaining links have lost
        // support.
        var nonStable = CalculateNonSupportedFractures();
        if (nonStable != null)
        {
            var clusters = GenerateNonStableFractures(nonStable);

            if (clusters != null)
            {
                foreach (var cluster in clusters)
                {
                    foreach(var fracture in cluster)
                    {
                        destroyedFractures.Add(fracture);
                    }

                    foreach (var fracture in cluster)
                    {
                        RemoveFractureFromGrid(fracture);
                        // Cluster fractures leave the grid and the live list before remeshing, so
                        // they disappear from this object's mesh.
                        _fractures.Remove(fracture);
                    }
                }
            }
        }



        // The whole remaining grid is remeshed; a null result leads to the object being
        // deactivated below, after the pieces are spawned.
        DestructibleVoxelObject newObj = new ParallelDestructibleVoxelObjectGenerator().GenerateDestructibleVoxelObject(_grid, Size, Vector3Int.zero, OriginalGridSize, ScaleMultiplier, Material, false, null, true);

        if (newObj != null)
        {
            GetComponent<MeshFilter>().sharedMesh = newObj.Mesh;
            GetComponent<MeshRenderer>().sharedMaterial = newObj.Material;
            // Dynamic instances keep their existing collider mesh; only static ones get the new
            // mesh as collider.
            if (!Dynamic)
            {
                GetComponent<MeshCollider>().sharedMesh = newObj.Mesh;
            }
        }

        CreateFractures(destroyedFractures);

        if (newObj == null)
        {
            gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Moves a group of fractures into a separate dynamic object. The group's bounding box in grid
    /// coordinates becomes a new grid, voxels are copied there and zeroed here, and fracture
    /// offsets are rebased to the new grid.
    /// </summary>
    private void CreateCluster(List<RuntimeVoxelObjectFracture> fractures)
    {

        var localToWorld = transform.localToWorldMatrix;
        var min = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
        var max = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);

        foreach (var fracture in fractures)
        {
            VoxelObjectFracture minMaxFracture = fracture.Data;
            min = Vector3Int.Min(min, fracture.Offset);
            max = Vector3Int.Max(max, fracture.Offset + minMaxFracture.Size);
        }
        var sDim = max - min;

        // The box is widened by one voxel on each axis beyond max, which already includes each
        // fracture's size.
        sDim += Vector3Int.one;

        var size = sDim.x * sDim.y * sDim.z;

        byte[] newGrid = new byte[size];



        var gridDim = Size;
        foreach (var fracture in fractures)
        {
            List<byte3> fractureSrc = fracture.Data.Positions;
            Vector3Int offset = fracture.Offset;

            foreach (var srcPos in fractureSrc)
            {
                Vector3Int dstPos = new Vector3Int(srcPos.x + offset.x, srcPos.y + offset.y, srcPos.z + offset.z);
                Vector3Int translatedDstPos = dstPos - min;
                // Same x + y*sx + z*sx*sy layout as the main grid, but relative to the box
                // minimum.
                int index = translatedDstPos.x + translatedDstPos.y * sDim.x + translatedDstPos.z * sDim.x * sDim.y;

                int index2 = dstPos.x + dstPos.y * gridDim.x + dstPos.z * gridDim.x * gridDim.y;
                newGrid[index] = _grid[index2];

                _grid[index2] = 0;
            }

            // Rebased so the fractures index correctly into newGrid once handed to the new
            // instance.
            fracture.Offset -= min;

        }

        DestructibleVoxelObject newObj = new ParallelDestructibleVoxelObjectGenerator().GenerateDestructibleVoxelObject(newGrid, sDim, min + Offset, OriginalGridSize, ScaleMultiplier, Material, false, null, false);

        if (newObj == null)
        {
            return;
        }

        var clusterObject = new GameObject("Cluster");
        var mf = clusterObject.AddComponent<MeshFilter>();
        var mr = clusterObject.AddComponent<MeshRenderer>();

        mf.sharedMesh = newObj.Mesh;
        mr.sharedMaterial = newObj.Material;
        var rb = clusterObject.AddComponent<Rigidbody>();
        // Each voxel weighs ScaleMultiplier cubed divided by 0.001; at scale 0.1 that is 1 per
        // voxel.
        rb.mass = fractures.Sum(x => x.Data.Positions.Count) * (ScaleMultiplier * ScaleMultiplier * ScaleMultiplier / 0.001f);
        rb.isKinematic = false;

        var t = clusterObject.transform;
        t.SetParent(null);
        // The box minimum is placed in world space through this object's transform; rotation is
        // copied, scale is not.
        t.position = localToWorld.MultiplyPoint(new Vector3(min.x, min.y, min.z) * ScaleMultiplier);
        t.rotation = transform.rotation;

        // Grid and Fractures are set right after AddComponent, so the new instance's Start keeps
        // them instead of rebuilding from the asset.
        var newInstance = clusterObject.AddComponent<DestructibleVoxelObjectInstance>();
        newInstance.Dynamic = true;
        newInstance.DestructibleVoxelObject = newObj;
        newInstance.Grid = newGrid;
        newInstance.Fractures = fractures;
        foreach (var f in fractures)
        {
            f.AttachCollider(clusterObject);
        }
    }

    /// <summary>
    /// Breadth-first search level by level: q1 holds the current frontier, q2 the next. It starts
    /// from all stable fractures and returns every fracture in _fractures that it never reached;
    /// the result is empty, not null, when all are supported.
    /// </summary>
    private List<RuntimeVoxelObjectFracture> CalculateNonSupportedFractures()
    {
        HashSet<RuntimeVoxelObjectFracture> visited = new HashSet<RuntimeVoxelObjectFracture>();
        List<RuntimeVoxelObjectFracture> q1 = new List<RuntimeVoxelObjectFracture>();
        List<RuntimeVoxelObjectFracture> q2 = new List<RuntimeVoxelObjectFracture>();
        foreach (var fracture in _fractures)
        {
            if (fracture.Data.Stable)
            {
                visited.Add(fracture);
                q1.Add(fracture);
            }
        }

        while (true)
        {
            foreach (RuntimeVoxelObjectFracture stableFracture in q1)
            {
                foreach (RuntimeVoxelObjectFracture stableFractureNeighbour in stableFracture.Neighbours)
                {
                    if (visited.Contains(stableFractureNeighbour))
                    {
                        continue;
                    }
                    visited.Add(stableFractureNeighbour);
                    q2.Add(stableFractureNeighbour);
                }
            }

            if (q2.Count == 0)
            {
                break;
            }

            q1.Clear();
            q1.AddRange(q2);
            q2.Clear();
        }

        var nonVisited = new List<RuntimeVoxelObjectFracture>();

        foreach (var fracture in _fractures)
        {
            if (fracture == null)
            {
                continue;
            }
            if (!visited.Contains(fracture))
            {
                nonVisited.Add(fracture);
            }

        }

        return nonVisited;
    }

    /// <summary>
    /// Splits unsupported fractures into connected groups. Each group is a breadth-first search
    /// from an arbitrary unvisited fracture over neighbour links; neighbours outside nonStable are
    /// never in unvisited, so they are ignored. Returns null for an empty input.
    /// </summary>
    private List<List<RuntimeVoxelObjectFracture>> GenerateNonStableFractures(List<RuntimeVoxelObjectFracture> nonStable)
    {
        if (nonStable.IsEmpty())
        {
            return null;
        }

        var clusters = new List<List<RuntimeVoxelObjectFracture>>();
        var unvisited = new HashSet<RuntimeVoxelObjectFracture>();

        foreach (var f in nonStable)
        {
            unvisited.Add(f);
        }

        while (!unvisited.IsEmpty())
        {
            List<RuntimeVoxelObjectFracture> cluster = new List<RuntimeVoxelObjectFracture>();
            List<RuntimeVoxelObjectFracture> q1 = new List<RuntimeVoxelObjectFracture>();
            List<RuntimeVoxelObjectFracture> q2 = new List<RuntimeVoxelObjectFracture>();


            var first = unvisited.First();
            unvisited.Remove(first);
            q1.Add(first);
            cluster.Add(first);

            while (true)
            {
                foreach (RuntimeVoxelObjectFracture clusterFracture in q1)
                {
                    foreach (RuntimeVoxelObjectFracture clusterFractureNeighbour in clusterFracture.Neighbours)
                    {
                        if (unvisited.Contains(clusterFractureNeighbour))
                        {
                            q2.Add(clusterFractureNeighbour);
                            unvisited.Remove(clusterFractureNeighbour);
                        }
                    }
                }

                if (q2.Count == 0)
                {
                    break;
                }

                q1.Clear();
                q1.AddRange(q2);
                cluster.AddRange(q2);
                q2.Clear();
            }

            clusters.Add(cluster);
        }


        return clusters;
    }



    /// <summary>
    /// Spawns one pooled piece per fracture at its grid offset, transformed into world space with
    /// this object's rotation.
    /// </summary>
    private void CreateFractures(List<RuntimeVoxelObjectFracture> fractures)
    {
        var localToWorld = transform.localToWorldMatrix;

        // Above 2000 fractures only every second one is spawned; for example 2500 queued fractures
        // produce 1250 pieces.
        if (fractures.Count > 2000)
        {
            var temp = new List<RuntimeVoxelObjectFracture>();
            for (int i = 0; i < fractures.Count; i += 2)
            {
                temp.Add(fractures[i]);
            }
            fractures = temp;
        }


        // Same per-voxel mass as in CreateCluster: ScaleMultiplier cubed divided by 0.001.
        var mass = ScaleMultiplier * ScaleMultiplier * ScaleMultiplier / 0.001f;
        foreach (var newFracture in fractures)
        {
            VoxelObjectFractureInstance voxelObject = SceneSingleton<FracturePool>.Instance.Request(newFracture.Data, ScaleMultiplier);

            var t = voxelObject.transform;
            t.SetParent(null);
            var offset = newFracture.Offset;
            t.position = localToWorld.MultiplyPoint(new Vector3(offset.x, offset.y, offset.z) * ScaleMultiplier);
            t.rotation = transform.rotation;
            voxelObject.Mass = newFracture.Data.Positions.Count * mass;
            voxelObject.gameObject.SetActive(true);
            voxelObject.SetData(newFracture.Data, Material, ScaleMultiplier);
        }
    }

    /// <summary>
    /// Zeroes each voxel of the fracture using this instance's grid size for indexing, so the
    /// fracture's offset must be relative to this grid.
    /// </summary>
    private void RemoveFractureFromGrid(RuntimeVoxelObjectFracture fracture)
    {

        var fractureSrc = fracture.Data.Positions;
        var offset = fracture.Offset;

        for (int srcIndex = 0; srcIndex < fracture.Data.Positions.Count; srcIndex++)
        {
            byte3 pos = fractureSrc[srcIndex] + offset;

            int index = pos.x +
                        pos.y * Size.x +
                        pos.z * Size.x * Size.y;

            _grid[index] = 0;
        }
    }
}
