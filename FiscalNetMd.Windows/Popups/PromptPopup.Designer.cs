namespace FiscalNetMd.Windows.Popups
{
    partial class PromptPopup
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
            this.Prompt = new FiscalNetMd.Windows.CustomControls.PromptControl();
            this.SuspendLayout();
            // 
            // Prompt
            // 
            this.Prompt.BackColor = System.Drawing.Color.White;
            this.Prompt.IsNumeric = false;
            this.Prompt.Location = new System.Drawing.Point(10, 157);
            this.Prompt.Message = "";
            this.Prompt.Name = "Prompt";
            this.Prompt.Preset = "";
            this.Prompt.Size = new System.Drawing.Size(290, 178);
            this.Prompt.TabIndex = 0;
            this.Prompt.Title = "";
            // 
            // PromptPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(306, 562);
            this.Controls.Add(this.Prompt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PromptPopup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "PromptPopup";
            this.Load += new System.EventHandler(this.PromptPopup_Load);
            this.ResumeLayout(false);
        }

        private FiscalNetMd.Windows.CustomControls.PromptControl Prompt;
    }
}
