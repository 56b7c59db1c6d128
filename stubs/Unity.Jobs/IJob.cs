// Stand-in for Unity.Jobs, written for this project; not Unity's code.

namespace Unity.Jobs
{
    /// <summary>
    /// A job that runs once.
    /// </summary>
    public interface IJob
    {
        void Execute();
    }

    /// <summary>
    /// A job that runs once for each index of a range.
    /// </summary>
    public interface IJobParallelFor
    {
        void Execute(int index);
    }
}
