/*
 * Records tasks started through TrackAsync in a lock-guarded list, so WaitForPendingAsync can
 * await them until none remain, including tasks added while it waits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Browsing
{
    internal class TaskTracker
    {
        public TaskTracker()
        {

        }
        private readonly List<Task> pendingTasks = new List<Task>();

        public async Task TrackAsync(Func<Task> taskFactory)
        {
            var task = taskFactory();
            // Tasks that already succeeded are never stored; faulted or canceled ones are tracked,
            // and the await rethrows their exception.
            if (task.IsCompletedSuccessfully)
                return;
            lock (pendingTasks) pendingTasks.Add(task);
            try
            {
                await task.ConfigureAwait(false);
            }
            finally
            {
                lock (pendingTasks) pendingTasks.Remove(task);
            }
        }
        public async Task WaitForPendingAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Cancellation is checked only between tasks, so an await in progress is not
            // interrupted.
            while (!cancellationToken.IsCancellationRequested)
            {
                Task task;

                lock (pendingTasks)
                {
                    if (pendingTasks.Count == 0)
                        break;
                    task = pendingTasks[0];
                }

                try
                {
                    await task.ConfigureAwait(false);
                }
                finally
                {
                    // Both this and TrackAsync remove the task, and List.Remove just returns false
                    // the second time.
                    lock (pendingTasks) pendingTasks.Remove(task);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
