namespace DalleTra
{
    partial class AdminRecoveryCodeForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new(typeof(AdminRecoveryCodeForm));
            SuspendLayout();
            // 
            // AdminRecoveryCodeForm
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "AdminRecoveryCodeForm";
            Text = "DalleTra";
            ResumeLayout(false);
        }
    }
}
