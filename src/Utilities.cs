using UnityEngine;

public static class Utilities
{
    /// <summary>
    /// Encloses every Renderer under the object; with no renderer, an empty box at its position.
    /// </summary>
    public static Bounds GetBounds(GameObject gameObject)
    {
        var renderers = gameObject.GetComponentsInChildren<Renderer>();
        var bounds = new Bounds(gameObject.transform.position, Vector3.zero);
        for (int i = 0; i < renderers.Length; i++)
        {
            if (i == 0)
            {
                bounds = renderers[i].bounds;
            }
            else
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
        }
        return bounds;
    }
}
