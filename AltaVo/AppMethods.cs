/*
 * Reports errors and warnings from the running app to a remote status service as JSON.
 * LogErrorInCloud and LogWarningInCloud each fill a model from AppSettings and its LicenceInfo,
 * serialize it with Newtonsoft.Json, and pass it to PostAppStatusWithResponse, which sends one
 * POST with tenant headers and returns the reply text. Both logging methods swallow every
 * exception, so a report that cannot be built or sent is dropped without notice.
 */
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
        /// <summary>
        /// Reads xcp and AppSettings.LicenceInfo without null checks; a null in either throws
        /// inside the try and is discarded. ErrorSource gets the stack trace, which is null for an
        /// exception that was never thrown.
        /// </summary>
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

                // The reply text is ignored here; only a thrown exception would signal failure,
                // and the catch below hides it.
                PostAppStatusWithResponse("http://status.example/api/AppErrors", json);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Same flow as LogErrorInCloud, but with an AppWarning and a fixed level of 1, and the
        /// caller supplies both the name and the detail text.
        /// </summary>
        public static void LogWarningInCloud(string warning, string warningInfo)
        {
            try
            {
                AppWarning appWarning = new AppWarning();

                appWarning.Application = AppSettings.NumeAplicatie;
                appWarning.Tenant = AppSettings.LicenceInfo.TenantName;
                appWarning.FiscalCode = AppSettings.LicenceInfo.FiscalCode;
                appWarning.Device = AppSettings.LicenceInfo.DeviceName;
                appWarning.WarningDate = DateTime.Now;
                appWarning.WarningLevel = 1;
                appWarning.WarningName = warning;
                appWarning.WarningInfo = warningInfo;

                string json = JsonConvert.SerializeObject(appWarning);

                PostAppStatusWithResponse("http://status.example/api/AppWarnings", json);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns the body on success, the server's error body when it answers with a failing HTTP
        /// status, and an empty string when a WebException has no response, such as an unreachable
        /// host. Failures while opening the request stream happen outside the try and reach the
        /// caller.
        /// </summary>
        public static string PostAppStatusWithResponse(string url, string json)
        {
            string result = "";

            var request = (HttpWebRequest)WebRequest.Create(url);

            request.ContentType = "application/json; charset=utf-8";
            request.Method = "POST";

            request.Headers.Add("TenantID", AppSettings.LicenceInfo.TenantID.ToString());
            request.Headers.Add("AppMicroWebKey", "YOUR_APP_MICRO_WEB_KEY");

            // The body must be written and the stream closed before GetResponse, which is what
            // completes the request.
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
                // HttpWebRequest throws WebException for non-success status codes, but the
                // server's reply is still in wex.Response.
                if (wex.Response != null)
                {
                    using (var httpResponse = (HttpWebResponse)wex.Response)
                    {
                        using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }

            return result;
        }
    }
}
