/*
 * Drives the Gameplay scene through Game and checks how voxel structures break. It covers which
 * fractures a click, a sphere, a landing or a blessing removes, how the runtime grid, mesh and
 * collider follow, and how removed fractures come back as pooled shards that burst and return.
 * Most tests snapshot the fracture list, act, then compare the snapshot with what the structure
 * reports afterwards. Private pool and shard state is read by reflection through Field. Voxel
 * positions become grid indices and local centres through the 8x8x8 layout and the 0.25 scale.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Exterminator;
using UnityEngine;
using Xunit;

/// <summary>
/// Runtime destruction in the Gameplay scene: the Shrine (8x8x8 voxels of 0.25 at the origin, 39
/// fractures), the click, the fracture pool, its shards and the editor buttons.
/// </summary>
public class DestructionTests
{
    /// <summary>
    /// Edge of one voxel in world units; 8 voxels per axis span 2 units, which the level's Bounds
    /// check also expects.
    /// </summary>
    const float Scale = 0.25f;
    /// <summary>By then the FallingStructure has landed and its shards are back in the pool.</summary>
    const string AfterTheFall = "wait 4";

    static DestructibleVoxelObjectInstance Structure => Game.Find<DestructibleVoxelObjectInstance>("Structure");
    static VoxelObjectFractureInstance[] Shards() => Object.FindObjectsOfType<VoxelObjectFractureInstance>();
    /// <summary>
    /// Reads a private instance field by name through reflection; if the name is absent, GetField
    /// returns null and GetValue throws, so the test fails at once.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    /// <summary>
    /// Flattens a position of the 8x8x8 grid with x fastest, then y, then z: (1, 2, 3) gives 1 + 16
    /// + 192 = 209. Tests recover y from an index with i / 8 % 8.
    /// </summary>
    static int Index(byte3 p) => p.x + p.y * 8 + p.z * 64;
    static bool Shown(Component x) => x.GetComponent<MeshRenderer>().enabled;
    /// <summary>
    /// Local centre of voxel p of a fracture: the offset plus p plus half a voxel, times the scale.
    /// Offset (2, 0, 0) with p (1, 0, 0) gives (3.5, 0.5, 0.5) * 0.25 = (0.875, 0.125, 0.125). It
    /// is a world position only while the structure sits at the origin.
    /// </summary>
    static Vector3 Centre(RuntimeVoxelObjectFracture f, byte3 p) => ((Vector3)f.Offset + new Vector3(p.x + 0.5f, p.y + 0.5f, p.z + 0.5f)) * Scale;
    /// <summary>
    /// Game logs each message as its type and a colon, so error and exception entries start with
    /// these words.
    /// </summary>
    static void NoErrors(Game game) => Assert.DoesNotContain(game.Log, l => l.StartsWith("Error") || l.StartsWith("Exception"));

    [Fact]
    public void AClickBreaksTheFracturesInItsSphereIntoShardsAndRebuildsMeshAndCollider()
    {
        // Four seconds let the FallingStructure land, so its shards are back in the pool and don't
        // count here.
        var game = new Game("Gameplay").Do(AfterTheFall);
        var s = Structure;
        // Copies taken before the click, because the structure's fractures and grid are read again
        // afterwards to see what changed.
        var before = s.Fractures.ToList();
        var asset = s.DestructibleVoxelObject.Grid.ToArray();
        // Casts the same screen-centre ray the click uses, before the click alters the mesh, to
        // learn the point the sphere is centred on.
        Physics.Raycast(Game.Find<Camera>("Main Camera").ScreenPointToRay(new Vector3(640, 360, 0)), out var hit);
        game.Do("click 640 360");

        // A fracture goes when a voxel centre is within the radius (0.6) and 0.7 voxel of the hit, or
        // when it is left with no path to the ground (here the lone voxel on top).
        var removed = before.Except(s.Fractures).ToList();
        // Reach is the radius plus 0.7 voxel: 0.6 + 0.7 * 0.25 = 0.775 from the hit point to any
        // voxel centre.
        bool inReach(RuntimeVoxelObjectFracture f) => f.Data.Positions.Any(p => (Centre(f, p) - hit.point).magnitude <= 0.6f + 0.7f * Scale);
        // For every fracture, removed exactly when it is in reach, or when it is not Stable and
        // none of its neighbours survived; && binds before ||.
        Assert.All(before, f => Assert.Equal(inReach(f) || !f.Data.Stable && !f.Neighbours.Any(s.Fractures.Contains), removed.Contains(f)));
        // At least one fracture went only because it lost its support.
        Assert.Contains(removed, f => !inReach(f));
        var grid = asset.ToArray();
        // Zeroes each removed voxel, shifted by its fracture's offset, in a copy of the asset grid
        // to get the expected runtime grid.
        removed.ForEach(f => f.Data.Positions.ForEach(p => grid[Index(p + f.Offset)] = 0));
        Assert.Equal(grid, s.Grid);
        // The asset's own grid is untouched, so the structure edits a separate grid.
        Assert.Equal(asset, s.DestructibleVoxelObject.Grid);
        var mesh = s.GetComponent<MeshFilter>().sharedMesh;
        Assert.Same(mesh, s.GetComponent<MeshCollider>().sharedMesh);
        // A fresh generation from the runtime grid gives the same vertex count, so the shared mesh
        // follows the edited grid.
        Assert.Equal(new ParallelDestructibleVoxelObjectGenerator().GenerateMesh(s.Grid, new Vector3Int(8, 8, 8), Scale).vertexCount, mesh.vertexCount);
        // One shard a fracture at its place (the falling ones have dropped for one frame since).
        var shards = Shards();
        Assert.Equal(removed.Count, shards.Length);
        // Each shard starts at its fracture's offset times the scale; the 0.02 tolerance covers
        // one frame of falling.
        Assert.All(removed, f => Assert.Contains(shards, x => (x.transform.position - (Vector3)f.Offset * Scale).magnitude < 0.02f));
        NoErrors(game);
    }

    [Fact]
    public void CuttingThePillarsDropsAllAboveAsDebrisAndKeepsTheBase()
    {
        var game = new Game("Gameplay").Do(AfterTheFall);
        var s = Structure;
        var before = s.Fractures.ToList();
        // The pillars stand at voxels x, z = 1 and 6 from y = 1 to 4; each sphere takes their y 2..3.
        foreach (var c in new[] { 0.375f, 1.625f }.SelectMany(x => new[] { new Vector3(x, 0.75f, 0.375f), new Vector3(x, 0.75f, 1.625f) }))
        {
            // The centres sit on the pillars' axes (0.375 / 0.25 = 1.5 and 1.625 / 0.25 = 6.5,
            // voxels 1 and 6) at y 0.75, the border between voxel rows 2 and 3.
            s.DestroySphere(c, 0.1f);
        }
        // Taken before any frame runs, so it holds only what the spheres removed themselves.
        var hit = before.Except(s.Fractures).ToList();
        // One frame lets everything above the cut, now without a path to the ground, go as debris.
        game.Do("wait 0");

        var lost = before.Except(s.Fractures).ToList();
        Assert.True(lost.Count > hit.Count);
        Assert.Equal(lost.Count, Shards().Length);
        // Every Stable fracture the spheres missed stays.
        Assert.All(before.Where(f => f.Data.Stable).Except(hit), f => Assert.Contains(f, s.Fractures));
        // For index i, i / 8 % 8 is its y (209 / 8 = 26, 26 % 8 = 2), so no solid voxel remains at
        // y 4 or above.
        Assert.DoesNotContain(Enumerable.Range(0, 512), i => s.Grid[i] != 0 && i / 8 % 8 >= 4);
        // With fractures left the structure stays active, unlike after the blessing empties it.
        Assert.True(s.gameObject.activeSelf);
    }

    [Fact]
    public void ThePoolStartsFullLendsShardsWithAMeshOfTheClampedSizeAndTakesThemBack()
    {
        new Game("Gameplay").Do("wait 0");
        var pool = FracturePool.Instance;
        // Two meshes for each size from 1 to 6 on every axis, for the one scale multiplier.
        var meshes = Field<List<Mesh>>(pool, "_generatedMeshes");
        // Sizes 1 to 6 on three axes make 6 * 6 * 6 = 216 names, each used by two meshes.
        Assert.Equal(2 * 216, meshes.Count);
        Assert.Equal(216, meshes.Select(m => m.name).Distinct().Count());
        var pooled = pool.GetComponentsInChildren<VoxelObjectFractureInstance>(true);
        Assert.Equal(16, pooled.Length);
        Assert.DoesNotContain(pooled, x => x.gameObject.activeSelf);

        // Sizes 9 on x and 7 on z are above the largest mesh size of 6.
        var fracture = new VoxelObjectFracture { Size = new Vector3Int(9, 2, 7) };
        // Seventeen requests outrun the sixteen pooled shards by one.
        var lent = Enumerable.Range(0, 17).Select(i => pool.Request(fracture, Scale)).ToList();
        // The first sixteen come out in reverse child order, last child first.
        Assert.Equal(Enumerable.Reverse(pooled), lent.Take(16));
        Assert.DoesNotContain(lent[16], pooled);
        // Every lent shard gets the mesh of the size clamped to 6 per axis: (9, 2, 7) becomes (6,
        // 2, 6).
        Assert.All(lent, x => Assert.Equal("(6, 2, 6)", x.GetComponent<MeshFilter>().sharedMesh.name));
        pool.Release(lent[16]);
        Assert.False(lent[16].gameObject.activeSelf);
        // Release deactivates the shard and parents it back under the pool.
        Assert.Same(pool.transform, lent[16].transform.parent);
        // The shard just released is the next one lent.
        Assert.Same(lent[16], pool.Request(fracture, Scale));
    }

    [Fact]
    public void ShardsBurstSmallAtOnceOrBigOnLandingAndGoBackToThePoolAfterTheirLifetime()
    {
        var game = new Game("Gameplay").Do(AfterTheFall, "click 640 360");
        var shards = Shards();
        // Splits shards by the voxel count of their private fracture: under 4 is small.
        var small = shards.Where(x => Field<VoxelObjectFracture>(x, "_voxelObjectFracture").Positions.Count < 4).ToList();
        var big = shards.Except(small).ToList();
        Assert.NotEmpty(small);
        Assert.NotEmpty(big);
        // Small shards burst at once: hidden, box off and rigidbody kinematic.
        Assert.All(small, x => Assert.False(Shown(x) || x.GetComponent<BoxCollider>().enabled || !x.GetComponent<Rigidbody>().isKinematic));
        // GetParticles returns how many live particles it copied, up to 9; any at all shows the
        // burst emitted.
        Assert.All(small, x => Assert.NotEqual(0, x.GetComponentInChildren<ParticleSystem>().GetParticles(new ParticleSystem.Particle[9], 9)));
        foreach (var x in big)
        {
            var f = Field<VoxelObjectFracture>(x, "_voxelObjectFracture");
            var size = Vector3Int.Min(f.Size, VoxelObjectFracture.MaxSize);
            var block = new MaterialPropertyBlock();
            x.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            Assert.True(Shown(x) && x.GetComponent<MeshRenderer>().sharedMaterial == Structure.DestructibleVoxelObject.Material);
            // Size over the 8-voxel extent with w = 1: size (2, 1, 3) gives (0.25, 0.125, 0.375,
            // 1).
            Assert.Equal((Vector4)((Vector3)size / 8) + new Vector4(0, 0, 0, 1), block.GetVector("_SizeScale"));
            // Offset over 8, pulled back so offset plus size stays within 8: offset x 7 with size
            // x 2 gives min(7, 6) = 6, so 0.75.
            Assert.Equal((Vector4)((Vector3)Vector3Int.Min(f.Offset, new Vector3Int(8, 8, 8) - size) / 8), block.GetVector("_Offset"));
            var box = x.GetComponent<BoxCollider>();
            Assert.True(box.enabled && !x.GetComponent<Rigidbody>().isKinematic);
            // Box one voxel smaller than the shard per axis but never under one voxel: size (3, 1,
            // 2) gives (2, 1, 1) * 0.25 = (0.5, 0.25, 0.25). Its centre is half the size: (0.375,
            // 0.125, 0.25).
            Assert.Equal((Vector3)Vector3Int.Max(size - Vector3Int.one, Vector3Int.one) * Scale, box.size);
            Assert.Equal((Vector3)size * (Scale / 2), box.center);
            // Mass is one per voxel.
            Assert.Equal((float)f.Positions.Count, x.GetComponent<Rigidbody>().mass);
        }

        // From the roof they land at over 4 m/s, above the threshold of 2, and burst.
        game.Do("wait 1");
        Assert.DoesNotContain(big, Shown);
        game.Do("wait 2");
        Assert.Empty(Shards());
        // After their lifetime every shard is inactive and back under the pool.
        Assert.All(shards, x => Assert.Same(FracturePool.Instance.transform, x.transform.parent));
        // Lent again, they fall and burst as well.
        game.Do("click 680 400", "wait 1");
        // The second click lends some of the same shard objects again.
        Assert.Contains(Shards(), shards.Contains);
        Assert.DoesNotContain(Shards(), Shown);
        NoErrors(game);
    }

    [Fact]
    public void AShardStaysWholeWhenItLandsSlowlyOrOnAnotherShard()
    {
        var game = new Game("Gameplay").Do("wait 1");
        // A flat fracture of 4 voxels or more: its box is as high as the shard.
        var fracture = Structure.DestructibleVoxelObject.Fractures.Fractures.First(f => f.Size.y == 1 && f.Positions.Count >= 4);
        // Lends a shard and readies it by hand: out of the pool's hierarchy, placed, activated,
        // then given its fracture, material and scale.
        VoxelObjectFractureInstance Drop(float height)
        {
            var shard = FracturePool.Instance.Request(fracture, Scale);
            shard.transform.SetParent(null);
            shard.transform.position = new Vector3(-5, height, -1);
            shard.gameObject.SetActive(true);
            shard.SetData(fracture, Structure.DestructibleVoxelObject.Material, Scale);
            return shard;
        }

        // From 0.1 m it lands at about 1.4 m/s, below the burst threshold of 2.
        var lower = Drop(0.1f);
        game.Do("wait 0.5");
        // It falls 1 m onto the lower shard at about 4.4 m/s, above 2, yet stays whole because it
        // lands on a shard.
        var upper = Drop(1.25f);
        game.Do("wait 0.5");
        Assert.Equal(0f, lower.transform.position.y, 3);
        Assert.Equal(Scale, upper.transform.position.y, 3);
        Assert.True(Shown(lower) && Shown(upper));
    }

    [Fact]
    public void BlessingDestroysUpToHalfTheFracturesInProportionAndAllAtTheEnd()
    {
        var game = new Game("Gameplay").Do("wait 1");
        var s = Structure;
        int total = s.Fractures.Count;
        // Half a blessing destroys floor(0.5 * total * 0.5) fractures at once: 39 gives 9.75, so
        // 9, leaving 30.
        s.DestroyFromBlessing(0.5f);
        Assert.Equal(total - (int)(0.5f * total * 0.5f), s.Fractures.Count);
        game.Do("wait 0");
        // Earlier losses (here also the debris) count toward the target of floor(0.8 * total / 2).
        int left = s.Fractures.Count;
        s.DestroyFromBlessing(0.8f);
        // With 39, floor(0.8 * 39 * 0.5) = floor(15.6) = 15 gives a target of 24 left; if debris
        // already left fewer, nothing more goes.
        Assert.Equal(System.Math.Min(left, total - (int)(0.8f * total * 0.5f)), s.Fractures.Count);
        s.DestroyFromBlessing(1f);
        Assert.Empty(s.Fractures);
        game.Do("wait 0");
        // After a frame an empty structure deactivates and its grid is all zero.
        Assert.False(s.gameObject.activeSelf);
        Assert.All(s.Grid, b => Assert.Equal(0, b));
        NoErrors(game);
    }

    [Fact]
    public void TheFallingStructureBreaksWhereItLands()
    {
        var game = new Game("Gameplay").Do("wait 0");
        var s = Game.Find<DestructibleVoxelObjectInstance>("FallingStructure");
        var before = s.Fractures.ToList();
        // Kept to show that the collider still holds this same mesh object after the landing.
        var collider = s.GetComponent<MeshCollider>().sharedMesh;
        game.Do("wait 1");

        // It lands at 7.7 m/s from 3 m, touching the ground at the middle of its base, (-4, 0, 0).
        Assert.Equal(0f, s.transform.position.y, 3);
        var removed = before.Except(s.Fractures).ToList();
        Assert.NotEmpty(removed);
        // Centre is local, so the structure's position is added; every removed fracture has a
        // voxel within 0.5 + 0.175 = 0.675 of the contact point.
        Assert.All(removed, f => Assert.Contains(f.Data.Positions, p => (Centre(f, p) + s.transform.position - new Vector3(-4, 0, 0)).magnitude <= 0.5f + 0.7f * Scale));
        Assert.Equal(removed.Count, Shards().Length);
        Assert.Same(collider, s.GetComponent<MeshCollider>().sharedMesh);
        NoErrors(game);
    }

    [Theory]
    [InlineData(1f, true)]
    [InlineData(3f, false)]
    public void AStructureStaysWholeWhenItLandsAt5OrLessOrIsNotDynamic(float height, bool dynamic)
    {
        // No frame runs before the changes, so the structure starts from the new height.
        var game = new Game("Gameplay");
        var s = Game.Find<DestructibleVoxelObjectInstance>("FallingStructure");
        // Case (1, true) lands at 4.4 m/s, at most 5; case (3, false) lands at 7.7 m/s but is not
        // dynamic.
        s.Dynamic = dynamic;
        s.transform.position = new Vector3(-5, height, -1);
        game.Do("wait 1");

        // From 1 m it lands at 4.4 m/s.
        Assert.Equal(0f, s.transform.position.y, 3);
        Assert.Equal(39, s.Fractures.Count);
        Assert.Empty(Shards());
    }

    [Fact]
    public void DebugViewButtonsBoxEachFractureAndAddThenRemoveItsViews()
    {
        // CreatePhysicsView runs twice; the checks below show the second call adds no colliders.
        var game = new Game("Gameplay").Do("wait 1", "call Structure CreatePhysicsView", "call Structure CreatePhysicsView", "call Structure CreateFractureViews");
        var s = Structure;
        Assert.False(s.GetComponent<MeshCollider>().enabled);
        // Boxes follow fracture order, each centred at (offset + size / 2) * scale and as large as
        // the full fracture, unlike shard boxes, which are one voxel smaller.
        Assert.Equal(s.Fractures.Select(f => ((Vector3)f.Offset + (Vector3)f.Data.Size * 0.5f) * Scale), s.GetComponents<BoxCollider>().Select(b => b.center));
        Assert.Equal(s.Fractures.Select(f => (Vector3)f.Data.Size * Scale), s.GetComponents<BoxCollider>().Select(b => b.size));
        // Each fracture view is a child named View at its offset times the scale.
        Assert.Equal(s.Fractures.Select(f => (Vector3)f.Offset * Scale), s.transform.Cast<Transform>().Where(t => t.name == "View").Select(t => t.localPosition));
        game.Do("call Structure DestroyFractureViews");
        Assert.Empty(s.transform.Cast<Transform>());
        NoErrors(game);
    }

    [Fact]
    public void LevelButtonsCountVerticesBoundTheStructureAndRemoveItsColliders()
    {
        var game = new Game("Gameplay").Do("wait 1", "call Level CountVertices");
        Assert.Contains("Log: " + Structure.GetComponent<MeshFilter>().sharedMesh.vertexCount, game.Log);
        // 8 voxels of 0.25 span 2 units from the origin, so the bounds centre is (1, 1, 1).
        Assert.Equal(new Bounds(Vector3.one, 2 * Vector3.one), Game.Find<VoxelAssetInstance>("Level").GetBounds());
        // At once, with no frame run, as outside play mode.
        Example.Program.Call(Game.Find("Level"), "RemovePhysics");
        Assert.Empty(Game.Find("Level").GetComponentsInChildren<Collider>());
        // With no collider left the click hits nothing, so all 39 fractures stay.
        game.Do("click 640 360");
        Assert.Equal(39, Structure.Fractures.Count);
    }

    [Fact]
    public void PreviewMeshesLaysOutOneMeshOfEachSizeApart()
    {
        var game = new Game("Gameplay").Do("wait 1", "call FracturePool PreviewMeshes");
        var previews = Game.Find("Preview").transform.Cast<Transform>().ToList();
        Assert.Equal(216, previews.Select(t => t.name).Distinct().Count());
        Assert.All(previews, t => Assert.Equal(t.name, t.GetComponent<MeshFilter>().sharedMesh.name));
        // Previews sit 6 * 0.25 * 2 = 3 units apart per size step, so dividing and rounding gives
        // back the size: (2, 3, 1) sits at (6, 9, 3).
        Assert.All(previews, t => Assert.Equal(t.name, Vector3Int.RoundToInt(t.localPosition / (6 * Scale * 2)).ToString()));
        NoErrors(game);
    }
}
