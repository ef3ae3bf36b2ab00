/*
 * Drives the obsolete GcHtmlRenderer through bitmap, PNG, JPEG and PDF output in one scenario that
 * runs as a child process. PathToGcHtmlToPdf is a static setting made first so that every call
 * finds the browser. WaitDuration, also static, is changed only at the end, where it cannot affect
 * earlier conversions. One renderer over the red-box page is reused for several formats. Separate
 * renderers cover a local-server page with a lazy image, the browser's version page, and a target
 * the server delays by five seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Imaging;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;

#pragma warning disable CS0618 // GcHtmlRenderer is obsolete

namespace Html.Tests
{
    // The obsolete GcHtmlRenderer launches a browser for each call: five image and two PDF
    // conversions, run in a child process (Program.cs).
    public class GcHtmlRendererTests
    {
        [Fact]
        public void Renders() => Chromium.RunChild(nameof(RendererScenario));

        public static void RendererScenario()
        {
            // This is set before any renderer call because each call launches a browser from this
            // path.
            GcHtmlRenderer.PathToGcHtmlToPdf = Chromium.Path;
            Assert.Equal(RuntimeInformation.OSArchitecture == Architecture.X64, GcHtmlRenderer.IsSupported);
            var red = SKColors.Red;
            // The script's console output is what LastLogMessage is checked for later.
            using var renderer = new GcHtmlRenderer(BitmapRenderTests.Box + "<script>console.log('box drawn')</script>");

            // the box and the margins asked for; the bottom and right margins keep the page to its edges
            using (var bitmap = new GcBitmap())
            {
                // The box spans x 40 to 140, and the left margin of 10 starts the image at x 30,
                // giving a width of 110. It spans from y 30, and the top margin of 5 starts at y
                // 25. MaxBottomMargin -1 keeps everything down to the 200-pixel window bottom,
                // giving a height of 175. The box therefore begins at (10, 5).
                Assert.True(renderer.RenderToGcBitmap(bitmap, new HtmlToImageFormat(false) { MaxLeftMargin = 10, MaxTopMargin = 5, MaxBottomMargin = -1,
                    MaxWindowWidth = 300, MaxWindowHeight = 200 }));
                Assert.Equal((110, 175), (bitmap.PixelWidth, bitmap.PixelHeight));
                BitmapRenderTests.AssertPixel(0xFFFFFFFF, bitmap, 9, 5);
                BitmapRenderTests.AssertPixel(0xFFFF0000, bitmap, 10, 5);
            }

            // a page with an image that loads lazily, 3000 pixels down: the virtual time budget has it loaded
            var requests = new ConcurrentQueue<string>();
            // /slow sleeps five seconds before answering. /lazy.svg gets an 8 x 8 SVG, and every
            // other target gets the box page with a lazy image 3000 pixels down.
            using var server = new LocalServer((target, _) =>
            {
                requests.Enqueue(target);
                if (target == "/slow")
                    Thread.Sleep(5000);
                return (200, target == "/lazy.svg" ? "<svg xmlns='http://www.w3.org/2000/svg' width='8' height='8'/>"
                    : BitmapRenderTests.Box + "<div style='height:3000px'></div><img loading='lazy' src='lazy.svg'>");
            });
            using var lazy = new GcHtmlRenderer(new Uri(server.Url)) { VirtualTimeBudget = 1 };
            var file = Path.GetTempFileName();
            // WindowSize fixes the PNG at 300 x 200, with the box at its usual place.
            Assert.True(lazy.RenderToPng(file, new PngSettings { WindowSize = new Size(300, 200) }));
            using (var png = Chromium.Decode(File.ReadAllBytes(file), SKEncodedImageFormat.Png))
            {
                Assert.Equal((300, 200), (png.Width, png.Height));
                Chromium.AssertColor(red, png.GetPixel(40, 30));
            }
            // The image lies far below the 200-pixel window, so the recorded request, not the
            // picture, shows it was fetched.
            Assert.Contains("/lazy.svg", requests);
            var stream = new MemoryStream();
            // The 20 x 10 clip at the box's corner is doubled by Scale to 40 x 20, and it is all
            // red.
            Assert.True(renderer.RenderToPng(stream, new PngSettings { Clip = new RectangleF(40, 30, 20, 10), Scale = 2 }));
            using (var png = Chromium.Decode(stream.ToArray(), SKEncodedImageFormat.Png))
            {
                Assert.Equal((40, 20), (png.Width, png.Height));
                Chromium.AssertColor(red, png.GetPixel(0, 0));
            }

            // FullPage grows the 100 x 50 window to the content: the box ends at 140 x 80.
            Assert.True(renderer.RenderToJpeg(file, new JpegSettings { FullPage = true, WindowSize = new Size(100, 50) }));
            using (var jpeg = Chromium.Decode(File.ReadAllBytes(file), SKEncodedImageFormat.Jpeg))
                Assert.Equal((140, 80), (jpeg.Width, jpeg.Height));
            stream = new MemoryStream();
            // Without WindowSize the output is 800 x 600. The box page sets no background of its
            // own, so lime shows outside the box, while (90, 55) is inside it.
            Assert.True(renderer.RenderToJpeg(stream, new JpegSettings { DefaultBackgroundColor = Color.Lime, CompressionQuality = 90 }));
            using (var jpeg = Chromium.Decode(stream.ToArray(), SKEncodedImageFormat.Jpeg))
            {
                Assert.Equal((800, 600), (jpeg.Width, jpeg.Height));
                Chromium.AssertColor(SKColors.Lime, jpeg.GetPixel(5, 5), 8);
                Chromium.AssertColor(red, jpeg.GetPixel(90, 55), 8);
            }
            // the browser's log of the last run
            Assert.Contains("\"box drawn\"", GcHtmlRenderer.LastLogMessage);

            // sizes and margins in inches: 4 x 3 inches is 288 x 216 points
            stream = new MemoryStream();
            // Landscape gives 216 x 288 points, and the half-inch margins are 36 points. The box's
            // 40-pixel left offset becomes 30 points and its 30-pixel top offset becomes 22.5
            // points. PdfPig measures y from the bottom, hence 288 - 36 - 22.5.
            Assert.True(renderer.RenderToPdf(stream, new PdfSettings { PageWidth = 4, PageHeight = 3, Landscape = true, Margins = new Margins(0.5f) }));
            using (var pdf = PdfDocument.Open(stream.ToArray()))
            {
                var page = pdf.GetPage(1);
                Assert.Equal((216, 288), (page.Width, page.Height));
                // Assert.Single also requires the box to be the only pure red filled path.
                var box = Assert.Single(page.ExperimentalAccess.Paths, p => p.IsFilled && p.FillColor.ToRGBValues() == (1, 0, 0)).GetBoundingRectangle().Value;
                Assert.Equal(36 + 30, box.Left, 0.5);
                Assert.Equal(288 - 36 - 22.5, box.Top, 0.5);
            }

            // the proxy, the allowlist and the tagging reach the browser's command line, which chrome://version shows
            using var version = new GcHtmlRenderer(new Uri("chrome://version")) { ProxyServer = "127.0.0.1:9", AuthServerWhitelist = "*.example.test" };
            // Text from all pages is joined so the switches are found whichever page holds them;
            // TaggedPdf false is expected to add the tagging switch.
            Assert.True(version.RenderToPdf(file, new PdfSettings { TaggedPdf = false }));
            using (var pdf = PdfDocument.Open(file))
            {
                var text = string.Concat(pdf.GetPages().Select(p => p.Text));
                Assert.Contains("--proxy-server=127.0.0.1:9", text);
                Assert.Contains("--auth-server-allowlist=*.example.test", text);
                Assert.Contains("--disable-pdf-tagging", text);
            }
            File.Delete(file);

            // WaitDuration bounds the navigation
            GcHtmlRenderer.WaitDuration = 1000;
            // With WaitDuration at 1000 ms, the five-second /slow answer cannot arrive in time, so
            // the call throws with the limit in its message.
            using var slow = new GcHtmlRenderer(new Uri(server.Url + "slow"));
            var error = Assert.ThrowsAny<Exception>(() => slow.RenderToPng(new MemoryStream()));
            Assert.Contains("1000 ms", error.Message);
        }
    }
}
