using System;
using GrapeCity.Documents.Browsing;
using GrapeCity.Documents.Common;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Strings = GrapeCity.Documents.Html.Localization.Strings;

namespace GrapeCity.Documents.Html
{
    /// <summary>
    /// Represents a Chromium browser session that creates <see cref="HtmlPage" /> instances.
    /// </summary>
    public class GcHtmlBrowser : IDisposable
    {
        #region Internal
        private readonly BrowserSession _internal;
        private bool _disposed;
        private static Platform _currentPlatform = GetPlatform();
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
        /// Applies a license key to the GcHtmlBrowser object.
        /// If it is not called the GcHtml.dll will run in the evaluation or watermark mode.
        /// </summary>
        /// <param name="key">The activation key to apply.</param>
        /// <include file='GcHtml.Docs.xml' path='docs/members[@name="G2"]/ApplyGcPdfLicenseKey/*'/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyGcPdfLicenseKey(string key)
        {
            bool fromAssemblyStamp = TrustChecker.b(Assembly.GetCallingAssembly(), false);
            TrustChecker.c(fromAssemblyStamp, key, true);
            ThrowIfDisposed();
            _internal.SecondaryLimiter = PdfContextInitializer.CreateLicense(key, fromAssemblyStamp);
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
        /// Applies a license key to a GcHtmlBrowser object.
        /// If it is not called, GcHtml.dll will run in the evaluation mode or watermark mode.
        /// </summary>
        /// <param name="key">The activation key to apply.</param>
        /// <include file='GcHtml.Docs.xml' path='docs/members[@name="G3"]/ApplyGcImagingLicenseKey/*'/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyGcImagingLicenseKey(string key)
        {
            bool fromAssemblyStamp = TrustChecker.b(Assembly.GetCallingAssembly(), false);
            TrustChecker.c(fromAssemblyStamp, key, true);
            ThrowIfDisposed();
            _internal.PrimaryLimiter = ContextInitializer.CreateLicense(key, fromAssemblyStamp);
        }
        #endregion

        private static Platform GetPlatform()
        {
            var arch = RuntimeInformation.OSArchitecture;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WEBSITE_SITE_NAME"))
                    || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ROLEROOT")))
                    return Platform.Unsupported;

                if (arch == Architecture.X64)
                    return Platform.Win64;
                if (arch == Architecture.X86)
                    return Platform.Win32;
                if (arch == Architecture.Arm64)
                    return IsWindows11x64OrNewer() ? Platform.WinArm64 : Platform.Unsupported;
                return Platform.Unsupported;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                if (arch == Architecture.X64)
                    return Platform.Linux;
                return Platform.Unsupported;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return arch == Architecture.Arm64 ? Platform.MacArm : Platform.Mac;
            }

            return Platform.Unsupported;
        }

        private static bool IsWindows11x64OrNewer()
        {
            var version = Environment.OSVersion.Version;
            var major = version.Major;
            var minor = version.Minor;
            var build = version.Build;

            return major > 10 || (major == 10 && (minor > 0 || minor == 0 && build >= 22000));
        }

        /// <summary>
        /// Gets the detected platform: Windows 32 bit, Windows 64 bit, macOS or Linux.
        /// </summary>
        public static Platform CurrentPlatform => _currentPlatform;

        /// <summary>
        /// Stores the text of recent messages. Use it for debugging.
        /// </summary>
        public static string LastLogMessage
        {
            get => BrowserProcess.LastStderrLine;
            set => BrowserProcess.LastStderrLine = value;
        }

        /// <summary>
        /// Creates a new instance of GcHtmlBrowser and launches Chromium browser.
        /// </summary>
        /// <param name="executablePath">Path to Chromium executable.</param>
        /// <param name="launchOptions">An optional instance of LaunchOptions.</param>
        public GcHtmlBrowser(string executablePath, LaunchOptions launchOptions = null)
        {
            if (launchOptions == null)
                launchOptions = LaunchOptions.Default;
            if (string.IsNullOrEmpty(executablePath))
                throw new HtmlException(Strings.ChromiumPathNotSpecified);
            if (!File.Exists(executablePath))
                throw new FileNotFoundException(string.Format(Strings.ChromiumNotFound, executablePath));
            _internal = new BrowserSession(this, executablePath, launchOptions);
        }

        /// <summary>
        /// Finalizes the objects.
        /// </summary>
        ~GcHtmlBrowser()
        {
            if (!_disposed)
            {
                _disposed = true;
                _internal?.ForceClose();
            }
        }

        /// <summary>
        /// Releases all resources used by this GcHtmlBrowser instance.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _internal.Close();
                GC.SuppressFinalize(this);
            }
        }

        internal void MarkDisposed()
        {
            if (!_disposed)
            {
                _disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Allows setting operation timeouts when using GcHtmlBrowser.
        /// </summary>
        public TimeoutOptions TimeoutOptions
        {
            get
            {
                ThrowIfDisposed();
                return _internal.Connection.Timeouts;
            }
        }

        /// <summary>
        /// Determines whether this session is connected to DevTools.
        /// </summary>
        public bool IsConnected => !_disposed && _internal.Connection.IsConnected;

        /// <summary>
        /// Contains the text written to the Chromium error stream.
        /// </summary>
        public string ErrorLog
        {
            get
            {
                ThrowIfDisposed();
                return _internal.Connection.BrowserProcess.Output;
            }
        }

        internal BrowserSession BrowserSession => _internal;

        /// <summary>
        /// Creates a new HtmlPage instance and loads the specified resource.
        /// </summary>
        public HtmlPage NewPage(Uri uri, PageOptions pageOptions = null)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            if (!uri.IsAbsoluteUri)
                uri = new Uri(new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), uri.ToString())).FullName);
            if (pageOptions == null)
                pageOptions = PageOptions.DefaultOptions;
            if (!IsConnected)
                throw new ObjectDisposedException(nameof(GcHtmlBrowser));
            return _internal.NewPage(this, uri, pageOptions);
        }

        /// <summary>
        /// Creates a new HtmlPage instance and loads the specified HTML string.
        /// </summary>
        public HtmlPage NewPage(string html, PageOptions pageOptions = null)
        {
            if (html == null)
                throw new ArgumentNullException(nameof(html));
            if (pageOptions == null)
                pageOptions = PageOptions.DefaultOptions;
            if (!IsConnected)
                throw new ObjectDisposedException(nameof(GcHtmlBrowser));
            return _internal.NewPageFromHtml(this, html, pageOptions);
        }

        /// <summary>
        /// Clears the error log.
        /// </summary>
        public void ClearErrorLog()
        {
            ThrowIfDisposed();
            _internal.Connection.BrowserProcess.ClearOutput();
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(GcHtmlBrowser));
        }
    }
}
