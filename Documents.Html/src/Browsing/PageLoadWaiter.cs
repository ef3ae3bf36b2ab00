/*
 * Waits for one frame and its child frames to reach the requested page-load states, and fails if
 * that frame detaches or the session disconnects. The constructor subscribes to page, target and
 * session events and then checks once, so a frame that is already loaded completes at once; each
 * relevant event runs the same check again. Results arrive through separate task sources for
 * readiness, DOM content loaded, load or navigation request, and failure; Completion adds a
 * timeout to the failure task. Dispose must be called to remove the handlers and cancel the token
 * given to the timeout.
 */
namespace GrapeCity.Documents.Browsing
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Threading;
  using System.Threading.Tasks;
  using Html;
  using Html.DevTools;
  using Html.Localization;

  internal class PageLoadWaiter : IDisposable
  {
    private readonly BrowserPage _page;
    private readonly FrameNode _frame;
    private readonly PageLoadStates _waitUntil;
    private readonly int _timeout;
    private readonly TaskCompletionSource<bool> _domContentLoadTaskSource;
    private readonly TaskCompletionSource<bool> _loadTaskSource;
    private readonly TaskCompletionSource<bool> _lifecycleTaskSource;
    private readonly TaskCompletionSource<bool> _exceptionTaskSource;
    private readonly CancellationTokenSource _timeoutCts;
    private FrameNavigation _lastNavigation;
    private bool _isDomContentLoad;
    private bool _isLoad;
    private bool _isNavigationRequest;

    public PageLoadWaiter(BrowserPage page, FrameNode frame, PageLoadStates waitUntil, int timeout)
    {
      _page = page;
      _frame = frame;
      _waitUntil = waitUntil;
      _timeout = timeout;
      _domContentLoadTaskSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

      _loadTaskSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

      _lifecycleTaskSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

      _exceptionTaskSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
      _timeoutCts = new CancellationTokenSource();

      page.LifecycleEvent += lifecycleHandle;
      page.DomContentLoaded += domContentLoadHandle;
      page.FrameRequestedNavigation += navigateRequestHandle;
      page.FrameDetached += detachedHandle;
      page.PageTarget.FrameNavigated += frameNavigatedHandle;
      page.Session.Disconnected += disconnectedHandle;
      page.FrameAttached += attachHandle;

      CheckLifecycle();
    }

    public Task<bool> DomContentLoaded => _domContentLoadTaskSource.Task;
    public Task<bool> Loaded => _loadTaskSource.Task;

    /// <summary>
    /// Stays null until a frame-navigated event reports an active navigation for this frame.
    /// </summary>
    public NavigationResult LastNavigationResult => _lastNavigation?.Result;

    /// <summary>
    /// The failure task is only ever faulted here, on detach or disconnect, so awaiting Completion
    /// ends with that exception or with TaskUtilities.WithTimeout's behaviour after _timeout.
    /// </summary>
    public Task Completion => TaskUtilities.WithTimeout(_exceptionTaskSource.Task, _timeout, _timeoutCts.Token);
    public Task Ready => _lifecycleTaskSource.Task;

    private void disconnectedHandle(object sender, EventArgs e)
    {
      // Puts the session's last received data into the error message.
      SetException(new HtmlException(string.Format(Strings.Str29, _page.Session.LastDataReceived)));
    }

    private void navigateRequestHandle(object sender, FrameEventArgs e)
    {
      if (_frame != e.Frame)
        return;

      _isNavigationRequest = true;
      CheckLifecycle();
    }

    private void lifecycleHandle(object sender, FrameEventArgs e)
    {
      CheckLifecycle();
    }

    private void attachHandle(object sender, FrameEventArgs e)
    {
      if (_frame != e.Frame)
        return;

      _isLoad = true;
      CheckLifecycle();
    }

    /// <summary>
    /// Only a detach of the watched frame fails the wait; a detach of any other frame just runs the
    /// check again.
    /// </summary>
    private void detachedHandle(object sender, FrameEventArgs e)
    {
      if (_frame == e.Frame)
      {
        SetException(new HtmlException(Strings.Str30));
        return;
      }

      CheckLifecycle();
    }

    /// <summary>
    /// Readiness is set as soon as the states are met, but the other two sources also need their
    /// own flag. For example, if the states are met before DOMContentLoaded arrives, DomContentLoaded
    /// stays pending until that event runs this check again. TrySetResult makes repeated calls
    /// harmless.
    /// </summary>
    private void CheckLifecycle()
    {
      if (IsLifecycleCompleted(_frame, _waitUntil))
      {
        _lifecycleTaskSource.TrySetResult(true);
        if (_isDomContentLoad)
          _domContentLoadTaskSource.TrySetResult(true);

        if (_isLoad || _isNavigationRequest)
          _loadTaskSource.TrySetResult(true);
      }
    }

    private void SetException(HtmlException exc)
    {
      _exceptionTaskSource.TrySetException(exc);
    }

    /// <summary>
    /// Keeps only active navigations of the watched frame, and a later one replaces an earlier one.
    /// </summary>
    private void frameNavigatedHandle(object sender, FrameChangedEventArgs e)
    {
      if (e.Navigation.Frame != _frame || !e.Navigation.IsActive)
        return;

      _lastNavigation = e.Navigation;
    }

    private void domContentLoadHandle(object sender, FrameEventArgs e)
    {
      if (_frame != e.Frame)
        return;

      _isDomContentLoad = true;
      CheckLifecycle();
    }

    /// <summary>
    /// States are bit flags, and a frame passes only when every requested bit is set; for example,
    /// requesting two flags when only one is set fails. Children that are not frames are skipped,
    /// and each frame child must pass recursively.
    /// </summary>
    private bool IsLifecycleCompleted(FrameNode frame, PageLoadStates waitUntil)
    {
      // If PageLoadStates are not included
      if ((frame.LifecycleState & waitUntil) != waitUntil)
        return false;

      foreach (var child in frame.Children)
      {
        if (child.IsAttached
          && !IsLifecycleCompleted(child, waitUntil))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Removes every handler added in the constructor, so the page's events no longer reference
    /// this waiter, then cancels and disposes the timeout token.
    /// </summary>
    public void Dispose()
    {
      _page.LifecycleEvent -= lifecycleHandle;
      _page.DomContentLoaded -= domContentLoadHandle;
      _page.FrameRequestedNavigation -= navigateRequestHandle;
      _page.FrameDetached -= detachedHandle;
      _page.PageTarget.FrameNavigated -= frameNavigatedHandle;
      _page.Session.Disconnected -= disconnectedHandle;
      _page.FrameAttached -= attachHandle;
      _timeoutCts.Cancel();
      _timeoutCts.Dispose();
    }
  }
}
