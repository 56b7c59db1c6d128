// Stand-in for Unity.Jobs, written for this project; not Unity's code.

namespace Unity.Jobs
{
    public static class IJobExtensions
    {
        /// <summary>
        /// Completes dependsOn, then runs the job at once on the calling thread.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            dependsOn.Complete();
            jobData.Execute();
            return new JobHandle();
        }
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// Completes dependsOn, then runs Execute for every index from 0 to arrayLength - 1 in
        /// order on the calling thread. innerloopBatchCount does not change anything here.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            dependsOn.Complete();
            for (int i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
            return new JobHandle();
        }
    }
}
