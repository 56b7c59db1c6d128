/*
 * Fades the referenced fader out once, when this component starts.
 */
using UnityEngine;

public class FadeOutOnStart : MonoBehaviour
{
    [SerializeField] private Fader _fader = null;

    private void Start()
    {
        _fader.FadeOut();
    }
}
