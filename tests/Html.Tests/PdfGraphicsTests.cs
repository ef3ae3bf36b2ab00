using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Pdf;
using Xunit;

#pragma warning disable CS0618 // the obsolete DrawHtml and MeasureHtml overloads are tried too

namespace Html.Tests
{
    // DrawHtml and MeasureHtml on PDF graphics: four PDF conversions in all, in the test process itself
    // (the other tests convert PDF in child processes, see Program.cs).
    public class PdfGraphicsTests
    {
        // a 204 x 54 px box (153 x 40.5 pt) on a page background that the bounds leave out
        private const string Html = "<html><body style='margin:0;background:#eef'>" +
            "<div style='margin:30px;width:200px;height:50px;border:2px solid red;font:20px sans-serif'>Drawn</div></body></html>";

        private static string HtmlFile()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            File.WriteAllText(path, Html);
            return path;
        }

        // with a browser from a string, and with its own browser (obsolete) from a URI: the form is drawn at
        // (x, y) in the graphics' units, `size` is its size, and the saved document has the text as text
        [Fact]
        public void DrawHtml_DrawsTheHtmlAsAFormAtThePlace()
        {
            var doc = new GcPdfDocument();
            var g = doc.Pages.Add().Graphics;
            g.Resolution = 96;
            SizeF size1, size2;
            using (var browser = Chromium.Launch())
                Assert.True(g.DrawHtml(browser, Html, 100, 200, new HtmlToPdfFormat(false), out size1));
            GcHtmlRenderer.PathToGcHtmlToPdf = Chromium.Path;
            var file = HtmlFile();
            try
            {
                Assert.True(g.DrawHtml(new Uri(file), 100, 500, null, out size2));
            }
            finally
            {
                File.Delete(file);
            }
            foreach (var size in new[] { size1, size2 })
            {
                Assert.Equal(204, size.Width, 1.5);
                Assert.Equal(54, size.Height, 1.5);
            }

            var ms = new MemoryStream();
            doc.Save(ms);
            using var pdf = UglyToad.PdfPig.PdfDocument.Open(ms.ToArray());
            var page = pdf.GetPage(1);
            var words = page.GetWords().Where(w => w.Text == "Drawn").OrderBy(w => w.BoundingBox.Top).ToList();
            Assert.Equal(2, words.Count);
            // in points from the top left: the box starts at (75, 375) and (75, 150); the text a few points inside it
            foreach (var (word, y) in words.Zip(new[] { 375.0, 150.0 }))
            {
                Assert.InRange(word.BoundingBox.Left - 75, 1, 5);
                Assert.InRange(page.Height - word.BoundingBox.Top - y, 2, 10);
            }
        }

        // with a browser from a URI, and with its own browser (obsolete) from a string: the content's size
        // in the graphics' units, as DrawHtml gives it, without the page background
        [Fact]
        public void MeasureHtml_GivesTheContentSize()
        {
            var g = new GcPdfDocument().Pages.Add().Graphics;
            g.Resolution = 96;
            var file = HtmlFile();
            SizeF size1;
            try
            {
                using (var browser = Chromium.Launch())
                    size1 = g.MeasureHtml(browser, new Uri(file), null);
            }
            finally
            {
                File.Delete(file);
            }
            GcHtmlRenderer.PathToGcHtmlToPdf = Chromium.Path;
            g.Resolution = 72;
            var size2 = g.MeasureHtml(Html, new HtmlToPdfFormat(false));
            Assert.Equal(204, size1.Width, 1.5);
            Assert.Equal(54, size1.Height, 1.5);
            Assert.Equal(153, size2.Width, 1.5);
            Assert.Equal(40.5, size2.Height, 1.5);
        }
    }
}
