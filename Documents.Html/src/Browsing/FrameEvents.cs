/*
 * Event data of a page's frames: the frame an event is about, and a navigation that committed in
 * a frame with its result.
 */
using System;

namespace GrapeCity.Documents.Browsing
{
  internal class FrameEventArgs : EventArgs
  {
    internal FrameEventArgs(FrameNode frame)
    {
      Frame = frame;
    }

    internal FrameNode Frame { get; }
  }

  internal class FrameChangedEventArgs : EventArgs
  {
    internal FrameChangedEventArgs(FrameNavigation navigation)
    {
      Navigation = navigation;
    }

    internal FrameNavigation Navigation { get; }
  }

  /// <summary>
  /// A navigation that committed in a frame. It is active unless the document was restored from
  /// the back-forward cache instead of being loaded.
  /// </summary>
  internal class FrameNavigation
  {
    internal FrameNode Frame { get; set; }
    internal bool IsActive { get; set; }
    internal NavigationResult Result { get; set; }
  }

  /// <summary>
  /// The outcome of a navigation: IsLoaded is true when the document loaded, false when the browser
  /// could not load it.
  /// </summary>
  internal class NavigationResult
  {
    internal bool IsLoaded { get; set; }
  }

  /// <summary>
  /// The page's target; raises FrameNavigated when a navigation commits in one of its frames.
  /// </summary>
  internal class PageTarget
  {
    internal event EventHandler<FrameChangedEventArgs> FrameNavigated;

    internal void OnFrameNavigated(FrameNavigation navigation)
    {
      FrameNavigated?.Invoke(this, new FrameChangedEventArgs(navigation));
    }
  }
}
