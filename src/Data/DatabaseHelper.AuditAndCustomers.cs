/*
 * Records and reads audit entries and manages customers and their credit sales in a MySQL
 * database. It is part of a static partial helper class. Every method gets a connection from
 * GetConnection and disposes it when it returns; the exception is RecordAuditLog, which can
 * instead join a caller's open connection and transaction. DeleteOrMergeCustomer uses that option
 * so its audit row commits or rolls back together with its data changes. GetAuditLogs and
 * GetAuditLogsCount apply the same filters, so one page and the total row count describe the same
 * set of rows. The acting user's identity is read from UserSession.
 */
using System;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace DalleTra.Data
{
public static partial class DatabaseHelper
{
/// <summary>
/// Inserts one audit row stamped with the current session user. When existingConnection is null, it
/// creates, opens and disposes its own connection and runs without a transaction. Otherwise it
/// writes through the caller's connection and existingTransaction and leaves both for the caller to
/// commit and dispose.
/// </summary>
public static void RecordAuditLog(
            string module,
            string action,
            string? recordId,
            string details,
            string? oldValues = null,
            string? newValues = null,
            MySqlConnection? existingConnection = null,
            MySqlTransaction? existingTransaction = null)
        {
            // Runs before the argument checks, so a call with no session user fails here even if
            // the other arguments are valid. The check rejects a user id of zero or below, and a
            // username that is null, empty or whitespace.
            if (
                UserSession.CurrentUserId <= 0 ||
                string.IsNullOrWhiteSpace(
                    UserSession.CurrentUsername
                )
            )
            {
                throw new InvalidOperationException(
                    "An authenticated user is required to record " +
                    "an audit activity."
                );
            }

            // recordId, oldValues and newValues are optional and may be blank; module, action and
            // details may not.
            if (
                string.IsNullOrWhiteSpace(module) ||
                string.IsNullOrWhiteSpace(action) ||
                string.IsNullOrWhiteSpace(details)
            )
            {
                throw new ArgumentException(
                    "Audit module, action, and details " +
                    "are required."
                );
            }

            // This flag controls both whether the connection is opened here and whether the using
            // declaration disposes it.
            bool ownsConnection =
                existingConnection == null;

            using MySqlConnection? localConnection =
                ownsConnection
                    ? GetConnection()
                    : null;

            // The null-forgiving operator holds because localConnection is created exactly when
            // existingConnection is null.
            MySqlConnection connection =
                existingConnection ?? localConnection!;

            // A connection passed in by the caller is never opened here, so it must already be
            // open.
            if (ownsConnection)
                connection.Open();

            using MySqlCommand command =
                connection.CreateCommand();

            // This is null when the method owns the connection. MySqlConnector requires a command
            // on a connection with an active transaction to carry that transaction, so callers
            // inside a transaction must pass it.
            command.Transaction =
                existingTransaction;

            command.CommandText = """
                INSERT INTO AuditLogs
                (
                    UserId,
                    Username,
                    FullName,
                    Module,
                    Action,
                    RecordId,
                    Details,
                    OldValues,
                    NewValues,
                    CreatedAt
                )
                VALUES
                (
                    @UserId,
                    @Username,
                    @FullName,
                    @Module,
                    @Action,
                    @RecordId,
                    @Details,
                    @OldValues,
                    @NewValues,
                    @CreatedAt
                );
                """;

            command.Parameters.AddWithValue(
                "@UserId",
                UserSession.CurrentUserId
            );

            command.Parameters.AddWithValue(
                "@Username",
                UserSession.CurrentUsername
            );

            command.Parameters.AddWithValue(
                "@FullName",
                UserSession.CurrentFullName
            );

            command.Parameters.AddWithValue(
                "@Module",
                module.Trim()
            );

            command.Parameters.AddWithValue(
                "@Action",
                action.Trim()
            );

            // A whitespace-only record id is stored as NULL; any other value is trimmed.
            command.Parameters.AddWithValue(
                "@RecordId",
                string.IsNullOrWhiteSpace(recordId)
                    ? DBNull.Value
                    : recordId.Trim()
            );

            command.Parameters.AddWithValue(
                "@Details",
                details.Trim()
            );

            // Old and new values are stored untrimmed, so multi-line text such as the
            // CRLF-separated summaries from DeleteOrMergeCustomer keeps its layout.
            command.Parameters.AddWithValue(
                "@OldValues",
                string.IsNullOrWhiteSpace(oldValues)
                    ? DBNull.Value
                    : oldValues
            );

            command.Parameters.AddWithValue(
                "@NewValues",
                string.IsNullOrWhiteSpace(newValues)
                    ? DBNull.Value
                    : newValues
            );

            // The timestamp is the client's local clock, formatted as text, not the database
            // server's time.
            command.Parameters.AddWithValue(
                "@CreatedAt",
                DateTime.Now.ToString(
                    "yyyy-MM-dd HH:mm:ss"
                )
            );

            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns one page of audit rows, newest first by Id, with every column as a string. Each
        /// filter is skipped when it is null or blank.
        /// </summary>
        public static DataTable GetAuditLogs(
            int pageNumber = 1,
            int pageSize = 100,
            DateTime? fromDate = null,
            DateTime? toDate = null,
            string? username = null,
            string? module = null,
            string? action = null)
        {
            // Page numbers start at 1.
            if (pageNumber < 1)
                throw new ArgumentOutOfRangeException(
                    nameof(pageNumber)
                );

            // Page size must be from 1 to 1000.
            if (
                pageSize < 1 ||
                pageSize > 1000
            )
            {
                throw new ArgumentOutOfRangeException(
                    nameof(pageSize)
                );
            }

            // Only the date parts are compared, so a from and to value on the same day passes
            // whatever their times are.
            if (
                fromDate.HasValue &&
                toDate.HasValue &&
                fromDate.Value.Date > toDate.Value.Date
            )
            {
                throw new ArgumentException(
                    "From Date cannot be later than To Date."
                );
            }

            // For example, page 3 with size 100 gives offset 200. The checked block throws
            // OverflowException rather than wrapping to a negative offset when pageNumber is very
            // large.
            int offset = checked(
                (pageNumber - 1) * pageSize
            );

            using MySqlConnection connection =
                GetConnection();

            connection.Open();

            using MySqlCommand command =
                connection.CreateCommand();

            // Each condition is disabled when its parameter is NULL. Text filters compare with
            // LOWER on both sides, so matching ignores case but otherwise needs the exact value.
            command.CommandText = """
                SELECT
                    Id,
                    CreatedAt,
                    Username,
                    FullName,
                    Module,
                    Action,
                    RecordId,
                    Details,
                    OldValues,
                    NewValues
                FROM AuditLogs
                WHERE
                    (
                        @FromDate IS NULL
                        OR CreatedAt >= @FromDate
                    )
                    AND
                    (
                        @ToDateExclusive IS NULL
                        OR CreatedAt < @ToDateExclusive
                    )
                    AND
                    (
                        @Username IS NULL
                        OR LOWER(Username) =
                            LOWER(@Username)
                    )
                    AND
                    (
                        @Module IS NULL
                        OR LOWER(Module) =
                            LOWER(@Module)
                    )
                    AND
                    (
                        @Action IS NULL
                        OR LOWER(Action) =
                            LOWER(@Action)
                    )
                ORDER BY Id DESC
                LIMIT @PageSize OFFSET @Offset;
                """;

            // The from date is cut to midnight, so every entry from the start of that day is
            // included.
            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.HasValue
                    ? fromDate.Value.Date.ToString(
                        "yyyy-MM-dd")
                    : DBNull.Value
            );

            // The to date becomes midnight of the following day and is compared with <. That makes
            // the to day inclusive: an entry at 23:59:59 on it still matches.
            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.HasValue
                    ? toDate.Value.Date.AddDays(1)
                        .ToString("yyyy-MM-dd")
                    : DBNull.Value
            );

            // Filter values are passed through untrimmed.
            command.Parameters.AddWithValue(
                "@Username",
                string.IsNullOrWhiteSpace(username)
                    ? DBNull.Value
                    : username
            );

            command.Parameters.AddWithValue(
                "@Module",
                string.IsNullOrWhiteSpace(module)
                    ? DBNull.Value
                    : module
            );

            command.Parameters.AddWithValue(
                "@Action",
                string.IsNullOrWhiteSpace(action)
                    ? DBNull.Value
                    : action
            );

            command.Parameters.AddWithValue(
                "@PageSize",
                pageSize
            );

            command.Parameters.AddWithValue(
                "@Offset",
                offset
            );

            using MySqlDataReader reader =
                command.ExecuteReader();

            // Every column is created as string, so callers get CreatedAt and Id as text rather
            // than typed values.
            DataTable table = new DataTable();

            for (
                int i = 0;
                i < reader.FieldCount;
                i++
            )
            {
                table.Columns.Add(
                    reader.GetName(i),
                    typeof(string)
                );
            }

            while (reader.Read())
            {
                DataRow row = table.NewRow();

                for (
                    int i = 0;
                    i < reader.FieldCount;
                    i++
                )
                {
                    // NULL becomes an empty string, so callers never see DBNull in this table.
                    row[i] = reader.IsDBNull(i)
                        ? ""
                        : (reader.GetValue(i)
                            .ToString() ?? "");
                }

                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// Counts the rows GetAuditLogs would return across all pages, using the same date rule and
        /// text matching. It has no paging arguments.
        /// </summary>
        public static int GetAuditLogsCount(
            DateTime? fromDate = null,
            DateTime? toDate = null,
            string? username = null,
            string? module = null,
            string? action = null)
        {
            if (
                fromDate.HasValue &&
                toDate.HasValue &&
                fromDate.Value.Date > toDate.Value.Date
            )
            {
                throw new ArgumentException(
                    "From Date cannot be later than To Date."
                );
            }

            using MySqlConnection connection =
                GetConnection();

            connection.Open();

            using MySqlCommand command =
                connection.CreateCommand();

            command.CommandText = """
                SELECT COUNT(*)
                FROM AuditLogs
                WHERE
                    (
                        @FromDate IS NULL
                        OR CreatedAt >= @FromDate
                    )
                    AND
                    (
                        @ToDateExclusive IS NULL
                        OR CreatedAt < @ToDateExclusive
                    )
                    AND
                    (
                        @Username IS NULL
                        OR LOWER(Username) =
                            LOWER(@Username)
                    )
                    AND
                    (
                        @Module IS NULL
                        OR LOWER(Module) =
                            LOWER(@Module)
                    )
                    AND
                    (
                        @Action IS NULL
                        OR LOWER(Action) =
                            LOWER(@Action)
                    );
                """;

            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.HasValue
                    ? fromDate.Value.Date.ToString(
                        "yyyy-MM-dd")
                    : DBNull.Value
            );

            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.HasValue
                    ? toDate.Value.Date.AddDays(1)
                        .ToString("yyyy-MM-dd")
                    : DBNull.Value
            );

            command.Parameters.AddWithValue(
                "@Username",
                string.IsNullOrWhiteSpace(username)
                    ? DBNull.Value
                    : username
            );

            command.Parameters.AddWithValue(
                "@Module",
                string.IsNullOrWhiteSpace(module)
                    ? DBNull.Value
                    : module
            );

            command.Parameters.AddWithValue(
                "@Action",
                string.IsNullOrWhiteSpace(action)
                    ? DBNull.Value
                    : action
            );

            // Convert.ToInt32 throws OverflowException if the count exceeds the int range.
            return Convert.ToInt32(
                command.ExecuteScalar()
            );
        }

        /// <summary>
        /// Returns FilterType and FilterValue rows listing the distinct non-blank usernames,
        /// modules and actions in the audit log. UNION removes duplicate rows. The final ORDER BY
        /// sorts the combined result, so rows come grouped as Action, Module, Username.
        /// </summary>
        public static DataTable GetAuditLogFilterOptions()
        {
            using MySqlConnection connection =
                GetConnection();

            connection.Open();

            using MySqlCommand command =
                connection.CreateCommand();

            command.CommandText = """
                SELECT 'Username' AS FilterType,
                       Username AS FilterValue
                FROM AuditLogs
                WHERE Username IS NOT NULL
                  AND TRIM(Username) <> ''
                GROUP BY Username

                UNION

                SELECT 'Module', Module
                FROM AuditLogs
                WHERE Module IS NOT NULL
                  AND TRIM(Module) <> ''
                GROUP BY Module

                UNION

                SELECT 'Action', Action
                FROM AuditLogs
                WHERE Action IS NOT NULL
                  AND TRIM(Action) <> ''
                GROUP BY Action

                ORDER BY FilterType, FilterValue;
                """;

            using MySqlDataReader reader =
                command.ExecuteReader();

            DataTable table = new DataTable();
            table.Load(reader);

            return table;
        }
    /// <summary>
    /// Inserts a customer marked active and returns its new Id. The INSERT produces no result set,
    /// so ExecuteScalar reads the value from the SELECT that follows it. LAST_INSERT_ID is scoped
    /// to the connection, so inserts made by other sessions at the same moment do not affect it.
    /// </summary>
    public static int AddCustomer(
    string name,
    string phone,
    string email,
    string address,
    string notes)
{
    // Name is the only required field; it is trimmed before storing.
    if (string.IsNullOrWhiteSpace(name))
    {
        throw new ArgumentException(
            "Customer name is required.");
    }

    using MySqlConnection connection =
        GetConnection();

    connection.Open();

    using MySqlCommand command =
        connection.CreateCommand();

    command.CommandText = @"
INSERT INTO Customers
(
    Name,
    Phone,
    Email,
    Address,
    Notes,
    IsActive
)
VALUES
(
    @Name,
    @Phone,
    @Email,
    @Address,
    @Notes,
    1
);

SELECT LAST_INSERT_ID();";

    command.Parameters.AddWithValue(
        "@Name",
        name.Trim());

    // Null, empty or whitespace optional fields are stored as NULL; other values are trimmed.
    command.Parameters.AddWithValue(
        "@Phone",
        string.IsNullOrWhiteSpace(phone)
            ? DBNull.Value
            : phone.Trim());

    command.Parameters.AddWithValue(
        "@Email",
        string.IsNullOrWhiteSpace(email)
            ? DBNull.Value
            : email.Trim());

    command.Parameters.AddWithValue(
        "@Address",
        string.IsNullOrWhiteSpace(address)
            ? DBNull.Value
            : address.Trim());

    command.Parameters.AddWithValue(
        "@Notes",
        string.IsNullOrWhiteSpace(notes)
            ? DBNull.Value
            : notes.Trim());

    // The id comes back as a 64-bit value. It is narrowed to int and would throw OverflowException
    // past the int range.
    return Convert.ToInt32(
        Convert.ToInt64(
            command.ExecuteScalar()));
}
/// <summary>
/// Lists active customers by name. Rows removed by DeleteOrMergeCustomer are deleted outright, so
/// they are absent here in any case.
/// </summary>
public static DataTable GetCustomers()
{
    using MySqlConnection connection =
        GetConnection();

    connection.Open();

    using MySqlCommand command =
        connection.CreateCommand();

    command.CommandText = @"
SELECT
    Id,
    Name,
    Phone,
    Email,
    Address,
    Notes
FROM Customers
WHERE IsActive = 1
ORDER BY Name;";

    using MySqlDataReader reader =
        command.ExecuteReader();

    DataTable table = new DataTable();
    table.Load(reader);

    return table;
}
        /// <summary>
        /// Admin-only. With no destination, it deletes a customer that has no credit sales,
        /// deposits or repayments. With a destination, it moves the source's credit sales and
        /// deposits to the destination and deletes the source. Either way the change and its audit
        /// entry run in one transaction. It returns the number of credit sales moved, which is 0
        /// for a plain delete.
        /// </summary>
        public static int DeleteOrMergeCustomer(
            int sourceCustomerId,
            int? destinationCustomerId)
        {
            if (!UserSession.IsLoggedIn ||
                !UserSession.IsAdmin)
            {
                throw new UnauthorizedAccessException(
                    "Only administrators can delete or merge customers.");
            }

            // Example: source 5 with destination 5, or source 0, is rejected. Source 5 with no
            // destination, or with destination 9, passes.
            if (
                sourceCustomerId <= 0 ||
                (
                    destinationCustomerId.HasValue &&
                    (
                        destinationCustomerId.Value <= 0 ||
                        destinationCustomerId.Value ==
                            sourceCustomerId
                    )
                )
            )
            {
                throw new ArgumentException(
                    "Select valid, different customer accounts.");
            }

            using MySqlConnection connection =
                GetConnection();

            connection.Open();

            using MySqlTransaction transaction =
                connection.BeginTransaction();

            // Local helper that captures the connection, the transaction and sourceCustomerId. It
            // binds only @SourceId, so every query passed to it must use just that parameter.
            int CountRecords(string sql)
            {
                using MySqlCommand command =
                    connection.CreateCommand();

                command.Transaction = transaction;
                command.CommandText = sql;
                command.Parameters.AddWithValue(
                    "@SourceId",
                    sourceCustomerId);

                return Convert.ToInt32(
                    command.ExecuteScalar());
            }

            try
            {
                // These are filled while the rows are locked and are used only in the audit text.
                string sourceName = "";
string sourcePhone = "";
string destinationName = "";

// Both customer rows are locked in ascending Id order. A merge of 9 into 4 running at the same
// time as a merge of 4 into 9 therefore both lock 4 first, so the second waits instead of the two
// deadlocking.
int[] lockOrder = destinationCustomerId.HasValue
    ? new[]
    {
        sourceCustomerId,
        destinationCustomerId.Value
    }
    : new[]
    {
        sourceCustomerId
    };

Array.Sort(lockOrder);

foreach (int customerId in lockOrder)
{
    using MySqlCommand lockCommand =
        connection.CreateCommand();

    lockCommand.Transaction = transaction;
    lockCommand.CommandText = @"
SELECT Name, COALESCE(Phone, ''), IsActive
FROM Customers
WHERE Id = @Id
FOR UPDATE;";

    lockCommand.Parameters.AddWithValue(
        "@Id",
        customerId);

    using MySqlDataReader reader =
        lockCommand.ExecuteReader();

    // A missing row and an inactive row (IsActive other than 1) fail the same way. Each reader is
    // disposed at the end of its loop pass, before the next command runs on the same connection,
    // because a connection allows only one open reader.
    if (!reader.Read() ||
        Convert.ToInt32(reader[2]) != 1)
    {
        throw new InvalidOperationException(
            "A customer account no longer exists or is inactive. " +
            "Refresh Credit Accounts and try again.");
    }

    // Column 1 is COALESCE(Phone, ''), so a NULL phone is recorded as an empty string.
    if (customerId == sourceCustomerId)
    {
        sourceName =
            Convert.ToString(reader[0]) ?? "";

        sourcePhone =
            Convert.ToString(reader[1]) ?? "";
    }
    else
    {
        destinationName =
            Convert.ToString(reader[0]) ?? "";
    }
}

int creditSaleCount = 0;

// FOR UPDATE locks the source's credit sale rows until commit. Reading them also counts them, and
// the later UPDATE is checked against that count.
using (MySqlCommand creditSaleCommand =
           connection.CreateCommand())
{
    creditSaleCommand.Transaction = transaction;
    creditSaleCommand.CommandText = @"
SELECT Id
FROM CreditSales
WHERE CustomerId = @SourceId
ORDER BY Id
FOR UPDATE;";

    creditSaleCommand.Parameters.AddWithValue(
        "@SourceId",
        sourceCustomerId);

    using MySqlDataReader reader =
        creditSaleCommand.ExecuteReader();

    while (reader.Read())
    {
        creditSaleCount++;
    }
}

// Deposits and repayments are counted with plain SELECTs, without FOR UPDATE.
int depositCount =
    CountRecords(@"SELECT COUNT(*)
FROM CustomerDeposits
WHERE CustomerId = @SourceId;");

// Repayments are found through the source's credit sales. This includes sales whose parent sale is
// cancelled, because this query does not join Sales.
int paymentCount =
    CountRecords(@"SELECT COUNT(*)
FROM CreditPayments cp
INNER JOIN CreditSales cs
    ON cs.Id = cp.CreditSaleId
WHERE cs.CustomerId = @SourceId;");

// Taken together, the checks below mean a plain delete needs zero deposits, repayments and credit
// sales. A merge is blocked only by repayments.
if (depositCount > 0 &&
    !destinationCustomerId.HasValue)
{
    throw new InvalidOperationException(
        "This customer has deposit accounts. Merge into the correct customer account instead.");
}

if (paymentCount > 0)
{
    throw new InvalidOperationException(
        "This customer has subsequent credit repayments. Automatic merging is not permitted.");
}

if (!destinationCustomerId.HasValue &&
    creditSaleCount > 0)
{
    throw new InvalidOperationException(
        "This customer has credit sales. Merge the account into the correct customer instead.");
}

// ExecuteNonQuery returns the affected row count. Because the destination differs from the source,
// every matched row changes CustomerId.
if (destinationCustomerId.HasValue)
{
    using MySqlCommand transferSaleCommand =
        connection.CreateCommand();

    transferSaleCommand.Transaction = transaction;
    transferSaleCommand.CommandText = @"
UPDATE CreditSales
SET CustomerId = @DestinationId
WHERE CustomerId = @SourceId;";

    transferSaleCommand.Parameters.AddWithValue(
        "@DestinationId",
        destinationCustomerId.Value);

    transferSaleCommand.Parameters.AddWithValue(
        "@SourceId",
        sourceCustomerId);

    int transferredSales =
        transferSaleCommand.ExecuteNonQuery();

    // Any mismatch throws, and the catch below rolls back everything done so far.
    if (transferredSales != creditSaleCount)
    {
        throw new InvalidOperationException(
            "Not all credit sales could be transferred.");
    }
}

// Deposits are moved only when there are some, so a zero count never reaches the mismatch check.
if (destinationCustomerId.HasValue &&
    depositCount > 0)
{
    using MySqlCommand transferDepositCommand =
        connection.CreateCommand();

    transferDepositCommand.Transaction =
        transaction;

    transferDepositCommand.CommandText = @"
UPDATE CustomerDeposits
SET CustomerId = @DestinationId
WHERE CustomerId = @SourceId;";

    transferDepositCommand.Parameters.AddWithValue(
        "@DestinationId",
        destinationCustomerId.Value);

    transferDepositCommand.Parameters.AddWithValue(
        "@SourceId",
        sourceCustomerId);

    int transferredDeposits =
        transferDepositCommand.ExecuteNonQuery();

    if (transferredDeposits != depositCount)
    {
        throw new InvalidOperationException(
            "Not all customer deposit accounts could be transferred.");
    }
}

// The source row is locked and was confirmed active above, so anything other than exactly one
// deleted row is treated as a failure.
using (MySqlCommand deleteCommand =
           connection.CreateCommand())
{
    deleteCommand.Transaction = transaction;
    deleteCommand.CommandText = @"
DELETE FROM Customers
WHERE Id = @SourceId;";

    deleteCommand.Parameters.AddWithValue(
        "@SourceId",
        sourceCustomerId);

    int deleted =
        deleteCommand.ExecuteNonQuery();

    if (deleted != 1)
    {
        throw new InvalidOperationException(
            "Customer deletion could not be completed.");
    }
}

// The audit row uses this connection and transaction, so it commits or rolls back with the merge
// or delete. If RecordAuditLog throws, for example because the session has no user id or username,
// the whole operation is undone.
RecordAuditLog(
    "Credit Accounts",
    destinationCustomerId.HasValue
        ? "Customer Merged"
        : "Customer Deleted",
    sourceCustomerId.ToString(),
    destinationCustomerId.HasValue
        ? $"Merged customer {sourceCustomerId} into " +
          $"customer {destinationCustomerId.Value}."
        : $"Deleted unused customer {sourceCustomerId}.",
    oldValues:
        $"Source ID: {sourceCustomerId}\r\n" +
        $"Name: {sourceName}\r\n" +
        $"Phone: {sourcePhone}",
    newValues:
        destinationCustomerId.HasValue
            ? $"Destination ID: {destinationCustomerId.Value}\r\n" +
              $"Destination Name: {destinationName}\r\n" +
              $"Transferred Credit Sales: {creditSaleCount}\r\n" +
              $"Transferred Deposit Accounts: {depositCount}"
            : "Unused customer account deleted.",
    existingConnection: connection,
    existingTransaction: transaction);

// Commit happens only after every check, move, delete and audit write has succeeded.
transaction.Commit();

return creditSaleCount;
            }
            catch
            {
                // An error during rollback is swallowed so that throw re-raises the original
                // exception rather than the rollback error.
                try
                {
                    transaction.Rollback();
                }
                catch (Exception)
                {
                }

                throw;
            }
        }
/// <summary>
/// Returns one row per active customer with an outstanding balance. The balance is the sum of
/// (CreditAmount − InitialPayment) over credit sales whose sale is not cancelled, minus payments on
/// those same sales. Payments come from a correlated subquery rather than the LEFT JOIN, so each
/// payment is subtracted once however many credit sale rows the join produces. Example: sales of
/// 500 with 100 paid up front and 300 with 0 give 700; payments of 250 leave 450. A customer with
/// no sales gets 0.
/// </summary>
public static DataTable GetCustomerCreditAccounts()
{
    using MySqlConnection connection =
        GetConnection();

    connection.Open();

    using MySqlCommand command =
        connection.CreateCommand();

    command.CommandText = @"
SELECT
    c.Id AS CustomerId,
    c.Name,
    c.Phone,

    COALESCE(
        SUM(cs.CreditAmount - cs.InitialPayment),
        0
    )
    -
    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp

            INNER JOIN CreditSales cs2
                ON cs2.Id = cp.CreditSaleId

            INNER JOIN Sales s2
                ON s2.Id = cs2.SaleId

            WHERE cs2.CustomerId = c.Id
              AND s2.IsCancelled = 0
        ),
        0
    ) AS OutstandingBalance

FROM Customers c

LEFT JOIN
(
    SELECT
        cs.Id,
        cs.CustomerId,
        cs.CreditAmount,
        cs.InitialPayment
    FROM CreditSales cs

    INNER JOIN Sales s
        ON s.Id = cs.SaleId

    WHERE s.IsCancelled = 0
) cs
    ON cs.CustomerId = c.Id

WHERE c.IsActive = 1

GROUP BY
    c.Id,
    c.Name,
    c.Phone

ORDER BY c.Name;";
    using MySqlDataReader reader =
        command.ExecuteReader();

    DataTable table = new DataTable();
    table.Load(reader);

    return table;
}

/// <summary>
/// Lists a customer's credit sales whose parent sale is not cancelled, oldest first. Each row shows
/// the payments received so far and the balance still owed. An unknown or inactive customer id
/// yields an empty or unfiltered list, because this query does not check the Customers table.
/// </summary>
public static DataTable GetCustomerCreditSales(int customerId)
{
    using MySqlConnection connection =
        GetConnection();

    connection.Open();

    using MySqlCommand command =
        connection.CreateCommand();

    // The payment subquery is repeated for both columns. Example: CreditAmount 1000,
    // InitialPayment 200 and payments of 300 give PaymentsReceived 300 and OutstandingBalance 500.
    command.CommandText = @"
SELECT
    cs.Id AS CreditSaleId,
    s.Id AS SaleId,
    s.SaleNumber,
    s.SaleDate,
    s.TotalAmount,
    cs.CreditAmount,
    cs.InitialPayment,

    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            WHERE cp.CreditSaleId = cs.Id
        ),
        0
    ) AS PaymentsReceived,

    (cs.CreditAmount - cs.InitialPayment)
    -
    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            WHERE cp.CreditSaleId = cs.Id
        ),
        0
    ) AS OutstandingBalance

FROM CreditSales cs

INNER JOIN Sales s
    ON s.Id = cs.SaleId

WHERE cs.CustomerId = @CustomerId
  AND s.IsCancelled = 0

ORDER BY
    s.SaleDate,
    s.Id;";

    command.Parameters.AddWithValue(
        "@CustomerId",
        customerId
    );

    using MySqlDataReader reader =
        command.ExecuteReader();

    DataTable table = new DataTable();
    table.Load(reader);

    return table;
}
}
}
