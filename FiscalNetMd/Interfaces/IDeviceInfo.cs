/*
 * Declares what shared code asks of the device: identity and hardware strings, a check on a named
 * app that returns a string, Bluetooth listing, state and enabling, the device IP address, and
 * starting an API or closing the app.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FiscalNetMd.Interfaces
{
    public interface IDeviceInfo
    {
        string DeviceID();

        string TotalRAM();

        string DeviceSecureID();

        string DeviceModel();

        string DeviceBrand();

        string CPUInfo();

        string ProductName();

        string Serial();

        Task<string> IsRuning(string app);
        Task<List<string>> BtDevices();
        Task<bool> IsBluetoothOn();
        Task EnableBluetooth();

        void StartApi();

        void ActivateAlpha(string message);
        string IpAdress();
        void CloseApp();
    }
}
