/*
 * Accumulates channeling time for one blessing target while its trigger is locked and the player
 * is channeling. Each frame it reports progress and feeds it to the voxel destruction. On reaching
 * the duration it stops particles, disables the trigger, fires completion and runs every listed
 * spawner once.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public sealed class BlessingObject : MonoBehaviour
{
    [Inject] private BlessingController Blessing { get; set; } = null;
    [Inject] private SignalBus _SignalBus = null;

    [SerializeField] private BlessingTrigger _Trigger = null;
    [SerializeField] private float _Current = 0.0f;
    [SerializeField] private float _ChannelingDuration = 0.0f;

    [SerializeField] private GameObject _original = null;
    [SerializeField] private DestructibleVoxelObjectInstance _destructible = null;
    [SerializeField] private ParticleSystem _blessingParticles = null;
    [SerializeField] private List<SpawnObjectWithParticles> _spawners = null;

    public bool IsTriggerLocked { get; set; } = false;

    public bool IsComplete
    {
        // With a zero duration the object counts as complete from the start and never channels.
        get { return _Current >= _ChannelingDuration; }
    }

    private void Update()
    {
        if (IsTriggerLocked && !IsComplete && Blessing.IsBlessing)
        {
            _Current += Time.deltaTime;
            // Clamping makes the last frame land exactly on the duration; for example, 2.9 plus
            // 0.2 with a 3 s duration gives 3, so IsComplete turns true on that frame.
            _Current = Mathf.Clamp(_Current, 0.0f, _ChannelingDuration);
            _SignalBus.Fire(new GameplaySignals.BlessingChannelingChange { NormalizedValue = _Current / _ChannelingDuration });
            _destructible.DestroyFromBlessing(_Current / _ChannelingDuration);

            if (IsComplete)
            {
                _blessingParticles.Stop();
                // Disable clears IsTriggerLocked, and IsComplete stays true, so this completion
                // branch runs only once.
                _Trigger.Disable();
                _SignalBus.Fire(new GameplaySignals.BlessingChannelingCompleted());
                foreach (var spawner in _spawners)
                {
                    spawner.Spawn();
                }
            }
            else
            {
                if (!_blessingParticles.isPlaying)
                {
                    _blessingParticles.Play();
                }
            }
        }
        else
        {
            // Any frame without active channeling stops the blessing particles, including after
            // completion.
            _blessingParticles.Stop();
        }
    }
}
