/*
 * Checks how the browser fetcher finds browsers: fixed system install paths, revision folders
 * under a destination folder, and download addresses built from platform and revision. The local
 * test builds a throwaway folder tree and points one fetcher at it. It then changes Platform and
 * Revision between assertions, so each assertion depends on the settings left by the steps before
 * it.
 */
using System.IO;
using System.Linq;
using GrapeCity.Documents.Html;
using Xunit;

namespace Html.Tests
{
    public class BrowserFetcherTests
    {
        /// <summary>
        /// The expected value follows whether the file exists, so the getters must return the path
        /// when it is present and null otherwise.
        /// </summary>
        [Fact]
        public void SystemBrowsers()
        {
            // neither Chrome nor Edge is installed on these machines
            Assert.Equal(File.Exists("/opt/google/chrome/chrome") ? "/opt/google/chrome/chrome" : null, BrowserFetcher.GetSystemChromePath());
            Assert.Equal(File.Exists("/opt/microsoft/msedge/msedge") ? "/opt/microsoft/msedge/msedge" : null, BrowserFetcher.GetSystemEdgePath());
        }

        [Fact]
        public void LocalRevisions()
        {
            // A fresh folder for each run keeps other runs' revisions out of GetLocalRevisions,
            // and the finally block removes it even after a failed assertion.
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // Only Linux-123 gets an executable at the chrome-linux/chrome layout. Linux-456
                // stays empty and Mac-789 has another platform prefix, so revisions are listed by
                // folder name and prefix, while a downloaded path needs the executable.
                var chrome = Path.Combine(folder, "Linux-123", "chrome-linux", "chrome");
                Directory.CreateDirectory(Path.GetDirectoryName(chrome));
                File.WriteAllText(chrome, "");
                Directory.CreateDirectory(Path.Combine(folder, "Linux-456"));
                Directory.CreateDirectory(Path.Combine(folder, "Mac-789"));
                var fetcher = new BrowserFetcher { DestinationFolder = folder, Platform = Platform.Linux, Revision = "123" };

                // The empty Linux-456 folder counts as a revision too; sorting removes any
                // dependence on directory enumeration order.
                Assert.Equal(new[] { "123", "456" }, fetcher.GetLocalRevisions().OrderBy(r => r));
                Assert.Equal(chrome, fetcher.GetDownloadedPath(false));
                fetcher.RemoveLocalRevision("456");
                Assert.Equal(new[] { "123" }, fetcher.GetLocalRevisions());
                fetcher.Revision = "456";
                // Revision 456 no longer has a folder, so the lookup gives null rather than
                // throwing.
                Assert.Null(fetcher.GetDownloadedPath(false));

                // The address is made from a platform folder name, the revision and an archive
                // name; Linux maps to Linux_x64.
                Assert.Equal("https://storage.googleapis.com/chromium-browser-snapshots/Linux_x64/456/chrome-linux.zip", fetcher.GetDownloadUrl());
                fetcher.Platform = Platform.Win64;
                fetcher.Revision = "500000"; // an old revision's archive has another name
                Assert.Equal("https://storage.googleapis.com/chromium-browser-snapshots/Win_x64/500000/chrome-win32.zip", fetcher.GetDownloadUrl());
                fetcher.Platform = Platform.MacArm;
                // A null Revision falls back to DefaultRevision.
                fetcher.Revision = null;
                Assert.Equal($"https://storage.googleapis.com/chromium-browser-snapshots/Mac_Arm/{BrowserFetcher.DefaultRevision}/chrome-mac.zip", fetcher.GetDownloadUrl());
                fetcher.Platform = Platform.Mac;
                // Switching to Mac lists only the Mac- folder, so the platform selects the prefix.
                Assert.Equal(new[] { "789" }, fetcher.GetLocalRevisions());
                fetcher.Platform = Platform.Unsupported;
                // Unsupported has no folder layout, so asking for a path throws instead of
                // returning null.
                Assert.Throws<HtmlException>(() => fetcher.GetDownloadedPath(false));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
