/*
 * Shows blessing channeling progress on screen. The canvas group fades in on a start signal and
 * fades out on end or completion, while each change signal sets the progress image's fill.
 * Subscriptions last from Start to OnDestroy.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BlessingChannelingPanel : MonoBehaviour
{
    [Inject]
    private SignalBus _signalBus = null;

    [SerializeField] private float _animationDuration = 0.0f;
    [SerializeField] private Image _progress = null;
    [SerializeField] private CanvasGroup _canvasGroup = null;

    private void Start()
    {
        _signalBus.Subscribe<GameplaySignals.BlessingChannelingStart>(OnBlessingChannelingStart);
        _signalBus.Subscribe<GameplaySignals.BlessingChannelingEnd>(OnBlessingChannelingEnd);
        _signalBus.Subscribe<GameplaySignals.BlessingChannelingCompleted>(OnBlessingChannelingCompleted);
        _signalBus.Subscribe<GameplaySignals.BlessingChannelingChange>(OnBlessingChannelingChange);
        // Starts hidden, so the panel appears only once channeling begins.
        _canvasGroup.alpha = 0.0f;
    }

    private void OnDestroy()
    {
        _signalBus.TryUnsubscribe<GameplaySignals.BlessingChannelingStart>(OnBlessingChannelingStart);
        _signalBus.TryUnsubscribe<GameplaySignals.BlessingChannelingEnd>(OnBlessingChannelingEnd);
        _signalBus.TryUnsubscribe<GameplaySignals.BlessingChannelingCompleted>(OnBlessingChannelingCompleted);
        _signalBus.TryUnsubscribe<GameplaySignals.BlessingChannelingChange>(OnBlessingChannelingChange);
    }

    private void OnBlessingChannelingStart()
    {
        // Killing running tweens first stops an unfinished fade-out from fighting this fade-in
        // when the player presses and releases quickly.
        _canvasGroup.DOKill();
        _canvasGroup.DOFade(1.0f, _animationDuration);
    }

    private void OnBlessingChannelingEnd()
    {
        _canvasGroup.DOKill();
        _canvasGroup.DOFade(0.0f, _animationDuration);
    }

    private void OnBlessingChannelingCompleted()
    {
        OnBlessingChannelingEnd();
    }

    private void OnBlessingChannelingChange(GameplaySignals.BlessingChannelingChange signal)
    {
        // NormalizedValue is the clamped 0 to 1 ratio fired by BlessingObject, so it maps straight
        // onto fillAmount; for example, 1.5 s of a 3 s channel gives 0.5.
        _progress.fillAmount = signal.NormalizedValue;
    }
}
