/*
 * Holds the application's shared state in static fields: folder paths, fiscal device details,
 * license status, the fiscal driver, the embedded web server, an in-memory log list and
 * localization. Every property is a plain static get/set, so any code can read or replace a value
 * at any time, with no locking. GetSettings and SetSettings persist a subset of these values as
 * JSON, encrypted with a fixed key, in MelvavelSettings.xml under MainFolder. MainFolder must be
 * set before either method is called. GetSettings then replaces MainFolder with the stored value.
 * The driver, server, logs, license status and device info are never written to the file.
 */
using AltaVo.Models;

using FiscalNetMd.Interfaces;
using FiscalNetMd.Models;
using FiscalNetMd.Utils;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Unosquare.Labs.EmbedIO;

using Xamarin.Forms;

namespace FiscalNetMd
{
    public static class AppSettings
    {
        /// <summary>
        /// Root folder for the settings file. GetSettings does nothing while it is null or empty.
        /// After a successful load it is overwritten with the MainFolder stored in the file.
        /// </summary>
        private static string mainFolder = "";
       /// <summary>
       /// Spune daca aplicatia face ceva
       /// </summary>
       private static bool doingWork =false;

        /// <summary>
        /// The export, update, log, history and response folders are held only in memory. Of the
        /// folder paths, only MainFolder and FileFolder are saved by SetSettings.
        /// </summary>
        private static string exportFolder = "";
        private static string updateFolder = "";
        private static string logFolder = "";
        private static string fileFolder = "";
        private static string historyFolder = "";
        private static string responseFolder = "";

        /// <summary>
        /// Device info and the driver are runtime objects assigned by other code; they are not part
        /// of the saved settings.
        /// </summary>
        private static MelvavelDevice melvavelDeviceInfo = null;
        private static IFiscalDriver fiscalDriver = null;
       /// <summary>
       /// Starea licentei
       /// </summary>
       private static LicenceStatus licenseStatus = LicenceStatus.TrialExpired;

       /// <summary>
       /// Proprietatea este True daca aplicatia s-a initializat cu succes
       /// </summary>
       private static bool isInit =false;

       /// <summary>
       /// Proprietatea spune daca este deschis sertarul in timpul tiparirii bonului
       /// </summary>
       private static bool openDrawer = false;
       /// <summary>
       /// Tipul de descarcare a aplicatiei de pe web, daca este o versiune stabilita 
       /// de catre dezvoltatori sau are unele probleme si este necesar de a returna la 
       /// cea anterioara pentru a facedowload la versiunea respectiva
       /// current - versiunea curenta
       /// specific - versiunea alesa de catre client
       /// </summary>
       private static string downloadUrlExtension= "Current";


        /// <summary>
        /// These defaults apply until GetSettings loads a file. IdAplicatie, NumeAplicatie and
        /// OperatingSystem are all saved and restored.
        /// </summary>
        private static string idAplicatie = "1021";
        private static string identificator = "";
        private static string numeAplicatie = "FiscalNet";
        private static string operatingSystem = "Android";
        /// <summary>
        /// The fiscal code and the equipment details are persisted. After a load, CodFiscal holds
        /// the file's CuiEchipament value (see GetSettings).
        /// </summary>
        private static string codFiscal = "";
        private static string serialEchipament = "";
        private static string adresaEchipament = "";
        private static string brandEchipament = "";
        private static string protocolComunicare = "";
        /// <summary>
        /// Defaults to the Romanian culture. It is saved as a CultureInfo inside the JSON and
        /// restored as one.
        /// </summary>
        private static CultureInfo limba = new CultureInfo("ro-Ro");
       /// <summary>
       /// "Logurile" aplicatiei
       /// </summary>
       private static List<LogModel> logs = new List<LogModel>();

        /// <summary>
        /// Defaults to 0.50 and is saved and restored with the other settings.
        /// </summary>
        private static decimal diferentaInchidereBon = 0.50m;
        /// <summary>
        /// WebService.StartApi stores the running server here. It returns early while this is
        /// non-null, so it starts at most one API server.
        /// </summary>
        static WebServer webServer = null;

        static LicenseInfo licenceInfo = null;

        /// <summary>
        /// Created once when the type is initialised and exposed through LocalizationManager; it is
        /// not saved.
        /// </summary>
        static LocalizationResourceManager localizationManager = new LocalizationResourceManager();

        public static bool DoingWork
        {
            get => doingWork;
            set => doingWork = value;
        }

        public static LicenseInfo LicenceInfo
        {
            get => licenceInfo;
            set => licenceInfo = value;
        }

        /// <summary>
        /// ReceiptController adds one entry per handled request. The setter swaps in a whole new
        /// list, so code holding the old reference stops seeing new entries.
        /// </summary>
        public static List<LogModel> Logs
        {
            get => logs;
            set => logs = value;
        }
        public static WebServer WebServer
        {
            get => webServer;
            set => webServer = value;
        }

        public static string SerialEchipament
        {
            get => serialEchipament;
            set => serialEchipament = value;
        }

        public static string AdresaEchipament
        {
            get => adresaEchipament;
            set => adresaEchipament = value;
        }

        public static string BrandEchipament
        {
            get => brandEchipament;
            set => brandEchipament = value;
        }

        public static string ProtocolComunicare
        {
            get => protocolComunicare;
            set => protocolComunicare = value;
        }

        /// <summary>
        /// Identificatorul aplicatiei
        /// </summary>
        public static string Identificator
        {
            get => identificator;

            set => identificator = value;
        }

        /// <summary>
        /// Numele aplicatiei
        /// </summary>
        public static string NumeAplicatie
        {
            get => numeAplicatie;
            set => numeAplicatie = value;
        }

        public static string OperatingSystem { get => operatingSystem; set => operatingSystem = value; }
        public static string IdAplicatie { get => idAplicatie; set => idAplicatie = value; }
        public static string CodFiscal { get => codFiscal; set => codFiscal = value; }
        public static string MainFolder
        {
            get => mainFolder;
            set => mainFolder = value;
        }
        public static string ExportFolder
        {
            get => exportFolder;
            set => exportFolder = value;
        }

        public static string UpdateFolder
        {
            get => updateFolder;
            set => updateFolder = value;
        }

        public static string LogFolder
        {
            get => logFolder;
            set => logFolder = value;
        }

        public static string FileFolder
        {
            get => fileFolder;
            set => fileFolder = value;
        }

        public static string ResponseFolder
        {
            get => responseFolder;
            set => responseFolder = value;
        }

        public static string HistoryFolder
        {
            get => historyFolder;
            set => historyFolder = value;
        }
        public static MelvavelDevice MelvavelDeviceInfo
        {
            get => melvavelDeviceInfo;
            set => melvavelDeviceInfo = value;
        }
        public static IFiscalDriver FiscalDriver
        {
            get => fiscalDriver;
            set => fiscalDriver = value;
        }
        public static LicenceStatus LicenseStatus
        {
            get => licenseStatus;
            set => licenseStatus = value;
        }

        /// <summary>
        /// Proprietatea returneaza culture ale limbii
        /// </summary>
        public static LocalizationResourceManager LocalizationManager { get => localizationManager; set => localizationManager = value; }

        /// <summary>
        ///Proprietatea returneaza cultura limbii selectate
        /// </summary>
        public static CultureInfo Limba { get => limba; set => limba = value; }

        /// <summary>
        /// Dferenta pentru a verifica daca s-a facut inchiderea zi
        /// </summary>
        public static decimal DiferentaInchidereBon { get => diferentaInchidereBon; set => diferentaInchidereBon = value; }

        /// <summary>
        /// Proprietatea ne spune daca totul s-a initializat
        /// </summary>
        public static bool IsInit { get => isInit; set => isInit = value; }

        /// <summary>
        /// Property which says if cashier need to open drawer
        /// </summary>
        public static bool OpenDrawer { get => openDrawer; set => openDrawer = value; }
        /// <summary>
        /// Defaults to Current; it is persisted and restored like the other saved values.
        /// </summary>
        public static string DownloadUrlExtension { get => downloadUrlExtension; set => downloadUrlExtension = value; }

        /// <summary>
        /// Reads MelvavelSettings.xml from MainFolder, decrypts it with the same fixed key
        /// SetSettings uses, deserializes a Settings object and copies its fields into the static
        /// properties. If MainFolder is empty or the file does not exist, nothing changes. The file
        /// read sits outside the try, so I/O errors reach the caller. Decrypt or JSON errors are
        /// reported to App Center Crashes and leave every value as it was.
        /// </summary>
        public static void GetSettings()
        {
            string filetext = "";
            if (!string.IsNullOrEmpty(MainFolder))
            {
                string fInfo = Path.Combine(MainFolder, "MelvavelSettings.xml");
                if (File.Exists(fInfo))
                {
                    filetext = File.ReadAllText(fInfo);
                    Settings settings = null;
                    try
                    {

                        // The key must match the one passed to Encrypt in SetSettings for the
                        // stored text to round-trip.
                        settings = JsonConvert.DeserializeObject<Settings>(filetext.Decrypt("SETTINGS_ENCRYPTION_KEY_PLACEHOLDER"));
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                    // Null when deserialization threw or when the JSON itself was null; in both
                    // cases no value is applied.
                    if (settings != null)
                    {
                        // CodFiscal is assigned here and again below from CuiEchipament, so the
                        // later value wins. SetSettings writes both fields from CodFiscal, so
                        // files it produced give the same value both times.
                        CodFiscal = settings.CodFiscal;
                        Identificator = settings.Identificator;
                        NumeAplicatie = settings.NumeAplicatie;
                        OperatingSystem = settings.OperatingSystem;
                        Limba = settings.Limba;
                        IdAplicatie = settings.IdAplicatie;
                        // IsInit is restored from the file, so a flag saved as true is still true
                        // after a restart.
                        IsInit = settings.IsInit;
                        DiferentaInchidereBon = settings.DiferentaInchidereBon;
                        SerialEchipament = settings.SerialEchipament;
                        AdresaEchipament = settings.AdresaEchipament;
                        BrandEchipament = settings.BrandEchipament;
                        CodFiscal = settings.CuiEchipament;
                        ProtocolComunicare = settings.ProtocolComunicare;
                        // MainFolder is replaced by the stored path. Later SetSettings calls write
                        // to the folder recorded in the file, which may differ from the folder
                        // used to find it.
                        MainFolder = settings.MainFolder;
                        OpenDrawer = settings.OpenDrawer;
                        DownloadUrlExtension = settings.DownloadUrlExtension;
                        FileFolder = settings.FileFolder;
                    }
                }
            }

        }

        /// <summary>
        /// Builds a Settings object from the current properties, serializes it to JSON, encrypts it
        /// and rewrites MelvavelSettings.xml in MainFolder. Settings fields not set here are
        /// written with their default values (null, false or 0).
        /// </summary>
        public static void SetSettings()
        {
           
            string filetext = Newtonsoft.Json.JsonConvert.SerializeObject(new Settings
            {
                CodFiscal = CodFiscal,
                CuiEchipament = CodFiscal,
                Identificator = Identificator,
                Limba = Limba,
                OperatingSystem = OperatingSystem,
                NumeAplicatie = NumeAplicatie,
                IdAplicatie=IdAplicatie,
                IsInit=IsInit,
                DiferentaInchidereBon=DiferentaInchidereBon,
                SerialEchipament=SerialEchipament,
                AdresaEchipament=AdresaEchipament,
                BrandEchipament=BrandEchipament,
                ProtocolComunicare=ProtocolComunicare,
                MainFolder=MainFolder,
                OpenDrawer=OpenDrawer,
                DownloadUrlExtension=DownloadUrlExtension,
                FileFolder=FileFolder
            });
            //Scrie fisierul cu setarile pentru a putea fi utilizat la restart
            string fInfo = Path.Combine(MainFolder, "MelvavelSettings.xml");
            // The old file is deleted first, because AppendAllText would otherwise add the new
            // text after the old encrypted text. Appending to a missing file creates it with only
            // the new content.
            if (File.Exists(fInfo))
            {
               File.Delete(fInfo);
            }
            if (!File.Exists(fInfo))
            {
                // Uses the same fixed key as GetSettings, which must be able to decrypt this
                // output.
                File.AppendAllText(fInfo, filetext.Encrypt("SETTINGS_ENCRYPTION_KEY_PLACEHOLDER"));
            }
        }

    }

    /// <summary>
    /// class for global settings that are saved
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// AppSettings fills or reads only part of these fields. The rest keep their defaults in
        /// the saved JSON.
        /// </summary>
        public string Server;
        public string User;
        public string Password;
        public string Port;
        public string EmailAdress;
        public string EmailSubject;

        public string CodFiscal;
        public string Identificator;
        public string IdAplicatie;
        public string OperatingSystem;
        public bool NetworkState;
        public bool IsStandAlone;
        public bool IsInit;
        public bool ForceDiscount;
        public bool OpenDrawer;
        public string Utilizator;
        public string GestiuneUtilizator;
        /// <summary>
        /// Json.NET serializes this and restores it as a CultureInfo value.
        /// </summary>
        public CultureInfo Limba;

        public string Parola;
        public string ServerIP;
        public int ServerPort;
        public string ServerPass;
        public string IdTerminal;
        public string ApiKey;
        public string NumeAplicatie;
        public string DbPath;
        public string Locatie;
        public int PageSize;
        public string FiscalNetDriverAdres;

        public decimal DiferentaInchidereBon;

        //Detalii echipament fiscal
        public string SerialEchipament;
        /// <summary>
        /// Written from AppSettings.CodFiscal and, on load, read back into CodFiscal, taking
        /// precedence over the CodFiscal field.
        /// </summary>
        public string CuiEchipament;
        public string AdresaEchipament;
        public string BrandEchipament;
        public string ProtocolComunicare;

        /// <summary>
        /// Stored root path; GetSettings copies it back into AppSettings.MainFolder.
        /// </summary>
        public string MainFolder;
        public string FileFolder;
        public string LocatieMF;
        public string LocatieJE;
        public string LocatieXML;

        public string DownloadUrlExtension;

        /// <summary>
        /// Parameterless constructor that Json.NET uses to create the object before filling its
        /// fields.
        /// </summary>
        public Settings()
        {
        }
    }
}
