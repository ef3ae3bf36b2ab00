/*
 * Lets a user supply the WebSocket that talks to the browser. Without one, a ClientWebSocket is
 * used.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Html
{
  /// <summary>
  /// Creates a WebSocket connected to the given browser URL.
  /// </summary>
  /// <param name="url">The browser's DevTools WebSocket URL.</param>
  /// <param name="cancellationToken">Cancels the connection attempt.</param>
  /// <returns>The connected WebSocket.</returns>
  public delegate Task<WebSocket> WebSocketFactory(Uri url, CancellationToken cancellationToken);
}
