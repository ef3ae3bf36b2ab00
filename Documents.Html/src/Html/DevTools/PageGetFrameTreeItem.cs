/*
 * One frame of the frame tree the browser reports, with its child frames.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class PageGetFrameTreeItem
  {
    public FramePayload Frame { get; set; }
    public PageGetFrameTreeItem[] ChildFrames { get; set; }
  }
}
