/*
 * Shows an overlay form that hosts a PromptControl for a single text entry and lets callers await
 * its closing. Title, Message and Preset are pushed into the control as soon as they are set. OK
 * copies the control's result into Result, while Cancel leaves Result empty, and either one
 * completes PageClosedTask. The caller then reads Result and closes the form itself.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;

using FiscalNetMd.Windows.CustomControls;

namespace FiscalNetMd.Windows.Popups
{
    public partial class PromptPopup : Form
    {
        /// <summary>
        /// A TaskCompletionSource completes only once, so each instance serves a single prompt.
        /// </summary>
        private TaskCompletionSource<bool> tcs { get; set; }
        public Task PageClosedTask { get { return tcs.Task; } }
        private string title = "";
        private string message = "";
        private string result = "";
        private string preset = "";
        private void Prompt_OkClick(object sender, EventArgs e)
        {
            Result = Prompt.Result;
            tcs.SetResult(true);
        }

        private void Prompt_CancelClick(object sender, EventArgs e)
        {
            tcs.SetResult(true);
        }

        public PromptPopup()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
            tcs = new TaskCompletionSource<bool>();
            Prompt.CancelClick += Prompt_CancelClick;
            Prompt.OkClick += Prompt_OkClick;
        }
        /// <summary>
        /// The clip area is filled with black at alpha 80 of 255; both gradient ends use the same
        /// color, so the fill is uniform.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var c = Color.FromArgb(80, Color.Black);

            using (var gr = new LinearGradientBrush(new Rectangle(0, 0, Width - 1, Height - 1), c, c, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(gr, e.ClipRectangle);
            }
        }

        public string Title
        {
            set
            {
                title = value;
                Prompt.Title = value;
            }
            get
            {
                return title;
            }
        }
        public string Message
        {
            set
            {
                message = value;
                Prompt.Message = value;
            }
            get
            {
                return message;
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
        public string Preset
        {
            set
            {
                preset = value;
                Prompt.Preset = value;
            }
            get
            {
                return preset;
            }
        }
        /// <summary>
        /// Centers the control horizontally and raises it 130 px above vertical center. At designer
        /// size 306x562 with a 290x178 control, Left is 8 and Top is 192 - 130 = 62.
        /// </summary>
        private void CenterControlInParent(Control ctrlToCenter)
        {
            ctrlToCenter.Left = ((ctrlToCenter.Parent.Width - ctrlToCenter.Width) / 2);
            ctrlToCenter.Top = ((ctrlToCenter.Parent.Height - ctrlToCenter.Height) / 2) - 130;
        }

        private void PromptPopup_Load(object sender, EventArgs e)
        {
            CenterControlInParent(Prompt);
        }
    }
}
