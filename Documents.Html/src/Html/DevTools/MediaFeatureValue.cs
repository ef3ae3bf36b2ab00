/*
 * One CSS media feature and the value to emulate for it.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class MediaFeatureValue
  {
    public string Name { get; set; }
    public string Value { get; set; }
  }
}
