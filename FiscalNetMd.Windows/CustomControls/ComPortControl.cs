using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace FiscalNetMd.Windows.CustomControls
{
    /// <summary>
    /// A card choosing a serial port of this computer and a baud rate. Result is "PORT:BAUD", the
    /// form SerialConnection splits on ':'; it is empty when no port is chosen.
    /// </summary>
    public partial class ComPortControl : UserControl
    {
        public event EventHandler OkClick;
        public event EventHandler CancelClick;

        private string preset = "";

        public ComPortControl()
        {
            InitializeComponent();
            PortBox.Items.AddRange(SerialPort.GetPortNames());
            if (PortBox.Items.Count > 0)
            {
                PortBox.SelectedIndex = 0;
            }
            BaudBox.SelectedItem = "115200";
        }

        /// <summary>
        /// An earlier "PORT:BAUD" to start from. A port no longer present is still offered, so
        /// the earlier choice can be kept.
        /// </summary>
        public string Preset
        {
            set
            {
                preset = value ?? "";
                string[] detalii = preset.Split(':');
                if (detalii[0] != "")
                {
                    if (!PortBox.Items.Contains(detalii[0]))
                    {
                        PortBox.Items.Add(detalii[0]);
                    }
                    PortBox.SelectedItem = detalii[0];
                }
                if (detalii.Length > 1 && BaudBox.Items.Contains(detalii[1]))
                {
                    BaudBox.SelectedItem = detalii[1];
                }
            }
            get
            {
                return preset;
            }
        }

        public string Result
        {
            get
            {
                if (PortBox.SelectedItem == null)
                {
                    return "";
                }
                return PortBox.SelectedItem + ":" + BaudBox.SelectedItem;
            }
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            OkClick?.Invoke(this, EventArgs.Empty);
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            CancelClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
