/*
 * One stack frame of a script exception: function name, source URL, and line and column position.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EvaluationExceptionResponseCallFrame
  {
    public int ColumnNumber { get; set; }

    public int LineNumber { get; set; }

    public string Url { get; set; }

    public string FunctionName { get; set; }
  }
}
