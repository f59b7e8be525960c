using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Utils;
using FiscalNetMd.Windows.Services;
using FormsPlatform;
using Xamarin.Forms;
using Application = System.Windows.Forms.Application;

namespace FiscalNetMd.Windows
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Start().GetAwaiter().GetResult();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Everything before the window: the folder under the user's application data, the saved
        /// settings, the services the shared code asks DependencyService for, the driver when
        /// brand, protocol and address are saved, the licence check and the receipt API.
        /// </summary>
        public static async Task Start()
        {
            AppSettings.MainFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FiscalNetMd");
            Directory.CreateDirectory(AppSettings.MainFolder);
            AppSettings.GetSettings();

            FormsPlatformServices.Init();
            DependencyService.Register<IMessage, MessageService>();
            DependencyService.Register<IDeviceInfo, DeviceInfoService>();

            if (!string.IsNullOrEmpty(AppSettings.BrandEchipament) && !string.IsNullOrEmpty(AppSettings.ProtocolComunicare) && !string.IsNullOrEmpty(AppSettings.AdresaEchipament))
            {
                AppSettings.FiscalDriver = Selector.Driver();
            }
            AppSettings.LicenceInfo = await AppMethods.StatusLicenta();
            AppSettings.LicenseStatus = AppSettings.LicenceInfo.Status;

            DependencyService.Get<IDeviceInfo>().StartApi();
        }
    }
}
