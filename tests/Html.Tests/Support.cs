/*
 * Test helpers for the HTML tests: they launch a Chromium-backed GcHtmlBrowser from a fixed path
 * with the sandbox off, run a named scenario in a child `dotnet exec` process, decode images with
 * a format check, compare colors per channel, and serve HTTP or HTTPS on the loopback address. The
 * server binds port 0 so the OS picks a free port, which Url reads back after Start. Each accepted
 * connection runs on its own task, which reads the request line and headers, asks Handler for a
 * status and body, and writes one response before closing. Dispose stops the listener, and that
 * ends the accept loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using GrapeCity.Documents.Html;
using SkiaSharp;
using Xunit;

namespace Html.Tests
{
    internal static class Chromium
    {
        internal const string Path = "/usr/bin/chromium";

        /// <summary>
        /// A null options gets a fresh LaunchOptions; an options object passed in is changed in
        /// place, because RunWithNoSandbox is set to true on it.
        /// </summary>
        internal static GcHtmlBrowser Launch(LaunchOptions options = null)
        {
            options ??= new LaunchOptions();
            options.RunWithNoSandbox = true;
            return new GcHtmlBrowser(Path, options);
        }

        // Runs a ConversionTests scenario in a new process (see Program.cs).
        internal static void RunChild(string scenario)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardError = true, RedirectStandardOutput = true };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(Chromium).Assembly.Location);
            start.ArgumentList.Add(scenario);
            using var process = Process.Start(start);
            // Standard output is read asynchronously while standard error is read to the end on
            // this thread, so both pipes drain together; reading one to the end before the other
            // could stall the child once the other pipe's buffer fills.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            // The failure message carries the child's output and error text, which includes the
            // exception Program.Main writes to standard error.
            Assert.True(process.ExitCode == 0, scenario + " failed:\n" + output.Result + error);
        }

        internal static SKBitmap Decode(byte[] bytes, SKEncodedImageFormat format)
        {
            // The codec checks the encoded container format before decoding, so bytes in the wrong
            // format fail here instead of decoding without complaint.
            using var codec = SKCodec.Create(new MemoryStream(bytes));
            Assert.Equal(format, codec.EncodedFormat);
            return SKBitmap.Decode(bytes);
        }

        internal static void AssertColor(SKColor expected, SKColor actual, int tolerance = 0)
        {
            // The tolerance applies to each color channel on its own, and alpha is not compared;
            // for example, expected (255, 0, 0) and actual (250, 3, 0) pass with a tolerance of 5
            // but fail with 4.
            Assert.True(Math.Abs(expected.Red - actual.Red) <= tolerance && Math.Abs(expected.Green - actual.Green) <= tolerance
                && Math.Abs(expected.Blue - actual.Blue) <= tolerance, $"expected {expected}, got {actual}");
        }
    }

    // A tiny HTTP(S) server on 127.0.0.1: answers every request with Handler's status and body.
    internal sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, so parallel servers don't clash.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 certificate;

        internal LocalServer(Func<string, string, (int Status, string Body)> handler, bool tls = false)
        {
            Handler = handler;
            if (tls)
            {
                using var rsa = RSA.Create(2048);
                var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The self-signed certificate is valid from a day before to a day after creation,
                // so its validity window covers the test run.
                certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            }
            listener.Start();
            // The accept loop starts only after Start, and its task is not awaited; it runs until
            // Dispose.
            Task.Run(AcceptLoop);
        }

        // (request target, Authorization header) => (status, body)
        internal Func<string, string, (int Status, string Body)> Handler { get; }

        /// <summary>
        /// The port is known only after Start, so Url is computed on each read instead of being
        /// stored.
        /// </summary>
        internal string Url => $"{(certificate != null ? "https" : "http")}://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";

        public void Dispose() => listener.Stop();

        private async Task AcceptLoop()
        {
            try
            {
                // When Stop unbinds the socket, the pending accept throws; the exception filter
                // swallows only that case, and any other exception faults the discarded task.
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    // Each client is served without awaiting, so a slow or idle connection does
                    // not hold up later ones.
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception) when (!listener.Server.IsBound)
            {
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        // The TLS handshake must finish before the request is read, so every read
                        // and write after it goes through the SslStream.
                        await ssl.AuthenticateAsServerAsync(certificate);
                        stream = ssl;
                    }
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // The target is the second space-separated token of the request line, e.g.
                    // "GET /a.svg HTTP/1.1" gives "/a.svg"; it is null when the connection closes
                    // before any line arrives.
                    var target = (await reader.ReadLineAsync())?.Split(' ')[1];
                    string line, authorization = null;
                    // Headers end at the first empty line or at the end of the stream; any request
                    // body is not read.
                    while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
                    {
                        // "Authorization:" has 14 characters, so Substring(14) then Trim leaves
                        // the value, e.g. "Authorization: Basic abc" gives "Basic abc".
                        if (line.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                            authorization = line.Substring(14).Trim();
                    }
                    var (status, body) = Handler(target, authorization);
                    var content = Encoding.UTF8.GetBytes(body);
                    var type = target.EndsWith(".svg") ? "image/svg+xml" : "text/html; charset=utf-8";
                    // A 401 adds a Basic challenge so the client can retry with credentials, and
                    // "Connection: close" tells the client to expect one response per connection.
                    var head = $"HTTP/1.1 {status} X\r\nContent-Type: {type}\r\nContent-Length: {content.Length}\r\n"
                        + (status == 401 ? "WWW-Authenticate: Basic realm=\"test\"\r\n" : "") + "Connection: close\r\n\r\n";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
                    await stream.WriteAsync(content);
                    await stream.FlushAsync();
                }
                catch (Exception)
                {
                    // The browser may drop a connection it no longer needs.
                }
            }
        }
    }
}
