/*
 * Tests page creation and page methods against one shared browser, using a local server whose
 * handler answers by path. It serves a basic-auth page, an SVG delayed by 1.5 seconds, and pages
 * that load that SVG directly, lazily or through fetch. Tests create pages from strings or URIs
 * and check options and loading through titles and evaluated JavaScript. The timeout test launches
 * its own browser, since the timeout ends the browser.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using GrapeCity.Documents.Html;
using Xunit;

namespace Html.Tests
{
    /// <summary>
    /// xUnit creates this once for PageTests and disposes it after the class's last test, so every
    /// test shares one launched browser.
    /// </summary>
    public sealed class BrowserFixture : IDisposable
    {
        public GcHtmlBrowser Browser { get; } = Chromium.Launch();
        public void Dispose() => Browser.Dispose();
    }

    // These tests convert nothing: the free uses of this process are left alone.
    public class PageTests : IClassFixture<BrowserFixture>
    {
        private readonly GcHtmlBrowser browser;

        public PageTests(BrowserFixture fixture) => browser = fixture.Browser;

        /// <summary>
        /// The LocalServer handler gets the request target and the Authorization header and returns
        /// a status and a body; only /secret reads the header.
        /// </summary>
        private static (int, string) Serve(string target, string authorization)
        {
            switch (target)
            {
                case "/secret":
                    // Only Basic credentials user:pw, base64 of their UTF-8 bytes, pass; any other
                    // header, or none, gets 401.
                    return authorization == "Basic " + Convert.ToBase64String("user:pw"u8.ToArray()) ? (200, "<title>secret</title>") : (401, "denied");
                case "/slow.svg":
                    // The 1.5-second delay makes this image the slowest resource, so the
                    // load-state checks can tell whether a wait covered it.
                    Thread.Sleep(1500);
                    return (200, "<svg xmlns='http://www.w3.org/2000/svg' width='8' height='8'/>");
                case "/img":
                    return (200, "<img src='/slow.svg'>");
                case "/lazy":
                    return (200, "<div style='height:3000px'></div><img loading='lazy' src='/slow.svg'>");
                case "/fetch":
                    // window.done becomes true only after the fetch of the slow SVG completes,
                    // which is after the load event.
                    return (200, "<script>window.done = false; fetch('/slow.svg').then(r => r.text()).then(() => window.done = true);</script>");
                default:
                    return (200, "<title>plain</title>");
            }
        }

        [Fact]
        public void NewPage_FromStringAndUris_HonoursPageOptions()
        {
            using var server = new LocalServer(Serve);
            // DisableScriptExecution stops the script from renaming the page, so the static title
            // stays.
            using (var page = browser.NewPage("<title>S</title><script>document.title = 'run'</script>",
                new PageOptions { WindowSize = new Size(420, 310), DisableScriptExecution = true, TimeoutOptions = new TimeoutOptions { MaxPdfCaptureTime = 1234 } }))
            {
                Assert.Equal("S", page.GetTitle());
                Assert.Equal(new Size(420, 310), page.GetWindowSize());
                Assert.Equal(1234, page.TimeoutOptions.MaxPdfCaptureTime);
            }

            var file = Path.Combine(Directory.GetCurrentDirectory(), "h2-relative.html");
            File.WriteAllText(file, "<title>from file</title>");
            try
            {
                // The relative URI resolves against the current directory, where the file was
                // written, so both URIs load the same page.
                using (var page = browser.NewPage(new Uri(file)))
                    Assert.Equal("from file", page.GetTitle());
                using (var page = browser.NewPage(new Uri("h2-relative.html", UriKind.Relative)))
                    Assert.Equal("from file", page.GetTitle());
            }
            finally
            {
                File.Delete(file);
            }
            // A page that fails to load yields null instead of an exception.
            Assert.Null(browser.NewPage(new Uri("file:///no/such/page.html")));

            // Username and Password answer the 401 challenge. Without them NewPage gets null, and
            // OfflineMode blocks even the plain page.
            using (var page = browser.NewPage(new Uri(server.Url + "secret"), new PageOptions { Username = "user", Password = "pw" }))
                Assert.Equal("secret", page.GetTitle());
            Assert.Null(browser.NewPage(new Uri(server.Url + "secret")));
            Assert.Null(browser.NewPage(new Uri(server.Url), new PageOptions { OfflineMode = true }));

            // The page loads a slow image after its load event: only NetworkIdle waits for it.
            using (var page = browser.NewPage(new Uri(server.Url + "fetch"), new PageOptions { WaitUntil = PageLoadStates.NetworkIdle }))
                Assert.True(page.EvaluateExpression<bool>("window.done"));
            // LoadLazyImages loads the image 3000 pixels down before NewPage returns; a natural
            // width of 8 shows the SVG arrived.
            using (var page = browser.NewPage(new Uri(server.Url + "lazy"), new PageOptions { LoadLazyImages = true }))
                Assert.True(page.EvaluateExpression<bool>("document.images[0].complete && document.images[0].naturalWidth == 8"));
        }

        [Fact]
        public void NewPage_Https_NeedsIgnoreHTTPSErrorsForASelfSignedCertificate()
        {
            // The TLS server's certificate is not accepted by default, so navigation fails and
            // NewPage returns null until IgnoreHTTPSErrors is set.
            using var server = new LocalServer(Serve, tls: true);
            Assert.Null(browser.NewPage(new Uri(server.Url)));
            using var page = browser.NewPage(new Uri(server.Url), new PageOptions { IgnoreHTTPSErrors = true });
            Assert.Equal("plain", page.GetTitle());
        }

        [Fact]
        public void NewPage_PastMaxNavigationTime_Throws()
        {
            using var server = new LocalServer(Serve);
            // A separate browser is used because the timeout ends it, and the shared fixture
            // browser must survive.
            using var own = Chromium.Launch();
            // /slow.svg takes 1.5 seconds, far past the 300 ms limit.
            var error = Assert.Throws<HtmlException>(() => own.NewPage(new Uri(server.Url + "slow.svg"), new PageOptions { TimeoutOptions = new TimeoutOptions { MaxNavigationTime = 300 } }));
            Assert.Contains("timed out after 300 ms", error.Message);
            // The operation's watchdog ends the browser.
            Assert.False(own.IsConnected);
        }

        [Fact]
        public void Page_ContentScriptsAndSizes()
        {
            using var server = new LocalServer(Serve);
            // This page is not in a using block because it is disposed explicitly to test use
            // after dispose.
            var page = browser.NewPage("<html><head><title>T</title></head><body style='margin:0'><div style='width:1200px;height:900px'></div></body></html>",
                new PageOptions { WindowSize = new Size(640, 480) });
            Assert.Equal("T", page.GetTitle());
            Assert.StartsWith("<html><head><title>T</title></head>", page.GetContent());
            // The content size is the 1200 x 900 div, larger than the 640 x 480 window, since the
            // body margin is 0.
            Assert.Equal(new Size(1200, 900), page.GetContentSize());
            page.SetWindowSize(new Size(500, 400));
            Assert.Equal(new Size(500, 400), page.GetWindowSize());
            page.SetContent("<title>U</title><p>x</p>");
            Assert.Equal("U", page.GetTitle());

            Assert.Equal(42, page.EvaluateExpression<int>("6 * 7"));
            Assert.Equal("ab", page.EvaluateExpression<string>("'a' + 'b'"));
            // The promise is awaited and its resolved value is returned.
            Assert.True(page.EvaluateExpression<bool>("Promise.resolve(1 < 2)"));
            // A JavaScript error surfaces as HtmlException carrying the error's message.
            var error = Assert.Throws<HtmlException>(() => page.EvaluateExpression<int>("(() => { throw new Error('boom') })()"));
            Assert.Contains("boom", error.Message);

            page.Dispose();
            Assert.Throws<ObjectDisposedException>(() => page.GetTitle());
            Assert.Throws<ObjectDisposedException>(() => page.EvaluateExpression<int>("1"));

            // The file is rewritten after NewPage to show that Reload reads it again.
            var file = Path.GetTempFileName() + ".html";
            File.WriteAllText(file, "<title>v1</title>");
            using (var filePage = browser.NewPage(new Uri(file)))
            {
                File.WriteAllText(file, "<title>v2</title>");
                filePage.Reload();
                Assert.Equal("v2", filePage.GetTitle());
            }
            File.Delete(file);

            // Load waits for the slow image, DOMContentLoaded does not.
            using (var imagePage = browser.NewPage(new Uri(server.Url + "img")))
            {
                // Reload with DomContentLoaded returns before the 1.5-second image finishes, while
                // the plain Reload waits for load, which includes it.
                imagePage.Reload(PageLoadStates.DomContentLoaded);
                Assert.False(imagePage.EvaluateExpression<bool>("document.images[0].complete"));
                imagePage.Reload();
                Assert.True(imagePage.EvaluateExpression<bool>("document.images[0].complete"));
            }

            // The default wait ends before the fetch completes, so done is still false at first.
            using var fetching = browser.NewPage(new Uri(server.Url + "fetch"));
            Assert.False(fetching.EvaluateExpression<bool>("window.done"));
            // Waiting for the network to go quiet covers the 1.5-second fetch, so done is true
            // afterwards.
            fetching.WaitForNetworkIdle(200, 10000);
            Assert.True(fetching.EvaluateExpression<bool>("window.done"));
        }
    }
}
