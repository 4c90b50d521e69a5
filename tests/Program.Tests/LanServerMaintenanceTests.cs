/*
 * Checks the refusals and strict parsing rules of the SERVER maintenance code, run without
 * elevation against a database that is not the MySQL 8 that code requires. Each test asserts a
 * specific exception and message. Where nothing should have changed, it confirms that through
 * read_only, the journal file or leftover staging schemas. Private static rules are reached by
 * reflection through Call, which unwraps TargetInvocationException so Assert.Throws sees the
 * rule's own exception type.
 */
using System.Reflection;
using System.Text;
using DalleTra.Data;
using MySqlConnector;

namespace Program.Tests;

/// <summary>
/// SERVER maintenance needs an elevated Windows process and MySQL 8; here the rules it rests on
/// are checked, and the refusals it makes when the SERVER checks fail.
/// </summary>
[Collection("Database")]
public sealed class LanServerMaintenanceTests
{
    /// <summary>
    /// The marker maintenance writes while work is incomplete; a refused Begin must leave it
    /// absent.
    /// </summary>
    private static readonly string Journal = Path.Combine(DatabaseFixture.LanRoot, "lan-maintenance-incomplete.marker");

    [Fact]
    public void PreflightRefusesEveryCommandOutsideAnElevatedWindowsServer()
    {
        // All three entry points must give the same message when the process is not an elevated
        // Windows administrator on the SERVER.
        foreach (Action open in new Action[]
        {
            () => LanServerMaintenancePreflight.OpenVerifiedAdministratorForMaintenance(out _),
            () => LanServerMaintenancePreflight.OpenVerifiedAdministratorForRecovery(),
            () => LanServerMaintenancePreflight.OpenVerifiedAdministratorForFinalizationReceipt(out _, out _)
        })
        {
            Assert.Equal("An elevated Windows administrator session on the local SERVER is required.",
                Assert.Throws<InvalidOperationException>(open).Message);
        }
    }

    [Fact]
    public void MaintenanceWindowOpensOnlyForTheServerAdministratorAndNeverHalfway()
    {
        // Option value 8 is refused with ArgumentOutOfRangeException rather than a null-reference
        // error, so the option check comes before the null connection is used.
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            LanServerMaintenanceWindow.ExecuteMasterResetWithSafetyBackup(null!, (MasterResetClearOptions)8));
        // The application's own connection is not the SERVER administrator, so Begin refuses it
        // with the identity message.
        using (var application = DatabaseHelper.GetConnection())
        {
            application.Open();
            Assert.Equal("Only the isolated SERVER administrator may coordinate maintenance.",
                Assert.Throws<InvalidOperationException>(() => LanServerMaintenanceWindow.Begin(application)).Message);
        }
        // The SERVER's administrator passes the identity checks and stops at MySQL 8's grant table.
        using (var root = OpenAsRoot())
        {
            Assert.Contains("global_grants", Assert.Throws<MySqlException>(() => LanServerMaintenanceWindow.Begin(root)).Message);
        }
        // After both refusals the server is not read-only and no journal exists, so Begin did not
        // stop halfway.
        Assert.Equal(0L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT @@GLOBAL.read_only")));
        Assert.False(File.Exists(Journal));
    }

    [Fact]
    public void SafeRestoreStagingRejectsDamagedBackupsAndNeedsAWindowsServer()
    {
        // A temporary file with a dump header but no valid content must be rejected on its
        // content, before the Windows check.
        string damaged = Path.GetTempFileName();
        File.WriteAllText(damaged, "-- MySQL dump\nnot a backup\n");
        using var root = OpenAsRoot();
        Assert.StartsWith("Selected backup rejected",
            Assert.Throws<InvalidDataException>(() => LanServerSafeRestoreStaging.Prepare(root, damaged)).Message);
        // A real backup passes the content check and stops at the Windows requirement;
        // LastBackupError becomes the assertion message if the backup fails.
        Assert.True(DatabaseHelper.CreateBackup("BeforeLogout", out string backup), DatabaseHelper.LastBackupError);
        Assert.Equal("Safe Restore requires Windows SERVER.",
            Assert.Throws<InvalidOperationException>(() => LanServerSafeRestoreStaging.Prepare(root, backup)).Message);
        // Neither refusal may leave behind a schema named like gsq_restore_stage_%.
        Assert.Equal(0L, Convert.ToInt64(DatabaseFixture.Scalar(
            "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME LIKE 'gsq_restore_stage_%'")));
    }

    [Fact]
    public void RestoreAcceptsOnlyTheExactTableSetOfAKnownVersion()
    {
        Type promotion = typeof(LanServerSafeRestorePromotion);
        // Table names from the previous, new and pending-order schema lists plus two more make up
        // the full set the dev database holds.
        string[] all = CustomerDepositSchemaUpgrade.PreviousTables.Concat(CustomerDepositSchemaUpgrade.NewTables)
            .Concat(PendingOrderSchemaInspection.PendingTables).Concat(new[] { "OtherIncome", "PendingJobs" }).ToArray();
        using var root = OpenAsRoot();
        // The complete set passes, while a list cut to its first 26 names is refused as an
        // unexpected table set.
        Call(promotion, "VerifyTables", root, "dalletra_lan_dev", all);
        Assert.Equal("Unexpected table set: restore refused.", Assert.Throws<InvalidDataException>(() =>
            Call(promotion, "VerifyTables", root, "dalletra_lan_dev", all.Take(26).ToArray())).Message);
        // The 27-table set is known and goes on to the structural check, which wants MySQL 8's
        // column types (int, json) where MariaDB reports int(11) and longtext.
        Assert.Equal("Pending order columns do not match: PendingOrders", Assert.Throws<InvalidDataException>(() =>
            Call(promotion, "GetOperationalTables", root)).Message);
    }

    [Fact]
    public void RecoveryReadsResetOptionsAndBackupPathsStrictly()
    {
        Type coordinator = typeof(LanServerMaintenanceRecoveryCoordinator);
        // Builds a reset journal: the options line followed by the phase line.
        string[] Reset(string options) => new[] { "Phase=RESET_OPTIONS=" + options, "Phase=RESET_MAY_HAVE_STARTED" };
        // 5 reads as Inventory plus Suppliers; 8 is refused, and so is a journal with the option
        // and phase lines repeated.
        Assert.Equal(MasterResetClearOptions.Inventory | MasterResetClearOptions.Suppliers,
            Call(coordinator, "ReadResetOptions", (object)Reset("5")));
        Assert.Throws<InvalidDataException>(() => Call(coordinator, "ReadResetOptions", (object)Reset("8")));
        Assert.Throws<InvalidDataException>(() => Call(coordinator, "ReadResetOptions", (object)Reset("1").Concat(Reset("1")).ToArray()));
        // The older six-line journal of an interrupted reset, without options, cleared inventory and products.
        Assert.Equal(MasterResetClearOptions.Inventory | MasterResetClearOptions.ProductsAndServices,
            Call(coordinator, "ReadResetOptions", (object)new[] { "", "", "", "", "", "Phase=RESET_MAY_HAVE_STARTED" }));

        // DecodePath accepts only Base64 of an absolute path; a relative path and text that is not
        // Base64 both throw.
        string full = Path.GetFullPath("backup.sql");
        Assert.Equal(full, Call(coordinator, "DecodePath", Base64(full)));
        Assert.Throws<InvalidDataException>(() => Call(coordinator, "DecodePath", Base64("backup.sql")));
        Assert.Throws<InvalidDataException>(() => Call(coordinator, "DecodePath", "not base64!"));

        using var root = OpenAsRoot();
        // The dev database does not hold the legacy table set this check looks for, so it throws
        // InvalidDataException.
        Assert.Throws<InvalidDataException>(() => LanServerMaintenanceRecoveryCoordinator.VerifyLegacyUpgradeTableSet(root));
    }

    [Fact]
    public void EarlyCancellationAcceptsOnlyAWellFormedPreMutationJournal()
    {
        // Header and CreatedUTC lines in the shape the check accepts, the timestamp being the
        // current UTC time in round-trip format.
        const string header = "DalleTraLAN-Maintenance-Incomplete-v1";
        string created = "CreatedUTC=" + DateTime.UtcNow.ToString("O");
        // Passes the lines as one array to the private check, with null for its second parameter.
        void Verify(params string[] lines) =>
            Call(typeof(LanServerMaintenanceRecoveryCompletion), "VerifyPreMutationJournal", lines, null);

        // Stopped before its safety backup was recorded: nothing to check further.
        Verify(header, created);
        // Header and creation time alone, or with the preparing-safety-backup phase, are accepted;
        // a v2 header or a CreatedUTC carrying a +03:00 offset is refused.
        Verify(header, created, "Phase=RESTORE_PREPARING_SAFETY_BACKUP");
        Assert.Throws<InvalidDataException>(() => Verify("DalleTraLAN-Maintenance-Incomplete-v2", created));
        Assert.Throws<InvalidDataException>(() => Verify(header, "CreatedUTC=2026-01-01T10:00:00.0000000+03:00"));
        // A 64-character hash line goes with each backup reference below.
        string sha = "BackupSHA256=" + new string('A', 64);
        // A relative backup path fails as a reference, while an absolute one gets past it and
        // fails on reset option 9 instead.
        Assert.Equal("Invalid pre-mutation safety backup reference.", Assert.Throws<InvalidDataException>(() =>
            Verify(header, created, "BackupPathB64=" + Base64("DalleTraLAN_MySQL_BeforeMasterReset_x.sql"), sha)).Message);
        Assert.Equal("Invalid Master Reset clearing options.", Assert.Throws<InvalidDataException>(() =>
            Verify(header, created, "BackupPathB64=" + Base64(Path.GetFullPath("x.sql")), sha, "Phase=RESET_OPTIONS=9")).Message);
    }

    /// <summary>
    /// Opens root on the dev database with SSL required; the caller owns and disposes the
    /// connection.
    /// </summary>
    private static MySqlConnection OpenAsRoot()
    {
        var connection = new MySqlConnection(new MySqlConnectionStringBuilder
        {
            Server = "127.0.0.1", Port = 3306, UserID = "root", Password = DatabaseFixture.MySqlAdministratorPassword,
            Database = "dalletra_lan_dev", SslMode = MySqlSslMode.Required
        }.ConnectionString);
        connection.Open();
        return connection;
    }

    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>Runs one of the private rules, rethrowing what it throws.</summary>
    private static object? Call(Type type, string method, params object?[] arguments)
    {
        try
        {
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, arguments);
        }
        catch (TargetInvocationException error)
        {
            throw error.InnerException!;
        }
    }
}
