/*
 * Builds reporting tables and stores per-day opening balances, each method opening its own
 * connection from GetConnection and disposing it before returning. The report methods send one SQL
 * query each and load the reader into a DataTable. Date-bounded reports filter on whole days: the
 * range starts at fromDate at midnight and ends just before midnight after toDate. The
 * profit-and-loss report also reads an optional OtherIncome table on the same connection and
 * appends its total as an extra column. The opening cash and non-cash savers read the existing
 * value, upsert the new one and write an audit entry inside one transaction, while the Has and Get
 * methods read those rows back.
 */
using System;
using System.Data;
using MySqlConnector;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {

        //PROFIT & LOSS REPORT

        public static DataTable GetProfitAndLossSummary(DateTime fromDate, DateTime toDate)
        {

            // The connection stays open for all three commands below, so the optional OtherIncome
            // lookups reuse it instead of opening a second one.
            using (var conn = GetConnection())
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    // Scalar subqueries with no GROUP BY always produce exactly one row, and
                    // COALESCE turns an empty period's NULL sums into 0. Revenue and cost both
                    // skip cancelled sales. Cost comes from SaleItems joined to their sale, so it
                    // uses the sale's date rather than any date on the item.
                    cmd.CommandText = @"
SELECT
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

    COALESCE(
        (
            SELECT SUM(si.CostTotal)
            FROM SaleItems si

            INNER JOIN Sales s
                ON s.Id = si.SaleId

            WHERE s.SaleDate >= @FromDate
              AND s.SaleDate < @ToDateExclusive
              AND s.IsCancelled = 0
        ),
        0
    ) AS CostOfGoodsSold,

    COALESCE(
        (
            SELECT SUM(e.Amount)
            FROM Expenses e
            WHERE e.ExpenseDate >= @FromDate
              AND e.ExpenseDate < @ToDateExclusive
        ),
        0
    ) AS OperatingExpenses;";

                    // The start bound is the from day at 00:00:00, so any time of day on fromDate
                    // is dropped.
                    cmd.Parameters.AddWithValue(
                        "@FromDate",
                        fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

                    // The end is exclusive: a toDate of day D at 17:30 becomes day D+1 at
                    // 00:00:00, so every record on day D is included and none from D+1.
                    cmd.Parameters.AddWithValue(
                        "@ToDateExclusive",
                        toDate.Date
                        .AddDays(1)
                        .ToString("yyyy-MM-dd HH:mm:ss"));

                    // The reader must be closed before the next command runs, because a MySQL
                    // connection can have only one open reader at a time.
                    using var reader = cmd.ExecuteReader();
                    var table = new DataTable();
                    table.Load(reader);
                    reader.Close();

                    // This stays 0 when the OtherIncome table is absent, so the report still works
                    // on databases without it.
                    decimal otherIncome = 0m;

                    using (var otherIncomeTableCmd = conn.CreateCommand())
                    {
                        // Looks in information_schema for a base table named OtherIncome in the
                        // current schema only, so a view with that name does not count.
                        otherIncomeTableCmd.CommandText = @"SELECT COUNT(*)
FROM information_schema.TABLES
WHERE TABLE_SCHEMA = DATABASE()
  AND TABLE_NAME = 'OtherIncome'
  AND TABLE_TYPE = 'BASE TABLE';";

                        long otherIncomeTableExists = Convert.ToInt64(
                            otherIncomeTableCmd.ExecuteScalar());

                        if (otherIncomeTableExists == 1)
                        {
                            using (var otherIncomeCmd = conn.CreateCommand())
                            {
                                otherIncomeCmd.CommandText =
                                    @"SELECT COALESCE(SUM(Amount), 0)
FROM OtherIncome
WHERE IncomeDate >= @FromDate
  AND IncomeDate < @ToDateExclusive
  AND IsVoided = 0;";

                                // These bounds are passed as DateTime values instead of formatted
                                // strings, but they cover the same range as the main query.
                                otherIncomeCmd.Parameters.AddWithValue(
                                    "@FromDate",
                                    fromDate.Date);

                                otherIncomeCmd.Parameters.AddWithValue(
                                    "@ToDateExclusive",
                                    toDate.Date.AddDays(1));

                                // Voided income rows are excluded, and COALESCE in the SQL keeps
                                // the scalar at 0 when nothing matches.
                                otherIncome = Convert.ToDecimal(
                                    otherIncomeCmd.ExecuteScalar());
                            }
                        }
                    }

                    // The column is added after Load because it is not part of the SQL result.
                    // Rows other than the first would keep DBNull in it.
                    table.Columns.Add("OtherIncome", typeof(decimal));

                    // The aggregate query returns one row, so this normally sets that row's
                    // OtherIncome value.
                    if (table.Rows.Count > 0)
                    {
                        table.Rows[0]["OtherIncome"] =
                            otherIncome;
                    }

                    return table;
                }
            }
        }


        // PRODUCT GROSS PROFIT REPORT

        public static DataTable GetProductGrossProfitReport(
    DateTime fromDate,
    DateTime toDate)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            // Each line's revenue is its share of the sale's TotalAmount, so sale-level discounts
            // or charges are spread across the lines. For example, a Subtotal of 200, a
            // TotalAmount of 180 and a LineTotal of 50 give 50*180/200 = 45. When Subtotal is not
            // positive, the share uses the sale's summed LineTotals instead. If those also sum to
            // 0, TotalAmount is split evenly by item count, so 90 over 3 items gives 30 each.
            // ItemCount is at least 1 because the joined row comes from SaleItems. GrossProfit
            // repeats the revenue expression and subtracts CostTotal.
            cmd.CommandText = @"
SELECT
    COALESCE(p.Id, 0) AS ProductId,
    COALESCE(NULLIF(si.Description, ''), p.Name) AS Product,

    COALESCE(SUM(si.Quantity), 0)
        AS QuantitySold,

    COALESCE(
        SUM(
            CASE
                WHEN s.Subtotal > 0 THEN
                    si.LineTotal
                    * s.TotalAmount
                    / s.Subtotal

                ELSE
                    CASE
                        WHEN totals.LineTotalSum <> 0 THEN
                            si.LineTotal
                            * s.TotalAmount
                            / totals.LineTotalSum

                        ELSE
                            s.TotalAmount
                            / totals.ItemCount
                    END
            END
        ),
        0
    ) AS SalesRevenue,

    COALESCE(SUM(si.CostTotal), 0)
        AS CostOfGoodsSold,

    COALESCE(
        SUM(
            CASE
                WHEN s.Subtotal > 0 THEN
                    si.LineTotal
                    * s.TotalAmount
                    / s.Subtotal

                ELSE
                    CASE
                        WHEN totals.LineTotalSum <> 0 THEN
                            si.LineTotal
                            * s.TotalAmount
                            / totals.LineTotalSum

                        ELSE
                            s.TotalAmount
                            / totals.ItemCount
                    END
            END
        ) - SUM(si.CostTotal),
        0
    ) AS GrossProfit

FROM SaleItems si

INNER JOIN Sales s
    ON s.Id = si.SaleId

INNER JOIN
(
    SELECT
        SaleId,
        SUM(LineTotal) AS LineTotalSum,
        COUNT(*) AS ItemCount
    FROM SaleItems
    GROUP BY SaleId
) totals
    ON totals.SaleId = si.SaleId

LEFT JOIN Products p
    ON p.Id = si.ProductId

WHERE s.SaleDate >= @FromDate
  AND s.SaleDate < @ToDateExclusive
  AND s.IsCancelled = 0

GROUP BY
    p.Id,
    COALESCE(NULLIF(si.Description, ''), p.Name)

ORDER BY GrossProfit DESC, Product;";

            // The grouping uses a non-empty line description in place of the product name, so one
            // product can appear on several rows. Lines with no matching product share ProductId
            // 0. The date bounds follow the same half-open whole-day rule as the other reports.
            cmd.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            cmd.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));

            // Rows arrive sorted by GrossProfit from highest to lowest, with ties broken by
            // display name.
            using var reader = cmd.ExecuteReader();

            var table = new DataTable();

            table.Load(reader);

            return table;
        }



        // EXPENSE SUMMARY BY CATEGORY

        public static DataTable GetExpenseSummaryByCategory(DateTime fromDate, DateTime toDate)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            // The inner join drops expenses whose category id has no matching ExpenseCategories
            // row. Categories with no expenses in the range produce no row, because grouping
            // starts from Expenses.
            cmd.CommandText = @"
SELECT
    ec.Id AS CategoryId,
    ec.Name AS Category,
    COUNT(e.Id) AS ExpenseCount,
    COALESCE(SUM(e.Amount), 0) AS TotalAmount

FROM Expenses e

INNER JOIN ExpenseCategories ec
    ON ec.Id = e.ExpenseCategoryId

WHERE e.ExpenseDate >= @FromDate
  AND e.ExpenseDate < @ToDateExclusive

GROUP BY
    ec.Id,
    ec.Name

ORDER BY TotalAmount DESC, ec.Name;";

            // The same whole-day bounds apply to ExpenseDate, so expenses at any time on toDate
            // are counted.
            cmd.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            cmd.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));

            using var reader = cmd.ExecuteReader();

            var table = new DataTable();

            table.Load(reader);

            return table;
        }



        //INVENTORY VALUATION REPORT

        public static DataTable GetInventoryValuationReport()
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            // CurrentStock is the signed sum of every stock movement ever recorded for the item,
            // with no date filter. The LEFT JOIN with COALESCE gives 0 for items that have no
            // movements. AverageUnitCost and InventoryValue are read as stored on the item, not
            // recomputed from CurrentStock. They appear in GROUP BY only because they are selected
            // without aggregation.
            cmd.CommandText = @"
SELECT
    i.Id AS InventoryItemId,
    i.Name AS InventoryItem,
    i.Unit,

    COALESCE(
        SUM(sm.Quantity),
        0
    ) AS CurrentStock,

    i.AverageUnitCost,
    i.InventoryValue

FROM InventoryItems i

LEFT JOIN StockMovements sm
    ON sm.InventoryItemId = i.Id

GROUP BY
    i.Id,
    i.Name,
    i.Unit,
    i.AverageUnitCost,
    i.InventoryValue

ORDER BY i.Name;";

            // One row comes back per inventory item, ordered by name.
            using var reader = cmd.ExecuteReader();

            var table = new DataTable();

            table.Load(reader);

            return table;
        }

        // INVENTORY USAGE SUMMARY REPORT

        public static DataTable GetInventoryUsageSummaryReport(
            DateTime fromDate,
            DateTime toDate)
        {
            // Only the date parts are compared, so a range that starts and ends on the same day is
            // valid. The check runs before any connection is opened.
            if (fromDate.Date > toDate.Date)
            {
                throw new ArgumentException(
                    "The From date cannot be later than the To date.");
            }

            using var conn = GetConnection();
            conn.Open();

            // The date filter sits in the LEFT JOIN condition rather than in WHERE, so items with
            // no movements in the range still appear with every column at 0. A movement is matched
            // to a sale by SaleId, or, when SaleId is NULL, by its trimmed Notes equalling "Sale "
            // followed by the sale number.
            using var cmd = conn.CreateCommand();

            // Only movements with negative quantities count, and they are negated into positive
            // usage figures. Sale movements count unless the matched sale is cancelled, and
            // COALESCE treats an unmatched sale as not cancelled. Adjustments are sorted by the
            // start of their trimmed, lowercased Notes, so "  Damaged Stock - broken" counts as
            // damaged stock. An adjustment matching none of the three prefixes goes to
            // OtherReductions. TotalUsed is sales plus internal use, and TotalWastage is damaged
            // plus lost. OtherReductions are in neither total.
            cmd.CommandText = @"
SELECT
    i.Id AS InventoryItemId,
    i.Name AS InventoryItem,
    i.Unit,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'sale'
             AND sm.Quantity < 0
             AND COALESCE(s.IsCancelled, 0) = 0
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS SalesUsage,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND sm.Quantity < 0
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 LIKE 'internal use%'
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS InternalUse,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND sm.Quantity < 0
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 LIKE 'damaged stock%'
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS DamagedStock,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND sm.Quantity < 0
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 LIKE 'lost stock%'
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS LostStock,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND sm.Quantity < 0
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 NOT LIKE 'internal use%'
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 NOT LIKE 'damaged stock%'
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 NOT LIKE 'lost stock%'
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS OtherReductions,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'sale'
             AND sm.Quantity < 0
             AND COALESCE(s.IsCancelled, 0) = 0
            THEN -sm.Quantity

            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND sm.Quantity < 0
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 LIKE 'internal use%'
            THEN -sm.Quantity

            ELSE 0
        END
    ), 0) AS TotalUsed,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND sm.Quantity < 0
             AND (
                 LOWER(TRIM(COALESCE(sm.Notes, '')))
                     LIKE 'damaged stock%'
                 OR
                 LOWER(TRIM(COALESCE(sm.Notes, '')))
                     LIKE 'lost stock%'
             )
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS TotalWastage

FROM InventoryItems i

LEFT JOIN StockMovements sm
    ON sm.InventoryItemId = i.Id
   AND sm.CreatedAt >= @FromDate
   AND sm.CreatedAt < @ToDateExclusive

LEFT JOIN Sales s
    ON s.Id = sm.SaleId
    OR (
        sm.SaleId IS NULL
        AND TRIM(COALESCE(sm.Notes, '')) =
            CONCAT('Sale ', s.SaleNumber)
    )

GROUP BY
    i.Id,
    i.Name,
    i.Unit

ORDER BY i.Name;";

            // MovementType and Notes are lowercased in SQL, so their case in stored rows does not
            // matter. The CreatedAt bounds use the same half-open whole-day range.
            cmd.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            cmd.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date
                    .AddDays(1)
                    .ToString("yyyy-MM-dd HH:mm:ss"));

            using var reader = cmd.ExecuteReader();

            var table = new DataTable();

            table.Load(reader);

            return table;
        }

        // DAILY INVENTORY USAGE REPORT

        public static DataTable GetDailyInventoryUsageReport(
    DateTime fromDate,
    DateTime toDate)
        {
            // This uses the same date-order check as the summary report, and it also runs before
            // any database work.
            if (fromDate.Date > toDate.Date)
            {
                throw new ArgumentException(
                    "The From date cannot be later than the To date.");
            }

            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            // Unlike the summary report, this query inner-joins StockMovements, so only item-days
            // with qualifying movements produce rows. The WHERE clause already keeps only negative
            // sale and adjustment quantities, and it drops sale movements whose matched sale is
            // cancelled, which is why the CASE branches skip those checks. Rows are grouped by the
            // calendar day of CreatedAt and ordered newest day first, then by item name. No
            // TotalUsed or TotalWastage columns are produced.
            cmd.CommandText = @"
SELECT
    DATE(sm.CreatedAt) AS UsageDate,

    i.Id AS InventoryItemId,
    i.Name AS InventoryItem,
    i.Unit,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'sale'
             AND COALESCE(s.IsCancelled, 0) = 0
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS SalesUsage,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 LIKE 'internal use%'
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS InternalUse,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 LIKE 'damaged stock%'
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS DamagedStock,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 LIKE 'lost stock%'
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS LostStock,

    COALESCE(SUM(
        CASE
            WHEN LOWER(sm.MovementType) = 'adjustment'
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 NOT LIKE 'internal use%'
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 NOT LIKE 'damaged stock%'
             AND LOWER(TRIM(COALESCE(sm.Notes, '')))
                 NOT LIKE 'lost stock%'
            THEN -sm.Quantity
            ELSE 0
        END
    ), 0) AS OtherReductions

FROM InventoryItems i

INNER JOIN StockMovements sm
    ON sm.InventoryItemId = i.Id
   AND sm.CreatedAt >= @FromDate
   AND sm.CreatedAt < @ToDateExclusive

LEFT JOIN Sales s
    ON s.Id = sm.SaleId
    OR (
        sm.SaleId IS NULL
        AND TRIM(COALESCE(sm.Notes, '')) =
            CONCAT('Sale ', s.SaleNumber)
    )

WHERE sm.Quantity < 0
  AND (
      (
          LOWER(sm.MovementType) = 'sale'
          AND COALESCE(s.IsCancelled, 0) = 0
      )
      OR LOWER(sm.MovementType) = 'adjustment'
  )

GROUP BY
    DATE(sm.CreatedAt),
    i.Id,
    i.Name,
    i.Unit

ORDER BY
    UsageDate DESC,
    i.Name;";

            // The bounds are the same as in the summary report, so the first and last days are
            // covered in full.
            cmd.Parameters.AddWithValue(
                "@FromDate",
                fromDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            cmd.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate.Date
                    .AddDays(1)
                    .ToString("yyyy-MM-dd HH:mm:ss"));

            using var reader = cmd.ExecuteReader();

            var table = new DataTable();

            table.Load(reader);

            return table;
        }

        // OPENING CASH SETTINGS


        public static void SaveDailyOpeningCash(
    DateTime businessDate,
    decimal openingCash)
        {
            // Zero is accepted and negative amounts are rejected before a connection is opened.
            if (openingCash < 0)
            {
                throw new ArgumentException(
                    "Opening Cash cannot be negative.");
            }

            using var conn = GetConnection();
            conn.Open();

            // The read, the upsert and the audit entry share this transaction, so either all of
            // them take effect or none do.
            using var tx = conn.BeginTransaction();

            try
            {
                // The time of day is dropped, and this text is the key for both the lookup and the
                // audit entry.
                string dateText = businessDate.Date
                    .ToString("yyyy-MM-dd");

                bool alreadyExists = false;
                decimal oldValue = 0;

                using (var checkCmd = conn.CreateCommand())
                {
                    checkCmd.Transaction = tx;

                    checkCmd.CommandText = @"SELECT OpeningCash
FROM DailyCashOpening
WHERE BusinessDate = @BusinessDate;";

                    checkCmd.Parameters.AddWithValue(
                        "@BusinessDate",
                        dateText);

                    // ExecuteScalar gives null when no row exists and DBNull when the column is
                    // NULL. Both cases are treated as a first-time save.
                    object? oldResult = checkCmd.ExecuteScalar();

                    if (oldResult != null &&
                        oldResult != DBNull.Value)
                    {
                        alreadyExists = true;
                        oldValue = Convert.ToDecimal(oldResult);
                    }
                }

                // If the value is unchanged, do not create
                // an audit trail record.

                if (alreadyExists &&
                    oldValue == openingCash)
                {
                    // Committing ends the transaction even though nothing was written.
                    tx.Commit();
                    return;
                }

                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = tx;

                    // The update branch runs only when the insert hits a duplicate key. UpdatedAt
                    // is set only on that branch, so the insert path leaves it to the table's
                    // defaults.
                    cmd.CommandText = @"INSERT INTO DailyCashOpening
(
    BusinessDate,
    OpeningCash
)
VALUES
(
    @BusinessDate,
    @OpeningCash
)
ON DUPLICATE KEY UPDATE
    OpeningCash = VALUES(OpeningCash),
    UpdatedAt = CURRENT_TIMESTAMP;";

                    cmd.Parameters.AddWithValue(
                        "@BusinessDate",
                        dateText);

                    cmd.Parameters.AddWithValue(
                        "@OpeningCash",
                        openingCash);

                    cmd.ExecuteNonQuery();
                }

                // The action text comes from the existence check made earlier in the same
                // transaction.
                string actionName =
                    alreadyExists
                    ? "Opening Cash Updated"
                    : "Opening Cash Created";

                // N2 formats with two decimals under the current culture, so 1500 becomes
                // "1,500.00" under an English culture. A first-time save has no old value.
                string? oldValueText =
                    alreadyExists
                    ? $"Opening Cash: {oldValue:N2}"
                    : null;

                string newValueText =
                    $"Opening Cash: {openingCash:N2}";

                // Passing conn and tx makes the audit entry part of this transaction. The readable
                // description uses dd/MM/yyyy, while the record key keeps yyyy-MM-dd.
                RecordAuditLog(
                    "Daily Reconciliation",
                    actionName,
                    dateText,
                    $"Opening Cash saved for {businessDate:dd/MM/yyyy}",
                    oldValueText,
                    newValueText,
                    conn,
                    tx);

                tx.Commit();
            }
            catch
            {
                // A failure during rollback is swallowed so that throw; rethrows the original
                // error with its stack trace.
                try
                {
                    tx.Rollback();
                }
                catch (Exception)
                {
                }

                throw;
            }
        }

        /// <summary>
        /// This only checks whether a row exists for the date's day. It is true even when the
        /// stored amount is 0.
        /// </summary>
        public static bool HasDailyOpeningCash(
            DateTime businessDate)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            cmd.CommandText = @"SELECT COUNT(*)
FROM DailyCashOpening
WHERE BusinessDate = @BusinessDate;";

            cmd.Parameters.AddWithValue(
                "@BusinessDate",
                businessDate.Date.ToString("yyyy-MM-dd"));

            // COUNT(*) comes back boxed as a 64-bit integer, which Convert.ToInt64 unboxes.
            return Convert.ToInt64(
                cmd.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// A missing row and a stored 0 both return 0, so callers that must tell them apart call
        /// HasDailyOpeningCash.
        /// </summary>
        public static decimal GetDailyOpeningCash(
            DateTime businessDate)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            // LIMIT 1 keeps the result to a single value even if more than one row exists for the
            // date.
            cmd.CommandText = @"SELECT OpeningCash
FROM DailyCashOpening
WHERE BusinessDate = @BusinessDate
LIMIT 1;";

            cmd.Parameters.AddWithValue(
                "@BusinessDate",
                businessDate.Date.ToString("yyyy-MM-dd"));

            object? result =
                cmd.ExecuteScalar();

            // A NULL column value is reported as 0, the same as a missing row.
            if (result == null ||
                result == DBNull.Value)
            {
                return 0;
            }

            return Convert.ToDecimal(result);
        }

        // OPENING NON-CASH SETTINGS


        public static void SaveDailyOpeningNonCash(
            DateTime businessDate,
            decimal openingNonCash)
        {
            // The same rule as for opening cash applies: zero is allowed, negatives are rejected
            // with no database work.
            if (openingNonCash < 0)
            {
                throw new ArgumentException(
                    "Opening Non-Cash cannot be negative.");
            }

            using var conn = GetConnection();
            conn.Open();

            // This works the same way as SaveDailyOpeningCash, but on the DailyNonCashOpening
            // table and its OpeningNonCash column.
            using var tx = conn.BeginTransaction();

            try
            {
                string dateText = businessDate.Date
                    .ToString("yyyy-MM-dd");

                bool alreadyExists = false;
                decimal oldValue = 0;

                using (var checkCmd = conn.CreateCommand())
                {
                    checkCmd.Transaction = tx;

                    checkCmd.CommandText = @"SELECT OpeningNonCash
FROM DailyNonCashOpening
WHERE BusinessDate = @BusinessDate;";

                    checkCmd.Parameters.AddWithValue(
                        "@BusinessDate",
                        dateText);

                    object? oldResult = checkCmd.ExecuteScalar();

                    if (oldResult != null &&
                        oldResult != DBNull.Value)
                    {
                        alreadyExists = true;
                        oldValue = Convert.ToDecimal(oldResult);
                    }
                }

                // If the value is unchanged, do not create
                // an audit trail record.

                if (alreadyExists &&
                    oldValue == openingNonCash)
                {
                    // Saving an unchanged value commits with no write and no audit entry.
                    tx.Commit();
                    return;
                }

                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = tx;

                    // The upsert depends on a duplicate key for the business date to update rather
                    // than insert.
                    cmd.CommandText = @"INSERT INTO DailyNonCashOpening
(
    BusinessDate,
    OpeningNonCash
)
VALUES
(
    @BusinessDate,
    @OpeningNonCash
)
ON DUPLICATE KEY UPDATE
    OpeningNonCash = VALUES(OpeningNonCash),
    UpdatedAt = CURRENT_TIMESTAMP;";

                    cmd.Parameters.AddWithValue(
                        "@BusinessDate",
                        dateText);

                    cmd.Parameters.AddWithValue(
                        "@OpeningNonCash",
                        openingNonCash);

                    cmd.ExecuteNonQuery();
                }

                string actionName =
                    alreadyExists
                    ? "Opening Non-Cash Updated"
                    : "Opening Non-Cash Created";

                string? oldValueText =
                    alreadyExists
                    ? $"Opening Non-Cash: {oldValue:N2}"
                    : null;

                string newValueText =
                    $"Opening Non-Cash: {openingNonCash:N2}";

                // The audit entry is grouped under the same "Daily Reconciliation" heading as
                // opening cash, with its own action names.
                RecordAuditLog(
                    "Daily Reconciliation",
                    actionName,
                    dateText,
                    $"Opening Non-Cash saved for {businessDate:dd/MM/yyyy}",
                    oldValueText,
                    newValueText,
                    conn,
                    tx);

                tx.Commit();
            }
            catch
            {
                // Rollback errors are suppressed so the caller sees the exception that caused the
                // failure.
                try
                {
                    tx.Rollback();
                }
                catch (Exception)
                {
                }

                throw;
            }
        }

        /// <summary>
        /// True whenever a non-cash row exists for the day, whatever its amount.
        /// </summary>
        public static bool HasDailyOpeningNonCash(
            DateTime businessDate)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            cmd.CommandText = @"SELECT COUNT(*)
FROM DailyNonCashOpening
WHERE BusinessDate = @BusinessDate;";

            cmd.Parameters.AddWithValue(
                "@BusinessDate",
                businessDate.Date.ToString("yyyy-MM-dd"));

            return Convert.ToInt64(
                cmd.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Returns 0 for a missing row or a NULL amount, just as GetDailyOpeningCash does.
        /// </summary>
        public static decimal GetDailyOpeningNonCash(
            DateTime businessDate)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = conn.CreateCommand();

            cmd.CommandText = @"SELECT OpeningNonCash
FROM DailyNonCashOpening
WHERE BusinessDate = @BusinessDate
LIMIT 1;";

            cmd.Parameters.AddWithValue(
                "@BusinessDate",
                businessDate.Date.ToString("yyyy-MM-dd"));

            object? result =
                cmd.ExecuteScalar();

            if (result == null ||
                result == DBNull.Value)
            {
                return 0;
            }

            return Convert.ToDecimal(result);
        }
    }
}
