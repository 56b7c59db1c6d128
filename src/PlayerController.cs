using System;
using UnityEngine;
using Zenject;

/// <summary>
/// Moves the player on the ground plane and takes hits; at no health the game is lost and the
/// player goes inactive.
/// </summary>
public sealed class PlayerController : MonoBehaviour
{
    [SerializeField] private int _MaxHealth = 3;
    [SerializeField] private float _Speed = 4.0f;

    [Inject] private InputController _Input = null;
    [Inject] private SignalBus _SignalBus = null;

    public int MaxHealth { get { return _MaxHealth; } }
    public int Health { get; private set; }

    public event Action OnHit;

    private void Awake()
    {
        Health = _MaxHealth;
    }

    private void Update()
    {
        Vector2 movement = _Input.Movement;
        transform.position += new Vector3(movement.x, 0.0f, movement.y) * (_Speed * Time.deltaTime);
    }

    public void Hit(int damage)
    {
        Health = Mathf.Max(Health - damage, 0);
        OnHit?.Invoke();
        if (Health == 0)
        {
            _SignalBus.Fire(new GameplaySignals.GameOverLose());
            gameObject.SetActive(false);
        }
    }
}
