/*
 * Follows the frames of one page through its session's events. InitializeAsync enables the page
 * events, builds the frames from the page's frame tree (through FrameTreeNode), turns lifecycle
 * events on (the browser then reports the states already reached), and enables the network and
 * runtime events. Lifecycle events set a frame's load states ("init" starts a new document and
 * clears them); frame events add, move and remove frames and are raised for PageLoadWaiter. Each
 * frame's default script context is handed to the frame's PageSession; a context may be reported
 * before its frame is known, so the frame is awaited through an AsyncCache. Network requests are
 * counted for the network-idle wait. With credentials, requests are intercepted so that an
 * authentication challenge is answered with them, once per request. Work started from events is
 * tracked, and CloseAsync waits for it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Html.DevTools;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Browsing
{
  internal class BrowserPage
  {
    private readonly ConcurrentDictionary<string, FrameNode> frames = new ConcurrentDictionary<string, FrameNode>();
    private readonly AsyncCache<string, FrameNode> knownFrames;
    private readonly TaskTracker tracker = new TaskTracker();
    private readonly HashSet<string> requests = new HashSet<string>();
    private readonly HashSet<string> answeredChallenges = new HashSet<string>();
    private long lastNetworkActivity = Environment.TickCount64;
    private string username;
    private string password;

    internal BrowserPage(TargetSession session)
    {
      Session = session;
      knownFrames = new AsyncCache<string, FrameNode>(frames, "Frame {0} is not known.");
      session.EventReceived += OnEvent;
    }

    internal event EventHandler<FrameEventArgs> LifecycleEvent;
    internal event EventHandler<FrameEventArgs> DomContentLoaded;
    internal event EventHandler<FrameEventArgs> FrameRequestedNavigation;
    internal event EventHandler<FrameEventArgs> FrameDetached;
    internal event EventHandler<FrameEventArgs> FrameAttached;

    internal PageTarget PageTarget { get; } = new PageTarget();
    internal TargetSession Session { get; }
    internal PageCore Core { get; set; }
    internal FrameNode MainFrame { get; private set; }

    /// <summary>
    /// Milliseconds since the last network request ended, or 0 while requests are running.
    /// </summary>
    internal long NetworkQuietTime
    {
      get
      {
        lock (requests)
          return requests.Count > 0 ? 0 : Environment.TickCount64 - lastNetworkActivity;
      }
    }

    internal async Task InitializeAsync(string username, string password)
    {
      await Session.SendAsync("Page.enable").ConfigureAwait(false);
      var tree = await Session.SendAsync("Page.getFrameTree").ConfigureAwait(false);
      MainFrame = AddFrames(new FrameTreeNode(tree["frameTree"].ToObject<PageGetFrameTreeItem>(BrowserConnection.Serializer)), null);
      await Session.SendAsync("Page.setLifecycleEventsEnabled", new { enabled = true }).ConfigureAwait(false);
      await Session.SendAsync("Network.enable").ConfigureAwait(false);
      await Session.SendAsync("Runtime.enable").ConfigureAwait(false);
      if (username != null || password != null)
      {
        this.username = username;
        this.password = password;
        await Session.SendAsync("Fetch.enable", new { handleAuthRequests = true }).ConfigureAwait(false);
      }
    }

    internal async Task CloseAsync()
    {
      Session.EventReceived -= OnEvent;
      foreach (var frame in frames.Values)
        frame.Session.MarkClosed();
      try
      {
        await tracker.WaitForPendingAsync().ConfigureAwait(false);
      }
      catch (Exception)
      {
        // Work for a page that is closing may fail; nothing waits for its result.
      }
    }

    private FrameNode AddFrames(FrameTreeNode node, FrameNode parent)
    {
      var frame = AddFrame(node.Frame.Id, parent);
      foreach (var child in node.Children)
        AddFrames(child, frame);
      return frame;
    }

    private FrameNode AddFrame(string id, FrameNode parent)
    {
      var frame = new FrameNode(this, id, parent);
      knownFrames.Set(id, frame);
      return frame;
    }

    private FrameNode Find(JToken frameId)
    {
      frames.TryGetValue((string)frameId ?? "", out var frame);
      return frame;
    }

    private void OnEvent(string method, JToken args)
    {
      switch (method)
      {
        case "Page.frameAttached":
        {
          var parent = Find(args["parentFrameId"]);
          if (parent == null || Find(args["frameId"]) != null)
            return;
          var frame = AddFrame((string)args["frameId"], parent);
          FrameAttached?.Invoke(this, new FrameEventArgs(frame));
          break;
        }
        case "Page.frameNavigated":
        {
          var payload = args["frame"];
          var frame = Find(payload["id"]);
          if (frame == null)
            return;
          PageTarget.OnFrameNavigated(new FrameNavigation
          {
            Frame = frame,
            IsActive = (string)args["type"] != "BackForwardCacheRestore",
            Result = new NavigationResult { IsLoaded = payload["unreachableUrl"] == null }
          });
          break;
        }
        case "Page.frameDetached":
        {
          var frame = Find(args["frameId"]);
          if (frame == null)
            return;
          frame.IsAttached = false;
          if ((string)args["reason"] != "swap")
          {
            frames.TryRemove(frame.Id, out _);
            frame.Remove();
            frame.Session.MarkClosed();
          }
          FrameDetached?.Invoke(this, new FrameEventArgs(frame));
          break;
        }
        case "Page.frameRequestedNavigation":
        {
          var frame = Find(args.ToObject<BasicFrameResponse>(BrowserConnection.Serializer).FrameId);
          if (frame != null)
            FrameRequestedNavigation?.Invoke(this, new FrameEventArgs(frame));
          break;
        }
        case "Page.lifecycleEvent":
        {
          var frame = Find(args["frameId"]);
          if (frame == null)
            return;
          switch ((string)args["name"])
          {
            case "init":
              frame.LifecycleState = 0;
              break;
            case "DOMContentLoaded":
              frame.LifecycleState |= PageLoadStates.DomContentLoaded;
              DomContentLoaded?.Invoke(this, new FrameEventArgs(frame));
              break;
            case "load":
              frame.LifecycleState |= PageLoadStates.Load;
              break;
            case "networkAlmostIdle":
              frame.LifecycleState |= PageLoadStates.NetworkAlmostIdle;
              break;
            case "networkIdle":
              frame.LifecycleState |= PageLoadStates.NetworkIdle;
              break;
          }
          LifecycleEvent?.Invoke(this, new FrameEventArgs(frame));
          break;
        }
        case "Runtime.executionContextCreated":
        {
          var context = args["context"];
          var auxData = context["auxData"];
          if (auxData == null || auxData["isDefault"]?.Value<bool>() != true)
            return;
          var contextId = (int)context["id"];
          var info = new SessionInfo(Session, contextId);
          tracker.TrackAsync(async () =>
          {
            var frame = await knownFrames.GetAsync((string)auxData["frameId"]).ConfigureAwait(false);
            frame.ContextId = contextId;
            if (frame.Session.IsResultReady)
              frame.Session.SetSessionResult(null);
            frame.Session.SetSessionResult(info);
          });
          break;
        }
        case "Runtime.executionContextDestroyed":
        {
          var contextId = (int)args["executionContextId"];
          foreach (var frame in frames.Values)
          {
            if (frame.ContextId == contextId && frame.Session.IsResultReady)
              frame.Session.SetSessionResult(null);
          }
          break;
        }
        case "Runtime.executionContextsCleared":
          foreach (var frame in frames.Values)
          {
            if (frame.Session.IsResultReady)
              frame.Session.SetSessionResult(null);
          }
          break;
        case "Network.requestWillBeSent":
          lock (requests)
          {
            requests.Add((string)args["requestId"]);
            lastNetworkActivity = Environment.TickCount64;
          }
          break;
        case "Network.loadingFinished":
        case "Network.loadingFailed":
          lock (requests)
          {
            requests.Remove((string)args["requestId"]);
            lastNetworkActivity = Environment.TickCount64;
          }
          break;
        case "Fetch.requestPaused":
          tracker.TrackAsync(() => Session.SendAsync("Fetch.continueRequest", new ContinueWithAuthRequest { RequestId = (string)args["requestId"] }));
          break;
        case "Fetch.authRequired":
        {
          var requestId = (string)args["requestId"];
          // Credentials that were refused once are not offered again for the same request.
          var response = answeredChallenges.Add(requestId) ? "ProvideCredentials" : "CancelAuth";
          tracker.TrackAsync(() => Session.SendAsync("Fetch.continueWithAuth", new ContinueWithAuthRequest
          {
            RequestId = requestId,
            AuthChallengeResponse = new ContinueWithAuthRequestChallengeResponse { Response = response, Username = username, Password = password }
          }));
          break;
        }
      }
    }
  }
}
