using AltaVo.Models;

namespace FiscalNetMd.Models
{
    public class LicenseInfo
    {
        public LicenceStatus Status { get; set; }
        public double ZileRamase { get; set; }
        public string InfoDistribuitor { get; set; }
        public string ObservatiiEroare { get; set; }
    }

    /// <summary>
    /// Version is "version^mandatory".
    /// </summary>
    public class PackageInfo
    {
        public string Version { get; set; }
    }

    public class MelvavelDevice
    {
    }
}
