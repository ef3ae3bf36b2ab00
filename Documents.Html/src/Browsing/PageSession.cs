/*
 * Wraps one browser frame's connection. A task completion source holds the frame's session, and
 * every script call awaits it before passing the script on, so calls made before the session
 * arrives simply wait. The constructor sets up a pending source. A non-null session completes it,
 * while null swaps in a fresh pending one. MarkClosed makes later GetSession calls throw. Reading
 * the markup and title goes through scripts, and NavigateTo writes markup and then waits on a load
 * waiter.
 */
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Html.DevTools;
using GrapeCity.Documents.Html.Localization;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Browsing
{
    internal class PageSession
    {
        private readonly BrowserPage page;
        private readonly TimeoutOptions timeouts;
        /// <summary>
        /// Never null after construction. It is replaced when SetSessionResult gets null and
        /// completed when it gets a session.
        /// </summary>
        private TaskCompletionSource<SessionInfo> sessionSource;
        private bool closed;
        private readonly FrameNode frame;

        public PageSession(BrowserPage page, FrameNode frame)
        {
            this.frame = frame;
            this.page = page;
            this.timeouts = page.Core.Timeouts;
            // Passing null creates the first pending source, so GetSession has a task to hand out
            // before any session exists.
            this.SetSessionResult(null);
        }

        internal FrameNode Frame
        {
            get
            {
                return this.frame;
            }
        }

        internal bool IsResultReady
        {
            get
            {
                var source = this.sessionSource;
                // True once a session has been set on the current source. A later reset with null
                // makes it false again.
                return source != null && source.Task.IsCompleted;
            }
        }
        internal void SetSessionResult(SessionInfo session)
        {
            if (session == null)
                this.sessionSource = new TaskCompletionSource<SessionInfo>(TaskCreationOptions.RunContinuationsAsynchronously);
            else
                this.sessionSource.TrySetResult(session);
        }

        internal void MarkClosed()
        {
            this.closed = true;
        }

        internal Task<SessionInfo> GetSession()
        {
            // Checked only when called, so tasks already handed out before MarkClosed are not
            // affected.
            if (this.closed)
                throw new HtmlException(string.Format(Strings.Str19, this.Frame.Id));
            return this.sessionSource.Task;
        }

        internal async Task<JSHandle> EvaluateHandle(string text)
        {
            var context = await this.GetSession().ConfigureAwait(false);
            return await context.EvaluateHandle(text).ConfigureAwait(false);
        }
        internal async Task<JSHandle> EvaluateHandleWithArgs(string text, params object[] args)
        {
            var context = await this.GetSession().ConfigureAwait(false);
            return await context.EvaluateHandleWithArgs(text, args).ConfigureAwait(false);
        }
        internal async Task<T> EvaluateValue<T>(string text)
        {
            var context = await this.GetSession().ConfigureAwait(false);
            return await context.EvaluateValue<T>(text).ConfigureAwait(false);
        }
        internal async Task<JToken> EvaluateToken(string text)
        {
            var context = await this.GetSession().ConfigureAwait(false);
            return await context.EvaluateToken(text).ConfigureAwait(false);
        }
        internal async Task<T> EvaluateValueWithArgs<T>(string text, params object[] args)
        {
            var context = await this.GetSession().ConfigureAwait(false);
            return await context.EvaluateValueWithArgs<T>(text, args).ConfigureAwait(false);
        }
        internal async Task<JToken> EvaluateTokenWithArgs(string text, params object[] args)
        {
            var context = await this.GetSession().ConfigureAwait(false);
            return await context.EvaluateTokenWithArgs(text, args).ConfigureAwait(false);
        }
        internal async Task<string> GetPageContent()
        {
            // The doctype is serialized separately because outerHTML of the root element leaves it
            // out. If neither exists, the result is an empty string.
            return await this.EvaluateValueWithArgs<string>("() => {\r\n                let retVal = '';\r\n                if (document.doctype)\r\n                    retVal = new XMLSerializer().serializeToString(document.doctype);\r\n                if (document.documentElement)\r\n                    retVal += document.documentElement.outerHTML;\r\n                return retVal;\r\n            }").ConfigureAwait(false);
        }
        internal async Task NavigateTo(string html, PageLoadStates states)
        {
            var maxNavigationTime = this.timeouts.MaxNavigationTime;
            // document.open, write and close replace the frame's whole document. The markup goes
            // in as an argument, not spliced into the script text.
            await this.EvaluateTokenWithArgs("html => {\r\n                    document.open();\r\n                    document.write(html);\r\n                    document.close();\r\n                }", html).ConfigureAwait(false);
            using (var waiter = new PageLoadWaiter(this.page, this.Frame, states, maxNavigationTime))
            {
                // WhenAny returns whichever task finishes first. Awaiting that task again passes
                // on its fault or cancellation, and the using block disposes the waiter either
                // way.
                await (await Task.WhenAny(waiter.Completion, waiter.Ready).ConfigureAwait(false)).ConfigureAwait(false);
            }
        }
        internal async Task<string> GetTitle()
        {
            return await this.EvaluateValue<string>("document.title").ConfigureAwait(false);
        }
    }
}
