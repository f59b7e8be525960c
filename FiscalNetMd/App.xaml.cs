using System;
using System.Runtime.CompilerServices;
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
        /// The resources merge Themes/MainTheme; the loading page starts the app and stays until the start is done.
        /// </summary>
        public App()
        {
            InitializeComponent();
            MainPage = new LoadingPage();
        }

        /// <summary>
        /// A loading page as main page starts the app again: at launch, and after an activation.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(MainPage) && MainPage is LoadingPage) Start();
        }

        /// <summary>
        /// Folders, settings, receipt API (already running from an earlier start), driver (only with brand, protocol
        /// and address saved), licence, then the licensing page, which sends a valid licence on to the main page.
        /// </summary>
        private async void Start()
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
