// Stand-in for outside code: the vendor's PDF page. It hands on to PDFsharp 6.2.4 (MIT) for drawing
// and to PdfPig 0.1.16 (Apache-2.0) for reading what the page draws.
namespace GrapeCity.Documents.Pdf
{
    /// <summary>A page of a <see cref="GcPdfDocument"/>.</summary>
    public class Page
    {
        private GcPdfGraphics graphics;

        internal Page(GcPdfDocument doc, int index)
        {
            Doc = doc;
            Index = index;
        }

        /// <summary>The document that owns the page.</summary>
        public GcPdfDocument Doc { get; }

        /// <summary>The page's index in its document.</summary>
        public int Index { get; }

        /// <summary>The graphics that draw on the page.</summary>
        public GcPdfGraphics Graphics => graphics ??= new GcPdfGraphics(this);

        /// <summary>What the page draws, read by PdfPig from the document as it was loaded.</summary>
        public UglyToad.PdfPig.Content.Page Content => Doc.Read(Index);

        internal PdfSharp.Pdf.PdfPage PdfPage => Doc.Pdf.Pages[Index];
    }
}
