/*
 * Builds a fixed-size window of administrative buttons for account, user and database tasks, then
 * enables or greys each one according to the signed-in user's role and whether this computer is a
 * provisioned LAN server. The constructor runs designer setup, form settings, control construction
 * and permission application in that order, and the last step depends on the buttons the step
 * before it creates. Click handlers open modal dialogs for password, recovery code, audit and user
 * tasks, each re-checking the session first. Restore and master reset instead relaunch the
 * application elevated with a command argument, wait for it to exit, and then either restart the
 * app or refresh the buttons.
 */
using DalleTra.Data;
using DalleTra.Licensing;
using DalleTra.Views;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DalleTra
{
    /// <summary>
    /// Maintenance and admin buttons are gated twice: ApplyPermissions disables them for the wrong
    /// role or machine, and each handler repeats its own check before doing anything, so the rule
    /// holds even if a button's Enabled state changes elsewhere.
    /// </summary>
    public class AdministrativeToolsForm : Form
    {
        /// <summary>
        /// These button fields are assigned in BuildToolsArea and BuildFooter, not by the designer,
        /// so they stay null until BuildInterface has run; ApplyPermissions and
        /// LaunchElevatedMaintenance write to them directly.
        /// </summary>
        private System.Windows.Forms.Button btnChangePassword;
        private System.Windows.Forms.Button btnAdminRecoveryCode;
        private System.Windows.Forms.Button btnManageUsers;
        private System.Windows.Forms.Button btnAuditTrail;
        private System.Windows.Forms.Button btnDatabaseInformation;
        private System.Windows.Forms.Button btnRestoreDatabase;
        private System.Windows.Forms.Button btnMasterResetDatabase;
        private System.Windows.Forms.Button btnClose;
        /// <summary>
        /// Designer component container, released by the Dispose override when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Order matters: ConfigureForm runs after InitializeComponent so its 760x610 size and DPI
        /// scaling replace the designer's 800x450 and font scaling, and ApplyPermissions must
        /// follow BuildInterface because it sets Enabled and Text on buttons that only exist once
        /// the tools area is built.
        /// </summary>
        public AdministrativeToolsForm()
        {
            InitializeComponent();
            ConfigureForm();
            BuildInterface();
            ApplyPermissions();
        }

        /// <summary>
        /// A fixed single border with no maximize box keeps the window at the 760x610 client size
        /// that the layout rows below are sized for; MinimumSize is set to the same numbers.
        /// </summary>
        private void ConfigureForm()
        {
            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = true;
            ClientSize = new Size(760, 610);
            MinimumSize = new Size(760, 610);
            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            // Switches from the Font scaling mode set by InitializeComponent to DPI scaling, so
            // the pixel sizes used across the layout follow the screen DPI rather than font
            // metrics.
            AutoScaleMode = AutoScaleMode.Dpi;
        }

        private void BuildInterface()
        {
            // Clearing first means the form's controls end up as exactly the single layout added
            // at the end of this method; anything already in Controls is removed.
            Controls.Clear();

            // Three rows stacked top to bottom: a 125 px header, a content row taking all
            // remaining height, and a 70 px footer. With the 610 px client height this leaves 610
            // - 125 - 70 = 415 px for the tools area.
            TableLayoutPanel mainLayout =
                new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    ColumnCount = 1,
                    RowCount = 3,
                    Margin = new Padding(0),
                    Padding = new Padding(0),
                    BackColor = Color.FromArgb(244, 247, 250)
                };

            mainLayout.ColumnStyles.Add(
                new ColumnStyle(
                    SizeType.Percent,
                    100
                )
            );

            mainLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    125
                )
            );

            mainLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Percent,
                    100
                )
            );

            mainLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    70
                )
            );

            // Each builder puts its panel into a fixed cell (column 0, rows 0, 1 and 2), so
            // placement does not depend on call order; BuildToolsArea also assigns the button
            // fields that ApplyPermissions later needs.
            BuildHeader(mainLayout);
            BuildToolsArea(mainLayout);
            BuildFooter(mainLayout);

            Controls.Add(mainLayout);
        }

        private void BuildHeader(
            TableLayoutPanel mainLayout)
        {
            // Side padding of 40 keeps the centered title and subtitle away from the window edges.
            Panel headerPanel =
                new Panel
                {
                    Dock = DockStyle.Fill,
                    BackColor = Color.White,
                    Padding =
                        new Padding(
                            40,
                            20,
                            40,
                            10
                        )
                };

            // The title sits in a 55 px row aligned to the bottom and the subtitle fills the rest
            // aligned to the top, so the two lines meet near the row boundary.
            TableLayoutPanel headerLayout =
                new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    ColumnCount = 1,
                    RowCount = 2,
                    Margin = new Padding(0),
                    Padding = new Padding(0)
                };

            headerLayout.ColumnStyles.Add(
                new ColumnStyle(
                    SizeType.Percent,
                    100
                )
            );

            headerLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    55
                )
            );

            headerLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Percent,
                    100
                )
            );

            Label titleLabel =
                new Label
                {
                    Text =
                        "Administrative Tools",

                    Dock =
                        DockStyle.Fill,

                    AutoSize = false,

                    TextAlign =
                        ContentAlignment.BottomCenter,

                    ForeColor =
                        Color.FromArgb(
                            24,
                            69,
                            90
                        ),

                    Font =
                        new Font(
                            "Segoe UI",
                            21F,
                            FontStyle.Bold
                        )
                };

            Label messageLabel =
                new Label
                {
                    Text =
                        "Account security, user administration and system maintenance.",

                    Dock =
                        DockStyle.Fill,

                    AutoSize = false,

                    TextAlign =
                        ContentAlignment.TopCenter,

                    ForeColor =
                        Color.FromArgb(
                            95,
                            105,
                            115
                        ),

                    Font =
                        new Font(
                            "Segoe UI",
                            10F,
                            FontStyle.Regular
                        )
                };

            headerLayout.Controls.Add(
                titleLabel,
                0,
                0
            );

            headerLayout.Controls.Add(
                messageLabel,
                0,
                1
            );

            headerPanel.Controls.Add(
                headerLayout
            );

            mainLayout.Controls.Add(
                headerPanel,
                0,
                0
            );
        }

        private void BuildToolsArea(
            TableLayoutPanel mainLayout)
        {
            // The 45 px side padding and 25 px top and bottom padding frame the tool grid inside
            // the grey content area.
            Panel contentPanel =
                new Panel
                {
                    Dock =
                        DockStyle.Fill,

                    BackColor =
                        Color.FromArgb(
                            244,
                            247,
                            250
                        ),

                    Padding =
                        new Padding(
                            45,
                            25,
                            45,
                            25
                        )
                };

            // Docked to the top with AutoSize, the grid takes its height from its rows instead of
            // filling the panel; the six absolute rows sum to 40 + 70 + 70 + 45 + 70 + 70 = 365
            // px, about what remains of the 415 px content row after its 25 px top and bottom
            // padding.
            TableLayoutPanel toolsLayout =
                new TableLayoutPanel
                {
                    Dock =
                        DockStyle.Top,

                    AutoSize = true,

                    ColumnCount = 2,

                    RowCount = 6,

                    Margin = new Padding(0),

                    Padding =
                        new Padding(0)
                };

            // Two equal-width columns; each button's 12 px margin on its inner edge gives a 24 px
            // gutter between the columns while the outer edges stay flush.
            toolsLayout.ColumnStyles.Add(
                new ColumnStyle(
                    SizeType.Percent,
                    50
                )
            );

            toolsLayout.ColumnStyles.Add(
                new ColumnStyle(
                    SizeType.Percent,
                    50
                )
            );

            // Row heights by index: row 0 is 40 px, row 3 is 45 px and holds the DATABASE heading,
            // and rows 1, 2, 4 and 5 hold the 70 px buttons.
            toolsLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    40
                )
            );

            toolsLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    70
                )
            );

            toolsLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    70
                )
            );

            toolsLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    45
                )
            );

            toolsLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    70
                )
            );

            toolsLayout.RowStyles.Add(
                new RowStyle(
                    SizeType.Absolute,
                    70
                )
            );

            CreateSectionLabel(
                "ACCOUNT"
            );

            CreateSectionLabel(
                "USER MANAGEMENT"
            );

            // This heading is kept in a local so it can be placed in row 3 and given a two-column
            // span above the database buttons.
            Label databaseLabel =
                CreateSectionLabel(
                    "DATABASE"
                );

            // Left-column buttons get a right margin of 12 and right-column buttons a left margin
            // of 12; the 8 px above and below make each docked button 70 - 16 = 54 px tall.
            btnChangePassword =
                CreateToolButton(
                    "Change My Password",
                    Color.FromArgb(
                        30,
                        105,
                        170
                    )
                );

            btnChangePassword.Margin =
                new Padding(
                    0,
                    8,
                    12,
                    8
                );

            btnChangePassword.Click +=
                new EventHandler(
                    btnChangePassword_Click
                );

            btnAdminRecoveryCode =
                CreateToolButton(
                    "Admin Recovery Code",
                    Color.FromArgb(
                        30,
                        105,
                        170
                    )
                );

            btnAdminRecoveryCode.Margin =
                new Padding(
                    0,
                    8,
                    12,
                    8
                );

            btnAdminRecoveryCode.Click +=
                new EventHandler(
                    btnAdminRecoveryCode_Click
                );

            // Teal sets user management apart from the blue account buttons; ApplyPermissions
            // overwrites this color with grey for non-admin users.
            btnManageUsers =
                CreateToolButton(
                    "Manage Users",
                    Color.Teal
                );

            btnManageUsers.Margin =
                new Padding(
                    12,
                    8,
                    0,
                    8
                );

            btnManageUsers.Click +=
                new EventHandler(
                    btnManageUsers_Click
                );

            btnAuditTrail =
                CreateToolButton(
                    "Audit Trail",
                    Color.FromArgb(
                        30,
                        105,
                        170
                    )
                );

            btnAuditTrail.Margin =
                new Padding(
                    12,
                    8,
                    0,
                    8
                );

            btnAuditTrail.Click +=
                new EventHandler(
                    btnAuditTrail_Click
                );

            btnDatabaseInformation =
                CreateToolButton(
                    "Database Information",
                    Color.FromArgb(
                        30,
                        105,
                        170
                    )
                );

            btnDatabaseInformation.Margin =
                new Padding(
                    0,
                    8,
                    12,
                    8
                );

            btnDatabaseInformation.Click +=
                new EventHandler(
                    btnDatabaseInformation_Click
                );

            // Orange here and firebrick below mark the two maintenance operations; both route
            // through LaunchElevatedMaintenance rather than opening a dialog.
            btnRestoreDatabase =
                CreateToolButton(
                    "Restore Database",
                    Color.FromArgb(
                        185,
                        85,
                        35
                    )
                );

            btnRestoreDatabase.Margin =
                new Padding(
                    12,
                    8,
                    0,
                    8
                );

            btnRestoreDatabase.Click +=
                new EventHandler(
                    btnRestoreDatabase_Click
                );

            btnMasterResetDatabase =
                CreateToolButton(
                    "Master Reset Database",
                    Color.Firebrick
                );

            // Zero side margins because this button spans both columns and should line up with the
            // outer edges of the paired buttons above.
            btnMasterResetDatabase.Margin =
                new Padding(
                    0,
                    8,
                    0,
                    8
                );

            btnMasterResetDatabase.Click +=
                new EventHandler(
                    btnMasterResetDatabase_Click
                );

            // Controls are placed by explicit column and row, so the add order does not decide
            // their position.
            toolsLayout.Controls.Add(
                btnChangePassword,
                0,
                1
            );

            toolsLayout.Controls.Add(
                btnManageUsers,
                1,
                1
            );

            toolsLayout.Controls.Add(
                btnAdminRecoveryCode,
                0,
                2
            );

            toolsLayout.Controls.Add(
                databaseLabel,
                0,
                3
            );

            toolsLayout.SetColumnSpan(
                databaseLabel,
                2
            );

            toolsLayout.Controls.Add(
                btnDatabaseInformation,
                0,
                4
            );

            toolsLayout.Controls.Add(
                btnRestoreDatabase,
                1,
                4
            );

            // Spanning two columns makes Master Reset a full-width last row, set apart from the
            // paired buttons.
            toolsLayout.Controls.Add(
                btnMasterResetDatabase,
                0,
                5
            );

            toolsLayout.SetColumnSpan(
                btnMasterResetDatabase,
                2
            );

            // Column 1, row 2 puts Audit Trail beside the recovery code button and under Manage
            // Users, even though it is added last.
            toolsLayout.Controls.Add(btnAuditTrail, 1, 2);

            contentPanel.Controls.Add(
                toolsLayout
            );

            mainLayout.Controls.Add(
                contentPanel,
                0,
                1
            );
        }

        private void BuildFooter(
            TableLayoutPanel mainLayout)
        {
            // The Close button inside is not docked, so its position is set by hand in the Resize
            // handler below.
            Panel footerPanel =
                new Panel
                {
                    Dock =
                        DockStyle.Fill,

                    BackColor =
                        Color.White,

                    Padding =
                        new Padding(
                            0,
                            14,
                            0,
                            14
                        )
                };

            // Fixed 150x42 size; because the button is not docked, these dimensions are kept and
            // only Left and Top change.
            btnClose =
                new Button
                {
                    Text = "Close",
                    Width = 150,
                    Height = 42,
                    FlatStyle =
                        FlatStyle.Flat,

                    BackColor =
                        Color.FromArgb(
                            90,
                            100,
                            110
                        ),

                    ForeColor =
                        Color.White,

                    Font =
                        new Font(
                            "Segoe UI",
                            9.5F,
                            FontStyle.Bold
                        ),

                    Cursor =
                        Cursors.Hand
                };

            btnClose.FlatAppearance.BorderSize =
                0;

            btnClose.Click +=
                new EventHandler(
                    btnClose_Click
                );

            footerPanel.Controls.Add(
                btnClose
            );

            // Re-centers the button whenever the footer panel resizes, including when the layout
            // first sizes it. With a 760 by 70 client area, Left = (760 - 150) / 2 = 305 and Top =
            // (70 - 42) / 2 = 14; integer division drops any odd pixel. A panel narrower than 150
            // would give a negative Left and clip the button on both sides.
            footerPanel.Resize +=
                delegate
                {
                    btnClose.Left =
                        (
                            footerPanel
                                .ClientSize
                                .Width
                            -
                            btnClose.Width
                        ) / 2;

                    btnClose.Top =
                        (
                            footerPanel
                                .ClientSize
                                .Height
                            -
                            btnClose.Height
                        ) / 2;
                };

            mainLayout.Controls.Add(
                footerPanel,
                0,
                2
            );
        }

        /// <summary>
        /// Returns a new bold, bottom-left aligned label that fills its cell; the caller decides
        /// where to place it.
        /// </summary>
        private Label CreateSectionLabel(
            string text)
        {
            return new Label
            {
                Text = text,

                Dock = DockStyle.Fill,

                AutoSize = false,

                TextAlign =
                    ContentAlignment.BottomLeft,

                ForeColor =
                    Color.FromArgb(
                        24,
                        69,
                        90
                    ),

                Font =
                    new Font(
                        "Segoe UI",
                        9F,
                        FontStyle.Bold
                    ),

                Padding =
                    new Padding(
                        4,
                        0,
                        0,
                        2
                    )
            };
        }

        /// <summary>
        /// Shared styling for the tool buttons: each fills its cell, has no border, and shows white
        /// bold text left-aligned after a 20 px indent on the given background color. Margins and
        /// click handlers are set by the caller.
        /// </summary>
        private Button CreateToolButton(
            string text,
            Color backColor)
        {
            Button button =
                new Button
                {
                    Text = text,

                    Dock =
                        DockStyle.Fill,

                    FlatStyle =
                        FlatStyle.Flat,

                    BackColor =
                        backColor,

                    ForeColor =
                        Color.White,

                    Font =
                        new Font(
                            "Segoe UI",
                            11F,
                            FontStyle.Bold
                        ),

                    TextAlign =
                        ContentAlignment.MiddleLeft,

                    Padding =
                        new Padding(
                            20,
                            0,
                            0,
                            0
                        ),

                    Cursor =
                        Cursors.Hand
                };

            button.FlatAppearance.BorderSize =
                0;

            return button;
        }

        /// <summary>
        /// Sets each gated button's Enabled, Text and, for non-admins, color from the current
        /// session and machine state. It runs once from the constructor and again after each
        /// maintenance run, so it must give the right result when repeated; the admin branch resets
        /// Enabled and Text but leaves colors as they are.
        /// </summary>
        private void ApplyPermissions()
        {
            if (UserSession.IsAdmin)
            {
                btnAuditTrail.Enabled = true;
                btnAuditTrail.Text = "Audit Trail";

                btnManageUsers.Enabled = true;
                btnManageUsers.Text = "Manage Users";

                // Restore and Master Reset need both the server license role and a
                // provisioning.complete marker file in the DalleTraLAN_DEV_MYSQL folder under
                // common application data; if either is missing the buttons are disabled and
                // labelled SERVER Only. LaunchElevatedMaintenance checks both conditions again
                // before starting anything.
                bool maintenanceAvailable =
                    LanLicenseManager.IsServer
                    &&
                    File.Exists(
                        Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.CommonApplicationData),
                            "DalleTraLAN_DEV_MYSQL", "provisioning.complete"));

                btnRestoreDatabase.Enabled = maintenanceAvailable;

                btnRestoreDatabase.Text =
                    maintenanceAvailable
                        ? "Restore Database"
                        : "Restore Database — SERVER Only";

                btnMasterResetDatabase.Enabled = maintenanceAvailable;

                btnMasterResetDatabase.Text =
                    maintenanceAvailable
                        ? "Master Reset Database"
                        : "Master Reset Database — SERVER Only";

                // The label asks DatabaseHelper whether a recovery code already exists, so the
                // button reads Set when none is stored and Change when one is.
                btnAdminRecoveryCode.Enabled = true;
                btnAdminRecoveryCode.Text =
                    DatabaseHelper.HasAdminRecoveryCode()
                        ? "Change Admin Recovery Code"
                        : "Set Admin Recovery Code";

                // Returning here skips the non-admin greying below; Change My Password is not
                // touched in either branch and stays enabled for everyone.
                return;
            }

            // For non-admins each gated button is disabled, relabelled Admin Only and given a grey
            // background; the text stays white.
            btnManageUsers.Enabled = false;

            btnManageUsers.Text =
                "Manage Users  —  Admin Only";

            btnManageUsers.BackColor =
                Color.FromArgb(165, 170, 175);

            btnManageUsers.ForeColor =
                Color.White;

            btnRestoreDatabase.Enabled = false;

            btnRestoreDatabase.Text =
                "Restore Database  —  Admin Only";

            btnRestoreDatabase.BackColor =
                Color.FromArgb(
                    165,
                    170,
                    175
                );

            btnRestoreDatabase.ForeColor =
                Color.White;

            btnMasterResetDatabase.Enabled = false;

            btnMasterResetDatabase.Text =
                "Master Reset Database  —  Admin Only";

            btnMasterResetDatabase.BackColor =
                Color.FromArgb(
                    165,
                    170,
                    175
                );

            btnMasterResetDatabase.ForeColor =
                Color.White;

            btnAdminRecoveryCode.Enabled = false;

            btnAdminRecoveryCode.Text =
                "Admin Recovery Code  —  Admin Only";

            btnAdminRecoveryCode.BackColor =
                Color.FromArgb(
                    165,
                    170,
                    175
                );

            btnAdminRecoveryCode.ForeColor =
                Color.White;

            btnAuditTrail.Enabled = false;

            btnAuditTrail.Text =
                "Audit Trail  —  Admin Only";

            btnAuditTrail.BackColor =
                Color.FromArgb(
                    165,
                    170,
                    175
                );
        }

        /// <summary>
        /// Needs only a signed-in session, not the admin role, before opening the password dialog.
        /// The dialog is modal and disposed by the using block once it closes.
        /// </summary>
        private void btnChangePassword_Click(
            object sender,
            EventArgs e)
        {
            if (!UserSession.IsLoggedIn)
            {
                MessageBox.Show(
                    "There is no signed-in user.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                return;
            }

            using (
                ChangePasswordForm changePasswordForm
                    = new ChangePasswordForm()
            )
            {
                changePasswordForm.ShowDialog(
                    this
                );
            }
        }

        private void btnAdminRecoveryCode_Click(
            object sender,
            EventArgs e)
        {
            // Repeats the admin check even though non-admins see this button disabled.
            if (!UserSession.IsAdmin)
            {
                MessageBox.Show(
                    "Only an administrator can configure the recovery code.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                return;
            }

            // Opened with initialSetupMode set to false. On OK the label is switched to Change
            // directly rather than calling HasAdminRecoveryCode again; any other result leaves the
            // label as it was.
            using (
                AdminRecoveryCodeForm recoveryForm
                    = new AdminRecoveryCodeForm(
                        initialSetupMode: false
                    )
            )
            {
                if (
                    recoveryForm.ShowDialog(
                        this
                    ) == DialogResult.OK
                )
                {
                    btnAdminRecoveryCode.Text =
                        "Change Admin Recovery Code";
                }
            }
        }

        private void btnAuditTrail_Click(
            object sender,
            EventArgs e)
        {
            if (!UserSession.IsAdmin)
            {
                MessageBox.Show(
                    "Only an administrator can access the Audit Trail.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                return;
            }

            using (
                AuditTrailView auditTrailForm
                    = new AuditTrailView()
            )
            {
                // These settings are applied after the view's constructor has run, so they
                // override whatever border style and window state the view set for itself.
                auditTrailForm.FormBorderStyle = FormBorderStyle.Sizable;
                auditTrailForm.WindowState = FormWindowState.Maximized;
                auditTrailForm.ShowDialog(
                    this
                );
            }
        }

        private void btnManageUsers_Click(
            object sender,
            EventArgs e)
        {
            if (!UserSession.IsAdmin)
            {
                MessageBox.Show(
                    "Only an administrator can access User Management.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                return;
            }

            // Modal user management dialog; the using block disposes it on close, since forms
            // shown with ShowDialog are not disposed automatically.
            using (
                UserManagementForm userManagementForm
                    = new UserManagementForm()
            )
            {
                userManagementForm.ShowDialog(
                    this
                );
            }
        }

        private void btnDatabaseInformation_Click(
            object sender,
            EventArgs e)
        {
            // Shows fixed text only; nothing here reads the database or the license state, so the
            // message is the same on server and client machines.
            MessageBox.Show("Database Type: MySQL\n"
                + "Database Mode: LAN SERVER/CLIENT\n\n"
                + "Business records are stored in the shared MySQL database hosted by the SERVER computer.\n\n"
                + "Database maintenance operations, including Master Reset and Restore, are available to authorized administrators on the SERVER computer.",
                "DalleTraLAN — Database Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnRestoreDatabase_Click(
            object sender,
            EventArgs e)
        {
            // Both maintenance buttons pass a command constant from LanServerMasterResetExecutor;
            // LaunchElevatedMaintenance accepts only these two values.
            LaunchElevatedMaintenance(LanServerMasterResetExecutor.SafeRestoreCommand);
        }

        private void btnMasterResetDatabase_Click(
            object sender,
            EventArgs e)
        {
            LaunchElevatedMaintenance(LanServerMasterResetExecutor.MasterResetCommand);
        }

        /// <summary>
        /// async void because it is started from click handlers, so every failure has to be handled
        /// inside, which the outer try does. Checks run in order: admin role, server flag, command
        /// whitelist, provisioning marker file; only when all pass is a process started.
        /// </summary>
        private async void LaunchElevatedMaintenance(string command)
        {
            try
            {
                // The role is re-checked at the moment of use rather than relying on the button's
                // Enabled state.
                if (!UserSession.IsAdmin)
                {
                    MessageBox.Show(
                        "Only an administrator can perform database maintenance.",
                        "DalleTraLAN",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // Only the license role is checked here; the marker file is checked after the
                // command is validated.
                if (
                    !LanLicenseManager.IsServer
                )
                {
                    MessageBox.Show(
                        "Database maintenance must be performed on the SERVER computer.",
                        "DalleTraLAN",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return;
                }

                // Any command other than the two known constants throws here and ends in the
                // generic warning of the final catch, so this exception's own text is never shown.
                if (
                    command != LanServerMasterResetExecutor.SafeRestoreCommand
                    &&
                    command != LanServerMasterResetExecutor.MasterResetCommand
                )
                {
                    throw new InvalidOperationException(
                        "Unsupported database maintenance command.");
                }

                // Same marker file as in ApplyPermissions; the nested Path.Combine calls build the
                // identical path. Checking again here catches a marker removed after the window
                // was opened.
                if (
                    !File.Exists(
                        Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(
                                    Environment.SpecialFolder.CommonApplicationData),
                                "DalleTraLAN_DEV_MYSQL"),
                            "provisioning.complete")))
                {
                    throw new InvalidOperationException(
                        "This computer is not a provisioned LAN SERVER.");
                }

                // Relaunches this same executable with the command as its argument line.
                // UseShellExecute must be true for the runas verb to request elevation through
                // UAC; declining the prompt surfaces as the Win32Exception caught below.
                ProcessStartInfo startInfo =
                    new ProcessStartInfo
                    {
                        FileName =
                            Application.ExecutablePath,

                        Arguments =
                            command,

                        UseShellExecute =
                            true,

                        Verb =
                            "runas"
                    };

                using (
                    Process process =
                        Process.Start(startInfo)!)
                {
                    // Process.Start can return null when no new process is started; this turns
                    // that case into an exception handled by the final catch.
                    if (process == null)
                    {
                        throw new InvalidOperationException(
                            "Windows could not start the maintenance process.");
                    }

                    // Disabled during the run so a second maintenance run cannot be started from
                    // this window; ApplyPermissions in the finally block re-enables them if the
                    // conditions still allow.
                    btnRestoreDatabase.Enabled = false;
                    btnMasterResetDatabase.Enabled = false;

                    // The current window state is saved before minimizing so the finally block can
                    // put it back.
                    FormWindowState previousWindowState = WindowState;
                    WindowState = FormWindowState.Minimized;

                    try
                    {
                        // Awaiting keeps the UI thread free while the child runs, and the
                        // continuation returns to the UI thread, so the control updates below
                        // happen on the right thread. A child exit code equal to RestartExitCode
                        // restarts this application; any other code leaves it running.
                        await process.WaitForExitAsync();
                        if (process.ExitCode == LanServerMasterResetExecutor.RestartExitCode)
                        {
                            Application.Restart();
                        }
                    }
                    finally
                    {
                        // The form may be closed while the child runs, so controls are touched
                        // only if it is still alive. Activate is skipped after the restart exit
                        // code, since Application.Restart has already been called.
                        if (!IsDisposed && !Disposing)
                        {
                            WindowState = previousWindowState;
                            ApplyPermissions();
                            if (process.HasExited
                                && process.ExitCode != LanServerMasterResetExecutor.RestartExitCode)
                            {
                                Activate();
                            }
                        }
                    }
                }
            }
            catch (Win32Exception ex)
                when (ex.NativeErrorCode == 1223)
            {
                // UAC cancelled. No database maintenance
                // action was executed.
            }
            catch (Exception)
            {
                // Reached for any failure other than a cancelled UAC prompt, including the
                // validation exceptions thrown above, so the user always sees this one generic
                // message.
                MessageBox.Show(
                    "The elevated maintenance process could not be started. No database operation was authorized.",
                    "DalleTraLAN - Maintenance Blocked",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void btnClose_Click(
            object sender,
            EventArgs e)
        {
            // Closes the window; if it was shown modally, this ends the caller's ShowDialog call.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Standard designer disposal: the component container is released only on explicit
            // disposal, then the base Form disposes its controls and handle.
            if (
                disposing
                &&
                components != null
            )
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdministrativeToolsForm));
            SuspendLayout();
            // 
            // AdministrativeToolsForm
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "AdministrativeToolsForm";
            Text = "DalleTra";
            ResumeLayout(false);
        }
    }
}
