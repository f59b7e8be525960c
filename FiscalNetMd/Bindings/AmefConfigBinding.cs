/*
 * Holds the state behind a fiscal device setup screen: the chosen brand, communication protocol
 * and device address, the lists the pickers show, and the commands that open the picker pop-ups.
 * The constructor seeds the values from saved settings and builds a one-entry brand list, and each
 * picker pop-up is handed this instance. SelectDevice branches on the Protocol text: a Bluetooth
 * scan fills DeviceList, or an IP prompt sets Adress. TestDevice writes the three values back to
 * settings before the connection pop-up runs. The item classes carry paired selection flags and
 * raise change notices so bound list items redraw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Language;
using FiscalNetMd.PopUps;
using FiscalNetMd.Utils;
using Xamarin.Forms;

namespace FiscalNetMd.Bindings
{
    public partial class AmefConfigBinding: System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These start as resource placeholder texts. Since SelectDevice compares Protocol with the
        /// literals "Bluetooth" and "Lan", device selection does nothing while the protocol
        /// placeholder is still shown.
        /// </summary>
        private string brand = AppResource.SelectBrand;
        private string protocol = AppResource.SelectProtocol;
        private string adress= AppResource.SelectDevice;
        private ObservableCollection<AmefModel> amefList = new ObservableCollection<AmefModel>();
        /// <summary>
        /// Starts empty, and nothing in this class fills it. ProtocolList must be set from
        /// elsewhere before SelectProtocol will open its pop-up.
        /// </summary>
        private ObservableCollection<ComProtocol> protocolList = new ObservableCollection<ComProtocol>();
        private ObservableCollection<BtDevice> deviceList = new ObservableCollection<BtDevice>();
        private Command selectAmef;
        private Command selectProtocol;
        private Command selectDevice;
        private Command testDevice;
        private Command closeDrv;
      

        /// <summary>
        /// Resolved once when the instance is created, and shared by SelectDevice and
        /// FillBtDevices.
        /// </summary>
        IDeviceInfo device = DependencyService.Get<IDeviceInfo>();
        public string Brand
        {
            get { return brand; }
            set { brand = value;OnPropertyChanged("Brand"); }
        }
        public string Protocol
        {
            get { return protocol; }
            set { protocol = value;OnPropertyChanged("Protocol"); }
        }

        public string Adress
        {
            get { return adress; }
            set { adress = value;OnPropertyChanged("Adress"); }
        }

        public Command SelectAmef
        {
            get { return selectAmef; }
            set { selectAmef = value; OnPropertyChanged("SelectAmef"); }
        }

        public Command SelectProtocol
        {
            get { return selectProtocol; }
            set { selectProtocol = value; OnPropertyChanged("SelectProtocol"); }
        }
        public Command SelectDevice
        {
            get { return selectDevice; }
            set { selectDevice = value; OnPropertyChanged("SelectDevice"); }
        }
        public Command TestDevice
        {
            get { return testDevice; }
            set { testDevice = value; OnPropertyChanged("TestDevice"); }
        }
        public Command CloseDrv
        {
            get { return closeDrv; }
            set { closeDrv = value; OnPropertyChanged("CloseDrv"); }
        }
       
        public ObservableCollection<AmefModel> AmefList
        {
            get { return amefList; }
            set { amefList = value;OnPropertyChanged("AmefList"); }
        }
        public ObservableCollection<ComProtocol> ProtocolList
        {
            get { return protocolList; }
            set { protocolList = value;OnPropertyChanged("ProtocolList"); }
        }
        public ObservableCollection<BtDevice> DeviceList
        {
            get { return deviceList; }
            set { deviceList = value;OnPropertyChanged("DeviceList"); }
        }
        public AmefConfigBinding()
        {
            Fill();
        }
        /// <summary>
        /// Fill has no await of its own, so all of it finishes inside the constructor; only the
        /// command lambdas run asynchronously later.
        /// </summary>
        async void Fill()
        {
            // All three settings must be non-empty. If any one is missing, all three placeholders
            // stay, so a partly saved setup is never shown.
            if(!String.IsNullOrEmpty(AppSettings.BrandEchipament) && !String.IsNullOrEmpty(AppSettings.ProtocolComunicare) && !String.IsNullOrEmpty(AppSettings.AdresaEchipament))
            {
                Brand = AppSettings.BrandEchipament;
                Protocol = AppSettings.ProtocolComunicare;
                Adress = AppSettings.AdresaEchipament;
            }
       
            // The protocol Name strings here must match the literals that SelectDevice tests for,
            // or neither branch will run.
            AmefList = new ObservableCollection<AmefModel>(new[]
            {
                new AmefModel()
                {
                    Brand = "Tremol",
                    ComunicationProtocol = new ObservableCollection<ComProtocol>(new[]
                    {
                        new ComProtocol(){IsNotSelected = true,IsSelected=false,Name="Bluetooth" },
                        new ComProtocol(){IsNotSelected = true,IsSelected=false,Name="Lan" },
                    }),
                    IsNotSelected=true,
                    IsSelected=false
                },
            });
            SelectAmef = new Command(async () => {
                PopUps.BrandPopUp page = new PopUps.BrandPopUp(this);
                await Application.Current.MainPage.Navigation.PushModalAsync(page, false);
            });
            SelectProtocol = new Command(async () => {
                // With no protocols loaded, the command silently does nothing.
                if(protocolList.Count == 0) {
                    return;
                }
                PopUps.ProtocolPopUp page = new PopUps.ProtocolPopUp(this);
                await Application.Current.MainPage.Navigation.PushModalAsync(page, false);
            });
            SelectDevice = new Command(async () => {
                // The comparison is exact and case-sensitive. Any other Protocol value, including
                // the placeholder, skips both branches.
                if (Protocol == "Bluetooth")
                {
                    var connected = await device.IsBluetoothOn();
                    if (!connected)
                    {
                        AlertPopUp alert = new AlertPopUp()
                        {
                            TitleString = AppResource.Atention,
                            MessageString = AppResource.BtNotActive,
                            Btn_OkString= AppResource.OK
                        };
                       // The alert is pushed, its PageClosedTask is awaited, then the modal is
                       // popped here. The return stops the device list from opening while
                       // Bluetooth is off.
                       await Application.Current.MainPage.Navigation.PushModalAsync(alert, false);
                        await alert.PageClosedTask;
                        await Application.Current.MainPage.Navigation.PopModalAsync(false);
                        return;
                    }
                    // FillBtDevices is async void and is not awaited, so AmefPopup may open before
                    // the scan ends. The new list reaches the pop-up later through the DeviceList
                    // change notice.
                    FillBtDevices();
                    PopUps.AmefPopup page = new PopUps.AmefPopup(this);
                    await Application.Current.MainPage.Navigation.PushModalAsync(page, false);
                }
                if (Protocol == "Lan")
                {
                    PopUps.PropmptPopUp page = new PopUps.PropmptPopUp() {
                        TitleString = AppResource.IpAdress,
                        MessageString = AppResource.EnterIP,
                        Btn_OkString = AppResource.Promt_OK,
                        Btn_CancelString = AppResource.Prompt_Cancel
                    };
                    await Application.Current.MainPage.Navigation.PushModalAsync(page, false);
                   await page.PageClosedTask;
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);
                    // Cancelling or entering nothing leaves Adress unchanged. Any non-empty text
                    // is taken as the address.
                    if (!String.IsNullOrEmpty(page.ValueString))
                    {
                        Adress = page.ValueString;
                    }
                }



            });

            TestDevice = new Command(async () => {
                // The settings are saved before the driver is chosen and the test runs, so they
                // persist whether or not the connection succeeds.
                AppSettings.AdresaEchipament = Adress;
                AppSettings.BrandEchipament = Brand;
                AppSettings.ProtocolComunicare = Protocol;
                AppSettings.FiscalDriver = Selector.Driver();
                ConnectionPopup alert = new ConnectionPopup();
                await Application.Current.MainPage.Navigation.PushModalAsync(alert, false);
                await alert.PageClosedTask;
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
                // This requires Application.Current.MainPage to be a Views.MainPage, because the
                // cast runs only on success.
                if(alert.Conected)
                {
                    ((Views.MainPage)Application.Current.MainPage).SetConnection(alert.Conected);
                }

            });
            // Resolves IDeviceInfo anew, not through the shared field, and asks the platform to
            // close the app.
            CloseDrv = new Command(() => {
                var devInfo = DependencyService.Get<IDeviceInfo>();
                devInfo.CloseApp();
            });
          
        }
        /// <summary>
        /// Replaces DeviceList with a fresh collection of unselected devices, then marks the one
        /// whose Name equals Adress. For example, scanned names "A" and "B" with Adress "B" leave
        /// only B with IsSelected true. A placeholder Adress matches nothing, and with duplicate
        /// names only the first one is marked.
        /// </summary>
        public async void FillBtDevices()
        {
            List<String> devices = await device.BtDevices();
            DeviceList = new ObservableCollection<BtDevice>(devices.Select(x => new BtDevice() {Name = x,IsNotSelected=true,IsSelected=false }));
            var selected = DeviceList.FirstOrDefault(x => x.Name == Adress);
            if(selected!= null)
            {
                selected.IsSelected = true;
                selected.IsNotSelected = false;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass explicit names, so the CallerMemberName default is not used. The null check
        /// skips raising when nothing is subscribed.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// A brand entry with its own protocol list. IsSelected and IsNotSelected are independent
    /// fields whose setters do not update each other, so callers must set both, as FillBtDevices
    /// does.
    /// </summary>
    public class AmefModel : System.ComponentModel.INotifyPropertyChanged
    {
        public string Brand { get; set; }
        public ObservableCollection<ComProtocol> ComunicationProtocol { get; set; }
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value;OnPropertyChanged("IsSelected"); }
        }
        private bool isNotSelected;
        public bool IsNotSelected
        {
            get { return isNotSelected; }
            set { isNotSelected = value;OnPropertyChanged("IsNotSelected"); }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// A protocol entry whose Name doubles as the value SelectDevice tests Protocol against. Its
    /// two selection flags must be kept opposite by callers.
    /// </summary>
    public class ComProtocol: System.ComponentModel.INotifyPropertyChanged
    {
        public string Name { get; set; }
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }
        private bool isNotSelected;
        public bool IsNotSelected
        {
            get { return isNotSelected; }
            set { isNotSelected = value; OnPropertyChanged("IsNotSelected"); }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// A scanned Bluetooth device; Name is the string that FillBtDevices compares with Adress. Its
    /// two flags are kept opposite by callers.
    /// </summary>
    public class BtDevice : System.ComponentModel.INotifyPropertyChanged
    {
        public string Name { get; set; }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected");  }
        }

        private bool isNotSelected;
        public bool IsNotSelected
        {

            get { return isNotSelected; }
            set { isNotSelected = value; OnPropertyChanged("IsNotSelected"); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
