/*
 * Lets the user choose a fiscal device's brand, protocol and address, then save them and test the
 * connection. Each value is kept in a field and mirrored onto its SettingsItem label. Values load
 * from AppSettings, and a placeholder is used when a saved value is empty. Clicking an item opens
 * a popup over the main form and awaits its closing task; which address popup opens depends on the
 * chosen protocol. The save button writes the values to AppSettings, gets a driver, tests the
 * device and persists the settings only if the test succeeds. The other button ends the process.
 */
using System;
using System.Windows.Forms;
using FiscalNetMd.Models;
using FiscalNetMd.Services;
using FiscalNetMd.Utils;
using FiscalNetMd.Windows.Popups;
using FiscalNetMd.Windows.Utils;

namespace FiscalNetMd.Windows.Pages
{
    public partial class ConfigPage : UserControl
    {

        /// <summary>
        /// Setting any of these three properties updates both the backing field and its
        /// SettingsItem label, so the label always shows the held value.
        /// </summary>
        public string Brand
        {
            set
            {
                brand = value;
                BrandSelect.LblText = (value);
            }
            get
            {
                return brand;
            }
        }
        public string Protocol
        {
            set
            {
                protocol = value;
                ProtocolSelect.LblText = (value);
            }
            get
            {
                return protocol;
            }
        }
        public string Adress
        {
            set
            {
                adress = value;
                AdresSelect.LblText = (value);
            }
            get
            {
                return adress;
            }
        }

        /// <summary>
        /// These start as placeholders; the address click handlers compare against "Adresa" to tell
        /// an unset address from a real one.
        /// </summary>
        string brand = "Marca";
        string protocol = "Protocol";
        string adress = "Adresa";
        public ConfigPage()
        {
            InitializeComponent();
            FillItems();
        }

        /// <summary>
        /// Null or empty saved values fall back to the placeholders. This runs from the constructor
        /// and again on Load.
        /// </summary>
        void FillItems()
        {
            if (!string.IsNullOrEmpty(AppSettings.BrandEchipament))
            {
                Brand = AppSettings.BrandEchipament;
            }
            else
            {
                Brand = "Marca";
            }
            if (!string.IsNullOrEmpty(AppSettings.ProtocolComunicare))
            {
                Protocol = AppSettings.ProtocolComunicare;
            }
            else
            {
                Protocol = "Protocol";
            }
            if (!string.IsNullOrEmpty(AppSettings.AdresaEchipament))
            {
                Adress = AppSettings.AdresaEchipament;
            }
            else
            {
                Adress = "Adresa";
            }
        }

        /// <summary>
        /// Offers a one-entry brand list with the current brand preselected; any exception raised
        /// while showing or awaiting the popup is caught and ignored.
        /// </summary>
        private async void BrandSelect_Click(object sender, EventArgs e)
        {
            
            try
            {
                ListPopup popup = new ListPopup();
                popup.Location = HelperClass.MainForm.Location;
                popup.StartPosition = HelperClass.MainForm.StartPosition;
                popup.Height = HelperClass.MainForm.Height;
                popup.Width = HelperClass.MainForm.Width;
                popup.Owner = HelperClass.MainForm;
                popup.TopMost = true;
                popup.Title = "Selectare Marca";
                popup.Items = new System.Collections.Generic.List<Windows.CustomControls.ManuItem>()
            {
                new Windows.CustomControls.ManuItem(){ Title="Tremol", Name= "Tremol" , Selected = Brand == "Tremol" }
            };
                HelperClass.HideOnDeactivate = false;
                popup.Show();
                // Execution resumes only after OK or Cancel completes the popup's task; an empty
                // Result means cancel, so the current value is kept.
                await popup.PageClosedTask;
                if (!string.IsNullOrEmpty(popup.Result))
                {
                    Brand = popup.Result;
                }
                popup.Close();
                popup.Dispose();
                HelperClass.HideOnDeactivate = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Uses the same flow as brand selection; the chosen name becomes Protocol, which decides
        /// which editor the address item opens.
        /// </summary>
        private async void ProtocolSelect_Click(object sender, EventArgs e)
        {
            ListPopup popup = new ListPopup();
            popup.Location = HelperClass.MainForm.Location;
            popup.StartPosition = HelperClass.MainForm.StartPosition;
            popup.Height = HelperClass.MainForm.Height;
            popup.Width = HelperClass.MainForm.Width;
            popup.Owner = HelperClass.MainForm;
            popup.TopMost = true;
            popup.Items = new System.Collections.Generic.List<Windows.CustomControls.ManuItem>()
            {
                new Windows.CustomControls.ManuItem(){ Title="Serial", Name= "Serial" , Selected = Protocol == "Serial" },
                new Windows.CustomControls.ManuItem(){ Title="Lan", Name= "Lan", Selected =Protocol== "Lan" }
            };
            popup.Title = "Selectare Protocol";
            HelperClass.HideOnDeactivate = false;
            popup.Show();
            await popup.PageClosedTask;
            if (!string.IsNullOrEmpty(popup.Result))
            {
                Protocol = popup.Result;
            }
            popup.Close();
            HelperClass.HideOnDeactivate = true;
        }

        private void ConfigPage_Load(object sender, EventArgs e)
        {
            FillItems();
        }

        /// <summary>
        /// Serial opens the COM-port popup and Lan opens a text prompt for an IP address. With the
        /// placeholder "Protocol" or any other value, nothing opens. Changing the protocol does not
        /// clear the address.
        /// </summary>
        private async void AdresSelect_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Protocol))
            {
                if (Protocol == "Serial")
                {
                    SerialPopup popup = new SerialPopup();
                    popup.Location = HelperClass.MainForm.Location;
                    popup.StartPosition = HelperClass.MainForm.StartPosition;
                    popup.Height = HelperClass.MainForm.Height;
                    popup.Width = HelperClass.MainForm.Width;
                    popup.Owner = HelperClass.MainForm;
                    popup.TopMost = true;
                    // The placeholder maps to an empty preset, so the editor does not start with
                    // the text "Adresa".
                    popup.Preset = Adress == "Adresa" ? "" : Adress;
                    HelperClass.HideOnDeactivate = false;
                    popup.Show();
                    await popup.PageClosedTask;
                    if (!string.IsNullOrEmpty(popup.Result))
                    {
                        Adress = popup.Result;
                    }
                    popup.Close();
                    HelperClass.HideOnDeactivate = true;
                }
                if (protocol == "Lan")
                {
                    PromptPopup popup = new PromptPopup();
                    popup.Location = HelperClass.MainForm.Location;
                    popup.StartPosition = HelperClass.MainForm.StartPosition;
                    popup.Height = HelperClass.MainForm.Height;
                    popup.Width = HelperClass.MainForm.Width;
                    popup.Owner = HelperClass.MainForm;
                    popup.TopMost = true;
                    popup.Preset = Adress == "Adresa" ? "" : Adress;
                    popup.Title = "Adresa IP";
                    popup.Message = "Introduceti adresa IP!";
                    HelperClass.HideOnDeactivate = false;
                    popup.Show();
                    await popup.PageClosedTask;
                    if (!string.IsNullOrEmpty(popup.Result))
                    {
                        Adress = popup.Result;
                    }
                    popup.Close();
                    HelperClass.HideOnDeactivate = true;
                }
            }
        }

        /// <summary>
        /// The values are written to AppSettings before Selector.Driver() is called and the device
        /// test runs. A field that was never chosen is written as its placeholder text.
        /// </summary>
        private async void gradientButton2_Click(object sender, EventArgs e)
        {
           
            AppSettings.BrandEchipament = brand;
            AppSettings.ProtocolComunicare = Protocol;
            AppSettings.AdresaEchipament = Adress;
            AppSettings.FiscalDriver = Selector.Driver();
            AppSettings.IsInit = true;
            // On success, the returned serial is stored and Identificator becomes serial, a dash
            // and IdAplicatie (serial "A1" with id "5" gives "A1-5"). The main form is told, and
            // only then does SetSettings persist. On failure, the previous serial is reported as
            // not connected and a 1.5-second warning balloon appears; the in-memory AppSettings
            // values stay changed.
            var result =  await AppSettings.FiscalDriver.TestDriver(FiscalDevice.InfoDevice);
            if (result.Succeded)
            {
                AppSettings.SerialEchipament = result.ResultInfo;
                AppSettings.Identificator = AppSettings.SerialEchipament +"-"+AppSettings.IdAplicatie;
                (HelperClass.MainForm as MainForm).ChangeSerial(AppSettings.SerialEchipament,true);
                AppSettings.SetSettings();
            }
            else
            {
                (HelperClass.MainForm as MainForm).ChangeSerial(AppSettings.SerialEchipament, false);
                HelperClass.MainIcon.ShowBalloonTip(1500, "Problema conexiune", "Nu s-a putut efectua conexiunea cu casa de marcat!", ToolTipIcon.Warning);

            }

        }

        /// <summary>
        /// The tray icon is hidden before Environment.Exit so it is not left in the notification
        /// area after the process ends.
        /// </summary>
        private void gradientButton1_Click(object sender, EventArgs e)
        {
            HelperClass.MainIcon.Visible = false;
            Environment.Exit(0);
        }

        private void gradientButton2_Load(object sender, EventArgs e)
        {

        }
    }
}
