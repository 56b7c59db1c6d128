/*
 * After _DelayBeforeDrop seconds, hides the projectors and shows the body. On any trigger contact
 * it destroys itself, damaging the player first if tagged Player.
 */
using UnityEngine;
using DG.Tweening;

public sealed class Dropable : MonoBehaviour {
  #region Private Variables
  [SerializeField]
  private GameObject _VisualBody;
  [SerializeField]
  private Projector[] _Projectors;
  [SerializeField]
  private float _DelayBeforeDrop = 1f;
  [SerializeField]
  private int _Damage = 1;
  #endregion

  private void Start() {
    DOVirtual.DelayedCall(_DelayBeforeDrop, Drop);
  }

  void Drop() {
    foreach (var projector in _Projectors) {
      projector.enabled = false;
    }
    _VisualBody.SetActive(true);
  }

  private void OnTriggerEnter(Collider other) {
    if (other.gameObject.CompareTag("Player")) {
      other.GetComponent<PlayerController>().Hit(_Damage);
    }
    // Runs for every collider, not just the player.
    Destroy(gameObject);
  }
}
