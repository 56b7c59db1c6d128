// Stand-in for UnityEngine.AI (NavMeshAgent, NavMesh, NavMeshHit, NavMeshPathStatus), written for
// this project; not Unity's code. The navigation mesh is the flat ground plane y = 0.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathInvalid,
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        /// <summary>The point of the ground plane below or above the source, if within maxDistance of it.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            bool found = Mathf.Abs(sourcePosition.y) <= maxDistance;
            hit = found ? new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) } : default;
            return found;
        }
    }

    /// <summary>Walks straight over the ground plane toward its destination at its speed, facing where it goes.</summary>
    public class NavMeshAgent : Behaviour
    {
        /// <summary>How far above or below the ground plane the agent still counts as on it.</summary>
        private const float GroundTolerance = 1f;
        [NonSerialized] private bool _hasPath;
        [NonSerialized] private Vector3 _destination;

        public float speed { get; set; } = 3.5f;
        public bool isStopped { get; set; }
        [field: NonSerialized] public NavMeshPathStatus pathStatus { get; private set; } = NavMeshPathStatus.PathInvalid;
        public bool isOnNavMesh => isActiveAndEnabled && Mathf.Abs(transform.position.y) <= GroundTolerance;

        public Vector3 destination
        {
            get => _destination;
            set => SetDestination(value);
        }

        /// <summary>Distance left on the ground plane; Infinity before any path, exactly 0 on arrival.</summary>
        public float remainingDistance
        {
            get
            {
                float distance = _hasPath ? Flat(_destination - transform.position).magnitude : Mathf.Infinity;
                return distance < 1e-4f ? 0f : distance;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("NavMeshAgent " + name + " gets no destination: it is inactive or off the ground plane.");
                return false;
            }
            _destination = new Vector3(target.x, 0f, target.z);
            _hasPath = true;
            pathStatus = NavMeshPathStatus.PathComplete;
            return true;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (!_hasPath || isStopped || !isOnNavMesh)
            {
                return;
            }
            var position = transform.position;
            var toGo = Flat(_destination - position);
            float distance = toGo.magnitude;
            if (distance == 0f)
            {
                return;
            }
            transform.rotation = Quaternion.LookRotation(toGo);
            transform.position = speed * deltaTime >= distance
                ? new Vector3(_destination.x, position.y, _destination.z)
                : position + toGo * (speed * deltaTime / distance);
        }

        private static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }
    }
}
