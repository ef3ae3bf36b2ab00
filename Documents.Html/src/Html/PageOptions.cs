/*
 * Settings for opening a page: window size and background, when loading counts as finished, lazy
 * images, HTTPS errors, login credentials, and the script and offline switches, plus the time
 * limits. Every member is a settable auto-property with a fixed default, and nothing is validated
 * on assignment.
 */
using System.Drawing;

namespace GrapeCity.Documents.Html
{
    public class PageOptions
    {
        /// <summary>
        /// Nullable, so null can mean "not set", which is distinct from any real color.
        /// </summary>
        public Color? DefaultBackgroundColor {get;set;}

        public Size? WindowSize {get;set; }
        /// <summary>
        /// Stays null unless assigned, because no TimeoutOptions instance is created here.
        /// </summary>
        public TimeoutOptions TimeoutOptions { get; set; }
        public PageLoadStates WaitUntil { get; set; } = PageLoadStates.Load;

        public bool LoadLazyImages { get; set; } = false;

        /// <summary>
        /// Indicates an https error is ignored while navigating to an https site. 
        /// </summary>
        public bool IgnoreHTTPSErrors { get; set; } = false;

        /// <summary>
        /// Indicates credential to login when navigating to a http site.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Indicates credential to login when navigating to a http site.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Indicates whether the Javascript execution is disabled.
        /// If true, no Javascript in the page will be executed.
        /// </summary>
        public bool DisableScriptExecution { get; set; } = false;


        /// <summary>
        /// Indicates whether the browser operates in the offline mode.
        /// If true, any network communication with remote servers will fail.
        /// </summary>
        public bool OfflineMode { get; set; } = false;

        /// <summary>
        /// A single shared instance that carries only the initializer defaults above.
        /// </summary>
        internal static readonly PageOptions DefaultOptions = new PageOptions();
    }
}
