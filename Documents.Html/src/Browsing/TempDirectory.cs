/*
 * A new, empty folder under the system's temporary folder, used as the browser's user-data folder
 * when none is given. Delete removes it with everything in it; the browser's helper processes may
 * still be writing there for a moment after the browser ends, so a failed removal is tried again
 * a few times.
 */
using System.IO;
using System.Threading;

namespace GrapeCity.Documents.Browsing
{
  internal class TempDirectory
  {
    internal TempDirectory()
    {
      Path = Directory.CreateTempSubdirectory().FullName;
    }

    internal string Path { get; }

    internal void Delete()
    {
      for (int attempt = 0; attempt < 5 && Directory.Exists(Path); attempt++)
      {
        try
        {
          Directory.Delete(Path, true);
        }
        catch (IOException)
        {
          Thread.Sleep(200);
        }
      }
    }
  }
}
