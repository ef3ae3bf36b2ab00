/*
 * A frame's id, its parent's id, its name and its URL.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class FramePayload
  {
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
  }
}
