/*
 * Shows the sign-in window. It builds its whole layout in code, checks the entered credentials
 * through DatabaseHelper.ValidateLogin, and on success copies the returned account details into
 * UserSession. The constructor runs InitializeComponent, then ConfigureForm, then BuildInterface,
 * so the later steps override the earlier defaults. The outcome is reported through DialogResult:
 * OK after a successful login, Cancel from the Close button. A link-style button opens
 * AdminPasswordRecoveryForm, but only when DatabaseHelper reports that an admin recovery code
 * exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra
{
    public class LoginForm : Form
    {
        /// <summary>
        /// These control fields are assigned in BuildInterface rather than at declaration, and the
        /// click handlers read them, so BuildInterface must run before any handler can fire.
        /// </summary>
        private TextBox txtUsername;
        private TextBox txtPassword;
        private Button btnLogin;
        private Button btnForgotPassword;
        private Button btnClose;
        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// The order matters: InitializeComponent sets a size of 800x450 and font-based scaling,
        /// and ConfigureForm then replaces both with 520x620 and DPI scaling.
        /// </summary>
        public LoginForm()
        {
            InitializeComponent();
            ConfigureForm();
            BuildInterface();
        }

        /// <summary>
        /// Sets fixed window chrome. FixedSingle together with a disabled maximize box keeps the
        /// client area at 520x620, which the absolute row heights in BuildInterface are sized
        /// against.
        /// </summary>
        private void ConfigureForm()
        {
            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = true;
            ClientSize = new Size(520, 620);
            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            AutoScaleMode = AutoScaleMode.Dpi;
        }

        /// <summary>
        /// Lays out a centred white card inside a 3x3 grid, with a full-width footer along the
        /// bottom row. It also sets the default buttons and hooks the Shown event.
        /// </summary>
        private void BuildInterface()
        {
            // Empties the control collection so the layout below is the only content on the form.
            Controls.Clear();

            TableLayoutPanel root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 3,
                BackColor = Color.FromArgb(244, 247, 250),
                Padding = new Padding(0)
            };
            // The side columns take 10% each, so at 520 pixels wide the card column is about 416
            // pixels, and about 340 pixels remain inside the card's 38-pixel side padding.
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 80F));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            // The 45-pixel top and bottom rows frame the card. The bottom row holds the footer,
            // and the middle row gets the remaining height, about 530 pixels at a client height of
            // 620.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 45F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 45F));

            Panel card = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Padding = new Padding(38, 30, 38, 30),
                Margin = new Padding(0)
            };

            TableLayoutPanel content = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 13,
                BackColor = Color.White
            };
            content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // There are thirteen rows. The fixed rows add up to 412 pixels, so with about 470
            // pixels inside the card's vertical padding, the one percentage row gets roughly 58
            // pixels and pushes Close toward the bottom.
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 55F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F));
            content.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
            content.RowStyles.Add(new RowStyle(SizeType.Absolute, 12F));

            Label title = new Label
            {
                Text = "Welcome Back",
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.FromArgb(24, 69, 90),
                Font = new Font("Segoe UI", 18F, FontStyle.Bold)
            };

            Label subtitle = new Label
            {
                Text = "Sign in to continue to DalleTra.",
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.TopCenter,
                ForeColor = Color.FromArgb(95, 105, 115),
                Font = new Font("Segoe UI", 9.5F, FontStyle.Regular)
            };

            Label usernameLabel = CreateFieldLabel("Username");

            txtUsername = CreateTextBox();

            Label passwordLabel = CreateFieldLabel("Password");

            txtPassword = CreateTextBox();
            // Masks the password with the system password character. The typed text itself is
            // unchanged, so Text still returns it in full.
            txtPassword.UseSystemPasswordChar = true;

            btnLogin = new Button
            {
                Text = "Login",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(20, 130, 150),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Margin = new Padding(0)
            };
            btnLogin.FlatAppearance.BorderSize = 0;
            // Each button's Click handler is attached here, once per control, when the button is
            // created.
            btnLogin.Click += btnLogin_Click;

            btnForgotPassword = new Button
            {
                Text = "Forgot Admin Password?",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                ForeColor = Color.FromArgb(30, 105, 170),
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Margin = new Padding(0)
            };
            btnForgotPassword.FlatAppearance.BorderSize = 0;
            btnForgotPassword.FlatAppearance.MouseOverBackColor = Color.FromArgb(238, 244, 248);
            btnForgotPassword.FlatAppearance.MouseDownBackColor = Color.FromArgb(225, 235, 242);
            btnForgotPassword.Click += btnForgotPassword_Click;

            btnClose = new Button
            {
                Text = "Close",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(90, 100, 110),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Margin = new Padding(0)
            };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += btnClose_Click;

            content.Controls.Add(title, 0, 0);
            content.Controls.Add(subtitle, 0, 1);
            content.Controls.Add(usernameLabel, 0, 2);
            content.Controls.Add(txtUsername, 0, 3);
            content.Controls.Add(passwordLabel, 0, 4);
            content.Controls.Add(txtPassword, 0, 5);
            // Rows 6, 8, 10 and 12 stay empty and act as spacing, and row 10 also absorbs any
            // extra height.
            content.Controls.Add(btnLogin, 0, 7);
            content.Controls.Add(btnForgotPassword, 0, 9);
            content.Controls.Add(btnClose, 0, 11);

            card.Controls.Add(content);
            root.Controls.Add(card, 1, 1);

            TableLayoutPanel footer = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                BackColor = Color.FromArgb(244, 247, 250),
                Padding = new Padding(8, 0, 8, 0),
                Margin = new Padding(0)
            };

            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));

            Label copyrightLabel = new Label
            {
                Text = "© 2026 DALRAREX SQUARE ENTERPRISE",
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                ForeColor = Color.FromArgb(120, 130, 140),
                Font = new Font("Segoe UI", 8.5F),
                BackColor = Color.Transparent,
                Margin = new Padding(0)
            };

            Label versionLabel = new Label
            {
                Text = "Version " + (typeof(LoginForm).Assembly.GetName().Version?.ToString(3) ?? "1.5.6"),
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleRight,
                ForeColor = Color.FromArgb(120, 130, 140),
                Font = new Font("Segoe UI", 8.5F),
                BackColor = Color.Transparent,
                Margin = new Padding(0)
            };

            footer.Controls.Add(copyrightLabel, 0, 0);
            footer.Controls.Add(versionLabel, 1, 0);
            // The footer goes in column 0 of the bottom row and spans all three columns, so it
            // runs the full form width, unlike the card.
            root.Controls.Add(footer, 0, 2);
            root.SetColumnSpan(footer, 3);

            Controls.Add(root);
            // Enter triggers the login handler and Escape triggers Close, from any focused
            // control.
            AcceptButton = btnLogin;
            CancelButton = btnClose;
            // Focus is moved in the Shown event rather than here, so it is set only once the
            // window is visible.
            Shown += LoginForm_Shown;
        }

        private Label CreateFieldLabel(string text) =>
            new Label
            {
                Text = text,
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.BottomLeft,
                ForeColor = Color.FromArgb(55, 65, 75),
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };

        private TextBox CreateTextBox()
        {
            return new TextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 3, 0, 5),
                Font = new Font("Segoe UI", 11F, FontStyle.Regular)
            };
        }

        /// <summary>
        /// Puts the cursor in the username box each time the form is shown.
        /// </summary>
        private void LoginForm_Shown(object? sender, EventArgs e)
        {
            txtUsername.Focus();
        }

        private void btnLogin_Click(object? sender, EventArgs e)
        {
            // The username is trimmed but the password is not, so leading or trailing spaces count
            // as part of the password.
            string username = txtUsername.Text.Trim();
            string password = txtPassword.Text;

            // A username made only of spaces becomes empty after Trim and is rejected here before
            // the database is queried.
            if (username == "")
            {
                MessageBox.Show(
                    "Please enter your username.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                txtUsername.Focus();
                return;
            }

            if (password == "")
            {
                MessageBox.Show(
                    "Please enter your password.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                txtPassword.Focus();
                return;
            }

            try
            {
                // The button is disabled while ValidateLogin runs. Each failure path re-enables
                // it, while the success path closes the form instead.
                btnLogin.Enabled = false;

                bool loginSuccess = DatabaseHelper.ValidateLogin(
                    username,
                    password,
                    out int userId,
                    out string loggedUsername,
                    out string fullName,
                    out string role
                );

                // A rejected login clears only the password, so the user can retry without
                // retyping the username.
                if (!loginSuccess)
                {
                    btnLogin.Enabled = true;
                    txtPassword.Clear();

                    MessageBox.Show(
                        "The username or password is incorrect.",
                        "DalleTra",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );

                    txtPassword.Focus();
                    return;
                }

                // The out values are copied into UserSession only after a successful validation,
                // so a failed attempt leaves any existing session values untouched.
                UserSession.CurrentUserId = userId;
                UserSession.CurrentUsername = loggedUsername;
                UserSession.CurrentFullName = fullName;
                UserSession.CurrentRole = role;

                // Setting DialogResult before Close lets a caller that opened this form with
                // ShowDialog see OK and go on to the main application.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // On an exception the form stays open, the button is re-enabled, the typed
                // password is kept, and the exception message is appended to the error text.
                btnLogin.Enabled = true;

                MessageBox.Show(
                    "DalleTra could not complete the login.\n\n" +
                    ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        private void btnForgotPassword_Click(object? sender, EventArgs e)
        {
            // Without a configured recovery code the recovery dialog is never opened; the user
            // only sees a warning.
            if (!DatabaseHelper.HasAdminRecoveryCode())
            {
                MessageBox.Show(
                    "Administrator password recovery has not been configured.\n\nThe administrator must set a recovery code while signed in.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            using AdminPasswordRecoveryForm recoveryForm = new AdminPasswordRecoveryForm();

            // The using declaration disposes the modal recovery form when this handler ends. Only
            // an OK result clears the password and refocuses the username; any other result leaves
            // the login fields as they were.
            if (recoveryForm.ShowDialog(this) == DialogResult.OK)
            {
                txtPassword.Clear();

                MessageBox.Show(
                    "Password recovery is complete.\n\nEnter the administrator username and new password to sign in.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );

                txtUsername.Focus();
            }
        }

        private void btnClose_Click(object? sender, EventArgs e)
        {
            // Reports Cancel, so a caller using ShowDialog can tell that the window was closed
            // without a login.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Releases the designer container only when disposing is true, that is, when called
        /// through Dispose rather than from a finalizer, and then defers to the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the window icon from the form's resources under the "$this.Icon" key.
        /// SuspendLayout and ResumeLayout(false) apply these property changes without an immediate
        /// layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            SuspendLayout();
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "LoginForm";
            Text = "DalleTra";
            ResumeLayout(false);
        }
    }
}
