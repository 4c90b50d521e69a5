/*
 * Adds per-method amounts from SalePayments into report tables supplied by the caller. Two readers
 * sum SalePayments by method over a half-open date range. One covers non-cancelled Split Payment
 * and Customer Deposit sales; the other covers credit sales whose initial payment was split. The
 * reconciliation and collection helpers add these sums into named columns of the table's first
 * row. The breakdown helper drops the header-level Split Payment and Customer Deposit rows, merges
 * the per-method sums, adds one deposit row from CustomerDepositTransactions, and returns a sorted
 * copy. GetSalePayments opens its own connection; the others use the caller's, which must already
 * be open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace DalleTra.Data;

/// <summary>
/// Adds child split-payment methods to the existing aggregate result sets used
/// by reports and dashboards.
/// </summary>
internal static class SplitPaymentReporting
{
    /// <summary>
    /// SaleCount counts distinct sales per method, so a sale with two cash rows counts once under
    /// Cash.
    /// </summary>
    private static Dictionary<string, (decimal Amount, long SaleCount)> ReadSplitAmounts(
        MySqlConnection connection, DateTime fromDate, DateTime toDateExclusive)
    {
        var rows = new Dictionary<string, (decimal Amount, long SaleCount)>(StringComparer.Ordinal);
        using var command = connection.CreateCommand();
        command.CommandText = @"SELECT
    p.PaymentMethod,
    COALESCE(SUM(p.Amount), 0) AS Amount,
    COUNT(DISTINCT s.Id) AS SaleCount
FROM SalePayments p
INNER JOIN Sales s ON s.Id = p.SaleId
WHERE s.PaymentMethod IN ('Split Payment', 'Customer Deposit')
  AND s.IsCancelled = 0
  AND s.SaleDate >= @FromDate
  AND s.SaleDate < @ToDateExclusive
GROUP BY p.PaymentMethod;";
        command.Parameters.AddWithValue("@FromDate", fromDate);
        command.Parameters.AddWithValue("@ToDateExclusive", toDateExclusive);

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            string method = reader.GetString(reader.GetOrdinal("PaymentMethod"));
            // GROUP BY yields one row per method, so Add does not meet a duplicate key.
            rows.Add(method, (
                Convert.ToDecimal(reader["Amount"]),
                Convert.ToInt64(reader["SaleCount"])));
        }
        return rows;
    }

    private static Dictionary<string, decimal> ReadSplitCreditInitialAmounts(
        MySqlConnection connection, DateTime fromDate, DateTime toDateExclusive)
    {
        var rows = new Dictionary<string, decimal>(StringComparer.Ordinal);
        using var command = connection.CreateCommand();
        // Only the split portions of credit sales' initial payments are summed; the credit balance
        // is not included.
        command.CommandText = @"SELECT p.PaymentMethod, COALESCE(SUM(p.Amount), 0) AS Amount
FROM SalePayments p
INNER JOIN Sales s ON s.Id = p.SaleId
INNER JOIN CreditSales cs ON cs.SaleId = s.Id
WHERE s.PaymentMethod = 'Credit'
  AND cs.InitialPaymentMethod = 'Split Payment'
  AND s.IsCancelled = 0
  AND s.SaleDate >= @FromDate
  AND s.SaleDate < @ToDateExclusive
GROUP BY p.PaymentMethod;";
        command.Parameters.AddWithValue("@FromDate", fromDate);
        command.Parameters.AddWithValue("@ToDateExclusive", toDateExclusive);

        using var reader = command.ExecuteReader();
        while (reader.Read())
            rows.Add(reader.GetString(0), Convert.ToDecimal(reader["Amount"]));
        return rows;
    }

    private static bool IsNonCash(string method) =>
        method == "Mobile Money" || method == "Card" || method == "Bank Transfer" || method == "Other";

    internal static DataTable AddToDailyReconciliation(
        MySqlConnection connection, DataTable table, DateTime selectedDate)
    {
        // An empty table is returned unchanged, and only the first row is ever updated.
        if (table.Rows.Count == 0) return table;
        // Methods absent from this map are skipped.
        var target = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Cash"] = "CashReceived",
            ["Mobile Money"] = "MobileMoneyReceived",
            ["Card"] = "CardReceived",
            ["Bank Transfer"] = "BankTransferReceived",
            ["Other"] = "OtherReceived"
        };
        var row = table.Rows[0];
        // Date to the next midnight covers the whole calendar day whatever the time part; 14:30
        // gives that day's 00:00 up to the following 00:00.
        foreach (var kvp in ReadSplitAmounts(connection, selectedDate.Date, selectedDate.Date.AddDays(1)))
        {
            if (!target.TryGetValue(kvp.Key, out string column)) continue;
            // Existing column values must convert to decimal; Convert.ToDecimal throws on DBNull.
            row[column] = Convert.ToDecimal(row[column]) + kvp.Value.Amount;
        }
        // Split initial payments on credit sales are added into the same columns.
        foreach (var kvp in ReadSplitCreditInitialAmounts(connection, selectedDate.Date, selectedDate.Date.AddDays(1)))
        {
            if (!target.TryGetValue(kvp.Key, out string column)) continue;
            row[column] = Convert.ToDecimal(row[column]) + kvp.Value;
        }
        return table;
    }

    internal static DataTable AddToDashboardCollections(
        MySqlConnection connection, DataTable table, DateTime fromDate, DateTime toDateExclusive)
    {
        if (table.Rows.Count == 0) return table;
        var row = table.Rows[0];
        foreach (var kvp in ReadSplitAmounts(connection, fromDate, toDateExclusive))
        {
            AddCollectionAmount(row, kvp.Key, kvp.Value.Amount);
        }
        foreach (var kvp in ReadSplitCreditInitialAmounts(connection, fromDate, toDateExclusive))
        {
            AddCollectionAmount(row, kvp.Key, kvp.Value);
        }
        return table;
    }

    /// <summary>
    /// Cash adds to CashReceived and TotalReceived. Mobile Money adds to MobileMoneyReceived,
    /// NonCashReceived and TotalReceived. Card, Bank Transfer and Other add to NonCashReceived and
    /// TotalReceived, and any other method adds nothing.
    /// </summary>
    private static void AddCollectionAmount(DataRow row, string method, decimal amount)
    {
        if (method == "Cash") row["CashReceived"] = Convert.ToDecimal(row["CashReceived"]) + amount;
        if (method == "Mobile Money") row["MobileMoneyReceived"] = Convert.ToDecimal(row["MobileMoneyReceived"]) + amount;
        if (IsNonCash(method)) row["NonCashReceived"] = Convert.ToDecimal(row["NonCashReceived"]) + amount;
        if (method == "Cash" || IsNonCash(method)) row["TotalReceived"] = Convert.ToDecimal(row["TotalReceived"]) + amount;
    }

    /// <summary>
    /// The inclusive toDate becomes the exclusive next midnight.
    /// </summary>
    internal static DataTable AddToSalesByPaymentMethod(
        MySqlConnection connection, DataTable table, DateTime fromDate, DateTime toDate) =>
        AddToMethodBreakdown(connection, table, fromDate.Date, toDate.Date.AddDays(1), "SalesRevenue");

    /// <summary>
    /// monthStart is used as given, not truncated to a date, and the range runs one calendar month
    /// from it.
    /// </summary>
    internal static DataTable AddToDashboardPaymentMethods(
        MySqlConnection connection, DataTable table, DateTime monthStart) =>
        AddToMethodBreakdown(connection, table, monthStart, monthStart.AddMonths(1), "TotalAmount");

    private static DataTable AddToMethodBreakdown(
        MySqlConnection connection, DataTable table, DateTime fromDate,
        DateTime toDateExclusive, string amountColumn)
    {
        // Iterating backwards keeps RemoveAt from shifting rows not yet visited.
        for (int i = table.Rows.Count - 1; i >= 0; i--)
        {
            if (string.Equals(Convert.ToString(table.Rows[i]["PaymentMethod"]), "Split Payment", StringComparison.Ordinal) || string.Equals(Convert.ToString(table.Rows[i]["PaymentMethod"]), "Customer Deposit", StringComparison.Ordinal))
                table.Rows.RemoveAt(i);
        }
        // Each sum merges into the row with the same label, or into a new zeroed row; an existing
        // Cash row of 500 over 10 sales plus split cash of 40 over 2 sales becomes 540 over 12.
        foreach (var kvp in ReadSplitAmounts(connection, fromDate, toDateExclusive))
        {
            DataRow target = null;
            foreach (DataRow existing in table.Rows)
            {
                if (string.Equals(Convert.ToString(existing["PaymentMethod"]), kvp.Key, StringComparison.Ordinal))
                { target = existing; break; }
            }
            if (target == null)
            {
                target = table.NewRow();
                target["PaymentMethod"] = kvp.Key;
                target["SaleCount"] = 0L;
                target[amountColumn] = 0m;
                table.Rows.Add(target);
            }
            target["SaleCount"] = Convert.ToInt64(target["SaleCount"]) + kvp.Value.SaleCount;
            target[amountColumn] = Convert.ToDecimal(target[amountColumn]) + kvp.Value.Amount;
        }

        // The applied-deposit share comes from CustomerDepositTransactions rather than
        // SalePayments, and a row is added only when its sum is positive.
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT COALESCE(SUM(t.Amount),0), COUNT(DISTINCT s.Id)\nFROM CustomerDepositTransactions t\nJOIN Sales s ON s.Id = t.SaleId\nWHERE t.TransactionType = 'AppliedToSale'\n  AND s.PaymentMethod = 'Customer Deposit'\n  AND s.IsCancelled = 0\n  AND s.SaleDate >= @from AND s.SaleDate < @to";
            command.Parameters.AddWithValue("@from", fromDate);
            command.Parameters.AddWithValue("@to", toDateExclusive);
            using var reader = command.ExecuteReader();
            if (reader.Read())
            {
                decimal amount = reader.GetDecimal(0);
                long count = reader.GetInt64(1);
                if (amount > 0)
                {
                    var row = table.NewRow();
                    row["PaymentMethod"] = "Customer Deposit";
                    row["SaleCount"] = count;
                    row[amountColumn] = amount;
                    table.Rows.Add(row);
                }
            }
        }

        // Clone copies only the schema and ImportRow copies each row, so the caller gets a new
        // table sorted by amount descending, then method ascending, while the input keeps its
        // order.
        var sorted = table.Clone();
        DataRow[] rows = table.Select(string.Empty, amountColumn + " DESC, PaymentMethod ASC");
        foreach (DataRow row in rows) sorted.ImportRow(row);
        return sorted;
    }

    /// <summary>
    /// Throws for a non-positive id and returns the sale's rows in insertion order by Id.
    /// </summary>
    internal static DataTable GetSalePayments(int saleId)
    {
        if (saleId <= 0)
            throw new ArgumentOutOfRangeException(nameof(saleId));

        using var connection = DatabaseHelper.GetConnection();
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = @"SELECT PaymentMethod, Amount, AmountTendered, ChangeAmount, Reference
FROM SalePayments
WHERE SaleId = @SaleId
ORDER BY Id;";
        command.Parameters.AddWithValue("@SaleId", saleId);
        using var reader = command.ExecuteReader();
        var table = new DataTable();
        // Load builds the columns from the reader's schema.
        table.Load(reader);
        return table;
    }
}
