/*
 * Covers AppSettings persistence and MelvavelLicenta in the folder CoreSetup.Init returns.
 * SetSettings writes MelvavelSettings.xml without the brand in plain text, and GetSettings reads
 * it back or keeps the current values when the file cannot be read. Licence checks write
 * MelvavelApp.xml, which ties a trial to an identifier and fiscal code; EndTrial rewrites that
 * file through the library's own cipher to test expiry.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using AltaVo.Licentiere;
using AltaVo.Models;
using Newtonsoft.Json;
using Xunit;

namespace FiscalNetMd.Tests.Core
{
    public class SettingsAndLicenceTests
    {
        /// <summary>
        /// The field initializer runs per test instance, so every test starts from CoreSetup.Init
        /// again.
        /// </summary>
        readonly string folder = CoreSetup.Init();

        [Fact]
        public void SetSettings_IsEncrypted_AndGetSettingsReadsItBack()
        {
            AppSettings.SerialEchipament = "ZK000001";
            AppSettings.CodFiscal = "12345678";
            AppSettings.SetSettings();
            string text = File.ReadAllText(Path.Combine(folder, "MelvavelSettings.xml"));
            // Blanks the fields so that the values asserted after GetSettings can only have come
            // from the file.
            AppSettings.BrandEchipament = AppSettings.ProtocolComunicare = AppSettings.AdresaEchipament = AppSettings.SerialEchipament = AppSettings.CodFiscal = "";

            AppSettings.GetSettings();

            // The brand is saved but must not appear as plain text in the written file.
            Assert.DoesNotContain("Tremol", text);
            Assert.Equal(("Tremol", "Lan", "127.0.0.1", "ZK000001", "12345678", folder),
                (AppSettings.BrandEchipament, AppSettings.ProtocolComunicare, AppSettings.AdresaEchipament, AppSettings.SerialEchipament, AppSettings.CodFiscal, AppSettings.MainFolder));
        }

        [Fact]
        public void GetSettings_UnreadableFile_KeepsTheSettings()
        {
            // Plain text in place of the encrypted content must leave the values already in
            // AppSettings unchanged.
            File.WriteAllText(Path.Combine(folder, "MelvavelSettings.xml"), "nu este criptat");
            AppSettings.GetSettings();
            Assert.Equal("Tremol", AppSettings.BrandEchipament);
        }

        Task<LicenceStatus> Verifica(string identificator, string codFiscal)
        {
            return new MelvavelLicenta { DirectorPersistentData = folder, Identificator = identificator, FiscalCode = codFiscal, IdAplicatie = "1021" }.VerificaLicenta();
        }

        [Fact]
        public async Task FirstStart_StartsA30DayTrial()
        {
            var licenta = new MelvavelLicenta { DirectorPersistentData = folder, Identificator = "ZK000001-1021", FiscalCode = "" };
            Assert.Equal(LicenceStatus.InTrial, await licenta.VerificaLicenta());
            Assert.Equal(30, licenta.ZileRamase);
            Assert.True(File.Exists(Path.Combine(folder, "MelvavelApp.xml")));
        }

        [Fact]
        public async Task LicenceFile_OfAnotherIdentifierOrFiscalCode_IsInvalid()
        {
            // The first check writes a licence file bound to this identifier and fiscal code; a
            // later check with either one changed reports which of the two differs.
            await Verifica("ZK000001-1021", "12345678");
            Assert.Equal(LicenceStatus.InvalidLicenseChangedIdentifier, await Verifica("ZK000002-1021", "12345678"));
            Assert.Equal(LicenceStatus.InvalidLicenseChangedFiscalCode, await Verifica("ZK000001-1021", "87654321"));
        }

        [Fact]
        public async Task EndedTrial_IsExpired()
        {
            await Verifica("ZK000001-1021", "");
            EndTrial(Path.Combine(folder, "MelvavelApp.xml"));
            Assert.Equal(LicenceStatus.TrialExpired, await Verifica("ZK000001-1021", ""));
        }

        /// <summary>Rewrites the licence file with a trial that ended yesterday, through the library's own cipher.</summary>
        internal static void EndTrial(string file)
        {
            // Assembly.GetType returns null when the named type is absent, and
            // Activator.CreateInstance then throws, so a renamed type fails here. Decrypt and
            // Encrypt are invoked with one string argument and cast to string.
            var crypto = Activator.CreateInstance(typeof(MelvavelLicenta).Assembly.GetType("AltaVo.Security.Crypto"));
            MethodInfo decrypt = crypto.GetType().GetMethod("Decrypt"), encrypt = crypto.GetType().GetMethod("Encrypt");
            var info = JsonConvert.DeserializeObject<LicenceInfo>((string)decrypt.Invoke(crypto, new object[] { File.ReadAllText(file) }));
            // Setting TrialEnd one day before DateTime.Now makes the next VerificaLicenta report
            // TrialExpired.
            info.TrialEnd = DateTime.Now.AddDays(-1);
            File.WriteAllText(file, (string)encrypt.Invoke(crypto, new object[] { JsonConvert.SerializeObject(info) }));
        }

        [Fact]
        public async Task Activation_IsRefusedWithoutTheLicensingServer()
        {
            // Without a licensing server, activation must not succeed and DeviceID must stay 0,
            // while the fiscal code is still stored without its "RO" prefix.
            string result = await AppMethods.ActivareAplicatieCui("RO12345678");
            Assert.NotEqual(Language.AppResource.AppActivated, result);
            Assert.Equal(0, AltaVo.AppSettings.LicenceInfo.DeviceID);
            Assert.Equal("12345678", AppSettings.CodFiscal);
        }
    }
}
