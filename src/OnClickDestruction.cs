/*
 * On a left click, raycasts from the camera through the mouse and carves a sphere of _radius at
 * the hit point out of every destructible voxel object that has a collider inside that sphere.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnClickDestruction : MonoBehaviour
{
    [SerializeField]
    private Camera _camera;
    [SerializeField]
    private float _radius;

    private void Update()
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }
        if (Physics.Raycast(_camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hitInfo))
        {
            // A set, so an object with several colliders in range is carved only once.
            var toDestroy = new HashSet<DestructibleVoxelObjectInstance>();
            foreach (var collider in Physics.OverlapSphere(hitInfo.point, _radius))
            {
                var destructible = collider.GetComponentInParent<DestructibleVoxelObjectInstance>();
                if (destructible != null)
                {
                    toDestroy.Add(destructible);
                }
            }
            foreach (var destructible in toDestroy)
            {
                destructible.DestroySphere(hitInfo.point, _radius);
            }
        }
    }
}
