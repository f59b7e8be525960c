namespace FiscalNetMd.Windows.Popups
{
    partial class SerialPopup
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
            this.comPortControl1 = new FiscalNetMd.Windows.CustomControls.ComPortControl();
            this.SuspendLayout();
            // 
            // comPortControl1
            // 
            this.comPortControl1.BackColor = System.Drawing.Color.White;
            this.comPortControl1.Location = new System.Drawing.Point(20, 174);
            this.comPortControl1.Name = "comPortControl1";
            this.comPortControl1.Preset = "";
            this.comPortControl1.Size = new System.Drawing.Size(290, 178);
            this.comPortControl1.TabIndex = 0;
            // 
            // SerialPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(322, 601);
            this.Controls.Add(this.comPortControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SerialPopup";
            this.Text = "SerialPopup";
            this.Load += new System.EventHandler(this.SerialPopup_Load);
            this.ResumeLayout(false);
        }

        private FiscalNetMd.Windows.CustomControls.ComPortControl comPortControl1;
    }
}
