using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using DalleTra.Data;
using DalleTra.Printing;

namespace DalleTra
{
    internal static class Program
    {
        internal const string PasswordVariable = "GICHOSQUARE_LAN_MYSQL_PASSWORD";
        internal const string HostVariable = "GICHOSQUARE_LAN_MYSQL_HOST";

        /// <summary>The application account's password, read where DatabaseHelper reads it.</summary>
        internal static string? ApplicationPassword
        {
            get
            {
                string? password = Environment.GetEnvironmentVariable(PasswordVariable);
                return string.IsNullOrEmpty(password)
                    ? Environment.GetEnvironmentVariable(PasswordVariable, EnvironmentVariableTarget.User)
                    : password;
            }
        }

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PdfSharp.Fonts.GlobalFontSettings.FallbackFontResolver = new ConsolasFallbackFontResolver();

            // The elevated SERVER maintenance commands: the program starts itself again with one
            // switch, second in the arguments after the program's own path.
            string[] args = Environment.GetCommandLineArgs();
            if (LanServerSchemaUpgradeExecutor.HandleIfRequested(args)) return;
            if (args.Length == 2 && args[1] == LanServerMasterResetExecutor.MasterResetCommand)
            {
                LanServerMasterResetExecutor.RunMasterReset();
                return;
            }
            if (args.Length == 2 && args[1] == LanServerMasterResetExecutor.SafeRestoreCommand)
            {
                LanServerMasterResetExecutor.RunSafeRestore();
                return;
            }

            // A computer with no application password has no database yet: it becomes the SERVER,
            // or a CLIENT of a SERVER that hands it the password.
            if (string.IsNullOrEmpty(ApplicationPassword))
            {
                using var serverSetup = new SetupForm(
                    "Set Up the SERVER",
                    "No LAN database is configured on this computer. Enter the local MySQL Server administrator account to create the DalleTra database on this computer.",
                    new[] { "MySQL Administrator User", "MySQL Administrator Password" },
                    new[] { false, true },
                    "Set Up SERVER",
                    values => ProvisionServer(values[0], values[1]));
                serverSetup.AddButton("Join a SERVER as a CLIENT", Color.SteelBlue, 45, 325, 360).Click += (_, _) =>
                {
                    using var clientSetup = new SetupForm(
                        "Join the SERVER",
                        "Enter the SERVER computer's IPv4 address, such as 192.168.1.10, then approve the pairing code on the SERVER when it matches the code shown here.",
                        new[] { "SERVER Address" },
                        new[] { false },
                        "Request Access",
                        values => JoinServer(values[0].Trim()));
                    if (clientSetup.ShowDialog(serverSetup) == DialogResult.OK) serverSetup.DialogResult = DialogResult.OK;
                };
                if (serverSetup.ShowDialog() != DialogResult.OK) return;
            }

            try
            {
                if (!DatabaseHelper.HasAnyUsers() && !CreateFirstAdministrator()) return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("DalleTra could not reach the LAN database.\n\n" + ex.Message,
                    "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Each pass is one session: sign in, work in the main window, and come back here
            // after logout. Closing the login or the main window ends the program.
            while (true)
            {
                using (var login = new LoginForm())
                {
                    if (login.ShowDialog() != DialogResult.OK) return;
                }
                using var mainForm = new MainForm();
                Application.Run(mainForm);
                if (!mainForm.LoggedOut) return;
            }
        }

        /// <summary>
        /// Creates the LAN database and application account on this computer's MySQL Server, keeps
        /// the account's password where DatabaseHelper reads it, and marks provisioning complete.
        /// </summary>
        internal static void ProvisionServer(string administratorUser, string administratorPassword)
        {
            var status = MySqlDatabaseInitializer.InspectLocalServer(administratorUser, administratorPassword);
            if (!status.CanCreateFreshServer)
            {
                throw new InvalidOperationException(
                    (status.DevelopmentSchemaExists ? "The LAN database already exists on this MySQL Server. " : string.Empty)
                    + (status.LanAccountExists ? "The LAN MySQL account already exists on this MySQL Server. " : string.Empty)
                    + "An existing installation is never recreated; nothing was changed.");
            }
            string applicationPassword = MySqlDatabaseInitializer.ProvisionFreshLocalServer(administratorUser, administratorPassword);
            Environment.SetEnvironmentVariable(PasswordVariable, applicationPassword);
            Environment.SetEnvironmentVariable(PasswordVariable, applicationPassword, EnvironmentVariableTarget.User);
            string lanRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DalleTraLAN_DEV_MYSQL");
            Directory.CreateDirectory(lanRoot);
            File.WriteAllText(Path.Combine(lanRoot, "provisioning.complete"), DateTime.UtcNow.ToString("o"));
        }

        /// <summary>
        /// Pairs this computer as a CLIENT of the SERVER at host: the pairing code stays on screen
        /// until the person at the SERVER decides. Only an approval keeps the host and the
        /// application password where DatabaseHelper reads them; a decline or timeout throws and
        /// keeps nothing.
        /// </summary>
        internal static void JoinServer(string host)
        {
            using var pairing = new Form
            {
                Text = "DalleTra - Pairing",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ControlBox = false,
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = new Size(440, 180),
                BackColor = Color.White
            };
            var codeLabel = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 12F),
                Text = "Preparing the pairing code..."
            };
            pairing.Controls.Add(codeLabel);
            Task<string>? request = null;
            pairing.Shown += (_, _) =>
            {
                request = Task.Run(() => LanClientPairing.RequestClientCredentialAsync(host, pairingCode =>
                    pairing.BeginInvoke(new Action(() => codeLabel.Text = "PAIRING CODE: " + pairingCode
                        + "\n\nCheck that the SERVER shows this same code and approve it there."))));
                request.ContinueWith(_ => pairing.BeginInvoke(new Action(pairing.Close)));
            };
            pairing.ShowDialog();
            string password = request!.GetAwaiter().GetResult();
            foreach (var target in new[] { EnvironmentVariableTarget.Process, EnvironmentVariableTarget.User })
            {
                Environment.SetEnvironmentVariable(HostVariable, host, target);
                Environment.SetEnvironmentVariable(PasswordVariable, password, target);
            }
        }

        /// <summary>
        /// Initial setup: the first administrator, then the recovery code, which initial setup
        /// cannot finish without.
        /// </summary>
        private static bool CreateFirstAdministrator()
        {
            using var adminSetup = new SetupForm(
                "Create the Administrator",
                "No user accounts exist yet. Create the first administrator account for this business.",
                new[] { "Username", "Full Name", "Password", "Confirm Password" },
                new[] { false, false, true, true },
                "Create Administrator",
                values => CreateAdministrator(values[0], values[1], values[2], values[3]));
            if (adminSetup.ShowDialog() != DialogResult.OK) return false;
            using var recoveryCode = new AdminRecoveryCodeForm(initialSetupMode: true);
            return recoveryCode.ShowDialog() == DialogResult.OK;
        }

        internal static void CreateAdministrator(string username, string fullName, string password, string confirmPassword)
        {
            if (password != confirmPassword)
            {
                throw new ArgumentException("The passwords do not match.");
            }
            DatabaseHelper.CreateUser(username, fullName, password, "Admin");
        }
    }
}
