// Stand-in for Unity.Jobs, written for this project; not Unity's code.

using Unity.Collections;

namespace Unity.Jobs
{
    /// <summary>
    /// Handle to a scheduled job. Jobs here run to the end inside Schedule, so every handle,
    /// including default, is already complete and waiting on it does nothing.
    /// </summary>
    public struct JobHandle
    {
        public void Complete()
        {
        }

        public static void CompleteAll(NativeArray<JobHandle> jobs)
        {
            for (int i = 0; i < jobs.Length; i++)
            {
                jobs[i].Complete();
            }
        }

        /// <summary>
        /// Nothing is ever queued, so there is nothing to start.
        /// </summary>
        public static void ScheduleBatchedJobs()
        {
        }
    }
}
