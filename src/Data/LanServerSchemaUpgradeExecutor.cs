/*
 * Adds the missing newer tables to an existing LAN MySQL database when the process is started with
 * one internal switch. HandleIfRequested checks the switch and the Windows administrator role,
 * opens a verified administrator connection, points the process's MySQL environment variables at
 * the local server, and asks the administrator to log in again. It then counts the base tables and
 * picks the chain of upgrades that starts at that count. After approval, it runs that chain in
 * order and shows the backup paths. The process exit code becomes SuccessExitCode only after the
 * whole chain has run; a cancel or failure leaves it at 0.
 */
using MySqlConnector;
using System.Windows.Forms;
using WinFormsButtons = System.Windows.Forms.MessageBoxButtons;
using WinFormsIcons = System.Windows.Forms.MessageBoxIcon;
using WinFormsDefaults = System.Windows.Forms.MessageBoxDefaultButton;
using WinFormsResult = System.Windows.Forms.DialogResult;
using System.Security.Principal;

namespace DalleTra.Data;

// Isolated elevated worker for adding the tables of the later versions (SalePayments,
// then the customer deposit, pending order, other income and pending job tables) to the
// existing DalleTraLAN database without deleting any existing data. This file
// contains no DELETE/DROP/TRUNCATE statements and not a single UPDATE statement.
internal static class LanServerSchemaUpgradeExecutor
{
    /// <summary>
    /// Recognised only as the second of exactly two arguments, compared without regard to case.
    /// </summary>
    internal const string Command = "--gsq-lan-internal-schema-upgrade";
    /// <summary>
    /// Set only after every chosen upgrade has returned and the completion message has been closed.
    /// </summary>
    internal const int SuccessExitCode = 74;

    /// <summary>
    /// The protected upgrades in order. Each starts from the exact table set the one before it
    /// leaves, so the SERVER's table count says which of them it still needs.
    /// </summary>
    private static readonly (long Tables, string[] Adds, Func<MySqlConnection, string> Execute)[] Upgrades =
    {
        (20L, new[] { "SalePayments" }, LanServerMaintenanceWindow.ExecuteSalePaymentsSchemaUpgradeWithSafetyBackup),
        (21L, new[] { "CustomerDeposits", "CustomerDepositTransactions" },
            LanServerMaintenanceWindow.ExecuteCustomerDepositsSchemaUpgradeWithSafetyBackup),
        (23L, new[] { "PendingOrders", "PendingOrderItems" },
            LanServerMaintenanceWindow.ExecutePendingOrdersSchemaUpgradeWithSafetyBackup),
        (25L, new[] { "OtherIncome" }, LanServerMaintenanceWindow.ExecuteOtherIncomeSchemaUpgradeWithSafetyBackup),
        (26L, new[] { "PendingJobs" }, LanServerMaintenanceWindow.ExecutePendingJobsSchemaUpgradeWithSafetyBackup)
    };

    /// <summary>
    /// Returns false and does nothing else when the switch is absent; once it is present the result
    /// is always true, whether the upgrade ran, was declined or failed.
    /// </summary>
    internal static bool HandleIfRequested(string[] args)
    {
        if (args.Length != 2 || !string.Equals(args[1], Command, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Starts at 0 so that every early return or caught error exits with 0, not
        // SuccessExitCode.
        Environment.ExitCode = 0;
        try
        {
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // A non-Windows platform or a non-elevated user throws InvalidOperationException,
            // whose text the catch shows word for word.
            if (!OperatingSystem.IsWindows() ||
                !new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
            {
                throw new InvalidOperationException(
                    "An elevated Windows administrator session on the local SERVER is required.");
            }

            string maintenancePassword;
            using MySqlConnection conn = LanServerMaintenancePreflight
                .OpenVerifiedAdministratorForMaintenance(out maintenancePassword);
            // Process-level values are saved before being overwritten so that the finally can
            // restore them; a null saved value removes the variable again on restore.
            string? originalHost = Environment.GetEnvironmentVariable(
                "GICHOSQUARE_LAN_MYSQL_HOST", EnvironmentVariableTarget.Process);
            string? originalPort = Environment.GetEnvironmentVariable(
                "GICHOSQUARE_LAN_MYSQL_PORT", EnvironmentVariableTarget.Process);
            string? originalPassword = Environment.GetEnvironmentVariable(
                "GICHOSQUARE_LAN_MYSQL_PASSWORD", EnvironmentVariableTarget.Process);
            try
            {
                // While the upgrade runs, any code in this process that reads these variables is
                // sent to the local server on port 3306 with the maintenance password.
                Environment.SetEnvironmentVariable(
                    "GICHOSQUARE_LAN_MYSQL_HOST", "127.0.0.1", EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable(
                    "GICHOSQUARE_LAN_MYSQL_PORT", "3306", EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable(
                    "GICHOSQUARE_LAN_MYSQL_PASSWORD", maintenancePassword,
                    EnvironmentVariableTarget.Process);

                // If the administrator declines, this returns with exit code 0, and the finally
                // still restores the variables.
                if (!LanServerMasterResetExecutor.PromptForAdministratorReauthentication())
                {
                    return true;
                }

                // Only base tables in the current database are counted, not views, because this
                // count selects the starting upgrade.
                long tables = Convert.ToInt64(LanServerMaintenanceWindow.Scalar(conn,
                    "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE'"));
                // With 23 tables the first two steps are skipped, and PendingOrders, OtherIncome
                // and PendingJobs run. A count that matches no step, such as 22 or 27, gives an
                // empty chain.
                var upgrades = Upgrades.SkipWhile(upgrade => upgrade.Tables != tables).ToArray();
                // An unmatched count stops here, before any prompt or change.
                if (upgrades.Length == 0)
                    throw new InvalidOperationException(
                        "This SERVER database has no upgrade to make (" + tables + " tables). No database changes were attempted.");
                string[] added = upgrades.SelectMany(upgrade => upgrade.Adds).ToArray();
                // For 25 tables this gives "OtherIncome, PendingJobs tables"; a single name gets
                // the singular "table".
                string adding = string.Join(", ", added) + (added.Length == 1 ? " table" : " tables");
                string gate =
                    "Upgrade THIS laptop's isolated DalleTraLAN test database by adding the " + adding + "?\n\n" +
                    "The app will make and verify a separate backup automatically before any table change. Existing tables will be checked for unchanged contents.\n\n" +
                    "Do not select Yes on the production computer.";
                // No is the default button, so pressing Enter declines without changing anything.
                if (MessageBox.Show(
                        gate,
                        "DalleTraLAN - Approve Test Database Upgrade",
                        WinFormsButtons.YesNo,
                        WinFormsIcons.Question,
                        WinFormsDefaults.Button2) != WinFormsResult.Yes)
                {
                    return true;
                }

                // Each upgrade makes its own verified backup and reopens the SERVER before the next.
                string backup = string.Join("\n", upgrades.Select(upgrade => upgrade.Execute(conn)));
                MessageBox.Show(
                    "The " + adding + (added.Length == 1 ? " was" : " were") + " created and verified successfully.\n\nThe original " + tables + " tables passed the unchanged-data check.\n\nThe upgrade backup" + (upgrades.Length == 1 ? " was" : "s were") + " saved at:\n" +
                    backup + "\n\nClose this message to continue opening checkout.",
                    "DalleTraLAN - Test Upgrade Complete",
                    WinFormsButtons.OK, WinFormsIcons.Information);
                Environment.ExitCode = SuccessExitCode;
            }
            finally
            {
                // Runs on every path out of the try, including the early returns and exceptions,
                // so the temporary values never outlive this call.
                Environment.SetEnvironmentVariable(
                    "GICHOSQUARE_LAN_MYSQL_PASSWORD", originalPassword,
                    EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable(
                    "GICHOSQUARE_LAN_MYSQL_PORT", originalPort,
                    EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable(
                    "GICHOSQUARE_LAN_MYSQL_HOST", originalHost,
                    EnvironmentVariableTarget.Process);
            }
        }
        catch (Exception ex)
        {
            // Exceptions of other types show only their type name, never their message.
            string stopMessage = ex is InvalidOperationException || ex is InvalidDataException
                ? ex.Message
                : "Verification stopped (" + ex.GetType().Name + ").";
            MessageBox.Show(
                "The schema upgrade did not complete.\n\n" +
                stopMessage + "\n\nIf maintenance/recovery was interrupted, do not manually change MySQL read-only settings or remove recovery markers. Use the existing supervised recovery.",
                "DalleTraLAN - Upgrade Stopped",
                WinFormsButtons.OK, WinFormsIcons.Warning);
        }

        // Also reached after a failure, since the switch was present.
        return true;
    }
}
