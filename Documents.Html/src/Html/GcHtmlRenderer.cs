using System;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Browsing;
using GrapeCity.Documents.Common;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Html
{
    /// <summary>
    /// A renderer based on Chromium.
    /// </summary>
    [Obsolete("Use GcHtmlBrowser class instead.")]
    public class GcHtmlRenderer : IDisposable
    {
        /// <summary>
        /// To be used for debugging. Contains the text of the most recent log message.
        /// </summary>
        [ThreadStatic]
        public static string LastLogMessage;

        private static string _pathToGcHtmlToPdf;

        private static string _browserDestinationFolder;

        private static WebSocketFactory _webSocketFactory;

        private readonly Uri _uri;
        private readonly string _html;
        private bool _disposed;
        private ILicense _ist;
        private ILicense _pdg;
        private int _virtualTimeBudget;
        private bool _readEvalPrintLoop;
        private string _authServerWhitelist;
        private string _proxyServer;

        #region Internal
        /// <summary>
        /// Gets or sets path to Chromium exe. Provide it if you want 
        /// to use your version of the browser instead of the standard.
        /// This property should be usually set before creating the renderer
        /// instance by calling <see cref="GcHtmlRenderer(Uri)"/> or 
        /// <see cref="GcHtmlRenderer(string)"/>. By default equals 
        /// to the standard Chromium path.
        /// </summary>
        public static string PathToGcHtmlToPdf
        {
            get => _pathToGcHtmlToPdf;
            set => _pathToGcHtmlToPdf = value;
        }

        /// <summary>
        /// Gets or sets maximum time to wait in milliseconds to
        /// let the renderer perform  its work. By default equals to 
        /// 180000 (3 minutes). Can
        /// be set to a positive integer between 100 and 100000000.
        /// This property should be usually set before creating the renderer
        /// instance by calling <see cref="GcHtmlRenderer(Uri)"/> or 
        /// <see cref="GcHtmlRenderer(string)"/>.
        /// </summary>
        public static int WaitDuration
        {
            get => _waitDuration;
            set => _waitDuration = Math.Max(100, Math.Min(value, 100000000));
        }

        /// <summary>
        /// Use this property to determine of the current system 
        /// is supported by this renderer in the specified build mode.
        /// </summary>
        public static bool IsSupported => GcHtmlBrowser.CurrentPlatform != Platform.Unsupported;

        /// <summary>
        /// Gets or sets destination folder where the Chromium
        /// browser is downloaded to. Can be useful when your
        /// solution needs to control the position of the
        /// downloaded Chromium exe.
        /// </summary>
        public static string BrowserDestinationFolder
        {
            get => _browserDestinationFolder;
            set => _browserDestinationFolder = value;
        }

        /// <summary>
        /// Gets or sets WebSocket factory used internally when communicating
        /// with a Chromium browser process. Use it to implement a custom
        /// WebSocket solution.
        /// </summary>
        public static WebSocketFactory WebSocketFactory
        {
            get => _webSocketFactory;
            set => _webSocketFactory = value;
        }

        internal static string ResolveExecutablePath()
        {
            if (!string.IsNullOrEmpty(PathToGcHtmlToPdf))
                return PathToGcHtmlToPdf;
            var fetcher = new BrowserFetcher { DestinationFolder = BrowserDestinationFolder };
            return fetcher.GetDownloadedPath(true);
        }
        #endregion

        #region Licensing
        /// <summary>
        /// Sets the license key to activate Edition.
        /// </summary>
        /// <param name="key">License key</param>
        /// <include file='GcHtml.Docs.xml' path='docs/members[@name="G2"]/SetGcPdfLicenseKey/*'/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetGcPdfLicenseKey(string key)
        {
            var validateOrigin = TrustChecker.b(Assembly.GetCallingAssembly(), false);
            TrustChecker.c(validateOrigin, key, true);
            PdfContextInitializer.Register(key, validateOrigin);
        }

        /// <summary>
        /// Applies a license key to the GcHtmlRenderer object.
        /// If it is not called the GcHtml.dll will run in the evaluation or watermark mode.
        /// </summary>
        /// <param name="key">The activation key to apply.</param>
        /// <include file='GcHtml.Docs.xml' path='docs/members[@name="G2"]/ApplyGcPdfLicenseKey/*'/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyGcPdfLicenseKey(string key)
        {
            bool fromAssemblyStamp = TrustChecker.b(Assembly.GetCallingAssembly(), false);
            TrustChecker.c(fromAssemblyStamp, key, true);
            _pdg = PdfContextInitializer.CreateLicense(key, fromAssemblyStamp);
        }

        /// <summary>
        /// Sets the license key to activate GcBitmap feature.
        /// </summary>
        /// <param name="key">License key</param>
        /// <include file='GcHtml.Docs.xml' path='docs/members[@name="G3"]/SetGcImagingLicenseKey/*'/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetGcImagingLicenseKey(string key)
        {
            var validateOrigin = TrustChecker.b(Assembly.GetCallingAssembly(), false);
            TrustChecker.c(validateOrigin, key, true);
            ContextInitializer.Register(key, validateOrigin);
        }

        /// <summary>
        /// Applies a license key to a GcHtmlRenderer object.
        /// If it is not called, GcHtml.dll will run in the evaluation mode or watermark mode.
        /// </summary>
        /// <param name="key">The activation key to apply.</param>
        /// <include file='GcHtml.Docs.xml' path='docs/members[@name="G3"]/ApplyGcImagingLicenseKey/*'/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyGcImagingLicenseKey(string key)
        {
            bool fromAssemblyStamp = TrustChecker.b(Assembly.GetCallingAssembly(), false);
            TrustChecker.c(fromAssemblyStamp, key, true);
            _ist = ContextInitializer.CreateLicense(key, fromAssemblyStamp);
        }
        #endregion

        #region ctors/dtor

        /// <summary>
        /// Initializes a new instance of the <see cref="GcHtmlRenderer"/> class.
        /// </summary>
        /// <param name="htmlUri">
        /// The URI of the document to convert.
        /// This class supports any URL scheme that is supported by the
        /// Chromium browser, including <b>data:</b> and <b>file:</b> URL schemes.
        /// </param>
        public GcHtmlRenderer(Uri htmlUri)
        {
            if (htmlUri == null) throw new ArgumentNullException(nameof(htmlUri));
            _uri = htmlUri;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GcHtmlRenderer"/> class.
        /// </summary>
        /// <param name="html">
        /// The HTML string to convert to an image or a document
        /// </param>
        public GcHtmlRenderer(string html)
        {
            if (html == null) throw new ArgumentNullException(nameof(html));
            _html = html;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; 
        /// <c>false</c> to release only unmanaged resources.
        /// Added just to follow the .NET Dispose design pattern.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            _disposed = true;
        }

        /// <summary>
        /// Disposes of an objects reclaiming its memory.
        /// </summary>
        ~GcHtmlRenderer()
        {
            Dispose(false);
        }
        #endregion

        #region Public
        static int _waitDuration = (int)TimeSpan.FromMinutes(3).TotalMilliseconds;

        /// <summary>
        /// Determines whether this instance has been disposed already.
        /// </summary>
        public bool IsDisposed => _disposed;

        /// <summary>
        /// Gets or sets the virtual time budget.
        /// A positive value makes the renderer load lazy images
        /// before rendering the page.
        /// By default equals to 0.
        /// </summary>
        public int VirtualTimeBudget
        {
            get => _virtualTimeBudget;
            set => _virtualTimeBudget = value;
        }

        /// <summary>
        /// Gets or sets a value kept for compatibility; it has no effect on rendering.
        /// By default equals to <c>false</c>.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ReadEvalPrintLoop
        {
            get => _readEvalPrintLoop;
            set => _readEvalPrintLoop = value;
        }

        /// <summary>
        /// Gets or sets auth server allowlist.
        /// Refer to
        /// <a target="_blank" rel="noopener" href="https://chromium.googlesource.com/chromium/src/+/HEAD/net/http/http_auth_preferences.h">
        /// https://chromium.googlesource.com/chromium/src/+/HEAD/net/http/http_auth_preferences.h</a>
        /// for more info.
        /// </summary>
        public string AuthServerWhitelist
        {
            get => _authServerWhitelist;
            set => _authServerWhitelist = value;
        }

        /// <summary>
        /// Gets or sets the proxy server passed to the Chromium browser.
        /// </summary>
        public string ProxyServer
        {
            get => _proxyServer;
            set => _proxyServer = value;
        }

        /// <summary>
        /// Renders the specified HTML source to an image.
        /// </summary>
        /// <param name="bitmap">
        /// The Bitmap object that represents a rendered image. 
        /// May be created with DEFAULT pixel layout pattern.
        /// </param>
        /// <param name="format">Together with the default settings set on the
        /// GcBitmap instance this parameter defines how the generated HTML
        /// is to be rendered. Pass `null` to use the default settings.</param>
        /// <returns><c>true</c> if the operation succeeded,
        /// <c>false</c> otherwise.</returns>
        public bool RenderToGcBitmap(GcBitmap bitmap, HtmlToImageFormat format = null)
        {
            if (bitmap == null)
                throw new ArgumentNullException(nameof(bitmap));
            if (format == null)
                format = HtmlToImageFormat.Default;
            using (var browser = new GcHtmlBrowser(ResolveExecutablePath(), GetLaunchOptions()))
            {
                var i = browser.BrowserSession;
                i.PrimaryLimiter = _ist;
                i.Connection.BrowserProcess.ClearOutput();
                var pageOptions = new PageOptions
                {
                    DefaultBackgroundColor = format.DefaultBackgroundColor,
                    WindowSize = format.FullPage ? format.WindowSize :
                        new Size(format.MaxWindowWidth, format.MaxWindowHeight),
                    LoadLazyImages = VirtualTimeBudget > 0
                };
                using (var page = _uri != null ? browser.NewPage(_uri, pageOptions) : browser.NewPage(_html, pageOptions))
                {
                    var pngOptions = new PngOptions()
                    {
                        FullPage = format.FullPage,
                        Clip = format.Clip,
                        Scale = format.Scale,
                    };
                    int left = format.MaxLeftMargin, top = format.MaxTopMargin,
                        right = format.MaxRightMargin, bottom = format.MaxBottomMargin;
                    if (left < 0 && top < 0 && right < 0 && bottom < 0)
                        page.Render(bitmap, pngOptions);
                    else
                    {
                        if (left < 0)
                            left = 100000;
                        if (top < 0)
                            top = 100000;
                        if (right < 0)
                            right = 100000;
                        if (bottom < 0)
                            bottom = 100000;
                        page.CropBitmap(bitmap, pngOptions, left, top, right, bottom);
                    }
                }
                LastLogMessage = i.Connection.BrowserProcess.Output;
            }
            return bitmap.HasImage;
        }

        /// <summary>
        /// Renders the specified HTML source to a PNG image.
        /// </summary>
        /// <param name="outputStream">
        /// The destination PNG image stream. The method returns nothing
        /// if failed.
        /// </param>
        /// <param name="settings">
        /// An optional instance of PngSettings class that determines the rendering process.
        /// </param>
        /// <returns><c>true</c> if the operation succeeded, <c>false</c> otherwise.</returns>
        public bool RenderToPng(System.IO.Stream outputStream, PngSettings settings = null)
        {
            if (outputStream == null)
                throw new ArgumentNullException(nameof(outputStream));
            if (settings == null)
                settings = PngSettings.Default;
            using (var browser = new GcHtmlBrowser(ResolveExecutablePath(), GetLaunchOptions()))
            {
                var i = browser.BrowserSession;
                i.PrimaryLimiter = _ist;
                i.Connection.BrowserProcess.ClearOutput();
                var pageOptions = new PageOptions
                {
                    DefaultBackgroundColor = settings.DefaultBackgroundColor,
                    WindowSize = settings.WindowSize,
                    LoadLazyImages = VirtualTimeBudget > 0
                };
                using (var page = _uri != null ? browser.NewPage(_uri, pageOptions) : browser.NewPage(_html, pageOptions))
                {
                    var pngOptions = new PngOptions()
                    {
                        FullPage = settings.FullPage,
                        Clip = settings.Clip,
                        Scale = settings.Scale,
                    };
                    page.SaveAsPng(outputStream, pngOptions);
                }
                LastLogMessage = i.Connection.BrowserProcess.Output;
            }
            return true;
        }

        /// <summary>
        /// Renders the specified HTML source to a PNG image.
        /// </summary>
        /// <param name="outputFilePath">
        /// The destination PNG image file path. The method returns nothing if failed.
        /// </param>
        /// <param name="settings">
        /// An optional instance of PngSettings class that determines the rendering process.
        /// </param>
        /// <returns><c>true</c> if the operation succeeded, <c>false</c> otherwise.</returns>
        public bool RenderToPng(string outputFilePath, PngSettings settings = null)
        {
            if (outputFilePath == null)
                throw new ArgumentNullException(nameof(outputFilePath));
            if (settings == null)
                settings = PngSettings.Default;
            using (var browser = new GcHtmlBrowser(ResolveExecutablePath(), GetLaunchOptions()))
            {
                var i = browser.BrowserSession;
                i.PrimaryLimiter = _ist;
                i.Connection.BrowserProcess.ClearOutput();
                var pageOptions = new PageOptions
                {
                    DefaultBackgroundColor = settings.DefaultBackgroundColor,
                    WindowSize = settings.WindowSize,
                    LoadLazyImages = VirtualTimeBudget > 0
                };
                using (var page = _uri != null ? browser.NewPage(_uri, pageOptions) : browser.NewPage(_html, pageOptions))
                {
                    var pngOptions = new PngOptions()
                    {
                        FullPage = settings.FullPage,
                        Clip = settings.Clip,
                        Scale = settings.Scale,
                    };
                    page.SaveAsPng(outputFilePath, pngOptions);
                }
                LastLogMessage = i.Connection.BrowserProcess.Output;
            }
            return true;
        }

        /// <summary>
        /// Renders the specified HTML source to a JPEG image.
        /// </summary>
        /// <param name="outputStream">
        /// The destination JPEG image stream. The method returns nothing if failed.
        /// </param>
        /// <param name="settings">
        /// An optional instance of JpegSettings class that determines the rendering process.
        /// </param>
        /// <returns><c>true</c> if the operation succeeded, <c>false</c> otherwise.</returns>
        public bool RenderToJpeg(System.IO.Stream outputStream, JpegSettings settings = null)
        {
            if (outputStream == null)
                throw new ArgumentNullException(nameof(outputStream));
            if (settings == null)
                settings = JpegSettings.Default;
            using (var browser = new GcHtmlBrowser(ResolveExecutablePath(), GetLaunchOptions()))
            {
                var i = browser.BrowserSession;
                i.PrimaryLimiter = _ist;
                i.Connection.BrowserProcess.ClearOutput();
                var pageOptions = new PageOptions
                {
                    DefaultBackgroundColor = settings.DefaultBackgroundColor,
                    WindowSize = settings.WindowSize,
                    LoadLazyImages = VirtualTimeBudget > 0
                };
                using (var page = _uri != null ? browser.NewPage(_uri, pageOptions) : browser.NewPage(_html, pageOptions))
                {
                    var jpegOptions = new JpegOptions()
                    {
                        FullPage = settings.FullPage,
                        Clip = settings.Clip,
                        Scale = settings.Scale,
                        CompressionQuality = settings.CompressionQuality,
                    };
                    page.SaveAsJpeg(outputStream, jpegOptions);
                }
                LastLogMessage = i.Connection.BrowserProcess.Output;
            }
            return true;
        }

        /// <summary>
        /// Renders the specified HTML source to a JPEG image.
        /// </summary>
        /// <param name="outputFilePath">
        /// The destination JPEG image file path. The method returns nothing if failed.
        /// </param>
        /// <param name="settings">
        /// An optional instance of JpegSettings class that determines the rendering process.
        /// </param>
        /// <returns><c>true</c> if the operation succeeded, <c>false</c> otherwise.</returns>
        public bool RenderToJpeg(string outputFilePath, JpegSettings settings = null)
        {
            if (outputFilePath == null)
                throw new ArgumentNullException(nameof(outputFilePath));
            if (settings == null)
                settings = JpegSettings.Default;
            using (var browser = new GcHtmlBrowser(ResolveExecutablePath(), GetLaunchOptions()))
            {
                var i = browser.BrowserSession;
                i.PrimaryLimiter = _ist;
                i.Connection.BrowserProcess.ClearOutput();
                var pageOptions = new PageOptions
                {
                    DefaultBackgroundColor = settings.DefaultBackgroundColor,
                    WindowSize = settings.WindowSize,
                    LoadLazyImages = VirtualTimeBudget > 0
                };
                using (var page = _uri != null ? browser.NewPage(_uri, pageOptions) : browser.NewPage(_html, pageOptions))
                {
                    var jpegOptions = new JpegOptions()
                    {
                        FullPage = settings.FullPage,
                        Clip = settings.Clip,
                        Scale = settings.Scale,
                        CompressionQuality = settings.CompressionQuality,
                    };
                    page.SaveAsJpeg(outputFilePath, jpegOptions);
                }
                LastLogMessage = i.Connection.BrowserProcess.Output;
            }
            return true;
        }

        /// <summary>
        /// Renders the specified HTML source to a PDF document.
        /// </summary>
        /// <param name="outputStream">
        /// The destination PDF document stream. The method returns nothing if failed.
        /// </param>
        /// <param name="settings">
        /// An optional instance of PdfSettings class that determines the rendering process.
        /// </param>
        /// <returns><c>true</c> if the operation succeeded, <c>false</c> otherwise.</returns>
        public bool RenderToPdf(System.IO.Stream outputStream, PdfSettings settings = null)
        {
            if (outputStream == null)
                throw new ArgumentNullException(nameof(outputStream));
            if (settings == null)
                settings = PdfSettings.Default;
            using (var browser = new GcHtmlBrowser(ResolveExecutablePath(), GetLaunchOptions(settings.TaggedPdf)))
            {
                var i = browser.BrowserSession;
                i.Connection.BrowserProcess.ClearOutput();
                i.SecondaryLimiter = _pdg;
                var pageOptions = new PageOptions
                {
                    DefaultBackgroundColor = settings.DefaultBackgroundColor,
                    WindowSize = settings.WindowSize,
                    LoadLazyImages = VirtualTimeBudget > 0
                };
                using (var page = _uri != null ? browser.NewPage(_uri, pageOptions) : browser.NewPage(_html, pageOptions))
                {
                    var pdfOptions = new PdfOptions()
                    {
                        PrintBackground = settings.DisplayBackgroundGraphics,
                        Scale = settings.Scale,
                        FullPage = settings.FullPage,
                        Landscape = settings.Landscape,
                        PageWidth = settings.PageWidth,
                        PageHeight = settings.PageHeight,
                        PreferCSSPageSize = !settings.IgnoreCSSPageSize,
                        PageRanges = settings.PageRanges,
                        DisplayHeaderFooter = settings.DisplayHeaderFooter,
                        HeaderTemplate = settings.HeaderTemplate,
                        FooterTemplate = settings.FooterTemplate
                    };
                    var margins = settings.Margins;
                    if (margins != null)
                        pdfOptions.Margins = new PdfMargins(margins.Left, margins.Top, margins.Right, margins.Bottom);

                    page.SaveAsPdf(outputStream, pdfOptions);
                }
                LastLogMessage = i.Connection.BrowserProcess.Output;
            }
            return true;
        }

        /// <summary>
        /// Renders the specified HTML source to a PDF document.
        /// </summary>
        /// <param name="outputFilePath">
        /// The destination PDF document file path. The method returns nothing if failed.
        /// </param>
        /// <param name="settings">
        /// An optional instance of PdfSettings class that determines the rendering process.
        /// </param>
        /// <returns><c>true</c> if the operation succeeded, <c>false</c> otherwise.</returns>
        public bool RenderToPdf(string outputFilePath, PdfSettings settings = null)
        {
            if (outputFilePath == null)
                throw new ArgumentNullException(nameof(outputFilePath));
            if (settings == null)
                settings = PdfSettings.Default;
            using (var browser = new GcHtmlBrowser(ResolveExecutablePath(), GetLaunchOptions(settings.TaggedPdf)))
            {
                var i = browser.BrowserSession;
                i.Connection.BrowserProcess.ClearOutput();
                i.SecondaryLimiter = _pdg;
                var pageOptions = new PageOptions
                {
                    DefaultBackgroundColor = settings.DefaultBackgroundColor,
                    WindowSize = settings.WindowSize,
                    LoadLazyImages = VirtualTimeBudget > 0
                };
                using (var page = _uri != null ? browser.NewPage(_uri, pageOptions) : browser.NewPage(_html, pageOptions))
                {
                    var pdfOptions = new PdfOptions()
                    {
                        PrintBackground = settings.DisplayBackgroundGraphics,
                        Scale = settings.Scale,
                        FullPage = settings.FullPage,
                        Landscape = settings.Landscape,
                        PageWidth = settings.PageWidth,
                        PageHeight = settings.PageHeight,
                        PreferCSSPageSize = !settings.IgnoreCSSPageSize,
                        PageRanges = settings.PageRanges,
                        DisplayHeaderFooter = settings.DisplayHeaderFooter,
                        HeaderTemplate = settings.HeaderTemplate,
                        FooterTemplate = settings.FooterTemplate
                    };
                    var margins = settings.Margins;
                    if (margins != null)
                        pdfOptions.Margins = new PdfMargins(margins.Left, margins.Top, margins.Right, margins.Bottom);

                    page.SaveAsPdf(outputFilePath, pdfOptions);
                }
                LastLogMessage = i.Connection.BrowserProcess.Output;
            }
            return true;
        }
        #endregion

        private LaunchOptions GetLaunchOptions(bool taggedPdf = true)
        {
            var launchOptions = new LaunchOptions
            {
                TimeoutOptions = new TimeoutOptions
                {
                    MaxNavigationTime = WaitDuration
                },
                AuthServerAllowlist = AuthServerWhitelist,
                ProxyServer = ProxyServer,
                WebSocketFactory = WebSocketFactory,
                DisablePdfTagging = !taggedPdf
            };
            if (GcHtmlBrowser.CurrentPlatform == Platform.Linux)
            {
                launchOptions.RunWithNoSandbox = true;
            }
            return launchOptions;
        }
    }
}
