/*
 * Records a checkout as one MySQL transaction. It checks the payment options, totals the inventory
 * every line consumes, then locks those stock rows and checks them. It then writes the sale
 * header, split payments, deposit use, sale lines with their cost, negative stock movements,
 * inventory value reductions, any credit record, an audit entry and the expected movement count. A
 * pending order, when given, is verified before any stock work and marked completed just before
 * commit. Every command shares one connection and transaction, so an exception anywhere rolls back
 * the whole sale and reaches the caller. The new sale id is returned only after commit.
 */
using System;
using System.Collections.Generic;
using MySqlConnector;

namespace DalleTra.Data;

public static partial class DatabaseHelper
{
    /// <summary>
    /// Returns the id of the new Sales row. paymentMethod selects the flow: "Credit" in any letter
    /// case adds a CreditSales row, and exactly "Customer Deposit" draws on a deposit account. The
    /// monetary arguments are stored as given; this method recomputes none of subtotal, discount,
    /// total or change, and only compares some of them in the checks below.
    /// </summary>
    public static int CompleteSale(
        string saleNumber,
        string paymentMethod,
        decimal subtotal,
        string discountType,
        decimal discountValue,
        decimal discountAmount,
        decimal totalAmount,
        decimal amountTendered,
        decimal changeAmount,
        List<SaleItemData> items,
        int? creditCustomerId = null,
        decimal creditInitialPayment = 0m,
        string? creditInitialPaymentMethod = null,
        List<SalePaymentData>? splitPayments = null,
        int? customerDepositId = null,
        decimal depositApplied = 0m,
        int? pendingOrderId = null,
        int? pendingOrderRevision = null)
    {
        using var connection = GetConnection();
        connection.Open();

        // Every command below is given this transaction, which is what lets the rollback in the
        // catch undo every insert and update made on the way.
        using var transaction = connection.BeginTransaction();

        try
        {
            // Validation failures are thrown inside the try as well, so they pass through the same
            // rollback path; nothing has been written at this point.
            if (items == null || items.Count == 0)
            {
                throw new InvalidOperationException(
                    "The sale does not contain any items.");
            }

            // Case-insensitive, so "credit" and "CREDIT" also take the credit path; the deposit
            // check below compares case-sensitively instead.
            var isCreditSale = string.Equals(
                paymentMethod,
                "Credit",
                StringComparison.OrdinalIgnoreCase);

            if (isCreditSale)
            {
                if (!creditCustomerId.HasValue ||
                    creditCustomerId.Value <= 0)
                {
                    throw new InvalidOperationException(
                        "A customer is required for a credit sale.");
                }

                if (creditInitialPayment < 0)
                {
                    throw new InvalidOperationException(
                        "The initial credit payment cannot be negative.");
                }

                // An initial payment equal to or above the total is rejected, so a credit sale
                // always leaves a positive balance: total 100 with 100 paid up front fails, 40
                // paid passes.
                if (creditInitialPayment >= totalAmount)
                {
                    throw new InvalidOperationException(
                        "A credit sale must have an outstanding balance.");
                }
            }

            var isDepositSale = string.Equals(paymentMethod, "Customer Deposit", StringComparison.Ordinal);
            // Payment method and deposit account must agree both ways: "Customer Deposit" without
            // a positive id fails, and a positive id with any other method fails too.
            if (isDepositSale != (customerDepositId.HasValue && customerDepositId.Value > 0))
            {
                throw new InvalidOperationException("A valid deposit account is required for deposit checkout.");
            }

            // Runs before any row is locked or written, with every amount the split and deposit
            // flows depend on.
            SplitPaymentPersistence.Validate(paymentMethod, totalAmount, amountTendered, changeAmount, creditCustomerId,
                creditInitialPayment, creditInitialPaymentMethod, splitPayments, depositApplied);

            // The two values are used as a pair below, so supplying only one is rejected rather
            // than ignored.
            if (pendingOrderId.HasValue != pendingOrderRevision.HasValue)
            {
                throw new InvalidOperationException("Pending order id and revision must be supplied together.");
            }

            if (pendingOrderId.HasValue)
            {
                // Called before the stock pass with the same items and totals, so anything it
                // rejects fails before any inventory row is locked.
                PendingOrderStore.LockAndVerifyCheckout(
                    connection,
                    transaction,
                    pendingOrderId.Value,
                    pendingOrderRevision!.Value,
                    items,
                    subtotal,
                    discountType,
                    discountValue,
                    totalAmount);
            }

            // Incremented once per StockMovements row inserted in the second pass and saved on the
            // sale near the end.
            var expectedInventoryMovementCount = 0;

            // Maps inventory item id to the quantity the whole sale needs; lines that share an
            // item add together so the stock check sees the combined demand.
            var requiredInventory =
                new Dictionary<int, decimal>();

            foreach (var item in items)
            {
                // A product flagged as tracking inventory but with no ProductInventory rows would
                // add nothing to the totals and sell without deducting stock, so it aborts the
                // sale with the product's name. A product that does not track inventory passes
                // this query, and any mappings it has are still counted below.
                if (item.ProductId.HasValue)
                {
                    using var productTrackingCommand =
                        connection.CreateCommand();

                    productTrackingCommand.Transaction =
                        transaction;

                    productTrackingCommand.CommandText =
                        @"SELECT p.Name
FROM Products p
WHERE p.Id = @ProductId
  AND p.TracksInventory = 1
  AND NOT EXISTS
  (
      SELECT 1
      FROM ProductInventory pi
      WHERE pi.ProductId = p.Id
  );";

                    productTrackingCommand.Parameters.AddWithValue(
                        "@ProductId",
                        item.ProductId.Value);

                    var missingMappingName =
                        productTrackingCommand.ExecuteScalar()
                            ?.ToString();

                    if (missingMappingName != null)
                    {
                        throw new InvalidOperationException(
                            "Cannot complete this sale.\n\n" +
                            $"{missingMappingName} has inventory tracking enabled but no inventory mapping configured.\n\n" +
                            "Please configure its inventory mapping before completing the sale."
                        );
                    }
                }

                // A line without ProductId is a custom item whose InventoryItems give the quantity
                // used by the whole line, so they are added unscaled; item.Quantity is not applied
                // here or in the second pass.
                if (!item.ProductId.HasValue)
                {
                    foreach (var inventoryItem in item.InventoryItems)
                    {
                        if (inventoryItem.QuantityUsed <= 0)
                        {
                            throw new InvalidOperationException(
                                "Inventory quantity used must be greater than zero.");
                        }

                        if (requiredInventory.ContainsKey(inventoryItem.InventoryItemId))
                        {
                            requiredInventory[inventoryItem.InventoryItemId] += inventoryItem.QuantityUsed;
                        }
                        else
                        {
                            requiredInventory[inventoryItem.InventoryItemId] = inventoryItem.QuantityUsed;
                        }
                    }

                    continue;
                }

                using var inventoryCommand =
                    connection.CreateCommand();

                inventoryCommand.Transaction =
                    transaction;

                inventoryCommand.CommandText =
                    @"SELECT
    InventoryItemId,
    QuantityRequired
FROM ProductInventory
WHERE ProductId = @ProductId;";

                inventoryCommand.Parameters.AddWithValue(
                    "@ProductId",
                    item.ProductId);

                // Declared with using inside the loop body, so the reader is disposed at the end
                // of each iteration before the next command runs on this connection.
                using var inventoryReader =
                    inventoryCommand.ExecuteReader();

                while (inventoryReader.Read())
                {
                    var inventoryItemId =
                        Convert.ToInt32(
                            inventoryReader["InventoryItemId"]);

                    var quantityRequired =
                        Convert.ToDecimal(
                            inventoryReader["QuantityRequired"]);

                    // Per-unit recipe quantity times line quantity: 3 units needing 0.25 each add
                    // 0.75; if a custom line already added 0.5 of the same item, its total becomes
                    // 1.25.
                    var totalRequired =
                        item.Quantity * quantityRequired;

                    if (requiredInventory.ContainsKey(inventoryItemId))
                    {
                        requiredInventory[inventoryItemId] += totalRequired;
                    }
                    else
                    {
                        requiredInventory[inventoryItemId] = totalRequired;
                    }
                }
            }

            // Locking in ascending id order means concurrent checkouts acquire the same inventory
            // rows in the same sequence instead of in line order.
            var orderedInventoryItemIds =
                new List<int>(requiredInventory.Keys);

            orderedInventoryItemIds.Sort();

            foreach (var inventoryItemId in orderedInventoryItemIds)
            {
                string itemName;
                string unit;

                // Scoped in its own block so the reader is closed before the stock query reuses
                // the connection.
                using (var inventoryItemCommand =
                    connection.CreateCommand())
                {
                    inventoryItemCommand.Transaction =
                        transaction;

                    // FOR UPDATE holds the row lock until commit or rollback, so the average cost
                    // read again in the second pass is read under the same lock.
                    inventoryItemCommand.CommandText =
                        @"SELECT Name, Unit
FROM InventoryItems
WHERE Id = @InventoryItemId
FOR UPDATE;";

                    inventoryItemCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    using var inventoryItemReader =
                        inventoryItemCommand.ExecuteReader();

                    if (!inventoryItemReader.Read())
                    {
                        throw new InvalidOperationException(
                            "An inventory item required by this sale could not be found.");
                    }

                    // Name and unit are read only to build the shortage message below.
                    itemName =
                        inventoryItemReader["Name"]?.ToString()
                        ?? "Inventory Item";

                    unit =
                        inventoryItemReader["Unit"]?.ToString()
                        ?? string.Empty;
                }

                // Stock on hand is not stored as a column; it is the sum of every StockMovements
                // quantity for the item, with sales written as negative rows further down. FOR
                // UPDATE locks the rows being summed.
                decimal availableStock = 0m;

                using (var stockCommand = connection.CreateCommand())
                {
                    stockCommand.Transaction = transaction;
                    stockCommand.CommandText =
                        @"SELECT Quantity
FROM StockMovements
WHERE InventoryItemId = @InventoryItemId
FOR UPDATE;";
                    stockCommand.Parameters.AddWithValue(
                        "@InventoryItemId", inventoryItemId);

                    using var stockReader = stockCommand.ExecuteReader();
                    while (stockReader.Read())
                    {
                        availableStock += Convert.ToDecimal(
                            stockReader["Quantity"]);
                    }
                }

                var requiredStock =
                    requiredInventory[inventoryItemId];

                // Equal demand is allowed, so stock can fall to exactly zero: 1.25 available with
                // 1.25 required passes, 1.00 available throws. This runs before the sale row
                // exists.
                if (requiredStock > availableStock)
                {
                    throw new InvalidOperationException(
                        $"Not enough stock for {itemName}.\n\n" +
                        $"Available: {availableStock:N2} {unit}\n" +
                        $"Required: {requiredStock:N2} {unit}");
                }
            }

            using var saleCommand =
                connection.CreateCommand();

            saleCommand.Transaction = transaction;

            // The INSERT and SELECT LAST_INSERT_ID() run as one batch on this connection, and
            // ExecuteScalar returns the SELECT's value, the id just generated.
            saleCommand.CommandText =
                @"INSERT INTO Sales
(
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
)
VALUES
(
    @SaleNumber,
    @SaleDate,
    @PaymentMethod,
    @Subtotal,
    @DiscountType,
    @DiscountValue,
    @DiscountAmount,
    @TotalAmount,
    @AmountTendered,
    @ChangeAmount
);

SELECT LAST_INSERT_ID();";

            saleCommand.Parameters.AddWithValue("@SaleNumber", saleNumber);
            // Stored as a formatted string in the machine's local time, not UTC.
            saleCommand.Parameters.AddWithValue("@SaleDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            saleCommand.Parameters.AddWithValue(
                "@PaymentMethod",
                paymentMethod);

            saleCommand.Parameters.AddWithValue(
                "@Subtotal",
                subtotal);

            saleCommand.Parameters.AddWithValue(
                "@DiscountType",
                discountType);

            saleCommand.Parameters.AddWithValue(
                "@DiscountValue",
                discountValue);

            saleCommand.Parameters.AddWithValue(
                "@DiscountAmount",
                discountAmount);

            saleCommand.Parameters.AddWithValue(
                "@TotalAmount",
                totalAmount);

            saleCommand.Parameters.AddWithValue(
                "@AmountTendered",
                amountTendered);

            saleCommand.Parameters.AddWithValue(
                "@ChangeAmount",
                changeAmount);

            // The id is converted through long to int; a value beyond int range makes
            // Convert.ToInt32 throw and the sale rolls back.
            var saleId = Convert.ToInt32(
                Convert.ToInt64(saleCommand.ExecuteScalar()));

            // Both need saleId, so they run only after the header insert; the ledger receives a
            // fresh Guid on every call.
            if (splitPayments is { Count: > 0 }) SplitPaymentPersistence.Save(connection, transaction, saleId, splitPayments);
            if (isDepositSale)
            {
                CustomerDepositLedger.ApplyToCompletedSale(
                    connection,
                    transaction,
                    customerDepositId!.Value,
                    saleId,
                    depositApplied,
                    Guid.NewGuid());
            }

            // Quantity is checked only in this pass, after the header insert, but the exception
            // still rolls the header back. The check also keeps the division by item.Quantity in
            // the custom branch from dividing by zero.
            foreach (var item in items)
            {
                if (item.Quantity <= 0)
                {
                    throw new InvalidOperationException(
                        "Sale item quantity must be greater than zero.");
                }

                using var inventoryCommand =
                    connection.CreateCommand();

                inventoryCommand.Transaction = transaction;

                inventoryCommand.CommandText =
                    @"SELECT
    pi.InventoryItemId,
    pi.QuantityRequired,
    i.AverageUnitCost
FROM ProductInventory pi

INNER JOIN InventoryItems i
    ON i.Id = pi.InventoryItemId

WHERE pi.ProductId = @ProductId
FOR UPDATE;";

                // A custom line binds NULL, and ProductId = NULL is never true in SQL, so the
                // query yields no rows and the custom branch below supplies the movements.
                inventoryCommand.Parameters.AddWithValue(
                    "@ProductId",
                    (object?)item.ProductId ?? DBNull.Value);

                using var inventoryReader =
                    inventoryCommand.ExecuteReader();

                var itemMovements =
                    new List<(
                        int InventoryItemId,
                        decimal Quantity,
                        decimal Cost)>();

                // Cost of one whole unit of product. For a mapped product, this is
                // the sum over its mapped inventory. For a custom item, it is the
                // same purchased-stock rate divided by the prepared portion count.
                decimal itemUnitCost = 0m;

                while (inventoryReader.Read())
                {
                    var inventoryItemId =
                        Convert.ToInt32(
                            inventoryReader["InventoryItemId"]);

                    var quantityRequired =
                        Convert.ToDecimal(
                            inventoryReader["QuantityRequired"]);

                    var averageUnitCost =
                        Convert.ToDecimal(
                            inventoryReader["AverageUnitCost"]);

                    var movementQuantity =
                        item.Quantity * quantityRequired;

                    var movementCost =
                        movementQuantity * averageUnitCost;

                    // Unit cost sums per-unit recipe cost while movement cost covers the whole
                    // line: quantity 3 needing 0.25 at average cost 8 gives movement quantity
                    // 0.75, movement cost 6 and unit cost 2, so lineCost becomes 6.
                    itemUnitCost +=
                        quantityRequired * averageUnitCost;

                    itemMovements.Add(
                        (
                            inventoryItemId,
                            movementQuantity,
                            movementCost
                        ));
                }

                // Finish and close the inventory reader before using the same
                // transaction-backed MySqlConnection for subsequent queries.
                inventoryReader.Close();

                // Custom sale items carry their own inventory composition rather
                // than using ProductInventory. Deduct the exact stock consumed.
                if (!item.ProductId.HasValue)
                {
                    foreach (var inventoryItem in item.InventoryItems)
                    {
                        using var costCommand =
                            connection.CreateCommand();
                        costCommand.Transaction = transaction;
                        costCommand.CommandText =
                            @"SELECT AverageUnitCost
FROM InventoryItems
WHERE Id = @InventoryItemId
FOR UPDATE;";
                        costCommand.Parameters.AddWithValue(
                            "@InventoryItemId",
                            inventoryItem.InventoryItemId);
                        var costValue = costCommand.ExecuteScalar();
                        if (costValue is null || costValue is DBNull)
                        {
                            throw new InvalidOperationException(
                                "An inventory item used by this custom sale could not be found.");
                        }

                        // A missing item aborts the sale here, although the first pass already
                        // locked every id this line uses.
                        var averageUnitCost = Convert.ToDecimal(costValue);
                        var movementQuantity =
                            inventoryItem.QuantityUsed;
                        var movementCost =
                            movementQuantity * averageUnitCost;
                        itemMovements.Add(
                            (
                                inventoryItem.InventoryItemId,
                                movementQuantity,
                                movementCost
                            ));
                        // Distribute the custom item's material cost
                        // over the number of portions it represents.
                        itemUnitCost += movementCost / item.Quantity;
                    }
                }

                // For custom lines this gives back the summed material cost: 2 portions using 0.5
                // at cost 10 give movement cost 5, unit cost 2.5 and line cost 5.
                var lineCost = itemUnitCost * item.Quantity;

                using var saleItemCommand =
                    connection.CreateCommand();

                saleItemCommand.Transaction =
                    transaction;

                saleItemCommand.CommandText =
                    @"INSERT INTO SaleItems
(
    SaleId,
    ProductId,
    Description,
    Quantity,
    UnitPrice,
    LineTotal,
    UnitCost,
    CostTotal
)
VALUES
(
   @SaleId,
    @ProductId,
    @Description,
    @Quantity,
    @UnitPrice,
    @LineTotal,
    @UnitCost,
    @CostTotal
);";

                saleItemCommand.Parameters.AddWithValue(
                    "@SaleId",
                    saleId);

                saleItemCommand.Parameters.AddWithValue(
                    "@ProductId",
                    item.ProductId.HasValue
                        ? item.ProductId.Value
                        : DBNull.Value);

                saleItemCommand.Parameters.AddWithValue(
                    "@Quantity",
                    item.Quantity);

                saleItemCommand.Parameters.AddWithValue(
                    "@UnitPrice",
                    item.UnitPrice);

                saleItemCommand.Parameters.AddWithValue(
                    "@LineTotal",
                    item.LineTotal);

                saleItemCommand.Parameters.AddWithValue(
                    "@UnitCost",
                    itemUnitCost);

                saleItemCommand.Parameters.AddWithValue(
                    "@CostTotal",
                    lineCost);

                saleItemCommand.Parameters.AddWithValue(
                    "@Description",
                    item.Description);

                saleItemCommand.ExecuteNonQuery();

                foreach (var movement in itemMovements)
                {
                    using var stockCommand =
                        connection.CreateCommand();

                    stockCommand.Transaction =
                        transaction;

                    stockCommand.CommandText =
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

                    stockCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        movement.InventoryItemId);

                    stockCommand.Parameters.AddWithValue(
                        "@MovementType",
                        "Sale");

                    // Negated because stock is the sum of movements: consuming 0.75 writes -0.75,
                    // which lowers the total the next stock check reads.
                    stockCommand.Parameters.AddWithValue(
                        "@Quantity",
                        -movement.Quantity);

                    stockCommand.Parameters.AddWithValue(
                        "@Notes",
                        $"Sale {saleNumber}");

                    stockCommand.Parameters.AddWithValue(
                        "@SaleId",
                        saleId);

                    stockCommand.Parameters.AddWithValue(
                        "@MovementCost",
                        movement.Cost);

                    stockCommand.ExecuteNonQuery();
                    expectedInventoryMovementCount++;

                    using var valueCommand =
                        connection.CreateCommand();

                    valueCommand.Transaction =
                        transaction;

                    // The guard stops InventoryValue from going below zero: if the value is
                    // smaller than the cost, no row matches, the count check below throws and the
                    // entire sale is rolled back rather than clamped.
                    valueCommand.CommandText =
                        @"UPDATE InventoryItems
SET InventoryValue = InventoryValue - @Cost
WHERE Id = @InventoryItemId
  AND InventoryValue >= @Cost;";

                    valueCommand.Parameters.AddWithValue(
                        "@Cost",
                        movement.Cost);

                    valueCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        movement.InventoryItemId);

                    var updatedRows = valueCommand.ExecuteNonQuery();
                    if (updatedRows != 1)
                    {
                        throw new InvalidOperationException(
                            "The sale could not be completed because an inventory item's value was not updated.");
                    }
                }
            }

            if (isCreditSale)
            {
                using var creditSaleCommand =
                    connection.CreateCommand();

                creditSaleCommand.Transaction = transaction;

                creditSaleCommand.CommandText =
                    @"INSERT INTO CreditSales
(
    SaleId,
    CustomerId,
    CreditAmount,
    InitialPayment,
    InitialPaymentMethod
)
VALUES
(
    @SaleId,
    @CustomerId,
    @CreditAmount,
    @InitialPayment,
    @InitialPaymentMethod
);";

                creditSaleCommand.Parameters.AddWithValue(
                    "@SaleId",
                    saleId);

                creditSaleCommand.Parameters.AddWithValue(
                    "@CustomerId",
                    creditCustomerId!.Value);

                // CreditAmount is the full sale total; the initial payment is stored beside it,
                // not subtracted, so total 100 with 40 paid stores 100 and 40.
                creditSaleCommand.Parameters.AddWithValue(
                    "@CreditAmount",
                    totalAmount);

                creditSaleCommand.Parameters.AddWithValue(
                    "@InitialPayment",
                    creditInitialPayment);

                // A blank or whitespace method is stored as NULL, otherwise the trimmed text.
                creditSaleCommand.Parameters.AddWithValue(
                    "@InitialPaymentMethod",
                    string.IsNullOrWhiteSpace(creditInitialPaymentMethod)
                        ? DBNull.Value
                        : creditInitialPaymentMethod.Trim());

                creditSaleCommand.ExecuteNonQuery();
            }

            // Plain text with CRLF line breaks, passed to the audit log as the new value of the
            // record.
            var saleDetails =
                $"Sale Number: {saleNumber}\r\n" +
                $"Payment Method: {paymentMethod}\r\n" +
                $"Subtotal: {subtotal:N2}\r\n" +
                $"Discount Type: {discountType}\r\n" +
                $"Discount Value: {discountValue:N2}\r\n" +
                $"Discount Amount: {discountAmount:N2}\r\n" +
                $"Total Amount: {totalAmount:N2}\r\n" +
                $"Amount Tendered: {amountTendered:N2}\r\n" +
                $"Change Amount: {changeAmount:N2}\r\n" +
                $"Number of Items: {items.Count}";

            if (isDepositSale)
            {
                // Additional payment is total minus deposit applied: total 50 with 30 drawn from
                // the deposit shows 20.00.
                saleDetails += $"\r\nDeposit account ID: {customerDepositId}\r\nDeposit applied: {depositApplied:N2}\r\nAdditional payment: {totalAmount - depositApplied:N2}";
            }

            if (isCreditSale)
            {
                saleDetails +=
                    $"\r\nCredit Customer ID: {creditCustomerId}" +
                    $"\r\nInitial Payment: {creditInitialPayment:N2}" +
                    $"\r\nInitial Payment Method: {creditInitialPaymentMethod}";
            }

            // Written on the same connection and transaction, so a failure in the remaining steps
            // removes the audit entry along with the sale.
            RecordAuditLog(
                "Sales",
                "Created",
                saleId.ToString(),
                "Completed sale: " + saleNumber,
                null,
                saleDetails,
                connection,
                transaction);

            // Saved after every movement is inserted, so it equals the number of StockMovements
            // rows this sale wrote: two lines with two mapped items each give 4.
            using (var movementExpectationCommand = connection.CreateCommand())
            {
                movementExpectationCommand.Transaction = transaction;
                movementExpectationCommand.CommandText =
                    @"UPDATE Sales
SET ExpectedInventoryMovementCount = @ExpectedCount
WHERE Id = @SaleId;";
                movementExpectationCommand.Parameters.AddWithValue(
                    "@ExpectedCount", expectedInventoryMovementCount);
                movementExpectationCommand.Parameters.AddWithValue("@SaleId", saleId);
                var recordedRows = movementExpectationCommand.ExecuteNonQuery();
                if (recordedRows != 1)
                {
                    throw new InvalidOperationException(
                        "The expected inventory movement count could not be saved. The sale has been rolled back.");
                }
            }

            if (pendingOrderId.HasValue)
            {
                // Done last before commit with the new sale id; if it throws, no part of the sale
                // is committed.
                PendingOrderStore.MarkCompleted(
                    connection,
                    transaction,
                    pendingOrderId.Value,
                    pendingOrderRevision!.Value,
                    saleId);
            }
            transaction.Commit();

            return saleId;
        }
        catch
        {
            // A failing rollback is swallowed so that throw below rethrows the original exception
            // with its stack trace instead of the rollback error.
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
}
