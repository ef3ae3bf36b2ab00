/*
 * A value in the page returned by a script: its plain value when returned by value, or the id of
 * the object that stays in the page.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  using Newtonsoft.Json.Linq;

  internal class RemoteObject
  {
    public JToken Value { get; set; }
    public string ObjectId { get; set; }
  }
}
