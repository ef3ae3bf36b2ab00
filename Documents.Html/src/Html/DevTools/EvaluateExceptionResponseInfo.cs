/*
 * Description and value text of an exception raised while a script is evaluated.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  using Newtonsoft.Json;

  internal class EvaluateExceptionResponseInfo
  {
    public string Description { get; set; }

    public string Value { get; set; }
  }
}
