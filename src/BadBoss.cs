/*
 * Boss prop that fires its Scream animation trigger once, three to five seconds after starting. On
 * a LocationCompleted signal it hands its spawner to its own parent, destroys itself and spawns.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class BadBoss : MonoBehaviour
{
    [SerializeField] private SpawnObjectWithParticles _Spawner = null;
    [SerializeField] private Animator _Animator = null;
    [Inject]
    private SignalBus _SignalBus = null;

    private void Start()
    {
        _SignalBus.Subscribe<GameplaySignals.LocationCompleted>(LocationCompleted);
        StartCoroutine(ScreamRoutine());
    }

    private void OnDestroy()
    {
        _SignalBus.Unsubscribe<GameplaySignals.LocationCompleted>(LocationCompleted);
    }

    private void LocationCompleted()
    {
        // Reparenting first keeps the spawner alive, since destroying this object would otherwise
        // take the child with it at the end of the frame.
        _Spawner.transform.SetParent(this.transform.parent);
        Destroy(base.gameObject);
        _Spawner.Spawn();
    }

    private IEnumerator ScreamRoutine()
    {
        yield return new WaitForSeconds(Random.Range(3.0f, 5.0f));
        _Animator.SetTrigger("Scream");
    }
}
