/*
 * Title screen that fades in and pulses its text alpha. On the first key press it fades out,
 * deactivates itself and fires PlayClicked.
 */
using DG.Tweening;
using UnityEngine;
using Zenject;

public sealed class SplashPanel : MonoBehaviour
{
    [Inject] private InputController _inputController = null;
    [Inject] private SignalBus _signalBus = null;

    [SerializeField] private float _BreatheTime = 0.25f;
    [SerializeField] private float _TargetAlpha = 0.5f;
    [SerializeField] private CanvasGroup _TextMesh = null;
    [SerializeField] private CanvasGroup _canvasGroup = null;

    /// <summary>
    /// Stops repeated key presses during the 0.5 s fade-out from starting more tweens or firing
    /// PlayClicked twice.
    /// </summary>
    private bool _started = false;

    private void Start()
    {
        _canvasGroup.alpha = 0.0f;
        _TextMesh.DOFade(_TargetAlpha, _BreatheTime).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        _canvasGroup.DOFade(1.0f, 0.5f);
    }

    private void Update()
    {
        if (!_started && _inputController.AnyKeyDown)
        {
            _started = true;
            _canvasGroup.DOFade(0.0f, 0.5f).OnComplete(() =>
            {
                // Kills the endless yoyo tween before deactivating.
                _TextMesh.DOKill();
                this.gameObject.SetActive(false);
                _signalBus.Fire(new GameplaySignals.PlayClicked());
            });
        }
    }
}
