namespace FiscalNetMd.Windows
{
    partial class MainForm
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
            this.components = new System.ComponentModel.Container();
            this.Header = new System.Windows.Forms.Panel();
            this.AppLbl = new System.Windows.Forms.Label();
            this.SerialLbl = new System.Windows.Forms.Label();
            this.StareLbl = new System.Windows.Forms.Label();
            this.Config = new FiscalNetMd.Windows.Pages.ConfigPage();
            this.MainIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.Header.SuspendLayout();
            this.SuspendLayout();
            // 
            // Header
            // 
            this.Header.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.Header.Controls.Add(this.AppLbl);
            this.Header.Controls.Add(this.SerialLbl);
            this.Header.Controls.Add(this.StareLbl);
            this.Header.Dock = System.Windows.Forms.DockStyle.Top;
            this.Header.Location = new System.Drawing.Point(0, 0);
            this.Header.Name = "Header";
            this.Header.Size = new System.Drawing.Size(316, 50);
            // 
            // AppLbl
            // 
            this.AppLbl.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold);
            this.AppLbl.ForeColor = System.Drawing.Color.White;
            this.AppLbl.Location = new System.Drawing.Point(10, 0);
            this.AppLbl.Name = "AppLbl";
            this.AppLbl.Size = new System.Drawing.Size(130, 50);
            this.AppLbl.Text = "FiscalNet®";
            this.AppLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SerialLbl
            // 
            this.SerialLbl.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Bold);
            this.SerialLbl.ForeColor = System.Drawing.Color.FromArgb(89, 200, 254);
            this.SerialLbl.Location = new System.Drawing.Point(140, 5);
            this.SerialLbl.Name = "SerialLbl";
            this.SerialLbl.Size = new System.Drawing.Size(166, 20);
            this.SerialLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // StareLbl
            // 
            this.StareLbl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.StareLbl.Location = new System.Drawing.Point(140, 26);
            this.StareLbl.Name = "StareLbl";
            this.StareLbl.Size = new System.Drawing.Size(166, 18);
            this.StareLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Config
            // 
            this.Config.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Config.Location = new System.Drawing.Point(0, 50);
            this.Config.Name = "Config";
            this.Config.Size = new System.Drawing.Size(316, 480);
            this.Config.TabIndex = 0;
            // 
            // MainIcon
            // 
            this.MainIcon.Icon = System.Drawing.SystemIcons.Application;
            this.MainIcon.Text = "FiscalNet";
            this.MainIcon.Visible = true;
            this.MainIcon.Click += new System.EventHandler(this.MainIcon_Click);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(316, 530);
            this.Controls.Add(this.Config);
            this.Controls.Add(this.Header);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "FiscalNet";
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.Header.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel Header;
        private System.Windows.Forms.Label AppLbl;
        private System.Windows.Forms.Label SerialLbl;
        private System.Windows.Forms.Label StareLbl;
        private FiscalNetMd.Windows.Pages.ConfigPage Config;
        private System.Windows.Forms.NotifyIcon MainIcon;
    }
}
