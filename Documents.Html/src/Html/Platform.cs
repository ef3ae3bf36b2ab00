/*
 * The platforms the browser runs on. BrowserFetcher indexes its download table by this order and
 * counts every name but the last, Unsupported.
 */
namespace GrapeCity.Documents.Html
{
  /// <summary>
  /// Specifies a platform.
  /// </summary>
  public enum Platform
  {
    /// <summary>
    /// Linux x64.
    /// </summary>
    Linux,
    /// <summary>
    /// macOS on Intel.
    /// </summary>
    Mac,
    /// <summary>
    /// macOS on Apple silicon.
    /// </summary>
    MacArm,
    /// <summary>
    /// Windows 32 bit.
    /// </summary>
    Win32,
    /// <summary>
    /// Windows 64 bit.
    /// </summary>
    Win64,
    /// <summary>
    /// Windows on Arm64.
    /// </summary>
    WinArm64,
    /// <summary>
    /// A platform that is not supported.
    /// </summary>
    Unsupported
  }
}
