/*
 * Builds the report tables for the daily reconciliation screen and for the sales and purchases
 * analysis views from the MySQL database. Each public method opens its own connection through
 * GetConnection, runs one aggregate or listing query over a half-open range from midnight of the
 * first day up to midnight after the last day, and loads the reader into a DataTable. The daily
 * reconciliation result then passes through SplitPaymentReporting, then CustomerDepositAccounting,
 * and finally the local OtherIncome step, and all of them reuse the same open connection. Sales
 * queries leave out cancelled sales, and purchase queries have no such filter.
 */
using System;
using System.Data;
using MySqlConnector;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Adds the day's non-voided OtherIncome totals into the payment-method columns of the
        /// first reconciliation row, changing the table in place. For example, if CashReceived
        /// holds 500 and the OtherIncome rows for that day paid in Cash sum to 120, CashReceived
        /// becomes 620. If there are no rows, or the OtherIncome table does not exist, the table
        /// comes back unchanged.
        /// </summary>
        private static DataTable AddOtherIncomeToDailyReconciliation(
            MySqlConnection connection,
            DataTable table,
            DateTime selectedDate)
        {
            // Only Rows[0] is ever updated, so this guard stops the indexer further down from
            // throwing on an empty table.
            if (table.Rows.Count == 0)
            {
                return table;
            }

            bool otherIncomeTableExists;

            using (MySqlCommand tableCommand = connection.CreateCommand())
            {
                // The check is limited to the current schema via DATABASE() and to real tables, so
                // a view named OtherIncome does not count. ExecuteScalar returns an object, and
                // Convert turns the count into a number that can be compared.
                tableCommand.CommandText = @"SELECT COUNT(*)
FROM information_schema.TABLES
WHERE TABLE_SCHEMA = DATABASE()
  AND TABLE_NAME = 'OtherIncome'
  AND TABLE_TYPE = 'BASE TABLE';";

                otherIncomeTableExists =
                    Convert.ToInt64(tableCommand.ExecuteScalar()) != 0;
            }

            // When the table is absent, the reconciliation carries no other income at all, and the
            // query below does not fail.
            if (!otherIncomeTableExists)
            {
                return table;
            }

            using MySqlCommand command = connection.CreateCommand();

            // Returns one row per distinct payment method. Voided entries are excluded, and the
            // day uses the same half-open bounds as the main reconciliation query.
            command.CommandText = @"SELECT PaymentMethod, SUM(Amount) AS TotalAmount
FROM OtherIncome
WHERE IncomeDate >= @FromDate
  AND IncomeDate < @ToDateExclusive
  AND IsVoided = 0
GROUP BY PaymentMethod;";

            // These bounds are bound as DateTime values, while the other queries in this file pass
            // formatted strings. Both forms stand for midnight of the selected day and midnight of
            // the next day.
            command.Parameters.AddWithValue("@FromDate", selectedDate.Date);
            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                selectedDate.Date.AddDays(1));

            using MySqlDataReader reader = command.ExecuteReader();

            // The reconciliation query produces a single row, and every per-method total is added
            // onto it.
            DataRow row = table.Rows[0];

            while (reader.Read())
            {
                string paymentMethod = reader.GetString(0);

                // The match is exact and case-sensitive, and the labels are the same ones the
                // reconciliation query filters on. Any other stored method throws and aborts the
                // whole reconciliation, so a new payment method needs both a new label here and a
                // matching column.
                string columnName = paymentMethod switch
                {
                    "Cash" => "CashReceived",
                    "Mobile Money" => "MobileMoneyReceived",
                    "Card" => "CardReceived",
                    "Bank Transfer" => "BankTransferReceived",
                    "Other" => "OtherReceived",
                    _ => throw new DataException(
                        "Unknown Other Income payment method.")
                };

                // Convert accepts whichever numeric type the provider returns for SUM.
                decimal totalAmount =
                    Convert.ToDecimal(reader.GetValue(1));

                // This is a read-add-write on the existing cell. The main query fills each
                // Received column through COALESCE, so the value being read is a number and not
                // DBNull.
                row[columnName] = Convert.ToDecimal(row[columnName])
                    + totalAmount;
            }

            return table;
        }
        /// <summary>
        /// Returns a one-row table of the selected day's totals. Each Received column adds three
        /// parts for that method. The first is the full total of sales paid that way, the second is
        /// the initial payments on credit sales made that day, and the third is the credit
        /// repayments dated that day. For example, 400 in cash sales, 50 initial cash on a new
        /// credit sale and 30 cash repaid on an older one give a CashReceived of 480.
        /// </summary>
        public static DataTable GetDailyReconciliation(DateTime selectedDate)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            // Date drops the time of day, so a selected time of 15:30 still starts the range at
            // 00:00:00 of that day.
            string fromDateTime =
                selectedDate.Date.ToString("yyyy-MM-dd HH:mm:ss");

            // Midnight of the following day is the exclusive upper bound, so sales timestamped
            // late in the evening still fall inside the range.
            string toDateExclusive =
                selectedDate.Date.AddDays(1)
                    .ToString("yyyy-MM-dd HH:mm:ss");

            using var command = connection.CreateCommand();

            // The SELECT has no FROM and every column is a scalar subquery, so the result is
            // always exactly one row, even on a day with no activity. COALESCE turns the null that
            // SUM gives over no rows into 0, and COUNT needs no such guard. Repayments are
            // filtered on their own PaymentDate, so money collected today on credit sales from
            // earlier days is counted. Repayments on a sale that was later cancelled are dropped.
            // NewCreditOutstanding is CreditAmount minus InitialPayment at creation and ignores
            // any repayments. Expenses have no cancellation filter. An expense whose method is
            // outside the listed values falls into neither expense column.
            command.CommandText =
@"SELECT

    -- SALES
    COALESCE(
        (
            SELECT SUM(s.TotalAmount)
            FROM Sales s
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS TotalSales,

    (
        SELECT COUNT(*)
        FROM Sales s
        WHERE s.SaleDate >= @FromDate
          AND s.SaleDate < @ToDateExclusive
          AND s.IsCancelled = 0
    ) AS SaleCount,

    -- MONEY RECEIVED: CASH
    COALESCE(
        (
            SELECT SUM(s.TotalAmount)
            FROM Sales s
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.PaymentMethod = 'Cash'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cs.InitialPayment)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND cs.InitialPaymentMethod = 'Cash'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            INNER JOIN CreditSales cs
                ON cs.Id = cp.CreditSaleId
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE cp.PaymentDate >= @FromDate
              AND cp.PaymentDate < @ToDateExclusive
              AND cp.PaymentMethod = 'Cash'
              AND s.IsCancelled = 0
        ),
        0
    ) AS CashReceived,

    -- MONEY RECEIVED: MOBILE MONEY
    COALESCE(
        (
            SELECT SUM(s.TotalAmount)
            FROM Sales s
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.PaymentMethod = 'Mobile Money'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cs.InitialPayment)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND cs.InitialPaymentMethod = 'Mobile Money'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            INNER JOIN CreditSales cs
                ON cs.Id = cp.CreditSaleId
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE cp.PaymentDate >= @FromDate
              AND cp.PaymentDate < @ToDateExclusive
              AND cp.PaymentMethod = 'Mobile Money'
              AND s.IsCancelled = 0
        ),
        0
    ) AS MobileMoneyReceived,

    -- MONEY RECEIVED: CARD
    COALESCE(
        (
            SELECT SUM(s.TotalAmount)
            FROM Sales s
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.PaymentMethod = 'Card'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cs.InitialPayment)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND cs.InitialPaymentMethod = 'Card'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            INNER JOIN CreditSales cs
                ON cs.Id = cp.CreditSaleId
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE cp.PaymentDate >= @FromDate
              AND cp.PaymentDate < @ToDateExclusive
              AND cp.PaymentMethod = 'Card'
              AND s.IsCancelled = 0
        ),
        0
    ) AS CardReceived,

    -- MONEY RECEIVED: BANK TRANSFER
    COALESCE(
        (
            SELECT SUM(s.TotalAmount)
            FROM Sales s
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.PaymentMethod = 'Bank Transfer'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cs.InitialPayment)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND cs.InitialPaymentMethod = 'Bank Transfer'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            INNER JOIN CreditSales cs
                ON cs.Id = cp.CreditSaleId
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE cp.PaymentDate >= @FromDate
              AND cp.PaymentDate < @ToDateExclusive
              AND cp.PaymentMethod = 'Bank Transfer'
              AND s.IsCancelled = 0
        ),
        0
    ) AS BankTransferReceived,

    -- MONEY RECEIVED: OTHER
    COALESCE(
        (
            SELECT SUM(s.TotalAmount)
            FROM Sales s
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.PaymentMethod = 'Other'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cs.InitialPayment)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND cs.InitialPaymentMethod = 'Other'
              AND s.IsCancelled = 0
        ),
        0
    )
    +
    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            INNER JOIN CreditSales cs
                ON cs.Id = cp.CreditSaleId
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE cp.PaymentDate >= @FromDate
              AND cp.PaymentDate < @ToDateExclusive
              AND cp.PaymentMethod = 'Other'
              AND s.IsCancelled = 0
        ),
        0
    ) AS OtherReceived,

    -- CREDIT SALES CREATED ON THE SELECTED DAY
    COALESCE(
        (
            SELECT SUM(cs.CreditAmount)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS NewCreditSales,

    COALESCE(
        (
            SELECT SUM(cs.InitialPayment)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS CreditPaidInitially,

    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            INNER JOIN CreditSales cs
                ON cs.Id = cp.CreditSaleId
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE cp.PaymentDate >= @FromDate
              AND cp.PaymentDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS CreditRepaymentsReceived,

    -- NEW CREDIT LEFT UNPAID WHEN TODAY'S CREDIT SALES WERE CREATED
    COALESCE(
        (
            SELECT SUM(
                cs.CreditAmount
                - cs.InitialPayment
            )
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS NewCreditOutstanding,

    -- CASH EXPENSES
    COALESCE(
        (
            SELECT SUM(e.Amount)
            FROM Expenses e
            WHERE e.ExpenseDate >= @FromDate
              AND e.ExpenseDate < @ToDateExclusive
              AND e.PaymentMethod = 'Cash'
        ),
        0
    ) AS CashExpenses,

    -- NON-CASH EXPENSES
    COALESCE(
        (
            SELECT SUM(e.Amount)
            FROM Expenses e
            WHERE e.ExpenseDate >= @FromDate
              AND e.ExpenseDate < @ToDateExclusive
              AND e.PaymentMethod IN
              (
                  'Mobile Money',
                  'Card',
                  'Bank Transfer',
                  'Other'
              )
        ),
        0
    ) AS NonCashExpenses;";

            // Both names appear many times in the SQL, and each occurrence binds to the same
            // value.
            command.Parameters.AddWithValue("@FromDate", fromDateTime);
            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDateExclusive);

            using MySqlDataReader reader = command.ExecuteReader();

            DataTable table = new DataTable();
            // Load builds the columns from the result schema, so the column names match the SQL
            // aliases the later steps index by.
            table.Load(reader);

            // Steps run from the innermost call outward: split payments first, then customer
            // deposits, then other income. Each step takes the current table and returns the table
            // passed to the next step.
            return AddOtherIncomeToDailyReconciliation(connection, CustomerDepositAccounting.AddToDailyReconciliation(connection, SplitPaymentReporting.AddToDailyReconciliation(connection, table, selectedDate), selectedDate), selectedDate);
        }

        /// <summary>
        /// Returns one summary row for all days from fromDate through toDate inclusive. For
        /// example, Monday to Wednesday covers midnight Monday up to midnight Thursday. If toDate
        /// falls before fromDate, the range is empty and every column is 0.
        /// </summary>
        public static DataTable GetSalesAnalysisSummary(
            DateTime fromDate,
            DateTime toDate)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            // AverageSale falls back to 0 when there are no sales, because AVG returns null in
            // that case. LaterCreditPayments counts repayments dated in the range, whatever the
            // sale date. OutstandingCredit takes credit sales made in the range and subtracts all
            // of their repayments, with no date bound, so it shows the current balance rather than
            // the balance at toDate. For example, credit 300, initial payment 100 and repayments
            // of 50 and 70 leave 80.
            command.CommandText = @"SELECT
    COALESCE(
        (
            SELECT SUM(s.TotalAmount)
            FROM Sales s
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS SalesRevenue,

    (
        SELECT COUNT(*)
        FROM Sales s
        WHERE s.SaleDate >= @FromDate
          AND s.SaleDate < @ToDateExclusive
          AND s.IsCancelled = 0
    ) AS SaleCount,

    COALESCE(
        (
            SELECT AVG(s.TotalAmount)
            FROM Sales s
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS AverageSale,

    COALESCE(
        (
            SELECT SUM(cs.CreditAmount)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS CreditSales,

    COALESCE(
        (
            SELECT SUM(cs.InitialPayment)
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS InitialCreditPayments,

    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            INNER JOIN CreditSales cs
                ON cs.Id = cp.CreditSaleId
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE cp.PaymentDate >= @FromDate
              AND cp.PaymentDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS LaterCreditPayments,

    COALESCE(
        (
            SELECT SUM(
                (cs.CreditAmount - cs.InitialPayment)
                -
                COALESCE(
                    (
                        SELECT SUM(cp.Amount)
                        FROM CreditPayments cp
                        WHERE cp.CreditSaleId = cs.Id
                    ),
                    0
                )
            )
            FROM CreditSales cs
            INNER JOIN Sales s
                ON s.Id = cs.SaleId
            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS OutstandingCredit;";

            // The time of day is dropped, so the range always starts at 00:00:00 of fromDate.
            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            // Adding one day makes toDate itself fully included under the strict less-than
            // comparison.
            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            using MySqlDataReader reader = command.ExecuteReader();

            DataTable table = new DataTable();
            table.Load(reader);

            return table;
        }

        /// <summary>
        /// Returns one row per payment method stored on non-cancelled sales in the range. Rows are
        /// ordered by revenue from highest to lowest, with the method name breaking ties. The
        /// split-payment step then adjusts this table.
        /// </summary>
        public static DataTable GetSalesByPaymentMethod(DateTime fromDate, DateTime toDate)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText = @"SELECT
    PaymentMethod,
    COUNT(*) AS SaleCount,
    COALESCE(SUM(TotalAmount), 0) AS SalesRevenue
FROM Sales
WHERE SaleDate >= @FromDate
  AND SaleDate < @ToDateExclusive
  AND IsCancelled = 0
GROUP BY PaymentMethod
ORDER BY SalesRevenue DESC, PaymentMethod;";

            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            using MySqlDataReader reader = command.ExecuteReader();

            DataTable table = new DataTable();
            table.Load(reader);

            // The split-payment step receives the dates as passed in, not truncated to midnight
            // like the bounds above.
            return SplitPaymentReporting.AddToSalesByPaymentMethod(connection, table, fromDate, toDate);
        }

        /// <summary>
        /// Lists individual non-cancelled sales in the range with their amounts, newest first. Id
        /// DESC gives a stable order when two sales share the same timestamp.
        /// </summary>
        public static DataTable GetSalesAnalysisTransactions(
            DateTime fromDate,
            DateTime toDate)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText = @"SELECT
    Id AS SaleId,
    SaleNumber,
    SaleDate,
    PaymentMethod,
    Subtotal,
    DiscountAmount,
    TotalAmount
FROM Sales
WHERE SaleDate >= @FromDate
  AND SaleDate < @ToDateExclusive
  AND IsCancelled = 0
ORDER BY SaleDate DESC, Id DESC;";

            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            using MySqlDataReader reader = command.ExecuteReader();

            DataTable table = new DataTable();
            table.Load(reader);

            return table;
        }

        /// <summary>
        /// The aggregates have no GROUP BY, so exactly one row comes back even with no purchases: a
        /// count of 0 and a total of 0 through COALESCE. Purchases are not filtered by any
        /// cancellation or void flag.
        /// </summary>
        public static DataTable GetPurchasesAnalysisSummary(
            DateTime fromDate,
            DateTime toDate)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText = @"SELECT
    COALESCE(SUM(TotalCost), 0) AS TotalPurchases,
    COUNT(*) AS PurchaseCount

FROM InventoryPurchases

WHERE PurchaseDate >= @FromDate
  AND PurchaseDate < @ToDateExclusive;";

            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            using MySqlDataReader reader = command.ExecuteReader();

            DataTable table = new DataTable();
            table.Load(reader);

            return table;
        }

        /// <summary>
        /// Returns one row per inventory item that had purchases in the range, with the largest
        /// total cost first and ties ordered by name. The inner join leaves out purchases whose
        /// item row no longer exists, and items without purchases do not appear.
        /// </summary>
        public static DataTable GetPurchasesByInventoryItem(
            DateTime fromDate,
            DateTime toDate)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            // AverageUnitCost is a weighted average of total cost over total quantity, not the
            // mean of UnitCost values. For example, 10 units for 50 and 30 units for 90 give 140 /
            // 40 = 3.5. NULLIF turns a zero quantity into null so the division yields null, which
            // COALESCE reports as 0.
            command.CommandText = @"SELECT
    i.Id AS InventoryItemId,
    i.Name AS InventoryItem,
    i.Unit,

    COALESCE(SUM(p.Quantity), 0)
        AS QuantityPurchased,

    COALESCE(
        SUM(p.TotalCost) /
        NULLIF(SUM(p.Quantity), 0),
        0
    ) AS AverageUnitCost,

    COALESCE(SUM(p.TotalCost), 0)
        AS TotalCost

FROM InventoryPurchases p

INNER JOIN InventoryItems i
    ON i.Id = p.InventoryItemId

WHERE p.PurchaseDate >= @FromDate
  AND p.PurchaseDate < @ToDateExclusive

GROUP BY
    i.Id,
    i.Name,
    i.Unit

ORDER BY TotalCost DESC,
         i.Name;";

            // The range starts at midnight of fromDate.
            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            // The upper bound is midnight after toDate, so toDate is included.
            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            using MySqlDataReader reader = command.ExecuteReader();

            DataTable table = new DataTable();
            table.Load(reader);

            return table;
        }

        /// <summary>
        /// Lists each purchase in the range with its item name and unit, newest first. Id DESC
        /// orders purchases that share a timestamp. The inner join drops purchases whose item is
        /// missing.
        /// </summary>
        public static DataTable GetPurchaseHistoryReport(
            DateTime fromDate,
            DateTime toDate)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText = @"SELECT
    p.Id AS PurchaseId,
    p.PurchaseDate,
    i.Name AS InventoryItem,
    i.Unit,
    p.Quantity,
    p.UnitCost,
    p.TotalCost,
    p.Notes

FROM InventoryPurchases p

INNER JOIN InventoryItems i
    ON i.Id = p.InventoryItemId

WHERE p.PurchaseDate >= @FromDate
  AND p.PurchaseDate < @ToDateExclusive

ORDER BY
    p.PurchaseDate DESC,
    p.Id DESC;";

            // Uses the same midnight start as the other purchase reports, so all of them cover
            // identical days.
            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            // The exclusive bound is midnight after toDate, matching the other reports in this
            // file.
            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString(
                    "yyyy-MM-dd HH:mm:ss"));

            using MySqlDataReader reader = command.ExecuteReader();

            DataTable table = new DataTable();
            table.Load(reader);

            return table;
        }
    }
}
