/*
 * Talks to a remote licensing service over HTTP and keeps the program's licence state in the
 * static AppSettings.LicenceInfo object. A typical flow first fills tenant data from a fiscal code
 * and config key. It then fetches the devices offered to this host into the shared device list,
 * and binds one chosen device to this host, which copies that device's fields into LicenceInfo and
 * writes them encrypted to the licence file. Later calls refresh the device data or the trial end
 * date and rewrite the file only when something changed, and fetch messages and updates using
 * tenant credentials already held in LicenceInfo. The network methods catch exceptions, print them
 * to the console and return an empty or default result instead of throwing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AltaVo.Models;
using AltaVo.Security;
using System.IO;
using System.Collections.Generic;

namespace AltaVo.Licentiere
{
    /// <summary>
    /// All state here is static, so every caller in the process shares one device list and the same
    /// AppSettings.LicenceInfo object that the methods read credentials from and write results
    /// into.
    /// </summary>
    public static class AppAuthorize
    {
        /// <summary>
        /// Base address that every endpoint path below is appended to, and that ApiDeviceAdress
        /// exposes read-only.
        /// </summary>
        static string apiDeviceAdress = "https://api.licensing.example";        
        static int tempDeviceID = 0;
        /// <summary>
        /// Filled by GetEntityAvailableDevicesAsync and searched by UpdateDeviceHostAsync, so the
        /// first must run before the second can find a device. The DeviceList property can replace
        /// the list.
        /// </summary>
        static List<DeviceInfo> deviceList = new List<DeviceInfo>();

        /// <summary>
        /// Sends the fiscal code and config key as request headers and expects a JSON array. Tenant
        /// and entity fields from each object are copied straight into AppSettings.LicenceInfo. If
        /// the array holds several objects, each field ends with the value from the last object
        /// that has it. A field missing from every object leaves the stored value unchanged.
        /// </summary>
        public static async Task GetTenantInfoAsync(string codFiscal, string passConfig)
        {
            try
            {
                // If either value is an empty string, no request is made and LicenceInfo is left
                // exactly as it was.
                if (codFiscal != "" && passConfig != "")
                {
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("FiscalCode", codFiscal);
                    client.DefaultRequestHeaders.Add("ConfigKey", passConfig);
                    string fullApiAdress = apiDeviceAdress + "/api/Activation/GetTenantInfo";
                    HttpResponseMessage response = await client.GetAsync(fullApiAdress);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync().Result;

                        // JArray.Parse requires the body to be a JSON array. A single object or
                        // any other text throws, and the catch below ends the call with nothing
                        // written.
                        JArray arr = JArray.Parse(content);
                        // Children<JObject>() yields only the object elements, so scalars or
                        // nested arrays at the top level of the reply are ignored.
                        foreach (JObject obj in arr.Children<JObject>())
                        {
                            if (obj != null)
                            {
                                // The check only tests that the key exists. A key present with a
                                // JSON null value still passes, gives an empty string from
                                // ToString, and Int32.Parse then throws. Fields assigned before
                                // that point stay written, because each assignment goes straight
                                // into LicenceInfo.
                                if (obj["tenantID"] != null) AppSettings.LicenceInfo.TenantID = Int32.Parse(obj["tenantID"].ToString());
                                if (obj["tenantName"] != null) AppSettings.LicenceInfo.TenantName = obj["tenantName"].ToString();
                                if (obj["tenantApiKey"] != null) AppSettings.LicenceInfo.TenantApiKey = obj["tenantApiKey"].ToString();
                                if (obj["entityID"] != null) AppSettings.LicenceInfo.EntityID = Int32.Parse(obj["entityID"].ToString());
                                if (obj["entityName"] != null) AppSettings.LicenceInfo.EntityName = obj["entityName"].ToString();
                                if (obj["fiscalCode"] != null) AppSettings.LicenceInfo.FiscalCode = obj["fiscalCode"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception Xcp)
            {
                // Only the message reaches the console, so a caller sees a failed request the same
                // way as a reply that changed nothing.
                Console.WriteLine(Xcp.Message);
            }
        }

        /// <summary>
        /// GetEntityAvailableDevices
        /// </summary>
        /// <returns></returns>
        public static async Task GetEntityAvailableDevicesAsync()
        {
            // Builds DeviceInfo entries from the server's device list in two passes. The first
            // pass looks for a device already bound to this host's identifier for this
            // application. Only if none exists does the second pass add every unbound device for
            // this application. Entries are appended to the shared deviceList, and nothing in this
            // method clears it first, so entries from an earlier call remain ahead of new ones.
            try
            {
                // Default endpoint, used when tenant credentials are known. The host identifier
                // goes into the query string exactly as AppSettings holds it.
                string fullApiAdress = apiDeviceAdress + "/api/Activation/GetAvailableDevices" + "?deviceIdentif=" + AppSettings.Identificator;
                int tenantID = AppSettings.LicenceInfo.TenantID;
                string tenantApiKey = AppSettings.LicenceInfo.TenantApiKey;
                int entityID = AppSettings.LicenceInfo.EntityID;

                HttpClient client = new HttpClient();
                // When tenant ID, API key and entity ID are all set, as GetTenantInfoAsync sets
                // them, the request authenticates with the three tenant headers. Otherwise it
                // switches to the by-identifier endpoint with the fixed TrialUpdate header, so a
                // host that has no tenant data yet can still be offered devices.
                if (tenantID != 0 && tenantApiKey != "" && entityID != 0)
                {
                    client.DefaultRequestHeaders.Add("TenantID", tenantID.ToString());
                    client.DefaultRequestHeaders.Add("TenantApiKey", tenantApiKey);
                    client.DefaultRequestHeaders.Add("EntityID", entityID.ToString());
                }
                else
                {
                    fullApiAdress = apiDeviceAdress + "/api/Activation/GetAvailableDevicesByIdentif" + "?deviceIdentif=" + AppSettings.Identificator;
                    client.DefaultRequestHeaders.Add("TrialUpdate", "TRIAL_UPDATE_KEY_PLACEHOLDER");
                }
                HttpResponseMessage response = await client.GetAsync(fullApiAdress);
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().Result;

                    JArray arr = JArray.Parse(content);
                    // Set only by the first pass. It decides whether the fallback pass over
                    // unbound devices runs at all.
                    bool foundHost = false;
                    foreach (JObject obj in arr.Children<JObject>())
                    {
                        if (obj != null)
                        {
                            // A match needs both this host's identifier and this application's
                            // code, compared as text. For example, an IdAplicatie of 42 matches
                            // the reply value "42" but not "042".
                            if (obj["hostIdentifier"] != null && obj["hostIdentifier"].ToString() == AppSettings.Identificator &&
                                obj["serviceCode"] != null && obj["serviceCode"].ToString() == AppSettings.IdAplicatie.ToString())
                            {
                                DeviceInfo deviceInfo = new DeviceInfo();

                                // Most numeric and boolean fields are parsed only when their text
                                // is non-empty, so a blank value keeps the DeviceInfo default.
                                // tenantID and the three Blocked flags without that guard throw on
                                // blank text, and the whole call then ends in the catch.
                                if (obj["deviceID"] != null && obj["deviceID"].ToString() != "")
                                    deviceInfo.DeviceID = Int32.Parse(obj["deviceID"].ToString());
                                if (obj["deviceName"] != null) deviceInfo.DeviceName = obj["deviceName"].ToString();
                                if (obj["deviceApiKey"] != null) deviceInfo.DeviceApiKey = obj["deviceApiKey"].ToString();
                                if (obj["tenantID"] != null) deviceInfo.TenantID = Int32.Parse(obj["tenantID"].ToString());
                                if (obj["tenantName"] != null) deviceInfo.TenantName = obj["tenantName"].ToString();
                                if (obj["tenantApiKey"] != null) deviceInfo.TenantApiKey = obj["tenantApiKey"].ToString();
                                if (obj["tenantBlocked"] != null)
                                    deviceInfo.TenantBlocked = Boolean.Parse(obj["tenantBlocked"].ToString());
                                if (obj["appTenantServiceID"] != null && obj["appTenantServiceID"].ToString() != "")
                                    deviceInfo.AppTenantServiceID = Int32.Parse(obj["appTenantServiceID"].ToString());
                                if (obj["serviceName"] != null) deviceInfo.ServiceName = obj["serviceName"].ToString();
                                // The service code is parsed as Int64, unlike the other
                                // identifiers, which are Int32.
                                if (obj["serviceCode"] != null && obj["serviceCode"].ToString() != "")
                                    deviceInfo.ServiceCode = Int64.Parse(obj["serviceCode"].ToString());
                                if (obj["serverID"] != null && obj["serverID"].ToString() != "")
                                    deviceInfo.ServerID = Int32.Parse(obj["serverID"].ToString());
                                if (obj["serverName"] != null) deviceInfo.ServerName = obj["serverName"].ToString();
                                if (obj["serviceEndPoint"] != null)
                                    deviceInfo.ServiceEndPoint = obj["serviceEndPoint"].ToString();
                                if (obj["entityID"] != null && obj["entityID"].ToString() != "")
                                    deviceInfo.EntityID = Int32.Parse(obj["entityID"].ToString());
                                if (obj["entityName"] != null) deviceInfo.EntityName = obj["entityName"].ToString();
                                if (obj["fiscalCode"] != null) deviceInfo.FiscalCode = obj["fiscalCode"].ToString();
                                if (obj["hostIdentifier"] != null)
                                    deviceInfo.HostIdentifier = obj["hostIdentifier"].ToString();
                                if (obj["deviceBlocked"] != null && obj["deviceBlocked"].ToString() != "")
                                    deviceInfo.DeviceBlocked = Boolean.Parse(obj["deviceBlocked"].ToString());
                                if (obj["resellerID"] != null && obj["resellerID"].ToString() != "")
                                    deviceInfo.ResellerID = Int32.Parse(obj["resellerID"].ToString());
                                if (obj["resellerName"] != null) deviceInfo.ResellerName = obj["resellerName"].ToString();
                                if (obj["emailSuport"] != null) deviceInfo.ResellerEmail = obj["emailSuport"].ToString();
                                if (obj["phoneSuport"] != null) deviceInfo.ResellerPhone = obj["phoneSuport"].ToString();
                                if (obj["resellerBlocked"] != null)
                                    deviceInfo.ResellerBlocked = Boolean.Parse(obj["resellerBlocked"].ToString());
                                // DateTime.Parse reads the text with the current culture, so the
                                // date format it accepts follows the machine's regional settings.
                                if (obj["expirationDate"] != null && obj["expirationDate"].ToString() != "")
                                    deviceInfo.ExpirationDate = DateTime.Parse(obj["expirationDate"].ToString());
                                if (obj["subscriptionAmount"] != null && obj["subscriptionAmount"].ToString() != "")
                                {
                                    decimal subscriptionAmount = 0;
                                    // Uses the invariant culture, so "12.50" reads as 12.50
                                    // whatever the local decimal separator is. A value that fails
                                    // to parse leaves the out variable at 0, and 0 is stored.
                                    decimal.TryParse(obj["subscriptionAmount"].ToString(), System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out subscriptionAmount);
                                    deviceInfo.SubscriptionAmount = subscriptionAmount;
                                }
                                if (obj["subscriptionDays"] != null && obj["subscriptionDays"].ToString() != "")
                                {
                                    int subscriptionDays=0;
                                    // NumberStyles.Float lets the integer parse accept a decimal
                                    // point with a zero fraction. "30" and "30.0" both give 30,
                                    // while "30.5" fails and stores 0.
                                    int.TryParse(obj["subscriptionDays"].ToString(), System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out subscriptionDays);
                                    deviceInfo.SubscriptionDays = subscriptionDays;
                                }

                                // The break ends the first pass at the first match, so at most one
                                // host-bound device is added.
                                deviceList.Add(deviceInfo);
                                foundHost = true;
                                break;
                            }
                        }
                    }

                    // Fallback pass: reached only when no device is bound to this host yet. It
                    // offers every free device of this application as a choice.
                    if (!foundHost)
                    {
                        foreach (JObject obj in arr.Children<JObject>())
                        {
                            if (obj != null)
                            {
                                // A device counts as unbound when its hostIdentifier key is
                                // missing or empty. Its serviceCode must still equal this
                                // application's identifier.
                                if ((obj["hostIdentifier"] == null || obj["hostIdentifier"].ToString() == "") &&
                                    obj["serviceCode"] != null && obj["serviceCode"].ToString() == AppSettings.IdAplicatie)
                                {
                                    DeviceInfo deviceInfo = new DeviceInfo();

                                    if (obj["deviceID"] != null && obj["deviceID"].ToString() != "")
                                        deviceInfo.DeviceID = Int32.Parse(obj["deviceID"].ToString());
                                    if (obj["deviceName"] != null) deviceInfo.DeviceName = obj["deviceName"].ToString();
                                    if (obj["deviceApiKey"] != null) deviceInfo.DeviceApiKey = obj["deviceApiKey"].ToString();
                                    if (obj["tenantID"] != null) deviceInfo.TenantID = Int32.Parse(obj["tenantID"].ToString());
                                    if (obj["tenantName"] != null) deviceInfo.TenantName = obj["tenantName"].ToString();
                                    if (obj["tenantApiKey"] != null) deviceInfo.TenantApiKey = obj["tenantApiKey"].ToString();
                                    if (obj["tenantBlocked"] != null)
                                        deviceInfo.TenantBlocked = Boolean.Parse(obj["tenantBlocked"].ToString());
                                    if (obj["appTenantServiceID"] != null && obj["appTenantServiceID"].ToString() != "")
                                        deviceInfo.AppTenantServiceID = Int32.Parse(obj["appTenantServiceID"].ToString());
                                    if (obj["serviceName"] != null) deviceInfo.ServiceName = obj["serviceName"].ToString();
                                    if (obj["serviceCode"] != null && obj["serviceCode"].ToString() != "")
                                        deviceInfo.ServiceCode = Int64.Parse(obj["serviceCode"].ToString());
                                    if (obj["serverID"] != null && obj["serverID"].ToString() != "")
                                        deviceInfo.ServerID = Int32.Parse(obj["serverID"].ToString());
                                    if (obj["serverName"] != null) deviceInfo.ServerName = obj["serverName"].ToString();
                                    if (obj["serviceEndPoint"] != null)
                                        deviceInfo.ServiceEndPoint = obj["serviceEndPoint"].ToString();
                                    if (obj["entityID"] != null && obj["entityID"].ToString() != "")
                                        deviceInfo.EntityID = Int32.Parse(obj["entityID"].ToString());
                                    if (obj["entityName"] != null) deviceInfo.EntityName = obj["entityName"].ToString();
                                    if (obj["fiscalCode"] != null) deviceInfo.FiscalCode = obj["fiscalCode"].ToString();
                                    if (obj["hostIdentifier"] != null)
                                        deviceInfo.HostIdentifier = obj["hostIdentifier"].ToString();
                                    if (obj["deviceBlocked"] != null && obj["deviceBlocked"].ToString() != "")
                                        deviceInfo.DeviceBlocked = Boolean.Parse(obj["deviceBlocked"].ToString());
                                    if (obj["resellerID"] != null && obj["resellerID"].ToString() != "")
                                        deviceInfo.ResellerID = Int32.Parse(obj["resellerID"].ToString());
                                    if (obj["resellerName"] != null)
                                        deviceInfo.ResellerName = obj["resellerName"].ToString();
                                    if (obj["emailSuport"] != null) deviceInfo.ResellerEmail = obj["emailSuport"].ToString();
                                    if (obj["phoneSuport"] != null) deviceInfo.ResellerPhone = obj["phoneSuport"].ToString();
                                    if (obj["resellerBlocked"] != null)
                                        deviceInfo.ResellerBlocked = Boolean.Parse(obj["resellerBlocked"].ToString());
                                    if (obj["expirationDate"] != null && obj["expirationDate"].ToString() != "")
                                        deviceInfo.ExpirationDate = DateTime.Parse(obj["expirationDate"].ToString());
                                    if (obj["subscriptionAmount"] != null && obj["subscriptionAmount"].ToString() != "")
                                    {
                                        decimal subscriptionAmount = 0;
                                        decimal.TryParse(obj["subscriptionAmount"].ToString(), System.Globalization.NumberStyles.Float,
                                        System.Globalization.CultureInfo.InvariantCulture, out subscriptionAmount);
                                        deviceInfo.SubscriptionAmount = subscriptionAmount;
                                    }
                                    if (obj["subscriptionDays"] != null && obj["subscriptionDays"].ToString() != "")
                                    {
                                        int subscriptionDays = 0;
                                        int.TryParse(obj["subscriptionDays"].ToString(), System.Globalization.NumberStyles.Float,
                                        System.Globalization.CultureInfo.InvariantCulture, out subscriptionDays);
                                        deviceInfo.SubscriptionDays = subscriptionDays;
                                    }
                                    // No break here, so every unbound match is appended, and the
                                    // list can hold several candidates for UpdateDeviceHostAsync
                                    // to choose from.
                                    deviceList.Add(deviceInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Xcp)
            {
                Console.WriteLine(Xcp.Message);
            }
        }

        /// <summary>
        /// UpdateDeviceHost
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> UpdateDeviceHostAsync(int deviceId)
        {
            // Asks the server to bind deviceId to this host. If the server accepts and the device
            // is in DeviceList, all of that device's fields are copied into LicenceInfo and the
            // licence file is rewritten. Returns true only in that case. A zero id or an empty
            // host identifier returns false without sending any request.
            bool succes = false;
            string hostIdentifier = AppSettings.Identificator;
            try
            {
                if (deviceId != 0 && hostIdentifier != "")
                {
                    string fullApiAdress = apiDeviceAdress + "/api/Activation/updatedevicehost" + "?deviceId=" + deviceId.ToString()
                    + "&hostIdentifier=" + hostIdentifier;
                    HttpClient client = new HttpClient();
                    // With tenant credentials the request goes to the updatedevicehost endpoint
                    // under the tenant headers. Otherwise it takes the trial path,
                    // SetDeviceActivated with the TrialUpdate header.
                    if (AppSettings.LicenceInfo.TenantID != 0 && AppSettings.LicenceInfo.TenantApiKey != "")
                    {
                        client.DefaultRequestHeaders.Add("TenantID", AppSettings.LicenceInfo.TenantID.ToString());
                        client.DefaultRequestHeaders.Add("TenantApiKey", AppSettings.LicenceInfo.TenantApiKey);
                    }
                    else
                    {                        
                        int tenantID = 0;
                        // The trial path needs a tenant id and takes it from the first DeviceList
                        // entry. If the list is empty, tenantId=0 is sent.
                        foreach (var item in DeviceList)
                        {
                            tenantID = item.TenantID;
                            break;
                        }
                        fullApiAdress = apiDeviceAdress + "/api/Activation/SetDeviceActivated" + "?tenantId="+tenantID.ToString()+"&deviceId=" + deviceId.ToString()
                        + "&hostIdentifier=" + hostIdentifier;
                        client.DefaultRequestHeaders.Add("TrialUpdate", "TRIAL_UPDATE_KEY_PLACEHOLDER");
                    }

                    HttpResponseMessage response = await client.GetAsync(fullApiAdress);
                    if (response.IsSuccessStatusCode)
                    {
                        // Assigned before the search, so LicenceInfo.DeviceID holds the new id
                        // even when the device is not found in DeviceList. In that case nothing is
                        // saved and the method returns false.
                        AppSettings.LicenceInfo.DeviceID = deviceId;

                        foreach (var item in DeviceList)
                        {
                            if (item.DeviceID == deviceId)
                            {
                                // The matched entry overwrites the tenant credentials too, so
                                // later requests use the values the device list carried rather
                                // than those from GetTenantInfoAsync.
                                AppSettings.LicenceInfo.DeviceID = item.DeviceID;
                                AppSettings.LicenceInfo.DeviceName = item.DeviceName;
                                AppSettings.LicenceInfo.DeviceApiKey = item.DeviceApiKey;
                                AppSettings.LicenceInfo.TenantID = item.TenantID;
                                AppSettings.LicenceInfo.TenantName = item.TenantName;
                                AppSettings.LicenceInfo.TenantApiKey = item.TenantApiKey;
                                AppSettings.LicenceInfo.TenantBlocked = item.TenantBlocked;
                                AppSettings.LicenceInfo.AppTenantServiceID = item.AppTenantServiceID;
                                AppSettings.LicenceInfo.ServiceName = item.ServiceName;
                                AppSettings.LicenceInfo.ServiceCode = item.ServiceCode;
                                AppSettings.LicenceInfo.ServerID = item.ServerID;
                                AppSettings.LicenceInfo.ServerName = item.ServerName;
                                AppSettings.LicenceInfo.ServiceEndPoint = item.ServiceEndPoint;
                                AppSettings.LicenceInfo.EntityID = item.EntityID;
                                AppSettings.LicenceInfo.EntityName = item.EntityName;
                                AppSettings.LicenceInfo.FiscalCode = item.FiscalCode;
                                AppSettings.LicenceInfo.HostIdentifier = item.HostIdentifier;
                                AppSettings.LicenceInfo.DeviceBlocked = item.DeviceBlocked;
                                AppSettings.LicenceInfo.ResellerID = item.ResellerID;
                                AppSettings.LicenceInfo.ResellerName = item.ResellerName;
                                AppSettings.LicenceInfo.ResellerEmail = item.ResellerEmail;
                                AppSettings.LicenceInfo.ResellerPhone = item.ResellerPhone;
                                AppSettings.LicenceInfo.ResellerBlocked = item.ResellerBlocked;
                                AppSettings.LicenceInfo.ExpirationDate = item.ExpirationDate;
                                AppSettings.LicenceInfo.SubscriptionAmount = item.SubscriptionAmount;
                                AppSettings.LicenceInfo.SubscriptionDays = item.SubscriptionDays;
                                // Records this host's identifier in the saved licence next to the
                                // device data.
                                AppSettings.LicenceInfo.Identificator = AppSettings.Identificator;

                                // Serializes the whole LicenceInfo object, encrypts the JSON text
                                // with Crypto and overwrites the licence file. The file therefore
                                // always holds the complete current state, not just the fields
                                // changed here.
                                string jsonObject = JsonConvert.SerializeObject(AppSettings.LicenceInfo);
                                Crypto crypto = new Crypto();
                                string ecrytedFile = crypto.Encrypt(jsonObject);
                                File.WriteAllText(AppSettings.FisierInfoLicente, ecrytedFile);
                                
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // A rejected binding resets DeviceID to 0, which makes
                        // UpdateDeviceInfoAsync skip its request.
                        AppSettings.LicenceInfo.DeviceID = 0;
                        return false;
                    }
                }
                // Reached when the id or identifier check fails, and also when the server accepted
                // the binding but the device was not in DeviceList. Both cases return false.
                return succes;
            }
            catch (Exception Xcp)
            {
                Console.WriteLine(Xcp.Message);
            }
            return succes;
        }

        /// <summary>
        /// GetTenantResellerAsync
        /// </summary>
        /// <param name="codFiscal"></param>
        /// <returns></returns>
        public static async Task GetTenantResellerAsync(string codFiscal)
        {
            try
            {
                if (codFiscal != "")
                {
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("FiscalCode", codFiscal);
                    string fullApiAdress = apiDeviceAdress + "/api/trial/GetTenantReseller";
                    HttpResponseMessage response = await client.GetAsync(fullApiAdress);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync().Result;

                        JArray arr = JArray.Parse(content);
                        foreach (JObject obj in arr.Children<JObject>())
                        {
                            if (obj != null)
                            {
                                
                            }
                        }
                    }
                }
            }
            catch (Exception Xcp)
            {
                Console.WriteLine(Xcp);
            }
        }

        /// <summary>
        /// UpdateTrialInfo
        /// </summary>
        /// <returns></returns>
        public static async Task UpdateTrialInfo()
        {
            // Posts this host's application and system details as JSON, using only the fixed
            // TrialUpdate header. When the reply's Status is "ok", its Message carries the trial
            // end date. LicenceInfo.TrialEnd, AppSettings.ZileRamase and the licence file are
            // updated only when that text differs from the stored end date.
            try
            {
                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("TrialUpdate", "TRIAL_UPDATE_KEY_PLACEHOLDER");

                TrialInfo trialInfo = new TrialInfo();
                trialInfo.ServiceCode = AppSettings.IdAplicatie;
                trialInfo.ServiceName = AppSettings.NumeAplicatie;
                trialInfo.Identif = AppSettings.Identificator;
                trialInfo.Entity = AppSettings.Entity;
                trialInfo.FiscalCode = AppSettings.FiscalCode;
                trialInfo.Locality = AppSettings.Locality;
                trialInfo.OperatingSystem = AppSettings.OperatingSystem;
                trialInfo.OsName = AppSettings.OsName;
                trialInfo.SystemName = AppSettings.SystemName;
                trialInfo.SystemInfo = AppSettings.SystemInfo;
                // The reseller fields come from LicenceInfo, so they are whatever the last device
                // binding or refresh stored, or their defaults if neither has run.
                trialInfo.ResellerId = AppSettings.LicenceInfo.ResellerID;
                trialInfo.ResellerName = AppSettings.LicenceInfo.ResellerName;
                string fullApiAdress = apiDeviceAdress + "/api/trial/updatetrialinfo";
                var json = JsonConvert.SerializeObject(trialInfo);
                // The Accept header asks for a JSON reply, which is deserialized into RequestInfo
                // below.
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                HttpResponseMessage response = await client.PostAsync(fullApiAdress, new StringContent(json, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().Result;
                    if (content != "")
                    {
                        RequestInfo requestInfo = JsonConvert.DeserializeObject<RequestInfo>(content);
                        if (requestInfo.Status == "ok")
                        {
                            DateTime dataExpirareTrialFromSrv = DateTime.Now.AddDays(AppSettings.ZileRamase);
                            DateTime.TryParse(requestInfo.Message,out dataExpirareTrialFromSrv);
                            bool salveazaLicenta = false;
                            // The comparison is textual against the stored date formatted as
                            // dd.MM.yyyy. A reply in any other shape, such as one with a time part
                            // or other separators, always counts as changed and causes a save.
                            if(AppSettings.LicenceInfo.TrialEnd.ToString("dd.MM.yyyy") != requestInfo.Message)
                                salveazaLicenta = true;

                            if (salveazaLicenta)
                            {
                                AppSettings.LicenceInfo.TrialEnd = dataExpirareTrialFromSrv;
                                // Remaining days are measured from today's midnight and keep their
                                // fraction. For example, an end at 18:00 two days ahead gives
                                // 2.75. A past end date is clamped to 0.
                                TimeSpan tsZileRamase = AppSettings.LicenceInfo.TrialEnd - DateTime.Today;
                                double zileRamase = tsZileRamase.TotalDays;
                                if (zileRamase < 0) zileRamase = 0;
                                AppSettings.ZileRamase = zileRamase;

                                string jsonObject = JsonConvert.SerializeObject(AppSettings.LicenceInfo);
                                Crypto crypto = new Crypto();
                                string ecrytedFile = crypto.Encrypt(jsonObject);
                                // Same encrypted full-object write as in UpdateDeviceHostAsync, so
                                // TrialEnd survives a restart only through this file.
                                File.WriteAllText(AppSettings.FisierInfoLicente, ecrytedFile);
                            }
                        }//ok
                    }//content
                }//success
                else
                {
                    return;
                }
            }
            catch (Exception Xcp)
            {
                Console.WriteLine(Xcp.Message);
            }
        }

        /// <summary>
        /// Reports this machine's operating system and name for the licensed device. Each device
        /// object in the reply is then compared field by field with LicenceInfo. When any field
        /// differs, the server values are copied in, AppSettings.InfoDistribuitor is refreshed and
        /// the encrypted licence file is rewritten. The method needs TenantID, TenantApiKey and
        /// DeviceID all set, as a successful UpdateDeviceHostAsync leaves them. Otherwise it sends
        /// nothing.
        /// </summary>
        public static async Task UpdateDeviceInfoAsync()
        {
            try
            {
                int tenantID = AppSettings.LicenceInfo.TenantID;
                string tenantApiKey = AppSettings.LicenceInfo.TenantApiKey;
                int deviceID = AppSettings.LicenceInfo.DeviceID;
                if (tenantID != 0 && tenantApiKey != "" && deviceID != 0)
                {
                    HttpClient client = new HttpClient();                    
                    client.DefaultRequestHeaders.Add("TenantID", tenantID.ToString());
                    client.DefaultRequestHeaders.Add("TenantApiKey", tenantApiKey);

                    string operatingSystem = AppSettings.OperatingSystem;
                    // The system name comes from Environment.MachineName here, not from
                    // AppSettings.SystemName as in UpdateTrialInfo.
                    string systemName = Environment.MachineName;

                    string fullApiAdress = apiDeviceAdress + "/api/Application/updatedeviceinfo" + "?deviceId=" + deviceID.ToString();

                    DeviceInfoUpd deviceInfoUpd = new DeviceInfoUpd();
                    deviceInfoUpd.OperatingSystem = operatingSystem;
                    deviceInfoUpd.SystemName = systemName;
                    var json = JsonConvert.SerializeObject(deviceInfoUpd);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    HttpResponseMessage response = await client.PostAsync(fullApiAdress, new StringContent(json, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync().Result;

                        // The reply is expected to be an array. Each object is handled in turn
                        // against the current LicenceInfo, so if several objects come back, each
                        // one can overwrite what the previous one saved.
                        JArray arr = JArray.Parse(content);
                        foreach (JObject obj in arr.Children<JObject>())
                        {
                            if (obj != null)
                            {
                                DeviceInfo deviceInfo = new DeviceInfo();

                                if (obj["deviceID"] != null && obj["deviceID"].ToString() != "")
                                    deviceInfo.DeviceID = Int32.Parse(obj["deviceID"].ToString());
                                if (obj["deviceName"] != null) deviceInfo.DeviceName = obj["deviceName"].ToString();
                                if (obj["deviceApiKey"] != null) deviceInfo.DeviceApiKey = obj["deviceApiKey"].ToString();
                                // tenantID has no empty-text guard, unlike the other IDs. A blank
                                // value throws and the catch ends processing of the remaining
                                // objects.
                                if (obj["tenantID"] != null) deviceInfo.TenantID = Int32.Parse(obj["tenantID"].ToString());
                                if (obj["tenantName"] != null)
                                    deviceInfo.TenantName = obj["tenantName"].ToString();
                                if (obj["tenantBlocked"] != null)
                                    deviceInfo.TenantBlocked = Boolean.Parse(obj["tenantBlocked"].ToString());
                                if (obj["appTenantServiceID"] != null && obj["appTenantServiceID"].ToString() != "")
                                    deviceInfo.AppTenantServiceID = Int32.Parse(obj["appTenantServiceID"].ToString());
                                if (obj["serviceName"] != null) deviceInfo.ServiceName = obj["serviceName"].ToString();
                                if (obj["serviceCode"] != null && obj["serviceCode"].ToString() != "")
                                    deviceInfo.ServiceCode = Int64.Parse(obj["serviceCode"].ToString());
                                if (obj["serverID"] != null && obj["serverID"].ToString() != "")
                                    deviceInfo.ServerID = Int32.Parse(obj["serverID"].ToString());
                                if (obj["serverName"] != null) deviceInfo.ServerName = obj["serverName"].ToString();
                                if (obj["serviceEndPoint"] != null)
                                    deviceInfo.ServiceEndPoint = obj["serviceEndPoint"].ToString();
                                if (obj["entityID"] != null && obj["entityID"].ToString() != "")
                                    deviceInfo.EntityID = Int32.Parse(obj["entityID"].ToString());
                                if (obj["entityName"] != null) deviceInfo.EntityName = obj["entityName"].ToString();
                                if (obj["fiscalCode"] != null) deviceInfo.FiscalCode = obj["fiscalCode"].ToString();
                                if (obj["hostIdentifier"] != null)
                                    deviceInfo.HostIdentifier = obj["hostIdentifier"].ToString();
                                if (obj["deviceBlocked"] != null && obj["deviceBlocked"].ToString() != "")
                                    deviceInfo.DeviceBlocked = Boolean.Parse(obj["deviceBlocked"].ToString());
                                if (obj["resellerID"] != null && obj["resellerID"].ToString() != "")
                                    deviceInfo.ResellerID = Int32.Parse(obj["resellerID"].ToString());
                                if (obj["resellerName"] != null) deviceInfo.ResellerName = obj["resellerName"].ToString();
                                if (obj["emailSuport"] != null) deviceInfo.ResellerEmail = obj["emailSuport"].ToString();
                                if (obj["phoneSuport"] != null) deviceInfo.ResellerPhone = obj["phoneSuport"].ToString();
                                if (obj["resellerBlocked"] != null)
                                    deviceInfo.ResellerBlocked = Boolean.Parse(obj["resellerBlocked"].ToString());
                                if (obj["expirationDate"] != null && obj["expirationDate"].ToString() != "")
                                    deviceInfo.ExpirationDate = DateTime.Parse(obj["expirationDate"].ToString());
                                if (obj["subscriptionAmount"] != null && obj["subscriptionAmount"].ToString() != "")
                                {
                                    decimal subscriptionAmount = 0;
                                    decimal.TryParse(obj["subscriptionAmount"].ToString(), System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out subscriptionAmount);
                                    deviceInfo.SubscriptionAmount = subscriptionAmount;
                                }
                                if (obj["subscriptionDays"] != null && obj["subscriptionDays"].ToString() != "")
                                {
                                    int subscriptionDays = 0;
                                    int.TryParse(obj["subscriptionDays"].ToString(), System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out subscriptionDays);
                                    deviceInfo.SubscriptionDays = subscriptionDays;
                                }

                                // Any single difference is enough to save. When every compared
                                // field matches, the file is not rewritten. DeviceID, DeviceApiKey
                                // and TenantApiKey take no part in the comparison or the copy, so
                                // the device identity and the request keys stay as stored.
                                bool salveazaLicenta = false;

                                if (AppSettings.LicenceInfo.DeviceName != deviceInfo.DeviceName)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.TenantID != deviceInfo.TenantID)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.TenantName != deviceInfo.TenantName)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.TenantBlocked != deviceInfo.TenantBlocked)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.AppTenantServiceID != deviceInfo.AppTenantServiceID)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ServiceName != deviceInfo.ServiceName)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ServiceCode != deviceInfo.ServiceCode)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ServerID != deviceInfo.ServerID)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ServerName != deviceInfo.ServerName)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ServiceEndPoint != deviceInfo.ServiceEndPoint)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.EntityID != deviceInfo.EntityID)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.EntityName != deviceInfo.EntityName)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.FiscalCode != deviceInfo.FiscalCode)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.HostIdentifier != deviceInfo.HostIdentifier)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.DeviceBlocked != deviceInfo.DeviceBlocked)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ResellerID != deviceInfo.ResellerID)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ResellerName != deviceInfo.ResellerName)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ResellerEmail != deviceInfo.ResellerEmail)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ResellerPhone != deviceInfo.ResellerPhone)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.ResellerBlocked != deviceInfo.ResellerBlocked)
                                    salveazaLicenta = true;
                                // DateTime and decimal compare by value. For example, an
                                // expiration that moves by one second, or an amount going from
                                // 10.00 to 10.50, each trigger a save.
                                if (AppSettings.LicenceInfo.ExpirationDate != deviceInfo.ExpirationDate)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.SubscriptionAmount != deviceInfo.SubscriptionAmount)
                                    salveazaLicenta = true;
                                if (AppSettings.LicenceInfo.SubscriptionDays != deviceInfo.SubscriptionDays)
                                    salveazaLicenta = true;

                                if (salveazaLicenta)
                                {
                                    AppSettings.LicenceInfo.DeviceName = deviceInfo.DeviceName;
                                    AppSettings.LicenceInfo.TenantID = deviceInfo.TenantID;
                                    AppSettings.LicenceInfo.TenantName = deviceInfo.TenantName;
                                    AppSettings.LicenceInfo.TenantBlocked = deviceInfo.TenantBlocked;
                                    AppSettings.LicenceInfo.AppTenantServiceID = deviceInfo.AppTenantServiceID;
                                    AppSettings.LicenceInfo.ServiceName = deviceInfo.ServiceName;
                                    AppSettings.LicenceInfo.ServiceCode = deviceInfo.ServiceCode;
                                    AppSettings.LicenceInfo.ServerID = deviceInfo.ServerID;
                                    AppSettings.LicenceInfo.ServerName = deviceInfo.ServerName;
                                    AppSettings.LicenceInfo.ServiceEndPoint = deviceInfo.ServiceEndPoint;
                                    AppSettings.LicenceInfo.EntityID = deviceInfo.EntityID;
                                    AppSettings.LicenceInfo.EntityName = deviceInfo.EntityName;
                                    AppSettings.LicenceInfo.FiscalCode = deviceInfo.FiscalCode;
                                    AppSettings.LicenceInfo.HostIdentifier = deviceInfo.HostIdentifier;
                                    AppSettings.LicenceInfo.DeviceBlocked = deviceInfo.DeviceBlocked;
                                    AppSettings.LicenceInfo.ResellerID = deviceInfo.ResellerID;
                                    AppSettings.LicenceInfo.ResellerName = deviceInfo.ResellerName;
                                    AppSettings.LicenceInfo.ResellerEmail = deviceInfo.ResellerEmail;
                                    AppSettings.LicenceInfo.ResellerPhone = deviceInfo.ResellerPhone;
                                    AppSettings.LicenceInfo.ResellerBlocked = deviceInfo.ResellerBlocked;
                                    AppSettings.LicenceInfo.ExpirationDate = deviceInfo.ExpirationDate;
                                    AppSettings.LicenceInfo.SubscriptionAmount = deviceInfo.SubscriptionAmount;
                                    AppSettings.LicenceInfo.SubscriptionDays = deviceInfo.SubscriptionDays;

                                    // The distributor text is three lines, name, email and phone,
                                    // each ending in a newline. It is rebuilt only when the
                                    // reseller name is non-empty. Otherwise the earlier text
                                    // stays.
                                    if (AppSettings.LicenceInfo.ResellerName != "" &&
                                        AppSettings.LicenceInfo.ResellerName != null)
                                        AppSettings.InfoDistribuitor = AppSettings.LicenceInfo.ResellerName + Environment.NewLine +
                                            AppSettings.LicenceInfo.ResellerEmail + Environment.NewLine +
                                            AppSettings.LicenceInfo.ResellerPhone + Environment.NewLine;

                                    // Writes the whole updated LicenceInfo through the same
                                    // encrypt-and-overwrite step used by the other methods.
                                    string jsonObject = JsonConvert.SerializeObject(AppSettings.LicenceInfo);
                                    Crypto crypto = new Crypto();
                                    string ecrytedFile = crypto.Encrypt(jsonObject);
                                    File.WriteAllText(AppSettings.FisierInfoLicente, ecrytedFile);
                                }
                            }
                        }
                    }//success
                }//licence info
            }
            catch (Exception Xcp)
            {
                Console.WriteLine(Xcp.Message);
            }
        }

        /// <summary>
        /// Fetches messages for the stored reseller, passing maxModifUtc unchanged as the lastModif
        /// query value. Tenant id, API key and reseller id must all be set. If any is missing, or
        /// the status is not success, the body is empty or an exception occurs, the method returns
        /// the empty list created at the start.
        /// </summary>
        public static async Task<List<AppMessage>> GetMessagesAsync(long maxModifUtc)
        {
            List<AppMessage> appMessages = new List<AppMessage>();

            try
            {
                int tenantId = AppSettings.LicenceInfo.TenantID;
                string tenantApiKey = AppSettings.LicenceInfo.TenantApiKey;
                int resellerId = AppSettings.LicenceInfo.ResellerID;
                if (tenantId != 0 && tenantApiKey != "" && resellerId != 0)
                {
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("TenantID", tenantId.ToString());
                    client.DefaultRequestHeaders.Add("TenantApiKey", tenantApiKey);

                    string fullApiAdress = apiDeviceAdress + "/api/Application/GetMessages" + "?resellerId=" + resellerId.ToString() +
                    "&lastModif=" + maxModifUtc.ToString();
                    HttpResponseMessage response = await client.GetAsync(fullApiAdress);
                    if (!response.IsSuccessStatusCode)
                    {
                        return appMessages;
                    }
                    var content = response.Content.ReadAsStringAsync().Result;
                    if (content != "")
                    {
                        // The whole reply replaces the empty list, so the caller receives exactly
                        // what the server sent for that lastModif value.
                        appMessages = JsonConvert.DeserializeObject<List<AppMessage>>(content);
                    }
                }
            }
            catch (Exception Xcp)
            {
                Console.WriteLine(Xcp.Message);
            }
            return appMessages;
        }
        /// <summary>
        /// Fetches available updates for the stored tenant service, with the same tenant header
        /// scheme and checks as GetMessagesAsync, keyed by AppTenantServiceID instead of the
        /// reseller. Missing credentials, a non-success status or an exception return the empty
        /// list created at the start.
        /// </summary>
        public static async Task<List<AppUpdate>> GetUpdatesAsync()
        {
            List<AppUpdate> appUpdates = new List<AppUpdate>();

            try
            {
                int tenantId = AppSettings.LicenceInfo.TenantID;
                string tenantApiKey = AppSettings.LicenceInfo.TenantApiKey;
                int tenantServiceId = AppSettings.LicenceInfo.AppTenantServiceID;
                if (tenantId != 0 && tenantApiKey != "" && tenantServiceId != 0)
                {
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("TenantID", tenantId.ToString());
                    client.DefaultRequestHeaders.Add("TenantApiKey", tenantApiKey);

                    string fullApiAdress = apiDeviceAdress + "/api/Application/GetUpdates" + "?tenantServiceId=" + tenantServiceId.ToString();
                    HttpResponseMessage response = await client.GetAsync(fullApiAdress);
                    if (!response.IsSuccessStatusCode)
                    {
                        return appUpdates;
                    }
                    var content = response.Content.ReadAsStringAsync().Result;                    
                    appUpdates = JsonConvert.DeserializeObject<List<AppUpdate>>(content);
                }
            }
            catch (Exception Xcp)
            {
                Console.WriteLine(Xcp.Message);
            }
            return appUpdates;
        }
        
        /// <summary>
        /// Assigning a new list replaces the shared one, and that list is then what
        /// UpdateDeviceHostAsync searches and takes its trial tenant id from.
        /// </summary>
        public static List<DeviceInfo> DeviceList { get => deviceList; set => deviceList = value; }
        /// <summary>
        /// Read-only access to the base address the endpoints are built from.
        /// </summary>
        public static string ApiDeviceAdress => apiDeviceAdress;
        public static int TempDeviceID { get => tempDeviceID; set => tempDeviceID = value; }
    }
}
