using FiscalNetMd.FiscalDriver;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Models;
using FiscalNetMd.Windows.Connections;

using Xamarin.Forms;

namespace FiscalNetMd.Utils
{
    /// <summary>
    /// Builds the driver for AppSettings.BrandEchipament and the link for AppSettings.ProtocolComunicare.
    /// </summary>
    public static class Selector
    {
        public static IFiscalDriver Driver()
        {
            if (AppSettings.BrandEchipament == "Tremol")
            {
                return new Tremol() { Setting = new Setting() };
            }
            return null;
        }

        /// <summary>
        /// The Bluetooth link is the one the phone registers in the DependencyService.
        /// </summary>
        public static IConnection Transport()
        {
            switch (AppSettings.ProtocolComunicare)
            {
                case "Lan":
                    return new LanConnection();
                case "Serial":
                    return new SerialConnection();
                case "Bluetooth":
                    return DependencyService.Get<IConnection>();
                default:
                    return null;
            }
        }
    }
}
