using System;
using System.Collections.Generic;
using System.IO;
using FiscalNetMd.Interfaces;
using Xamarin.Forms;

namespace FiscalNetMd.Tests.Core
{
    /// <summary>
    /// Records what the shared code reports through IMessage.
    /// </summary>
    public class RecordingMessage : IMessage
    {
        /// <summary>
        /// Static, so every RecordingMessage the DependencyService creates adds to this one list.
        /// </summary>
        public static readonly List<string> Mesaje = new List<string>();
        public void LongAlert(string message) => Mesaje.Add(message);
        public void ShortAlert(string message) => Mesaje.Add(message);
        /// <summary>
        /// The logging calls record only the info text, dropping the operation and error code.
        /// </summary>
        public void LongAlertWithLog(string operatiune, string info, string codEroare) => Mesaje.Add(info);
        public void PushNotificationWithLog(string operatiune, string info, string codEroare) => Mesaje.Add(info);
        public void WriteLog(string operatiune, string info, string codEroare) => Mesaje.Add(info);
    }

    public static class CoreSetup
    {
        /// <summary>
        /// Platform stand-in, a recording IMessage, settings for a Tremol over LAN on this machine
        /// and a fresh main folder.
        /// </summary>
        public static string Init()
        {
            FormsPlatform.FormsPlatformServices.Init();
            DependencyService.Register<IMessage, RecordingMessage>();
            RecordingMessage.Mesaje.Clear();
            // A new GUID per call keeps each test's folder apart from earlier runs.
            string folder = Path.Combine(Path.GetTempPath(), "FiscalNetMdTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            AppSettings.MainFolder = folder;
            AppSettings.BrandEchipament = "Tremol";
            AppSettings.ProtocolComunicare = "Lan";
            AppSettings.AdresaEchipament = "127.0.0.1";
            AppSettings.OpenDrawer = false;
            return folder;
        }
    }
}
