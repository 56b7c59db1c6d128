/*
 * Makes a NavMesh character either wander between random nearby points or stand idle, chosen once
 * at start from _isWalking. Start runs Delay, which switches the agent off and on over two frames
 * before setting any destination. In walking mode, Search then loops each frame: on arrival it
 * plays Idle, waits _idleTime seconds, picks a new point within 10 units and runs again. Each
 * animation switch first clears the opposite trigger, so the animator is not left with both set.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public sealed class CleansedCharacterController : MonoBehaviour {
  #region Private Variables
  [SerializeField]
  private bool _isWalking;
  [SerializeField]
  private NavMeshAgent _navMeshAgent;
  [SerializeField]
  private float _idleTime = 1f;
  [SerializeField]
  private EnemyAnimationController _enemyAnimationController;
  #endregion

  private void Start() {
    StartCoroutine(Delay());
  }

  IEnumerator Delay() {
    _navMeshAgent.enabled = false;
    yield return null;
    _navMeshAgent.enabled = true;

    //Wait for navmesh stuff to initialize properly
    yield return null;

    if (_isWalking) {
      _navMeshAgent.isStopped = false;
      _navMeshAgent.SetDestination(RandomNavmeshLocation(10f));
      _enemyAnimationController.Animator.ResetTrigger("Idle");
      _enemyAnimationController.Run();
      StartCoroutine(Search());
    }
    else {
      // Run is fired and then replaced by Idle, with each opposite trigger cleared first, so the
      // animator ends on Idle.
      _enemyAnimationController.Animator.ResetTrigger("Idle");
      _enemyAnimationController.Run();
      _enemyAnimationController.Animator.ResetTrigger("Run");
      _enemyAnimationController.Idle();
    }
  }

  IEnumerator Search() {
    yield return null;
    _navMeshAgent.enabled = true;
    yield return null;
    while (true) {
      // An off-mesh agent has no path state to read, so it is checked again next frame.
      if (!_navMeshAgent.isOnNavMesh) {
        yield return null;
        continue;
      }

      // An infinite remaining distance means no distance has been computed yet, so arrival counts
      // only once the path is complete and no distance is left.
      if (_navMeshAgent.remainingDistance != Mathf.Infinity &&
          _navMeshAgent.pathStatus == NavMeshPathStatus.PathComplete &&
          _navMeshAgent.remainingDistance == 0) {
        _enemyAnimationController.Animator.ResetTrigger("Run");
        _enemyAnimationController.Idle();
        yield return new WaitForSeconds(_idleTime);
        _navMeshAgent.isStopped = false;
        _navMeshAgent.SetDestination(RandomNavmeshLocation(10f));
        _enemyAnimationController.Animator.ResetTrigger("Idle");
        _enemyAnimationController.Run();
      }

      yield return null;
    }
  }

  public Vector3 RandomNavmeshLocation(float radius) {
    Vector3 randomDirection = Random.insideUnitSphere * radius + transform.position;
    NavMeshHit hit;
    Vector3 finalPosition = Vector3.zero;
    // The random point lies anywhere in a sphere around the character and is moved to the nearest
    // NavMesh point within the same radius on area mask 1. If no point is found, this returns
    // Vector3.zero, the world origin.
    if (NavMesh.SamplePosition(randomDirection, out hit, radius, 1)) {
      finalPosition = hit.position;
    }
    return finalPosition;
  }
}
