/*
 * One pooled fragment of a fractured voxel object. SetData configures it from its fracture data:
 * fragments with fewer than four voxels only burst into particles. Larger ones get a material
 * window into the original grid, a collider sized to the piece and a mass equal to their voxel
 * count. Each then emits rubble particles and returns to FracturePool after a random lifetime. A
 * fast impact with anything but another fragment hides it early, and ForceReturnToPool ends it at
 * once.
 */
using System.Collections;
using UnityEngine;

public class VoxelObjectFractureInstance : MonoBehaviour
{
    /// <summary>
    /// A new lifetime in seconds is drawn between these two bounds on each SetData.
    /// </summary>
    [SerializeField] private float _minLifetime = 0.0f;
    [SerializeField] private float _maxLifetime = 0.0f;
    /// <summary>
    /// Impacts faster than this relative speed hide the fragment and emit particles.
    /// </summary>
    [SerializeField] private float _minCollisionRelativeSpeedToDestroy = 0.0f;
    [SerializeField] private MeshFilter _meshFilter = null;
    [SerializeField] private MeshRenderer _meshRenderer = null;
    [SerializeField] private MeshCollider _meshCollider = null;
    [SerializeField] private BoxCollider _boxCollider = null;
    [SerializeField] private Rigidbody _rigidbody = null;

    [SerializeField] private VoxelObjectFracture _voxelObjectFracture = null;
    [SerializeField] private ParticleSystem _particleSystem = null;

    /// <summary>
    /// Number of voxels trimmed from each collider axis, with at least one voxel kept; for example,
    /// size 4 gives a collider 3 voxels wide.
    /// </summary>
    private const float ColliderSizeChange = 1.0f;

    /// <summary>
    /// Converts voxel units to local units; set by SetData.
    /// </summary>
    private float _scaleMultiplier;

    public float Mass { set { _rigidbody.mass = value; } }
    public Mesh Mesh { set { _meshFilter.sharedMesh = value; } }

    public void SetData(VoxelObjectFracture voxelObjectFracture, Material material, float scaleMultiplier)
    {
        _voxelObjectFracture = voxelObjectFracture;
        _scaleMultiplier = scaleMultiplier;

        // Size is clamped per axis to MaxSize, and the particle origin goes to the centre of that
        // box; for example, size (4,2,6) with scale 0.5 puts it at (1,0.5,1.5).
        var size = Vector3Int.Min(_voxelObjectFracture.Size, VoxelObjectFracture.MaxSize);
        _particleSystem.transform.localPosition = new Vector3(size.x, size.y, size.z) * (0.5f * _scaleMultiplier);

        // Under four voxels there is no renderer or physics. The piece only emits particles, and
        // it still returns to the pool after its lifetime.
        if (_voxelObjectFracture.Positions.Count < 4)
        {
            _meshRenderer.enabled = false;
            SetPhysicsState(false);
            EmitParticles();
            StartCoroutine(ReturnToPool());
            return;
        }

        _meshRenderer.enabled = true;
        _meshRenderer.sharedMaterial = material;

        var originalGridSize = _voxelObjectFracture.OriginalGridSize;
        // Size as a fraction of the original grid; for example, 4 of 16 gives 0.25, and w is 1.
        var sizeScale = new Vector4((float)size.x / originalGridSize.x, (float)size.y / originalGridSize.y, (float)size.z / originalGridSize.z, 1.0f);
        var offset = _voxelObjectFracture.Offset;

        // Pulls the offset back so that offset plus size stays inside the grid; for example,
        // offset 14, size 4 and grid 16 become offset 12. An exact fit also enters this branch but
        // leaves the offset unchanged.
        if (offset.x + size.x >= originalGridSize.x)
        {
            offset.x = originalGridSize.x - size.x;
        }

        if (offset.y + size.y >= originalGridSize.y)
        {
            offset.y = originalGridSize.y - size.y;
        }

        if (offset.z + size.z >= originalGridSize.z)
        {
            offset.z = originalGridSize.z - size.z;
        }

        var offsetScale = new Vector4((float)offset.x / originalGridSize.x, (float)offset.y / originalGridSize.y, (float)offset.z / originalGridSize.z, 0.0f);

        // A per-renderer property block sets _Offset and _SizeScale without modifying the shared
        // material.
        var materialProperties = new MaterialPropertyBlock();
        materialProperties.SetVector("_Offset", offsetScale);
        materialProperties.SetVector("_SizeScale", sizeScale);
        _meshRenderer.SetPropertyBlock(materialProperties);

        // Per-axis collider scale is (size - 1) / size with the numerator at least 1; for example,
        // size 4 gives 0.75 and size 1 gives 1.
        var widthDivider = (Mathf.Max(size.x - ColliderSizeChange, 1)) / size.x;
        var heightDivider = (Mathf.Max(size.y - ColliderSizeChange, 1)) / size.y;
        var lengthDivider = (Mathf.Max(size.z - ColliderSizeChange, 1)) / size.z;

        // Half a scaled voxel, used as the mesh collider's local offset.
        var offsetMultiplier = 0.5f * _scaleMultiplier;

        // A missing mesh collider falls back to the box collider, here and in SetPhysicsState.
        if (_meshCollider)
        {
            _meshCollider.transform.localScale = new Vector3(widthDivider, heightDivider, lengthDivider);
            _meshCollider.transform.localPosition = new Vector3(offsetMultiplier, offsetMultiplier, offsetMultiplier);
            _meshCollider.sharedMesh = _meshFilter.sharedMesh;
        }
        else
        {
            var colliderSize = new Vector3(Mathf.Max(1, size.x - ColliderSizeChange), Mathf.Max(1, size.y - ColliderSizeChange), Mathf.Max(1, size.z - ColliderSizeChange));
            _boxCollider.size = colliderSize * _scaleMultiplier;
            // The box centre sits at the middle of the full, untrimmed piece; for example, size 4
            // at scale 0.5 gives a centre of 1 and a box 1.5 wide.
            _boxCollider.center = new Vector3(size.x, size.y, size.z) * (0.5f * _scaleMultiplier);
        }

        SetPhysicsState(true);
        // Mass is the voxel count, so a 20-voxel piece weighs 20.
        _rigidbody.mass = _voxelObjectFracture.Positions.Count;
        EmitParticles();
        StartCoroutine(ReturnToPool());
    }

    private void OnDestroy()
    {
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Fragment-on-fragment hits are ignored, so touching pieces do not shatter each other.
        if (collision.gameObject.GetComponent<VoxelObjectFractureInstance>() != null)
        {
            return;
        }

        if (collision.relativeVelocity.magnitude > _minCollisionRelativeSpeedToDestroy)
        {
            // The fragment is hidden and frozen, but the return coroutine keeps running, so it
            // stays in place until its lifetime ends.
            SetRendererState(false);
            SetPhysicsState(false);
            // The burst moves out along the contact normal by a quarter of the piece's clamped,
            // scaled diagonal, so particles appear on the struck face.
            _particleSystem.transform.position += collision.GetContact(0).normal * (Vector3Int.Min(_voxelObjectFracture.Size, VoxelObjectFracture.MaxSize).magnitude * _scaleMultiplier * 0.25f);
            EmitParticles();
        }
    }

    private void EmitParticles()
    {
        if (_particleSystem == null) { return; }
        var main = _particleSystem.main;
        var originalMaxParticles = main.maxParticles;
        // Emits at most half the system's maximum; for example, 300 voxels with a maximum of 200
        // emits 100.
        var count = Mathf.Min(_voxelObjectFracture.Positions.Count, (originalMaxParticles / 2));
        // Only the first rubble entry's colour is used, both for the burst and for recolouring.
        _particleSystem.Emit(new ParticleSystem.EmitParams { startColor = _voxelObjectFracture.FractureRubbleData.Rubble[0].Color }, count);

        // The buffer is sized to maxParticles, and every live particle, including those from
        // earlier bursts, is recoloured.
        var particles = new ParticleSystem.Particle[originalMaxParticles];
        var particleCount = _particleSystem.GetParticles(particles, particles.Length);
        for (var i = 0; i < particleCount; ++i)
        {
            particles[i].startColor = _voxelObjectFracture.FractureRubbleData.Rubble[0].Color;
        }
        _particleSystem.SetParticles(particles);

        _particleSystem.Play();
    }

    public void ForceReturnToPool()
    {
        // Stops the pending lifetime return so the fragment is not released twice.
        StopAllCoroutines();
        FracturePool.Instance.Release(this);
        SetPhysicsState(false);
    }

    private IEnumerator ReturnToPool()
    {
        var timer = Random.Range(_minLifetime, _maxLifetime);
        yield return new WaitForSeconds(timer);
        FracturePool.Instance.Release(this);
        // After release the fragment stays kinematic with colliders off until SetData enables
        // physics again.
        SetPhysicsState(false);
    }

    private void SetPhysicsState(bool active)
    {
        if (_meshCollider)
        {
            _meshCollider.enabled = active;
        }
        else
        {
            _boxCollider.enabled = active;
        }
        // Inactive means kinematic, so a hidden fragment neither falls nor gets pushed.
        _rigidbody.isKinematic = !active;
    }

    private void SetRendererState(bool active)
    {
        _meshRenderer.enabled = active;
    }
}
