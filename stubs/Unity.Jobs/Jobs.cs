// Stand-in for Unity.Jobs (IJob, JobHandle and IJob's Schedule). A scheduled job runs on a worker thread;
// Complete waits for it and passes on what it threw.
using System.Threading.Tasks;

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public struct JobHandle
    {
        internal Task Task;

        public bool IsCompleted => Task == null || Task.IsCompleted;

        public void Complete() => Task?.GetAwaiter().GetResult();
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            var before = dependsOn.Task;
            return new JobHandle
            {
                Task = Task.Run(() =>
                {
                    before?.GetAwaiter().GetResult();
                    jobData.Execute();
                })
            };
        }
    }
}
