/*
 * Switches to the win or lose screen on game-over signals. After a delay the fader covers the
 * view, the matching panel is shown and the other hidden, and then the fader uncovers it.
 */
using DG.Tweening;
using UnityEngine;
using Zenject;

public class GameOverPanel : MonoBehaviour
{
    [Inject]
    private SignalBus _signalBus = null;

    [SerializeField] private Fader _fader = null;
    [SerializeField] private GameObject _winPanel = null;
    [SerializeField] private GameObject _losePanel = null;

    private void Start()
    {
        _signalBus.Subscribe<GameplaySignals.GameOverWin>(OnWin);
        _signalBus.Subscribe<GameplaySignals.GameOverLose>(OnLose);
    }

    private void OnDestroy()
    {
        _signalBus.TryUnsubscribe<GameplaySignals.GameOverWin>(OnWin);
        _signalBus.TryUnsubscribe<GameplaySignals.GameOverLose>(OnLose);
    }

    private void OnWin()
    {
        var sequence = DOTween.Sequence();
        // A win waits 3 s before covering, twice as long as a loss.
        sequence.AppendInterval(3.0f);
        sequence.Append(_fader.FadeIn());
        // Runs between the two fades, so the panels swap while the view is covered.
        sequence.AppendCallback(() =>
        {
            _winPanel.SetActive(true);
            _losePanel.SetActive(false);
        });
        sequence.Append(_fader.FadeOut());
    }

    private void OnLose()
    {
        var sequence = DOTween.Sequence();
        // A loss waits 1.5 s before covering.
        sequence.AppendInterval(1.5f);
        sequence.Append(_fader.FadeIn());
        sequence.AppendCallback(() =>
        {
            _winPanel.SetActive(false);
            _losePanel.SetActive(true);
        });
        sequence.Append(_fader.FadeOut());
    }
}
