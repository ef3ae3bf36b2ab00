/*
 * Identifies a browser target such as a page.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class TargetInfo
  {
    public string TargetId { get; set; }
  }
}
