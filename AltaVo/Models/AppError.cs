/*
 * Error report shape sent by AppMethods.LogErrorInCloud; Newtonsoft.Json uses these property names
 * as JSON keys. That method leaves UserName, Location, Host, Path, Query and RemoteIP null and ID
 * at 0.
 */
using System;

namespace AltaVo.Models
{
    public class AppError
    {
        public int ID { get; set; }
        public string Application { get; set; }
        public string UserName { get; set; }
        public string Tenant { get; set; }
        public string FiscalCode { get; set; }
        public string Location { get; set; }
        public string Device { get; set; }
        public string DeviceIdentif { get; set; }
        public string Host { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }
        public string RemoteIP { get; set; }
        /// <summary>
        /// Filled with DateTime.Now, the device's local time.
        /// </summary>
        public DateTime ErrorDate { get; set; }
        public int ErrorLevel { get; set; }
        public string ErrorInfo { get; set; }
        public string ErrorMsg { get; set; }
        public string ErrorType { get; set; }
        public string ErrorSource { get; set; }
        public AppError()
        {
        }
    }
}
