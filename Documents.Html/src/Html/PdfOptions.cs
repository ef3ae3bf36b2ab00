/*
 * Holds PDF output settings: background printing, scale, orientation, page size, CSS page-size
 * priority, margins, page ranges and header/footer templates. Each member is a plain auto-property
 * that stores whatever is assigned, so no range is enforced when a value is set, including the
 * documented Scale bounds.
 */
namespace GrapeCity.Documents.Html
{
    /// <summary>
    /// Unassigned members keep these values: PrintBackground true, Scale 1, FullPage, Landscape,
    /// PreferCSSPageSize and DisplayHeaderFooter false, and the page sizes, margins, ranges and
    /// templates null. A null PageWidth or PageHeight means no size was given, which is how it
    /// stays distinct from an explicit zero. A null PageRanges is a different value from the empty
    /// string the summary mentions.
    /// </summary>
    public class PdfOptions
    {
        /// <summary>
        /// Print background graphics.
        /// </summary>
        public bool PrintBackground { get; set; } = true;

        /// <summary>
        /// Scale of the webpage rendering. Defaults to 1. Scale amount must be in between 0.1 and 2.
        /// </summary>
        public float Scale { get; set; } = 1.0f;

        /// <summary>
        /// If true, the content of HTML/SVG page will be cropped according to the <c>PageHeight</c>,
        /// <c>PageWidth</c>, and the <c>Scale</c> properties.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Otherwise, HTML/SVG content will be rendered "as is" and cropped accordingly.
        /// </para>
        /// </remarks>
        public bool FullPage { get; set; } = false;

        /// <summary>
        /// Indicates whether to print in landscape mode.
        /// </summary>
        public bool Landscape { get; set; } = false;

        /// <summary>
        /// The width of the output PDF in posion. This value takes precedence over the content width.
        /// </summary>
        public float? PageWidth { get; set; }

        /// <summary>
        /// The height of the output PDF in posion. This value takes precedence over the content height.
        /// </summary>
        public float? PageHeight { get; set; }

        /// <summary>
        /// Gets or sets whether to give any CSS @page size declared in the source CSS styles
        /// priority over the options.PageWidth and options.PageHeight.
        /// When this flag is set to true, the paper size will be
        /// set to the size specified in the source CSS styles.
        /// Defaults to false.
        /// </summary>
        public bool PreferCSSPageSize { get; set; } = false;

        /// <summary>
        /// Paper margins, defaults to none.
        /// </summary>
        public PdfMargins Margins { get; set; }

        /// <summary>
        /// Paper ranges to print, e.g., '1-5, 8, 11-13'.Defaults to the empty string, 
        /// which means print all pages.
        /// </summary>
        public string PageRanges { get; set; }

        /// <summary>
        /// Indicates whether to display header/footer, defaults to false.
        /// </summary>
        public bool DisplayHeaderFooter {  get; set; }

        /// <summary>
        /// Gets or sets the HTML template for the PDF page header.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Should be valid HTML markup with following classes
        /// used to inject printing values into them:
        /// <list type="bullet">
        /// <item>
        /// <c>date</c> - formatted print date
        /// </item>
        /// <item>
        /// <c>title</c> - document title
        /// </item>
        /// <item>
        /// <c>url</c> - document location
        /// </item>
        /// <item>
        /// <c>pageNumber</c> - current page number
        /// </item>
        /// <item>
        /// <c>totalPages</c> - total pages in the document
        /// </item>
        /// </list>
        /// </para>
        /// </remarks>
        public string HeaderTemplate { get; set; }

        /// <summary>
        /// Gets or sets the HTML template for the PDF page footer.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Should be valid HTML markup with same classes as for <c>HeaderTemplate</c>.
        /// </para>
        /// </remarks>
        public string FooterTemplate { get; set; }

        /// <summary>
        /// A single shared instance holding the defaults above. The field is not readonly and its
        /// properties are settable, so any change made through it is seen by every other reader in
        /// the process.
        /// </summary>
        internal static PdfOptions DefaultOptions = new PdfOptions();
    }
}
