/*
 * Stack trace of a script exception, as an array of call frames.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EvaluateExceptionResponseStackTrace
  {
    public EvaluationExceptionResponseCallFrame[] CallFrames { get; set; }
  }
}
