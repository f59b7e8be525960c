/*
 * Shows an overlay form hosting a ComPortControl for choosing a serial port, with the same await
 * pattern as the text prompt. OK copies the control's result into Result, while Cancel leaves
 * Result empty, and either one completes PageClosedTask for the waiting caller.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FiscalNetMd.Windows.Popups
{
    public partial class SerialPopup : Form
    {
        private TaskCompletionSource<bool> tcs { get; set; }
        public Task PageClosedTask { get { return tcs.Task; } }
        private string result = "";
        private string preset = "";
        public SerialPopup()
        {
            InitializeComponent();
            tcs = new TaskCompletionSource<bool>();
            comPortControl1.OkClick += ComPortControl1_OkClick;
            comPortControl1.CancelClick += ComPortControl1_CancelClick;
        }

        private void ComPortControl1_CancelClick(object sender, EventArgs e)
        {
            tcs.SetResult(true);
        }

        /// <summary>
        /// Result is copied before the task completes, so the awaiting caller already sees it when
        /// it resumes.
        /// </summary>
        private void ComPortControl1_OkClick(object sender, EventArgs e)
        {
            Result = comPortControl1.Result;
            tcs.SetResult(true);
        }

        /// <summary>
        /// At designer size 322x601 with a 290x178 control, Left is 16 and Top is 423 / 2 = 211
        /// minus 130, giving 81.
        /// </summary>
        private void CenterControlInParent(Control ctrlToCenter)
        {
            ctrlToCenter.Left = ((ctrlToCenter.Parent.Width - ctrlToCenter.Width) / 2);
            ctrlToCenter.Top = ((ctrlToCenter.Parent.Height - ctrlToCenter.Height) / 2) - 130;
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var c = Color.FromArgb(80, Color.Black);

            using (var gr = new LinearGradientBrush(new Rectangle(0, 0, Width - 1, Height - 1), c, c, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(gr, e.ClipRectangle);
            }
        }
        public string Result
        {
            get
            {
                return this.result;
            }
            private set
            {
                this.result = value;
            }
        }
        /// <summary>
        /// Preset is only stored here and reaches the control in Load, so it must be set before
        /// Show.
        /// </summary>
        public string Preset
        {
            set
            {
                preset = value;
            }
            get
            {
                return preset;
            }
        }

        private void SerialPopup_Load(object sender, EventArgs e)
        {
            CenterControlInParent(comPortControl1);
            comPortControl1.Preset = Preset;
        }
    }
}
