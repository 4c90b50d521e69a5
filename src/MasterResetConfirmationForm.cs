/*
 * Provides a modal confirmation dialog for erasing business data. Its reset button is enabled only
 * when the text box holds exactly RESET. A click on Reset or Cancel sets both the ResetConfirmed
 * property and DialogResult before closing, so either can tell the caller the outcome. The
 * controls are placed at absolute positions on a fixed 560x430 dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleTra
{
    public class MasterResetConfirmationForm : Form
    {
        private readonly TextBox txtConfirmation;
        private readonly Button btnReset;
        private readonly Button btnCancel;
        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// This is true only after the Reset button's handler runs. Closing with the title-bar
        /// button leaves it at its default of false.
        /// </summary>
        public bool ResetConfirmed { get; private set; }

        /// <summary>
        /// The reset button starts disabled and is enabled only by the TextChanged handler, so it
        /// cannot be clicked until the text matches.
        /// </summary>
        public MasterResetConfirmationForm()
        {
            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(560, 430);
            BackColor = Color.White;

            Label title = new()
            {
                Text = "Master Database Reset",
                Font = new Font("Segoe UI", 18, FontStyle.Bold),
                ForeColor = Color.Firebrick,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(30, 25),
                Size = new Size(500, 45)
            };

            Label warning = new()
            {
                Text = "This will permanently erase:\n\n" +
                       "• Sales and sales history\n" +
                       "• Expenses\n" +
                       "• Products and services\n" +
                       "• Inventory records\n" +
                       "• Reports derived from this data\n\n" +
                       "User accounts and application settings will NOT be deleted.",
                Font = new Font("Segoe UI", 10.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(45, 45, 45),
                AutoSize = false,
                Location = new Point(45, 85),
                Size = new Size(470, 190)
            };

            Label prompt = new()
            {
                Text = "Type RESET below to enable the reset button:",
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(45, 290)
            };

            txtConfirmation = new TextBox
            {
                Font = new Font("Segoe UI", 11),
                Location = new Point(45, 320),
                Size = new Size(470, 32)
            };
            // The check runs on every edit, so deleting a character after a match disables the
            // button again.
            txtConfirmation.TextChanged += txtConfirmation_TextChanged;

            btnReset = new Button
            {
                Text = "Reset Database",
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                BackColor = Color.Firebrick,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Enabled = false,
                Location = new Point(285, 375),
                Size = new Size(150, 38)
            };
            btnReset.FlatAppearance.BorderSize = 0;
            btnReset.Click += btnReset_Click;

            btnCancel = new Button
            {
                Text = "Cancel",
                Font = new Font("Segoe UI", 10),
                BackColor = Color.FromArgb(220, 225, 228),
                ForeColor = Color.FromArgb(35, 35, 35),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Location = new Point(445, 375),
                Size = new Size(70, 38)
            };
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.Click += btnCancel_Click;

            Controls.Add(title);
            Controls.Add(warning);
            Controls.Add(prompt);
            Controls.Add(txtConfirmation);
            Controls.Add(btnReset);
            Controls.Add(btnCancel);

            // Enter is routed to the reset button and Escape to the cancel button, so pressing
            // Escape runs the same handler as clicking Cancel.
            AcceptButton = btnReset;
            CancelButton = btnCancel;
        }

        private void txtConfirmation_TextChanged(object? sender, EventArgs e)
        {
            // The comparison is ordinal and case-sensitive after trimming, so " RESET " enables
            // the button while "reset" and "Reset" do not.
            btnReset.Enabled = string.Equals(
                txtConfirmation.Text.Trim(),
                "RESET",
                StringComparison.Ordinal
            );
        }

        private void btnReset_Click(object? sender, EventArgs e)
        {
            // ResetConfirmed is set before DialogResult and Close, so the property is already true
            // by the time ShowDialog returns OK.
            ResetConfirmed = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object? sender, EventArgs e)
        {
            // Resets the flag explicitly so a Cancel click always reports false, as well as a
            // DialogResult of Cancel.
            ResetConfirmed = false;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the icon resource stored under "$this.Icon" for this form type and sets the
        /// designer's default size and scaling inside a SuspendLayout and ResumeLayout pair.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MasterResetConfirmationForm));
            SuspendLayout();
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "MasterResetConfirmationForm";
            Text = "DalleTra";
            ResumeLayout(false);
        }
    }
}
