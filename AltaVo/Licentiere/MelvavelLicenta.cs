/*
 * Decides the application's licence state by reading an encrypted JSON licence record from the
 * persistent-data directory, or by creating a 30-day trial record when none exists, and returns a
 * LicenceStatus. VerificaLicenta runs its checks in a fixed order, returning early at each
 * failure: identifier and fiscal-code match, trial window, subscription expiry, then device and
 * tenant blocks. Results are written into static AppSettings (LicenceInfo, ZileRamase, FiscalCode,
 * InfoDistribuitor), while licentaValida and observatiiEroare stay on the instance. The properties
 * pass straight through to AppSettings, so every instance sees and changes the same values.
 */
using System;
using System.IO;
using AltaVo.Security;
using Newtonsoft.Json;
using AltaVo;
using System.Threading.Tasks;
using AltaVo.Models;

namespace AltaVo.Licentiere
{
    public class MelvavelLicenta {
        /// <summary>
        /// Set by VerificaLicenta on every path it takes, and read through LicentaValida, so it
        /// stays false until that method has run.
        /// </summary>
        bool licentaValida = false;
        /// <summary>
        /// Holds the message of the exception caught in VerificaLicenta; it is not cleared by a
        /// later call that succeeds.
        /// </summary>
        string observatiiEroare = "";

        public MelvavelLicenta() {

        }

        /// <summary>
        /// It must run after Identificator, DirectorPersistentData and FiscalCode are set, since it
        /// reads them from AppSettings. Any exception, including a decryption or JSON error, ends
        /// in ErrorOnRetrievingLicense, with the message kept in observatiiEroare.
        /// </summary>
        public async Task<LicenceStatus> VerificaLicenta(){

            LicenceStatus licenceStatus = LicenceStatus.InTrial;
            
            try
            {
                // This is the default upper bound of the trial window. It is replaced by the
                // stored TrialEnd when a record is read, and used as is when deserialization
                // yields null.
                DateTime maxDate = DateTime.Now.AddDays(30);
                Crypto crypto = new Crypto();

                AppSettings.FisierInfoLicente = Path.Combine(AppSettings.DirectorPersistentData, "MelvavelApp.xml");
                if (File.Exists(AppSettings.FisierInfoLicente))
                {

                    //daca l-am gasit, el trebuie citit si de aici se ia TrialEnd
                    string decryptedFile = crypto.Decrypt(File.ReadAllText(AppSettings.FisierInfoLicente));
                    LicenceInfo jsonObject = JsonConvert.DeserializeObject<LicenceInfo>(decryptedFile);

                    // A null result skips every check in this block and falls through to the trial
                    // test, using the LicenceInfo already held in AppSettings.
                    if (jsonObject != null)
                    {
                        AppSettings.LicenceInfo = jsonObject;

                        // The reseller text is built only when a name is present; email and phone
                        // are joined with line breaks even when they are empty.
                        if (AppSettings.LicenceInfo.ResellerName != null
                            && AppSettings.LicenceInfo.ResellerName != "")
                            AppSettings.InfoDistribuitor = AppSettings.LicenceInfo.ResellerName + Environment.NewLine + 
                                                           AppSettings.LicenceInfo.ResellerEmail + Environment.NewLine +
                                                           AppSettings.LicenceInfo.ResellerPhone;

                        DateTime dtTrialEnd = AppSettings.LicenceInfo.TrialEnd;
                        maxDate = AppSettings.LicenceInfo.TrialEnd;

                        //verificam daca codul aplicatiei a fost schimbat
                        if (AppSettings.Identificator == AppSettings.LicenceInfo.Identificator)
                        {

                            // A record counts as an activated licence only when DeviceID and
                            // EntityID are both non-zero; otherwise licentaValida stays false and
                            // the trial window decides below.
                            if (AppSettings.LicenceInfo.DeviceID != 0 && AppSettings.LicenceInfo.EntityID != 0)
                            {
                                licentaValida = true;
                                licenceStatus = LicenceStatus.ValidLicenseNoSubscription;

                                if (AppSettings.LicenceInfo.SubscriptionAmount != 0)
                                    licenceStatus = LicenceStatus.ValidLicenseInSubscription;

                                await AppAuthorize.UpdateDeviceInfoAsync();
                            }

                        }
                        else
                        {
                            licentaValida = false;//aplicatia este modificata
                            licenceStatus = LicenceStatus.InvalidLicenseChangedIdentifier;
                            return licenceStatus;
                        }

                                  
                        //verificam daca a fost schimbat codul fiscal
                        if (AppSettings.FiscalCode != null)
                        {
                            if (AppSettings.FiscalCode != "")
                            {
                                // A null or empty FiscalCode in AppSettings skips this comparison,
                                // so the stored fiscal code is then adopted after the if/else.
                                if (AppSettings.FiscalCode != AppSettings.LicenceInfo.FiscalCode)
                                {
                                    licenceStatus = LicenceStatus.InvalidLicenseChangedFiscalCode;
                                    licentaValida = false;
                                    return licenceStatus;
                                }
                            }
                        }
                    }
                }
                else
                {
                    //daca fisierul nu exista trebuie instalat si pornit trialul

                    AppSettings.LicenceInfo.Identificator = AppSettings.Identificator;
                    AppSettings.LicenceInfo.FiscalCode = AppSettings.FiscalCode;
                    // On first run the trial ends 30 days from now, and that record is encrypted
                    // and written so that later calls read the same TrialEnd.
                    AppSettings.LicenceInfo.TrialEnd = DateTime.Now.AddDays(30);

                    string jsonObject = JsonConvert.SerializeObject(AppSettings.LicenceInfo);
                    string ecrytedFile = crypto.Encrypt(jsonObject);

                    File.WriteAllText(AppSettings.FisierInfoLicente, ecrytedFile);
                    // Because licentaValida is already true, the trial test below is skipped on
                    // this call.
                    licentaValida = true;
                    licenceStatus = LicenceStatus.InTrial;
                    AppSettings.ZileRamase = 30;
                }

                //salvam codul fiscal
                AppSettings.FiscalCode = AppSettings.LicenceInfo.FiscalCode;

                //testam data trial
                if (licentaValida == false)
                {
                    // This can only lower maxDate. It changes anything only when no record was
                    // deserialized and the held TrialEnd is earlier than now plus 30 days.
                    if (AppSettings.LicenceInfo.TrialEnd < maxDate)
                        maxDate = AppSettings.LicenceInfo.TrialEnd;

                    TimeSpan dif = maxDate - DateTime.Now;

                    // Example: a TrialEnd 12.4 days ahead gives dif 12.4 and ZileRamase 12. A
                    // TrialEnd in the past, or more than 30 days ahead, gives TrialExpired.
                    // Math.Round with no mode rounds halves to even, so 12.5 becomes 12.
                    if (dif.TotalDays <= 30 && dif.TotalDays >= 0)
                    {
                        licenceStatus = LicenceStatus.InTrial;
                        licentaValida = true;
                        AppSettings.ZileRamase = Math.Round(dif.TotalDays, 0);
                    }
                    else
                    {
                        licentaValida = false;
                        AppSettings.ZileRamase = 0;
                        licenceStatus = LicenceStatus.TrialExpired;
                        return licenceStatus;
                    }
                }



                //testam daca sunt zile ramase din abonament
                if (AppSettings.LicenceInfo.SubscriptionDays > 0 && AppSettings.LicenceInfo.ExpirationDate.HasValue)
                {
                    // This is measured from today's midnight, not the current time. An
                    // ExpirationDate at midnight seven days after today gives exactly 7 and
                    // ValidLicenseInSubscriptionUnder10Days. This block can replace an InTrial
                    // status.
                    TimeSpan tsZileRamase = (AppSettings.LicenceInfo.ExpirationDate.Value - DateTime.Today);

                    double zileRamase = tsZileRamase.TotalDays;
                    // Clamping makes a past expiration report 0 days left, which sends it into the
                    // out-of-subscription branch.
                    if (zileRamase < 0) zileRamase = 0;
                    AppSettings.ZileRamase = zileRamase;


                    if (zileRamase > 0)
                    {
                        licenceStatus = LicenceStatus.ValidLicenseInSubscription;
                        licentaValida = true;

                        if (zileRamase > 0 && zileRamase <= 10)
                        {
                            licenceStatus = LicenceStatus.ValidLicenseInSubscriptionUnder10Days;
                        }

                    }
                    else if (zileRamase == 0)
                    {
                        licenceStatus = LicenceStatus.ValidLicenseOutOfSubscription;
                        licentaValida = false;
                    }
                }

                //testam daca device nu are restrictii

                if (AppSettings.LicenceInfo.DeviceBlocked)
                {
                    // The block flags are checked after the date logic and override any status it
                    // set; a blocked device is reported before a blocked tenant.
                    licentaValida = false;
                    licenceStatus = LicenceStatus.LockedDevice;
                    return licenceStatus;
                }

                //testam daca tenantul nu are restrictii
                if (AppSettings.LicenceInfo.TenantBlocked)
                {
                    licentaValida = false;
                    licenceStatus = LicenceStatus.LockedAccount;
                    return licenceStatus;
                }

                // Trial data is reported only when the status is still InTrial after every check;
                // a subscription result from the block above skips this call.
                if (licenceStatus==LicenceStatus.InTrial)
                {
                    await AppAuthorize.UpdateTrialInfo();
                }
            }
            catch (Exception Xcp)
            {
                observatiiEroare = Xcp.Message;
                licentaValida = false;
                licenceStatus=LicenceStatus.ErrorOnRetrievingLicense;
                return licenceStatus;
            }

            return licenceStatus;
        }
               
        /// <summary>
        /// The body is empty, so calling it changes nothing.
        /// </summary>
        public void ActivareAplicatie() {

        }

        #region Properties
        /// <summary>
        /// Each property below reads or writes static AppSettings rather than instance state,
        /// except LicentaValida and ObservatiiEroare.
        /// </summary>
        public string IdAplicatie
        {
            get { return AppSettings.IdAplicatie; }
            set { AppSettings.IdAplicatie = value; }
        }

        public string Identificator
        {
            get { return AppSettings.Identificator; }
            set { AppSettings.Identificator = value; }
        }

        public string DirectorPersistentData
        {
            get { return AppSettings.DirectorPersistentData; }
            set { AppSettings.DirectorPersistentData = value; }
        }

        public string NumeAplicatie
        {
            get { return AppSettings.NumeAplicatie; }
            set { AppSettings.NumeAplicatie = value; }
        }

        /// <summary>
        /// Only VerificaLicenta sets this: 30 on first run, rounded trial days, or unrounded
        /// subscription days.
        /// </summary>
        public double ZileRamase
        {
            get { return AppSettings.ZileRamase; }
        }

        public bool LicentaValida
        {
            get { return licentaValida; }
        }

        public string InfoDistribuitor { get { return AppSettings.InfoDistribuitor; } }
        public string ObservatiiEroare { get { return observatiiEroare; } }

        public LicenceInfo LicenceInfo { get { return AppSettings.LicenceInfo; } }

        public string OperatingSystem
        {
            get { return AppSettings.OperatingSystem; }
            set { AppSettings.OperatingSystem = value; }
        }

        public string OsName
        {
            get { return AppSettings.OsName; }
            set { AppSettings.OsName = value; }
        }

        public string Entity
        {
            get { return AppSettings.Entity; }
            set { AppSettings.Entity = value; }
        }

        public string FiscalCode
        {
            get { return AppSettings.FiscalCode; }
            set { AppSettings.FiscalCode = value; }
        }

        public string Locality
        {
            get { return AppSettings.Locality; }
            set { AppSettings.Locality = value; }
        }

        public string SystemName
        {
            get { return AppSettings.SystemName; }
            set { AppSettings.SystemName = value; }
        }

        public string SystemInfo
        {
            get { return AppSettings.SystemInfo; }
            set { AppSettings.SystemInfo = value; }
        }
#endregion
    }
}
