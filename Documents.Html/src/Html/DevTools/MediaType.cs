/*
 * The media types a page can be rendered under.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal enum MediaType
  {
    Screen,
    Print
  }
}
