/*
 * A single flag; when it is true, script execution is turned off for the page.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EmulationSetScriptExecutionDisabledRequest
  {
    public bool Value { get; set; }
  }
}
