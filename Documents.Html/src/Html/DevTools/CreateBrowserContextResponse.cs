/*
 * Holds the identifier of a newly created, separate browser context.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class CreateBrowserContextResponse
  {
    public string BrowserContextId { get; set; }
  }
}
