/*
 * Tests drive the tray program end to end. Each test starts it through WindowsApp and works the
 * main form's config page and popups by finding controls by name. It then checks labels, the
 * static AppSettings and HelperClass state, and the settings file. Tests that need a real exchange
 * start a TremolDeviceServer on port 8000. The LanConnection tests open their own TcpListener on
 * that same port instead and leave the device server stopped. Static settings carry over between
 * tests, so each test sets the AppSettings values it relies on before it acts.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using AltaVo.Models;
using FiscalNetMd.Utils;
using FiscalNetMd.Windows;
using FiscalNetMd.Windows.Connections;
using FiscalNetMd.Windows.CustomControls;
using FiscalNetMd.Windows.Pages;
using FiscalNetMd.Windows.Popups;
using FiscalNetMd.Windows.UserControls;
using FiscalNetMd.Windows.Utils;
using Newtonsoft.Json.Linq;
using TremolDevice;
using Xunit;
using static FiscalNetMd.Tests.Windows.WindowsApp;

namespace FiscalNetMd.Tests.Windows
{
    /// <summary>
    /// The tray program through its own start, window and popups. LanConnection always dials port
    /// 8000 for Tremol, so the device stand-in listens there while a test needs it.
    /// </summary>
    public class WindowsProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// program and device server, and Dispose releases both afterwards.
        /// </summary>
        readonly WindowsApp app = new WindowsApp();
        /// <summary>
        /// Constructing the server does not make it listen; only tests that call Start have a
        /// device answering on port 8000.
        /// </summary>
        readonly TremolDeviceServer device = new TremolDeviceServer(8000);

        public void Dispose()
        {
            // Stopping the server frees port 8000 for later tests that bind their own listener
            // there.
            device.Stop();
            app.Dispose();
        }

        /// <summary>
        /// Finds the ConfigPage control named "Config" inside the main form; every config test
        /// works through it.
        /// </summary>
        static ConfigPage Config(MainForm form) => Find<ConfigPage>(form, "Config");

        [Fact]
        public void Start_ShowsSavedDevice_AndServesReceiptsOnTheDevice()
        {
            device.Start();
            // The settings are written to the file the program reads at start, in the folder
            // WindowsApp uses.
            Directory.CreateDirectory(Path.GetDirectoryName(app.SettingsFile));
            AppSettings.MainFolder = Path.GetDirectoryName(app.SettingsFile);
            AppSettings.BrandEchipament = "Tremol";
            AppSettings.ProtocolComunicare = "Lan";
            AppSettings.AdresaEchipament = "127.0.0.1";
            AppSettings.SerialEchipament = "ZK000001";
            AppSettings.SetSettings();
            // Blanking the in-memory values after saving means the assertions below can only pass
            // if the start reloads them from the file.
            AppSettings.BrandEchipament = AppSettings.ProtocolComunicare = AppSettings.AdresaEchipament = AppSettings.SerialEchipament = "";

            app.Run(async form =>
            {
                Assert.Equal(LicenceStatus.InTrial, AppSettings.LicenseStatus);
                // The brand, protocol and address items show the saved values in that order.
                Assert.Equal(new[] { "Tremol", "Lan", "127.0.0.1" }, new[] { "BrandSelect", "ProtocolSelect", "AdresSelect" }.Select(n => Find<SettingsItem>(form, n).LblText));
                Assert.Equal("ZK000001", Find<Label>(form, "SerialLbl").Text);
                // "Conectat" shows that the start reached the device server through the saved LAN
                // address.
                Assert.Equal("Conectat", Find<Label>(form, "StareLbl").Text);
                Assert.True(HelperClass.MainIcon.Visible);

                // The program serves receipts over a local HTTP API on port 65400.
                var api = "http://127.0.0.1:65400/api/Receipt";
                // WebClient blocks, so each request runs on the thread pool while this callback
                // awaits it. The body is a JSON array with a sale command and a payment command.
                var post = await Task.Run(() => new WebClient().UploadString(api, "POST", "[\"S^Paine^1250^2000^buc^1^1\",\"P^1^2500\"]"));
                // The GET form carries its JSON command list URL-escaped in the path instead of a
                // body.
                var get = await Task.Run(() => new WebClient().DownloadString(api + "/" + Uri.EscapeDataString("[\"X^\"]")));
                Assert.True((bool)JObject.Parse(post)["ReceiptStatus"], post);
                Assert.Equal("0000001;0000001", (string)JObject.Parse(post)["ReceiptNumber"]);
                Assert.True((bool)JObject.Parse(get)["ReceiptStatus"], get);
                // The sale line reached the device as a command that begins with "1Paine".
                Assert.Contains(device.ReceivedCommands(), c => c.StartsWith("1Paine"));
                Assert.Contains("|X", device.ReceivedCommands());
                // While in trial, no command sent to the device carries the NELICENTIATA text.
                Assert.DoesNotContain(device.ReceivedCommands(), c => c.Contains("NELICENTIATA"));
            });
        }

        [Fact]
        public void ConfigPage_ChoosesBrandProtocolAndAddressInItsPopups_CancelKeepsTheChoice()
        {
            app.Run(async form =>
            {
                var page = Config(form);
                var brands = await Open<ListPopup>(page, "BrandSelect");
                // HideOnDeactivate is off while a popup is open, so the popup does not hide the
                // tray window. Making a choice turns it back on.
                Assert.False(HelperClass.HideOnDeactivate);
                Click(Find<ManuItem>(brands, "Tremol"));
                await Until(() => page.Brand == "Tremol" && HelperClass.HideOnDeactivate);

                Click(Find<ManuItem>(await Open<ListPopup>(page, "ProtocolSelect"), "Lan"));
                // Clicking an item both sets the value and closes the list popup.
                await Until(() => page.Protocol == "Lan" && !Application.OpenForms.OfType<ListPopup>().Any());

                var prompt = await Open<PromptPopup>(page, "AdresSelect");
                Find<TextBox>(prompt, "ValueBox").Text = "127.0.0.1";
                Click(Find<GradientButton>(prompt, "OkBtn"));
                // The OK button copies the text box into the page and into the address item's
                // label.
                await Until(() => page.Adress == "127.0.0.1" && Find<SettingsItem>(page, "AdresSelect").LblText == "127.0.0.1");

                var protocols = await Open<ListPopup>(page, "ProtocolSelect");
                // A reopened list marks the current choice as selected and no other.
                Assert.True(Find<ManuItem>(protocols, "Lan").Selected);
                Assert.False(Find<ManuItem>(protocols, "Serial").Selected);
                // Cancel closes the list and leaves the protocol as it was.
                Click(Find<GradientButton>(protocols, "CancelBtn"));
                await Until(() => !Application.OpenForms.OfType<ListPopup>().Any());
                Assert.Equal("Lan", page.Protocol);
            });
        }

        [Fact]
        public void SerialAddress_IsPortAndBaud_WhichSerialConnectionOpens()
        {
            app.Run(async form =>
            {
                var page = Config(form);
                page.Protocol = "Serial";
                // A serial address is "port:baud". The port here does not have to exist on the
                // machine.
                page.Adress = "/dev/ttyFNW9:9600";
                var popup = await Open<SerialPopup>(page, "AdresSelect");
                var ports = Find<ComboBox>(popup, "PortBox");
                // Assert.Subset checks that every port the system reports is listed in the combo
                // box. The combo box can also hold the saved port even when that port does not
                // exist.
                Assert.Subset(ports.Items.Cast<string>().ToHashSet(), SerialPort.GetPortNames().ToHashSet());
                Assert.Equal("/dev/ttyFNW9", ports.SelectedItem);
                Assert.Equal("9600", Find<ComboBox>(popup, "BaudBox").SelectedItem);
                Find<ComboBox>(popup, "BaudBox").SelectedItem = "19200";
                Click(Find<GradientButton>(popup, "OkBtn"));
                // OK joins the chosen port and baud back into one address, so "/dev/ttyFNW9" with
                // 19200 becomes "/dev/ttyFNW9:19200".
                await Until(() => page.Adress == "/dev/ttyFNW9:19200");

                AppSettings.ProtocolComunicare = "Serial";
                AppSettings.AdresaEchipament = page.Adress;
                // With the protocol set to Serial, Selector.Transport gives a SerialConnection
                // built from the saved address.
                var link = (SerialConnection)Selector.Transport();
                // The port is read from the connection's non-public SerialPort field through
                // reflection.
                var port = (SerialPort)typeof(SerialConnection).GetField("SerialPort", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);
                Assert.Equal("/dev/ttyFNW9", port.PortName);
                Assert.Equal(19200, port.BaudRate);
                // Writing to a port that does not exist reports failure instead of throwing.
                Assert.False(link.Write(new byte[] { 9 }).Succeded);
            });
        }

        [Fact]
        public void SaveAndTest_WithTheDevice_ShowsItsSerialConnected_AndWritesTheSettings()
        {
            device.Start();
            app.Run(async form =>
            {
                var page = Config(form);
                page.Brand = "Tremol";
                page.Protocol = "Lan";
                page.Adress = "127.0.0.1";
                // gradientButton2 is the button this test presses to save and test the device.
                Click(Find<GradientButton>(page, "gradientButton2"));
                await Until(() => Find<Label>(form, "StareLbl").Text == "Conectat");
                Assert.Equal("ZK000001", Find<Label>(form, "SerialLbl").Text);
                // The identifier joins the device serial and the application id with a hyphen.
                Assert.Equal("ZK000001-" + AppSettings.IdAplicatie, AppSettings.Identificator);
                // The file is polled for because it may appear after the status label changes.
                await Until(() => File.Exists(app.SettingsFile));

                // Blanking and reloading the settings proves the values came back from the file.
                AppSettings.BrandEchipament = AppSettings.AdresaEchipament = "";
                AppSettings.GetSettings();
                Assert.Equal("Tremol", AppSettings.BrandEchipament);
                Assert.Equal("127.0.0.1", AppSettings.AdresaEchipament);
            });
        }

        [Fact]
        public void SaveAndTest_WithoutADevice_ShowsTheFailureBalloon_AndSavesNothing()
        {
            // No device server is started here, so nothing listens on port 8000.
            app.Run(async form =>
            {
                var page = Config(form);
                page.Brand = "Tremol";
                page.Protocol = "Lan";
                page.Adress = "127.0.0.1";
                bool balloon = false;
                // The handler is attached before the click so the balloon cannot be shown unseen.
                HelperClass.MainIcon.BalloonTipShown += (s, e) => balloon = true;
                Click(Find<GradientButton>(page, "gradientButton2"));
                await Until(() => balloon);
                // The failure is also reported by an open form whose title contains the connection
                // error text.
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text.Contains("Nu s-a putut efectua conexiunea"));
                Assert.Equal("Deconectat", Find<Label>(form, "StareLbl").Text);
                Assert.False(File.Exists(app.SettingsFile));
            });
        }

        [Fact]
        public async Task LanConnection_RefusedWithoutDevice_AndSendsThePasswordUntilTheDeviceAnswersAt()
        {
            AppSettings.BrandEchipament = "Tremol";
            AppSettings.AdresaEchipament = "127.0.0.1";
            // With nothing on port 8000 the connection is refused, and ResultInfo carries the
            // reason.
            var refused = new LanConnection().Open("");
            Assert.False(refused.Succeded);
            Assert.False(string.IsNullOrEmpty(refused.ResultInfo));

            // A device that first asks for the password again ('P'), then accepts ('@').
            var listener = new TcpListener(IPAddress.Loopback, 8000);
            listener.Start();
            var received = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var text = new StringBuilder();
                    // The server reads up to a tab and answers 'P', then reads up to a newline and
                    // answers '@'.
                    foreach (var (end, answer) in new[] { ('\t', 'P'), ('\n', '@') })
                    {
                        int b;
                        do
                        {
                            b = stream.ReadByte();
                            // At end of stream ReadByte gives -1. That value is still appended,
                            // but the loop then stops.
                            text.Append((char)b);
                        } while (b >= 0 && b != end);
                        stream.WriteByte((byte)answer);
                    }
                    return text.ToString();
                }
            });
            try
            {
                Assert.True(new LanConnection().Open("").Succeded);
                // The first read captures "123456\n\t", meaning the password, a newline and the
                // 0x09 that follows it. After the 'P' answer the second read captures the password
                // and newline again, and the '@' answer ends the login.
                Assert.Equal("123456\n\t123456\n", await received);
            }
            finally
            {
                // Stopping in finally frees port 8000 even when an assertion above fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// Runs test on a LanConnection to a device on port 8000 that answers each 0x09 it reads
        /// (the login's first) with the next of answers, then closes the link, reset if asked.
        /// </summary>
        static async Task OverDevice(bool reset, string[] answers, Func<LanConnection, Task> test)
        {
            AppSettings.BrandEchipament = "Tremol";
            AppSettings.AdresaEchipament = "127.0.0.1";
            var listener = new TcpListener(IPAddress.Loopback, 8000);
            // ReuseAddress lets this listener bind port 8000 again right after an earlier test
            // closed a connection there.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            // The server task is not awaited, so errors inside it never reach the test.
            _ = Task.Run(() =>
            {
                var client = listener.AcceptTcpClient();
                foreach (var answer in answers)
                {
                    // The loop skips bytes until a 0x09 arrives or the stream ends, then sends the
                    // next answer.
                    for (int b = 0; b >= 0 && b != 9; b = client.GetStream().ReadByte()) { }
                    client.GetStream().Write(Encoding.ASCII.GetBytes(answer), 0, answer.Length);
                }
                // The socket itself is closed, since closing the client would send a FIN first.
                client.Client.LingerState = new LingerOption(reset, 0);
                client.Client.Close();
            });
            try
            {
                await test(new LanConnection());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public Task LanConnection_OpenFails_WhenTheDeviceDoesNotAcceptTheLogin() =>
            OverDevice(false, new[] { "X" }, async link => Assert.False(link.Open("").Succeded));

        [Fact]
        public Task LanConnection_ReadByteFails_WhenTheDeviceClosesTheLink() =>
            OverDevice(false, new[] { "@" }, async link =>
            {
                Assert.True(link.Open("").Succeded);
                // The read is bounded to five seconds, so a read that never ends leaves the task
                // unfaulted and the test fails.
                var read = Task.Run(link.ReadByte);
                await Task.WhenAny(read, Task.Delay(5000));
                Assert.True(read.IsFaulted);
            });

        [Fact]
        public Task LanConnection_ReadByteFails_WhenTheLinkIsReset() =>
            OverDevice(true, new[] { "@", "" }, async link =>
            {
                Assert.True(link.Open("").Succeded);
                // This 0x09 lets the server pass its second wait and reset the link.
                link.Write(new byte[] { 9 });
                await Assert.ThrowsAnyAsync<IOException>(link.ReadByte);
            });

        [Fact]
        public Task LanConnection_ReadFails_WhenTheLinkIsReset() =>
            OverDevice(true, new[] { "@", "" }, async link =>
            {
                Assert.True(link.Open("").Succeded);
                link.Write(new byte[] { 9 });
                Assert.ThrowsAny<IOException>(() => link.Read(new byte[4], 0, 4));
            });

        [Fact]
        public Task LanConnection_Read_GivesJustTheBytesRead_AtTheOffset() =>
            OverDevice(false, new[] { "@", "AB" }, async link =>
            {
                Assert.True(link.Open("").Succeded);
                link.Write(new byte[] { 9 });
                await Until(() => link.Avaible() == 2);
                var buffer = new byte[6];
                // Read fills the buffer from offset 2 and returns only the two bytes received, not
                // the four requested.
                Assert.Equal("AB", Encoding.ASCII.GetString(link.Read(buffer, 2, 4)));
                Assert.Equal(new byte[] { 0, 0, 65, 66, 0, 0 }, buffer);
            });

        [Fact]
        public Task LanConnection_DiscardInBuffer_DropsTheStaleInput() =>
            OverDevice(false, new[] { "@", "x", "A" }, async link =>
            {
                Assert.True(link.Open("").Succeded);
                link.Write(new byte[] { 9 });
                await Until(() => link.Avaible() == 1);
                // Clearing the input buffer here means the next read sees "A" and not the stale
                // "x".
                link.DiscardInBuffer();
                link.Write(new byte[] { 9 });
                Assert.Equal('A', await link.ReadByte());
            });

        [Fact]
        public void SerialConnection_OpenFails_ForAMissingPort()
        {
            // The address names a port that does not exist, so opening it fails with a reason in
            // ResultInfo.
            AppSettings.AdresaEchipament = "/dev/ttyFNW9:9600";
            var opened = new SerialConnection().Open("");
            Assert.False(opened.Succeded);
            Assert.False(string.IsNullOrEmpty(opened.ResultInfo));
        }
    }
}
