using System.Threading;
using System.Threading.Tasks;

namespace EVVEREL
{
    /// <summary>A task together with the token source that cancels it.</summary>
    public class CancellableTask
    {
        private readonly Task m_task;
        private readonly CancellationTokenSource m_cancellationTokenSource;

        public CancellableTask(Task task, CancellationTokenSource cancellationTokenSource)
        {
            m_task = task;
            m_cancellationTokenSource = cancellationTokenSource;
        }

        /// <summary>An already completed task that has nothing to cancel.</summary>
        public static CancellableTask Empty()
        {
            return new CancellableTask(Task.FromResult(0), new CancellationTokenSource());
        }

        public bool IsCompleted
        {
            get { return m_task.IsCompleted; }
        }

        /// <summary>Cancels the token and waits until the task has ended, whatever its outcome.</summary>
        public async Task CancelAndWaitAsync()
        {
            m_cancellationTokenSource.Cancel();
            try
            {
                await m_task;
            }
            catch
            {
                // The task's own caller observes its outcome.
            }
        }
    }
}
