/*
 * A handle to an object that a script returned and that stays in the page. DisposeAsync lets the
 * page release it; a handle to a plain value holds nothing to release.
 */
using System.Threading.Tasks;
using GrapeCity.Documents.Html.DevTools;

namespace GrapeCity.Documents.Browsing
{
  internal class JSHandle
  {
    private readonly TargetSession session;
    private readonly RemoteObject remoteObject;

    internal JSHandle(TargetSession session, RemoteObject remoteObject)
    {
      this.session = session;
      this.remoteObject = remoteObject;
    }

    internal Task DisposeAsync()
    {
      if (remoteObject.ObjectId == null)
        return Task.CompletedTask;
      return session.SendAsync("Runtime.releaseObject", new { objectId = remoteObject.ObjectId });
    }
  }
}
