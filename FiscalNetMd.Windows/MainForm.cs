using System;
using System.Drawing;
using System.Windows.Forms;
using FiscalNetMd.Windows.Utils;

namespace FiscalNetMd.Windows
{
    /// <summary>
    /// The tray window: a header with the device serial and the connection state over ConfigPage.
    /// It sits at the bottom right of the screen, hides when it loses focus while HelperClass.HideOnDeactivate
    /// is true, and comes back on a click on the tray icon.
    /// </summary>
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            HelperClass.MainForm = this;
            HelperClass.MainIcon = MainIcon;
            Disposed += MainForm_Disposed;
            var area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);
            // As on the phone, a driver built at the start counts as connected until a test says
            // otherwise.
            ChangeSerial(AppSettings.SerialEchipament, AppSettings.FiscalDriver != null);
        }

        /// <summary>
        /// Shows serial (a dash when there is none) and, under it, "Conectat" in blue or
        /// "Deconectat" in grey.
        /// </summary>
        public void ChangeSerial(string serial, bool connected)
        {
            SerialLbl.Text = string.IsNullOrEmpty(serial) ? "-" : serial;
            StareLbl.Text = connected ? "Conectat" : "Deconectat";
            StareLbl.ForeColor = connected ? Color.FromArgb(13, 176, 255) : Color.FromArgb(202, 202, 202);
        }

        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            if (HelperClass.HideOnDeactivate)
            {
                Hide();
            }
        }

        /// <summary>
        /// Mono's NotifyIcon(IContainer) does not join the container, so components.Dispose()
        /// leaves the icon; disposed here, it leaves the tray with the window.
        /// </summary>
        private void MainForm_Disposed(object sender, EventArgs e)
        {
            MainIcon.Dispose();
        }

        private void MainIcon_Click(object sender, EventArgs e)
        {
            Show();
            Activate();
        }
    }
}
