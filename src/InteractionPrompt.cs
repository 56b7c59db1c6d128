/*
 * Floating prompt shown while blessing is allowed but channeling has not started. Its text bobs up
 * and down endlessly, and each GUI pass turns it to match the camera.
 */
using DG.Tweening;
using UnityEngine;
using Zenject;

public sealed class InteractionPrompt : MonoBehaviour
{
	[SerializeField] private float _Timer = 1.0f;
	[SerializeField] private GameObject _TextObject = null;
	[Inject] private CameraController _Camera = null;
	[Inject] private BlessingController _Blessing = null;

	private void Awake()
	{
		_TextObject.SetActive(false);
		// _Timer is used as the local Y target of the bob, and the yoyo loop moves between the
		// start and that target every 0.8 s.
		_TextObject.transform.DOLocalMoveY(_Timer, 0.8f, false).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear).Play();
	}

	private void Update()
	{
		if (_Blessing.IsBlessingAllowed)
		{
			if (_Blessing.IsBlessing)
			{
				_TextObject.SetActive(false);
			}
			else
			{
				_TextObject.SetActive(true);
			}
		}
		else
		{
			_TextObject.SetActive(false);
		}
	}

	private void OnGUI()
	{
		Vector3 diff = _Camera.Camera.transform.position - transform.position;
		diff.x = diff.z = 0.0f;

		transform.LookAt(_Camera.Camera.transform.position - diff);
		// Copying the camera rotation replaces the LookAt result, keeping the prompt parallel to
		// the view.
		transform.rotation = _Camera.Camera.transform.rotation;
	}
}
