/*
 * Lists the media feature values the page should emulate.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  using System.Collections.Generic;

  internal class EmulationSetEmulatedMediaFeatureRequest
  {
    public IEnumerable<MediaFeatureValue> Features { get; set; }
  }
}
