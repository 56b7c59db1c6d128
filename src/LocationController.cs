using System;
using System.Linq;
using UnityEngine;
using Zenject;

/// <summary>
/// Completes the location once every blessing object of the scene is complete: LocationCompleted,
/// then GameOverWin.
/// </summary>
public sealed class LocationController : IInitializable, IDisposable
{
    [Inject] private SignalBus _SignalBus = null;

    public void Initialize()
    {
        _SignalBus.Subscribe<GameplaySignals.BlessingChannelingCompleted>(OnBlessingCompleted);
    }

    public void Dispose()
    {
        _SignalBus.TryUnsubscribe<GameplaySignals.BlessingChannelingCompleted>(OnBlessingCompleted);
    }

    private void OnBlessingCompleted()
    {
        if (UnityEngine.Object.FindObjectsOfType<BlessingObject>().All(x => x.IsComplete))
        {
            _SignalBus.Fire(new GameplaySignals.LocationCompleted());
            _SignalBus.Fire(new GameplaySignals.GameOverWin());
        }
    }
}
