/*
 * Renders HTML, given as a string or a Uri, in a browser page and saves it to a temporary PDF
 * file. It then loads that file, takes the content of its first page and either draws it onto a
 * GcPdfGraphics as a form XObject or only returns its size. The obsolete overloads start a browser
 * of their own from GcHtmlRenderer settings and copy its error log to
 * GcHtmlRenderer.LastLogMessage. The other overloads use the caller's browser and do not dispose
 * it. Every overload passes a page-creating lambda to drawHtml or measureHtml, which convert sizes
 * from PDF points (72 per inch) into units of graphics.Resolution.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Browsing;

namespace GrapeCity.Documents.Pdf
{
    /// GcPdfGraphicsの拡張メソッド
    public static class GcPdfGraphicsExt
    {
		/// <summary>
		/// Page width and height used by createPdfOptions when FullPage is false and MaxPageWidth
		/// or MaxPageHeight is null.
		/// </summary>
		private const float DefaultPageWidth = 200;
        private const float DefaultPageHeight = 200;

        /// <summary>
        /// Exceptions are swallowed so that cleanup inside a finally block can never replace the
        /// caller's result or the exception already in flight.
        /// </summary>
        static void deletePdf(string pdfPath)
        {
            try
            {
                if (File.Exists(pdfPath))
                    File.Delete(pdfPath);
            }
            catch
            {
            }
        }
        
		/// GcPdfGraphics.DrawHtml内で生成されるPageOptionsを作ります。
		private static PageOptions createPageOptions(HtmlToPdfFormat format, bool loadLazyImages)
        {
	        // Only the window size, the background color and the lazy-image flag come from format;
	        // the obsolete overloads pass virtualTimeBudget > 0 as that flag.
	        return new PageOptions()
	        {
		        WindowSize = format.WindowSize,
				DefaultBackgroundColor = format.DefaultBackgroundColor,
				LoadLazyImages = loadLazyImages
	        };
        }

		/// GcPdfGraphics.DrawHtml内で生成されるPdfOptionsを作ります。
		private static PdfOptions createPdfOptions(HtmlToPdfFormat format)
		{
			var pdfOptions = new PdfOptions()
			{
				FullPage = format.FullPage,
				PrintBackground = format.DisplayBackgroundGraphics,
				Scale = format.Scale
			};

			// With FullPage true no page size is set here; with FullPage false each missing
			// maximum falls back to 200, so MaxPageWidth 500 with no MaxPageHeight gives a 500×200
			// page.
			if (!format.FullPage)
			{
				pdfOptions.PageWidth = format.MaxPageWidth ?? DefaultPageWidth;
				pdfOptions.PageHeight = format.MaxPageHeight ?? DefaultPageHeight;
			}

			return pdfOptions;
		}

		/// GcPdfGraphics.DrawHtmlの主実装部分です。
		[MethodImpl(MethodImplOptions.NoInlining)]
		static bool drawHtml(this GcPdfGraphics graphics, Func<HtmlPage> htmlPageCreator, 
	        float x, float y, HtmlToPdfFormat format, out SizeF size)
        {
	        // Set first so that every early false return leaves size empty.
	        size = SizeF.Empty;
	        // Path.GetTempFileName creates an empty file on disk; the finally block deletes it
	        // whether the method returns, fails or throws.
	        string tempPdfPath = Path.GetTempFileName();

			try
			{
				// The factory is called inside the try so the temp file is removed even if page
				// creation throws; the page is disposed before that deletion.
				using (var htmlPage = htmlPageCreator())
				{
					if (htmlPage == null)
						return false;

					htmlPage.VerifyCallingAssembly();

					// The whole page is rendered into the temp file, but only Pages[0] is used
					// below.
					htmlPage.SaveAsPdf(tempPdfPath, createPdfOptions(format));

					// The stream is closed before the finally block runs, so the file is no longer
					// open when it is deleted.
					using (var pdfStream = new FileStream(tempPdfPath, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						GcPdfDocument pdfDoc = new GcPdfDocument();
						pdfDoc.Load(pdfStream);

						Page page = pdfDoc.Pages[0];

						// A fully transparent background (alpha 0) tells the helper that the page
						// has no background of its own.
						bool hasPageBackground = format.DefaultBackgroundColor.A != 0;

						// A null content stream means there is nothing to draw, so the method
						// returns false and size stays empty.
						PdfPageHelper.GetContentStream(page, hasPageBackground, out var contentBounds, out var contentStream);
						if (contentStream == null)
							return false;
						
						// The form's bounding box starts at the origin and has the width and
						// height of the content bounds.
						var form = new FormXObject(graphics.Doc, page, contentStream,
							new RectangleF(0, 0, contentBounds.Width, contentBounds.Height));

						// Points become graphics units: content 144 pt wide at Resolution 96 gives
						// 144 * 96 / 72 = 192.
						size = new SizeF(
							contentBounds.Size.Width * graphics.Resolution / 72,
							contentBounds.Size.Height * graphics.Resolution / 72
						);

						// The form is drawn into a rectangle at (x, y) with the converted size.
						graphics.DrawForm(form, new RectangleF(x, y, size.Width, size.Height));
						
						return true;
					}
				}
			}
			finally
			{
				deletePdf(tempPdfPath);
			}
		}

		/// GcPdfGraphics.MeasureHtmlの主実装部分です。
		[MethodImpl(MethodImplOptions.NoInlining)]
		static SizeF measureHtml(this GcPdfGraphics graphics, Func<HtmlPage> htmlPageCreator, 
			HtmlToPdfFormat format)
		{
			// Runs the same pipeline as drawHtml but only reads the content bounds; nothing is
			// drawn onto graphics.
			string tempPdfPath = Path.GetTempFileName();

			try
			{
				using (var htmlPage = htmlPageCreator())
				{
					// A null page yields an empty size rather than false.
					if (htmlPage == null)
						return SizeF.Empty;

					htmlPage.VerifyCallingAssembly();

					htmlPage.SaveAsPdf(tempPdfPath, createPdfOptions(format));

					using (var pdfStream = new FileStream(tempPdfPath, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						GcPdfDocument pdfDoc = new GcPdfDocument();
						pdfDoc.Load(pdfStream);

						Page page = pdfDoc.Pages[0];

						bool hasPageBackground = format.DefaultBackgroundColor.A != 0;

						RectangleF contentBounds = PdfPageHelper.GetContentBounds(page, hasPageBackground);

						// Uses the same points-to-resolution conversion as drawHtml, so a measured
						// size matches what DrawHtml would report.
						return new SizeF(
							contentBounds.Size.Width * graphics.Resolution / 72,
							contentBounds.Size.Height * graphics.Resolution / 72
						);
					}
				}
			}
			finally
			{
				deletePdf(tempPdfPath);
			}
		}
		
        /// GcHtmlRendererで指定したHTMLをGcPdfGraphicsに描画する(旧仕様)
	    [Obsolete("Use the DrawHtml method override accepting GcHtmlBrowser as a parameter instead.")]
	    public static bool DrawHtml(
		    this GcPdfGraphics graphics,
		    string html, float x, float y, HtmlToPdfFormat format, out SizeF size,
		    int virtualTimeBudget = 0,
		    string authServerWhitelist = null,
		    string proxyServer = null
	    ) {

			// A null format falls back to the shared DefaultFormat, which has FullPage true.
			if (format == null)
				format = HtmlToPdfFormat.DefaultFormat;

			// The executable path, navigation timeout and WebSocket factory all come from
			// GcHtmlRenderer's static settings.
			var executablePath = GcHtmlRenderer.ResolveExecutablePath();

			var launchOptions = new LaunchOptions
			{
				TimeoutOptions = new TimeoutOptions()
				{
					MaxNavigationTime = GcHtmlRenderer.WaitDuration
				},
				AuthServerAllowlist = authServerWhitelist,
				ProxyServer = proxyServer,
				WebSocketFactory = GcHtmlRenderer.WebSocketFactory
			};

			// On Linux the browser is launched with no sandbox.
			if (GcHtmlBrowser.CurrentPlatform == Platform.Linux)
				launchOptions.RunWithNoSandbox = true;

			var pageOptions = createPageOptions(format, virtualTimeBudget > 0);

			// A new browser is started for each call and disposed when the call ends.
			using (var browser = new GcHtmlBrowser(executablePath, launchOptions))
			{
				// The log is cleared first so that LastLogMessage shows only what this call
				// logged.
				browser.ClearErrorLog();

				var drawResult = graphics.drawHtml(() => browser.NewPage(html, pageOptions),
					x, y, format, out size);

				// This line runs only when drawHtml returns normally; if drawHtml throws,
				// LastLogMessage keeps its previous value.
				GcHtmlRenderer.LastLogMessage = browser.ErrorLog;

				return drawResult;
			}
        }

	    /// GcHtmlRendererで指定したHTMLをGcPdfGraphicsに描画する
	    public static bool DrawHtml(
			this GcPdfGraphics graphics,
			GcHtmlBrowser browser,
			string html, float x, float y, HtmlToPdfFormat format, out SizeF size,
		    bool loadLazyImages = false
		) {
			// The caller owns this browser: it is neither disposed nor asked for its error log
			// here.
			if (browser == null)
				throw new ArgumentNullException(nameof(browser));

			if (format == null)
				format = HtmlToPdfFormat.DefaultFormat;

			var pageOptions = createPageOptions(format, loadLazyImages);

            return graphics.drawHtml(() => browser.NewPage(html, pageOptions), x, y, format, out size);
        }

        /// GcHtmlRendererで指定したHTMLをGcPdfGraphicsに描画する(旧仕様)
		[Obsolete("Use the DrawHtml method override accepting GcHtmlBrowser as a parameter instead.")]
        public static bool DrawHtml(
			this GcPdfGraphics graphics, 
			Uri htmlUri, float x, float y, HtmlToPdfFormat format, out SizeF size,
			int virtualTimeBudget = 0,
			string authServerWhitelist = null,
			string proxyServer = null
		) {
			if (format == null)
				format = HtmlToPdfFormat.DefaultFormat;

			var executablePath = GcHtmlRenderer.ResolveExecutablePath();

			var launchOptions = new LaunchOptions
			{
				TimeoutOptions = new TimeoutOptions()
				{
					MaxNavigationTime = GcHtmlRenderer.WaitDuration
				},
				AuthServerAllowlist = authServerWhitelist,
				ProxyServer = proxyServer,
				WebSocketFactory = GcHtmlRenderer.WebSocketFactory
			};

			if (GcHtmlBrowser.CurrentPlatform == Platform.Linux)
				launchOptions.RunWithNoSandbox = true;

			var pageOptions = createPageOptions(format, virtualTimeBudget > 0);

			// Same flow as the string overload, except that the page is created by navigating to
			// htmlUri.
			using (var browser = new GcHtmlBrowser(executablePath, launchOptions))
			{
				browser.ClearErrorLog();

				var drawResult = graphics.drawHtml(() => browser.NewPage(htmlUri, pageOptions),
						x, y, format, out size);

				GcHtmlRenderer.LastLogMessage = browser.ErrorLog;

				return drawResult;
			}
		}

		/// GcHtmlRendererで指定したHTMLをGcPdfGraphicsに描画する
	    public static bool DrawHtml(
		    this GcPdfGraphics graphics,
		    GcHtmlBrowser browser,
		    Uri htmlUri, float x, float y, HtmlToPdfFormat format, out SizeF size,
		    bool loadLazyImages = false
	    ) {
			if (browser == null)
				throw new ArgumentNullException(nameof(browser));

			if (format == null)
				format = HtmlToPdfFormat.DefaultFormat;

			var pageOptions = createPageOptions(format, loadLazyImages);

            return graphics.drawHtml(() => browser.NewPage(htmlUri, pageOptions), x, y, format, out size);
        }
        
		/// GcHtmlRenderer#loadTo指定の処理でGcPdfに描画した際のHTMLの位置・サイズを取得する(旧仕様)
		[Obsolete("Use the MeasureHtml method override accepting GcHtmlBrowser as a parameter instead.")]
		public static SizeF MeasureHtml(
			this GcPdfGraphics graphics,
			string html, HtmlToPdfFormat format,
			int virtualTimeBudget = 0,
			string authServerWhitelist = null,
			string proxyServer = null
		) {
			if (format == null)
				format = HtmlToPdfFormat.DefaultFormat;

			var executablePath = GcHtmlRenderer.ResolveExecutablePath();

			var launchOptions = new LaunchOptions
			{
				TimeoutOptions = new TimeoutOptions()
				{
					MaxNavigationTime = GcHtmlRenderer.WaitDuration
				},
				AuthServerAllowlist = authServerWhitelist,
				ProxyServer = proxyServer,
				WebSocketFactory = GcHtmlRenderer.WebSocketFactory
			};

			if (GcHtmlBrowser.CurrentPlatform == Platform.Linux)
				launchOptions.RunWithNoSandbox = true;

			var pageOptions = createPageOptions(format, virtualTimeBudget > 0);

			using (var browser = new GcHtmlBrowser(executablePath, launchOptions))
			{
				browser.ClearErrorLog();

				// The page is created inside measureHtml's try block, so the temp file is removed
				// even when navigation fails.
				var size = graphics.measureHtml(() => browser.NewPage(html, pageOptions), format);

				GcHtmlRenderer.LastLogMessage = browser.ErrorLog;

				return size;
			}
		}

		/// GcHtmlRenderer#loadTo指定の処理でGcPdfに描画した際のHTMLの位置・サイズを取得する
		public static SizeF MeasureHtml(
			this GcPdfGraphics graphics,
			GcHtmlBrowser browser,
			string html,
			HtmlToPdfFormat format,
			bool loadLazyImages = false
		) {
			// A null browser throws at once, before any temp file is created.
			if (browser == null)
				throw new ArgumentNullException(nameof(browser));

			if (format == null)
				format = HtmlToPdfFormat.DefaultFormat;

			var pageOptions = createPageOptions(format, loadLazyImages);

			return graphics.measureHtml(() => browser.NewPage(html, pageOptions), format);
		}

		/// GcHtmlRenderer#loadTo指定の処理でGcPdfに描画した際のHTMLの位置・サイズを取得する(旧仕様)
		[Obsolete("Use the MeasureHtml method override accepting GcHtmlBrowser as a parameter instead.")]
		public static SizeF MeasureHtml(
			this GcPdfGraphics graphics, 
			Uri htmlUri, HtmlToPdfFormat format,
			int virtualTimeBudget = 0,
			string authServerWhitelist = null,
			string proxyServer = null
		) {
			if (format == null)
				format = HtmlToPdfFormat.DefaultFormat;

			var executablePath = GcHtmlRenderer.ResolveExecutablePath();

			var launchOptions = new LaunchOptions
			{
				TimeoutOptions = new TimeoutOptions()
				{
					MaxNavigationTime = GcHtmlRenderer.WaitDuration
				},
				AuthServerAllowlist = authServerWhitelist,
				ProxyServer = proxyServer,
				WebSocketFactory = GcHtmlRenderer.WebSocketFactory
			};

			if (GcHtmlBrowser.CurrentPlatform == Platform.Linux)
				launchOptions.RunWithNoSandbox = true;

			var pageOptions = createPageOptions(format, virtualTimeBudget > 0);

			using (var browser = new GcHtmlBrowser(executablePath, launchOptions))
			{
				browser.ClearErrorLog();

				// LastLogMessage is updated only after measureHtml returns normally.
				var size = graphics.measureHtml(() => browser.NewPage(htmlUri, pageOptions), format);
				
				GcHtmlRenderer.LastLogMessage = browser.ErrorLog;

				return size;
			}
		}

		/// GcHtmlRenderer#loadTo指定の処理でGcPdfに描画した際のHTMLの位置・サイズを取得する
		public static SizeF MeasureHtml(
			this GcPdfGraphics graphics,
			GcHtmlBrowser browser, 
			Uri htmlUri, HtmlToPdfFormat format,
			bool loadLazyImages = false
		) {
			if (browser == null)
				throw new ArgumentNullException(nameof(browser));

			if (format == null)
				format = HtmlToPdfFormat.DefaultFormat;

			var pageOptions = createPageOptions(format, loadLazyImages);

			// Returns SizeF.Empty if the browser returns no page.
			return graphics.measureHtml(() => browser.NewPage(htmlUri, pageOptions), format);
		}
    }
}
