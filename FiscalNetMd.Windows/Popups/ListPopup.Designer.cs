namespace FiscalNetMd.Windows.Popups
{
    partial class ListPopup
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Card = new System.Windows.Forms.Panel();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.CancelBtn = new FiscalNetMd.Windows.UserControls.GradientButton();
            this.Card.SuspendLayout();
            this.SuspendLayout();
            // 
            // Card
            // 
            this.Card.BackColor = System.Drawing.Color.White;
            this.Card.Controls.Add(this.TitleLabel);
            this.Card.Controls.Add(this.CancelBtn);
            this.Card.Location = new System.Drawing.Point(13, 157);
            this.Card.Name = "Card";
            this.Card.Size = new System.Drawing.Size(290, 115);
            this.Card.TabIndex = 0;
            // 
            // TitleLabel
            // 
            this.TitleLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.TitleLabel.Location = new System.Drawing.Point(10, 10);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(270, 30);
            this.TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CancelBtn
            // 
            this.CancelBtn.GradientPrimary = System.Drawing.Color.Gray;
            this.CancelBtn.GradientSecondary = System.Drawing.Color.Gray;
            this.CancelBtn.LblText = "ANULARE";
            this.CancelBtn.Location = new System.Drawing.Point(10, 55);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(270, 42);
            this.CancelBtn.TabIndex = 1;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // ListPopup
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(316, 530);
            this.Controls.Add(this.Card);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ListPopup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ListPopup";
            this.Load += new System.EventHandler(this.ListPopup_Load);
            this.Card.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel Card;
        private System.Windows.Forms.Label TitleLabel;
        private FiscalNetMd.Windows.UserControls.GradientButton CancelBtn;
    }
}
