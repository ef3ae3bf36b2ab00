/*
 * Carries only the frame identifier returned by a frame-related protocol reply.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class BasicFrameResponse
  {
    public string FrameId { get; set; }
  }
}
