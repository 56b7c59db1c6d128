/*
 * Fades a canvas group to opaque or transparent over a fixed duration, killing any running fade
 * first, and returns the tween.
 */
using DG.Tweening;
using UnityEngine;

public class Fader : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup = null;
    [SerializeField] private float _fadeDuration = 0.0f;

    public Tween FadeIn()
    {
        _canvasGroup.DOKill();
        return _canvasGroup.DOFade(1.0f, _fadeDuration);
    }

    public Tween FadeOut()
    {
        _canvasGroup.DOKill();
        return _canvasGroup.DOFade(0.0f, _fadeDuration);
    }
}
