/*
 * Drives the phone app through the PhoneApp helpers to check the branches the other tests rely on.
 * It covers the licensing page's texts and buttons for each LicenceStatus, the Cancel, Close and
 * delete paths of the fiscal code, brand, device and alert popups, and the translate markup
 * extension. Each test starts from Start or StartMain, which reset AppSettings in a new temporary
 * folder. Popups are reached by waiting on the modal stack with Modal and NoModal, or by invoking
 * private code-behind handlers by name with Handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AltaVo.Models;
using FiscalNetMd.Bindings;
using FiscalNetMd.CustomControls;
using FiscalNetMd.Language;
using FiscalNetMd.Models;
using FiscalNetMd.PopUps;
using FiscalNetMd.Utils;
using FiscalNetMd.ViewModels;
using FiscalNetMd.Views;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;
using static FiscalNetMd.Tests.Phone.PhoneApp;

namespace FiscalNetMd.Tests.Phone
{
    /// <summary>What the jobs rest on: each licence status, the popups' Cancel, the translate extension.</summary>
    public class BranchTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so the web server
        /// of each launch is disposed before the next test launches its own.
        /// </summary>
        public void Dispose() => Stop();

        /// <summary>
        /// Each row gives the status, the resource key of the expected title, the resource key of
        /// the expected message, and whether Activate and Next are shown. The last flag marks the
        /// statuses for which app.MainPage is expected to be a MainPage once the licensing page is
        /// set, so the button checks are skipped. For example, ValidLicenseInSubscription expects
        /// ActiveLicense and a switch to MainPage. The Under10Days status keeps the licensing page,
        /// with Next shown and Activate hidden.
        /// </summary>
        [Theory]
        [InlineData(LicenceStatus.InTrial, "TrialLicens", "InTrial", true, true, false)]
        [InlineData(LicenceStatus.TrialExpired, "ExpiredLicense", "TrialExpired", true, false, false)]
        [InlineData(LicenceStatus.ValidLicenseInSubscription, "ActiveLicense", "ValidLicenseInSubscription", false, true, true)]
        [InlineData(LicenceStatus.ValidLicenseInSubscriptionUnder10Days, "ActiveLicense", "ValidLicenseInSubscriptionUnder10Days", false, true, false)]
        [InlineData(LicenceStatus.ValidLicenseNoSubscription, "ActiveLicense", "ValidLicenseNoSubscription", false, true, true)]
        [InlineData(LicenceStatus.ValidLicenseOutOfSubscription, "ExpiredLicense", "ValidLicenseOutOfSubscription", true, true, false)]
        [InlineData(LicenceStatus.InvalidLicense, "Error", "InvalidLicense", true, false, false)]
        [InlineData(LicenceStatus.InvalidLicenseChangedIdentifier, "Error", "InvalidLicenseChangedIdentifier", true, false, false)]
        [InlineData(LicenceStatus.InvalidLicenseChangedFiscalCode, "Error", "InvalidLicenseChangedFiscalCode", true, false, false)]
        [InlineData(LicenceStatus.ErrorOnRetrievingLicense, "Error", "ErrorOnRetrievingLicense", true, false, false)]
        [InlineData(LicenceStatus.LockedDevice, "Error", "LockedDevice", true, false, false)]
        [InlineData(LicenceStatus.LockedAccount, "Error", "LockedAccount", true, false, false)]
        public async Task EachLicenceStatus_HasItsTextAndButtons(LicenceStatus status, string title, string message, bool activate, bool next, bool toMainPage)
        {
            var app = await Start();
            // ZileRamase is 5, so the message check below can put 5 in place of the days
            // placeholder.
            var info = new LicenseInfo { Status = status, ZileRamase = 5, InfoDistribuitor = "Distribuitor", ObservatiiEroare = "Observatie" };
            var page = new LicensingPage(info, NextVisible: true, UpdateVisible: true);
            var licence = (LicenseBinding)page.BindingContext;
            app.MainPage = page;
            // The Error title is a format string, so it is filled with an empty argument before
            // comparing; the other titles are looked up by key.
            Assert.Equal(title == "Error" ? string.Format(AppResource.Error, "") : AppResource.ResourceManager.GetString(title), licence.Status);
            // StartsWith lets the binding add text after the resource message; both placeholder
            // spellings, {0} and %ZILE%, are replaced with the 5 days set above.
            Assert.StartsWith(AppResource.ResourceManager.GetString(message).Replace("{0}", "5").Replace("%ZILE%", "5"), licence.Message);
            // The page is expected to store the status it was given in AppSettings.LicenseStatus.
            Assert.Equal(status, AppSettings.LicenseStatus);
            // For the statuses that go straight on to the main page, the licensing page's buttons
            // are not checked.
            if (toMainPage)
            {
                Assert.IsType<MainPage>(app.MainPage);
                return;
            }
            Assert.Same(page, app.MainPage);
            Assert.Equal(activate, Named<Button>(page, "Btn_Activate").IsVisible);
            Assert.Equal(next, Named<Button>(page, "Btn_Next").IsVisible);
            // Close is expected to be hidden for every status that stays on the licensing page.
            Assert.False(Named<Button>(page, "Close").IsVisible);
        }

        /// <summary>
        /// Three ways out of the fiscal code popup are tried in turn, and each must leave the entry
        /// empty: the delete button bound to the entry, the close button bound to the popup, and
        /// the Cancel handler.
        /// </summary>
        [Fact]
        public async Task FiscalCodePopup_CancelCloseAndDelete_EmptyTheEntry()
        {
            var app = await Start();
            var page = app.MainPage;
            var popup = Named<ContentView>(page, "FiscalCodePopup");
            var entry = Named<CustomEntry>(page, "FiscalCodeEntry");
            Handler(page, "Btn_NewAmef_Clicked");
            entry.Text = "RO1";
            // The delete SfButton is found by its CommandParameter being the entry itself; Single
            // fails the test if there is none or more than one.
            Descendants(popup).OfType<SfButton>().Single(b => b.CommandParameter == entry).SendClicked();
            Assert.Equal("", entry.Text);
            entry.Text = "RO2";
            // The close Button is the one whose CommandParameter is the popup view; it must hide
            // the popup as well as clear the text.
            Descendants(popup).OfType<Button>().Single(b => b.CommandParameter == popup).SendClicked();
            Assert.False(popup.IsVisible);
            Assert.Equal("", entry.Text);
            // The popup is reopened before the Cancel handler runs, so that hiding it is a change
            // the assertion can see.
            Handler(page, "Btn_NewAmef_Clicked");
            entry.Text = "RO3";
            Handler(page, "FiscalCodeCancel_Btn_Clicked");
            Assert.False(popup.IsVisible);
            Assert.Equal("", entry.Text);
        }

        /// <summary>
        /// The AmefConfigBinding here is a fresh one that no page uses, yet its commands open
        /// popups on the app's modal stack. Cancelling them leaves Brand and Adress at their
        /// SelectBrand and SelectDevice texts.
        /// </summary>
        [Fact]
        public async Task BrandAndDevicePopups_Cancel_KeepTheChoices()
        {
            // StartMain(false) reaches MainPage without a driver, so no device server is needed.
            var app = await StartMain(false);
            var settings = new AmefConfigBinding();
            settings.SelectAmef.Execute(null);
            Click(await Modal<BrandPopUp>(app), "Btn_Cancel");
            await NoModal(app);
            Assert.Equal(AppResource.SelectBrand, settings.Brand);
            // Protocol is set to Lan so that SelectDevice opens the address prompt; with Bluetooth
            // an alert opens instead, as Device_WithBluetoothOff_ShowsTheAlert checks.
            settings.Protocol = "Lan";
            settings.SelectDevice.Execute(null);
            Click(await Modal<PropmptPopUp>(app), "Btn_Cancel");
            await NoModal(app);
            Assert.Equal(AppResource.SelectDevice, settings.Adress);
        }

        /// <summary>
        /// The alert is opened twice and closed once with each button; the task from DiscplayAlert
        /// is expected to complete with true only for Btn_Ok.
        /// </summary>
        [Fact]
        public async Task DiscplayAlert_ClosesAndReturnsTheButtonPressed()
        {
            var app = await Start();
            foreach (var button in new[] { "Btn_Cancel", "Btn_Ok" })
            {
                // The task is kept without being awaited and read only after the click, since its
                // result is the button pressed.
                var answer = AppMethods.DiscplayAlert("settings.png", "Titlu", "Mesaj", AppResource.Alert_Btn_No, AppResource.Alert_Btn_Yes);
                var alert = await Modal<AlertPopUp>(app);
                // A Cancel text was passed, so Btn_Cancel must be visible.
                Assert.True(Named<Button>(alert, "Btn_Cancel").IsVisible);
                Assert.Contains("Mesaj", Texts(alert));
                Click(alert, button);
                Assert.Equal(button == "Btn_Ok", await answer);
                await NoModal(app);
            }
        }

        /// <summary>
        /// Known keys give their Romanian text, an unknown key comes back unchanged, and a null key
        /// gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("SelectBrand", "Selectati marca")]
        [InlineData("Prompt_Cancel", "Anuleaza")]
        [InlineData("NuExista", "NuExista")]
        [InlineData(null, "")]
        public void Translate_GivesTheRomanianTextOfAKey(string key, string text)
        {
            // ProvideValue gets a null service provider, so the lookup must work without one.
            Assert.Equal(text, new TranslateExtension { Text = key }.ProvideValue(null));
        }

        [Fact]
        public async Task Translate_FillsThePagesTexts()
        {
            // The app is launched first. The popup below is then built without being shown, and
            // its labels and Cancel button must already carry the AppResource texts.
            await Start();
            var brand = new BrandPopUp(new AmefConfigBinding());
            Assert.Contains(AppResource.SelectBrand, Texts(brand));
            Assert.Equal(AppResource.Prompt_Cancel, Named<Button>(brand, "Btn_Cancel").Text);
        }
    }
}
