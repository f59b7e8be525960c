using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FiscalNetMd.Interfaces;
using FiscalNetMd.WebServices;

namespace FiscalNetMd.Windows.Services
{
    /// <summary>
    /// IDeviceInfo on the desktop: the licence check reads this computer's name, processor and
    /// memory, and StartApi starts the receipt API. The phone's members (identifiers, Bluetooth,
    /// other apps) are never called here.
    /// </summary>
    public class DeviceInfoService : IDeviceInfo
    {
        public string ProductName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Windows names the processor in PROCESSOR_IDENTIFIER; elsewhere the count and the
        /// architecture are given.
        /// </summary>
        public string CPUInfo()
        {
            return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")
                ?? Environment.ProcessorCount + " x " + (Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit");
        }

        /// <summary>
        /// Physical memory in MB.
        /// </summary>
        public string TotalRAM()
        {
            return (new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory / (1024 * 1024)) + " MB";
        }

        public void StartApi()
        {
            WebService.StartApi();
        }

        public string DeviceID() => throw new NotImplementedException();
        public string DeviceSecureID() => throw new NotImplementedException();
        public string DeviceModel() => throw new NotImplementedException();
        public string DeviceBrand() => throw new NotImplementedException();
        public string Serial() => throw new NotImplementedException();
        public Task<string> IsRuning(string app) => throw new NotImplementedException();
        public Task<List<string>> BtDevices() => throw new NotImplementedException();
        public Task<bool> IsBluetoothOn() => throw new NotImplementedException();
        public Task EnableBluetooth() => throw new NotImplementedException();
        public void ActivateAlpha(string message) => throw new NotImplementedException();
        public string IpAdress() => throw new NotImplementedException();
        public void CloseApp() => throw new NotImplementedException();
    }
}
