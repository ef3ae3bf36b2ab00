/*
 * Awaits a task for at most a given time. When the time passes, WaitAsync runs the caller's callback,
 * which may throw its own exception, and otherwise throws TimeoutException; the overload without a
 * callback has none. The timer is cancelled as soon as the task finishes first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Browsing
{
  internal static class TaskTimeout
  {
    internal static async Task<T> WaitAsync<T>(Task<T> task, Action onTimeout, int milliseconds)
    {
      using (var cts = new CancellationTokenSource())
      {
        var delay = Task.Delay(milliseconds, cts.Token);
        if (await Task.WhenAny(task, delay).ConfigureAwait(false) == delay)
        {
          onTimeout();
          throw new TimeoutException($"The operation timed out after {milliseconds} ms.");
        }
        cts.Cancel();
      }
      return await task.ConfigureAwait(false);
    }

    internal static Task<T> WaitAsync<T>(Task<T> task, int milliseconds)
    {
      return WaitAsync(task, () => { }, milliseconds);
    }
  }
}
