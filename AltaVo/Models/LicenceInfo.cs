/*
 * Licence state stored in AppSettings.LicenceInfo; AppMethods sends its tenant name, fiscal code,
 * device name and tenant ID with both kinds of report. It repeats every DeviceInfo property and
 * adds Identificator, LicFiscalCode and TrialEnd. Of its two fiscal codes, FiscalCode is the one
 * AppMethods sends.
 */
using System;

namespace AltaVo.Models
{
    public class LicenceInfo
    {
        public string Identificator { get; set; }
        public string LicFiscalCode { get; set; }
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string DeviceApiKey { get; set; }
        public int TenantID { get; set; }
        public string TenantName { get; set; }
        public string TenantApiKey { get; set; }
        public bool TenantBlocked { get; set; }
        public int AppTenantServiceID { get; set; }
        public string ServiceName { get; set; }
        public long ServiceCode { get; set; }
        public int ServerID { get; set; }
        public string ServerName { get; set; }
        public string ServiceEndPoint { get; set; }
        public string ServiceParams { get; set; }
        public int EntityID { get; set; }
        public string EntityName { get; set; }
        public string FiscalCode { get; set; }
        public string HostIdentifier { get; set; }
        public bool DeviceBlocked { get; set; }
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public int ResellerID { get; set; }
        public string ResellerName { get; set; }
        public string ResellerEmail { get; set; }
        public string ResellerPhone { get; set; }
        public bool ResellerBlocked { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public decimal SubscriptionAmount { get; set; }
        public int SubscriptionDays { get; set; }
        /// <summary>
        /// Not nullable, so a missing value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime TrialEnd { get; set; }
    }
}
