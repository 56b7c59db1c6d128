// Stand-in for Unity.Burst, written for this project; not Unity's code.

using System;

namespace Unity.Burst
{
    /// <summary>
    /// Marks a job for the Burst compiler. There is no Burst here, so the job runs as plain C#.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}
