// Stand-in for outside code: the vendor's PDF document. It hands on to PDFsharp 6.2.4 (MIT) to hold,
// draw on and save the document, and to PdfPig 0.1.16 (Apache-2.0) to read what a loaded page draws.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf.IO;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>A PDF document: a new one, or one loaded from a stream.</summary>
    public class GcPdfDocument
    {
        internal PdfSharp.Pdf.PdfDocument Pdf;
        // the bytes of the loaded document, that PdfPig reads and a form imports from
        internal byte[] Loaded;
        private UglyToad.PdfPig.PdfDocument reader;

        /// <summary>A new document without pages.</summary>
        public GcPdfDocument()
        {
            Pdf = new PdfSharp.Pdf.PdfDocument();
            Pages = new PageCollection(this);
        }

        /// <summary>The pages of the document.</summary>
        public PageCollection Pages { get; }

        /// <summary>Replaces the document's content by the PDF read from the stream.</summary>
        public void Load(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Loaded = ms.ToArray();
            Pdf = PdfReader.Open(new MemoryStream(Loaded), PdfDocumentOpenMode.Modify);
            reader = UglyToad.PdfPig.PdfDocument.Open(Loaded);
            Pages.Reset(Pdf.PageCount);
        }

        /// <summary>Saves the document to a stream.</summary>
        public void Save(Stream stream)
        {
            Pdf.Save(stream, false);
        }

        internal UglyToad.PdfPig.Content.Page Read(int index)
        {
            return reader.GetPage(index + 1);
        }
    }

    /// <summary>The pages of a <see cref="GcPdfDocument"/>.</summary>
    public class PageCollection
    {
        private readonly GcPdfDocument doc;
        private readonly List<Page> pages = new List<Page>();

        internal PageCollection(GcPdfDocument doc)
        {
            this.doc = doc;
        }

        public Page this[int index] => pages[index];

        /// <summary>Adds a new page (PDFsharp's default size) at the end of the document.</summary>
        public Page Add()
        {
            doc.Pdf.AddPage();
            var page = new Page(doc, pages.Count);
            pages.Add(page);
            return page;
        }

        internal void Reset(int count)
        {
            pages.Clear();
            for (int i = 0; i < count; i++)
                pages.Add(new Page(doc, i));
        }
    }
}
