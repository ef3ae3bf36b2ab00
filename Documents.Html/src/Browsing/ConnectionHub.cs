/*
 * Holds the connection that launches, waits for and closes a browser process; the hub hands its
 * launcher role to that connection. Initialize starts the process, reads the "DevTools listening
 * on ws://..." line from its error stream and completes the process's WebSocket URL source with
 * it; it fails with the process output if the browser exits first or the launch time passes.
 * Close ends the process and its children and removes the temporary user-data folder; Wait waits
 * for the process to exit, up to the given time.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GrapeCity.Documents.Html;

namespace GrapeCity.Documents.Browsing
{
  internal class ConnectionHub
  {
    internal HubConnection Connection { get; set; }

    internal HubConnection Launcher => Connection;

    internal class HubConnection
    {
      private static readonly Regex ListeningLine = new Regex(@"^DevTools listening on (ws:\/\/.*)$");
      private readonly ConnectionHub hub;

      internal HubConnection(ConnectionHub hub)
      {
        this.hub = hub;
      }

      internal async Task InitializeAsync(BrowserProcess browserProcess)
      {
        var process = browserProcess.Process;
        var urlSource = browserProcess.WebSocketUrlCompletion;
        process.ErrorDataReceived += (sender, e) =>
        {
          var match = e.Data == null ? null : ListeningLine.Match(e.Data);
          if (match != null && match.Success)
            urlSource.TrySetResult(match.Groups[1].Value);
        };
        process.Exited += (sender, e) =>
        {
          // Waiting once more lets the last error lines arrive before the output is read.
          process.WaitForExit(1000);
          urlSource.TrySetException(new HtmlException(
            $"The browser exited with code {process.ExitCode} before it was ready.{Environment.NewLine}{browserProcess.Output}"));
        };
        process.Start();
        process.BeginErrorReadLine();

        var launchTime = browserProcess.LaunchTimeout;
        await TaskTimeout.WaitAsync(urlSource.Task, () => throw new HtmlException(
          $"The browser did not start within {launchTime} ms.{Environment.NewLine}{browserProcess.Output}"), launchTime).ConfigureAwait(false);
      }

      internal async Task CloseAsync(BrowserProcess browserProcess)
      {
        var process = browserProcess.Process;
        try
        {
          if (!process.HasExited)
            process.Kill(true);
          await Task.Run(() => process.WaitForExit(10000)).ConfigureAwait(false);
        }
        catch (InvalidOperationException)
        {
          // The process was never started.
        }
        browserProcess.UserDataDirectory?.Delete();
      }

      internal async Task WaitAsync(BrowserProcess browserProcess, TimeSpan timeout)
      {
        var process = browserProcess.Process;
        try
        {
          await Task.Run(() => process.WaitForExit((int)timeout.TotalMilliseconds)).ConfigureAwait(false);
        }
        catch (InvalidOperationException)
        {
          // The process was never started.
        }
      }
    }
  }
}
