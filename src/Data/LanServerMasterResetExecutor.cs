using MySqlConnector;

namespace DalleTra.Data;

/// <summary>
/// The elevated Master Reset and Safe Restore commands: AdministrativeToolsForm starts this program
/// again with one of the two switches and restarts itself when the command exits with 73, after
/// the SERVER's data or maintenance state changed.
/// </summary>
internal static class LanServerMasterResetExecutor
{
    internal const string MasterResetCommand = "--gsq-lan-internal-master-reset";
    internal const string SafeRestoreCommand = "--gsq-lan-internal-safe-restore";
    internal const int RestartExitCode = 73;

    /// <summary>
    /// The operations the recovery journal's phases name, by phase prefix, as the recovery
    /// completion spells them.
    /// </summary>
    private static readonly Dictionary<string, string> Operations = new()
    {
        ["RESET"] = "Master Reset",
        ["RESTORE"] = "Safe Restore",
        ["SCHEMA_UPGRADE"] = "Schema Upgrade",
        ["DEPOSIT_SCHEMA_UPGRADE"] = "Customer Deposits Schema Upgrade",
        ["PENDING_ORDER_SCHEMA_UPGRADE"] = "Pending Orders Schema Upgrade",
        ["OTHER_INCOME_SCHEMA_UPGRADE"] = "Other Income Schema Upgrade",
        ["PENDING_JOBS_SCHEMA_UPGRADE"] = "Pending Jobs Schema Upgrade"
    };

    /// <summary>
    /// In the elevated process nobody is signed in, so the administrator signs in again. True only
    /// for an administrator, who stays in UserSession for the audit entries; anyone else is signed
    /// out again.
    /// </summary>
    internal static bool PromptForAdministratorReauthentication()
    {
        using (LoginForm login = new())
        {
            if (login.ShowDialog() == DialogResult.OK && UserSession.IsAdmin) return true;
        }
        UserSession.Clear();
        return false;
    }

    internal static void RunMasterReset() => Run("Master Reset", connection =>
    {
        using MasterResetConfirmationForm confirmation = new();
        if (confirmation.ShowDialog() != DialogResult.OK || !confirmation.ResetConfirmed) return null;
        // The confirmation lists products and services and inventory records among what is
        // erased, and not suppliers.
        string backup = LanServerMaintenanceWindow.ExecuteMasterResetWithSafetyBackup(connection,
            MasterResetClearOptions.Inventory | MasterResetClearOptions.ProductsAndServices);
        return "Business data reset successfully.\n\nSafety backup:\n" + backup;
    });

    internal static void RunSafeRestore() => Run("Safe Restore", connection =>
    {
        DatabaseHelper.GetDatabaseInformation(out _, out _, out _, out string backupFolder, out _, out _);
        using OpenFileDialog dialog = new()
        {
            Title = "Select the backup to restore",
            Filter = "DalleTraLAN MySQL backups|DalleTraLAN_MySQL_*.sql",
            InitialDirectory = backupFolder
        };
        if (dialog.ShowDialog() != DialogResult.OK ||
            MessageBox.Show(
                "Replace the business data of THIS SERVER with the backup\n" + dialog.FileName + "?\n\n" +
                "The backup is checked in an isolated copy first, and a new verified safety backup of the current data is made before anything is replaced.",
                "DalleTraLAN - Approve Safe Restore",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            return null;
        LanServerSafeRestoreStaging.StageResult stage = LanServerSafeRestoreStaging.Prepare(connection, dialog.FileName);
        string backup = LanServerMaintenanceWindow.ExecuteSafeRestoreWithSafetyBackup(connection, stage);
        return "The backup was restored and verified (" + stage.TotalRows + " rows).\n\nSafety backup of the replaced data:\n" + backup;
    });

    /// <summary>
    /// Verifies the SERVER and the administrator, then runs the command, or first the supervised
    /// recovery an earlier maintenance left its marker for; execute returns the result to show, or
    /// null when the administrator declined. Failures are shown as the schema upgrade command shows
    /// them.
    /// </summary>
    private static void Run(string operationName, Func<MySqlConnection, string?> execute)
    {
        Environment.ExitCode = 0;
        try
        {
            using MySqlConnection connection = LanServerMaintenancePreflight
                .OpenVerifiedAdministratorForMaintenance(out string maintenancePassword);
            // The safety backups and the sign-in go through DatabaseHelper to this SERVER's MySQL.
            Environment.SetEnvironmentVariable("GICHOSQUARE_LAN_MYSQL_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("GICHOSQUARE_LAN_MYSQL_PORT", "3306");
            Environment.SetEnvironmentVariable(Program.PasswordVariable, maintenancePassword);
            if (!PromptForAdministratorReauthentication()) return;

            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DalleTraLAN_DEV_MYSQL");
            string? result = File.Exists(Path.Combine(folder, "lan-maintenance-finalization-ready.marker")) ||
                File.Exists(Path.Combine(folder, "lan-maintenance-incomplete.marker"))
                ? RecoverEarlierMaintenance(folder, operationName)
                : execute(connection);
            if (result == null) return;
            MessageBox.Show(result, "DalleTraLAN - " + operationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Environment.ExitCode = RestartExitCode;
        }
        catch (Exception ex)
        {
            string stopMessage = ex is InvalidOperationException || ex is InvalidDataException
                ? ex.Message
                : "Verification stopped (" + ex.GetType().Name + ").";
            MessageBox.Show(
                "The " + operationName + " did not complete.\n\n" + stopMessage +
                "\n\nIf maintenance/recovery was interrupted, do not manually change MySQL read-only settings or remove recovery markers. Start Restore or Master Reset again on this SERVER for the supervised recovery.",
                "DalleTraLAN - " + operationName + " Stopped",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// LanServerMaintenanceWindow.Begin refuses while an earlier maintenance left its journal or
    /// finalization receipt: "Supervised recovery must finish before another Master Reset or Safe
    /// Restore can begin." So these commands run that recovery first, on the administrator's
    /// approval. The journal's phases only choose the recovery step; each step verifies the journal,
    /// the safety backup and the database itself and refuses when they don't match.
    /// </summary>
    private static string? RecoverEarlierMaintenance(string folder, string operationName)
    {
        const string title = "DalleTraLAN - Supervised Recovery";
        string done = "\n\nThe SERVER accepts changes again. Start " + operationName + " again to continue.";
        if (File.Exists(Path.Combine(folder, "lan-maintenance-finalization-ready.marker")))
        {
            string finished = LanServerMaintenanceRecoveryCoordinator.InspectVerifiedEvidence(true).Operation;
            if (!Approve("The " + finished + " finished and was verified, but was not closed. Close it and reopen the SERVER?", title))
                return null;
            LanServerMaintenanceRecoveryCompletion.CompleteVerifiedFinalizationReceipt(finished);
            return "The " + finished + " was closed." + done;
        }

        string[] phases = File.ReadAllLines(Path.Combine(folder, "lan-maintenance-incomplete.marker"))
            .Where(line => line.StartsWith("Phase=", StringComparison.Ordinal))
            .Select(line => line.Substring("Phase=".Length)).ToArray();
        string? started = phases.FirstOrDefault(phase => phase.EndsWith("_MAY_HAVE_STARTED", StringComparison.Ordinal));
        if (started == null)
        {
            if (!Approve("An earlier maintenance stopped before it changed any business data. Cancel it and reopen the SERVER?", title))
                return null;
            LanServerMaintenanceRecoveryCompletion.CancelInterruptedBeforeBusinessChanges();
            return "The interrupted maintenance was cancelled." + done;
        }
        string prefix = started.Substring(0, started.Length - "_MAY_HAVE_STARTED".Length);
        if (!Operations.TryGetValue(prefix, out string? operation))
            throw new InvalidDataException("The maintenance recovery journal names an unknown operation.");

        if (phases.Contains(prefix + "_COMMITTED_VERIFIED"))
        {
            if (!Approve("The " + operation + " was committed and verified, but was not closed. Close it and reopen the SERVER?", title))
                return null;
            LanServerMaintenanceRecoveryCompletion.CompletePreviouslyVerifiedOperation(operation);
            return "The " + operation + " was closed." + done;
        }
        if (operation == "Pending Orders Schema Upgrade" &&
            LanServerMaintenanceRecoveryCoordinator.InspectPendingOrdersUpgradeRecovery().State ==
            LanServerMaintenanceRecoveryCoordinator.PendingOrderRecoveryState.Interrupted24)
        {
            if (!Approve("The Pending Orders Schema Upgrade stopped after creating PendingOrders. Create PendingOrderItems, verify the upgrade and reopen the SERVER?", title))
                return null;
            LanServerMaintenanceRecoveryCompletion.ResumeInterruptedPendingOrdersUpgrade();
            return "The Pending Orders Schema Upgrade was finished." + done;
        }
        DialogResult choice = MessageBox.Show(
            "The " + operation + " was interrupted after it may have started changing the database.\n\n" +
            "Yes: finish it, if the database verifiably holds its result.\n" +
            "No: cancel it, if the database verifiably still holds its original state.\n\n" +
            "The SERVER stays read-only if the check fails.",
            title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
        if (choice == DialogResult.Yes)
            LanServerMaintenanceRecoveryCompletion.CompletePreviouslyVerifiedOperation(operation, true);
        else if (choice == DialogResult.No)
            LanServerMaintenanceRecoveryCompletion.CancelVerifiedUnchangedPendingOperation(operation);
        else
            return null;
        return "The " + operation + " was " + (choice == DialogResult.Yes ? "finished." : "cancelled.") + done;
    }

    private static bool Approve(string question, string title) =>
        MessageBox.Show(question, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
            MessageBoxDefaultButton.Button2) == DialogResult.Yes;
}
