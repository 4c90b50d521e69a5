/*
 * Runs protected maintenance on the local MySQL server. Begin checks that the process, host, data
 * directory and accounts match the isolated setup, takes a named advisory lock, writes an on-disk
 * journal and sets the server read-only before it returns a window. Each Execute… entry point
 * opens a window, makes and validates a safety backup, appends backup, fingerprint and phase lines
 * to the journal, and then runs a master reset, a table-creation upgrade or a staged restore
 * promotion. Writes reopen only through FinishAfterSuccessfulVerification once a
 * committed-and-verified flag is set, or through CancelBeforeLiveChanges while no change may have
 * started. A failure after a "may have started" phase leaves the server read-only with the journal
 * on disk, and Dispose only releases the lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using MySqlConnector;

namespace DalleTra.Data
{
    /// <summary>
    /// Holds one maintenance session on one administrator connection. The boolean fields record how
    /// far the session has gone, and every operation method checks them before acting. Callers must
    /// therefore go in order: Begin, the backup and journal records, the live operation, then
    /// FinishAfterSuccessfulVerification, or CancelBeforeLiveChanges if nothing live has started.
    /// </summary>
    internal sealed class LanServerMaintenanceWindow : IDisposable
    {
        private const string ExpectedSchema = "dalletra_lan_dev";
        /// <summary>
        /// Account checked in Begin. MySQL's read_only does not stop accounts that hold SUPER or
        /// CONNECTION_ADMIN, so if this account had either one, the maintenance window would not
        /// keep it from writing.
        /// </summary>
        private const string ApplicationUser = "gichosquare_lan";
        /// <summary>
        /// Name of the MySQL user-level lock. MySQL ties such a lock to the session that took it
        /// and frees it when that session ends, so ownership is proven by comparing IS_USED_LOCK
        /// for this name with the connection's CONNECTION_ID.
        /// </summary>
        private const string LockName = "DalleTraLAN.Development.MasterReset";
        /// <summary>
        /// The single connection used for every query and command in the window. It has to stay
        /// open and remain the lock holder throughout, because each ownership check compares
        /// against its own CONNECTION_ID.
        /// </summary>
        private readonly MySqlConnection _administrator;
        /// <summary>
        /// Path of the incomplete-maintenance journal inside the provisioning folder. The file's
        /// existence is the recovery marker, its creation time is the reference for backup age
        /// checks, and every Record… method appends to it and refuses to run if it is gone.
        /// </summary>
        private readonly string _journalPath;
        /// <summary>
        /// True from a successful GET_LOCK until ReleaseAdvisoryLock runs. Because the release
        /// returns early when this is false, the lock is released at most once across Dispose,
        /// Finish and Cancel.
        /// </summary>
        private bool _lockHeld;
        /// <summary>
        /// Set only after SET PERSIST read_only = ON has run without throwing. Every later step
        /// requires it.
        /// </summary>
        private bool _readOnlyEnabled;
        /// <summary>
        /// The three completion flags are each set only after their operation's
        /// "_COMMITTED_VERIFIED" phase line is written. FinishAfterSuccessfulVerification needs at
        /// least one of them, and CancelBeforeLiveChanges refuses to run once any of them is set.
        /// </summary>
        private bool _resetCommittedAndVerified;
        private bool _restoreCommittedAndVerified;
        /// <summary>
        /// Shared by all five schema upgrades. The upgrade catch blocks also read it so they never
        /// cancel an upgrade that was already verified.
        /// </summary>
        private bool _schemaUpgradeCommittedAndVerified;
        /// <summary>
        /// Set once writes have reopened and the journal or receipt has been removed, by either
        /// Finish or Cancel. After that, Finish, Cancel and the operation methods all refuse to
        /// run.
        /// </summary>
        private bool _completed;
        /// <summary>
        /// Set by Dispose. The operation methods check it so a disposed window cannot be used
        /// again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Private, so a window can only be obtained from Begin, after every environment check has
        /// passed and the server is read-only.
        /// </summary>
        private LanServerMaintenanceWindow(MySqlConnection administrator, string journalPath)
        {
            _administrator = administrator;
            _journalPath = journalPath;
        }

        /// <summary>
        /// Each check throws before the next one runs, and nothing on the server or disk changes
        /// until the lock is taken. If a failure happens after that, the catch below releases the
        /// lock and rethrows. On success the caller owns a window whose journal exists and whose
        /// server rejects writes from ordinary accounts.
        /// </summary>
        public static LanServerMaintenanceWindow Begin(MySqlConnection administrator)
        {
            // The connection must already be open. Begin neither opens nor closes it, and the
            // window keeps using it until disposal.
            if (administrator == null || administrator.State != ConnectionState.Open)
                throw new InvalidOperationException("An open, SERVER-local maintenance connection is required.");

            // Checks the current process token for the built-in Administrators role. Under UAC, an
            // unelevated process started by an administrator does not pass this check.
            bool elevated = new System.Security.Principal.WindowsPrincipal(
                System.Security.Principal.WindowsIdentity.GetCurrent())
                .IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            if (!elevated)
                throw new InvalidOperationException("Maintenance requires an elevated Windows administrator process.");

            // Everything on disk that the window uses is derived from this folder under
            // CommonApplicationData: the provisioning flag, the expected data directory, the
            // journal and the finalization receipt.
            string provisioningRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "DalleTraLAN_DEV_MYSQL");
            // Only the existence of provisioning.complete is checked; its contents are not read.
            if (!File.Exists(Path.Combine(provisioningRoot, "provisioning.complete")))
                throw new InvalidOperationException("This is not the provisioned isolated LAN SERVER.");

            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(administrator.ConnectionString);
            if (!string.Equals(builder.Server, "127.0.0.1", StringComparison.Ordinal) ||
                builder.Port != 3306U || !string.Equals(administrator.Database, ExpectedSchema, StringComparison.Ordinal))
                throw new InvalidOperationException("Maintenance requires the isolated local MySQL database.");

            string datadir = Convert.ToString(Scalar(administrator, "SELECT @@GLOBAL.datadir")) ?? "";
            string expectedDataDir = Path.Combine(provisioningRoot, "Data");
            // SameWindowsPath absorbs slash direction, trailing separators and letter case, so a
            // datadir reported with forward slashes and a trailing slash still matches.
            if (!SameWindowsPath(datadir, expectedDataDir))
                throw new InvalidOperationException("Unexpected MySQL data directory. Maintenance refused.");
            // CURRENT_USER returns the account the server authenticated, in the form user@host.
            // Only a "root@" prefix, compared case-insensitively, passes: "root@localhost" is
            // accepted and "admin@localhost" is refused.
            if (!(Convert.ToString(Scalar(administrator, "SELECT CURRENT_USER()")) ?? "")
                .StartsWith("root@", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Only the isolated SERVER administrator may coordinate maintenance.");
            // Adds two counts: mysql.user rows giving the application account Super_priv='Y', and
            // mysql.global_grants rows giving it CONNECTION_ADMIN. For example, an account with
            // only CONNECTION_ADMIN gives 0 + 1 = 1 and stops Begin.
            long applicationPrivileges = Convert.ToInt64(Scalar(administrator,
                @"SELECT (SELECT COUNT(*) FROM mysql.user 
                          WHERE User='" + ApplicationUser + @"' AND Super_priv='Y')
                       + (SELECT COUNT(*) FROM mysql.global_grants 
                          WHERE USER='" + ApplicationUser + @"' AND PRIV='CONNECTION_ADMIN')"));
            if (applicationPrivileges != 0L)
                throw new InvalidOperationException("The LAN application account can bypass read_only. Maintenance refused.");
            // Both values must be 0 before a window starts. A server that is already read-only may
            // still be holding the state of an earlier window, and SET PERSIST keeps that state
            // across restarts, so Begin refuses rather than take it over.
            long readOnly = Convert.ToInt64(Scalar(administrator, "SELECT @@GLOBAL.read_only"));
            long superReadOnly = Convert.ToInt64(Scalar(administrator, "SELECT @@GLOBAL.super_read_only"));
            if (readOnly != 0L || superReadOnly != 0L)
                throw new InvalidOperationException("SERVER is already read-only. Inspect the previous maintenance state; do not override it.");

            // The finalization receipt is the journal after FinishAfterSuccessfulVerification
            // renames it just before reopening writes. If it still exists, an earlier finish did
            // not end cleanly.
            string markerPath = Path.Combine(provisioningRoot, "lan-maintenance-finalization-ready.marker");
            if (File.Exists(markerPath)) throw new InvalidOperationException("A previous maintenance finalization receipt exists. Supervised recovery must finish before another Master Reset or Safe Restore can begin.");

            string journalPath = Path.Combine(provisioningRoot, "lan-maintenance-incomplete.marker");
            LanServerMaintenanceWindow window = new LanServerMaintenanceWindow(administrator, journalPath);
            // These two flags record how far Begin got, so the catch knows whether the journal can
            // be removed.
            bool journalWasCreated = false;
            bool readOnlyWasAttempted = false;
            try
            {
                // GET_LOCK with a zero timeout answers at once: 1 when this session gets the lock,
                // 0 when another session holds it. The lock is taken before the journal is written
                // so that two sessions cannot both create or use one.
                long acquired = Convert.ToInt64(Scalar(administrator,
                    "SELECT GET_LOCK('" + LockName + "', 0)"));
                if (acquired != 1L)
                    throw new InvalidOperationException("Another LAN maintenance session is active.");
                // Set right away so that any later failure in this try releases the lock in the
                // catch.
                window._lockHeld = true;

                // FileMode.CreateNew throws if the journal already exists. A journal left behind
                // by an earlier failed window therefore blocks new windows until recovery removes
                // it.
                using (FileStream stream = new FileStream(
                    journalPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // The header plus the CreatedUTC line give exactly two lines. The schema
                    // upgrades rely on a count of two to prove nothing has been recorded yet in
                    // this window.
                    writer.WriteLine("DalleTraLAN-Maintenance-Incomplete-v1");
                    writer.WriteLine("CreatedUTC=" + DateTime.UtcNow.ToString("O"));
                    writer.Flush();
                    // Flush(true) asks the operating system to write through to disk, so the
                    // marker survives a crash before read-only is switched on.
                    stream.Flush(true);
                }
                journalWasCreated = true;
                // From this point the catch keeps the journal, because SET PERSIST may already
                // have changed the server, and the journal is the evidence recovery needs.
                readOnlyWasAttempted = true;

                // Only become read-only after the recovery marker and lock exist.
                using (MySqlCommand command = new MySqlCommand("SET PERSIST read_only = ON", administrator))
                {
                    // Gives this statement 60 seconds rather than Scalar's 30. SET PERSIST also
                    // stores the value so it survives a server restart.
                    command.CommandTimeout = 60;
                    command.ExecuteNonQuery();
                }
                window._readOnlyEnabled = true;

                // The expected result is read_only = 1 with super_read_only = 0. Ordinary accounts
                // are blocked, while the root session, which holds SUPER, can still run the reset,
                // restore or DDL.
                long confirmedReadOnly = Convert.ToInt64(Scalar(administrator, "SELECT @@GLOBAL.read_only"));
                long confirmedSuperReadOnly = Convert.ToInt64(Scalar(administrator, "SELECT @@GLOBAL.super_read_only"));
                if (confirmedReadOnly != 1L || confirmedSuperReadOnly != 0L)
                    throw new InvalidOperationException("SERVER did not enter the required maintenance mode.");
                // The window returns with the lock held, the journal on disk and the server
                // read-only. Only Finish or Cancel turn writes back on, and Dispose does not.
                return window;
            }
            catch
            {
                // The journal is deleted only when it was created and read-only was never
                // attempted. Deletion errors are swallowed so that the original exception is the
                // one rethrown.
                if (journalWasCreated && !readOnlyWasAttempted)
                {
                    try { File.Delete(journalPath); }
                    catch { }
                }
                // The lock is released on every failure so another attempt can start later. Any
                // read-only state already set stays, and the next Begin then refuses because
                // read_only is not 0.
                window.ReleaseAdvisoryLock();
                throw;
            }
        }

        /// <summary>
        /// Runs a full Master Reset inside one window: safety backup, backup validation, reset,
        /// then reopening of writes. It returns the backup path.
        /// </summary>
        internal static string ExecuteMasterResetWithSafetyBackup(
            MySqlConnection administrator,
            MasterResetClearOptions options = MasterResetClearOptions.None)
        {
            // Masks out the three known flags, and any bit left over is unknown. For example,
            // Inventory | Suppliers leaves 0 and passes, while any other bit fails before a window
            // is opened.
            if ((options & ~(MasterResetClearOptions.Inventory | MasterResetClearOptions.ProductsAndServices | MasterResetClearOptions.Suppliers)) != 0)
                throw new ArgumentOutOfRangeException(
                    "options",
                    "Unrecognized Master Reset clearing options.");

            // The using block makes Dispose release the lock on every exit. Dispose never reopens
            // writes, so a failed reset leaves the server read-only.
            using (LanServerMaintenanceWindow window = Begin(administrator))
            {
                string backupPath;
                try
                {
                    // The backup is taken after the window opens, so it captures data while other
                    // writers are already blocked. A false result or an empty path stops the reset
                    // with the helper's last error.
                    if (!DatabaseHelper.CreateBackup("BeforeMasterReset", out backupPath) || string.IsNullOrWhiteSpace(backupPath))
                        throw new InvalidOperationException("Master Reset stopped: safety backup failed. " + DatabaseHelper.LastBackupError);
                    string validationError;
                    if (!DatabaseHelper.ValidateBackupDatabase(backupPath, out validationError))
                        throw new InvalidOperationException("Master Reset stopped: safety backup verification failed. " + validationError);
                }
                catch (Exception ex)
                {
                    // Only backup failures are cancelled here. No live data has changed and no
                    // may-have-started phase has been written, so the server can go back to
                    // writable. If the cancel fails too, both exceptions are wrapped together.
                    try { window.CancelBeforeLiveChanges(); }
                    catch (Exception cleanupEx)
                    {
                        throw new InvalidOperationException(
                            "Master Reset safety backup failed, and maintenance could not be safely cancelled. Supervised recovery is required.",
                            new AggregateException(ex, cleanupEx));
                    }
                    // Rethrows the original exception once the cancel has succeeded.
                    throw;
                }
                // Failures from this call on are not caught here. The window is disposed with
                // read-only still on and the journal in place, which leaves the server for
                // supervised recovery.
                window.ResetBusinessDataAfterVerifiedBackup(backupPath, options);
                window.FinishAfterSuccessfulVerification();
                return backupPath;
            }
        }

        /// <summary>
        /// Moves the exact 20-table legacy schema to 21 tables by adding SalePayments. A
        /// fingerprint of the legacy business data must be unchanged afterwards.
        /// </summary>
        internal static string ExecuteSalePaymentsSchemaUpgradeWithSafetyBackup(MySqlConnection administrator)
        {
            using (LanServerMaintenanceWindow window = Begin(administrator))
            {
                // Becomes true just before DDL runs. The catch uses it, together with the journal,
                // to decide whether writes may be turned back on.
                bool ddlMayHaveStarted = false;
                try
                {
                    string backupPath;
                    // This path does not call ValidateBackupDatabase itself.
                    // RecordSchemaUpgradeStartAfterVerifiedBackup validates the backup before
                    // anything is recorded.
                    if (!DatabaseHelper.CreateBackup("BeforeSchemaUpgrade", out backupPath) || string.IsNullOrWhiteSpace(backupPath))
                        throw new InvalidOperationException(
                            "Schema upgrade stopped: a verified pre-upgrade backup could not be created. " +
                            DatabaseHelper.LastBackupError);

                    // Checks lock ownership, backup name and age, the 20-table structure and the
                    // two-line journal. It then appends the backup reference, the original
                    // fingerprint and the may-have-started phase, and returns that fingerprint.
                    string originalFingerprint = window.RecordSchemaUpgradeStartAfterVerifiedBackup(backupPath);

                    // Only after the dedicated backup has been verified and the
                    // upgrade/rollback journal evidence has been written.
                    ddlMayHaveStarted = true;
                    MySqlDatabaseInitializer.CreateSalePaymentsTable(administrator);
                    // Requires 21 tables, an InnoDB SalePayments with exactly the expected
                    // columns, its SaleId index and foreign key, and no rows.
                    VerifySalePaymentsTableAfterUpgrade(administrator);

                    // Recomputes the legacy fingerprint. Any difference from the value taken
                    // before the DDL fails the upgrade, and the server stays read-only because the
                    // journal already records that the upgrade may have started.
                    string newFingerprint = LanServerSafeRestorePromotion.ComputeLegacyBusinessDataFingerprint(administrator);
                    if (!string.Equals(originalFingerprint, newFingerprint, StringComparison.Ordinal))
                        throw new InvalidDataException("Schema upgrade verification failed: original business data no longer matches the pre-upgrade fingerprint.");

                    // The committed phase is written before the flag and before Finish, so the
                    // journal shows the commit even if reopening writes then fails.
                    window.RecordMaintenancePhase("SCHEMA_UPGRADE_COMMITTED_VERIFIED");
                    window._schemaUpgradeCommittedAndVerified = true;
                    window.FinishAfterSuccessfulVerification();
                    return backupPath;
                }
                catch (Exception ex)
                {
                    // The upgrade counts as uncertain if DDL may have run or if the journal holds
                    // this upgrade's may-have-started line. For example, if recording threw after
                    // that line was appended, the flag is still false but the line is present, so
                    // the server stays read-only.
                    bool txUncertain = ddlMayHaveStarted;
                    // If the journal cannot be read, the catch below marks the state uncertain
                    // rather than risk reopening writes.
                    try
                    {
                        txUncertain = txUncertain ||
                            (File.Exists(window._journalPath) &&
                             Array.Exists(File.ReadAllLines(window._journalPath),
                                 line => line == "Phase=SCHEMA_UPGRADE_MAY_HAVE_STARTED"));
                    }
                    catch { txUncertain = true; }

                    // Never leave the database permanently read-only when no
                    // schema mutation has been journally recorded.
                    // Once DDL may have started, do NOT restore write access here.
                    if (!txUncertain && !window._schemaUpgradeCommittedAndVerified)
                    {
                        try { window.CancelBeforeLiveChanges(); }
                        catch (Exception cleanupEx)
                        {
                            throw new InvalidOperationException(
                                "Schema upgrade failed before DDL, but protected maintenance could not be cancelled. Supervised SERVER recovery is required.",
                                new AggregateException(ex, cleanupEx));
                        }
                    }
                    // Rethrows in every case. When the state is uncertain, only Dispose runs
                    // afterwards, so the lock is freed while read-only and the journal stay.
                    throw;
                }
            }
        }

        /// <summary>
        /// Moves the 26-table schema to 27 tables by creating PendingJobs. It follows the same
        /// journal, fingerprint and uncertainty pattern as the other upgrades, keyed to its own
        /// phase names.
        /// </summary>
        internal static string ExecutePendingJobsSchemaUpgradeWithSafetyBackup(
            MySqlConnection administrator)
        {
            using (LanServerMaintenanceWindow window = Begin(administrator))
            {
                bool ddlMayHaveStarted = false;
                try
                {
                    // Confirms the starting 26-table structure before any backup is made. If this
                    // check throws, the catch cancels and writes reopen.
                    PendingOrderSchemaDefinition.Verify26Tables(administrator, false, false);

                    string backupPath;
                    string validationError;
                    // One check covers creation, the path and validation. The message includes
                    // only the helper's LastBackupError, not validationError.
                    if (!DatabaseHelper.CreateBackup("BeforeSchemaUpgrade", out backupPath) ||
                        string.IsNullOrWhiteSpace(backupPath) ||
                        !DatabaseHelper.ValidateBackupDatabase(backupPath, out validationError))
                    {
                        throw new InvalidOperationException(
                            "Pending Jobs upgrade stopped: verified safety backup unavailable. " +
                            DatabaseHelper.LastBackupError);
                    }
                    // Ties the backup to this window. The journal must still hold only its two
                    // header lines, and the backup's last write must be no earlier than two
                    // seconds before the journal was created. With a journal created at 09:00:10
                    // UTC, a backup written at 09:00:08.5 passes and one at 09:00:07.9 fails.
                    if (File.ReadAllLines(window._journalPath).Length != 2 ||
                        File.GetLastWriteTimeUtc(backupPath) <
                            File.GetCreationTimeUtc(window._journalPath).AddSeconds(-2))
                    {
                        throw new InvalidDataException(
                            "The Pending Jobs safety backup does not belong to this maintenance session.");
                    }

                    // The fingerprint is taken before anything is recorded so the journal holds
                    // the pre-DDL value.
                    string originalFingerprint =
                        LanServerSafeRestorePromotion.ComputePrePendingJobsUpgradeFingerprint(
                            administrator);
                    // The journal order is backup reference, original fingerprint, then the
                    // may-have-started phase. The phase is written last, immediately before the
                    // DDL.
                    window.RecordMaintenanceBackupReference(backupPath);
                    window.RecordMaintenancePhase(
                        "ORIGINAL_LIVE_SHA256=" + originalFingerprint);
                    window.RecordMaintenancePhase(
                        "PENDING_JOBS_SCHEMA_UPGRADE_MAY_HAVE_STARTED");

                    // MySQL commits CREATE TABLE implicitly and it cannot be rolled back. From
                    // here a failure keeps the server read-only.
                    ddlMayHaveStarted = true;
                    using (MySqlCommand command = new MySqlCommand(@"CREATE TABLE PendingJobs
(
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,

    Title VARCHAR(200) NOT NULL,

    Description TEXT NOT NULL,

    Priority VARCHAR(10) NOT NULL DEFAULT 'Normal',

    CreatedByUserId INT NOT NULL,

    CreatedAt DATETIME(6) NOT NULL
        DEFAULT CURRENT_TIMESTAMP(6),

    UpdatedAt DATETIME(6) NOT NULL
        DEFAULT CURRENT_TIMESTAMP(6),

    NotesJson JSON NOT NULL,

    INDEX IX_PendingJobs_PriorityUpdated
        (Priority, UpdatedAt),

    CONSTRAINT FK_PendingJobs_CreatedBy
        FOREIGN KEY (CreatedByUserId)
        REFERENCES Users(Id),

    CONSTRAINT CHK_PendingJobs_Priority
        CHECK (Priority IN ('Low', 'Normal', 'High')),

    CONSTRAINT CHK_PendingJobs_Title
        CHECK (CHAR_LENGTH(TRIM(Title)) > 0)

) ENGINE=InnoDB;", administrator))
                    {
                        command.ExecuteNonQuery();
                    }

                    // Confirms the resulting 27-table structure, including the new table.
                    PendingOrderSchemaDefinition.Verify27Tables(administrator, true);

                    string newOriginalFingerprint =
                        LanServerSafeRestorePromotion.ComputePrePendingJobsUpgradeFingerprint(
                            administrator);
                    // The fingerprint of the pre-upgrade data must match exactly. The new empty
                    // table must not have disturbed any existing table.
                    if (!string.Equals(originalFingerprint, newOriginalFingerprint, StringComparison.Ordinal))
                        throw new InvalidDataException(
                            "Pending Jobs upgrade verification failed: the original 26 tables changed.");

                    window.RecordMaintenancePhase(
                        "PENDING_JOBS_SCHEMA_UPGRADE_COMMITTED_VERIFIED");
                    window._schemaUpgradeCommittedAndVerified = true;
                    window.FinishAfterSuccessfulVerification();
                    return backupPath;
                }
                catch (Exception ex)
                {
                    // Same decision as in the other upgrades, based on this upgrade's PENDING_JOBS
                    // may-have-started line.
                    bool txUncertain = ddlMayHaveStarted;
                    try
                    {
                        txUncertain = txUncertain ||
                            (File.Exists(window._journalPath) &&
                             Array.Exists(File.ReadAllLines(window._journalPath),
                                 line => line == "Phase=PENDING_JOBS_SCHEMA_UPGRADE_MAY_HAVE_STARTED"));
                    }
                    catch { txUncertain = true; }
                    // Writes reopen only when no DDL can have run and nothing was committed.
                    // Otherwise the server stays protected.
                    if (!txUncertain && !window._schemaUpgradeCommittedAndVerified)
                    {
                        try { window.CancelBeforeLiveChanges(); }
                        catch (Exception cleanupEx)
                        {
                            throw new InvalidOperationException(
                                "Protected maintenance could not be cancelled. Supervised SERVER recovery is required.",
                                new AggregateException(ex, cleanupEx));
                        }
                    }
                    // Rethrows in every case. Dispose then releases the lock.
                    throw;
                }
            }
        }

        /// <summary>
        /// Moves the 25-table schema to 26 tables by creating OtherIncome. The structure follows
        /// the same backup, journal, DDL, verify and fingerprint order as the other upgrades.
        /// </summary>
        internal static string ExecuteOtherIncomeSchemaUpgradeWithSafetyBackup(
            MySqlConnection administrator)
        {
            using (LanServerMaintenanceWindow window = Begin(administrator))
            {
                bool ddlMayHaveStarted = false;
                try
                {
                    // Confirms the starting 25-table structure before any backup is made.
                    PendingOrderSchemaDefinition.Verify25Tables(
                        administrator, false, false, false);

                    string backupPath;
                    string validationError;
                    if (!DatabaseHelper.CreateBackup("BeforeSchemaUpgrade", out backupPath) ||
                        string.IsNullOrWhiteSpace(backupPath) ||
                        !DatabaseHelper.ValidateBackupDatabase(backupPath, out validationError))
                    {
                        throw new InvalidOperationException(
                            "Other Income upgrade stopped: verified safety backup unavailable. " +
                            DatabaseHelper.LastBackupError);
                    }
                    // The two-line journal and the two-second backup age rule, as in the
                    // PendingJobs upgrade.
                    if (File.ReadAllLines(window._journalPath).Length != 2 ||
                        File.GetLastWriteTimeUtc(backupPath) <
                            File.GetCreationTimeUtc(window._journalPath).AddSeconds(-2))
                    {
                        throw new InvalidDataException(
                            "The Other Income safety backup does not belong to this maintenance session.");
                    }

                    // The fingerprint is taken before any journal writes.
                    string originalFingerprint =
                        LanServerSafeRestorePromotion.ComputePreOtherIncomeUpgradeFingerprint(
                            administrator);
                    window.RecordMaintenanceBackupReference(backupPath);
                    window.RecordMaintenancePhase(
                        "ORIGINAL_LIVE_SHA256=" + originalFingerprint);
                    window.RecordMaintenancePhase(
                        "OTHER_INCOME_SCHEMA_UPGRADE_MAY_HAVE_STARTED");

                    // Set just before CREATE TABLE, which MySQL commits implicitly.
                    ddlMayHaveStarted = true;
                    // The VoidDetails check ties the four void columns together. Either none are
                    // set and IsVoided is 0, or all are set with IsVoided 1 and a reason that is
                    // not blank. For example, IsVoided = 1 with VoidReason '  ' fails because the
                    // trimmed length is 0.
                    using (MySqlCommand command = new MySqlCommand(@"CREATE TABLE OtherIncome
(
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,

    IncomeDate DATETIME NOT NULL,

    Category VARCHAR(100) NOT NULL,

    Description VARCHAR(500) NOT NULL,

    Amount DECIMAL(18,2) NOT NULL,

    PaymentMethod VARCHAR(50) NOT NULL,

    Reference VARCHAR(255) NULL,

    Notes VARCHAR(1000) NOT NULL DEFAULT '',

    RecordedByUserId INT NOT NULL,

    CreatedAt DATETIME(6) NOT NULL
        DEFAULT CURRENT_TIMESTAMP(6),

    IsVoided TINYINT(1) NOT NULL DEFAULT 0,

    VoidedAt DATETIME(6) NULL,

    VoidedByUserId INT NULL,

    VoidReason VARCHAR(500) NULL,

    INDEX IX_OtherIncome_DatePayment
        (IncomeDate, PaymentMethod),

    CONSTRAINT FK_OtherIncome_RecordedBy
        FOREIGN KEY (RecordedByUserId)
        REFERENCES Users(Id),

    CONSTRAINT FK_OtherIncome_VoidedBy
        FOREIGN KEY (VoidedByUserId)
        REFERENCES Users(Id),

    CONSTRAINT CHK_OtherIncome_Amount
        CHECK (Amount > 0),

    CONSTRAINT CHK_OtherIncome_IsVoided
        CHECK (IsVoided IN (0, 1)),

    CONSTRAINT CHK_OtherIncome_VoidDetails
        CHECK (
            (IsVoided = 0
                AND VoidedAt IS NULL
                AND VoidedByUserId IS NULL
                AND VoidReason IS NULL)
            OR
            (IsVoided = 1
                AND VoidedAt IS NOT NULL
                AND VoidedByUserId IS NOT NULL
                AND VoidReason IS NOT NULL
                AND CHAR_LENGTH(TRIM(VoidReason)) > 0
            )
        )

) ENGINE=InnoDB;", administrator))
                    {
                        command.ExecuteNonQuery();
                    }

                    // Confirms the resulting 26-table structure with the new table present.
                    PendingOrderSchemaDefinition.Verify26Tables(
                        administrator, true, false);

                    string newOriginalFingerprint =
                        LanServerSafeRestorePromotion.ComputePreOtherIncomeUpgradeFingerprint(
                            administrator);
                    // Any change in the original 25 tables fails the upgrade and keeps the server
                    // read-only.
                    if (!string.Equals(originalFingerprint, newOriginalFingerprint,
                            StringComparison.Ordinal))
                        throw new InvalidDataException(
                            "Other Income upgrade verification failed: the original 25 tables changed.");

                    window.RecordMaintenancePhase(
                        "OTHER_INCOME_SCHEMA_UPGRADE_COMMITTED_VERIFIED");
                    window._schemaUpgradeCommittedAndVerified = true;
                    window.FinishAfterSuccessfulVerification();
                    return backupPath;
                }
                catch (Exception ex)
                {
                    // Uncertain if DDL may have run, if the journal holds the OTHER_INCOME
                    // may-have-started line, or if the journal cannot be read.
                    bool txUncertain = ddlMayHaveStarted;
                    try
                    {
                        txUncertain = txUncertain ||
                            (File.Exists(window._journalPath) &&
                             Array.Exists(File.ReadAllLines(window._journalPath),
                                 line => line ==
                                     "Phase=OTHER_INCOME_SCHEMA_UPGRADE_MAY_HAVE_STARTED"));
                    }
                    catch { txUncertain = true; }
                    // Cancel runs only when no DDL can have started and nothing was verified.
                    if (!txUncertain && !window._schemaUpgradeCommittedAndVerified)
                    {
                        try { window.CancelBeforeLiveChanges(); }
                        catch (Exception cleanupEx)
                        {
                            throw new InvalidOperationException(
                                "Protected maintenance could not be cancelled. Supervised SERVER recovery is required.",
                                new AggregateException(ex, cleanupEx));
                        }
                    }
                    // Rethrows in every case.
                    throw;
                }
            }
        }

        /// <summary>
        /// Moves the 23-table schema to 25 tables by creating the pending order tables.
        /// </summary>
        internal static string ExecutePendingOrdersSchemaUpgradeWithSafetyBackup(
            MySqlConnection administrator)
        {
            using (LanServerMaintenanceWindow window = Begin(administrator))
            {
                bool ddlMayHaveStarted = false;
                try
                {
                    // Confirms the 23-table structure left by the deposit upgrade before any
                    // backup is made.
                    CustomerDepositSchemaUpgrade.VerifyNew23Tables(administrator, false);

                    string backupPath;
                    string validationError;
                    if (!DatabaseHelper.CreateBackup("BeforeSchemaUpgrade", out backupPath) ||
                        string.IsNullOrWhiteSpace(backupPath) ||
                        !DatabaseHelper.ValidateBackupDatabase(backupPath, out validationError))
                    {
                        throw new InvalidOperationException(
                            "Pending Orders upgrade stopped: verified safety backup unavailable. " +
                            DatabaseHelper.LastBackupError);
                    }
                    // The two-line journal and the two-second backup age rule, as in the other
                    // upgrades.
                    if (File.ReadAllLines(window._journalPath).Length != 2 ||
                        File.GetLastWriteTimeUtc(backupPath) <
                            File.GetCreationTimeUtc(window._journalPath).AddSeconds(-2))
                    {
                        throw new InvalidDataException(
                            "The Pending Orders backup/journal does not belong to this maintenance session.");
                    }

                    // Pre-DDL fingerprint, recorded in the journal just below.
                    string originalFingerprint =
                        LanServerSafeRestorePromotion.ComputePrePendingOrderUpgradeFingerprint(
                            administrator);
                    window.RecordMaintenanceBackupReference(backupPath);
                    window.RecordMaintenancePhase(
                        "ORIGINAL_LIVE_SHA256=" + originalFingerprint);
                    window.RecordMaintenancePhase(
                        "PENDING_ORDER_SCHEMA_UPGRADE_MAY_HAVE_STARTED");

                    // Set just before the tables are created.
                    ddlMayHaveStarted = true;
                    // Table creation comes from PendingOrderSchemaDefinition. The checks that
                    // follow confirm 25 tables.
                    PendingOrderSchemaDefinition.CreateTablesDuringProtectedUpgrade(
                        administrator);
                    PendingOrderSchemaDefinition.Verify25Tables(
                        administrator, true, false, false);

                    string newOriginalFingerprint =
                        LanServerSafeRestorePromotion.ComputePrePendingOrderUpgradeFingerprint(
                            administrator);
                    // The original 23 tables must fingerprint the same as before the DDL.
                    if (!string.Equals(originalFingerprint, newOriginalFingerprint,
                            StringComparison.Ordinal))
                        throw new InvalidDataException(
                            "Pending Orders upgrade verification failed: the original 23 tables changed.");

                    window.RecordMaintenancePhase(
                        "PENDING_ORDER_SCHEMA_UPGRADE_COMMITTED_VERIFIED");
                    window._schemaUpgradeCommittedAndVerified = true;
                    window.FinishAfterSuccessfulVerification();
                    return backupPath;
                }
                catch (Exception ex)
                {
                    // Uncertain if DDL may have run, if the journal holds the PENDING_ORDER
                    // may-have-started line, or if the journal cannot be read.
                    bool txUncertain = ddlMayHaveStarted;
                    try
                    {
                        txUncertain = txUncertain ||
                            (File.Exists(window._journalPath) &&
                             Array.Exists(File.ReadAllLines(window._journalPath),
                                 line => line ==
                                     "Phase=PENDING_ORDER_SCHEMA_UPGRADE_MAY_HAVE_STARTED"));
                    }
                    catch { txUncertain = true; }
                    // Cancel runs only when no DDL can have started and nothing was verified.
                    if (!txUncertain && !window._schemaUpgradeCommittedAndVerified)
                    {
                        try { window.CancelBeforeLiveChanges(); }
                        catch (Exception cleanupEx)
                        {
                            throw new InvalidOperationException(
                                "Pending Orders upgrade failed before DDL, but protected maintenance could not be cancelled. Supervised SERVER recovery is required.",
                                new AggregateException(ex, cleanupEx));
                        }
                    }
                    // Rethrows in every case.
                    throw;
                }
            }
        }

        /// <summary>
        /// Moves the original 21-table schema, which includes SalePayments, to 23 tables by
        /// creating the deposit tables.
        /// </summary>
        internal static string ExecuteCustomerDepositsSchemaUpgradeWithSafetyBackup(
            MySqlConnection administrator)
        {
            using (LanServerMaintenanceWindow window = Begin(administrator))
            {
                bool ddlMayHaveStarted = false;
                try
                {
                    // Confirms the original 21 tables before any backup is made.
                    CustomerDepositSchemaUpgrade.VerifyOriginal21Tables(administrator);

                    string backupPath;
                    string validationError;
                    if (!DatabaseHelper.CreateBackup("BeforeSchemaUpgrade", out backupPath) ||
                        string.IsNullOrWhiteSpace(backupPath) ||
                        !DatabaseHelper.ValidateBackupDatabase(backupPath, out validationError))
                    {
                        throw new InvalidOperationException(
                            "Deposit schema upgrade stopped: verified safety backup unavailable. " +
                            DatabaseHelper.LastBackupError);
                    }
                    // The two-line journal and the two-second backup age rule, as in the other
                    // upgrades.
                    if (File.ReadAllLines(window._journalPath).Length != 2 ||
                        File.GetLastWriteTimeUtc(backupPath) <
                            File.GetCreationTimeUtc(window._journalPath).AddSeconds(-2))
                    {
                        throw new InvalidDataException(
                            "The backup/journal does not belong to this maintenance session.");
                    }

                    // Fingerprint of the existing business records, taken before DDL.
                    string originalFingerprint =
                        LanServerSafeRestorePromotion.ComputePreDepositUpgradeFingerprint(administrator);
                    window.RecordMaintenanceBackupReference(backupPath);
                    window.RecordMaintenancePhase("ORIGINAL_LIVE_SHA256=" + originalFingerprint);
                    window.RecordMaintenancePhase("DEPOSIT_SCHEMA_UPGRADE_MAY_HAVE_STARTED");

                    // Set just before the deposit tables are created.
                    ddlMayHaveStarted = true;
                    CustomerDepositSchemaUpgrade.CreateTables(administrator);
                    // Passing true here checks the new structure after creation.
                    CustomerDepositSchemaUpgrade.VerifyNew23Tables(administrator, true);
                    string newOriginalFingerprint =
                        LanServerSafeRestorePromotion.ComputePreDepositUpgradeFingerprint(administrator);
                    // A mismatch means existing records changed, so the upgrade fails and the
                    // server stays protected.
                    if (!string.Equals(originalFingerprint, newOriginalFingerprint, StringComparison.Ordinal))
                        throw new InvalidDataException(
                            "Existing business records changed during deposit schema upgrade.");

                    window.RecordMaintenancePhase("DEPOSIT_SCHEMA_UPGRADE_COMMITTED_VERIFIED");
                    window._schemaUpgradeCommittedAndVerified = true;
                    window.FinishAfterSuccessfulVerification();
                    return backupPath;
                }
                catch (Exception ex)
                {
                    // Uncertain if DDL may have run, if the journal holds the DEPOSIT
                    // may-have-started line, or if the journal cannot be read.
                    bool txUncertain = ddlMayHaveStarted;
                    try
                    {
                        txUncertain = txUncertain ||
                            (File.Exists(window._journalPath) &&
                             Array.Exists(File.ReadAllLines(window._journalPath),
                                 line => line == "Phase=DEPOSIT_SCHEMA_UPGRADE_MAY_HAVE_STARTED"));
                    }
                    catch { txUncertain = true; }
                    // Cancel runs only when no DDL can have started and nothing was verified.
                    if (!txUncertain && !window._schemaUpgradeCommittedAndVerified)
                    {
                        try { window.CancelBeforeLiveChanges(); }
                        catch (Exception cleanupEx)
                        {
                            throw new InvalidOperationException(
                                "Deposit upgrade failed before DDL, but maintenance could not be cancelled. Supervised SERVER recovery is required.",
                                new AggregateException(ex, cleanupEx));
                        }
                    }
                    // Rethrows in every case.
                    throw;
                }
            }
        }

        /// <summary>
        /// Empties business tables inside a live window after re-checking the backup and the server
        /// mode. The tables included depend on the table count and the option flags. The journal
        /// records backup, options and fingerprints before any delete, and the reset counts as done
        /// only when the final fingerprint equals the expected one.
        /// </summary>
        internal void ResetBusinessDataAfterVerifiedBackup(
            string backupPath,
            MasterResetClearOptions options = MasterResetClearOptions.None)
        {
            // Requires a live window: not disposed, not completed, lock held and read-only set.
            if (_disposed || _completed || !_lockHeld || !_readOnlyEnabled)
                throw new InvalidOperationException("An active privileged maintenance window is required.");
            if (!File.Exists(_journalPath))
                throw new InvalidOperationException("The required maintenance recovery marker is missing.");
            // Only a file whose name carries the BeforeMasterReset prefix is accepted, so a backup
            // made for a restore or an upgrade cannot stand in for it.
            if (string.IsNullOrWhiteSpace(backupPath) ||
                !Path.GetFileName(backupPath).StartsWith(
                    "DalleTraLAN_MySQL_BeforeMasterReset_",
                    StringComparison.OrdinalIgnoreCase) ||
                !File.Exists(backupPath))
                throw new InvalidOperationException("A newly created Master Reset safety backup is required.");
            // The backup must have been written no earlier than two seconds before this window's
            // journal was created. This rules out older backups.
            if (File.GetLastWriteTimeUtc(backupPath) <
                File.GetCreationTimeUtc(_journalPath).AddSeconds(-2))
                throw new InvalidOperationException("The backup predates the maintenance window; reset refused.");
            string backupError;
            // The backup is validated again, because it may have changed since the caller checked
            // it.
            if (!DatabaseHelper.ValidateBackupDatabase(backupPath, out backupError))
                throw new InvalidOperationException("Safety backup verification failed: " + backupError);
            // Re-reads the server mode immediately before deciding which tables to clear.
            if (Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.read_only")) != 1L ||
                Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.super_read_only")) != 0L)
                throw new InvalidOperationException("The required MySQL maintenance mode is not active.");

            // Counts base tables in the schema, which is written here as a literal.
            long businessTableCount;
            using (MySqlCommand schemaCount = new MySqlCommand(
                "SELECT COUNT(*) FROM information_schema.TABLES " +
                "WHERE TABLE_SCHEMA = 'dalletra_lan_dev' AND TABLE_TYPE = 'BASE TABLE'",
                _administrator))
                businessTableCount = Convert.ToInt64(schemaCount.ExecuteScalar());
            bool includesCustomerDeposits;
            bool includesPendingOrders;
            bool includesOtherIncome;
            bool includesPendingJobs;
            // The count selects the optional table groups. 21 means base tables only, 23 adds
            // deposits, 25 adds pending orders, 26 adds other income and 27 adds pending jobs.
            // Each count is also checked against its exact structure.
            if (businessTableCount == 21L)
            {
                CustomerDepositSchemaUpgrade.VerifyOriginal21TablesForRecovery(_administrator);
                includesCustomerDeposits = false;
                includesPendingOrders = false;
                includesOtherIncome = false;
                includesPendingJobs = false;
            }
            else if (businessTableCount == 23L)
            {
                CustomerDepositSchemaUpgrade.VerifyNew23TablesForRecovery(
                    _administrator, false);
                includesCustomerDeposits = true;
                includesPendingOrders = false;
                includesOtherIncome = false;
                includesPendingJobs = false;
            }
            else if (businessTableCount == 25L)
            {
                PendingOrderSchemaDefinition.Verify25Tables(
                    _administrator, false, false, false);
                includesCustomerDeposits = true;
                includesPendingOrders = true;
                includesOtherIncome = false;
                includesPendingJobs = false;
            }
            else if (businessTableCount == 26L)
            {
                PendingOrderSchemaDefinition.Verify26Tables(_administrator, false, false);
                includesCustomerDeposits = true;
                includesPendingOrders = true;
                includesOtherIncome = true;
                includesPendingJobs = false;
            }
            else if (businessTableCount == 27L)
            {
                PendingOrderSchemaDefinition.Verify27Tables(_administrator, false);
                includesCustomerDeposits = true;
                includesPendingOrders = true;
                includesOtherIncome = true;
                includesPendingJobs = true;
            }
            else
            {
                // Any other count, for example 22 from an unfinished upgrade, cancels the window
                // first. Nothing has been deleted or recorded yet, so writes may reopen. If the
                // cancel throws, that exception replaces this one.
                CancelBeforeLiveChanges();
                throw new InvalidDataException(
                    "Master Reset refused: unexpected or incomplete database schema.");
            }

            // Each option flag is tested on its own, so any combination of the three is allowed.
            bool clearInventoryHistory = (options & MasterResetClearOptions.Inventory) != 0;
            bool clearProductsAndServices = (options &
                MasterResetClearOptions.ProductsAndServices) != 0;
            bool clearSuppliers = (options & MasterResetClearOptions.Suppliers) != 0;

            // Deletes run in list order, so tables that reference others come first. SalePayments,
            // whose SaleId has a foreign key to Sales, is removed before Sales.
            List<string> resetTables = new List<string>
            {
                "AuditLogs", "CreditPayments", "CreditSales", "SalePayments", "SaleItems"
            };
            if (includesCustomerDeposits)
            {
                // Insert(0) reverses the order, so the list begins with
                // CustomerDepositTransactions and then CustomerDeposits.
                resetTables.Insert(0, "CustomerDeposits");
                resetTables.Insert(0, "CustomerDepositTransactions");
            }
            if (includesPendingOrders)
            {
                resetTables.Insert(0, "PendingOrders");
                resetTables.Insert(0, "PendingOrderItems");
            }
            if (includesOtherIncome)
            {
                resetTables.Insert(0, "OtherIncome");
            }
            if (includesPendingJobs)
            {
                // With 27 tables and no options, the list is PendingJobs, OtherIncome,
                // PendingOrderItems, PendingOrders, CustomerDepositTransactions, CustomerDeposits,
                // AuditLogs, CreditPayments, CreditSales, SalePayments, SaleItems, Expenses,
                // Sales, Customers, ExpenseCategories, DailyCashOpening, DailyNonCashOpening: 17
                // tables.
                resetTables.Insert(0, "PendingJobs");
            }
            if (clearInventoryHistory)
                resetTables.Add("StockMovements");
            // ProductInventory is cleared if either inventory or products are being cleared. With
            // only ProductsAndServices, it follows SaleItems, and Products and Categories follow
            // Customers.
            if (clearInventoryHistory || clearProductsAndServices)
                resetTables.Add("ProductInventory");
            if (clearInventoryHistory)
                resetTables.Add("InventoryPurchases");
            resetTables.AddRange(new[]
            {
                "Expenses", "Sales", "Customers"
            });
            if (clearProductsAndServices)
                resetTables.AddRange(new[] { "Products", "Categories" });
            if (clearInventoryHistory)
                resetTables.Add("InventoryItems");
            resetTables.AddRange(new[]
            {
                "ExpenseCategories", "DailyCashOpening", "DailyNonCashOpening"
            });
            // Suppliers is always last when selected, so it comes after every other selected
            // table.
            if (clearSuppliers)
                resetTables.Add("Suppliers");

            // Everything recovery needs is written before the first delete: the backup hash, the
            // options as an integer, and the original and expected fingerprints.
            RecordMaintenanceBackupReference(backupPath);
            RecordMaintenancePhase(
                "RESET_OPTIONS=" + ((int)options).ToString(CultureInfo.InvariantCulture));
            string originalLiveFingerprint =
                LanServerSafeRestorePromotion.ComputeFullLiveStateFingerprint(_administrator);
            RecordMaintenancePhase("ORIGINAL_LIVE_SHA256=" + originalLiveFingerprint);
            // The expected fingerprint is computed with the reset list. It is compared later with
            // a fingerprint computed without the list after the deletes, and the two must match.
            string expectedAfterResetFingerprint =
                LanServerSafeRestorePromotion.ComputeFullLiveStateFingerprint(
                    _administrator,
                    resetTables);
            RecordMaintenancePhase("RESET_EXPECTED_SHA256=" + expectedAfterResetFingerprint);
            // From this line on, a failure leaves the server read-only. The window is disposed
            // without reopening writes, and the journal shows the reset may have started.
            RecordMaintenancePhase("RESET_MAY_HAVE_STARTED");

            // All deletes and their checks run in one serializable transaction, so a failure
            // part-way rolls back every table together.
            using (MySqlTransaction transaction = _administrator.BeginTransaction(IsolationLevel.Serializable))
            {
                try
                {
                    foreach (string table in resetTables)
                    {
                        // Table names come only from the literal list above and are quoted with
                        // backticks.
                        using (MySqlCommand command = new MySqlCommand(
                            "DELETE FROM `" + table + "`", _administrator, transaction))
                        {
                            // Each DELETE may run up to 120 seconds.
                            command.CommandTimeout = 120;
                            command.ExecuteNonQuery();
                        }
                    }
                    // Counts are taken inside the same transaction before commit. Any table that
                    // is not empty aborts the whole reset.
                    foreach (string table in resetTables)
                    {
                        using (MySqlCommand verify = new MySqlCommand(
                            "SELECT COUNT(*) FROM `" + table + "`", _administrator, transaction))
                        {
                            if (Convert.ToInt64(verify.ExecuteScalar()) != 0L)
                                throw new InvalidOperationException("Master Reset verification failed for table " + table);
                        }
                    }
                    transaction.Commit();
                }
                catch
                {
                    // Errors from the rollback are swallowed so the original exception is the one
                    // the caller sees.
                    try { transaction.Rollback(); }
                    catch { }
                    throw;
                }
                // After commit, each table is counted again outside the transaction to confirm the
                // committed state.
                foreach (string table in resetTables)
                {
                    using (MySqlCommand verify = new MySqlCommand(
                        "SELECT COUNT(*) FROM `" + table + "`", _administrator))
                    {
                        if (Convert.ToInt64(verify.ExecuteScalar()) != 0L)
                            throw new InvalidOperationException("Committed Master Reset verification failed for table " + table);
                    }
                }
                // The final fingerprint must equal the expected one. This proves the tables that
                // were kept and the protected data are unchanged.
                string finalFingerprint =
                    LanServerSafeRestorePromotion.ComputeFullLiveStateFingerprint(
                        _administrator);
                if (!string.Equals(
                        finalFingerprint,
                        expectedAfterResetFingerprint,
                        StringComparison.Ordinal))
                    throw new InvalidDataException(
                        "Master Reset verification failed: retained records or protected application data changed unexpectedly.");
                // The committed phase is written before the flag, so the journal records the
                // commit even if Finish fails later.
                RecordMaintenancePhase("RESET_COMMITTED_VERIFIED");
                _resetCommittedAndVerified = true;
            }
        }

        /// <summary>
        /// Promotes a staged restore schema into the live database inside a window, after taking a
        /// fresh safety backup of the current data. It returns the path of that backup.
        /// </summary>
        internal static string ExecuteSafeRestoreWithSafetyBackup(
            MySqlConnection administrator,
            LanServerSafeRestoreStaging.StageResult stage)
        {
            // Checked before Begin, so a null stage never opens a window.
            if (stage == null) throw new ArgumentNullException("stage");
            using (LanServerMaintenanceWindow window = Begin(administrator))
            {
                // Recorded before the backup, so the journal shows a restore was being prepared
                // even if backup creation stalls.
                window.RecordMaintenancePhase("RESTORE_PREPARING_SAFETY_BACKUP");
                string snapshot;
                try
                {
                    string backupError;
                    // The backup must be created, have a path and pass validation, or the restore
                    // is blocked.
                    if (!DatabaseHelper.CreateBackup("BeforeRestore", out snapshot) ||
                        string.IsNullOrWhiteSpace(snapshot) ||
                        !DatabaseHelper.ValidateBackupDatabase(snapshot, out backupError))
                        throw new InvalidOperationException("Restore blocked: a new verified safety backup was not created.");
                    // The name must carry the BeforeRestore prefix, and the last write must be no
                    // earlier than two seconds before journal creation.
                    if (!Path.GetFileName(snapshot).StartsWith("DalleTraLAN_MySQL_BeforeRestore_", StringComparison.OrdinalIgnoreCase) ||
                        File.GetLastWriteTimeUtc(snapshot) < File.GetCreationTimeUtc(window._journalPath).AddSeconds(-2))
                        throw new InvalidOperationException("Restore safety backup predates maintenance.");
                }
                catch (Exception ex)
                {
                    // Only backup failures reach this point, and no live data has changed yet, so
                    // cancelling is allowed. If the cancel fails, the server stays protected and
                    // both errors are reported.
                    try { window.CancelBeforeLiveChanges(); }
                    catch (Exception cleanupEx)
                    {
                        throw new InvalidOperationException(
                            "Restore safety backup failed; SERVER must stay protected for supervised recovery.",
                            new AggregateException(ex, cleanupEx));
                    }
                    throw;
                }
                // The backup hash and the staging evidence are recorded before the original
                // fingerprint and the may-have-started phase.
                window.RecordMaintenanceBackupReference(snapshot);
                window.RecordRestoreStageEvidence(stage);
                string originalLiveFingerprint =
                    LanServerSafeRestorePromotion.ComputeFullLiveStateFingerprint(
                        administrator);
                window.RecordMaintenancePhase(
                    "ORIGINAL_LIVE_SHA256=" + originalLiveFingerprint);
                window.RecordMaintenancePhase("RESTORE_MAY_HAVE_STARTED");
                // Failures in Promote are not caught here. The window is disposed with read-only
                // on and the journal showing RESTORE_MAY_HAVE_STARTED.
                LanServerSafeRestorePromotion.Promote(administrator, stage.Schema);
                window.RecordMaintenancePhase("RESTORE_COMMITTED_VERIFIED");
                window._restoreCommittedAndVerified = true;
                window.FinishAfterSuccessfulVerification();
                return snapshot;
            }
        }

        /// <summary>
        /// Refuses unless the schema holds exactly the 20 named tables, all InnoDB, before
        /// SalePayments is added. Names are compared case-insensitively, so "users" matches
        /// "Users". An extra table such as SalePayments makes 21 names and fails the match.
        /// </summary>
        private static void VerifyLegacySchemaForSalePaymentsUpgrade(MySqlConnection administrator)
        {
            if (administrator == null ||
                administrator.State != ConnectionState.Open ||
                !string.Equals(administrator.Database, ExpectedSchema, StringComparison.Ordinal))
                throw new InvalidOperationException(
                    "Split Payment upgrade refused. An unexpected database connection was supplied.");

            string[] expectedLegacyTables =
            {
                "ApplicationSettings",
                "AuditLogs",
                "Categories",
                "CreditPayments",
                "CreditSales",
                "Customers",
                "DailyCashOpening",
                "DailyNonCashOpening",
                "ExpenseCategories",
                "Expenses",
                "InventoryItems",
                "InventoryPurchases",
                "InventoryUnits",
                "ProductInventory",
                "Products",
                "Sales",
                "SaleItems",
                "StockMovements",
                "Suppliers",
                "Users"
            };

            HashSet<string> actualTables =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (MySqlCommand cmd = new MySqlCommand(
                "SELECT TABLE_NAME, ENGINE " +
                "FROM information_schema.TABLES " +
                "WHERE TABLE_SCHEMA = @schema AND TABLE_TYPE = 'BASE TABLE'",
                administrator))
            {
                cmd.Parameters.AddWithValue("@schema", ExpectedSchema);
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string tableName = reader.GetString(0);
                        // A NULL engine becomes an empty string, which fails the InnoDB check
                        // below.
                        string engine = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);

                        if (!string.Equals(engine, "InnoDB", StringComparison.OrdinalIgnoreCase))
                            throw new InvalidOperationException(
                                "Split Payment upgrade refused. Unexpected database table engine.");

                        // HashSet.Add returns false for a name already seen, including a name that
                        // differs only by case.
                        if (!actualTables.Add(tableName))
                            throw new InvalidOperationException(
                                "Split Payment upgrade refused. Duplicate database table information.");
                    }
                }
            }

            // SetEquals ignores order but needs both sets to hold the same names, so a missing or
            // extra table fails.
            if (!actualTables.SetEquals(expectedLegacyTables))
                throw new InvalidOperationException(
                    "Split Payment upgrade refused.\n\n" +
                    "The existing database does not contain the exact expected 20-table structure.\n\n" +
                    "No database changes were attempted.");
        }

        /// <summary>
        /// Checks the upgraded schema in steps: 21 tables, then an InnoDB SalePayments, its exact
        /// column names, its SaleId index, its foreign key to Sales.Id and no rows. The first
        /// failed step throws.
        /// </summary>
        private static void VerifySalePaymentsTableAfterUpgrade(MySqlConnection administrator)
        {
            if (administrator == null ||
                administrator.State != ConnectionState.Open ||
                !string.Equals(administrator.Database, ExpectedSchema, StringComparison.Ordinal))
                throw new InvalidOperationException(
                    "Split Payment verification refused. Unexpected database connection.");

            using (MySqlCommand cmd = new MySqlCommand(
                "SELECT COUNT(*) " +
                "FROM information_schema.TABLES " +
                "WHERE TABLE_SCHEMA = @schema AND TABLE_TYPE = 'BASE TABLE'",
                administrator))
            {
                cmd.Parameters.AddWithValue("@schema", ExpectedSchema);
                // Exactly 21 base tables: the 20 legacy tables plus SalePayments.
                if (Convert.ToInt64(cmd.ExecuteScalar()) != 21L)
                    throw new InvalidOperationException(
                        "Split Payment upgrade verification failed. The database does not contain 21 tables.");
            }

            using (MySqlCommand cmd = new MySqlCommand(
                "SELECT COUNT(*) " +
                "FROM information_schema.TABLES " +
                "WHERE TABLE_SCHEMA = @schema " +
                "AND TABLE_NAME = 'SalePayments' " +
                "AND TABLE_TYPE = 'BASE TABLE' " +
                "AND ENGINE = 'InnoDB'",
                administrator))
            {
                cmd.Parameters.AddWithValue("@schema", ExpectedSchema);
                if (Convert.ToInt64(cmd.ExecuteScalar()) != 1L)
                    throw new InvalidOperationException(
                        "Split Payment upgrade verification failed. The required InnoDB table was not found.");
            }

            // Column names are gathered case-insensitively. Their types and nullability are not
            // checked here.
            HashSet<string> columns =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (MySqlCommand cmd = new MySqlCommand(
                "SELECT COLUMN_NAME " +
                "FROM information_schema.COLUMNS " +
                "WHERE TABLE_SCHEMA = @schema " +
                "AND TABLE_NAME = 'SalePayments'",
                administrator))
            {
                cmd.Parameters.AddWithValue("@schema", ExpectedSchema);
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        columns.Add(reader.GetString(0));
                }
            }

            string[] expectedColumns =
            {
                "Id",
                "SaleId",
                "PaymentMethod",
                "Amount",
                "AmountTendered",
                "ChangeAmount",
                "Reference",
                "CreatedAt"
            };

            // The eight names must match exactly, so a missing or extra column fails.
            if (!columns.SetEquals(expectedColumns))
                throw new InvalidOperationException(
                    "Split Payment upgrade verification failed. The SalePayments table has unexpected columns.");

            // SaleId must be the first column of IX_SalePayments_SaleId, and that index must be
            // non-unique.
            using (MySqlCommand cmd = new MySqlCommand(
                "SELECT COUNT(*) " +
                "FROM information_schema.STATISTICS " +
                "WHERE TABLE_SCHEMA = @schema " +
                "AND TABLE_NAME = 'SalePayments' " +
                "AND INDEX_NAME = 'IX_SalePayments_SaleId' " +
                "AND COLUMN_NAME = 'SaleId' " +
                "AND SEQ_IN_INDEX = 1 " +
                "AND NON_UNIQUE = 1",
                administrator))
            {
                cmd.Parameters.AddWithValue("@schema", ExpectedSchema);
                if (Convert.ToInt64(cmd.ExecuteScalar()) != 1L)
                    throw new InvalidOperationException(
                        "Split Payment upgrade verification failed. The required SalePayments index is missing or invalid.");
            }

            // Exactly one key-usage row must link SaleId to Sales.Id through FK_SalePayments_Sales
            // in the same schema.
            using (MySqlCommand cmd = new MySqlCommand(
                "SELECT COUNT(*) " +
                "FROM information_schema.KEY_COLUMN_USAGE " +
                "WHERE TABLE_SCHEMA = @schema " +
                "AND TABLE_NAME = 'SalePayments' " +
                "AND CONSTRAINT_NAME = 'FK_SalePayments_Sales' " +
                "AND COLUMN_NAME = 'SaleId' " +
                "AND REFERENCED_TABLE_SCHEMA = @schema " +
                "AND REFERENCED_TABLE_NAME = 'Sales' " +
                "AND REFERENCED_COLUMN_NAME = 'Id'",
                administrator))
            {
                cmd.Parameters.AddWithValue("@schema", ExpectedSchema);
                if (Convert.ToInt64(cmd.ExecuteScalar()) != 1L)
                    throw new InvalidOperationException(
                        "Split Payment upgrade verification failed. The required SalePayments foreign key is missing or invalid.");
            }

            // The new table must be empty, because the upgrade adds structure only.
            using (MySqlCommand cmd = new MySqlCommand(
                "SELECT COUNT(*) FROM `SalePayments`",
                administrator))
            {
                if (Convert.ToInt64(cmd.ExecuteScalar()) != 0L)
                    throw new InvalidOperationException(
                        "Split Payment upgrade verification failed. The newly created payment table is not empty.");
            }
        }

        /// <summary>
        /// Guards the start of the SalePayments upgrade and writes its journal lines. It returns
        /// the legacy fingerprint so the caller can compare it after the DDL.
        /// </summary>
        private string RecordSchemaUpgradeStartAfterVerifiedBackup(string backupPath)
        {
            if (_disposed || _completed || !_lockHeld || !_readOnlyEnabled || !File.Exists(_journalPath))
                throw new InvalidOperationException(
                    "An active protected SERVER maintenance window is required for schema upgrades.");

            // IS_USED_LOCK returns the connection id of the session holding the lock. It must
            // equal this session's CONNECTION_ID.
            long maintenanceLock = Convert.ToInt64(Scalar(_administrator,
                "SELECT IS_USED_LOCK('" + LockName + "')"));
            long connectionId = Convert.ToInt64(Scalar(_administrator, "SELECT CONNECTION_ID()"));
            // Besides lock ownership, the server must still be read_only = 1 with super_read_only
            // = 0.
            if (connectionId == 0L || maintenanceLock != connectionId ||
                Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.read_only")) != 1L ||
                Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.super_read_only")) != 0L)
                throw new InvalidOperationException(
                    "Schema upgrade refused. Protected SERVER maintenance ownership could not be verified.");

            // Only a file with the BeforeSchemaUpgrade name prefix that exists on disk is
            // accepted.
            if (string.IsNullOrWhiteSpace(backupPath) ||
                !Path.GetFileName(backupPath).StartsWith(
                    "DalleTraLAN_MySQL_BeforeSchemaUpgrade_",
                    StringComparison.OrdinalIgnoreCase) ||
                !File.Exists(backupPath))
                throw new InvalidOperationException(
                    "Schema upgrade refused. A dedicated pre-upgrade backup is required.");

            // Same two-second age rule as the other operations.
            if (File.GetLastWriteTimeUtc(backupPath) <
                File.GetCreationTimeUtc(_journalPath).AddSeconds(-2))
                throw new InvalidOperationException(
                    "Schema upgrade refused. The safety backup predates the current maintenance window.");

            string backupError;
            if (!DatabaseHelper.ValidateBackupDatabase(backupPath, out backupError))
                throw new InvalidOperationException(
                    "Schema upgrade refused. Backup verification failed: " + backupError);

            // Runs before the journal is touched, so a wrong structure leaves the journal with two
            // lines and the caller can still cancel.
            VerifyLegacySchemaForSalePaymentsUpgrade(_administrator);

            // Two lines means only the header has been written, so no backup or phase from another
            // operation is in this window.
            string[] existingEvidence = File.ReadAllLines(_journalPath);
            if (existingEvidence.Length != 2)
                throw new InvalidOperationException(
                    "Schema upgrade refused. The maintenance journal already contains operation records.");

            string originalFingerprint =
                LanServerSafeRestorePromotion.ComputeLegacyBusinessDataFingerprint(_administrator);

            // The backup reference and fingerprint come first, and the may-have-started phase
            // last, right before the caller's DDL.
            RecordMaintenanceBackupReference(backupPath);
            RecordMaintenancePhase("ORIGINAL_LIVE_SHA256=" + originalFingerprint);
            RecordMaintenancePhase("SCHEMA_UPGRADE_MAY_HAVE_STARTED");
            return originalFingerprint;
        }

        /// <summary>
        /// Turns writes back on and removes the journal, but only when the window is live, nothing
        /// has been committed and no schema upgrade may have started. If any step fails, it tries
        /// to restore read-only and then throws.
        /// </summary>
        private void CancelBeforeLiveChanges()
        {
            // Every one of these conditions must hold for the window to be ended early. Otherwise
            // ownership cannot be proven and the server is left as it is.
            if (_completed || _disposed || !_lockHeld || !_readOnlyEnabled || _restoreCommittedAndVerified || _resetCommittedAndVerified || _schemaUpgradeCommittedAndVerified || !File.Exists(_journalPath))
                throw new InvalidOperationException("Cannot prove maintenance ownership.");
            // Exact, ordinal line matches for the five schema-upgrade phases. If any of them is
            // present, the server stays read-only for independent recovery.
            if (Array.Exists(File.ReadAllLines(_journalPath),
                    line => string.Equals(line, "Phase=SCHEMA_UPGRADE_MAY_HAVE_STARTED", StringComparison.Ordinal) ||
                            string.Equals(line, "Phase=DEPOSIT_SCHEMA_UPGRADE_MAY_HAVE_STARTED", StringComparison.Ordinal) ||
                            string.Equals(line, "Phase=PENDING_ORDER_SCHEMA_UPGRADE_MAY_HAVE_STARTED", StringComparison.Ordinal) ||
                            string.Equals(line, "Phase=OTHER_INCOME_SCHEMA_UPGRADE_MAY_HAVE_STARTED", StringComparison.Ordinal) ||
                            string.Equals(line, "Phase=PENDING_JOBS_SCHEMA_UPGRADE_MAY_HAVE_STARTED", StringComparison.Ordinal)))
                throw new InvalidOperationException(
                    "Schema upgrade may have started.\n\n" +
                    "The SERVER must remain in protected maintenance mode until independent recovery verification is complete.");

            long maintenanceLock = Convert.ToInt64(Scalar(_administrator,
                "SELECT IS_USED_LOCK('" + LockName + "')"));
            long connectionId = Convert.ToInt64(Scalar(_administrator, "SELECT CONNECTION_ID()"));
            // The lock must be held by this session and the server must still be in maintenance
            // mode before writes are turned back on.
            if (maintenanceLock == 0L || maintenanceLock != connectionId ||
                Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.read_only")) != 1L ||
                Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.super_read_only")) != 0L)
                throw new InvalidOperationException("Cannot confirm the current SERVER maintenance state.");

            try
            {
                // Setting read_only OFF in MySQL also clears super_read_only. PERSIST makes the
                // change survive a restart.
                using (MySqlCommand command = new MySqlCommand("SET PERSIST read_only = OFF", _administrator))
                {
                    command.CommandTimeout = 60;
                    command.ExecuteNonQuery();
                }
                // Both values must read 0 before the journal is removed.
                if (Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.read_only")) != 0L ||
                    Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.super_read_only")) != 0L)
                    throw new InvalidOperationException("SERVER did not return to its normal writable state.");

                // The journal is deleted only after writes are confirmed back on. If deletion
                // fails, the catch turns read-only on again so the server and the marker stay
                // consistent.
                File.Delete(_journalPath);
                if (File.Exists(_journalPath))
                    throw new IOException("The maintenance recovery marker could not be removed.");
                // Marked complete before the lock is released, so no later call treats the window
                // as live.
                _completed = true;
                ReleaseAdvisoryLock();
            }
            catch (Exception primary)
            {
                try
                {
                    // Fallback: read-only is switched back on and checked. If that also fails,
                    // both errors are raised together for an administrator.
                    using (MySqlCommand command = new MySqlCommand("SET PERSIST read_only = ON", _administrator))
                    {
                        command.CommandTimeout = 60;
                        command.ExecuteNonQuery();
                        if (Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.read_only")) != 1L)
                            throw new InvalidOperationException("SERVER read-only protection could not be verified.");
                    }
                }
                catch (Exception fallback)
                {
                    throw new AggregateException(
                        "Early maintenance cancellation failed and SERVER write protection could not be confirmed. Administrator intervention is required.",
                        primary, fallback);
                }
                // Reached when read-only was restored successfully. The primary error is wrapped,
                // and the journal stays wherever the failure left it.
                throw new InvalidOperationException(
                    "Early maintenance cancellation failed. SERVER remains read-only; supervised recovery is required.", primary);
            }
        }

        /// <summary>
        /// The staging evidence file must contain a "Schema=" line for the staged schema and a
        /// "BackupSHA256=" line for the source hash, both matched exactly. A missing file reads as
        /// empty; All then returns true and the check throws.
        /// </summary>
        private void RecordRestoreStageEvidence(LanServerSafeRestoreStaging.StageResult stage)
        {
            string[] values = File.Exists(stage.EvidenceFile) ? File.ReadAllLines(stage.EvidenceFile) : new string[0];
            if (values.All(line => line != "Schema=" + stage.Schema) ||
                values.All(line => line != "BackupSHA256=" + stage.SourceSha256))
                throw new InvalidDataException("Staging evidence does not match the selected backup.");
            // Both values are copied into the journal so recovery can identify which staged backup
            // was being promoted.
            RecordMaintenancePhase("RESTORE_STAGING_SCHEMA=" + stage.Schema);
            RecordMaintenancePhase("RESTORE_SOURCE_SHA256=" + stage.SourceSha256);
        }

        /// <summary>
        /// Reopens writes after a committed, verified operation. The journal is first renamed to
        /// the finalization receipt, then writes are switched on, then the receipt is deleted. If
        /// the process stops between these steps, the receipt remains and Begin refuses new
        /// windows.
        /// </summary>
        public void FinishAfterSuccessfulVerification()
        {
            if (_disposed || _completed || !_readOnlyEnabled)
                throw new InvalidOperationException("There is no active maintenance window.");
            // At least one operation must have set its committed-and-verified flag.
            if (!_resetCommittedAndVerified && !_restoreCommittedAndVerified && !_schemaUpgradeCommittedAndVerified)
                throw new InvalidOperationException("Cannot reopen CLIENT writes: no committed, verified maintenance operation has completed.");
            if (!_lockHeld || !File.Exists(_journalPath))
                throw new InvalidOperationException("Maintenance ownership or recovery evidence is missing.");
            long maintenanceLock = Convert.ToInt64(Scalar(_administrator,
                "SELECT IS_USED_LOCK('" + LockName + "')"));
            long connectionId = Convert.ToInt64(Scalar(_administrator, "SELECT CONNECTION_ID()"));
            // Re-proves lock ownership and maintenance mode immediately before reopening writes.
            if (connectionId == 0L || maintenanceLock != connectionId ||
                Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.read_only")) != 1L ||
                Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.super_read_only")) != 0L)
                throw new InvalidOperationException("Cannot verify protected SERVER maintenance ownership.");

            // The receipt sits in the same folder as the journal, so File.Move stays within one
            // directory.
            string markerPath = Path.Combine(Path.GetDirectoryName(_journalPath), "lan-maintenance-finalization-ready.marker");
            // File.Move would throw if the receipt already existed. This check stops before
            // anything is moved.
            if (File.Exists(markerPath)) throw new InvalidOperationException("A previous maintenance finalization receipt still exists. Preserve it for supervised recovery.");

            try
            {
                // The rename happens before writes reopen, so a crash after that point leaves the
                // receipt rather than the journal.
                File.Move(_journalPath, markerPath);
                if (File.Exists(_journalPath) || !File.Exists(markerPath))
                    throw new IOException("The maintenance journal could not be transferred to its finalization receipt.");

                using (MySqlCommand command = new MySqlCommand("SET PERSIST read_only = OFF", _administrator))
                {
                    command.CommandTimeout = 60;
                    command.ExecuteNonQuery();
                }
                // Only read_only is checked here, because turning it off also clears
                // super_read_only.
                if (Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.read_only")) != 0L)
                    throw new InvalidOperationException("The SERVER did not resume writable operation.");

                // Deleting the receipt is the last step. Only after it succeeds does the window
                // count as complete and the lock get released.
                File.Delete(markerPath);
                if (File.Exists(markerPath)) throw new IOException("The maintenance finalization receipt could not be removed.");
                _completed = true;
                ReleaseAdvisoryLock();
            }
            catch (Exception primary)
            {
                try
                {
                    // Fallback: read-only is switched back on and checked before anything else.
                    using (MySqlCommand command = new MySqlCommand("SET PERSIST read_only = ON", _administrator))
                    {
                        command.CommandTimeout = 60;
                        command.ExecuteNonQuery();
                        if (Convert.ToInt64(Scalar(_administrator, "SELECT @@GLOBAL.read_only")) != 1L) throw new InvalidOperationException("SERVER read-only protection could not be verified.");
                    }
                }
                catch (Exception fallback)
                {
                    throw new AggregateException("Maintenance completion failed and SERVER protection could not be confirmed. Immediate administrator attention is required.", primary, fallback);
                }
                try
                {
                    // Puts the evidence back in the journal location. If only the receipt exists,
                    // it is moved back, which happens for example when switching writes on failed.
                    // If both exist, the receipt is deleted.
                    if (!File.Exists(_journalPath))
                    {
                        if (!File.Exists(markerPath)) throw new IOException("Recovery receipt is missing.");
                        File.Move(markerPath, _journalPath);
                    }
                    else if (File.Exists(markerPath))
                    {
                        File.Delete(markerPath);
                        if (File.Exists(markerPath)) throw new IOException("Obsolete finalization receipt could not be removed.");
                    }
                }
                catch (Exception markerFallback)
                {
                    // The server is protected, but the marker files could not be put back. Both
                    // errors are raised and every marker is kept.
                    throw new AggregateException("SERVER is read-only, but recovery evidence could not be returned to its normal location. Keep all remaining markers for supervised recovery.", primary, markerFallback);
                }
                // Read-only and the journal location were both restored. The primary error is
                // wrapped for supervised recovery.
                throw new InvalidOperationException("Maintenance completion failed. SERVER write protection has been restored. Supervised recovery is required.", primary);
            }
        }

        /// <summary>
        /// Only releases the advisory lock. The read-only state and the journal are left as they
        /// are, so a failed operation stays protected after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            ReleaseAdvisoryLock();
        }


        /// <summary>
        /// Appends two journal lines: the backup's full path, encoded as UTF-8 Base64, and the
        /// file's SHA-256 as uppercase hex. The backup must validate again before it is hashed.
        /// </summary>
        private void RecordMaintenanceBackupReference(string backupPath)
        {
            if (!File.Exists(_journalPath))
                throw new InvalidOperationException("The maintenance recovery marker is missing. Reset refused.");

            // The path is made absolute so the journal records the exact file, whatever the
            // working directory.
            string canonicalPath = Path.GetFullPath(backupPath);
            // Paths longer than 2048 characters are refused, as are files that do not exist.
            if (canonicalPath.Length > 2048 || !File.Exists(canonicalPath))
                throw new InvalidOperationException("The required safety backup is not verifiable. Reset refused.");
            string validationError;
            if (!DatabaseHelper.ValidateBackupDatabase(canonicalPath,
                    out validationError))
                throw new InvalidOperationException(
                    "The required safety backup is not verifiable. Reset refused.");
            string sha256;
            // The hash is computed over the whole file as it is now, after validation, so recovery
            // can detect later changes to it.
            using (FileStream stream = File.OpenRead(canonicalPath))
                sha256 = Convert.ToHexString(
                    System.Security.Cryptography.SHA256.HashData(stream));
            // Base64 keeps any characters in the path on a single journal line.
            string encodedPath = Convert.ToBase64String(
                Encoding.UTF8.GetBytes(canonicalPath));

            // FileMode.Open fails if the journal has vanished, instead of creating a new one.
            // FileShare.Read lets other processes read the file but not write to it.
            using (FileStream stream = new FileStream(
                _journalPath,
                FileMode.Open,
                FileAccess.Write,
                FileShare.Read))
            {
                stream.Seek(0, SeekOrigin.End);
                // UTF-8 without a BOM. leaveOpen keeps the stream usable after the writer closes,
                // for the durable flush that follows.
                using (StreamWriter writer = new StreamWriter(
                    stream,
                    new UTF8Encoding(false),
                    1024,
                    leaveOpen: true))
                {
                    writer.WriteLine("BackupPathB64=" + encodedPath);
                    writer.WriteLine("BackupSHA256=" + sha256);
                    writer.Flush();
                }
                // Flush(true) forces the appended lines to disk before the caller moves on to
                // riskier steps.
                stream.Flush(true);
            }
        }

        /// <summary>
        /// Appends a single "Phase=" line and flushes it to disk. The catch blocks and
        /// CancelBeforeLiveChanges look for these exact strings.
        /// </summary>
        private void RecordMaintenancePhase(string phase)
        {
            if (!File.Exists(_journalPath))
                throw new InvalidOperationException("The maintenance recovery marker is missing. Operation blocked.");
            using (FileStream stream = new FileStream(
                _journalPath, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                stream.Seek(0, SeekOrigin.End);
                using (StreamWriter writer = new StreamWriter(
                    stream, new UTF8Encoding(false), 1024, leaveOpen: true))
                {
                    writer.WriteLine("Phase=" + phase);
                    writer.Flush();
                }
                stream.Flush(true);
            }
        }

        /// <summary>
        /// Errors from RELEASE_LOCK are swallowed, and the flag is cleared anyway. If the release
        /// failed, MySQL still frees the lock when this session ends.
        /// </summary>
        private void ReleaseAdvisoryLock()
        {
            if (!_lockHeld) return;
            try { Scalar(_administrator, "SELECT RELEASE_LOCK('" + LockName + "')"); }
            catch { }
            _lockHeld = false;
        }

        /// <summary>
        /// Runs a statement and returns the first column of the first row, with a 30-second
        /// timeout. No transaction is passed to the command.
        /// </summary>
        internal static object Scalar(MySqlConnection connection, string sql)
        {
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                command.CommandTimeout = 30;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Replaces '/' with '\', resolves both paths to full form, trims trailing '\' and compares
        /// them case-insensitively. For example, "C:/X/Data/" and "c:\x\data" are equal. Any
        /// exception, including a null argument, gives false.
        /// </summary>
        internal static bool SameWindowsPath(string first, string second)
        {
            try
            {
                string left = Path.GetFullPath(first.Replace('/', '\\')).TrimEnd('\\');
                string right = Path.GetFullPath(second.Replace('/', '\\')).TrimEnd('\\');
                return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }
    }
}
