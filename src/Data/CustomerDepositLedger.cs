/*
 * Keeps a ledger of customer deposits in MySQL, where a CustomerDeposits row holds no balance of
 * its own. The balance is always derived from the account's CustomerDepositTransactions rows:
 * Received adds, while Refund and AppliedToSale subtract. Create, Receive, Refund and the split
 * variants open their own connection and run in one ReadCommitted transaction that they commit or
 * roll back. The Apply and Restore methods instead work inside the caller's connection and
 * transaction and never commit. Writes to an existing account lock it with LockDeposit before
 * reading its balance or inserting, and each ledger row is paired with an audit row from
 * WriteAudit, so both land or vanish together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MySqlConnector;

namespace DalleTra.Data
{
    internal static class CustomerDepositLedger
    {
        /// <summary>
        /// Schema that TablesInstalled searches; the information_schema lookup is scoped to this
        /// name rather than to whatever database the connection uses.
        /// </summary>
        private const string SchemaName = "dalletra_lan_dev";

        /// <summary>
        /// Returns true only when both ledger tables exist as base tables in that schema.
        /// COUNT(DISTINCT TABLE_NAME) reaches 2 only if both names match, so a single table, or a
        /// view under either name, gives false. Connection failures are not caught, so they surface
        /// as exceptions rather than as false.
        /// </summary>
        internal static bool TablesInstalled()
        {
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText =
                @"SELECT COUNT(DISTINCT TABLE_NAME)
FROM information_schema.TABLES
WHERE TABLE_SCHEMA = @schema
  AND TABLE_TYPE = 'BASE TABLE'
  AND TABLE_NAME IN ('CustomerDeposits', 'CustomerDepositTransactions')";
            command.Parameters.AddWithValue("@schema", SchemaName);
            return Convert.ToInt32(command.ExecuteScalar(),
                CultureInfo.InvariantCulture) == 2;
        }

        /// <summary>
        /// Lists every deposit account, highest Id first, and computes the balance in SQL: Received
        /// adds, Refund and AppliedToSale subtract, and any other type counts as 0. For example,
        /// receipts of 100.00 and 50.00 and an application of 120.00 give 30.00. The LEFT JOIN
        /// keeps accounts that have no transactions; their SUM is NULL, and COALESCE turns it into
        /// 0. The inner JOIN to Customers leaves out any account whose customer row is missing.
        /// </summary>
        internal static DataTable GetAccounts()
        {
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText =
                @"SELECT d.Id, d.CustomerId, d.DepositNumber, c.Name AS Customer,
       c.Phone AS Phone, d.JobDescription AS Job,
       d.ExpectedDate AS ExpectedDate,
       CAST(COALESCE(SUM(CASE t.TransactionType
          WHEN 'Received' THEN t.Amount
          WHEN 'Refund' THEN -t.Amount
          WHEN 'AppliedToSale' THEN -t.Amount
          ELSE 0 END), 0) AS DECIMAL(18,2)) AS Balance,
       d.CreatedAt AS OpenedAt
FROM CustomerDeposits d
JOIN Customers c ON c.Id = d.CustomerId
LEFT JOIN CustomerDepositTransactions t ON t.DepositId = d.Id
GROUP BY d.Id, d.CustomerId, d.DepositNumber, c.Name, c.Phone,
         d.JobDescription, d.ExpectedDate, d.CreatedAt
ORDER BY d.Id DESC";
            using var reader = command.ExecuteReader();
            var table = new DataTable();
            table.Load(reader);
            return table;
        }

        /// <summary>
        /// Builds on GetAccounts, keeps only accounts with a positive balance and adds a Display
        /// text column for choosing an account. The loop runs from the last row down because
        /// RemoveAt shifts later rows up; walking forward would skip the row that follows each
        /// removed one.
        /// </summary>
        internal static DataTable GetAvailableAccounts()
        {
            var accounts = GetAccounts();
            accounts.Columns.Add("Display", typeof(string));
            for (int i = accounts.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = accounts.Rows[i];
                // Balance is never DBNull here because the query wraps the SUM in COALESCE, so a
                // zero-activity account reads as 0 and is removed below.
                decimal balance = Convert.ToDecimal(row["Balance"]);
                if (balance <= 0m)
                {
                    accounts.Rows.RemoveAt(i);
                    continue;
                }
                // Example: a balance of 30 renders as "Name - Job (DEP-…, available 30.00)". N2
                // uses the current culture, so the separators follow the machine's settings.
                row["Display"] =
                    $"{row["Customer"]} - {row["Job"]} " +
                    $"({row["DepositNumber"]}, available {balance:N2})";
            }
            return accounts;
        }

        /// <summary>
        /// Returns the deposit applications recorded against one sale, in insertion order.
        /// Credit-repayment applications never appear here, because ApplyToCreditRepayment writes
        /// them with a null SaleId.
        /// </summary>
        internal static DataTable GetApplicationsForSale(int saleId)
        {
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText =
                @"SELECT d.DepositNumber, d.JobDescription, t.Amount
FROM CustomerDepositTransactions t
JOIN CustomerDeposits d ON d.Id = t.DepositId
WHERE t.SaleId = @sale AND t.TransactionType = 'AppliedToSale'
ORDER BY t.Id";
            command.Parameters.AddWithValue("@sale", saleId);
            using var reader = command.ExecuteReader();
            var table = new DataTable();
            table.Load(reader);
            return table;
        }

        /// <summary>
        /// Returns one account's history, newest first. A Received row carrying a SaleId is
        /// labelled 'Restored (cancelled sale)'; in this class that covers both restore paths,
        /// since ordinary receipts are written without a SaleId. Nullable text columns come back as
        /// empty strings. The inner JOIN to Users leaves out any row whose UserId matches no user.
        /// </summary>
        internal static DataTable GetTransactions(int depositId)
        {
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText =
                @"SELECT t.CreatedAt AS Date,
       CASE WHEN t.TransactionType = 'Received' AND t.SaleId IS NOT NULL
            THEN 'Restored (cancelled sale)'
            ELSE t.TransactionType END AS Type,
       t.Amount, COALESCE(t.PaymentMethod, '') AS PaymentMethod,
       COALESCE(t.Reference, '') AS Reference,
       COALESCE(t.Notes, '') AS Notes,
       t.SaleId AS SaleId, t.OperationId,
       u.FullName AS RecordedBy
FROM CustomerDepositTransactions t
JOIN Users u ON u.Id = t.UserId
WHERE t.DepositId = @id
ORDER BY t.Id DESC";
            command.Parameters.AddWithValue("@id", depositId);
            using var reader = command.ExecuteReader();
            var table = new DataTable();
            table.Load(reader);
            return table;
        }

        /// <summary>
        /// Opens a new account and records its first payment in one transaction, then returns the
        /// new account Id. All argument checks run before a connection is opened, so invalid input
        /// never reaches the database. The customer row must exist with IsActive = 1 and is locked
        /// FOR UPDATE until commit.
        /// </summary>
        internal static int Create(
            int customerId,
            string? job,
            DateTime? expectedDate,
            decimal received,
            string paymentMethod,
            string? reference,
            string? notes,
            Guid operationId)
        {
            RequireUser();
            ValidateMoney(received);
            ValidatePayment(paymentMethod, reference, notes);
            // The job must be non-blank and at most 500 characters once trimmed, and the trimmed
            // text is what gets stored.
            if (customerId <= 0 || string.IsNullOrWhiteSpace(job) || job.Trim().Length > 500)
            {
                throw new ArgumentException(
                    "Choose a customer and enter a job description " +
                    "(up to 500 characters).");
            }

            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction(
                IsolationLevel.ReadCommitted);
            try
            {
                using (var existing = Command(
                    connection, transaction,
                    "SELECT Id FROM Customers WHERE Id = @id AND IsActive = 1 FOR UPDATE"))
                {
                    existing.Parameters.AddWithValue("@id", customerId);
                    if (existing.ExecuteScalar() == null)
                    {
                        throw new InvalidOperationException(
                            "The selected customer is unavailable.");
                    }
                }

                // Account number format: "DEP-", the UTC date as yyMMdd, a dash, then the first 12
                // hex digits of a new Guid in upper case, e.g. DEP-yyMMdd-3F2A9C0B1D4E. The suffix
                // comes from a Guid rather than a counter.
                string number = "DEP-" + DateTime.UtcNow.ToString(
                    "yyMMdd", CultureInfo.InvariantCulture) + "-" +
                    Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
                int depositId;
                // The INSERT and SELECT LAST_INSERT_ID() run as one batch on the same connection,
                // so ExecuteScalar returns the Id generated by this insert.
                using (var insert = Command(connection, transaction,
                    @"INSERT INTO CustomerDeposits
(DepositNumber, CustomerId, JobDescription, ExpectedDate, CreatedByUserId)
VALUES (@number, @customer, @job, @date, @user);
SELECT LAST_INSERT_ID();"))
                {
                    insert.Parameters.AddWithValue("@number", number);
                    insert.Parameters.AddWithValue("@customer", customerId);
                    insert.Parameters.AddWithValue("@job", job.Trim());
                    // Only the date part of expectedDate is kept; a null expectedDate becomes SQL
                    // NULL.
                    insert.Parameters.AddWithValue("@date", expectedDate is DateTime date
                        ? date.Date : DBNull.Value);
                    insert.Parameters.AddWithValue("@user", UserSession.CurrentUserId);
                    depositId = Convert.ToInt32(insert.ExecuteScalar(),
                        CultureInfo.InvariantCulture);
                }

                // The initial payment is an ordinary Received row with no SaleId, carrying the
                // caller's operationId.
                InsertTransaction(connection, transaction, depositId, "Received",
                    received, paymentMethod, reference, notes, null, operationId);
                WriteAudit(connection, transaction, "Create Deposit",
                    depositId, "New deposit account; initial payment recorded.");
                transaction.Commit();
                return depositId;
            }
            catch
            {
                // Any exception inside the try, including the customer check, undoes the account,
                // its first payment and its audit row together before being rethrown.
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Adds money to an existing account. LockDeposit throws for an unknown depositId, so
        /// nothing is written in that case. No balance check is made, because a receipt can only
        /// raise the balance.
        /// </summary>
        internal static void Receive(
            int depositId,
            decimal amount,
            string paymentMethod,
            string? reference,
            string? notes,
            Guid operationId)
        {
            RequireUser();
            ValidateMoney(amount);
            ValidatePayment(paymentMethod, reference, notes);
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction(
                IsolationLevel.ReadCommitted);
            try
            {
                LockDeposit(connection, transaction, depositId);
                InsertTransaction(connection, transaction, depositId, "Received",
                    amount, paymentMethod, reference, notes, null, operationId);
                WriteAudit(connection, transaction, "Receive Deposit", depositId,
                    "Additional deposit received.");
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Refunds are admin-only. The reason is mandatory and is stored as the transaction's
        /// Notes.
        /// </summary>
        internal static void Refund(
            int depositId,
            decimal amount,
            string paymentMethod,
            string? reference,
            string? reason,
            Guid operationId)
        {
            RequireUser();
            if (!UserSession.IsAdmin)
            {
                throw new UnauthorizedAccessException(
                    "Only an administrator may approve deposit refunds.");
            }
            ValidateMoney(amount);
            // The reason is passed in the notes slot, so the 500-character notes limit applies to
            // it.
            ValidatePayment(paymentMethod, reference, reason);
            if (string.IsNullOrWhiteSpace(reason))
            {
                throw new ArgumentException("Enter the reason for the refund.");
            }
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction(
                IsolationLevel.ReadCommitted);
            try
            {
                LockDeposit(connection, transaction, depositId);
                // The lock is taken before the balance is read, so two refunds on one account run
                // one after the other, and the second sees the first's row. Example: with a
                // balance of 80.00, a refund of 80.00 passes and one of 80.01 throws.
                decimal balance = GetBalanceLocked(connection, transaction, depositId);
                if (amount > balance)
                {
                    throw new InvalidOperationException(
                        "The refund exceeds the available deposit balance.");
                }

                InsertTransaction(connection, transaction, depositId, "Refund",
                    amount, paymentMethod, reference, reason, null, operationId);
                WriteAudit(connection, transaction, "Refund Deposit", depositId,
                    "Customer deposit refund recorded.");
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Spends deposit balance on a sale inside the caller's transaction, without committing or
        /// rolling back; a throw here leaves the caller to abandon the whole sale. The sale row
        /// must already be visible in that transaction and is locked FOR UPDATE. The AppliedToSale
        /// row carries the SaleId, which is how GetApplicationsForSale and
        /// RestoreAfterSaleCancellation find it later.
        /// </summary>
        internal static void ApplyToCompletedSale(
            MySqlConnection connection,
            MySqlTransaction tx,
            int depositId,
            int saleId,
            decimal amount,
            Guid operationId)
        {
            RequireUser();
            ValidateMoney(amount);
            if (saleId <= 0) throw new ArgumentOutOfRangeException(nameof(saleId));
            // The account is locked before its balance is read, so a concurrent spend on the same
            // account cannot pass the same balance check.
            LockDeposit(connection, tx, depositId);
            if (amount > GetBalanceLocked(connection, tx, depositId))
            {
                throw new InvalidOperationException(
                    "The sale exceeds the available deposit balance.");
            }
            using (var sale = Command(connection, tx, "SELECT Id FROM Sales WHERE Id = @sale FOR UPDATE"))
            {
                sale.Parameters.AddWithValue("@sale", saleId);
                if (sale.ExecuteScalar() == null)
                {
                    throw new InvalidOperationException(
                        "The sale does not exist in the current transaction.");
                }
            }
            InsertTransaction(connection, tx, depositId, "AppliedToSale", amount,
                null, null, "Applied to completed sale", saleId, operationId);
            WriteAudit(connection, tx, "Apply Deposit To Sale", depositId,
                "Deposit applied to a sale in the same transaction.");
        }

        /// <summary>
        /// Pays part of a credit sale from the customer's existing deposit, inside the caller's
        /// transaction. The ledger row is AppliedToSale with a null SaleId and the caller's
        /// operationId. RestoreAfterCreditRepaymentCancellation later looks the row up by that
        /// operationId, which is why an empty one is refused.
        /// </summary>
        internal static void ApplyToCreditRepayment(
            MySqlConnection connection,
            MySqlTransaction tx,
            int depositId,
            int creditSaleId,
            decimal amount,
            Guid operationId)
        {
            RequireUser();
            ValidateMoney(amount);
            if (creditSaleId <= 0 || operationId == Guid.Empty)
            {
                throw new ArgumentException(
                    "A valid credit sale and operation are required.");
            }
            LockDeposit(connection, tx, depositId);

            // One query checks three conditions: the credit sale exists, its sale is not
            // cancelled, and the deposit account exists; no row means at least one failed. Column
            // 0 is the credit sale's customer and column 1 the deposit's customer, and they must
            // be equal.
            using (var tie = Command(connection, tx,
                @"SELECT cs.CustomerId, d.CustomerId
FROM CreditSales cs
INNER JOIN Sales s ON s.Id = cs.SaleId
INNER JOIN CustomerDeposits d ON d.Id = @DepositId
WHERE cs.Id = @CreditSaleId AND s.IsCancelled = 0;"))
            {
                tie.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
                tie.Parameters.AddWithValue("@DepositId", depositId);
                using var row = tie.ExecuteReader();
                if (!row.Read())
                {
                    throw new InvalidOperationException(
                        "The credit sale or deposit account is unavailable.");
                }
                if (row.GetInt32(0) != row.GetInt32(1))
                {
                    throw new InvalidOperationException(
                        "The deposit must belong to the customer paying this " +
                        "credit sale.");
                }
            }

            // The balance is checked last, after the customer match, with the account already
            // locked by LockDeposit.
            if (amount > GetBalanceLocked(connection, tx, depositId))
            {
                throw new InvalidOperationException(
                    "The credit repayment exceeds the available customer deposit.");
            }

            // The note records the credit sale id. SaleId stays null, so this row is not matched
            // by the sale-based queries and restores.
            InsertTransaction(connection, tx, depositId, "AppliedToSale", amount,
                null, null,
                $"Applied to credit repayment #{creditSaleId}; not new money",
                null, operationId);
            WriteAudit(connection, tx, "Apply Deposit To Credit", depositId,
                $"Existing deposit {amount:N2} applied to credit sale #" +
                $"{creditSaleId}.");
        }

        /// <summary>
        /// Admin-only reversal of a credit-repayment deposit application, run inside the caller's
        /// transaction. It finds the original AppliedToSale row by its operation id, requires that
        /// row's amount to equal expectedAmount exactly, and writes a compensating Received row.
        /// That row's Reference is a marker built from the operation id, so a second restore of the
        /// same application is refused.
        /// </summary>
        internal static void RestoreAfterCreditRepaymentCancellation(
            MySqlConnection connection,
            MySqlTransaction tx,
            int creditSaleId,
            Guid originalOperationId,
            decimal expectedAmount)
        {
            RequireUser();
            if (!UserSession.IsAdmin)
            {
                throw new UnauthorizedAccessException(
                    "Only administrators can reverse credit repayments.");
            }
            ValidateMoney(expectedAmount);
            if (creditSaleId <= 0 || originalOperationId == Guid.Empty)
            {
                throw new ArgumentException(
                    "A valid credit sale and repayment operation are required.");
            }

            int depositId;
            decimal amount;
            using (var lookup = Command(connection, tx,
                @"SELECT DepositId, Amount
FROM CustomerDepositTransactions
WHERE OperationId = @operation
  AND TransactionType = 'AppliedToSale'
  AND SaleId IS NULL;"))
            {
                // InsertTransaction stores operation ids in hyphenated D form, so the lookup must
                // pass the same form.
                lookup.Parameters.AddWithValue("@operation",
                    originalOperationId.ToString("D"));
                using var row = lookup.ExecuteReader();
                if (!row.Read())
                {
                    throw new InvalidOperationException(
                        "The original credit repayment deposit application was " +
                        "not found.");
                }
                depositId = row.GetInt32(0);
                amount = row.GetDecimal(1);
            }
            // Example: a stored 50.00 with expectedAmount 50.00 passes; expectedAmount 49.99
            // throws.
            if (amount != expectedAmount)
            {
                throw new InvalidOperationException(
                    "The deposit application does not match the repayment allocation.");
            }

            LockDeposit(connection, tx, depositId);
            // The marker is a fixed prefix plus the 32 hex digits of the original operation id in
            // N form. The duplicate check below and the LIKE filter in
            // RestoreAfterSaleCancellation both depend on that prefix.
            string marker = "GSQ-CREDIT-RESTORE-" +
                originalOperationId.ToString("N");
            using (var duplicate = Command(connection, tx,
                @"SELECT COUNT(*) FROM CustomerDepositTransactions
WHERE DepositId = @deposit
  AND TransactionType = 'Received'
  AND Reference = @marker;"))
            {
                duplicate.Parameters.AddWithValue("@deposit", depositId);
                duplicate.Parameters.AddWithValue("@marker", marker);
                if (Convert.ToInt64(duplicate.ExecuteScalar()) != 0)
                {
                    throw new InvalidOperationException(
                        "This deposit application has already been restored.");
                }
            }

            // The id of the still-active sale behind the credit sale is stored on the restore row.
            // GetTransactions therefore labels the row as a restore, and the marker reference
            // keeps RestoreAfterSaleCancellation from counting it.
            int saleId;
            using (var sale = Command(connection, tx,
                @"SELECT cs.SaleId
FROM CreditSales cs
INNER JOIN Sales s ON s.Id = cs.SaleId
WHERE cs.Id = @creditSaleId AND s.IsCancelled = 0;"))
            {
                sale.Parameters.AddWithValue("@creditSaleId", creditSaleId);
                object? result = sale.ExecuteScalar();
                if (result == null || result == DBNull.Value)
                {
                    throw new InvalidOperationException(
                        "The active credit sale was not found.");
                }
                saleId = Convert.ToInt32(result);
            }

            // PaymentMethod is null because no money changes hands. A fresh operation id keeps the
            // restore row from sharing the original application's id, which the lookup above
            // searches by.
            InsertTransaction(connection, tx, depositId, "Received", amount, null,
                marker,
                $"Restored after cancellation of credit repayment " +
                $"for credit sale #{creditSaleId}; no new money collected",
                saleId, Guid.NewGuid());
            WriteAudit(connection, tx, "Restore Deposit After Credit Repayment Cancellation",
                depositId,
                $"Restored {amount:N2} from cancelled credit " +
                $"repayment (operation {originalOperationId:N}).");
        }

        /// <summary>
        /// Runs inside the caller's sale-cancellation transaction and never commits or rolls back
        /// itself. A sale with no deposit application is a no-op. At most one application per sale
        /// is expected; a second one aborts the cancellation rather than restoring only part. Any
        /// "Received" row already tagged with this sale id, other than a credit-repayment restore,
        /// blocks a second restore.
        /// </summary>
        internal static void RestoreAfterSaleCancellation(
            MySqlConnection connection,
            MySqlTransaction tx,
            int saleId)
        {
            // FOR UPDATE locks this sale's application rows, so a second cancellation of the same
            // sale running at the same time waits here until this transaction ends.
            using var find = Command(connection, tx,
                @"SELECT DepositId, Amount
FROM CustomerDepositTransactions
WHERE SaleId = @sale AND TransactionType = 'AppliedToSale'
FOR UPDATE");
            find.Parameters.AddWithValue("@sale", saleId);
            // depositId stays 0 until a row is read. A second row hits the check inside the loop
            // and throws before anything is written.
            int depositId = 0;
            decimal amount = 0m;
            using (var row = find.ExecuteReader())
            {
                while (row.Read())
                {
                    if (depositId != 0)
                    {
                        throw new InvalidOperationException(
                            "Multiple deposit applications were found for this sale.");
                    }
                    depositId = row.GetInt32(0);
                    amount = row.GetDecimal(1);
                }
            }
            // No application for this sale: return without writing a ledger row or an audit entry.
            if (depositId == 0) return;
            LockDeposit(connection, tx, depositId);

            // Restores are the only "Received" rows written with a SaleId, so any count above zero
            // means this sale was already handled. Credit-repayment restores tagged with the same
            // sale are recognised by their reference and not counted.
            using (var duplicate = Command(connection, tx,
                @"SELECT COUNT(*) FROM CustomerDepositTransactions
WHERE SaleId = @sale AND TransactionType = 'Received'
  AND (Reference IS NULL OR Reference NOT LIKE 'GSQ-CREDIT-RESTORE-%')"))
            {
                duplicate.Parameters.AddWithValue("@sale", saleId);
                if (Convert.ToInt64(duplicate.ExecuteScalar()) != 0)
                {
                    throw new InvalidOperationException(
                        "The sale's deposit was already restored.");
                }
            }

            // Puts back exactly the applied amount, with no payment method and a fresh operation
            // id. The SaleId tag on this row is what the duplicate check above finds on any later
            // attempt.
            InsertTransaction(connection, tx, depositId, "Received", amount, null,
                null, "Restored after sale cancellation (no cash received)", saleId,
                Guid.NewGuid());
            WriteAudit(connection, tx, "Restore Deposit After Sale Cancellation",
                depositId,
                $"Applied deposit {amount:N2} restored from sale {saleId}.");
        }

        /// <summary>
        /// Called first by every public write, before any validation or database work, so a
        /// signed-out session fails fast.
        /// </summary>
        private static void RequireUser()
        {
            if (!UserSession.IsLoggedIn)
            {
                throw new UnauthorizedAccessException(
                    "A signed-in cashier is required.");
            }
        }

        /// <summary>
        /// Accepts only positive amounts with at most two decimal places. 12.50 passes; 0 and -1
        /// fail; 12.505 fails because rounding it to two places changes the value.
        /// </summary>
        private static void ValidateMoney(decimal amount)
        {
            if (amount <= 0m || decimal.Round(amount, 2) != amount)
            {
                throw new ArgumentOutOfRangeException(nameof(amount),
                    "Enter an amount greater than zero, with at most two " +
                    "decimal places.");
            }
        }

        /// <summary>
        /// The method must exactly match one of the five listed strings, case-sensitively; a null
        /// method also fails the pattern. A null reference or null notes pass, and only the lengths
        /// of non-null values are limited.
        /// </summary>
        private static void ValidatePayment(
            string method,
            string? reference,
            string? notes)
        {
            if (method is not ("Cash" or "Mobile Money" or "Card" or
                "Bank Transfer" or "Other"))
            {
                throw new ArgumentException("Choose a valid payment method.");
            }
            if (reference?.Length > 255 || notes?.Length > 500)
            {
                throw new ArgumentException(
                    "Payment reference or notes are too long.");
            }
        }

        /// <summary>
        /// Creates a command bound to the given transaction so every statement runs within it. The
        /// caller owns the command and disposes it.
        /// </summary>
        private static MySqlCommand Command(
            MySqlConnection connection,
            MySqlTransaction tx,
            string sql)
        {
            var command = connection.CreateCommand();
            command.Transaction = tx;
            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Row-locks the account until the surrounding transaction ends, and throws if the account
        /// does not exist. Callers take this lock before reading the balance or inserting, so
        /// writers to the same account run one after another.
        /// </summary>
        private static void LockDeposit(
            MySqlConnection connection,
            MySqlTransaction tx,
            int depositId)
        {
            using var check = Command(connection, tx,
                "SELECT Id FROM CustomerDeposits WHERE Id = @id FOR UPDATE");
            check.Parameters.AddWithValue("@id", depositId);
            if (check.ExecuteScalar() == null)
            {
                throw new InvalidOperationException(
                    "The deposit account was not found.");
            }
        }

        /// <summary>
        /// Recomputes an account's balance in C# from all of its ledger rows, which are also locked
        /// FOR UPDATE. Received adds and every other type subtracts; an account with no rows gives
        /// 0. Example: Received 200, AppliedToSale 150 and Refund 20 give 30.
        /// </summary>
        private static decimal GetBalanceLocked(
            MySqlConnection connection,
            MySqlTransaction tx,
            int depositId)
        {
            using var command = Command(connection, tx,
                @"SELECT TransactionType, Amount
FROM CustomerDepositTransactions
WHERE DepositId = @id FOR UPDATE");
            command.Parameters.AddWithValue("@id", depositId);
            decimal balance = 0m;
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                decimal amount = reader.GetDecimal(1);
                // The comparison is exact and case-sensitive, so only the literal "Received"
                // counts as money in.
                balance += reader.GetString(0) == "Received"
                    ? amount : -amount;
            }
            return balance;
        }

        /// <summary>
        /// Writes one ledger row as the current user. Blank reference or notes become NULL and
        /// others are trimmed; a null method or saleId becomes NULL. The operation id is stored in
        /// D form. It throws unless exactly one row was inserted, which makes the caller's
        /// transaction roll back.
        /// </summary>
        private static void InsertTransaction(
            MySqlConnection connection,
            MySqlTransaction tx,
            int depositId,
            string type,
            decimal amount,
            string? method,
            string? reference,
            string? notes,
            int? saleId,
            Guid operationId)
        {
            using var insert = Command(connection, tx,
                @"INSERT INTO CustomerDepositTransactions
(DepositId, TransactionType, Amount, PaymentMethod, Reference,
 Notes, SaleId, UserId, OperationId)
VALUES (@deposit, @type, @amount, @method, @reference,
        @notes, @sale, @user, @operation)");
            insert.Parameters.AddWithValue("@deposit", depositId);
            insert.Parameters.AddWithValue("@type", type);
            insert.Parameters.AddWithValue("@amount", amount);
            insert.Parameters.AddWithValue("@method", method ?? (object)DBNull.Value);
            insert.Parameters.AddWithValue("@reference",
                string.IsNullOrWhiteSpace(reference) ? DBNull.Value : reference.Trim());
            insert.Parameters.AddWithValue("@notes",
                string.IsNullOrWhiteSpace(notes) ? DBNull.Value : notes.Trim());
            insert.Parameters.AddWithValue("@sale",
                saleId is int id ? id : DBNull.Value);
            insert.Parameters.AddWithValue("@user", UserSession.CurrentUserId);
            insert.Parameters.AddWithValue("@operation", operationId.ToString("D"));
            if (insert.ExecuteNonQuery() != 1)
            {
                throw new InvalidOperationException(
                    "The deposit transaction could not be saved.");
            }
        }

        /// <summary>
        /// Adds an audit row in the same transaction, under the "Customer Deposits" module, with
        /// the account id as invariant-culture text in RecordId. The affected-row count is not
        /// checked here.
        /// </summary>
        private static void WriteAudit(
            MySqlConnection connection,
            MySqlTransaction tx,
            string action,
            int depositId,
            string message)
        {
            using var audit = Command(connection, tx,
                @"INSERT INTO AuditLogs
    (UserId, Username, FullName, Module, Action, RecordId, Details)
VALUES (@user, @username, @fullname, @module, @action, @record, @details)");
            audit.Parameters.AddWithValue("@user", UserSession.CurrentUserId);
            audit.Parameters.AddWithValue("@username",
                UserSession.CurrentUsername);
            audit.Parameters.AddWithValue("@fullname",
                UserSession.CurrentFullName);
            audit.Parameters.AddWithValue("@module", "Customer Deposits");
            audit.Parameters.AddWithValue("@action", action);
            audit.Parameters.AddWithValue("@record",
                depositId.ToString(CultureInfo.InvariantCulture));
            audit.Parameters.AddWithValue("@details", message);
            audit.ExecuteNonQuery();
        }

        /// <summary>
        /// Works like Create, except the first payment is split across 2 to 32 payment lines whose
        /// amounts must sum exactly to received. Each line becomes its own Received row with an
        /// operation id derived from operationId.
        /// </summary>
        internal static int CreateSplit(
            int customerId,
            string? job,
            DateTime? expectedDate,
            decimal received,
            IReadOnlyList<SalePaymentData> payments,
            string? notes,
            Guid operationId)
        {
            RequireUser();
            ValidateMoney(received);
            ValidateSplit(received, payments, notes, operationId);
            // Same customer and description rules as Create: positive id, non-blank text, at most
            // 500 characters after trimming.
            if (customerId <= 0 || string.IsNullOrWhiteSpace(job) ||
                job.Trim().Length > 500)
            {
                throw new ArgumentException(
                    "Choose a customer and enter a product or service " +
                    "description (up to 500 characters).");
            }
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction(
                IsolationLevel.ReadCommitted);
            try
            {
                using (var existing = Command(connection, transaction,
                    "SELECT Id FROM Customers WHERE Id = @id AND IsActive = 1 FOR UPDATE"))
                {
                    existing.Parameters.AddWithValue("@id", customerId);
                    if (existing.ExecuteScalar() == null)
                    {
                        throw new InvalidOperationException(
                            "The selected customer is unavailable.");
                    }
                }

                string number = "DEP-" + DateTime.UtcNow.ToString(
                    "yyMMdd", CultureInfo.InvariantCulture) + "-" +
                    Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
                int depositId;
                using (var insert = Command(connection, transaction,
                    @"INSERT INTO CustomerDeposits
    (DepositNumber, CustomerId, JobDescription, ExpectedDate, CreatedByUserId)
VALUES (@number, @customer, @job, @date, @user);
SELECT LAST_INSERT_ID();"))
                {
                    insert.Parameters.AddWithValue("@number", number);
                    insert.Parameters.AddWithValue("@customer", customerId);
                    insert.Parameters.AddWithValue("@job", job.Trim());
                    insert.Parameters.AddWithValue("@date",
                        expectedDate is DateTime date ? date.Date : DBNull.Value);
                    insert.Parameters.AddWithValue("@user",
                        UserSession.CurrentUserId);
                    depositId = Convert.ToInt32(insert.ExecuteScalar(),
                        CultureInfo.InvariantCulture);
                }

                // Ledger rows for each line and cash-detail audit rows are written before the
                // summary audit row, all inside this transaction.
                SaveSplitLines(connection, transaction, depositId,
                    payments, notes, operationId);
                WriteAudit(connection, transaction, "Create Deposit", depositId,
                    "New deposit account with split initial payment: " +
                    SplitAuditSummary(payments));
                transaction.Commit();
                return depositId;
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Split top-up of an existing account. The account is locked, then one Received row is
        /// written per payment line, and everything commits together or rolls back together.
        /// </summary>
        internal static void ReceiveSplit(
            int depositId,
            decimal received,
            IReadOnlyList<SalePaymentData> payments,
            string? notes,
            Guid operationId)
        {
            RequireUser();
            ValidateMoney(received);
            ValidateSplit(received, payments, notes, operationId);
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction(
                IsolationLevel.ReadCommitted);
            try
            {
                LockDeposit(connection, transaction, depositId);
                SaveSplitLines(connection, transaction, depositId,
                    payments, notes, operationId);
                WriteAudit(connection, transaction, "Receive Deposit", depositId,
                    "Split deposit top-up: " + SplitAuditSummary(payments));
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Checks a split before any database work. The operation id must be non-empty, there must
        /// be 2 to 32 lines with no null entries, and each line must have a valid amount and
        /// method. Cash lines may have tendered at or above the amount, with change equal to the
        /// difference; other methods need tendered equal to the amount and no change.
        /// </summary>
        private static void ValidateSplit(
            decimal total,
            IReadOnlyList<SalePaymentData> payments,
            string? notes,
            Guid operationId)
        {
            if (operationId == Guid.Empty)
            {
                throw new ArgumentException(
                    "A unique deposit operation identifier is required.");
            }
            if (payments == null || payments.Count < 2 || payments.Count > 32)
            {
                throw new ArgumentException(
                    "Allocate the deposit across 2 to 32 payments.");
            }
            decimal allocated = 0m;
            foreach (var payment in payments)
            {
                if (payment == null)
                {
                    throw new ArgumentException(
                        "A payment allocation is missing.");
                }
                ValidateMoney(payment.Amount);
                // The shared notes are checked against every line, so a note over 500 characters
                // fails on the first line.
                ValidatePayment(payment.PaymentMethod, payment.Reference, notes);
                if (payment.PaymentMethod == "Cash")
                {
                    // Example: Cash 60.00 with 70.00 tendered needs change of exactly 10.00;
                    // change of 9.00, or tendered of 50.00, throws.
                    if (payment.AmountTendered < payment.Amount ||
                        payment.ChangeAmount != payment.AmountTendered - payment.Amount ||
                        decimal.Round(payment.AmountTendered, 2) !=
                            payment.AmountTendered ||
                        decimal.Round(payment.ChangeAmount, 2) !=
                            payment.ChangeAmount)
                    {
                        throw new ArgumentException(
                            "Cash tendered or change is inconsistent.");
                    }
                }
                else if (payment.AmountTendered != payment.Amount ||
                         payment.ChangeAmount != 0m)
                {
                    throw new ArgumentException(
                        "Non-cash allocations cannot have cash change.");
                }
                allocated += payment.Amount;
            }
            // The sum must match exactly. Example: lines of 60.00 and 40.00 against a total of
            // 100.00 pass; against 100.01 they throw.
            if (allocated != total)
            {
                throw new ArgumentException(
                    "The total of the payment allocations must equal " +
                    "the deposit amount.");
            }
        }

        /// <summary>
        /// Writes one Received row per line, each with an operation id derived from the group id
        /// and the line's index. Tendered and change are not ledger columns, so cash lines also get
        /// a "Split Cash Detail" audit row. It holds semicolon-separated key=value pairs formatted
        /// as invariant 0.00 so the text reads the same on any culture.
        /// </summary>
        private static void SaveSplitLines(
            MySqlConnection connection,
            MySqlTransaction tx,
            int depositId,
            IReadOnlyList<SalePaymentData> payments,
            string? notes,
            Guid groupOperationId)
        {
            for (int i = 0; i < payments.Count; i++)
            {
                var payment = payments[i];
                Guid childOperationId = SplitPartOperationId(groupOperationId, i);
                InsertTransaction(connection, tx, depositId, "Received",
                    payment.Amount, payment.PaymentMethod, payment.Reference,
                    notes, null, childOperationId);
                if (payment.PaymentMethod == "Cash")
                {
                    string detail = "SplitCashV1;OperationId=" +
                        childOperationId.ToString("D") +
                        ";Tendered=" +
                        payment.AmountTendered.ToString(
                            "0.00", CultureInfo.InvariantCulture) +
                        ";Change=" +
                        payment.ChangeAmount.ToString(
                            "0.00", CultureInfo.InvariantCulture);
                    WriteAudit(connection, tx, "Split Cash Detail", depositId,
                        detail);
                }
            }
        }

        private static Guid SplitPartOperationId(Guid groupOperationId, int i)
        {
            string value = groupOperationId.ToString("D");
            uint low = uint.Parse(value.Substring(28, 8),
                NumberStyles.HexNumber, CultureInfo.InvariantCulture) +
                (uint)i;
            // The new tail is written as 8 lower-case hex digits; Guid.Parse accepts either case.
            return Guid.Parse(value[..28] + low.ToString("x8",
                CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Builds the audit text, e.g. "Cash 60.00; Card 40.00". Invariant N2 gives 1,234.50 for
        /// larger amounts regardless of the machine's culture.
        /// </summary>
        private static string SplitAuditSummary(
            IReadOnlyList<SalePaymentData> payments)
        {
            return string.Join("; ",
                payments.Select(p => p.PaymentMethod + " " +
                    p.Amount.ToString("N2", CultureInfo.InvariantCulture)));
        }
    }
}
