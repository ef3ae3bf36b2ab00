/*
 * The load states a page or frame can reach, as bit flags; a wait for several states ends when
 * every requested bit is set. Each flag stands for one lifecycle event the browser reports.
 */
using System;

namespace GrapeCity.Documents.Html
{
  /// <summary>
  /// Specifies when loading a page counts as complete.
  /// </summary>
  [Flags]
  public enum PageLoadStates
  {
    /// <summary>
    /// The load event has fired.
    /// </summary>
    Load = 1,
    /// <summary>
    /// The DOMContentLoaded event has fired.
    /// </summary>
    DomContentLoaded = 2,
    /// <summary>
    /// There have been no network connections for at least 500 ms.
    /// </summary>
    NetworkIdle = 4,
    /// <summary>
    /// There have been no more than 2 network connections for at least 500 ms.
    /// </summary>
    NetworkAlmostIdle = 8
  }
}
