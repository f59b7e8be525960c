using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using AltaVo.Models;

namespace AltaVo
{
    public static class AppMethods
    {
        public static void LogErrorInCloud(string error, Exception xcp)
        {
            try
            {
                AppError errorInfo = new AppError();

                errorInfo.Application = AppSettings.NumeAplicatie;
                errorInfo.Tenant = AppSettings.LicenceInfo.TenantName;
                errorInfo.FiscalCode = AppSettings.LicenceInfo.FiscalCode;
                errorInfo.Device = AppSettings.LicenceInfo.DeviceName;
                errorInfo.DeviceIdentif = AppSettings.Identificator;
                errorInfo.ErrorDate = DateTime.Now;
                errorInfo.ErrorLevel = 3;
                errorInfo.ErrorInfo = error;
                errorInfo.ErrorMsg = xcp.Message;
                errorInfo.ErrorType = xcp.GetType().Name;
                errorInfo.ErrorSource = xcp.StackTrace;

                string json = JsonConvert.SerializeObject(errorInfo);

                PostAppStatusWithResponse("http://status.example/api/AppErrors", json);
            }
            catch (Exception)
            { }
        }

        public static void LogWarningInCloud(string warning, string warningInfo)
        {
            try
            {
                AppWarning warningInfo1 = new AppWarning();

                warningInfo1.Application = AppSettings.NumeAplicatie;
                warningInfo1.Tenant = AppSettings.LicenceInfo.TenantName;
                warningInfo1.FiscalCode = AppSettings.LicenceInfo.FiscalCode;
                warningInfo1.Device = AppSettings.LicenceInfo.DeviceName;
                warningInfo1.WarningDate = DateTime.Now;
                warningInfo1.WarningLevel = 1;
                warningInfo1.WarningName = warning;
                warningInfo1.WarningInfo = warningInfo;

                string json = JsonConvert.SerializeObject(warningInfo1);

                PostAppStatusWithResponse("http://status.example/api/AppWarnings", json);
            }
            catch (Exception)
            { }
        }

        public static string PostAppStatusWithResponse(string url, string json)
        {
            string result = "";

            var request = (HttpWebRequest)WebRequest.Create(url);

            request.ContentType = "application/json; charset=utf-8";
            request.Method = "POST";

            request.Headers.Add("TenantID", AppSettings.LicenceInfo.TenantID.ToString());
            request.Headers.Add("AppMicroWebKey", "YOUR_APP_MICRO_WEB_KEY");

            using (var sw = new StreamWriter(request.GetRequestStream()))
            {
                sw.Write(json);
                sw.Flush();
                sw.Close();
            }

            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (request.HaveResponse && httpResponse != null)
                    {
                        using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException wex)
            {
                if (wex.Response != null)
                {
                    using (var httpResponse = (HttpWebResponse)wex.Response)
                    {
                        using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var errorResponse = reader.ReadToEnd();
                            result = errorResponse;
                        }
                    }
                }
            }

            return result;
        }
    }
}
