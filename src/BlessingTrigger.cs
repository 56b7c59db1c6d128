/*
 * Area around a blessing object that lets the player channel. Entering with the Player-tagged
 * solid collider locks the object and allows blessing on the controller, and leaving undoes both.
 * While the player is inside, each frame swaps waiting and activated particles by whether
 * channeling is on. Disable, called by the object on completion, turns off the collider and shows
 * the completed visuals.
 */
using UnityEngine;
using Zenject;

public class BlessingTrigger : MonoBehaviour
{
    [Inject] private BlessingController Blessing { get; set; } = null;

    [SerializeField] private bool _IsInside = false;
    [SerializeField] private BlessingObject _BlessingObject = null;

    [SerializeField] private Collider _Collider = null;
    [SerializeField] private GameObject _enabledObject = null;
    [SerializeField] private GameObject _completedObject = null;

    [SerializeField] private ParticleSystem _waitingParticles = null;
    [SerializeField] private ParticleSystem _activatedParticles = null;
    [SerializeField] private ParticleSystem _completedParticles = null;

    private void Start()
    {
        _waitingParticles.Play();
    }

    public void Disable()
    {
        // Turning off the collider stops further enter and exit callbacks, so a completed trigger
        // cannot allow blessing again.
        _Collider.enabled = false;
        _IsInside = false;
        _BlessingObject.IsTriggerLocked = false;
        Blessing.IsBlessingAllowed = false;

        _waitingParticles.Stop();
        _activatedParticles.Stop();
        _completedParticles.Play();

        _enabledObject.SetActive(false);
        _completedObject.SetActive(true);
    }

    private void OnDestroy()
    {
        // Clears the shared flag so that destroying the trigger does not leave blessing allowed.
        Blessing.IsBlessingAllowed = false;
    }

    private void Update()
    {
        // Outside the area nothing runs here; the exit handler has already restored the waiting
        // particles.
        if (_IsInside)
        {
            if (Blessing.IsBlessing)
            {
                if (!_activatedParticles.isPlaying)
                {
                    _activatedParticles.Play();
                }
                _waitingParticles.Stop();
            }
            else
            {
                _activatedParticles.Stop();
                if (!_waitingParticles.isPlaying)
                {
                    _waitingParticles.Play();
                }              
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the Player-tagged object's non-trigger collider counts; trigger colliders on it are
        // ignored.
        if (!other.gameObject.tag.Equals("Player") || other.isTrigger)
        {
            return;
        }

        _IsInside = true;
        _BlessingObject.IsTriggerLocked = true;
        Blessing.IsBlessingAllowed = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.gameObject.tag.Equals("Player") || other.isTrigger)
        {
            return;
        }

        _IsInside = false;
        _BlessingObject.IsTriggerLocked = false;
        // Channeling already in progress is not stopped here, but BlessingObject stops
        // accumulating once the lock is cleared.
        Blessing.IsBlessingAllowed = false;
        _activatedParticles.Stop();
        _waitingParticles.Play();
    }
}
