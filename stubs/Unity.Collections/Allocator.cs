// Stand-in for Unity.Collections, written for this project; not Unity's code.

namespace Unity.Collections
{
    /// <summary>
    /// Lifetime hint for native containers. Here every container is backed by a managed array,
    /// so the value changes nothing.
    /// </summary>
    public enum Allocator
    {
        TempJob
    }

    /// <summary>
    /// Whether a new NativeArray is zeroed. Managed arrays are always zeroed, so both options
    /// give zeroed memory here.
    /// </summary>
    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }
}
