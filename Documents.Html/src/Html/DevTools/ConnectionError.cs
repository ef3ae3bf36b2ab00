/*
 * Describes a protocol error reply as a message plus optional extra data text.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class ConnectionError
  {
    public string Message { get; set; }
    public string Data { get; set; }
  }
}
