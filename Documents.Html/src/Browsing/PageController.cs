/*
 * Links a page core to its public page object and to the session that tracks it. The constructor
 * registers the controller with the session. Close waits synchronously on the core's CloseAsync task and
 * unregisters only after that returns. The next and previous fields make each controller a node in
 * a doubly linked list, and linked is true while it is in that list.
 */
using System;
using GrapeCity.Documents.Html;

namespace GrapeCity.Documents.Browsing
{
  internal class PageController
  {
    private readonly PageCore pageCore;
    /// <summary>
    /// The reference is weak, so the controller does not keep the page alive, and DisposePage and
    /// Reset do nothing once the page has been collected.
    /// </summary>
    private readonly WeakReference<HtmlPage> htmlPage;

    private readonly BrowserSession browserSession;

    internal PageController next = null;

    internal PageController previous = null;

    internal bool linked = false;

    internal PageController(PageCore core, HtmlPage page, BrowserSession session)
    {
      this.pageCore = core;
      this.htmlPage = new WeakReference<HtmlPage>(page);
      this.browserSession = session;
      session.AddPage(this);
    }

    internal PageCore Core
    {
      get
      {
        return this.pageCore;
      }
    }

    internal void Detach(out PageCore core, out BrowserSession session)
    {
      core = this.pageCore;
      session = this.browserSession;
    }

    internal void Close()
    {
      this.pageCore.CloseAsync().GetAwaiter().GetResult();
      this.browserSession.RemovePage(this);
    }

    internal void DisposePage()
    {
      HtmlPage page;
      if (!this.htmlPage.TryGetTarget(out page))
        return;
      page.Dispose();
    }

    internal void Reset()
    {
      this.linked = false;
      HtmlPage page;
      if (!this.htmlPage.TryGetTarget(out page))
        return;
      page.MarkDisposed();
    }
  }
}
