/*
 * Builds an in-memory tree of frames from the frame tree the browser reports, copying each frame's
 * id, parent id, name and URL into a FramePayload node. The public constructor copies the root and
 * then walks the nested child lists recursively, so the node hierarchy matches the reported one at
 * every depth.
 */
namespace GrapeCity.Documents.Browsing
{
  using System.Collections.Generic;
  using Html.DevTools;

  internal class FrameTreeNode
  {
    private FramePayload framePayload;
    private List<FrameTreeNode> children;

    /// <summary>
    /// Children must start as an empty list, because AddChildFrames adds to it on nodes built with
    /// this constructor.
    /// </summary>
    internal FrameTreeNode()
    {
      Children = new List<FrameTreeNode>();
    }

    internal FrameTreeNode(PageGetFrameTreeItem frameTree)
    {
      var frame = frameTree.Frame;
      Frame = new FramePayload
      {
        Id = frame.Id,
        ParentId = frame.ParentId,
        Name = frame.Name,
        Url = frame.Url
      };
      Children = new List<FrameTreeNode>();
      AddChildFrames(this, frameTree);
    }

    internal FramePayload Frame
    {
      get => framePayload;
      set => framePayload = value;
    }

    internal List<FrameTreeNode> Children
    {
      get => children;
      set => children = value;
    }

    /// <summary>
    /// Works depth-first: each child's subtree is filled before the child is appended, so siblings
    /// keep their reported order. A null child list ends that branch.
    /// </summary>
    private void AddChildFrames(FrameTreeNode parent, PageGetFrameTreeItem frameTree)
    {
      var childFrames = frameTree.ChildFrames;
      if (childFrames == null)
        return;

      foreach (var child in childFrames)
      {
        var item = child.Frame;
        var newFrame = new FrameTreeNode
        {
          Frame = new FramePayload
          {
            Id = item.Id,
            Name = item.Name,
            ParentId = item.ParentId,
            Url = item.Url
          }
        };
        AddChildFrames(newFrame, child);
        parent.Children.Add(newFrame);
      }
    }
  }
}
