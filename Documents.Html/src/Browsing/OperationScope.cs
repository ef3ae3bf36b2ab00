/*
 * Bounds one browser operation in time. If the scope is still open when the time passes, the
 * session's connection is aborted with a message naming the operation, so the waiting call fails
 * at once, and the session is force-closed: the browser process is killed and its pages are
 * marked disposed; then the browser's helper processes are ended and its temporary user-data
 * folder removed. Disposing the scope in time stops the timer.
 */
using System;
using System.Threading;

namespace GrapeCity.Documents.Browsing
{
  internal sealed class OperationScope : IDisposable
  {
    private readonly Timer timer;

    internal OperationScope(BrowserSession session, int timeout, string operation)
    {
      timer = new Timer(_ =>
      {
        session.Connection.Abort($"{operation} timed out after {timeout} ms.");
        session.ForceClose();
        session.Connection.BrowserProcess.CloseAsync();
      }, null, timeout, Timeout.Infinite);
    }

    public void Dispose()
    {
      timer.Dispose();
    }
  }
}
