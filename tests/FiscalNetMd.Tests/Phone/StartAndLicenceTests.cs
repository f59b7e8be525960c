/*
 * Checks the app's start in an empty folder and the licensing page it lands on. It covers the
 * folders and licence file the start creates, the 30-day trial, and the activation, update check
 * and download paths. Each test launches through Start, which waits up to 30 seconds for a
 * LicensingPage. Tests that need a Tremol device set the Lan settings and call SetSettings in
 * Start's beforeStart hook, between the reset of AppSettings and the launch. The receipt API on
 * port 65400 is also called directly with a WebClient post.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AltaVo.Models;
using FiscalNetMd.Bindings;
using FiscalNetMd.CustomControls;
using FiscalNetMd.Language;
using FiscalNetMd.PopUps;
using FiscalNetMd.ViewModels;
using FiscalNetMd.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static FiscalNetMd.Tests.Phone.PhoneApp;

namespace FiscalNetMd.Tests.Phone
{
    /// <summary>The app's start and its licensing page, on the platform stand-in.</summary>
    public class StartAndLicenceTests : System.IDisposable
    {
        public void Dispose() => Stop();

        /// <summary>
        /// A fresh folder must yield the Export, Update and Log subfolders, MelvavelApp.xml, and a
        /// trial with 30 days left.
        /// </summary>
        [Fact]
        public async Task Start_InEmptyFolder_MakesFoldersAndLicence_ShowsTrialOf30Days()
        {
            var app = await Start();
            foreach (var folder in new[] { "Export", "Update", "Log" })
                Assert.True(Directory.Exists(Path.Combine(AppSettings.MainFolder, folder)), folder);
            Assert.True(File.Exists(Path.Combine(AppSettings.MainFolder, "MelvavelApp.xml")));
            var page = (LicensingPage)app.MainPage;
            var licence = (LicenseBinding)page.BindingContext;
            Assert.Equal(LicenceStatus.InTrial, AppSettings.LicenseStatus);
            Assert.Equal(30, AppSettings.LicenceInfo.ZileRamase);
            // The test expects this device id on the platform it runs on, and checks that it is
            // also shown among the page's labels.
            Assert.Equal("-1021", licence.DeviceId);
            Assert.Contains(AppResource.TrialLicens, Texts(page));
            Assert.Contains(string.Format(AppResource.InTrial, 30), Texts(page));
            Assert.Contains("-1021", Texts(page));
            Assert.True(Named<Button>(page, "Btn_Next").IsVisible);
            Assert.True(Named<Button>(page, "Btn_Activate").IsVisible);
        }

        /// <summary>
        /// EndTrial rewrites the licence file, and a new LoadingPage makes the start run again. The
        /// licence must then be read anew as TrialExpired, with Next hidden. The receipt API object
        /// must be the same one, so a second start does not replace it.
        /// </summary>
        [Fact]
        public async Task LoadingPage_AfterActivation_StartsAgain_ReadsTheLicenceAnew_KeepsTheReceiptApi()
        {
            var app = await Start();
            var first = app.MainPage;
            var server = AppSettings.WebServer;
            // EndTrial comes from the core tests and acts on this app's own MelvavelApp.xml.
            Core.SettingsAndLicenceTests.EndTrial(Path.Combine(AppSettings.MainFolder, "MelvavelApp.xml"));
            app.MainPage = new LoadingPage();
            // Comparing with first makes sure the page waited for is the new licensing page, not
            // the one already shown.
            await Until(() => app.MainPage is LicensingPage && app.MainPage != first);
            Assert.Equal(LicenceStatus.TrialExpired, AppSettings.LicenseStatus);
            Assert.Contains(AppResource.ExpiredLicense, Texts(app.MainPage));
            Assert.False(Named<Button>(app.MainPage, "Btn_Next").IsVisible);
            Assert.Same(server, AppSettings.WebServer);
        }

        [Fact]
        public async Task Next_OpensMainPageWithHome()
        {
            var app = await Start();
            Click(app.MainPage, "Btn_Next");
            Assert.IsType<MainPage>(app.MainPage);
            Assert.IsType<HomeView>(Shown(app));
        }

        /// <summary>
        /// A fiscal code typed with the RO prefix is expected to be stored without it. The refused
        /// activation must close the fiscal code popup and show the in-page alert with the Atention
        /// title, and the page must stay.
        /// </summary>
        [Fact]
        public async Task Activation_WithTypedFiscalCode_IsRefused_AlertOpens_PageStays()
        {
            var app = await Start();
            var page = (LicensingPage)app.MainPage;
            Handler(page, "Btn_NewAmef_Clicked");
            Assert.True(Named<ContentView>(page, "FiscalCodePopup").IsVisible);
            Named<CustomEntry>(page, "FiscalCodeEntry").Text = "RO12345678";
            Handler(page, "FiscalCodeAdd_Btn_Clicked");
            // Up to 60 seconds are allowed for the alert to appear.
            await Until(() => Named<ContentView>(page, "AlertPopup").IsVisible, 60000);
            Assert.Equal(AppResource.Atention, Named<Label>(page, "AlertTitle").Text);
            Assert.False(Named<ContentView>(page, "FiscalCodePopup").IsVisible);
            Assert.Equal("12345678", AppSettings.CodFiscal);
            Click(page, "AlertOk_Btn");
            Assert.False(Named<ContentView>(page, "AlertPopup").IsVisible);
            Assert.Same(page, app.MainPage);
        }

        /// <summary>
        /// Here the fiscal code comes from the device. A command starting with a is expected at the
        /// device server, then a modal AlertPopUp whose Cancel button is hidden.
        /// </summary>
        [Fact]
        public async Task Activation_WithTheDevicesCif_IsRefused_AlertOpens_PageStays()
        {
            using (var device = Device())
            {
                // beforeStart runs after Start resets AppSettings and before the launch, so the
                // Tremol settings and SetSettings take effect first, and FiscalDriver is expected
                // to be set.
                var app = await Start(() => { TremolOnLan(); AppSettings.SetSettings(); });
                Assert.NotNull(AppSettings.FiscalDriver);
                var page = app.MainPage;
                Click(page, "Btn_Activate");
                var alert = await Modal<AlertPopUp>(app);
                Assert.Contains(device.ReceivedCommands(), c => c.StartsWith("a"));
                Assert.Equal(AppResource.Alert_Title_Atention, alert.TitleString);
                Assert.False(Named<Button>(alert, "Btn_Cancel").IsVisible);
                Click(alert, "Btn_Ok");
                await NoModal(app);
                Assert.Same(page, app.MainPage);
            }
        }

        /// <summary>
        /// After RO1, the added X must be taken back out, which Until allows to happen
        /// asynchronously. A digit is expected to stay, as the check after 200 ms shows.
        /// </summary>
        [Fact]
        public async Task FiscalCodeEntry_RefusesALetterOtherThanROrO()
        {
            var app = await Start();
            var entry = Named<CustomEntry>(app.MainPage, "FiscalCodeEntry");
            entry.Text = "RO1";
            entry.Text = "RO1X";
            await Until(() => entry.Text == "RO1");
            entry.Text = "RO12";
            await Task.Delay(200);
            Assert.Equal("RO12", entry.Text);
        }

        [Fact]
        public async Task CheckUpdate_EndsWithoutUpdate()
        {
            var app = await Start();
            var page = app.MainPage;
            Click(page, "Btn_CheckUpdate");
            // TopModal is read without a wait, so the ActivityPopup must be pushed by the click
            // itself, before NoModal waits for it to close.
            Assert.IsType<ActivityPopup>(TopModal(app));
            await NoModal(app);
            Assert.Empty(Directory.GetFiles(AppSettings.UpdateFolder));
            Assert.Same(page, app.MainPage);
        }

        [Fact]
        public async Task Download_AnsweredWithAnErrorStatus_SavesNothing_ReportsFailure()
        {
            await Start();
            // A TcpListener on port 0 gets a free port from the operating system, and the port is
            // released so the HttpListener can take it.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using (var server = new System.Net.HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                // The first request is answered with 404 and a short body; answered is awaited
                // inside the using block, so the reply is sent before the listener is disposed.
                var answered = server.GetContextAsync().ContinueWith(c =>
                {
                    c.Result.Response.StatusCode = 404;
                    c.Result.Response.Close(System.Text.Encoding.ASCII.GetBytes("Not Found"), false);
                });
                // DownloadAsync must report failure for an error status.
                Assert.False(await AppMethods.DownloadAsync(url + "FiscalNet.apk.pki", "FiscalNet.apk.pki"));
                await answered;
            }
            // The failed download must leave the Update folder empty.
            Assert.Empty(Directory.GetFiles(AppSettings.UpdateFolder));
        }

        /// <summary>
        /// The receipt API on port 65400 takes a JSON array of strings. Posting one item is
        /// expected to return ReceiptStatus true and to send |X to the device through the driver
        /// built from the saved settings.
        /// </summary>
        [Fact]
        public async Task ReceiptApi_Answers_WithTheDriverBuiltFromSavedSettings()
        {
            using (var device = Device())
            {
                await Start(() => { TremolOnLan(); AppSettings.SetSettings(); });
                Assert.NotNull(AppSettings.FiscalDriver);
                using (var web = new System.Net.WebClient())
                {
                    web.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                    var answer = JObject.Parse(web.UploadString("http://127.0.0.1:65400/api/Receipt", "[\"X^\"]"));
                    Assert.True((bool)answer["ReceiptStatus"]);
                }
                await Until(() => device.ReceivedCommands().Contains("|X"));
            }
        }
    }
}
