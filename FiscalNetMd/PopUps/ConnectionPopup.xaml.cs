/*
 * Shows a page that tests the fiscal device connection as soon as it is built, then displays
 * either the device details or an error. Connect runs the driver's device-info test off the UI
 * thread; on success it fills the bound properties, reads the fiscal code, and stores the serial,
 * fiscal code and identifier in AppSettings before saving them. The page is its own binding
 * context, so every property setter raises PropertyChanged to refresh the XAML. The Retry button
 * reruns Connect after a failure. Callers await PageClosedTask, which the Close button completes.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FiscalNetMd.Services;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Models;

namespace FiscalNetMd.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionPopup : ContentPage, INotifyPropertyChanged
    {
        private bool connected = false;
		private string brand = "";
		private string protocol = "";
		private string deviceAdress = "";
		private string ip = "";
		private string deviceSN = "";
		private string deviceCui = "";
		private string errorStr = "";

        /// <summary>
        /// Created in the constructor, so PageClosedTask is valid from construction on; it
        /// completes only when Close is clicked.
        /// </summary>
        private TaskCompletionSource<bool> tcs { get; set; }
        public Task PageClosedTask { get { return tcs.Task; } }

        public bool Conected
        {
            get { return connected; }
            set
            {
                connected = value;
                OnPropertyChanged("Conected");
            }
        }

        public string ErrorStr
        {
            get { return errorStr; }
            set
            {
                errorStr = value;
                OnPropertyChanged("ErrorStr");
            }
        }

        public string Brand
        {
            get { return brand; }
            set
            {
                brand = value;
                OnPropertyChanged("Brand");
            }
        }
        public string Protocol
        {
            get { return protocol; }
            set
            {
                protocol = value;
                OnPropertyChanged("Protocol");
            }
        }
        public string DeviceAdress
        {
            get { return deviceAdress; }
            set
            {
                deviceAdress = value;
                OnPropertyChanged("DeviceAdress");
            }
        }
        public string Ip
        {
            get { return ip; }
            set
            {
                ip = value;
                OnPropertyChanged("Ip");
            }
        }
        public string DeviceSN
        {
            get { return deviceSN; }
            set
            {
                deviceSN = value;
                OnPropertyChanged("DeviceSN");
            }
        }
        public string DeviceCui
        {
            get { return deviceCui; }
            set
            {
                deviceCui = value;
                OnPropertyChanged("DeviceCui");
            }
        }

        public ConnectionPopup()
        {
            InitializeComponent();
            this.tcs = new TaskCompletionSource<bool>();
            this.BindingContext = this;
            // Connect is async void, so the constructor returns while the device test is still
            // running.
            Connect();
        }

        private async void Connect()
        {
            Connecting.IsVisible = true;
            // Awaiting a short delay hands control back to the UI loop, so the Connecting
            // indicator can be drawn before the test starts.
            await Task.Delay(50);

            // The placeholder result is replaced inside the Task.Run lambda and read only after
            // that task is awaited.
            var operationResult = new OperationResult(false,"","",null);
            await Task.Run(async () => { operationResult = await AppSettings.FiscalDriver.TestDriver(FiscalDevice.InfoDevice); });
            if (operationResult.Succeded)
            {
                var infoDevice = DependencyService.Get<IDeviceInfo>();
                Brand = AppSettings.BrandEchipament;
                Protocol = AppSettings.ProtocolComunicare;
                DeviceSN = operationResult.ResultInfo;
                DeviceAdress = AppSettings.AdresaEchipament;
                // Builds the receipt endpoint from this device's own IP, a fixed port and the API
                // path.
                Ip = infoDevice.IpAdress()+ ":65400/api/Receipt";

                AppSettings.SerialEchipament = operationResult.ResultInfo;

                await Task.Run(async () => { operationResult = await AppSettings.FiscalDriver.TestDriver(FiscalDevice.InfoFiscalCode); });
                if (operationResult.Succeded)
                {
                    // Lowercases the reply, removes every "ro" in it, then trims; for example "RO
                    // 1234 " becomes "ro 1234 ", then " 1234 ", then "1234".
                    DeviceCui = operationResult.ResultInfo.ToLower().Replace("ro","").Trim();
                    AppSettings.CodFiscal = DeviceCui;
                }

                AppSettings.IsInit = true;
                // Joins the stored serial and the application id with a dash; serial "AB12" and id
                // "7" give "AB12-7".
                AppSettings.Identificator = AppSettings.SerialEchipament + "-" + AppSettings.IdAplicatie;
                // Saves the values set above, including IsInit.
                AppSettings.SetSettings();

                Conected = true;
                Connecting.IsVisible = false;
                Connected.IsVisible = true;
            }
            else
            {
                // Only a failed device test shows the error; a failed fiscal-code test leaves the
                // device connected, as saved above.
                ErrorStr = string.Format(Language.AppResource.Error, operationResult.ResultInfo);
                Connecting.IsVisible = false;
                Error.IsVisible = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter passes its property name explicitly, so the CallerMemberName default is not
        /// used by this class.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        void Btn_Retry_Clicked(System.Object sender, System.EventArgs e)
        {
            // Connect shows the Connecting indicator again, so only the error panel needs hiding
            // here.
            Error.IsVisible = false;
            Connect();
        }

        void Close_Btn_Clicked(System.Object sender, System.EventArgs e)
        {
            // TrySetResult does not throw if the task is already complete, so repeated Close
            // clicks are harmless.
            this.tcs.TrySetResult(true);
        }
    }
}
