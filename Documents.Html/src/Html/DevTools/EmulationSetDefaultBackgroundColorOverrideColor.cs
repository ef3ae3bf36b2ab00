/*
 * Color with integer red, green and blue channels and a decimal alpha.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EmulationSetDefaultBackgroundColorOverrideColor
  {
    public int R { get; set; }
    public int G { get; set; }
    public int B { get; set; }
    public decimal A { get; set; }
  }
}
