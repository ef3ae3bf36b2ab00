// Stand-in for outside code: the vendor's PDF graphics of a page. It hands on to PDFsharp 6.2.4 (MIT)
// to draw a form on the page.
using System.Drawing;
using GrapeCity.Documents.Pdf.Graphics;
using PdfSharp.Drawing;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>Draws on a page; coordinates are in units of <see cref="Resolution"/> dots per inch from the page's top left.</summary>
    public class GcPdfGraphics
    {
        private readonly Page page;

        internal GcPdfGraphics(Page page)
        {
            this.page = page;
        }

        /// <summary>The document the graphics draws in.</summary>
        public GcPdfDocument Doc => page.Doc;

        /// <summary>Units per inch of the coordinates (72: points).</summary>
        public float Resolution { get; set; } = 72;

        /// <summary>Draws the form scaled into the bounds.</summary>
        public void DrawForm(FormXObject form, RectangleF bounds)
        {
            double toPoints = 72.0 / Resolution;
            using (var gfx = XGraphics.FromPdfPage(page.PdfPage, XGraphicsPdfPageOptions.Append))
                gfx.DrawImage(form.Form, bounds.X * toPoints, bounds.Y * toPoints, bounds.Width * toPoints, bounds.Height * toPoints);
        }
    }
}
