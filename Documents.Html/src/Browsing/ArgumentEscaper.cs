/*
 * Quotes one command-line argument so that the process start splits it back out unchanged: an
 * argument without spaces, tabs or quotes stays as it is; otherwise it is put in double quotes,
 * with quotes escaped and the backslashes before them doubled.
 */
using System.Text;

namespace GrapeCity.Documents.Browsing
{
  internal static class ArgumentEscaper
  {
    internal static string EscapeCmdLineArg(string arg)
    {
      if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
        return arg;

      var sb = new StringBuilder("\"");
      int backslashes = 0;
      foreach (var ch in arg)
      {
        if (ch == '\\')
        {
          backslashes++;
          continue;
        }
        // Backslashes are literal unless a quote follows them.
        sb.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
        backslashes = 0;
        sb.Append(ch);
      }
      // The closing quote follows, so trailing backslashes are doubled.
      sb.Append('\\', backslashes * 2);
      return sb.Append('"').ToString();
    }
  }
}
