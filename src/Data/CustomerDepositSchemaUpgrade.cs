/*
 * Checks a local MySQL schema and upgrades it from a fixed set of 21 InnoDB tables to 23 by adding
 * two customer-deposit tables. Each Verify method reads information_schema and reports a problem
 * only by throwing: InvalidOperationException for a wrong connection, InvalidDataException for any
 * layout difference. The owner-checked entry points run VerifyOwner and then their recovery
 * variant, which checks only the connection's state and database. CreateTables refuses to run
 * unless exactly the 21 original tables exist, so it cannot run again once either deposit table is
 * present.
 */
using System.IO;
using System.Linq;
using MySqlConnector;
namespace DalleTra.Data
{
    internal static class CustomerDepositSchemaUpgrade
    {
        /// <summary>
        /// Every information_schema query filters on this schema, and both connection checks
        /// require the connection's current database to equal it exactly.
        /// </summary>
        private const string Schema = "dalletra_lan_dev";
        /// <summary>
        /// Name of a MySQL user-level lock; VerifyOwner passes only when IS_USED_LOCK reports this
        /// same connection's id as the holder.
        /// </summary>
        private const string LockName = "DalleTraLAN.Development.MasterReset";
        /// <summary>
        /// The exact set of tables required before the upgrade; VerifyTableSet compares names
        /// ignoring case, and any extra, missing or non-InnoDB table fails.
        /// </summary>
        internal static readonly string[] PreviousTables = { "ApplicationSettings","AuditLogs","Categories","CreditPayments","CreditSales","Customers","DailyCashOpening","DailyNonCashOpening","ExpenseCategories","Expenses","InventoryItems","InventoryPurchases","InventoryUnits","ProductInventory","Products","Sales","SaleItems","SalePayments","StockMovements","Suppliers","Users" };
        /// <summary>
        /// Together with PreviousTables these make up the 23 tables expected after the upgrade.
        /// </summary>
        internal static readonly string[] NewTables = { "CustomerDeposits", "CustomerDepositTransactions" };
        /// <summary>
        /// The deposit tables, created by the protected upgrade below and by fresh SERVER
        /// provisioning; VerifyNew23Tables checks exactly this layout.
        /// </summary>
        internal const string CreateCustomerDepositsSql = @"CREATE TABLE CustomerDeposits (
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
        FOREIGN KEY (CustomerId) REFERENCES Customers(Id),
    CONSTRAINT FK_CustomerDeposits_Users
        FOREIGN KEY (CreatedByUserId) REFERENCES Users(Id)
) ENGINE=InnoDB;";
        /// <summary>
        /// Must be created after CustomerDeposits because its DepositId foreign key references that
        /// table. VerifyNew23TablesForRecovery checks only that the two CHECK constraint names
        /// exist, not their expressions.
        /// </summary>
        internal const string CreateCustomerDepositTransactionsSql = @"CREATE TABLE CustomerDepositTransactions (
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
        FOREIGN KEY (DepositId) REFERENCES CustomerDeposits(Id),
    CONSTRAINT FK_CustomerDepositTransactions_Sale
        FOREIGN KEY (SaleId) REFERENCES Sales(Id),
    CONSTRAINT FK_CustomerDepositTransactions_User
        FOREIGN KEY (UserId) REFERENCES Users(Id),
    CONSTRAINT CHK_CustomerDepositTransactions_Amount CHECK (Amount > 0),
    CONSTRAINT CHK_CustomerDepositTransactions_Type
        CHECK (TransactionType IN ('Received','Refund','AppliedToSale'))
) ENGINE=InnoDB;";

        /// <summary>
        /// Full pre-upgrade check: host, user, read-only flags and lock first, then the exact
        /// 21-table set.
        /// </summary>
        internal static void VerifyOriginal21Tables(MySqlConnection root)
        {
            VerifyOwner(root);
            VerifyOriginal21TablesForRecovery(root);
        }

        /// <summary>
        /// Skips VerifyOwner, so it accepts any open connection whose current database is the
        /// schema.
        /// </summary>
        internal static void VerifyOriginal21TablesForRecovery(MySqlConnection root)
        {
            VerifyRecoveryConnection(root);
            VerifyTableSet(root, PreviousTables);
        }

        private static void VerifyRecoveryConnection(MySqlConnection root)
        {
            // Looks only at connection state and current database; host, port, user, read-only
            // flags and the lock are not checked here.
            if (root == null || root.State != System.Data.ConnectionState.Open || !string.Equals(root.Database, Schema, System.StringComparison.Ordinal))
                throw new System.InvalidOperationException("Recovery requires a verified, open local SERVER database connection.");
        }

        internal static void CreateTables(MySqlConnection root)
        {
            VerifyOwner(root);
            // The marker sits in the machine-wide application data folder. One line must equal the
            // phase text exactly, with ordinal comparison and no trimming, so a missing file or a
            // differently cased line throws before any table is touched.
            string marker = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "DalleTraLAN_DEV_MYSQL", "lan-maintenance-incomplete.marker");
            if (!File.Exists(marker) || !File.ReadAllLines(marker).Contains("Phase=DEPOSIT_SCHEMA_UPGRADE_MAY_HAVE_STARTED", System.StringComparer.Ordinal))
                throw new System.InvalidOperationException("The deposit-upgrade recovery marker is missing.");
            // With one deposit table already present the set has 22 names, and with both it has
            // 23; either way this throws.
            VerifyTableSet(root, PreviousTables);
            // Deposits is created first because the second table's foreign key references it. In
            // MySQL each CREATE TABLE commits on its own.
            using (var command = new MySqlCommand(CreateCustomerDepositsSql, root))
                command.ExecuteNonQuery();
            using (var command = new MySqlCommand(CreateCustomerDepositTransactionsSql, root))
                command.ExecuteNonQuery();
        }
        /// <summary>
        /// Full post-upgrade check; passing requireEmpty as true also requires both new tables to
        /// have no rows.
        /// </summary>
        internal static void VerifyNew23Tables(MySqlConnection root, bool requireEmpty)
        {
            VerifyOwner(root);
            VerifyNew23TablesForRecovery(root, requireEmpty);
        }

        internal static void VerifyNew23TablesForRecovery(MySqlConnection root, bool requireEmpty)
        {
            VerifyRecoveryConnection(root);
            // Expects the 21 original tables plus the two new ones, all InnoDB.
            VerifyTableSet(root, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(PreviousTables, NewTables)));
            // Each entry is name:type:nullable in column order, matching what VerifyColumns builds
            // (for example ExpectedDate:date:YES). An added, dropped or reordered column fails.
            VerifyColumns(root, "CustomerDeposits", new[]{"Id:int:NO","DepositNumber:varchar(64):NO","CustomerId:int:NO","JobDescription:varchar(500):NO","ExpectedDate:date:YES","CreatedByUserId:int:NO","CreatedAt:datetime:NO"});
            VerifyColumns(root, "CustomerDepositTransactions", new[]{"Id:bigint:NO","DepositId:int:NO","TransactionType:varchar(24):NO","Amount:decimal(18,2):NO","PaymentMethod:varchar(50):YES","Reference:varchar(255):YES","Notes:varchar(500):YES","SaleId:int:YES","UserId:int:NO","OperationId:char(36):NO","CreatedAt:datetime:NO"});
            // The fourth argument is the expected NON_UNIQUE value: 0 for primary and unique keys,
            // 1 for plain indexes. Columns are compared in index order, so
            // IX_CustomerDepositTransactions_Deposit must be DepositId followed by Id.
            VerifyIndex(root, "CustomerDeposits", "PRIMARY", 0, "Id");
            VerifyIndex(root, "CustomerDeposits", "UX_CustomerDeposits_Number", 0, "DepositNumber");
            VerifyIndex(root, "CustomerDeposits", "IX_CustomerDeposits_CustomerId", 1, "CustomerId");
            VerifyIndex(root, "CustomerDepositTransactions", "PRIMARY", 0, "Id");
            VerifyIndex(root, "CustomerDepositTransactions", "UX_CustomerDepositTransactions_Operation", 0, "OperationId");
            VerifyIndex(root, "CustomerDepositTransactions", "IX_CustomerDepositTransactions_Deposit", 1, "DepositId", "Id");
            VerifyIndex(root, "CustomerDepositTransactions", "IX_CustomerDepositTransactions_Sale", 1, "SaleId");
            // Each foreign key must reference the Id column of the named table in this same
            // schema.
            VerifyForeignKey(root, "CustomerDeposits", "FK_CustomerDeposits_Customers", "CustomerId", "Customers");
            VerifyForeignKey(root, "CustomerDeposits", "FK_CustomerDeposits_Users", "CreatedByUserId", "Users");
            VerifyForeignKey(root, "CustomerDepositTransactions", "FK_CustomerDepositTransactions_Deposit", "DepositId", "CustomerDeposits");
            VerifyForeignKey(root, "CustomerDepositTransactions", "FK_CustomerDepositTransactions_Sale", "SaleId", "Sales");
            VerifyForeignKey(root, "CustomerDepositTransactions", "FK_CustomerDepositTransactions_User", "UserId", "Users");
            // Counts constraints by name and type only; each CHECK must appear exactly once.
            foreach (var check in new[]{"CHK_CustomerDepositTransactions_Amount","CHK_CustomerDepositTransactions_Type"}) using (var command = new MySqlCommand("SELECT COUNT(*) FROM information_schema.TABLE_CONSTRAINTS WHERE TABLE_SCHEMA=@s AND TABLE_NAME='CustomerDepositTransactions' AND CONSTRAINT_TYPE='CHECK' AND CONSTRAINT_NAME=@name", root)){command.Parameters.AddWithValue("@s",Schema);command.Parameters.AddWithValue("@name",check);if(System.Convert.ToInt32(command.ExecuteScalar())!=1)throw new System.IO.InvalidDataException("Missing deposit check constraint: "+check);}
            // Table names come from NewTables; a single row in either table fails the check.
            if(requireEmpty) foreach(var table in NewTables) using(var command=new MySqlCommand("SELECT COUNT(*) FROM `"+table+"`",root))if(System.Convert.ToInt64(command.ExecuteScalar())!=0)throw new System.IO.InvalidDataException("New deposit table must be empty: "+table);
        }

        private static void VerifyOwner(MySqlConnection root) {
            if(root==null||root.State!=System.Data.ConnectionState.Open||root.Database!=Schema) throw new System.InvalidOperationException("Local SERVER administrator database is required.");
            var b=new MySqlConnectionStringBuilder(root.ConnectionString); if(b.Server!="127.0.0.1"||b.Port!=3306)throw new System.InvalidOperationException("Remote deposit schema changes are prohibited.");
            // IS_USED_LOCK returns NULL when no session holds the lock, and another session's id
            // when a different connection holds it; both cases throw.
            using(var c=new MySqlCommand("SELECT CURRENT_USER(), @@GLOBAL.read_only, @@GLOBAL.super_read_only, CONNECTION_ID(), IS_USED_LOCK(@lock)",root)){c.Parameters.AddWithValue("@lock",LockName);using(var r=c.ExecuteReader()){if(!r.Read()||!r.GetString(0).StartsWith("root@",System.StringComparison.OrdinalIgnoreCase)||System.Convert.ToInt64(r.GetValue(1))!=1||System.Convert.ToInt64(r.GetValue(2))!=0||r.IsDBNull(4)||System.Convert.ToInt64(r.GetValue(3))!=System.Convert.ToInt64(r.GetValue(4)))throw new System.InvalidOperationException("Protected maintenance lock and root identity required.");}}
        }
        /// <summary>
        /// A NULL or non-InnoDB engine, or a table name seen twice ignoring case, throws at once.
        /// After that, the whole set must equal the expected names ignoring case, in any order.
        /// </summary>
        private static void VerifyTableSet(MySqlConnection root,string[] expected){var actual=new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);using(var c=new MySqlCommand("SELECT TABLE_NAME,ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA=@s AND TABLE_TYPE='BASE TABLE'",root)){c.Parameters.AddWithValue("@s",Schema);using(var r=c.ExecuteReader())while(r.Read()){if(r.IsDBNull(1)||r.GetString(1)!="InnoDB"||!actual.Add(r.GetString(0)))throw new System.IO.InvalidDataException("Unexpected table or storage engine.");}}if(!actual.SetEquals(expected))throw new System.IO.InvalidDataException("Deposit upgrade expects exactly 21 original or 23 final tables.");}
        /// <summary>
        /// Builds name:lowercased type:IS_NULLABLE strings in ordinal order and compares the whole
        /// sequence ignoring case; a missing table gives an empty list and fails.
        /// </summary>
        private static void VerifyColumns(MySqlConnection root,string table,string[] expected){var actual=new System.Collections.Generic.List<string>();using(var c=new MySqlCommand("SELECT COLUMN_NAME,COLUMN_TYPE,IS_NULLABLE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t ORDER BY ORDINAL_POSITION",root)){c.Parameters.AddWithValue("@s",Schema);c.Parameters.AddWithValue("@t",table);using(var r=c.ExecuteReader())while(r.Read())actual.Add(r.GetString(0)+":"+r.GetString(1).ToLowerInvariant()+":"+r.GetString(2));}if(!actual.SequenceEqual(expected,System.StringComparer.OrdinalIgnoreCase))throw new System.IO.InvalidDataException("Deposit table columns differ from the required schema: "+table);}
        /// <summary>
        /// Every column's NON_UNIQUE must match the expected value, and a missing index yields an
        /// empty list that fails the column comparison.
        /// </summary>
        private static void VerifyIndex(MySqlConnection root,string table,string index,int nonUnique,params string[] columns){var actual=new System.Collections.Generic.List<string>();using(var c=new MySqlCommand("SELECT COLUMN_NAME,NON_UNIQUE FROM information_schema.STATISTICS WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t AND INDEX_NAME=@i ORDER BY SEQ_IN_INDEX",root)){c.Parameters.AddWithValue("@s",Schema);c.Parameters.AddWithValue("@t",table);c.Parameters.AddWithValue("@i",index);using(var r=c.ExecuteReader())while(r.Read()){if(System.Convert.ToInt32(r.GetValue(1))!=nonUnique)throw new System.IO.InvalidDataException("Deposit index uniqueness mismatch: "+index);actual.Add(r.GetString(0));}}if(!actual.SequenceEqual(columns,System.StringComparer.OrdinalIgnoreCase))throw new System.IO.InvalidDataException("Deposit index mismatch: "+index);}
        /// <summary>
        /// Counts KEY_COLUMN_USAGE rows that match the constraint, column and target Id; any count
        /// other than exactly one throws.
        /// </summary>
        private static void VerifyForeignKey(MySqlConnection root,string table,string name,string column,string target){using(var c=new MySqlCommand("SELECT COUNT(*) FROM information_schema.KEY_COLUMN_USAGE WHERE TABLE_SCHEMA=@s AND TABLE_NAME=@t AND CONSTRAINT_NAME=@n AND COLUMN_NAME=@c AND REFERENCED_TABLE_SCHEMA=@s AND REFERENCED_TABLE_NAME=@target AND REFERENCED_COLUMN_NAME='Id'",root)){c.Parameters.AddWithValue("@s",Schema);c.Parameters.AddWithValue("@t",table);c.Parameters.AddWithValue("@n",name);c.Parameters.AddWithValue("@c",column);c.Parameters.AddWithValue("@target",target);if(System.Convert.ToInt32(c.ExecuteScalar())!=1)throw new System.IO.InvalidDataException("Deposit foreign key mismatch: "+name);}}
    }
}
