using System;
using System.Drawing;
using System.Linq;

namespace GrapeCity.Documents.Html
{
  /// <summary>
  /// The Option values used to launch <see cref="GcHtmlBrowser"/>.
  /// </summary>
  public class LaunchOptions
  {
    internal static readonly LaunchOptions Default = new LaunchOptions();

    /// <summary>
    /// Gets|Sets the default window size used when programmatically rendering page content using 
    /// its default WebKit browser capabilities.
    /// </summary>
    public Size? DefaultWindowSize { get; set; }

    /// <summary>
    /// By default, DsHtmlTohHhtml.HtmlToPdf enables PdfTagging, which creates a tree-structured PDF document 
    /// that reflects the semantic structure of the content.
    /// <para> Disables documents.Html generation of tagged Pdf when set to true.</para>
    /// See also <see href="https://www.adobe.com/accessibility/pdf/pdf-accessibility-overview.html#PDFA"/>
    /// </summary>
    public bool DisablePdfTagging { get; set; }

    /// <summary>
    /// Gets|Sets the <see cref="TimeoutOptions"/> for this <see cref="GcHtmlBrowser"/> and all
    /// pages created from it.
    /// </summary>
    public TimeoutOptions TimeoutOptions { get; set; }

    /// <summary>
    /// Gets|Sets if GPU acceleration is enabled.
    /// </summary>
    public bool EnableGpuAcceleration { get; set; }

    /// <summary>
    /// Gets|Sets if the browser is run with --no-sandbox
    /// </summary>
    public bool RunWithNoSandbox { get; set; }

    /// <summary>
    /// Gets|Sets if browser diagnostic messages are dumped to Console.Error
    /// </summary>
    public bool DumpToErrorStream { get; set; }

    /// <summary>
    /// Gets|Sets the value for the --auth-server-whitelist option.
    /// </summary>
    public string AuthServerAllowlist { get; set; }

    /// <summary>
    /// Gets|Sets the value for the --proxy-server option.
    /// </summary>
    public string ProxyServer { get; set; }

    /// <summary>
    /// Gets|Sets the value for the --user-data-dir option.
    /// </summary>
    public string UserDataDir { get; set; }

    /// <summary>
    /// Gets|Sets the value for the <see cref="GrapeCity.Documents.Html.WebSocketFactory"/>.
    /// </summary>
    public WebSocketFactory WebSocketFactory { get; set; }
  }
}
