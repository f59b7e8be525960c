using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FiscalNetMd.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace FiscalNetMd.Tests.Phone
{
    /// <summary>
    /// Starts the phone app as PhoneHost does (platform stand-in, the phone's services) in a fresh folder,
    /// and works its pages: waits, clicks, taps, handlers by name.
    /// </summary>
    public static class PhoneApp
    {
        public static async Task<App> Start(Action beforeStart = null)
        {
            PhoneHost.Program.Register();
            Stop();
            string folder = Path.Combine(Path.GetTempPath(), "FiscalNetMdPhone", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            AppSettings.MainFolder = folder;
            AppSettings.BrandEchipament = AppSettings.ProtocolComunicare = AppSettings.AdresaEchipament = "";
            AppSettings.SerialEchipament = AppSettings.CodFiscal = AppSettings.Identificator = "";
            AppSettings.FiscalDriver = null;
            AppSettings.IsInit = false;
            beforeStart?.Invoke();
            var app = PhoneHost.Program.Launch();
            await Until(() => app.MainPage is LicensingPage, 30000);
            return app;
        }

        /// <summary>Settings of a Tremol on this machine over Lan (the device stand-in listens on 8000).</summary>
        public static void TremolOnLan()
        {
            AppSettings.BrandEchipament = "Tremol";
            AppSettings.ProtocolComunicare = "Lan";
            AppSettings.AdresaEchipament = "127.0.0.1";
        }

        public static TremolDevice.TremolDeviceServer Device()
        {
            var device = new TremolDevice.TremolDeviceServer(8000);
            device.Start();
            return device;
        }

        /// <summary>Started, then "Next" to the main page; with a driver when the Tremol settings are given.</summary>
        public static async Task<App> StartMain(bool withDriver)
        {
            var app = await Start();
            if (withDriver)
            {
                TremolOnLan();
                AppSettings.FiscalDriver = FiscalNetMd.Utils.Selector.Driver();
            }
            Click(app.MainPage, "Btn_Next");
            Assert.IsType<FiscalNetMd.Views.MainPage>(app.MainPage);
            return app;
        }

        /// <summary>The view shown in the main page's middle row.</summary>
        public static View Shown(App app) => ((ContentView)((FiscalNetMd.Views.MainPage)app.MainPage).LazyView.Children.Single()).Content;

        public static System.Collections.Generic.IEnumerable<Element> Descendants(Element e)
            => ((IElementController)e).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        public static string[] Texts(Element e) => Descendants(e).OfType<Label>().Select(l => l.Text).ToArray();

        /// <summary>Stops the receipt API so that other tests can bind its port.</summary>
        public static void Stop()
        {
            AppSettings.WebServer?.Dispose();
            AppSettings.WebServer = null;
        }

        public static async Task Until(Func<bool> done, int ms = 15000)
        {
            for (int waited = 0; !done() && waited < ms; waited += 50)
                await Task.Delay(50);
            Assert.True(done(), "timed out");
        }

        public static T Named<T>(Element owner, string name) where T : Element => owner.FindByName<T>(name);

        public static void Click(Element owner, string name) => Named<Button>(owner, name).SendClicked();

        /// <summary>Calls a private event handler of the code-behind, as its control would.</summary>
        public static void Handler(object owner, string name)
            => owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new[] { owner, EventArgs.Empty });

        /// <summary>Taps row i of a list.</summary>
        public static void Tap(SfListView list, int i)
            => ((StackLayout)list.Content).Children[i].GestureRecognizers.OfType<TapGestureRecognizer>().First().Command.Execute(null);

        public static Page TopModal(App app) => app.MainPage.Navigation.ModalStack.LastOrDefault();

        public static async Task<T> Modal<T>(App app) where T : Page
        {
            await Until(() => TopModal(app) is T);
            return (T)TopModal(app);
        }

        public static Task NoModal(App app) => Until(() => app.MainPage.Navigation.ModalStack.Count == 0);
    }
}
