/*
 * Owns one launched browser and the pages opened in it. The constructor launches the browser
 * process, connects to it and waits for it to be ready, blocking the caller, then appends the
 * session to a static doubly linked list of live sessions. Pages are opened through NewPage or
 * NewPageFromHtml, each inside an OperationScope bounded by the navigation timeout, and their
 * controllers are linked into a per-session list whose tail is lastPage. Close disposes every page
 * and closes the connection in an orderly way, while ForceClose resets the pages, unlinks the
 * session and kills the process. Both take the session's own lock and then SessionsLock inside
 * Unregister, and keeping that order avoids a deadlock between them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Html.DevTools;
using GrapeCity.Documents.Html.Localization;

namespace GrapeCity.Documents.Browsing
{
    internal class BrowserSession
    {
        /// <summary>
        /// Guards lastSession and every session's previousSession, nextSession and isRegistered
        /// fields across all sessions.
        /// </summary>
        private static readonly object SessionsLock = new object();
        private static BrowserSession lastSession;

        private readonly BrowserConnection connection;
        private readonly System.Diagnostics.Process process;
        /// <summary>
        /// Weak, so the session does not keep the browser object alive; ForceClose only marks it
        /// disposed if it has not been collected.
        /// </summary>
        private readonly WeakReference<GcHtmlBrowser> browserRef;

        /// <summary>
        /// Tail of this session's page list; earlier pages are reached backward through previous.
        /// </summary>
        private PageController lastPage;

        private BrowserSession previousSession;
        private BrowserSession nextSession;
        /// <summary>
        /// Once this is false, AddPage refuses new pages and Close does nothing.
        /// </summary>
        private bool isRegistered;

        internal ILicense PrimaryLimiter;
        internal ILicense SecondaryLimiter;

        private static void Register(BrowserSession session)
        {
            lock (SessionsLock)
            {
                BrowserSession tail = BrowserSession.lastSession;
                if (tail != null)
                {
                    tail.nextSession = session;
                    session.previousSession = tail;
                }
                BrowserSession.lastSession = session;
                session.isRegistered = true;
            }
        }

        /// <summary>
        /// There are four cases: the only node empties the list, the tail moves lastSession back,
        /// the head detaches its successor, and a middle node joins its neighbours. Clearing
        /// isRegistered first makes a second call do nothing. The removed session's own links are
        /// left as they are.
        /// </summary>
        private static void Unregister(BrowserSession session)
        {
            lock (SessionsLock)
            {
                if (session.isRegistered)
                {
                    session.isRegistered = false;
                    BrowserSession previous = session.previousSession;
                    BrowserSession next = session.nextSession;
                    if (next == null)
                    {
                        if (previous == null)
                        {
                            BrowserSession.lastSession = null;
                            return;
                        }
                        previous.nextSession = null;
                        BrowserSession.lastSession = previous;
                        return;
                    }
                    if (previous == null)
                    {
                        next.previousSession = null;
                        return;
                    }
                    next.previousSession = previous;
                    previous.nextSession = next;
                }
            }
        }

        internal BrowserSession(GcHtmlBrowser browser, string browserPath, LaunchOptions options)
        {
            this.browserRef = new WeakReference<GcHtmlBrowser>(browser, false);
            // GetAwaiter().GetResult() blocks until the launch ends and rethrows the launch
            // exception itself rather than an AggregateException.
            this.connection = LaunchAsync(browserPath, options).GetAwaiter().GetResult();
            this.process = this.connection.Process;
            BrowserSession.Register(this);
        }

        internal BrowserConnection Connection => this.connection;

        internal HtmlPage NewPage(GcHtmlBrowser browser, Uri uri, PageOptions options)
        {
            PageCore page = null;
            // Timeouts from the page options take precedence over the connection's own.
            TimeoutOptions timeouts = options.TimeoutOptions ?? this.connection.Timeouts;
            using (new OperationScope(this, timeouts.MaxNavigationTime, "GcHtmlBrowser.NewPage"))
            {
                page = BrowserSession.OpenPageAsync(uri, this.connection, options).GetAwaiter().GetResult();
            }
            // OpenPageAsync returns null when navigation did not load, and NewPage then returns
            // null instead of a page.
            if (page != null)
            {
                return new HtmlPage(page, this, browser);
            }
            return null;
        }

        internal HtmlPage NewPageFromHtml(GcHtmlBrowser browser, string html, PageOptions options)
        {
            PageCore page = null;
            TimeoutOptions timeouts = options.TimeoutOptions ?? this.connection.Timeouts;
            using (new OperationScope(this, timeouts.MaxNavigationTime, "GcHtmlBrowser.NewPage"))
            {
                page = BrowserSession.OpenPageFromHtmlAsync(html, this.connection, options).GetAwaiter().GetResult();
            }
            return new HtmlPage(page, this, browser);
        }

        private static async Task<BrowserConnection> LaunchAsync(string browserPath, LaunchOptions options)
        {
            TimeoutOptions timeoutOptions = options.TimeoutOptions ?? TimeoutOptions.DefaultOptions;
            TimeoutOptions timeouts = timeoutOptions.Clone();
            BrowserProcess launcher = new BrowserProcess(browserPath, options, timeouts.MaxLaunchTime);
            ExceptionDispatchInfo failure = null;
            // Failures while connecting, creating the connection or waiting for readiness are
            // wrapped in HtmlException, while a failure from launcher.InitializeAsync reaches the
            // outer catch unwrapped. Either way, capturing the exception lets the launcher be
            // closed first and the exception then be rethrown with its original stack trace.
            try
            {
                await launcher.InitializeAsync().ConfigureAwait(false);
                try
                {
                    WebSocketTransport transport = await WebSocketTransport.ConnectAsync(new Uri(launcher.WebSocketUrl), options.WebSocketFactory).ConfigureAwait(false);
                    BrowserConnection connection = await BrowserConnection.CreateAsync(transport, timeouts, launcher).ConfigureAwait(false);
                    await connection.WaitForReadyAsync(timeouts.MaxLaunchTime).ConfigureAwait(false);
                    return connection;
                }
                catch (Exception ex)
                {
                    throw new HtmlException(Strings.h, ex);
                }
            }
            catch (Exception ex2)
            {
                failure = ExceptionDispatchInfo.Capture(ex2);
            }
            await launcher.CloseAsync().ConfigureAwait(false);
            failure.Throw();
            return null;
        }

        private static async Task<PageCore> OpenPageAsync(Uri uri, BrowserConnection connection, PageOptions options)
        {
            PageCore page = await connection.NewPageAsync(options).ConfigureAwait(false);
            NavigationResult result = await page.GoToAsync(uri.AbsoluteUri, options.WaitUntil, null).ConfigureAwait(false);
            if (result.IsLoaded)
            {
                await BrowserSession.PreparePageAsync(page, options).ConfigureAwait(false);
            }
            else
            {
                // The page of a failed navigation is closed here, so the caller never receives it.
                await page.CloseAsync().ConfigureAwait(false);
                page = null;
            }
            return page;
        }

        private static async Task<PageCore> OpenPageFromHtmlAsync(string html, BrowserConnection connection, PageOptions options)
        {
            PageCore page = await connection.NewPageAsync(options).ConfigureAwait(false);
            await page.SetContentAsync(html, options.WaitUntil).ConfigureAwait(false);
            await BrowserSession.PreparePageAsync(page, options).ConfigureAwait(false);
            return page;
        }

        private static async Task PreparePageAsync(PageCore page, PageOptions options)
        {
            // Only the evaluation of document.fonts.ready matters; the handle it returns is
            // disposed at once.
            JSHandle fontsReady = await page.EvaluateHandleAsync("document.fonts.ready").ConfigureAwait(false);
            await fontsReady.DisposeAsync().ConfigureAwait(false);
            if (options.LoadLazyImages)
            {
                int millisecondsTimeOut = page.Timeouts.MaxNavigationTime;
                int scrollHeight = (int)await page.EvaluateTokenAsync("document.body.scrollHeight").ConfigureAwait(false);
                Size size = await page.GetWindowSizeAsync().ConfigureAwait(false);
                int height = size.Height;
                // Example: with a window height of 800 and a scrollHeight of 2000, the page
                // scrolls to 800 and 1600, waiting for the network after each step, then returns
                // to the top. A page that fits gets only the final wait.
                if (height < scrollHeight)
                {
                    for (int i = height; i < scrollHeight; i += height)
                    {
                        await page.EvaluateTokenAsync("window.scrollTo(0, " + i.ToString() + ")").ConfigureAwait(false);
                        await page.WaitForNetworkIdleAsync(50, millisecondsTimeOut).ConfigureAwait(false);
                    }
                    // The browser clamps the negative offset to 0, which scrolls back to the top.
                    await page.EvaluateTokenAsync("window.scrollTo(0, -1)").ConfigureAwait(false);
                }
                await page.WaitForNetworkIdleAsync(50, millisecondsTimeOut).ConfigureAwait(false);
            }
        }

        internal void AddPage(PageController page)
        {

            // Locking the session object keeps page-list changes in step with Close and
            // ForceClose, which take the same lock.
            lock (this)
            {
                // A page added after the session is unregistered is reset and left unlinked.
                if (!this.isRegistered) {
                    page.Reset();
                    return;
                }
                var oldHead = lastPage;
                if (oldHead != null)
                {
                    oldHead.next = page;
                    page.previous = oldHead;
                }
                this.lastPage = page;
                page.linked = true;
            }
        }

        internal void RemovePage(PageController page)
        {

            // The linked flag makes a second removal do nothing; the unlinking follows the same
            // four cases as Unregister.
            lock (this)
            {
                if (page.linked) {
                    page.linked = false;
                    PageController bk = page.previous;
                    PageController bl = page.next;

                    if (bl == null) {
                        if (bk == null) {
                            this.lastPage = null;
                            return;
                        }
                        bk.next = null;
                        this.lastPage = bk;
                        return;
                    }
                    if (bk == null) {
                        bl.previous = null;
                        return;
                    }
                    bl.previous = bk;
                    bk.next = bl;
                }
            }
        }

        internal void Close()
        {

            lock (this)
            {
                if (this.isRegistered) {
                    // The loop ends only if each DisposePage call unlinks the current lastPage.
                    // The lock is reentrant, so RemovePage can take it again on this thread.
                    while (this.lastPage != null) {
                        this.lastPage.DisposePage();
                    }
                    // Blocks until the browser has closed. If CloseAsync throws, Unregister is not
                    // reached and the session stays registered.
                    this.connection.CloseAsync().GetAwaiter().GetResult();
                    BrowserSession.Unregister(this);
                }
            }
        }

        internal void ForceClose()
        {
            if (this.isRegistered)
            {
                GcHtmlBrowser bi;
                // The browser is marked disposed only if it is still alive.
                if (this.browserRef.TryGetTarget(out bi))
                {
                    bi.MarkDisposed();
                }
                lock (this)
                {
                    // Walks from the tail through previous and resets each page. lastPage is then
                    // cleared, so the whole list is dropped at once rather than page by page.
                    for (PageController bm = lastPage; bm != null; bm = bm.previous)
                    {
                        bm.Reset();
                    }
                    lastPage = null;
                    Unregister(this);
                }
                Process bj = this.process;
                // Kill can throw Win32Exception when the process cannot be terminated; it is
                // swallowed so that ForceClose always completes.
                if (bj != null && !bj.HasExited)
                {
                    try
                    {
                        bj.Kill();
                    }
                    catch (Win32Exception)
                    {
                    }
                }
            }
        }
    }
}
