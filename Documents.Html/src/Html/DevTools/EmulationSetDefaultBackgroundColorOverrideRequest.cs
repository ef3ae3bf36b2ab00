/*
 * Wraps the color used to override the page's default background.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EmulationSetDefaultBackgroundColorOverrideRequest
  {
    public EmulationSetDefaultBackgroundColorOverrideColor Color { get; set; }
  }
}
