/*
 * Carries DevTools messages over the browser's WebSocket. ConnectAsync connects, through the user's factory
 * when there is one, or else with a ClientWebSocket. Start begins a receive loop that joins the
 * frames of each text message and raises MessageReceived with it, in arrival order, and raises
 * Closed once when the socket closes or fails. Sends are serialized, because a WebSocket allows
 * only one send at a time.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GrapeCity.Documents.Html;

namespace GrapeCity.Documents.Browsing
{
  internal class WebSocketTransport
  {
    private readonly WebSocket socket;
    private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

    private WebSocketTransport(WebSocket socket)
    {
      this.socket = socket;
    }

    internal event Action<string> MessageReceived;
    internal event Action Closed;

    internal static async Task<WebSocketTransport> ConnectAsync(Uri url, WebSocketFactory factory)
    {
      WebSocket socket;
      if (factory != null)
      {
        socket = await factory(url, CancellationToken.None).ConfigureAwait(false);
      }
      else
      {
        var client = new ClientWebSocket();
        client.Options.Proxy = null;
        await client.ConnectAsync(url, CancellationToken.None).ConfigureAwait(false);
        socket = client;
      }
      return new WebSocketTransport(socket);
    }

    internal void Start()
    {
      Task.Run(ReceiveLoop);
    }

    internal async Task SendAsync(string message)
    {
      var bytes = Encoding.UTF8.GetBytes(message);
      await sendLock.WaitAsync().ConfigureAwait(false);
      try
      {
        await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
      }
      finally
      {
        sendLock.Release();
      }
    }

    internal void Close()
    {
      socket.Abort();
    }

    private async Task ReceiveLoop()
    {
      var buffer = new byte[64 * 1024];
      var message = new MemoryStream();
      try
      {
        while (true)
        {
          var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
          if (result.MessageType == WebSocketMessageType.Close)
            break;
          message.Write(buffer, 0, result.Count);
          if (!result.EndOfMessage)
            continue;
          var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
          message.SetLength(0);
          MessageReceived?.Invoke(text);
        }
      }
      catch (WebSocketException)
      {
      }
      catch (ObjectDisposedException)
      {
      }
      catch (OperationCanceledException)
      {
      }
      Closed?.Invoke();
    }
  }
}
