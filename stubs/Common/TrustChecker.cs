// Stand-in for outside code: the vendor's licence server and assembly trust check. It always
// refuses: no calling assembly is trusted and no key is ever verified.
using System.Reflection;

namespace GrapeCity.Documents.Common
{
    /// <summary>Checks calling assemblies and licence keys.</summary>
    public static class TrustChecker
    {
        /// <summary>Whether the calling assembly is trusted to skip the licence checks: never.</summary>
        public static bool b(Assembly callingAssembly, bool strict)
        {
            return false;
        }

        /// <summary>Checks a key before it is applied; nothing is verified here.</summary>
        public static void c(bool trusted, string key, bool strict)
        {
        }

        /// <summary>Asks the licence server to verify a key: it always refuses.</summary>
        public static bool d(string product, LicenseKey key, string keyText, (string Key, string Version)[] versions, bool strict)
        {
            return false;
        }
    }
}
