/*
 * Stores pending (not yet paid) sales orders in MySQL and guards the database shape they depend
 * on. PendingOrderSchemaInspection classifies the live table set before any upgrade, and
 * SchemaReady asks the schema verifiers whether the tables are usable. Save, Cancel and
 * MarkCompleted use optimistic concurrency: the caller passes the Revision it last saw, the header
 * row is locked with FOR UPDATE, and every UPDATE repeats the Status and Revision guard and
 * increments Revision. LockAndVerifyCheckout and MarkCompleted run inside the caller's checkout
 * transaction, while the other public methods open and commit their own. Every change writes an
 * audit log row in the same transaction.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MySqlConnector;

namespace DalleTra.Data
{
    internal static class PendingOrderSchemaInspection
    {
        /// <summary>
        /// Table names added by the pending orders feature, compared case-insensitively in Inspect
        /// together with the deposit upgrade's table lists.
        /// </summary>
        internal static readonly string[] PendingTables =
        {
            "PendingOrders",
            "PendingOrderItems"
        };

        /// <summary>
        /// Result of Inspect: either none of the pending tables exist yet, or they exist but their
        /// columns and indexes have not been checked.
        /// </summary>
        internal enum SchemaState
        {
            Existing23Tables,
            PendingOrderTablesPresentButUnverified
        }

        /// <summary>
        /// Classifies the connected database by its exact set of base tables and throws
        /// InvalidDataException for any other shape, so an upgrade never runs against an unknown
        /// database.
        /// </summary>
        internal static SchemaState Inspect()
        {
            using MySqlConnection connection = DatabaseHelper.GetConnection();
            connection.Open();
            // The database name is compared ordinally (case-sensitive), so a connection string
            // pointing at any other schema fails here before any table is read.
            if (!string.Equals(
                    connection.Database,
                    "dalletra_lan_dev",
                    StringComparison.Ordinal))
            {
                throw new InvalidDataException(
                    "The selected database is not the expected " +
                    "DalleTraLAN database.");
            }

            HashSet<string> tables = new(
                StringComparer.OrdinalIgnoreCase);
            const string sql = @"
SELECT TABLE_NAME, ENGINE
FROM information_schema.TABLES
WHERE TABLE_SCHEMA = @schema
  AND TABLE_TYPE = 'BASE TABLE'";
            using (MySqlCommand command = new(sql, connection))
            {
                command.Parameters.AddWithValue(
                    "@schema",
                    "dalletra_lan_dev");
                using MySqlDataReader reader = command.ExecuteReader();
                // Each base table must report the InnoDB engine, and no name may appear twice
                // ignoring case. A null engine, another engine or a case-only duplicate aborts the
                // inspection.
                while (reader.Read())
                {
                    if (reader.IsDBNull(1)
                        || !string.Equals(
                            reader.GetString(1),
                            "InnoDB",
                            StringComparison.OrdinalIgnoreCase)
                        || !tables.Add(reader.GetString(0)))
                    {
                        throw new InvalidDataException(
                            "The database contains an unexpected table " +
                            "or storage engine.");
                    }
                }
            }

            // The expected set starts as the deposit upgrade's previous plus new tables. SetEquals
            // demands an exact match, so a single extra or missing table fails this check.
            HashSet<string> known = new(
                CustomerDepositSchemaUpgrade.PreviousTables,
                StringComparer.OrdinalIgnoreCase);
            known.UnionWith(CustomerDepositSchemaUpgrade.NewTables);
            if (tables.SetEquals(known))
            {
                return SchemaState.Existing23Tables;
            }

            // Only the pending tables are added, so a database holding just one of the two pending
            // tables matches neither set and falls through to the throw.
            known.UnionWith(PendingTables);
            if (tables.SetEquals(known))
            {
                return SchemaState.PendingOrderTablesPresentButUnverified;
            }

            throw new InvalidDataException(
                "Unexpected database table set. Pending Orders upgrade must " +
                "not run.");
        }
    }

    internal static class PendingOrderStore
    {
        /// <summary>
        /// Returns true as soon as any of the three verifiers accepts the schema, tried in the
        /// order 25, 26, 27. Only InvalidDataException is treated as "not this shape". Any other
        /// exception, such as a connection failure, propagates to the caller.
        /// </summary>
        internal static bool SchemaReady()
        {
            using MySqlConnection connection = DatabaseHelper.GetConnection();
            connection.Open();
            try
            {
                PendingOrderSchemaDefinition.Verify25Tables(
                    connection,
                    false,
                    false,
                    false);
                return true;
            }
            catch (InvalidDataException)
            {
            }

            try
            {
                PendingOrderSchemaDefinition.Verify26Tables(
                    connection,
                    false,
                    false);
                return true;
            }
            catch (InvalidDataException)
            {
            }

            try
            {
                PendingOrderSchemaDefinition.Verify27Tables(connection, false);
                return true;
            }
            catch (InvalidDataException)
            {
                // False only after all three verifiers have rejected the schema.
                return false;
            }
        }

        internal static System.Data.DataTable ListPending()
        {
            using MySqlConnection connection = DatabaseHelper.GetConnection();
            connection.Open();
            // The inner join on Users leaves out any pending order whose UpdatedByUserId has no
            // Users row. Ties on UpdatedAt are ordered by Id, newest first, so the list order is
            // stable.
            const string sql = @"
SELECT p.Id, p.OrderNumber, p.CustomerName, p.CustomerPhone,
       p.TotalAmount, p.CreatedAt, p.UpdatedAt, p.Revision,
       u.FullName AS UpdatedBy
  FROM PendingOrders p
  JOIN Users u ON u.Id = p.UpdatedByUserId
 WHERE p.Status = 'Pending'
 ORDER BY p.UpdatedAt DESC, p.Id DESC";
            using MySqlCommand command = new(sql, connection);
            using MySqlDataAdapter adapter = new(command);
            System.Data.DataTable rows = new();
            adapter.Fill(rows);
            return rows;
        }

        /// <summary>
        /// Reads the header and the items in one RepeatableRead transaction, so both come from the
        /// same snapshot even if another computer saves in between. No row lock is taken because
        /// nothing is written.
        /// </summary>
        internal static PendingOrderData Load(int id)
        {
            using MySqlConnection connection = DatabaseHelper.GetConnection();
            connection.Open();
            using MySqlTransaction transaction = connection.BeginTransaction(
                System.Data.IsolationLevel.RepeatableRead);
            PendingOrderData data = ReadHeader(
                connection,
                transaction,
                id,
                false);
            // Cancelled or completed orders cannot be opened for editing. The caller gets an
            // InvalidOperationException instead of stale data.
            if (data.Status != "Pending")
            {
                throw new InvalidOperationException(
                    "This order is no longer pending.");
            }

            data.Items = ReadItems(connection, transaction, id);
            transaction.Commit();
            return data;
        }

        /// <summary>
        /// Inserts a new order when order.Id is 0, or replaces the header and all items of an
        /// existing one. On success the caller's object receives the database Id, the new Revision
        /// and the order number.
        /// </summary>
        internal static void Save(PendingOrderData order)
        {
            if (order is null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            // The user check and Validate run before any connection is opened. Validate also
            // replaces null strings with empty ones, which HeaderParameters needs before it calls
            // Trim.
            int cashierId = RequireCashier();
            Validate(order);
            // The stored subtotal is recomputed from the line totals rather than taken from the
            // caller. Total then applies the discount. For example, lines of 10.00 and 5.50 with a
            // 10 percent discount give a subtotal of 15.50 and a total of 13.95.
            decimal subtotal = Money(order.Items.Sum(i => i.LineTotal));
            decimal total = Total(subtotal, order.DiscountType, order.DiscountValue);

            using MySqlConnection connection = DatabaseHelper.GetConnection();
            connection.Open();
            using MySqlTransaction transaction = connection.BeginTransaction();

            int id = order.Id;
            string orderNumber;
            int newRevision;
            string? beforeValues = null;
            if (id == 0)
            {
                // Order numbers are "PO-", the UTC date as yyMMdd, a dash, then the first 12 hex
                // characters of a new GUID in upper case.
                orderNumber = "PO-" + DateTime.UtcNow.ToString("yyMMdd") + "-" +
                    Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
                using MySqlCommand insert = new(@"INSERT INTO PendingOrders
  (OrderNumber, CustomerName, CustomerPhone, Notes,
   DiscountType, DiscountValue, Subtotal, TotalAmount,
   CreatedByUserId, UpdatedByUserId)
VALUES
  (@number, @customer, @phone, @notes, @type, @discount,
   @subtotal, @total, @cashier, @cashier);
SELECT LAST_INSERT_ID();", connection, transaction);
                HeaderParameters(
                    insert,
                    order,
                    subtotal,
                    total,
                    cashierId);
                insert.Parameters.AddWithValue("@number", orderNumber);
                // The INSERT and SELECT LAST_INSERT_ID() run as one command, so ExecuteScalar
                // returns the new Id generated on this same connection.
                id = Convert.ToInt32(insert.ExecuteScalar());
                newRevision = 1;
            }
            else
            {
                // The header is read with FOR UPDATE, which holds the row lock until commit or
                // rollback. A concurrent Save, Cancel or checkout of the same order waits for it.
                PendingOrderData before = ReadHeader(
                    connection,
                    transaction,
                    id,
                    true);
                // The caller's Revision must equal the stored one. A save based on an older load
                // is rejected rather than overwriting another computer's edits.
                if (before.Status != "Pending"
                    || before.Revision != order.Revision)
                {
                    throw new InvalidOperationException(
                        "This pending order was changed or completed on " +
                        "another computer. Reload it before making further changes.");
                }

                orderNumber = before.OrderNumber;
                // The old items are read before they are deleted, so the audit entry can record
                // the full previous state.
                before.Items = ReadItems(connection, transaction, id);
                beforeValues = AuditValues(
                    before,
                    before.Subtotal,
                    before.TotalAmount);
                using MySqlCommand update = new(@"UPDATE PendingOrders SET
  CustomerName=@customer, CustomerPhone=@phone, Notes=@notes,
  DiscountType=@type, DiscountValue=@discount,
  Subtotal=@subtotal, TotalAmount=@total,
  UpdatedByUserId=@cashier, UpdatedAt=CURRENT_TIMESTAMP(6),
  Revision=Revision+1
 WHERE Id=@id AND Status='Pending' AND Revision=@revision", connection, transaction);
                HeaderParameters(
                    update,
                    order,
                    subtotal,
                    total,
                    cashierId);
                update.Parameters.AddWithValue("@id", id);
                update.Parameters.AddWithValue("@revision", before.Revision);
                // The WHERE clause repeats the Status and Revision guard. Any affected count other
                // than 1 aborts, and the undisposed transaction rolls back.
                if (update.ExecuteNonQuery() != 1)
                {
                    throw new InvalidOperationException(
                        "Pending order update conflict. Reload the order.");
                }

                using MySqlCommand remove = new(
                    "DELETE FROM PendingOrderItems WHERE PendingOrderId=@id",
                    connection,
                    transaction);
                remove.Parameters.AddWithValue("@id", id);
                remove.ExecuteNonQuery();
                newRevision = before.Revision + 1;
            }

            // Lines are numbered from 1 in list order. ReadItems sorts by LineNumber, so the order
            // survives a round trip, which matters for the positional checks in
            // LockAndVerifyCheckout.
            for (int i = 0; i < order.Items.Count; i++)
            {
                SaleItemData item = order.Items[i];
                const string itemSql = @"INSERT INTO PendingOrderItems
  (PendingOrderId, LineNumber, ProductId, Description,
   Quantity, UnitPrice, LineTotal, InventoryItemsJson)
VALUES (@order, @line, @product, @description,
        @quantity, @price, @total, @inventory)";
                using MySqlCommand insert = new(
                    itemSql,
                    connection,
                    transaction);
                insert.Parameters.AddWithValue("@order", id);
                insert.Parameters.AddWithValue("@line", i + 1);
                insert.Parameters.AddWithValue(
                    "@product",
                    (object?)item.ProductId ?? DBNull.Value);
                insert.Parameters.AddWithValue("@description", item.Description);
                insert.Parameters.AddWithValue("@quantity", item.Quantity);
                insert.Parameters.AddWithValue("@price", item.UnitPrice);
                insert.Parameters.AddWithValue("@total", Money(item.LineTotal));
                // An empty materials list is stored as NULL, and ReadItems turns NULL back into an
                // empty list.
                insert.Parameters.AddWithValue(
                    "@inventory",
                    item.InventoryItems.Count == 0
                        ? DBNull.Value
                        : (object)JsonSerializer.Serialize(item.InventoryItems));
                insert.ExecuteNonQuery();
            }

            // The Created or Updated choice reads order.Id while it still holds the caller's
            // value. The Id is only overwritten after commit.
            DatabaseHelper.RecordAuditLog(
                "Pending Orders",
                order.Id == 0 ? "Created" : "Updated",
                id.ToString(),
                (order.Id == 0 ? "Saved" : "Updated") +
                    " pending order " + orderNumber + " for " +
                    order.CustomerName,
                beforeValues,
                AuditValues(order, subtotal, total),
                connection,
                transaction);
            // The caller's object is updated only after a successful commit. If any step throws,
            // it keeps its old Id, Revision and number.
            transaction.Commit();
            order.Id = id;
            order.Revision = newRevision;
            order.OrderNumber = orderNumber;
        }

        /// <summary>
        /// Marks a pending order cancelled if the caller's revision is still current. The header is
        /// locked first, and the UPDATE repeats the Status and Revision guard.
        /// </summary>
        internal static void Cancel(int id, int revision)
        {
            int cashierId = RequireCashier();
            using MySqlConnection connection = DatabaseHelper.GetConnection();
            connection.Open();
            using MySqlTransaction transaction = connection.BeginTransaction();
            PendingOrderData data = ReadHeader(
                connection,
                transaction,
                id,
                true);
            if (data.Status != "Pending" || data.Revision != revision)
            {
                throw new InvalidOperationException(
                    "This pending order has changed or has already been " +
                    "completed. Reload first.");
            }

            const string sql = @"UPDATE PendingOrders SET Status='Cancelled', Revision=Revision+1,
    UpdatedAt=CURRENT_TIMESTAMP(6), UpdatedByUserId=@user
  WHERE Id=@id AND Revision=@revision AND Status='Pending'";
            using MySqlCommand command = new(
                sql,
                connection,
                transaction);
            command.Parameters.AddWithValue("@id", id);
            command.Parameters.AddWithValue("@revision", revision);
            command.Parameters.AddWithValue("@user", cashierId);
            if (command.ExecuteNonQuery() != 1)
            {
                throw new InvalidOperationException(
                    "Pending order cancellation conflict.");
            }

            // The audit entry records only the status change and the unchanged total, not the item
            // list.
            DatabaseHelper.RecordAuditLog(
                "Pending Orders",
                "Cancelled",
                id.ToString(),
                "Cancelled pending order " + data.OrderNumber +
                    " for " + data.CustomerName,
                "Status: Pending\r\nTotal: " + data.TotalAmount.ToString("N2"),
                "Status: Cancelled\r\nTotal: " + data.TotalAmount.ToString("N2"),
                connection,
                transaction);
            transaction.Commit();
        }

        /// <summary>
        /// Runs inside the checkout transaction owned by the caller and neither commits nor rolls
        /// back. It locks the order row and throws unless the order is still pending at the given
        /// revision and the cart being charged matches the saved cart exactly.
        /// </summary>
        internal static void LockAndVerifyCheckout(
            MySqlConnection connection,
            MySqlTransaction transaction,
            int id,
            int revision,
            IReadOnlyList<SaleItemData> checkoutItems,
            decimal subtotal,
            string discountType,
            decimal discountValue,
            decimal totalAmount)
        {
            PendingOrderData data = ReadHeader(connection, transaction, id, true);
            if (data.Status != "Pending" || data.Revision != revision)
            {
                throw new InvalidOperationException(
                    "This pending order is no longer available for checkout. " +
                    "Reload the order.");
            }

            // The discount type and value are compared as given, but the caller's subtotal and
            // total are first rounded with Money. For example, a computed total of 84.9915 matches
            // a stored 84.99.
            if (data.DiscountType != discountType
                || data.DiscountValue != discountValue
                || data.Subtotal != Money(subtotal)
                || data.TotalAmount != Money(totalAmount))
            {
                throw new InvalidOperationException(
                    "The checkout totals differ from the saved order. " +
                    "Save the changes first.");
            }

            List<SaleItemData> dbItems = ReadItems(connection, transaction, id);
            // A null cart is treated as a changed cart. Items are then compared by position, so
            // the same lines in a different order are rejected.
            if (checkoutItems is null || dbItems.Count != checkoutItems.Count)
            {
                throw new InvalidOperationException(
                    "The pending order cart has changed. Save it first.");
            }
            for (int i = 0; i < dbItems.Count; i++)
            {
                SaleItemData saved = dbItems[i];
                SaleItemData checkout = checkoutItems[i];
                if (saved.ProductId != checkout.ProductId
                    || saved.Description != checkout.Description
                    || saved.Quantity != checkout.Quantity
                    || saved.UnitPrice != checkout.UnitPrice
                    || Money(saved.LineTotal) != Money(checkout.LineTotal)
                    || !SameMaterials(saved.InventoryItems, checkout.InventoryItems))
                {
                    throw new InvalidOperationException(
                        "Pending order items differ from the saved version. " +
                        "Save changes before checkout.");
                }
            }
        }

        /// <summary>
        /// Marks the order completed and links it to the sale, inside the caller's checkout
        /// transaction. The row is locked first so the audit entry can report the previous order
        /// number, customer and total.
        /// </summary>
        internal static void MarkCompleted(
            MySqlConnection connection,
            MySqlTransaction transaction,
            int id,
            int revision,
            int saleId)
        {
            PendingOrderData previous = ReadHeader(
                connection,
                transaction,
                id,
                true);
            // Status and Revision are not checked in code here. The WHERE guard enforces them, and
            // an affected count other than 1 throws so the caller's checkout can roll back. The
            // lease token and expiry columns are cleared along with the status change.
            const string sql = @"    UPDATE PendingOrders SET Status='Completed', CompletedSaleId=@sale,
    CheckoutLeaseToken=NULL, CheckoutLeaseUntil=NULL,
    Revision=Revision+1, UpdatedByUserId=@user,
    UpdatedAt=CURRENT_TIMESTAMP(6)
WHERE Id=@id AND Revision=@revision AND Status='Pending'";
            using MySqlCommand command = new(
                sql,
                connection,
                transaction);
            command.Parameters.AddWithValue("@id", id);
            command.Parameters.AddWithValue("@revision", revision);
            command.Parameters.AddWithValue("@sale", saleId);
            // RequireCashier throws if no user is logged in, which also aborts the checkout.
            command.Parameters.AddWithValue("@user", RequireCashier());
            if (command.ExecuteNonQuery() != 1)
            {
                throw new InvalidOperationException(
                    "Pending order completion conflict. Checkout rolled back.");
            }

            using MySqlCommand numberCommand = new(
                "SELECT SaleNumber FROM Sales WHERE Id=@sale",
                connection,
                transaction);
            numberCommand.Parameters.AddWithValue("@sale", saleId);
            string saleNumber = Convert.ToString(numberCommand.ExecuteScalar())
                ?? throw new InvalidOperationException(
                    "Completed sale number not found. Checkout rolled back.");
            DatabaseHelper.RecordAuditLog(
                "Pending Orders",
                "Completed",
                id.ToString(),
                $"Completed pending order {previous.OrderNumber} for " +
                    $"{previous.CustomerName}; sale {saleNumber}",
                $"Status: Pending\r\nTotal: {previous.TotalAmount:N2}",
                $"Status: Completed\r\nSale Number: {saleNumber}\r\nSale ID: {saleId}\r\nTotal: {previous.TotalAmount:N2}",
                connection,
                transaction);
        }

        /// <summary>
        /// Builds the multi-line text stored in the audit log: header fields, then one line per
        /// item followed by one line per material used. Text longer than 12000 characters is cut to
        /// its first 12000 characters and a truncation marker is appended.
        /// </summary>
        private static string AuditValues(
            PendingOrderData order,
            decimal subtotal,
            decimal total)
        {
            StringBuilder values = new();
            values.AppendLine("Customer: " + order.CustomerName);
            values.AppendLine("Phone: " + order.CustomerPhone);
            values.AppendLine("Notes: " + order.Notes);
            values.AppendLine("Discount: " + order.DiscountType + " " +
                order.DiscountValue.ToString("N2"));
            values.AppendLine("Subtotal: " + subtotal.ToString("N2"));
            values.AppendLine("Total: " + total.ToString("N2"));
            values.AppendLine("Items: " + order.Items.Count);
            foreach (SaleItemData item in order.Items)
            {
                values.AppendLine(item.Description +
                    " | Product ID: " + (item.ProductId?.ToString() ?? "Custom") +
                    " | Qty: " + item.Quantity +
                    " | Price: " + item.UnitPrice.ToString("N2") +
                    " | Line Total: " + item.LineTotal.ToString("N2"));
                foreach (CustomSaleInventoryData material in item.InventoryItems)
                {
                    values.AppendLine("Material ID: " + material.InventoryItemId +
                        " | Qty Used: " + material.QuantityUsed);
                }
            }

            return values.Length <= 12000
                ? values.ToString()
                : values.ToString(0, 12000) + "\r\n[Further details truncated]";
        }

        /// <summary>
        /// Returns the logged-in user's id. Zero or negative ids are treated as no login.
        /// </summary>
        private static int RequireCashier()
        {
            if (UserSession.CurrentUserId <= 0)
            {
                throw new InvalidOperationException("A logged-in user is required.");
            }

            return UserSession.CurrentUserId;
        }

        /// <summary>
        /// Reads one order header. When lockRow is true, FOR UPDATE takes an exclusive row lock
        /// that lasts until the transaction ends. An order id with no row throws
        /// InvalidOperationException.
        /// </summary>
        private static PendingOrderData ReadHeader(
            MySqlConnection connection,
            MySqlTransaction transaction,
            int id,
            bool lockRow)
        {
            string sql = @"SELECT Id, OrderNumber, CustomerName, CustomerPhone, Notes,
       DiscountType, DiscountValue, Subtotal, TotalAmount,
       Status, Revision
  FROM PendingOrders WHERE Id=@id" + (lockRow ? " FOR UPDATE" : "");
            using MySqlCommand command = new(sql, connection, transaction);
            command.Parameters.AddWithValue("@id", id);
            using MySqlDataReader reader = command.ExecuteReader();
            if (!reader.Read())
            {
                throw new InvalidOperationException(
                    "The selected pending order no longer exists.");
            }

            return new PendingOrderData
            {
                Id = reader.GetInt32(0),
                OrderNumber = reader.GetString(1),
                CustomerName = reader.GetString(2),
                CustomerPhone = reader.GetString(3),
                Notes = reader.GetString(4),
                DiscountType = reader.GetString(5),
                DiscountValue = reader.GetDecimal(6),
                Subtotal = reader.GetDecimal(7),
                TotalAmount = reader.GetDecimal(8),
                Status = reader.GetString(9),
                Revision = reader.GetInt32(10)
            };
        }

        /// <summary>
        /// Returns the lines in LineNumber order. A NULL materials column becomes an empty list,
        /// while JSON that deserializes to null throws.
        /// </summary>
        private static List<SaleItemData> ReadItems(
            MySqlConnection connection,
            MySqlTransaction transaction,
            int id)
        {
            const string sql = @"SELECT ProductId, Description, Quantity, UnitPrice, LineTotal,
       InventoryItemsJson
FROM PendingOrderItems WHERE PendingOrderId=@id
ORDER BY LineNumber";
            using MySqlCommand command = new(sql, connection, transaction);
            command.Parameters.AddWithValue("@id", id);
            List<SaleItemData> items = new();
            using MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                List<CustomSaleInventoryData> inventory;
                if (!reader.IsDBNull(5))
                {
                    inventory = JsonSerializer.Deserialize<List<CustomSaleInventoryData>>(
                        reader.GetString(5))
                        ?? throw new InvalidOperationException(
                            "Pending order inventory information is invalid.");
                }
                else
                {
                    inventory = new List<CustomSaleInventoryData>();
                }

                items.Add(new SaleItemData
                {
                    ProductId = reader.IsDBNull(0)
                        ? null
                        : reader.GetInt32(0),
                    Description = reader.GetString(1),
                    Quantity = reader.GetDecimal(2),
                    UnitPrice = reader.GetDecimal(3),
                    LineTotal = reader.GetDecimal(4),
                    InventoryItems = inventory
                });
            }

            return items;
        }

        /// <summary>
        /// Binds the header parameters shared by the INSERT and UPDATE in Save. Customer, phone and
        /// notes are trimmed here, while Validate measured their untrimmed lengths.
        /// </summary>
        private static void HeaderParameters(
            MySqlCommand command,
            PendingOrderData order,
            decimal subtotal,
            decimal total,
            int cashierId)
        {
            command.Parameters.AddWithValue("@customer", order.CustomerName.Trim());
            command.Parameters.AddWithValue("@phone", order.CustomerPhone.Trim());
            command.Parameters.AddWithValue("@notes", order.Notes.Trim());
            command.Parameters.AddWithValue("@type", order.DiscountType);
            command.Parameters.AddWithValue("@discount", order.DiscountValue);
            command.Parameters.AddWithValue("@subtotal", subtotal);
            command.Parameters.AddWithValue("@total", total);
            command.Parameters.AddWithValue("@cashier", cashierId);
        }

        /// <summary>
        /// Rejects orders that the tables or the discount rules cannot hold, throwing
        /// InvalidOperationException, and replaces null text fields with empty strings. It must run
        /// before HeaderParameters.
        /// </summary>
        private static void Validate(PendingOrderData order)
        {
            if (order.Id < 0 || order.Items is null || order.Items.Count == 0)
            {
                throw new InvalidOperationException(
                    "A pending order requires at least one item.");
            }
            if ((order.CustomerName ?? "").Length > 255
                || (order.CustomerPhone ?? "").Length > 50
                || (order.Notes ?? "").Length > 1000)
            {
                throw new InvalidOperationException(
                    "The customer or notes field is too long.");
            }
            order.CustomerName ??= "";
            order.CustomerPhone ??= "";
            order.Notes ??= "";
            // Only the three listed discount types are accepted, matched case-sensitively.
            if (order.DiscountType is not ("None" or "Amount" or "Percent"))
            {
                throw new InvalidOperationException(
                    "Invalid pending order discount type.");
            }
            // A discount must be non-negative and have at most two decimals, since Money must
            // leave it unchanged. For example, 12.345 rounds to 12.35 and is rejected. Percent is
            // capped at 100, and None requires 0.
            if (order.DiscountValue < 0
                || order.DiscountValue != Money(order.DiscountValue)
                || (order.DiscountType == "Percent" && order.DiscountValue > 100)
                || (order.DiscountType == "None" && order.DiscountValue != 0))
            {
                throw new InvalidOperationException(
                    "Invalid pending order discount.");
            }

            foreach (SaleItemData item in order.Items)
            {
                // Quantity must be positive, and price and line total non-negative. Quantity and
                // price allow up to four decimals and the line total two. For example, a quantity
                // of 1.23456 fails the four-decimal check.
                if (item is null
                    || string.IsNullOrWhiteSpace(item.Description)
                    || item.Description.Length > 500
                    || item.Quantity <= 0 || item.UnitPrice < 0 || item.LineTotal < 0
                    || item.Quantity != decimal.Round(item.Quantity, 4)
                    || item.UnitPrice != decimal.Round(item.UnitPrice, 4)
                    || item.LineTotal != Money(item.LineTotal))
                {
                    throw new InvalidOperationException(
                        "A pending order item has invalid quantities, prices " +
                        "or precision.");
                }
                // Each material needs a positive inventory id and a positive quantity. Lines with
                // a ProductId must carry no materials, so only custom lines list inventory.
                bool invalid = item.InventoryItems is null
                    || item.InventoryItems.Any(x => x.InventoryItemId <= 0
                        || x.QuantityUsed <= 0);
                if (invalid || (item.ProductId is not null && item.InventoryItems!.Count > 0))
                {
                    throw new InvalidOperationException(
                        "Invalid custom-sale inventory selections.");
                }
            }
        }

        /// <summary>
        /// Rounds to cents with midpoints away from zero. For example, 2.345 becomes 2.35 and
        /// -2.345 becomes -2.35.
        /// </summary>
        private static decimal Money(decimal value)
        {
            return decimal.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Amount discounts are capped at the subtotal, so a subtotal of 50 with an amount of 80
        /// gives a total of 0. A Percent discount of 15 on 99.99 removes 14.9985, leaving 84.9915,
        /// which rounds to 84.99. Any other type removes nothing.
        /// </summary>
        internal static decimal Total(decimal subtotal, string type, decimal discount)
        {
            decimal computed = type == "Amount"
                ? Math.Min(discount, subtotal)
                : type == "Percent"
                    ? subtotal * discount / 100
                    : 0;
            return Money(subtotal - computed);
        }

        /// <summary>
        /// Compares two material lists position by position on id and quantity. A null on either
        /// side counts as different, even when both are null.
        /// </summary>
        private static bool SameMaterials(
            List<CustomSaleInventoryData>? left,
            List<CustomSaleInventoryData>? right)
        {
            if (left is null || right is null || left.Count != right.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Count; i++)
            {
                if (left[i].InventoryItemId != right[i].InventoryItemId
                    || left[i].QuantityUsed != right[i].QuantityUsed)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public class SaleItemData
    {
        public int? ProductId { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal LineTotal { get; set; }
        /// <summary>
        /// Starts as an empty list, which Save stores as NULL.
        /// </summary>
        public List<CustomSaleInventoryData> InventoryItems { get; set; } = new();
    }

    public class CustomSaleInventoryData
    {
        public int InventoryItemId { get; set; }
        public decimal QuantityUsed { get; set; }
    }

    public class SalePaymentData
    {
        public string PaymentMethod { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public decimal AmountTendered { get; set; }
        public decimal ChangeAmount { get; set; }
        public string? Reference { get; set; }
    }
}
