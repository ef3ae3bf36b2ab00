/*
 * Outgoing protocol command: an id to match the reply, a method name, a parameters object and an
 * optional target session.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class ConnectionRequest
  {
    public int Id { get; set; }
    public string Method { get; set; }
    public object Params { get; set; }
    public string SessionId { get; set; }
  }
}
