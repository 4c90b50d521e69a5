/*
 * Builds a separate, verified copy of a selected MySQL backup beside the live working schema,
 * without changing the live tables. Prepare first checks the backup file, the local server's
 * identity and the live table set. It then creates a randomly named staging schema and a throwaway
 * login that is granted rights only on that schema, and pipes the backup through the bundled mysql
 * client as that login. Older backups are brought up to the live shape by creating the missing
 * tables empty, and the result is then compared with the live schema by table set, column
 * signatures and extra objects. On success the staging schema is kept and an evidence file is
 * written; on failure the staging schema and the login are dropped.
 */
using MySqlConnector;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace DalleTra.Data;
internal static class LanServerSafeRestoreStaging
{
    /// <summary>
    /// Working schema that the connection must already use as its default database; dump lines that
    /// name it are redirected to the staging schema during import.
    /// </summary>
    private const string LiveSchema = "dalletra_lan_dev";
    /// <summary>
    /// Folder under the machine-wide application data directory. Its Data subfolder must be the
    /// server's data directory, and it also holds the MySQL client and the evidence files.
    /// </summary>
    private const string ServerFolder = "DalleTraLAN_DEV_MYSQL";
    /// <summary>
    /// Table set of the oldest complete working layout, compared case-insensitively wherever it is
    /// used.
    /// </summary>
    private static readonly string[] ExpectedTables =
    [
        "ApplicationSettings","AuditLogs","Categories","CreditPayments","CreditSales","Customers",
        "DailyCashOpening","DailyNonCashOpening","ExpenseCategories","Expenses","InventoryItems",
        "InventoryPurchases","InventoryUnits","ProductInventory","Products","Sales","SaleItems",
        "SalePayments",
        "StockMovements","Suppliers","Users"
    ];

    /// <summary>
    /// Each Expected* array extends the one before it, so a longer array is a later layout. Prepare
    /// relies on this ordering when it compares lengths to decide which empty tables the staging
    /// copy still needs.
    /// </summary>
    private static readonly string[] ExpectedWithDeposits = ExpectedTables
        .Concat(CustomerDepositSchemaUpgrade.NewTables)
        .ToArray();

    private static readonly string[] ExpectedWithPending =
        ExpectedWithDeposits
        .Concat(PendingOrderSchemaInspection.PendingTables)
        .ToArray();

    private static readonly string[] ExpectedWithOtherIncome =
        ExpectedWithPending
        .Concat(new[] { "OtherIncome" })
        .ToArray();

    private static readonly string[] ExpectedWithPendingJobs =
        ExpectedWithOtherIncome
        .Concat(new[] { "PendingJobs" })
        .ToArray();

    /// <summary>
    /// Returns the kept staging schema and its evidence, and nothing here drops that schema after
    /// success. Throws InvalidDataException for a rejected or mismatched backup and
    /// InvalidOperationException for environment or cleanup problems, among other exceptions.
    /// </summary>
    internal static StageResult Prepare(MySqlConnection root, string backupFile)
    {
        // The backup is checked before anything is created on the server, so a rejected file
        // leaves no schema or login behind.
        if (!DatabaseHelper.ValidateBackupDatabase(backupFile, out string reason))
            throw new InvalidDataException("Selected backup rejected: " + reason);
        // Identity checks run before any DDL. The returned folder locates the client executable
        // and the evidence directory.
        string rootDir = VerifyServerIdentity(root);
        // Fixes the target layout from the live schema; the staging copy must end with exactly
        // this table set.
        string[] liveExpected = GetLiveExpectedTables(root);

        string mysql = Path.Combine(rootDir, "mysql-8.0.46-winx64", "bin", "mysql.exe");
        if (!File.Exists(mysql))
            throw new FileNotFoundException("The isolated SERVER MySQL import utility is missing.");

        // Eight random bytes give sixteen lowercase hex digits, shared by the schema and login
        // names so each run gets its own pair. The Create* helpers check for exactly this format
        // before putting the name into DDL.
        string suffix = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        string stageSchema = "gsq_restore_stage_" + suffix;
        string scratchUser = "gsqstage_" + suffix;
        // The password is 48 random bytes in Base64 and reaches the client through its environment
        // rather than its command line.
        string scratchPassword = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));
        // The backup is hashed before import and again afterwards, so a file that changes while
        // staging is rejected.
        string sourceHashBefore = Sha256(backupFile);
        // Cleanup flags: the finally block drops only what these flags say was created, and it
        // keeps the schema once stagingComplete is set.
        bool stagingComplete = false, userCreated = false, stagingSchemaCreated = false;

        try
        {
            // Staging copies the live schema's default collation so that column collations compare
            // equal in ColumnSignature. Because the value goes straight into DDL, it must start
            // with utf8mb4_ and contain only word characters. A missing live schema gives an empty
            // string and fails both checks.
            string collation;
            using (MySqlCommand collationCommand = new("SELECT DEFAULT_COLLATION_NAME FROM " +
                "information_schema.SCHEMATA WHERE SCHEMA_NAME = @schema", root))
            {
                collationCommand.Parameters.AddWithValue("@schema", LiveSchema);
                collation = Convert.ToString(collationCommand.ExecuteScalar()) ?? "";
            }
            if (!collation.StartsWith("utf8mb4_", StringComparison.OrdinalIgnoreCase) ||
                !Regex.IsMatch(collation, @"\A[A-Za-z0-9_]{1,64}\z"))
                throw new InvalidDataException("Unable to verify the existing database collation.");

            Execute(root, "CREATE DATABASE `" + stageSchema + "` CHARACTER SET utf8mb4 " +
                "COLLATE " + collation);
            // The flag is set only after CREATE succeeds, so a failed create does not lead to
            // dropping a schema this run did not make.
            stagingSchemaCreated = true;

            // The login is bound to the loopback address, matching the client's --host. Its
            // password is passed as a parameter; the user name is concatenated, and the hex-only
            // suffix keeps it to plain characters.
            using (MySqlCommand create = new("CREATE USER '" + scratchUser +
                "'@'127.0.0.1' IDENTIFIED BY @pwd", root))
            {
                create.Parameters.AddWithValue("@pwd", scratchPassword);
                create.ExecuteNonQuery();
            }
            userCreated = true;
            // The grant covers only the staging schema. Any dump statement needing another right,
            // or touching another schema, fails the import.
            Execute(root, "GRANT CREATE, ALTER, DROP, INDEX, INSERT, UPDATE, DELETE, SELECT, " +
                "REFERENCES, LOCK TABLES, TRIGGER ON `" + stageSchema + "`.* " +
                "TO '" + scratchUser + "'@'127.0.0.1'");

            // Use an isolated staging user with exactly these object privileges only on
            // one fresh schema.
            ImportWithStageOnlyPrivileges(mysql, backupFile, stageSchema, scratchUser,
                scratchPassword);

            // Table names are read back through the root connection, and this read also rejects
            // non-InnoDB tables.
            HashSet<string> imported = ReadTableSet(root, stageSchema);
            // A backup lacking only SalePayments is treated as the oldest accepted layout.
            HashSet<string> expectedBeforeSalePayments = new(ExpectedTables, StringComparer.OrdinalIgnoreCase);
            expectedBeforeSalePayments.Remove("SalePayments");

            // The set the deposit step expects: the base layout with SalePayments included.
            HashSet<string> expectedBeforeDeposits = new(ExpectedTables,
                StringComparer.OrdinalIgnoreCase);
            HashSet<string> expectedBeforePendingOrders = new(ExpectedWithDeposits,
                StringComparer.OrdinalIgnoreCase);

            // The upgrade steps run in order and each one refreshes imported, so one old backup
            // can pass through several of them. Example: a backup without SalePayments, staged
            // against a live schema matching ExpectedWithPending, gains SalePayments, then the
            // deposit tables, then the pending-order tables. It stops there because the
            // OtherIncome step needs a longer live layout.
            if (imported.SetEquals(expectedBeforeSalePayments))
            {
                // Expand only the imported pre-deposit staging copy. After this, staging
                // can reuse the same exact structural comparison below.
                using MySqlCommand createSalePayments = new(
                    @$"CREATE TABLE `{stageSchema}`.`SalePayments`
(
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SaleId INT NOT NULL,
    PaymentMethod VARCHAR(50) NOT NULL,
    Amount DECIMAL(18,2) NOT NULL,
    AmountTendered DECIMAL(18,2) NOT NULL DEFAULT 0,
    ChangeAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    Reference VARCHAR(255) NULL,
    CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX IX_SalePayments_SaleId (SaleId),
    CONSTRAINT FK_SalePayments_Sales
        FOREIGN KEY (SaleId)
        REFERENCES `{stageSchema}`.`Sales`(Id)
) ENGINE=InnoDB;", root);
                createSalePayments.ExecuteNonQuery();
                imported = ReadTableSet(root, stageSchema);
            }

            // Each step fires only when the live layout is at least as new as the tables it adds,
            // so the staging copy never grows past the live schema.
            if (liveExpected.Length >= ExpectedWithDeposits.Length &&
                imported.SetEquals(expectedBeforeDeposits))
            {
                CreateEmptyDepositTablesInStaging(root, stageSchema);
                imported = ReadTableSet(root, stageSchema);
            }

            if (liveExpected.Length >= ExpectedWithPending.Length &&
                imported.SetEquals(expectedBeforePendingOrders))
            {
                CreateEmptyPendingTablesInStaging(root, stageSchema);
                imported = ReadTableSet(root, stageSchema);
            }

            if (liveExpected.Length >= ExpectedWithOtherIncome.Length &&
                imported.SetEquals(ExpectedWithPending))
            {
                CreateEmptyOtherIncomeTableInStaging(root, stageSchema);
                imported = ReadTableSet(root, stageSchema);
            }

            // ExpectedWithPendingJobs is the longest layout, so == here behaves as >= would.
            if (liveExpected.Length == ExpectedWithPendingJobs.Length &&
                imported.SetEquals(ExpectedWithOtherIncome))
            {
                CreateEmptyPendingJobsTableInStaging(root, stageSchema);
                imported = ReadTableSet(root, stageSchema);
            }

            // Any backup that still differs after the steps, whether newer than the live schema,
            // partial or carrying extra tables, is rejected here.
            if (!imported.SetEquals(liveExpected))
                throw new InvalidDataException("The backup cannot be staged for the current " +
                    "21-, 23-, or 25-table SERVER schema. Unexpected or partial table set.");

            // Checks structure and extra objects, and sums the rows for the evidence file.
            long totalRows = VerifyRestoredTables(root, stageSchema, liveExpected);

            string sourceHashAfter = Sha256(backupFile);
            if (!string.Equals(sourceHashAfter, sourceHashBefore, StringComparison.Ordinal))
                throw new InvalidDataException("The selected backup changed during staging.");

            // The login is dropped before the evidence is written, and its flag is cleared so the
            // finally block does not drop it again.
            Execute(root, "DROP USER '" + scratchUser + "'@'127.0.0.1'");
            userCreated = false;
            // Evidence is kept in the provisioned folder, one file per staging schema. CreateNew
            // throws rather than overwrite an existing file, and control then reaches the cleanup
            // that drops the schema.
            string evidenceDir = Path.Combine(rootDir, "RestoreStagingEvidence");
            Directory.CreateDirectory(evidenceDir);
            string evidenceFile = Path.Combine(evidenceDir, $"{stageSchema}.txt");
            using (FileStream output = new(evidenceFile, FileMode.CreateNew,
                FileAccess.Write, FileShare.None))
            using (StreamWriter writer = new(output, new UTF8Encoding(false), 1024, true))
            {
                // Plain key=value lines follow a format tag. The path is Base64 of its UTF-8 bytes
                // so that any characters in it stay on one line. The hash is the uppercase hex of
                // the file as checked after import.
                writer.WriteLine("DalleTraLAN-Restore-Staging-v1");
                writer.WriteLine("Schema=" + stageSchema);
                writer.WriteLine("BackupPathB64=" + Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(Path.GetFullPath(backupFile))));
                writer.WriteLine("BackupSHA256=" + sourceHashAfter);
                writer.WriteLine("Rows=" + totalRows.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("CreatedUTC=" + DateTime.UtcNow.ToString("O"));
                // Flushing the writer and then the stream with flushToDisk true pushes the text to
                // disk before stagingComplete is set.
                writer.Flush();
                output.Flush(true);
            }
            // Set only after the evidence is on disk; from here on the schema survives the finally
            // block.
            stagingComplete = true;
            return new StageResult(stageSchema, evidenceFile, sourceHashAfter, totalRows);
        }
        finally
        {
            // Both drops are attempted even if the first one fails, and the first failure becomes
            // the inner exception. An exception thrown here takes the place of any exception
            // already leaving the try block.
            Exception? cleanupFailure = null;
            if (userCreated)
            {
                try { Execute(root, "DROP USER IF EXISTS '" + scratchUser + "'@'127.0.0.1'"); }
                catch (Exception ex) { cleanupFailure = ex; }
            }
            // A completed staging schema is left in place; an unfinished one is dropped together
            // with everything imported into it.
            if (stagingSchemaCreated && !stagingComplete)
            {
                try { Execute(root, "DROP DATABASE `" + stageSchema + "`"); }
                catch (Exception ex) { cleanupFailure ??= ex; }
            }
            if (cleanupFailure is not null)
                throw new InvalidOperationException("Staging cleanup needs administrator attention. No working database tables were changed.", cleanupFailure);
        }
    }

    private static string VerifyServerIdentity(MySqlConnection root)
    {
        if (!OperatingSystem.IsWindows()) throw new InvalidOperationException("Safe Restore requires Windows SERVER.");
        using WindowsIdentity identity = WindowsIdentity.GetCurrent();
        if (!new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
            throw new InvalidOperationException("Elevated SERVER administrator required.");
        if (root is null || root.State != System.Data.ConnectionState.Open)
            throw new InvalidOperationException("An open privileged connection is required.");
        MySqlConnectionStringBuilder b = new(root.ConnectionString);
        if (b.Server != "127.0.0.1" || b.Port != 3306 || !string.Equals(root.Database, LiveSchema, StringComparison.Ordinal))
            throw new InvalidOperationException("Not the expected local LAN SERVER.");
        string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        string dir = Path.Combine(programData, ServerFolder);
        string marker = Path.Combine(dir, "provisioning.complete");
        if (!File.Exists(marker)) throw new InvalidOperationException("This SERVER is not fully provisioned.");
        // CURRENT_USER() returns user@host, and only the part before the first '@' is compared;
        // the host part is not.
        string user = ScalarText(root, "SELECT CURRENT_USER()").Split('@')[0];
        if (!string.Equals(user, "root", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Maintenance root identity not verified.");
        // Comparing the server's own datadir with the provisioned folder ties the connection to
        // this installation rather than to another server on the same port.
        if (!SameWindowsPath(ScalarText(root, "SELECT @@GLOBAL.datadir"), Path.Combine(dir, "Data")))
            throw new InvalidOperationException("Unexpected MySQL data directory.");
        // Both read-only flags must be 0, because staging needs to create a schema and a login.
        if (ScalarLong(root, "SELECT @@GLOBAL.read_only") != 0 ||
            ScalarLong(root, "SELECT @@GLOBAL.super_read_only") != 0 ||
            File.Exists(Path.Combine(dir, "lan-maintenance-incomplete.marker")))
            throw new InvalidOperationException("Unfinished maintenance or read-only SERVER: do not stage a restore.");
        return dir;
    }

    /// <summary>
    /// Runs the bundled mysql client as the scratch login and feeds it the backup line by line on
    /// standard input. Throws on timeout or a non-zero exit code.
    /// </summary>
    private static void ImportWithStageOnlyPrivileges(string mysql, string backupFile,
        string stageSchema, string user, string password)
    {
        ProcessStartInfo info = new()
        {
            FileName = mysql, UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardInput = true, RedirectStandardError = true,
            RedirectStandardOutput = false
        };
        // MYSQL_PWD keeps the password out of the argument list. --no-defaults stops the client
        // from reading option files, so only the listed arguments configure it.
        info.Environment["MYSQL_PWD"] = password;
        foreach (string argument in new[]
        {
            "--no-defaults", "--protocol=TCP", "--host=127.0.0.1", "--port=3306",
            "--ssl-mode=REQUIRED", "--user=" + user, "--default-character-set=utf8mb4",
            "--binary-mode", "--database=" + stageSchema
        }) info.ArgumentList.Add(argument);

        using Process process = new() { StartInfo = info };
        if (!process.Start()) throw new InvalidOperationException("Isolated MySQL import did not start.");
        // Standard error is drained in the background from the start, so the client cannot block
        // on a full pipe while this method is still writing input. Its text is awaited but not
        // reported.
        Task<string> stderr = process.StandardError.ReadToEndAsync();
        try
        {
            // The client is told the input is utf8mb4, so it is written as UTF-8 without a byte
            // order mark, not in the console code page that StandardInput would use.
            StreamWriter input = new(process.StandardInput.BaseStream, new UTF8Encoding(false));
            // The reader honours a byte order mark if one is present and otherwise decodes UTF-8.
            using (StreamReader sql = new(backupFile, Encoding.UTF8, true))
            {
                string? line;
                while ((line = sql.ReadLine()) is not null)
                {
                    // Only two line shapes are rewritten: a CREATE DATABASE line naming the live
                    // schema, and an exact USE of it. For example, USE `dalletra_lan_dev`; becomes
                    // USE `gsq_restore_stage_` plus the suffix. Every other line passes through
                    // unchanged.
                    if (line.StartsWith("CREATE DATABASE ", StringComparison.OrdinalIgnoreCase) &&
                        line.Contains("`dalletra_lan_dev`", StringComparison.Ordinal))
                        line = line.Replace("`dalletra_lan_dev`", "`" + stageSchema + "`");
                    else if (string.Equals(line.Trim(), "USE `dalletra_lan_dev`;",
                        StringComparison.OrdinalIgnoreCase))
                        line = "USE `" + stageSchema + "`;";
                    input.WriteLine(line);
                }
            }
            input.Flush();
            // Closing standard input ends the client's input so it can finish and exit.
            process.StandardInput.Close();
            // The 30-minute limit covers only the wait after all input has been written.
            if (!process.WaitForExit((int)TimeSpan.FromMinutes(30).TotalMilliseconds))
                throw new TimeoutException("Restore staging import exceeded 30 minutes.");
            // Waiting on the stderr task after exit ensures the reader has finished before the
            // process object is disposed.
            stderr.GetAwaiter().GetResult();
            if (process.ExitCode != 0)
                throw new InvalidDataException("The selected backup could not be imported into the isolated staging schema.");
        }
        finally
        {
            // On any early exit, including the timeout, the client and its child processes are
            // killed and waited for.
            if (!process.HasExited) { process.Kill(true); process.WaitForExit(); }
        }
    }

    /// <summary>
    /// Collects a schema's base-table names case-insensitively. A NULL or non-InnoDB engine, or two
    /// names equal apart from case, throws InvalidDataException. Views are excluded by TABLE_TYPE
    /// and are counted separately in VerifyRestoredTables.
    /// </summary>
    private static HashSet<string> ReadTableSet(MySqlConnection root, string schema)
    {
        HashSet<string> names = new(StringComparer.OrdinalIgnoreCase);
        using MySqlCommand command = new("SELECT TABLE_NAME, ENGINE FROM information_schema.TABLES " +
            "WHERE TABLE_SCHEMA=@schema AND TABLE_TYPE='BASE TABLE'", root);
        command.Parameters.AddWithValue("@schema", schema);
        using MySqlDataReader reader = command.ExecuteReader();
        while (reader.Read())
        {
            if (reader.IsDBNull(1) || !string.Equals(reader.GetString(1), "InnoDB",
                StringComparison.OrdinalIgnoreCase) || !names.Add(reader.GetString(0)))
                throw new InvalidDataException("Unexpected staging table or storage engine.");
        }
        return names;
    }

    /// <summary>
    /// Maps the live table set to one of the known layouts and returns that array itself, whose
    /// length Prepare then compares with each layout. For the three larger layouts
    /// PendingOrderSchemaDefinition also verifies the live schema. Any other set throws.
    /// </summary>
    private static string[] GetLiveExpectedTables(MySqlConnection root)
    {
        HashSet<string> live = ReadTableSet(root, LiveSchema);

        if (live.SetEquals(ExpectedTables))
            return ExpectedTables;

        if (live.SetEquals(ExpectedWithDeposits))
            return ExpectedWithDeposits;

        if (live.SetEquals(ExpectedWithPending))
        {
            PendingOrderSchemaDefinition.Verify25Tables(root, false, false, false);
            return ExpectedWithPending;
        }
        if (live.SetEquals(ExpectedWithOtherIncome))
        {
            PendingOrderSchemaDefinition.Verify26Tables(root, false, false);
            return ExpectedWithOtherIncome;
        }
        if (live.SetEquals(ExpectedWithPendingJobs))
        {
            PendingOrderSchemaDefinition.Verify27Tables(root, false);
            return ExpectedWithPendingJobs;
        }

        throw new InvalidDataException("Safe Restore staging requires a complete " +
            "21-, 23-, 25- or 26-table working database.");
    }

    /// <summary>
    /// Adds empty PendingOrders and PendingOrderItems tables to the staging schema. The name check
    /// repeats Prepare's format, because the name is placed into DDL.
    /// </summary>
    private static void CreateEmptyPendingTablesInStaging(
        MySqlConnection root, string stageSchema)
    {
        if (!stageSchema.StartsWith("gsq_restore_stage_", StringComparison.Ordinal) ||
            stageSchema.Length != "gsq_restore_stage_".Length + 16 ||
            stageSchema["gsq_restore_stage_".Length..].Any(c => !Uri.IsHexDigit(c)))
        {
            throw new InvalidDataException("Invalid Pending Orders staging schema.");
        }

        string schema = "`" + stageSchema + "`";

        const string ordersDdl = @"CREATE TABLE PendingOrders (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderNumber VARCHAR(64) NOT NULL,
    CustomerName VARCHAR(255) NOT NULL DEFAULT '',
    CustomerPhone VARCHAR(50) NOT NULL DEFAULT '',
    Notes VARCHAR(1000) NOT NULL DEFAULT '',
    DiscountType VARCHAR(16) NOT NULL DEFAULT 'None',
    DiscountValue DECIMAL(18,2) NOT NULL DEFAULT 0,
    Subtotal DECIMAL(18,2) NOT NULL DEFAULT 0,
    TotalAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    Status VARCHAR(16) NOT NULL DEFAULT 'Pending',
    Revision INT NOT NULL DEFAULT 1,
    CheckoutLeaseToken CHAR(36) NULL,
    CheckoutLeaseUntil DATETIME(6) NULL,
    CompletedSaleId INT NULL,
    CreatedByUserId INT NOT NULL,
    UpdatedByUserId INT NOT NULL,
    CreatedAt DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6),
    UpdatedAt DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6),
    UNIQUE KEY UX_PendingOrders_OrderNumber (OrderNumber),
    UNIQUE KEY UX_PendingOrders_CompletedSale (CompletedSaleId),
    INDEX IX_PendingOrders_StatusUpdated (Status, UpdatedAt),
    INDEX IX_PendingOrders_CustomerPhone (CustomerPhone),
    CONSTRAINT FK_PendingOrders_CompletedSale
        FOREIGN KEY (CompletedSaleId) REFERENCES Sales(Id),
    CONSTRAINT FK_PendingOrders_CreatedBy
        FOREIGN KEY (CreatedByUserId) REFERENCES Users(Id),
    CONSTRAINT FK_PendingOrders_UpdatedBy
        FOREIGN KEY (UpdatedByUserId) REFERENCES Users(Id),
    CONSTRAINT CHK_PendingOrders_Status
        CHECK (Status IN ('Pending','Completed','Cancelled')),
    CONSTRAINT CHK_PendingOrders_DiscountType
        CHECK (DiscountType IN ('None','Amount','Percent')),
    CONSTRAINT CHK_PendingOrders_Amounts
        CHECK (DiscountValue >= 0 AND Subtotal >= 0 AND TotalAmount >= 0),
    CONSTRAINT CHK_PendingOrders_Revision
        CHECK (Revision >= 1)
) ENGINE=InnoDB;";

        const string itemsDdl = @"CREATE TABLE PendingOrderItems (
    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PendingOrderId INT NOT NULL,
    LineNumber INT NOT NULL,
    ProductId INT NULL,
    Description VARCHAR(500) NOT NULL,
    Quantity DECIMAL(18,4) NOT NULL,
    UnitPrice DECIMAL(18,4) NOT NULL,
    LineTotal DECIMAL(18,2) NOT NULL,
    InventoryItemsJson JSON NULL,
    UNIQUE KEY UX_PendingOrderItems_OrderLine (PendingOrderId, LineNumber),
    INDEX IX_PendingOrderItems_ProductId (ProductId),
    CONSTRAINT FK_PendingOrderItems_Order
        FOREIGN KEY (PendingOrderId) REFERENCES PendingOrders(Id)
        ON DELETE CASCADE,
    CONSTRAINT CHK_PendingOrderItems_Values
        CHECK (LineNumber >= 1 AND Quantity > 0
               AND UnitPrice >= 0 AND LineTotal >= 0)
) ENGINE=InnoDB;";

        // The connection's default database is the live schema, so unqualified names would create
        // or reference tables there. Every name is therefore rewritten to the quoted staging
        // schema before execution.
        string ordersSql = ordersDdl
            .Replace(
                "CREATE TABLE PendingOrders (",
                $"CREATE TABLE {schema}.`PendingOrders` (")
            .Replace(
                "REFERENCES Sales(Id)",
                $"REFERENCES {schema}.`Sales`(Id)")
            .Replace(
                "REFERENCES Users(Id)",
                $"REFERENCES {schema}.`Users`(Id)");

        string itemsSql = itemsDdl
            .Replace(
                "CREATE TABLE PendingOrderItems (",
                $"CREATE TABLE {schema}.`PendingOrderItems` (")
            .Replace(
                "REFERENCES PendingOrders(Id)",
                $"REFERENCES {schema}.`PendingOrders`(Id)");

        // Confirms that the CREATE TABLE rewrites took effect. If the DDL header no longer matches
        // the Replace pattern, this throws instead of running unqualified DDL.
        if (!ordersSql.Contains(
                $"CREATE TABLE {schema}.`PendingOrders` (",
                StringComparison.Ordinal) ||
            !itemsSql.Contains(
                $"CREATE TABLE {schema}.`PendingOrderItems` (",
                StringComparison.Ordinal))
        {
            throw new InvalidDataException(
                "Pending Orders staging DDL no longer matches its schema contract.");
        }

        // PendingOrders is created first, because PendingOrderItems has a foreign key to it.
        Execute(root, ordersSql);
        Execute(root, itemsSql);
    }

    /// <summary>
    /// Adds an empty OtherIncome table, qualified into the staging schema as the pending tables
    /// are. Both the table name and the Users references must show the staging schema before the
    /// DDL runs.
    /// </summary>
    private static void CreateEmptyOtherIncomeTableInStaging(
        MySqlConnection root, string stageSchema)
    {
        if (!stageSchema.StartsWith("gsq_restore_stage_", StringComparison.Ordinal) ||
            stageSchema.Length != "gsq_restore_stage_".Length + 16 ||
            stageSchema["gsq_restore_stage_".Length..].Any(c => !Uri.IsHexDigit(c)))
        {
            throw new InvalidDataException("Invalid Other Income staging schema.");
        }

        const string ddl = @"CREATE TABLE OtherIncome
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

) ENGINE=InnoDB;";

        string schema = "`" + stageSchema + "`";

        string sql = ddl
            .Replace(
                "CREATE TABLE OtherIncome",
                $"CREATE TABLE {schema}.`OtherIncome`")
            .Replace(
                "REFERENCES Users(Id)",
                $"REFERENCES {schema}.`Users`(Id)");

        if (!sql.Contains(
                $"CREATE TABLE {schema}.`OtherIncome`",
                StringComparison.Ordinal) ||
            !sql.Contains(
                $"REFERENCES {schema}.`Users`(Id)",
                StringComparison.Ordinal))
        {
            throw new InvalidDataException(
                "Other Income staging SQL does not match its schema definition.");
        }

        Execute(root, sql);
    }

    /// <summary>
    /// Adds an empty PendingJobs table, with the same name check, rewriting and verification of the
    /// table name and the Users reference as OtherIncome.
    /// </summary>
    private static void CreateEmptyPendingJobsTableInStaging(
        MySqlConnection root, string stageSchema)
    {
        if (!stageSchema.StartsWith("gsq_restore_stage_", StringComparison.Ordinal) ||
            stageSchema.Length != "gsq_restore_stage_".Length + 16 ||
            stageSchema["gsq_restore_stage_".Length..].Any(c => !Uri.IsHexDigit(c)))
        {
            throw new InvalidDataException("Invalid Pending Jobs staging schema.");
        }

        const string ddl = @"CREATE TABLE PendingJobs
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

) ENGINE=InnoDB;";
        string schema = "`" + stageSchema + "`";

        string sql = ddl
            .Replace(
                "CREATE TABLE PendingJobs",
                $"CREATE TABLE {schema}.`PendingJobs`")
            .Replace(
                "REFERENCES Users(Id)",
                $"REFERENCES {schema}.`Users`(Id)");

        if (!sql.Contains(
                $"CREATE TABLE {schema}.`PendingJobs`",
                StringComparison.Ordinal) ||
            !sql.Contains(
                $"REFERENCES {schema}.`Users`(Id)",
                StringComparison.Ordinal))
        {
            throw new InvalidDataException(
                "Pending Jobs staging SQL does not match its schema definition.");
        }

        Execute(root, sql);
    }

    /// <summary>
    /// Adds empty CustomerDeposits and CustomerDepositTransactions tables. Here the staging schema
    /// is interpolated directly into each name and reference instead of being rewritten afterwards.
    /// </summary>
    private static void CreateEmptyDepositTablesInStaging(MySqlConnection root, string stageSchema)
    {
        if (!stageSchema.StartsWith("gsq_restore_stage_", StringComparison.Ordinal) ||
            stageSchema.Length != "gsq_restore_stage_".Length + 16 ||
            stageSchema["gsq_restore_stage_".Length..].Any(c => !Uri.IsHexDigit(c)))
        {
            throw new InvalidDataException("Unexpected restore staging schema.");
        }

        using (MySqlCommand createDeposits = new(
            @$"CREATE TABLE `{stageSchema}`.`CustomerDeposits` (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DepositNumber VARCHAR(64) NOT NULL,
    CustomerId INT NOT NULL,
    JobDescription VARCHAR(500) NOT NULL,
    ExpectedDate DATE NULL,
    CreatedByUserId INT NOT NULL,
    CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UNIQUE KEY UX_CustomerDeposits_Number (DepositNumber),
    INDEX IX_CustomerDeposits_CustomerId (CustomerId),
    CONSTRAINT FK_CustomerDeposits_Customers
        FOREIGN KEY (CustomerId) REFERENCES `{stageSchema}`.`Customers`(Id),
    CONSTRAINT FK_CustomerDeposits_Users
        FOREIGN KEY (CreatedByUserId) REFERENCES `{stageSchema}`.`Users`(Id)
) ENGINE=InnoDB;", root))
        {
            createDeposits.ExecuteNonQuery();
        }

        // Created second, because its foreign key references CustomerDeposits.
        using (MySqlCommand createTransactions = new(
            @$"CREATE TABLE `{stageSchema}`.`CustomerDepositTransactions` (
    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DepositId INT NOT NULL,
    TransactionType VARCHAR(24) NOT NULL,
    Amount DECIMAL(18,2) NOT NULL,
    PaymentMethod VARCHAR(50) NULL,
    Reference VARCHAR(255) NULL,
    Notes VARCHAR(500) NULL,
    SaleId INT NULL,
    UserId INT NOT NULL,
    OperationId CHAR(36) NOT NULL,
    CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UNIQUE KEY UX_CustomerDepositTransactions_Operation (OperationId),
    INDEX IX_CustomerDepositTransactions_Deposit (DepositId, Id),
    INDEX IX_CustomerDepositTransactions_Sale (SaleId),
    CONSTRAINT FK_CustomerDepositTransactions_Deposit
        FOREIGN KEY (DepositId)
        REFERENCES `{stageSchema}`.`CustomerDeposits`(Id),
    CONSTRAINT FK_CustomerDepositTransactions_Sale
        FOREIGN KEY (SaleId) REFERENCES `{stageSchema}`.`Sales`(Id),
    CONSTRAINT FK_CustomerDepositTransactions_User
        FOREIGN KEY (UserId) REFERENCES `{stageSchema}`.`Users`(Id),
    CONSTRAINT CHK_CustomerDepositTransactions_Amount
        CHECK (Amount > 0),
    CONSTRAINT CHK_CustomerDepositTransactions_Type
        CHECK (TransactionType IN ('Received','Refund','AppliedToSale'))
) ENGINE=InnoDB;", root))
        {
            createTransactions.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Returns the total row count of the expected tables after three gates. The table list must
    /// match exactly, neither schema may hold triggers, routines, events or views, and each table's
    /// column signature must equal the live one.
    /// </summary>
    private static long VerifyRestoredTables(MySqlConnection root, string stageSchema,
        string[] expectedTables)
    {
        // A list rather than a set, so the Count comparison also catches names that would merge
        // case-insensitively.
        List<string> tables = new();
        using (MySqlCommand command = new("SELECT TABLE_NAME FROM information_schema.TABLES " +
            "WHERE TABLE_SCHEMA=@schema AND TABLE_TYPE='BASE TABLE'", root))
        {
            command.Parameters.AddWithValue("@schema", stageSchema);
            using MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read()) tables.Add(reader.GetString(0));
        }
        if (tables.Count != expectedTables.Length ||
            !new HashSet<string>(tables, StringComparer.OrdinalIgnoreCase).SetEquals(expectedTables))
            throw new InvalidDataException("The staged backup has an unexpected table set.");
        // The live schema is checked as well as the staging schema; such an object in either one
        // stops staging.
        foreach (string schema in new[] { LiveSchema, stageSchema })
        {
            using MySqlCommand extraObjects = new(
                "SELECT (SELECT COUNT(*) FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA=@s) + " +
                "(SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA=@s) + " +
                "(SELECT COUNT(*) FROM information_schema.EVENTS WHERE EVENT_SCHEMA=@s) + " +
                "(SELECT COUNT(*) FROM information_schema.VIEWS WHERE TABLE_SCHEMA=@s)", root);
            extraObjects.Parameters.AddWithValue("@s", schema);
            if (Convert.ToInt64(extraObjects.ExecuteScalar()) != 0)
                throw new InvalidDataException("Restore staging cannot handle extra database objects.");
        }
        long rows = 0;
        foreach (string table in expectedTables)
        {
            // Table names come from the fixed Expected* arrays, so the backtick-quoted COUNT query
            // names only known tables.
            if (!string.Equals(ColumnSignature(root, stageSchema, table),
                                 ColumnSignature(root, LiveSchema, table), StringComparison.Ordinal))
                throw new InvalidDataException("Staged table structure does not match the application: " + table);
            using MySqlCommand count = new("SELECT COUNT(*) FROM `" + stageSchema + "`.`" + table + "`", root);
            // The checked context turns an overflowing sum into an OverflowException instead of a
            // wrapped total.
            rows = checked(rows + Convert.ToInt64(count.ExecuteScalar()));
        }
        return rows;
    }

    /// <summary>
    /// Encodes each column's name, type, nullability, extra and collation in ordinal order, with
    /// each field ended by NUL and each row by a newline. A reordered, renamed or retyped column
    /// therefore changes the string. Keys, indexes and constraints are not part of it, and a
    /// missing table gives an empty string.
    /// </summary>
    private static string ColumnSignature(MySqlConnection connection, string schema, string table)
    {
        using MySqlCommand command = new("SELECT COLUMN_NAME,COLUMN_TYPE,IS_NULLABLE,COALESCE(EXTRA,''),COALESCE(COLLATION_NAME,'') FROM information_schema.COLUMNS " +
            "WHERE TABLE_SCHEMA=@schema AND TABLE_NAME=@table ORDER BY ORDINAL_POSITION", connection);
        command.Parameters.AddWithValue("@schema", schema); command.Parameters.AddWithValue("@table", table);
        using MySqlDataReader reader = command.ExecuteReader();
        StringBuilder result = new();
        while (reader.Read())
        {
            for (int i = 0; i < reader.FieldCount; i++) result.Append(reader.GetString(i)).Append('\0');
            result.Append('\n');
        }
        return result.ToString();
    }

    /// <summary>
    /// Runs one statement on the root connection with a 120-second timeout.
    /// </summary>
    private static void Execute(MySqlConnection root, string sql)
    {
        using MySqlCommand command = new(sql, root); command.CommandTimeout = 120; command.ExecuteNonQuery();
    }
    /// <summary>
    /// A NULL result becomes an empty string.
    /// </summary>
    private static string ScalarText(MySqlConnection root, string sql)
    {
        using MySqlCommand command = new(sql, root);
        return Convert.ToString(command.ExecuteScalar(), CultureInfo.InvariantCulture) ?? "";
    }
    private static long ScalarLong(MySqlConnection root, string sql)
    {
        using MySqlCommand command = new(sql, root);
        return Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }
    /// <summary>
    /// Returns the SHA-256 of the file's bytes as uppercase hex, the form stored as BackupSHA256
    /// and in StageResult.
    /// </summary>
    private static string Sha256(string path)
    {
        using FileStream stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    /// <summary>
    /// Treats slash style, trailing backslashes and letter case as equal, so C:/X/Data/ and
    /// c:\X\Data match. A path that cannot be resolved gives false, which fails the identity check.
    /// </summary>
    private static bool SameWindowsPath(string left, string right)
    {
        try
        {
            string normalizedLeft = Path.GetFullPath(left.Replace('/', '\\')).TrimEnd('\\');
            string normalizedRight = Path.GetFullPath(right.Replace('/', '\\')).TrimEnd('\\');
            return string.Equals(normalizedLeft, normalizedRight, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    /// <summary>
    /// SourceSha256 is the uppercase hex hash taken after import, and TotalRows is the sum from
    /// VerifyRestoredTables.
    /// </summary>
    internal sealed record StageResult(string Schema, string EvidenceFile,
        string SourceSha256, long TotalRows);
}
