/*
 * One frame of a page: its id, the load states it has reached, its child frames and the
 * PageSession that evaluates scripts in it. IsAttached turns false when the frame leaves the page's
 * process (a cross-site frame moved to its own target): such a child is then skipped when the
 * page's load states are checked, because its events no longer reach this page. Children is
 * replaced, never changed in place, so a list being walked by another thread stays whole.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Html;

namespace GrapeCity.Documents.Browsing
{
  internal class FrameNode
  {
    internal FrameNode(BrowserPage page, string id, FrameNode parent)
    {
      Id = id;
      Parent = parent;
      IsAttached = true;
      Children = new List<FrameNode>();
      Session = new PageSession(page, this);
      if (parent != null)
        parent.Children = new List<FrameNode>(parent.Children) { this };
    }

    internal string Id { get; }
    internal FrameNode Parent { get; }
    internal bool IsAttached { get; set; }
    internal PageLoadStates LifecycleState { get; set; }
    internal List<FrameNode> Children { get; private set; }
    internal PageSession Session { get; }
    internal int ContextId { get; set; }

    internal void Remove()
    {
      if (Parent != null)
      {
        var siblings = new List<FrameNode>(Parent.Children);
        siblings.Remove(this);
        Parent.Children = siblings;
      }
    }
  }
}
