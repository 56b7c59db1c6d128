/*
 * Exposes a serialized camera reference that other components receive by injection.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField] private Camera _Camera = null;

    public Camera Camera { get { return _Camera; } }
}
