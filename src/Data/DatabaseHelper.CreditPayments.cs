/*
 * Records repayments against credit sales and reverses them, using the CreditPayments table. Here
 * a sale's outstanding balance is computed as CreditAmount minus InitialPayment minus the sum of
 * its payment rows, so a cancellation adds a negative row instead of deleting one. Each public
 * method opens its own connection and transaction and locks the CreditSales row with SELECT ...
 * FOR UPDATE before reading the balance. On any exception it rolls back and rethrows. A split or
 * deposit-backed repayment passes a notes marker built from a fresh Guid to each allocation it
 * records. CancelCreditPayment sees that marker and hands off to CancelGroupedCreditPaymentLocked,
 * which reverses the whole group together and restores any deposit used.
 */
using System.Globalization;
using MySqlConnector;

namespace DalleTra.Data;

public static partial class DatabaseHelper
{
/// <summary>
/// Records one repayment split across several methods, optionally drawing part of it from a
/// customer deposit, inside one ReadCommitted transaction. amount is the total, depositApplied is
/// the deposit share and newPayments are the other allocations. Every argument check runs before a
/// connection is opened, so rejected input never reaches the database.
/// </summary>
public static void RecordAllocatedCreditPayment(
        int creditSaleId,
        DateTime paymentDate,
        decimal amount,
        IReadOnlyList<SalePaymentData> newPayments,
        string? notes,
        int? depositId = null,
        decimal depositApplied = 0m)
    {
        // Method text for the deposit allocation row; the grouped cancellation looks for this same
        // literal to find the deposit row to restore.
        const string customerDepositMethod = "Customer Deposit";
        if (!UserSession.IsLoggedIn)
        {
            throw new UnauthorizedAccessException(
                "Sign in before recording a credit repayment.");
        }

        // Amounts must be positive and already in whole cents: 12.345 fails because rounding it to
        // two places changes it.
        if (creditSaleId <= 0
            || amount <= 0
            || decimal.Round(amount, 2) != amount)
        {
            throw new ArgumentException(
                "Enter a valid repayment amount with at most two decimal places.");
        }

        bool usesDeposit = depositId.HasValue && depositId.Value > 0;
        // A deposit id and a positive deposit share must come together. A null id with
        // depositApplied 50 fails because false != true, and an id of 0 is refused outright. The
        // share may equal but not exceed the total.
        if ((depositId.HasValue && depositId.Value <= 0)
            || usesDeposit != depositApplied > 0
            || depositApplied > amount
            || decimal.Round(depositApplied, 2) != depositApplied)
        {
            throw new ArgumentException(
                "Choose a valid customer deposit amount and account.");
        }

        // Null entries are refused here so the Sum calls and the loop below can dereference every
        // row.
        if (newPayments == null || newPayments.Count > MaximumRepaymentAllocations
            || newPayments.Any(p => p == null))
        {
            throw new ArgumentException(
                "Invalid repayment allocations were supplied.");
        }

        // Without a deposit this path is only for split repayments, so at least two allocations
        // are needed. With a deposit, zero allocations is allowed and the deposit alone can cover
        // the amount.
        if (!usesDeposit && newPayments.Count < 2)
        {
            throw new ArgumentException(
                "Split Payment requires at least two payment allocations.");
        }

        if (notes != null && notes.Length > 500)
        {
            throw new ArgumentException(
                "Repayment notes cannot exceed 500 characters.");
        }

        // Tendered and change totals across the allocations go to the shared split-payment
        // validator together with the deposit share, so its rules are enforced before any
        // transaction starts.
        decimal allocated = newPayments.Sum(p => p.AmountTendered);
        decimal change = newPayments.Sum(p => p.ChangeAmount);
        SplitPaymentPersistence.Validate(
            usesDeposit ? "Customer Deposit" : "Split Payment",
            amount,
            allocated,
            change,
            null,
            0m,
            null,
            newPayments,
            depositApplied);

        // A fresh Guid identifies this repayment group; with the N format it is 32 hex digits
        // without hyphens. The deposit ledger receives the same token, so a later cancellation can
        // restore this exact application.
        Guid groupToken = Guid.NewGuid();
        string marker = $"[GSQ-CREDIT-GROUP-V1:{groupToken:N}]";
        // The marker always comes first, then a newline and the trimmed notes if there are any.
        // CancelGroupedCreditPaymentLocked parses this exact layout and finds sibling rows by the
        // full notes text, so changing either side breaks cancellation.
        string savedNotes = string.IsNullOrWhiteSpace(notes)
            ? marker
            : marker + "\n" + notes!.Trim();

        using MySqlConnection conn = GetConnection();
        conn.Open();

        using MySqlTransaction tx = conn.BeginTransaction(
            System.Data.IsolationLevel.ReadCommitted);

        try
        {
            // Locking the sale row serializes concurrent repayments on the same sale, so the
            // balance read next cannot be overtaken by another writer before this transaction
            // commits.
            using (MySqlCommand lockCmd = conn.CreateCommand())
            {
                lockCmd.Transaction = tx;
                lockCmd.CommandText = @"SELECT Id FROM CreditSales
WHERE Id = @CreditSaleId FOR UPDATE;";
                lockCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
                if (lockCmd.ExecuteScalar() == null)
                {
                    throw new InvalidOperationException(
                        "The selected credit sale no longer exists.");
                }
            }

            decimal outstanding;
            using (MySqlCommand balanceCmd = conn.CreateCommand())
            {
                balanceCmd.Transaction = tx;
                // Example: CreditAmount 1000, InitialPayment 200 and payment rows of 300 and -100
                // give 1000 - 200 - 200 = 600. A cancelled sale returns no row, which is reported
                // as not found.
                balanceCmd.CommandText = @"SELECT (cs.CreditAmount - cs.InitialPayment)
       - COALESCE((
           SELECT SUM(cp.Amount)
           FROM CreditPayments cp
           WHERE cp.CreditSaleId = cs.Id
         ), 0)
FROM CreditSales cs
INNER JOIN Sales s ON s.Id = cs.SaleId
WHERE cs.Id = @CreditSaleId AND s.IsCancelled = 0;";
                balanceCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
                object? value = balanceCmd.ExecuteScalar();
                if (value == null || value == DBNull.Value)
                {
                    throw new InvalidOperationException(
                        "The selected active credit sale could not be found.");
                }

                outstanding = Convert.ToDecimal(value);
            }

            // With 600 outstanding, 600 is accepted and 600.01 is refused; a balance of zero or
            // less means the sale is already settled.
            if (outstanding <= 0 || amount > outstanding)
            {
                throw new InvalidOperationException(
                    $"The repayment cannot exceed the current outstanding " +
                    $"balance of {outstanding:N2}.");
            }

            string depositNumber = string.Empty;
            if (usesDeposit)
            {
                // The deposit is debited inside this transaction, so if any later step throws, the
                // rollback undoes the debit as well.
                CustomerDepositLedger.ApplyToCreditRepayment(
                    conn,
                    tx,
                    depositId!.Value,
                    creditSaleId,
                    depositApplied,
                    groupToken);

                using MySqlCommand depositNumberCmd = conn.CreateCommand();
                depositNumberCmd.Transaction = tx;
                depositNumberCmd.CommandText = @"SELECT DepositNumber FROM CustomerDeposits
WHERE Id = @DepositId;";
                depositNumberCmd.Parameters.AddWithValue("@DepositId", depositId!.Value);
                // The deposit number becomes the reference on the deposit allocation row; a null
                // result becomes an empty string.
                depositNumber = Convert.ToString(depositNumberCmd.ExecuteScalar()) ?? string.Empty;
            }

            // The context carries the connection, transaction, sale, date and saved notes, so
            // every allocation lands in this transaction with the same date and group notes. It is
            // passed by ref, so any change the helper makes carries into the next call.
            var repaymentContext = new RepaymentTransactionContext
            {
                connection = conn,
                transaction = tx,
                creditSaleId = creditSaleId,
                paymentDate = paymentDate,
                savedNotes = savedNotes
            };
            // The deposit allocation is written before the other allocations.
            if (usesDeposit)
            {
                AddCreditRepaymentAllocation(
                    customerDepositMethod,
                    depositApplied,
                    depositNumber,
                    ref repaymentContext);
            }

            foreach (SalePaymentData row in newPayments!)
            {
                AddCreditRepaymentAllocation(
                    row.PaymentMethod,
                    row.Amount,
                    row.Reference,
                    ref repaymentContext);
            }

            // Example: deposit 50 plus Cash 30 and Card 20 with reference X gives "Customer
            // Deposit: 50.00; Cash: 30.00; Card: 20.00 (Ref: X)". The separator after the deposit
            // part is left out when there are no other allocations.
            string allocationText = (usesDeposit
                    ? $"{customerDepositMethod}: {depositApplied:N2}"
                      + (newPayments!.Count > 0 ? "; " : string.Empty)
                    : string.Empty)
                + string.Join(
                    "; ",
                    newPayments!.Select(p =>
                        $"{p.PaymentMethod}: {p.Amount:N2}{(string.IsNullOrWhiteSpace(p.Reference) ? "" : " (Ref: " + p.Reference + ")")}"));

            // The audit entry goes through the same connection and transaction, so it commits or
            // rolls back with the payment rows. The group token in the summary ties the log entry
            // to the notes marker.
            RecordAuditLog(
                "Credit Sales",
                usesDeposit ? "Deposit Credit Payment Received"
                           : "Split Credit Payment Received",
                creditSaleId.ToString(),
                $"Repayment of {amount:N2} ({groupToken:N})",
                $"Outstanding Balance: {outstanding:N2}",
                $"Payment Date: {paymentDate:yyyy-MM-dd HH:mm:ss}\r\n" +
                $"Allocations: {allocationText}\r\n" +
                $"Notes: {notes ?? "(None)"}\r\n" +
                $"New Outstanding Balance: {outstanding - amount:N2}",
                conn,
                tx);

            tx.Commit();
        }
        catch
        {
            // A failed rollback is swallowed so that the original exception is the one rethrown;
            // throw; keeps its stack trace.
            try { tx.Rollback(); }
            catch (Exception) { }
            throw;
        }
    }
/// <summary>
/// Records a single-method repayment as one CreditPayments row. Before opening the transaction it
/// checks only that the amount is positive. The checks for a missing, cancelled or fully paid sale
/// and for overpayment happen under the row lock.
/// </summary>
public static void RecordCreditPayment(
        int creditSaleId,
        DateTime paymentDate,
        decimal amount,
        string? paymentMethod,
        string? reference,
        string? notes)
    {
        if (amount <= 0)
            throw new ArgumentException("Payment amount must be greater than zero.");

        using MySqlConnection conn = GetConnection();
        conn.Open();

        using MySqlTransaction tx = conn.BeginTransaction();
        try
        {
            // Lock the credit sale row first.
            using (MySqlCommand lockCmd = conn.CreateCommand())
            {
                lockCmd.Transaction = tx;
                lockCmd.CommandText = @"SELECT Id
FROM CreditSales
WHERE Id = @CreditSaleId
FOR UPDATE;";
                lockCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);

                if (lockCmd.ExecuteScalar() == null)
                    throw new InvalidOperationException("The selected credit sale could not be found.");
            }

            using MySqlCommand balanceCmd = conn.CreateCommand();
            balanceCmd.Transaction = tx;
            // Same balance formula as the allocated path; a cancelled sale yields no row at all.
            balanceCmd.CommandText = @"SELECT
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

WHERE cs.Id = @CreditSaleId
  AND s.IsCancelled = 0;";
            balanceCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);

            object? balanceObj = balanceCmd.ExecuteScalar();
            if (balanceObj == null || balanceObj == DBNull.Value)
                throw new InvalidOperationException("The selected credit sale could not be found.");

            decimal outstanding = Convert.ToDecimal(balanceObj);
            // A fully paid sale gets its own message before the overpayment check runs.
            if (outstanding <= 0)
                throw new InvalidOperationException("This credit sale has already been fully paid.");

            if (amount > outstanding)
            {
                throw new InvalidOperationException(
                    $"Payment cannot exceed the outstanding balance of {outstanding:N2}.");
            }

            using MySqlCommand insertCmd = conn.CreateCommand();
            insertCmd.Transaction = tx;
            insertCmd.CommandText = @"INSERT INTO CreditPayments
(
    CreditSaleId,
    PaymentDate,
    Amount,
    PaymentMethod,
    Reference,
    Notes
)
VALUES
(
    @CreditSaleId,
    @PaymentDate,
    @Amount,
    @PaymentMethod,
    @Reference,
    @Notes
);";

            insertCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
            // The date is stored as yyyy-MM-dd HH:mm:ss text. CancelCreditPayment parses that
            // exact pattern and the grouped path compares it as a string, so all of them must use
            // the same format.
            insertCmd.Parameters.AddWithValue("@PaymentDate", paymentDate.ToString("yyyy-MM-dd HH:mm:ss"));
            insertCmd.Parameters.AddWithValue("@Amount", amount);
            // Blank method, reference or notes are stored as NULL, and other values are trimmed.
            // The cancellation queries read NULLs back through COALESCE as empty strings, so a row
            // with no notes never matches the group prefix.
            insertCmd.Parameters.AddWithValue(
                "@PaymentMethod",
                string.IsNullOrWhiteSpace(paymentMethod) ? (object)DBNull.Value : paymentMethod.Trim());
            insertCmd.Parameters.AddWithValue(
                "@Reference",
                string.IsNullOrWhiteSpace(reference) ? (object)DBNull.Value : reference.Trim());
            insertCmd.Parameters.AddWithValue(
                "@Notes",
                string.IsNullOrWhiteSpace(notes) ? (object)DBNull.Value : notes.Trim());

            insertCmd.ExecuteNonQuery();

            // The new balance is derived here rather than read back: for example, 600 outstanding
            // minus a 250 payment gives 350.
            decimal newBalance = outstanding - amount;

            RecordAuditLog(
                "Credit Sales",
                "Payment Received",
                creditSaleId.ToString(),
                $"Received credit payment of {amount:N2}",
                $"Outstanding Balance: {outstanding:N2}",
                    $"Payment Date: {paymentDate:yyyy-MM-dd HH:mm:ss}\r\n" +
                    $"Payment Amount: {amount:N2}\r\n" +
                    $"Payment Method: {paymentMethod ?? "(None)"}\r\n" +
                    $"Reference: {reference ?? "(None)"}\r\n" +
                    $"Notes: {notes ?? "(None)"}\r\n" +
                    $"New Outstanding Balance: {newBalance:N2}",
                conn,
                tx);

            tx.Commit();
        }
        catch
        {
            try { tx.Rollback(); }
            catch (Exception) { }
            throw;
        }
    }
    /// <summary>
    /// Reverses a repayment by adding a negative row, so the balance query's SUM gives the reversed
    /// amount back to the outstanding balance. Only administrators may do this, with a reason, and
    /// only for a positive payment recorded today on a sale that is not cancelled.
    /// </summary>
    public static void CancelCreditPayment(
        int creditSaleId, int paymentId, string? reason)
    {
        if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
        {
            throw new UnauthorizedAccessException(
                "Only administrators can cancel credit repayments.");
        }

        // Null becomes empty and everything is trimmed, so a whitespace-only reason fails the
        // length check.
        reason = (reason ?? string.Empty).Trim();
        if (reason.Length == 0 || reason.Length > 500)
        {
            throw new ArgumentException(
                "A cancellation reason is required (maximum 500 characters).");
        }

        if (creditSaleId <= 0 || paymentId <= 0)
        {
            throw new ArgumentException("Select a valid credit repayment.");
        }

        using MySqlConnection conn = GetConnection();
        conn.Open();
        using MySqlTransaction tx = conn.BeginTransaction();
        try
        {
            using (MySqlCommand lockCmd = conn.CreateCommand())
            {
                lockCmd.Transaction = tx;
                lockCmd.CommandText = @"SELECT Id FROM CreditSales
WHERE Id = @CreditSaleId FOR UPDATE;";
                lockCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
                if (lockCmd.ExecuteScalar() == null)
                {
                    throw new InvalidOperationException(
                        "This credit sale no longer exists.");
                }
            }

            DateTime paymentDate;
            decimal amount;
            string paymentMethod, reference, notes;
            using (MySqlCommand readCmd = conn.CreateCommand())
            {
                readCmd.Transaction = tx;
                // Amount > 0 excludes reversal rows, so a reversal cannot itself be cancelled, and
                // the Sales join excludes cancelled sales. COALESCE turns NULL text into empty
                // strings so the GetString calls below do not fail on them.
                readCmd.CommandText = @"SELECT cp.PaymentDate, cp.Amount,
       COALESCE(cp.PaymentMethod, ''),
       COALESCE(cp.Reference, ''),
       COALESCE(cp.Notes, '')
FROM CreditPayments cp
INNER JOIN CreditSales cs ON cs.Id = cp.CreditSaleId
INNER JOIN Sales s ON s.Id = cs.SaleId
WHERE cp.Id = @PaymentId
  AND cp.CreditSaleId = @CreditSaleId
  AND cp.Amount > 0 AND s.IsCancelled = 0;";
                readCmd.Parameters.AddWithValue("@PaymentId", paymentId);
                readCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
                using MySqlDataReader reader = readCmd.ExecuteReader();
                if (!reader.Read())
                {
                    throw new InvalidOperationException(
                        "The selected credit repayment cannot be cancelled.");
                }

                // PaymentDate is read as text and must match the stored pattern exactly; any other
                // shape blocks the cancellation.
                if (!DateTime.TryParseExact(
                        reader.GetString(0),
                        "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out paymentDate))
                {
                    throw new InvalidOperationException(
                        "The payment date is invalid; cancellation is blocked.");
                }

                amount = Convert.ToDecimal(reader[1]);
                paymentMethod = reader.GetString(2);
                reference = reader.GetString(3);
                notes = reader.GetString(4);
            }

            // One clock reading serves the same-day check, the reversal row's date and the audit
            // entry. A payment made at 23:59 yesterday cannot be cancelled at 00:01 today.
            DateTime cancelledAt = DateTime.Now;
            if (paymentDate.Date != cancelledAt.Date)
            {
                throw new InvalidOperationException(
                    "Only credit repayments recorded today may be cancelled.");
            }

            // Rows written by RecordAllocatedCreditPayment begin with the group marker, so
            // cancelling any one of them reverses the whole group. The helper makes its own checks
            // and writes, and the commit here covers them.
            if (notes.StartsWith(
                    "[GSQ-CREDIT-GROUP-V1:",
                    StringComparison.Ordinal))
            {
                CancelGroupedCreditPaymentLocked(
                    conn,
                    tx,
                    creditSaleId,
                    paymentId,
                    paymentDate,
                    cancelledAt,
                    notes,
                    reason);
                tx.Commit();
                return;
            }

            // Reversal rows carry this reference; for payment 42 it is GSQ-CREDIT-CANCEL-42.
            // Finding one already present means the payment was reversed before.
            string marker = $"GSQ-CREDIT-CANCEL-{paymentId}";
            using (MySqlCommand existingCmd = conn.CreateCommand())
            {
                existingCmd.Transaction = tx;
                existingCmd.CommandText = @"SELECT COUNT(*) FROM CreditPayments
WHERE CreditSaleId = @CreditSaleId
  AND Amount < 0 AND Reference = @Marker;";
                existingCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
                existingCmd.Parameters.AddWithValue("@Marker", marker);
                if (Convert.ToInt32(existingCmd.ExecuteScalar()) != 0)
                {
                    throw new InvalidOperationException(
                        "This repayment has already been cancelled.");
                }
            }

            // DateTime.Today is read again after the queries. If midnight passed after cancelledAt
            // was taken, the two dates differ and the reversal is refused.
            if (DateTime.Today != cancelledAt.Date)
            {
                throw new InvalidOperationException(
                    "The business date changed; cancellation is blocked.");
            }

            using (MySqlCommand insertCmd = conn.CreateCommand())
            {
                insertCmd.Transaction = tx;
                insertCmd.CommandText = @"INSERT INTO CreditPayments
  (CreditSaleId, PaymentDate, Amount,
   PaymentMethod, Reference, Notes)
VALUES
  (@CreditSaleId, @PaymentDate, @Amount,
   @PaymentMethod, @Reference, @Notes);";
                insertCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
                insertCmd.Parameters.AddWithValue(
                    "@PaymentDate",
                    cancelledAt.ToString("yyyy-MM-dd HH:mm:ss"));
                // The reversal copies the method but not the original reference or notes, which go
                // into the audit entry instead; the row is dated with the cancellation time.
                insertCmd.Parameters.AddWithValue("@Amount", -amount);
                insertCmd.Parameters.AddWithValue("@PaymentMethod", paymentMethod);
                insertCmd.Parameters.AddWithValue("@Reference", marker);
                insertCmd.Parameters.AddWithValue(
                    "@Notes",
                    $"Reversal of repayment #{paymentId}");
                if (insertCmd.ExecuteNonQuery() != 1)
                {
                    throw new InvalidOperationException(
                        "The cancellation could not be recorded.");
                }
            }

            // Logged under the payment id rather than the sale id; the old values describe the
            // original row and the new values describe the reversal.
            RecordAuditLog(
                "Credit Sales",
                "Credit Payment Cancelled",
                paymentId.ToString(),
                $"Repayment #{paymentId} cancelled. Reason: {reason}",
                $"Credit Sale: {creditSaleId}\r\n" +
                $"Payment Date: {paymentDate:yyyy-MM-dd HH:mm:ss}\r\n" +
                $"Amount: {amount:N2}\r\n" +
                $"Method: {paymentMethod}\r\n" +
                $"Reference: {reference}\r\n" +
                $"Notes: {notes}",
                $"Status: Cancelled\r\n" +
                $"Reversal Reference: {marker}\r\n" +
                $"Cancelled At: {cancelledAt:yyyy-MM-dd HH:mm:ss}\r\n" +
                $"Reason: {reason}",
                conn,
                tx);

            tx.Commit();
        }
        catch
        {
            try { tx.Rollback(); }
            catch (Exception) { }
            throw;
        }
    }

    /// <summary>
    /// Reverses every allocation of one grouped repayment. It relies on the caller's transaction
    /// already holding the CreditSales row lock and leaves the commit to the caller, as
    /// CancelCreditPayment does.
    /// </summary>
    private static void CancelGroupedCreditPaymentLocked(
        MySqlConnection connection,
        MySqlTransaction transaction,
        int creditSaleId,
        int paymentId,
        DateTime paymentDate,
        DateTime cancelledAt,
        string notes,
        string reason)
    {
        // The group marker is the prefix, then GroupIdLength characters of an "N"-format Guid, then
        // ']'; notes longer than that must continue with '\n', which matches how
        // RecordAllocatedCreditPayment joins the marker and the trimmed notes.
        int markerLength = "[GSQ-CREDIT-GROUP-V1:".Length + GroupIdLength + 1;
        // The notes must be long enough, have ']' in the expected position, have a newline right
        // after it when more text follows, and carry a parseable, non-empty Guid between the
        // 21-character prefix and the bracket.
        if (notes.Length < markerLength || notes[markerLength - 1] != ']'
            || (notes.Length > markerLength && notes[markerLength] != '\n')
            || !Guid.TryParseExact(
                notes.Substring("[GSQ-CREDIT-GROUP-V1:".Length, GroupIdLength),
                "N",
                out Guid groupToken)
            || groupToken == Guid.Empty)
        {
            throw new InvalidOperationException(
                "The repayment group marker is invalid; cancellation was blocked.");
        }

        var rows = new List<(int Id, decimal Amount, string Method, string Reference)>();
        using (MySqlCommand getCmd = connection.CreateCommand())
        {
            getCmd.Transaction = transaction;
            // Siblings are the positive rows on the same sale with exactly the same notes text.
            // They are locked so they cannot change before their reversals are written, and ORDER
            // BY Id keeps allocation order in the audit text.
            getCmd.CommandText = @"SELECT Id, PaymentDate, Amount,
       COALESCE(PaymentMethod, ''),
       COALESCE(Reference, ''),
       COALESCE(Notes, '')
FROM CreditPayments
WHERE CreditSaleId = @CreditSaleId
  AND Amount > 0 AND Notes = @Notes
ORDER BY Id FOR UPDATE;";
            getCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
            getCmd.Parameters.AddWithValue("@Notes", notes);
            using MySqlDataReader reader = getCmd.ExecuteReader();
            while (reader.Read())
            {
                // The SQL equality follows the column collation, which may ignore case or trailing
                // spaces, so the notes are checked again ordinally. Each row's date text must also
                // equal the selected payment's, or the rows are not one repayment.
                if (!string.Equals(
                        reader.GetString(5),
                        notes,
                        StringComparison.Ordinal)
                    || reader.GetString(1)
                        != paymentDate.ToString("yyyy-MM-dd HH:mm:ss"))
                {
                    throw new InvalidOperationException(
                        "The repayment group has inconsistent records.");
                }

                decimal amount = Convert.ToDecimal(reader[2]);
                // Stored allocation amounts must still be positive whole-cent values before they
                // are negated into reversals.
                if (amount <= 0 || decimal.Round(amount, 2) != amount)
                {
                    throw new InvalidOperationException(
                        "A repayment allocation amount is invalid.");
                }

                rows.Add((reader.GetInt32(0), amount, reader.GetString(3), reader.GetString(4)));
            }
        }

        // A group holds at most MaximumRepaymentAllocations allocations plus one deposit row, and the selected
        // payment must be one of them; anything else means the rows fetched are not one whole
        // repayment.
        if (rows.Count == 0 || rows.Count > MaximumRepaymentAllocations + 1
            || !rows.Any(r => r.Id == paymentId))
        {
            throw new InvalidOperationException(
                "The complete credit repayment could not be verified.");
        }

        decimal depositReleaseAmount = 0m;
        int depositRows = 0;
        foreach (var row in rows)
        {
            // The deposit row's amount is kept for restoring the deposit, and any method outside
            // the five listed ones is refused.
            if (row.Method == "Customer Deposit")
            {
                depositReleaseAmount = row.Amount;
                depositRows++;
            }
            else if (!(row.Method == "Cash" || row.Method == "Mobile Money"
                    || row.Method == "Card" || row.Method == "Bank Transfer"
                    || row.Method == "Other"))
            {
                throw new InvalidOperationException(
                    "An unsupported payment allocation was found.");
            }
        }

        // A group may hold at most one deposit row, and a group without a deposit needs at least
        // two rows, matching the rule applied when it was recorded.
        if (depositRows > 1 || (depositRows == 0 && rows.Count < 2))
        {
            throw new InvalidOperationException(
                "The repayment group is incomplete or invalid.");
        }

        // If any single allocation already has a reversal, the whole group is refused, so no part
        // of a group is reversed twice.
        foreach (var row in rows)
        {
            using MySqlCommand existingCmd = connection.CreateCommand();
            existingCmd.Transaction = transaction;
            existingCmd.CommandText = @"SELECT COUNT(*) FROM CreditPayments
WHERE CreditSaleId = @CreditSaleId
  AND Amount < 0 AND Reference = @Marker;";
            existingCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
            existingCmd.Parameters.AddWithValue(
                "@Marker",
                $"GSQ-CREDIT-CANCEL-{row.Id}");
            if (Convert.ToInt64(existingCmd.ExecuteScalar()) != 0)
            {
                throw new InvalidOperationException(
                    "This repayment has already been cancelled.");
            }
        }

        // Same midnight guard as the single-payment path, checked before any deposit or reversal
        // write.
        if (DateTime.Today != cancelledAt.Date)
        {
            throw new InvalidOperationException(
                "The business date changed; cancellation was blocked.");
        }

        // The deposit is restored using the group token parsed from the notes and the deposit
        // row's amount, in the same transaction as the reversals.
        if (depositRows == 1)
        {
            CustomerDepositLedger.RestoreAfterCreditRepaymentCancellation(
                connection,
                transaction,
                creditSaleId,
                groupToken,
                depositReleaseAmount);
        }

        // Each allocation gets its own negative row referenced by its id. After that, a second
        // cancellation of any member is refused by the duplicate check above.
        foreach (var row in rows)
        {
            using MySqlCommand insertCmd = connection.CreateCommand();
            insertCmd.Transaction = transaction;
            insertCmd.CommandText = @"INSERT INTO CreditPayments
  (CreditSaleId, PaymentDate, Amount,
   PaymentMethod, Reference, Notes)
VALUES
  (@CreditSaleId, @PaymentDate, @Amount,
   @PaymentMethod, @Reference, @Notes);";
            insertCmd.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
            insertCmd.Parameters.AddWithValue(
                "@PaymentDate",
                cancelledAt.ToString("yyyy-MM-dd HH:mm:ss"));
            insertCmd.Parameters.AddWithValue("@Amount", -row.Amount);
            insertCmd.Parameters.AddWithValue("@PaymentMethod", row.Method);
            insertCmd.Parameters.AddWithValue(
                "@Reference",
                $"GSQ-CREDIT-CANCEL-{row.Id}");
            insertCmd.Parameters.AddWithValue(
                "@Notes",
                $"Reversal of repayment #{row.Id}");
            if (insertCmd.ExecuteNonQuery() != 1)
            {
                throw new InvalidOperationException(
                    "A repayment allocation could not be reversed.");
            }
        }

        // Example: rows #10 Customer Deposit 50 and #11 Cash 30 with blank references give a total
        // of 80 and "#10 Customer Deposit: 50.00; #11 Cash: 30.00".
        decimal totalAmount = rows.Sum(row => row.Amount);
        string allocationText = string.Join(
            "; ",
            rows.Select(row =>
                $"#{row.Id} {row.Method}: {row.Amount:N2}"
                + (string.IsNullOrWhiteSpace(row.Reference)
                    ? "" : " (Ref: " + row.Reference + ")")));
        // Logged under the selected payment id, even though every allocation in the group is
        // reversed.
        RecordAuditLog(
            "Credit Sales",
            "Credit Payment Cancelled",
            paymentId.ToString(),
            "Allocated credit repayment cancelled. Reason: " + reason,
            $"Credit Sale: {creditSaleId}\r\n" +
            $"Payment Date: {paymentDate:yyyy-MM-dd HH:mm:ss}\r\n" +
            $"Total Repayment: {totalAmount:N2}\r\n" +
            $"Allocations: {allocationText}\r\n" +
            $"Original Notes: {notes}",
            $"Status: Cancelled\r\n" +
            $"Reversed Allocations: {rows.Count}\r\n" +
            $"Deposit Restored: {depositReleaseAmount:N2}\r\n" +
            $"Cancelled At: {cancelledAt:yyyy-MM-dd HH:mm:ss}\r\n" +
            $"Reason: {reason}",
            connection,
            transaction);
    }
}
