/*
 * Holds the user-agent string and product name that the browser reports about itself.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class BrowserGetVersionResponse
  {
    public string UserAgent { get; set; }
    public string Product { get; set; }
  }
}
