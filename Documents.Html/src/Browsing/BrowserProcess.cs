/*
 * Prepares a headless browser process and its command line, and collects what the browser writes
 * to its error stream. The constructor only configures the Process and a connection hub; starting,
 * waiting and closing are passed to the hub's launcher, which receives this object. Error-stream
 * lines are appended to a buffer under a lock and are also kept as the last line in a static field
 * shared by all instances. Output returns a cached copy until new lines arrive. Two completion
 * sources are exposed so that readiness and the WebSocket URL can be signalled from outside.
 */
namespace GrapeCity.Documents.Browsing
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Runtime.CompilerServices;
  using System.Text;
  using System.Threading.Tasks;
  using Html;
  using Html.DevTools;

  internal class BrowserProcess
  {
    private readonly ConnectionHub _hub;
    private readonly StringBuilder _chromeOutput;

    private static string _lastStderrMessage = string.Empty;
    private static readonly object _lastStderrMessageLockObject = new object();

    private string _lastChromeOutput;
    private readonly bool _dumpToConsole;
    private bool _newChromeOutput;
    private readonly TaskCompletionSource<bool> _readyTaskSource;
    private readonly TaskCompletionSource<string> _webSocketUrlTaskSource;
    private readonly int _launchTimeout;
    private readonly Process _browserProcess;
    private readonly TempDirectory _userDataDir;

    public BrowserProcess(string chromePath, LaunchOptions options, int launchTimeout)
    {
      // RunContinuationsAsynchronously stops awaiting code from running inline on whatever thread
      // completes these sources.
      _readyTaskSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
      _webSocketUrlTaskSource = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
      _launchTimeout = launchTimeout;

      // The hub and its connection refer to each other, so the hub is built first and then given a
      // connection that points back to it.
      var connectionHub = new ConnectionHub();
      connectionHub.Connection = new ConnectionHub.HubConnection(connectionHub);
      _hub = connectionHub;

      // Standard error is redirected so that ErrorDataReceived can deliver its lines, and
      // redirection requires UseShellExecute to be false.
      var browserProcess = new Process
      {
        EnableRaisingEvents = true
      };
      var startInfo = browserProcess.StartInfo;
      startInfo.FileName = chromePath;
      startInfo.UseShellExecute = false;
      startInfo.RedirectStandardError = true;
      browserProcess.ErrorDataReceived += Process_ErrorDataReceived;

      _browserProcess = browserProcess;

      _dumpToConsole = options.DumpToErrorStream;
      _chromeOutput = new StringBuilder();
      _lastChromeOutput = string.Empty;

      // These flags go on every launch, starting with headless mode and error-stream logging. The
      // conditional flags from the options are appended after them, and the capacity only presizes
      // the list.
      var chromeOptions = new List<string>(50)
      {
        "--block-new-web-contents",
        "--disable-background-networking",
        "--disable-background-timer-throttling",
        "--disable-backgrounding-occluded-windows",
        "--disable-breakpad",
        "--disable-client-side-phishing-detection",
        "--disable-component-extensions-with-background-pages",
        "--disable-default-apps",
        "--disable-dev-shm-usage",
        "--disable-extensions",
        "--disable-features=Translate",
        "--disable-hang-monitor",
        "--disable-ipc-flooding-protection",
        "--disable-popup-blocking",
        "--disable-prompt-on-repost",
        "--disable-renderer-backgrounding",
        "--disable-sync",
        "--enable-automation",
        "--enable-blink-features=IdleDetection",
        "--enable-features=NetworkServiceInProcess2",
        "--enable-logging=stderr",
        "--force-color-profile=srgb",
        "--headless",
        "--hide-scrollbars",
        "--log-level=0",
        "--metrics-recording-only",
        "--mute-audio",
        "--no-first-run",
        "--password-store=basic",
        "--remote-debugging-port=0",
        "--use-mock-keychain"
      };

      // For example, a size of 800 by 600 becomes --window-size=800,600. Invariant formatting
      // keeps the numbers independent of the current culture.
      if (options.DefaultWindowSize.HasValue)
      {
        var size = options.DefaultWindowSize.Value;
        chromeOptions.Add(FormattableString.Invariant($"--window-size={size.Width},{size.Height}"));
      }

      if (options.DisablePdfTagging)
        chromeOptions.Add("--disable-pdf-tagging");

      // Exactly one of the two GPU flags is always added.
      if (options.EnableGpuAcceleration)
      {
        chromeOptions.Add("--use-gl=egl");
      }
      else
      {
        chromeOptions.Add("--disable-gpu");
      }

      if (options.RunWithNoSandbox)
      {
        chromeOptions.Add("--no-sandbox");
        chromeOptions.Add("--disable-setuid-sandbox");
      }

      // Values from the options are escaped before they go on the command line, because all
      // arguments are later joined with spaces.
      if (!string.IsNullOrEmpty(options.AuthServerAllowlist))
        chromeOptions.Add(
          $"--auth-server-allowlist={ArgumentEscaper.EscapeCmdLineArg(options.AuthServerAllowlist)}");

      if (!string.IsNullOrEmpty(options.ProxyServer))
        chromeOptions.Add($"--proxy-server={ArgumentEscaper.EscapeCmdLineArg(options.ProxyServer)}");

      // When no directory is configured, a temporary one is created and kept in _userDataDir,
      // which is exposed as UserDataDirectory. With a configured directory, that field stays null.
      var userDataDir = options.UserDataDir;
      if (string.IsNullOrEmpty(userDataDir))
        userDataDir = (_userDataDir = new TempDirectory()).Path;

      chromeOptions.Add($"--user-data-dir={ArgumentEscaper.EscapeCmdLineArg(userDataDir)}");

      // The start page is added last, so it follows every flag.
      chromeOptions.Add("about:blank");

      startInfo.Arguments = string.Join(" ", chromeOptions);

    }

    internal TaskCompletionSource<bool> ReadyCompletion => _readyTaskSource;
    internal TaskCompletionSource<string> WebSocketUrlCompletion => _webSocketUrlTaskSource;
    internal int LaunchTimeout => _launchTimeout;

    public Process Process => _browserProcess;

    /// <summary>
    /// Returns null while the URL source is still pending; once it has completed, the value comes
    /// from its Task.Result.
    /// </summary>
    public string WebSocketUrl =>
      WebSocketUrlCompletion.Task.IsCompleted ? WebSocketUrlCompletion.Task.Result : null;

    /// <summary>
    /// Because it is static, it holds the latest error line from whichever browser process wrote
    /// last. Assigning null stores an empty string.
    /// </summary>
    internal static string LastStderrLine
    {
      get
      {
        lock (_lastStderrMessageLockObject)
        {
          return _lastStderrMessage;
        }
      }
      set
      {
        lock (_lastStderrMessageLockObject)
        {
          _lastStderrMessage = value ?? string.Empty;
        }
      }
    }

    /// <summary>
    /// Rebuilds the string only when lines have arrived since the last read, then caches it. For
    /// example, two reads with no new output in between return the same cached string without
    /// touching the builder.
    /// </summary>
    internal string Output
    {
      get
      {
        if (!_newChromeOutput)
          return _lastChromeOutput;

        string result;
        lock (this)
        {
          result = _chromeOutput.ToString();
          _newChromeOutput = false;
        }

        _lastChromeOutput = result;

        return result;
      }
    }

    internal TempDirectory UserDataDirectory => _userDataDir;

    /// <summary>
    /// Initialize, close and wait each pass this object to the hub's launcher, which does the work.
    /// </summary>
    public Task InitializeAsync()
    {
      return _hub.Launcher.InitializeAsync(this);
    }

    public Task CloseAsync()
    {
      return _hub.Launcher.CloseAsync(this);
    }

    public Task WaitAsync(TimeSpan timeout)
    {
      return _hub.Launcher.WaitAsync(this, timeout);
    }

    /// <summary>
    /// Called by the Process for each line of standard error; a null Data marks the end of the
    /// stream and is ignored.
    /// </summary>
    private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs)
    {
      var data = dataReceivedEventArgs.Data;
      if (data == null)
        return;

      if (_dumpToConsole)
        Console.Error.WriteLine(data);

      lock (_lastStderrMessageLockObject)
      {
        _lastStderrMessage = data;
      }

      // The same lock on this guards the buffer and the new-output flag in Output and ClearOutput.
      lock (this)
      {
        _chromeOutput.AppendLine(data);
        _newChromeOutput = true;
      }
    }

    /// <summary>
    /// Returns early when there is nothing cached and nothing pending. Otherwise it empties both
    /// the buffer and the cache, so the next Output read returns an empty string.
    /// </summary>
    internal void ClearOutput()
    {
      if (_lastChromeOutput.Length <= 0 && !_newChromeOutput)
        return;

      lock (this)
      {
        _chromeOutput.Clear();
        _newChromeOutput = false;
      }

      _lastChromeOutput = string.Empty;
    }
  }
}
