using System.Security.Principal;
using MySqlConnector;

namespace DalleTra.Data;

/// <summary>
/// Opens the MySQL administrator connection that SERVER maintenance and supervised recovery run
/// on, after the SERVER checks LanServerMaintenanceWindow.Begin and LanServerSafeRestoreStaging
/// make: an elevated Windows administrator process, the provisioning marker, 127.0.0.1:3306 with
/// the LAN schema, the provisioned MySQL data directory and MySQL's root account. It takes no lock
/// and changes nothing; callers take the maintenance lock themselves and dispose the connection.
/// </summary>
internal static class LanServerMaintenancePreflight
{
    /// <summary>
    /// The administrator account is asked once per elevated process, because recovery reopens a
    /// verified connection for each step.
    /// </summary>
    private static string[]? _administratorCredentials;

    /// <summary>
    /// maintenancePassword is the application account's password, which the elevated process gives
    /// DatabaseHelper for the safety backups and the administrator sign-in.
    /// </summary>
    internal static MySqlConnection OpenVerifiedAdministratorForMaintenance(out string maintenancePassword)
    {
        MySqlConnection connection = OpenVerifiedAdministrator();
        maintenancePassword = Program.ApplicationPassword ?? "";
        if (maintenancePassword.Length == 0)
        {
            connection.Dispose();
            throw new InvalidOperationException("LAN MySQL password is not configured on this SERVER. Maintenance refused.");
        }
        return connection;
    }

    internal static MySqlConnection OpenVerifiedAdministratorForRecovery() => OpenVerifiedAdministrator();

    /// <summary>
    /// server names the verified SERVER; readOnly says whether @@GLOBAL.read_only was 1.
    /// </summary>
    internal static MySqlConnection OpenVerifiedAdministratorForFinalizationReceipt(out string server, out bool readOnly)
    {
        MySqlConnection connection = OpenVerifiedAdministrator();
        server = Convert.ToString(LanServerMaintenanceWindow.Scalar(connection, "SELECT @@hostname")) ?? "";
        readOnly = Convert.ToInt64(LanServerMaintenanceWindow.Scalar(connection, "SELECT @@GLOBAL.read_only")) == 1L;
        return connection;
    }

    private static MySqlConnection OpenVerifiedAdministrator()
    {
        using WindowsIdentity identity = WindowsIdentity.GetCurrent();
        if (!OperatingSystem.IsWindows() ||
            !new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
            throw new InvalidOperationException(
                "An elevated Windows administrator session on the local SERVER is required.");
        string provisioningRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DalleTraLAN_DEV_MYSQL");
        if (!File.Exists(Path.Combine(provisioningRoot, "provisioning.complete")))
            throw new InvalidOperationException("This is not the provisioned isolated LAN SERVER.");

        if (_administratorCredentials == null)
        {
            // A wrong account keeps the dialog open with MySQL's message, so it can be retried.
            using SetupForm prompt = new("SERVER Maintenance",
                "Enter the local MySQL Server administrator account of this SERVER.",
                new[] { "MySQL Administrator User", "MySQL Administrator Password" }, new[] { false, true },
                "Continue", values =>
                {
                    MySqlDatabaseInitializer.OpenLocalAdministratorConnection(values[0], values[1]).Dispose();
                    _administratorCredentials = values;
                });
            if (prompt.ShowDialog() != DialogResult.OK)
                throw new InvalidOperationException("The MySQL administrator account was not entered. Nothing was changed.");
        }

        // The same local administrator connection the first-run SERVER setup opens, on the LAN schema.
        MySqlConnection connection = MySqlDatabaseInitializer.OpenLocalAdministratorConnection(
            _administratorCredentials![0], _administratorCredentials[1]);
        try
        {
            connection.ChangeDatabase("dalletra_lan_dev");
            string datadir = Convert.ToString(LanServerMaintenanceWindow.Scalar(connection, "SELECT @@GLOBAL.datadir")) ?? "";
            if (!LanServerMaintenanceWindow.SameWindowsPath(datadir, Path.Combine(provisioningRoot, "Data")))
                throw new InvalidOperationException("Unexpected MySQL data directory. Maintenance refused.");
            if (!(Convert.ToString(LanServerMaintenanceWindow.Scalar(connection, "SELECT CURRENT_USER()")) ?? "")
                .StartsWith("root@", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Only the isolated SERVER administrator may coordinate maintenance.");
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }
}
