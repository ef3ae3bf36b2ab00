using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig.Core;

namespace GrapeCity.Documents.Pdf
{
    /// What a PDF page (printed by Chromium) draws: its bounds, and its content stream for a FormXObject.
    internal static class PdfPageHelper
    {
        // operators that paint
        private static readonly HashSet<string> paintOps = new HashSet<string>
            { "f", "F", "f*", "B", "B*", "b", "b*", "S", "s", "Tj", "TJ", "'", "\"", "Do", "sh", "EI" };
        private static readonly HashSet<string> fillOps = new HashSet<string> { "f", "F", "f*" };
        private static readonly HashSet<string> clipOps = new HashSet<string> { "W", "W*" };
        private static readonly HashSet<string> pathOps = new HashSet<string> { "m", "l", "c", "v", "y", "h", "re" };

        /// The bounds of what the page draws, in points from the page's top left, without the page's
        /// background fill when hasBackground is true; empty when the page draws nothing else.
        internal static RectangleF GetContentBounds(Page page, bool hasBackground)
        {
            return measure(page.Content, hasBackground, out _, out _);
        }

        /// The bounds as GetContentBounds gives them, and the page's content stream without its background fill, moved
        /// so that the bounds' lower left corner is at (0, 0) of the form; null when the page draws nothing.
        internal static void GetContentStream(Page page, bool hasBackground, out RectangleF bounds, out Stream stream)
        {
            var content = page.Content;
            bounds = measure(content, hasBackground, out int skipFrom, out int skipTo);
            stream = null;
            if (bounds.IsEmpty)
                return;

            var box = content.MediaBox.Bounds;
            var ms = new MemoryStream();
            var head = string.Format(CultureInfo.InvariantCulture, "q 1 0 0 1 {0} {1} cm\n",
                -(box.Left + bounds.X), -(box.Top - bounds.Bottom));
            ms.Write(Encoding.ASCII.GetBytes(head));
            var ops = content.Operations;
            for (int i = 0; i < ops.Count; i++)
            {
                if (i >= skipFrom && i <= skipTo)
                    continue;
                ops[i].Write(ms);
            }
            ms.Write(Encoding.ASCII.GetBytes("Q\n"));
            ms.Position = 0;
            stream = ms;
        }

        /// Bounds of letters, paths and images; skipFrom..skipTo are the operations of the background fill
        /// (its path and the fill), skipFrom > skipTo when there is none. Chromium paints the page's
        /// background first, as a plain fill, before it clips to the page's content.
        private static RectangleF measure(UglyToad.PdfPig.Content.Page content, bool hasBackground, out int skipFrom, out int skipTo)
        {
            skipFrom = 0;
            skipTo = -1;
            var ops = content.Operations;
            int first = 0;
            while (first < ops.Count && !paintOps.Contains(ops[first].Operator) && !clipOps.Contains(ops[first].Operator))
                first++;
            bool background = hasBackground && first < ops.Count && fillOps.Contains(ops[first].Operator);
            if (background)
            {
                skipTo = skipFrom = first;
                while (skipFrom > 0 && pathOps.Contains(ops[skipFrom - 1].Operator))
                    skipFrom--;
            }

            var boxes = new List<PdfRectangle>();
            foreach (var path in content.Paths.Where(p => !p.IsClipping && (p.IsFilled || p.IsStroked)))
            {
                if (background)
                {
                    background = false;
                    continue;
                }
                var r = path.GetBoundingRectangle();
                if (r == null)
                    continue;
                // half the line width (as PdfPig gives it) on each side of a stroke
                double halfLineWidth = path.IsStroked ? path.LineWidth / 2 : 0;
                boxes.Add(new PdfRectangle(r.Value.Left - halfLineWidth, r.Value.Bottom - halfLineWidth, r.Value.Right + halfLineWidth, r.Value.Top + halfLineWidth));
            }
            boxes.AddRange(content.Letters.Where(l => !string.IsNullOrWhiteSpace(l.Value)).Select(l => l.BoundingBox));
            boxes.AddRange(content.GetImages().Select(i => i.Bounds));

            if (boxes.Count == 0)
                return RectangleF.Empty;
            double left = boxes.Min(r => r.Left), right = boxes.Max(r => r.Right);
            double bottom = boxes.Min(r => r.Bottom), top = boxes.Max(r => r.Top);
            var box = content.MediaBox.Bounds;
            return new RectangleF((float)(left - box.Left), (float)(box.Top - top), (float)(right - left), (float)(top - bottom));
        }
    }
}
