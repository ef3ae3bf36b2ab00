/*
 * WithTimeout ends with the task's own outcome, or with TimeoutException when the time passes
 * first. Cancelling the token stops the timer, and the returned task is then cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Browsing
{
  internal static class TaskUtilities
  {
    internal static async Task WithTimeout(Task task, int milliseconds, CancellationToken token)
    {
      var delay = Task.Delay(milliseconds, token);
      if (await Task.WhenAny(task, delay).ConfigureAwait(false) == delay)
      {
        await delay.ConfigureAwait(false);
        throw new TimeoutException($"The operation timed out after {milliseconds} ms.");
      }
      await task.ConfigureAwait(false);
    }
  }
}
