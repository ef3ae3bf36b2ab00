/*
 * Result of evaluating a script: a remote object handle, or exception details when the script
 * threw.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  using Newtonsoft.Json;

  internal class EvaluateHandleResponse
  {
    public EvaluateExceptionResponseDetails ExceptionDetails { get; set; }

    public RemoteObject Result { get; set; }
  }
}
