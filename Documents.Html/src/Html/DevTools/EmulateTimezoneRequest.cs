/*
 * Names the time zone the page should emulate, as an identifier string.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EmulateTimezoneRequest
  {
    public string TimezoneId { get; set; }
  }
}
