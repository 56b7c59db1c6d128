// Stand-in for Unity.Collections, written for this project; not Unity's code.

using System;

namespace Unity.Collections
{
    /// <summary>
    /// Marks a job's container field as only read by the job. Informational only here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a job's container field as written outside the current parallel-for index.
    /// Informational only here, since jobs run one index at a time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute
    {
    }
}
