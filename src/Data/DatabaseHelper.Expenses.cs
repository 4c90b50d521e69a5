/*
 * Holds the database calls for pending jobs, other income and expenses; each method opens its own
 * connection from GetConnection and disposes it on return. Reads give back a count, a flag or a
 * DataTable filled from a reader. The transactional writes change one row, call RecordAuditLog
 * with the same connection and transaction, and commit only after that returns. On any exception
 * they roll back, ignore a failed rollback and rethrow the first error. Session and input checks
 * appear in the pending-job delete and in the income record and void methods.
 */
using MySqlConnector;
using System;
using System.Data;
using static DalleTra.Data.DatabaseHelper;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Permanently deletes a pending job.
        /// </summary>
        public static void DeletePendingJob(int jobId, string reason)
        {
            // Both checks run before any connection opens, so a refused caller never reaches the
            // database. This method reports refusal with UnauthorizedAccessException, while
            // VoidOtherIncome uses InvalidOperationException, so a caller catching one type will
            // not catch the other.
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                throw new UnauthorizedAccessException(
                    "Only administrators can delete pending jobs.");
            }

            // Zero or negative ids are refused before any query is sent.
            if (jobId <= 0)
            {
                throw new ArgumentException("Select a valid pending job.");
            }

            // Null becomes empty and surrounding spaces are removed before the length test, so a
            // reason made only of spaces counts as missing, and the 500 limit applies to the
            // trimmed text.
            reason = (reason ?? "").Trim();

            if (reason.Length == 0 || reason.Length > 500)
            {
                throw new ArgumentException(
                    "Enter a deletion reason (maximum 500 characters).");
            }

            // Using declarations dispose in reverse order, so the transaction below is disposed
            // before this connection when the method exits.
            using var conn = GetConnection();
            conn.Open();

            // The delete and its audit entry share this transaction; neither becomes permanent
            // until Commit.
            using var tx = conn.BeginTransaction();

            try
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = tx;

                cmd.CommandText = @"
DELETE FROM PendingJobs
WHERE Id = @JobId;";

                cmd.Parameters.AddWithValue("@JobId", jobId);

                // The row is matched on Id alone, so the count is 0 or 1; 0 means the job was
                // already removed or the id never existed.
                int affected = cmd.ExecuteNonQuery();

                // The throw stays inside the try, so the catch rolls back before the message
                // reaches the caller.
                if (affected != 1)
                {
                    throw new InvalidOperationException(
                        "This pending job no longer exists. " +
                        "Refresh the list before continuing.");
                }

                // Receives the same connection and transaction, and Commit comes only after it
                // returns, so an exception from the audit write also undoes the delete.
                RecordAuditLog(
                    "Pending Jobs",
                    "Deleted",
                    jobId.ToString(),
                    $"Pending job #{jobId} permanently deleted. " +
                    $"Reason: {reason}",
                    existingConnection: conn,
                    existingTransaction: tx);

                tx.Commit();
            }
            catch
            {
                // A failed rollback is swallowed so that the bare throw below rethrows the
                // exception that caused the failure, not the rollback error.
                try
                {
                    tx.Rollback();
                }
                catch
                {
                    // Preserve original exception.
                }

                throw;
            }
        }

        /// <summary>
        /// Returns the current number of pending jobs.
        /// </summary>
        public static int GetPendingJobCount()
        {
            // A caller without a session gets zero rather than an exception.
            if (!UserSession.IsLoggedIn)
            {
                return 0;
            }

            using var conn = GetConnection();
            conn.Open();

            using var cmd = new MySqlCommand(
                "SELECT COUNT(*) FROM PendingJobs",
                conn);

            // MySQL returns COUNT(*) as a 64-bit value; Convert.ToInt32 narrows it and would throw
            // OverflowException above int.MaxValue.
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// True when this database has the PendingJobs table; a SERVER from before the Pending Jobs
        /// upgrade has none, and the dashboard shortcut stays hidden there.
        /// </summary>
        public static bool PendingJobsTableExists()
        {
            // Unlike the count above, this runs with or without a logged-in session.
            using var conn = GetConnection();
            conn.Open();

            // DATABASE() limits the lookup to the connection's current schema, and the BASE TABLE
            // filter means a view named PendingJobs does not count.
            using var cmd = new MySqlCommand(
                @"SELECT COUNT(*)
FROM information_schema.TABLES
WHERE TABLE_SCHEMA = DATABASE()
  AND TABLE_NAME = 'PendingJobs'
  AND TABLE_TYPE = 'BASE TABLE';",
                conn);

            // Any nonzero count means the table is present.
            return Convert.ToInt64(cmd.ExecuteScalar()) != 0;
        }

        /// <summary>
        /// Records a non-appointment, non-product other income transaction.
        /// </summary>
        public static int RecordOtherIncome(
            DateTime incomeDate,
            string category,
            string description,
            decimal amount,
            string paymentMethod,
            string? reference,
            string? notes)
        {
            if (!UserSession.IsLoggedIn)
            {
                throw new InvalidOperationException(
                    "You must be logged in to record Other Income.");
            }

            // Each text input is null-coalesced and trimmed before validation, so the limits below
            // measure trimmed text. Reference and notes, although declared nullable, are never
            // null after these lines.
            category = (category ?? "").Trim();
            description = (description ?? "").Trim();
            paymentMethod = (paymentMethod ?? "").Trim();
            reference = (reference ?? "").Trim();
            notes = (notes ?? "").Trim();

            if (category.Length == 0 || category.Length > 100)
            {
                throw new ArgumentException(
                    "Enter an income category (maximum 100 characters).");
            }

            if (description.Length == 0 || description.Length > 500)
            {
                throw new ArgumentException(
                    "Enter a description (maximum 500 characters).");
            }

            // Rejects zero, negatives, more than two decimal places and anything above the largest
            // 16-digit amount with two decimals. Example: 12.345 rounds to 12.35, differs from
            // itself and is refused; 12.30 equals its rounding and passes.
            if (amount <= 0 || amount != decimal.Round(amount, 2) ||
                amount > 9999999999999999.99m)
            {
                throw new ArgumentException(
                    "Enter a valid positive amount with up to two decimal places.");
            }

            if (reference.Length > 255 || notes.Length > 1000)
            {
                throw new ArgumentException(
                    "The reference or notes exceed the allowed length.");
            }

            // The comparison is ordinal and case-sensitive, so "cash" or "Mobile money" is
            // refused. Only these five exact strings can be stored.
            if (paymentMethod != "Cash" &&
                paymentMethod != "Mobile Money" &&
                paymentMethod != "Card" &&
                paymentMethod != "Bank Transfer" &&
                paymentMethod != "Other")
            {
                throw new ArgumentException(
                    "Select a valid payment method.");
            }

            using var conn = GetConnection();
            conn.Open();

            // The insert, the id read and the audit entry all belong to this one transaction.
            using var tx = conn.BeginTransaction();

            try
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = tx;

                cmd.CommandText = @"
INSERT INTO OtherIncome
(
    IncomeDate,
    Category,
    Description,
    Amount,
    PaymentMethod,
    Reference,
    Notes,
    RecordedByUserId
)
VALUES
(
    @IncomeDate,
    @Category,
    @Description,
    @Amount,
    @PaymentMethod,
    @Reference,
    @Notes,
    @RecordedByUserId
);";

                // The date goes in as a DateTime with its time part, not as formatted text like
                // the expense methods use.
                cmd.Parameters.AddWithValue("@IncomeDate", incomeDate);
                cmd.Parameters.AddWithValue("@Category", category);
                cmd.Parameters.AddWithValue("@Description", description);
                cmd.Parameters.AddWithValue("@Amount", amount);
                cmd.Parameters.AddWithValue("@PaymentMethod", paymentMethod);
                // An empty reference is stored as NULL, but empty notes are stored as an empty
                // string. GetOtherIncomeHistory's LIKE on Reference is never true for a NULL row,
                // so such rows can match a search only through category or description.
                cmd.Parameters.AddWithValue(
                    "@Reference",
                    reference.Length == 0
                        ? DBNull.Value
                        : reference);
                cmd.Parameters.AddWithValue("@Notes", notes);
                cmd.Parameters.AddWithValue(
                    "@RecordedByUserId",
                    UserSession.CurrentUserId);

                cmd.ExecuteNonQuery();

                // LastInsertedId is the auto-increment id from this insert, as a long. The checked
                // cast throws OverflowException for an id beyond int range, and the catch then
                // rolls the insert back.
                int incomeId = checked((int)cmd.LastInsertedId);

                // The logged values are the trimmed inputs, so an empty reference appears as
                // "Reference: " with nothing after it.
                RecordAuditLog(
                    "Other Income",
                    "Income Recorded",
                    incomeId.ToString(),
                    $"Recorded Other Income: {description}",
                    newValues:
                        $"Income Date: {incomeDate:yyyy-MM-dd HH:mm:ss}\r\n" +
                        $"Category: {category}\r\n" +
                        $"Description: {description}\r\n" +
                        $"Amount: {amount:N2}\r\n" +
                        $"Payment Method: {paymentMethod}\r\n" +
                        $"Reference: {reference}\r\n" +
                        $"Notes: {notes}",
                    existingConnection: conn,
                    existingTransaction: tx);

                tx.Commit();
                // The id is returned only after Commit, so the caller never receives the id of a
                // row that was rolled back.
                return incomeId;
            }
            catch
            {
                try
                {
                    tx.Rollback();
                }
                catch
                {
                    // Preserve original exception.
                }

                throw;
            }
        }

        /// <summary>
        /// Returns other income rows, voided ones included, with the names of the users who
        /// recorded and voided them, newest first. A filter left at its default is skipped by the
        /// SQL's IS NULL or empty-string test.
        /// </summary>
        public static DataTable GetOtherIncomeHistory(
            DateTime? fromDate = null,
            DateTime? toDate = null,
            string searchText = "")
        {
            // Only the date parts are compared, so a From and a To on the same day pass whatever
            // their times.
            if (fromDate.HasValue &&
                toDate.HasValue &&
                fromDate.Value.Date > toDate.Value.Date)
            {
                throw new ArgumentException(
                    "The From date cannot be later than the To date.");
            }

            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            // The LEFT JOINs keep rows whose user ids match no Users row, leaving RecordedBy or
            // VoidedBy null. Status is worked out from IsVoided. The search text sits between %
            // signs, so a % or _ typed by the user also acts as a LIKE wildcard. Sorting on Id
            // after IncomeDate gives entries with equal timestamps a fixed order.
            cmd.CommandText = @"
SELECT
    oi.Id,
    oi.IncomeDate,
    oi.Category,
    oi.Description,
    oi.Amount,
    oi.PaymentMethod,
    oi.Reference,
    oi.Notes,
    u.FullName AS RecordedBy,
    oi.CreatedAt,
    oi.IsVoided,

    CASE
        WHEN oi.IsVoided = 1 THEN 'Voided'
        ELSE 'Active'
    END AS Status,

    oi.VoidedAt,
    vu.FullName AS VoidedBy,
    oi.VoidReason

FROM OtherIncome oi

LEFT JOIN Users u
    ON u.Id = oi.RecordedByUserId

LEFT JOIN Users vu
    ON vu.Id = oi.VoidedByUserId

WHERE
    (@FromDate IS NULL
        OR oi.IncomeDate >= @FromDate)

    AND

    (@ToDateExclusive IS NULL
        OR oi.IncomeDate < @ToDateExclusive)

    AND

    (
        @SearchText = ''
        OR oi.Category LIKE CONCAT('%', @SearchText, '%')
        OR oi.Description LIKE CONCAT('%', @SearchText, '%')
        OR oi.Reference LIKE CONCAT('%', @SearchText, '%')
    )

ORDER BY oi.IncomeDate DESC, oi.Id DESC;";

            // Cut to midnight, so a From value with a time still includes earlier entries on that
            // day.
            cmd.Parameters.AddWithValue(
                "@FromDate",
                fromDate.HasValue
                    ? fromDate.Value.Date
                    : DBNull.Value);

            // The upper bound is midnight starting the next day and is compared with <, so every
            // time on the To day is included. Example: a To value at 14:30 becomes 00:00 of the
            // following day, so an entry at 23:59 on the To day still matches.
            cmd.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.HasValue
                    ? toDate.Value.Date.AddDays(1)
                    : DBNull.Value);

            // A null or whitespace search becomes empty, which the SQL treats as no filter.
            cmd.Parameters.AddWithValue(
                "@SearchText",
                searchText?.Trim() ?? "");

            // DataTable.Load reads the whole result, so the table stays usable after the reader
            // and connection are disposed on return.
            using var reader = cmd.ExecuteReader();
            var dt = new DataTable();
            dt.Load(reader);

            return dt;
        }

        /// <summary>
        /// Voids an Other Income transaction after administrator confirmation.
        /// Voided records remain for audit trail and financial reporting.
        /// </summary>
        public static void VoidOtherIncome(int incomeId, string reason)
        {
            // Same admin gate as DeletePendingJob, but it throws InvalidOperationException.
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                throw new InvalidOperationException(
                    "Only an administrator can void Other Income.");
            }

            if (incomeId <= 0)
            {
                throw new ArgumentException(
                    "Select a valid Other Income transaction.");
            }

            // The reason is trimmed before the length test, as in DeletePendingJob.
            reason = (reason ?? string.Empty).Trim();

            if (reason.Length == 0 || reason.Length > 500)
            {
                throw new ArgumentException(
                    "A void reason is required (maximum 500 characters).");
            }

            using var conn = GetConnection();
            conn.Open();

            using var tx = conn.BeginTransaction();

            try
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = tx;

                // The IsVoided = 0 condition means a row can be voided only once, because a second
                // attempt matches nothing. NOW(6) uses the server clock with microseconds, not the
                // client's time. The row stays in the table, so the history query still returns it
                // with Status Voided.
                cmd.CommandText = @"
UPDATE OtherIncome
SET
    IsVoided = 1,
    VoidedAt = NOW(6),
    VoidedByUserId = @UserId,
    VoidReason = @Reason
WHERE Id = @IncomeId
  AND IsVoided = 0;";

                // The voiding user comes from the session, not from a parameter.
                cmd.Parameters.AddWithValue("@UserId", UserSession.CurrentUserId);
                cmd.Parameters.AddWithValue("@Reason", reason);
                cmd.Parameters.AddWithValue("@IncomeId", incomeId);

                int affected = cmd.ExecuteNonQuery();

                // A count of zero covers both a missing id and an already voided row, which is why
                // the message names both cases.
                if (affected != 1)
                {
                    throw new InvalidOperationException(
                        "The selected Other Income transaction does not exist " +
                        "or has already been voided.");
                }

                // The old value can be the fixed text "Status: Active" because the UPDATE only
                // matched a row that was not yet voided.
                RecordAuditLog(
                    "Other Income",
                    "Income Voided",
                    incomeId.ToString(),
                    $"Other Income transaction #{incomeId} voided.",
                    oldValues: "Status: Active",
                    newValues: "Status: Voided\r\n" +
                               $"Reason: {reason}",
                    existingConnection: conn,
                    existingTransaction: tx);

                tx.Commit();
            }
            catch
            {
                try
                {
                    tx.Rollback();
                }
                catch
                {
                    // Preserve original exception.
                }

                throw;
            }
        }

        /// <summary>
        /// Runs with no transaction, no audit entry and no session check, and creates the category
        /// as active. A null name makes Trim throw after the connection has opened, and the using
        /// still disposes the connection.
        /// </summary>
        public static void AddExpenseCategory(string name)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            cmd.CommandText = @"
INSERT INTO ExpenseCategories
(
    Name,
    IsActive
)
VALUES
(
    @Name,
    1
);";

            cmd.Parameters.AddWithValue("@Name", name.Trim());

            cmd.ExecuteNonQuery();
        }

        public static DataTable GetExpenseCategories()
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            // Only active categories are listed, sorted by name. GetExpenses does not check
            // IsActive in its join, so expenses in inactive categories still appear there.
            cmd.CommandText = @"
SELECT
    Id,
    Name
FROM ExpenseCategories
WHERE IsActive = 1
ORDER BY Name;";

            using var reader = cmd.ExecuteReader();

            var dt = new DataTable();

            dt.Load(reader);

            return dt;
        }

        /// <summary>
        /// Records one expense and its audit entry in one transaction. It returns nothing, so a
        /// caller cannot learn the new id from this method.
        /// </summary>
        public static void AddExpense(
            DateTime expenseDate,
            int expenseCategoryId,
            string description,
            decimal amount,
            string? paymentMethod,
            string? notes)
        {
            using var conn = GetConnection();
            conn.Open();

            using var tx = conn.BeginTransaction();

            try
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = tx;

                // The INSERT and SELECT LAST_INSERT_ID() are sent as one batch, and the value
                // ExecuteScalar returns is the new id. LAST_INSERT_ID is kept per connection, so
                // inserts from other sessions do not change it.
                cmd.CommandText = @"
INSERT INTO Expenses
(
    ExpenseDate,
    ExpenseCategoryId,
    Description,
    Amount,
    PaymentMethod,
    Notes
)
VALUES
(
    @ExpenseDate,
    @ExpenseCategoryId,
    @Description,
    @Amount,
    @PaymentMethod,
    @Notes
);

SELECT LAST_INSERT_ID();";

                // The date is sent as text in this pattern, which drops any fraction of a second
                // before MySQL parses it.
                cmd.Parameters.AddWithValue(
                    "@ExpenseDate",
                    expenseDate.ToString("yyyy-MM-dd HH:mm:ss"));

                cmd.Parameters.AddWithValue(
                    "@ExpenseCategoryId",
                    expenseCategoryId);

                cmd.Parameters.AddWithValue(
                    "@Description",
                    description.Trim());

                cmd.Parameters.AddWithValue(
                    "@Amount",
                    amount);

                // A blank or whitespace-only method or note is stored as NULL. The (object) cast
                // lets the conditional mix DBNull and string.
                cmd.Parameters.AddWithValue(
                    "@PaymentMethod",
                    string.IsNullOrWhiteSpace(paymentMethod)
                        ? (object)DBNull.Value
                        : paymentMethod.Trim());

                cmd.Parameters.AddWithValue(
                    "@Notes",
                    string.IsNullOrWhiteSpace(notes)
                        ? (object)DBNull.Value
                        : notes.Trim());

                long newExpenseId =
                    Convert.ToInt64(cmd.ExecuteScalar());

                // Because of ?., only a null argument is logged as "(None)"; a whitespace-only
                // argument is logged as an empty string after Trim.
                RecordAuditLog(
                    "Expenses",
                    "Expense Created",
                    newExpenseId.ToString(),
                    $"Recorded expense: {description.Trim()}",
                    newValues:
                        $"Expense Date: {expenseDate:yyyy-MM-dd HH:mm:ss}\r\n" +
                        $"Category ID: {expenseCategoryId}\r\n" +
                        $"Description: {description.Trim()}\r\n" +
                        $"Amount: {amount:N2}\r\n" +
                        $"Payment Method: {paymentMethod?.Trim() ?? "(None)"}\r\n" +
                        $"Notes: {notes?.Trim() ?? "(None)"}",
                    existingConnection: conn,
                    existingTransaction: tx);

                tx.Commit();
            }
            catch
            {
                try
                {
                    tx.Rollback();
                }
                catch
                {
                    // ignore rollback exceptions
                }

                throw;
            }
        }

        /// <summary>
        /// Overwrites every editable field of one expense and logs the old and new values. The
        /// read, the update and the log share one transaction, so the log matches what is
        /// committed.
        /// </summary>
        public static void UpdateExpense(
            int expenseId,
            DateTime expenseDate,
            int expenseCategoryId,
            string description,
            decimal amount,
            string? paymentMethod,
            string? notes)
        {
            using var conn = GetConnection();
            conn.Open();

            using var tx = conn.BeginTransaction();

            try
            {
                // ----------------------------------------------------------
                // STEP 1:
                // Retrieve BEFORE values
                // ----------------------------------------------------------

                string oldExpenseDate;
                int oldCategoryId;
                string oldDescription;
                decimal oldAmount;
                string oldPaymentMethod;
                string oldNotes;

                // The read runs on the same transaction, so the before values come from the
                // transaction that then writes. The reader is scoped to this block and disposed
                // before the UPDATE, because MySqlConnector will not run another command on a
                // connection while a reader is still open.
                using (var readCmd = conn.CreateCommand())
                {
                    readCmd.Transaction = tx;

                    readCmd.CommandText = @"
SELECT
    ExpenseDate,
    ExpenseCategoryId,
    Description,
    Amount,
    PaymentMethod,
    Notes
FROM Expenses
WHERE Id = @ExpenseId;";

                    readCmd.Parameters.AddWithValue(
                        "@ExpenseId",
                        expenseId);

                    using var reader = readCmd.ExecuteReader();

                    // With no row there is nothing to update; the throw rolls back a transaction
                    // that has changed nothing.
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            $"Expense with ID {expenseId} was not found.");
                    }

                    // Convert.ToString on a date value uses the current culture, so the before
                    // date in the log may be laid out differently from the after date's fixed
                    // pattern.
                    oldExpenseDate =
                        Convert.ToString(reader["ExpenseDate"]) ?? "";

                    oldCategoryId =
                        Convert.ToInt32(reader["ExpenseCategoryId"]);

                    oldDescription =
                        Convert.ToString(reader["Description"]) ?? "";

                    oldAmount =
                        Convert.ToDecimal(reader["Amount"]);

                    // A NULL column becomes "(None)", matching how blank inputs are shown in the
                    // after text.
                    oldPaymentMethod =
                        reader["PaymentMethod"] != DBNull.Value
                            ? Convert.ToString(
                                reader["PaymentMethod"]) ?? "(None)"
                            : "(None)";

                    oldNotes =
                        reader["Notes"] != DBNull.Value
                            ? Convert.ToString(
                                reader["Notes"]) ?? "(None)"
                            : "(None)";
                }

                // ----------------------------------------------------------
                // STEP 2:
                // Update Expense
                // ----------------------------------------------------------

                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = tx;

                    cmd.CommandText = @"
UPDATE Expenses
SET
    ExpenseDate = @ExpenseDate,
    ExpenseCategoryId = @ExpenseCategoryId,
    Description = @Description,
    Amount = @Amount,
    PaymentMethod = @PaymentMethod,
    Notes = @Notes
WHERE Id = @ExpenseId;";

                    cmd.Parameters.AddWithValue(
                        "@ExpenseId",
                        expenseId);

                    cmd.Parameters.AddWithValue(
                        "@ExpenseDate",
                        expenseDate.ToString("yyyy-MM-dd HH:mm:ss"));

                    cmd.Parameters.AddWithValue(
                        "@ExpenseCategoryId",
                        expenseCategoryId);

                    cmd.Parameters.AddWithValue(
                        "@Description",
                        description.Trim());

                    cmd.Parameters.AddWithValue(
                        "@Amount",
                        amount);

                    cmd.Parameters.AddWithValue(
                        "@PaymentMethod",
                        string.IsNullOrWhiteSpace(paymentMethod)
                            ? (object)DBNull.Value
                            : paymentMethod.Trim());

                    cmd.Parameters.AddWithValue(
                        "@Notes",
                        string.IsNullOrWhiteSpace(notes)
                            ? (object)DBNull.Value
                            : notes.Trim());

                    // The row was just read in this transaction; any count other than one aborts
                    // and rolls back the whole edit.
                    int affected = cmd.ExecuteNonQuery();

                    if (affected != 1)
                    {
                        throw new InvalidOperationException(
                            "The expense update could not be completed.");
                    }
                }

                // ----------------------------------------------------------
                // STEP 3:
                // Build BEFORE and AFTER values
                // ----------------------------------------------------------

                string beforeData =
                    $"Expense Date: {oldExpenseDate}\r\n" +
                    $"Category ID: {oldCategoryId}\r\n" +
                    $"Description: {oldDescription}\r\n" +
                    $"Amount: {oldAmount:N2}\r\n" +
                    $"Payment Method: {oldPaymentMethod}\r\n" +
                    $"Notes: {oldNotes}";

                // Built with the same trimming and blank rules as the parameters, so the after
                // text shows what was written, with a blank method or note shown as "(None)".
                string afterData =
                    $"Expense Date: {expenseDate:yyyy-MM-dd HH:mm:ss}\r\n" +
                    $"Category ID: {expenseCategoryId}\r\n" +
                    $"Description: {description.Trim()}\r\n" +
                    $"Amount: {amount:N2}\r\n" +
                    $"Payment Method: {(string.IsNullOrWhiteSpace(paymentMethod) ? "(None)" : paymentMethod.Trim())}\r\n" +
                    $"Notes: {(string.IsNullOrWhiteSpace(notes) ? "(None)" : notes.Trim())}";

                RecordAuditLog(
                    "Expenses",
                    "Expense Updated",
                    expenseId.ToString(),
                    $"Updated expense: {description.Trim()}",
                    beforeData,
                    afterData,
                    existingConnection: conn,
                    existingTransaction: tx);

                tx.Commit();
            }
            catch
            {
                // Same rule as the longer catches above: a rollback failure is ignored and the
                // original exception propagates.
                try { tx.Rollback(); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Removes one expense row for good, first reading its values so the audit entry can show
        /// what was removed.
        /// </summary>
        public static void DeleteExpense(int expenseId)
        {
            using var conn = GetConnection();
            conn.Open();

            using var tx = conn.BeginTransaction();

            try
            {
                // ----------------------------------------------------------
                // STEP 1:
                // Retrieve BEFORE state for audit logging
                // ----------------------------------------------------------

                string oldExpenseDate;
                int oldCategoryId;
                string oldDescription;
                decimal oldAmount;
                string oldPaymentMethod;
                string oldNotes;

                // Same read as in UpdateExpense; the block closes the reader before the DELETE
                // runs on this connection.
                using (var readCmd = conn.CreateCommand())
                {
                    readCmd.Transaction = tx;

                    readCmd.CommandText = @"
SELECT
    ExpenseDate,
    ExpenseCategoryId,
    Description,
    Amount,
    PaymentMethod,
    Notes
FROM Expenses
WHERE Id = @ExpenseId;";

                    readCmd.Parameters.AddWithValue(
                        "@ExpenseId",
                        expenseId);

                    using var reader = readCmd.ExecuteReader();

                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            $"Expense with ID {expenseId} was not found.");
                    }

                    oldExpenseDate =
                        Convert.ToString(reader["ExpenseDate"]) ?? "";

                    oldCategoryId =
                        Convert.ToInt32(reader["ExpenseCategoryId"]);

                    oldDescription =
                        Convert.ToString(reader["Description"]) ?? "";

                    oldAmount =
                        Convert.ToDecimal(reader["Amount"]);

                    oldPaymentMethod =
                        reader["PaymentMethod"] != DBNull.Value
                            ? Convert.ToString(
                                  reader["PaymentMethod"]) ?? "(None)"
                            : "(None)";

                    oldNotes =
                        reader["Notes"] != DBNull.Value
                            ? Convert.ToString(
                                  reader["Notes"]) ?? "(None)"
                            : "(None)";
                }

                // ----------------------------------------------------------
                // STEP 2:
                // Delete Expense
                // ----------------------------------------------------------

                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = tx;

                    cmd.CommandText = @"
DELETE FROM Expenses
WHERE Id = @ExpenseId;";

                    cmd.Parameters.AddWithValue(
                        "@ExpenseId",
                        expenseId);

                    // One row is expected, because the read in this transaction found it;
                    // otherwise the delete is rolled back.
                    int affected = cmd.ExecuteNonQuery();

                    if (affected != 1)
                    {
                        throw new InvalidOperationException(
                            "The expense could not be deleted.");
                    }
                }

                // ----------------------------------------------------------
                // STEP 3:
                // Record Audit Log
                // ----------------------------------------------------------

                string beforeData =
                    $"Expense Date: {oldExpenseDate}\r\n" +
                    $"Category ID: {oldCategoryId}\r\n" +
                    $"Description: {oldDescription}\r\n" +
                    $"Amount: {oldAmount:N2}\r\n" +
                    $"Payment Method: {oldPaymentMethod}\r\n" +
                    $"Notes: {oldNotes}";

                // Only before values are logged. The after value is null because the row no longer
                // exists, and the summary uses the description read from the table because no new
                // one is supplied.
                RecordAuditLog(
                    "Expenses",
                    "Expense Deleted",
                    expenseId.ToString(),
                    $"Deleted expense: {oldDescription}",
                    beforeData,
                    null,
                    existingConnection: conn,
                    existingTransaction: tx);

                tx.Commit();
            }
            catch
            {
                // A rollback failure is ignored so the original exception is the one rethrown.
                try { tx.Rollback(); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Returns every expense with its category name, newest first. The INNER JOIN leaves out
        /// any expense whose category id has no matching category row.
        /// </summary>
        public static DataTable GetExpenses()
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            cmd.CommandText = @"
SELECT
    e.Id,
    e.ExpenseDate,
    e.ExpenseCategoryId,
    ec.Name AS Category,
    e.Description,
    e.Amount,
    e.PaymentMethod,
    e.Notes
FROM Expenses e

INNER JOIN ExpenseCategories ec
    ON ec.Id = e.ExpenseCategoryId

ORDER BY e.ExpenseDate DESC, e.Id DESC;";

            using var reader = cmd.ExecuteReader();

            var dt = new DataTable();

            dt.Load(reader);

            return dt;
        }

        /// <summary>
        /// Same columns and order as GetExpenses, limited to whole days from fromDate through
        /// toDate. Example: a toDate at 09:15 becomes midnight starting the next day, compared with
        /// &lt;, so that day's evening entries are included. A reversed range returns an empty
        /// table rather than an error.
        /// </summary>
        public static DataTable GetExpensesByDateRange(
            DateTime fromDate,
            DateTime toDate)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            cmd.CommandText = @"
SELECT
    e.Id,
    e.ExpenseDate,
    e.ExpenseCategoryId,
    ec.Name AS Category,
    e.Description,
    e.Amount,
    e.PaymentMethod,
    e.Notes
FROM Expenses e

INNER JOIN ExpenseCategories ec
    ON ec.Id = e.ExpenseCategoryId

WHERE e.ExpenseDate >= @FromDate
  AND e.ExpenseDate < @ToDateExclusive

ORDER BY e.ExpenseDate DESC, e.Id DESC;";

            // Sent as text in the same pattern AddExpense and UpdateExpense use for stored dates.
            cmd.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            cmd.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));

            using var reader = cmd.ExecuteReader();

            var dt = new DataTable();

            dt.Load(reader);

            return dt;
        }
    }
}
