/*
 * Finishes or cancels interrupted SERVER maintenance. It checks the on-disk journal or receipt
 * marker and the live MySQL state, then turns off the persisted global read_only flag and deletes
 * the marker. Each entry point opens an administrator connection through the preflight helper and
 * takes a non-blocking named MySQL lock, so only one session proceeds. It then confirms the LAN
 * application account holds neither SUPER nor CONNECTION_ADMIN and reads the marker bytes as a
 * baseline. Next it asks the recovery coordinator for evidence, whose operation and phase must
 * match the expected pair, and re-checks the marker hash, lock ownership and read-only flags just
 * before writing. If the write step fails, the methods try to persist read_only back on, and every
 * finally block releases the named lock.
 */
using System.Security.Cryptography;
using System.Text;
using MySqlConnector;

namespace DalleTra.Data;

/// <summary>
/// Enables shipped recovery completion only after the coordinator has fully verified evidence.
/// </summary>
internal static class LanServerMaintenanceRecoveryCompletion
{
    /// <summary>
    /// Server-wide named lock shared by every method here through GET_LOCK, IS_USED_LOCK and
    /// RELEASE_LOCK. Any other session asking for the same name is shut out while one of these
    /// connections holds it.
    /// </summary>
    private const string MaintenanceLock =
        "DalleTraLAN.Development.MasterReset";

    /// <summary>
    /// Handles the finalization receipt marker rather than the incomplete marker, and refuses if an
    /// incomplete marker still exists. The preflight call reports whether the server is currently
    /// read-only. Only in that case is read_only turned off; otherwise only the receipt is deleted.
    /// </summary>
    internal static void CompleteVerifiedFinalizationReceipt(
        string expectedOperation)
    {
        // Gate checked before any connection is opened, so when it is off nothing on the server or
        // disk is touched.
        if (!AllowRecoveryWriteUnlock)
            throw new InvalidOperationException(
                "Supervised recovery remains disabled.");
        // Accepts exactly seven operation names, so the phase mapping below can treat whatever is
        // left over as "Safe Restore". Any other name throws before a connection exists.
        if (expectedOperation is not "Master Reset" and not "Safe Restore"
            and not "Schema Upgrade"
            and not "Customer Deposits Schema Upgrade"
            and not "Pending Orders Schema Upgrade"
            and not "Other Income Schema Upgrade"
            and not "Pending Jobs Schema Upgrade")
            throw new InvalidOperationException(
                "Unexpected maintenance operation.");
        using MySqlConnection root = LanServerMaintenancePreflight
            .OpenVerifiedAdministratorForFinalizationReceipt(
                out string server, out bool readOnly);
        // Both markers live in one folder under the machine-wide application data folder, so every
        // user account on the host sees the same files.
        string dir = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData),
            "DalleTraLAN_DEV_MYSQL");
        // Receipt written once finalization evidence is ready; it is the file this method
        // consumes.
        string receipt = Path.Combine(
            dir, "lan-maintenance-finalization-ready.marker");
        // Its presence means maintenance is still unfinished, so finalization must be refused.
        string incomplete = Path.Combine(
            dir, "lan-maintenance-incomplete.marker");
        // Tracks whether this connection acquired the named lock, so the finally block releases
        // only a lock it owns.
        bool locked = false;
        try
        {
            // A timeout of 0 makes GET_LOCK return at once: 1 when acquired, 0 when another
            // session holds it. Anything but 1 aborts without waiting.
            if (Number(root, "SELECT GET_LOCK('" + MaintenanceLock + "', 0)")
                != 1L)
                throw new InvalidOperationException(
                    "Another SERVER maintenance session is active.");
            // Set only after GET_LOCK succeeded; an exception thrown before this line leaves
            // nothing to release.
            locked = true;
            // Adds two counts: mysql.user rows where the application account has Super_priv, and
            // global_grants rows giving it CONNECTION_ADMIN. MySQL lets holders of either
            // privilege write despite read_only, so any total above 0 refuses recovery.
            if (Number(
                root,
                "SELECT (SELECT COUNT(*) FROM mysql.user "
                + "WHERE User='gichosquare_lan' AND Super_priv='Y') + "
                + "(SELECT COUNT(*) FROM mysql.global_grants "
                + "WHERE USER='gichosquare_lan' "
                + "AND PRIV='CONNECTION_ADMIN')") != 0L)
                throw new InvalidOperationException(
                    "The LAN application account has unsafe "
                    + "elevated privileges.");

            // Baseline taken before the coordinator inspects evidence; the same bytes are hashed
            // again later to detect any change during inspection.
            byte[] expectedReceipt = ReadSmallJournal(receipt);
            // The coordinator returns the operation and phase it derived from the evidence; both
            // are compared with the expected values below.
            LanServerMaintenanceRecoveryCoordinator.VerifiedEvidence
                evidence =
                    LanServerMaintenanceRecoveryCoordinator
                        .InspectVerifiedEvidence(true);
            // Maps the requested operation to its committed-verified phase. For example, "Customer
            // Deposits Schema Upgrade" expects "DEPOSIT_SCHEMA_UPGRADE_COMMITTED_VERIFIED".
            // Because of the whitelist above, the final fallback only ever serves "Safe Restore".
            string expectedPhase =
                expectedOperation == "Master Reset"
                ? "RESET_COMMITTED_VERIFIED"
                : expectedOperation == "Schema Upgrade"
                ? "SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : expectedOperation
                    == "Customer Deposits Schema Upgrade"
                ? "DEPOSIT_SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : expectedOperation
                    == "Pending Orders Schema Upgrade"
                ? "PENDING_ORDER_SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : expectedOperation
                    == "Other Income Schema Upgrade"
                ? "OTHER_INCOME_SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : expectedOperation
                    == "Pending Jobs Schema Upgrade"
                ? "PENDING_JOBS_SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : "RESTORE_COMMITTED_VERIFIED";
            // Rechecked as one gate right before writing. The evidence must match; the incomplete
            // marker must be absent; IS_USED_LOCK must return this connection's id, proving it
            // still owns the lock; read_only must equal what preflight reported; super_read_only
            // must be 0; and the receipt bytes must hash the same as the baseline.
            if (evidence.Operation != expectedOperation
                || evidence.Phase != expectedPhase
                || File.Exists(incomplete)
                || Number(
                    root, "SELECT IS_USED_LOCK('" + MaintenanceLock + "')")
                    != Number(root, "SELECT CONNECTION_ID()")
                || Number(root, "SELECT @@GLOBAL.read_only")
                    != (readOnly ? 1L : 0L)
                || Number(root, "SELECT @@GLOBAL.super_read_only") != 0L
                || !CryptographicOperations.FixedTimeEquals(
                    SHA256.HashData(expectedReceipt),
                    SHA256.HashData(ReadSmallJournal(receipt))))
                throw new InvalidOperationException(
                    "Finalization evidence or SERVER state changed. "
                    + "Recovery refused.");

            // A read-only server is made writable before the receipt goes, and the write is undone
            // on failure. A server that is already writable needs only the receipt removed.
            if (readOnly)
            {
                try
                {
                    // SET PERSIST changes the global value and also stores it for later server
                    // restarts, so a reboot does not bring read-only back.
                    using (MySqlCommand cmd = new(
                        "SET PERSIST read_only = OFF", root))
                    {
                        // Longer than the 30 seconds used by Number, since changing a persisted
                        // global setting can take longer than a plain SELECT.
                        cmd.CommandTimeout = 60;
                        cmd.ExecuteNonQuery();
                    }
                    // Reads both flags back instead of trusting the statement, so a server that
                    // ignored the change is caught before the receipt is deleted.
                    if (Number(root, "SELECT @@GLOBAL.read_only") != 0L
                        || Number(
                            root, "SELECT @@GLOBAL.super_read_only") != 0L)
                        throw new InvalidOperationException(
                            "SERVER write state could not be verified.");
                    // The receipt is removed only after the server is confirmed writable.
                    // File.Delete does not fail on a missing file, so the Exists check is what
                    // confirms removal.
                    File.Delete(receipt);
                    if (File.Exists(receipt))
                        throw new IOException(
                            "Finalization receipt was not removed.");
                }
                catch (Exception ex)
                {
                    // Tries to put read_only back on and verifies it stuck, with super_read_only
                    // still 0, so a half-finished unlock leaves the server protected.
                    try
                    {
                        using (MySqlCommand restore = new(
                            "SET PERSIST read_only = ON", root))
                        {
                            restore.CommandTimeout = 60;
                            restore.ExecuteNonQuery();
                            if (Number(
                                root, "SELECT @@GLOBAL.read_only") != 1L
                                || Number(
                                    root,
                                    "SELECT @@GLOBAL.super_read_only")
                                    != 0L)
                                throw new InvalidOperationException(
                                    "SERVER read-only protection could "
                                    + "not be verified.");
                        }
                    }
                    catch (Exception restoreEx)
                    {
                        // Raised when re-protection also fails; it carries the original failure
                        // first and the restore failure second.
                        throw new AggregateException(
                            "Receipt recovery failed; SERVER "
                            + "protection is unconfirmed.",
                            ex, restoreEx);
                    }
                    // Re-protection succeeded, so the original exception is rethrown with its
                    // stack trace intact.
                    throw;
                }
            }
            else
            {
                // The server is already writable here, so only the receipt has to go.
                File.Delete(receipt);
                if (File.Exists(receipt))
                    throw new IOException(
                        "Finalization receipt was not removed.");
            }
        }
        finally
        {
            if (locked)
            {
                // Release failures are swallowed so they cannot replace an exception already
                // leaving the try block.
                try
                {
                    using MySqlCommand release = new(
                        "SELECT RELEASE_LOCK('" + MaintenanceLock + "')",
                        root);
                    release.ExecuteScalar();
                }
                catch
                {
                    // Closing the connection releases the lock.
                }
            }
        }
    }

    /// <summary>
    /// Passes true for both flags, so the only accepted phase is "ORIGINAL_STATE_UNCHANGED" from
    /// the pending-transaction inspection.
    /// </summary>
    internal static void CancelVerifiedUnchangedPendingOperation(
        string expectedOperation)
        => CompletePreviouslyVerifiedOperation(
            expectedOperation, true, true);

    /// <summary>
    /// Works on the incomplete marker and requires the server to be read-only (read_only = 1). The
    /// flags pick the inspection and the expected phase. For three schema upgrades in pending mode,
    /// a durable commit line is appended to the journal before writes are unlocked. The method is
    /// also the final step of ResumeInterruptedPendingOrdersUpgrade.
    /// </summary>
    internal static void CompletePreviouslyVerifiedOperation(
        string expectedOperation,
        bool inspectPendingTransaction = false,
        bool requireOriginalStateUnchanged = false)
    {
        if (!AllowRecoveryWriteUnlock)
        {
            throw new InvalidOperationException(
                "Recovery completion is disabled. No MySQL setting was changed.");
        }
        // The original-state phase comes only from the pending-transaction inspection, so asking
        // for it without that inspection could never match and is rejected up front.
        if (requireOriginalStateUnchanged && !inspectPendingTransaction)
            throw new InvalidOperationException(
                "Original-state cancellation requires a pending transaction.");
        if (expectedOperation is not "Master Reset"
            and not "Safe Restore"
            and not "Schema Upgrade"
            and not "Customer Deposits Schema Upgrade"
            and not "Pending Orders Schema Upgrade"
            and not "Other Income Schema Upgrade"
            and not "Pending Jobs Schema Upgrade")
        {
            throw new InvalidOperationException(
                "Unsupported recovery operation. No MySQL setting was changed.");
        }

        using MySqlConnection root =
            LanServerMaintenancePreflight.OpenVerifiedAdministratorForRecovery();
        // Same incomplete-marker path that CompleteVerifiedFinalizationReceipt requires to be
        // absent.
        string journalPath = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData),
            "DalleTraLAN_DEV_MYSQL",
            "lan-maintenance-incomplete.marker");

        bool locked = false;

        try
        {
            // Non-blocking acquire, as in CompleteVerifiedFinalizationReceipt. A second recovery
            // on another connection gets 0 and stops here.
            if (Number(root,
                "SELECT GET_LOCK('" + MaintenanceLock + "', 0)") != 1L)
            {
                throw new InvalidOperationException(
                    "Another SERVER maintenance process holds the recovery lock.");
            }
            locked = true;

            // Same privilege test as the receipt path: a nonzero sum means the application account
            // could write through read_only.
            if (Number(root,
                  "SELECT (SELECT COUNT(*) FROM mysql.user "
                  + " WHERE User='gichosquare_lan' AND Super_priv='Y') + "
                  + "(SELECT COUNT(*) FROM mysql.global_grants "
                  + " WHERE USER='gichosquare_lan' "
                  + "AND PRIV='CONNECTION_ADMIN')") != 0L)
            {
                throw new InvalidOperationException(
                    "Application privileges can bypass protected recovery mode.");
            }

            // Baseline marker bytes, compared against a fresh read after the coordinator
            // inspection.
            byte[] expectedJournal = ReadSmallJournal(journalPath);
            // Pending mode asks the coordinator to examine the uncommitted outcome, passing
            // whether the original state must be unchanged. Otherwise it reads already-committed
            // evidence.
            LanServerMaintenanceRecoveryCoordinator.VerifiedEvidence expected =
                inspectPendingTransaction
                    ? LanServerMaintenanceRecoveryCoordinator.InspectPendingTransactionOutcome(
                        expectedOperation, requireOriginalStateUnchanged)
                    : LanServerMaintenanceRecoveryCoordinator
                        .InspectVerifiedEvidence(false);
            // Three-way choice. With requireOriginalStateUnchanged, the phase is always
            // "ORIGINAL_STATE_UNCHANGED". In pending mode, "Master Reset" expects
            // "RESET_OUTCOME_MATCHES_TARGET". With both flags false, "Schema Upgrade" expects
            // "SCHEMA_UPGRADE_COMMITTED_VERIFIED". "Safe Restore" falls to the final RESTORE_
            // entry of each branch.
            string expectedPhase =
                requireOriginalStateUnchanged
                ? "ORIGINAL_STATE_UNCHANGED"
                : inspectPendingTransaction
                ? expectedOperation == "Master Reset"
                ? "RESET_OUTCOME_MATCHES_TARGET"
                : expectedOperation == "Schema Upgrade"
                ? "SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET"
                : expectedOperation == "Customer Deposits Schema Upgrade"
                ? "DEPOSIT_SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET"
                : expectedOperation == "Pending Orders Schema Upgrade"
                ? "PENDING_ORDER_SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET"
                : expectedOperation == "Other Income Schema Upgrade"
                ? "OTHER_INCOME_SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET"
                : expectedOperation == "Pending Jobs Schema Upgrade"
                ? "PENDING_JOBS_SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET"
                : "RESTORE_OUTCOME_MATCHES_TARGET"
                : expectedOperation == "Master Reset"
                ? "RESET_COMMITTED_VERIFIED"
                : expectedOperation == "Schema Upgrade"
                ? "SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : expectedOperation == "Customer Deposits Schema Upgrade"
                ? "DEPOSIT_SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : expectedOperation == "Pending Orders Schema Upgrade"
                ? "PENDING_ORDER_SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : expectedOperation == "Other Income Schema Upgrade"
                ? "OTHER_INCOME_SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : expectedOperation == "Pending Jobs Schema Upgrade"
                ? "PENDING_JOBS_SCHEMA_UPGRADE_COMMITTED_VERIFIED"
                : "RESTORE_COMMITTED_VERIFIED";
            // Ordinal comparison, so case or culture differences count as a mismatch.
            if (!string.Equals(
                    expected.Operation,
                    expectedOperation,
                    StringComparison.Ordinal)
                || !string.Equals(
                    expected.Phase,
                    expectedPhase,
                    StringComparison.Ordinal))
            {
                throw new InvalidDataException(
                    "Recovery evidence does not match the selected outcome.");
            }
            // Unlike the receipt path, read_only must be exactly 1. This path expects the server
            // to have been left protected by the interrupted maintenance.
            if (!CryptographicOperations.FixedTimeEquals(
                    SHA256.HashData(expectedJournal),
                    SHA256.HashData(ReadSmallJournal(journalPath)))
                || Number(root, "SELECT @@GLOBAL.read_only") != 1L
                || Number(root, "SELECT @@GLOBAL.super_read_only") != 0L
                || Number(root,
                    "SELECT IS_USED_LOCK('" + MaintenanceLock + "')")
                    != Number(root, "SELECT CONNECTION_ID()"))
            {
                throw new InvalidOperationException(
                    "Recovery evidence or SERVER protection changed during verification.");
            }

            // In pending mode, with the target outcome verified, the commit line is written
            // durably first. The coordinator then re-reads in committed mode and must report the
            // committed phase. If that fails, the server stays read-only and the journal keeps the
            // appended line.
            if (expectedOperation == "Pending Orders Schema Upgrade"
                && inspectPendingTransaction
                && !requireOriginalStateUnchanged)
            {
                AppendPendingOrdersCommit(journalPath);
                var committed = LanServerMaintenanceRecoveryCoordinator
                    .InspectVerifiedEvidence(false);
                if (committed.Operation != expectedOperation
                    || committed.Phase
                        != "PENDING_ORDER_SCHEMA_UPGRADE_COMMITTED_VERIFIED")
                    throw new InvalidDataException(
                        "Pending Orders durable commit verification failed.");
            }
            // Same commit-then-reverify sequence as Pending Orders, using the Other Income phase
            // lines.
            if (expectedOperation == "Other Income Schema Upgrade"
                && inspectPendingTransaction
                && !requireOriginalStateUnchanged)
            {
                AppendOtherIncomeCommit(journalPath);
                var committed = LanServerMaintenanceRecoveryCoordinator
                    .InspectVerifiedEvidence(false);
                if (committed.Operation != expectedOperation
                    || committed.Phase
                        != "OTHER_INCOME_SCHEMA_UPGRADE_COMMITTED_VERIFIED")
                    throw new InvalidDataException(
                        "Other Income durable commit verification failed.");
            }
            // Same sequence again for Pending Jobs.
            if (expectedOperation == "Pending Jobs Schema Upgrade"
                && inspectPendingTransaction
                && !requireOriginalStateUnchanged)
            {
                AppendPendingJobsCommit(journalPath);
                var committed = LanServerMaintenanceRecoveryCoordinator
                    .InspectVerifiedEvidence(false);
                if (committed.Operation != expectedOperation
                    || committed.Phase
                        != "PENDING_JOBS_SCHEMA_UPGRADE_COMMITTED_VERIFIED")
                    throw new InvalidDataException(
                        "Pending Jobs durable commit verification failed.");
            }

            // The write unlock and marker deletion share one try, so a failure in either triggers
            // re-protection.
            try
            {
                using (MySqlCommand allow = new(
                    "SET PERSIST read_only = OFF", root))
                {
                    allow.CommandTimeout = 60;
                    allow.ExecuteNonQuery();
                }

                // Both flags must read 0 before the marker is deleted; otherwise the catch below
                // restores protection.
                if (Number(root, "SELECT @@GLOBAL.read_only") != 0L
                    || Number(root, "SELECT @@GLOBAL.super_read_only") != 0L)
                {
                    throw new InvalidOperationException(
                        "SERVER did not return to the expected writable state.");
                }

                // File.Delete is silent on a missing file, so the Exists check proves removal.
                File.Delete(journalPath);
                if (File.Exists(journalPath))
                    throw new IOException(
                        "Recovery marker was not removed.");
            }
            catch (Exception writeEx)
            {
                // Restores persisted read_only and checks it reads 1, with super_read_only at 0,
                // so a failed completion leaves the server protected and the marker available for
                // another attempt.
                try
                {
                    using MySqlCommand reprotect = new(
                        "SET PERSIST read_only = ON", root);
                    reprotect.CommandTimeout = 60;
                    reprotect.ExecuteNonQuery();
                    if (Number(root, "SELECT @@GLOBAL.read_only") != 1L
                        || Number(root, "SELECT @@GLOBAL.super_read_only") != 0L)
                        throw new InvalidOperationException(
                            "SERVER write protection could not be verified.");
                }
                catch (Exception reprotectEx)
                {
                    // Both the write failure and the re-protection failure are reported together.
                    throw new AggregateException(
                        "Recovery completion failed and automatic "
                        + "read-only re-protection was unsuccessful. "
                        + "Immediate supervised SERVER attention "
                        + "is required.",
                        writeEx,
                        reprotectEx);
                }
                // Protection is back, so the original failure propagates unchanged.
                throw;
            }

        }
        finally
        {
            // Releases only when this connection took the lock. Any release failure is ignored.
            if (locked)
            {
                try
                {
                    using MySqlCommand release = new(
                        "SELECT RELEASE_LOCK('" + MaintenanceLock + "')",
                        root);
                    release.ExecuteScalar();
                }
                catch
                {
                    // The MySQL connection also releases the lock when it closes.
                }
            }
        }
    }

    /// <summary>
    /// Recovers a production pre-mutation journal only as far as no
    /// stored-data mutation could have started. Post-mutation journals still
    /// require full finalization or matching rollback evidence.
    /// </summary>
    internal static void CancelInterruptedBeforeBusinessChanges()
    {
        // Same gate as the other entry points; refusing here leaves the server and journal
        // untouched.
        if (!AllowRecoveryWriteUnlock)
            throw new InvalidOperationException(
                "Supervised recovery is disabled. SERVER settings were not changed.");
        using MySqlConnection root =
            LanServerMaintenancePreflight.OpenVerifiedAdministratorForRecovery();
        // Same incomplete-marker path as CompletePreviouslyVerifiedOperation.
        string journal = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData),
            "DalleTraLAN_DEV_MYSQL",
            "lan-maintenance-incomplete.marker");
        bool locked = false;
        try
        {
            // Non-blocking acquire of the shared maintenance lock.
            if (Number(root,
                "SELECT GET_LOCK('" + MaintenanceLock + "', 0)") != 1L)
                throw new InvalidOperationException(
                    "Another maintenance or recovery process is active.");
            locked = true;
            // Refuses recovery if the application account holds SUPER or CONNECTION_ADMIN.
            if (Number(root,
                  "SELECT (SELECT COUNT(*) FROM mysql.user "
                  + " WHERE User='gichosquare_lan' AND Super_priv='Y') + "
                  + "(SELECT COUNT(*) FROM mysql.global_grants "
                  + " WHERE USER='gichosquare_lan' "
                  + " AND PRIV='CONNECTION_ADMIN')") != 0L)
                throw new InvalidOperationException(
                    "Application-account privileges are not safe for recovery.");
            // Baseline bytes taken before the journal is parsed and the backup and live state are
            // checked.
            byte[] expected = ReadSmallJournal(journal);
            // Parses the lines again separately from the baseline bytes. Throws unless the journal
            // describes a state before any stored data changed and the live database still matches
            // it.
            VerifyPreMutationJournal(File.ReadAllLines(journal), root);
            // A connection id of 0 or below is rejected before it is compared with the lock
            // holder's id.
            if (Number(root, "SELECT CONNECTION_ID()") <= 0L
                || Number(root,
                    "SELECT IS_USED_LOCK('" + MaintenanceLock + "')")
                    != Number(root, "SELECT CONNECTION_ID()")
                || Number(root, "SELECT @@GLOBAL.read_only") != 1L
                || Number(root, "SELECT @@GLOBAL.super_read_only") != 0L
                || !CryptographicOperations.FixedTimeEquals(
                    SHA256.HashData(expected),
                    SHA256.HashData(ReadSmallJournal(journal))))
                throw new InvalidOperationException(
                    "Recovery ownership, SERVER state, or journal changed.");
            // Unlock and journal deletion are handled together so any failure leads to
            // re-protection.
            try
            {
                using (MySqlCommand allow = new(
                    "SET PERSIST read_only = OFF", root))
                {
                    allow.CommandTimeout = 60;
                    allow.ExecuteNonQuery();
                }
                // Confirms both flags read 0 before the journal is removed.
                if (Number(root, "SELECT @@GLOBAL.read_only") != 0L
                    || Number(root, "SELECT @@GLOBAL.super_read_only") != 0L)
                    throw new InvalidOperationException(
                        "SERVER did not return to its normal "
                        + "writable state.");
                // Removal is confirmed by Exists, since a missing file does not make File.Delete
                // fail.
                File.Delete(journal);
                if (File.Exists(journal))
                    throw new IOException(
                        "Recovery journal could not be removed.");
            }
            catch (Exception writeEx)
            {
                // Re-protection here checks only read_only reading 1.
                try
                {
                    using MySqlCommand reprotect = new(
                        "SET PERSIST read_only = ON", root);
                    reprotect.CommandTimeout = 60;
                    reprotect.ExecuteNonQuery();
                    if (Number(root, "SELECT @@GLOBAL.read_only") != 1L)
                        throw new InvalidOperationException(
                            "Read-only protection could not be confirmed.");
                }
                catch (Exception ex)
                {
                    throw new AggregateException(
                        "Early recovery could not complete and SERVER "
                        + "protection could not be verified. "
                        + "Administrator intervention is required.",
                        writeEx,
                        ex);
                }
                // Unlike the other methods, this path does not rethrow the original exception. It
                // wraps it in a new exception whose message says protection was restored and the
                // evidence should be kept.
                throw new InvalidOperationException(
                    "Early recovery did not finish. SERVER read-only "
                    + "protection was restored; keep the recovery "
                    + "evidence.",
                    writeEx);
            }
        }
        finally
        {
            if (locked)
            {
                try
                {
                    using MySqlCommand release = new(
                        "SELECT RELEASE_LOCK('" + MaintenanceLock + "')",
                        root);
                    release.ExecuteScalar();
                }
                catch
                {
                    // Connection closure releases it.
                }
            }
        }
    }

    private static void VerifyPreMutationJournal(
        string[] lines, MySqlConnection root)
    {
        // CreatedUTC must parse with a zero offset. A value ending in Z or +00:00 passes; one with
        // +02:00 fails. A value without a zone takes the local offset, so it passes only where
        // local time is UTC.
        if (lines.Length < 2
            || lines[0] != "DalleTraLAN-Maintenance-Incomplete-v1"
            || !lines[1].StartsWith("CreatedUTC=", StringComparison.Ordinal)
            || !DateTimeOffset.TryParse(
                lines[1]["CreatedUTC=".Length..],
                out DateTimeOffset createdUtc)
            || createdUtc.Offset != TimeSpan.Zero)
            throw new InvalidDataException(
                "Invalid pre-mutation recovery journal.");
        // A journal that ends at two lines, or at the restore phase line,
        // was interrupted before its safety backup was recorded.
        if (lines.Length == 2
            || lines.Length == 3
               && lines[2] == "Phase=RESTORE_PREPARING_SAFETY_BACKUP")
            return;
        // Restore journals carry one extra line before the backup fields, which shifts them by one
        // index.
        bool restorePhase =
            lines[2] == "Phase=RESTORE_PREPARING_SAFETY_BACKUP";
        // Index of BackupPathB64: 3 for restore journals, 2 otherwise.
        int fixedIndex = restorePhase ? 3 : 2;
        // Every remaining journal carries two backup lines. Current restore
        // and Master Reset journals add option and original-state lines
        // after those backup fields, up to a bounded length.
        if (lines.Length < fixedIndex + 2
            || lines.Length
               > (restorePhase ? 8 : 7)
            || !lines[fixedIndex].StartsWith(
                "BackupPathB64=", StringComparison.Ordinal)
            || !lines[fixedIndex + 1].StartsWith(
                "BackupSHA256=", StringComparison.Ordinal))
            throw new InvalidDataException(
                "Unknown or incomplete pre-mutation journal.");
        // Stays null when the journal carries no original-state fingerprint; the live-state
        // comparison at the end is then skipped.
        string? expectedOriginal = null;
        if (restorePhase)
        {
            // Explicit restore phase requires its authority/target
            // identity; the source digest and local original-state
            // fingerprint may be absent until their backup/source identity
            // has been durably verified.
            if (lines.Length >= 6 && !System.Text.RegularExpressions.Regex
                .IsMatch(lines[5], @"\APhase=RESTORE_STAGING_SCHEMA=gsq_restore_stage_[0-9a-f]{16}\z"))
                throw new InvalidDataException(
                    "Invalid pre-mutation staging identity.");
            if (lines.Length >= 7 && !System.Text.RegularExpressions.Regex
                .IsMatch(lines[6], @"\APhase=RESTORE_SOURCE_SHA256=[0-9A-F]{64}\z"))
                throw new InvalidDataException(
                    "Invalid pre-mutation source digest.");
            // Only an eight-line restore journal carries the original-state line. Its format is
            // checked later, together with the other kinds.
            if (lines.Length == 8)
                expectedOriginal = lines[7];
        }
        else if (lines.Length == 5
            && System.Text.RegularExpressions.Regex
                .IsMatch(lines[4],
                    @"\APhase=ORIGINAL_LIVE_SHA256=[0-9A-F]{64}\z"))
            expectedOriginal = lines[4];
        else if (lines.Length >= 5)
        {
            // Current Master Reset journals append option and state
            // lines after the backup fields.
            if (!System.Text.RegularExpressions.Regex.IsMatch(
                    lines[4], @"\APhase=RESET_OPTIONS=[0-7]\z"))
                throw new InvalidDataException(
                    "Invalid Master Reset clearing options.");
            // The original-state line is optional until the journal reaches six lines.
            if (lines.Length >= 6)
            {
                expectedOriginal = lines[5];
                if (!System.Text.RegularExpressions.Regex.IsMatch(
                        expectedOriginal,
                        @"\APhase=ORIGINAL_LIVE_SHA256=[0-9A-F]{64}\z"))
                    throw new InvalidDataException(
                        "Invalid original-state fingerprint.");
            }
            // A seventh line, when present, must be the expected-reset fingerprint, which this
            // check validates for format only.
            if (lines.Length == 7 && !System.Text.RegularExpressions.Regex
                .IsMatch(lines[6],
                    @"\APhase=RESET_EXPECTED_SHA256=[0-9A-F]{64}\z"))
                throw new InvalidDataException(
                    "Invalid expected Master Reset fingerprint.");
        }
        // The digest must be exactly 64 uppercase hex characters, matching the uppercase output
        // that Convert.FromHexString accepts below.
        string expectedSha = lines[fixedIndex + 1].Substring(
            "BackupSHA256=".Length);
        if (!System.Text.RegularExpressions.Regex.IsMatch(
                expectedSha, @"\A[0-9A-F]{64}\z"))
            throw new InvalidDataException(
                "Invalid pre-mutation backup digest.");

        string backup;
        try
        {
            // The path is stored base64-encoded; the encoded text is capped at 4096 characters and
            // may not be empty.
            string encoded = lines[fixedIndex].Substring(
                "BackupPathB64=".Length);
            if (encoded.Length == 0 || encoded.Length > 4096)
                throw new FormatException();
            // The decoder is created to throw on invalid UTF-8. That error is an
            // ArgumentException, so the catch below turns it into InvalidDataException.
            backup = new UTF8Encoding(false, true)
                .GetString(Convert.FromBase64String(encoded));
            // The decoded path must be at most 2048 characters and fully qualified. GetFullPath
            // then normalizes segments such as "..", so the file-name prefix check sees the real
            // name.
            if (backup.Length > 2048
                || !LanServerMaintenanceRecoveryCoordinator.IsPathFullyQualified(backup))
                throw new FormatException();
            backup = Path.GetFullPath(backup);
        }
        catch (Exception ex)
            when (ex is FormatException or ArgumentException
                or NotSupportedException)
        {
            throw new InvalidDataException(
                "Invalid pre-mutation safety backup reference.");
        }
        // The kind of journal without a restore line is inferred from the backup's file name; a
        // restore journal is never treated as an upgrade.
        bool upgradeJournal = !restorePhase
            && Path.GetFileName(backup).StartsWith(
                "DalleTraLAN_MySQL_BeforeSchemaUpgrade_",
                StringComparison.OrdinalIgnoreCase);
        // The prefix the backup name must carry for this journal kind. The check ignores case.
        string expectedPrefix = restorePhase
            ? "DalleTraLAN_MySQL_BeforeRestore_"
            : upgradeJournal
                ? "DalleTraLAN_MySQL_BeforeSchemaUpgrade_"
                : "DalleTraLAN_MySQL_BeforeMasterReset_";
        // The backup must exist and pass DatabaseHelper's validation. It also must not be older
        // than two seconds before CreatedUTC. For example, if created is 10:00:05, a file written
        // at 10:00:03.5 passes and one written at 10:00:02 fails.
        if (!Path.GetFileName(backup).StartsWith(
                expectedPrefix, StringComparison.OrdinalIgnoreCase)
            || !File.Exists(backup)
            // A just-after-backup crash can leave a few metadata-second
            // skew. Two seconds safely covers journaling, rounding, and
            // clock boundaries while rejecting an unrelated old file.
            || File.GetLastWriteTimeUtc(backup)
                < createdUtc.UtcDateTime.AddSeconds(-2)
            || !DatabaseHelper.ValidateBackupDatabase(
                backup, out _))
            throw new InvalidDataException(
                "Pre-mutation safety backup verification failed.");
        // Streams the file into SHA-256 and compares it in constant time with the recorded digest,
        // so any byte change since journaling is rejected.
        using (FileStream stream = File.OpenRead(backup))
        {
            byte[] actual = SHA256.HashData(stream);
            if (!CryptographicOperations.FixedTimeEquals(
                actual, Convert.FromHexString(expectedSha)))
            {
                throw new InvalidDataException(
                    "Pre-mutation safety backup checksum changed.");
            }
        }

        // At most one flag becomes true, selecting which pre-upgrade fingerprint applies below.
        // None stays set when the legacy table-set check succeeds.
        bool legacyUpgrade21 = false;
        bool newUpgrade23 = false;
        bool newOtherIncomeUpgrade25 = false;
        bool pendingJobsUpgrade26 = false;
        // Probes the schema shapes in order: legacy, original 21, new 23, 25, then 26. Each
        // InvalidDataException moves on to the next probe. The final probe has no catch, so a
        // database matching none of the shapes fails with its exception. Any other exception type
        // stops the cascade immediately.
        if (upgradeJournal)
        {
            try
            {
                LanServerMaintenanceRecoveryCoordinator
                    .VerifyLegacyUpgradeTableSet(root);
            }
            catch (InvalidDataException)
            {
                try
                {
                    CustomerDepositSchemaUpgrade.VerifyOriginal21TablesForRecovery(
                        root);
                    legacyUpgrade21 = true;
                }
                catch (InvalidDataException)
                {
                    try
                    {
                        CustomerDepositSchemaUpgrade
                            .VerifyNew23TablesForRecovery(root, false);
                        newUpgrade23 = true;
                    }
                    catch (InvalidDataException)
                    {
                        try
                        {
                            PendingOrderSchemaDefinition.Verify25Tables(
                                root, false, false, false);
                            newOtherIncomeUpgrade25 = true;
                        }
                        catch (InvalidDataException)
                        {
                            PendingOrderSchemaDefinition.Verify26Tables(
                                root, false, false);
                            pendingJobsUpgrade26 = true;
                        }
                    }
                }
            }
        }

        // Only journals that recorded an original-state fingerprint get the live comparison.
        if (expectedOriginal is not null)
        {
            byte[] expectedFingerprint;
            // The prefix and hex format are re-validated here because the eight-line restore
            // journal's last line was not pattern-checked earlier.
            if (!expectedOriginal.StartsWith(
                    "Phase=ORIGINAL_LIVE_SHA256=",
                    StringComparison.Ordinal)
                || !System.Text.RegularExpressions.Regex.IsMatch(
                    expectedOriginal["Phase=ORIGINAL_LIVE_SHA256=".Length..],
                    @"\A[0-9A-F]{64}\z"))
                throw new InvalidDataException(
                    "Invalid original-state fingerprint.");
            // Upgrade journals use the fingerprint for the detected schema shape. A legacy table
            // set uses the legacy business-data fingerprint. Restore and Master Reset journals
            // hash the full live state.
            string current = upgradeJournal
                ? pendingJobsUpgrade26
                    ? LanServerSafeRestorePromotion
                        .ComputePrePendingJobsUpgradeFingerprint(root)
                    : newOtherIncomeUpgrade25
                    ? LanServerSafeRestorePromotion
                        .ComputePreOtherIncomeUpgradeFingerprint(root)
                    : newUpgrade23
                    ? LanServerSafeRestorePromotion
                        .ComputePrePendingOrderUpgradeFingerprint(root)
                    : legacyUpgrade21
                    ? LanServerSafeRestorePromotion
                        .ComputePreDepositUpgradeFingerprint(root)
                    : LanServerSafeRestorePromotion
                        .ComputeLegacyBusinessDataFingerprint(root)
                : LanServerSafeRestorePromotion
                    .ComputeFullLiveStateFingerprint(root, null);
            expectedFingerprint =
                Convert.FromHexString(expectedOriginal["Phase=ORIGINAL_LIVE_SHA256=".Length..]);
            // A constant-time byte comparison. Any difference means live data moved after the
            // journal was written, so recovery is refused.
            if (!CryptographicOperations.FixedTimeEquals(
                    expectedFingerprint, Convert.FromHexString(current)))
            {
                throw new InvalidDataException(
                    "Original live data changed before recovery.");
            }
        }
    }
    /// <summary>
    /// Finishes an interrupted Pending Orders upgrade. The coordinator must report it uncommitted
    /// at the Interrupted24 state; the method then creates PendingOrderItems, requires the
    /// Complete25 state and appends the commit line. It releases the lock, then calls
    /// CompletePreviouslyVerifiedOperation, which opens its own connection and lock to lift
    /// read_only. The recovery gate flag is checked only in that final call.
    /// </summary>
    internal static void ResumeInterruptedPendingOrdersUpgrade()
    {
        using MySqlConnection root =
            LanServerMaintenancePreflight
                .OpenVerifiedAdministratorForRecovery();
        string journalPath = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData),
            "DalleTraLAN_DEV_MYSQL",
            "lan-maintenance-incomplete.marker");
        bool locked = false;
        try
        {
            if (Number(root,
                "SELECT GET_LOCK('" + MaintenanceLock + "', 0)") != 1L)
                throw new InvalidOperationException(
                    "SERVER recovery lock is unavailable.");
            locked = true;
            // Combines the lock-ownership, read_only = 1, super_read_only = 0 and privilege checks
            // into a single refusal.
            if (Number(root,
                "SELECT IS_USED_LOCK('" + MaintenanceLock + "')")
                    != Number(root, "SELECT CONNECTION_ID()")
                || Number(root, "SELECT @@GLOBAL.read_only") != 1L
                || Number(root, "SELECT @@GLOBAL.super_read_only") != 0L
                || Number(root,
                    "SELECT (SELECT COUNT(*) FROM mysql.user "
                    + "WHERE User='gichosquare_lan' AND Super_priv='Y') + "
                    + "(SELECT COUNT(*) FROM mysql.global_grants "
                    + "WHERE USER='gichosquare_lan' "
                    + "AND PRIV='CONNECTION_ADMIN')") != 0L)
                throw new InvalidOperationException(
                    "Protected SERVER recovery is not owned.");
            // Baseline journal bytes; the journal must stay identical through both inspections and
            // the table creation.
            byte[] expectedJournal = ReadSmallJournal(journalPath);
            LanServerMaintenanceRecoveryCoordinator
                .PendingOrderRecoveryEvidence before =
                LanServerMaintenanceRecoveryCoordinator
                    .InspectPendingOrdersUpgradeRecovery(false);
            // The upgrade must be uncommitted and stopped at Interrupted24, and the journal
            // unchanged; otherwise no DDL runs.
            if (before.Committed
                || before.State
                    != LanServerMaintenanceRecoveryCoordinator
                        .PendingOrderRecoveryState.Interrupted24
                || !CryptographicOperations.FixedTimeEquals(
                    SHA256.HashData(expectedJournal),
                    SHA256.HashData(ReadSmallJournal(journalPath))))
                throw new InvalidDataException(
                    "Interrupted 24-table evidence changed.");
            // Each order line is unique per (PendingOrderId, LineNumber), and items are deleted
            // along with their order. The check constraint rejects, for example, LineNumber 0,
            // Quantity 0 or a negative UnitPrice.
            const string createSql =
                "CREATE TABLE PendingOrderItems (\r\n" +
                "    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,\r\n" +
                "    PendingOrderId INT NOT NULL,\r\n" +
                "    LineNumber INT NOT NULL,\r\n" +
                "    ProductId INT NULL,\r\n" +
                "    Description VARCHAR(500) NOT NULL,\r\n" +
                "    Quantity DECIMAL(18,4) NOT NULL,\r\n" +
                "    UnitPrice DECIMAL(18,4) NOT NULL,\r\n" +
                "    LineTotal DECIMAL(18,2) NOT NULL,\r\n" +
                "    InventoryItemsJson JSON NULL,\r\n" +
                "    UNIQUE KEY UX_PendingOrderItems_OrderLine (PendingOrderId, LineNumber),\r\n" +
                "    INDEX IX_PendingOrderItems_ProductId (ProductId),\r\n" +
                "    CONSTRAINT FK_PendingOrderItems_Order\r\n" +
                "        FOREIGN KEY (PendingOrderId) REFERENCES PendingOrders(Id)\r\n" +
                "        ON DELETE CASCADE,\r\n" +
                "    CONSTRAINT CHK_PendingOrderItems_Values\r\n" +
                "        CHECK (LineNumber >= 1 AND Quantity > 0\r\n" +
                "               AND UnitPrice >= 0 AND LineTotal >= 0)\r\n" +
                ") ENGINE=InnoDB;";
            using (MySqlCommand cmd = new(createSql, root))
                cmd.ExecuteNonQuery();
            // Re-inspection must now report the complete Complete25 state, still uncommitted, with
            // an unchanged journal, before the commit line is added.
            var after = LanServerMaintenanceRecoveryCoordinator
                .InspectPendingOrdersUpgradeRecovery(false);
            if (after.Committed
                || after.State
                    != LanServerMaintenanceRecoveryCoordinator
                        .PendingOrderRecoveryState.Complete25
                || !CryptographicOperations.FixedTimeEquals(
                    SHA256.HashData(expectedJournal),
                    SHA256.HashData(ReadSmallJournal(journalPath))))
                throw new InvalidDataException(
                    "Interrupted Pending Orders recovery was not verified.");
            // The journal now ends with the committed phase, which the final call below expects
            // from committed-mode evidence.
            AppendPendingOrdersCommit(journalPath);
        }
        finally
        {
            // The lock must be released here because the final call takes it on a different
            // connection. With a 0 timeout, it would fail if this connection still held it.
            if (locked)
            {
                try
                {
                    using MySqlCommand release = new(
                        "SELECT RELEASE_LOCK('" + MaintenanceLock + "')",
                        root);
                    release.ExecuteScalar();
                }
                catch
                {
                    // MySQL releases the lock when the connection closes.
                }
            }
        }
        // Runs with both flags false, so it expects
        // "PENDING_ORDER_SCHEMA_UPGRADE_COMMITTED_VERIFIED" and then turns read_only off and
        // deletes the journal.
        CompletePreviouslyVerifiedOperation(
            "Pending Orders Schema Upgrade",
            false,
            false);
    }

    /// <summary>
    /// Requires exactly six lines ending in the may-have-started phase, so a commit line can never
    /// be appended twice. A journal that already has seven lines is rejected.
    /// </summary>
    private static void AppendPendingJobsCommit(string path)
    {
        string[] lines = File.ReadAllLines(path);
        if (lines.Length != 6
            || lines[5] != "Phase=PENDING_JOBS_SCHEMA_UPGRADE_MAY_HAVE_STARTED")
            throw new InvalidDataException(
                "Pending Jobs journal is not ready for commit.");
        using FileStream stream = new(
            path, FileMode.Open, FileAccess.Write, FileShare.Read);
        // Seeks to the end so the existing six lines are kept and only the new line is added.
        stream.Seek(0, SeekOrigin.End);
        using StreamWriter writer = new(
            stream, new UTF8Encoding(false), bufferSize: 1024, leaveOpen: true);
        writer.WriteLine("Phase=PENDING_JOBS_SCHEMA_UPGRADE_COMMITTED_VERIFIED");
        // The writer is flushed into the stream, and the stream is flushed to disk. The commit
        // line is therefore durable before read_only is lifted.
        writer.Flush();
        stream.Flush(flushToDisk: true);
    }

    /// <summary>
    /// Same append-once rule and durable flush as the Pending Jobs version, using the Other Income
    /// phase names.
    /// </summary>
    private static void AppendOtherIncomeCommit(string path)
    {
        string[] lines = File.ReadAllLines(path);
        if (lines.Length != 6
            || lines[5] != "Phase=OTHER_INCOME_SCHEMA_UPGRADE_MAY_HAVE_STARTED")
            throw new InvalidDataException(
                "Other Income journal is not ready for commit.");
        using FileStream stream = new(
            path, FileMode.Open, FileAccess.Write, FileShare.Read);
        stream.Seek(0, SeekOrigin.End);
        using StreamWriter writer = new(
            stream, new UTF8Encoding(false), bufferSize: 1024, leaveOpen: true);
        writer.WriteLine("Phase=OTHER_INCOME_SCHEMA_UPGRADE_COMMITTED_VERIFIED");
        writer.Flush();
        stream.Flush(flushToDisk: true);
    }

    /// <summary>
    /// Same append-once rule and durable flush, used both by pending-mode completion and by
    /// ResumeInterruptedPendingOrdersUpgrade.
    /// </summary>
    private static void AppendPendingOrdersCommit(string path)
    {
        string[] lines = File.ReadAllLines(path);
        if (lines.Length != 6
            || lines[5] != "Phase=PENDING_ORDER_SCHEMA_UPGRADE_MAY_HAVE_STARTED")
            throw new InvalidDataException(
                "Pending Orders journal is not ready for commit.");
        using FileStream stream = new(
            path, FileMode.Open, FileAccess.Write, FileShare.Read);
        stream.Seek(0, SeekOrigin.End);
        using StreamWriter writer = new(
            stream, new UTF8Encoding(false), bufferSize: 1024,
            leaveOpen: true);
        writer.WriteLine(
            "Phase=PENDING_ORDER_SCHEMA_UPGRADE_COMMITTED_VERIFIED");
        writer.Flush();
        stream.Flush(flushToDisk: true);
    }

    /// <summary>
    /// Returns the raw marker bytes only when they are between 1 and 8192 bytes long. A missing
    /// file is reported as damaged data rather than a file-not-found error.
    /// </summary>
    private static byte[] ReadSmallJournal(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists || info.Length < 1
            || info.Length > 8 * 1024)
            throw new InvalidDataException(
                "The maintenance recovery journal is "
                + "missing or damaged.");
        byte[] value = File.ReadAllBytes(path);
        // The size is checked again after reading because the file can change between the FileInfo
        // check and the read.
        if (value.Length < 1
            || value.Length > 8 * 1024)
            throw new InvalidDataException(
                "The maintenance recovery journal changed "
                + "during inspection.");
        return value;
    }

    /// <summary>
    /// Runs a scalar query on the verified connection and converts the result to long. A NULL
    /// result comes back as DBNull, which Convert.ToInt64 cannot convert, so the call throws
    /// instead of returning a value to compare.
    /// </summary>
    private static long Number(
        MySqlConnection root, string sql)
    {
        // Refuses to run on a closed connection, since a reopened session would not own the named
        // lock.
        if (root.State != System.Data.ConnectionState.Open)
            throw new InvalidOperationException(
                "The verified SERVER connection is no longer open.");
        using MySqlCommand command = new(sql, root);
        // A 30-second limit for the short status queries; the read_only changes use 60 seconds.
        command.CommandTimeout = 30;
        return Convert.ToInt64(command.ExecuteScalar());
    }

    /// <summary>
    /// Gate read at the start of CompleteVerifiedFinalizationReceipt,
    /// CompletePreviouslyVerifiedOperation and CancelInterruptedBeforeBusinessChanges.
    /// ResumeInterruptedPendingOrdersUpgrade reaches it through its final call.
    /// </summary>
    private static readonly bool
        AllowRecoveryWriteUnlock = true;
}
