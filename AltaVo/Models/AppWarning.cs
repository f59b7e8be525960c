/*
 * Warning report shape sent by AppMethods.LogWarningInCloud, which fills application, tenant,
 * fiscal code, device, date, level, name and info, and leaves UserName and Location null.
 */
using System;

namespace AltaVo.Models
{
    public class AppWarning
    {
        public string Application { get; set; }
        public string UserName { get; set; }
        public string Tenant { get; set; }
        public string FiscalCode { get; set; }
        public string Location { get; set; }
        public string Device { get; set; }
        public DateTime WarningTimeStamp { get; set; }
        public DateTime WarningDate { get; set; }
        public int WarningLevel { get; set; }
        public string WarningName { get; set; }
        public string WarningInfo { get; set; }
        public AppWarning()
        {
        }
    }
}
