using GrapeCity.Documents.Html;
using GrapeCity.Documents.Html.Localization;
using GrapeCity.Documents.Imaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Drawing
{
    ///<summary>
    ///Defines extension methods for the <see cref="GcBitmapGraphics"/> class.
    /// </summary>
    public static class GcBitmapGraphicsExt
    {
        #region DrawHtml
		/// <summary>
		/// Draws an HTML string onto the graphics surface.
		/// </summary>
		/// <param name="graphics">A <see cref="GcBitmapGraphics"/> object to draw to.</param>
		/// <param name="html">The HTML string to be converted into an image.</param>
		/// <param name="x">The X coordinate of the location where the image is drawn.</param>
		/// <param name="y">The Y coordinate of the location where the image is drawn.</param>
		/// <param name="format">A <see cref="HtmlToImageFormat"/> constant that specifies the format of the saved image.</param>
		/// <param name="size">The size of the target image in pixels.</param>
		/// <param name="virtualTimeBudget">If greater than 0, forces all lazy-loaded images to be loaded.</param>
		/// <param name="authServerWhitelist">A comma-separated list of servers for which authentication schemes is supported.</param>
		/// <param name="proxyServer">Proxy server, similar to the one passed to --proxy-server. Supports http, socks5, socks4.</param>
		/// <returns><c>true</c> if conversion is successful; otherwise, <c>false</c>.</returns>
        ///<remarks>
        /// <para>
        /// The returned value indicates whether the draw operation is successful. When it fails, check the LastLogMessage property of the <see cref="GcHtmlRenderer"/> class for details. 
        /// </para>
        /// </remarks>
        [Obsolete("Use the DrawHtml method override accepting GcHtmlBrowser as a parameter instead.")]
		public static Boolean DrawHtml(this GcBitmapGraphics graphics, string html, Single x, Single y, HtmlToImageFormat format, out SizeF size, int virtualTimeBudget = 0, String authServerWhitelist = null, String proxyServer = null)
		{
			if (string.IsNullOrWhiteSpace(html))
			{
				size = SizeF.Empty;
				return false;
			}

			if (format == null)
				format = HtmlToImageFormat.Default;
			//Create browser and generate page

			var browserPath = GcHtmlRenderer.ResolveExecutablePath();
			var launchOptions = new LaunchOptions
            {
				TimeoutOptions = new TimeoutOptions
                {
					MaxNavigationTime = GcHtmlRenderer.WaitDuration
				},
				AuthServerAllowlist = authServerWhitelist,
				ProxyServer = proxyServer,
				WebSocketFactory = GcHtmlRenderer.WebSocketFactory
			};

			if (GcHtmlBrowser.CurrentPlatform == Platform.Linux)
				launchOptions.RunWithNoSandbox = true;
            
			var pageOptions = GetPageOptions(format, virtualTimeBudget > 0);
			var browser = new GcHtmlBrowser(browserPath, launchOptions);
			try
			{
				browser.ClearErrorLog();
				var retValue = DrawHtmlCore(graphics, () => browser.NewPage(html, pageOptions), x, y, format, out size);
				GcHtmlRenderer.LastLogMessage = browser.ErrorLog;
				return retValue;
			}
			finally
			{
				if(browser!=null)
					browser.Dispose();
			}
		}

		/// <summary>
		/// Draws an HTML page onto the graphics surface.
		/// </summary>
		/// <param name="graphics">A <see cref="GcBitmapGraphics"/> object to draw to.</param>
		/// <param name="htmlUri">The URI of the HTML page to be converted into an image.</param>
		/// <param name="x">The X coordinate of the location where the image is drawn.</param>
		/// <param name="y">The Y coordinate of the location where the image is drawn.</param>
		/// <param name="format">A <see cref="HtmlToImageFormat"/> constant that specifies the format of the saved image.</param>
		/// <param name="size">The size of the target image in pixels.</param>
		/// <param name="virtualTimeBudget">If greater than 0, forces all lazy-loaded images to be loaded.</param>
		/// <param name="authServerWhitelist">A comma-separated list of servers for which authentication schemes is supported.</param>
		/// <param name="proxyServer">Proxy server, similar to the one passed to --proxy-server. Supports http, socks5, socks4.</param>
		/// <returns><c>true</c> if conversion is successful; otherwise, <c>false</c>.</returns>
        ///<remarks>
        /// <para>
        /// The returned value indicates whether the draw operation is successful. When it fails, check the LastLogMessage property of the <see cref="GcHtmlRenderer"/> class for details. 
        /// </para>
        /// </remarks>
        [Obsolete("Use the DrawHtml method override accepting GcHtmlBrowser as a parameter instead.")]
		public static Boolean DrawHtml(this GcBitmapGraphics graphics, Uri htmlUri, Single x, Single y, HtmlToImageFormat format, out SizeF size, int virtualTimeBudget = 0, String authServerWhitelist = null, String proxyServer = null)
		{
			if (format == null)
				format = HtmlToImageFormat.Default;
			//Create browser and generate page

			var browserPath = GcHtmlRenderer.ResolveExecutablePath();
			var launchOptions = new LaunchOptions
			{
				TimeoutOptions = new TimeoutOptions
				{
					MaxNavigationTime = GcHtmlRenderer.WaitDuration
				},
				AuthServerAllowlist = authServerWhitelist,
				ProxyServer = proxyServer,
				WebSocketFactory = GcHtmlRenderer.WebSocketFactory
			};

			if (GcHtmlBrowser.CurrentPlatform == Platform.Linux)
				launchOptions.RunWithNoSandbox = true;

			var pageOptions = GetPageOptions(format, virtualTimeBudget > 0);
			var browser = new GcHtmlBrowser(browserPath, launchOptions);
			try
			{
				browser.ClearErrorLog();
				var retValue = DrawHtmlCore(graphics, () => browser.NewPage(htmlUri, pageOptions), x, y, format, out size);
				GcHtmlRenderer.LastLogMessage = browser.ErrorLog;
				return retValue;
			}
			finally
			{
				if (browser != null)
					browser.Dispose();
			}
		}

        /// <summary>
        /// Draws an HTML string onto the graphics surface.
        /// </summary>
        /// <param name="graphics">A <see cref="GcBitmapGraphics"/> object to draw to.</param>
        /// <param name="browser">A <see cref="GcHtmlBrowser"/> object to control Chromium instance.</param>
        /// <param name="html">The HTML string to be converted into an image.</param>
        /// <param name="x">The X coordinate of the location where the image is drawn.</param>
        /// <param name="y">The Y coordinate of the location where the image is drawn.</param>
        /// <param name="format">A <see cref="HtmlToImageFormat"/> constant that specifies the format of the saved image.</param>
        /// <param name="size">The size of the target image in pixels.</param>
        /// <param name="loadLazyImages">if true, forces all lazy-loaded images to be loaded.</param>
        /// <returns><c>true</c> if conversion is successful; otherwise, <c>false</c>.</returns>
        ///<remarks>
        /// <para>
        /// The returned value indicates whether the draw operation is successful. When it fails, check the <see cref="GcHtmlBrowser.LastErrorMessage"/> property for details.
        /// </para>
        /// </remarks>
        public static Boolean DrawHtml(this GcBitmapGraphics graphics, GcHtmlBrowser browser, String html, Single x, Single y, HtmlToImageFormat format, out SizeF size, bool loadLazyImages = false)
        {
            if (browser == null)
                throw new ArgumentNullException(nameof(browser));

            if (format == null)
                format = HtmlToImageFormat.Default;

            if (string.IsNullOrWhiteSpace(html))
            {
                size = SizeF.Empty;
                return false;
            }

            PageOptions pageOptions = GetPageOptions(format, loadLazyImages);
            //Return value
            return DrawHtmlCore(graphics, () => browser.NewPage(html, pageOptions), x, y, format, out size);
        }

        /// <summary>
        /// Draws an HTML page onto the graphics surface.
        /// </summary>
        /// <param name="graphics">A <see cref="GcBitmapGraphics"/> object to draw to.</param>
        /// <param name="browser">A <see cref="GcHtmlBrowser"/> object to control Chromium instance.</param>
        /// <param name="htmlUri">The URI of the HTML page to be converted into an image.</param>
        /// <param name="x">The X coordinate of the location where the image is drawn.</param>
        /// <param name="y">The Y coordinate of the location where the image is drawn.</param>
        /// <param name="format">A <see cref="HtmlToImageFormat"/> constant that specifies the format of the saved image.</param>
        /// <param name="size">The size of the target image in pixels.</param>
        /// <param name="loadLazyImages">if true, forces all lazy-loaded images to be loaded.</param>
        /// <returns><c>true</c> if conversion is successful; otherwise, <c>false</c>.</returns>
        ///<remarks>
        /// <para>
        /// The returned value indicates whether the draw operation is successful. When it fails, check the <see cref="GcHtmlBrowser.LastErrorMessage"/> property for details.
        /// </para>
        /// </remarks>
        public static Boolean DrawHtml(this GcBitmapGraphics graphics, GcHtmlBrowser browser, Uri htmlUri, Single x, Single y, HtmlToImageFormat format, out SizeF size, bool loadLazyImages = false)
        {
            if (browser == null)
                throw new ArgumentNullException(nameof(browser));

            if (format == null)
                format = HtmlToImageFormat.Default;

            PageOptions pageOptions = GetPageOptions(format, loadLazyImages);

            //Return value
            return DrawHtmlCore(graphics, () => browser.NewPage(htmlUri, pageOptions), x, y, format, out size);
        }
        #endregion

        #region private
        private static PageOptions GetPageOptions(HtmlToImageFormat format, bool loadLazyImages)
        {
            PageOptions retValue = new PageOptions()
            {
                DefaultBackgroundColor = format.DefaultBackgroundColor,
                LoadLazyImages = loadLazyImages
            };
            if (format.FullPage)
                retValue.WindowSize = format.WindowSize;
            else
                retValue.WindowSize = new Size(format.MaxWindowWidth, format.MaxWindowHeight);
            return retValue;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean DrawHtmlCore(this GcBitmapGraphics graphics, Func<HtmlPage> htmlPageCreator, Single x, Single y, HtmlToImageFormat format, out SizeF size)
        {
            GcBitmap bitmap = null;
            var tempFile = System.IO.Path.GetTempFileName();
            try
            {
                PngOptions pngOptions = new PngOptions()
                {
                    FullPage = format.FullPage,
                    Scale = format.Scale
                };
                if (!format.FullPage)
                {
                    pngOptions.Clip = format.Clip;
                }
                //We convert html to png first
                using (var htmlPage = htmlPageCreator())
                {
                    if (htmlPage != null)
                    {
                        htmlPage.VerifyCallingAssembly();
                        htmlPage.SaveAsPng(tempFile, pngOptions);

                        if (format.MaxBottomMargin < 0 && format.MaxRightMargin < 0 &&
                            format.MaxTopMargin < 0 && format.MaxLeftMargin < 0)
                        {
                            bitmap = new GcBitmap(tempFile, 0, null, false);
                        }
                        else
                        {
                            //Then, we make sure the image is trimmed to content
                            using (GcBitmap gcBitmap = new GcBitmap(tempFile, 0, null, false))
                            {
                                //Assuming that bottom right pixel color are background color
                                var width = gcBitmap.PixelWidth;
                                var height = gcBitmap.PixelHeight;
                                var bgColor = gcBitmap[width - 1, height - 1];

                                //Get content rect
                                var rect = gcBitmap.GetContentRect(bgColor);
                                var rectW = rect.Width;
                                var rectH = rect.Height;
                                if (rectW > 0 && rectH > 0)
                                {
                                    //Modify rect by actual args
                                    int margin = format.MaxLeftMargin;
                                    if (margin < 0)
                                    {
                                        rectW += rect.X;
                                        rect.X = 0;
                                    }
                                    else if (margin > 0)
                                    {
                                        if (margin >= rect.X)
                                        {
                                            rectW += rect.X;
                                            rect.X = 0;
                                        }
                                        else
                                        {
                                            rectW += margin;
                                            rect.X -= margin;
                                        }
                                    }

                                    margin = format.MaxRightMargin;
                                    if (margin < 0)
                                    {
                                        rectW = width - rect.X;
                                    }
                                    else if (margin > 0)
                                    {
                                        if (width >= rect.X + rectW + margin)
                                        {
                                            rectW += margin;
                                        }
                                        else
                                        {
                                            rectW = width - rect.X;
                                        }
                                    }

                                    margin = format.MaxTopMargin;
                                    if (margin < 0)
                                    {
                                        rectH += rect.Y;
                                        rect.Y = 0;
                                    }
                                    else if (margin > 0)
                                    {
                                        if (margin >= rect.Y)
                                        {
                                            rectH += rect.Y;
                                            rect.Y = 0;
                                        }
                                        else
                                        {
                                            rectH += margin;
                                            rect.Y -= margin;
                                        }
                                    }

                                    margin = format.MaxBottomMargin;
                                    if (margin < 0)
                                    {
                                        rectH = height - rect.Y;
                                    }
                                    else if (margin > 0)
                                    {
                                        if (height >= rect.Y + rectH + margin)
                                        {
                                            rectH += margin;
                                        }
                                        else
                                        {
                                            rectH = height - rect.Y;
                                        }
                                    }
                                    rect.Width = rectW;
                                    rect.Height = rectH;

                                    //Clip gcBitmap by rect
                                    bitmap = gcBitmap.Clip(rect, false);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    System.IO.File.Delete(tempFile);
                }
                catch (Exception)
                {
                }
            }

            if (bitmap == null)
            {
                size = SizeF.Empty;
                return false;
            }
            try
            {
                bitmap.SetDpi(graphics.SurfaceResolution ?? graphics.Resolution);
                graphics.DrawImage(bitmap, new RectangleF(x, y, bitmap.Width, bitmap.Height));
                size = new SizeF(bitmap.Width, bitmap.Height);
            }
            finally
            {
                bitmap.Dispose();
            }

            return true;
        }
        #endregion
    }
}

namespace GrapeCity.Documents.Html
{
    #region BrowserFetcher

    /// <summary>
    /// BrowserFetcher can download and manage different versions of Chromium. 
    /// </summary>
    /// <example>
    /// Use default .local-chromium folder in the application directory to store chromium:
    /// <code>
    /// BrowserFetcher fetcher = new();
    /// if (!fetcher.CanDownload())
    /// {
    ///     //Error handling
    ///     return;
    /// }
    /// fetcher.DownloadProgressChanged += (sender, arg) =>
    /// {
    ///     //Update progress
    /// };
    /// fetcher.GetDownloadedPath();
    /// </code>
    /// Custom download path:
    /// <code>
    /// BrowserFetcher fetcher = new();
    /// //Set working directory of BrowserFetcher
    /// fetcher.DestinationFolder=@"C:\Demo";
    /// string path = fetcher.GetDownloadedPath();
    /// 
    /// GcHtmlBrowser browser = new(path);
    /// </code>
    /// </example>
    public class BrowserFetcher
    {
        private const string chromiumCdnUrl = "https://storage.googleapis.com/chromium-browser-snapshots/";
        private const string chromiumDirectory = ".local-chromium";
        private static readonly string[] downloadUrls;
        private static readonly int platformCount;
        private const FilePermissions validFilePermissions = FilePermissions.OtherExecute | FilePermissions.OtherRead | FilePermissions.GroupExecute | FilePermissions.GroupRead | FilePermissions.OwnerExecute | FilePermissions.OwnerWrite | FilePermissions.OwnerRead;

        private string revision;
        private string destinationFolder;
        private System.Net.IWebProxy webProxy;
        private Platform platform;
        private bool useStaleRevision;
        private System.Net.DownloadProgressChangedEventHandler downloadProgressChanged;

        /// <summary>
        /// Sets the file permissions for the specified file.
        /// </summary>
        /// <param name="pathname">Path to the file.</param>
        /// <param name="mode">Values for bit flags used to specify file permissions.</param>
        /// <returns>
        /// 0 if the file permission mode has been changed; otherwise, -1.
        /// </returns>
        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern int chmod(string pathname, FilePermissions mode);

        static BrowserFetcher() {
            platformCount = Enum.GetNames(typeof(Html.Platform)).Length - 1;
            downloadUrls = new string[]
            {
                "Linux_x64/{0}/{1}.zip",
                "Mac/{0}/{1}.zip",
                "Mac_Arm/{0}/{1}.zip",
                "Win/{0}/{1}.zip",
                "Win_x64/{0}/{1}.zip"
            };
        }

        /// <summary>
        /// Get path of system installed Google Chrome
        /// </summary>
        /// <returns>executablePath or null if Google Chrome is not installed on your machine</returns>
        public static string GetSystemChromePath() {
            const string linuxExecutablePath = "/opt/google/chrome/chrome";
            const string osxExecutablePath = "/Applications/Google Chrome.app/Contents/MacOS/Google Chrome";
            const string winExecutablePath = @"Google\Chrome\Application\chrome.exe";

            var platform = GcHtmlBrowser.CurrentPlatform;
            switch (platform) {
                case Platform.Linux:
                    if (!File.Exists(linuxExecutablePath))
                        return null;
                    return linuxExecutablePath;
                case Platform.Win64:
                case Platform.Win32:
                    var path = Environment.GetEnvironmentVariable("ProgramFiles");
                    if (path != null) {
                        path = Path.Combine(path, winExecutablePath);
                        if (File.Exists(path))
                            return path;
                    }
                    if (platform == Platform.Win64) {
                        path = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                        if (path != null) {
                            path = Path.Combine(path, winExecutablePath);
                            if (File.Exists(path))
                                return path;
                        }
                    }
                    break;
                case Platform.Mac:
                case Platform.MacArm:
                    if (!File.Exists(osxExecutablePath))
                        return null;
                    return osxExecutablePath;
            }

            return null;
        }

        /// <summary>
        /// Get path of system installed Microsoft Edge
        /// </summary>
        /// <returns>executablePath or null if Microsoft Edge is not installed on your machine</returns>
        public static string GetSystemEdgePath() {
            const string linuxExecutablePath = "/opt/microsoft/msedge/msedge";
            const string osxExecutablePath = "/Applications/Microsoft Edge.app/Contents/MacOS/Microsoft Edge";
            const string winExecutablePath = @"Microsoft\Edge\Application\msedge.exe";

            var platform = GcHtmlBrowser.CurrentPlatform;
            switch (platform) {
                case Platform.Linux:
                    if (!File.Exists(linuxExecutablePath))
                        return null;
                    return linuxExecutablePath;
                case Platform.Win64:
                case Platform.Win32:
                    var path = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    if (path != null) {
                        path = Path.Combine(path, winExecutablePath);
                        if (File.Exists(path))
                            return path;
                    }
                    break;
                case Platform.Mac:
                case Platform.MacArm:
                    if (!File.Exists(osxExecutablePath))
                        return null;
                    return osxExecutablePath;
            }

            return null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BrowserFetcher() {
            this.platform = GcHtmlBrowser.CurrentPlatform;
        }

        #region Public Interface

        /// <summary>
        /// Target platform to download the chromium binaries.
        /// </summary>
        /// <remarks> Default is the current machine platform.</remarks>
        public Platform Platform {
            get => platform;
            set => platform = value;
        }

        /// <summary>
        /// Get Default Revision number as a string.
        /// </summary>
        public static string DefaultRevision {
            get => "1045629";
        }

        /// <summary>
        /// Revision number of Chromium to use. 
        /// </summary>
        public string Revision {
            get => revision;
            set {
                this.useStaleRevision = !string.IsNullOrEmpty(value) && int.TryParse(value, out var r)
                    && r <= 591479;
                revision = value;
            }
        }

        /// <summary>
        /// Proxy for used to download chromium
        /// </summary>
        public System.Net.IWebProxy WebProxy {
            get => webProxy;
            set => webProxy = value;
        }


        /// <summary>
        /// An event that is raised when an asynchronous download operation successfully downloads some data.
        /// </summary>
        public event System.Net.DownloadProgressChangedEventHandler DownloadProgressChanged {
            add => downloadProgressChanged += value;
            remove => downloadProgressChanged -= value;
        }

        /// <summary>
        /// Destination path for downloads. A relative path is resolved against the current directory.
        /// </summary>
        /// <remarks>Default is ".local-chromium" directory in the directory containing the entry assembly of the application.</remarks>
        public string DestinationFolder {
            get => destinationFolder;
            set => destinationFolder = value;
        }

        /// <summary>
        /// Check if the chromium revision can be downloaded.
        /// </summary>
        /// <returns>True if revision selected can be downloaded to this platform.</returns>
        public bool CanDownload() {
            bool canDownload = false;
            int index = (int)this.platform;
            if (index < platformCount && index >= 0) {
                var downloadUrl = GetDownloadUrl();
                try {
                    var request = System.Net.WebRequest.Create(downloadUrl);
                    if (webProxy != null)
                        request.Proxy = webProxy;
                    request.Method = "HEAD";
                    using (var response = (System.Net.HttpWebResponse)request.GetResponse()) {
                        canDownload = response.StatusCode == System.Net.HttpStatusCode.OK;
                    }
                }
                catch (System.Net.WebException) { }
            }
            return canDownload;
        }

        /// <summary>
        /// Download revision if it is not already downloaded.
        /// </summary>
        /// <returns>Returns the path of the browser executable when download is done, or null if it is not downloaded and <paramref name="downloadIfNotExists"/> is false.</returns>
        public string GetDownloadedPath(bool downloadIfNotExists = true) {
            int index = (int)platform;
            if (index >= platformCount || index < 0)
                throw new HtmlException(Strings.UnknownPlatform);
            var folderPath = GetRevisionFolder();
            var archiveName = GetArchiveName();
            var executablePath = GetExecutablePath(folderPath, archiveName);
            var fi = new FileInfo(executablePath);
            if (fi.Exists)
                return executablePath;

            if (!downloadIfNotExists) {
                return null;
            }

            var url = GetDownloadUrl();
            var archivePath = Path.Combine(folderPath, archiveName + ".zip");
            var di = new DirectoryInfo(folderPath);
            if (!di.Exists) {
                di.Create();
            }

            using (var webClient = new System.Net.WebClient()) {
                if (webProxy != null)
                    webClient.Proxy = webProxy;
                if (downloadProgressChanged != null)
                    webClient.DownloadProgressChanged += downloadProgressChanged;
                webClient.DownloadFileTaskAsync(url, archivePath).GetAwaiter().GetResult();
            }
            if (this.platform == Html.Platform.Mac || this.platform == Html.Platform.MacArm)
                Extract(archivePath, folderPath);
            else
                ZipFile.ExtractToDirectory(archivePath, folderPath);

            new FileInfo(archivePath).Delete();

            if (this.platform == Html.Platform.Linux
                && chmod(executablePath, validFilePermissions) != 0) {
                throw new HtmlException(Strings.ChangePermissionFailed);
            }
            return executablePath;
        }

        /// <summary>
        /// Get revisions which are already downloaded.
        /// </summary>
        public List<string> GetLocalRevisions() {
            var revisions = new List<string>();
            var folder = destinationFolder;
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(BrowserFetcher.GetRunningDir(), chromiumDirectory);
            var diDownloads = new DirectoryInfo(folder);
            if (diDownloads.Exists) {
                var dirs = diDownloads.GetDirectories();
                string prefix = $"{platform}-";
                var startIdx = prefix.Length;
                for (int i = 0; i < dirs.Length; i++) {
                    var name = dirs[i].Name;
                    if (name.Length > startIdx && name.StartsWith(prefix)) {
                        revisions.Add(name.Substring(startIdx));
                    }
                }
            }
            return revisions;
        }

        /// <summary>
        /// Remove the revision previously downloaded.
        /// </summary>
        public void RemoveLocalRevision(string revision) {
            if (string.IsNullOrEmpty(revision))
                return;
            var folderName = $"{platform}-{revision}";
            string folder = destinationFolder;
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(BrowserFetcher.GetRunningDir(), chromiumDirectory, folderName);
            else
                folder = Path.Combine(folder, folderName);
            var diVersion = new DirectoryInfo(folder);
            if (diVersion.Exists)
                diVersion.Delete(true);
        }

        /// <summary>
        /// Get url of chromium to download if the revision is current.
        /// </summary>
        public string GetDownloadUrl() {
            string revision = this.revision;
            if (string.IsNullOrEmpty(revision))
                revision = DefaultRevision;
            var idx = (int)platform;
            if (idx >= platformCount || idx < 0)
                throw new HtmlException(Strings.UnknownPlatform);
            return BrowserFetcher.chromiumCdnUrl + string.Format(downloadUrls[idx], revision, GetArchiveName());
        }
        #endregion

        #region Internals
        internal string GetRevisionFolder() {
            var rev = this.revision;
            if (string.IsNullOrEmpty(rev))
                rev = DefaultRevision;
            var folderName = $"{platform}-{rev}";

            var folder = destinationFolder;
            if (string.IsNullOrEmpty(folder)) {
                return Path.Combine(BrowserFetcher.GetRunningDir(), chromiumDirectory, folderName);
            }
            return new DirectoryInfo(Path.Combine(folder, folderName)).FullName;
        }
        #endregion

        #region Helper functions
        private static string GetRunningDir() {
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (entryAssembly == null)
                entryAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            if (entryAssembly != null) {
                string location = entryAssembly.Location;
                if (!string.IsNullOrEmpty(location)) {
                    string dir = System.IO.Path.GetDirectoryName(location);
                    if (!string.IsNullOrEmpty(dir))
                        return dir;
                }
            }
            return Directory.GetCurrentDirectory();
        }
        private string GetArchiveName() {
            switch (platform) {
                case Platform.Linux:
                    return "chrome-linux";
                case Platform.Mac:
                case Platform.MacArm:
                    return "chrome-mac";
                default:
                    if (!useStaleRevision)
                        return "chrome-win";
                    return "chrome-win32";
            }
        }

        private string GetExecutablePath(string folderPath, string archiveName) {
            switch (platform) {
                case Platform.Linux:
                    return Path.Combine(folderPath, archiveName, "chrome");
                case Platform.Mac:
                case Platform.MacArm:
                    return Path.Combine(folderPath, archiveName, "Chromium.app", "Contents", "MacOS", "Chromium");
                default:
                    return Path.Combine(folderPath, archiveName, "chrome.exe");
            }
        }

        private static void Extract(string archivePath, string folderPath) {
            using (var p = new System.Diagnostics.Process()) {
                p.StartInfo.FileName = "unzip";
                p.StartInfo.Arguments = "\"" + archivePath.Replace("\"", "\\\"") + "\" -d \"" + folderPath.Replace("\"", "\\\"") + "\"";
                p.Start();
                p.WaitForExit();
            }
        }

        /// <summary>
        /// Unix file permissions.
        /// </summary>
        /// <remarks>See <c>man 2 chmod</c> for more information.</remarks>
        [System.Flags]
        internal enum FilePermissions
        {
            /// <summary>
            /// Others have execute permission.
            /// </summary>
            OtherExecute = 0x1,

            /// <summary>
            /// Others have write permission.
            /// </summary>
            OtherWrite = 0x2,

            /// <summary>
            /// Others have read permission.
            /// </summary>
            OtherRead = 0x4,

            /// <summary>
            /// Group has execute permission.
            /// </summary>
            GroupExecute = 0x8,

            /// <summary>
            /// Group has write permission.
            /// </summary>
            GroupWrite = 0x10,

            /// <summary>
            /// Group has read permission.
            /// </summary>
            GroupRead = 0x20,

            /// <summary>
            /// Owner has execute permission.
            /// </summary>
            OwnerExecute = 0x40,

            /// <summary>
            /// Owner has write permission.
            /// </summary>
            OwnerWrite = 0x80,

            /// <summary>
            /// Owner has read permission.
            /// </summary>
            OwnerRead = 0x100,

            /// <summary>
            /// Others have read, write, and execute permission.
            /// </summary>
            OtherAll = OtherRead | OtherWrite | OtherExecute,

            /// <summary>
            /// Group has read, write, and execute permission.
            /// </summary>
            GroupAll = GroupRead | GroupWrite | GroupExecute,

            /// <summary>
            /// Owner has read, write, and execute permission.
            /// </summary>
            OwnerAll = OwnerRead | OwnerWrite | OwnerExecute,

            /// <summary>
            /// Read, write, and execute permission for all
            /// </summary>
            AllPermissions = OwnerAll | GroupAll | OtherAll,

            /// <summary>
            /// Read, and write permission for all
            /// </summary>
            ReadWriteAll = OwnerRead | OwnerWrite | GroupRead | GroupWrite | OtherRead | OtherWrite,
        }
        #endregion

    }
    #endregion
}
