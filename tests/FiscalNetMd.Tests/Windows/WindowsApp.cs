using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FiscalNetMd.Windows;

namespace FiscalNetMd.Tests.Windows
{
    /// <summary>
    /// The Windows program as a test drives it: its own start (Program.Start) with the user's
    /// application data in a fresh folder, its main window on an STA thread with a message loop,
    /// and clicks given to its controls and popups through their own Click handlers.
    /// </summary>
    public sealed class WindowsApp : IDisposable
    {
        readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "FiscalNetMdWindowsTests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Mono reads XDG_CONFIG_HOME for the application data folder, so the start puts
        /// MainFolder in Folder/FiscalNetMd. The device settings and a receipt API left by other
        /// tests are cleared.
        /// </summary>
        public WindowsApp()
        {
            AppSettings.WebServer?.Dispose();
            AppSettings.WebServer = null;
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            AppSettings.BrandEchipament = AppSettings.ProtocolComunicare = AppSettings.AdresaEchipament = AppSettings.SerialEchipament = "";
            AppSettings.FiscalDriver = null;
        }

        public string SettingsFile => Path.Combine(Folder, "FiscalNetMd", "MelvavelSettings.xml");

        public void Dispose()
        {
            AppSettings.WebServer?.Dispose();
            AppSettings.WebServer = null;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// One STA thread with a message loop holds every window of every test: Mono's WinForms
        /// keeps to the thread that first used it.
        /// </summary>
        static readonly Lazy<SynchronizationContext> UiThread = new Lazy<SynchronizationContext>(() =>
        {
            var ready = new TaskCompletionSource<SynchronizationContext>();
            var thread = new Thread(() =>
            {
                var context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(context);
                ready.SetResult(context);
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return ready.Task.Result;
        });

        /// <summary>
        /// Runs Program.Start, then the body with a shown MainForm on the UI thread, whose message
        /// loop runs the forms' async handlers; the windows (and the tray icon) are disposed after.
        /// </summary>
        public void Run(Func<MainForm, Task> body)
        {
            var done = new TaskCompletionSource<Exception>();
            UiThread.Value.Post(async state =>
            {
                Exception error = null;
                MainForm form = null;
                try
                {
                    await Task.Run(() => Program.Start());
                    form = new MainForm();
                    form.Show();
                    await body(form);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                form?.Dispose();
                foreach (var open in Application.OpenForms.Cast<Form>().ToList())
                {
                    open.Dispose();
                }
                done.SetResult(error);
            }, null);
            if (!done.Task.Wait(120000))
            {
                throw new TimeoutException("The window test did not end in 2 minutes.");
            }
            if (done.Task.Result != null)
            {
                ExceptionDispatchInfo.Capture(done.Task.Result).Throw();
            }
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Raises the control's Click as a mouse click does, through its protected OnClick.
        /// </summary>
        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Clicks the named control, then waits for the popup of type T it opens.
        /// </summary>
        public static async Task<T> Open<T>(Control root, string name) where T : Form
        {
            Click(Find<Control>(root, name));
            T popup = null;
            await Until(() => (popup = Application.OpenForms.OfType<T>().FirstOrDefault()) != null);
            return popup;
        }

        /// <summary>
        /// Waits on the message loop until the condition holds.
        /// </summary>
        public static async Task Until(Func<bool> condition, int milliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    throw new TimeoutException("Condition not met in " + milliseconds + " ms.");
                }
                await Task.Delay(50);
            }
        }
    }
}
