using System.Drawing;

namespace GrapeCity.Documents.Html
{
  /// <summary>
  /// The base class for all image output formats.
  /// </summary>
  public abstract class ImageOptions
  {
    /// <summary>
    /// Specifies if the screenshot should reflect the full scrollable size of the web page (true) 
    /// or the visible area of the browser (false).
    /// </summary>
    public bool FullPage { get; set; }
    /// <summary>
    /// The area of the web page to capture. 
    /// <para>Set this property only to capture a portion of the web page.
    /// The x and y values specified are relative to the top left corner of the page.</para>
    /// </summary>
    public RectangleF? Clip { get; set; }
    /// <summary>
    /// The scale factor to apply to the output. Must be a positive value.
    /// <para>Unlike the device scale factor, the <see cref="Scale"/> parameter will scale the whole
    /// output, including the visible browser area where page content is rendered. If set to 1.0, 
    /// there will be no visual differences on the final image. A scale value of 2.0 will double the
    /// size of the final image. A scale value of 0.5 will halve the size of the final image.</para>
    /// </summary>
    public float Scale { get; set; } = 1f;
  }

  /// <summary>
  /// Represents settings of html to png conversion.
  /// </summary>
  public class PngOptions : ImageOptions
  {
    internal static PngOptions Default = new PngOptions();
  }

  /// <summary>
  /// Represents settings of html to webp conversion.
  /// </summary>
  public class WebpOptions : ImageOptions
  {
    internal static WebpOptions Default = new WebpOptions();
  }

  /// <summary>
  /// Represents settings of html to jpeg conversion.
  /// </summary>
  public class JpegOptions : ImageOptions
  {
    /// <summary>
    /// Provides a hint for <see cref="HtmlPage.SaveAsJpeg(string, JpegOptions)"/> as to how much
    /// effort should be put into the compression. Valid values lie between 1 and 100. Higher values mean better
    /// but slower compression.
    /// </summary>
    public int CompressionQuality { get; set; } = 80;
    internal static JpegOptions Default = new JpegOptions();
  }
}
