/*
 * Id is nullable, so one shape can hold both command replies (an Id with a Result or an Error) and
 * events (a Method with raw Params), each optionally tagged with a session.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;

  internal class ConnectionResponse
  {
    public int? Id { get; set; }
    public ConnectionError Error { get; set; }
    public JObject Result { get; set; }
    public string Method { get; set; }
    public JToken Params { get; set; }
    public string SessionId { get; set; }
  }
}
