using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Services;
using FiscalNetMd.Utils;
using TremolDevice;
using Xunit;

namespace FiscalNetMd.Tests.Core
{
    /// <summary>
    /// The driver Selector builds, over LAN, against the device stand-in on this machine.
    /// </summary>
    public class DriverTests : IDisposable
    {
        /// <summary>
        /// Fixed port 8000, so every driver Selector builds must be set to reach this address;
        /// ReceiptCounter starts at 0 here, which is why the first receipt closed in a test is
        /// number 1.
        /// </summary>
        readonly TremolDeviceServer device = new TremolDeviceServer(8000);
        readonly string folder;

        public DriverTests()
        {
            // The folder returned here is the root the export test writes under.
            folder = CoreSetup.Init();
            device.Start();
        }

        public void Dispose()
        {
            // NoDeviceListening_DriverFailsCleanly has already stopped the device by this point;
            // Stop wraps each close in try, so the second call does not throw.
            device.Stop();
        }

        static Task<Models.OperationResult> Print(IFiscalDriver driver, params string[] lines)
        {
            // Replaces the driver's receipt with the parsed lines before printing; a line that
            // fails parsing leaves its error in the receipt instead of lines.
            driver.Receipt = AppMethods.GetBonFromTxt(lines.ToList());
            return driver.PrintBon();
        }

        [Fact]
        public async Task TestDriver_GivesSerialAndKeepsItWhenAskedForFiscalCode()
        {
            var driver = Selector.Driver();
            var serial = await driver.TestDriver(FiscalDevice.InfoDevice);
            var cif = await driver.TestDriver(FiscalDevice.InfoFiscalCode);
            Assert.True(serial.Succeded);
            Assert.Equal("ZK000001", serial.ResultInfo);
            Assert.Equal("12345678", cif.ResultInfo);
            Assert.Equal("ZK000001", AppSettings.SerialEchipament);
        }

        [Fact]
        public async Task PrintBon_WithValueDiscountPaidExactly_GivesReceiptNumber()
        {
            var result = await Print(Selector.Driver(), "S^Paine^1250^2000^buc^1^1", "DV^100", "P^1^2400");
            Assert.True(result.Succeded, result.ResultInfo);
            Assert.Equal("0000001;0000001", result.ResultInfo);
            var sent = device.ReceivedCommands();
            Assert.Contains("01;0   ;0;0;0", sent);
            Assert.Contains(sent, c => c.StartsWith("1Paine`buc") && c.Contains(";A;12.5"));
            Assert.Contains("8", sent);
        }

        [Fact]
        public async Task PrintBon_PaymentRefusedByDevice_FailsOnThatLine()
        {
            device.FailRules.Add("51;0;25:10");
            var result = await Print(Selector.Driver(), "S^Paine^1250^2000^buc^1^1", "P^2^2500");
            Assert.False(result.Succeded);
            Assert.Equal(2, result.ErrorLine);
            Assert.Contains("FP: out of paper;", result.ResultInfo);
        }

        [Theory]
        [InlineData("0:10", 0)]
        [InlineData("1Paine:10", 1)]
        [InlineData("7Multumim:10", 2)]
        [InlineData("QP:10", 3)]
        [InlineData("51;0;\":10", 4)]
        [InlineData("50;0;25:10", 5)]
        [InlineData("8:10", 0)]
        public async Task PrintBon_CommandRefusedByDevice_FailsAtThatLine(string rule, int errorLine)
        {
            device.FailRules.Add(rule);
            var result = await Print(Selector.Driver(), "S^Paine^1250^2000^buc^1^1", "TL^Multumim^B^C", "CB^1^123456789012", "P^2^0", "P^1^2500");
            Assert.False(result.Succeded);
            Assert.Equal(errorLine, result.ErrorLine);
            Assert.Contains("FP: out of paper;", result.ResultInfo);
        }

        [Fact]
        public async Task PrintBon_WithoutDailyReportFor24Hours_ReportsDepasire24hZ()
        {
            // Status 0xB0 on the open command must map to ERR102 and to the shared Depasire24hZ
            // instance, which Assert.Same checks by reference.
            device.FailRules.Add("0:B0");
            var result = await Print(Selector.Driver(), "S^Paine^1250^1000^buc^1^1", "P^1^1250");
            Assert.False(result.Succeded);
            Assert.Equal("ERR102", result.ErrorCode);
            Assert.Same(Models.CommonMelvavelErrors.Depasire24hZ, result.MelvavelErrors[0]);
        }

        [Fact]
        public async Task CheckReceiptValue_CountsDiscountsAndTheTolerance()
        {
            // The cast reaches CheckReceiptValue, and the final assertion that nothing was
            // received shows that this check runs without talking to the device.
            var driver = (FiscalDriver.Tremol)Selector.Driver();
            async Task<bool> Accepted(params string[] lines)
            {
                driver.Receipt = AppMethods.GetBonFromTxt(lines.ToList());
                return (await driver.CheckReceiptValue(driver.Receipt)).Succeded;
            }
            // Item 10.00 with DP^1000 (10%) is 9.00, paid 9.00; with MP^1000 it is 11.00; after
            // ST^ and DV^200 it is 8.00. P^1^960 pays 0.40 short of 10.00 and is still accepted;
            // MV^200 makes 12.00, and paying 11.00 is refused.
            Assert.True(await Accepted("S^A^1000^1000^buc^1^1", "DP^1000", "P^2^900"));
            Assert.True(await Accepted("S^A^1000^1000^buc^1^1", "MP^1000", "P^2^1100"));
            Assert.True(await Accepted("S^A^1000^1000^buc^1^1", "ST^", "DV^200", "P^2^800"));
            Assert.True(await Accepted("S^A^1000^1000^buc^1^1", "P^1^960"));
            Assert.False(await Accepted("S^A^1000^1000^buc^1^1", "MV^200", "P^2^1100"));
            driver.Receipt = AppMethods.GetBonFromTxt(new List<string> { "S^A^1000^1000^buc^1^1", "P^2^1000" });
            // PaymentType is set by hand after parsing, to check that a receipt of 10.00 paid
            // 10.00 with this type still passes.
            driver.Receipt.ReceiptPayments[0].PaymentType = "2";
            Assert.True((await driver.CheckReceiptValue(driver.Receipt)).Succeded);
            Assert.Empty(device.ReceivedCommands());
        }

        [Fact]
        public async Task Operations_SendTheirCommands()
        {
            var driver = Selector.Driver();
            Assert.True((await driver.XReport()).Succeded);
            Assert.True((await driver.ZReport()).Succeded);
            Assert.True((await driver.CashIn(12.5m)).Succeded);
            Assert.True((await driver.CashOut(2m)).Succeded);
            Assert.True((await driver.AnulareBon()).Succeded);
            Assert.True((await driver.DeschideSertar()).Succeded);
            Assert.True((await driver.MesajDisplay("Buna", "Ziua")).Succeded);
            // Order matters: the device logs commands in the order they arrive, and this log holds
            // only this test's commands. CashOut is sent as a negative amount (2 becomes -2.00),
            // and the display texts arrive padded with spaces.
            Assert.Equal(new[] { "|X", "|Z", ";1;0   ;0;12.50", ";1;0   ;0;-2.00", "9", "*", "$Buna                ;Ziua                " },
                device.ReceivedCommands());
        }

        [Fact]
        public async Task Operations_RefusedByDevice_Fail()
        {
            // *any matches every command, so each operation, including InchidereBon, gets status
            // 0x10 back.
            device.FailRules.Add("*any:10");
            var driver = Selector.Driver();
            Assert.False((await driver.XReport()).Succeded);
            Assert.False((await driver.ZReport()).Succeded);
            Assert.False((await driver.CashIn(12.5m)).Succeded);
            Assert.False((await driver.CashOut(2m)).Succeded);
            Assert.False((await driver.AnulareBon()).Succeded);
            Assert.False((await driver.InchidereBon()).Succeded);
            Assert.False((await driver.DeschideSertar()).Succeded);
        }

        [Fact]
        public async Task PrintBonNefiscal_PrintsTextLinesBetweenOpenAndClose()
        {
            var driver = Selector.Driver();
            driver.Receipt = AppMethods.GetBonFromTxt(new List<string> { "TL^Multumim^B^C" });
            var result = await driver.PrintBonNefiscal();
            Assert.True(result.Succeded, result.ResultInfo);
            var sent = device.ReceivedCommands();
            // The first command opens the non-fiscal receipt and the last one closes it, with the
            // text line sent between them.
            Assert.Equal(".1;0   ;0;1", sent[0]);
            Assert.StartsWith("7Multumim", sent[1]);
            Assert.Equal("/", sent.Last());
        }

        [Fact]
        public async Task PrintBonNefiscal_OpenRefused_PrintsNoText()
        {
            // Refusing the open command must stop the driver before any text ('7') command is
            // sent.
            device.FailRules.Add(".1:10");
            var driver = Selector.Driver();
            driver.Receipt = AppMethods.GetBonFromTxt(new List<string> { "TL^Multumim^B^C" });
            var result = await driver.PrintBonNefiscal();
            Assert.False(result.Succeded);
            Assert.DoesNotContain(device.ReceivedCommands(), c => c.StartsWith("7"));
        }

        [Fact]
        public async Task ExportAnafFiles_WritesTheZipOfThePeriod()
        {
            var driver = Selector.Driver();
            Assert.True((await Print(driver, "S^Paine^1250^1000^buc^1^1", "P^1^1250")).Succeded);
            DateTime deLa = DateTime.Today.AddDays(-1), panaLa = DateTime.Today;
            string exportFolder = Path.Combine(folder, "Export");

            var result = await Selector.Driver().ExportAnafFiles(deLa, panaLa, exportFolder);

            Assert.True(result.Succeded, result.ResultInfo);
            // The zip is named after the period, with both dates in dd-MM-yyyy format, and its
            // path comes back in ResultInfo.
            Assert.Equal(Path.Combine(exportFolder, "XML_Perioada_" + deLa.ToString("dd-MM-yyyy") + "_" + panaLa.ToString("dd-MM-yyyy") + ".zip"), result.ResultInfo);
            using (var zip = ZipFile.OpenRead(result.ResultInfo))
            using (var reader = new StreamReader(zip.Entries.Single().Open()))
            {
                Assert.Contains("Paine", reader.ReadToEnd());
            }
        }

        [Fact]
        public async Task ReceiptApi_WithExpiredTrial_PrintsTheUnlicensedBanner()
        {
            // LicenseStatus is shared static state, so the original value is restored in finally
            // for the tests that run after this one.
            var status = AppSettings.LicenseStatus;
            AppSettings.LicenseStatus = AltaVo.Models.LicenceStatus.TrialExpired;
            WebServices.WebService.StartApi();
            try
            {
                // The body is a JSON array of receipt lines; with an expired trial the receipt
                // still prints, but with the unlicensed banner text line added.
                string answer = await new WebClient().UploadStringTaskAsync("http://127.0.0.1:65400/api/Receipt", "[\"S^Paine^1250^1000^buc^1^1\",\"P^1^1250\"]");
                Assert.Contains("\"ReceiptStatus\":true", answer);
                Assert.Contains(device.ReceivedCommands(), c => c.StartsWith("7* APLICATIE NELICENTIATA *"));
            }
            finally
            {
                // Disposes the server StartApi left in AppSettings.WebServer and clears the field,
                // as the other API test also does.
                AppSettings.WebServer.Dispose();
                AppSettings.WebServer = null;
                AppSettings.LicenseStatus = status;
            }
        }

        [Fact]
        public async Task ReceiptApi_UnreadableRequest_AnswersErrorAndLogsIt()
        {
            WebServices.WebService.StartApi();
            try
            {
                // Both a GET with an unparsable path and a POST whose body is not JSON must answer
                // 500 and add exactly one log entry each, so the count grows by 2.
                int logs = AppSettings.Logs.Count;
                var get = await Assert.ThrowsAsync<WebException>(() => new WebClient().DownloadStringTaskAsync("http://127.0.0.1:65400/api/Receipt/nu-este-json"));
                var post = await Assert.ThrowsAsync<WebException>(() => new WebClient().UploadStringTaskAsync("http://127.0.0.1:65400/api/Receipt", "nu este json"));
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)get.Response).StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)post.Response).StatusCode);
                Assert.Equal(logs + 2, AppSettings.Logs.Count);
            }
            finally
            {
                AppSettings.WebServer.Dispose();
                AppSettings.WebServer = null;
            }
        }

        [Fact]
        public async Task NoDeviceListening_DriverFailsCleanly()
        {
            // With the listener stopped the connection fails; the serial set just before must stay
            // unchanged, unlike in the first test, where a successful query stores it.
            device.Stop();
            AppSettings.SerialEchipament = "ZK000001";
            var test = await Selector.Driver().TestDriver(FiscalDevice.InfoDevice);
            var bon = await Print(Selector.Driver(), "S^Paine^1250^1000^buc^1^1", "P^1^1250");
            Assert.False(test.Succeded);
            Assert.Equal("ZK000001", AppSettings.SerialEchipament);
            Assert.False(bon.Succeded);
        }
    }
}
