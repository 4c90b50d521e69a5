/*
 * Builds the figures for a sales dashboard and manages stored application settings and password
 * hashes on a MySQL database. Each dashboard method opens its own connection and runs one
 * aggregate query, so every summary comes back as a one-row DataTable with a zero in place of any
 * sum or count that has no matching rows. The collections summary then passes that single row
 * through three follow-up helpers in a fixed order, and each one adds to the totals the previous
 * one returned. The category methods store their list as JSON through GetSetting and SaveSetting.
 * SaveSetting writes the new value and its audit entry in one transaction.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Adds non-voided OtherIncome rows in the half-open range [fromDate, toDateExclusive) to
        /// the collection totals in the first row of the given table. It adds to the existing
        /// values and never replaces them, so the table must already hold the four named columns
        /// with non-null numeric values. It returns the same table instance it receives.
        /// </summary>
        private static DataTable AddOtherIncomeToDashboardCollections(
            MySqlConnection connection,
            DataTable table,
            DateTime fromDate,
            DateTime toDateExclusive)
        {
            // With no row there is nothing to add to, and the OtherIncome lookup is skipped
            // entirely.
            if (table.Rows.Count == 0)
            {
                return table;
            }

            // Looks in the current database schema for a base table named OtherIncome, so the
            // method still works on a database that has no such table.
            using (MySqlCommand tableCommand = connection.CreateCommand())
            {
                tableCommand.CommandText =
                    @"SELECT COUNT(*)
FROM information_schema.TABLES
WHERE TABLE_SCHEMA = DATABASE()
  AND TABLE_NAME = 'OtherIncome'
  AND TABLE_TYPE = 'BASE TABLE';";

                // When the table is missing, the totals pass through unchanged and no income query
                // runs.
                if (Convert.ToInt64(tableCommand.ExecuteScalar()) == 0)
                {
                    return table;
                }
            }

            using var command = connection.CreateCommand();

            // TotalReceived adds up every non-voided row whatever its payment method, while the
            // other three columns count only the listed methods. Mobile Money is counted both in
            // MobileMoneyReceived and in NonCashReceived.
            command.CommandText =
            @"SELECT
    COALESCE(SUM(
        CASE WHEN PaymentMethod = 'Cash'
        THEN Amount ELSE 0 END
    ), 0) AS CashReceived,

    COALESCE(SUM(
        CASE WHEN PaymentMethod = 'Mobile Money'
        THEN Amount ELSE 0 END
    ), 0) AS MobileMoneyReceived,

    COALESCE(SUM(
        CASE WHEN PaymentMethod IN
            ('Mobile Money', 'Card', 'Bank Transfer', 'Other')
        THEN Amount ELSE 0 END
    ), 0) AS NonCashReceived,

    COALESCE(SUM(Amount), 0) AS TotalReceived

FROM OtherIncome
WHERE IncomeDate >= @FromDate
  AND IncomeDate < @ToDateExclusive
  AND IsVoided = 0;";

            command.Parameters.AddWithValue("@FromDate", fromDate);
            command.Parameters.AddWithValue("@ToDateExclusive", toDateExclusive);

            using var reader = command.ExecuteReader();

            // An aggregate query without GROUP BY returns exactly one row, and COALESCE turns an
            // empty range into zeros, so this branch runs whenever the query succeeds.
            if (reader.Read())
            {
                DataRow row = table.Rows[0];

                foreach (string column in new[]
                {
                    "CashReceived",
                    "MobileMoneyReceived",
                    "NonCashReceived",
                    "TotalReceived"
                })
                {
                    // Each column is added in place. For example, a CashReceived of 500 plus 120
                    // of cash other income becomes 620.
                    row[column] = Convert.ToDecimal(row[column])
                        + Convert.ToDecimal(reader.GetValue(
                            reader.GetOrdinal(column)));
                }
            }

            return table;
        }

        /// <summary>
        /// Returns one row with cash, mobile money, non-cash and total money received in [fromDate,
        /// toDateExclusive). The row combines sales, credit payments and the three follow-up
        /// helpers.
        /// </summary>
        public static DataTable GetDashboardCollectionsSummary(
            DateTime fromDate,
            DateTime toDateExclusive)
        {
            // The range must be non-empty. Equal start and end instants throw, as does a start
            // later than the end.
            if (fromDate >= toDateExclusive)
            {
                throw new ArgumentException("The collections date range is invalid.");
            }

            using var connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            // The subquery stacks three kinds of payment with UNION ALL. These are whole ordinary
            // sales, initial payments taken when a credit sale was made, and later credit
            // payments. The first two are filtered by SaleDate and the third by PaymentDate, so a
            // payment made in the range counts even when its sale is older. Each branch drops
            // cancelled sales and keeps only the five listed methods, so TotalReceived here equals
            // CashReceived plus NonCashReceived.
            command.CommandText =
            @"SELECT
    COALESCE(SUM(
        CASE
            WHEN payments.PaymentMethod = 'Cash'
            THEN payments.Amount
            ELSE 0
        END
    ), 0) AS CashReceived,

    COALESCE(SUM(
        CASE
            WHEN payments.PaymentMethod = 'Mobile Money'
            THEN payments.Amount
            ELSE 0
        END
    ), 0) AS MobileMoneyReceived,

    COALESCE(SUM(
        CASE
            WHEN payments.PaymentMethod IN
            (
                'Mobile Money',
                'Card',
                'Bank Transfer',
                'Other'
            )
            THEN payments.Amount
            ELSE 0
        END
    ), 0) AS NonCashReceived,

    COALESCE(SUM(payments.Amount), 0)
        AS TotalReceived

FROM
(
    -- Payments from ordinary sales.
    SELECT
        s.PaymentMethod,
        s.TotalAmount AS Amount
    FROM Sales s
    WHERE s.SaleDate >= @FromDate
      AND s.SaleDate < @ToDateExclusive
      AND s.IsCancelled = 0
      AND s.PaymentMethod IN
      (
          'Cash',
          'Mobile Money',
          'Card',
          'Bank Transfer',
          'Other'
      )

    UNION ALL

    -- Initial payments made during credit sales.
    SELECT
        cs.InitialPaymentMethod AS PaymentMethod,
        cs.InitialPayment AS Amount
    FROM CreditSales cs
    INNER JOIN Sales s
        ON s.Id = cs.SaleId
    WHERE s.SaleDate >= @FromDate
      AND s.SaleDate < @ToDateExclusive
      AND s.IsCancelled = 0
      AND cs.InitialPaymentMethod IN
      (
          'Cash',
          'Mobile Money',
          'Card',
          'Bank Transfer',
          'Other'
      )

    UNION ALL

    -- Later payments received against credit sales.
    SELECT
        cp.PaymentMethod,
        cp.Amount
    FROM CreditPayments cp
    INNER JOIN CreditSales cs
        ON cs.Id = cp.CreditSaleId
    INNER JOIN Sales s
        ON s.Id = cs.SaleId
    WHERE cp.PaymentDate >= @FromDate
      AND cp.PaymentDate < @ToDateExclusive
      AND s.IsCancelled = 0
      AND cp.PaymentMethod IN
      (
          'Cash',
          'Mobile Money',
          'Card',
          'Bank Transfer',
          'Other'
      )
) AS payments;";

            // The bounds are sent as formatted text, so any fractional seconds are dropped before
            // comparison.
            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDateExclusive.ToString("yyyy-MM-dd HH:mm:ss"));

            using var reader = command.ExecuteReader();

            DataTable table = new();
            table.Load(reader);
            // The additions run from the inside out: split payments first, then customer deposits,
            // then other income. Each step receives the table returned by the step before.
            return AddOtherIncomeToDashboardCollections(
                connection,
                CustomerDepositAccounting.AddToDashboardCollections(
                    connection,
                    SplitPaymentReporting.AddToDashboardCollections(
                        connection,
                        table,
                        fromDate,
                        toDateExclusive),
                    fromDate,
                    toDateExclusive),
                fromDate,
                toDateExclusive);
        }

        /// <summary>
        /// Returns one row with today's sales and transaction count, this month's sales,
        /// outstanding credit, credit collected this month and the number of low-stock items. It
        /// has no cost, expense or inventory value figures.
        /// </summary>
        public static DataTable GetDashboardOperationalSummary()
        {
            using var connection = GetConnection();
            connection.Open();

            // All bounds use local midnight and half-open ranges. "Today" is [today, tomorrow),
            // and the month runs from its first day up to the first day of the next month, which
            // AddMonths handles across a year end.
            DateTime today = DateTime.Today;

            DateTime tomorrow =
                today.AddDays(1);

            DateTime monthStart =
                new DateTime(
                    today.Year,
                    today.Month,
                    1);

            DateTime nextMonth =
                monthStart.AddMonths(1);

            using var command = connection.CreateCommand();

            // OutstandingCredit subtracts the initial payment and the sum of later payments from
            // each non-cancelled credit sale. For example, credit of 1000 with 200 paid up front
            // and later payments of 300 and 100 leaves 400. MonthCreditCollected adds initial
            // payments on sales dated this month to later payments dated this month. LowStockItems
            // counts active items whose summed stock movements are at or below ReorderLevel. An
            // item with no movements counts as stock 0.
            command.CommandText =
            @"SELECT
    -- TODAY SALES
    COALESCE((
        SELECT SUM(s.TotalAmount)
        FROM Sales s
        WHERE s.SaleDate >= @Today
          AND s.SaleDate < @Tomorrow
          AND s.IsCancelled = 0
    ), 0) AS TodaySales,

    -- TODAY TRANSACTIONS
    COALESCE((
        SELECT COUNT(*)
        FROM Sales s
        WHERE s.SaleDate >= @Today
          AND s.SaleDate < @Tomorrow
          AND s.IsCancelled = 0
    ), 0) AS TodayTransactions,

    -- CURRENT MONTH SALES
    COALESCE((
        SELECT SUM(s.TotalAmount)
        FROM Sales s
        WHERE s.SaleDate >= @MonthStart
          AND s.SaleDate < @NextMonth
          AND s.IsCancelled = 0
    ), 0) AS MonthSales,

    -- OUTSTANDING CREDIT
    COALESCE((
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
        WHERE s.IsCancelled = 0
    ), 0) AS OutstandingCredit,

    -- CREDIT COLLECTED THIS MONTH
    COALESCE((
        SELECT SUM(cs.InitialPayment)
        FROM CreditSales cs
        INNER JOIN Sales s
            ON s.Id = cs.SaleId
        WHERE s.SaleDate >= @MonthStart
          AND s.SaleDate < @NextMonth
          AND s.IsCancelled = 0
    ), 0)
    +
    COALESCE((
        SELECT SUM(cp.Amount)
        FROM CreditPayments cp
        INNER JOIN CreditSales cs
            ON cs.Id = cp.CreditSaleId
        INNER JOIN Sales s
            ON s.Id = cs.SaleId
        WHERE cp.PaymentDate >= @MonthStart
          AND cp.PaymentDate < @NextMonth
          AND s.IsCancelled = 0
    ), 0) AS MonthCreditCollected,

    -- LOW STOCK ITEMS
    COALESCE((
        SELECT COUNT(*)
        FROM
        (
            SELECT
                i.Id,
                i.ReorderLevel,
                COALESCE(SUM(sm.Quantity), 0)
                    AS CurrentStock
            FROM InventoryItems i
            LEFT JOIN StockMovements sm
                ON sm.InventoryItemId = i.Id
            WHERE i.IsActive = 1
            GROUP BY
                i.Id,
                i.ReorderLevel
            HAVING COALESCE(SUM(sm.Quantity), 0)
                <= i.ReorderLevel
        ) AS LowStock
    ), 0) AS LowStockItems;";

            // These four bounds use the same text format as the collections summary, and the query
            // text uses each of them more than once.
            command.Parameters.AddWithValue(
                "@Today",
                today.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@Tomorrow",
                tomorrow.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@MonthStart",
                monthStart.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@NextMonth",
                nextMonth.ToString("yyyy-MM-dd HH:mm:ss"));

            using var reader =
                command.ExecuteReader();

            DataTable table = new();

            table.Load(reader);

            return table;
        }

        /// <summary>
        /// Returns the full dashboard row. Beside the operational figures, it has today's and this
        /// month's cost of goods sold, expenses and the total InventoryValue of active items.
        /// </summary>
        public static DataTable GetDashboardSummary()
        {
            using var connection = GetConnection();
            connection.Open();

            DateTime today = DateTime.Today;

            DateTime tomorrow =
                today.AddDays(1);

            DateTime monthStart =
                new DateTime(
                    today.Year,
                    today.Month,
                    1);

            DateTime nextMonth =
                monthStart.AddMonths(1);

            using var command = connection.CreateCommand();

            // COGS sums SaleItems.CostTotal through non-cancelled sales. Expenses have no
            // cancellation filter here and are limited only by ExpenseDate. The remaining columns
            // follow the same rules as the operational summary.
            command.CommandText =
            @"SELECT
    -- TODAY SALES
    COALESCE((
        SELECT SUM(s.TotalAmount)
        FROM Sales s
        WHERE s.SaleDate >= @Today
          AND s.SaleDate < @Tomorrow
          AND s.IsCancelled = 0
    ), 0) AS TodaySales,

    -- TODAY COGS
    COALESCE((
        SELECT SUM(si.CostTotal)
        FROM SaleItems si
        INNER JOIN Sales s
            ON s.Id = si.SaleId
        WHERE s.SaleDate >= @Today
          AND s.SaleDate < @Tomorrow
          AND s.IsCancelled = 0
    ), 0) AS TodayCOGS,

    -- TODAY EXPENSES
    COALESCE((
        SELECT SUM(e.Amount)
        FROM Expenses e
        WHERE e.ExpenseDate >= @Today
          AND e.ExpenseDate < @Tomorrow
    ), 0) AS TodayExpenses,

    -- TODAY TRANSACTIONS
    COALESCE((
        SELECT COUNT(*)
        FROM Sales s
        WHERE s.SaleDate >= @Today
          AND s.SaleDate < @Tomorrow
          AND s.IsCancelled = 0
    ), 0) AS TodayTransactions,

    -- CURRENT MONTH SALES
    COALESCE((
        SELECT SUM(s.TotalAmount)
        FROM Sales s
        WHERE s.SaleDate >= @MonthStart
          AND s.SaleDate < @NextMonth
          AND s.IsCancelled = 0
    ), 0) AS MonthSales,

    -- CURRENT MONTH COGS
    COALESCE((
        SELECT SUM(si.CostTotal)
        FROM SaleItems si
        INNER JOIN Sales s
            ON s.Id = si.SaleId
        WHERE s.SaleDate >= @MonthStart
          AND s.SaleDate < @NextMonth
          AND s.IsCancelled = 0
    ), 0) AS MonthCOGS,

    -- CURRENT MONTH EXPENSES
    COALESCE((
        SELECT SUM(e.Amount)
        FROM Expenses e
        WHERE e.ExpenseDate >= @MonthStart
          AND e.ExpenseDate < @NextMonth
    ), 0) AS MonthExpenses,

    -- OUTSTANDING CREDIT
    COALESCE((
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
        WHERE s.IsCancelled = 0
    ), 0) AS OutstandingCredit,

    -- CURRENT MONTH CREDIT COLLECTED
    COALESCE((
        SELECT SUM(cs.InitialPayment)
        FROM CreditSales cs
        INNER JOIN Sales s
            ON s.Id = cs.SaleId
        WHERE s.SaleDate >= @MonthStart
          AND s.SaleDate < @NextMonth
          AND s.IsCancelled = 0
    ), 0)
    +
    COALESCE((
        SELECT SUM(cp.Amount)
        FROM CreditPayments cp
        INNER JOIN CreditSales cs
            ON cs.Id = cp.CreditSaleId
        INNER JOIN Sales s
            ON s.Id = cs.SaleId
        WHERE cp.PaymentDate >= @MonthStart
          AND cp.PaymentDate < @NextMonth
          AND s.IsCancelled = 0
    ), 0) AS MonthCreditCollected,

    -- INVENTORY VALUE
    COALESCE((
        SELECT SUM(i.InventoryValue)
        FROM InventoryItems i
        WHERE i.IsActive = 1
    ), 0) AS InventoryValue,

    -- LOW STOCK ITEMS
    COALESCE((
        SELECT COUNT(*)
        FROM
        (
            SELECT
                i.Id,
                i.ReorderLevel,
                COALESCE(SUM(sm.Quantity), 0) AS CurrentStock
            FROM InventoryItems i
            LEFT JOIN StockMovements sm
                ON sm.InventoryItemId = i.Id
            WHERE i.IsActive = 1
            GROUP BY
                i.Id,
                i.ReorderLevel
            HAVING COALESCE(SUM(sm.Quantity), 0)
                <= i.ReorderLevel
        ) AS LowStock
    ), 0) AS LowStockItems;";

            command.Parameters.AddWithValue(
                "@Today",
                today.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@Tomorrow",
                tomorrow.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@MonthStart",
                monthStart.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@NextMonth",
                nextMonth.ToString("yyyy-MM-dd HH:mm:ss"));

            using var reader =
                command.ExecuteReader();

            DataTable table = new();

            table.Load(reader);

            return table;
        }

        /// <summary>
        /// Returns the eight latest non-cancelled sales, or fewer when fewer exist.
        /// </summary>
        public static DataTable GetDashboardRecentSales()
        {
            using (var connection = GetConnection())
            {
                connection.Open();

                using var command = connection.CreateCommand();

                // Sales with the same SaleDate are ordered by Id, newest first, so the list order
                // is stable when several sales share a timestamp.
                command.CommandText = @"
            SELECT
                s.SaleDate AS SaleDate,
                s.SaleNumber AS SaleNumber,
                s.PaymentMethod AS PaymentMethod,
                s.TotalAmount AS TotalAmount
            FROM Sales s
            WHERE s.IsCancelled = 0
            ORDER BY s.SaleDate DESC, s.Id DESC
            LIMIT 8;
            ";

                using (var reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        /// <summary>
        /// Lists every active item whose stock is at or below its reorder level, with its name,
        /// unit, current stock and reorder level.
        /// </summary>
        public static DataTable GetDashboardStockAttention()
        {
            using (var connection = GetConnection())
            {
                connection.Open();

                using var command = connection.CreateCommand();

                // The LEFT JOIN keeps items with no stock movements, and COALESCE gives them a
                // stock of 0. They show up whenever their ReorderLevel is zero or more. Grouping
                // by Id keeps two items with the same name apart. The list starts with the lowest
                // stock and then goes by name.
                command.CommandText = @"
            SELECT
                i.Name AS Item,
                i.Unit AS Unit,
                COALESCE(SUM(sm.Quantity), 0) AS CurrentStock,
                i.ReorderLevel AS ReorderLevel
            FROM InventoryItems i
            LEFT JOIN StockMovements sm
                ON sm.InventoryItemId = i.Id
            WHERE i.IsActive = 1
            GROUP BY
                i.Id,
                i.Name,
                i.Unit,
                i.ReorderLevel
            HAVING COALESCE(SUM(sm.Quantity), 0) <= i.ReorderLevel
            ORDER BY
                CurrentStock ASC,
                i.Name ASC;
            ";

                using (var reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        /// <summary>
        /// Returns this month's non-cancelled sales grouped by the payment method stored on each
        /// sale, with a count and a total per method. The grouped table is then passed to
        /// SplitPaymentReporting.AddToDashboardPaymentMethods.
        /// </summary>
        public static DataTable GetDashboardPaymentMethods()
        {
            using var connection = GetConnection();
            connection.Open();

            DateTime today = DateTime.Today;

            DateTime monthStart =
                new DateTime(today.Year, today.Month, 1);

            DateTime nextMonth =
                monthStart.AddMonths(1);

            using var command = connection.CreateCommand();

            // Unlike the collections query, this one has no list of allowed methods, so every
            // stored PaymentMethod value gets its own row. The rows are sorted by total, largest
            // first.
            command.CommandText = @"
            SELECT
                s.PaymentMethod AS PaymentMethod,
                COUNT(*) AS SaleCount,
                COALESCE(SUM(s.TotalAmount), 0) AS TotalAmount
            FROM Sales s
            WHERE s.SaleDate >= @MonthStart
              AND s.SaleDate < @NextMonth
              AND s.IsCancelled = 0
            GROUP BY s.PaymentMethod
            ORDER BY TotalAmount DESC;
            ";

            command.Parameters.AddWithValue(
                "@MonthStart",
                monthStart.ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@NextMonth",
                nextMonth.ToString("yyyy-MM-dd HH:mm:ss"));

            using var reader = command.ExecuteReader();

            DataTable table = new();

            table.Load(reader);

            // Only the month start is passed on, along with the same open connection and the
            // grouped table.
            return SplitPaymentReporting.AddToDashboardPaymentMethods(
                connection,
                table,
                monthStart);
        }

        /// <summary>
        /// Reads the managed Other Income category names from the JSON setting and returns them
        /// cleaned, de-duplicated and sorted.
        /// </summary>
        public static List<string> GetManagedOtherIncomeCategories()
        {
            // A missing or NULL setting falls back to an empty JSON array, which gives an empty
            // list.
            string json = GetSetting("OtherIncomeManagedCategories", "[]");

            try
            {
                List<string>? categories = JsonSerializer.Deserialize<List<string>>(json);

                // A JSON null gives an empty list. Blank entries are dropped, and the others are
                // trimmed and then de-duplicated without regard to case, keeping the first
                // spelling. For example, [" Tips ", "tips", ""] becomes ["Tips"].
                return (categories ?? new List<string>())
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch (JsonException exception)
            {
                // Malformed JSON, or an array of non-strings, is reported as InvalidDataException,
                // with the JsonException kept as the inner exception.
                throw new System.IO.InvalidDataException(
                    "The saved Other Income category list is invalid.",
                    exception);
            }
        }

        /// <summary>
        /// Checks, sorts and stores the full list of custom category names, replacing whatever list
        /// was stored before. Any bad entry fails the whole save, and then nothing is written.
        /// </summary>
        public static void SaveManagedOtherIncomeCategories(
            IEnumerable<string> categoryNames)
        {
            // The permission check comes first, so a caller who is not an administrator gets this
            // error even when the arguments are also invalid.
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                throw new InvalidOperationException(
                    "Only administrators can manage income categories.");
            }

            if (categoryNames is null) throw new ArgumentNullException(nameof(categoryNames));

            // The fixed category names may not appear in the custom list, in any letter case. For
            // example, "interest" is rejected.
            HashSet<string> defaultCategories =
                new(StringComparer.OrdinalIgnoreCase)
                {
                    "Commission",
                    "Rent Received",
                    "Interest",
                    "Supplier Incentive",
                    "Other"
                };

            List<string> cleanCategories = new();
            HashSet<string> addedCategories =
                new(StringComparer.OrdinalIgnoreCase);

            foreach (string categoryName in categoryNames)
            {
                string cleanName = (categoryName ?? "").Trim();

                // Length is checked after trimming, so "   " fails as empty, and a name of 100
                // characters plus surrounding spaces is accepted.
                if (cleanName.Length == 0 || cleanName.Length > 100)
                {
                    throw new ArgumentException(
                        "Category names must contain 1 to 100 characters.");
                }

                if (defaultCategories.Contains(cleanName))
                {
                    throw new ArgumentException(
                        "Default income categories cannot be added or removed.");
                }

                // Duplicates are rejected, not merged, and letter case does not matter. For
                // example, ["Tips", "TIPS"] throws on the second entry.
                if (!addedCategories.Add(cleanName))
                {
                    throw new ArgumentException(
                        "Duplicate income categories are not allowed.");
                }

                cleanCategories.Add(cleanName);
            }

            // The list is stored in the same case-insensitive order that
            // GetManagedOtherIncomeCategories returns.
            cleanCategories.Sort(StringComparer.OrdinalIgnoreCase);

            string json = JsonSerializer.Serialize(cleanCategories);

            // The limit counts the serialized JSON text, including brackets, quotes, commas and
            // any escapes. For example, ["A","B"] is 9 characters.
            if (json.Length > 2_048)
            {
                throw new InvalidOperationException(
                    "Too many income categories have been entered. Remove unnecessary categories before saving.");
            }

            // SaveSetting does nothing when the stored JSON is identical. Otherwise it writes the
            // list and audits the change.
            SaveSetting("OtherIncomeManagedCategories", json);
        }

        /// <summary>
        /// Returns the stored value for settingKey, or defaultValue when there is no row or the
        /// stored value is NULL.
        /// </summary>
        public static string GetSetting(
            string settingKey,
            string defaultValue = "")
        {
            using (var connection = GetConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"SELECT SettingValue
FROM ApplicationSettings
WHERE SettingKey = @SettingKey
LIMIT 1;";

                    command.Parameters.AddWithValue(
                        "@SettingKey",
                        settingKey);

                    object? result = command.ExecuteScalar();

                    // ExecuteScalar returns null when no row matches and DBNull.Value when the
                    // column is NULL. Both give the default.
                    if (result == null ||
                        result == DBNull.Value)
                    {
                        return defaultValue;
                    }

                    return result.ToString() ?? defaultValue;
                }
            }
        }

        /// <summary>
        /// Inserts or updates one setting and records an audit entry in a single transaction. If
        /// any step fails, it rolls back and rethrows the error.
        /// </summary>
        public static void SaveSetting(
            string settingKey,
            string settingValue)
        {
            using (var connection = GetConnection())
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // These record whether a row already existed and what it held, for the
                        // no-change check and the audit text.
                        string? oldValue = null;
                        bool settingExisted = false;

                        using (var oldCommand = connection.CreateCommand())
                        {
                            oldCommand.Transaction = transaction;
                            oldCommand.CommandText = @"SELECT SettingValue
FROM ApplicationSettings
WHERE SettingKey = @SettingKey
LIMIT 1;";
                            oldCommand.Parameters.AddWithValue("@SettingKey", settingKey);

                            using (var oldReader = oldCommand.ExecuteReader())
                            {
                                if (oldReader.Read())
                                {
                                    settingExisted = true;
                                    // A stored NULL is read as an empty string, so saving an empty
                                    // string over it counts as no change.
                                    oldValue = oldReader.IsDBNull(0) ? "" : oldReader.GetString(0);
                                }
                            }
                        }

                        // A null settingValue is stored as an empty string.
                        string newValue = settingValue ?? string.Empty;

                        // An unchanged value, compared with exact case, causes no write and no
                        // audit entry. The transaction is still committed so it is not left open.
                        if (settingExisted && string.Equals(oldValue, newValue, StringComparison.Ordinal))
                        {
                            transaction.Commit();
                            return;
                        }

                        using (var command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            // The upsert relies on a unique or primary key on SettingKey to turn a
                            // repeated key into an update instead of a second row.
                            command.CommandText = @"INSERT INTO ApplicationSettings
(
    SettingKey,
    SettingValue
)
VALUES
(
    @SettingKey,
    @SettingValue
)
ON DUPLICATE KEY UPDATE
    SettingValue = VALUES(SettingValue);";

                            command.Parameters.AddWithValue("@SettingKey", settingKey);
                            command.Parameters.AddWithValue("@SettingValue", newValue);

                            command.ExecuteNonQuery();
                        }

                        // For this key the value is saved, but no audit entry is written, so the
                        // stored value never appears in the audit log.
                        if (settingKey == "AdminRecoveryCodeHash")
                        {
                            transaction.Commit();
                            return;
                        }

                        // The audit entry uses the same connection and transaction, so if it fails
                        // the setting write is rolled back with it. The old-value text is null
                        // when the setting was created.
                        RecordAuditLog(
                            "Settings",
                            settingExisted ? "Setting Updated" : "Setting Created",
                            settingKey,
                            $"Saved setting: {settingKey}",
                            settingExisted ? $"Setting: {settingKey}\r\nValue: {oldValue}" : null,
                            $"Setting: {settingKey}\r\nValue: {newValue}",
                            connection,
                            transaction);

                        transaction.Commit();
                    }
                    catch
                    {
                        // A failed rollback is ignored so that the exception rethrown below is the
                        // original failure.
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception)
                        {
                            // Preserve the original save/audit failure.
                        }

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the Users table holds at least one row.
        /// </summary>
        public static bool HasAnyUsers()
        {
            using (var connection = GetConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM Users;";

                    return Convert.ToInt64(
                        command.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// Hashes a password with PBKDF2 over SHA-256, using a new random salt each call. Hashing
        /// the same password twice therefore gives two different strings, and both verify.
        /// </summary>
        public static string HashPassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentException(
                    "Password cannot be empty.",
                    nameof(password));
            }

            // The salt comes from the cryptographic random number generator.
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);

            using var deriveBytes = new Rfc2898DeriveBytes(
                password,
                salt,
                PasswordIterations,
                HashAlgorithmName.SHA256);
            byte[] hash = deriveBytes.GetBytes(HashSize);

            // The result has four '$'-separated fields: prefix, iteration count, Base64 salt and
            // Base64 hash. Base64 output never contains '$', so VerifyPassword can split it
            // safely.
            return
                $"{HashPrefix}${PasswordIterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }

        /// <summary>
        /// Checks a password against a string made by HashPassword. It returns false, and never
        /// throws, for empty input, a malformed string or a mismatch.
        /// </summary>
        public static bool VerifyPassword(
            string password,
            string storedHash)
        {
            if (string.IsNullOrWhiteSpace(password) ||
                string.IsNullOrWhiteSpace(storedHash))
            {
                return false;
            }

            try
            {
                string[] parts =
                    storedHash.Split('$');

                // Any string that is not exactly four fields beginning with the current prefix is
                // rejected without hashing.
                if (parts.Length != 4 ||
                    parts[0] != HashPrefix)
                {
                    return false;
                }

                // The iteration count and salt are read from the stored string, not from the
                // current settings, so a hash made with a different iteration count still
                // verifies.
                int iterations =
                    Convert.ToInt32(parts[1]);

                byte[] salt =
                    Convert.FromBase64String(parts[2]);

                byte[] storedHashBytes =
                    Convert.FromBase64String(parts[3]);

                using var deriveBytes = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256);
                // The derived length matches the stored hash length, so the two arrays can be
                // compared byte for byte.
                byte[] computedHash =
                    deriveBytes.GetBytes(storedHashBytes.Length);

                // FixedTimeEquals takes the same time wherever the bytes first differ.
                return CryptographicOperations.FixedTimeEquals(
                    computedHash,
                    storedHashBytes);
            }
            catch
            {
                // A non-numeric count, invalid Base64 or an iteration count that
                // Rfc2898DeriveBytes refuses all end up here and count as a failed match.
                return false;
            }
        }
    }
}
