using System.Linq;
using UnityEngine;

public class VoxelAssetInstance : MonoBehaviour
{
    [EditorButton]
    public void RemovePhysics()
    {
        var colliders = gameObject.GetComponentsInChildren<Collider>();

        foreach (var collider in colliders)
        {
            if (collider != null)
            {
                // Immediate, as the inspector's button also runs outside play mode, where a
                // deferred Destroy is not allowed.
                DestroyImmediate(collider);
            }
        }
    }

    [EditorButton]
    public void CountVertices()
    {
        // Throws if any MeshFilter has no shared mesh.
        Debug.Log(GetComponentsInChildren<MeshFilter>().Sum(x => x.sharedMesh.vertexCount));
    }
    
    public Bounds GetBounds() => Utilities.GetBounds(gameObject);
}
