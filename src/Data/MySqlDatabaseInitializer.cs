/*
 * Sets up and upgrades the MySQL schema for the LAN desktop application, and provisions a fresh
 * local server together with its application account. ProvisionFreshLocalServer checks the server
 * through an administrator connection, creates the schema, runs InitializeDatabase for the base
 * tables, adds the later tables, then creates the application account and returns its generated
 * password. InitializeDatabase can be run again on an existing schema: it creates missing tables,
 * adds missing columns and indexes by name, and seeds or backfills rows. CreateSalePaymentsTable
 * is a separate upgrade that runs only on an already open administrator connection and only after
 * a chain of server, file, account, lock and read-only checks all pass.
 */
using System;
using System.IO;
using MySqlConnector;

namespace DalleTra.Data;

/// <summary>
/// Creates required MySQL tables for the LAN desktop application when absent.
/// </summary>
internal static class MySqlDatabaseInitializer
{
    /// <summary>
    /// Every connection made through CreateConnection, and every provisioning, inspection and
    /// upgrade check, uses this one schema name, so changing it moves all of them together.
    /// </summary>
    private const string DatabaseName = "dalletra_lan_dev";

    /// <summary>
    /// Whatever database the given connection string names is replaced with the fixed schema, so
    /// callers cannot point the returned connection at another schema. The connection is returned
    /// unopened, and the caller owns and disposes it.
    /// </summary>
    public static MySqlConnection CreateConnection(string connectionString)
    {
        MySqlConnectionStringBuilder builder = new(connectionString)
        {
            Database = DatabaseName
        };

        return new MySqlConnection(builder.ConnectionString);
    }

    /// <summary>
    /// Holds the result of the two existence checks made by the private InspectLocalServer
    /// overload.
    /// </summary>
    internal readonly record struct LocalServerSetupStatus(
        bool DevelopmentSchemaExists,
        bool LanAccountExists)
    {
        /// <summary>
        /// True only when neither the schema nor the application account exists. For example,
        /// schema absent with account present gives false, so provisioning refuses to run.
        /// </summary>
        public bool CanCreateFreshServer => !DevelopmentSchemaExists && !LanAccountExists;
    }

    /// <summary>
    /// Opens its own administrator connection and disposes it once the checks have run, so the
    /// caller gets only the status values.
    /// </summary>
    public static LocalServerSetupStatus InspectLocalServer(
        string administratorUser,
        string administratorPassword)
    {
        using MySqlConnection connection = OpenLocalAdministratorConnection(
            administratorUser,
            administratorPassword);
        return InspectLocalServer(connection);
    }

    /// <summary>
    /// Every step runs on one administrator connection. The inspection and SSL checks run before
    /// anything is created, so a refusal leaves the server unchanged. No transaction is used, and
    /// MySQL commits DDL implicitly, so a failure after CREATE DATABASE leaves the schema behind. A
    /// later call then sees DevelopmentSchemaExists and refuses.
    /// </summary>
    public static string ProvisionFreshLocalServer(
        string administratorUser,
        string administratorPassword)
    {
        using MySqlConnection connection = OpenLocalAdministratorConnection(
            administratorUser,
            administratorPassword);
        // Inspects through the already open connection rather than the public overload, so the
        // check and the creation steps share one session.
        LocalServerSetupStatus status = InspectLocalServer(connection);

        if (!status.CanCreateFreshServer)
        {
            throw new InvalidOperationException(
                "Server setup stopped: an existing LAN database or LAN MySQL account was detected. "
                + "Existing installations must be connected to or upgraded; they must never be recreated.");
        }

        // SHOW VARIABLES returns name and value columns, so GetString(1) reads the value. A
        // missing row counts the same as a value other than YES, and either one stops setup before
        // any database exists.
        using (MySqlCommand sslStatusCommand = new("SHOW VARIABLES LIKE 'have_ssl'", connection))
        using (MySqlDataReader reader = sslStatusCommand.ExecuteReader())
        {
            if (!reader.Read() || !string.Equals(reader.GetString(1), "YES", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    "Server setup stopped: this local MySQL Server does not report SSL support. Nothing was created.");
            }
        }

        // This has no IF NOT EXISTS clause. The inspection above has already required the schema
        // to be absent, and a schema created in between would make this statement throw.
        using (MySqlCommand createDatabaseCommand = new(
            $"CREATE DATABASE `{DatabaseName}` CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci",
            connection))
        {
            _ = createDatabaseCommand.ExecuteNonQuery();
        }

        // Uses the same administrator credentials as the setup connection but names the new
        // schema. CreateConnection would force that database anyway.
        MySqlConnectionStringBuilder schemaBuilder = new()
        {
            Server = "127.0.0.1",
            Port = 3306,
            UserID = administratorUser.Trim(),
            Password = administratorPassword,
            Database = DatabaseName,
            SslMode = MySqlSslMode.None
        };
        // Runs before the extra tables below because OtherIncome and PendingJobs have foreign keys
        // to Users, which only this call creates.
        InitializeDatabase(schemaBuilder.ConnectionString);
        // A fresh SERVER gets the later tables too, in the layouts the maintenance code verifies,
        // so it starts with the full 27-table schema rather than needing the protected upgrades.
        using (MySqlConnection schemaConnection = CreateConnection(schemaBuilder.ConnectionString))
        {
            schemaConnection.Open();
            // These statements have no IF NOT EXISTS clause, so each one would fail if its table
            // were already present. Running them only on a schema created moments earlier avoids
            // that.
            foreach (string statement in new[]
            {
                CustomerDepositSchemaUpgrade.CreateCustomerDepositsSql,
                CustomerDepositSchemaUpgrade.CreateCustomerDepositTransactionsSql,
                PendingOrderSchemaDefinition.CreatePendingOrdersSql,
                PendingOrderSchemaDefinition.CreatePendingOrderItemsSql,
                CreateOtherIncomeSql,
                CreatePendingJobsSql
            })
            {
                using MySqlCommand createTableCommand = new(statement, schemaConnection);
                _ = createTableCommand.ExecuteNonQuery();
            }
        }

        // 32 random bytes become 64 uppercase hex characters. The fixed suffix brings the length
        // to 68 and makes sure a lowercase letter and a symbol are always present, which hex
        // digits alone never supply.
        string applicationPassword = Convert.ToHexString(
                                         System.Security.Cryptography.RandomNumberGenerator.GetBytes(32))
                                     + "!aA3";
        // The generated password is interpolated into the SQL text. Its characters come only from
        // the hex alphabet and the fixed suffix, so it contains no quote. REQUIRE SSL makes the
        // server refuse any login to this account that is not encrypted.
        using (MySqlCommand createAccountCommand = new(
            $"CREATE USER 'gichosquare_lan'@'%' IDENTIFIED BY '{applicationPassword}' REQUIRE SSL",
            connection))
        {
            _ = createAccountCommand.ExecuteNonQuery();
        }

        // The account gets only row-level rights on this schema, with no CREATE, ALTER or DROP.
        // Schema changes therefore have to go through an administrator connection.
        using (MySqlCommand grantCommand = new(
            $"GRANT SELECT, INSERT, UPDATE, DELETE ON `{DatabaseName}`.* TO 'gichosquare_lan'@'%'",
            connection))
        {
            _ = grantCommand.ExecuteNonQuery();
        }

        // This return value is the only copy of the password the method produces; nothing here
        // stores it. A caller that loses it would need the administrator to reset the account.
        return applicationPassword;
    }

    internal static MySqlConnection OpenLocalAdministratorConnection(
        string administratorUser,
        string administratorPassword)
    {
        if (string.IsNullOrWhiteSpace(administratorUser) || string.IsNullOrEmpty(administratorPassword))
        {
            throw new ArgumentException("Local MySQL administrator credentials are required for setup.");
        }

        MySqlConnectionStringBuilder builder = new()
        {
            Server = "127.0.0.1",
            Port = 3306,
            UserID = administratorUser.Trim(),
            Password = administratorPassword,
            Database = string.Empty,
            SslMode = MySqlSslMode.None
        };
        // The connection is created outside the try block so it can still be disposed if Open
        // throws. On success, ownership passes to the caller.
        MySqlConnection connection = new(builder.ConnectionString);

        try
        {
            connection.Open();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Both queries count matching rows, so any count above zero means the item exists. Reading
    /// mysql.user needs the administrator privileges that the setup connection is expected to have.
    /// </summary>
    private static LocalServerSetupStatus InspectLocalServer(MySqlConnection connection)
    {
        using MySqlCommand schemaCommand = new(
            "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @Schema",
            connection);
        schemaCommand.Parameters.AddWithValue("@Schema", DatabaseName);
        bool schemaExists = Convert.ToInt64(schemaCommand.ExecuteScalar()) > 0;

        using MySqlCommand accountCommand = new(
            "SELECT COUNT(*) FROM mysql.user WHERE User = @Account",
            connection);
        accountCommand.Parameters.AddWithValue("@Account", "gichosquare_lan");
        // The account is matched by user name on any host, so an entry for 'gichosquare_lan' under a
        // different host still counts as existing.
        bool accountExists = Convert.ToInt64(accountCommand.ExecuteScalar()) > 0;

        return new LocalServerSetupStatus(schemaExists, accountExists);
    }

    /// <summary>
    /// A row is valid either unvoided with all void fields NULL, or voided with a time, a user and
    /// a non-blank reason. For example, IsVoided=1 with VoidReason '  ' fails the TRIM check and is
    /// rejected. Amount must be strictly positive, so refunds cannot be stored as negative income.
    /// </summary>
    internal const string CreateOtherIncomeSql =
        """
        CREATE TABLE OtherIncome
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

        ) ENGINE=InnoDB;
        """;

    /// <summary>
    /// Priority is limited to three values and defaults to Normal. Title must contain a non-space
    /// character. UpdatedAt is set only on insert because it has no ON UPDATE clause, so writers
    /// must set it themselves. NotesJson has no DEFAULT clause and must be supplied on insert.
    /// </summary>
    internal const string CreatePendingJobsSql =
        """
        CREATE TABLE PendingJobs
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

        ) ENGINE=InnoDB;
        """;

    /// <summary>
    /// Each check below throws before any DDL runs, so a refusal never leaves a partial table. The
    /// caller must pass a connection that is already open, authenticated as root, holding the
    /// maintenance lock and with the server in read-only mode. This method only verifies that state
    /// and does not set it up.
    /// </summary>
    internal static void CreateSalePaymentsTable(
        MySqlConnection administratorConnection)
    {
        if (administratorConnection is null
            || administratorConnection.State != System.Data.ConnectionState.Open)
        {
            throw new InvalidOperationException(
                "Split Payment upgrade requires an open administrator maintenance connection.");
        }

        MySqlConnection connection = administratorConnection;
        MySqlConnectionStringBuilder serverBuilder = new(connection.ConnectionString);
        if (!string.Equals(
                serverBuilder.Server,
                "127.0.0.1",
                StringComparison.Ordinal)
            || serverBuilder.Port != 3306)
        {
            throw new InvalidOperationException(
                "Split Payment database upgrade refused.\n\n"
                + "An isolated local MySQL SERVER connection is required.\n\n"
                + "No database table was created.");
        }

        // connection.Database reports the session's current database. A connection opened without
        // a database, such as the one from OpenLocalAdministratorConnection, fails this check
        // unless the schema has been selected on it.
        if (!string.Equals(connection.Database, DatabaseName, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "Split Payment upgrade refused. The database connection targets an unexpected schema.");
        }

        // The marker file must exist under the common application data folder. Only its presence
        // is checked, not its content.
        string lanRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "DalleTraLAN_DEV_MYSQL");
        if (!File.Exists(Path.Combine(lanRoot, "provisioning.complete")))
        {
            throw new InvalidOperationException(
                "Split Payment database upgrade refused.\n\n"
                + "The isolated LAN SERVER provisioning marker was not found.\n\n"
                + "No database table was created.");
        }

        string dataDirectory;
        using (MySqlCommand dataDirectoryCommand = new("SELECT @@GLOBAL.datadir", connection))
        {
            // Asks the server for its real data directory, so a server on the right port but with
            // different data files is refused.
            dataDirectory = Convert.ToString(dataDirectoryCommand.ExecuteScalar()) ?? string.Empty;
        }

        string expectedDataDirectory = Path.Combine(lanRoot, "Data");
        // MySQL may report the directory with forward slashes and a trailing separator. For
        // example, C:/ProgramData/DalleTraLAN_DEV_MYSQL/Data/ becomes
        // C:\ProgramData\DalleTraLAN_DEV_MYSQL\Data, which then matches the expected path
        // case-insensitively.
        string normalizedCurrentDataDirectory =
            Path.GetFullPath(dataDirectory.Replace('/', '\\')).TrimEnd('\\');
        string normalizedExpectedDataDirectory =
            Path.GetFullPath(expectedDataDirectory.Replace('/', '\\')).TrimEnd('\\');
        if (!string.Equals(
                normalizedCurrentDataDirectory,
                normalizedExpectedDataDirectory,
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "Split Payment database upgrade refused.\n\n"
                + "The MySQL SERVER data directory does not match the provisioned DalleTraLAN SERVER.\n\n"
                + "No database table was created.");
        }

        // CURRENT_USER() returns the account the server actually matched, as user@host, rather
        // than the name the client sent. Only accounts named root pass, whatever their host.
        using (MySqlCommand currentUserCommand = new("SELECT CURRENT_USER()", connection))
        {
            string currentUser = Convert.ToString(currentUserCommand.ExecuteScalar()) ?? string.Empty;
            if (!currentUser.StartsWith("root@", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    "Split Payment database upgrade refused.\n\n"
                    + "The authenticated MySQL account is not the designated SERVER administrator.\n\n"
                    + "No database table was created.");
            }
        }

        // IS_USED_LOCK gives the id of the connection holding the named lock, or NULL. The CASE
        // returns 1 only when that holder is this connection, so a lock held by another session or
        // by none is refused.
        using (MySqlCommand lockCommand = new(
            "SELECT CASE WHEN IS_USED_LOCK(@lockName) = CONNECTION_ID() THEN 1 ELSE 0 END",
            connection))
        {
            lockCommand.Parameters.AddWithValue(
                "@lockName",
                "DalleTraLAN.Development.MasterReset");
            if (Convert.ToInt32(lockCommand.ExecuteScalar()) != 1)
            {
                throw new InvalidOperationException(
                    "Split Payment upgrade refused.\n\n"
                    + "The administrator connection does not own the SERVER maintenance lock.\n\n"
                    + "No database table was created.");
            }
        }

        // read_only=1 blocks writes from accounts without the administrative privilege.
        // super_read_only=0 still lets this root connection run the CREATE TABLE below, and both
        // values must match for the upgrade to proceed.
        using (MySqlCommand maintenanceModeCommand = new(
                   "SELECT @@GLOBAL.read_only, @@GLOBAL.super_read_only",
                   connection))
        using (MySqlDataReader reader = maintenanceModeCommand.ExecuteReader())
        {
            if (!reader.Read()
                || Convert.ToInt64(reader.GetValue(0)) != 1
                || Convert.ToInt64(reader.GetValue(1)) != 0)
            {
                throw new InvalidOperationException(
                    "Split Payment database upgrade refused.\n\n"
                    + "Protected SERVER maintenance mode is not active.\n\n"
                    + "No database table was created.");
            }
        }

        using MySqlCommand command = new(
            """
            CREATE TABLE IF NOT EXISTS SalePayments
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
                    REFERENCES Sales(Id)
            ) ENGINE=InnoDB;
            """,
            connection);
        // With IF NOT EXISTS an existing SalePayments table is left as it is, even if its columns
        // differ from this layout.
        _ = command.ExecuteNonQuery();
    }

    /// <summary>
    /// Every statement here leaves existing objects untouched: tables use IF NOT EXISTS, columns
    /// and indexes are added only when absent by name, and seed rows use INSERT IGNORE. Running it
    /// again on a populated schema only fills gaps. The steps run in order on one connection:
    /// tables, then columns, then indexes, then data.
    /// </summary>
    public static void InitializeDatabase(string connectionString)
    {
        using MySqlConnection connection = CreateConnection(connectionString);
        connection.Open();

        // The 21 tables are listed so that each referenced table comes earlier than any table with
        // a foreign key to it. For example, Sales and Products precede SaleItems, and CreditSales
        // precedes CreditPayments.
        string[] statements =
        {
            """
            CREATE TABLE IF NOT EXISTS Products
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            Name VARCHAR(255) NOT NULL,
            Category TEXT,
            SellingPrice DOUBLE NOT NULL DEFAULT 0,
            TracksInventory INT NOT NULL DEFAULT 0,
            IsActive INT NOT NULL DEFAULT 1,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS Categories
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            Name VARCHAR(255) NOT NULL UNIQUE,
            IsActive INT NOT NULL DEFAULT 1,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS InventoryItems
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            Name VARCHAR(255) NOT NULL UNIQUE,
            Unit VARCHAR(255) NOT NULL,
            ReorderLevel DOUBLE NOT NULL DEFAULT 0,
            IsActive INT NOT NULL DEFAULT 1,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS InventoryUnits
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            Name VARCHAR(255) NOT NULL UNIQUE,
            IsActive INT NOT NULL DEFAULT 1,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS StockMovements
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            InventoryItemId INT NOT NULL,
            MovementType TEXT NOT NULL,
            Quantity DOUBLE NOT NULL,
            Notes TEXT,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,

            FOREIGN KEY (InventoryItemId)
            REFERENCES InventoryItems(Id)
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS ProductInventory
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            ProductId INT NOT NULL,
            InventoryItemId INT NOT NULL,
            QuantityRequired DOUBLE NOT NULL,

            FOREIGN KEY (ProductId)
            REFERENCES Products(Id),

            FOREIGN KEY (InventoryItemId)
            REFERENCES InventoryItems(Id),

            UNIQUE (ProductId, InventoryItemId)
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS Sales
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            SaleNumber VARCHAR(255) NOT NULL UNIQUE,
            SaleDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
            PaymentMethod TEXT,
            TotalAmount DOUBLE NOT NULL DEFAULT 0,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS SaleItems
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            SaleId INT NOT NULL,
            ProductId INT,
            Quantity DOUBLE NOT NULL,
            UnitPrice DOUBLE NOT NULL,
            LineTotal DOUBLE NOT NULL,

            FOREIGN KEY (SaleId)
            REFERENCES Sales(Id),

            FOREIGN KEY (ProductId)
            REFERENCES Products(Id)
                           ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS SalePayments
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
            REFERENCES Sales(Id)
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS ExpenseCategories
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            Name VARCHAR(255) NOT NULL UNIQUE,
            IsActive INT NOT NULL DEFAULT 1,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS Expenses
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            ExpenseDate TEXT NOT NULL,
            ExpenseCategoryId INT NOT NULL,
            Description TEXT NOT NULL,
            Amount DOUBLE NOT NULL,
            PaymentMethod TEXT,
            Notes TEXT,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,

            FOREIGN KEY (ExpenseCategoryId)
            REFERENCES ExpenseCategories(Id)
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS InventoryPurchases
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            InventoryItemId INT NOT NULL,
            PurchaseDate TEXT NOT NULL,
            Quantity DOUBLE NOT NULL,
            UnitCost DOUBLE NOT NULL,
            TotalCost DOUBLE NOT NULL,
            Supplier TEXT,
            Reference TEXT,
            Notes TEXT,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,

            FOREIGN KEY (InventoryItemId)
            REFERENCES InventoryItems(Id)
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS Suppliers
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            Name VARCHAR(255) NOT NULL UNIQUE,
            Phone TEXT,
            AlternativePhone TEXT,
            Email TEXT,
            Address TEXT,
            ContactPerson TEXT,
            Notes TEXT,
            IsActive INT NOT NULL DEFAULT 1,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS ApplicationSettings
            (
            SettingKey VARCHAR(255) PRIMARY KEY,
            SettingValue VARCHAR(2048) NOT NULL DEFAULT ''
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS Users
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            Username VARCHAR(255) NOT NULL UNIQUE,
            FullName TEXT NOT NULL,
            PasswordHash TEXT NOT NULL,
            Role VARCHAR(50) NOT NULL DEFAULT 'User',
            IsActive INT NOT NULL DEFAULT 1,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS Customers
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            Name VARCHAR(255) NOT NULL,
            Phone TEXT,
            Email TEXT,
            Address TEXT,
            Notes TEXT,
            IsActive INT NOT NULL DEFAULT 1,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS CreditSales
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            SaleId INT NOT NULL UNIQUE,
            CustomerId INT NOT NULL,
            CreditAmount DOUBLE NOT NULL DEFAULT 0,
            InitialPayment DOUBLE NOT NULL DEFAULT 0,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,

            FOREIGN KEY (SaleId)
            REFERENCES Sales(Id),

            FOREIGN KEY (CustomerId)
            REFERENCES Customers(Id)
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS DailyCashOpening
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            BusinessDate VARCHAR(255) NOT NULL UNIQUE,
            OpeningCash DOUBLE NOT NULL DEFAULT 0,
            UpdatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS DailyNonCashOpening
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            BusinessDate VARCHAR(255) NOT NULL UNIQUE,
            OpeningNonCash DOUBLE NOT NULL DEFAULT 0,
            UpdatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS AuditLogs
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            UserId INT NOT NULL,
            Username VARCHAR(255) NOT NULL,
            FullName VARCHAR(2048) NOT NULL DEFAULT '',
            Module TEXT NOT NULL,
            Action TEXT NOT NULL,
            RecordId TEXT,
            Details TEXT NOT NULL,
            OldValues TEXT,
            NewValues TEXT,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
            ) ENGINE=InnoDB;
            """,

            """
            CREATE TABLE IF NOT EXISTS CreditPayments
            (
            Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
            CreditSaleId INT NOT NULL,
            PaymentDate TEXT NOT NULL,
            Amount DOUBLE NOT NULL,
            PaymentMethod TEXT,
            Reference TEXT,
            Notes TEXT,
            CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,

            FOREIGN KEY (CreditSaleId)
            REFERENCES CreditSales(Id)
            ) ENGINE=InnoDB;
            """
        };

        // A failing statement throws and skips all later steps. Tables created before it remain,
        // because each CREATE TABLE commits on its own.
        foreach (string statement in statements)
        {
            using MySqlCommand command = new(statement, connection);
            _ = command.ExecuteNonQuery();
        }

        (string Table, string Column, string Definition)[] requiredColumns =
        {
            ("AuditLogs", "FullName", "VARCHAR(2048) NOT NULL DEFAULT ''"),
            ("Sales", "Subtotal", "DOUBLE NOT NULL DEFAULT 0"),
            ("Sales", "DiscountType", "TEXT NULL"),
            ("Sales", "DiscountValue", "DOUBLE NOT NULL DEFAULT 0"),
            ("Sales", "DiscountAmount", "DOUBLE NOT NULL DEFAULT 0"),
            ("Sales", "AmountTendered", "DOUBLE NOT NULL DEFAULT 0"),
            ("Sales", "ChangeAmount", "DOUBLE NOT NULL DEFAULT 0"),
            ("Sales", "IsCancelled", "INT NOT NULL DEFAULT 0"),
            ("Sales", "CancelledAt", "TEXT NULL"),
            ("Sales", "CancelledBy", "TEXT NULL"),
            ("Sales", "CancellationReason", "TEXT NULL"),
            ("Sales", "ExpectedInventoryMovementCount", "INT NULL"),
            ("StockMovements", "SaleId", "INT NULL"),
            ("StockMovements", "MovementCost", "DOUBLE NULL"),
            ("InventoryItems", "AverageUnitCost", "DOUBLE NOT NULL DEFAULT 0"),
            ("InventoryItems", "InventoryValue", "DOUBLE NOT NULL DEFAULT 0"),
            ("SaleItems", "UnitCost", "DOUBLE NOT NULL DEFAULT 0"),
            ("SaleItems", "CostTotal", "DOUBLE NOT NULL DEFAULT 0"),
            ("SaleItems", "Description", "TEXT NULL"),
            ("CreditSales", "InitialPaymentMethod", "TEXT NULL")
        };

        // Each column is looked up in information_schema for the current database and added only
        // when missing. An existing column with a different type is not altered.
        // AuditLogs.FullName already appears in the CREATE statement, so it is added only to
        // tables created before that column existed.
        foreach ((string table, string column, string definition) in requiredColumns)
        {
            using MySqlCommand inspectColumnCommand = new(
                """
                SELECT COUNT(*) FROM information_schema.COLUMNS
                WHERE TABLE_SCHEMA = DATABASE()
                  AND TABLE_NAME = @table
                  AND COLUMN_NAME = @column
                """,
                connection);
            inspectColumnCommand.Parameters.AddWithValue("@table", table);
            inspectColumnCommand.Parameters.AddWithValue("@column", column);

            // Table, column and definition come from the fixed array above and are placed into the
            // SQL as text, because identifiers cannot be passed as parameters.
            if (Convert.ToInt64(inspectColumnCommand.ExecuteScalar()) == 0)
            {
                using MySqlCommand addColumnCommand =
                    new($"ALTER TABLE `{table}` ADD COLUMN `{column}` {definition}", connection);
                _ = addColumnCommand.ExecuteNonQuery();
            }
        }

        (string Table, string Name, string Expression)[] requiredIndexes =
        {
            ("Sales", "IX_Sales_SaleDate", "SaleDate DESC"),
            ("AuditLogs", "IX_AuditLogs_CreatedAt", "CreatedAt DESC"),
            ("StockMovements", "IX_StockMovements_ItemDate", "InventoryItemId, CreatedAt DESC"),
            ("InventoryPurchases", "IX_InventoryPurchases_ItemDate", "InventoryItemId, PurchaseDate(32) DESC"),
            ("CreditPayments", "IX_CreditPayments_CreditSaleDate", "CreditSaleId, PaymentDate(32) DESC"),
            ("CreditSales", "IX_CreditSales_CustomerId", "CustomerId"),
            ("SaleItems", "IX_SaleItems_SaleId", "SaleId"),
            ("Expenses", "IX_Expenses_ExpenseDate", "ExpenseDate(32) DESC"),
            ("Expenses", "IX_Expenses_CategoryDate", "ExpenseCategoryId, ExpenseDate(32) DESC"),
            ("ProductInventory", "IX_ProductInventory_InventoryItemId", "InventoryItemId")
        };

        // Indexes are matched by name only, so an index that exists under the same name with
        // different columns is kept as it is. The (32) prefixes are needed because MySQL can only
        // index a TEXT column through a prefix length, and these date columns are TEXT.
        foreach ((string table, string name, string expression) in requiredIndexes)
        {
            using MySqlCommand inspectIndexCommand = new(
                """
                SELECT COUNT(*) FROM information_schema.STATISTICS
                WHERE TABLE_SCHEMA = DATABASE()
                  AND TABLE_NAME = @table
                  AND INDEX_NAME = @name
                """,
                connection);
            inspectIndexCommand.Parameters.AddWithValue("@table", table);
            inspectIndexCommand.Parameters.AddWithValue("@name", name);

            // Runs after the column step, so the index expressions refer only to columns that now
            // exist.
            if (Convert.ToInt64(inspectIndexCommand.ExecuteScalar()) == 0)
            {
                using MySqlCommand createIndexCommand =
                    new($"CREATE INDEX `{name}` ON `{table}` ({expression})", connection);
                _ = createIndexCommand.ExecuteNonQuery();
            }
        }

        using MySqlCommand seedUnitsCommand = new(
            """
            INSERT IGNORE INTO InventoryUnits (Name)
            VALUES ('Pieces'), ('Sheets'), ('Packs'), ('Boxes'), ('Rolls'),
                   ('Grams'), ('Kilograms'), ('Millilitres'), ('Litres'),
                   ('Metres'), ('Sachets'), ('Bottles'), ('Cartons'),
                   ('Reams'), ('Bundles'), ('Sets'), ('Tubes'), ('Cans'),
                   ('Pairs'), ('Dozens')
            """,
            connection);
        // InventoryUnits.Name is UNIQUE, so INSERT IGNORE skips units already present and the 20
        // defaults can be inserted on every run without duplicates.
        _ = seedUnitsCommand.ExecuteNonQuery();

        using MySqlCommand backfillUnitsCommand = new(
            """
            INSERT IGNORE INTO InventoryUnits (Name)
            SELECT DISTINCT TRIM(Unit) FROM InventoryItems
            WHERE Unit IS NOT NULL AND TRIM(Unit) <> ''
            """,
            connection);
        // Copies units already used by inventory items into the lookup table. Values are trimmed,
        // so Kilograms with a trailing space maps onto the seeded Kilograms, and blank or NULL
        // units are skipped.
        _ = backfillUnitsCommand.ExecuteNonQuery();

        using MySqlCommand backfillCommand = new(
            """
            UPDATE AuditLogs a
            INNER JOIN Users u ON u.Id = a.UserId
            SET a.FullName = u.FullName
            WHERE a.FullName = ''
            """,
            connection);
        // Fills FullName only on audit rows still holding the empty default. The inner join leaves
        // rows whose UserId matches no user unchanged. This runs after the column step, which
        // makes sure AuditLogs.FullName exists.
        _ = backfillCommand.ExecuteNonQuery();
    }
}
