using System;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Imaging;
using Xunit;

#pragma warning disable CS0618 // the obsolete DrawHtml overloads are tried too

namespace Html.Tests
{
    // HtmlPage.Render and RenderAndCrop into a GcBitmap, and DrawHtml on bitmap graphics: four image
    // conversions in each scenario, run in a child process (Program.cs).
    public class BitmapRenderTests
    {
        [Fact]
        public void RenderIntoBitmap() => Chromium.RunChild(nameof(RenderScenario));

        [Fact]
        public void DrawHtmlOnBitmap() => Chromium.RunChild(nameof(DrawHtmlScenario));

        private const uint Red = 0xFFFF0000, White = 0xFFFFFFFF;

        // a red 100 x 50 box at (40, 30) on a white page
        internal const string Box = "<body style='margin:0'><div style='position:absolute;left:40px;top:30px;width:100px;height:50px;background:red'></div></body>";

        internal static void AssertPixel(uint expected, GcBitmap bitmap, int x, int y) =>
            Assert.True(expected == bitmap[x, y], $"({x}, {y}): expected {expected:X8}, got {bitmap[x, y]:X8}");

        public static void RenderScenario()
        {
            using var browser = Chromium.Launch();
            using var page = browser.NewPage(Box, new PageOptions { WindowSize = new Size(400, 300) });
            using var bitmap = new GcBitmap();
            page.Render(bitmap, new PngOptions());
            Assert.Equal((400, 300, 96f), (bitmap.PixelWidth, bitmap.PixelHeight, bitmap.DpiX));
            AssertPixel(Red, bitmap, 40, 30);
            AssertPixel(White, bitmap, 39, 30);

            // margins are added around the box, in the background colour
            page.RenderAndCrop(bitmap, null, null, 10, 20, 5, 0);
            Assert.Equal((115, 70), (bitmap.PixelWidth, bitmap.PixelHeight));
            AssertPixel(White, bitmap, 9, 20);
            AssertPixel(Red, bitmap, 10, 20);
            AssertPixel(Red, bitmap, 109, 69);
            AssertPixel(White, bitmap, 110, 69);

            // negative margins crop the box
            page.RenderAndCrop(bitmap, null, Color.White, -10, 0, -20, -5);
            Assert.Equal((70, 45), (bitmap.PixelWidth, bitmap.PixelHeight));
            Assert.Equal(Rectangle.Empty, bitmap.GetContentRect(Red));

            page.SetContent("<body style='background:#00f'></body>");
            page.RenderAndCrop(bitmap);
            Assert.False(bitmap.HasImage);
        }

        public static void DrawHtmlScenario()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            File.WriteAllText(file, Box);
            GcHtmlRenderer.PathToGcHtmlToPdf = Chromium.Path;
            using var bitmap = new GcBitmap(800, 600, true, 96, 96, false);
            bitmap.Clear(Color.Black);
            var g = bitmap.CreateGraphics();
            SizeF size;
            using (var browser = Chromium.Launch())
            {
                Assert.False(g.DrawHtml(browser, " ", 0, 0, null, out size));
                // margins trimmed: the box alone
                Assert.True(g.DrawHtml(browser, Box, 10, 20, new HtmlToImageFormat(false), out size));
                Assert.Equal(new SizeF(100, 50), size);
                // margins kept: the whole 200 x 100 window
                var format = new HtmlToImageFormat(false, false) { MaxWindowWidth = 200, MaxWindowHeight = 100 };
                Assert.True(g.DrawHtml(browser, new Uri(file), 200, 20, format, out size));
                Assert.Equal(new SizeF(200, 100), size);
            }
            Assert.False(g.DrawHtml(" ", 0, 0, null, out size));
            // obsolete, own browser: the full page of a 300 x 200 window (the box at y = 900), with set margins
            var tall = Box.Replace("top:30px", "top:900px");
            var full = new HtmlToImageFormat(true) { WindowSize = new Size(300, 200), MaxLeftMargin = 20, MaxTopMargin = 10 };
            Assert.True(g.DrawHtml(tall, 10, 200, full, out size));
            Assert.Equal(new SizeF(120, 60), size);
            // obsolete, own browser: a clip of the box, scaled twice
            var clip = new HtmlToImageFormat(false, false) { Clip = new RectangleF(20, 20, 50, 25), Scale = 2 };
            Assert.True(g.DrawHtml(new Uri(file), 200, 200, clip, out size));
            Assert.Equal(new SizeF(100, 50), size);
            File.Delete(file);

            AssertPixel(0xFF000000, bitmap, 9, 20);
            AssertPixel(Red, bitmap, 10, 20);
            AssertPixel(Red, bitmap, 109, 69);
            AssertPixel(0xFF000000, bitmap, 110, 69);
            AssertPixel(White, bitmap, 200, 20);
            AssertPixel(Red, bitmap, 240, 50);
            AssertPixel(White, bitmap, 399, 119);
            AssertPixel(0xFF000000, bitmap, 400, 119);
            AssertPixel(White, bitmap, 29, 219);
            AssertPixel(Red, bitmap, 30, 210);
            AssertPixel(Red, bitmap, 129, 259);
            // the clip's left 20 and top 10 pixels are white, twice as large
            AssertPixel(White, bitmap, 239, 219);
            AssertPixel(Red, bitmap, 240, 220);
            AssertPixel(Red, bitmap, 299, 249);
        }
    }
}
