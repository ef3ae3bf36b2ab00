/*
 * One browser page: navigates, evaluates scripts in its main frame, sizes its window, takes
 * screenshots and prints it to PDF, and closes it. Timeouts holds the page's own copy of the time
 * limits. A navigation or reload clears the main frame's load states first and then waits for
 * the requested ones, or fails after MaxNavigationTime. Screenshots capture the visible area, the
 * whole content (FullPage) or the clip, at the options' scale, as PNG, JPEG (with its quality) or
 * WEBP by the options' class. PDF sizes go to the browser in inches (CSS pixels are 1/96 inch):
 * PageWidth and PageHeight when set, or else the size of the content (FullPage) or of the visible
 * area, scaled, plus the margins. Closing disposes the page's browser context, which closes the
 * page's target with it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Html.DevTools;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Browsing
{
  internal class PageCore
  {
    private readonly BrowserPage page;
    private readonly string browserContextId;

    internal readonly TimeoutOptions Timeouts;

    internal PageCore(BrowserPage page, TimeoutOptions timeouts, string browserContextId)
    {
      this.page = page;
      this.Timeouts = timeouts;
      this.browserContextId = browserContextId;
      page.Core = this;
    }

    private TargetSession Session => page.Session;
    private PageSession Main => page.MainFrame.Session;

    internal Task<NavigationResult> GoToAsync(string url, PageLoadStates waitUntil, string referrer)
    {
      return NavigateAsync("Page.navigate", new { url, referrer, frameId = page.MainFrame.Id }, waitUntil);
    }

    internal Task ReloadAsync(PageLoadStates waitUntil)
    {
      return NavigateAsync("Page.reload", null, waitUntil);
    }

    private async Task<NavigationResult> NavigateAsync(string method, object args, PageLoadStates waitUntil)
    {
      var frame = page.MainFrame;
      frame.LifecycleState = 0;
      using (var waiter = new PageLoadWaiter(page, frame, waitUntil, Timeouts.MaxNavigationTime))
      {
        var response = await Session.SendAsync(method, args).ConfigureAwait(false);
        if (!string.IsNullOrEmpty((string)response["errorText"]))
          return new NavigationResult { IsLoaded = false };
        // A navigation within the same document starts no new document and reports no load states.
        if (method == "Page.navigate" && response["loaderId"] == null)
          return new NavigationResult { IsLoaded = true };
        await (await Task.WhenAny(waiter.Completion, waiter.Ready).ConfigureAwait(false)).ConfigureAwait(false);
        return waiter.LastNavigationResult ?? new NavigationResult { IsLoaded = true };
      }
    }

    internal Task SetContentAsync(string html, PageLoadStates waitUntil)
    {
      return Main.NavigateTo(html, waitUntil);
    }

    internal Task<JSHandle> EvaluateHandleAsync(string script)
    {
      return Main.EvaluateHandle(script);
    }

    internal Task<JToken> EvaluateTokenAsync(string script)
    {
      return Main.EvaluateToken(script);
    }

    internal Task<T> EvaluateValueAsync<T>(string script)
    {
      return Main.EvaluateValue<T>(script);
    }

    internal Task<string> GetTitleAsync()
    {
      return Main.GetTitle();
    }

    internal Task<string> GetContentAsync()
    {
      return Main.GetPageContent();
    }

    internal async Task<Size> GetWindowSizeAsync()
    {
      var size = await Main.EvaluateToken("[window.innerWidth, window.innerHeight]").ConfigureAwait(false);
      return new Size((int)size[0], (int)size[1]);
    }

    internal Task SetWindowSizeAsync(Size size)
    {
      return Session.SendAsync("Emulation.setDeviceMetricsOverride", new EmulationSetDeviceMetricsOverrideRequest { Width = size.Width, Height = size.Height });
    }

    internal async Task<Size> GetContentSizeAsync()
    {
      var content = (await Session.SendAsync("Page.getLayoutMetrics").ConfigureAwait(false))["cssContentSize"];
      return new Size((int)Math.Ceiling((double)content["width"]), (int)Math.Ceiling((double)content["height"]));
    }

    internal Task SetBackgroundColorAsync(Color color)
    {
      return Session.SendAsync("Emulation.setDefaultBackgroundColorOverride", new EmulationSetDefaultBackgroundColorOverrideRequest
      {
        Color = new EmulationSetDefaultBackgroundColorOverrideColor { R = color.R, G = color.G, B = color.B, A = color.A / 255m }
      });
    }

    internal Task ResetBackgroundColorAsync()
    {
      return Session.SendAsync("Emulation.setDefaultBackgroundColorOverride", new EmulationSetDefaultBackgroundColorOverrideRequest());
    }

    internal async Task WaitForNetworkIdleAsync(int idleTime, int maxTimeout)
    {
      var watch = Stopwatch.StartNew();
      while (watch.ElapsedMilliseconds < maxTimeout)
      {
        // The quiet time counts from this call, so requests that start just after it are waited for.
        var quiet = Math.Min(page.NetworkQuietTime, watch.ElapsedMilliseconds);
        if (quiet >= idleTime)
          return;
        await Task.Delay((int)Math.Min(idleTime - quiet, Math.Max(1, maxTimeout - watch.ElapsedMilliseconds))).ConfigureAwait(false);
      }
    }

    internal async Task<byte[]> ScreenshotDataAsync(ImageOptions options)
    {
      var format = options is JpegOptions ? "jpeg" : options is WebpOptions ? "webp" : "png";
      RectangleF clip;
      if (options.Clip.HasValue)
      {
        clip = options.Clip.Value;
      }
      else if (options.FullPage)
      {
        clip = new RectangleF(PointF.Empty, await GetContentSizeAsync().ConfigureAwait(false));
      }
      else
      {
        var viewport = (await Session.SendAsync("Page.getLayoutMetrics").ConfigureAwait(false))["cssVisualViewport"];
        clip = new RectangleF((float)viewport["pageX"], (float)viewport["pageY"], (float)viewport["clientWidth"], (float)viewport["clientHeight"]);
      }
      var response = await Session.SendAsync("Page.captureScreenshot", new
      {
        format,
        quality = (options as JpegOptions)?.CompressionQuality,
        clip = new { x = clip.X, y = clip.Y, width = clip.Width, height = clip.Height, scale = options.Scale },
        captureBeyondViewport = options.FullPage || options.Clip.HasValue
      }).ConfigureAwait(false);
      return Convert.FromBase64String((string)response["data"]);
    }

    internal async Task ScreenshotAsync(string path, ImageOptions options)
    {
      File.WriteAllBytes(path, await ScreenshotDataAsync(options).ConfigureAwait(false));
    }

    internal async Task ScreenshotAsync(Stream stream, ImageOptions options)
    {
      var bytes = await ScreenshotDataAsync(options).ConfigureAwait(false);
      await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
    }

    internal async Task<byte[]> PdfDataAsync(PdfOptions options)
    {
      var margins = options.Margins ?? new PdfMargins();
      double? width = options.PageWidth, height = options.PageHeight;
      if (width == null || height == null)
      {
        var metrics = await Session.SendAsync("Page.getLayoutMetrics").ConfigureAwait(false);
        var size = options.FullPage ? metrics["cssContentSize"] : metrics["cssLayoutViewport"];
        var sizeWidth = options.FullPage ? (double)size["width"] : (double)size["clientWidth"];
        var sizeHeight = options.FullPage ? (double)size["height"] : (double)size["clientHeight"];
        width = width ?? sizeWidth * options.Scale / 96 + margins.Left + margins.Right;
        height = height ?? sizeHeight * options.Scale / 96 + margins.Top + margins.Bottom;
      }
      var response = await Session.SendAsync("Page.printToPDF", new
      {
        landscape = options.Landscape,
        displayHeaderFooter = options.DisplayHeaderFooter,
        printBackground = options.PrintBackground,
        scale = options.Scale,
        paperWidth = width,
        paperHeight = height,
        marginTop = margins.Top,
        marginBottom = margins.Bottom,
        marginLeft = margins.Left,
        marginRight = margins.Right,
        pageRanges = options.PageRanges,
        headerTemplate = options.HeaderTemplate,
        footerTemplate = options.FooterTemplate,
        preferCSSPageSize = options.PreferCSSPageSize,
        // The --disable-pdf-tagging launch flag reaches only Chromium's own command-line printing,
        // so a browser launched with it is asked here for an untagged PDF.
        generateTaggedPDF = !Session.Connection.Process.StartInfo.Arguments.Contains("--disable-pdf-tagging")
      }).ConfigureAwait(false);
      return Convert.FromBase64String((string)response["data"]);
    }

    internal async Task PdfAsync(string path, PdfOptions options)
    {
      File.WriteAllBytes(path, await PdfDataAsync(options).ConfigureAwait(false));
    }

    internal async Task PdfAsync(Stream stream, PdfOptions options)
    {
      var bytes = await PdfDataAsync(options).ConfigureAwait(false);
      await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
    }

    internal async Task CloseAsync()
    {
      await page.CloseAsync().ConfigureAwait(false);
      try
      {
        await Session.Connection.SendAsync("Target.disposeBrowserContext", new { browserContextId }).ConfigureAwait(false);
      }
      catch (HtmlException)
      {
        // The browser went away while the page closed.
      }
    }
  }
}
