/*
 * Lets a user set or replace the administrator recovery code, entered twice, and stores it through
 * DatabaseHelper.SaveAdminRecoveryCode. The constructor builds the whole layout in code. The
 * initialSetupMode flag is fixed at construction, kept in _initialSetupMode, and changes both the
 * layout and the handlers. Outside setup, the save is refused unless UserSession reports an
 * administrator, and the dialog can be cancelled. In setup mode the permission check is skipped,
 * and the dialog can't be dismissed through its cancel button, Esc or the title bar close box. A
 * successful save closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra
{
    public partial class AdminRecoveryCodeForm : Form
    {
        private readonly TextBox txtRecoveryCode;
        private readonly TextBox txtConfirmRecoveryCode;
        private readonly Button btnSave;
        private readonly Button btnCancel;
        /// <summary>
        /// Read by the constructor and by both click handlers, and it can't change once the dialog
        /// exists.
        /// </summary>
        private readonly bool _initialSetupMode;

        public AdminRecoveryCodeForm(bool initialSetupMode = false)
        {
            _initialSetupMode = initialSetupMode;

            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(520, 390);
            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F);
            // The card is centred, since 35 + 450 + 35 = 520, the client width. It leaves 30
            // pixels above and 390 - 355 = 35 below, and child locations are relative to it.
            var cardPanel = new Panel
            {
                BackColor = Color.White,
                Location = new Point(35, 30),
                Size = new Size(450, 325)
            };

            var lblTitle = new Label
            {
                Text = "Administrator Recovery Code",
                Font = new Font("Segoe UI", 16F, FontStyle.Bold),
                ForeColor = Color.FromArgb(24, 69, 90),
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(25, 20),
                Size = new Size(400, 40)
            };

            var lblDescription = new Label
            {
                Text = "This code can be used to recover the administrator account if the login password is forgotten.",
                Font = new Font("Segoe UI", 9.5F),
                ForeColor = Color.FromArgb(95, 105, 115),
                AutoSize = false,
                TextAlign = ContentAlignment.TopCenter,
                Location = new Point(35, 65),
                Size = new Size(380, 45)
            };

            var lblRecoveryCode = new Label
            {
                Text = "Recovery Code",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(55, 65, 75),
                AutoSize = true,
                Location = new Point(45, 125)
            };

            txtRecoveryCode = new TextBox
            {
                Font = new Font("Segoe UI", 11F),
                UseSystemPasswordChar = true,
                Location = new Point(45, 148),
                Size = new Size(360, 32)
            };

            var lblConfirmRecoveryCode = new Label
            {
                Text = "Confirm Recovery Code",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(55, 65, 75),
                AutoSize = true,
                Location = new Point(45, 195)
            };

            txtConfirmRecoveryCode = new TextBox
            {
                Font = new Font("Segoe UI", 11F),
                UseSystemPasswordChar = true,
                Location = new Point(45, 218),
                Size = new Size(360, 32)
            };

            // The buttons span the text boxes' 360-pixel width: 45 + 225 = 270, then a 10-pixel
            // gap, then 280 + 125 = 405.
            btnSave = new Button
            {
                Text = "Save Recovery Code",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.Teal,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Location = new Point(45, 270),
                Size = new Size(225, 40)
            };
            btnSave.FlatAppearance.BorderSize = 0;
            btnSave.Click += btnSave_Click;

            btnCancel = new Button
            {
                Text = "Cancel",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(90, 100, 110),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Location = new Point(280, 270),
                Size = new Size(125, 40)
            };
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.Click += btnCancel_Click;

            // In setup mode the cancel button is disabled and relabelled, and ControlBox = false
            // removes the title bar's close box, so saving is the only exit the dialog offers.
            if (_initialSetupMode)
            {
                btnCancel.Enabled = false;
                btnCancel.Text = "During Setup";
                ControlBox = false;
            }

            cardPanel.Controls.Add(lblTitle);
            cardPanel.Controls.Add(lblDescription);
            cardPanel.Controls.Add(lblRecoveryCode);
            cardPanel.Controls.Add(txtRecoveryCode);
            cardPanel.Controls.Add(lblConfirmRecoveryCode);
            cardPanel.Controls.Add(txtConfirmRecoveryCode);
            cardPanel.Controls.Add(btnSave);
            cardPanel.Controls.Add(btnCancel);

            Controls.Add(cardPanel);

            // Enter always saves. Esc is bound to cancel only outside setup mode, so during setup
            // Esc does nothing.
            AcceptButton = btnSave;

            if (!_initialSetupMode)
            {
                CancelButton = btnCancel;
            }
        }

        private void btnSave_Click(object? sender, EventArgs e)
        {
            // Outside setup, only a session flagged as administrator may save, and in setup mode
            // this check is skipped.
            if (!UserSession.IsAdmin && !_initialSetupMode)
            {
                MessageBox.Show(
                    "Only an administrator can configure the recovery code.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            // Both entries are trimmed before any check. So "  abc12345 " becomes "abc12345" (8
            // characters) and passes, and two entries that differ only in surrounding spaces count
            // as matching.
            string recoveryCode = txtRecoveryCode.Text.Trim();
            string confirmRecoveryCode = txtConfirmRecoveryCode.Text.Trim();

            // Length is measured after trimming, so seven characters padded with spaces still
            // fail.
            if (recoveryCode.Length < 8)
            {
                MessageBox.Show(
                    "The recovery code must contain at least 8 characters.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                txtRecoveryCode.Focus();
                return;
            }

            if (recoveryCode != confirmRecoveryCode)
            {
                MessageBox.Show(
                    "The recovery codes do not match.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                txtConfirmRecoveryCode.Focus();
                txtConfirmRecoveryCode.SelectAll();
                return;
            }

            // Any exception from saving shows its message and leaves the dialog open with
            // DialogResult unset, so the user can try again.
            try
            {
                DatabaseHelper.SaveAdminRecoveryCode(recoveryCode);

                MessageBox.Show(
                    "The administrator recovery code was saved successfully.\n\nKeep this code in a secure place. It will be required if the administrator password is forgotten.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "The recovery code could not be saved.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object? sender, EventArgs e)
        {
            // The handler itself also guards setup mode: it warns and returns without closing.
            if (_initialSetupMode)
            {
                MessageBox.Show(
                    "A recovery code must be created before initial setup can finish.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            // Outside setup, cancelling closes the dialog with DialogResult.Cancel and saves
            // nothing.
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
