using UnityEngine;

/// <summary>
/// Brings a prefab into the scene at this object's place with a particle burst.
/// </summary>
public sealed class SpawnObjectWithParticles : MonoBehaviour
{
    [SerializeField] private GameObject _Prefab = null;
    [SerializeField] private ParticleSystem _Particles = null;

    public void Spawn()
    {
        Instantiate(_Prefab, transform.position, transform.rotation);
        _Particles.Play();
    }
}
