/*
 * Shows one icon per player health point. Start clones the prefab MaxHealth times, and each hit
 * destroys icons from the end until the count matches Health. Enabling the panel or a PlayClicked
 * signal hides all icons and pops them back in one by one, and the content follows whether the
 * player object is active.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public sealed class HealthPanel : MonoBehaviour
{
	[SerializeField] private float _delay = 2.0f;
	[SerializeField] private GameObject _HealthPrefab = null;
	[SerializeField] private GameObject _Content = null;

	[Inject] private PlayerController _Player = null;
	[Inject] private SignalBus _SignalBus = null;

	private List<GameObject> _HealthObjects = new List<GameObject>();
	private Coroutine _enableRoutine = null;

	private void Awake()
	{
		// Hides the template so only clones show; clones of the inactive template are also created
		// inactive.
		_HealthPrefab.SetActive(false);
	}

	private void Start()
	{
		for (int i = 0; i < _Player.MaxHealth; ++i)
		{
			var clone = Instantiate(_HealthPrefab, _Content.transform);
			_HealthObjects.Add(clone);
		}

		_Player.OnHit += OnPlayerHit;
		_SignalBus.Subscribe<GameplaySignals.PlayClicked>(PlayStarted);
	}

	private void OnDestroy()
	{
		_SignalBus.Unsubscribe<GameplaySignals.PlayClicked>(PlayStarted);
		_Player.OnHit -= OnPlayerHit;
	}

	/// <summary>
	/// On first enable the list is still empty, but the coroutine waits 0.5 s, and Start has filled
	/// the list by then.
	/// </summary>
	private void OnEnable()
	{
		for (int i = 0; i < _HealthObjects.Count; ++i)
		{
			_HealthObjects[i].SetActive(false);
		}

		// Restarting replaces a running pop-in so that two never interleave.
		if (_enableRoutine != null) { StopCoroutine(_enableRoutine); }
		_enableRoutine = StartCoroutine(Enable());
	}

	private void OnDisable()
	{
		for (int i = 0; i < _HealthObjects.Count; ++i)
		{
			_HealthObjects[i].SetActive(false);
		}
	}

	private void PlayStarted()
	{
		for (int i = 0; i < _HealthObjects.Count; ++i)
		{
			_HealthObjects[i].SetActive(false);
		}

		if (_enableRoutine != null) { StopCoroutine(_enableRoutine); }
		_enableRoutine = StartCoroutine(Enable());
	}

	private IEnumerator Enable()
	{
		yield return new WaitForSeconds(0.5f);

		// By index, as a hit may remove icons between two of them.
		for (int i = 0; i < _HealthObjects.Count; ++i)
		{
			var health = _HealthObjects[i];
			health.SetActive(true);
			// Each icon grows to 1.1 and shrinks back to 1 over 0.4 s, and the next icon starts
			// 0.2 s later.
			health.transform.DOScale(new Vector3 { x = 1.1f, y = 1.1f, z = 1.1f }, 0.2f).
				OnComplete(() =>
				{
					health.transform.DOScale(Vector3.one, 0.2f);
				});		
			yield return new WaitForSeconds(0.2f);
		}
		yield break;
	}

	private void Update()
	{
		// Hides the icons while the player object is inactive in the hierarchy.
		_Content.SetActive(_Player.gameObject.activeInHierarchy);
	}
	private void OnPlayerHit()
	{
		// Removes icons from the end; for example, 5 icons and Health 3 destroys the last two.
		// Health at or above the count does nothing, so icons are never added back.
		if (_Player.Health < _HealthObjects.Count)
		{
			while (_HealthObjects.Count > _Player.Health)
			{
				var last = _HealthObjects[_HealthObjects.Count - 1];
				_HealthObjects.RemoveAt(_HealthObjects.Count - 1);
				Destroy(last);
			}
		}
	}

}
