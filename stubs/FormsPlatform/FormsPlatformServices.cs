// Stands in for the phone's Xamarin.Forms platform (the Android renderer and its FormsApplicationActivity):
// platform services for Device and DependencyService, system resources for Application, and the platform's
// part of pages: an application's main and modal pages are platform-enabled, and their alerts, prompts and
// action sheets are answered (no one can press a button here: by default the cancel button).
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    public static class FormsPlatformServices
    {
        static int _initialized;

        /// <summary>How an alert is answered: true = accept button. Default: the cancel (only) button.</summary>
        public static Func<AlertArguments, bool> AnswerAlert { get; set; } = a => false;
        /// <summary>How a prompt is answered: the text typed, or null for Cancel. Default: Cancel.</summary>
        public static Func<PromptArguments, string> AnswerPrompt { get; set; } = p => null;
        /// <summary>How an action sheet is answered: the button pressed. Default: its cancel button.</summary>
        public static Func<ActionSheetArguments, string> AnswerActionSheet { get; set; } = a => a.Cancel;

        public static void Init()
        {
            if (Interlocked.Exchange(ref _initialized, 1) == 1) return;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());

            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(FormsPlatformServices), Page.AlertSignalName, (page, a) =>
            {
                var accept = a.Accept != null && AnswerAlert(a);
                Console.WriteLine($"[Alert] {a.Title}: {a.Message} [{a.Accept}/{a.Cancel}] -> {(accept ? a.Accept : a.Cancel)}");
                a.SetResult(accept);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(FormsPlatformServices), Page.PromptSignalName, (page, p) =>
            {
                var text = AnswerPrompt(p);
                Console.WriteLine($"[Prompt] {p.Title}: {p.Message} [{p.Accept}/{p.Cancel}] -> {text ?? p.Cancel}");
                p.SetResult(text);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(FormsPlatformServices), Page.ActionSheetSignalName, (page, a) =>
            {
                var choice = AnswerActionSheet(a);
                Console.WriteLine($"[ActionSheet] {a.Title}: {string.Join(", ", a.Buttons)} -> {choice}");
                a.SetResult(choice);
            });
        }

        // Each Application asks the platform for its system resources while it is being constructed (it is already
        // Application.Current then): from there on its main page and the modal pages it pushes are platform-enabled,
        // as a renderer would make them, so that their DisplayAlert reaches the answers above.
        internal static void Attach(Application app)
        {
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Enable(app.MainPage); };
            app.ModalPushing += (s, e) => Enable(e.Modal);
            Enable(app.MainPage);
        }

        /// <summary>Marks a page and the pages it holds as shown by the platform.</summary>
        static void Enable(Page page)
        {
            if (page == null) return;
            page.IsPlatformEnabled = true;
            foreach (var child in page.LogicalChildren.OfType<Page>()) Enable(child);
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        // There is no UI thread off a phone: the action runs at once, on the caller's thread.
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's sizes in device-independent units.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        // No native views: a view asks for what it is given, at most a line of text's height.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 0 : widthConstraint, Math.Min(heightConstraint, 20)));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback()) timer.Dispose();
                else timer.Change(interval, Timeout.InfiniteTimeSpan);
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotImplementedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotImplementedException();
        public void OpenUriAction(Uri uri) => Console.WriteLine("[OpenUri] " + uri);
        public void QuitApplication() => throw new NotImplementedException();
    }

    /// <summary>Animation clock: about 60 signals a second while animations run.</summary>
    sealed class TimerTicker : Ticker
    {
        Timer _timer;
        protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 0, 16);
        protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
    }

    sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            if (Application.Current != null) FormsPlatformServices.Attach(Application.Current);
            return new ResourceDictionary();
        }
    }
}
