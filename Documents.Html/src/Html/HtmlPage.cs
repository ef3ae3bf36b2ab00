using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using GrapeCity.Documents.Browsing;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Imaging;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Html
{
  /// <summary>
  /// Represents a tab in the web browser.
  /// </summary>
  public class HtmlPage : IDisposable
  {
    private readonly PageController _PageCtx;
    private readonly GcHtmlBrowser _Browser;
    private bool _IsTrialMode;
    private bool _Disposed;

    [MethodImpl(MethodImplOptions.NoInlining)]  //do not inline for license checking to work correctly.
    internal void VerifyCallingAssembly()
    {
      var asm = Assembly.GetCallingAssembly();
      _IsTrialMode = TrustChecker.b(asm, false);
    }

    internal HtmlPage(PageCore page, BrowserSession browserCtx, GcHtmlBrowser browser)
    {
      _PageCtx = new PageController(page ?? throw new ArgumentNullException(nameof(page)), this, browserCtx);
      _Browser = browser;
    }

    ~HtmlPage()
    {
      if (!_Disposed)
      {
        _Disposed = true;
        _PageCtx?.Close();
      }
    }

    /// <summary>
    /// Releases the resources used by the HtmlPage object
    /// </summary>
    public void Dispose()
    {
      if (!_Disposed)
      {
        _Disposed = true;
        _PageCtx.Close();
        GC.SuppressFinalize(this);
      }
    }

    internal void MarkDisposed()
    {
      if (!_Disposed)
      {
        _Disposed = true;
        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// Gets the <see cref="GcHtmlBrowser"/> associated with this HtmlPage.
    /// </summary>
    public GcHtmlBrowser Browser => _Browser;

    /// <summary>
    /// Gets the <see cref="TimeoutOptions"/> setting of this <see cref="HtmlPage"/>.
    /// <para>
    /// The default values of <see cref="TimeoutOptions"/> is copied from the
    /// <see cref="LaunchOptions.TimeoutOptions"/> used to launch the associated <see cref="GcHtmlBrowser"/> instance.
    /// </para>
    /// </summary>
    public TimeoutOptions TimeoutOptions
    {
      get
      {
        if (_Disposed)
        {
          throw new ObjectDisposedException(nameof(HtmlPage));
        }
        return _PageCtx.Core.Timeouts;
      }
    }

    /// <summary>
    /// Gets the page title.
    /// </summary>
    public string GetTitle()
    {
      CheckDisposed();
      return _PageCtx.Core.GetTitleAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Sets the background color of the page.
    /// </summary>
    /// <param name="color">The color to set to.</param>
    public void SetDefaultBackgroundColor(System.Drawing.Color color)
    {
      CheckDisposed();
      this._PageCtx.Core.SetBackgroundColorAsync(color).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Resets the background color of the page.
    /// </summary>
    public void ResetDefaultBackgroundColor()
    {
      CheckDisposed();
      this._PageCtx.Core.ResetBackgroundColorAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Gets the dimensions of the visible area of the page.
    /// </summary>
    /// <returns>A <see cref="System.Drawing.Size"/> value indicating the dimensions of the visible area of the page.</returns>
    public Size GetWindowSize()
    {
      CheckDisposed();
      return _PageCtx.Core.GetWindowSizeAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Sets the dimensions of the visible area of the page.
    /// </summary>
    /// <param name="windowSize">The <see cref="System.Drawing.Size"/> to set the window size to.</param>
    public void SetWindowSize(System.Drawing.Size windowSize)
    {
      CheckDisposed();
      this._PageCtx.Core.SetWindowSizeAsync(windowSize).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Gets the dimensions of the plain html content of the page without scrollbars.
    /// </summary>
    /// <returns>A <see cref="System.Drawing.Size"/> value indicating the dimensions of the plain html content of the page.</returns>
    public Size GetContentSize()
    {
      CheckDisposed();
      return _PageCtx.Core.GetContentSizeAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Gets the html contents of this page.
    /// </summary>
    public string GetContent()
    {
      CheckDisposed();
      return _PageCtx.Core.GetContentAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Sets the html contents of this page.
    /// </summary>
    /// <param name="html">The html string to set to.</param>
    /// <param name="waitUntil"><see cref="PageLoadStates"/>.</param>
    public void SetContent(string html, PageLoadStates waitUntil = PageLoadStates.Load)
    {
      if (html == null)
      {
        throw new ArgumentNullException(nameof(html));
      }
      CheckDisposed();
      this._PageCtx.Core.SetContentAsync(html, waitUntil).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Re-fetches and reloads the html contents of this page.
    /// </summary>
    /// <param name="waitUntil">When to consider operation to be complete.</param>
    public void Reload(PageLoadStates waitUntil = PageLoadStates.Load)
    {
      CheckDisposed();
      _PageCtx.Core.ReloadAsync(waitUntil).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits for network to idle.
    /// <para>
    /// This method will wait until there are no network connections for at least idleTime.
    /// If there are no connections after waiting for too long, this method returns.
    /// </para>
    /// </summary>
    /// <param name="idleTime">The time in milliseconds to wait before deeming the network to be idle.</param>
    /// <param name="maxTimeout">The maximum time in milliseconds to wait prior to returning quietly.</param>
    public void WaitForNetworkIdle(int idleTime = 500, int maxTimeout = 30000)
    {
      CheckDisposed();
      _PageCtx.Core.WaitForNetworkIdleAsync(idleTime, maxTimeout).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Evaluates a javascript expression and returns the result.
    /// </summary>
    /// <typeparam name="T">The expected return type of the expression.</typeparam>
    /// <param name="script">Javascript expression to be evaluated in the browser context.</param>
    /// <returns>The result of the expression evaluation.</returns>
    public T EvaluateExpression<T>(string script)
    {
      this.CheckDisposed();
      return this._PageCtx.Core.EvaluateValueAsync<T>(script).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Renders the full html content to the specified bitmap.
    /// </summary>
    /// <param name="bitmap">The <see cref="GcBitmap"/> object to which the output of the operation is loaded.</param>
    /// <param name="options">The <see cref="PngOptions"/> to set to</param>
    public void Render(GcBitmap bitmap, PngOptions options = null)
    {
      if (bitmap == null)
      {
        throw new ArgumentNullException(nameof(bitmap));
      }
      if (options == null)
      {
        options = PngOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if(!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      byte[] imageBytes;
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.Render"))
        {
          imageBytes = page.ScreenshotDataAsync(options).GetAwaiter().GetResult();
        }
      }
      bitmap.Load(imageBytes, 0);
      bitmap.SetDpi(96);
    }

    internal void CropBitmap(GcBitmap bitmap, PngOptions options, int leftCrop, int topCrop, int rightCrop, int bottomCrop)
    {
      if (bitmap == null)
      {
        throw new ArgumentNullException(nameof(bitmap));
      }
      if (options == null)
      {
        options = PngOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      byte[] imageBytes;
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.RenderAndCrop"))
        {
          imageBytes = page.ScreenshotDataAsync(options).GetAwaiter().GetResult();
        }
      }
      using (var tempBitmap = new GcBitmap(imageBytes))
      {
        var width = tempBitmap.PixelWidth;
        var height = tempBitmap.PixelHeight;
        var cornerPix = tempBitmap[width - 1, height - 1];
        var contentRect = tempBitmap.GetContentRect(cornerPix);   //content rectangle without the added background.

        var resultWidth = contentRect.Width;
        var resultHeight = contentRect.Height;

        //negative values reduce the content size
        if (leftCrop < 0)
          resultWidth += leftCrop;
        if (topCrop < 0)
          resultHeight += topCrop;
        if (rightCrop < 0)
          resultWidth += rightCrop;
        if (bottomCrop < 0)
          resultHeight += bottomCrop;
        if (resultWidth < 1 || resultHeight < 1)
        {
          bitmap.DiscardImage();
          return;
        }

        resultWidth = contentRect.Width;
        resultHeight = contentRect.Height;

        //left and right
        if (leftCrop != 0)
        {
          if (leftCrop >= contentRect.X)
          {
            resultWidth += contentRect.X;
            contentRect.X = 0;
          }
          else
          {
            resultWidth += leftCrop;
            contentRect.X -= leftCrop;
          }
        }

        if (rightCrop != 0)
        {
          if (width >= (contentRect.X + resultWidth + rightCrop))
            resultWidth += rightCrop;
          else
            resultWidth = width - contentRect.X;
        }

        //top and bottom
        if (topCrop != 0)
        {
          if (topCrop >= contentRect.Y)
          {
            resultHeight += contentRect.Y;
            contentRect.Y = 0;
          }
          else
          {
            resultHeight += topCrop;
            contentRect.Y -= topCrop;
          }
        }
        if (bottomCrop != 0)
        {
          if (height >= (contentRect.Y + resultHeight + bottomCrop))
            resultHeight += bottomCrop;
          else
            resultHeight = height - contentRect.Y;
        }

        bitmap.CreateImage(resultWidth, resultHeight, tempBitmap.Opaque, 96, 96);
        bitmap.BitBlt(tempBitmap, 0, 0, null, resultWidth, resultHeight, contentRect.X, contentRect.Y);
      }
    }

    /// <summary>
    /// Renders the full html content and crops the white margins and loads the result to the specified bitmap.
    /// </summary>
    /// <param name="bitmap">The <see cref="GcBitmap"/> object to which the output of the operation is loaded.</param>
    /// <param name="options">The <see cref="PngOptions"/> to set to</param>
    /// <param name="backColor">Background color of the resulting bitmap.</param>
    /// <param name="leftMargin">The left margin (actually crop amount if negative).</param>
    /// <param name="topMargin">The top margin (actually crop amount if negative).</param>
    /// <param name="rightMargin">The right margin (actually crop amount if negative).</param>
    /// <param name="bottomMargin">The bottom margin (actually crop amount if negative).</param>
    public void RenderAndCrop(GcBitmap bitmap, PngOptions options = null, Color? backColor = null, int leftMargin = 0, int topMargin = 0, int rightMargin = 0, int bottomMargin = 0)
    {
      if (bitmap == null)
      {
        throw new ArgumentNullException(nameof(bitmap));
      }
      if (options == null)
      {
        options = PngOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      byte[] imageBytes;
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.RenderAndCrop"))
        {
          imageBytes = page.ScreenshotDataAsync(options).GetAwaiter().GetResult();
        }
      }

      using (var tempBitmap = new GcBitmap(imageBytes))
      {
        var width = tempBitmap.PixelWidth;
        var height = tempBitmap.PixelHeight;
        uint bgPix;
        if (backColor.HasValue)
          bgPix = (uint)backColor.Value.ToArgb();
        else
        {
          //background color in the corner
          bgPix = tempBitmap[width - 1, height - 1];
        }
        var contentRect = tempBitmap.GetContentRect(bgPix);   //content rectangle without the added background.
        int contentWidth = contentRect.Width;
        int contentHeight = contentRect.Height;

        int totalWidth = contentWidth + leftMargin + rightMargin;
        int totalHeight = contentHeight + topMargin + bottomMargin;

        //if any parameter is negative, do cropping at that direction
        if (leftMargin < 0)
        {
          contentWidth += leftMargin;
          contentRect.X -= leftMargin;    //adding absolute value, so left rectangle moves to right
          leftMargin = 0;
        }
        if (topMargin < 0)
        {
          contentHeight += topMargin;
          contentRect.Y -= topMargin;    //adding absolute value, so top rectangle moves to bottom
          topMargin = 0;
        }
        if (rightMargin < 0)
        {
          contentWidth += rightMargin;  //reducing width
        }
        if (bottomMargin < 0)
        {
          contentHeight += bottomMargin;  //reducing height
        }
        if (contentWidth < 1 || contentHeight < 1)
        {
          bitmap.DiscardImage();
          return;
        }

        bitmap.CreateImage(totalWidth, totalHeight, tempBitmap.Opaque, 96, 96);

        bitmap.Clear(bgPix);
        bitmap.BitBlt(tempBitmap, leftMargin, topMargin, null, contentWidth, contentHeight, contentRect.X, contentRect.Y);
      }
    }

    /// <summary>
    /// Renders the full html content and saves to the specified png stream.
    /// </summary>
    /// <param name="outputFilePath">The path to the png file to save to.</param>
    /// <param name="options">The <see cref="PngOptions"/> to set to</param>
    public void SaveAsPng(string outputFilePath, PngOptions options = null)
    {
      if (outputFilePath == null)
      {
        throw new ArgumentNullException(nameof(outputFilePath));
      }
      if (options == null)
      {
        options = PngOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.SaveAsPng"))
        {
          page.ScreenshotAsync(outputFilePath, options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the full html content and saves to the specified png stream.
    /// </summary>
    /// <param name="outputStream">The stream to which the png is written to.</param>
    /// <param name="options">The <see cref="PngOptions"/> to set to</param>
    public void SaveAsPng(Stream outputStream, PngOptions options = null)
    {
      if (outputStream == null)
      {
        throw new ArgumentNullException(nameof(outputStream));
      }
      if (options == null)
      {
        options = PngOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.SaveAsPng"))
        {
          page.ScreenshotAsync(outputStream, options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the full html content of this <see cref="HtmlPage"/> and returns the
    /// resulting png image as a byte[].
    /// </summary>
    /// <param name="options">Rendering options.</param>
    public byte[] ToPngBytes(PngOptions options = null)
    {
      if (options == null)
      {
        options = PngOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.ToPngBytes"))
        {
          return page.ScreenshotDataAsync(options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the full html content and saves to the given jpeg path.
    /// </summary>
    /// <param name="outputFilePath">The path to the jpeg file to save to.</param>
    /// <param name="options">The <see cref="JpegOptions"/> to set to</param>
    public void SaveAsJpeg(string outputFilePath, JpegOptions options = null)
    {
      if (outputFilePath == null)
      {
        throw new ArgumentNullException(nameof(outputFilePath));
      }
      if (options == null)
      {
        options = JpegOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.SaveAsJpeg"))
        {
          page.ScreenshotAsync(outputFilePath, options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the full html content and saves to the specified jpeg stream.
    /// </summary>
    /// <param name="outputStream">The stream to which the jpeg is written to.</param>
    /// <param name="options">The <see cref="JpegOptions"/> to set to</param>
    public void SaveAsJpeg(Stream outputStream, JpegOptions options = null)
    {
      if (outputStream == null)
      {
        throw new ArgumentNullException(nameof(outputStream));
      }
      if (options == null)
      {
        options = JpegOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.SaveAsJpeg"))
        {
          page.ScreenshotAsync(outputStream, options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the full html content of this <see cref="HtmlPage"/> and returns the
    /// resulting jpeg image as a byte[].
    /// </summary>
    /// <param name="options">Rendering options.</param>
    public byte[] ToJpegBytes(JpegOptions options = null)
    {
      if (options == null)
      {
        options = JpegOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.ToJpegBytes"))
        {
          return page.ScreenshotDataAsync(options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the full html content and saves to the given webp path.
    /// </summary>
    /// <param name="outputFilePath">The path to the webp file to save to.</param>
    /// <param name="options">The <see cref="WebpOptions"/> to set to</param>
    public void SaveAsWebp(string outputFilePath, WebpOptions options = null)
    {
      if (outputFilePath == null)
      {
        throw new ArgumentNullException(nameof(outputFilePath));
      }
      if (options == null)
      {
        options = WebpOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.SaveAsWebp"))
        {
          page.ScreenshotAsync(outputFilePath, options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the full html content and saves to the specified webp stream.
    /// </summary>
    /// <param name="outputStream">The stream to which the webp is written to.</param>
    /// <param name="options">The <see cref="WebpOptions"/> to set to</param>
    public void SaveAsWebp(Stream outputStream, WebpOptions options = null)
    {
      if (outputStream == null)
      {
        throw new ArgumentNullException(nameof(outputStream));
      }
      if (options == null)
      {
        options = WebpOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.SaveAsWebp"))
        {
          page.ScreenshotAsync(outputStream, options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the full html content of this <see cref="HtmlPage"/> and returns the
    /// resulting webp image as a byte[].
    /// </summary>
    /// <param name="options">Rendering options.</param>
    public byte[] ToWebpBytes(WebpOptions options = null)
    {
      if (options == null)
      {
        options = WebpOptions.Default;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        ContextInitializer.Validate(ctx.PrimaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxScreenshotCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.ToWebpBytes"))
        {
          return page.ScreenshotDataAsync(options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the contents of this <see cref="HtmlPage"/> instance to pdf and saves to the specified file path.
    /// </summary>
    /// <param name="outputFilePath">The path to the pdf file to save to.</param>
    /// <param name="options">The <see cref="PdfOptions"/> to set to</param>
    public void SaveAsPdf(string outputFilePath, PdfOptions options = null)
    {
      if (outputFilePath == null)
      {
        throw new ArgumentNullException(nameof(outputFilePath));
      }
      if (options == null)
      {
        options = PdfOptions.DefaultOptions;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        PdfContextInitializer.Validate(ctx.SecondaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxPdfCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.SaveAsPdf"))
        {
          page.PdfAsync(outputFilePath, options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the contents of this <see cref="HtmlPage"/> instance to pdf and appends the output to the specified stream.
    /// </summary>
    /// <param name="outputStream">The stream to which the pdf is written to.</param>
    /// <param name="options">The <see cref="PdfOptions"/> to set to</param>
    public void SaveAsPdf(Stream outputStream, PdfOptions options = null)
    {
      if (outputStream == null)
      {
        throw new ArgumentNullException(nameof(outputStream));
      }
      if (options == null)
      {
        options = PdfOptions.DefaultOptions;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        PdfContextInitializer.Validate(ctx.SecondaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxPdfCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.SaveAsPdf"))
        {
          page.PdfAsync(outputStream, options).GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    /// Renders the contents of this <see cref="HtmlPage"/> instance to pdf and returns
    /// the resulting pdf as a byte[].
    /// </summary>
    /// <param name="options">Pdf rendering options.</param>
    public byte[] ToPdfBytes(PdfOptions options = null)
    {
      if (options == null)
      {
        options = PdfOptions.DefaultOptions;
      }
      CheckDisposed();
      _PageCtx.Detach(out var page, out var ctx);

      if (!_IsTrialMode)
      {
        PdfContextInitializer.Validate(ctx.SecondaryLimiter);
      }
      {
        var capTimeout = page.Timeouts.MaxPdfCaptureTime;
        using (new OperationScope(ctx, capTimeout, "HtmlPage.ToPdfBytes"))
        {
          return page.PdfDataAsync(options).GetAwaiter().GetResult();
        }
      }
    }

    private void CheckDisposed()
    {
      if (_Disposed || !_Browser.IsConnected)
      {
        throw new ObjectDisposedException(nameof(HtmlPage));
      }
    }
  }
}
