using System;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Models;
using FiscalNetMd.Utils;
using FiscalNetMd.ViewModels;
using FiscalNetMd.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FiscalNetMd
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// The resources merge Themes/MainTheme; the loading page stays until the start is done.
        /// </summary>
        public App()
        {
            InitializeComponent();
            MainPage = new LoadingPage();
        }

        /// <summary>
        /// Folders, settings, receipt API, driver (only with brand, protocol and address saved), licence,
        /// then the licensing page, which sends a valid licence on to the main page.
        /// </summary>
        protected override async void OnStart()
        {
            try
            {
                await AppMethods.Permision();
                await AppMethods.CreateFolders();
                AppSettings.GetSettings();
                try
                {
                    DependencyService.Get<IDeviceInfo>().StartApi();
                }
                catch (Exception ex)
                {
                    // Without the receipt API the app still shows the licence and the settings.
                    AppMethods.ErrorCapture(ex);
                }
                if (!String.IsNullOrEmpty(AppSettings.BrandEchipament) && !String.IsNullOrEmpty(AppSettings.ProtocolComunicare) && !String.IsNullOrEmpty(AppSettings.AdresaEchipament))
                {
                    AppSettings.FiscalDriver = Selector.Driver();
                }
                LicenseInfo info = await AppMethods.StatusLicenta();
                AppSettings.LicenseStatus = info.Status;
                AppSettings.LicenceInfo = info;
                MainPage = new LicensingPage(info, NextVisible: true, UpdateVisible: true);
            }
            catch (Exception ex)
            {
                AppMethods.ErrorCapture(ex);
            }
        }
    }
}
