using System.Windows.Forms;

namespace FiscalNetMd.Windows.Utils
{
    /// <summary>
    /// What the pages and popups share: the main window, the tray icon and the flag that lets the
    /// main window hide when it loses focus. Both are set by MainForm when it is built.
    /// </summary>
    public static class HelperClass
    {
        public static Form MainForm { get; set; }
        public static NotifyIcon MainIcon { get; set; }

        /// <summary>
        /// True while no popup is open: the main window then hides when it loses focus, as a
        /// tray window does. The popups clear it while they are open.
        /// </summary>
        public static bool HideOnDeactivate { get; set; } = true;
    }
}
