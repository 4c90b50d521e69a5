/*
 * Collects an administrator username, a recovery code and a new password in a fixed-size dialog,
 * and resets that administrator's password through DatabaseHelper. The constructor builds every
 * control by hand after InitializeComponent, overriding the size and scaling that call sets, and
 * wires the two buttons. On Reset Password the inputs are checked in order, then the username is
 * looked up, the recovery code is verified and the new password is stored for the looked-up user
 * id. Any failure leaves the dialog open. The dialog reports success as DialogResult.OK and
 * cancellation as DialogResult.Cancel.
 */
using DalleTra.Data;

namespace DalleTra
{
    public partial class AdminPasswordRecoveryForm : Form
    {
        /// <summary>
        /// The input fields and buttons are created in the constructor rather than by the designer,
        /// so they are readonly and assigned exactly once there.
        /// </summary>
        private readonly TextBox txtUsername;
        private readonly TextBox txtRecoveryCode;
        private readonly TextBox txtNewPassword;
        private readonly TextBox txtConfirmPassword;
        private readonly Button btnResetPassword;
        private readonly Button btnCancel;


        public AdminPasswordRecoveryForm()
        {
            // InitializeComponent runs first, so the assignments below replace its 800x450 size
            // and font-based scaling, while the icon it loads stays in place.
            InitializeComponent();
            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(540, 590);

            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F);
            AutoScaleMode = AutoScaleMode.Dpi;

            // Empties the form's controls so that only the card built below appears on it.
            Controls.Clear();

            // The card is centred horizontally, since 35 + 470 + 35 = 540, the client width. It
            // leaves 30 pixels above and 590 - 555 = 35 below. Every child location below is
            // relative to this panel.
            var cardPanel = new Panel
            {
                BackColor = Color.White,
                Location = new Point(35, 30),
                Size = new Size(470, 525)
            };

            var lblTitle = new Label
            {
                Text = "Administrator Password Recovery",
                Font = new Font("Segoe UI", 16F, FontStyle.Bold),
                ForeColor = Color.FromArgb(24, 69, 90),
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(25, 18),
                Size = new Size(420, 42)
            };

            var lblSubtitle = new Label
            {
                Text = "Enter the administrator username and recovery code, then choose a new password.",
                Font = new Font("Segoe UI", 9.5F),
                ForeColor = Color.FromArgb(95, 105, 115),
                AutoSize = false,
                TextAlign = ContentAlignment.TopCenter,
                Location = new Point(35, 65),
                Size = new Size(400, 45)
            };

            var lblUsername = new Label
            {
                Text = "Administrator Username",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(55, 65, 75),
                AutoSize = true,
                Location = new Point(45, 120)
            };

            txtUsername = new TextBox
            {
                Font = new Font("Segoe UI", 11F),
                Location = new Point(45, 143),
                Size = new Size(380, 32)
            };

            var lblRecoveryCode = new Label
            {
                Text = "Recovery Code",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(55, 65, 75),
                AutoSize = true,
                Location = new Point(45, 190)
            };

            // The recovery code box and both password boxes mask their input, but the username box
            // does not.
            txtRecoveryCode = new TextBox
            {
                Font = new Font("Segoe UI", 11F),
                UseSystemPasswordChar = true,
                Location = new Point(45, 213),
                Size = new Size(380, 32)
            };

            var lblNewPassword = new Label
            {
                Text = "New Password",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(55, 65, 75),
                AutoSize = true,
                Location = new Point(45, 260)
            };

            txtNewPassword = new TextBox
            {
                Font = new Font("Segoe UI", 11F),
                UseSystemPasswordChar = true,
                Location = new Point(45, 283),
                Size = new Size(380, 32)
            };

            var lblConfirmPassword = new Label
            {
                Text = "Confirm New Password",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(55, 65, 75),
                AutoSize = true,
                Location = new Point(45, 330)
            };

            txtConfirmPassword = new TextBox
            {
                Font = new Font("Segoe UI", 11F),
                UseSystemPasswordChar = true,
                Location = new Point(45, 353),
                Size = new Size(380, 32)
            };

            var lblWarning = new Label
            {
                Text = "Password recovery is available only for an active administrator account.",
                Font = new Font("Segoe UI", 8.5F, FontStyle.Italic),
                ForeColor = Color.FromArgb(115, 90, 45),
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Location = new Point(45, 397),
                Size = new Size(380, 40)
            };

            // The two buttons together span the same 380-pixel width as the text boxes: 45 + 235 =
            // 280, then a 10-pixel gap, then 290 + 135 = 425.
            btnResetPassword = new Button
            {
                Text = "Reset Password",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.Teal,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Location = new Point(45, 455),
                Size = new Size(235, 42)
            };
            btnResetPassword.FlatAppearance.BorderSize = 0;
            btnResetPassword.Click += btnResetPassword_Click;

            btnCancel = new Button
            {
                Text = "Cancel",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(90, 100, 110),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Location = new Point(290, 455),
                Size = new Size(135, 42)
            };
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.Click += btnCancel_Click;

            cardPanel.Controls.Add(lblTitle);
            cardPanel.Controls.Add(lblSubtitle);
            cardPanel.Controls.Add(lblUsername);
            cardPanel.Controls.Add(txtUsername);
            cardPanel.Controls.Add(lblRecoveryCode);
            cardPanel.Controls.Add(txtRecoveryCode);
            cardPanel.Controls.Add(lblNewPassword);
            cardPanel.Controls.Add(txtNewPassword);
            cardPanel.Controls.Add(lblConfirmPassword);
            cardPanel.Controls.Add(txtConfirmPassword);
            cardPanel.Controls.Add(lblWarning);
            cardPanel.Controls.Add(btnResetPassword);
            cardPanel.Controls.Add(btnCancel);

            Controls.Add(cardPanel);

            // Enter runs the reset handler and Esc runs the cancel handler, from any field.
            AcceptButton = btnResetPassword;
            CancelButton = btnCancel;

            // Focus is set on Shown, after the form is visible, so the username box holds the
            // caret when the dialog opens.
            Shown += (_, _) => txtUsername.Focus();
        }

        private void btnResetPassword_Click(object? sender, EventArgs e)
        {
            // The username and recovery code are trimmed, so an entry of only spaces counts as
            // empty. The passwords are taken as typed, so any surrounding spaces are kept and
            // count toward the length.
            string username = txtUsername.Text.Trim();
            string recoveryCode = txtRecoveryCode.Text.Trim();
            string newPassword = txtNewPassword.Text;
            string confirmPassword = txtConfirmPassword.Text;

            if (username == "")
            {
                MessageBox.Show("Enter the administrator username.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtUsername.Focus();
                return;
            }

            if (recoveryCode == "")
            {
                MessageBox.Show("Enter the administrator recovery code.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtRecoveryCode.Focus();
                return;
            }

            // The minimum is checked on the untrimmed text, so "  abc " has length 6 and passes,
            // while "abcde" fails. The checks run in order, stop at the first failure and focus
            // the field that needs correcting.
            if (newPassword.Length < 6)
            {
                MessageBox.Show("The new password must contain at least 6 characters.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtNewPassword.Focus();
                txtNewPassword.SelectAll();
                return;
            }

            // The comparison is exact and case-sensitive, so "Secret1" against "secret1" is
            // rejected as a mismatch.
            if (newPassword != confirmPassword)
            {
                MessageBox.Show("The new passwords do not match.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtConfirmPassword.Focus();
                txtConfirmPassword.SelectAll();
                return;
            }

            // Every database call is inside the try, so an exception from the lookup, the code
            // check or the reset is shown with its message and the dialog stays open for another
            // attempt.
            try
            {
                // The lookup returns the account's id through userId, and its second output is
                // discarded. An unknown username gets the same wording as a wrong code, so the
                // message doesn't say which of the two failed.
                if (!DatabaseHelper.GetAdministratorForRecovery(username, out int userId, out _))
                {
                    MessageBox.Show(
                        "The administrator account or recovery code is incorrect.",
                        "DalleTra",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return;
                }

                // The code check receives only the trimmed code, not the user id found above, and
                // runs only after the lookup succeeds.
                if (!DatabaseHelper.VerifyAdminRecoveryCode(recoveryCode))
                {
                    MessageBox.Show(
                        "The administrator account or recovery code is incorrect.",
                        "DalleTra",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    txtRecoveryCode.Focus();
                    txtRecoveryCode.SelectAll();
                    return;
                }

                // Runs only after both checks pass, and writes the new password for the id
                // returned by the lookup.
                DatabaseHelper.ResetUserPassword(userId, newPassword);

                MessageBox.Show(
                    "The administrator password was reset successfully.\n\nYou can now sign in using the new password.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                // A caller showing this dialog modally gets OK only on this path, because every
                // validation or database failure returns without setting DialogResult.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "The administrator password could not be reset.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Cancel, whether clicked or triggered by Esc through CancelButton, closes the dialog with
        /// DialogResult.Cancel and changes nothing.
        /// </summary>
        private void btnCancel_Click(object? sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
