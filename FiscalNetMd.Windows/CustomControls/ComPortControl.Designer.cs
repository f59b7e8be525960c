namespace FiscalNetMd.Windows.CustomControls
{
    partial class ComPortControl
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
            this.TitleLbl = new System.Windows.Forms.Label();
            this.PortLbl = new System.Windows.Forms.Label();
            this.PortBox = new System.Windows.Forms.ComboBox();
            this.BaudLbl = new System.Windows.Forms.Label();
            this.BaudBox = new System.Windows.Forms.ComboBox();
            this.CancelBtn = new FiscalNetMd.Windows.UserControls.GradientButton();
            this.OkBtn = new FiscalNetMd.Windows.UserControls.GradientButton();
            this.SuspendLayout();
            // 
            // TitleLbl
            // 
            this.TitleLbl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.TitleLbl.Location = new System.Drawing.Point(10, 10);
            this.TitleLbl.Name = "TitleLbl";
            this.TitleLbl.Size = new System.Drawing.Size(270, 25);
            this.TitleLbl.Text = "Port serial";
            this.TitleLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PortLbl
            // 
            this.PortLbl.Font = new System.Drawing.Font("Arial", 9F);
            this.PortLbl.Location = new System.Drawing.Point(15, 45);
            this.PortLbl.Name = "PortLbl";
            this.PortLbl.Size = new System.Drawing.Size(60, 24);
            this.PortLbl.Text = "Port";
            this.PortLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PortBox
            // 
            this.PortBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PortBox.Font = new System.Drawing.Font("Arial", 10F);
            this.PortBox.Location = new System.Drawing.Point(80, 45);
            this.PortBox.Name = "PortBox";
            this.PortBox.Size = new System.Drawing.Size(195, 24);
            this.PortBox.TabIndex = 0;
            // 
            // BaudLbl
            // 
            this.BaudLbl.Font = new System.Drawing.Font("Arial", 9F);
            this.BaudLbl.Location = new System.Drawing.Point(15, 82);
            this.BaudLbl.Name = "BaudLbl";
            this.BaudLbl.Size = new System.Drawing.Size(60, 24);
            this.BaudLbl.Text = "Viteza";
            this.BaudLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // BaudBox
            // 
            this.BaudBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BaudBox.Font = new System.Drawing.Font("Arial", 10F);
            this.BaudBox.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            this.BaudBox.Location = new System.Drawing.Point(80, 82);
            this.BaudBox.Name = "BaudBox";
            this.BaudBox.Size = new System.Drawing.Size(195, 24);
            this.BaudBox.TabIndex = 1;
            // 
            // CancelBtn
            // 
            this.CancelBtn.GradientPrimary = System.Drawing.Color.Gray;
            this.CancelBtn.GradientSecondary = System.Drawing.Color.Gray;
            this.CancelBtn.LblText = "ANULARE";
            this.CancelBtn.Location = new System.Drawing.Point(15, 122);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(125, 42);
            this.CancelBtn.TabIndex = 3;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // OkBtn
            // 
            this.OkBtn.GradientPrimary = System.Drawing.Color.FromArgb(0, 192, 255);
            this.OkBtn.GradientSecondary = System.Drawing.Color.FromArgb(85, 88, 255);
            this.OkBtn.LblText = "OK";
            this.OkBtn.Location = new System.Drawing.Point(150, 122);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(125, 42);
            this.OkBtn.TabIndex = 2;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // ComPortControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.TitleLbl);
            this.Controls.Add(this.PortLbl);
            this.Controls.Add(this.PortBox);
            this.Controls.Add(this.BaudLbl);
            this.Controls.Add(this.BaudBox);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OkBtn);
            this.Name = "ComPortControl";
            this.Size = new System.Drawing.Size(290, 178);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label TitleLbl;
        private System.Windows.Forms.Label PortLbl;
        private System.Windows.Forms.ComboBox PortBox;
        private System.Windows.Forms.Label BaudLbl;
        private System.Windows.Forms.ComboBox BaudBox;
        private FiscalNetMd.Windows.UserControls.GradientButton CancelBtn;
        private FiscalNetMd.Windows.UserControls.GradientButton OkBtn;
    }
}
