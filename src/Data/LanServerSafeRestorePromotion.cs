/*
 * Replaces the live LAN server database contents with those of a validated staging schema inside
 * one serializable transaction, checks that live data already matches a staging schema, and
 * computes SHA-256 fingerprints of the live schema that are checked before schema upgrades. Each
 * promote, verify and fingerprint method first requires an open connection whose current database
 * is the live schema, with global read_only on and super_read_only off. The live table set must
 * exactly match one of the known layouts, and during restore or verification the staging schema
 * must match it in columns, keys, indexes and constraints before any rows are compared or copied.
 * Rows are deleted child-first and reinserted parent-first, then compared by count and by an
 * ordered per-table digest, both inside the transaction and again after commit. The three
 * licensing rows in ApplicationSettings are left out of every copy, count and row digest; they are
 * checked for change or hashed separately.
 */
using System.Data;
using System.Globalization;
using MySqlConnector;

namespace DalleTra.Data;

internal static class LanServerSafeRestorePromotion
{
    /// <summary>
    /// Name of the live schema. Every entry method also requires it to be the connection's current
    /// database, and it is placed into SQL text as a quoted schema name.
    /// </summary>
    private const string Live = "dalletra_lan_dev";
    /// <summary>
    /// The 21 base tables of the original layout. Their order sets the hashing order and the
    /// tie-break order for foreign-key sorting, and each upgrade layout appends its tables after
    /// these.
    /// </summary>
    private static readonly string[] Tables =
    {
        "ApplicationSettings","AuditLogs","Categories","CreditPayments","CreditSales","Customers",
        "DailyCashOpening","DailyNonCashOpening","ExpenseCategories","Expenses","InventoryItems",
        "InventoryPurchases","InventoryUnits","ProductInventory","Products","Sales","SaleItems",
        "SalePayments","StockMovements","Suppliers","Users"
    };
    /// <summary>
    /// ApplicationSettings keys of the server licensing rows. Restore copies and row digests skip
    /// them, and fingerprints hash them separately. The first key must have a non-blank value, or
    /// ReadLicenceValues throws.
    /// </summary>
    private static readonly string[] LicenceKeys =
    {
        "DalleTraLAN.Licence.ServerMachineId.v1",
        "DalleTraLAN.Licence.SignedCode.v1",
        "DalleTraLAN.Licence.TrialStartedUtc.v1"
    };

    /// <summary>
    /// Precondition: the caller has put the server into maintenance mode. With global read_only =
    /// 1, ordinary clients cannot write, while this connection still can because super_read_only =
    /// 0.
    /// </summary>
    internal static void Promote(MySqlConnection root, string stageSchema)
    {
        // This requires an open connection that is already inside the live schema. Connections to
        // any other database are refused before any query runs.
        if (root.State != ConnectionState.Open || !string.Equals(root.Database, Live, StringComparison.Ordinal))
            throw new InvalidOperationException("Restore must use the verified local SERVER connection.");
        // The stage name must be the fixed 18-character prefix followed by exactly 16 hex digits,
        // which makes 34 characters in all. The name is placed directly into SQL text, so anything
        // else is rejected.
        if (!stageSchema.StartsWith("gsq_restore_stage_", StringComparison.Ordinal) || stageSchema.Length != "gsq_restore_stage_".Length + 16 ||
            stageSchema["gsq_restore_stage_".Length..].Any(c => !Uri.IsHexDigit(c)))
            throw new InvalidOperationException("Invalid isolated restore schema.");
        // Session foreign_key_checks must be on. This is why the delete and insert loops below
        // follow foreign-key order rather than table-list order.
        if (Number(root, "SELECT @@GLOBAL.read_only") != 1 || Number(root, "SELECT @@GLOBAL.super_read_only") != 0 || Number(root, "SELECT @@SESSION.foreign_key_checks") != 1)
            throw new InvalidOperationException("Restore maintenance safeguards are not active.");

        // This returns the canonical array for whichever known layout the live schema has. The
        // staging schema must then have exactly the same table set, so a backup of a different
        // layout is refused.
        var expected = GetOperationalTables(root);
        VerifyTables(root, Live, expected);
        VerifyTables(root, stageSchema, expected);
        // Parents come before children. For example, if SaleItems referenced Sales, Sales would be
        // placed first. The reversed copy drives deletion, so child rows are removed before the
        // rows they reference.
        var order = ParentFirstOrder(root, expected);
        var backwards = order.AsEnumerable().Reverse().ToArray();
        // Columns also requires live and stage to agree on column definitions, primary keys,
        // indexes, foreign keys and check constraints. All structural checks therefore finish
        // before the transaction opens.
        var columns = expected.ToDictionary(t => t, t => Columns(root, Live, stageSchema, t), StringComparer.Ordinal);
        // Primary keys are read from the live side only, because Columns has already required the
        // staged keys to be identical.
        var keys = expected.ToDictionary(t => t, t => PrimaryKeys(root, Live, t), StringComparer.Ordinal);
        // This snapshots the licensing values before anything changes. It throws when the server
        // identity value is blank, which refuses the restore outright.
        var originalLicencing = ReadLicenceValues(root);
        using var transaction = root.BeginTransaction(IsolationLevel.Serializable);
        try
        {
            // Deletion runs child tables first. This matters because the foreign-key checks stay
            // on, and a parent row could otherwise be removed while a child still references it.
            foreach (var table in backwards)
            {
                // This is empty except for ApplicationSettings. There it keeps the three licensing
                // rows out of the delete.
                var filter = LicenceFilter(table);
                Execute(root, transaction, $"DELETE FROM `{Live}`.`{table}`" + filter);
            }
            foreach (var table in order)
            {
                // Column names come from the live metadata in ordinal order. The stage has the
                // same list in the same order, so each value lands in the matching column.
                var columnList = string.Join(",", columns[table].Select(c => $"`{c}`"));
                var filter = LicenceFilter(table);
                // Parents are inserted first so foreign-key checks pass. Staged licensing rows are
                // skipped, so the live rows kept by the delete are neither duplicated nor
                // overwritten.
                Execute(root, transaction, $"INSERT INTO `{Live}`.`{table}` ({columnList}) SELECT {columnList} FROM `{stageSchema}`.`{table}`{filter}");
            }
            foreach (var table in expected)
            {
                var filter = LicenceFilter(table);
                // Both counts run inside the transaction, so the live count sees the uncommitted
                // inserts. This is a cheap check that runs before the full digests.
                if (Number(root, transaction, $"SELECT COUNT(*) FROM `{Live}`.`{table}`" + filter) != Number(root, transaction, $"SELECT COUNT(*) FROM `{stageSchema}`.`{table}`" + filter))
                    throw new InvalidDataException("Restore row count mismatch before commit: " + table);
            }
            // Any change in the three licensing values compared with the earlier snapshot aborts
            // the restore before commit.
            VerifyLicenceValues(root, originalLicencing, transaction);
            // Digests hash every value of every non-licensing row in primary-key order. A single
            // changed value, a changed column or a changed row order therefore gives a different
            // digest.
            foreach (var table in expected)
                if (!string.Equals(TableDigest(root, Live, table, columns[table], keys[table], transaction), TableDigest(root, stageSchema, table, columns[table], keys[table], transaction), StringComparison.Ordinal))
                    throw new InvalidDataException("Restore content mismatch before commit: " + table);
            // Commit happens only after every count, licensing and digest check has passed inside
            // the transaction.
            transaction.Commit();
        }
        catch
        {
            // A failing rollback is swallowed so that the original exception is the one that
            // propagates. The bare throw keeps its stack trace.
            try { transaction.Rollback(); } catch { }
            throw;
        }
        // These are recomputed outside the transaction against committed data. A mismatch here
        // throws, but the commit above has already taken effect.
        foreach (var table in expected)
            if (!string.Equals(TableDigest(root, Live, table, columns[table], keys[table]), TableDigest(root, stageSchema, table, columns[table], keys[table]), StringComparison.Ordinal))
                throw new InvalidDataException("Restore content mismatch after commit: " + table);
        // This passes a null transaction, so it reads the committed licensing rows.
        VerifyLicenceValues(root, originalLicencing, null);
    }

    /// <summary>
    /// This checks, without writing, that live data already matches a staging schema. It uses the
    /// same layout, structure, count and digest steps as Promote, but it does not require session
    /// foreign-key checks.
    /// </summary>
    internal static void VerifyRestoredDataForRecovery(MySqlConnection administrator, string stageSchema)
    {
        if (administrator == null || administrator.State != ConnectionState.Open || !string.Equals(administrator.Database, Live, StringComparison.Ordinal))
            throw new InvalidOperationException("Recovery requires the verified SERVER database connection.");
        // This is the same 34-character name rule as in Promote, plus an explicit blank check
        // before StartsWith.
        if (string.IsNullOrWhiteSpace(stageSchema) ||
            !stageSchema.StartsWith("gsq_restore_stage_", StringComparison.Ordinal) ||
            stageSchema.Length != "gsq_restore_stage_".Length + 16 ||
            stageSchema["gsq_restore_stage_".Length..].Any(c => !Uri.IsHexDigit(c)))
            throw new InvalidOperationException("Invalid restore staging database identity.");
        if (Number(administrator, "SELECT @@GLOBAL.read_only") != 1 || Number(administrator, "SELECT @@GLOBAL.super_read_only") != 0)
            throw new InvalidOperationException("SERVER is not in the required protected recovery mode.");

        var expected = GetOperationalTables(administrator);
        VerifyTables(administrator, Live, expected);
        VerifyTables(administrator, stageSchema, expected);
        // Structure is checked table by table here, because Columns throws as soon as live and
        // stage differ in columns, keys, indexes or constraints.
        foreach (var table in expected)
        {
            var columns = Columns(administrator, Live, stageSchema, table);
            var primaryKeys = PrimaryKeys(administrator, Live, table);
            var filter = LicenceFilter(table);

            // Both counts skip the licensing rows, as the digests below do.
            var liveCount = Number(administrator, $"SELECT COUNT(*) FROM `{Live}`.`{table}`" + filter);
            var stageCount = Number(administrator, $"SELECT COUNT(*) FROM `{stageSchema}`.`{table}`" + filter);
            if (liveCount != stageCount)
                throw new InvalidDataException("Recovery verification failed: row count mismatch in " + table);

            var liveDigest = TableDigest(administrator, Live, table, columns, primaryKeys);
            var stageDigest = TableDigest(administrator, stageSchema, table, columns, primaryKeys);
            if (!string.Equals(liveDigest, stageDigest, StringComparison.Ordinal))
                throw new InvalidDataException("Recovery verification failed: data mismatch in " + table);
        }
        // This is called for its check that the server licensing identity is present and
        // non-blank. The values it returns are not used here.
        ReadLicenceValues(administrator);
    }

    /// <summary>
    /// This hashes the entire live state. It adds a label, then each table of the canonical layout
    /// by name and row digest, then each licensing key and its value. The optional set names tables
    /// whose digest is replaced by the empty-table digest without reading their rows.
    /// </summary>
    internal static string ComputeFullLiveStateFingerprint(
        MySqlConnection root,
        IReadOnlyCollection<string>? tablesExpectedToBeEmpty = null)
    {
        if (root == null || root.State != ConnectionState.Open ||
            !string.Equals(root.Database, Live, StringComparison.Ordinal))
            throw new InvalidOperationException("A verified local SERVER connection is required.");
        if (Number(root, "SELECT @@GLOBAL.read_only") != 1 || Number(root, "SELECT @@GLOBAL.super_read_only") != 0)
            throw new InvalidOperationException("The SERVER must be in protected read-only maintenance mode.");

        var expected = GetOperationalTables(root);
        VerifyTables(root, Live, expected);

        // IncrementalHash builds one SHA-256 over the length-framed pieces in a fixed order. The
        // same data therefore always gives the same hex string.
        using var hash = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        AppendFullStateValue(hash, "DalleTraLAN-FullLiveState-v1");
        foreach (var table in expected)
        {
            // Only column names are taken here. Unlike the upgrade fingerprints, this one does not
            // hash types, defaults or key names as separate entries.
            var columns = ColumnMetadata(root, Live, table).Select(line => line.Split('\t')[0]).ToArray();
            var primaryKeys = PrimaryKeys(root, Live, table);
            // A table with no primary key is refused, because TableDigest orders rows by the key
            // and would have no ORDER BY columns.
            if (columns.Length == 0 || primaryKeys.Count == 0)
                throw new InvalidDataException("Cannot fingerprint a table without its columns and primary key: " + table);
            AppendFullStateValue(hash, table);
            // This is exactly what TableDigest returns when it reads no rows: the SHA-256 of the
            // 8-byte zero row count, in uppercase hex. The table's contents are not queried.
            var digest = tablesExpectedToBeEmpty != null && tablesExpectedToBeEmpty.Contains(table)
                ? Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                    BitConverter.GetBytes(0L)))
                : TableDigest(root, Live, table, columns, primaryKeys);
            AppendFullStateValue(hash, digest);
        }
        var licensing = ReadLicenceValues(root);
        foreach (var key in LicenceKeys)
        {
            AppendFullStateValue(hash, key);
            // A missing licensing row gives null. AppendFullStateValue writes a distinct null
            // marker for it, so a missing row and an empty value hash differently.
            AppendFullStateValue(hash, licensing[key]);
        }
        return Convert.ToHexString(hash.GetHashAndReset());
    }


    /// <summary>
    /// This fingerprints the 20 original tables, which are the base list without SalePayments. For
    /// each it hashes the name, full column metadata lines, primary key columns and row digest,
    /// then adds licensing. The live schema may have those 20 tables or all 21, and the result does
    /// not depend on whether SalePayments exists.
    /// </summary>
    internal static string ComputeLegacyBusinessDataFingerprint(MySqlConnection root)
    {
        if (root == null || root.State != ConnectionState.Open || !string.Equals(root.Database, Live, StringComparison.Ordinal) ||
            Number(root, "SELECT @@GLOBAL.read_only") != 1 || Number(root, "SELECT @@GLOBAL.super_read_only") != 0)
            throw new InvalidOperationException("A verified read-only SERVER maintenance connection is required.");
        // These tables are hashed in declaration order, so reordering Tables would change every
        // legacy fingerprint.
        var original = Tables.Where(t => !string.Equals(t, "SalePayments", StringComparison.Ordinal)).ToArray();
        var physical = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var tableCommand = new MySqlCommand("SELECT TABLE_NAME, ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@schema AND TABLE_TYPE='BASE TABLE'", root))
        {
            tableCommand.Parameters.AddWithValue("@schema", Live);
            using var reader = tableCommand.ExecuteReader();
            while (reader.Read())
            {
                // A null engine, a non-InnoDB engine or a repeated name makes HashSet.Add return
                // false, and any of these rejects the schema.
                if (reader.IsDBNull(1) || !string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase) || !physical.Add(reader.GetString(0)))
                    throw new InvalidDataException("Unexpected live database table or storage engine.");
            }
        }
        // The comparison is a case-insensitive set comparison, so table order and name casing do
        // not matter here.
        if (!physical.SetEquals(original) && !physical.SetEquals(Tables))
            throw new InvalidDataException("Legacy-data fingerprint requires the exact original 20-table or upgraded 21-table structure.");

        using var total = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        AppendLegacyValue(total, "DalleTraLAN-LegacyBusinessData-v1");
        foreach (var table in original)
        {
            var columns = ColumnMetadata(root, Live, table);
            var names = columns.Select(x => x.Split('\t')[0]).ToArray();
            var primaryKeys = PrimaryKeys(root, Live, table);
            if (names.Length == 0 || primaryKeys.Count == 0)
                throw new InvalidDataException("Cannot fingerprint the original table " + table + ".");
            AppendLegacyValue(total, table);
            // Metadata lines include type, nullability, extra, collation and default. A structural
            // change therefore alters the fingerprint even when the rows are identical.
            foreach (var column in columns) AppendLegacyValue(total, column);
            foreach (var key in primaryKeys) AppendLegacyValue(total, "PRIMARY KEY: " + key);
            AppendLegacyValue(total, TableDigest(root, Live, table, names, primaryKeys));
        }
        var licencing = ReadLicenceValues(root);
        // Null is encoded as "0" and a value v as "1"+v. A missing row ("0") and an empty value
        // ("1") therefore differ.
        foreach (var key in LicenceKeys) { AppendLegacyValue(total, key); AppendLegacyValue(total, licencing[key] == null ? "0" : "1" + licencing[key]); }
        return Convert.ToHexString(total.GetHashAndReset());
    }

    /// <summary>
    /// This fingerprints the 21 base tables with the same structure, row and licensing pieces as
    /// the legacy method. The live schema may be exactly those 21 tables or those plus
    /// CustomerDepositSchemaUpgrade.NewTables.
    /// </summary>
    internal static string ComputePreDepositUpgradeFingerprint(MySqlConnection root)
    {
        if (root == null || root.State != ConnectionState.Open || !string.Equals(root.Database, Live, StringComparison.Ordinal) ||
            Number(root, "SELECT @@GLOBAL.read_only") != 1 || Number(root, "SELECT @@GLOBAL.super_read_only") != 0)
            throw new InvalidOperationException("Protected SERVER maintenance is required.");
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var command = new MySqlCommand("SELECT TABLE_NAME,ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@s AND TABLE_TYPE='BASE TABLE'", root))
        {
            command.Parameters.AddWithValue("@s", Live);
            using var reader = command.ExecuteReader();
            while (reader.Read())
                if (reader.IsDBNull(1) || reader.GetString(1) != "InnoDB" || !names.Add(reader.GetString(0)))
                    throw new InvalidDataException("Unexpected deposit-upgrade table or engine.");
        }
        // This adds the deposit-upgrade tables to the base 21. The error text below treats the
        // result as 23 tables.
        var upgraded23 = new HashSet<string>(Tables.Concat(CustomerDepositSchemaUpgrade.NewTables), StringComparer.OrdinalIgnoreCase);
        if (!names.SetEquals(Tables) && !names.SetEquals(upgraded23))
            throw new InvalidDataException("Deposit upgrade fingerprint requires 21 or 23 expected tables.");
        using var hash = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        AppendPreDepositValue(hash, "DalleTraLAN-PreDeposit-21TableState-v1");
        // Only the 21 base tables are hashed. Deposit tables that are present do not change the
        // result.
        foreach (var table in Tables)
        {
            var columns = ColumnMetadata(root, Live, table);
            var columnNames = columns.Select(x => x.Split('\t')[0]).ToArray();
            var keys = PrimaryKeys(root, Live, table);
            if (columnNames.Length == 0 || keys.Count == 0) throw new InvalidDataException("Missing fingerprint columns or primary key: " + table);
            AppendPreDepositValue(hash, table);
            foreach (var c in columns) AppendPreDepositValue(hash, c);
            foreach (var k in keys) AppendPreDepositValue(hash, "PRIMARY KEY: " + k);
            AppendPreDepositValue(hash, TableDigest(root, Live, table, columnNames, keys));
        }
        var x = ReadLicenceValues(root);
        foreach (var k in LicenceKeys) { AppendPreDepositValue(hash, k); AppendPreDepositValue(hash, x[k] == null ? "0" : "1" + x[k]); }
        return Convert.ToHexString(hash.GetHashAndReset());
    }
    /// <summary>Exact structural check for Pending Orders.  23, 24 or 25 base tables plus SERVER
    /// licensing state.  The fingerprint deliberately covers every existing row and the complete structure,
    /// so a changed 23-table structure cannot be mistaken for this upgrade.</summary>
    internal static string ComputePrePendingOrderUpgradeFingerprint(MySqlConnection root)
    {
        // All three protected-maintenance conditions are checked before any information_schema
        // query runs.
        if (root == null || root.State != ConnectionState.Open || !string.Equals(root.Database, Live, StringComparison.Ordinal) ||
            Number(root, "SELECT @@GLOBAL.read_only") != 1 || Number(root, "SELECT @@GLOBAL.super_read_only") != 0)
            throw new InvalidOperationException("Protected SERVER maintenance is required.");

        // original23 drives the hashing. The 24-table set adds only PendingOrders, and the
        // 25-table set adds every table in PendingOrderSchemaInspection.PendingTables.
        var original23 = Tables.Concat(CustomerDepositSchemaUpgrade.NewTables).ToArray();
        var upgradedKnown = original23.Concat(PendingOrderSchemaInspection.PendingTables).ToArray();
        var originalSet = new HashSet<string>(original23, StringComparer.OrdinalIgnoreCase);
        var base24Set = new HashSet<string>(original23.Concat(new[] { "PendingOrders" }), StringComparer.OrdinalIgnoreCase);
        var full25Set = new HashSet<string>(upgradedKnown, StringComparer.OrdinalIgnoreCase);

        var physical = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var command = new MySqlCommand("SELECT TABLE_NAME, ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@schema AND TABLE_TYPE='BASE TABLE'", root))
        {
            command.Parameters.AddWithValue("@schema", Live);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                if (reader.IsDBNull(1) || !string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase) ||
                    !physical.Add(reader.GetString(0)))
                    throw new InvalidDataException("Unexpected table or storage engine.");
            }
        }
        // The physical set must equal one of the three sets exactly. Any extra or missing table is
        // refused.
        if (!physical.SetEquals(originalSet) && !physical.SetEquals(base24Set) && !physical.SetEquals(full25Set))
            throw new InvalidDataException("Pending Orders fingerprint requires the exact 23-, 24-, or 25-table structure.");

        using var total = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        // The first piece is a fixed label, so this hash cannot equal another fingerprint kind
        // built from the same later pieces.
        AppendPrePendingOrderValue(total, "DalleTraLAN-PrePendingOrder-23TableState-v1");
        foreach (var table in original23)
        {
            var columns = ColumnMetadata(root, Live, table);
            var names = columns.Select(x => x.Split('\t')[0]).ToArray();
            var keys = PrimaryKeys(root, Live, table);
            if (names.Length == 0 || keys.Count == 0) throw new InvalidDataException("Missing fingerprint information: " + table);
            AppendPrePendingOrderValue(total, table);
            foreach (var column in columns) AppendPrePendingOrderValue(total, column);
            foreach (var key in keys) AppendPrePendingOrderValue(total, "PRIMARY KEY: " + key);
            AppendPrePendingOrderValue(total, TableDigest(root, Live, table, names, keys));
        }
        var licencing = ReadLicenceValues(root);
        foreach (var key in LicenceKeys) { AppendPrePendingOrderValue(total, key); AppendPrePendingOrderValue(total, licencing[key] == null ? "0" : "1" + licencing[key]); }
        return Convert.ToHexString(total.GetHashAndReset());
    }

    /// <summary>
    /// This fingerprints the 25-table state before the OtherIncome table. The live schema must pass
    /// GetOperationalTables as either the 25-table or the 26-table layout, and only the first 25
    /// tables are hashed.
    /// </summary>
    internal static string ComputePreOtherIncomeUpgradeFingerprint(MySqlConnection root)
    {
        // This uses the same 4-byte length prefix plus UTF-8 bytes as AppendLegacyValue, with no
        // null marker, so callers pass non-null strings.
        void Add(System.Security.Cryptography.IncrementalHash target, string value)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(value);
            target.AppendData(BitConverter.GetBytes(bytes.Length));
            target.AppendData(bytes);
        }

        if (root == null || root.State != ConnectionState.Open || !string.Equals(root.Database, Live, StringComparison.Ordinal) ||
            Number(root, "SELECT @@GLOBAL.read_only") != 1 || Number(root, "SELECT @@GLOBAL.super_read_only") != 0)
            throw new InvalidOperationException("Protected SERVER maintenance is required.");

        // GetOperationalTables already accepts only known layouts and runs the
        // PendingOrderSchemaDefinition checks for 25 or more tables. The length test narrows this
        // to 25 or 26 tables.
        var liveTables = GetOperationalTables(root);
        if (liveTables.Length != 25 && liveTables.Length != 26)
            throw new InvalidDataException("Other Income upgrade requires 25 or 26 verified tables.");
        // The hashing order is the base tables, then the deposit tables, then the pending tables.
        // It is fixed by these arrays, not by server order.
        var original25 = Tables.Concat(CustomerDepositSchemaUpgrade.NewTables)
            .Concat(PendingOrderSchemaInspection.PendingTables).ToArray();
        using var total = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        Add(total, "DalleTraLAN-PreOtherIncome-25TableState-v1");
        foreach (var table in original25)
        {
            var columns = ColumnMetadata(root, Live, table);
            var names = columns.Select(x => x.Split('\t')[0]).ToArray();
            var keys = PrimaryKeys(root, Live, table);
            if (names.Length == 0 || keys.Count == 0) throw new InvalidDataException("Missing fingerprint information: " + table);
            Add(total, table);
            foreach (var column in columns) Add(total, column);
            foreach (var key in keys) Add(total, "PRIMARY KEY: " + key);
            Add(total, TableDigest(root, Live, table, names, keys));
        }
        var licencing = ReadLicenceValues(root);
        foreach (var key in LicenceKeys) { Add(total, key); Add(total, licencing[key] == null ? "0" : "1" + licencing[key]); }
        return Convert.ToHexString(total.GetHashAndReset());
    }

    /// <summary>
    /// This fingerprints the 26-table state that includes OtherIncome. It accepts the 26- or
    /// 27-table layout and hashes only the first 26.
    /// </summary>
    internal static string ComputePrePendingJobsUpgradeFingerprint(MySqlConnection root)
    {
        void Add(System.Security.Cryptography.IncrementalHash target, string value)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(value);
            target.AppendData(BitConverter.GetBytes(bytes.Length));
            target.AppendData(bytes);
        }

        if (root == null || root.State != ConnectionState.Open || !string.Equals(root.Database, Live, StringComparison.Ordinal) ||
            Number(root, "SELECT @@GLOBAL.read_only") != 1 || Number(root, "SELECT @@GLOBAL.super_read_only") != 0)
            throw new InvalidOperationException("Protected SERVER maintenance is required.");
        // A 21-, 23- or 25-table layout passes GetOperationalTables but is rejected here by its
        // length.
        var live = GetOperationalTables(root);
        if (live.Length != 26 && live.Length != 27)
            throw new InvalidDataException("Pending Jobs upgrade requires 26 or 27 verified tables.");
        var original26 = Tables.Concat(CustomerDepositSchemaUpgrade.NewTables)
            .Concat(PendingOrderSchemaInspection.PendingTables)
            .Concat(new[] { "OtherIncome" }).ToArray();
        using var total = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        Add(total, "DalleTraLAN-PrePendingJobs-26TableState-v1");
        foreach (var table in original26)
        {
            var columns = ColumnMetadata(root, Live, table);
            var names = columns.Select(x => x.Split('\t')[0]).ToArray();
            var keys = PrimaryKeys(root, Live, table);
            if (names.Length == 0 || keys.Count == 0) throw new InvalidDataException("Missing fingerprint information: " + table);
            Add(total, table);
            foreach (var column in columns) Add(total, column);
            foreach (var key in keys) Add(total, "PRIMARY KEY: " + key);
            Add(total, TableDigest(root, Live, table, names, keys));
        }
        var licencing = ReadLicenceValues(root);
        foreach (var key in LicenceKeys) { Add(total, key); Add(total, licencing[key] == null ? "0" : "1" + licencing[key]); }
        return Convert.ToHexString(total.GetHashAndReset());
    }

    /// <summary>
    /// For ApplicationSettings this returns, with a leading space, " WHERE `SettingKey` NOT IN
    /// ('…','…','…')" built from the constant keys. For every other table it returns an empty
    /// string, so it can always be appended after the table name.
    /// </summary>
    private static string LicenceFilter(string table) => table == "ApplicationSettings"
        ? " WHERE `SettingKey` NOT IN (" + string.Join(",", LicenceKeys.Select(k => "'" + k + "'")) + ")" : string.Empty;

    /// <summary>
    /// This runs one parameterized lookup per licensing key in the live schema. A missing row or
    /// SQL NULL becomes null, and any other value becomes an invariant-culture string.
    /// </summary>
    private static Dictionary<string, string?> ReadLicenceValues(MySqlConnection root)
    {
        var values = new Dictionary<string, string?>(StringComparer.Ordinal);
        foreach (var key in LicenceKeys)
        {
            using var command = new MySqlCommand($"SELECT SettingValue FROM `{Live}`.`ApplicationSettings` WHERE SettingKey=@key", root);
            command.Parameters.AddWithValue("@key", key);
            var value = command.ExecuteScalar();
            values[key] = value == null || value == DBNull.Value ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        // Only the first key is required. The other two may be null and are still recorded.
        if (string.IsNullOrWhiteSpace(values[LicenceKeys[0]]))
            throw new InvalidOperationException("SERVER licensing identity is missing; restore refused.");
        return values;
    }

    /// <summary>
    /// This re-reads each snapshotted key, inside the given transaction when there is one, so
    /// in-transaction changes are visible. Null equals null, and any other difference throws.
    /// </summary>
    private static void VerifyLicenceValues(MySqlConnection root, IReadOnlyDictionary<string, string?> before, MySqlTransaction? transaction)
    {
        foreach (var pair in before)
        {
            using var command = new MySqlCommand($"SELECT SettingValue FROM `{Live}`.`ApplicationSettings` WHERE SettingKey=@key", root, transaction);
            command.Parameters.AddWithValue("@key", pair.Key);
            var value = command.ExecuteScalar();
            var current = value == null || value == DBNull.Value ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (!string.Equals(pair.Value, current, StringComparison.Ordinal))
                throw new InvalidDataException("Current SERVER licensing changed during restore.");
        }
    }

    /// <summary>
    /// This reads the live base tables and returns the canonical array whose name set matches
    /// exactly, ignoring case. It accepts 21, 23, 25, 26 or 27 tables. The returned array keeps
    /// declaration order, which sets fingerprint order and the foreign-key tie-break order.
    /// </summary>
    private static string[] GetOperationalTables(MySqlConnection root)
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var command = new MySqlCommand("SELECT TABLE_NAME,ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@schema AND TABLE_TYPE='BASE TABLE'", root))
        {
            command.Parameters.AddWithValue("@schema", Live);
            using var reader = command.ExecuteReader();
            while (reader.Read())
                if (reader.IsDBNull(1) || !string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase) || !names.Add(reader.GetString(0)))
                    throw new InvalidDataException("Unexpected live table or engine: restore refused.");
        }
        // The static Tables array itself is returned here, so callers must not modify the result.
        if (names.SetEquals(Tables)) return Tables;
        var deposit23 = Tables.Concat(CustomerDepositSchemaUpgrade.NewTables).ToArray();
        if (names.SetEquals(deposit23)) return deposit23;
        var pending25 = deposit23.Concat(PendingOrderSchemaInspection.PendingTables).ToArray();
        // For 25 tables and up, this also runs the matching PendingOrderSchemaDefinition check
        // before accepting the layout.
        if (names.SetEquals(pending25)) { PendingOrderSchemaDefinition.Verify25Tables(root, false, false, false); return pending25; }
        var other26 = pending25.Concat(new[] { "OtherIncome" }).ToArray();
        if (names.SetEquals(other26)) { PendingOrderSchemaDefinition.Verify26Tables(root, false, false); return other26; }
        var pendingJobs27 = other26.Concat(new[] { "PendingJobs" }).ToArray();
        if (names.SetEquals(pendingJobs27)) { PendingOrderSchemaDefinition.Verify27Tables(root, false); return pendingJobs27; }
        throw new InvalidDataException("Safe Restore requires a complete 21-, 23-, 25- or 26-table structure.");
    }

    /// <summary>
    /// This requires the schema's base tables to be all InnoDB, free of duplicates and exactly
    /// equal to the expected set. It also requires the schema to contain no triggers, routines,
    /// events or views.
    /// </summary>
    private static void VerifyTables(MySqlConnection root, string schema, string[] expected)
    {
        using (var command = new MySqlCommand("SELECT TABLE_NAME,ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@schema AND TABLE_TYPE='BASE TABLE'", root))
        {
            command.Parameters.AddWithValue("@schema", schema);
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    if (!string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase) || !names.Add(reader.GetString(0)))
                        throw new InvalidDataException("Restore found a non-InnoDB or duplicate table.");
            }
            if (!names.SetEquals(expected)) throw new InvalidDataException("Unexpected table set: restore refused.");
            // These four counts are summed into one scalar, so any single object of these kinds
            // makes the total non-zero. A trigger on a live table, for instance, would run during
            // the restore inserts.
            using var ddl = new MySqlCommand(
                "SELECT (SELECT COUNT(*) FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA=@schema) + " +
                "(SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA=@schema) + " +
                "(SELECT COUNT(*) FROM information_schema.EVENTS WHERE EVENT_SCHEMA=@schema) + " +
                "(SELECT COUNT(*) FROM information_schema.VIEWS WHERE TABLE_SCHEMA=@schema)", root);
            ddl.Parameters.AddWithValue("@schema", schema);
            if (Convert.ToInt64(ddl.ExecuteScalar(), CultureInfo.InvariantCulture) != 0)
                throw new InvalidDataException("Unexpected triggers, routines, views or events.");
        }
    }

    /// <summary>
    /// This requires live and stage to have identical column metadata lines in ordinal order,
    /// identical primary keys, indexes, foreign keys and check constraints, and no generated
    /// columns. It then returns the column names.
    /// </summary>
    private static IReadOnlyList<string> Columns(MySqlConnection root, string live, string stage, string table)
    {
        var liveDefinition = ColumnMetadata(root, live, table);
        var stageDefinition = ColumnMetadata(root, stage, table);
        // Generated columns are refused because the restore INSERT names every column explicitly,
        // and MySQL does not accept explicit values for generated columns.
        if (liveDefinition.Count == 0 || !liveDefinition.SequenceEqual(stageDefinition) || liveDefinition.Any(x =>
            x.Contains("VIRTUAL GENERATED", StringComparison.OrdinalIgnoreCase) ||
            x.Contains("STORED GENERATED", StringComparison.OrdinalIgnoreCase)))
            throw new InvalidDataException("Staged column structure differs: " + table);
        // An empty primary key is refused, because TableDigest needs at least one key column for
        // its ORDER BY.
        if (PrimaryKeys(root, live, table).Count == 0 || !PrimaryKeys(root, live, table).SequenceEqual(PrimaryKeys(root, stage, table)))
            throw new InvalidDataException("Restore tables must have matching primary keys: " + table);
        if (!IndexFingerprint(root, live, table).SequenceEqual(IndexFingerprint(root, stage, table)) ||
            !ForeignKeyFingerprint(root, live, table).SequenceEqual(ForeignKeyFingerprint(root, stage, table)) ||
            !CheckConstraintFingerprint(root, live, table).SequenceEqual(CheckConstraintFingerprint(root, stage, table)))
            throw new InvalidDataException("Staged indexes or constraints differ: " + table);
        // The name is the first tab-separated field of each metadata line.
        return liveDefinition.Select(x => x.Split('\t')[0]).ToArray();
    }

    /// <summary>
    /// This returns one tab-joined line per column, ordered by ordinal position. A NULL default is
    /// written as '&lt;NULL&gt;', so it differs from an empty-string default.
    /// </summary>
    private static List<string> ColumnMetadata(MySqlConnection root, string schema, string table) => Rows(root,
        "SELECT COLUMN_NAME," +
        "COLUMN_TYPE,IS_NULLABLE,COALESCE(EXTRA,''),COALESCE(COLLATION_NAME,''),COALESCE(COLUMN_DEFAULT,'<NULL>') " +
        "FROM information_schema.COLUMNS WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t ORDER BY ORDINAL_POSITION", schema, table);
    /// <summary>
    /// Rows are ordered by index name and key position. A NULL prefix length becomes 0, so both
    /// sides render it the same way.
    /// </summary>
    private static List<string> IndexFingerprint(MySqlConnection root, string schema, string table) => Rows(root,
        "SELECT INDEX_NAME,NON_UNIQUE,SEQ_IN_INDEX,COLUMN_NAME,COALESCE(SUB_PART,0),INDEX_TYPE FROM information_schema.STATISTICS " +
        "WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t ORDER BY INDEX_NAME,SEQ_IN_INDEX", schema, table);
    /// <summary>
    /// Only key columns that reference another table are listed. Constraint names are part of each
    /// line, so a renamed foreign key counts as a difference.
    /// </summary>
    private static List<string> ForeignKeyFingerprint(MySqlConnection root, string schema, string table) => Rows(root,
        "SELECT CONSTRAINT_NAME,COLUMN_NAME,REFERENCED_TABLE_NAME,REFERENCED_COLUMN_NAME,ORDINAL_POSITION FROM information_schema.KEY_COLUMN_USAGE " +
        "WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t AND REFERENCED_TABLE_NAME IS NOT NULL ORDER BY CONSTRAINT_NAME,ORDINAL_POSITION", schema, table);
    /// <summary>
    /// Check constraints are joined to their clause text and enforcement flag, and ordered by name.
    /// </summary>
    private static List<string> CheckConstraintFingerprint(MySqlConnection root, string schema, string table) => Rows(root,
        "SELECT tc.CONSTRAINT_NAME,cc.CHECK_CLAUSE,tc.ENFORCED FROM information_schema.TABLE_CONSTRAINTS tc " +
        "JOIN information_schema.CHECK_CONSTRAINTS cc ON tc.CONSTRAINT_SCHEMA=cc.CONSTRAINT_SCHEMA AND tc.CONSTRAINT_NAME=cc.CONSTRAINT_NAME " +
        "WHERE tc.TABLE_SCHEMA=@s AND tc.TABLE_NAME=@t AND tc.CONSTRAINT_TYPE='CHECK' ORDER BY tc.CONSTRAINT_NAME", schema, table);

    private static List<string> Rows(MySqlConnection root, string sql, string schema, string table)
    {
        using var command = new MySqlCommand(sql, root);
        command.Parameters.AddWithValue("@s", schema);
        command.Parameters.AddWithValue("@t", table);
        var rows = new List<string>();
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var values = new string[reader.FieldCount];
            for (var i = 0; i < values.Length; i++) values[i] = Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture) ?? "";
            rows.Add(string.Join('\t', values));
        }
        return rows;
    }

    /// <summary>
    /// This returns the primary key column names in key order, or an empty list when the table has
    /// no primary key.
    /// </summary>
    private static List<string> PrimaryKeys(MySqlConnection root, string schema, string table) => Rows(root,
        "SELECT COLUMN_NAME FROM information_schema.KEY_COLUMN_USAGE WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t AND CONSTRAINT_NAME='PRIMARY' ORDER BY ORDINAL_POSITION",
        schema, table);

    /// <summary>
    /// This sorts the tables so that each comes after every table it references. It reads the
    /// foreign keys from the live schema only, which Columns has already required to match the
    /// stage.
    /// </summary>
    private static string[] ParentFirstOrder(MySqlConnection root, string[] tables)
    {
        // Each table maps to the set of tables it references. A composite foreign key yields one
        // row per column, and the set collapses those rows into one edge.
        var edges = tables.ToDictionary(x => x, _ => new HashSet<string>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
        using (var command = new MySqlCommand("SELECT TABLE_NAME,REFERENCED_TABLE_SCHEMA,REFERENCED_TABLE_NAME FROM information_schema.KEY_COLUMN_USAGE WHERE TABLE_SCHEMA=@schema AND REFERENCED_TABLE_NAME IS NOT NULL", root))
        {
            command.Parameters.AddWithValue("@schema", Live);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var source = reader.GetString(0);
                var referencedSchema = reader.GetString(1);
                var target = reader.GetString(2);
                // A foreign key from or to a table outside the layout, or pointing into another
                // schema, stops the restore.
                if (!edges.ContainsKey(source) || !string.Equals(referencedSchema, Live, StringComparison.Ordinal) || !edges.ContainsKey(target))
                    throw new InvalidDataException("Unexpected external foreign key: restore refused.");
                // Self-references are dropped. Otherwise a table referencing itself would wait on
                // itself and look circular.
                if (!string.Equals(source, target, StringComparison.OrdinalIgnoreCase))
                    edges[source].Add(target);
            }
        }
        var result = new List<string>();
        var remaining = new HashSet<string>(tables, StringComparer.OrdinalIgnoreCase);
        while (remaining.Count > 0)
        {
            // Each pass picks the first table, in input order, whose parents are all placed. For
            // input [A, B] where A references B, the first pass skips A and takes B, and the
            // second pass takes A, giving [B, A].
            var next = tables.FirstOrDefault(t => remaining.Contains(t) && edges[t].All(parent => !remaining.Contains(parent)));
            // If no remaining table is ready, the remaining ones form a cycle.
            if (next == null) throw new InvalidDataException("Circular foreign-key relationships: restore refused.");
            remaining.Remove(next);
            result.Add(next);
        }
        return result.ToArray();
    }

    /// <summary>
    /// This hashes one table's filtered rows in primary-key order, optionally inside a transaction.
    /// Physical row order does not affect the digest, but any value, column order or row count
    /// difference does.
    /// </summary>
    private static string TableDigest(MySqlConnection root, string schema, string table, IReadOnlyList<string> columns, IReadOnlyList<string> primaryKeys, MySqlTransaction? transaction = null)
    {
        var selected = string.Join(",", columns.Select(c => $"`{c}`"));
        var ordered = string.Join(",", primaryKeys.Select(c => $"`{c}`"));
        // The licensing filter applies here too, so ApplicationSettings digests never include the
        // licensing rows.
        using var command = new MySqlCommand($"SELECT {selected} FROM `{schema}`.`{table}`{LicenceFilter(table)} ORDER BY {ordered}", root, transaction);
        command.CommandTimeout = 300;
        // SequentialAccess requires columns to be read in increasing index order, which the inner
        // loop does.
        using var reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
        using var hash = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        long rows = 0;
        while (reader.Read())
        {
            rows++;
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // A NULL value contributes the single byte 0. Every non-null value starts with 1,
                // so NULL and an empty string differ.
                if (reader.IsDBNull(i)) { hash.AppendData(new byte[] { 0 }); continue; }
                var value = reader.GetValue(i);
                // Binary values are hashed as raw bytes. Dates use the round-trip "O" format, and
                // other values use invariant-culture text.
                var bytes = value as byte[] ?? System.Text.Encoding.UTF8.GetBytes(
                    value is DateTime d ? d.ToString("O", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
                hash.AppendData(new byte[] { 1 });
                // The 4-byte length prefix keeps value boundaries. For example, the value "ab"
                // adds 01, then the length 2, then 61 62, so ("ab","c") and ("a","bc") hash
                // differently.
                hash.AppendData(BitConverter.GetBytes(bytes.Length));
                hash.AppendData(bytes);
            }
        }
        // The 8-byte row count is appended last. An empty table therefore hashes only this count
        // of zero.
        hash.AppendData(BitConverter.GetBytes(rows));
        return Convert.ToHexString(hash.GetHashAndReset());
    }

    private static long Number(MySqlConnection root, string sql) => Number(root, null, sql);
    /// <summary>
    /// This runs a scalar query with a 120-second timeout, optionally inside a transaction, and
    /// converts the result to a long.
    /// </summary>
    private static long Number(MySqlConnection root, MySqlTransaction? transaction, string sql)
    { using var command = new MySqlCommand(sql, root, transaction); command.CommandTimeout = 120; return Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture); }
    /// <summary>
    /// This runs a non-query inside the given transaction, with a 300-second timeout for large
    /// deletes and inserts.
    /// </summary>
    private static void Execute(MySqlConnection root, MySqlTransaction transaction, string sql)
    { using var command = new MySqlCommand(sql, root, transaction); command.CommandTimeout = 300; command.ExecuteNonQuery(); }
    /// <summary>
    /// This uses the same framing as TableDigest values: a 0 byte for null, otherwise a 1 byte, a
    /// 4-byte length and the UTF-8 bytes.
    /// </summary>
    internal static void AppendFullStateValue(System.Security.Cryptography.IncrementalHash target, string? value)
    {
        if (value == null) { target.AppendData(new byte[] { 0 }); return; }
        var bytes = System.Text.Encoding.UTF8.GetBytes(value);
        target.AppendData(new byte[] { 1 }); target.AppendData(BitConverter.GetBytes(bytes.Length)); target.AppendData(bytes);
    }

    /// <summary>
    /// This writes a 4-byte length followed by UTF-8 bytes, with no null marker. The legacy
    /// fingerprint feeds it non-null strings only.
    /// </summary>
    internal static void AppendLegacyValue(System.Security.Cryptography.IncrementalHash target, string value)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(value);
        target.AppendData(BitConverter.GetBytes(bytes.Length));
        target.AppendData(bytes);
    }
    /// <summary>
    /// This has the same encoding as AppendLegacyValue and is used by the pre-deposit fingerprint.
    /// </summary>
    internal static void AppendPreDepositValue(System.Security.Cryptography.IncrementalHash target, string value)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(value);
        target.AppendData(BitConverter.GetBytes(bytes.Length));
        target.AppendData(bytes);
    }
    /// <summary>
    /// This has the same encoding as AppendLegacyValue and is used by the pre-pending-order
    /// fingerprint.
    /// </summary>
    internal static void AppendPrePendingOrderValue(System.Security.Cryptography.IncrementalHash target, string value)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(value);
        target.AppendData(BitConverter.GetBytes(bytes.Length));
        target.AppendData(bytes);
    }
}
