/*
 * Shows a dialog where the signed-in user changes their own password. The constructor runs
 * InitializeComponent, then ConfigureForm, then BuildInterface, which builds a centered white card
 * with three masked fields and two buttons. Clicking Change Password, or pressing Enter, runs four
 * checks in order: a session exists, the current password is non-empty, the new one has at least 6
 * characters, and the confirmation matches. It then calls DatabaseHelper.ChangeUserPassword for
 * UserSession.CurrentUserId. On success it sets DialogResult.OK and closes; on failure it reports
 * the error and keeps the form open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra
{
    public class ChangePasswordForm : Form
    {
        /// <summary>
        /// These fields are assigned in BuildInterface, which the constructor calls before any
        /// event can fire, so the null! initial values are never read.
        /// </summary>
        private TextBox txtCurrentPassword = null!;
        private TextBox txtNewPassword = null!;
        private TextBox txtConfirmPassword = null!;

        private Button btnChangePassword = null!;
        private Button btnCancel = null!;

        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// The order matters here. ConfigureForm must run after InitializeComponent so that its
        /// 520x510 size and Dpi scaling replace the 800x450 size and Font scaling set there.
        /// BuildInterface must run before the form is shown because the click handlers use the text
        /// boxes it creates.
        /// </summary>
        public ChangePasswordForm()
        {
            InitializeComponent();
            ConfigureForm();
            BuildInterface();
        }

        private void ConfigureForm()
        {
            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = true;
            ClientSize = new Size(520, 510);

            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            AutoScaleMode = AutoScaleMode.Dpi;
        }

        private void BuildInterface()
        {
            // Removing existing controls leaves the root grid as the form's only child control.
            Controls.Clear();

            // This 3x3 grid centers the card in the middle cell. At a 520-pixel client width the
            // columns come out at about 52, 416 and 52 pixels. At 510 pixels of height the middle
            // row gets 510 - 35 - 35 = 440 pixels.
            TableLayoutPanel root = new()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 3,
                BackColor = Color.FromArgb(244, 247, 250)
            };

            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 80F));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));

            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));

            Panel card = new()
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Padding = new Padding(35, 25, 35, 25)
            };

            // Rows 0 to 10 hold, in order: the title, the user line, three label/box pairs in rows
            // 2 to 7, a 20-pixel spacer, the buttons, and a filler row. The fixed rows add up to
            // 356 pixels. The card's 440-pixel height minus its 50 pixels of vertical padding
            // leaves 390, so the filler row takes about 34 pixels.
            TableLayoutPanel layout = new()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 11,
                BackColor = Color.White
            };

            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 45F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 45F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 45F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            Label lblTitle = new()
            {
                Text = "Change My Password",
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.FromArgb(24, 69, 90),
                Font = new Font("Segoe UI", 18F, FontStyle.Bold)
            };

            // The full name is read once, when the form is built, and is not refreshed while the
            // form is open.
            Label lblUser = new()
            {
                Text = "Signed in as " + UserSession.CurrentFullName,
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.TopCenter,
                ForeColor = Color.FromArgb(95, 105, 115),
                Font = new Font("Segoe UI", 9.5F, FontStyle.Regular)
            };

            Label lblCurrent = CreateFieldLabel("Current Password");
            txtCurrentPassword = CreatePasswordBox();

            Label lblNew = CreateFieldLabel("New Password");
            txtNewPassword = CreatePasswordBox();

            Label lblConfirm = CreateFieldLabel("Confirm New Password");
            txtConfirmPassword = CreatePasswordBox();

            TableLayoutPanel buttons = new()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Margin = new Padding(0)
            };

            // The 40/60 split makes the Change Password button wider than Cancel.
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));

            btnCancel = new Button
            {
                Text = "Cancel",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(90, 100, 110),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Margin = new Padding(0, 0, 8, 0)
            };

            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.Click += btnCancel_Click;

            btnChangePassword = new Button
            {
                Text = "Change Password",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(30, 105, 170),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Margin = new Padding(8, 0, 0, 0)
            };

            btnChangePassword.FlatAppearance.BorderSize = 0;
            btnChangePassword.Click += btnChangePassword_Click;

            buttons.Controls.Add(btnCancel, 0, 0);
            buttons.Controls.Add(btnChangePassword, 1, 0);

            layout.Controls.Add(lblTitle, 0, 0);
            layout.Controls.Add(lblUser, 0, 1);
            layout.Controls.Add(lblCurrent, 0, 2);
            layout.Controls.Add(txtCurrentPassword, 0, 3);
            layout.Controls.Add(lblNew, 0, 4);
            layout.Controls.Add(txtNewPassword, 0, 5);
            layout.Controls.Add(lblConfirm, 0, 6);
            layout.Controls.Add(txtConfirmPassword, 0, 7);
            // Row 8 is left empty and acts only as a spacer above the buttons.
            layout.Controls.Add(buttons, 0, 9);

            card.Controls.Add(layout);
            root.Controls.Add(card, 1, 1);

            Controls.Add(root);

            // Enter anywhere on the form clicks btnChangePassword, and Escape clicks btnCancel.
            AcceptButton = btnChangePassword;
            CancelButton = btnCancel;
            // Focus is set in Shown rather than here because a control cannot take focus before
            // its form is visible.
            Shown += ChangePasswordForm_Shown;
        }

        private Label CreateFieldLabel(string text)
        {
            return new Label
            {
                Text = text,
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.BottomLeft,
                ForeColor = Color.FromArgb(55, 65, 75),
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };
        }

        private TextBox CreatePasswordBox()
        {
            // UseSystemPasswordChar masks the typed characters using the system's password glyph.
            return new TextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Segoe UI", 11F),
                UseSystemPasswordChar = true,
                Margin = new Padding(0, 3, 0, 5)
            };
        }

        private void ChangePasswordForm_Shown(object? sender, EventArgs e)
        {
            txtCurrentPassword.Focus();
        }

        private void btnChangePassword_Click(object? sender, EventArgs e)
        {
            // Checking the session first means ChangeUserPassword is never called with
            // CurrentUserId when no user is signed in. In that case the form just closes, without
            // setting DialogResult itself.
            if (!UserSession.IsLoggedIn)
            {
                MessageBox.Show(
                    "There is no signed-in user.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                Close();
                return;
            }

            string currentPassword = txtCurrentPassword.Text;
            string newPassword = txtNewPassword.Text;
            string confirmPassword = txtConfirmPassword.Text;

            // Only an empty field is rejected here. A current password made of spaces is accepted,
            // and none of the values are trimmed.
            if (string.IsNullOrEmpty(currentPassword))
            {
                MessageBox.Show(
                    "Enter your current password.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                txtCurrentPassword.Focus();
                return;
            }

            // Length counts UTF-16 characters, so "abc12" (5 characters) is rejected and "abc123"
            // passes. Nothing checks that the new password differs from the current one.
            if (newPassword.Length < 6)
            {
                MessageBox.Show(
                    "The new password must contain at least 6 characters.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                txtNewPassword.Focus();
                return;
            }

            // The comparison is ordinal and case-sensitive. On a mismatch only the confirmation
            // box is cleared, so the user re-types just that field.
            if (newPassword != confirmPassword)
            {
                MessageBox.Show(
                    "The new passwords do not match.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                txtConfirmPassword.Clear();
                txtConfirmPassword.Focus();
                return;
            }

            try
            {
                // Disabling the button stops a second click from starting another change while the
                // call runs. Both catch blocks re-enable it; on success the form closes instead.
                btnChangePassword.Enabled = false;

                DatabaseHelper.ChangeUserPassword(
                    UserSession.CurrentUserId,
                    currentPassword,
                    newPassword);

                MessageBox.Show(
                    "Your password was changed successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                // Setting DialogResult to OK lets a caller using ShowDialog tell a completed
                // change apart from a cancel.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (UnauthorizedAccessException)
            {
                // UnauthorizedAccessException from ChangeUserPassword is treated as a wrong
                // current password. Only the current-password box is cleared, so the new password
                // and its confirmation stay filled in.
                btnChangePassword.Enabled = true;

                MessageBox.Show(
                    "The current password is incorrect.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                txtCurrentPassword.Clear();
                txtCurrentPassword.Focus();
            }
            catch (Exception ex)
            {
                // Any other failure shows the exception's own message under a generic heading, and
                // the form stays open so the user can retry.
                btnChangePassword.Enabled = true;

                MessageBox.Show(
                    "The password could not be changed.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object? sender, EventArgs e)
        {
            // Cancel marks the result so the caller sees no change was made.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit dispose and only when it
            // was set. The base class then releases the form's own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the window icon from the form's resources and sets the name and caption. The size
        /// and scaling set here are replaced by ConfigureForm right after this method returns.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new(typeof(ChangePasswordForm));
            SuspendLayout();
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = (Icon)resources.GetObject("$this.Icon")!;
            Name = "ChangePasswordForm";
            Text = "DalleTra";
            ResumeLayout(false);
        }
    }
}
