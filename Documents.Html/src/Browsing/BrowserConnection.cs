/*
 * The DevTools connection of one browser. CreateAsync wires a transport to the browser process and asks the
 * browser to report its targets; the browser's answer completes the process's ready source, which
 * WaitForReadyAsync waits for. Commands go out as ConnectionRequest with a new id each and are answered through a
 * pending task per id; an error reply fails that task with HtmlException. Events that carry a
 * session id go to that target's session; Target.attachedToTarget makes a new session and stores
 * it by target id in an AsyncCache, so the page that asked for the attachment can await it.
 * NewPageAsync opens a page: a new browser context, a target in it, attached, its page set up and the page
 * options applied. CloseAsync closes the browser and ends its process. When the socket closes, or Abort is
 * called, every pending command fails and every session is told it is disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Html.DevTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GrapeCity.Documents.Browsing
{
  internal class BrowserConnection
  {
    internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
    {
      ContractResolver = new CamelCasePropertyNamesContractResolver(),
      NullValueHandling = NullValueHandling.Ignore
    };
    internal static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings);

    private readonly WebSocketTransport transport;
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> pending = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
    private readonly ConcurrentDictionary<string, TargetSession> sessions = new ConcurrentDictionary<string, TargetSession>();
    private readonly AsyncCache<string, TargetSession> attachedTargets;
    private int lastId;
    private string closeReason = "The connection to the browser is closed.";

    /// <summary>
    /// Whether the connection is open.
    /// </summary>
    internal volatile bool IsConnected;
    internal readonly BrowserProcess BrowserProcess;
    internal readonly TimeoutOptions Timeouts;

    private BrowserConnection(WebSocketTransport transport, TimeoutOptions timeouts, BrowserProcess process)
    {
      this.transport = transport;
      this.Timeouts = timeouts;
      this.BrowserProcess = process;
      this.attachedTargets = new AsyncCache<string, TargetSession>(new ConcurrentDictionary<string, TargetSession>(), "Target {0} was not attached.");
    }

    internal Process Process => BrowserProcess.Process;

    internal static Task<BrowserConnection> CreateAsync(WebSocketTransport transport, TimeoutOptions timeouts, BrowserProcess process)
    {
      var connection = new BrowserConnection(transport, timeouts, process);
      transport.MessageReceived += connection.OnMessage;
      transport.Closed += () => connection.Abort(connection.closeReason);
      connection.IsConnected = true;
      transport.Start();
      connection.SendAsync("Target.setDiscoverTargets", new { discover = true }).ContinueWith(t =>
      {
        if (t.IsFaulted)
          process.ReadyCompletion.TrySetException(t.Exception.InnerException);
        else
          process.ReadyCompletion.TrySetResult(true);
      }, TaskScheduler.Default);
      return Task.FromResult(connection);
    }

    internal Task WaitForReadyAsync(int milliseconds)
    {
      return TaskTimeout.WaitAsync(BrowserProcess.ReadyCompletion.Task, milliseconds);
    }

    internal async Task<PageCore> NewPageAsync(PageOptions options)
    {
      var context = await SendAsync<CreateBrowserContextResponse>("Target.createBrowserContext").ConfigureAwait(false);
      var created = await SendAsync("Target.createTarget", new { url = "about:blank", browserContextId = context.BrowserContextId }).ConfigureAwait(false);
      var targetId = (string)created["targetId"];
      await SendAsync("Target.attachToTarget", new { targetId, flatten = true }).ConfigureAwait(false);
      var session = await attachedTargets.GetAsync(targetId).ConfigureAwait(false);

      var page = new BrowserPage(session);
      var core = new PageCore(page, (options.TimeoutOptions ?? Timeouts).Clone(), context.BrowserContextId);
      await page.InitializeAsync(options.Username, options.Password).ConfigureAwait(false);
      if (options.WindowSize.HasValue)
        await core.SetWindowSizeAsync(options.WindowSize.Value).ConfigureAwait(false);
      if (options.DefaultBackgroundColor.HasValue)
        await core.SetBackgroundColorAsync(options.DefaultBackgroundColor.Value).ConfigureAwait(false);
      if (options.DisableScriptExecution)
        await session.SendAsync("Emulation.setScriptExecutionDisabled", new EmulationSetScriptExecutionDisabledRequest { Value = true }).ConfigureAwait(false);
      if (options.IgnoreHTTPSErrors)
        await session.SendAsync("Security.setIgnoreCertificateErrors", new { ignore = true }).ConfigureAwait(false);
      if (options.OfflineMode)
        await session.SendAsync("Network.emulateNetworkConditions", new { offline = true, latency = 0, downloadThroughput = -1, uploadThroughput = -1 }).ConfigureAwait(false);
      return core;
    }

    internal async Task CloseAsync()
    {
      if (IsConnected)
      {
        try
        {
          await TaskTimeout.WaitAsync(SendAsync("Browser.close"), Timeouts.MaxCloseTime).ConfigureAwait(false);
        }
        catch (Exception)
        {
          // The browser closes the socket as it exits, which may fail the command.
        }
        await BrowserProcess.WaitAsync(TimeSpan.FromMilliseconds(Timeouts.MaxCloseTime)).ConfigureAwait(false);
      }
      Abort(closeReason);
      await BrowserProcess.CloseAsync().ConfigureAwait(false);
    }

    internal async Task<JObject> SendAsync(string method, object args = null, string sessionId = null)
    {
      if (!IsConnected)
        throw new HtmlException(closeReason);
      var id = Interlocked.Increment(ref lastId);
      var source = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
      pending[id] = source;
      var request = new ConnectionRequest { Id = id, Method = method, Params = args, SessionId = sessionId };
      try
      {
        await transport.SendAsync(JsonConvert.SerializeObject(request, JsonSettings)).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        pending.TryRemove(id, out _);
        throw new HtmlException(closeReason, ex);
      }
      return await source.Task.ConfigureAwait(false);
    }

    internal async Task<T> SendAsync<T>(string method, object args = null, string sessionId = null)
    {
      var result = await SendAsync(method, args, sessionId).ConfigureAwait(false);
      return result.ToObject<T>(Serializer);
    }

    /// <summary>
    /// Closes the connection: pending commands fail with the given reason, sessions are told they
    /// are disconnected. Later calls do nothing.
    /// </summary>
    internal void Abort(string reason)
    {
      lock (pending)
      {
        if (!IsConnected)
          return;
        IsConnected = false;
        closeReason = reason;
      }
      transport.Close();
      foreach (var id in pending.Keys)
      {
        if (pending.TryRemove(id, out var source))
          source.TrySetException(new HtmlException(reason));
      }
      foreach (var session in sessions.Values)
        session.OnDisconnected();
      sessions.Clear();
    }

    private void OnMessage(string text)
    {
      var message = JsonConvert.DeserializeObject<ConnectionResponse>(text, JsonSettings);
      if (message.Id.HasValue)
      {
        if (pending.TryRemove(message.Id.Value, out var source))
        {
          if (message.Error != null)
            source.TrySetException(new HtmlException(message.Error.Message + (message.Error.Data == null ? "" : " " + message.Error.Data)));
          else
            source.TrySetResult(message.Result ?? new JObject());
        }
        return;
      }

      if (message.SessionId != null)
      {
        if (sessions.TryGetValue(message.SessionId, out var session))
        {
          try
          {
            session.OnEvent(message.Method, message.Params, text);
          }
          catch (Exception ex)
          {
            BrowserProcess.LastStderrLine = ex.Message;
          }
        }
        return;
      }

      switch (message.Method)
      {
        case "Target.attachedToTarget":
        {
          var args = message.Params.ToObject<ConnectionResponseParams>(Serializer);
          var session = new TargetSession(this, args.SessionId);
          sessions[args.SessionId] = session;
          attachedTargets.Set(args.TargetInfo.TargetId, session);
          break;
        }
        case "Target.detachedFromTarget":
        {
          var args = message.Params.ToObject<ConnectionResponseParams>(Serializer);
          if (sessions.TryRemove(args.SessionId, out var session))
            session.OnDisconnected();
          break;
        }
      }
    }
  }
}
