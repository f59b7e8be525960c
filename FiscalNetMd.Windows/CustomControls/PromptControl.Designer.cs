namespace FiscalNetMd.Windows.CustomControls
{
    partial class PromptControl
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
            this.MessageLbl = new System.Windows.Forms.Label();
            this.ValueBox = new System.Windows.Forms.TextBox();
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
            this.TitleLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MessageLbl
            // 
            this.MessageLbl.Font = new System.Drawing.Font("Arial", 9F);
            this.MessageLbl.Location = new System.Drawing.Point(10, 40);
            this.MessageLbl.Name = "MessageLbl";
            this.MessageLbl.Size = new System.Drawing.Size(270, 30);
            this.MessageLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ValueBox
            // 
            this.ValueBox.Font = new System.Drawing.Font("Arial", 12F);
            this.ValueBox.Location = new System.Drawing.Point(15, 78);
            this.ValueBox.Name = "ValueBox";
            this.ValueBox.Size = new System.Drawing.Size(260, 26);
            this.ValueBox.TabIndex = 0;
            this.ValueBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValueBox_KeyPress);
            // 
            // CancelBtn
            // 
            this.CancelBtn.GradientPrimary = System.Drawing.Color.Gray;
            this.CancelBtn.GradientSecondary = System.Drawing.Color.Gray;
            this.CancelBtn.LblText = "ANULARE";
            this.CancelBtn.Location = new System.Drawing.Point(15, 122);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(125, 42);
            this.CancelBtn.TabIndex = 2;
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
            this.OkBtn.TabIndex = 1;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // PromptControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.TitleLbl);
            this.Controls.Add(this.MessageLbl);
            this.Controls.Add(this.ValueBox);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OkBtn);
            this.Name = "PromptControl";
            this.Size = new System.Drawing.Size(290, 178);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label TitleLbl;
        private System.Windows.Forms.Label MessageLbl;
        private System.Windows.Forms.TextBox ValueBox;
        private FiscalNetMd.Windows.UserControls.GradientButton CancelBtn;
        private FiscalNetMd.Windows.UserControls.GradientButton OkBtn;
    }
}
