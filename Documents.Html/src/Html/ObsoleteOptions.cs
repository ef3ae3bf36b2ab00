using System;
using System.Drawing;
using System.Linq;

namespace GrapeCity.Documents.Html
{
  #region Obsolete

  /// <summary>
  /// The base class for the obsolete image conversion settings.
  /// </summary>
  public abstract class ImageSettings
  {
    /// <summary>
    /// Gets|Sets the background color of the image.
    /// </summary>
    public Color DefaultBackgroundColor { get; set; } = Color.White;

    /// <summary>
    /// Specifies if the image should reflect the full scrollable size of the web page (true) 
    /// or the visible area of the browser (false).
    /// </summary>
    public bool FullPage { get; set; }

    /// <summary>
    /// Gets|Sets Window size used when programmatically rendering page content.
    /// </summary>
    public Size WindowSize { get; set; } = new Size(800, 600);

    /// <summary>
    /// The area of the web page to capture.
    /// </summary>
    public RectangleF? Clip { get; set; }

    /// <summary>
    /// The scale factor to apply to the output. Must be a positive value.
    /// </summary>
    public float Scale { get; set; } = 1f;
  }

  /// <summary>
  /// Settings of html to png conversion.
  /// </summary>
  [Obsolete("Use GcHtmlBrowser with HtmlPage and PngOptions instead.")]
  public class PngSettings : ImageSettings
  {
    internal static PngSettings Default = new PngSettings();
  }

  /// <summary>
  /// Settings of html to jpeg conversion.
  /// </summary>
  [Obsolete("Use GcHtmlBrowser with HtmlPage and JpegOptions instead.")]
  public class JpegSettings : ImageSettings
  {
    /// <summary>
    /// Provides a hint for <see cref="HtmlPage.SaveAsJpeg(string, JpegOptions)"/> as to how much
    /// effort should be put into the compression. Valid values lie between 1 and 100. Higher values mean better
    /// but slower compression.
    /// </summary>
    public int CompressionQuality { get; set; } = 80;
    internal static JpegSettings Default = new JpegSettings();
  }

  /// <summary>
  /// Settings of Html to Pdf Conversion.
  /// </summary>
  [Obsolete("Use GcHtmlBrowser with HtmlPage and PdfOptions instead.")]
  public class PdfSettings
  {
    internal static PdfSettings Default = new PdfSettings();

    /// <summary>
    /// By default, DsHtmlTohHhtml.HtmlToPdf enables PdfTagging, which creates a tree-structured PDF document 
    /// that reflects the semantic structure of the content.
    /// <para> Enables documents.Html generation of tagged Pdf when set to true.</para>
    /// See also <see href="https://www.adobe.com/accessibility/pdf/pdf-accessibility-overview.html#PDFA"/>
    /// </summary>
    public bool TaggedPdf { get; set; } = true;

    /// <summary>
    /// Gets|Sets the background color of pdf.
    /// </summary>
    public Color DefaultBackgroundColor { get; set; } = Color.White;

    /// <summary>
    /// Gets|Sets whether draw default background and make it visible or not.
    /// Cause of lacking support from PdfJS, default background is overlapped by <see cref="PdfSettings.DefaultBackgroundColor"/>, which isn't default.
    /// <para> Set False to remove default background if the value of DefaultBackgroundColor is not default.</para>
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public bool DisplayBackgroundGraphics { get; set; } = true;

    /// <summary>
    /// Gets|Sets Window size used when programmatically rendering page content using its default WebKit browser capabilities.
    /// </summary>
    public Size WindowSize { get; set; } = new Size(800, 600);

    /// <summary>
    /// Gets|Sets the scale factor. Must be a positive value.
    /// <para> This value scales a whole pdf file, other than <see cref="PdfSettings.WindowSize">window size</see>.</para>
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public float Scale { get; set; } = 1f;

    /// <summary>
    /// Specifies if the page should include the full scrollable size of the web page (true) or the visible area of the browser (false). The default is false.
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public bool FullPage { get; set; } = false;

    /// <summary>
    /// Gets|Sets paper orientation. Defaults to false.
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public bool Landscape { get; set; } 

    /// <summary>
    /// Paper width.
    /// If set, overrides width value in Paper format.
    /// </summary>
    public float? PageWidth { get; set; }

    /// <summary>
    /// Paper height.
    /// If set, overrides height value in Paper format.
    /// </summary>
    public float? PageHeight { get; set; }

    /// <summary>
    /// Gets|Sets whether to prefer page size as defined by css. Paper format will be chosen in product if absent.
    /// Defaults to false.
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public bool IgnoreCSSPageSize { get; set; } = false;

    /// <summary>
    /// Gets|Sets the <see cref="Margins"/> at each edge of page. 
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public Margins Margins { get; set; }

    /// <summary>
    /// Paper ranges to print, e.g., '1-5, 8, 10-14'(default-all pages) 
    /// </summary>
    public string PageRanges { get; set; } = null;

    /// <summary>
    /// Gets|Sets whether to display header and footer. Defaults to false.
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public bool DisplayHeaderFooter { get; set; } = false;

    /// <summary>
    /// HTML template for the print header. Should be valid HTML markup with following
    /// classes used to inject printing values into them:
    /// - `date` formatted print date
    /// - `title` document title
    /// - `url` document location
    /// - `pageNumber` current page number
    /// - `totalPages` total pages in the document
    /// <para> The default header is shown with no parameter applied.
    /// If you are using your own template, you should consider the drawing position and text style including size and font-family, font-size, color, styles like bold, italic, underline or strikethrough.</para>
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public string HeaderTemplate { get; set; } = null;

    /// <summary>
    /// HTML template for the print footer. Should use the same format as the `headerTemplate`.
    /// <para> The default footer is shown with no parameter applied.
    /// If you are using your own template, you should consider the drawing position and text style including size and font-family, font-size, color, styles like bold, italic, underline or strikethrough.</para>
    /// <para> &lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
    /// </summary>
    public string FooterTemplate { get; set; } = null;
  }

  /// <summary>
  /// Margins of PDF page 
  /// <para>&lt;UseDIP&gt;This setting should be accessed before render or is applied once</para>
  /// </summary>
  [Obsolete("Use GcHtmlBrowser with PdfOptions and PdfMargins instead.")]
  public class Margins
  {
    /// <summary>
    /// Paper left margin, 
    /// <para> Defaults to 0 all margins.</para>
    /// </summary>
    public float Left { get; set; }

    /// <summary>
    /// Paper top margin.
    /// <para> Defaults to 0 all margins.</para>
    /// </summary>
    public float Top { get; set; }

    /// <summary>
    /// Paper right margin.
    /// <para> Defaults to 0 all margins.</para>
    /// </summary>
    public float Right { get; set; }

    /// <summary>
    /// Paper bottom margin.
    /// <para> Defaults to 0 all margins.</para>
    /// </summary>
    public float Bottom { get; set; }

    public Margins() { }

    public Margins(float uniformMargin)
    {
      Left = uniformMargin;
      Top = uniformMargin;
      Right = uniformMargin;
      Bottom = uniformMargin;
    }

    public Margins(float leftRight, float topBottom)
    {
      Left = leftRight;
      Top = topBottom;
      Right = leftRight;
      Bottom = topBottom;
    }

    public Margins(float left, float top, float right, float bottom)
    {
      Left = left;
      Top = top;
      Right = right;
      Bottom = bottom;
    }
  }

  #endregion
}
