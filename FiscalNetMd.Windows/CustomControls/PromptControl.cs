using System;
using System.Windows.Forms;

namespace FiscalNetMd.Windows.CustomControls
{
    /// <summary>
    /// A card asking for one value: Title, Message, a text box started with Preset, and OK/Cancel.
    /// With IsNumeric only digits and a decimal separator can be typed.
    /// </summary>
    public partial class PromptControl : UserControl
    {
        public event EventHandler OkClick;
        public event EventHandler CancelClick;

        private bool isNumeric = false;

        public PromptControl()
        {
            InitializeComponent();
        }

        public string Title
        {
            set
            {
                TitleLbl.Text = value;
            }
            get
            {
                return TitleLbl.Text;
            }
        }
        public string Message
        {
            set
            {
                MessageLbl.Text = value;
            }
            get
            {
                return MessageLbl.Text;
            }
        }
        public string Preset
        {
            set
            {
                ValueBox.Text = value;
            }
            get
            {
                return ValueBox.Text;
            }
        }
        public bool IsNumeric
        {
            set
            {
                isNumeric = value;
            }
            get
            {
                return isNumeric;
            }
        }

        /// <summary>
        /// The text typed, without surrounding spaces.
        /// </summary>
        public string Result
        {
            get
            {
                return ValueBox.Text.Trim();
            }
        }

        private void ValueBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (isNumeric && !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != ',')
            {
                e.Handled = true;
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
