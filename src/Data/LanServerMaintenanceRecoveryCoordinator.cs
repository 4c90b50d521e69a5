/*
 * Checks the outcome of a LAN SERVER maintenance run (Master Reset, Safe Restore and several
 * schema upgrades) by matching the MySQL database and files on disk against a short line-based
 * journal kept under the common application data folder. Each entry point reads either the
 * incomplete marker or the finalization receipt through ReadBoundedLines and checks its exact line
 * layout. It then confirms the recorded safety backup by name, validity and SHA-256 in
 * VerifySafetyBackup, inspects the live table set and structure, and compares recorded
 * fingerprints with freshly computed ones in fixed time. InspectVerifiedEvidence handles journals
 * ending in a committed phase, and InspectPendingTransactionOutcome handles interrupted ones
 * against a caller-chosen outcome; both hand the three newest upgrades to dedicated inspectors. A
 * mismatch ends in an exception rather than a false return, and success yields a VerifiedEvidence
 * record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MySqlConnector;

namespace DalleTra.Data;

/// <summary>
/// Keeps no state between calls. Each entry point opens its own administrator connection and
/// rereads the journal from disk. That is what lets InspectVerifiedEvidence call an
/// upgrade-specific inspector while its own connection is still open.
/// </summary>
internal static class LanServerMaintenanceRecoveryCoordinator
{
    /// <summary>
    /// Database name that a recovery connection must report, and the TABLE_SCHEMA filter used in
    /// every information_schema query here.
    /// </summary>
    private const string Schema = "dalletra_lan_dev";
    /// <summary>
    /// Folder under CommonApplicationData that holds both markers and the RestoreStagingEvidence
    /// subfolder.
    /// </summary>
    private const string ServerFolder = "DalleTraLAN_DEV_MYSQL";
    /// <summary>
    /// A staging schema name must be this prefix followed by exactly 16 lowercase hex digits;
    /// ValidStageName enforces that.
    /// </summary>
    private const string StagePrefix = "gsq_restore_stage_";
    /// <summary>
    /// Must be the first journal line. Any other first line rejects the journal before its phases
    /// are read.
    /// </summary>
    private const string JournalHeader = "DalleTraLAN-Maintenance-Incomplete-v1";
    /// <summary>
    /// Journal read during ordinary recovery. When a finalization receipt is used, this file must
    /// not exist; both files together are treated as a conflict.
    /// </summary>
    private const string IncompleteMarkerName = "lan-maintenance-incomplete.marker";
    /// <summary>
    /// Receipt journal read when useFinalizationReceipt is true. It must describe a committed
    /// operation.
    /// </summary>
    private const string FinalizationMarkerName = "lan-maintenance-finalization-ready.marker";
    /// <summary>
    /// File-name prefix required of the safety backup for the general, deposit and the three newest
    /// schema upgrades. VerifySafetyBackup compares it case-insensitively.
    /// </summary>
    private const string SchemaUpgradeBackupPrefix = "DalleTraLAN_MySQL_BeforeSchemaUpgrade_";
    /// <summary>
    /// InspectVerifiedEvidence treats every journal line starting with this prefix as a phase. The
    /// record prefixes below that also begin with "Phase=" therefore appear in the phase list too,
    /// for example as "ORIGINAL_LIVE_SHA256=&lt;hex&gt;". As a result, a phase test on "RESET_"
    /// also matches a "RESET_OPTIONS=" line.
    /// </summary>
    private const string PhasePrefix = "Phase=";
    private const string CreatedPrefix = "CreatedUTC=";
    /// <summary>
    /// The value after this prefix is Base64 of a UTF-8 file path. DecodePath turns it back into a
    /// full path, and VerifySafetyBackup rejects encodings longer than 4096 characters first.
    /// </summary>
    private const string BackupPathPrefix = "BackupPathB64=";
    /// <summary>
    /// Holds the backup's SHA-256 as 64 uppercase hex digits. It is compared ordinally with
    /// FileSha256, whose Convert.ToHexString output is uppercase as well.
    /// </summary>
    private const string BackupShaPrefix = "BackupSHA256=";
    /// <summary>
    /// A fingerprint line carries 64 uppercase hex digits after this prefix.
    /// ValidOriginalFingerprintRecord checks the form, and the inspectors decode both sides to
    /// bytes before comparing.
    /// </summary>
    private const string OriginalFingerprintPrefix = "Phase=ORIGINAL_LIVE_SHA256=";
    /// <summary>
    /// The value is a single digit from 0 to 7, read by ReadResetOptions and cast straight to
    /// MasterResetClearOptions.
    /// </summary>
    private const string ResetOptionsPrefix = "Phase=RESET_OPTIONS=";
    /// <summary>
    /// Fingerprint the database should have after a Master Reset that recorded clearing options. It
    /// is checked against ComputeFullLiveStateFingerprint once the reset is verified.
    /// </summary>
    private const string ResetExpectedPrefix = "Phase=RESET_EXPECTED_SHA256=";
    /// <summary>
    /// Together with RestoreSourcePrefix, this must appear before RESTORE_MAY_HAVE_STARTED.
    /// VerifyRestoreStage uses the value to find the staging evidence file.
    /// </summary>
    private const string RestoreStagingPrefix = "Phase=RESTORE_STAGING_SCHEMA=";
    private const string RestoreSourcePrefix = "Phase=RESTORE_SOURCE_SHA256=";
    /// <summary>
    /// Returns 1 when the server's global read_only flag is on. The inspectors treat 1 as a
    /// protected SERVER and any other value as writable.
    /// </summary>
    private const string ReadOnlyQuery = "SELECT @@GLOBAL.read_only";

    /// <summary>
    /// The 21 base tables of the upgraded payment schema. Removing SalePayments gives the 20-table
    /// set that VerifyLegacyUpgradeTableSet expects, and VerifyCompletedReset grows larger sets
    /// from this one when later upgrades are present.
    /// </summary>
    private static readonly string[] ExpectedTables =
    {
        "ApplicationSettings", "AuditLogs", "Categories", "CreditPayments", "CreditSales", "Customers",
        "DailyCashOpening", "DailyNonCashOpening", "ExpenseCategories", "Expenses", "InventoryItems",
        "InventoryPurchases", "InventoryUnits", "ProductInventory", "Products", "Sales", "SaleItems",
        "SalePayments", "StockMovements", "Suppliers", "Users"
    };

    /// <summary>
    /// Builds the list of tables a completed Master Reset must leave empty. The list depends on the
    /// clearing options and on which upgrade tables exist; VerifyCompletedReset detects those and
    /// passes them as flags. ApplicationSettings, Users and InventoryUnits are never in the list.
    /// </summary>
    private static string[] GetResetTablesForOptions(
        MasterResetClearOptions options,
        bool includeDepositTables = false,
        bool includePendingOrderTables = false,
        bool includeOtherIncomeTable = false,
        bool includePendingJobsTable = false)
    {
        // Any bit outside these three flags fails here. This bounds the digit 0 to 7 that
        // ReadResetOptions casts, so a value such as 8 in the enum cannot silently clear nothing
        // extra.
        const MasterResetClearOptions knownOptions =
            MasterResetClearOptions.Inventory | MasterResetClearOptions.ProductsAndServices | MasterResetClearOptions.Suppliers;
        if ((options & ~knownOptions) != 0)
            throw new InvalidDataException("Unrecognized Master Reset clearing options.");

        bool clearInventory = (options & MasterResetClearOptions.Inventory) != 0;
        bool clearProducts = (options & MasterResetClearOptions.ProductsAndServices) != 0;
        bool clearSuppliers = (options & MasterResetClearOptions.Suppliers) != 0;

        var tables = new List<string> { "AuditLogs", "CreditPayments", "CreditSales", "SalePayments", "SaleItems" };
        // Insert(0) puts each later table in front of the earlier ones. With every flag set, the
        // list starts PendingJobs, OtherIncome, PendingOrderItems, PendingOrders,
        // CustomerDepositTransactions, CustomerDeposits, AuditLogs.
        if (includeDepositTables)
        {
            tables.Insert(0, "CustomerDeposits");
            tables.Insert(0, "CustomerDepositTransactions");
        }
        if (includePendingOrderTables)
        {
            tables.Insert(0, "PendingOrders");
            tables.Insert(0, "PendingOrderItems");
        }
        if (includeOtherIncomeTable)
            tables.Insert(0, "OtherIncome");
        if (includePendingJobsTable)
            tables.Insert(0, "PendingJobs");
        if (clearInventory)
            tables.Add("StockMovements");
        // ProductInventory is cleared when either inventory or products are cleared. With only
        // ProductsAndServices it still joins the list, while StockMovements and InventoryPurchases
        // do not.
        if (clearInventory || clearProducts)
            tables.Add("ProductInventory");
        if (clearInventory)
            tables.Add("InventoryPurchases");
        tables.AddRange(new[] { "Expenses", "Sales", "Customers" });
        if (clearProducts)
        {
            tables.Add("Products");
            tables.Add("Categories");
        }
        if (clearInventory)
            tables.Add("InventoryItems");
        tables.AddRange(new[] { "ExpenseCategories", "DailyCashOpening", "DailyNonCashOpening" });
        if (clearSuppliers)
            tables.Add("Suppliers");
        // Worked example: Inventory alone, no extra tables, gives 15 names: the five base tables,
        // then StockMovements, ProductInventory, InventoryPurchases, Expenses, Sales, Customers,
        // InventoryItems, ExpenseCategories, DailyCashOpening, DailyNonCashOpening.
        return tables.ToArray();
    }

    /// <summary>
    /// Classifies an interrupted or committed Pending Orders upgrade by which of its new tables
    /// exist. It checks the journal, the backup, table engines and structure, the read-only rule
    /// and, on a protected server, the fingerprint of the original tables. The result feeds both
    /// InspectVerifiedEvidence and InspectPendingTransactionOutcome.
    /// </summary>
    internal static PendingOrderRecoveryEvidence InspectPendingOrdersUpgradeRecovery(bool useFinalizationReceipt = false)
    {
        using MySqlConnection connection = useFinalizationReceipt
            ? LanServerMaintenancePreflight.OpenVerifiedAdministratorForFinalizationReceipt(out _, out _)
            : LanServerMaintenancePreflight.OpenVerifiedAdministratorForRecovery();

        string serverRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ServerFolder);
        string incompleteMarker = Path.Combine(serverRoot, IncompleteMarkerName);
        // Reading the receipt is allowed only when no incomplete journal remains. Otherwise two
        // records would describe the same run.
        if (useFinalizationReceipt && File.Exists(incompleteMarker))
            throw new InvalidDataException("Conflicting maintenance journal and receipt.");

        // Size and line limits come from ReadBoundedLines. A missing file throws with this message
        // before any layout check.
        string[] journal = ReadBoundedLines(
            Path.Combine(serverRoot, useFinalizationReceipt ? FinalizationMarkerName : IncompleteMarkerName),
            8192L,
            "Pending Orders recovery journal is missing or invalid.");
        // Layout: header, CreatedUTC, backup path, backup hash, original fingerprint,
        // MAY_HAVE_STARTED, and an optional seventh COMMITTED_VERIFIED line. Six lines mean
        // interrupted and seven mean committed. A receipt must be the seven-line form.
        bool committed = journal.Length == 7;
        if ((journal.Length != 6 && !committed)
            || journal[0] != JournalHeader
            || !journal[1].StartsWith(CreatedPrefix, StringComparison.Ordinal)
            || !DateTimeOffset.TryParse(journal[1].Substring(CreatedPrefix.Length), out DateTimeOffset createdUtc)
            || createdUtc.Offset != TimeSpan.Zero
            || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
            || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
            || !ValidOriginalFingerprintRecord(journal[4])
            || journal[5] != "Phase=PENDING_ORDER_SCHEMA_UPGRADE_MAY_HAVE_STARTED"
            || (committed && journal[6] != "Phase=PENDING_ORDER_SCHEMA_UPGRADE_COMMITTED_VERIFIED")
            || (useFinalizationReceipt && !committed))
        {
            throw new InvalidDataException("Unexpected Pending Orders upgrade recovery journal.");
        }

        // The backup's last write time may be at most two seconds before the journal's creation
        // time. For example, with CreatedUTC 10:00:00, a backup written at 09:59:58.5 passes and
        // one written at 09:59:57 fails.
        string backupPath = VerifySafetyBackup(journal, SchemaUpgradeBackupPrefix);
        if (File.GetLastWriteTimeUtc(backupPath) < createdUtc.UtcDateTime.AddSeconds(-2d))
            throw new InvalidDataException("Pending Orders safety backup predates this upgrade.");

        // Three nested candidate sets. The original set is the earlier tables plus the deposit
        // tables; the interrupted set adds PendingOrders; the complete set also adds
        // PendingOrderItems. The live set must equal one of them exactly.
        var originalTables = new HashSet<string>(CustomerDepositSchemaUpgrade.PreviousTables, StringComparer.OrdinalIgnoreCase);
        originalTables.UnionWith(CustomerDepositSchemaUpgrade.NewTables);
        var interruptedTables = new HashSet<string>(originalTables, StringComparer.OrdinalIgnoreCase) { "PendingOrders" };
        var completeTables = new HashSet<string>(interruptedTables, StringComparer.OrdinalIgnoreCase) { "PendingOrderItems" };
        var actualTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        using (var command = new MySqlCommand(
            "SELECT TABLE_NAME, ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@s AND TABLE_TYPE='BASE TABLE'",
            connection))
        {
            command.Parameters.AddWithValue("@s", Schema);
            using MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Every base table must report InnoDB. A name already in the case-insensitive set,
                // such as two tables differing only by case, also fails here.
                if (reader.IsDBNull(1)
                    || !string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase)
                    || !actualTables.Add(reader.GetString(0)))
                {
                    throw new InvalidDataException("Invalid Pending Orders recovery table set.");
                }
            }
        }

        PendingOrderRecoveryState state;
        // A committed journal or a receipt must land on the complete set. Finding the original or
        // the one-table state then means the recorded commit cannot be trusted, so it throws.
        if (actualTables.SetEquals(originalTables))
        {
            if (committed || useFinalizationReceipt)
                throw new InvalidDataException("Committed upgrade is missing both new tables.");
            CustomerDepositSchemaUpgrade.VerifyNew23TablesForRecovery(connection, false);
            state = PendingOrderRecoveryState.Original23;
        }
        else if (actualTables.SetEquals(interruptedTables))
        {
            if (committed || useFinalizationReceipt)
                throw new InvalidDataException("Committed upgrade has only one new table.");
            PendingOrderSchemaDefinition.Verify24Tables(connection);
            state = PendingOrderRecoveryState.Interrupted24;
        }
        else if (actualTables.SetEquals(completeTables))
        {
            // In the receipt path, the full-structure check is strict only when the server is
            // read-only. In the recovery path it is always strict.
            bool serverProtected = !useFinalizationReceipt
                || Convert.ToInt64(new MySqlCommand(ReadOnlyQuery, connection).ExecuteScalar()) == 1L;
            PendingOrderSchemaDefinition.Verify25Tables(connection, serverProtected, false, false);
            state = PendingOrderRecoveryState.Complete25;
        }
        else
        {
            throw new InvalidDataException("Unknown Pending Orders recovery table structure.");
        }

        // A writable server is accepted only for a committed receipt whose tables are complete.
        // Every other case needs read_only set, or it stops here.
        bool serverReadOnly = Convert.ToInt64(new MySqlCommand(ReadOnlyQuery, connection).ExecuteScalar()) == 1L;
        if (!serverReadOnly && (!useFinalizationReceipt || !committed || state != PendingOrderRecoveryState.Complete25))
            throw new InvalidOperationException("Pending Orders recovery requires a protected SERVER.");

        // The original tables are fingerprinted only on a read-only server, where they cannot
        // change between checks. Convert.FromHexString accepts the uppercase recorded value and
        // the computed one, and FixedTimeEquals compares the bytes.
        if (serverReadOnly)
        {
            string recordedFingerprint = journal[4].Substring(OriginalFingerprintPrefix.Length);
            string currentFingerprint = LanServerSafeRestorePromotion.ComputePrePendingOrderUpgradeFingerprint(connection);
            if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(recordedFingerprint), Convert.FromHexString(currentFingerprint)))
                throw new InvalidDataException("The original 23 tables changed during migration.");
        }

        return new PendingOrderRecoveryEvidence(state, committed, backupPath);
    }

    /// <summary>
    /// Same journal and backup checks as the Pending Orders inspector, for a single-table upgrade.
    /// It reports whether the new table exists, whether the journal is committed, and the safety
    /// backup path.
    /// </summary>
    internal static (bool TableCreated, bool Committed, string SafetyBackupPath) InspectPendingJobsUpgradeRecovery(bool useFinalizationReceipt = false)
    {
        using MySqlConnection connection = useFinalizationReceipt
            ? LanServerMaintenancePreflight.OpenVerifiedAdministratorForFinalizationReceipt(out _, out _)
            : LanServerMaintenancePreflight.OpenVerifiedAdministratorForRecovery();

        string serverRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ServerFolder);
        string incompleteMarker = Path.Combine(serverRoot, IncompleteMarkerName);
        if (useFinalizationReceipt && File.Exists(incompleteMarker))
            throw new InvalidDataException("Conflicting Pending Jobs maintenance records.");

        string[] journal = ReadBoundedLines(
            Path.Combine(serverRoot, useFinalizationReceipt ? FinalizationMarkerName : IncompleteMarkerName),
            8192L,
            "Pending Jobs recovery journal is missing or invalid.");
        bool committed = journal.Length == 7;
        if ((journal.Length != 6 && !committed)
            || journal[0] != JournalHeader
            || !journal[1].StartsWith(CreatedPrefix, StringComparison.Ordinal)
            || !DateTimeOffset.TryParse(journal[1].Substring(CreatedPrefix.Length), out DateTimeOffset createdUtc)
            || createdUtc.Offset != TimeSpan.Zero
            || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
            || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
            || !ValidOriginalFingerprintRecord(journal[4])
            || journal[5] != "Phase=PENDING_JOBS_SCHEMA_UPGRADE_MAY_HAVE_STARTED"
            || (committed && journal[6] != "Phase=PENDING_JOBS_SCHEMA_UPGRADE_COMMITTED_VERIFIED")
            || (useFinalizationReceipt && !committed))
        {
            throw new InvalidDataException("Unexpected Pending Jobs upgrade recovery journal.");
        }

        string backupPath = VerifySafetyBackup(journal, SchemaUpgradeBackupPrefix);
        if (File.GetLastWriteTimeUtc(backupPath) < createdUtc.UtcDateTime.AddSeconds(-2d))
            throw new InvalidDataException("Pending Jobs safety backup predates this upgrade.");

        // Unlike the Pending Orders inspector, the read-only rule is applied before the table
        // structure is examined. Here it depends only on receipt and commit, not on table state.
        bool serverReadOnly = Convert.ToInt64(new MySqlCommand(ReadOnlyQuery, connection).ExecuteScalar()) == 1L;
        if (!serverReadOnly && (!useFinalizationReceipt || !committed))
            throw new InvalidOperationException("Pending Jobs recovery requires a protected SERVER.");

        bool tableCreated;
        // The state is decided by trying the pre-upgrade structure first. Any InvalidDataException
        // from it leads to the post-upgrade check. If that also throws, the exception propagates,
        // so an unrecognised structure fails rather than picking a state.
        try
        {
            PendingOrderSchemaDefinition.Verify26Tables(connection, false, false);
            tableCreated = false;
        }
        catch (InvalidDataException)
        {
            PendingOrderSchemaDefinition.Verify27Tables(connection, serverReadOnly);
            tableCreated = true;
        }

        // A committed journal is accepted only with the new table present. An uncommitted one may
        // report either state.
        if (committed && !tableCreated)
            throw new InvalidDataException("Committed Pending Jobs upgrade is missing its table.");

        if (serverReadOnly)
        {
            string recordedFingerprint = journal[4].Substring(OriginalFingerprintPrefix.Length);
            string currentFingerprint = LanServerSafeRestorePromotion.ComputePrePendingJobsUpgradeFingerprint(connection);
            if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(recordedFingerprint), Convert.FromHexString(currentFingerprint)))
                throw new InvalidDataException("The original 26 tables changed during migration.");
        }

        return (tableCreated, committed, backupPath);
    }

    /// <summary>
    /// Same flow as the Pending Jobs inspector, one upgrade earlier: the pre-upgrade structure is
    /// Verify25Tables and the post-upgrade one is Verify26Tables.
    /// </summary>
    internal static (bool TableCreated, bool Committed, string SafetyBackupPath) InspectOtherIncomeUpgradeRecovery(bool useFinalizationReceipt = false)
    {
        using MySqlConnection connection = useFinalizationReceipt
            ? LanServerMaintenancePreflight.OpenVerifiedAdministratorForFinalizationReceipt(out _, out _)
            : LanServerMaintenancePreflight.OpenVerifiedAdministratorForRecovery();

        string serverRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ServerFolder);
        string incompleteMarker = Path.Combine(serverRoot, IncompleteMarkerName);
        if (useFinalizationReceipt && File.Exists(incompleteMarker))
            throw new InvalidDataException("Conflicting maintenance journal and receipt.");

        string[] journal = ReadBoundedLines(
            Path.Combine(serverRoot, useFinalizationReceipt ? FinalizationMarkerName : IncompleteMarkerName),
            8192L,
            "Other Income recovery journal is missing or invalid.");
        bool committed = journal.Length == 7;
        if ((journal.Length != 6 && !committed)
            || journal[0] != JournalHeader
            || !journal[1].StartsWith(CreatedPrefix, StringComparison.Ordinal)
            || !DateTimeOffset.TryParse(journal[1].Substring(CreatedPrefix.Length), out DateTimeOffset createdUtc)
            || createdUtc.Offset != TimeSpan.Zero
            || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
            || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
            || !ValidOriginalFingerprintRecord(journal[4])
            || journal[5] != "Phase=OTHER_INCOME_SCHEMA_UPGRADE_MAY_HAVE_STARTED"
            || (committed && journal[6] != "Phase=OTHER_INCOME_SCHEMA_UPGRADE_COMMITTED_VERIFIED")
            || (useFinalizationReceipt && !committed))
        {
            throw new InvalidDataException("Unexpected Other Income upgrade recovery journal.");
        }

        string backupPath = VerifySafetyBackup(journal, SchemaUpgradeBackupPrefix);
        if (File.GetLastWriteTimeUtc(backupPath) < createdUtc.UtcDateTime.AddSeconds(-2d))
            throw new InvalidDataException("Other Income safety backup predates this upgrade.");

        bool serverReadOnly = Convert.ToInt64(new MySqlCommand(ReadOnlyQuery, connection).ExecuteScalar()) == 1L;
        if (!serverReadOnly && (!useFinalizationReceipt || !committed))
            throw new InvalidOperationException("Other Income recovery requires a protected SERVER.");

        // If the 25-table check fails with InvalidDataException, the 26-table check decides. Its
        // strictness follows whether the server is read-only.
        bool tableCreated;
        try
        {
            PendingOrderSchemaDefinition.Verify25Tables(connection, false, false, false);
            tableCreated = false;
        }
        catch (InvalidDataException)
        {
            PendingOrderSchemaDefinition.Verify26Tables(connection, serverReadOnly, false);
            tableCreated = true;
        }

        if (committed && !tableCreated)
            throw new InvalidDataException("The committed Other Income upgrade is missing its table.");

        if (serverReadOnly)
        {
            string recordedFingerprint = journal[4].Substring(OriginalFingerprintPrefix.Length);
            string currentFingerprint = LanServerSafeRestorePromotion.ComputePreOtherIncomeUpgradeFingerprint(connection);
            if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(recordedFingerprint), Convert.FromHexString(currentFingerprint)))
                throw new InvalidDataException("The original 25 tables changed during migration.");
        }

        return (tableCreated, committed, backupPath);
    }

    /// <summary>
    /// Confirms a journal whose operation is recorded as committed and verified. The three newest
    /// upgrades go to their own inspectors. Reset, restore, general upgrade and deposit upgrade are
    /// checked here by phase order, exact layout, safety backup and, where the server is protected,
    /// live state. The returned record names the operation and its final phase.
    /// </summary>
    internal static VerifiedEvidence InspectVerifiedEvidence(bool useFinalizationReceipt = false)
    {
        // Stays true in the recovery path. In the receipt path, the preflight reports whether the
        // server is protected, and a false value skips the live-state checks below.
        bool serverProtected = true;
        using MySqlConnection connection = useFinalizationReceipt
            ? LanServerMaintenancePreflight.OpenVerifiedAdministratorForFinalizationReceipt(out _, out serverProtected)
            : LanServerMaintenancePreflight.OpenVerifiedAdministratorForRecovery();

        string serverRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ServerFolder);
        string incompleteMarker = Path.Combine(serverRoot, IncompleteMarkerName);
        string finalizationMarker = Path.Combine(serverRoot, FinalizationMarkerName);
        // The same conflict rule as the upgrade inspectors: a receipt is ignored when an
        // incomplete journal still exists.
        if (useFinalizationReceipt && File.Exists(incompleteMarker))
            throw new InvalidDataException("Both maintenance markers exist. Independent supervised review is required.");

        string[] journal = ReadBoundedLines(
            useFinalizationReceipt ? finalizationMarker : incompleteMarker,
            8192L,
            "Maintenance recovery journal is missing or damaged.");
        if (journal[0] != JournalHeader)
            throw new InvalidDataException("Unrecognized recovery journal version.");

        // Collects the text after "Phase=" on every such line, record lines included. The last
        // entry decides which completed operation the journal claims.
        string[] phases = journal
            .Where(line => line.StartsWith(PhasePrefix, StringComparison.Ordinal))
            .Select(line => line.Substring(PhasePrefix.Length))
            .ToArray();
        if (phases.Length == 0)
            throw new InvalidDataException("Recovery journal has no operation phase.");
        string lastPhase = phases[^1];

        // Routing is by any phase with the upgrade's prefix, tested in the order Pending Jobs,
        // Other Income, Pending Orders. The dedicated inspector re-reads the same file and applies
        // its stricter layout, and this method only adds that the run was committed and complete.
        if (phases.Any(phase => phase.StartsWith("PENDING_JOBS_SCHEMA_UPGRADE_", StringComparison.Ordinal)))
        {
            var pendingJobs = InspectPendingJobsUpgradeRecovery(useFinalizationReceipt);
            if (!pendingJobs.Committed || !pendingJobs.TableCreated)
                throw new InvalidDataException("Pending Jobs upgrade is not committed and verified.");
            return new VerifiedEvidence("Pending Jobs Schema Upgrade", "PENDING_JOBS_SCHEMA_UPGRADE_COMMITTED_VERIFIED", pendingJobs.SafetyBackupPath, null);
        }

        if (phases.Any(phase => phase.StartsWith("OTHER_INCOME_SCHEMA_UPGRADE_", StringComparison.Ordinal)))
        {
            var otherIncome = InspectOtherIncomeUpgradeRecovery(useFinalizationReceipt);
            if (!otherIncome.Committed || !otherIncome.TableCreated)
                throw new InvalidDataException("Other Income upgrade is not committed and verified.");
            return new VerifiedEvidence("Other Income Schema Upgrade", "OTHER_INCOME_SCHEMA_UPGRADE_COMMITTED_VERIFIED", otherIncome.SafetyBackupPath, null);
        }

        if (phases.Any(phase => phase.StartsWith("PENDING_ORDER_SCHEMA_UPGRADE_", StringComparison.Ordinal)))
        {
            PendingOrderRecoveryEvidence pendingOrders = InspectPendingOrdersUpgradeRecovery(useFinalizationReceipt);
            if (!pendingOrders.Committed || pendingOrders.State != PendingOrderRecoveryState.Complete25)
                throw new InvalidDataException("Pending Orders upgrade is not committed and verified.");
            return new VerifiedEvidence("Pending Orders Schema Upgrade", "PENDING_ORDER_SCHEMA_UPGRADE_COMMITTED_VERIFIED", pendingOrders.SafetyBackupPath, null);
        }

        // Only these four final phases count as durable completion. A journal ending in
        // MAY_HAVE_STARTED, or in any record line, is refused with an instruction to stay
        // read-only.
        bool isReset = lastPhase == "RESET_COMMITTED_VERIFIED";
        bool isRestore = lastPhase == "RESTORE_COMMITTED_VERIFIED";
        bool isSchemaUpgrade = lastPhase == "SCHEMA_UPGRADE_COMMITTED_VERIFIED";
        bool isDepositUpgrade = lastPhase == "DEPOSIT_SCHEMA_UPGRADE_COMMITTED_VERIFIED";
        if (!isReset && !isRestore && !isSchemaUpgrade && !isDepositUpgrade)
            throw new InvalidOperationException("Operation completion is not durably recorded. Leave SERVER read-only.");

        // Each completed phase must be paired with its own started phase somewhere in the list.
        if ((isReset && !phases.Contains("RESET_MAY_HAVE_STARTED", StringComparer.Ordinal))
            || (isRestore && !phases.Contains("RESTORE_MAY_HAVE_STARTED", StringComparer.Ordinal))
            || (isSchemaUpgrade && !phases.Contains("SCHEMA_UPGRADE_MAY_HAVE_STARTED", StringComparer.Ordinal))
            || (isDepositUpgrade && !phases.Contains("DEPOSIT_SCHEMA_UPGRADE_MAY_HAVE_STARTED", StringComparer.Ordinal)))
        {
            throw new InvalidDataException("Recovery journal has an invalid phase sequence.");
        }

        // A journal may mention only one operation family. The StartsWith tests are ordinal
        // prefixes, so "SCHEMA_UPGRADE_" does not match a "DEPOSIT_SCHEMA_UPGRADE_" line and the
        // two upgrades remain distinct.
        if (((isReset || isSchemaUpgrade || isDepositUpgrade) && phases.Any(phase => phase.StartsWith("RESTORE_", StringComparison.Ordinal)))
            || ((isRestore || isSchemaUpgrade || isDepositUpgrade) && phases.Any(phase => phase.StartsWith("RESET_", StringComparison.Ordinal)))
            || ((isReset || isRestore || isDepositUpgrade) && phases.Any(phase => phase.StartsWith("SCHEMA_UPGRADE_", StringComparison.Ordinal)))
            || ((isReset || isRestore || isSchemaUpgrade) && phases.Any(phase => phase.StartsWith("DEPOSIT_SCHEMA_UPGRADE_", StringComparison.Ordinal))))
        {
            throw new InvalidDataException("Conflicting operations in recovery journal.");
        }

        // The general schema upgrade is the remaining case. The four flags are mutually exclusive
        // because each compares lastPhase with a different string.
        string startedLine = isReset ? "Phase=RESET_MAY_HAVE_STARTED"
            : isRestore ? "Phase=RESTORE_MAY_HAVE_STARTED"
            : isDepositUpgrade ? "Phase=DEPOSIT_SCHEMA_UPGRADE_MAY_HAVE_STARTED"
            : "Phase=SCHEMA_UPGRADE_MAY_HAVE_STARTED";
        string committedLine = PhasePrefix + lastPhase;
        int startedIndex = Array.IndexOf(journal, startedLine);
        int committedIndex = Array.IndexOf(journal, committedLine);
        // The started and committed lines must each occur exactly once, with committed after
        // started. The backup hash line must come before started, so the backup was recorded
        // before any live change. FindIndex returns -1 when there is no hash line, which passes
        // this test, but GetOne in VerifySafetyBackup then rejects the journal.
        if (startedIndex < 0
            || committedIndex <= startedIndex
            || journal.Count(line => line == startedLine) != 1
            || journal.Count(line => line == committedLine) != 1
            || Array.FindIndex(journal, line => line.StartsWith(BackupShaPrefix, StringComparison.Ordinal)) >= startedIndex)
        {
            throw new InvalidDataException("Recovery journal has inconsistent operation ordering.");
        }

        // The creation line must parse as a timestamp with a zero offset. Other offsets fail even
        // if they describe the same instant.
        if (journal.Length < 2
            || !journal[1].StartsWith(CreatedPrefix, StringComparison.Ordinal)
            || !DateTimeOffset.TryParse(journal[1].Substring(CreatedPrefix.Length), out DateTimeOffset createdUtc)
            || createdUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidDataException("Recovery journal has an invalid creation record.");
        }

        // A completed reset has 7 lines, or 9 when options are recorded. With options, index 4 is
        // options, 5 the original fingerprint, 6 the expected fingerprint, 7 started and 8
        // committed. Without them, the fingerprint is at 4 followed by started and committed.
        if (isReset)
        {
            bool hasOptions = journal.Length == 9;
            int fingerprintIndex = hasOptions ? 5 : 4;
            if ((journal.Length != 7 && !hasOptions)
                || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
                || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
                || (hasOptions && !journal[4].StartsWith(ResetOptionsPrefix, StringComparison.Ordinal))
                || !ValidOriginalFingerprintRecord(journal[fingerprintIndex])
                || (hasOptions && (!journal[fingerprintIndex + 1].StartsWith(ResetExpectedPrefix, StringComparison.Ordinal)
                    || !IsSha256(journal[fingerprintIndex + 1].Substring(ResetExpectedPrefix.Length))))
                || journal[fingerprintIndex + (hasOptions ? 2 : 1)] != "Phase=RESET_MAY_HAVE_STARTED"
                || journal[fingerprintIndex + (hasOptions ? 3 : 2)] != "Phase=RESET_COMMITTED_VERIFIED")
            {
                throw new InvalidDataException("Completed Master Reset journal has unexpected entries.");
            }
            // Validates the options line or the older option-free layout now, so a bad journal
            // fails before any database work. The value is read again when the reset is verified.
            ReadResetOptions(journal);
        }
        else if (isDepositUpgrade)
        {
            // Deposit and general upgrades share the seven-line layout. Only the phase text at
            // indexes 5 and 6 differs.
            if (journal.Length != 7
                || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
                || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
                || !ValidOriginalFingerprintRecord(journal[4])
                || journal[5] != "Phase=DEPOSIT_SCHEMA_UPGRADE_MAY_HAVE_STARTED"
                || journal[6] != "Phase=DEPOSIT_SCHEMA_UPGRADE_COMMITTED_VERIFIED")
            {
                throw new InvalidDataException("Completed Customer Deposits upgrade journal is invalid.");
            }
        }
        else if (isSchemaUpgrade)
        {
            if (journal.Length != 7
                || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
                || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
                || !ValidOriginalFingerprintRecord(journal[4])
                || journal[5] != "Phase=SCHEMA_UPGRADE_MAY_HAVE_STARTED"
                || journal[6] != "Phase=SCHEMA_UPGRADE_COMMITTED_VERIFIED")
            {
                throw new InvalidDataException("Completed Schema Upgrade journal has unexpected entries.");
            }
        }
        else if (journal.Length != 10
            || journal[2] != "Phase=RESTORE_PREPARING_SAFETY_BACKUP"
            || !journal[3].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
            || !journal[4].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
            || !journal[5].StartsWith(RestoreStagingPrefix, StringComparison.Ordinal)
            || !journal[6].StartsWith(RestoreSourcePrefix, StringComparison.Ordinal)
            || !ValidOriginalFingerprintRecord(journal[7])
            || journal[8] != "Phase=RESTORE_MAY_HAVE_STARTED"
            || journal[9] != "Phase=RESTORE_COMMITTED_VERIFIED")
        {
            throw new InvalidDataException("Completed Safe Restore journal has unexpected entries.");
        }

        // The expected backup file-name prefix follows the operation, so a backup from a different
        // kind of run is rejected even if its hash matches.
        string backupPath = VerifySafetyBackup(
            journal,
            isReset ? "DalleTraLAN_MySQL_BeforeMasterReset_"
                : isSchemaUpgrade || isDepositUpgrade ? SchemaUpgradeBackupPrefix
                : "DalleTraLAN_MySQL_BeforeRestore_");

        if (isDepositUpgrade)
        {
            // When a receipt reports an unprotected server, live data may already be changing. The
            // structure is then checked without the live-state option and the original fingerprint
            // is skipped.
            bool verifyLiveState = !useFinalizationReceipt || serverProtected;
            CustomerDepositSchemaUpgrade.VerifyNew23TablesForRecovery(connection, verifyLiveState);
            if (verifyLiveState)
                VerifyDepositUpgradeOriginalFingerprint(connection, journal);
            return new VerifiedEvidence("Customer Deposits Schema Upgrade", lastPhase, backupPath, null);
        }

        if (isSchemaUpgrade)
        {
            bool verifyLiveState = !useFinalizationReceipt || serverProtected;
            VerifyUpgradedPaymentSchema(connection, verifyLiveState);
            if (verifyLiveState)
                VerifyUpgradeOriginalFingerprint(connection, journal);
            return new VerifiedEvidence("Schema Upgrade", lastPhase, backupPath, null);
        }

        // Live verification of a reset runs only in recovery or on a protected server. It checks
        // that the cleared tables are empty and, for the nine-line form, that the whole database
        // equals the recorded expected fingerprint.
        if (isReset)
        {
            if (!useFinalizationReceipt || serverProtected)
            {
                VerifyCompletedReset(connection, ReadResetOptions(journal));
                if (journal.Length == 9)
                {
                    string expectedFingerprint = GetOne(journal, ResetExpectedPrefix);
                    if (!IsSha256(expectedFingerprint))
                        throw new InvalidDataException("Invalid expected Master Reset fingerprint.");
                    string currentFingerprint = LanServerSafeRestorePromotion.ComputeFullLiveStateFingerprint(connection, null);
                    if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(expectedFingerprint), Convert.FromHexString(currentFingerprint)))
                        throw new InvalidDataException("Master Reset recovery verification failed: the database does not match its expected state.");
                }
            }
            return new VerifiedEvidence("Master Reset", lastPhase, backupPath, null);
        }

        // Both staging records must come before the started phase. The layout check above already
        // fixes them at indexes 5 and 6 against started at 8.
        if (Array.FindIndex(journal, line => line.StartsWith(RestoreStagingPrefix, StringComparison.Ordinal)) >= startedIndex
            || Array.FindIndex(journal, line => line.StartsWith(RestoreSourcePrefix, StringComparison.Ordinal)) >= startedIndex)
        {
            throw new InvalidDataException("Staging evidence was not recorded before live changes.");
        }

        // The staging evidence and source backup are checked from disk even when the live
        // comparison is skipped. The staging schema name is still returned in that case.
        string stagingSchema = VerifyRestoreStage(journal, serverRoot);
        if (!useFinalizationReceipt || serverProtected)
            LanServerSafeRestorePromotion.VerifyRestoredDataForRecovery(connection, stagingSchema);
        return new VerifiedEvidence("Safe Restore", lastPhase, backupPath, stagingSchema);
    }

    /// <summary>
    /// Confirms an interrupted operation in the outcome the caller chooses: either the database
    /// still matches its original state, or the operation reached its target. The journal must be
    /// uncommitted, and it is read from the incomplete marker only.
    /// </summary>
    internal static VerifiedEvidence InspectPendingTransactionOutcome(string expectedOperation, bool requireOriginalStateUnchanged = false)
    {
        // For the three newest upgrades, the dedicated inspector is used in recovery mode. A
        // committed journal is refused because this method only judges interrupted runs.
        if (expectedOperation == "Pending Orders Schema Upgrade")
        {
            PendingOrderRecoveryEvidence pendingOrders = InspectPendingOrdersUpgradeRecovery(false);
            // The original outcome needs Original23 and the target outcome needs Complete25.
            // Interrupted24 matches neither, so a half-created upgrade always fails here.
            if (pendingOrders.Committed
                || (requireOriginalStateUnchanged && pendingOrders.State != PendingOrderRecoveryState.Original23)
                || (!requireOriginalStateUnchanged && pendingOrders.State != PendingOrderRecoveryState.Complete25))
            {
                throw new InvalidDataException("Pending Orders migration does not match the selected recovery outcome.");
            }
            return new VerifiedEvidence(
                expectedOperation,
                requireOriginalStateUnchanged ? "ORIGINAL_STATE_UNCHANGED" : "PENDING_ORDER_SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET",
                pendingOrders.SafetyBackupPath,
                null);
        }

        if (expectedOperation == "Pending Jobs Schema Upgrade")
        {
            var pendingJobs = InspectPendingJobsUpgradeRecovery(false);
            // The table's presence alone decides the outcome. Asking for the original state with
            // the table created throws, as does asking for the target without it.
            if (pendingJobs.Committed
                || (requireOriginalStateUnchanged && pendingJobs.TableCreated)
                || (!requireOriginalStateUnchanged && !pendingJobs.TableCreated))
            {
                throw new InvalidDataException("Pending Jobs migration does not match the selected recovery outcome.");
            }
            return new VerifiedEvidence(
                expectedOperation,
                requireOriginalStateUnchanged ? "ORIGINAL_STATE_UNCHANGED" : "PENDING_JOBS_SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET",
                pendingJobs.SafetyBackupPath,
                null);
        }

        if (expectedOperation == "Other Income Schema Upgrade")
        {
            var otherIncome = InspectOtherIncomeUpgradeRecovery(false);
            if (otherIncome.Committed
                || (requireOriginalStateUnchanged && otherIncome.TableCreated)
                || (!requireOriginalStateUnchanged && !otherIncome.TableCreated))
            {
                throw new InvalidDataException("Other Income migration does not match the selected recovery outcome.");
            }
            return new VerifiedEvidence(
                expectedOperation,
                requireOriginalStateUnchanged ? "ORIGINAL_STATE_UNCHANGED" : "OTHER_INCOME_SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET",
                otherIncome.SafetyBackupPath,
                null);
        }

        // Any other operation name is refused before a connection is opened or a file is read.
        if (expectedOperation != "Master Reset"
            && expectedOperation != "Safe Restore"
            && expectedOperation != "Schema Upgrade"
            && expectedOperation != "Customer Deposits Schema Upgrade")
        {
            throw new InvalidOperationException("Unsupported interrupted maintenance operation.");
        }

        using MySqlConnection connection = LanServerMaintenancePreflight.OpenVerifiedAdministratorForRecovery();
        // Unlike InspectVerifiedEvidence, this path reads only the incomplete journal and never a
        // receipt.
        string serverRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ServerFolder);
        string[] journal = ReadBoundedLines(
            Path.Combine(serverRoot, IncompleteMarkerName),
            8192L,
            "Interrupted maintenance journal is missing or damaged.");
        // Journal.Length < 2 is checked first so the index 1 read cannot run past a one-line file.
        if (journal.Length < 2
            || journal[0] != JournalHeader
            || !journal[1].StartsWith(CreatedPrefix, StringComparison.Ordinal)
            || !DateTimeOffset.TryParse(journal[1].Substring(CreatedPrefix.Length), out DateTimeOffset createdUtc)
            || createdUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidDataException("The interrupted maintenance journal has an invalid header.");
        }

        // Safe Restore is the case left when the other three flags are false.
        bool isReset = expectedOperation == "Master Reset";
        bool isSchemaUpgrade = expectedOperation == "Schema Upgrade";
        bool isDepositUpgrade = expectedOperation == "Customer Deposits Schema Upgrade";

        if (isDepositUpgrade)
        {
            // An interrupted upgrade journal is the six-line form, ending at MAY_HAVE_STARTED with
            // no committed line.
            if (journal.Length != 6
                || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
                || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
                || !ValidOriginalFingerprintRecord(journal[4])
                || journal[5] != "Phase=DEPOSIT_SCHEMA_UPGRADE_MAY_HAVE_STARTED")
            {
                throw new InvalidDataException("The journal does not describe a pending Customer Deposits upgrade.");
            }
        }
        else if (isSchemaUpgrade)
        {
            if (journal.Length != 6
                || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
                || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
                || !ValidOriginalFingerprintRecord(journal[4])
                || journal[5] != "Phase=SCHEMA_UPGRADE_MAY_HAVE_STARTED")
            {
                throw new InvalidDataException("The journal does not describe a pending Schema Upgrade.");
            }
        }
        else if (isReset)
        {
            // An interrupted reset has 6 lines, or 8 with options. The started line sits where the
            // committed one would follow, at index 5 or 7.
            bool hasOptions = journal.Length == 8;
            int fingerprintIndex = hasOptions ? 5 : 4;
            if ((journal.Length != 6 && !hasOptions)
                || !journal[2].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
                || !journal[3].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
                || (hasOptions && !journal[4].StartsWith(ResetOptionsPrefix, StringComparison.Ordinal))
                || !ValidOriginalFingerprintRecord(journal[fingerprintIndex])
                || (hasOptions && (!journal[fingerprintIndex + 1].StartsWith(ResetExpectedPrefix, StringComparison.Ordinal)
                    || !IsSha256(journal[fingerprintIndex + 1].Substring(ResetExpectedPrefix.Length))))
                || journal[fingerprintIndex + (hasOptions ? 2 : 1)] != "Phase=RESET_MAY_HAVE_STARTED")
            {
                throw new InvalidDataException("The journal does not describe a pending Master Reset transaction.");
            }
            ReadResetOptions(journal);
        }
        else if (journal.Length != 9
            || journal[2] != "Phase=RESTORE_PREPARING_SAFETY_BACKUP"
            || !journal[3].StartsWith(BackupPathPrefix, StringComparison.Ordinal)
            || !journal[4].StartsWith(BackupShaPrefix, StringComparison.Ordinal)
            || !journal[5].StartsWith(RestoreStagingPrefix, StringComparison.Ordinal)
            || !journal[6].StartsWith(RestoreSourcePrefix, StringComparison.Ordinal)
            || !ValidOriginalFingerprintRecord(journal[7])
            || journal[8] != "Phase=RESTORE_MAY_HAVE_STARTED")
        {
            throw new InvalidDataException("The journal does not describe a pending Safe Restore transaction.");
        }

        string backupPath = VerifySafetyBackup(
            journal,
            isReset ? "DalleTraLAN_MySQL_BeforeMasterReset_"
                : isSchemaUpgrade || isDepositUpgrade ? SchemaUpgradeBackupPrefix
                : "DalleTraLAN_MySQL_BeforeRestore_");
        // The same two-second allowance as the upgrade inspectors. This check is not repeated for
        // completed journals in InspectVerifiedEvidence.
        if (File.GetLastWriteTimeUtc(backupPath) < createdUtc.UtcDateTime.AddSeconds(-2d))
            throw new InvalidDataException("The safety backup predates the interrupted maintenance session.");

        // Deposit upgrade: the chosen outcome selects the original or new table check, and the
        // fingerprint of the pre-upgrade business data must match in both cases.
        if (isDepositUpgrade)
        {
            if (requireOriginalStateUnchanged)
                CustomerDepositSchemaUpgrade.VerifyOriginal21TablesForRecovery(connection);
            else
                CustomerDepositSchemaUpgrade.VerifyNew23TablesForRecovery(connection, true);
            VerifyDepositUpgradeOriginalFingerprint(connection, journal);
            return new VerifiedEvidence(
                "Customer Deposits Schema Upgrade",
                requireOriginalStateUnchanged ? "ORIGINAL_STATE_UNCHANGED" : "DEPOSIT_SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET",
                backupPath,
                null);
        }

        // General upgrade: the original outcome expects the 20-table set without SalePayments, and
        // the target expects the full payment schema with an empty SalePayments. The legacy
        // business fingerprint must match either way.
        if (isSchemaUpgrade)
        {
            if (requireOriginalStateUnchanged)
                VerifyLegacyUpgradeTableSet(connection);
            else
                VerifyUpgradedPaymentSchema(connection, true);
            VerifyUpgradeOriginalFingerprint(connection, journal);
            return new VerifiedEvidence(
                "Schema Upgrade",
                requireOriginalStateUnchanged ? "ORIGINAL_STATE_UNCHANGED" : "SCHEMA_UPGRADE_OUTCOME_MATCHES_TARGET",
                backupPath,
                null);
        }

        // For reset and restore, the original outcome is proved by a full live fingerprint equal
        // to the recorded one. A restore additionally returns its verified staging schema.
        if (requireOriginalStateUnchanged)
        {
            string recordedFingerprint = GetOne(journal, OriginalFingerprintPrefix);
            if (!IsSha256(recordedFingerprint))
                throw new InvalidDataException("The recorded original database fingerprint is invalid.");
            string currentFingerprint = LanServerSafeRestorePromotion.ComputeFullLiveStateFingerprint(connection, null);
            if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(recordedFingerprint), Convert.FromHexString(currentFingerprint)))
                throw new InvalidDataException("The database differs from its original state. Keep SERVER read-only for supervised recovery.");
            string? originalStagingSchema = isReset ? null : VerifyRestoreStage(journal, serverRoot);
            return new VerifiedEvidence(expectedOperation, "ORIGINAL_STATE_UNCHANGED", backupPath, originalStagingSchema);
        }

        // Target outcome for a reset: the cleared tables are empty and, when an expected
        // fingerprint was recorded, the whole database equals it.
        if (isReset)
        {
            VerifyCompletedReset(connection, ReadResetOptions(journal));
            if (journal.Length == 8)
            {
                string expectedFingerprint = GetOne(journal, ResetExpectedPrefix);
                if (!IsSha256(expectedFingerprint))
                    throw new InvalidDataException("Invalid expected Master Reset fingerprint.");
                string currentFingerprint = LanServerSafeRestorePromotion.ComputeFullLiveStateFingerprint(connection, null);
                if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(expectedFingerprint), Convert.FromHexString(currentFingerprint)))
                    throw new InvalidDataException("Interrupted Master Reset verification failed: the database does not match its expected state.");
            }
            return new VerifiedEvidence("Master Reset", "RESET_OUTCOME_MATCHES_TARGET", backupPath, null);
        }

        // Target outcome for a restore: the staging evidence must hold on disk, and the live data
        // is then checked against the staging schema.
        string stagingSchema = VerifyRestoreStage(journal, serverRoot);
        LanServerSafeRestorePromotion.VerifyRestoredDataForRecovery(connection, stagingSchema);
        return new VerifiedEvidence("Safe Restore", "RESTORE_OUTCOME_MATCHES_TARGET", backupPath, stagingSchema);
    }

    /// <summary>
    /// Checks that the live tables are exactly the payment-free set, which is ExpectedTables
    /// without SalePayments.
    /// </summary>
    internal static void VerifyLegacyUpgradeTableSet(MySqlConnection root)
    {
        string[] legacyTables = ExpectedTables.Where(table => table != "SalePayments").ToArray();
        VerifyExactTables(root, legacyTables);
    }

    /// <summary>
    /// Requires an open connection on the expected database. All base tables must be InnoDB with no
    /// duplicates, and the names must equal the given set ignoring case; an extra or missing table
    /// fails.
    /// </summary>
    private static void VerifyExactTables(MySqlConnection root, string[] expected)
    {
        if (root.State != ConnectionState.Open || !string.Equals(root.Database, Schema, StringComparison.Ordinal))
            throw new InvalidOperationException("Unexpected recovery database connection.");

        var actualTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var command = new MySqlCommand(
            "SELECT TABLE_NAME, ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@schema AND TABLE_TYPE='BASE TABLE'",
            root))
        {
            command.Parameters.AddWithValue("@schema", Schema);
            using MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                if (reader.IsDBNull(1)
                    || !string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase)
                    || !actualTables.Add(reader.GetString(0)))
                {
                    throw new InvalidDataException("Unexpected recovery table definition.");
                }
            }
        }

        if (!actualTables.SetEquals(expected))
            throw new InvalidDataException("Unexpected Schema Upgrade table set.");
    }

    /// <summary>
    /// Confirms the SalePayments table created by the general schema upgrade. It checks the full
    /// table set, each column's type and nullability, the primary key, the SaleId index and the
    /// foreign key to Sales. When requested, it also checks that the table has no rows.
    /// </summary>
    private static void VerifyUpgradedPaymentSchema(MySqlConnection root, bool requireEmpty)
    {
        VerifyExactTables(root, ExpectedTables);

        // Column types are lowercased before comparison, so a type reported as "DECIMAL(18,2)"
        // still equals "decimal(18,2)". Nullability and extra text are kept as returned.
        var actual = new Dictionary<string, (string ColumnType, string IsNullable, string Extra)>(StringComparer.OrdinalIgnoreCase);
        using (var command = new MySqlCommand(
            "SELECT COLUMN_NAME, COLUMN_TYPE, IS_NULLABLE, EXTRA FROM information_schema.COLUMNS WHERE TABLE_SCHEMA=@schema AND TABLE_NAME='SalePayments'",
            root))
        {
            command.Parameters.AddWithValue("@schema", Schema);
            using MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                string columnName = reader.GetString(0);
                if (!actual.TryAdd(columnName, (reader.GetString(1).ToLowerInvariant(), reader.GetString(2), reader.GetString(3))))
                    throw new InvalidDataException("Duplicate payment column.");
            }
        }

        string[] columns = { "Id", "SaleId", "PaymentMethod", "Amount", "AmountTendered", "ChangeAmount", "Reference", "CreatedAt" };
        // There must be exactly eight columns. Id and SaleId only need to start with "int", so
        // "int" and "int(11)" both pass, while CreatedAt only needs to start with "datetime".
        // Reference is the single nullable column.
        if (actual.Count != columns.Length
            || columns.Any(column => !actual.ContainsKey(column))
            || !actual["Id"].ColumnType.StartsWith("int", StringComparison.Ordinal)
            || !actual["Id"].Extra.Contains("auto_increment", StringComparison.OrdinalIgnoreCase)
            || !actual["SaleId"].ColumnType.StartsWith("int", StringComparison.Ordinal)
            || actual["PaymentMethod"].ColumnType != "varchar(50)"
            || actual["Amount"].ColumnType != "decimal(18,2)"
            || actual["AmountTendered"].ColumnType != "decimal(18,2)"
            || actual["ChangeAmount"].ColumnType != "decimal(18,2)"
            || actual["Reference"].ColumnType != "varchar(255)"
            || !actual["CreatedAt"].ColumnType.StartsWith("datetime", StringComparison.Ordinal)
            || columns.Where(column => column != "Reference").Any(column => actual[column].IsNullable != "NO")
            || actual["Reference"].IsNullable != "YES")
        {
            throw new InvalidDataException("Unexpected SalePayments column structure.");
        }

        // Exactly one statistics row is allowed: Id as the first, unique column of PRIMARY. A
        // composite key would still produce this row, so the column count check above is what
        // bounds the table.
        using (var primaryKeyCommand = new MySqlCommand(
            "SELECT COUNT(*) FROM information_schema.STATISTICS WHERE TABLE_SCHEMA=@schema AND TABLE_NAME='SalePayments' AND INDEX_NAME='PRIMARY' AND COLUMN_NAME='Id' AND SEQ_IN_INDEX=1 AND NON_UNIQUE=0",
            root))
        {
            primaryKeyCommand.Parameters.AddWithValue("@schema", Schema);
            if (Convert.ToInt64(primaryKeyCommand.ExecuteScalar()) != 1L)
                throw new InvalidDataException("SalePayments primary key is invalid.");
        }

        // The lookup index must exist under this exact name, with SaleId first and non-unique.
        using (var indexCommand = new MySqlCommand(
            "SELECT COUNT(*) FROM information_schema.STATISTICS WHERE TABLE_SCHEMA=@schema AND TABLE_NAME='SalePayments' AND INDEX_NAME='IX_SalePayments_SaleId' AND COLUMN_NAME='SaleId' AND SEQ_IN_INDEX=1 AND NON_UNIQUE=1",
            root))
        {
            indexCommand.Parameters.AddWithValue("@schema", Schema);
            if (Convert.ToInt64(indexCommand.ExecuteScalar()) != 1L)
                throw new InvalidDataException("SalePayments lookup index is invalid.");
        }

        // One key-usage row must link SaleId to Sales.Id in the same schema under this constraint
        // name.
        using (var foreignKeyCommand = new MySqlCommand(
            "SELECT COUNT(*) FROM information_schema.KEY_COLUMN_USAGE WHERE TABLE_SCHEMA=@schema AND TABLE_NAME='SalePayments' AND CONSTRAINT_NAME='FK_SalePayments_Sales' AND COLUMN_NAME='SaleId' AND REFERENCED_TABLE_SCHEMA=@schema AND REFERENCED_TABLE_NAME='Sales' AND REFERENCED_COLUMN_NAME='Id'",
            root))
        {
            foreignKeyCommand.Parameters.AddWithValue("@schema", Schema);
            if (Convert.ToInt64(foreignKeyCommand.ExecuteScalar()) != 1L)
                throw new InvalidDataException("SalePayments foreign key is invalid.");
        }

        // Requiring zero rows is used when the live state can be trusted. A row already written
        // would mean the upgraded table was used before the result was accepted.
        if (requireEmpty)
        {
            using var countCommand = new MySqlCommand("SELECT COUNT(*) FROM `SalePayments`", root);
            if (Convert.ToInt64(countCommand.ExecuteScalar()) != 0L)
                throw new InvalidDataException("SalePayments has records before accepting the upgrade.");
        }
    }

    /// <summary>
    /// Compares the recorded original fingerprint with the legacy business data fingerprint
    /// computed now. The hex strings are decoded to bytes first, so letter case does not affect the
    /// comparison.
    /// </summary>
    private static void VerifyUpgradeOriginalFingerprint(MySqlConnection root, string[] lines)
    {
        string recordedFingerprint = GetOne(lines, OriginalFingerprintPrefix);
        if (!IsSha256(recordedFingerprint))
            throw new InvalidDataException("Invalid upgrade fingerprint.");
        string currentFingerprint = LanServerSafeRestorePromotion.ComputeLegacyBusinessDataFingerprint(root);
        if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(recordedFingerprint), Convert.FromHexString(currentFingerprint)))
            throw new InvalidDataException("Original business records differ from the saved upgrade state.");
    }

    /// <summary>
    /// Same comparison as for the general upgrade, but against the fingerprint of the business data
    /// as it was before the deposit upgrade.
    /// </summary>
    private static void VerifyDepositUpgradeOriginalFingerprint(MySqlConnection root, string[] lines)
    {
        string recordedFingerprint = GetOne(lines, OriginalFingerprintPrefix);
        if (!IsSha256(recordedFingerprint))
            throw new InvalidDataException("Invalid deposit upgrade fingerprint.");
        string currentFingerprint = LanServerSafeRestorePromotion.ComputePreDepositUpgradeFingerprint(root);
        if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(recordedFingerprint), Convert.FromHexString(currentFingerprint)))
            throw new InvalidDataException("Original business records differ from the saved deposit upgrade state.");
    }

    /// <summary>
    /// Locates the safety backup named in a journal and proves it is the same file. The path and
    /// hash lines must each appear once, the file name must carry the operation's prefix, the file
    /// must exist and pass DatabaseHelper validation, and its SHA-256 must equal the recorded hash.
    /// </summary>
    private static string VerifySafetyBackup(string[] journal, string requiredPrefix)
    {
        string encodedPath = GetOne(journal, BackupPathPrefix);
        string expectedHash = GetOne(journal, BackupShaPrefix);
        if (!IsSha256(expectedHash) || encodedPath.Length > 4096)
            throw new InvalidDataException("Recovery backup reference is invalid.");

        string backupPath = DecodePath(encodedPath);
        if (!Path.GetFileName(backupPath).StartsWith(requiredPrefix, StringComparison.OrdinalIgnoreCase)
            || !File.Exists(backupPath)
            || !DatabaseHelper.ValidateBackupDatabase(backupPath, out _))
        {
            throw new InvalidDataException("The recorded safety backup is unavailable or invalid.");
        }

        // Hashing comes last because it reads the whole file. The ordinal comparison relies on
        // both sides being uppercase hex.
        if (!string.Equals(FileSha256(backupPath), expectedHash, StringComparison.Ordinal))
            throw new InvalidDataException("Safety backup checksum does not match its journal.");
        return backupPath;
    }

    /// <summary>
    /// Checks a restore's staging records against the evidence file written for that stage, then
    /// rehashes the original restore input named there. It returns the staging schema name for live
    /// comparison.
    /// </summary>
    private static string VerifyRestoreStage(string[] journal, string serverRoot)
    {
        string stagingSchema = GetOne(journal, RestoreStagingPrefix);
        string sourceHash = GetOne(journal, RestoreSourcePrefix);
        // The stage name is validated before it is used in a file path. Since it can only be the
        // prefix plus hex digits, the combined path stays inside RestoreStagingEvidence.
        if (!ValidStageName(stagingSchema) || !IsSha256(sourceHash))
            throw new InvalidDataException("Restore staging identity is invalid.");

        string[] evidence = ReadBoundedLines(
            Path.Combine(serverRoot, "RestoreStagingEvidence", stagingSchema + ".txt"),
            8192L,
            "The recorded restore staging evidence is missing or damaged.");
        // The evidence file has its own version header. Its Schema= and BackupSHA256= values must
        // equal the journal's staging name and source hash exactly.
        if (evidence[0] != "DalleTraLAN-Restore-Staging-v1"
            || GetOne(evidence, "Schema=") != stagingSchema
            || GetOne(evidence, BackupShaPrefix) != sourceHash)
        {
            throw new InvalidDataException("Staging evidence conflicts with recovery journal.");
        }

        // The source path comes from the evidence file, not the journal. It goes through the same
        // decoding, existence, validation and hash checks as a safety backup.
        string sourcePath = DecodePath(GetOne(evidence, BackupPathPrefix));
        if (!File.Exists(sourcePath)
            || !DatabaseHelper.ValidateBackupDatabase(sourcePath, out _)
            || !string.Equals(FileSha256(sourcePath), sourceHash, StringComparison.Ordinal))
        {
            throw new InvalidDataException("Original restore input differs from staging evidence.");
        }
        return stagingSchema;
    }

    /// <summary>
    /// Returns the clearing options recorded in a reset journal. A journal with no options line is
    /// accepted only in the older layouts: 7 lines ending committed or 6 lines ending started. In
    /// that case it yields Inventory plus ProductsAndServices.
    /// </summary>
    private static MasterResetClearOptions ReadResetOptions(string[] journal)
    {
        string[] optionLines = journal
            .Where(line => line.StartsWith(ResetOptionsPrefix, StringComparison.Ordinal))
            .ToArray();
        if (optionLines.Length == 0)
        {
            bool completedLegacy = journal.Length == 7 && journal[^1] == "Phase=RESET_COMMITTED_VERIFIED";
            bool interruptedLegacy = journal.Length == 6 && journal[^1] == "Phase=RESET_MAY_HAVE_STARTED";
            if (!completedLegacy && !interruptedLegacy)
                throw new InvalidDataException("Master Reset clearing options are missing.");
            return MasterResetClearOptions.Inventory | MasterResetClearOptions.ProductsAndServices;
        }

        if (optionLines.Length != 1)
            throw new InvalidDataException("Master Reset clearing options are duplicated.");

        string value = optionLines[0].Substring(ResetOptionsPrefix.Length);
        // Exactly one character from '0' to '7' is accepted. "5" becomes
        // (MasterResetClearOptions)5, while "10", "8" and "" all throw.
        if (value.Length != 1 || value[0] < '0' || value[0] > '7')
            throw new InvalidDataException("Invalid Master Reset clearing options.");
        return (MasterResetClearOptions)(value[0] - '0');
    }

    /// <summary>
    /// Checks that a reset emptied the right tables. It first identifies which stage of the schema
    /// exists, then passes matching flags to GetResetTablesForOptions and counts rows in every
    /// listed table.
    /// </summary>
    private static void VerifyCompletedReset(
        MySqlConnection root,
        MasterResetClearOptions options = MasterResetClearOptions.Inventory | MasterResetClearOptions.ProductsAndServices)
    {
        if (root.State != ConnectionState.Open || !string.Equals(root.Database, Schema, StringComparison.Ordinal))
            throw new InvalidOperationException("Unexpected recovery database connection.");

        var actualTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var command = new MySqlCommand(
            "SELECT TABLE_NAME,ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@schema AND TABLE_TYPE='BASE TABLE'",
            root))
        {
            command.Parameters.AddWithValue("@schema", Schema);
            using MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                if (!string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase)
                    || !actualTables.Add(reader.GetString(0)))
                {
                    throw new InvalidDataException("Unexpected recovery table definition.");
                }
            }
        }

        bool includeDepositTables;
        bool includePendingOrderTables = false;
        bool includeOtherIncomeTable = false;
        bool includePendingJobsTable = false;
        // The live set is matched against growing candidates: the base 21, then deposits, then
        // pending orders, then OtherIncome, then PendingJobs. Each match runs its structure check
        // without strict live options, and anything beyond the last candidate throws.
        if (actualTables.SetEquals(ExpectedTables))
        {
            includeDepositTables = false;
        }
        else
        {
            var depositTables = new HashSet<string>(ExpectedTables, StringComparer.OrdinalIgnoreCase);
            depositTables.UnionWith(CustomerDepositSchemaUpgrade.NewTables);
            if (actualTables.SetEquals(depositTables))
            {
                CustomerDepositSchemaUpgrade.VerifyNew23TablesForRecovery(root, false);
            }
            else
            {
                var pendingOrderTables = new HashSet<string>(depositTables, StringComparer.OrdinalIgnoreCase);
                pendingOrderTables.UnionWith(PendingOrderSchemaInspection.PendingTables);
                if (actualTables.SetEquals(pendingOrderTables))
                {
                    PendingOrderSchemaDefinition.Verify25Tables(root, false, false, false);
                }
                else
                {
                    var otherIncomeTables = new HashSet<string>(pendingOrderTables, StringComparer.OrdinalIgnoreCase) { "OtherIncome" };
                    if (actualTables.SetEquals(otherIncomeTables))
                    {
                        PendingOrderSchemaDefinition.Verify26Tables(root, false, false);
                        includeOtherIncomeTable = true;
                    }
                    else
                    {
                        var pendingJobsTables = new HashSet<string>(otherIncomeTables, StringComparer.OrdinalIgnoreCase) { "PendingJobs" };
                        if (!actualTables.SetEquals(pendingJobsTables))
                            throw new InvalidDataException("Unexpected recovery table set.");
                        PendingOrderSchemaDefinition.Verify27Tables(root, false);
                        includeOtherIncomeTable = true;
                        includePendingJobsTable = true;
                    }
                }
                // This applies to every set from pending orders onward, because the inner branches
                // either match or throw.
                includePendingOrderTables = true;
            }
            includeDepositTables = true;
        }

        // Table names come only from the fixed lists in GetResetTablesForOptions and are placed in
        // backticks, because identifiers cannot be query parameters. A single non-zero count stops
        // the check and names the table.
        foreach (string table in GetResetTablesForOptions(options, includeDepositTables, includePendingOrderTables, includeOtherIncomeTable, includePendingJobsTable))
        {
            using var countCommand = new MySqlCommand("SELECT COUNT(*) FROM `" + Schema + "`.`" + table + "`", root);
            if (Convert.ToInt64(countCommand.ExecuteScalar()) != 0L)
                throw new InvalidDataException("Reset recovery verification failed: unexpected business records in " + table);
        }
    }

    /// <summary>
    /// Reads a small text file as lines. The file must exist and be 1 to maxBytes bytes long, and
    /// it must yield 1 to 100 lines. Every failure throws the caller's message, so a missing
    /// journal and an oversized one look alike to the caller.
    /// </summary>
    private static string[] ReadBoundedLines(string path, long maxBytes, string message)
    {
        var file = new FileInfo(path);
        if (!file.Exists || file.Length < 1L || file.Length > maxBytes)
            throw new InvalidDataException(message);

        string[] lines = File.ReadAllLines(path);
        if (lines.Length == 0 || lines.Length > 100)
            throw new InvalidDataException(message);
        return lines;
    }

    /// <summary>
    /// Returns the text after a prefix that must appear on exactly one line. Zero matches, two
    /// matches or a blank value all throw the same error, so duplicated records cannot be told
    /// apart from missing ones.
    /// </summary>
    private static string GetOne(string[] lines, string prefix)
    {
        string[] values = lines
            .Where(line => line.StartsWith(prefix, StringComparison.Ordinal))
            .Select(line => line.Substring(prefix.Length))
            .ToArray();
        if (values.Length != 1 || string.IsNullOrWhiteSpace(values[0]))
            throw new InvalidDataException("Recovery evidence is missing or duplicated.");
        return values[0];
    }

    /// <summary>
    /// Turns a Base64 UTF-8 path into a normalized full path. Any decoding, length or qualification
    /// failure becomes one InvalidDataException.
    /// </summary>
    private static string DecodePath(string encoded)
    {
        try
        {
            if (encoded.Length > 4096)
                throw new FormatException();
            // The UTF8Encoding is built to throw on invalid bytes. The resulting
            // DecoderFallbackException derives from ArgumentException, so the filter below catches
            // it instead of accepting replacement characters.
            string path = new UTF8Encoding(false, true).GetString(Convert.FromBase64String(encoded));
            // Relative and drive-relative paths are refused before GetFullPath, which would
            // otherwise resolve them against the current folder.
            if (path.Length > 2048 || !IsPathFullyQualified(path))
                throw new FormatException();
            return Path.GetFullPath(path);
        }
        catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is NotSupportedException)
        {
            throw new InvalidDataException("Recovery evidence contains an invalid file path.");
        }
    }

    /// <summary>
    /// Path.IsPathFullyQualified for net48: a path is fully qualified when it is rooted and its
    /// root stays the same once made absolute, so "C:\x", "\\server\share\x" and "/x" are, and
    /// "x", "\x" and "C:x" (relative to the current drive or folder) are not.
    /// </summary>
    internal static bool IsPathFullyQualified(string path)
    {
        // Worked case: "C:x" is rooted with root "C:", but its full path has root "C:\", so the
        // roots differ and the result is false. "C:/x" becomes "C:\x", and both roots are "C:\".
        string normalized = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        return Path.IsPathRooted(normalized) && string.Equals(Path.GetPathRoot(normalized),
            Path.GetPathRoot(Path.GetFullPath(normalized)), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The prefix must be followed by exactly 16 characters, each a digit or lowercase a to f. An
    /// uppercase hex digit fails.
    /// </summary>
    private static bool ValidStageName(string value)
    {
        return value.StartsWith(StagePrefix, StringComparison.Ordinal)
            && value.Length == StagePrefix.Length + 16
            && value.Substring(StagePrefix.Length).All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'));
    }

    /// <summary>
    /// Both the prefix and a valid 64-digit uppercase hex value are required on the same line.
    /// </summary>
    private static bool ValidOriginalFingerprintRecord(string line)
    {
        return line.StartsWith(OriginalFingerprintPrefix, StringComparison.Ordinal)
            && IsSha256(line.Substring(OriginalFingerprintPrefix.Length));
    }

    /// <summary>
    /// Only uppercase hex is accepted, which matches Convert.ToHexString output. A lowercase digest
    /// of the right length returns false.
    /// </summary>
    private static bool IsSha256(string value)
    {
        return value.Length == 64
            && value.All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F'));
    }

    /// <summary>
    /// Streams the file through SHA-256 and returns the 32-byte digest as 64 uppercase hex
    /// characters.
    /// </summary>
    private static string FileSha256(string path)
    {
        using FileStream stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    /// <summary>
    /// Result returned to callers. StagingSchema is set for Safe Restore results and is null for
    /// every other operation; the original-state result of an interrupted reset also passes null.
    /// </summary>
    internal sealed record VerifiedEvidence(string Operation, string Phase, string SafetyBackupPath, string? StagingSchema);

    /// <summary>
    /// State is the detected table stage, Committed is true for the seven-line journal, and
    /// SafetyBackupPath is the verified backup.
    /// </summary>
    internal sealed record PendingOrderRecoveryEvidence(PendingOrderRecoveryState State, bool Committed, string SafetyBackupPath);

    /// <summary>
    /// Each value names the table-set stage found by InspectPendingOrdersUpgradeRecovery: the
    /// original set, the set with only PendingOrders added, and the set with both new tables.
    /// </summary>
    internal enum PendingOrderRecoveryState
    {
        Original23 = 0,
        Interrupted24 = 1,
        Complete25 = 2,
    }
}
