// Stand-in for outside code: the vendor's form XObject. It hands on to PDFsharp 6.2.4 (MIT), which
// imports a page as a form (XPdfForm).
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace GrapeCity.Documents.Pdf.Graphics
{
    /// <summary>A form for <c>doc</c>: the content stream drawn with the resources of a loaded page, clipped to the bounds (points, PDF space).</summary>
    public class FormXObject
    {
        internal readonly XPdfForm Form;

        public FormXObject(GcPdfDocument doc, Page page, Stream stream, RectangleF bounds)
        {
            var pdf = PdfReader.Open(new MemoryStream(page.Doc.Loaded), PdfDocumentOpenMode.Modify);
            for (int i = pdf.PageCount - 1; i >= 0; i--)
                if (i != page.Index)
                    pdf.Pages.RemoveAt(i);
            var content = new MemoryStream();
            stream.CopyTo(content);
            var source = pdf.Pages[0];
            var contents = new PdfDictionary(pdf);
            contents.CreateStream(content.ToArray());
            pdf.Internals.AddObject(contents);
            source.Elements.SetReference("/Contents", contents);
            source.Elements.Remove("/Annots");
            source.MediaBox = source.CropBox = new PdfRectangle(new XRect(bounds.X, bounds.Y, bounds.Width, bounds.Height));
            var ms = new MemoryStream();
            pdf.Save(ms, false);
            ms.Position = 0;
            Form = XPdfForm.FromStream(ms);
        }
    }
}
