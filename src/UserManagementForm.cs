/*
 * A fixed window shows the users grid on the left and a card on the right with a new-user section
 * and a selected-user section. Helpers place the card's controls from top to bottom by advancing a
 * shared y offset. Each action reads the grid's selected row through SelectedUser, calls
 * DatabaseHelper, records an audit entry and reloads the grid with the affected user's id so that
 * user stays selected. Passwords are compared with PasswordsMatch before any database call.
 * Failures appear in message boxes and successes in the status line. The grid factory and error
 * box are also offered to other windows as internal static helpers.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra
{
    /// <summary>
    /// Administrators list the user accounts, add one, activate or deactivate the selected one and
    /// reset its password. Each change is written to the audit trail under "User Management".
    /// </summary>
    public class UserManagementForm : Form
    {
        /// <summary>
        /// Module name written with every audit entry from this window.
        /// </summary>
        private const string AuditModule = "User Management";

        /// <summary>
        /// Bound to the table from GetUsers; LoadUsers and the handlers read the Id, Username,
        /// FullName, Status and CreatedAt columns by name.
        /// </summary>
        private readonly DataGridView dgvUsers;
        private readonly TextBox txtUsername;
        private readonly TextBox txtFullName;
        private readonly TextBox txtPassword;
        private readonly TextBox txtConfirmPassword;
        private readonly ComboBox cmbRole;
        private readonly Label lblSelectedUser;
        private readonly Button btnToggleActive;
        private readonly TextBox txtNewPassword;
        private readonly TextBox txtConfirmNewPassword;
        private readonly Label lblStatus;

        public UserManagementForm()
        {
            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = true;
            ClientSize = new Size(1060, 790);
            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F);

            Controls.Add(new Label
            {
                Text = "User Management",
                Font = new Font("Segoe UI", 18F, FontStyle.Bold),
                ForeColor = Color.FromArgb(24, 69, 90),
                TextAlign = ContentAlignment.MiddleLeft,
                Location = new Point(30, 15),
                Size = new Size(1000, 45)
            });

            dgvUsers = CreateListGrid();
            dgvUsers.SetBounds(30, 70, 620, 640);
            dgvUsers.SelectionChanged += (_, _) => ShowSelectedUser();
            Controls.Add(dgvUsers);

            var card = new Panel
            {
                BackColor = Color.White,
                Location = new Point(670, 70),
                Size = new Size(360, 640)
            };
            // Card offset passed by reference: a caption takes 24 pixels, a box with its caption
            // 58, and a button 44. For example, the NEW USER caption moves y from 10 to 34, and
            // the Username caption and box then move it to 92.
            int y = 10;
            AddCaption(card, "NEW USER", true, ref y);
            txtUsername = AddBox(card, "Username", false, ref y);
            txtFullName = AddBox(card, "Full Name", false, ref y);
            txtPassword = AddBox(card, "Password", true, ref y);
            txtConfirmPassword = AddBox(card, "Confirm Password", true, ref y);
            AddCaption(card, "Role", false, ref y);
            // The two roles DatabaseHelper.CreateUser accepts, exactly as it stores them.
            cmbRole = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Segoe UI", 10F),
                Location = new Point(20, y - 2),
                Size = new Size(320, 30)
            };
            cmbRole.Items.AddRange(new object[] { "User", "Admin" });
            // A new user is a plain User unless Admin is picked.
            cmbRole.SelectedIndex = 0;
            card.Controls.Add(cmbRole);
            y += 36;
            AddButton(card, "Add User", Color.Teal, ref y).Click += btnAddUser_Click;

            y += 10;
            AddCaption(card, "SELECTED USER", true, ref y);
            // ShowSelectedUser rewrites this caption's text.
            lblSelectedUser = AddCaption(card, "No user selected.", false, ref y);
            // Starts with the text ShowSelectedUser gives when no user is selected.
            btnToggleActive = AddButton(card, "Deactivate User", Color.Firebrick, ref y);
            btnToggleActive.Click += btnToggleActive_Click;
            txtNewPassword = AddBox(card, "New Password", true, ref y);
            txtConfirmNewPassword = AddBox(card, "Confirm New Password", true, ref y);
            AddButton(card, "Reset Password", Color.FromArgb(30, 105, 170), ref y).Click += btnResetPassword_Click;
            Controls.Add(card);

            lblStatus = new Label
            {
                ForeColor = Color.FromArgb(95, 105, 115),
                TextAlign = ContentAlignment.MiddleLeft,
                Location = new Point(30, 725),
                Size = new Size(820, 45)
            };
            Controls.Add(lblStatus);

            var btnClose = MainForm.CreateFlatButton("Close", Color.FromArgb(90, 100, 110), new Size(150, 42));
            btnClose.Location = new Point(880, 727);
            btnClose.DialogResult = DialogResult.Cancel;
            Controls.Add(btnClose);
            CancelButton = btnClose;

            // null asks LoadUsers to reselect nobody in particular.
            Load += (_, _) => LoadUsers(null);
        }

        private static Label AddCaption(Control card, string text, bool section, ref int y)
        {
            var label = new Label
            {
                Text = text,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = section ? Color.FromArgb(24, 69, 90) : Color.FromArgb(55, 65, 75),
                Location = new Point(20, y),
                Size = new Size(320, 22)
            };
            card.Controls.Add(label);
            y += 24;
            return label;
        }

        private static TextBox AddBox(Control card, string caption, bool secret, ref int y)
        {
            AddCaption(card, caption, false, ref y);
            var box = new TextBox
            {
                Font = new Font("Segoe UI", 10F),
                UseSystemPasswordChar = secret,
                Location = new Point(20, y - 2),
                Size = new Size(320, 30)
            };
            card.Controls.Add(box);
            y += 34;
            return box;
        }

        private static Button AddButton(Control card, string text, Color color, ref int y)
        {
            var button = MainForm.CreateFlatButton(text, color, new Size(320, 36));
            button.Location = new Point(20, y);
            card.Controls.Add(button);
            y += 44;
            return button;
        }

        /// <summary>Reloads the list and selects the given user again when it is still there.</summary>
        private void LoadUsers(int? selectUserId)
        {
            try
            {
                // Column settings follow the binding because the columns come from the table that
                // was just bound.
                dgvUsers.DataSource = DatabaseHelper.GetUsers();
                dgvUsers.Columns["Id"].Visible = false;
                dgvUsers.Columns["FullName"].HeaderText = "Full Name";
                dgvUsers.Columns["CreatedAt"].HeaderText = "Created";
                // With a null id no row matches, so the current cell is not moved.
                DataGridViewRow? row = dgvUsers.Rows.Cast<DataGridViewRow>()
                    .FirstOrDefault(r => Convert.ToInt32(r.Cells["Id"].Value) == selectUserId);
                if (row != null) dgvUsers.CurrentCell = row.Cells["Username"];
                // Called directly so the label and the toggle button follow the reloaded rows.
                ShowSelectedUser();
            }
            catch (Exception ex)
            {
                ShowError("The users could not be loaded.", ex);
            }
        }

        /// <summary>
        /// MultiSelect is off, so this is the one selected row's data, or null when nothing is
        /// selected.
        /// </summary>
        private DataRow? SelectedUser =>
            (dgvUsers.SelectedRows.Cast<DataGridViewRow>().FirstOrDefault()?.DataBoundItem as DataRowView)?.Row;

        private void ShowSelectedUser()
        {
            DataRow? user = SelectedUser;
            lblSelectedUser.Text = user == null
                ? "No user selected."
                : user["Username"] + " (" + user["FullName"] + ") — " + user["Status"];
            // With no user the button shows Deactivate. Any status other than "Active" counts as
            // inactive, so "Inactive" gives a teal Activate button.
            bool active = user == null || (string)user["Status"] == "Active";
            btnToggleActive.Text = active ? "Deactivate User" : "Activate User";
            btnToggleActive.BackColor = active ? Color.Firebrick : Color.Teal;
        }

        private void btnAddUser_Click(object? sender, EventArgs e)
        {
            // Checked before the try so a mismatch never reaches the database.
            if (!PasswordsMatch(txtPassword, txtConfirmPassword)) return;
            try
            {
                string username = txtUsername.Text.Trim();
                string fullName = txtFullName.Text.Trim();
                // Never null: the list is DropDownList and starts with index 0 selected.
                string role = (string)cmbRole.SelectedItem!;
                // The new id is used for the audit entry and to select the new row after the
                // reload.
                int userId = DatabaseHelper.CreateUser(username, fullName, txtPassword.Text, role);
                DatabaseHelper.RecordAuditLog(AuditModule, "User Created", userId.ToString(),
                    $"Created user: {username}",
                    newValues: $"Username: {username}\r\nFull Name: {fullName}\r\nRole: {role}\r\nStatus: Active");
                // Cleared only after success, so on failure the entered values stay to be
                // corrected.
                foreach (TextBox box in new[] { txtUsername, txtFullName, txtPassword, txtConfirmPassword }) box.Clear();
                LoadUsers(userId);
                lblStatus.Text = $"The {role} account \"{username}\" was added.";
            }
            catch (Exception ex)
            {
                ShowError("The user could not be added.", ex);
            }
        }

        private void btnToggleActive_Click(object? sender, EventArgs e)
        {
            if (SelectedUser is not DataRow user)
            {
                Warn("Select a user first.");
                return;
            }
            int userId = Convert.ToInt32(user["Id"]);
            string username = (string)user["Username"];
            // Status is taken from the grid as it was loaded, and the new status is its opposite.
            bool active = (string)user["Status"] == "Active";
            try
            {
                DatabaseHelper.SetUserActiveStatus(userId, !active);
                // Old and new values are recorded, for example "Status: Active" and then "Status:
                // Inactive".
                DatabaseHelper.RecordAuditLog(AuditModule, active ? "User Deactivated" : "User Activated",
                    userId.ToString(), (active ? "Deactivated user: " : "Activated user: ") + username,
                    "Status: " + user["Status"], "Status: " + (active ? "Inactive" : "Active"));
                LoadUsers(userId);
                lblStatus.Text = $"\"{username}\" is now {(active ? "inactive and cannot sign in" : "active")}.";
            }
            catch (Exception ex)
            {
                ShowError("The user status could not be changed.", ex);
            }
        }

        private void btnResetPassword_Click(object? sender, EventArgs e)
        {
            if (SelectedUser is not DataRow user)
            {
                Warn("Select a user first.");
                return;
            }
            // The selection is checked first, so no password warning appears when no user is
            // selected.
            if (!PasswordsMatch(txtNewPassword, txtConfirmNewPassword)) return;
            try
            {
                int userId = Convert.ToInt32(user["Id"]);
                string username = (string)user["Username"];
                // The grid is not reloaded here because it shows no password data.
                DatabaseHelper.ResetUserPassword(userId, txtNewPassword.Text);
                DatabaseHelper.RecordAuditLog(AuditModule, "Password Reset", userId.ToString(),
                    "Reset the password of user: " + username);
                txtNewPassword.Clear();
                txtConfirmNewPassword.Clear();
                lblStatus.Text = $"The password of \"{username}\" was reset.";
            }
            catch (Exception ex)
            {
                ShowError("The password could not be reset.", ex);
            }
        }

        /// <summary>
        /// As in ChangePasswordForm, a mismatch clears only the confirmation for retyping.
        /// </summary>
        private static bool PasswordsMatch(TextBox password, TextBox confirmation)
        {
            // An exact comparison, so case and spaces count and two empty boxes match.
            if (password.Text == confirmation.Text) return true;
            Warn("The passwords do not match.");
            confirmation.Clear();
            confirmation.Focus();
            return false;
        }

        private static void Warn(string message)
        {
            MessageBox.Show(message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Internal so other windows can show errors the same way.
        /// </summary>
        internal static void ShowError(string message, Exception ex)
        {
            MessageBox.Show(message + "\n\n" + ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>A read-only list with whole-row selection, as User Management and the Audit Trail show.</summary>
        internal static DataGridView CreateListGrid() => new DataGridView
        {
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            BackgroundColor = Color.White
        };
    }
}
