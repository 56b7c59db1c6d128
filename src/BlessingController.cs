/*
 * Tracks whether the player is channeling a blessing. Tick starts channeling on a blessing press
 * when a trigger has allowed it, and stops it on release, firing start and end signals. Channeling
 * completion, a win or a loss also force it off.
 */
using System;
using Zenject;

public sealed class BlessingController : ITickable, IInitializable, IDisposable
{
    [Inject] private InputController _Input = null;
    [Inject] private SignalBus _SignalBus = null;

    public bool IsBlessing { get; private set; } = false;
    /// <summary>
    /// Set by BlessingTrigger while the player stands inside it. A release ends channeling whatever
    /// this flag is.
    /// </summary>
    internal bool IsBlessingAllowed { get; set; } = false;

    public void Initialize()
    {
        _SignalBus.Subscribe<GameplaySignals.BlessingChannelingCompleted>(OnBlessingCompleted);
        _SignalBus.Subscribe<GameplaySignals.GameOverWin>(OnBlessingCompleted);
        _SignalBus.Subscribe<GameplaySignals.GameOverLose>(OnBlessingCompleted);
    }

    public void Dispose()
    {
        _SignalBus.TryUnsubscribe<GameplaySignals.BlessingChannelingCompleted>(OnBlessingCompleted);
        _SignalBus.TryUnsubscribe<GameplaySignals.GameOverWin>(OnBlessingCompleted);
        _SignalBus.TryUnsubscribe<GameplaySignals.GameOverLose>(OnBlessingCompleted);
    }

    public void Tick()
    {
        if (IsBlessingAllowed && _Input.BlessingDown && !IsBlessing)
        {
            IsBlessing = true;
            _SignalBus.Fire(new GameplaySignals.BlessingChannelingStart());
        }

        // Checked after the start branch, so a press and a release in the same frame start and
        // then immediately end channeling.
        if (_Input.BlessingUp && IsBlessing)
        {
            IsBlessing = false;
            _SignalBus.Fire(new GameplaySignals.BlessingChannelingEnd());
        }
    }

    /// <summary>
    /// Fires End even when not channeling, so listeners fade out on game over too.
    /// </summary>
    private void OnBlessingCompleted()
    {
        IsBlessing = false;
        _SignalBus.Fire(new GameplaySignals.BlessingChannelingEnd());
    }
}
