/*
 * Turns a license check result into display text for a bound view. The constructor takes an
 * optional LicenseInfo, and LicenseMessage fetches one from AppMethods.StatusLicenta when none was
 * given. LicenseMessage then maps the info's status to a localized Status heading, a Message body
 * and the IsLicense flag, and fills DeviceId from two app settings. For three of the valid-license
 * statuses it also swaps the app's main page for a new MainPage when the licensing page is the
 * current root. Bound properties notify through OnPropertyChanged.
 */
using System;
using System.Threading.Tasks;
using AltaVo.Models;
using FiscalNetMd.Language;
using FiscalNetMd.Models;
using FiscalNetMd.Utils;
using FiscalNetMd.ViewModels;
using FiscalNetMd.Views;
using Xamarin.Forms;

namespace FiscalNetMd.Bindings
{
    public class LicenseBinding : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the status; when it is null, the first check fetches it and stores it here.
        /// </summary>
        LicenseInfo Info;

        public string deviceId = "";
        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value;OnPropertyChanged("DeviceId"); }
        }

        public string status = "";
        public string Status
        {
            get { return status; }
            set { status = value;OnPropertyChanged("Status"); }
        }
        public string message = "";

        public string Message
        {
            get { return message; }
            set { message = value;OnPropertyChanged("Message"); }
        }
        /// <summary>
        /// Plain auto-property, so assigning it raises no PropertyChanged. It is set to true for
        /// InTrial and ValidLicenseInSubscriptionUnder10Days, to false for the expired, invalid,
        /// error and locked statuses, and left as it was for the other two valid statuses.
        /// </summary>
        public bool IsLicense { get; set; }
        public LicenseBinding(LicenseInfo info)
        {
            Info = info;
            // Check is not awaited. With a supplied info, LicenseMessage reaches no await, so
            // every property is set before the constructor returns. With null info they are set
            // after StatusLicenta completes, and bindings learn of them through PropertyChanged.
            Check();
        }

       /// <summary>
       /// async void wrapper that lets the constructor start the check; the returned text is
       /// discarded because the result reaches the view through Message.
       /// </summary>
       async void Check()
        {
            await LicenseMessage();

        }

      /// <summary>
      /// Returns the same text it assigns to Message.
      /// </summary>
      private async Task<String> LicenseMessage()
        {
          if(Info==null)
            Info = await AppMethods.StatusLicenta();
            String text = "";
            LicenseInfo l = Info;
            // Joined with a hyphen, for example Identificator "A" and IdAplicatie "7" give "A-7".
            DeviceId = AppSettings.Identificator + "-" + AppSettings.IdAplicatie;
            switch (l.Status)
            {
                case LicenceStatus.InTrial:
                    // The trial text's "{0}" slot is filled by plain string replacement, not
                    // string.Format. "n0" prints the remaining days with no decimals and the
                    // culture's group separator, so 1500 becomes "1,500" in an English culture.
                    text = AppResource.InTrial.Replace("{0}", l.ZileRamase.ToString("n0"));
                    Status = AppResource.TrialLicens;
                    IsLicense = true;
                    break;
                case LicenceStatus.TrialExpired:
                    IsLicense = false;
                    text = AppResource.TrialExpired;
                    Status = AppResource.ExpiredLicense;
                    break;
                case LicenceStatus.ValidLicenseInSubscription:
                    // Subscription texts use a "%ZILE%" placeholder for the remaining days rather
                    // than "{0}".
                    text = AppResource.ValidLicenseInSubscription.Replace("%ZILE%", l.ZileRamase.ToString("n0"));
                    Status = AppResource.ActiveLicense;
                    // Leaves the licensing screen for the main page only when it is the current
                    // root page; any other current page is kept.
                    if(Application.Current.MainPage.GetType()==typeof(LicensingPage))
                    Application.Current.MainPage =new MainPage();
                    break;
                case LicenceStatus.ValidLicenseInSubscriptionUnder10Days:
                    Status = AppResource.ActiveLicense;
                    IsLicense = true;
                    text = AppResource.ValidLicenseInSubscriptionUnder10Days.Replace("%ZILE%", l.ZileRamase.ToString("n0"));
                    text += System.Environment.NewLine + l.InfoDistribuitor;
                    if (Application.Current.MainPage.GetType() == typeof(LicensingPage))
                        Application.Current.MainPage = new MainPage();
                    break;
                case LicenceStatus.ValidLicenseNoSubscription:
                    Status = AppResource.ActiveLicense;
                    text = AppResource.ValidLicenseNoSubscription;
                    if (Application.Current.MainPage.GetType() == typeof(LicensingPage))
                        Application.Current.MainPage = new MainPage();
                    break;
                case LicenceStatus.ValidLicenseOutOfSubscription:
                    Status = AppResource.ExpiredLicense;
                    IsLicense = false;
                    text = AppResource.ValidLicenseOutOfSubscription;
                    text += System.Environment.NewLine + l.InfoDistribuitor;
                    break;

                case LicenceStatus.InvalidLicense:
                    // Error is a format string whose slot is filled with an empty string, so every
                    // error status shows only its fixed wording.
                    Status = string.Format(AppResource.Error, "");
                    IsLicense = false;
                    text = AppResource.InvalidLicense;
                    break;
                case LicenceStatus.InvalidLicenseChangedIdentifier:
                    Status = string.Format(AppResource.Error, "");
                    IsLicense = false;
                    text = AppResource.InvalidLicenseChangedIdentifier;
                    text += System.Environment.NewLine + l.InfoDistribuitor;
                    break;
                case LicenceStatus.InvalidLicenseChangedFiscalCode:
                    Status = string.Format(AppResource.Error, "");
                    IsLicense = false;
                    text = AppResource.InvalidLicenseChangedFiscalCode;
                    text += System.Environment.NewLine + l.InfoDistribuitor;
                    break;
                case LicenceStatus.ErrorOnRetrievingLicense:
                    Status = string.Format(AppResource.Error, "");
                    IsLicense = false;
                    text = AppResource.ErrorOnRetrievingLicense;
                    // Retrieval errors append the info's error remarks instead of the distributor
                    // details used by the locked and changed-identity cases.
                    text += System.Environment.NewLine + l.ObservatiiEroare;
                    break;
                case LicenceStatus.LockedDevice:
                    Status = string.Format(AppResource.Error, "");
                    IsLicense = false;
                    text = AppResource.LockedDevice;
                    text += System.Environment.NewLine + l.InfoDistribuitor;
                    break;
                case LicenceStatus.LockedAccount:
                    Status = string.Format(AppResource.Error, "");
                    IsLicense = false;
                    text = AppResource.LockedAccount;
                    text += System.Environment.NewLine + l.InfoDistribuitor;
                    break;
            }
            // A status with no matching case leaves text empty, so Message is cleared while Status
            // keeps its previous value.
            Message = text;
            return text;
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // With no subscribers there is nothing to notify. Every setter passes its name
            // explicitly, so the CallerMemberName default is not relied on.
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
