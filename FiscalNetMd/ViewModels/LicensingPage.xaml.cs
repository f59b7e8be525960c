/*
 * Shows the app's license state and lets the user activate or update the app. The constructor
 * binds a LicenseBinding built from the LicenseInfo and decides which buttons start visible. Each
 * time the page appears, LicenseMessage copies the status into AppSettings.LicenseStatus and
 * adjusts the buttons, or moves straight to MainPage when the license is valid. Activation sends a
 * fiscal code, read from the fiscal driver or typed into the in-page popup, to
 * AppMethods.ActivareAplicatieCui, and opens LoadingPage when the answer equals
 * AppResource.AppActivated. The update check compares the published package version with the
 * installed one, then downloads the package and installs it through the platform IUpdate service.
 */
using FiscalNetMd.Bindings;
using FiscalNetMd.CustomControls;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Language;
using FiscalNetMd.Models;
using FiscalNetMd.PopUps;
using FiscalNetMd.Views;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AltaVo;
using AltaVo.Models;
using FiscalNetMd;
using FiscalNetMd.Utils;
using System.Net.Http;


namespace FiscalNetMd.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensingPage : ContentPage
    {
        private LicenseBinding binding;
        /// <summary>
        /// Starts as AppSettings.Identificator and AppSettings.IdAplicatie joined by a dash, read
        /// once when the page is constructed.
        /// </summary>
        public string deviceId = AppSettings.Identificator + "-" + AppSettings.IdAplicatie;
        public string status = "";
        public string message = "";
        /// <summary>
        /// The setters of DeviceId, Status and Message raise property change on the page itself,
        /// while the page's BindingContext is the LicenseBinding.
        /// </summary>
        public string DeviceId
        {
            get { return deviceId; }
            set
            {
                deviceId = value;
                OnPropertyChanged("DeviceId");
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        LicenseInfo Info;
        /// <summary>
        /// The three flags give the starting visibility of Close, Btn_CheckUpdate and Btn_Next.
        /// LicenseMessage can still hide Next later, when the page appears.
        /// </summary>
        public LicensingPage(LicenseInfo licenseInfo, bool NextVisible = false, bool UpdateVisible = false, bool CloseVisible = false)
        {
            InitializeComponent();
            binding = new LicenseBinding(licenseInfo);
            BindingContext = binding;
            Version_Lbl.Text = "FiscalNet v" + VersionTracking.CurrentVersion;
            Info = licenseInfo;
            Close.IsVisible = CloseVisible;
            Btn_CheckUpdate.IsVisible = UpdateVisible;
            Btn_Next.IsVisible = NextVisible;
            // With no days left, Next stays hidden whatever NextVisible asked for.
            if (licenseInfo.ZileRamase == 0)
            {
                Btn_Next.IsVisible = false;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LicenseMessage();
        }
        /// <summary>
        /// Runs on every OnAppearing, so the status is pushed to AppSettings.LicenseStatus again
        /// each time. Expired, invalid, error and locked states hide Next, overriding the
        /// constructor flag. InTrial, the under-10-days state and OutOfSubscription leave Next as
        /// the constructor set it. Statuses with no case change nothing.
        /// </summary>
        private async void LicenseMessage()
        {
            var info = Info;
            AppSettings.LicenseStatus = Info.Status;
            switch (info.Status)
            {
                case LicenceStatus.InTrial:
                    Btn_Activate.IsVisible = true;
                    break;
                case LicenceStatus.TrialExpired:
                    Btn_Activate.IsVisible = true;
                    Btn_Next.IsVisible = false;
                    break;
                case LicenceStatus.ValidLicenseInSubscription:
                    // Replaces the whole main page, so for these two statuses this page is left as
                    // soon as it appears; the button change after it happens on a page that is no
                    // longer shown.
                    Application.Current.MainPage = new MainPage();
                    Btn_Activate.IsVisible = false;
                    break;
                case LicenceStatus.ValidLicenseInSubscriptionUnder10Days:
                    Btn_Activate.IsVisible = false;
                    break;
                case LicenceStatus.ValidLicenseNoSubscription:
                    Application.Current.MainPage = new MainPage();
                    Btn_Activate.IsVisible = false;
                    break;
                case LicenceStatus.ValidLicenseOutOfSubscription:
                    Btn_Activate.IsVisible = true;
                    break;
                case LicenceStatus.InvalidLicense:
                    Btn_Activate.IsVisible = true;
                    Btn_Next.IsVisible = false;
                    break;
                case LicenceStatus.InvalidLicenseChangedIdentifier:
                    Btn_Activate.IsVisible = true;
                    Btn_Next.IsVisible = false;
                    break;
                case LicenceStatus.InvalidLicenseChangedFiscalCode:
                    Btn_Activate.IsVisible = true;
                    Btn_Next.IsVisible = false;
                    break;
                case LicenceStatus.ErrorOnRetrievingLicense:
                    Btn_Activate.IsVisible = true;
                    Btn_Next.IsVisible = false;
                    break;
                case LicenceStatus.LockedDevice:
                    Btn_Activate.IsVisible = true;
                    Btn_Next.IsVisible = false;
                    break;
                case LicenceStatus.LockedAccount:
                    Btn_Activate.IsVisible = true;
                    Btn_Next.IsVisible = false;
                    break;
                default:
                    break;
            }
        }

        private async void Btn_Activate_Clicked(object sender, EventArgs e)
        {
            string rezult = "";
            // 3 is FiscalDevice.InfoFiscalCode, so the driver is asked for the fiscal code of the
            // connected device.
            var testDriver = await AppSettings.FiscalDriver.TestDriver(3);
            // Strips the "CIF:" prefix and the spaces around it, so a result such as "CIF: 1234"
            // becomes "1234" before it is sent.
            string cif = testDriver.ResultInfo.Replace("CIF:", "").Trim();
            rezult = await AppMethods.ActivareAplicatieCui(cif);
            FiscalCodeEntry.Text = "";
            FiscalCodePopup.IsVisible = false;
            // Success is recognised only by an exact match with the localized AppActivated text.
            // Any other returned string is taken as an error message and shown to the user.
            if (rezult == AppResource.AppActivated)
            {
                Application.Current.MainPage = new LoadingPage();
               
            }
            else
            {
                await AppMethods.DiscplayAlert("settings.png", AppResource.Alert_Title_Atention, rezult, AppResource.OK);
            }

        }
        private void Btn_Next_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new MainPage();
        }
        private void Btn_FiscalCodeDelete_Clicked(object sender, EventArgs e)
        {
            ((sender as SfButton).CommandParameter as CustomEntry).Text = "";
        }
        private void FiscalCodeCancel_Btn_Clicked(object sender, EventArgs e)
        {
            FiscalCodeEntry.Text = "";
            FiscalCodePopup.IsVisible = false;
        }

        /// <summary>
        /// Activates with the code typed in the popup. The popup is cleared and closed before the
        /// answer is checked.
        /// </summary>
        private async void FiscalCodeAdd_Btn_Clicked(object sender, EventArgs e)
        {
            string rezult = "";
            // With an empty entry no activation is requested, and rezult keeps its initial empty
            // value for the comparison below.
            if (!string.IsNullOrEmpty(FiscalCodeEntry.Text))
                rezult = await AppMethods.ActivareAplicatieCui(FiscalCodeEntry.Text);
            FiscalCodeEntry.Text = "";
            FiscalCodePopup.IsVisible = false;
            if (rezult == AppResource.AppActivated)
            {
                Application.Current.MainPage = new LoadingPage();
                
            }
            else
            {
                // Failures go to the in-page AlertPopup, not to the system alert used by
                // Btn_Activate_Clicked.
                ShowAlert(AppResource.Atention, rezult, AppResource.OK);
            }
        }

        private async void FiscalCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as CustomEntry;
            // Only the last character of the new text is checked. For example, typing "RO12"
            // passes at every step because its last character is always allowed. Clearing the
            // entry gives the default '\0', which reaches the else branch but is let through by
            // the emptiness test.
            char letter = e.NewTextValue.ToCharArray().LastOrDefault();
            string OldValue = e.OldTextValue;

            if (letter == 'R' || letter == 'O' || letter == '0' || letter == '1' || letter == '2' || letter == '3' || letter == '4' || letter == '5' || letter == '6' || letter == '7' || letter == '8' || letter == '9')
            {
                return;
            }
            else
            {
                if (!string.IsNullOrEmpty(e.NewTextValue))
                {
                    await DisplayAlert(AppResource.Alert_Title_Atention, AppResource.IcorectCharacter, AppResource.OK);
                    // Restoring the old text raises TextChanged again, and the restored text's
                    // last character is checked the same way.
                    entry.Text = OldValue;
                }
            }
        }
        /// <summary>
        /// Two-button form of the in-page alert: it shows the cancel button. Neither form returns
        /// which button was pressed; both buttons only hide AlertPopup.
        /// </summary>
        void ShowAlert(string Title, string Message, string Ok, string Cancel)
        {
            AlertTitle.Text = Title;
            AlertMessage.Text = Message;
            AlertCancel_Btn.IsVisible = true;
            AlertCancel_Btn.Text = Cancel;
            AlertOk_Btn.Text = Ok;
            AlertPopup.IsVisible = true;
        }
        /// <summary>
        /// One-button form: the cancel button left visible by the two-button form is hidden again.
        /// </summary>
        void ShowAlert(string Title, string Message, string Ok)
        {
            AlertTitle.Text = Title;
            AlertMessage.Text = Message;
            AlertCancel_Btn.IsVisible = false;
            AlertOk_Btn.Text = Ok;
            AlertPopup.IsVisible = true;
        }

        /// <summary>
        /// Hides whichever view the button passes as its CommandParameter, then clears the fiscal
        /// code entry.
        /// </summary>
        private void ClosePopup_FiscalCode_Clicked(object sender, EventArgs e)
        {
            ((sender as Button).CommandParameter as ContentView).IsVisible = false;
            FiscalCodeEntry.Text = "";
        }
        private void AddRo_FiscalCode(object sender, EventArgs e)
        {
        }
        private void AlertOk_Btn_Clicked(object sender, EventArgs e)
        {
            AlertPopup.IsVisible = false;
        }

        private void AlertCancel_Btn_Clicked(object sender, EventArgs e)
        {
            AlertPopup.IsVisible = false;
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Any exception from popping the modal page is reported to App Center Crashes
                // instead of being thrown.
                await Navigation.PopModalAsync();

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            
        }

        

        private async void Btn_CheckUpdate_Clicked(object sender, EventArgs e)
        {
            var PopupPage = new ActivityPopup();
            // The busy popup is pushed without awaiting it. The 50 ms delay gives it time to show
            // before Update starts, and it is popped again once Update ends.
            Application.Current.MainPage.Navigation.PushModalAsync(PopupPage, false);
            await Task.Delay(50);
            await Update();
            Application.Current.MainPage.Navigation.PopModalAsync(false);           
            
        }
        private async Task Update()
        {
            // Without internet access the check stops and shows the no-network alert.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                PackageInfo Package = await AppMethods.CheckUpdateStandalone();
                if (Package != null)
                {
                    string current_Version = "V" + VersionTracking.CurrentVersion;
                    // Package.Version holds the version and a flag separated by '^'. For example,
                    // "1.4.2^1" gives new_Version "V1.4.2" and flag "1".
                    string new_Version = "V" + Package.Version.Split('^')[0];
                    bool response = false;

                    // Flag "1" means the update is mandatory: when the versions differ the user is
                    // only told, then the package is downloaded and installed without being asked,
                    // and the method returns. When the versions are equal it falls through to the
                    // checks below.
                    if (Package.Version.Split('^')[1] == "1")
                    {
                        if (current_Version != new_Version)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResource.Alert_Update_Title, AppResource.MandatoryUpdate.Replace("%vers1%", current_Version).Replace("%vers2%", new_Version), AppResource.OK);
                            response = false;
                            
                            await System.Threading.Tasks.Task.Delay(50);

                            try
                            {
                                // Any exception from the download is reported to App Center and
                                // leaves response false, so the update error alert is shown. The
                                // install below looks for the package under
                                // AppSettings.UpdateFolder.
                                response = await AppMethods.DownloadAsync("https://downloads.example/app/FiscalNet/" + AppSettings.DownloadUrlExtension + "/com.fendedex.fiscalnet.apk", "FiscalNet.apk");
                            }
                            catch (Exception ex)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                            }

                            if (response)
                            {
                                IUpdate a = DependencyService.Get<IUpdate>();
                                try
                                {
                                    FileInfo fi = new FileInfo(AppSettings.UpdateFolder + "/FiscalNet.apk");
                                    try
                                    {
                                        // The install is handed to the platform implementation of
                                        // IUpdate, taken from the DependencyService.
                                        a.Update(AppSettings.UpdateFolder + "/FiscalNet.apk");
                                    }
                                    catch (Exception ex)
                                    {
                                        await Application.Current.MainPage.DisplayAlert("alert", ex.Message, "ok");
                                    }


                                }
                                catch (Exception ex)
                                {
                                    await Application.Current.MainPage.DisplayAlert("alert", ex.Message, "ok");
                                }


                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResource.Alert_Update_Title, AppResource.UpdateError.Replace("%vers2%", new_Version), AppResource.OK);
                            }
                            return;
                        }
                    }

                    // When the versions match, the no-new-version alert is skipped while
                    // LoadingPage is the main page, so the check stays silent there.
                    if (current_Version == new_Version)
                    {
                        if (Application.Current.MainPage.GetType() == typeof(LoadingPage)) return;
                        await Application.Current.MainPage.DisplayAlert(AppResource.Alert_NoNewVer_Title, AppResource.Alert_NoNewVer_Message.Replace("%vers1%", current_Version).Replace("%vers2%", new_Version), AppResource.OK);
                        return;
                    }

                    // For an optional update, the package is downloaded only after the user
                    // presses Yes.
                    response = await Application.Current.MainPage.DisplayAlert(AppResource.Alert_Update_Title, AppResource.Alert_Update_Message.Replace("%vers1%", current_Version).Replace("%vers2%", new_Version), AppResource.Alert_Btn_Yes, AppResource.Alert_Btn_No);
                    if (response)
                    {
                        await System.Threading.Tasks.Task.Delay(500);
                        response = false;

                        try
                        {
                            response = await AppMethods.DownloadAsync("https://downloads.example/app/FiscalNet/" + AppSettings.DownloadUrlExtension + "/com.fendedex.fiscalnet.apk", "FiscalNet.apk");
                        }
                        catch (Exception ex)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        }

                        if (response)
                        {
                            IUpdate a = DependencyService.Get<IUpdate>();
                            try
                            {
                                FileInfo fi = new FileInfo(AppSettings.UpdateFolder + "/FiscalNet.apk");
                                try
                                {
                                    a.Update(AppSettings.UpdateFolder + "/FiscalNet.apk");
                                }
                                catch(Exception ex)
                                {
                                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                                    await Application.Current.MainPage.DisplayAlert("alert", ex.Message, "ok");
                                }
                            }
                            catch (Exception ex)
                            {
                                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "ok");
                            }


                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResource.Alert_Update_Title, AppResource.UpdateError.Replace("%vers2%", new_Version), AppResource.OK);
                        }
                        
                        // Reached after the FiscalNet install attempt, and only when its download
                        // succeeded.
                        if (response)
                        {
                            IUpdate a = DependencyService.Get<IUpdate>();
                            try
                            {
                                FileInfo fi = new FileInfo(AppSettings.UpdateFolder + "/MicroInventar.apk");
                                try
                                {
                                    // This package is never downloaded here; it is installed only
                                    // when it is there.
                                    if (fi.Exists)
                                    {
                                        a.Update(AppSettings.UpdateFolder + "/MicroInventar.apk");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                                }
                            }
                            catch (Exception ex)
                            {
                                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "ok");
                            }
                        }

                    }

                }


            }

            else
            {
                await DisplayAlert(AppResource.Atention, AppResource.NoNetworkConnection, AppResource.OK);
            }
        }

        /// <summary>
        /// Opens the popup where the fiscal code is typed; its add button leads to
        /// FiscalCodeAdd_Btn_Clicked.
        /// </summary>
        private void Btn_NewAmef_Clicked(object sender, EventArgs e)
        {
            FiscalCodePopup.IsVisible = true;
        }
    }
}
