/*
 * Carries the four host system fields that AppSettings also holds under the same names.
 */
using System;

namespace AltaVo.Models
{
    public class DeviceInfoUpd
    {
        public string OperatingSystem { get; set; }
        public string OsName { get; set; }
        public string SystemName { get; set; }
        public string SystemInfo { get; set; }
    }
}
