/*
 * Editor-button helpers for inspecting an assigned DestructibleVoxelObjectInstance: one replaces
 * the mesh collider with one box per fracture, another adds a child object at each fracture's
 * offset. Both read Fractures and ScaleMultiplier from the instance, so it must be set first.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestructibleVoxelObjectInstanceDebugView : MonoBehaviour
{
    private DestructibleVoxelObjectInstance _instance;
    private readonly List<GameObject> _fractureViews = new List<GameObject>();
    private readonly List<Collider> _colliders = new List<Collider>();


    public DestructibleVoxelObjectInstance Instance
    {
        get => _instance;
        set => SetInstance(value);
    }

    private void SetInstance(DestructibleVoxelObjectInstance instance)
    {
        _instance = instance;
    }

    [EditorButton]
    private void CreatePhysicsView()
    {
        foreach (var c in _colliders)
        {
            Destroy(c);
        }
        _colliders.Clear();
        gameObject.GetComponent<MeshCollider>().enabled = false;
        foreach (var fracture in _instance.Fractures)
        {
            var boxCollider = gameObject.AddComponent<BoxCollider>();
            var size = fracture.Data.Size;
            var offset = fracture.Offset;

            var boxSize = new Vector3(size.x, size.y, size.z) * Instance.ScaleMultiplier;

            // Box centre is the fracture offset plus half its size, scaled; offset (2,0,4) and
            // size (2,2,2) at scale 0.5 give centre (1.5,0.5,2.5) and size (1,1,1).
            var boxOffset = new Vector3(offset.x + size.x * 0.5f, offset.y + size.y * 0.5f, offset.z + size.z * 0.5f) * Instance.ScaleMultiplier;

            boxCollider.center = boxOffset;
            boxCollider.size = boxSize;

            _colliders.Add(boxCollider);
        }
    }

    [EditorButton]
    private void CreateFractureViews()
    {
        // Earlier views are removed first, so repeated calls keep one view per fracture.
        DestroyFractureViews();
        foreach (var fracture in _instance.Fractures)
        {
            var fractureViewGameObject = new GameObject();
            fractureViewGameObject.name = "View";
            var t = fractureViewGameObject.transform;
            t.SetParent(transform);
            var offset = fracture.Offset;
            // Children use local space, so views follow this object's transform and are scaled
            // only by ScaleMultiplier.
            t.localPosition = new Vector3(offset.x, offset.y, offset.z) * Instance.ScaleMultiplier;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;

            fractureViewGameObject.AddComponent<MeshFilter>();
            fractureViewGameObject.AddComponent<MeshRenderer>();

            _fractureViews.Add(fractureViewGameObject);
        }
    }

    [EditorButton]
    private void DestroyFractureViews()
    {
        foreach (var fractureView in _fractureViews)
        {
            Destroy(fractureView);
        }
        _fractureViews.Clear();
    }

    [EditorButton]
    private void Explode()
    {

    }
}
