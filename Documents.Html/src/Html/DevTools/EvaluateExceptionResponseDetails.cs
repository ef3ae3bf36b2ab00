/*
 * Details of a script exception: information about the thrown value, a text summary and the stack
 * trace.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EvaluateExceptionResponseDetails
  {
    public EvaluateExceptionResponseInfo Exception { get; set; }

    public string Text { get; set; }

    public EvaluateExceptionResponseStackTrace StackTrace { get; set; }
  }
}
