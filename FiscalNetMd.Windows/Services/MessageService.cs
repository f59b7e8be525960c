using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Models;
using FiscalNetMd.Windows.Utils;

namespace FiscalNetMd.Windows.Services
{
    /// <summary>
    /// IMessage on the desktop: alerts are balloon tips on the tray icon, and the WithLog variants
    /// also add an entry to AppSettings.Logs, red when an error code is given.
    /// </summary>
    public class MessageService : IMessage
    {
        public void LongAlert(string message)
        {
            Balloon(AppSettings.NumeAplicatie, message, ToolTipIcon.Info);
        }

        public void ShortAlert(string message)
        {
            Balloon(AppSettings.NumeAplicatie, message, ToolTipIcon.Info);
        }

        public void LongAlertWithLog(string operatiune, string info, string codEroare)
        {
            WriteLog(operatiune, info, codEroare);
            Balloon(operatiune, info, string.IsNullOrEmpty(codEroare) ? ToolTipIcon.Info : ToolTipIcon.Warning);
        }

        public void PushNotificationWithLog(string operatiune, string info, string codEroare)
        {
            LongAlertWithLog(operatiune, info, codEroare);
        }

        public void WriteLog(string operatiune, string info, string codEroare)
        {
            string text = operatiune + "\n" + info + (string.IsNullOrEmpty(codEroare) ? "" : "\nCod eroare: " + codEroare);
            var color = string.IsNullOrEmpty(codEroare) ? Color.Black : Color.Red;
            AppSettings.Logs.Add(new LogModel(color, text, DateTime.Now, new List<string>()));
        }

        /// <summary>
        /// Alerts also come from the receipt API's threads, so the balloon is shown on the main
        /// window's thread. Before the window exists there is nowhere to show it.
        /// </summary>
        private void Balloon(string title, string text, ToolTipIcon icon)
        {
            var form = HelperClass.MainForm;
            if (HelperClass.MainIcon == null || form == null || !form.IsHandleCreated || string.IsNullOrEmpty(text))
            {
                return;
            }
            form.BeginInvoke((Action)(() => HelperClass.MainIcon.ShowBalloonTip(3000, string.IsNullOrEmpty(title) ? " " : title, text, icon)));
        }
    }
}
