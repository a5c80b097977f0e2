// Stand-in for part of Unity's engine API (Unity.Jobs), written for this project's callers; not Unity.
using System;
using System.Threading.Tasks;

namespace Unity.Jobs
{
    public interface IJobFor
    {
        void Execute(int index);
    }

    /// <summary>A scheduled job; default(JobHandle) stands for nothing to wait on.</summary>
    public struct JobHandle
    {
        internal Task task;

        public bool IsCompleted => task == null || task.IsCompleted;

        public void Complete() => task?.Wait();
    }

    /// <summary>Runs jobs on .NET worker threads once their dependency has completed; a job's exception is logged, as Unity does.</summary>
    public static class IJobForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, JobHandle dependency) where T : struct, IJobFor =>
            After(dependency, () => Run(jobData, 0, arrayLength));

        public static JobHandle ScheduleParallel<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependency)
            where T : struct, IJobFor
        {
            int batch = Math.Max(1, innerloopBatchCount);
            return After(dependency, () => Parallel.For(0, (arrayLength + batch - 1) / batch,
                b => Run(jobData, b * batch, Math.Min(arrayLength, (b + 1) * batch))));
        }

        static JobHandle After(JobHandle dependency, Action work) =>
            new JobHandle { task = (dependency.task ?? Task.CompletedTask).ContinueWith(_ => work(), TaskScheduler.Default) };

        static void Run<T>(T job, int start, int end) where T : struct, IJobFor
        {
            try
            {
                for (int i = start; i < end; i++) job.Execute(i);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }
    }
}
