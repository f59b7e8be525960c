// Stands in for the phone itself (the Android host that loads the FiscalNet app): sets the platform stand-in,
// registers the phone's services (IDeviceInfo, IMessage, IUpdate) answering for this machine, creates App with the
// data folder given on the command line, starts it, and serves the receipt API until Enter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FiscalNetMd;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Models;
using FiscalNetMd.WebServices;
using FormsPlatform;
using Xamarin.Forms;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppSettings.MainFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "FiscalNetData");
            Register();
            Launch();
            Console.WriteLine("FiscalNet pornit in " + AppSettings.MainFolder + "; API: http://127.0.0.1:65400/api/Receipt. Enter opreste.");
            Console.ReadLine();
            AppSettings.WebServer?.Dispose();
        }

        /// <summary>The platform stand-in and the phone's services, as the phone registers them before the app.</summary>
        public static void Register()
        {
            FormsPlatformServices.Init();
            DependencyService.RegisterSingleton<IDeviceInfo>(new PhoneDevice());
            DependencyService.RegisterSingleton<IMessage>(new PhoneMessage());
            DependencyService.RegisterSingleton<IUpdate>(new PhoneUpdate());
        }

        /// <summary>Creates the app, shows its pages as the phone's screen does, and starts it.</summary>
        public static App Launch()
        {
            var app = new App();
            // The screen: a page set as main page or pushed as modal page appears (OnAppearing).
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) app.MainPage?.SendAppearing(); };
            app.ModalPushed += (s, e) => e.Modal.SendAppearing();
            app.MainPage?.SendAppearing();
            app.SendStart();
            return app;
        }
    }

    /// <summary>This machine as the phone: its identifiers, Bluetooth off, the receipt API on 127.0.0.1.</summary>
    public class PhoneDevice : IDeviceInfo
    {
        public string DeviceID() => throw new NotImplementedException();
        public string DeviceSecureID() => throw new NotImplementedException();
        public string DeviceModel() => throw new NotImplementedException();
        public string DeviceBrand() => throw new NotImplementedException();
        public string Serial() => throw new NotImplementedException();

        public string TotalRAM()
        {
            var line = File.Exists("/proc/meminfo") ? File.ReadLines("/proc/meminfo").FirstOrDefault() : null;
            return line == null ? "" : line.Replace("MemTotal:", "").Trim();
        }

        public string CPUInfo() => Environment.ProcessorCount + " CPU";

        public string ProductName() => Environment.MachineName;

        public Task<string> IsRuning(string app) => throw new NotImplementedException();

        public Task<List<string>> BtDevices() => Task.FromResult(new List<string>());

        public Task<bool> IsBluetoothOn() => Task.FromResult(false);

        public Task EnableBluetooth() => throw new NotImplementedException();

        public void StartApi() => WebService.StartApi();

        public void ActivateAlpha(string message) => throw new NotImplementedException();

        public string IpAdress() => "127.0.0.1";

        public void CloseApp()
        {
            AppSettings.WebServer?.Dispose();
            Environment.Exit(0);
        }
    }

    /// <summary>The phone's notifications: written to the console; the *WithLog ones also go to AppSettings.Logs.</summary>
    public class PhoneMessage : IMessage
    {
        public void LongAlert(string message) => Console.WriteLine("[Mesaj] " + message);

        public void ShortAlert(string message) => Console.WriteLine("[Mesaj] " + message);

        public void LongAlertWithLog(string operatiune, string info, string codEroare) => WriteLog(operatiune, info, codEroare);

        public void PushNotificationWithLog(string operatiune, string info, string codEroare) => WriteLog(operatiune, info, codEroare);

        public void WriteLog(string operatiune, string info, string codEroare)
        {
            Console.WriteLine("[Log] " + operatiune + ": " + info + " " + codEroare);
            var color = string.IsNullOrEmpty(codEroare) ? System.Drawing.Color.Black : System.Drawing.Color.Red;
            AppSettings.Logs.Add(new LogModel(color, operatiune + ": " + info, DateTime.Now, new List<string> { codEroare }));
        }
    }

    /// <summary>No installer here: the update file is only named.</summary>
    public class PhoneUpdate : IUpdate
    {
        public void Update(string FilePath) => Console.WriteLine("[Update] " + FilePath);
    }
}
