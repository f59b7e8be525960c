/*
 * Describes a trial request: the service, the customer entity with its contact details, the device
 * identifier, the host system and an optional reseller. ServiceCode is a string here but a long in
 * LicenceInfo and DeviceInfo, and ResellerId is nullable.
 */
using System;

namespace AltaVo.Models
{
    public class TrialInfo
    {
        public string ServiceCode { get; set; }
        public string ServiceName { get; set; }
        public string Entity { get; set; }
        public string FiscalCode { get; set; }
        public string Locality { get; set; }
        public string County { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Identif { get; set; }
        public string OperatingSystem { get; set; }
        public string OsName { get; set; }
        public string SystemName { get; set; }
        public string SystemInfo { get; set; }
        public int? ResellerId { get; set; }
        public string ResellerName { get; set; }
    }
}
