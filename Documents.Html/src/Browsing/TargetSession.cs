/*
 * The DevTools session of one attached target. Commands sent through it carry its session id;
 * events for it arrive through OnEvent, in order, and are passed on to EventReceived, and the raw
 * text of the last one is kept as LastDataReceived. Disconnected is raised when the target
 * detaches or the connection closes.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Browsing
{
  internal class TargetSession
  {
    private readonly string sessionId;

    internal TargetSession(BrowserConnection connection, string sessionId)
    {
      Connection = connection;
      this.sessionId = sessionId;
    }

    internal event EventHandler Disconnected;
    internal event Action<string, JToken> EventReceived;

    internal BrowserConnection Connection { get; }

    internal string LastDataReceived { get; private set; }

    internal Task<JObject> SendAsync(string method, object args = null)
    {
      return Connection.SendAsync(method, args, sessionId);
    }

    internal Task<T> SendAsync<T>(string method, object args = null)
    {
      return Connection.SendAsync<T>(method, args, sessionId);
    }

    internal void OnEvent(string method, JToken args, string text)
    {
      LastDataReceived = text;
      EventReceived?.Invoke(method, args);
    }

    internal void OnDisconnected()
    {
      Disconnected?.Invoke(this, EventArgs.Empty);
    }
  }
}
