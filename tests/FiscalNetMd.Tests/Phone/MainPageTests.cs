/*
 * Tests the main page's tab bar, the settings flow, and the home tiles. The settings flow picks a
 * brand, protocol and device and then tests the connection. The home tiles send commands to the
 * Tremol device server that Device() starts on port 8000. Tabs and Settings read MainPageBinding
 * from the page's BindingContext and switch tabs through its PageChange command, and Shown returns
 * whichever view fills the middle row. Tests that need the device open it in a using block so its
 * server is disposed at the end. The long Until timeouts cover connection attempts that have to
 * succeed or fail.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.XamarinForms.Editors;
using FiscalNetMd.Bindings;
using FiscalNetMd.Language;
using FiscalNetMd.PopUps;
using FiscalNetMd.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xunit;
using static FiscalNetMd.Tests.Phone.PhoneApp;

namespace FiscalNetMd.Tests.Phone
{
    /// <summary>The main page: its tabs, the settings view and the home tiles, against the device stand-in.</summary>
    public class MainPageTests : IDisposable
    {
        public void Dispose() => Stop();

        /// <summary>
        /// The binding is read anew on each call, so it follows whatever MainPage the app shows at
        /// that moment.
        /// </summary>
        static MainPageBinding Tabs(App app) => (MainPageBinding)app.MainPage.BindingContext;

        /// <summary>
        /// Executes PageChange with the second tab, then returns the binding of the settings view
        /// now shown, so the commands the tests run are the ones that view uses.
        /// </summary>
        static async Task<AmefConfigBinding> Settings(App app)
        {
            Tabs(app).PageChange.Execute(Tabs(app).Pages[1]);
            return (AmefConfigBinding)((SettingView)Shown(app)).BindingContext;
        }

        [Fact]
        public async Task Tabs_SwapTheViewAndTheIcons()
        {
            var app = await StartMain(false);
            var tabs = Tabs(app);
            // Only the selected tab carries an Active icon; after each change the other tabs are
            // expected to show their Inactive names.
            Assert.Equal("HomeIconActive.png", tabs.Pages[0].Icon);
            tabs.PageChange.Execute(tabs.Pages[1]);
            Assert.IsType<SettingView>(Shown(app));
            Assert.Equal(new[] { "HomeIconInactive.png", "SettingActive.png", "LogInactive.png" }, tabs.Pages.Select(p => p.Icon));
            tabs.PageChange.Execute(tabs.Pages[2]);
            Assert.IsType<LogView>(Shown(app));
            Assert.Equal(new[] { "HomeIconInactive.png", "SettingInactive.png", "LogActive.png" }, tabs.Pages.Select(p => p.Icon));
            tabs.PageChange.Execute(tabs.Pages[0]);
            Assert.IsType<HomeView>(Shown(app));
            Assert.Equal("HomeIconActive.png", tabs.Pages[0].Icon);
        }

        /// <summary>
        /// Walks the whole settings path: the brand from the list, then the protocol, then the
        /// address typed in the prompt, then Save and Test against the running device.
        /// </summary>
        [Fact]
        public async Task Settings_BrandProtocolDevice_SaveAndTest_ShowSerialCifApi_CloseShowsConnected()
        {
            var app = await StartMain(false);
            var settings = await Settings(app);
            settings.SelectAmef.Execute(null);
            // Tap runs the tap command of row 0, the first entry of BrandList, which the test
            // expects to be Tremol.
            Tap(Named<SfListView>(await Modal<BrandPopUp>(app), "BrandList"), 0);
            await NoModal(app);
            Assert.Equal("Tremol", settings.Brand);
            // Choosing Tremol fills ProtocolList with two entries, so row 1, tapped below, is Lan.
            Assert.Equal(new[] { "Bluetooth", "Lan" }, settings.ProtocolList.Select(p => p.Name));
            settings.SelectProtocol.Execute(null);
            Tap(Named<SfListView>(await Modal<ProtocolPopUp>(app), "ProtocolList"), 1);
            await NoModal(app);
            Assert.Equal("Lan", settings.Protocol);
            settings.SelectDevice.Execute(null);
            var prompt = await Modal<PropmptPopUp>(app);
            // The address matches the local machine, where Device() listens on port 8000.
            Named<TextEdit>(prompt, "ValueEntry").Text = "127.0.0.1";
            Click(prompt, "Btn_Ok");
            await NoModal(app);
            Assert.Equal("127.0.0.1", settings.Adress);
            Assert.Contains("Tremol", Texts(Shown(app)));
            // The device starts only after the address is saved, and it is disposed when the block
            // ends.
            using (Device())
            {
                settings.TestDevice.Execute(null);
                var connection = await Modal<ConnectionPopup>(app);
                // Connected becomes visible once the test over Lan succeeds; up to 30 seconds are
                // allowed.
                await Until(() => Named<Grid>(connection, "Connected").IsVisible, 30000);
                // Only the labels starting with Serie, CIF or API are compared, in order. They
                // must show the serial and fiscal code expected from the device server, and the
                // receipt API address on port 65400.
                Assert.Equal(new[] { "Serie: ZK000001", "CIF: 12345678", "API: 127.0.0.1:65400/api/Receipt" },
                    Texts(connection).Where(t => t != null && (t.StartsWith("Serie") || t.StartsWith("CIF") || t.StartsWith("API"))));
                // A successful test is expected to write MelvavelSettings.xml in the main folder.
                Assert.True(File.Exists(Path.Combine(AppSettings.MainFolder, "MelvavelSettings.xml")));
                Click(connection, "Close_Btn");
                await NoModal(app);
            }
            // After the popup closes, the tab binding must show the device as connected, with its
            // serial.
            Assert.True(Tabs(app).Connected);
            Assert.Equal("ZK000001", Tabs(app).Serial);
        }

        /// <summary>
        /// No device runs at first, so the test must fail and show the Error grid; Retry is then
        /// clicked with the device up.
        /// </summary>
        [Fact]
        public async Task SaveAndTest_WithoutDevice_ShowsTheError_RetryTriesAgain()
        {
            var app = await StartMain(false);
            var settings = await Settings(app);
            // The settings are set on the binding directly instead of through the popups.
            settings.Brand = "Tremol";
            settings.Protocol = "Lan";
            settings.Adress = "127.0.0.1";
            settings.TestDevice.Execute(null);
            var connection = await Modal<ConnectionPopup>(app);
            // Up to 60 seconds are allowed, since the failing connection attempt has to run its
            // course first.
            await Until(() => Named<Grid>(connection, "Error").IsVisible, 60000);
            // ErrorStr must start with the Error format filled with an empty argument, and the
            // same text must appear in a label.
            Assert.StartsWith(string.Format(AppResource.Error, ""), connection.ErrorStr);
            Assert.Contains(connection.ErrorStr, Texts(connection));
            using (Device())
            {
                Click(connection, "Btn_Retry");
                await Until(() => Named<Grid>(connection, "Connected").IsVisible, 30000);
                // A successful retry must hide the Error grid as it shows Connected.
                Assert.False(Named<Grid>(connection, "Error").IsVisible);
                Click(connection, "Close_Btn");
                await NoModal(app);
            }
        }

        [Fact]
        public async Task Device_WithBluetoothOff_ShowsTheAlert()
        {
            var app = await StartMain(false);
            var settings = await Settings(app);
            settings.Protocol = "Bluetooth";
            settings.SelectDevice.Execute(null);
            // With Bluetooth as the protocol, SelectDevice opens the BtNotActive alert instead of
            // the address prompt, and after Ok the address keeps its SelectDevice text.
            var alert = await Modal<AlertPopUp>(app);
            Assert.Equal(AppResource.BtNotActive, alert.MessageString);
            Assert.Contains(AppResource.BtNotActive, Texts(alert));
            Click(alert, "Btn_Ok");
            await NoModal(app);
            Assert.Equal(AppResource.SelectDevice, settings.Adress);
        }

        [Fact]
        public async Task HomeTiles_ReachTheDevice_CashPromptCancelSendsNothing()
        {
            // The device runs for the whole test, before and while the app starts with a driver.
            using (var device = Device())
            {
                var app = await StartMain(true);
                var home = (HomeView)Shown(app);
                // With a driver set, every home tile is expected to be enabled.
                Assert.All(Descendants(home).OfType<SfBorder>(), tile => Assert.True(tile.IsEnabled));
                // Tile calls the named handler, answers the amount prompt when an amount is given,
                // and waits for the command when one is given. It then waits until no modal is
                // left. A null command means nothing is expected to be sent.
                async Task Tile(string handler, string command, string amount = null, string button = "Btn_Ok")
                {
                    Handler(home, handler);
                    if (amount != null)
                    {
                        var prompt = await Modal<PropmptPopUp>(app);
                        Named<TextEdit>(prompt, "ValueEntry").Text = amount;
                        Click(prompt, button);
                    }
                    if (command != null)
                        await Until(() => device.ReceivedCommands().Contains(command));
                    await NoModal(app);
                }
                await Tile("ReportX_Tapped", "|X");
                await Tile("ReportZ_Tapped", "|Z");
                await Tile("CashIn_Tapped", ";1;0   ;0;50.00", "50");
                // This count is taken before the cancelled CashOut; after the half-second wait it
                // must be unchanged, showing that Cancel sent nothing.
                int sent = device.ReceivedCommands().Length;
                await Tile("CashOut_Tapped", null, "10", "Btn_Cancel");
                await Task.Delay(500);
                Assert.Equal(sent, device.ReceivedCommands().Length);
                // The same CashOut confirmed with Ok is expected to send -10.00 for the 10 typed.
                await Tile("CashOut_Tapped", ";1;0   ;0;-10.00", "10");
                await Tile("AnulareBon_Tapped", "9");
                await Tile("InchidereBon_Tapped", "8");
            }
        }

        /// <summary>
        /// Ok is clicked twice and Cancel once on the same prompt. Assert.Single then requires
        /// exactly one copy of the 50.00 command among those received.
        /// </summary>
        [Fact]
        public async Task CashPrompt_OkTappedTwiceThenCancel_SendsTheAmountOnce()
        {
            using (var device = Device())
            {
                var app = await StartMain(true);
                Handler(Shown(app), "CashIn_Tapped");
                var prompt = await Modal<PropmptPopUp>(app);
                Named<TextEdit>(prompt, "ValueEntry").Text = "50";
                Click(prompt, "Btn_Ok");
                Click(prompt, "Btn_Ok");
                Click(prompt, "Btn_Cancel");
                await Until(() => device.ReceivedCommands().Contains(";1;0   ;0;50.00"));
                await NoModal(app);
                Assert.Single(device.ReceivedCommands(), ";1;0   ;0;50.00");
            }
        }

        /// <summary>
        /// Ok is clicked with the amount left empty: the prompt must close, and no command starting
        /// with ;1;0 may reach the device.
        /// </summary>
        [Fact]
        public async Task CashPrompt_OkWithoutAmount_SendsNothing_ClosesTheBusyPopup()
        {
            using (var device = Device())
            {
                var app = await StartMain(true);
                Handler(Shown(app), "CashOut_Tapped");
                Click(await Modal<PropmptPopUp>(app), "Btn_Ok");
                await NoModal(app);
                // The extra half second gives any busy popup opened after the prompt time to
                // appear and close before the modal stack is checked.
                await Task.Delay(500);
                Assert.Empty(app.MainPage.Navigation.ModalStack);
                Assert.DoesNotContain(device.ReceivedCommands(), c => c.StartsWith(";1;0"));
            }
        }

        [Fact]
        public async Task XmlExport_OfLastMonth_WritesTheZipInExport()
        {
            using (Device())
            {
                var app = await StartMain(true);
                Handler(Shown(app), "ExportAnaf_Tapped");
                // The export page opens inside a NavigationPage on the modal stack. Btn_Export,
                // with the page's default period, is expected to write the zip for the previous
                // calendar month.
                var export = (ExportXml)(await Modal<NavigationPage>(app)).CurrentPage;
                Click(export, "Btn_Export");
                // This is day 1 of the previous month. With Day equal to 15, AddDays(-14) lands on
                // day 1 of this month, and AddMonths(-1) moves it to day 1 of the month before.
                var month = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(-1);
                // The file name runs from that first day to the month's last day, found as one
                // month on minus one day, both written as dd-MM-yyyy.
                string zip = Path.Combine(AppSettings.ExportFolder,
                    "XML_Perioada_" + month.ToString("dd-MM-yyyy") + "_" + month.AddMonths(1).AddDays(-1).ToString("dd-MM-yyyy") + ".zip");
                // The wait ends when the zip exists and ActivityPopup is hidden again, so the
                // export has finished before the page is closed.
                await Until(() => File.Exists(zip) && !Named<ContentView>(export, "ActivityPopup").IsVisible, 60000);
                // Calling SfButton_Clicked is expected to close the modal page, as NoModal then
                // checks.
                Handler(export, "SfButton_Clicked");
                await NoModal(app);
            }
        }

        [Fact]
        public async Task PeriodicReports_OpensAndGoesBack()
        {
            var app = await StartMain(false);
            Handler(Shown(app), "Repots_Tapped");
            // The reports page is the current page of the NavigationPage pushed as a modal; its
            // SfButton_Clicked handler must close it again.
            var reports = (await Modal<NavigationPage>(app)).CurrentPage;
            Assert.IsType<ReportsPage>(reports);
            Handler(reports, "SfButton_Clicked");
            await NoModal(app);
        }

        /// <summary>
        /// The test sets IsInit before Next. The home view is then expected to show the licence
        /// panel, with the trial text for 30 days, the count a fresh folder starts with. The label
        /// is awaited because its text may arrive after the view is shown.
        /// </summary>
        [Fact]
        public async Task LicencePanel_WhileTheTrialRuns_ShowsTheDaysLeft()
        {
            var app = await Start();
            AppSettings.IsInit = true;
            Click(app.MainPage, "Btn_Next");
            var home = (HomeView)Shown(app);
            Assert.True(Named<Grid>(home, "LicenseInfo").IsVisible);
            await Until(() => Named<Label>(home, "LicenseLbl").Text == string.Format(AppResource.InTrial, 30));
            Assert.True(Named<SfBorder>(home, "LicenseButton").IsVisible);
        }
    }
}
