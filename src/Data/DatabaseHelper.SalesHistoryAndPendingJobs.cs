/*
 * Carries out sales cancellation, paged sales-history lookups and pending-job tracking against
 * MySQL through the shared GetConnection helper. CancelSale runs as one transaction: it locks the
 * sale, checks the credit, cost and movement-count guards, collects per-item restorations, writes
 * reversal stock movements and inventory values, restores any customer deposit, marks the sale
 * cancelled, and writes an audit entry. Every step can abort, and any failure rolls all of it
 * back. GetSalesHistory and GetSalesHistoryCount use the same filter so a page and its total
 * agree. The pending-job methods check the session, then pair each insert, note or delete with an
 * audit record in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Cancels a same-day sale for an administrator by reversing its inventory effects and
        /// flagging the row. It throws InvalidOperationException whenever a guard fails, and
        /// nothing is written unless every step succeeds.
        /// </summary>
        public static void CancelSale(
            int saleId,
            string cancellationReason)
        {
            // The permission check runs before any argument is validated or a connection is
            // opened, so a non-admin caller always gets UnauthorizedAccessException even for a bad
            // sale ID.
            if (!UserSession.IsLoggedIn
                || !UserSession.IsAdmin)
            {
                throw new UnauthorizedAccessException(
                    "Only administrators can cancel sales."
                );
            }

            if (saleId <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(saleId),
                    "A valid sale ID is required."
                );
            }

            // A null, empty or whitespace-only reason is rejected. The accepted reason is trimmed
            // before it is stored and audited.
            if (string.IsNullOrWhiteSpace(
                cancellationReason))
            {
                throw new InvalidOperationException(
                    "A cancellation reason is required."
                );
            }

            string cleanReason =
                cancellationReason.Trim();

            using MySqlConnection connection =
                GetConnection();

            connection.Open();

            using MySqlTransaction transaction =
                connection.BeginTransaction();

            // Every command below is bound to this transaction. Any exception thrown inside
            // reaches the catch block, which rolls back the locks and every write made so far.
            try
            {
                // ------------------------------------------------
                // 1. Validate and lock the sale record
                // ------------------------------------------------
                string saleNumber;
                string paymentMethod;
                DateTime saleDate;
                bool isCancelled;

                using (MySqlCommand command =
                    connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    // FOR UPDATE holds a row lock on the sale until commit or rollback, so a
                    // second concurrent cancellation of the same sale waits here and then sees
                    // IsCancelled already set.
                    command.CommandText =
                        @"SELECT
    SaleNumber,
    SaleDate,
    PaymentMethod,
    IsCancelled
FROM Sales
WHERE Id = @SaleId
FOR UPDATE;";

                    command.Parameters.AddWithValue(
                        "@SaleId",
                        saleId
                    );

                    using MySqlDataReader reader =
                        command.ExecuteReader();

                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            "The selected sale could not be found."
                        );
                    }

                    saleNumber =
                        reader["SaleNumber"]?.ToString()
                        ?? string.Empty;

                    saleDate =
                        reader.GetDateTime(
                            reader.GetOrdinal("SaleDate")
                        );

                    paymentMethod =
                        reader["PaymentMethod"]?.ToString()
                        ?? string.Empty;

                    // IsCancelled is read through Convert.ToInt32, so only a stored value of
                    // exactly 1 counts as cancelled.
                    isCancelled =
                        Convert.ToInt32(
                            reader["IsCancelled"]
                        ) == 1;
                }

                if (isCancelled)
                {
                    throw new InvalidOperationException(
                        "This sale has already been cancelled."
                    );
                }

                // Both sides come from the local clock's date part. A sale recorded at 23:50
                // cannot be cancelled at 00:05 the next day, even though only fifteen minutes have
                // passed.
                if (saleDate.Date != DateTime.Now.Date)
                {
                    throw new InvalidOperationException(
                        "Only sales recorded today can be cancelled."
                    );
                }

                // ------------------------------------------------
                // 2. Credit sales must not yet have repayments
                // ------------------------------------------------
                if (string.Equals(
                    paymentMethod,
                    "Credit",
                    StringComparison.OrdinalIgnoreCase))
                {
                    // For credit sales, the linked CreditSales row is also locked. A credit sale
                    // with no such row is refused rather than cancelled without its credit record.
                    using (MySqlCommand command =
                        connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        command.CommandText =
                            @"SELECT Id
FROM CreditSales
WHERE SaleId = @SaleId
FOR UPDATE;";

                        command.Parameters.AddWithValue(
                            "@SaleId",
                            saleId
                        );

                        object? creditSaleIdValue =
                            command.ExecuteScalar();

                        if (creditSaleIdValue == null)
                        {
                            throw new InvalidOperationException(
                                "The credit sale record could not be found. Cancellation has been blocked."
                            );
                        }
                    }
                }

                // This repayment count is outside the Credit branch, so it runs for every payment
                // method. Any CreditPayments row joined to this sale through CreditSales blocks
                // cancellation.
                using (MySqlCommand command =
                    connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    command.CommandText =
                        @"SELECT COUNT(*)
FROM CreditPayments cp
INNER JOIN CreditSales cs
    ON cs.Id = cp.CreditSaleId
WHERE cs.SaleId = @SaleId;";

                    command.Parameters.AddWithValue(
                        "@SaleId",
                        saleId
                    );

                    int paymentCount =
                        Convert.ToInt32(
                            command.ExecuteScalar()
                        );

                    if (paymentCount > 0)
                    {
                        throw new InvalidOperationException(
                            "This credit sale cannot be cancelled because subsequent repayments have already been recorded."
                        );
                    }
                }

                // ------------------------------------------------
                // 3. Dual-safety inventory guards
                // ------------------------------------------------
                using (MySqlCommand command =
                    connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    // Guard 1:
                    // Any sale movement with no historical cost blocks cancellation.
                    command.CommandText =
                        @"SELECT COUNT(*)
FROM StockMovements
WHERE SaleId = @SaleId
  AND MovementType = 'Sale'
  AND MovementCost IS NULL;";

                    command.Parameters.AddWithValue(
                        "@SaleId",
                        saleId
                    );

                    int missingMovementCosts =
                        Convert.ToInt32(
                            command.ExecuteScalar()
                        );

                    // One 'Sale' movement with a NULL MovementCost is enough to stop the whole
                    // cancellation, because the restoration step below needs a cost for every item
                    // it restores.
                    if (missingMovementCosts > 0)
                    {
                        throw new InvalidOperationException(
                            "This sale contains inventory movements with missing historical costs. "
                            + "Cancellation has been blocked to protect inventory accuracy."
                        );
                    }
                }

                // Guard 2:
                // Compare the number of inventory movements required by the completed
                // sale against the number of original movements currently recorded.
                using (MySqlCommand command =
                    connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    // Reads the sale's stored expected count next to a live count of its 'Sale'
                    // movements. Reversal rows use a different MovementType, so they never add to
                    // the actual count.
                    command.CommandText =
                        @"SELECT
    s.ExpectedInventoryMovementCount,
    (
        SELECT COUNT(*)
        FROM StockMovements sm
        WHERE sm.SaleId = s.Id
          AND sm.MovementType = 'Sale'
    ) AS ActualMovementCount
FROM Sales s
WHERE s.Id = @SaleId;";

                    command.Parameters.AddWithValue(
                        "@SaleId",
                        saleId
                    );

                    using MySqlDataReader reader =
                        command.ExecuteReader();

                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            "The selected sale could not be found."
                        );
                    }

                    // When ExpectedInventoryMovementCount is NULL, this guard is skipped entirely
                    // and the later checks carry the load.
                    if (!reader.IsDBNull(0))
                    {
                        int expectedCount =
                            reader.GetInt32(0);

                        int actualCount =
                            reader.GetInt32(1);

                        // For example, expected 3 with 2 recorded 'Sale' movements throws. A
                        // negative expected value throws even when the actual count happens to
                        // equal it.
                        if (expectedCount < 0
                            || actualCount != expectedCount)
                        {
                            throw new InvalidOperationException(
                                "The original inventory movement count does not match the expected count. "
                                + "Cancellation has been blocked to protect inventory accuracy."
                            );
                        }
                    }
                }

                // ------------------------------------------------
                // 4. Gather inventory to be restored
                // ------------------------------------------------
                var inventoryToRestore =
                    new List<(int ItemId,
                        decimal Quantity,
                        decimal Cost)>();

                using (MySqlCommand command =
                    connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    // Sale movements are summed per item with their sign flipped. For example,
                    // movements of -2 and -3 for the same item give a QuantityToRestore of 5, and
                    // their costs are added into one CostToRestore.
                    command.CommandText =
                        @"SELECT
    InventoryItemId,
    SUM(-Quantity) AS QuantityToRestore,
    SUM(MovementCost) AS CostToRestore
FROM StockMovements
WHERE SaleId = @SaleId
  AND MovementType = 'Sale'
GROUP BY InventoryItemId;";

                    command.Parameters.AddWithValue(
                        "@SaleId",
                        saleId
                    );

                    using MySqlDataReader reader =
                        command.ExecuteReader();

                    while (reader.Read())
                    {
                        int itemId =
                            Convert.ToInt32(
                                reader["InventoryItemId"]
                            );

                        decimal quantity =
                            Convert.ToDecimal(
                                reader["QuantityToRestore"]
                            );

                        object costValue =
                            reader["CostToRestore"];

                        // SUM returns NULL only when every movement cost in the group is NULL.
                        // Guard 1 should already have caught that, but this keeps the list from
                        // holding a missing cost.
                        if (costValue == DBNull.Value)
                        {
                            throw new InvalidOperationException(
                                "Historical inventory cost is missing. Cancellation cannot continue safely."
                            );
                        }

                        decimal cost =
                            Convert.ToDecimal(costValue);

                        // The restored quantity must come out positive and the cost non-negative,
                        // so original sale movements are expected to carry negative quantities. A
                        // group that nets to zero or more, such as -2 and +2, stops the
                        // cancellation.
                        if (quantity <= 0m
                            || cost < 0m)
                        {
                            throw new InvalidOperationException(
                                "Invalid inventory restoration values were found."
                            );
                        }

                        inventoryToRestore.Add(
                            (
                                itemId,
                                quantity,
                                cost
                            )
                        );
                    }
                }

                // Every item must still exist before any write happens. This way a deleted item
                // fails here and not partway through the inserts in step 5.
                foreach (var restoration in inventoryToRestore)
                {
                    using MySqlCommand command =
                        connection.CreateCommand();

                    command.Transaction = transaction;

                    command.CommandText =
                        @"SELECT COUNT(*)
FROM InventoryItems
WHERE Id = @InventoryItemId;";

                    command.Parameters.AddWithValue(
                        "@InventoryItemId",
                        restoration.ItemId
                    );

                    int itemExists =
                        Convert.ToInt32(
                            command.ExecuteScalar()
                        );

                    // The COUNT is on the primary key, so any result other than 1 means the item
                    // row is gone.
                    if (itemExists != 1)
                    {
                        throw new InvalidOperationException(
                            "An inventory item used by this sale no longer exists. "
                            + "Cancellation has been blocked to protect inventory accuracy."
                        );
                    }
                }

                // ------------------------------------------------
                // 4B. Additional guard for inventory-linked products
                // ------------------------------------------------
                // If the original sale contains products linked to inventory
                // through ProductInventory, those products should also have
                // matching inventory restoration/cost movements.
                //
                // This prevents cancellation from silently restoring no
                // inventory for products whose inventory deduction or recipe
                // cost was missing or invalid during the original sale.
                using (MySqlCommand command =
                    connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    // Counts sale lines whose product has an inventory recipe with
                    // QuantityRequired above zero.
                    command.CommandText =
                        @"SELECT COUNT(*)
FROM SaleItems si
INNER JOIN ProductInventory pi
    ON pi.ProductId = si.ProductId
WHERE si.SaleId = @SaleId
  AND pi.QuantityRequired > 0;";

                    command.Parameters.AddWithValue(
                        "@SaleId",
                        saleId
                    );

                    int inventoryLinkedSaleItemCount =
                        Convert.ToInt32(
                            command.ExecuteScalar()
                        );

                    // This only blocks when inventory-linked lines exist and no restoration was
                    // gathered at all. A sale that restored some but not all linked items passes
                    // this particular check.
                    if (inventoryLinkedSaleItemCount > 0
                        && inventoryToRestore.Count == 0)
                    {
                        throw new InvalidOperationException(
                            "This sale contains inventory-linked items, but its original stock movements are missing. "
                            + "Cancellation has been blocked to protect inventory accuracy."
                        );
                    }
                }

                using (MySqlCommand command =
                    connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    // Each side falls back to 0 through COALESCE. A sale with neither sale items
                    // nor 'Sale' movements compares 0 to 0 and passes.
                    command.CommandText =
                        @"SELECT
    COALESCE(
        (
            SELECT SUM(CostTotal)
            FROM SaleItems
            WHERE SaleId = @SaleId
        ),
        0
    ) AS SaleItemCost,

    COALESCE(
        (
            SELECT SUM(MovementCost)
            FROM StockMovements
            WHERE SaleId = @SaleId
              AND MovementType = 'Sale'
        ),
        0
    ) AS MovementCost;";

                    command.Parameters.AddWithValue(
                        "@SaleId",
                        saleId
                    );

                    using MySqlDataReader reader =
                        command.ExecuteReader();

                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            "Inventory cost verification failed."
                        );
                    }

                    decimal saleItemCost =
                        Convert.ToDecimal(
                            reader["SaleItemCost"]
                        );

                    decimal movementCost =
                        Convert.ToDecimal(
                            reader["MovementCost"]
                        );

                    // The tolerance allows rounding differences up to one cent. Item costs of
                    // 12.50 against movement costs of 12.505 pass, while 12.50 against 12.52
                    // blocks.
                    if (Math.Abs(saleItemCost - movementCost)
                        > 0.01m)
                    {
                        throw new InvalidOperationException(
                            "The sale's original inventory cost does not match its recorded stock movements. "
                            + "Cancellation has been blocked to protect inventory accuracy."
                        );
                    }
                }

                // ------------------------------------------------
                // 5. Create reversal movements and restore values
                // ------------------------------------------------
                foreach (var restoration in inventoryToRestore)
                {
                    // One reversal movement is written per inventory item, carrying the aggregated
                    // quantity and cost gathered in step 4.
                    using (MySqlCommand command =
                        connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        command.CommandText =
                            @"INSERT INTO StockMovements
(
    InventoryItemId,
    MovementType,
    Quantity,
    Notes,
    SaleId,
    MovementCost
)
VALUES
(
    @InventoryItemId,
    @MovementType,
    @Quantity,
    @Notes,
    @SaleId,
    @MovementCost
);";

                        command.Parameters.AddWithValue(
                            "@InventoryItemId",
                            restoration.ItemId
                        );

                        // The 'Sale Cancellation' type keeps these rows out of every query in this
                        // method that filters on MovementType = 'Sale'.
                        command.Parameters.AddWithValue(
                            "@MovementType",
                            "Sale Cancellation"
                        );

                        // Quantity is the positive restored amount, the opposite sign of the
                        // original sale movements.
                        command.Parameters.AddWithValue(
                            "@Quantity",
                            restoration.Quantity
                        );

                        command.Parameters.AddWithValue(
                            "@Notes",
                            "Cancellation of sale "
                            + saleNumber
                        );

                        command.Parameters.AddWithValue(
                            "@SaleId",
                            saleId
                        );

                        command.Parameters.AddWithValue(
                            "@MovementCost",
                            restoration.Cost
                        );

                        command.ExecuteNonQuery();
                    }

                    using (MySqlCommand command =
                        connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        // Adds the item's historical cost from the sale back onto its
                        // InventoryValue. The restoration uses the cost recorded at sale time, not
                        // a recomputed current cost.
                        command.CommandText =
                            @"UPDATE InventoryItems
SET InventoryValue = InventoryValue + @Cost
WHERE Id = @InventoryItemId;";

                        command.Parameters.AddWithValue(
                            "@Cost",
                            restoration.Cost
                        );

                        command.Parameters.AddWithValue(
                            "@InventoryItemId",
                            restoration.ItemId
                        );

                        int updatedRows =
                            command.ExecuteNonQuery();

                        // Zero updated rows means the item vanished after the existence check, so
                        // the cancellation is aborted and rolled back.
                        if (updatedRows != 1)
                        {
                            throw new InvalidOperationException(
                                "Inventory value restoration failed."
                            );
                        }
                    }
                }

                // ------------------------------------------------
                // 5B. Restore customer deposit if it was used in the sale
                // ------------------------------------------------
                CustomerDepositLedger.RestoreAfterSaleCancellation(
                    connection,
                    transaction,
                    saleId
                );

                // ------------------------------------------------
                // 6. Mark the sale cancelled
                // ------------------------------------------------
                using (MySqlCommand command =
                    connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    // The WHERE clause repeats the not-cancelled and same-day conditions using a
                    // half-open window. If the clock reads 14:30, the window runs from 00:00 today
                    // up to, but not including, 00:00 tomorrow. The deposit restore called just
                    // above runs on the same connection and transaction, so it is undone as well
                    // if this update fails.
                    command.CommandText =
                        @"UPDATE Sales
SET
    IsCancelled = 1,
    CancelledAt = @CancelledAt,
    CancelledBy = @CancelledBy,
    CancellationReason = @CancellationReason
WHERE Id = @SaleId
  AND IsCancelled = 0
  AND SaleDate >= @TodayStart
  AND SaleDate < @TomorrowStart;";

                    // A single timestamp feeds CancelledAt and both window bounds, so the stored
                    // time always falls inside the window being checked.
                    DateTime cancelledAt =
                        DateTime.Now;

                    // Dates are passed as formatted local-time strings rather than DateTime
                    // values, matching how the date windows are built in the history queries.
                    command.Parameters.AddWithValue(
                        "@CancelledAt",
                        cancelledAt.ToString(
                            "yyyy-MM-dd HH:mm:ss")
                    );

                    command.Parameters.AddWithValue(
                        "@CancelledBy",
                        UserSession.CurrentUsername
                    );

                    command.Parameters.AddWithValue(
                        "@CancellationReason",
                        cleanReason
                    );

                    command.Parameters.AddWithValue(
                        "@SaleId",
                        saleId
                    );

                    command.Parameters.AddWithValue(
                        "@TodayStart",
                        cancelledAt.Date.ToString(
                            "yyyy-MM-dd HH:mm:ss")
                    );

                    command.Parameters.AddWithValue(
                        "@TomorrowStart",
                        cancelledAt.Date
                            .AddDays(1)
                            .ToString(
                                "yyyy-MM-dd HH:mm:ss")
                    );

                    int updatedRows =
                        command.ExecuteNonQuery();

                    if (updatedRows != 1)
                    {
                        throw new InvalidOperationException(
                            "The sale could not be cancelled. "
                            + "It may already be cancelled or no longer eligible."
                        );
                    }
                }

                // The audit entry is written with the same connection and transaction, so it is
                // committed or rolled back together with the cancellation.
                RecordAuditLog(
                    "Sales",
                    "Cancelled",
                    saleId.ToString(),
                    "Cancelled sale: " + saleNumber,
                    "Status: Completed",
                    "Status: Cancelled\r\n"
                    + $"Sale Number: {saleNumber}\r\n"
                    + $"Payment Method: {paymentMethod}\r\n"
                    + $"Cancelled By: {UserSession.CurrentUsername}\r\n"
                    + $"Reason: {cleanReason}",
                    connection,
                    transaction
                );

                // Commit is the last step. The row locks taken by FOR UPDATE are released here or
                // at rollback.
                transaction.Commit();
            }
            catch
            {
                // A failing rollback, for example on a dropped connection, is swallowed so that
                // the bare throw below rethrows the exception that started the failure.
                try
                {
                    transaction.Rollback();
                }
                catch (Exception)
                {
                    // Preserve the original exception.
                }

                throw;
            }
        }

        /// <summary>
        /// Returns one page of sales, newest first by Id, filtered by an optional text search and
        /// an optional inclusive date range. It is meant to pair with GetSalesHistoryCount, which
        /// applies the identical filter.
        /// </summary>
        public static DataTable GetSalesHistory(
            int pageNumber = 1,
            int pageSize = 100,
            string searchText = "",
            DateTime? fromDate = null,
            DateTime? toDate = null)
        {
            if (pageNumber < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(pageNumber)
                );
            }

            // Page size is limited to 1 through 1000. Values outside that range throw before any
            // connection is opened.
            if (pageSize < 1 || pageSize > 1000)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(pageSize)
                );
            }

            // For example, page 3 at 100 rows per page gives an offset of 200. The checked block
            // turns an overflow from a very large page number into OverflowException instead of a
            // wrapped negative offset.
            int offset = checked(
                (pageNumber - 1) * pageSize
            );

            using MySqlConnection connection =
                GetConnection();

            connection.Open();

            using MySqlCommand command =
                connection.CreateCommand();

            // Passing an empty searchText turns off the text filter. Otherwise the text is matched
            // as a substring of SaleNumber or PaymentMethod. A NULL date parameter turns off that
            // bound.
            command.CommandText =
                @"SELECT
    Id,
    SaleNumber,
    SaleDate,
    PaymentMethod,
    Subtotal,
    DiscountAmount,
    TotalAmount,
    AmountTendered,
    ChangeAmount,
    IsCancelled,
    CancelledAt,
    CancelledBy,
    CancellationReason,
    CASE
        WHEN IsCancelled = 1 THEN 'Cancelled'
        ELSE 'Completed'
    END AS SaleStatus
FROM Sales
WHERE
    (
        @SearchText = ''
        OR SaleNumber LIKE @SearchPattern
        OR PaymentMethod LIKE @SearchPattern
    )
    AND (@FromDate IS NULL OR SaleDate >= @FromDate)
    AND (@ToDateExclusive IS NULL OR SaleDate < @ToDateExclusive)
ORDER BY Id DESC
LIMIT @PageSize OFFSET @Offset;";

            command.Parameters.AddWithValue(
                "@SearchText",
                searchText
            );

            // The search text is wrapped in % on both sides for a contains match. Any % or _
            // already in the text also act as LIKE wildcards.
            command.Parameters.AddWithValue(
                "@SearchPattern",
                $"%{searchText}%"
            );

            // The from date is cut to midnight, so the whole starting day is included.
            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate?.Date.ToString("yyyy-MM-dd HH:mm:ss")
                ?? (object)DBNull.Value
            );

            // The to date becomes midnight of the following day and is used as an exclusive bound.
            // This makes toDate inclusive, so a toDate of some day returns sales up to 23:59:59 of
            // that day.
            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate?.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss")
                ?? (object)DBNull.Value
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

            DataTable results =
                new DataTable();

            // DataTable.Load consumes the whole reader, and the reader and connection are disposed
            // on return.
            results.Load(reader);

            return results;
        }

        /// <summary>
        /// Returns the total number of sales matching the same search and date filter as
        /// GetSalesHistory, ignoring paging. The WHERE clause and parameter formatting must stay
        /// identical to that method or page counts will drift.
        /// </summary>
        public static int GetSalesHistoryCount(
            string searchText = "",
            DateTime? fromDate = null,
            DateTime? toDate = null)
        {
            using MySqlConnection connection =
                GetConnection();

            connection.Open();

            using MySqlCommand command =
                connection.CreateCommand();

            command.CommandText =
                @"SELECT COUNT(*)
FROM Sales
WHERE
    (
        @SearchText = ''
        OR SaleNumber LIKE @SearchPattern
        OR PaymentMethod LIKE @SearchPattern
    )
    AND (@FromDate IS NULL OR SaleDate >= @FromDate)
    AND (@ToDateExclusive IS NULL OR SaleDate < @ToDateExclusive);";

            command.Parameters.AddWithValue(
                "@SearchText",
                searchText
            );

            command.Parameters.AddWithValue(
                "@SearchPattern",
                $"%{searchText}%"
            );

            command.Parameters.AddWithValue(
                "@FromDate",
                fromDate?.Date.ToString("yyyy-MM-dd HH:mm:ss")
                ?? (object)DBNull.Value
            );

            command.Parameters.AddWithValue(
                "@ToDateExclusive",
                toDate?.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss")
                ?? (object)DBNull.Value
            );

            return Convert.ToInt32(
                command.ExecuteScalar()
            );
        }

        /// <summary>
        /// Returns the line items of one sale in insertion order. An unknown sale ID yields an
        /// empty table.
        /// </summary>
        public static DataTable GetSaleItems(int saleId)
        {
            using var connection =
                GetConnection();

            connection.Open();

            using var command =
                connection.CreateCommand();

            // The line's own Description is shown when it is non-empty. NULLIF turns an empty
            // string into NULL, so COALESCE then falls back to the product name. The LEFT JOIN
            // keeps lines whose product row no longer exists; their Product column is NULL unless
            // a description was stored.
            command.CommandText =
                @"SELECT
    si.Id,
    si.ProductId,
    COALESCE(NULLIF(si.Description, ''), p.Name) AS Product,
    si.Quantity,
    si.UnitPrice,
    si.LineTotal,
    si.UnitCost,
    si.CostTotal
FROM SaleItems si

LEFT JOIN Products p
    ON p.Id = si.ProductId

WHERE si.SaleId = @SaleId

ORDER BY si.Id;";

            command.Parameters.AddWithValue(
                "@SaleId",
                saleId
            );

            using var reader =
                command.ExecuteReader();

            DataTable dt = new();

            dt.Load(reader);

            return dt;
        }

        /// <summary>
        /// Returns a table holding zero or one row with the sale's header and discount fields. The
        /// cancellation columns are not selected here.
        /// </summary>
        public static DataTable GetSaleById(
            int saleId)
        {
            using MySqlConnection connection =
                GetConnection();

            connection.Open();

            using MySqlCommand command =
                connection.CreateCommand();

            command.CommandText =
                @"SELECT
    Id,
    SaleNumber,
    SaleDate,
    PaymentMethod,
    Subtotal,
    DiscountType,
    DiscountValue,
    DiscountAmount,
    TotalAmount,
    AmountTendered,
    ChangeAmount
FROM Sales
WHERE Id = @SaleId;";

            command.Parameters.AddWithValue(
                "@SaleId",
                saleId
            );

            using MySqlDataReader reader =
                command.ExecuteReader();

            DataTable results =
                new DataTable();

            results.Load(reader);

            return results;
        }

        // ---------------------------------------------------------
        // Pending Jobs
        // ---------------------------------------------------------

        public static DataTable GetPendingJobs()
        {
            // Only a logged-in session is required. Unlike CancelSale there is no admin check.
            if (!UserSession.IsLoggedIn)
            {
                throw new InvalidOperationException(
                    "You must be logged in to view Pending Jobs."
                );
            }

            using var connection = GetConnection();
            connection.Open();

            // FIELD orders High, Normal, Low first by priority, then oldest first, with Id
            // breaking ties. A Priority value outside those three gives FIELD 0 and sorts ahead of
            // High. The inner join leaves out any job whose CreatedByUserId has no matching user.
            using var command = new MySqlCommand(
                @"SELECT
    pj.Id,
    pj.Title,
    pj.Description,
    pj.Priority,
    pj.CreatedAt,
    u.FullName AS RecordedBy,
    pj.NotesJson
FROM PendingJobs pj
INNER JOIN Users u
    ON u.Id = pj.CreatedByUserId
ORDER BY
    FIELD(pj.Priority, 'High', 'Normal', 'Low'),
    pj.CreatedAt ASC,
    pj.Id ASC;",
                connection
            );

            using var reader = command.ExecuteReader();

            var table = new DataTable();
            table.Load(reader);

            return table;
        }

        /// <summary>
        /// Validates and inserts a new pending job with an empty notes array, audits it in the same
        /// transaction, and returns the new job's Id.
        /// </summary>
        public static int RecordPendingJob(
            string title,
            string description,
            string priority
        )
        {
            if (!UserSession.IsLoggedIn)
            {
                throw new InvalidOperationException(
                    "You must be logged in to record a pending job."
                );
            }

            // Null inputs become empty strings and all three are trimmed before their lengths are
            // checked. Padding around a title therefore does not count toward its 200-character
            // limit.
            title = (title ?? "").Trim();
            description = (description ?? "").Trim();
            priority = (priority ?? "").Trim();

            if (title.Length == 0 || title.Length > 200)
            {
                throw new ArgumentException(
                    "Enter a job title (maximum 200 characters)."
                );
            }

            if (description.Length == 0 || description.Length > 10000)
            {
                throw new ArgumentException(
                    "Enter a job description (maximum 10,000 characters)."
                );
            }

            // The priority match is exact and case-sensitive, so a value like 'high' is rejected.
            // These three values are the ones GetPendingJobs orders on.
            if (priority != "Low"
                && priority != "Normal"
                && priority != "High")
            {
                throw new ArgumentException(
                    "Select Low, Normal or High priority."
                );
            }

            using var connection = GetConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText =
                        @"INSERT INTO PendingJobs
(
    Title,
    Description,
    Priority,
    CreatedByUserId,
    NotesJson
)
VALUES
(
    @Title,
    @Description,
    @Priority,
    @CreatedByUserId,
    @NotesJson
);";

                    command.Parameters.AddWithValue("@Title", title);
                    command.Parameters.AddWithValue("@Description", description);
                    command.Parameters.AddWithValue("@Priority", priority);
                    command.Parameters.AddWithValue(
                        "@CreatedByUserId",
                        UserSession.CurrentUserId
                    );
                    // The notes column starts as an empty JSON array so that JSON_ARRAY_APPEND in
                    // AddPendingJobNote always has an array to append to.
                    command.Parameters.AddWithValue(
                        "@NotesJson",
                        "[]"
                    );

                    command.ExecuteNonQuery();
                    // LastInsertedId is read after the insert on this same command. The checked
                    // cast throws instead of wrapping if the Id exceeds int range, and that rolls
                    // the insert back.
                    int jobId = checked((int)command.LastInsertedId);

                    // The audit row shares the transaction, so a job is never left without its
                    // creation entry. A failed audit write also undoes the insert.
                    RecordAuditLog(
                        "Pending Jobs",
                        "Created",
                        jobId.ToString(),
                        $"Created pending job #{jobId}.",
                        null,
                        null,
                        connection,
                        transaction
                    );

                    transaction.Commit();
                    return jobId;
                }
            }
            catch
            {
                // Rollback errors are swallowed so that the original exception is the one that
                // propagates.
                try { transaction.Rollback(); }
                catch (Exception) { }
                throw;
            }
        }

        /// <summary>
        /// Appends one timestamped progress note to a job's NotesJson array and audits the change,
        /// all in one transaction.
        /// </summary>
        public static void AddPendingJobNote(int jobId, string note)
        {
            if (!UserSession.IsLoggedIn)
            {
                throw new InvalidOperationException(
                    "You must be logged in to add progress notes."
                );
            }

            if (jobId <= 0)
            {
                throw new ArgumentException(
                    "Select a valid pending job."
                );
            }

            // The note is trimmed after a null becomes empty, so a whitespace-only note fails the
            // length check.
            note = (note ?? "").Trim();

            if (note.Length == 0 || note.Length > 10000)
            {
                throw new ArgumentException(
                    "Enter a progress note (maximum 10,000 characters)."
                );
            }

            using var connection = GetConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    // Each note becomes an object with the user Id, a display name, the UTC time
                    // in ISO 8601 form with microseconds and a Z suffix, and the text. Earlier
                    // notes are left as they are, and UpdatedAt is refreshed in the same
                    // statement.
                    command.CommandText =
                        @"UPDATE PendingJobs
SET
    NotesJson = JSON_ARRAY_APPEND(
        NotesJson,
        '$',
        JSON_OBJECT(
            'UserId', @UserId,
            'Employee', @Employee,
            'AtUtc', DATE_FORMAT(
                UTC_TIMESTAMP(6),
                '%Y-%m-%dT%H:%i:%s.%fZ'),
            'Text', @Note
        )
    ),
    UpdatedAt = CURRENT_TIMESTAMP(6)
WHERE Id = @JobId;";

                    command.Parameters.AddWithValue("@JobId", jobId);
                    command.Parameters.AddWithValue("@UserId", UserSession.CurrentUserId);
                    // The display name stored in the note is the user's full name, or the username
                    // when the full name is blank.
                    command.Parameters.AddWithValue(
                        "@Employee",
                        string.IsNullOrWhiteSpace(UserSession.CurrentFullName)
                            ? UserSession.CurrentUsername
                            : UserSession.CurrentFullName
                    );
                    command.Parameters.AddWithValue("@Note", note);

                    // A result other than one row means no job has this Id, for example because it
                    // was completed and deleted in the meantime. The note and its audit entry are
                    // then not written.
                    if (command.ExecuteNonQuery() != 1)
                    {
                        throw new InvalidOperationException(
                            "This pending job no longer exists. Refresh the list before continuing."
                        );
                    }

                    RecordAuditLog(
                        "Pending Jobs",
                        "Progress Note Added",
                        jobId.ToString(),
                        $"Added progress note to job #{jobId}.",
                        null,
                        null,
                        connection,
                        transaction
                    );

                    transaction.Commit();
                }
            }
            catch
            {
                try { transaction.Rollback(); }
                catch (Exception) { }
                throw;
            }
        }

        /// <summary>
        /// Completing a job deletes its row, including its NotesJson history. Only the audit entry
        /// records that it existed.
        /// </summary>
        public static void CompletePendingJob(int jobId)
        {
            if (!UserSession.IsLoggedIn)
            {
                throw new InvalidOperationException(
                    "You must be logged in to complete a pending job."
                );
            }

            if (jobId <= 0)
            {
                throw new ArgumentException(
                    "Select a valid pending job."
                );
            }

            using var connection = GetConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText =
                        @"DELETE FROM PendingJobs
WHERE Id = @JobId;";

                    command.Parameters.AddWithValue("@JobId", jobId);

                    // Zero deleted rows means the job was already completed or never existed. The
                    // exception then rolls back before any audit entry is written.
                    if (command.ExecuteNonQuery() != 1)
                    {
                        throw new InvalidOperationException(
                            "This pending job no longer exists. Refresh the list before continuing."
                        );
                    }

                    // The completion audit shares the transaction with the delete, so the two
                    // either both persist or both roll back.
                    RecordAuditLog(
                        "Pending Jobs",
                        "Completed",
                        jobId.ToString(),
                        $"Pending job #{jobId} completed.",
                        null,
                        null,
                        connection,
                        transaction
                    );

                    transaction.Commit();
                }
            }
            catch
            {
                try { transaction.Rollback(); }
                catch (Exception) { }
                throw;
            }
        }
    }
}
