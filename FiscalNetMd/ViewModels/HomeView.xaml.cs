/*
 * Home screen of a fiscal printer app: it picks a fiscal driver when built, shows the licence
 * state in a banner, and turns each tapped tile into a driver call or a modal page. The view is
 * its own binding context, and Active raises this class's PropertyChanged so bound controls follow
 * it. Report and cash operations show MainPage's busy popup, run the driver call on a worker
 * thread through Task.Run, and then hide the popup. Cash operations first collect an amount
 * through a modal prompt and wait for it to close. Export and periodic reports open their pages
 * modally inside a new NavigationPage.
 */
using AltaVo.Models;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Language;
using FiscalNetMd.Models;
using FiscalNetMd.PopUps;
using FiscalNetMd.Utils;
using FiscalNetMd.Views;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FiscalNetMd.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the constructor and used by every tap handler except Activate, which reads
        /// AppSettings.FiscalDriver directly.
        /// </summary>
        public IFiscalDriver driver;
        private bool active;
        /// <summary>
        /// True only when a configured driver was found at construction; License sets it false for
        /// an expired trial.
        /// </summary>
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
                OnPropertyChanged("Active");
            }
        }

        IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
        /// <summary>
        /// Read at each use: the home view shown at start is built inside MainPage's constructor,
        /// before that page becomes the main page. Null whenever the root page is not a MainPage,
        /// which is why every busy-popup call below is guarded.
        /// </summary>
        private MainPage Main
        {
            get
            {
                return Application.Current.MainPage as MainPage;
            }
        }
        public HomeView()
        {
            InitializeComponent();

            // Bindings in the XAML, such as Active, resolve against this view's own properties.
            BindingContext = this;

            // A driver already stored in settings counts as configured and enables the view;
            // otherwise Selector supplies one and Active stays false.
            if (AppSettings.FiscalDriver != null)
            {
                driver = AppSettings.FiscalDriver;
                this.Active = true;
            }
            else
            {
                driver = Selector.Driver();
            }

            // The banner is touched only for trial or valid-licence statuses; any other status
            // leaves LicenseInfo as the XAML sets it.
            if (AppSettings.LicenseStatus == LicenceStatus.InTrial || AppSettings.LicenseStatus == LicenceStatus.ValidLicenseNoSubscription
                || AppSettings.LicenseStatus == LicenceStatus.ValidLicenseInSubscriptionUnder10Days || AppSettings.LicenseStatus == LicenceStatus.ValidLicenseInSubscription)
            {
                if (AppSettings.IsInit)
                {
                    LicenseInfo.IsVisible = true;
                    // License is async void, so the constructor returns before the update and
                    // status calls finish and the label is filled in later.
                    License();
                }
                else
                {
                    LicenseInfo.IsVisible = false;
                }

                
            }

        }
        public async void License()
        {
            // The update runs before IsInit is checked again and the status is fetched.
            await AppMethods.Update();
            if (AppSettings.IsInit)
            {
                LicenseInfo license = await AppMethods.StatusLicenta();
                if (license.Status == LicenceStatus.InTrial)
                {
                    LicenseInfo.IsVisible = true;
                    // The "#" format drops decimals and rounds, so 4.6 remaining days shows as
                    // "5", while 0 days gives an empty string.
                    LicenseLbl.Text = string.Format(Language.AppResource.InTrial, license.ZileRamase.ToString("#"));
                }
                else if (license.Status == LicenceStatus.ValidLicenseInSubscriptionUnder10Days)
                {
                    LicenseInfo.IsVisible = true;
                    // This text uses a %ZILE% token instead of a Format placeholder, and the
                    // licence button is hidden.
                    LicenseLbl.Text = Language.AppResource.ValidLicenseInSubscriptionUnder10Days.Replace("%ZILE%", license.ZileRamase.ToString("#"));
                    LicenseButton.IsVisible = false;

                }
                else if (license.Status == LicenceStatus.ValidLicenseNoSubscription || license.Status == LicenceStatus.ValidLicenseInSubscription)
                {
                    LicenseInfo.IsVisible = false;
                    LicenseButton.IsVisible = false;
                }
                else if (license.Status == LicenceStatus.TrialExpired)
                {
                    // An expired trial disables the view; here the days are formatted with the
                    // default format, not "#".
                    Active = false;
                    LicenseLbl.Text = string.Format(Language.AppResource.InTrial, license.ZileRamase);
                }
                else
                {
                    LicenseLbl.Text = string.Format(Language.AppResource.InTrial, license.ZileRamase);
                }
            }

        }

        private async void ReportX_Tapped(object sender, EventArgs e)
        {
            // The busy popup is shown before the report and hidden after it plus one extra second;
            // if XReport throws, the handler ends before the hide step.
            if (Main != null) { Main.ShwoPopup(true); }
            await Task.Run(async () =>
            {
                 await driver.XReport();
             
                 
                return;
            });
            await Task.Delay(1000);
            if (Main != null) { Main.ShwoPopup(false); }

        }



        private async void ReportZ_Tapped(object sender, EventArgs e)
        {
            // Unlike the X report, the popup is hidden as soon as the Z report task completes.
            if (Main != null) { Main.ShwoPopup(true); }
            await Task.Run(async () =>
            {
                 await driver.ZReport();

               

                return;
            });
            if (Main != null) { Main.ShwoPopup(false); }

        }

        private async void CashIn_Tapped(object sender, EventArgs e)
        {
            PropmptPopUp promptPopup = new PropmptPopUp();
            promptPopup.MessageString = AppResource.InsertValue;
            promptPopup.TitleString = AppResource.CashIn;
            promptPopup.IconString = "AddIcon.png";
            promptPopup.Btn_OkString = AppResource.Promt_OK;
            promptPopup.Btn_CancelString = AppResource.Prompt_Cancel;
            // The push is not awaited; the handler waits on PageClosedTask instead, then pops the
            // modal from the application's main page without animation.
            Navigation.PushModalAsync(promptPopup);
            await promptPopup.PageClosedTask;
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
            // TryParse reads with the device culture, so "12,50" and "12.50" read differently by
            // locale. An empty or non-numeric amount sends nothing, as Cancel does.
            if (promptPopup.Result == true && decimal.TryParse(promptPopup.ValueString, out decimal suma))
            {
                if (Main != null) { Main.ShwoPopup(true); }
                await Task.Run(async () =>
                {
                    await driver.CashIn(suma);
                    return;
                });
                if (Main != null) { Main.ShwoPopup(false); }


            }
        }

        private async void CashOut_Tapped(object sender, EventArgs e)
        {
            PropmptPopUp promptPopup = new PropmptPopUp();
            promptPopup.MessageString = AppResource.InsertValue;
            promptPopup.TitleString = AppResource.CashOut;
            promptPopup.IconString = "SubstractIcon.png";
            promptPopup.Btn_OkString = AppResource.Promt_OK;
            promptPopup.Btn_CancelString = AppResource.Prompt_Cancel;
            Navigation.PushModalAsync(promptPopup);
            await promptPopup.PageClosedTask;
            await Application.Current.MainPage.Navigation.PopModalAsync(false);

            // Uses the same gate as cash in; TryParse accepts a leading sign, so the amount
            // reaches CashOut exactly as parsed.
            if (promptPopup.Result == true && decimal.TryParse(promptPopup.ValueString, out decimal suma))
            {
                if (Main != null) { Main.ShwoPopup(true); }
                await Task.Run(async () =>
                {
                    await driver.CashOut(suma);
                    return;
                });
                if (Main != null) { Main.ShwoPopup(false); }


            }
        }

        /// <summary>
        /// Runs directly on the calling context with no busy popup, unlike the report and cash
        /// handlers.
        /// </summary>
        private async void AnulareBon_Tapped(object sender, EventArgs e)
        {
            await driver.AnulareBon();

        }

        private async void InchidereBon_Tapped(object sender, EventArgs e)
        {
            await driver.InchidereBon();

        }

        private async void ExportAnaf_Tapped(object sender, EventArgs e)
        {
            NavigationPage detailPage = new NavigationPage(new ExportXml());
            detailPage.Title = AppResource.ExportXml;
            await Navigation.PushModalAsync(detailPage);

        }

        private async void Activate_Tapped(object sender, EventArgs e)
        {
            // The test result's "CIF:" prefix is removed and the rest is trimmed, so "CIF: 123"
            // becomes "123", which is then sent for activation.
            var result = await AppSettings.FiscalDriver.TestDriver(3);
            var test = result.ResultInfo.Replace("CIF:", "").Trim();
            var mesaj = await AppMethods.ActivareAplicatieCui(test);
            // An alert appears only when the returned message differs from the success text.
            if (mesaj != AppResource.AppActivated)
            {
                await AppMethods.DiscplayAlert("settings.png", AppResource.Alert_Title_Atention, mesaj, AppResource.OK);

            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills the name when it is omitted; Active passes its name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private async void Repots_Tapped(object sender, EventArgs e)
        {
            // Like the export, the reports page is wrapped in a NavigationPage so it gets a title
            // bar when pushed modally.
            NavigationPage detailPage = new NavigationPage(new ReportsPage());
            detailPage.Title = AppResource.PeriodicReports;
            await Navigation.PushModalAsync(detailPage);
        }
    }
}
