/*
 * Tests launching a browser from options and tearing it down. One test launches with a window
 * size, a user data folder, a proxy and a close timeout, and checks that each is applied. It then
 * disposes the browser and checks that the browser and its pages refuse further use. The other
 * test covers launch failures. The local server acts as the proxy and records every target it is
 * asked for, so a page on a host that cannot resolve is still served.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Html;
using Xunit;

namespace Html.Tests
{
    public class BrowserTests
    {
        [Fact]
        public void Launch_AppliesOptions_AndDisposeEndsBrowserAndPages()
        {
            var userData = Directory.CreateTempSubdirectory().FullName;
            var proxied = new ConcurrentQueue<string>();
            // The handler answers every target with the same title and records the target; it
            // ignores its second argument.
            using var proxy = new LocalServer((target, _) => { proxied.Enqueue(target); return (200, "<title>via proxy</title>"); });
            // TrimEnd drops the server address's trailing slash before it is passed as
            // ProxyServer.
            var browser = Chromium.Launch(new LaunchOptions
            {
                DefaultWindowSize = new Size(500, 400),
                UserDataDir = userData,
                ProxyServer = proxy.Url.TrimEnd('/'),
                TimeoutOptions = new TimeoutOptions { MaxCloseTime = 4000 }
            });
            try
            {
                Assert.True(browser.IsConnected);
                // The expected platform is Linux on x64 and Unsupported on any other architecture.
                Assert.Equal(System.Runtime.InteropServices.RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.X64 ? Platform.Linux : Platform.Unsupported, GcHtmlBrowser.CurrentPlatform);
                Assert.Equal(4000, browser.TimeoutOptions.MaxCloseTime);
                // Chromium holds its user-data folder with a SingletonLock link while it runs.
                Assert.Single(Directory.GetFileSystemEntries(userData, "SingletonLock"));
                // Startup output lands in ErrorLog, and ClearErrorLog empties it, as the check
                // after it shows.
                Assert.Contains("DevTools listening on ws://", browser.ErrorLog);
                Assert.NotEqual("", GcHtmlBrowser.LastLogMessage);
                browser.ClearErrorLog();
                Assert.DoesNotContain("DevTools listening", browser.ErrorLog);

                // The .invalid host is reachable only through the proxy, so the title and the
                // recorded target show that ProxyServer took effect; the width of 500 comes from
                // DefaultWindowSize.
                var page = browser.NewPage(new Uri("http://proxied.invalid/p"));
                Assert.Equal("via proxy", page.GetTitle());
                Assert.Contains("http://proxied.invalid/p", proxied);
                Assert.Equal(500, page.GetWindowSize().Width);

                // Disposing the browser also ends its pages, and the lock entry disappears with
                // the process.
                browser.Dispose();
                Assert.False(browser.IsConnected);
                Assert.Throws<ObjectDisposedException>(() => page.GetTitle());
                Assert.Throws<ObjectDisposedException>(() => browser.NewPage("<p>x</p>"));
                Assert.Empty(Directory.GetFileSystemEntries(userData, "SingletonLock"));
            }
            finally
            {
                // The try block has already disposed the browser, so this second Dispose is
                // expected not to throw.
                browser.Dispose();
                Directory.Delete(userData, true);
            }
        }

        [Fact]
        public void Launch_Errors()
        {
            // An empty path is rejected as HtmlException, while a missing file gives
            // FileNotFoundException.
            Assert.Throws<HtmlException>(() => new GcHtmlBrowser(""));
            Assert.Throws<FileNotFoundException>(() => new GcHtmlBrowser("/no/such/chromium"));
            // A program that exits at once, and a browser that cannot start within the launch time.
            var exited = Assert.Throws<HtmlException>(() => new GcHtmlBrowser("/bin/false"));
            Assert.Contains("exited with code 1", exited.Message);
            // A launch time of 1 ms cannot be met, and the message names the limit.
            var slow = Assert.Throws<HtmlException>(() => Chromium.Launch(new LaunchOptions { TimeoutOptions = new TimeoutOptions { MaxLaunchTime = 1 } }));
            Assert.Contains("1 ms", slow.Message);
        }
    }
}
