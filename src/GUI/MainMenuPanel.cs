/*
 * Start subscribes Play to the button and fades the panel out. Play fades in and loads the
 * Gameplay scene only once that tween completes. OnDestroy removes the listener.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GUI
{
    public class MainMenuPanel : MonoBehaviour
    {
        [SerializeField]
        private Fader _fader;

        [SerializeField]
        private Button _playButton;

        private void Start()
        {
            _playButton.onClick.AddListener(Play);

            _fader.FadeOut();
        }

        private void OnDestroy()
        {
            _playButton.onClick.RemoveListener(Play);
        }

        private void Play()
        {
            _fader.FadeIn().OnComplete(() => { SceneManager.LoadScene("Gameplay"); });
        }
    }
}
