/*
 * Chooses the media type the page is rendered under.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EmulationSetEmulatedMediaTypeRequest
  {
    public MediaType Media { get; set; }
  }
}
