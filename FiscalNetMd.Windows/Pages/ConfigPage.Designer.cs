namespace FiscalNetMd.Windows.Pages
{
    partial class ConfigPage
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
            this.label1 = new System.Windows.Forms.Label();
            this.Main = new Syncfusion.Windows.Forms.Tools.TabControlAdv();
            this.tabPageAdv1 = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
            this.AdresSelect = new FiscalNetMd.Windows.UserControls.SettingsItem();
            this.ProtocolSelect = new FiscalNetMd.Windows.UserControls.SettingsItem();
            this.BrandSelect = new FiscalNetMd.Windows.UserControls.SettingsItem();
            this.gradientButton1 = new FiscalNetMd.Windows.UserControls.GradientButton();
            this.gradientButton2 = new FiscalNetMd.Windows.UserControls.GradientButton();
            this.DriverCnf = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
            ((System.ComponentModel.ISupportInitialize)(this.Main)).BeginInit();
            this.Main.SuspendLayout();
            this.tabPageAdv1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(310, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "SELECTEAZA DISPOZITIV";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Main
            // 
            this.Main.BeforeTouchSize = new System.Drawing.Size(316, 480);
            this.Main.Controls.Add(this.tabPageAdv1);
            this.Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Main.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Main.InactiveTabColor = System.Drawing.Color.Silver;
            this.Main.Location = new System.Drawing.Point(0, 0);
            this.Main.Name = "Main";
            this.Main.ShowScroll = false;
            this.Main.Size = new System.Drawing.Size(316, 480);
            this.Main.TabIndex = 2;
            this.Main.TabPanelBackColor = System.Drawing.Color.Silver;
            this.Main.TabStyle = typeof(Syncfusion.Windows.Forms.Tools.TabRenderer2D);
            this.Main.ThemeName = "TabRenderer2D";
            this.Main.ThemesEnabled = true;
            this.Main.ThemeStyle.PrimitiveButtonStyle.DisabledNextPageImage = null;
            // 
            // tabPageAdv1
            // 
            this.tabPageAdv1.BackColor = System.Drawing.Color.White;
            this.tabPageAdv1.Controls.Add(this.AdresSelect);
            this.tabPageAdv1.Controls.Add(this.ProtocolSelect);
            this.tabPageAdv1.Controls.Add(this.BrandSelect);
            this.tabPageAdv1.Controls.Add(this.gradientButton1);
            this.tabPageAdv1.Controls.Add(this.gradientButton2);
            this.tabPageAdv1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tabPageAdv1.Image = null;
            this.tabPageAdv1.ImageSize = new System.Drawing.Size(16, 16);
            this.tabPageAdv1.Location = new System.Drawing.Point(3, 25);
            this.tabPageAdv1.Name = "tabPageAdv1";
            this.tabPageAdv1.ShowCloseButton = true;
            this.tabPageAdv1.Size = new System.Drawing.Size(309, 451);
            this.tabPageAdv1.TabBackColor = System.Drawing.Color.White;
            this.tabPageAdv1.TabIndex = 1;
            this.tabPageAdv1.Text = "Casa de marcat";
            this.tabPageAdv1.ThemesEnabled = false;
            // 
            // AdresSelect
            // 
            this.AdresSelect.LblText = "Adresa";
            this.AdresSelect.Location = new System.Drawing.Point(5, 110);
            this.AdresSelect.Name = "AdresSelect";
            this.AdresSelect.Radius = 10;
            this.AdresSelect.Size = new System.Drawing.Size(298, 50);
            this.AdresSelect.TabIndex = 4;
            this.AdresSelect.Click += new System.EventHandler(this.AdresSelect_Click);
            // 
            // ProtocolSelect
            // 
            this.ProtocolSelect.LblText = "Protocol";
            this.ProtocolSelect.Location = new System.Drawing.Point(5, 59);
            this.ProtocolSelect.Name = "ProtocolSelect";
            this.ProtocolSelect.Radius = 10;
            this.ProtocolSelect.Size = new System.Drawing.Size(298, 50);
            this.ProtocolSelect.TabIndex = 3;
            this.ProtocolSelect.Click += new System.EventHandler(this.ProtocolSelect_Click);
            // 
            // BrandSelect
            // 
            this.BrandSelect.LblText = "Marca";
            this.BrandSelect.Location = new System.Drawing.Point(5, 9);
            this.BrandSelect.Name = "BrandSelect";
            this.BrandSelect.Radius = 10;
            this.BrandSelect.Size = new System.Drawing.Size(299, 50);
            this.BrandSelect.TabIndex = 2;
            this.BrandSelect.Click += new System.EventHandler(this.BrandSelect_Click);
            // 
            // gradientButton1
            // 
            this.gradientButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.gradientButton1.ForeColor = System.Drawing.Color.White;
            this.gradientButton1.GradientPrimary = System.Drawing.Color.Gray;
            this.gradientButton1.GradientSecondary = System.Drawing.Color.Gray;
            this.gradientButton1.LblText = "INCHIDERE DRIVER";
            this.gradientButton1.Location = new System.Drawing.Point(3, 388);
            this.gradientButton1.Margin = new System.Windows.Forms.Padding(0);
            this.gradientButton1.Name = "gradientButton1";
            this.gradientButton1.Size = new System.Drawing.Size(300, 48);
            this.gradientButton1.TabIndex = 1;
            this.gradientButton1.TextFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gradientButton1.Click += new System.EventHandler(this.gradientButton1_Click);
            // 
            // gradientButton2
            // 
            this.gradientButton2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.gradientButton2.ForeColor = System.Drawing.Color.White;
            this.gradientButton2.GradientPrimary = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))));
            this.gradientButton2.GradientSecondary = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(88)))), ((int)(((byte)(255)))));
            this.gradientButton2.LblText = "SALVARE SI TESTARE";
            this.gradientButton2.Location = new System.Drawing.Point(5, 337);
            this.gradientButton2.Margin = new System.Windows.Forms.Padding(0);
            this.gradientButton2.Name = "gradientButton2";
            this.gradientButton2.Size = new System.Drawing.Size(299, 45);
            this.gradientButton2.TabIndex = 1;
            this.gradientButton2.TextFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gradientButton2.Click += new System.EventHandler(this.gradientButton2_Click);
            this.gradientButton2.Load += new System.EventHandler(this.gradientButton2_Load);
            // 
            // DriverCnf
            // 
            this.DriverCnf.Image = null;
            this.DriverCnf.ImageSize = new System.Drawing.Size(16, 16);
            this.DriverCnf.Location = new System.Drawing.Point(1, 26);
            this.DriverCnf.Name = "DriverCnf";
            this.DriverCnf.ShowCloseButton = true;
            this.DriverCnf.Size = new System.Drawing.Size(313, 452);
            this.DriverCnf.TabFont = null;
            this.DriverCnf.TabIndex = 2;
            this.DriverCnf.Text = "Driver";
            this.DriverCnf.ThemesEnabled = false;
            // 
            // ConfigPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.Main);
            this.Controls.Add(this.label1);
            this.Name = "ConfigPage";
            this.Size = new System.Drawing.Size(316, 480);
            this.Load += new System.EventHandler(this.ConfigPage_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Main)).EndInit();
            this.Main.ResumeLayout(false);
            this.tabPageAdv1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private Syncfusion.Windows.Forms.Tools.TabControlAdv Main;
        private Syncfusion.Windows.Forms.Tools.TabPageAdv tabPageAdv1;
        private Syncfusion.Windows.Forms.Tools.TabPageAdv DriverCnf;
        private FiscalNetMd.Windows.UserControls.GradientButton gradientButton1;
        private FiscalNetMd.Windows.UserControls.GradientButton gradientButton2;
        private FiscalNetMd.Windows.UserControls.SettingsItem AdresSelect;
        private FiscalNetMd.Windows.UserControls.SettingsItem ProtocolSelect;
        private FiscalNetMd.Windows.UserControls.SettingsItem BrandSelect;
    }
}
