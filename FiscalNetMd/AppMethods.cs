/*
 * Static helpers for licensing, permission and folder setup, update checks, a raw TCP exchange and
 * parsing of caret-separated receipt commands. The licensing methods fill a MelvavelLicenta or the
 * AltaVo AppAuthorize state from AppSettings and device data, then read the outcome back from the
 * shared AltaVo.AppSettings.LicenceInfo and AppAuthorize.DeviceList, so each result depends on
 * what those shared objects hold after the awaited calls. CreateFolders should run before
 * CheckUpdateStandalone and DownloadAsync, because both write into the Update subfolder of
 * MainFolder. GetBonFromTxt turns text lines into a Receipt of typed ReceiptLine and
 * ReceiptPayment items, and reports the first bad line through OperationResult and the IMessage
 * alert service. Most failures are caught and sent to App Center crash tracking instead of being
 * thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

using Xamarin.Forms;
using Xamarin.Essentials;

using AltaVo.Models;
using AltaVo.Licentiere;
using Unosquare.Labs.EmbedIO;

using Newtonsoft.Json;
using AltaVo;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using FiscalNetMd.Models;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Language;

using DeviceInfo = AltaVo.Models.DeviceInfo;

namespace FiscalNetMd
{
    /// <summary>
    /// The class keeps no fields of its own. Its methods share state through AppSettings,
    /// AltaVo.AppSettings and AppAuthorize, and the public constructor does nothing.
    /// </summary>
    public class AppMethods
    {
        public AppMethods()
        {
        }

        /// <summary>
        /// Forwards the given exception to App Center crash reporting.
        /// </summary>
        public static void ErrorCapture(Exception ex = null, List<string> f = null)
        {
            Crashes.TrackError(ex);
        }

        /// <summary>
        /// Builds a licence-check request from the stored application settings and this device's
        /// description, runs the check, and copies the outcome into a LicenseInfo.
        /// </summary>
        public static async Task<LicenseInfo> StatusLicenta()
        {
            var device = DependencyService.Get<IDeviceInfo>();
            var licenta = new MelvavelLicenta();
            licenta.IdAplicatie = AppSettings.IdAplicatie;
            licenta.Identificator = AppSettings.Identificator;
            licenta.NumeAplicatie = AppSettings.NumeAplicatie;
            licenta.OperatingSystem = AppSettings.OperatingSystem;
            licenta.FiscalCode = AppSettings.CodFiscal;
            licenta.DirectorPersistentData = AppSettings.MainFolder;

            // The OS label is the runtime's version string plus a bitness suffix: " x64" on a
            // 64-bit OS and " x32" otherwise.
            string osload = System.Environment.OSVersion.VersionString;
            if (System.Environment.Is64BitOperatingSystem)
            {
                osload = osload + " x64";
            }
            else
            {
                osload = osload + " x32";
            }
            licenta.OsName = osload;
            // Product name, CPU and RAM text come from the platform IDeviceInfo service, and the
            // CPU and RAM parts are joined with " - ".
            licenta.SystemName = device.ProductName();
            licenta.SystemInfo = device.CPUInfo() + " - " + device.TotalRAM();

            // Object initializers run in written order, so VerificaLicenta is awaited before
            // InfoDistribuitor, ZileRamase and ObservatiiEroare are read from licenta; those three
            // are read only after the check completes.
            return new LicenseInfo
            {
                Status = await licenta.VerificaLicenta(),
                InfoDistribuitor = licenta.InfoDistribuitor,
                ZileRamase = licenta.ZileRamase,
                ObservatiiEroare = licenta.ObservatiiEroare
            };
        }

        /// <summary>
        /// Activates without a fiscal code, using the tenant already held in
        /// AltaVo.AppSettings. Here Identificator has "-" and IdAplicatie appended.
        /// </summary>
        public static async Task<string> ActivareAplicatie()
        {
            var device = DependencyService.Get<IDeviceInfo>();
            MelvavelLicenta licenta = new MelvavelLicenta()
            {
                IdAplicatie = AppSettings.IdAplicatie,
                Identificator = AppSettings.Identificator + "-" + AppSettings.IdAplicatie,
                NumeAplicatie = AppSettings.NumeAplicatie,
                OperatingSystem = AppSettings.OperatingSystem,
                DirectorPersistentData = AppSettings.MainFolder,
            };

            string osload = System.Environment.OSVersion.VersionString;
            if (System.Environment.Is64BitOperatingSystem)
            {
                osload = osload + " x64";
            }
            else
            {
                osload = osload + " x32";
            }
            licenta.OsName = osload;
            licenta.SystemName = device.ProductName();
            licenta.SystemInfo = device.CPUInfo() + " - " + device.TotalRAM();
            string result = "";

            // DeviceList is a shared static list. It is emptied before the fetch, so entries left
            // by an earlier call are never counted or tried below.
            AppAuthorize.DeviceList.Clear();
            await AppAuthorize.GetEntityAvailableDevicesAsync();

            // An empty list gives the "no licences" message without any device update call.
            if (AppAuthorize.DeviceList.Count > 0)
            {
                //*********************** ALOCA LICENTA ***********************
                foreach (DeviceInfo d in AppAuthorize.DeviceList)
                {
                    // Both branches below break, so only the first device in the list is ever
                    // tried. A failure on it ends activation instead of moving on to the next
                    // device.
                    int DeviceID = d.DeviceID;
                    bool activation = await AppAuthorize.UpdateDeviceHostAsync(DeviceID);
                    // Success needs both the returned flag and the shared LicenceInfo.DeviceID to
                    // equal the device ID just sent.
                    if (activation == true && AltaVo.AppSettings.LicenceInfo.DeviceID == DeviceID)
                    {
                        result = "Aplicatia a fost activata! Reporniti aplicatia ... ";
                        break;
                    }
                    else
                    {
                        result = "Eroare la alocarea licenței! Reîncercați alocarea!";
                        break;
                    }
                }
            }
            else
            {
                result = "Nu sunt licențe de activat!";
            }

            return result;
        }

        public static async Task<string> ActivareAplicatieCui(string fiscalcode = null)
        {
            // Takes the fiscal code from the argument or from a prompt, looks up the tenant,
            // fetches the available devices and assigns the first one to this host. It returns a
            // localized message, or an empty string when no activation was attempted.
            string result = "";
            string CodFiscal = "";
            if (string.IsNullOrEmpty(fiscalcode))
            {
                // The prompt is shown only when no code was passed. A null or empty answer, as
                // after Cancel, falls through to the no-licence message below.
                CodFiscal = await Application.Current.MainPage.DisplayPromptAsync("", AppResource.Prompt_CodFiscal, "OK", "Cancel");
            }
            if (!string.IsNullOrEmpty(fiscalcode))
            {
                CodFiscal = fiscalcode;
            }
            if (string.IsNullOrEmpty(CodFiscal))
            {
                result = AppResource.NoAvaibleLicense;
                return result;
            }
            // Normalizes the code, e.g. " RO12345 " becomes "12345". Every "ro" is removed after
            // lower-casing, not only a leading one, so "RO12ro3" becomes "123".
            CodFiscal = CodFiscal.Trim().ToLower().Replace("ro", "");
            List<DeviceInfo> devices = new List<DeviceInfo>();
            DeviceInfo SelectedDevice = null;
            try
            {
                // The code is stored in the shared LicenceInfo before the tenant lookup. The test
                // below then reads TenantID, TenantApiKey and EntityID from that same shared
                // object.
                AltaVo.AppSettings.LicenceInfo.LicFiscalCode = CodFiscal;
                await AppAuthorize.GetTenantInfoAsync(CodFiscal, "masterkey");
                // If any of the three tenant values is missing, devices stays empty and no
                // activation is tried. The code is still saved, and the method returns an empty
                // string.
                if (AltaVo.AppSettings.LicenceInfo.TenantID == 0 || AltaVo.AppSettings.LicenceInfo.TenantApiKey == "" || AltaVo.AppSettings.LicenceInfo.EntityID == 0)
                {
                    //do nothing
                }
                else
                {
                    AppAuthorize.DeviceList.Clear();
                    await AppAuthorize.GetEntityAvailableDevicesAsync();
                    if (AppAuthorize.DeviceList.Count <= 0)
                    {
                        result = AppResource.NoAvaibleLicense;
                        return result;
                    }
                    else
                    {
                        devices = AppAuthorize.DeviceList;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the lookup or the fetch is logged, and execution continues with
                // devices still empty, because devices is assigned only as the last step of the
                // try.
                AltaVo.AppMethods.LogErrorInCloud(ex.Message, ex);
            }

            //*********************** ALOCA LICENTA ***********************
            var ListOfDevices = new List<string>();
            foreach (DeviceInfo d in devices)
            {
                ListOfDevices.Add(d.DeviceName);
            }
            // With one device or several, the first one is chosen; the user is not asked to pick.
            if (devices.Count == 1)
            {
                SelectedDevice = devices.ToArray()[0];
            }
            if (devices.Count > 1)
            {
                SelectedDevice = devices.FirstOrDefault();
            }
            // The normalized code is saved to the settings whether or not an activation follows.
            AppSettings.CodFiscal = CodFiscal;
            AppSettings.SetSettings();
            try
            {
                if (devices.Count > 0 && SelectedDevice != null)
                {
                    int DeviceID = SelectedDevice.DeviceID;
                    // As in ActivareAplicatie, success also requires the shared
                    // LicenceInfo.DeviceID to match the device just sent.
                    bool activation = await AppAuthorize.UpdateDeviceHostAsync(DeviceID);
                    if (activation == true && AltaVo.AppSettings.LicenceInfo.DeviceID == DeviceID)
                    {
                        result = AppResource.AppActivated;
                        // On success, a summary of the licence (company names, fiscal code,
                        // reseller and expiry) is sent as an analytics event.
                        EventTraccking($"Licenta: Societatea: {SelectedDevice.EntityName} sau {SelectedDevice.TenantName}; " +
                            $"CodFiscal: {SelectedDevice.FiscalCode}; " +
                            $"Vandut de: {SelectedDevice.ResellerName}; Data expirare: {SelectedDevice.ExpirationDate}");
                    }
                    else
                    {
                        result = AppResource.ActivationError;
                    }
                }
            }
            catch (Exception ePop)
            {
                // A failure during assignment is logged. The result then stays empty, unless the
                // success message was already set before the failing step.
                AltaVo.AppMethods.LogErrorInCloud(ePop.Message, ePop);
            }
            return result;
        }

        /// <summary>
        /// Sends the given text as the name of an App Center analytics event.
        /// </summary>
        public static void EventTraccking(string evt)
        {
            Analytics.TrackEvent(evt);
        }

        /// <summary>
        /// Shows AlertPopUp with the texts, waits for a button and closes it; true for Ok, false for Cancel.
        /// </summary>
        public static async Task<bool> DiscplayAlert(string Icon, string Title, string Message, string Btn_Cancel, string Btn_Ok)
        {
            // The popup is pushed modally without animation. The method awaits its PageClosedTask,
            // so it does not go on until a button closes the page; it then pops the page and
            // returns alert.Result.
            PopUps.AlertPopUp alert = new PopUps.AlertPopUp()
            {
                IconString = Icon,
                TitleString = Title,
                MessageString = Message,
                Btn_CancelString = Btn_Cancel,
                Btn_OkString = Btn_Ok
            };
            await Application.Current.MainPage.Navigation.PushModalAsync(alert, false);
            await alert.PageClosedTask;
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
            return alert.Result;
        }

        /// <summary>
        /// The alert with one button, captioned Btn_Cancel.
        /// </summary>
        public static async Task DiscplayAlert(string Icon, string Title, string Message, string Btn_Cancel)
        {
            // The empty string goes to the cancel caption and the given text to the Ok caption,
            // and the returned choice is discarded.
            await DiscplayAlert(Icon, Title, Message, "", Btn_Cancel);
        }

        /// <summary>
        /// Requests storage write, storage read and camera permission, in that order. Any refusal
        /// shows an alert and then kills the process, so later permissions are never asked and the
        /// caller never resumes.
        /// </summary>
        public static async Task Permision()
        {
            var storageWriteStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
            if (storageWriteStatus != PermissionStatus.Granted)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "No storage write permission!", "Ok");
                Process.GetCurrentProcess().Kill();
            }

            var storageReadStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            if (storageReadStatus != PermissionStatus.Granted)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "No storage read permission!", "Ok");
                Process.GetCurrentProcess().Kill();
            }

            var cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            if (cameraStatus != PermissionStatus.Granted)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "No camera permission!", "Ok");
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Asks for storage write while the status is Denied. A request answered Denied ends the
        /// loop (a permanent refusal answers so at once, and asking again would never end); the
        /// folders are created after it.
        /// </summary>
        public static async Task CreateFolders()
        {
            // status holds the last check or request answer, and statuscheck holds a fresh check
            // taken after it. For example, a Denied check followed by a Granted request gives a
            // Granted statuscheck, and the loop ends.
            PermissionStatus statuscheck, status;
            do
            {
                // A status other than Denied, such as Granted, skips the request for this pass.
                status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (status == PermissionStatus.Denied)
                {
                    status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }
                statuscheck = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            }
            while (statuscheck == PermissionStatus.Denied && status != PermissionStatus.Denied);
            // Directory.CreateDirectory does not fail when the folder already exists, so repeated
            // calls just reuse the folders. MainFolder is created before its subfolders.
            Directory.CreateDirectory(AppSettings.MainFolder);
            Directory.CreateDirectory(AppSettings.MainFolder + "/Export");
            Directory.CreateDirectory(AppSettings.MainFolder + "/Update");
            Directory.CreateDirectory(AppSettings.MainFolder + "/Log");
            // The setting paths are assigned only after the folders are created, so each one
            // points at a folder that exists at this point.
            AppSettings.ExportFolder = Path.Combine(AppSettings.MainFolder, "Export");
            AppSettings.UpdateFolder = Path.Combine(AppSettings.MainFolder, "Update");
            AppSettings.LogFolder = Path.Combine(AppSettings.MainFolder, "Log");
        }

        public static async Task<PackageInfo> CheckUpdateStandalone()
        {
            PackageInfo packageInfo = null;
            // The same path as DownloadAsync writes to: MainFolder + "/Update/".
            if (File.Exists(AppSettings.MainFolder + "/Update/com.fendedex.fiscalnet.apk"))
            {
                // Any previously downloaded package file is removed before the check starts.
                File.Delete(AppSettings.MainFolder + "/Update/com.fendedex.fiscalnet.apk");
            }
            // The descriptor URL is built from AppSettings.DownloadUrlExtension. The file keeps
            // its remote name inside the Update folder, where the test below reads it.
            bool response = await DownloadAsync("https://updates.example/app/FiscalNet/" + AppSettings.DownloadUrlExtension + "/com.fendedex.fiscalnet.apk.pki", "com.fendedex.fiscalnet.apk.pki");
            // packageInfo stays null when the download fails or the file is missing, so callers must
            // treat null as "no update information".
            if (response == true && File.Exists(AppSettings.MainFolder + "/Update/com.fendedex.fiscalnet.apk.pki"))
            {
                // ReadAllLines splits on LF and on CRLF. An empty file gives an empty array, so
                // lignes[0] throws, and this method does not catch that exception.
                string[] lignes = File.ReadAllLines(AppSettings.MainFolder + "/Update/com.fendedex.fiscalnet.apk.pki");
                // Joins the first two lines of the downloaded file as "<version>^<mandatory>",
                // e.g. "Version=2.1.0" and "Mandatory=1" become "2.1.0^1", whether the file ends
                // its lines with LF or CRLF. A file without the second line gives "2.1.0^".
                string version = lignes[0].Replace("Version=", "").Replace("\r", "") + "^" + (lignes.Length > 1 ? lignes[1].Replace("Mandatory=", "") : "");
                packageInfo = new PackageInfo
                {
                    Version = version
                };
            }
            return packageInfo;
        }
        /// <summary>
        /// Downloads Url and writes the body to MainFolder/Update/name, replacing any file already
        /// there. Returns true on success; on any exception it reports the error to App Center and
        /// returns false.
        /// </summary>
        static public async Task<bool> DownloadAsync(string Url, string name)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // A new HttpClient is created and disposed on each call.
                    HttpResponseMessage response = await client.GetAsync(Url);
                    // An error status (404, 500 ...) throws here, so an error page is never saved
                    // and the method returns false.
                    response.EnsureSuccessStatusCode();
                    string result = await response.Content.ReadAsStringAsync();
                    // Only this byte array reaches the disk, written as received.
                    byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                    Stream content = await response.Content.ReadAsStreamAsync();
                    // If the Update folder does not exist, the write throws, and the catch makes
                    // the method return false.
                    File.WriteAllBytes(AppSettings.MainFolder + "/Update/" + name, fileBytes);
                }
                return true;
            }
            catch (Exception exSaveToStream)
            {
                Crashes.TrackError(exSaveToStream);
                return false;
            }
        }

        /// <summary>
        /// Builds an FTP request for the given URI with passive mode, binary transfers, no proxy,
        /// and the supplied user name and password. keepAlive defaults to false, so the control
        /// connection closes after the request.
        /// </summary>
        private static FtpWebRequest CreateFtpWebRequest(string ftpDirectoryPath, string userName, string password, bool keepAlive = false)
        {
            //Create an FTPWebRequest
            var request = (FtpWebRequest)WebRequest.Create(new Uri(ftpDirectoryPath));
            request.Proxy = null;
            //Set the method of request to FTP
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = keepAlive;

            //Supply the Credentials
            request.Credentials = new NetworkCredential(userName, password);

            //Return generated request
            return request;
        }

        public static async Task Update()
        {

        }

        /// <summary>
        /// Opens a TCP connection to server on the fixed port 1326, sends message as one ASCII line
        /// ending in CRLF, and returns the text from the first read of the reply.
        /// </summary>
        public static async Task<string> TCPWrite(string server, string message)
        {
            TcpClient client = null;
            try
            {
                // Create a TcpClient.
                // Note, for this client to work you need to have a TcpServer 
                // connected to the same address as specified by the server, port
                // combination.
                Int32 port = 1326;
                // The constructor connects synchronously and throws when the host cannot be
                // resolved or reached; the catch turns that into a returned string.
                client = new TcpClient(server, port);

                // Get a client stream for reading and writing.
                var stream = client.GetStream();

                // Translate the passed message into ASCII and store it as a Byte array.
                var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true };
                Byte[] dataStreamed = Encoding.ASCII.GetBytes(message);


                // Send the message to the connected TcpServer. 
                Console.WriteLine("Sending : " + message);
                // AutoFlush sends the line at once. Encoding.ASCII writes any non-ASCII character
                // as '?'.
                writer.Write(message + "\r\n");
                Console.WriteLine("Sent : " + message);

                // Receive the TcpServer.response.

                // Buffer to store the response bytes.
                Byte[] dataReceive = new byte[client.ReceiveBufferSize];

                // Read the first batch of the TcpServer response bytes.
                int byteCount = stream.Read(dataReceive, 0, client.ReceiveBufferSize);
                // A single Read returns whatever has arrived, at most ReceiveBufferSize bytes. A
                // longer reply, or one split across packets, is cut to its first part, and a
                // connection closed by the server gives byteCount 0 and an empty result.
                Console.WriteLine("Received : " + System.Text.Encoding.ASCII.GetString(dataReceive, 0, byteCount));


                // Close everything.
                writer.Close();
                stream.Close();
                client.Close();
                return Encoding.ASCII.GetString(dataReceive, 0, byteCount);
            }
            catch (Exception e)
            {
                // Closing the client closes its stream too, so a failed write or read leaves no
                // socket open.
                client?.Close();
                Console.WriteLine("SocketException: {0}", e);
                // No exception reaches the caller. A failure of any type returns
                // "SocketException:" followed by the message, so callers can tell a failure from a
                // reply only by that prefix.
                return "SocketException:" + e.Message;
            }
        }

        /// <summary>
        /// Parses receipt commands, one per line with '^'-separated fields, into a Receipt. Amounts
        /// arrive as whole hundredths and quantities as whole thousandths. The first invalid line
        /// stops parsing and sets OperationResult, while an exception sets the syntax-error result
        /// instead.
        /// </summary>
        public static Receipt GetBonFromTxt(List<string> liniiBon)
        {
            var receipt = new Receipt();

            try
            {
                bool Validat = true;
                string MesajEroare = "Eroare la validare bon";
                char[] delimiterChars = { '^' };
                // Amount starts at 0 and is not summed from the parsed lines here.
                receipt.ReceiptInfo = new ReceiptInfo() { Amount = 0 };
                var receiptLines = new List<ReceiptLine>();
                var receiptPayment = new List<ReceiptPayment>();

                //Deschide Casa
                if (AppSettings.OpenDrawer)
                {
                    // When OpenDrawer is set, a drawer-open line with number 0 is placed before
                    // all parsed lines.
                    var recLine = new ReceiptLine();
                    recLine.RType = "DeschidereSertarSys";
                    recLine.LineNumber = 0;
                    recLine.LineSource = "";
                    receiptLines.Add(recLine);
                }

                // lineNr counts every input line, recognized or not, starting at 1. LineNumber
                // therefore matches the line's position in liniiBon.
                int lineNr = 1;
                foreach (string linie in liniiBon)
                {
                    // InfoLinie is the text logged with any error on this line, e.g. "Linia : 3 ->
                    // S^..." followed by a newline.
                    string InfoLinie = "Linia : " + lineNr.ToString() + " -> " + linie + Environment.NewLine;
                    //VANZARE
                    if (linie.StartsWith("S^"))
                    {
                        // Sale format is S^name^price^quantity^unit^vat^department. Fields 1 to 6
                        // are indexed directly, so a line with fewer fields throws and ends in the
                        // syntax-error result.
                        string nume = "";
                        string um = "buc";
                        Decimal cantitate = 0;
                        Decimal pret = 0;
                        int tva = 1;
                        int departament = 1;
                        string[] liniesElemente = linie.Split(delimiterChars);

                        nume = liniesElemente[1];
                        char[] spaces = { ' ' };
                        nume = nume.TrimStart(spaces);
                        nume = nume.TrimEnd(spaces);

                        string pretString = liniesElemente[2];
                        if (Validat)
                        {
                            // Decimal.TryParse without a culture argument uses the current
                            // culture, so separators in the text are read by the device's locale.
                            Validat = Decimal.TryParse(pretString, out pret);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Pret in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Pret in format incorect", "", MesajEroare, "Pret in format incorect");
                            }
                        }

                        string cantitateString = liniesElemente[3];
                        if (Validat)
                        {
                            Validat = Decimal.TryParse(cantitateString, out cantitate);

                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Cantitate in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Cantitate in format incorect", "", MesajEroare, "Cantitate in format incorect");
                            }
                            else if (cantitate < 0)
                            {
                                // A quantity that parses but is negative is rejected too; zero
                                // passes.
                                receipt.OperationResult = new OperationResult(false, "Cantitatea nu poate fi negativa", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Cantitatea nu poate fi negativa", "", MesajEroare, "Cantitatea nu poate fi negativa");
                                Validat = false;
                            }
                        }

                        // The unit is not validated: all spaces are removed and it is cut to 6
                        // characters, e.g. " k g " becomes "kg". An empty unit keeps the default
                        // "buc".
                        string umString = liniesElemente[4];
                        umString = umString.Replace(" ", "");
                        if (umString.Length > 6)
                        {
                            umString = umString.Substring(0, 6);
                        }
                        if (umString != "")
                        {
                            um = umString;
                        }

                        string tvaString = liniesElemente[5];
                        if (Validat)
                        {
                            Validat = int.TryParse(tvaString, out tva);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Tva in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Tva in format incorect", "", MesajEroare, "Tva in format incorect");
                            }
                        }

                        string departamentString = liniesElemente[6];
                        if (Validat)
                        {
                            Validat = int.TryParse(departamentString, out departament);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Departament/Grupa in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Departament/Grupa in format incorect", "", MesajEroare, "Departament/Grupa in format incorect");
                            }
                        }

                        // Any false Validat breaks out of the loop, so lines after a bad one are
                        // neither parsed nor added.
                        if (Validat)
                        {
                            var recLine = new ReceiptLine();
                            recLine.RType = "Sale";
                            recLine.Article = nume;
                            // Scaling example: price "250" and quantity "1500" give Price 2.50 and
                            // Quantity 1.5.
                            recLine.Price = pret / 100;
                            recLine.Quantity = cantitate / 1000;
                            recLine.UM = um;
                            recLine.VatPoz = tva;
                            recLine.DepPoz = departament;
                            // The department and the group both take the same parsed value.
                            recLine.GrPoz = departament;
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else
                        {
                            break;
                        }
                    }

                    //STORNARE
                    if (linie.StartsWith("VS^"))
                    {
                        // A void line uses the same field layout as a sale, but its price must be
                        // greater than zero.
                        string nume = "";
                        string um = "buc";
                        Decimal cantitate = 0;
                        Decimal pret = 0;
                        int tva = 1;
                        int departament = 1;
                        string[] liniesElemente = linie.Split(delimiterChars);

                        nume = liniesElemente[1];
                        char[] spaces = { ' ' };
                        nume = nume.TrimStart(spaces);
                        nume = nume.TrimEnd(spaces);

                        string pretString = liniesElemente[2];
                        if (Validat)
                        {
                            Validat = Decimal.TryParse(pretString, out pret);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Pret in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Pret in format incorect", "", MesajEroare, "Pret in format incorect");
                            }
                            // When the parse fails, pret is 0, so this check runs as well. Its
                            // message replaces the format error in OperationResult, and both
                            // messages are logged.
                            if (pret <= 0)
                            {
                                Validat = false;
                                receipt.OperationResult = new OperationResult(false, "Pretul trebuie sa fie pozitiv", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Pretul trebuie sa fie pozitiv", "", MesajEroare, "Pretul trebuie sa fie pozitiv");
                            }
                        }

                        string cantitateString = liniesElemente[3];
                        if (Validat)
                        {
                            Validat = Decimal.TryParse(cantitateString, out cantitate);

                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Cantitate in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Cantitate in format incorect", "", MesajEroare, "Cantitate in format incorect");
                            }
                            else if (cantitate < 0)
                            {
                                receipt.OperationResult = new OperationResult(false, "Cantitatea nu poate fi negativa", MesajEroare, null);
                                Validat = false;
                                WriteLogWithNotification(true, InfoLinie, "Cantitatea nu poate fi negativa", "", MesajEroare, "Cantitatea nu poate fi negativa");
                            }
                        }

                        string umString = liniesElemente[4];
                        umString = umString.Replace(" ", "");
                        if (umString.Length > 6)
                        {
                            umString = umString.Substring(0, 6);
                        }
                        if (umString != "")
                        {
                            um = umString;
                        }

                        string tvaString = liniesElemente[5];
                        if (Validat)
                        {
                            Validat = int.TryParse(tvaString, out tva);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Tva in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Tva in format incorect", "", MesajEroare, "Tva in format incorect");
                            }
                        }

                        string departamentString = liniesElemente[6];
                        if (Validat)
                        {
                            Validat = int.TryParse(departamentString, out departament);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Departament/Grupa in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Departament/Grupa in format incorect", "", MesajEroare, "Departament/Grupa in format incorect");
                            }
                        }

                        if (Validat)
                        {
                            var recLine = new ReceiptLine();
                            recLine.RType = "Void";
                            recLine.Article = nume;
                            if (pret > 0)
                            {
                                recLine.Price = pret / 100;
                            }
                            else
                            {
                                recLine.Price = (-pret) / 100;
                            }
                            recLine.Quantity = cantitate / 1000;
                            recLine.UM = um;
                            recLine.VatPoz = tva;
                            recLine.DepPoz = departament;
                            recLine.GrPoz = departament;
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else
                        {
                            break;
                        }
                    }

                    //DISCOUTS & MARK-UP
                    if (linie.StartsWith("D^") || linie.StartsWith("DP^") || linie.StartsWith("DV^"))
                    {
                        // Discount format is D^value, DP^value or DV^value. DV gives RType
                        // DiscountVal, and D and DP give DiscountProc; the value is divided by
                        // 100, so "500" becomes 5.00.
                        string[] liniesElemente = linie.Split(delimiterChars);
                        string discount = "";
                        Decimal discountAbs = 0;
                        discount = liniesElemente[1];
                        
                        if (Validat)
                        {
                            Validat = Decimal.TryParse(discount, out discountAbs);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Discount in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Discount in format incorect", "", MesajEroare, "Discount in format incorect");
                            }
                        }
                        else
                        {
                            receipt.OperationResult = new OperationResult(false, "Discount esuat", MesajEroare, null);
                            WriteLogWithNotification(true, InfoLinie, "Discount esuat", "", MesajEroare, "Discount esuat");
                        }

                        if (Validat)
                        {
                            var recLine = new ReceiptLine();
                            recLine.RType = "DiscountProc";
                            if (linie.StartsWith("DV^"))
                            {
                                recLine.RType = "DiscountVal";
                            }
                            recLine.Price = discountAbs / 100;
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Markup lines follow the discount rules: MV gives MajVal, M and MP give
                    // MajProc, and the value is in hundredths.
                    if (linie.StartsWith("M^") || linie.StartsWith("MP^") || linie.StartsWith("MV^"))
                    {
                        string[] liniesElemente = linie.Split(delimiterChars);
                        string markup = "";
                        Decimal markupAbs = 0;
                        markup = liniesElemente[1];

                        if (Validat)
                        {
                            Validat = Decimal.TryParse(markup, out markupAbs);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Majorare in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Majorare in format incorect", "", MesajEroare, "Majorare in format incorect");
                            }
                        }
                        else
                        {
                            receipt.OperationResult = new OperationResult(false, "Majorare esuata", MesajEroare, null);
                            WriteLogWithNotification(true, InfoLinie, "Majorare esuata", "", MesajEroare, "Majorare esuata");
                        }

                        if (Validat)
                        {
                            var recLine = new ReceiptLine();
                            recLine.RType = "MajProc";
                            if (linie.StartsWith("MV^"))
                            {
                                recLine.RType = "MajVal";
                            }
                            recLine.Price = markupAbs / 100;
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else
                        {
                            break;
                        }
                    }

                    //MISC
                    if (linie.StartsWith("ST^"))
                    {
                        // Subtotal takes no fields. Any text after the caret is ignored, but it is
                        // kept in LineSource.
                        var recLine = new ReceiptLine();
                        recLine.RType = "Subtotal";
                        recLine.LineNumber = lineNr;
                        recLine.LineSource = linie;
                        receiptLines.Add(recLine);
                    }
                    //TLine
                    if (linie.StartsWith("TL^"))
                    {
                        // Text line format is TL^text or TL^text^a^b. The two extra fields are
                        // taken only when there are exactly four fields; otherwise StrR1 is empty
                        // and StrR2 is "0".
                        string[] liniesElemente = linie.Split(delimiterChars);
                        string text = liniesElemente[1];
                        string str1 = "";
                        string str2 = "0";
                        if (liniesElemente.Length == 4)
                        {
                            str1 = liniesElemente[2];
                            str2 = liniesElemente[3];
                        }
                        var recLine = new ReceiptLine();
                        recLine.RType = "Text";
                        recLine.Article = text;
                        recLine.StrR1 = str1;
                        recLine.StrR2 = str2;
                        recLine.LineNumber = lineNr;
                        recLine.LineSource = linie;
                        receiptLines.Add(recLine);
                    }
                    //TLine Trailer
                    if (linie.StartsWith("TS^"))
                    {
                        // Footer text uses only the second field.
                        string[] liniesElemente = linie.Split(delimiterChars);
                        string text = liniesElemente[1];
                        var recLine = new ReceiptLine();
                        recLine.RType = "TextFooter";
                        recLine.Article = text;
                        recLine.LineNumber = lineNr;
                        recLine.LineSource = linie;
                        receiptLines.Add(recLine);
                    }

                    //CF^COD CENTRALIZATOR^COD GESTIUNE^NUME CENTRALIZATOR
                    //CF^COD CENTRALIZATOR^COD GESTIUNE
                    //CF^COD CENTRALIZATOR
                    if (linie.StartsWith("CF^"))
                    {
                        // The fields after the code are taken by count: three fields fill StrR1,
                        // four fill StrR1 and StrR2, and any other count leaves both empty.
                        // Trailing spaces are trimmed from all three values.
                        string[] liniesElemente = linie.Split(delimiterChars);
                        string fc = liniesElemente[1];
                        string gestiune = "";
                        string nume = "";
                        if (liniesElemente.Length == 3)
                        {
                            gestiune = liniesElemente[2];
                        }
                        if (liniesElemente.Length == 4)
                        {
                            gestiune = liniesElemente[2];
                            nume = liniesElemente[3];
                        }
                        var recLine = new ReceiptLine();
                        recLine.RType = "FiscalCode";
                        recLine.Article = fc.TrimEnd();
                        recLine.StrR1 = gestiune.TrimEnd();
                        recLine.StrR2 = nume.TrimEnd();
                        recLine.LineNumber = lineNr;
                        recLine.LineSource = linie;
                        receiptLines.Add(recLine);
                    }

                    //CB^COD BARE^TIP COD^TIP DATE
                    //CB^COD BARE^TIP COD
                    //CB^COD BARE
                    if (linie.StartsWith("CB^"))
                    {
                        // Follows the same counting rule as CF. The third and fourth fields go to
                        // StrR1 and StrR2 only when the line has exactly three or four fields.
                        string[] liniesElemente = linie.Split(delimiterChars);
                        string barcode = liniesElemente[1];
                        string barcodeType = "";
                        string barcodeDataType = "";
                        if (liniesElemente.Length == 4)
                        {
                            barcodeType = liniesElemente[2];
                            barcodeDataType = liniesElemente[3];
                        }
                        if (liniesElemente.Length == 3)
                        {
                            barcodeType = liniesElemente[2];
                        }
                        var recLine = new ReceiptLine();
                        recLine.RType = "BarCode";
                        recLine.Article = barcode.TrimEnd();
                        recLine.StrR1 = barcodeType.TrimEnd();
                        recLine.StrR2 = barcodeDataType.TrimEnd();
                        recLine.LineNumber = lineNr;
                        recLine.LineSource = linie;
                        receiptLines.Add(recLine);
                    }


                    //PAYMENTS
                    if (linie.StartsWith("P^"))
                    {
                        // Payment format is P^position^amount, e.g. P^1^1250 gives position 1 and
                        // 12.50. The position must be an integer, and payments go to their own
                        // list, not to receiptLines.
                        string[] liniesElemente = linie.Split(delimiterChars);
                        string payment = liniesElemente[1];
                        string amount = liniesElemente[2];
                        int paymentPoz = 1;
                        Decimal sumaBon = 0;

                        if (Validat)
                        {
                            // A bad position reports the same message as a bad amount.
                            Validat = int.TryParse(payment, out paymentPoz);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Suma plata in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Suma plata in format incorect", "", MesajEroare, "Suma plata in format incorect");
                            }
                        }

                        if (Validat)
                        {
                            Validat = Decimal.TryParse(amount, out sumaBon);
                            if (!Validat)
                            {
                                receipt.OperationResult = new OperationResult(false, "Suma plata in format incorect", MesajEroare, null);
                                WriteLogWithNotification(true, InfoLinie, "Suma plata in format incorect", "", MesajEroare, "Suma plata in format incorect");
                            }
                        }

                        if (Validat)
                        {
                            var recPayment = new ReceiptPayment();
                            recPayment.Amount = sumaBon / 100;
                            recPayment.PaymentPoz = paymentPoz;
                            // PaymentType is left empty, so only PaymentPoz identifies the kind of
                            // payment here.
                            recPayment.PaymentType = "";
                            recPayment.LineNumber = lineNr;
                            recPayment.LineSource = linie;
                            receiptPayment.Add(recPayment);
                        }
                        else
                        {
                            break;
                        }
                    }

                    //OTHER COMMANDS

                    if (linie.StartsWith("X^") || linie.StartsWith("Z^") || linie.StartsWith("VB^") || linie.StartsWith("DS^") || linie.StartsWith("RF^") || linie.StartsWith("MD^") || linie.StartsWith("STATUS^"))
                    {
                        // Report, cancel and drawer commands need nothing beyond the prefix; MD,
                        // RF and STATUS read extra fields.
                        if (linie.StartsWith("X^"))
                        {
                            var recLine = new ReceiptLine();
                            recLine.RType = "XReport";
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else if (linie.StartsWith("Z^"))
                        {
                            var recLine = new ReceiptLine();
                            recLine.RType = "ZReport";
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else if (linie.StartsWith("VB^"))
                        {
                            var recLine = new ReceiptLine();
                            recLine.RType = "AnulareBon";
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else if (linie.StartsWith("DS^"))
                        {
                            var recLine = new ReceiptLine();
                            recLine.RType = "DeschidereSertar";
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else if (linie.StartsWith("MD^"))
                        {
                            // MD^a^b needs at least three fields. Fewer make the index throw and
                            // give the syntax-error result.
                            string[] liniesElemente = linie.Split(delimiterChars);
                            var recLine = new ReceiptLine();
                            recLine.RType = "MesajDisplay";
                            recLine.StrR1 = liniesElemente[1];
                            recLine.StrR2 = liniesElemente[2];
                            recLine.LineNumber = lineNr;
                            recLine.LineSource = linie;
                            receiptLines.Add(recLine);
                        }
                        else if (linie.StartsWith("RF^"))
                        {
                            string[] liniesElemente = linie.Split(delimiterChars);
                            // RF with any field count other than four adds nothing, and parsing
                            // continues.
                            if (liniesElemente.Length == 4)
                            {
                                var recLine = new ReceiptLine();
                                recLine.RType = "RaportFinante";
                                recLine.StrR1 = liniesElemente[1];
                                recLine.StrR2 = liniesElemente[2];
                                recLine.StrR3 = liniesElemente[3];
                                recLine.LineNumber = lineNr;
                                recLine.LineSource = linie;
                                receiptLines.Add(recLine);
                            }
                        }
                        else if (linie.StartsWith("STATUS^"))
                        {
                            string[] liniesElemente = linie.Split(delimiterChars);
                            // Because the line starts with "STATUS^", Split yields at least two
                            // fields, so index 1 always exists. "STATUS^" alone gives an empty
                            // StrR1.
                            if (liniesElemente.Length >= 1)
                            {
                                var recLine = new ReceiptLine();
                                recLine.RType = "Status";
                                recLine.StrR1 = liniesElemente[1];
                                recLine.LineNumber = lineNr;
                                recLine.LineSource = linie;
                                receiptLines.Add(recLine);
                            }
                        }
                    }

                    //Casa Marcat - In/Out Sertar
                    if (linie.StartsWith("I^") || linie.StartsWith("O^"))
                    {
                        // Cash-in and cash-out format is I^amount or O^amount, in hundredths. This
                        // branch uses its own ok flag instead of Validat, but a bad amount still
                        // breaks out of the loop.
                        string[] liniesElemente = linie.Split(delimiterChars);

                        string intrare = liniesElemente[1];
                        Decimal pret = 0;
                        bool ok = true;
                        if (ok)
                        {
                            ok = Decimal.TryParse(intrare, out pret);
                            if (!ok)
                            {
                                WriteLogWithNotification(true, InfoLinie, "Suma in/din sertar in format incorect", "", MesajEroare, "Suma in/din sertar in format incorect");
                                receipt.OperationResult = new OperationResult(false, "Suma in/din sertar in format incorect", MesajEroare, null);
                            }
                        }

                        if (ok)
                        {
                            if (linie.StartsWith("I^"))
                            {
                                var recLine = new ReceiptLine();
                                recLine.RType = "CashIn";
                                recLine.Article = "";
                                recLine.Price = pret / 100;
                                recLine.LineNumber = lineNr;
                                recLine.LineSource = linie;
                                receiptLines.Add(recLine);
                            }
                            else if (linie.StartsWith("O^"))
                            {
                                var recLine = new ReceiptLine();
                                recLine.RType = "CashOut";
                                recLine.Article = "";
                                recLine.Price = pret / 100;
                                recLine.LineNumber = lineNr;
                                recLine.LineSource = linie;
                                receiptLines.Add(recLine);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    lineNr++;
                }

                // The lists are attached after the loop ends, including after a break. An invalid
                // line therefore still yields the lines parsed before it, together with its error
                // result.
                receipt.ReceiptLines = receiptLines;
                receipt.ReceiptPayments = receiptPayment;
            }
            catch (Exception ex)
            {
                // Any exception, such as an index past the last field, replaces OperationResult
                // with the syntax error and leaves both lists unattached.
                receipt.OperationResult = new OperationResult(false,
                    CommonMelvavelErrors.EroareSintaxa.ErrorInfo,
                    CommonMelvavelErrors.EroareSintaxa.ErrorCode, null);
                Crashes.TrackError(ex);
            }

            return receipt;
        }

        /// <summary>
        /// Shows a long alert with a log entry through the platform IMessage service; only
        /// operatiune, info and codEroare are passed on.
        /// </summary>
        static void WriteLogWithNotification(bool error, string operatiune, string info, string codEroare, string titlu, string notificare)
        {
            Xamarin.Forms.DependencyService.Get<IMessage>().LongAlertWithLog(operatiune, info, codEroare);
        }
    }
}
