/*
 * Records stock adjustments, inventory purchases and product-to-inventory-item mappings in MySQL.
 * Each write method opens its own connection, does all its work inside one transaction, and rolls
 * back and rethrows on any exception. Stock on hand is never stored; it is always computed as the
 * sum of an item's StockMovements quantities. Adjustments and purchases first lock the item row
 * with SELECT ... FOR UPDATE, then read that sum and the stored AverageUnitCost, append a movement
 * and rewrite the item's stored InventoryValue. Every write calls RecordAuditLog with before/after
 * text on the same connection and transaction just before committing, while the two read methods
 * run without a transaction.
 */
using System;
using System.Data;
using MySqlConnector;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Applies a signed quantity to an item as a new stock movement: positive values add stock,
        /// negative values remove it. The average unit cost is left unchanged and InventoryValue is
        /// recomputed from it. For example, stock 10 at average 4.00 with quantity -3 gives stock
        /// 7, value 28.00, and a logged value change of -12.00.
        /// </summary>
        public static void AddStockMovement(
            int inventoryItemId,
            string movementType,
            decimal quantity,
            string notes)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using MySqlTransaction transaction = connection.BeginTransaction();

            try
            {
                // Locks the item's row until commit or rollback, so another call that also locks
                // this item waits instead of reading the same stock sum and writing a conflicting
                // value. An empty result also tells us the id doesn't exist.
                using (MySqlCommand lockCommand = connection.CreateCommand())
                {
                    lockCommand.Transaction = transaction;

                    lockCommand.CommandText =
@"SELECT Id
FROM InventoryItems
WHERE Id = @InventoryItemId
FOR UPDATE;";

                    lockCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    // ExecuteScalar yields null when the SELECT returns no row, which means the
                    // item doesn't exist.
                    if (lockCommand.ExecuteScalar() is null)
                    {
                        throw new InvalidOperationException(
                            "The selected inventory item could not be found.");
                    }
                }

                string itemName;
                decimal currentStock;
                decimal averageUnitCost;

                using (MySqlCommand inventoryCommand = connection.CreateCommand())
                {
                    inventoryCommand.Transaction = transaction;

                    // The LEFT JOIN with COALESCE gives an item that has no movements yet a stock
                    // of 0 instead of NULL, and the GROUP BY collapses its movement rows into one
                    // result row.
                    inventoryCommand.CommandText =
@"SELECT
    i.Name,
    i.AverageUnitCost,
    COALESCE(SUM(sm.Quantity), 0) AS CurrentStock
FROM InventoryItems i
LEFT JOIN StockMovements sm
    ON sm.InventoryItemId = i.Id
WHERE i.Id = @InventoryItemId
GROUP BY i.Id, i.Name, i.AverageUnitCost;";

                    inventoryCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    using MySqlDataReader reader = inventoryCommand.ExecuteReader();

                    // The reader is disposed when this block ends, before the next command runs on
                    // the connection; a MySQL connection can only have one open reader at a time.
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            "The selected inventory item could not be found.");
                    }

                    itemName = Convert.ToString(reader["Name"]) ?? "";
                    currentStock = Convert.ToDecimal(reader["CurrentStock"]);
                    averageUnitCost = Convert.ToDecimal(reader["AverageUnitCost"]);
                }

                // Adding the signed quantity gives the projected stock, e.g. 10 + (-4) = 6, while
                // 10 + (-12) = -2 fails the check below.
                decimal newStock = currentStock + quantity;

                // Exactly zero is allowed, so an item can be emptied but never driven negative.
                if (newStock < 0)
                {
                    throw new InvalidOperationException(
                        "Insufficient stock for this adjustment.\n\n" +
                        $"Available stock: {currentStock:N2}\n" +
                        $"Requested adjustment: {quantity:N2}\n\n" +
                        "The adjustment would result in negative stock.");
                }

                using (MySqlCommand movementCommand = connection.CreateCommand())
                {
                    movementCommand.Transaction = transaction;

                    movementCommand.CommandText =
@"INSERT INTO StockMovements
(
    InventoryItemId,
    MovementType,
    Quantity,
    Notes
)
VALUES
(
    @InventoryItemId,
    @MovementType,
    @Quantity,
    @Notes
);";

                    movementCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    movementCommand.Parameters.AddWithValue(
                        "@MovementType",
                        movementType);

                    movementCommand.Parameters.AddWithValue(
                        "@Quantity",
                        quantity);

                    // Blank or whitespace-only notes are stored as NULL rather than as an empty
                    // string.
                    movementCommand.Parameters.AddWithValue(
                        "@Notes",
                        string.IsNullOrWhiteSpace(notes)
                            ? DBNull.Value
                            : notes);

                    movementCommand.ExecuteNonQuery();
                }

                // The value is recomputed from the whole new stock times the unchanged average
                // cost, not adjusted by a delta, so it always matches stock × average after this
                // call.
                decimal newInventoryValue =
                    newStock * averageUnitCost;

                using (MySqlCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.Transaction = transaction;

                    updateCommand.CommandText =
@"UPDATE InventoryItems
SET InventoryValue = @InventoryValue
WHERE Id = @InventoryItemId;";

                    updateCommand.Parameters.AddWithValue(
                        "@InventoryValue",
                        newInventoryValue);

                    updateCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    int rowsUpdated =
                        updateCommand.ExecuteNonQuery();

                    // Any count other than one aborts the call, and the catch block rolls back the
                    // movement already inserted.
                    if (rowsUpdated != 1)
                    {
                        throw new InvalidOperationException(
                            "The stock adjustment could not be completed because the inventory value was not updated.");
                    }
                }

                // The previous value is rebuilt as currentStock × averageUnitCost. The
                // "+0.00;-0.00;0.00" format shows an explicit sign, so 3 becomes "+3.00", -2.5
                // becomes "-2.50", and zero becomes "0.00".
                RecordAuditLog(
                    "Inventory",
                    "Stock Adjusted",
                    inventoryItemId.ToString(),
                    $"Stock adjustment for {itemName} " +
                    $"(Item ID: {inventoryItemId})",
                    $"Item: {itemName}\r\n" +
                    $"Previous Stock: {currentStock:N2}\r\n" +
                    $"Average Unit Cost: {averageUnitCost:N2}\r\n" +
                    $"Previous Inventory Value: {currentStock * averageUnitCost:N2}",
                    $"Item: {itemName}\r\n" +
                    $"Movement Type: {movementType}\r\n" +
                    $"Adjustment Quantity: {quantity:+0.00;-0.00;0.00}\r\n" +
                    $"New Stock: {newStock:N2}\r\n" +
                    $"Average Unit Cost: {averageUnitCost:N2}\r\n" +
                    $"New Inventory Value: {newInventoryValue:N2}\r\n" +
                    $"Inventory Value Change: {quantity * averageUnitCost:+0.00;-0.00;0.00}\r\n" +
                    $"Reason/Notes: {notes ?? "(None)"}",
                    connection,
                    transaction);

                // The commit comes only after the movement, the value update and the audit call
                // have all succeeded.
                transaction.Commit();
            }
            catch
            {
                // Rolling back discards every insert and update this call made on the transaction.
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
        /// Records a purchase and moves the item to a weighted average cost: the old value (stock ×
        /// average) plus the purchase total, divided by the new stock. When a supplier name is
        /// given, it also inserts or updates that supplier's contact details. All of this happens
        /// in one transaction together with the purchase row, a 'Purchase' stock movement and the
        /// audit entry.
        /// </summary>
        public static void RecordInventoryPurchase(
            int inventoryItemId,
            DateTime purchaseDate,
            decimal quantity,
            decimal unitCost,
            string supplier,
            string reference,
            string notes,
            string supplierPhone = "",
            string supplierAlternativePhone = "",
            string supplierEmail = "",
            string supplierAddress = "",
            string supplierContactPerson = "")
        {
            // These checks run before any connection is opened, so invalid input fails without
            // touching the database.
            if (quantity <= 0)
            {
                throw new ArgumentException(
                    "Purchase quantity must be greater than zero.");
            }

            if (unitCost < 0)
            {
                throw new ArgumentException(
                    "Unit cost cannot be negative.");
            }

            using MySqlConnection connection = GetConnection();
            connection.Open();

            using MySqlTransaction transaction = connection.BeginTransaction();

            try
            {
                // This is the same row lock used by AddStockMovement, so purchases and adjustments
                // on one item run one after another.
                using (MySqlCommand lockCommand = connection.CreateCommand())
                {
                    lockCommand.Transaction = transaction;

                    lockCommand.CommandText =
@"SELECT Id
FROM InventoryItems
WHERE Id = @InventoryItemId
FOR UPDATE;";

                    lockCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    if (lockCommand.ExecuteScalar() is null)
                    {
                        throw new InvalidOperationException(
                            "The selected inventory item could not be found.");
                    }
                }

                decimal currentStock;
                decimal currentAverageUnitCost;

                using (MySqlCommand currentValuesCommand =
                    connection.CreateCommand())
                {
                    currentValuesCommand.Transaction = transaction;

                    // Current stock is derived exactly as in AddStockMovement: the summed movement
                    // quantities, or 0 when there are none.
                    currentValuesCommand.CommandText =
@"SELECT
    i.AverageUnitCost,
    COALESCE(SUM(sm.Quantity), 0) AS CurrentStock
FROM InventoryItems i

LEFT JOIN StockMovements sm
    ON sm.InventoryItemId = i.Id

WHERE i.Id = @InventoryItemId

GROUP BY
    i.Id,
    i.AverageUnitCost;";

                    currentValuesCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    using MySqlDataReader reader =
                        currentValuesCommand.ExecuteReader();

                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            "The selected inventory item could not be found.");
                    }

                    currentStock =
                        Convert.ToDecimal(reader["CurrentStock"]);

                    currentAverageUnitCost =
                        Convert.ToDecimal(reader["AverageUnitCost"]);
                }

                // Worked example: stock 10 at average 5.00 is worth 50.00, and buying 5 at 8.00
                // costs 40.00. The new value is 90.00 and the new stock is 15, so the new average
                // is 6.00.
                decimal purchaseTotalCost =
                    quantity * unitCost;

                decimal newStock =
                    currentStock + quantity;

                decimal currentInventoryValue =
                    currentStock * currentAverageUnitCost;

                decimal newInventoryValue =
                    currentInventoryValue + purchaseTotalCost;

                // This guard avoids dividing by zero and sets the average to 0 whenever the new
                // stock isn't positive.
                decimal newAverageUnitCost =
                    newStock > 0
                        ? newInventoryValue / newStock
                        : 0m;

                using (MySqlCommand purchaseCommand =
                    connection.CreateCommand())
                {
                    purchaseCommand.Transaction = transaction;

                    purchaseCommand.CommandText =
@"INSERT INTO InventoryPurchases
(
    InventoryItemId,
    PurchaseDate,
    Quantity,
    UnitCost,
    TotalCost,
    Supplier,
    Reference,
    Notes
)
VALUES
(
    @InventoryItemId,
    @PurchaseDate,
    @Quantity,
    @UnitCost,
    @TotalCost,
    @Supplier,
    @Reference,
    @Notes
);";

                    purchaseCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    // The date is sent as text in a "yyyy-MM-dd HH:mm:ss" layout rather than as a
                    // DateTime parameter.
                    purchaseCommand.Parameters.AddWithValue(
                        "@PurchaseDate",
                        purchaseDate.ToString("yyyy-MM-dd HH:mm:ss"));

                    purchaseCommand.Parameters.AddWithValue(
                        "@Quantity",
                        quantity);

                    purchaseCommand.Parameters.AddWithValue(
                        "@UnitCost",
                        unitCost);

                    purchaseCommand.Parameters.AddWithValue(
                        "@TotalCost",
                        purchaseTotalCost);

                    // Optional text is trimmed, and blank values become NULL in the purchase row.
                    purchaseCommand.Parameters.AddWithValue(
                        "@Supplier",
                        string.IsNullOrWhiteSpace(supplier)
                            ? DBNull.Value
                            : supplier.Trim());

                    purchaseCommand.Parameters.AddWithValue(
                        "@Reference",
                        string.IsNullOrWhiteSpace(reference)
                            ? DBNull.Value
                            : reference.Trim());

                    purchaseCommand.Parameters.AddWithValue(
                        "@Notes",
                        string.IsNullOrWhiteSpace(notes)
                            ? DBNull.Value
                            : notes.Trim());

                    purchaseCommand.ExecuteNonQuery();
                }

                // The supplier upsert runs only when a non-blank name is given. The contact
                // arguments are trimmed and sent as they are, so they go in as empty strings
                // rather than NULL.
                if (!string.IsNullOrWhiteSpace(supplier))
                {
                    using MySqlCommand supplierCommand =
                        connection.CreateCommand();

                    supplierCommand.Transaction = transaction;

                    // If the insert collides with an existing row's unique key, ON DUPLICATE KEY
                    // UPDATE keeps that row. In that case each contact column takes the new value
                    // (VALUES(col)) only when it is non-blank after trimming, so blank inputs
                    // never erase stored details, and Name is never changed.
                    supplierCommand.CommandText =
@"INSERT INTO Suppliers
(
    Name,
    Phone,
    AlternativePhone,
    Email,
    Address,
    ContactPerson
)
VALUES
(
    @Name,
    @Phone,
    @AlternativePhone,
    @Email,
    @Address,
    @ContactPerson
)
ON DUPLICATE KEY UPDATE
    Phone = CASE
        WHEN TRIM(VALUES(Phone)) <> ''
        THEN VALUES(Phone)
        ELSE Suppliers.Phone
    END,

    AlternativePhone = CASE
        WHEN TRIM(VALUES(AlternativePhone)) <> ''
        THEN VALUES(AlternativePhone)
        ELSE Suppliers.AlternativePhone
    END,

    Email = CASE
        WHEN TRIM(VALUES(Email)) <> ''
        THEN VALUES(Email)
        ELSE Suppliers.Email
    END,

    Address = CASE
        WHEN TRIM(VALUES(Address)) <> ''
        THEN VALUES(Address)
        ELSE Suppliers.Address
    END,

    ContactPerson = CASE
        WHEN TRIM(VALUES(ContactPerson)) <> ''
        THEN VALUES(ContactPerson)
        ELSE Suppliers.ContactPerson
    END;";

                    // The name is trimmed the same way as the Supplier value stored in the
                    // purchase row, so both hold the same text.
                    supplierCommand.Parameters.AddWithValue(
                        "@Name",
                        supplier.Trim());

                    supplierCommand.Parameters.AddWithValue(
                        "@Phone",
                        supplierPhone.Trim());

                    supplierCommand.Parameters.AddWithValue(
                        "@AlternativePhone",
                        supplierAlternativePhone.Trim());

                    supplierCommand.Parameters.AddWithValue(
                        "@Email",
                        supplierEmail.Trim());

                    supplierCommand.Parameters.AddWithValue(
                        "@Address",
                        supplierAddress.Trim());

                    supplierCommand.Parameters.AddWithValue(
                        "@ContactPerson",
                        supplierContactPerson.Trim());

                    supplierCommand.ExecuteNonQuery();
                }

                using (MySqlCommand movementCommand = connection.CreateCommand())
                {
                    movementCommand.Transaction = transaction;

                    // The movement type is fixed to the literal 'Purchase', and the quantity is
                    // always positive because of the earlier check, so this movement raises the
                    // stock sum by exactly the purchased amount.
                    movementCommand.CommandText =
@"INSERT INTO StockMovements
(
    InventoryItemId,
    MovementType,
    Quantity,
    Notes
)
VALUES
(
    @InventoryItemId,
    'Purchase',
    @Quantity,
    @Notes
);";

                    movementCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    movementCommand.Parameters.AddWithValue(
                        "@Quantity",
                        quantity);

                    // The notes come from the reference rather than the notes argument: " abc "
                    // becomes "Purchase abc", and a blank reference becomes "Inventory purchase".
                    movementCommand.Parameters.AddWithValue(
                        "@Notes",
                        string.IsNullOrWhiteSpace(reference)
                            ? "Inventory purchase"
                            : "Purchase " + reference.Trim());

                    movementCommand.ExecuteNonQuery();
                }

                // Both the new average and the new total value are written in one statement. Later
                // adjustments read this stored average to recompute InventoryValue.
                using (MySqlCommand costCommand = connection.CreateCommand())
                {
                    costCommand.Transaction = transaction;

                    costCommand.CommandText =
@"UPDATE InventoryItems
SET
    AverageUnitCost = @AverageUnitCost,
    InventoryValue = @InventoryValue
WHERE Id = @InventoryItemId;";

                    costCommand.Parameters.AddWithValue(
                        "@AverageUnitCost",
                        newAverageUnitCost);

                    costCommand.Parameters.AddWithValue(
                        "@InventoryValue",
                        newInventoryValue);

                    costCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    int rowsUpdated =
                        costCommand.ExecuteNonQuery();

                    // Any count other than one aborts the call, and the purchase row, supplier
                    // change and movement are all rolled back together.
                    if (rowsUpdated != 1)
                    {
                        throw new InvalidOperationException(
                            "The inventory purchase could not be completed because the inventory item's cost and value were not updated.");
                    }
                }

                // Supplier, reference and notes are logged as passed in, untrimmed, and "(None)"
                // is substituted only for null.
                RecordAuditLog(
                    "Inventory",
                    "Purchase Recorded",
                    inventoryItemId.ToString(),
                    $"Recorded inventory purchase for item ID {inventoryItemId}",
                    $"Previous Stock: {currentStock:N2}\r\n" +
                    $"Previous Average Unit Cost: {currentAverageUnitCost:N2}\r\n" +
                    $"Previous Inventory Value: {currentInventoryValue:N2}",
                    $"Purchase Date: {purchaseDate:yyyy-MM-dd HH:mm:ss}\r\n" +
                    $"Quantity Purchased: {quantity:N2}\r\n" +
                    $"Purchase Unit Cost: {unitCost:N2}\r\n" +
                    $"Total Purchase Cost: {purchaseTotalCost:N2}\r\n" +
                    $"Supplier: {supplier ?? "(None)"}\r\n" +
                    $"Reference: {reference ?? "(None)"}\r\n" +
                    $"Notes: {notes ?? "(None)"}\r\n" +
                    $"New Stock: {newStock:N2}\r\n" +
                    $"New Average Unit Cost: {newAverageUnitCost:N2}\r\n" +
                    $"New Inventory Value: {newInventoryValue:N2}",
                    connection,
                    transaction);

                // The commit comes only after every insert, update and the audit call have
                // succeeded.
                transaction.Commit();
            }
            catch
            {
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
        /// Links an inventory item to a product with the quantity of that item the product
        /// requires. It reads both names (and the item's unit) inside the transaction so the audit
        /// entry can describe the link in words.
        /// </summary>
        public static void AddProductInventoryMapping(
            int productId,
            int inventoryItemId,
            decimal quantityRequired)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using MySqlTransaction transaction =
                connection.BeginTransaction();

            try
            {
                // This check sits inside the try, so failing it rolls back the still-empty
                // transaction before the ArgumentException is rethrown.
                if (quantityRequired <= 0)
                {
                    throw new ArgumentException(
                        "Quantity required must be greater than zero.");
                }

                string productName;
                string inventoryItemName;
                string unit;

                // The product name is fetched only for the audit text and the summary line.
                using (MySqlCommand productCommand =
                    connection.CreateCommand())
                {
                    productCommand.Transaction = transaction;

                    productCommand.CommandText =
@"SELECT Name
FROM Products
WHERE Id = @ProductId;";

                    productCommand.Parameters.AddWithValue(
                        "@ProductId",
                        productId);

                    productName =
                        Convert.ToString(
                            productCommand.ExecuteScalar())
                        ?? throw new InvalidOperationException(
                            "The selected product was not found.");
                }

                // The reader is scoped to this block so it is closed before the insert command
                // runs on the same connection.
                using (MySqlCommand itemCommand =
                    connection.CreateCommand())
                {
                    itemCommand.Transaction = transaction;

                    itemCommand.CommandText =
@"SELECT Name, Unit
FROM InventoryItems
WHERE Id = @InventoryItemId;";

                    itemCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    using MySqlDataReader reader =
                        itemCommand.ExecuteReader();

                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            "The selected inventory item was not found.");
                    }

                    inventoryItemName =
                        Convert.ToString(
                            reader["Name"])
                        ?? "";

                    unit =
                        Convert.ToString(
                            reader["Unit"])
                        ?? "";
                }

                using (MySqlCommand insertCommand =
                    connection.CreateCommand())
                {
                    insertCommand.Transaction = transaction;

                    // The INSERT and SELECT LAST_INSERT_ID() run as one batch on the same
                    // connection. ExecuteScalar therefore returns the auto-increment id of the row
                    // just inserted, and that id becomes the audit entity id.
                    insertCommand.CommandText =
@"INSERT INTO ProductInventory
(
    ProductId,
    InventoryItemId,
    QuantityRequired
)
VALUES
(
    @ProductId,
    @InventoryItemId,
    @QuantityRequired
);

SELECT LAST_INSERT_ID();";

                    insertCommand.Parameters.AddWithValue(
                        "@ProductId",
                        productId);

                    insertCommand.Parameters.AddWithValue(
                        "@InventoryItemId",
                        inventoryItemId);

                    insertCommand.Parameters.AddWithValue(
                        "@QuantityRequired",
                        quantityRequired);

                    long mappingId =
                        Convert.ToInt64(
                            insertCommand.ExecuteScalar());

                    // The quantity is logged with three decimals (N3), e.g. 0.25 becomes "0.250",
                    // unlike the two-decimal stock figures elsewhere.
                    string logNewValues =
                        $"Product ID: {productId}\r\n" +
                        $"Product: {productName}\r\n" +
                        $"Inventory Item ID: {inventoryItemId}\r\n" +
                        $"Inventory Item: {inventoryItemName}\r\n" +
                        $"Quantity Required: {quantityRequired:N3}\r\n" +
                        $"Unit: {unit}";

                    // Old values are null because the mapping didn't exist before this call.
                    RecordAuditLog(
                        "Product Mapping",
                        "Mapping Created",
                        mappingId.ToString(),
                        "Mapped " +
                        inventoryItemName +
                        " to " +
                        productName,
                        null,
                        logNewValues,
                        connection,
                        transaction);
                }

                transaction.Commit();
            }
            catch
            {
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
        /// Returns true only when the product exists, is flagged to track inventory, and has no
        /// ProductInventory rows at all. A missing product, a product that doesn't track inventory,
        /// or one with at least one mapping all give false.
        /// </summary>
        public static bool ProductRequiresInventoryMapping(
            int productId)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using MySqlCommand command = connection.CreateCommand();

            command.CommandText =
@"SELECT EXISTS
(
    SELECT 1
    FROM Products p
    WHERE p.Id = @ProductId
      AND p.TracksInventory = 1
      AND NOT EXISTS
      (
          SELECT 1
          FROM ProductInventory pi
          WHERE pi.ProductId = p.Id
      )
);";

            command.Parameters.AddWithValue(
                "@ProductId",
                productId);

            // SELECT EXISTS evaluates to 1 or 0, so comparing with 1 turns it into a bool.
            return Convert.ToInt32(
                command.ExecuteScalar()) == 1;
        }

        /// <summary>
        /// Returns the product's mappings with the item name and unit, sorted by item name. This
        /// method runs without a transaction or locks.
        /// </summary>
        public static DataTable GetProductInventoryMappings(
            int productId)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using MySqlCommand command = connection.CreateCommand();

            // The INNER JOIN leaves out any mapping whose inventory item row doesn't match.
            command.CommandText =
@"SELECT
    pi.Id,
    pi.ProductId,
    pi.InventoryItemId,
    i.Name AS InventoryItem,
    i.Unit,
    pi.QuantityRequired
FROM ProductInventory pi

INNER JOIN InventoryItems i
    ON i.Id = pi.InventoryItemId

WHERE pi.ProductId = @ProductId

ORDER BY i.Name;";

            command.Parameters.AddWithValue(
                "@ProductId",
                productId);

            using MySqlDataReader reader =
                command.ExecuteReader();

            // DataTable.Load reads every row before the method returns, because the reader and
            // connection are disposed when it exits.
            DataTable table = new DataTable();
            table.Load(reader);

            return table;
        }
        /// <summary>
        /// Deletes one mapping by its id. Before deleting, it reads the mapping's product, item,
        /// quantity and unit so the audit entry records what was removed.
        /// </summary>
        public static void DeleteProductInventoryMapping(int mappingId)
        {
            using MySqlConnection connection = GetConnection();
            connection.Open();

            using MySqlTransaction transaction = connection.BeginTransaction();

            try
            {
                int productId;
                int inventoryItemId;
                string productName;
                string inventoryItemName;
                string unit;
                decimal quantityRequired;

                // The details are loaded before the delete because, once the row is gone, they can
                // no longer be read for the audit text.
                using (MySqlCommand loadCommand = connection.CreateCommand())
                {
                    loadCommand.Transaction = transaction;

                    loadCommand.CommandText =
@"SELECT
    pi.ProductId,
    pi.InventoryItemId,
    pi.QuantityRequired,
    p.Name AS ProductName,
    i.Name AS InventoryItemName,
    i.Unit
FROM ProductInventory pi

INNER JOIN Products p
    ON p.Id = pi.ProductId

INNER JOIN InventoryItems i
    ON i.Id = pi.InventoryItemId

WHERE pi.Id = @MappingId;";

                    loadCommand.Parameters.AddWithValue(
                        "@MappingId",
                        mappingId);

                    using MySqlDataReader reader = loadCommand.ExecuteReader();

                    // Because of the INNER JOINs, a mapping whose product or item row doesn't
                    // match is reported as not found, just like a missing mapping id.
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            $"Product mapping with ID {mappingId} was not found.");
                    }

                    productId = Convert.ToInt32(
                        reader["ProductId"]);

                    inventoryItemId = Convert.ToInt32(
                        reader["InventoryItemId"]);

                    quantityRequired = Convert.ToDecimal(
                        reader["QuantityRequired"]);

                    productName = Convert.ToString(
                        reader["ProductName"]) ?? "";

                    inventoryItemName = Convert.ToString(
                        reader["InventoryItemName"]) ?? "";

                    unit = Convert.ToString(
                        reader["Unit"]) ?? "";
                }

                using (MySqlCommand deleteCommand = connection.CreateCommand())
                {
                    deleteCommand.Transaction = transaction;

                    deleteCommand.CommandText =
@"DELETE FROM ProductInventory
WHERE Id = @MappingId;";

                    deleteCommand.Parameters.AddWithValue(
                        "@MappingId",
                        mappingId);

                    int rowsAffected = deleteCommand.ExecuteNonQuery();

                    // Any count other than one aborts the call, and the catch block rolls back.
                    if (rowsAffected != 1)
                    {
                        throw new InvalidOperationException(
                            "The product mapping could not be deleted.");
                    }
                }

                // These lines follow the same layout as the creation log in
                // AddProductInventoryMapping, so the old values here match the new values recorded
                // when the mapping was created.
                string oldProductMappingValues =
                    $"Product ID: {productId}\r\n" +
                    $"Product: {productName}\r\n" +
                    $"Inventory Item ID: {inventoryItemId}\r\n" +
                    $"Inventory Item: {inventoryItemName}\r\n" +
                    $"Quantity Required: {quantityRequired:N3}\r\n" +
                    $"Unit: {unit}";

                // New values are null because the mapping no longer exists after this call.
                RecordAuditLog(
                    "Product Mapping",
                    "Mapping Deleted",
                    mappingId.ToString(),
                    "Removed " +
                    inventoryItemName +
                    " from " +
                    productName,
                    oldProductMappingValues,
                    null,
                    connection,
                    transaction);

                // The commit makes the delete and its audit call take effect together.
                transaction.Commit();
            }
            catch
            {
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
    }
}
