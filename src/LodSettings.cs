/// <summary>
/// How one LOD of an object is built.
/// </summary>
public class LodSettings
{
    /// <summary>
    /// World size of one voxel at this LOD.
    /// </summary>
    public float ScaleMultiplier;
}
