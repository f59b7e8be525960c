using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;

using FiscalNetMd.Windows.CustomControls;

namespace FiscalNetMd.Windows.Popups
{
    /// <summary>
    /// A list of ManuItems to pick one from, over the main window like PromptPopup. Clicking an
    /// item sets Result to its Name; Cancel leaves Result empty. Either completes PageClosedTask,
    /// and the opener closes the form.
    /// </summary>
    public partial class ListPopup : Form
    {
        private TaskCompletionSource<bool> tcs { get; set; }
        public Task PageClosedTask { get { return tcs.Task; } }
        private string result = "";
        private List<ManuItem> items = new List<ManuItem>();

        public ListPopup()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
            tcs = new TaskCompletionSource<bool>();
        }

        public string Title
        {
            set
            {
                TitleLabel.Text = value;
            }
            get
            {
                return TitleLabel.Text;
            }
        }

        /// <summary>
        /// The items are stacked under the title, and the card grows to hold them above Cancel.
        /// </summary>
        public List<ManuItem> Items
        {
            set
            {
                foreach (var item in items)
                {
                    Card.Controls.Remove(item);
                    item.Click -= Item_Click;
                }
                items = value;
                int top = 50;
                foreach (var item in items)
                {
                    item.Location = new Point(10, top);
                    item.Size = new Size(270, 40);
                    item.Click += Item_Click;
                    Card.Controls.Add(item);
                    top += 45;
                }
                CancelBtn.Top = top + 10;
                Card.Height = CancelBtn.Bottom + 15;
            }
            get
            {
                return items;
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
        /// TrySetResult, so a second click before the opener closes the form does nothing.
        /// </summary>
        private void Item_Click(object sender, EventArgs e)
        {
            Result = ((ManuItem)sender).Name;
            tcs.TrySetResult(true);
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            tcs.TrySetResult(true);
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

        private void CenterControlInParent(Control ctrlToCenter)
        {
            ctrlToCenter.Left = ((ctrlToCenter.Parent.Width - ctrlToCenter.Width) / 2);
            ctrlToCenter.Top = ((ctrlToCenter.Parent.Height - ctrlToCenter.Height) / 2) - 130;
        }

        private void ListPopup_Load(object sender, EventArgs e)
        {
            CenterControlInParent(Card);
        }
    }
}
