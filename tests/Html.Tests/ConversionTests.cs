/*
 * Converts pages to PNG, JPEG, WebP and PDF through HtmlPage and checks the unlicensed limits on
 * those conversions. Each scenario launches its own browser and opens either the two-box page or a
 * small multi-page document. It converts with different options, then decodes the output, using
 * SkiaSharp for images and PdfPig for PDFs, and checks sizes, colours, text and filled paths.
 * PngScenario makes exactly five image conversions and PdfScenario exactly five PDF conversions.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Html;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;

namespace Html.Tests
{
    // Each test runs its scenario in a child process (Program.cs), because a process may convert
    // only five images and five PDFs while unlicensed.
    public class ConversionTests
    {
        /// <summary>
        /// The image tests use two child processes because the two scenarios together make nine
        /// image conversions.
        /// </summary>
        [Fact]
        public void Images() { Chromium.RunChild(nameof(PngScenario)); Chromium.RunChild(nameof(JpegWebpScenario)); }

        [Fact]
        public void Pdf() => Chromium.RunChild(nameof(PdfScenario));

        [Fact]
        public void Licensing() => Chromium.RunChild(nameof(LicensingScenario));

        // A 1000x1500 page: red 100x100 at the top left, blue 50x50 at (200, 200), no background.
        private const string Boxes = "<body style='margin:0'><div style='width:1000px;height:1500px;position:relative'>"
            + "<div style='position:absolute;left:0;top:0;width:100px;height:100px;background:red'></div>"
            + "<div style='position:absolute;left:200px;top:200px;width:50px;height:50px;background:blue'></div></div></body>";

        /// <summary>
        /// The 400 x 300 window is smaller than the 1000 x 1500 content, so a plain capture shows
        /// only part of the page, while FullPage shows all of it.
        /// </summary>
        private static HtmlPage BoxesPage(GcHtmlBrowser browser) => browser.NewPage(Boxes, new PageOptions { WindowSize = new Size(400, 300) });

        public static void PngScenario()
        {
            using var browser = Chromium.Launch();
            using var page = BoxesPage(browser);
            var file = Path.GetTempFileName();
            // FullPage captures the whole content size instead of the window.
            page.SaveAsPng(file, new PngOptions { FullPage = true });
            using (var full = Chromium.Decode(File.ReadAllBytes(file), SKEncodedImageFormat.Png))
                Assert.Equal((1000, 1500), (full.Width, full.Height));
            File.Delete(file);

            var stream = new MemoryStream();
            // Clip is given in page pixels: this 50 x 50 rectangle at (200, 200) is exactly the
            // blue box, so both corner pixels are blue.
            page.SaveAsPng(stream, new PngOptions { Clip = new RectangleF(200, 200, 50, 50) });
            using (var clip = Chromium.Decode(stream.ToArray(), SKEncodedImageFormat.Png))
            {
                Assert.Equal((50, 50), (clip.Width, clip.Height));
                Chromium.AssertColor(SKColors.Blue, clip.GetPixel(0, 0));
                Chromium.AssertColor(SKColors.Blue, clip.GetPixel(49, 49));
            }

            // Scale 0.5 halves the 400 x 300 window to 200 x 150. Red then covers 0 to 49 and blue
            // covers 100 to 124 on each axis, so (45, 45) falls in red and (110, 110) falls in
            // blue.
            using (var half = Chromium.Decode(page.ToPngBytes(new PngOptions { Scale = 0.5f }), SKEncodedImageFormat.Png))
            {
                Assert.Equal((200, 150), (half.Width, half.Height));
                Chromium.AssertColor(SKColors.Red, half.GetPixel(45, 45));
                Chromium.AssertColor(SKColors.Blue, half.GetPixel(110, 110));
            }

            // The point (350, 250) lies outside both boxes, so it shows the default background,
            // which is lime until it is reset.
            page.SetDefaultBackgroundColor(Color.Lime);
            using (var lime = Chromium.Decode(page.ToWebpBytes(), SKEncodedImageFormat.Webp))
                Chromium.AssertColor(SKColors.Lime, lime.GetPixel(350, 250), 8);
            // After the reset the background is white again, as the next capture checks.
            page.ResetDefaultBackgroundColor();
            stream = new MemoryStream();
            page.SaveAsWebp(stream);
            using (var white = Chromium.Decode(stream.ToArray(), SKEncodedImageFormat.Webp))
                Chromium.AssertColor(SKColors.White, white.GetPixel(350, 250), 8);
        }

        public static void JpegWebpScenario()
        {
            using var browser = Chromium.Launch();
            using var page = BoxesPage(browser);
            var file = Path.GetTempFileName();
            page.SaveAsJpeg(file, new JpegOptions { CompressionQuality = 95 });
            var fine = File.ReadAllBytes(file);
            using (var image = Chromium.Decode(fine, SKEncodedImageFormat.Jpeg))
            {
                // Without FullPage or Clip, the image is the 400 x 300 window.
                Assert.Equal((400, 300), (image.Width, image.Height));
                Chromium.AssertColor(SKColors.Red, image.GetPixel(50, 50), 8);
            }
            // The quality 95 file is the baseline: quality 5 must give fewer bytes.
            Assert.True(page.ToJpegBytes(new JpegOptions { CompressionQuality = 5 }).Length < fine.Length);

            var stream = new MemoryStream();
            // FullPage also gives the full 1000 x 1500 content for JPEG.
            page.SaveAsJpeg(stream, new JpegOptions { FullPage = true });
            using (var image = Chromium.Decode(stream.ToArray(), SKEncodedImageFormat.Jpeg))
                Assert.Equal((1000, 1500), (image.Width, image.Height));

            // The 100 x 100 red box is doubled by Scale to 200 x 200, so its centre pixel is red.
            // The temp file is overwritten with WebP data.
            page.SaveAsWebp(file, new WebpOptions { Clip = new RectangleF(0, 0, 100, 100), Scale = 2 });
            using (var image = Chromium.Decode(File.ReadAllBytes(file), SKEncodedImageFormat.Webp))
            {
                Assert.Equal((200, 200), (image.Width, image.Height));
                Chromium.AssertColor(SKColors.Red, image.GetPixel(100, 100), 8);
            }
            File.Delete(file);
        }

        /// <summary>
        /// Opening from bytes lets the scenario delete the temp file before reading the PDF.
        /// </summary>
        private static PdfDocument OpenPdf(byte[] bytes) => PdfDocument.Open(bytes);

        /// <summary>
        /// A path counts as red only if it is filled with pure RGB (1, 0, 0); a missing fill colour
        /// makes the comparison false.
        /// </summary>
        private static bool IsRed(UglyToad.PdfPig.Graphics.PdfPath path) => path.IsFilled && path.FillColor?.ToRGBValues() == (1, 0, 0);

        /// <summary>
        /// Checks the page count and the first page's size in points, within half a point; only
        /// page 1 is measured.
        /// </summary>
        private static void AssertPages(PdfDocument pdf, int count, double width, double height)
        {
            Assert.Equal(count, pdf.NumberOfPages);
            var page = pdf.GetPage(1);
            Assert.Equal(width, page.Width, 0.5);
            Assert.Equal(height, page.Height, 0.5);
        }

        public static void PdfScenario()
        {
            // Each 100-pixel div forces a break after itself, giving one page per div and three
            // pages in all.
            const string threePages = "<style>body{margin:0} div{height:100px;background:red;break-after:page}</style><div>P1</div><div>P2</div><div>P3</div>";
            using (var browser = Chromium.Launch())
            using (var page = browser.NewPage(threePages, new PageOptions { WindowSize = new Size(600, 400) }))
            {
                // Sizes and margins are in inches: 4 x 3 inches is 288 x 216 points.
                var file = Path.GetTempFileName();
                page.SaveAsPdf(file, new PdfOptions { PageWidth = 4, PageHeight = 3 });
                var bytes = File.ReadAllBytes(file);
                File.Delete(file);
                using (var pdf = OpenPdf(bytes))
                {
                    AssertPages(pdf, 3, 288, 216);
                    // Page 1 holds the first div's text.
                    Assert.Contains("P1", pdf.GetPage(1).Text);
                }
                // Chromium tags its PDF unless the browser was launched with DisablePdfTagging.
                Assert.Contains("/StructTreeRoot", System.Text.Encoding.ASCII.GetString(bytes));

                var stream = new MemoryStream();
                // Landscape swaps width and height, and PageRanges 2-3 keeps the last two pages,
                // so page 1 now shows P2.
                page.SaveAsPdf(stream, new PdfOptions { PageWidth = 4, PageHeight = 3, Landscape = true, PageRanges = "2-3" });
                using (var pdf = OpenPdf(stream.ToArray()))
                {
                    AssertPages(pdf, 2, 216, 288);
                    Assert.Contains("P2", pdf.GetPage(1).Text);
                }

                // Header, scale and no background; the page is the 600 x 400 window, scaled by one half.
                var options = new PdfOptions { Scale = 0.5f, PrintBackground = false, DisplayHeaderFooter = true, Margins = new PdfMargins(0, 0.5f),
                    HeaderTemplate = "<span style='font-size:8px'>HDR</span>", FooterTemplate = "<span style='font-size:8px' class='pageNumber'></span>" };
                // At 72 points per 96 pixels, 600 pixels are 450 points and 400 pixels are 300,
                // halved by Scale to 225 x 150. The extra 72 in height is two half-inch margins of
                // 36 points each.
                using (var pdf = OpenPdf(page.ToPdfBytes(options)))
                {
                    AssertPages(pdf, 3, 225, 150 + 72);
                    Assert.Contains("HDR", pdf.GetPage(1).Text);
                    // With PrintBackground off, the red div backgrounds are not drawn, so no red
                    // filled path remains.
                    Assert.DoesNotContain(pdf.GetPage(1).ExperimentalAccess.Paths, IsRed);
                }

                // FullPage: one page of the content's size (600 x 900 pixels) plus half-inch margins.
                page.SetContent("<body style='margin:0'><div style='width:600px;height:900px;background:red'></div></body>");
                using (var pdf = OpenPdf(page.ToPdfBytes(new PdfOptions { FullPage = true, Margins = new PdfMargins(0.5f) })))
                {
                    // 600 x 900 pixels are 450 x 675 points, and the half-inch margin on every
                    // side adds 72 to each dimension. Backgrounds print here, so the red path
                    // appears.
                    AssertPages(pdf, 1, 450 + 72, 675 + 72);
                    Assert.Contains(pdf.GetPage(1).ExperimentalAccess.Paths, IsRed);
                }
            }

            // A second browser, with tagging off, makes the fifth PDF conversion.
            using (var browser = Chromium.Launch(new LaunchOptions { DisablePdfTagging = true }))
            using (var page = browser.NewPage("<style>@page { size: 2in 2in }</style><p>css</p>"))
            {
                // PreferCSSPageSize lets the @page size of 2 x 2 inches (144 points) win over the
                // 4 x 3 options.
                var bytes = page.ToPdfBytes(new PdfOptions { PreferCSSPageSize = true, PageWidth = 4, PageHeight = 3 });
                using (var pdf = OpenPdf(bytes))
                    AssertPages(pdf, 1, 144, 144);
                // With tagging disabled at launch, the output has no structure tree.
                Assert.DoesNotContain("/StructTreeRoot", System.Text.Encoding.ASCII.GetString(bytes));
            }
        }

        /// <summary>
        /// Every way of applying this key, per instance and static, throws LicenseException, so the
        /// process stays unlicensed for the counts below.
        /// </summary>
        public static void LicensingScenario()
        {
            using var browser = Chromium.Launch();
            Assert.Throws<LicenseException>(() => browser.ApplyGcImagingLicenseKey("some-key"));
            Assert.Throws<LicenseException>(() => browser.ApplyGcPdfLicenseKey("some-key"));
            Assert.Throws<LicenseException>(() => GcHtmlBrowser.SetGcImagingLicenseKey("some-key"));
            Assert.Throws<LicenseException>(() => GcHtmlBrowser.SetGcPdfLicenseKey("some-key"));

            using var page = browser.NewPage("<p>free</p>");
            // Five PNGs succeed and then a JPEG throws, so image formats share one count.
            for (int i = 0; i < 5; i++)
                Assert.NotEmpty(page.ToPngBytes());
            Assert.Throws<LicenseException>(() => page.ToJpegBytes());
            // PDFs keep their own count: five succeed after the image limit is reached, and the
            // sixth fails with a message naming the limit.
            for (int i = 0; i < 5; i++)
                Assert.NotEmpty(page.ToPdfBytes());
            var pdfError = Assert.ThrowsAny<Exception>(() => page.ToPdfBytes());
            Assert.Contains("limited to 5", pdfError.Message);
        }
    }
}
