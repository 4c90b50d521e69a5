/*
 * Creates and checks the PendingOrders and PendingOrderItems tables in the one schema named by
 * Schema. CreateTablesDuringProtectedUpgrade requires three things before it runs the two CREATE
 * statements: a local administrator connection, a lock held by that same session, and a valid
 * journal file on disk. The Verify methods read information_schema and throw InvalidDataException
 * on any difference. Verify27Tables calls Verify26Tables, which calls Verify25Tables, and each
 * level admits one more optional table. Verify24Tables instead accepts the partial state in which
 * only PendingOrders exists. Private helpers compare columns, indexes and foreign keys by name and
 * order.
 */
using System.Data;
using MySqlConnector;

namespace DalleTra.Data;

/// <summary>
/// Exact Pending Orders schema used by the 25-table upgrade, with checks for
/// the 24-, 25-, 26- and 27-table structures.
/// </summary>
internal static class PendingOrderSchemaDefinition
{
    /// <summary>
    /// Every query is bound to this schema name, and connection checks compare it ordinally with
    /// the connection's Database, so a differently cased database name is rejected.
    /// </summary>
    private const string Schema = "dalletra_lan_dev";

    /// <summary>
    /// The verify methods read these column types, keys and CHECK names back, so changing this text
    /// without changing their expected strings fails verification; for example, widening
    /// OrderNumber to VARCHAR(80) no longer matches "OrderNumber:varchar(64):NO".
    /// </summary>
    internal const string CreatePendingOrdersSql = @"CREATE TABLE PendingOrders (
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

    /// <summary>
    /// Each line belongs to an order through PendingOrderId with ON DELETE CASCADE, so deleting an
    /// order removes its lines. (PendingOrderId, LineNumber) is unique, and LineNumber must be at
    /// least 1. Quantity and UnitPrice keep four decimals, while LineTotal keeps two.
    /// </summary>
    internal const string CreatePendingOrderItemsSql = @"CREATE TABLE PendingOrderItems (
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

    /// <summary>
    /// Runs the CREATE statements only after every guard below passes; a failed guard throws
    /// InvalidOperationException before the schema is touched.
    /// </summary>
    internal static void CreateTablesDuringProtectedUpgrade(MySqlConnection administrator)
    {
        // Needs an already open connection whose current database is exactly Schema; a null
        // connection is rejected here instead of failing later.
        if (administrator is null || administrator.State != ConnectionState.Open ||
            !string.Equals(administrator.Database, Schema, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "A verified local SERVER connection is required.");
        }
        // Parses the connection's own connection string to learn which host and port it was opened
        // against.
        MySqlConnectionStringBuilder builder =
            new(administrator.ConnectionString);
        if (builder.Server != "127.0.0.1" || builder.Port != 3306)
        {
            throw new InvalidOperationException(
                "Remote Pending Orders schema changes are prohibited.");
        }
        // One round trip reads the current account, both global read-only flags, this session's
        // id, and the id of the session holding the named lock.
        using (MySqlCommand ownership = new(
            "SELECT CURRENT_USER(), @@GLOBAL.read_only, " +
            "@@GLOBAL.super_read_only, CONNECTION_ID(), " +
            "IS_USED_LOCK(@lock)", administrator))
        {
            // IS_USED_LOCK returns NULL when no session holds the lock; otherwise it returns the
            // holder's connection id.
            ownership.Parameters.AddWithValue(
                "@lock", "DalleTraLAN.Development.MasterReset");
            using MySqlDataReader reader = ownership.ExecuteReader();
            // Every condition must hold: a row exists, the account starts with root@, read_only is
            // 1, super_read_only is 0, and this connection holds the lock. For example,
            // CONNECTION_ID() 42 with lock holder 42 passes, while holder 57 or NULL throws.
            if (!reader.Read() ||
                !reader.GetString(0).StartsWith("root@", StringComparison.OrdinalIgnoreCase) ||
                Convert.ToInt64(reader.GetValue(1)) != 1 ||
                Convert.ToInt64(reader.GetValue(2)) != 0 ||
                reader.IsDBNull(4) ||
                Convert.ToInt64(reader.GetValue(3)) != Convert.ToInt64(reader.GetValue(4)))
            {
                throw new InvalidOperationException(
                    "Protected SERVER maintenance ownership is required.");
            }
        }
        // The journal path is under the machine-wide application data folder, so every user on the
        // machine resolves the same file.
        string marker = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "DalleTraLAN_DEV_MYSQL",
            "lan-maintenance-incomplete.marker");
        if (!System.IO.File.Exists(marker))
        {
            throw new InvalidOperationException(
                "Pending Orders upgrade recovery journal is missing.");
        }
        // ReadAllLines strips line endings, so the checks below compare bare text.
        string[] lines = System.IO.File.ReadAllLines(marker);
        // Exactly six lines are accepted: the fixed header, three key prefixes whose values are
        // not parsed here, the original-hash phase line, and a last phase line that must match in
        // full. One extra line, even a blank one at the end, fails the count.
        if (lines.Length != 6 ||
            lines[0] != "DalleTraLAN-Maintenance-Incomplete-v1" ||
            !lines[1].StartsWith("CreatedUTC=", StringComparison.Ordinal) ||
            !lines[2].StartsWith("BackupPathB64=", StringComparison.Ordinal) ||
            !lines[3].StartsWith("BackupSHA256=", StringComparison.Ordinal) ||
            !lines[4].StartsWith("Phase=ORIGINAL_LIVE_SHA256=", StringComparison.Ordinal) ||
            lines[5] != "Phase=PENDING_ORDER_SCHEMA_UPGRADE_MAY_HAVE_STARTED")
        {
            throw new InvalidOperationException(
                "The Pending Orders upgrade journal is not valid.");
        }
        // The existing schema is checked through CustomerDepositSchemaUpgrade before anything is
        // created, so the CREATE statements run only on a database that passed that check.
        CustomerDepositSchemaUpgrade.VerifyNew23TablesForRecovery(administrator, false);
        // PendingOrders must be created first because the foreign key on PendingOrderItems
        // references it. Neither statement uses IF NOT EXISTS, so a table that already exists
        // makes this throw. MySQL commits each CREATE TABLE on its own, so a failure at the second
        // statement leaves only PendingOrders, the state Verify24Tables checks for.
        using (MySqlCommand orders = new(
            CreatePendingOrdersSql, administrator))
        {
            orders.ExecuteNonQuery();
        }
        using (MySqlCommand items = new(
            CreatePendingOrderItemsSql, administrator))
        {
            items.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Checks the full structure once both pending-order tables exist; the two optional flags let
    /// Verify26Tables and Verify27Tables reuse this check while admitting OtherIncome and
    /// PendingJobs.
    /// </summary>
    internal static void Verify25Tables(MySqlConnection connection, bool requireNewTablesEmpty,
        bool allowOtherIncomeTable = false, bool allowPendingJobsTable = false)
    {
        if (connection is null || connection.State != ConnectionState.Open ||
            !string.Equals(connection.Database, Schema, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "A verified, open LAN database connection is required.");
        }
        // Expected names come from the lists in CustomerDepositSchemaUpgrade and
        // PendingOrderSchemaInspection and are compared case-insensitively, so PENDINGORDERS and
        // PendingOrders count as the same table.
        HashSet<string> expectedTables = new(
            CustomerDepositSchemaUpgrade.PreviousTables,
            StringComparer.OrdinalIgnoreCase);
        expectedTables.UnionWith(CustomerDepositSchemaUpgrade.NewTables);
        expectedTables.UnionWith(PendingOrderSchemaInspection.PendingTables);
        if (allowOtherIncomeTable) expectedTables.Add("OtherIncome");
        if (allowPendingJobsTable) expectedTables.Add("PendingJobs");
        HashSet<string> observedTables = new(StringComparer.OrdinalIgnoreCase);
        using (MySqlCommand command = new(
            "SELECT TABLE_NAME, ENGINE FROM information_schema.TABLES " +
            "WHERE TABLE_SCHEMA = @s AND TABLE_TYPE = 'BASE TABLE'", connection))
        {
            command.Parameters.AddWithValue("@s", Schema);
            using MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Each row must report the InnoDB engine; Add returning false catches two names
                // that differ only by case. Either failure throws immediately, before the set
                // comparison.
                if (reader.IsDBNull(1) ||
                    !string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase) ||
                    !observedTables.Add(reader.GetString(0)))
                {
                    throw new InvalidDataException(
                        "Unexpected table or storage engine in LAN database.");
                }
            }
        }
        // SetEquals fails on a missing table and on an extra one, so any table outside the
        // expected lists rejects the database.
        if (!observedTables.SetEquals(expectedTables))
        {
            throw new InvalidDataException(
                "LAN database is not the expected 25-table structure.");
        }
        // Column lists must match in order as well as content; each entry is the name, the
        // lowercase COLUMN_TYPE and IS_NULLABLE, mirroring the CREATE statements above.
        VerifyColumns(connection, "PendingOrders",
            "Id:int:NO", "OrderNumber:varchar(64):NO", "CustomerName:varchar(255):NO",
            "CustomerPhone:varchar(50):NO", "Notes:varchar(1000):NO",
            "DiscountType:varchar(16):NO", "DiscountValue:decimal(18,2):NO",
            "Subtotal:decimal(18,2):NO", "TotalAmount:decimal(18,2):NO",
            "Status:varchar(16):NO", "Revision:int:NO", "CheckoutLeaseToken:char(36):YES",
            "CheckoutLeaseUntil:datetime(6):YES", "CompletedSaleId:int:YES",
            "CreatedByUserId:int:NO", "UpdatedByUserId:int:NO",
            "CreatedAt:datetime(6):NO", "UpdatedAt:datetime(6):NO");
        VerifyColumns(connection, "PendingOrderItems",
            "Id:bigint:NO", "PendingOrderId:int:NO", "LineNumber:int:NO",
            "ProductId:int:YES", "Description:varchar(500):NO", "Quantity:decimal(18,4):NO",
            "UnitPrice:decimal(18,4):NO", "LineTotal:decimal(18,2):NO",
            "InventoryItemsJson:json:YES");
        // false marks PRIMARY and UX_ indexes as unique; IX_ indexes pass true because they allow
        // duplicate values.
        VerifyIndex(connection, "PendingOrders", "PRIMARY", false, "Id");
        VerifyIndex(connection, "PendingOrders", "UX_PendingOrders_OrderNumber", false, "OrderNumber");
        VerifyIndex(connection, "PendingOrders", "UX_PendingOrders_CompletedSale", false, "CompletedSaleId");
        VerifyIndex(connection, "PendingOrders", "IX_PendingOrders_StatusUpdated", true, "Status", "UpdatedAt");
        VerifyIndex(connection, "PendingOrders", "IX_PendingOrders_CustomerPhone", true, "CustomerPhone");
        VerifyIndex(connection, "PendingOrderItems", "PRIMARY", false, "Id");
        VerifyIndex(connection, "PendingOrderItems", "UX_PendingOrderItems_OrderLine", false,
            "PendingOrderId", "LineNumber");
        VerifyIndex(connection, "PendingOrderItems", "IX_PendingOrderItems_ProductId", true, "ProductId");
        VerifyForeignKey(connection, "PendingOrders", "FK_PendingOrders_CompletedSale",
            "CompletedSaleId", "Sales");
        VerifyForeignKey(connection, "PendingOrders", "FK_PendingOrders_CreatedBy",
            "CreatedByUserId", "Users");
        VerifyForeignKey(connection, "PendingOrders", "FK_PendingOrders_UpdatedBy",
            "UpdatedByUserId", "Users");
        VerifyForeignKey(connection, "PendingOrderItems", "FK_PendingOrderItems_Order",
            "PendingOrderId", "PendingOrders");
        // Each named CHECK constraint must appear exactly once in
        // information_schema.TABLE_CONSTRAINTS for its table.
        foreach ((string Table, string Name) constraint in new[]
        {
            ("PendingOrders", "CHK_PendingOrders_Status"),
            ("PendingOrders", "CHK_PendingOrders_DiscountType"),
            ("PendingOrders", "CHK_PendingOrders_Amounts"),
            ("PendingOrders", "CHK_PendingOrders_Revision"),
            ("PendingOrderItems", "CHK_PendingOrderItems_Values")
        })
        {
            using MySqlCommand command = new(
                "SELECT COUNT(*) FROM information_schema.TABLE_CONSTRAINTS " +
                "WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t AND CONSTRAINT_TYPE='CHECK' " +
                "AND CONSTRAINT_NAME=@n", connection);
            command.Parameters.AddWithValue("@s", Schema);
            command.Parameters.AddWithValue("@t", constraint.Table);
            command.Parameters.AddWithValue("@n", constraint.Name);
            if (Convert.ToInt32(command.ExecuteScalar()) != 1)
                throw new InvalidDataException("Missing pending order check: " + constraint.Name);
        }
        // When requested, each pending-order table must have zero rows. Table names cannot be
        // passed as parameters, so each name from the PendingTables list is placed between
        // backticks.
        if (requireNewTablesEmpty)
        {
            foreach (string table in PendingOrderSchemaInspection.PendingTables)
            {
                using MySqlCommand command = new(
                    "SELECT COUNT(*) FROM `" + table + "`", connection);
                if (Convert.ToInt64(command.ExecuteScalar()) != 0)
                    throw new InvalidDataException("New pending order table is not empty: " + table);
            }
        }
    }

    /// <summary>
    /// Runs the 25-table check with OtherIncome allowed and the pending tables not required to be
    /// empty, then checks the OtherIncome columns, indexes, foreign keys and named checks.
    /// </summary>
    internal static void Verify26Tables(MySqlConnection connection,
        bool requireOtherIncomeEmpty, bool allowPendingJobsTable = false)
    {
        Verify25Tables(connection, false, true, allowPendingJobsTable);
        // IncomeDate is expected as plain datetime without fractional seconds, unlike the
        // datetime(6) timestamps, and IsVoided is expected as tinyint(1).
        VerifyColumns(connection, "OtherIncome",
            "Id:int:NO","IncomeDate:datetime:NO","Category:varchar(100):NO",
            "Description:varchar(500):NO","Amount:decimal(18,2):NO",
            "PaymentMethod:varchar(50):NO","Reference:varchar(255):YES",
            "Notes:varchar(1000):NO","RecordedByUserId:int:NO",
            "CreatedAt:datetime(6):NO","IsVoided:tinyint(1):NO",
            "VoidedAt:datetime(6):YES","VoidedByUserId:int:YES","VoidReason:varchar(500):YES");
        VerifyIndex(connection,"OtherIncome","PRIMARY",false,"Id");
        VerifyIndex(connection,"OtherIncome","IX_OtherIncome_DatePayment",true,
            "IncomeDate","PaymentMethod");
        VerifyForeignKey(connection,"OtherIncome","FK_OtherIncome_RecordedBy",
            "RecordedByUserId","Users");
        VerifyForeignKey(connection,"OtherIncome","FK_OtherIncome_VoidedBy",
            "VoidedByUserId","Users");
        foreach (string name in new[]{"CHK_OtherIncome_Amount",
            "CHK_OtherIncome_IsVoided","CHK_OtherIncome_VoidDetails"})
        {
            using MySqlCommand command = new(
                "SELECT COUNT(*) FROM information_schema.TABLE_CONSTRAINTS " +
                "WHERE TABLE_SCHEMA = @Schema AND TABLE_NAME = 'OtherIncome' " +
                "AND CONSTRAINT_TYPE = 'CHECK' AND CONSTRAINT_NAME = @Name",
                connection);
            command.Parameters.AddWithValue("@Schema", Schema);
            command.Parameters.AddWithValue("@Name", name);
            if (Convert.ToInt32(command.ExecuteScalar()) != 1)
                throw new InvalidDataException("Missing Other Income constraint: " + name);
        }
        // This emptiness test applies only to OtherIncome; the call above passes false for the
        // pending tables, so existing pending orders never cause a failure here.
        if (requireOtherIncomeEmpty)
        {
            using MySqlCommand command = new(
                "SELECT COUNT(*) FROM OtherIncome", connection);
            if (Convert.ToInt64(command.ExecuteScalar()) != 0)
                throw new InvalidDataException("The new Other Income table is not empty.");
        }
    }

    /// <summary>
    /// Top of the chain: Verify26Tables runs with PendingJobs allowed and OtherIncome rows
    /// permitted, followed by the PendingJobs structure checks.
    /// </summary>
    internal static void Verify27Tables(MySqlConnection connection, bool requirePendingJobsEmpty)
    {
        Verify26Tables(connection, false, true);
        // NotesJson is expected to be NOT NULL, unlike the nullable InventoryItemsJson in
        // PendingOrderItems.
        VerifyColumns(connection, "PendingJobs",
            "Id:int:NO", "Title:varchar(200):NO", "Description:text:NO",
            "Priority:varchar(10):NO", "CreatedByUserId:int:NO",
            "CreatedAt:datetime(6):NO", "UpdatedAt:datetime(6):NO",
            "NotesJson:json:NO");
        VerifyIndex(connection, "PendingJobs", "PRIMARY", false, "Id");
        VerifyIndex(connection, "PendingJobs", "IX_PendingJobs_PriorityUpdated", true,
            "Priority", "UpdatedAt");
        VerifyForeignKey(connection, "PendingJobs", "FK_PendingJobs_CreatedBy",
            "CreatedByUserId", "Users");
        foreach (string name in new[] { "CHK_PendingJobs_Priority", "CHK_PendingJobs_Title" })
        {
            using MySqlCommand command = new(
                "SELECT COUNT(*) FROM information_schema.TABLE_CONSTRAINTS " +
                "WHERE TABLE_SCHEMA = @s AND TABLE_NAME = 'PendingJobs' " +
                "AND CONSTRAINT_TYPE = 'CHECK' AND CONSTRAINT_NAME = @n", connection);
            command.Parameters.AddWithValue("@s", Schema);
            command.Parameters.AddWithValue("@n", name);
            if (Convert.ToInt32(command.ExecuteScalar()) != 1)
                throw new InvalidDataException("Missing Pending Jobs constraint: " + name);
        }
        // Only PendingJobs can be required empty at this level; rows in the earlier tables are
        // accepted.
        if (requirePendingJobsEmpty)
        {
            using MySqlCommand command = new("SELECT COUNT(*) FROM PendingJobs", connection);
            if (Convert.ToInt64(command.ExecuteScalar()) != 0)
                throw new InvalidDataException("The new Pending Jobs table is not empty.");
        }
    }

    /// <summary>
    /// Recognises the partial state in which PendingOrders exists without PendingOrderItems, and
    /// requires that PendingOrders has no rows yet.
    /// </summary>
    internal static void Verify24Tables(MySqlConnection connection)
    {
        if (connection is null || connection.State != ConnectionState.Open ||
            !string.Equals(connection.Database, Schema,
                StringComparison.Ordinal))
        {
            throw new InvalidOperationException("The SERVER database connection is invalid.");
        }
        HashSet<string> expected = new(
            CustomerDepositSchemaUpgrade.PreviousTables,
            StringComparer.OrdinalIgnoreCase);
        expected.UnionWith(CustomerDepositSchemaUpgrade.NewTables);
        // Only PendingOrders is added, not the whole PendingTables list, so a database that
        // already has PendingOrderItems fails the set comparison below.
        expected.Add("PendingOrders");
        HashSet<string> observed = new(StringComparer.OrdinalIgnoreCase);
        using (MySqlCommand query = new(
            "SELECT TABLE_NAME, ENGINE FROM information_schema.TABLES " +
            "WHERE TABLE_SCHEMA=@s AND TABLE_TYPE='BASE TABLE'",
            connection))
        {
            query.Parameters.AddWithValue("@s", Schema);
            using MySqlDataReader reader = query.ExecuteReader();
            while (reader.Read())
            {
                if (reader.IsDBNull(1) ||
                    !string.Equals(reader.GetString(1), "InnoDB", StringComparison.OrdinalIgnoreCase) ||
                    !observed.Add(reader.GetString(0)))
                {
                    throw new InvalidDataException(
                        "Unexpected interrupted-upgrade table engine or name.");
                }
            }
        }
        if (!observed.SetEquals(expected))
            throw new InvalidDataException(
                "This is not the exact interrupted 24-table schema.");
        VerifyColumns(connection,"PendingOrders","Id:int:NO","OrderNumber:varchar(64):NO",
            "CustomerName:varchar(255):NO","CustomerPhone:varchar(50):NO","Notes:varchar(1000):NO",
            "DiscountType:varchar(16):NO","DiscountValue:decimal(18,2):NO","Subtotal:decimal(18,2):NO",
            "TotalAmount:decimal(18,2):NO","Status:varchar(16):NO","Revision:int:NO",
            "CheckoutLeaseToken:char(36):YES","CheckoutLeaseUntil:datetime(6):YES",
            "CompletedSaleId:int:YES","CreatedByUserId:int:NO","UpdatedByUserId:int:NO",
            "CreatedAt:datetime(6):NO","UpdatedAt:datetime(6):NO");
        VerifyIndex(connection,"PendingOrders","PRIMARY",false,"Id");
        VerifyIndex(connection,"PendingOrders","UX_PendingOrders_OrderNumber",false,"OrderNumber");
        VerifyIndex(connection,"PendingOrders","UX_PendingOrders_CompletedSale",false,"CompletedSaleId");
        VerifyIndex(connection,"PendingOrders","IX_PendingOrders_StatusUpdated",true,"Status","UpdatedAt");
        VerifyIndex(connection,"PendingOrders","IX_PendingOrders_CustomerPhone",true,"CustomerPhone");
        VerifyForeignKey(connection,"PendingOrders","FK_PendingOrders_CompletedSale",
            "CompletedSaleId","Sales");
        VerifyForeignKey(connection,"PendingOrders","FK_PendingOrders_CreatedBy",
            "CreatedByUserId","Users");
        VerifyForeignKey(connection,"PendingOrders","FK_PendingOrders_UpdatedBy",
            "UpdatedByUserId","Users");
        // Only the four PendingOrders checks are looked up, because the items table and its check
        // are not expected in this state.
        foreach (string check in new[]{"CHK_PendingOrders_Status","CHK_PendingOrders_DiscountType",
            "CHK_PendingOrders_Amounts","CHK_PendingOrders_Revision"})
        {
            using MySqlCommand check24 = new(
                "SELECT COUNT(*) FROM information_schema.TABLE_CONSTRAINTS " +
                "WHERE TABLE_SCHEMA=@s AND TABLE_NAME='PendingOrders' " +
                "AND CONSTRAINT_TYPE='CHECK' AND CONSTRAINT_NAME=@n", connection);
            check24.Parameters.AddWithValue("@s", Schema);
            check24.Parameters.AddWithValue("@n", check);
            if (Convert.ToInt64(check24.ExecuteScalar()) != 1)
                throw new InvalidDataException("Missing pending order constraint: " + check);
        }
        using MySqlCommand items = new("SELECT COUNT(*) FROM `PendingOrders`",connection);
        // Any row in PendingOrders makes this throw, so a table that already holds data is never
        // accepted as the interrupted state.
        if (Convert.ToInt64(items.ExecuteScalar()) != 0)
            throw new InvalidDataException("Interrupted PendingOrders table is not empty.");
    }

    /// <summary>
    /// Reads columns in ORDINAL_POSITION order and joins each one as name:type:nullable,
    /// lowercasing the type and uppercasing the nullability. For example, CheckoutLeaseToken
    /// CHAR(36) NULL becomes CheckoutLeaseToken:char(36):YES.
    /// </summary>
    private static void VerifyColumns(MySqlConnection connection, string table, params string[] expected)
    {
        List<string> observed=new();
        using (MySqlCommand query=new(
            "SELECT COLUMN_NAME, COLUMN_TYPE, IS_NULLABLE FROM information_schema.COLUMNS " +
            "WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t ORDER BY ORDINAL_POSITION",connection))
        {
            query.Parameters.AddWithValue("@s",Schema);query.Parameters.AddWithValue("@t",table);
            using MySqlDataReader reader=query.ExecuteReader();
            while(reader.Read())
                observed.Add(reader.GetString(0)+":"+reader.GetString(1).ToLowerInvariant()+":"+
                    reader.GetString(2).ToUpperInvariant());
        }
        // SequenceEqual makes order significant, so swapped columns fail, as does an extra or
        // missing column. A missing table yields an empty list and fails too.
        if(!observed.SequenceEqual(expected,StringComparer.OrdinalIgnoreCase))
            throw new InvalidDataException("Pending order columns do not match: "+table);
    }

    /// <summary>
    /// information_schema.STATISTICS holds one row per indexed column, read in SEQ_IN_INDEX order,
    /// so composite keys must match in column order; for example, IX_PendingOrders_StatusUpdated
    /// must read Status then UpdatedAt.
    /// </summary>
    private static void VerifyIndex(MySqlConnection connection,string table,string name,
        bool nonUnique,params string[] expectedColumns)
    {
        List<string> observed=new();
        using (MySqlCommand index=new(
            "SELECT COLUMN_NAME, NON_UNIQUE FROM information_schema.STATISTICS " +
            "WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t AND INDEX_NAME=@n ORDER BY SEQ_IN_INDEX",
            connection))
        {
            index.Parameters.AddWithValue("@s",Schema);index.Parameters.AddWithValue("@t",table);
            index.Parameters.AddWithValue("@n",name);using MySqlDataReader reader=index.ExecuteReader();
            while(reader.Read())
            {
                // NON_UNIQUE is 1 for ordinary indexes and 0 for unique and primary ones; every
                // row of the index must agree with the requested kind.
                if(Convert.ToInt32(reader.GetValue(1))!=(nonUnique?1:0))
                    throw new InvalidDataException("Pending order index uniqueness mismatch: "+name);
                observed.Add(reader.GetString(0));
            }
        }
        // A missing index returns no rows and fails here, since every call passes at least one
        // expected column.
        if(!observed.SequenceEqual(expectedColumns,StringComparer.OrdinalIgnoreCase))
            throw new InvalidDataException("Pending order index mismatch: "+name);
    }

    /// <summary>
    /// Counts KEY_COLUMN_USAGE rows for the named constraint on the given column that point at the
    /// given table.
    /// </summary>
    private static void VerifyForeignKey(MySqlConnection connection,string table,
        string name,string column,string referencedTable)
    {
        using MySqlCommand foreign=new(
            "SELECT COUNT(*) FROM information_schema.KEY_COLUMN_USAGE " +
            "WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t AND CONSTRAINT_NAME=@n " +
            "AND COLUMN_NAME=@c AND REFERENCED_TABLE_NAME=@r",connection);
        foreign.Parameters.AddWithValue("@s",Schema);foreign.Parameters.AddWithValue("@t",table);
        foreign.Parameters.AddWithValue("@n",name);foreign.Parameters.AddWithValue("@c",column);
        foreign.Parameters.AddWithValue("@r",referencedTable);
        // Exactly one matching row is required, so an absent constraint, a wrong column or a wrong
        // target table gives 0 and throws.
        if(Convert.ToInt32(foreign.ExecuteScalar())!=1)
            throw new InvalidDataException("Missing pending order foreign key: "+name);
    }
}
