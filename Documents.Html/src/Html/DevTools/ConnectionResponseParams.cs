/*
 * Event parameters read from a message: a session id, message and stream text, and target details.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class ConnectionResponseParams
  {
    public string SessionId { get; set; }
    public string Message { get; set; }
    public string Stream { get; set; }
    public TargetInfo TargetInfo { get; set; }
  }
}
