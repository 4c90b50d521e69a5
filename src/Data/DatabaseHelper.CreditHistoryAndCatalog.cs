/*
 * Reads credit-sale repayment history, customer statements and credit-sale summaries from MySQL,
 * and creates, updates and lists products, categories and inventory items. Each method opens its
 * own connection from GetConnection and disposes it before returning. Readers load straight into
 * DataTables. GetCreditPayments also merges repayments that share a group marker in Notes into one
 * display row. Each product and inventory write runs in a transaction together with a
 * RecordAuditLog call, so the data change and its audit entry commit or roll back together.
 */
using MySqlConnector;
using System.Data;

namespace DalleTra.Data;

public static partial class DatabaseHelper
{
    /// <summary>
    /// Returns one row per positive repayment of the given credit sale, ordered by PaymentDate then
    /// Id. Rows that share a valid group marker are merged into one row with a Breakdown text.
    /// Throws DataException if any row starts with the group prefix but has a malformed marker.
    /// </summary>
    public static DataTable GetCreditPayments(int creditSaleId)
    {
        using (MySqlConnection connection = GetConnection())
        {
            connection.Open();

            using (MySqlCommand cmd = connection.CreateCommand())
            {
                // A payment is 'Cancelled' when the same sale has a negative row whose Reference
                // is the cancel prefix plus this payment's Id. PreviousBalance is CreditAmount
                // minus InitialPayment minus every earlier row, ordered by (PaymentDate, Id).
                // Negative reversal rows count in that sum. NewBalance also includes this row.
                // Example: 1000 credit, 200 initial, 300 paid earlier, this payment 100 gives
                // PreviousBalance 500 and NewBalance 400.
                cmd.CommandText = @"SELECT
    cp.Id AS PaymentId,
    cp.PaymentDate,
    cp.Amount,
    cp.PaymentMethod,
cp.Reference,
cp.Notes,

CASE
    WHEN EXISTS
    (
        SELECT 1
        FROM CreditPayments reversal
        WHERE reversal.CreditSaleId = cp.CreditSaleId
          AND reversal.Amount < 0
          AND reversal.Reference =
              CONCAT('GSQ-CREDIT-CANCEL-', cp.Id)
    )
    THEN 'Cancelled'
    ELSE 'Active'
END AS Status,

    (
        cs.CreditAmount
        - cs.InitialPayment
        -
        COALESCE(
            (
                SELECT SUM(previous.Amount)
                FROM CreditPayments previous
                WHERE previous.CreditSaleId =
                    cp.CreditSaleId
                  AND
                  (
                      previous.PaymentDate <
                          cp.PaymentDate
                      OR
                      (
                          previous.PaymentDate =
                              cp.PaymentDate
                          AND previous.Id < cp.Id
                      )
                  )
            ),
            0
        )
    ) AS PreviousBalance,

    (
        cs.CreditAmount
        - cs.InitialPayment
        -
        COALESCE(
            (
                SELECT SUM(previous.Amount)
                FROM CreditPayments previous
                WHERE previous.CreditSaleId =
                    cp.CreditSaleId
                  AND
                  (
                      previous.PaymentDate <
                          cp.PaymentDate
                      OR
                      (
                          previous.PaymentDate =
                              cp.PaymentDate
                          AND previous.Id <= cp.Id
                      )
                  )
            ),
            0
        )
    ) AS NewBalance

FROM CreditPayments cp

INNER JOIN CreditSales cs
    ON cs.Id = cp.CreditSaleId

WHERE cp.CreditSaleId = @CreditSaleId
  AND cp.Amount > 0

ORDER BY
    cp.PaymentDate,
    cp.Id;";

                cmd.Parameters.AddWithValue(
                    "@CreditSaleId",
                    creditSaleId);

                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    DataTable rawDt = new DataTable();
                    // Load reads the whole result, so the reader is exhausted from here on and all
                    // later work runs on rawDt in memory.
                    rawDt.Load(reader);
                    
                    // Consolidate grouped payments
                    rawDt.Columns.Add("Breakdown", typeof(string));
                    // Clone runs after Breakdown is added, so consolidated gets the same schema
                    // plus Breakdown. Imported ungrouped rows keep Breakdown as DBNull.
                    DataTable consolidated = rawDt.Clone();
                    
                    // Holds each marker already emitted, so only the first row of a group, in
                    // (PaymentDate, Id) order, produces output and later members are skipped.
                    HashSet<string> processedMarkers = new HashSet<string>(StringComparer.Ordinal);

                    foreach (DataRow row in rawDt.Rows)
                    {
                        string notes = Convert.ToString(row["Notes"]) ?? string.Empty;

                        // Rows without the group prefix pass through unchanged.
                        if (!notes.StartsWith("[GSQ-CREDIT-GROUP-V1:", StringComparison.Ordinal))
                        {
                            consolidated.ImportRow(row);
                            continue;
                        }

                        // The marker is the fixed prefix, GroupIdLength characters of group id, then
                        // ']'; anything after it must start with '\n' for the row to count as a
                        // clean header.
                        int markerLength = "[GSQ-CREDIT-GROUP-V1:".Length + GroupIdLength + 1;
                        // The marker must be long enough, end in ']', and hold a group id that
                        // parses in Guid "N" form (hex digits, no hyphens) and is not the empty
                        // Guid. Any failure aborts the whole call rather than hiding the row.
                        if (notes.Length < markerLength ||
                            notes[markerLength - 1] != ']' ||
                            !Guid.TryParseExact(
                                notes.Substring("[GSQ-CREDIT-GROUP-V1:".Length, GroupIdLength),
                                "N",
                                out Guid groupId) ||
                            groupId == Guid.Empty)
                        {
                            throw new DataException(
                                "A grouped credit repayment has an invalid identifier.");
                        }

                        string marker = notes.Substring(0, markerLength);
                        
                        // Add returns false for a marker already handled, so the rest of that
                        // group adds no further output rows.
                        if (processedMarkers.Add(marker))
                        {
                            List<DataRow> childRows = new List<DataRow>();
                            // Collects every row, the current one included, whose Notes begin with
                            // this exact marker, so childRows is never empty and keeps table
                            // order.
                            foreach (DataRow r in rawDt.Rows)
                            {
                                if ((Convert.ToString(r["Notes"]) ?? string.Empty).StartsWith(marker, StringComparison.Ordinal))
                                {
                                    childRows.Add(r);
                                }
                            }

                            // A clean header has nothing after the ']' or a newline right after
                            // it; text joined directly to the marker marks the group for review.
                            bool isHeader = childRows.Count > 0 && (notes.Length == markerLength || notes[markerLength] == '\n');
                            string mainDate = Convert.ToString(row["PaymentDate"]) ?? string.Empty;
                            
                            foreach (DataRow cr in childRows)
                            {
                                // Every member must carry the same full Notes text and PaymentDate
                                // as the first row; any difference marks the group for review
                                // instead of trusting it.
                                if (!string.Equals(Convert.ToString(cr["Notes"]), notes, StringComparison.Ordinal) || !string.Equals(Convert.ToString(cr["PaymentDate"]), mainDate, StringComparison.Ordinal))
                                {
                                    isHeader = false;
                                }
                            }

                            decimal totalAmount = 0;
                            bool containsDeposit = false;
                            int depositCount = 0;
                            bool allActive = true;
                            bool allCancelled = true;
                            List<string> breakParts = new List<string>();

                            // Sums the member amounts, counts 'Customer Deposit' members and
                            // tracks whether all statuses are Active or all Cancelled. Each member
                            // adds one "Method: amount (Ref: x)" part, and the Ref part is dropped
                            // when the reference is blank.
                            foreach (DataRow cr in childRows)
                            {
                                decimal amt = Convert.ToDecimal(cr["Amount"]);
                                string methodStr = Convert.ToString(cr["PaymentMethod"]) ?? string.Empty;
                                string refStr = Convert.ToString(cr["Reference"]) ?? string.Empty;
                                string statusStr = Convert.ToString(cr["Status"]) ?? string.Empty;

                                totalAmount += amt;
                                if (methodStr == "Customer Deposit")
                                {
                                    containsDeposit = true;
                                    depositCount++;
                                }

                                allActive &= statusStr == "Active";
                                allCancelled &= statusStr == "Cancelled";

                                breakParts.Add($"{methodStr}: {amt:N2}" + (string.IsNullOrWhiteSpace(refStr) ? string.Empty : $" (Ref: {refStr})"));
                            }

                            // A trusted group has at most one deposit and is either a deposit or
                            // at least two rows. A lone non-deposit row in a group is sent to
                            // review.
                            isHeader &= depositCount <= 1;
                            isHeader &= containsDeposit || childRows.Count >= 2;

                            DataRow newRow = consolidated.NewRow();
                            // Copying the first row keeps its PaymentId, PaymentDate and
                            // PreviousBalance, so the merged row starts at the balance before the
                            // group's first member.
                            newRow.ItemArray = (object[])row.ItemArray.Clone();
                            
                            newRow["Amount"] = totalAmount;
                            newRow["PaymentMethod"] = containsDeposit ? "Customer Deposit" : "Split Payment";
                            newRow["Reference"] = DBNull.Value;
                            // Skips the marker and the one character after it (the expected
                            // newline), leaving only the note text.
                            newRow["Notes"] = notes.Length > markerLength
                                ? notes.Substring(markerLength + 1)
                                : string.Empty;
                            // An untrusted header always gives 'Review Required'. Otherwise all
                            // Cancelled gives 'Cancelled', all Active gives 'Active', and a mix
                            // gives review. Example: Cash 300 and Card 200, both Active, gives
                            // Amount 500, 'Split Payment', 'Active'.
                            newRow["Status"] = !isHeader ? "Review Required" : allCancelled ? "Cancelled" : allActive ? "Active" : "Review Required";

                            // NewBalance comes from the last member, so the merged row shows the
                            // balance after the whole group has been applied.
                            newRow["NewBalance"] = childRows[childRows.Count - 1]["NewBalance"];
                            newRow["Breakdown"] = string.Join("; ", breakParts);
                            
                            consolidated.Rows.Add(newRow);
                        }
                    }
                    
                    return consolidated;
                }
            }
        }
    }
    /// <summary>
    /// Builds a customer statement for all non-cancelled credit sales and their payments dated
    /// before the start of the day after toDate. There is no lower date bound.
    /// </summary>
    public static DataTable GetCustomerStatementTransactions(int customerId, DateTime toDate)
    {
        using (MySqlConnection connection = GetConnection())
        {
            connection.Open();

            using (MySqlCommand cmd = connection.CreateCommand())
            {
                // Each sale contributes three rows sharing its SaleDate: the debit for the amount
                // left on credit, then zero-value info lines for the original total and the
                // initial payment. SortOrder keeps those three before any payment at the same
                // moment. Payment rows are not filtered on amount, so reversal rows appear as
                // negative credits.
                cmd.CommandText = @"SELECT
    s.SaleDate AS TransactionDate,
    CONCAT('Credit Sale #', s.SaleNumber) AS Description,
    (cs.CreditAmount - cs.InitialPayment) AS Debit,
    0 AS Credit,
    0 AS SortOrder

FROM CreditSales cs

INNER JOIN Sales s
    ON s.Id = cs.SaleId

WHERE cs.CustomerId = @CustomerId
  AND s.SaleDate < @EndExclusive
  AND s.IsCancelled = 0

              UNION ALL

SELECT
    s.SaleDate AS TransactionDate,
    CONCAT('Original Sale Total: ', FORMAT(cs.CreditAmount, 2)) AS Description,
    0 AS Debit,
    0 AS Credit,
    1 AS SortOrder

FROM CreditSales cs

INNER JOIN Sales s
    ON s.Id = cs.SaleId

WHERE cs.CustomerId = @CustomerId
  AND s.SaleDate < @EndExclusive
  AND s.IsCancelled = 0

UNION ALL

SELECT
    s.SaleDate AS TransactionDate,
    CONCAT('Initially Paid: ', FORMAT(cs.InitialPayment, 2)) AS Description,
    0 AS Debit,
    0 AS Credit,
    2 AS SortOrder

FROM CreditSales cs

INNER JOIN Sales s
    ON s.Id = cs.SaleId

WHERE cs.CustomerId = @CustomerId
  AND s.SaleDate < @EndExclusive
  AND s.IsCancelled = 0

UNION ALL

SELECT
    cp.PaymentDate AS TransactionDate,
    CONCAT('Payment - Sale #', s.SaleNumber) AS Description,
    0 AS Debit,
    cp.Amount AS Credit,
    3 AS SortOrder

FROM CreditPayments cp

INNER JOIN CreditSales cs
    ON cs.Id = cp.CreditSaleId

INNER JOIN Sales s
    ON s.Id = cs.SaleId

WHERE cs.CustomerId = @CustomerId
  AND cp.PaymentDate < @EndExclusive
  AND s.IsCancelled = 0

ORDER BY
    TransactionDate,
    SortOrder;";

                cmd.Parameters.AddWithValue(
                    "@CustomerId",
                    customerId);

                // Passes midnight at the start of the next day as the exclusive end. A toDate at
                // 15:30 still includes everything through 23:59:59 of that day.
                cmd.Parameters.AddWithValue(
                    "@EndExclusive",
                    toDate.Date.AddDays(1)
                        .ToString("yyyy-MM-dd HH:mm:ss"));

                using (MySqlDataReader reader =
                    cmd.ExecuteReader())
                {
                    DataTable dt =
                        new DataTable();

                    dt.Load(reader);

                    return dt;
                }
            }
        }
    }

    
    
    /// <summary>
    /// Looks up by SaleId, not by the credit sale's own Id. Returns zero rows when the sale has no
    /// credit record.
    /// </summary>
    public static DataTable GetCreditSaleDetails(int saleId)
    {
        using (MySqlConnection connection =
            GetConnection())
        {
            connection.Open();

            using (MySqlCommand cmd =
                connection.CreateCommand())
            {
                // LaterPayments sums every payment row, reversals included, so a cancelled payment
                // and its negative reversal cancel out. Example: 1000 credit, 200 initial,
                // payments 300 and 100 plus a -100 reversal gives LaterPayments 300 and
                // OutstandingBalance 500.
                cmd.CommandText = @"SELECT
    c.Name AS CustomerName,
    c.Phone AS CustomerPhone,
    cs.CreditAmount,
    cs.InitialPayment,

    COALESCE(
        (
            SELECT SUM(cp.Amount)
            FROM CreditPayments cp
            WHERE cp.CreditSaleId = cs.Id
        ),
        0
    ) AS LaterPayments,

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

INNER JOIN Customers c
    ON c.Id = cs.CustomerId

WHERE cs.SaleId = @SaleId;";

                cmd.Parameters.AddWithValue(
                    "@SaleId",
                    saleId);

                using (MySqlDataReader reader =
                    cmd.ExecuteReader())
                {
                    DataTable dt =
                        new DataTable();

                    dt.Load(reader);

                    return dt;
                }
            }
        }
    }

    /// <summary>
    /// Inserts a product, writes a 'Created' audit entry in the same transaction and returns the
    /// new Id.
    /// </summary>
    public static int AddProduct(
    string name,
    string? category,
    decimal sellingPrice,
    bool tracksInventory,
    bool isActive)
    {
        using MySqlConnection connection = GetConnection();

        connection.Open();

        using MySqlTransaction transaction = connection.BeginTransaction();

        try
        {
            using MySqlCommand cmd = connection.CreateCommand();

            cmd.Transaction = transaction;

            // The INSERT and the LAST_INSERT_ID query run as one batch on the same connection, so
            // the id read belongs to this insert.
            cmd.CommandText = @"INSERT INTO Products
(
    Name,
    Category,
    SellingPrice,
    TracksInventory,
    IsActive
)
VALUES
(
    @Name,
    @Category,
    @SellingPrice,
    @TracksInventory,
    @IsActive
);

SELECT LAST_INSERT_ID();";

            cmd.Parameters.AddWithValue(
                "@Name",
                name);

            // A null, empty or whitespace-only category is stored as NULL.
            cmd.Parameters.AddWithValue(
                "@Category",
                string.IsNullOrWhiteSpace(category)
                    ? (object)DBNull.Value
                    : category);

            cmd.Parameters.AddWithValue(
                "@SellingPrice",
                sellingPrice);

            cmd.Parameters.AddWithValue(
                "@TracksInventory",
                tracksInventory ? 1 : 0);

            cmd.Parameters.AddWithValue(
                "@IsActive",
                isActive ? 1 : 0);

            // The INSERT yields no result set, so ExecuteScalar reads the SELECT's single value.
            long productId =
                Convert.ToInt64(cmd.ExecuteScalar());

            // The audit text uses category as passed and shows "None" only for null, so a
            // whitespace-only category appears as its raw text even though NULL was stored.
            string afterState =
                $"Name: {name}; " +
                $"Category: {category ?? "None"}; " +
                $"Selling Price: {sellingPrice:N2}; " +
                $"Tracks Inventory: {(tracksInventory ? "Yes" : "No")}; " +
                $"Status: {(isActive ? "Active" : "Inactive")}";

            // Passing the open connection and transaction keeps the audit row inside this unit of
            // work, so a failure in either rolls back both.
            RecordAuditLog(
                "Products & Services",
                "Created",
                productId.ToString(),
                "Created product: " + name,
                null,
                afterState,
                connection,
                transaction);

            transaction.Commit();

            // The narrowing cast runs after Commit. An id beyond int range throws
            // OverflowException with the product already saved, and the rollback attempt in the
            // catch then fails silently.
            return checked((int)productId);
        }
        catch
        {
            // A failed rollback is swallowed so that the bare throw rethrows the original
            // exception with its stack intact.
            try
            {
                transaction.Rollback();
            }
            catch
            {
            }

            throw;
        }
    }

    /// <summary>
    /// Replaces all editable fields of one product and audits the before and after values. Throws
    /// InvalidOperationException when the Id does not exist or the update does not report exactly
    /// one row.
    /// </summary>
    public static void UpdateProduct(
    int id,
    string name,
    string? category,
    decimal sellingPrice,
    bool tracksInventory,
    bool isActive)
    {
        using MySqlConnection connection = GetConnection();

        connection.Open();

        using MySqlTransaction transaction = connection.BeginTransaction();

        try
        {
            string beforeName;
            string? beforeCategory;
            decimal beforeSellingPrice;
            bool beforeTracksInventory;
            bool beforeIsActive;

            // Reads the current values inside the same transaction before writing, for the audit's
            // before-state. The flag columns are read as integers, where 1 means true.
            using (MySqlCommand selectCommand = connection.CreateCommand())
            {
                selectCommand.Transaction = transaction;
                selectCommand.CommandText =
                    @"SELECT
    Name,
    Category,
    SellingPrice,
    TracksInventory,
    IsActive
FROM Products
WHERE Id = @Id;";

                selectCommand.Parameters.AddWithValue("@Id", id);

                using (MySqlDataReader reader = selectCommand.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            $"Product with ID {id} was not found.");
                    }

                    beforeName = reader.GetString(0);
                    beforeCategory = reader.IsDBNull(1)
                        ? null
                        : reader.GetString(1);
                    beforeSellingPrice = Convert.ToDecimal(reader.GetValue(2));
                    beforeTracksInventory =
                        Convert.ToInt32(reader.GetValue(3)) == 1;
                    beforeIsActive = Convert.ToInt32(reader.GetValue(4)) == 1;
                }
            }

            using (MySqlCommand updateCommand = connection.CreateCommand())
            {
                updateCommand.Transaction = transaction;
                updateCommand.CommandText =
                    @"UPDATE Products
SET
    Name = @Name,
    Category = @Category,
    SellingPrice = @SellingPrice,
    TracksInventory = @TracksInventory,
    IsActive = @IsActive
WHERE Id = @Id;";

                updateCommand.Parameters.AddWithValue("@Id", id);
                updateCommand.Parameters.AddWithValue("@Name", name);

                updateCommand.Parameters.AddWithValue(
                    "@Category",
                    string.IsNullOrWhiteSpace(category)
                        ? (object)DBNull.Value
                        : category);

                updateCommand.Parameters.AddWithValue(
                    "@SellingPrice",
                    sellingPrice);

                updateCommand.Parameters.AddWithValue(
                    "@TracksInventory",
                    tracksInventory ? 1 : 0);

                updateCommand.Parameters.AddWithValue(
                    "@IsActive",
                    isActive ? 1 : 0);

                int rows = updateCommand.ExecuteNonQuery();

                // Any affected-row count other than 1 is treated as failure and leads to rollback
                // of the whole operation.
                if (rows != 1)
                {
                    throw new InvalidOperationException(
                        "The product update could not be completed.");
                }
            }

            string beforeState =
                $"Name: {beforeName}\r\n" +
                $"Category: {beforeCategory ?? "(None)"}\r\n" +
                $"Selling Price: {beforeSellingPrice:N2}\r\n" +
                $"Tracks Inventory: {beforeTracksInventory}\r\n" +
                $"Active: {beforeIsActive}";

            // The after-state shows "(None)" for whitespace-only categories, matching the NULL the
            // update stores. Booleans print as True/False, one field per CRLF-separated line.
            string afterState =
                $"Name: {name}\r\n" +
                $"Category: {(string.IsNullOrWhiteSpace(category) ? "(None)" : category)}\r\n" +
                $"Selling Price: {sellingPrice:N2}\r\n" +
                $"Tracks Inventory: {tracksInventory}\r\n" +
                $"Active: {isActive}";

            RecordAuditLog(
                "Products & Services",
                "Updated",
                id.ToString(),
                $"Updated product: {name}",
                beforeState,
                afterState,
                connection,
                transaction);

            transaction.Commit();
        }
        catch
        {
            try
            {
                transaction.Rollback();
            }
            catch
            {
            }

            throw;
        }
    }
    /// <summary>
    /// Lists every product, active or not, ordered by name, with flags turned into display text.
    /// </summary>
    public static DataTable GetProducts()
    {
        using (MySqlConnection connection =
            GetConnection())
        {
            connection.Open();

            using (MySqlCommand cmd =
                connection.CreateCommand())
            {
                // InventoryMapping is 'Not Required' for untracked products. Otherwise it is
                // 'Mapped' when at least one ProductInventory row references the product, else
                // 'Not Mapped'.
                cmd.CommandText = @"SELECT
    p.Id,
    p.Name,
    p.Category,
    p.SellingPrice,
    CASE
        WHEN p.TracksInventory = 1 THEN 'Yes'
        ELSE 'No'
    END AS TracksInventory,
    CASE
        WHEN p.TracksInventory = 0 THEN 'Not Required'
        WHEN EXISTS
        (
            SELECT 1
            FROM ProductInventory pi
            WHERE pi.ProductId = p.Id
        ) THEN 'Mapped'
        ELSE 'Not Mapped'
    END AS InventoryMapping,
    CASE
        WHEN p.IsActive = 1 THEN 'Yes'
        ELSE 'No'
    END AS Status
FROM Products p
ORDER BY p.Name;";

                using (MySqlDataReader reader =
                    cmd.ExecuteReader())
                {
                    DataTable dt =
                        new DataTable();

                    dt.Load(reader);

                    return dt;
                }
            }
        }
    }

    /// <summary>
    /// Inserts a category name with no transaction, audit entry or duplicate check. IsActive is
    /// left to the table's default, and GetCategories lists the row only if that ends up 1.
    /// </summary>
    public static void AddCategory(
    string name)
    {
        using (MySqlConnection connection =
               GetConnection())
        {
            connection.Open();

            using (MySqlCommand cmd =
                   connection.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO Categories (Name)
VALUES (@Name);";

                cmd.Parameters.AddWithValue(
                    "@Name",
                    name);

                cmd.ExecuteNonQuery();
            }
        }
    }


    /// <summary>
    /// Returns only active categories, ordered by name.
    /// </summary>
    public static DataTable GetCategories()
    {
        using (MySqlConnection connection = GetConnection())
        {
            connection.Open();

            using (MySqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = @"SELECT
    Id,
    Name
FROM Categories
WHERE IsActive = 1
ORDER BY Name;";

                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    DataTable dt = new DataTable();

                    dt.Load(reader);

                    return dt;
                }
            }
        }
    }

    /// <summary>
    /// Creates an inventory item and its 'Item Created' audit entry in one transaction. Stock is
    /// not set here, because GetInventoryItems derives it from stock movements.
    /// </summary>
    public static void AddInventoryItem(
    string name,
    string unit,
    decimal reorderLevel,
    bool isActive)
    {
        using MySqlConnection connection = GetConnection();

        connection.Open();

        using MySqlTransaction transaction = connection.BeginTransaction();

        try
        {
            using MySqlCommand cmd = connection.CreateCommand();

            cmd.Transaction = transaction;

            cmd.CommandText = @"INSERT INTO InventoryItems
(
    Name,
    Unit,
    ReorderLevel,
    IsActive
)
VALUES
(
    @Name,
    @Unit,
    @ReorderLevel,
    @IsActive
);

SELECT LAST_INSERT_ID();";

            cmd.Parameters.AddWithValue("@Name", name);
            cmd.Parameters.AddWithValue("@Unit", unit);
            cmd.Parameters.AddWithValue("@ReorderLevel", reorderLevel);
            cmd.Parameters.AddWithValue(
                "@IsActive",
                isActive ? 1 : 0);

            // The new id is used only as the audit entity id and is not returned to the caller.
            long itemId = Convert.ToInt64(cmd.ExecuteScalar());
            const string module = "Inventory";
            const string action = "Item Created";
            string entityId = itemId.ToString();
            string description = "Created inventory item: " + name;
            string afterState =
    $"Name: {name}\r\n" +
    $"Unit: {unit}\r\n" +
    $"Reorder Level: {reorderLevel:N2}\r\n" +
    $"Status: {(isActive ? "Active" : "Inactive")}";

            DatabaseHelper.RecordAuditLog(
    module,
    action,
    entityId,
    description,
    null,
    afterState,
    connection,
    transaction);

            transaction.Commit();
        }
        catch
        {
            try
            {
                transaction.Rollback();
            }
            catch
            {
            }

            throw;
        }
    }

    /// <summary>
    /// Same read-before-write and audit pattern as UpdateProduct, applied to InventoryItems. Throws
    /// when the Id is missing or the update does not affect exactly one row.
    /// </summary>
    public static void UpdateInventoryItem(
    int id,
    string name,
    string unit,
    decimal reorderLevel,
    bool isActive)
    {
        using MySqlConnection connection = GetConnection();

        connection.Open();

        using MySqlTransaction transaction = connection.BeginTransaction();

        try
        {
            string beforeName;
            string beforeUnit;
            decimal beforeReorderLevel;
            bool beforeIsActive;

            // The before-state is read within the transaction so the audit reflects the row as it
            // was right before this update.
            using (MySqlCommand selectCommand = connection.CreateCommand())
            {
                selectCommand.Transaction = transaction;

                selectCommand.CommandText =
                    @"SELECT
    Name,
    Unit,
    ReorderLevel,
    IsActive
FROM InventoryItems
WHERE Id = @Id;";

                selectCommand.Parameters.AddWithValue("@Id", id);

                using (MySqlDataReader reader = selectCommand.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(
                            $"Inventory item with ID {id} was not found.");
                    }

                    beforeName = reader.GetString(0);
                    beforeUnit = reader.GetString(1);
                    beforeReorderLevel =
                        Convert.ToDecimal(reader.GetValue(2));
                    beforeIsActive =
                        Convert.ToInt32(reader.GetValue(3)) == 1;
                }
            }

            using (MySqlCommand updateCommand = connection.CreateCommand())
            {
                updateCommand.Transaction = transaction;

                updateCommand.CommandText =
                    @"UPDATE InventoryItems
SET
    Name = @Name,
    Unit = @Unit,
    ReorderLevel = @ReorderLevel,
    IsActive = @IsActive
WHERE Id = @Id;";

                updateCommand.Parameters.AddWithValue("@Id", id);
                updateCommand.Parameters.AddWithValue("@Name", name);
                updateCommand.Parameters.AddWithValue("@Unit", unit);
                updateCommand.Parameters.AddWithValue(
                    "@ReorderLevel",
                    reorderLevel);
                updateCommand.Parameters.AddWithValue(
                    "@IsActive",
                    isActive ? 1 : 0);

                int rows = updateCommand.ExecuteNonQuery();

                if (rows != 1)
                {
                    throw new InvalidOperationException(
                        "The inventory item update could not be completed.");
                }
            }

            string beforeState =
                $"Name: {beforeName}\r\n" +
                $"Unit: {beforeUnit}\r\n" +
                $"Reorder Level: {beforeReorderLevel:N2}\r\n" +
                $"Status: {(beforeIsActive ? "Active" : "Inactive")}";

            string afterState =
                $"Name: {name}\r\n" +
                $"Unit: {unit}\r\n" +
                $"Reorder Level: {reorderLevel:N2}\r\n" +
                $"Status: {(isActive ? "Active" : "Inactive")}";

            DatabaseHelper.RecordAuditLog(
                "Inventory",
                "Item Updated",
                id.ToString(),
                "Updated inventory item: " + name,
                beforeState,
                afterState,
                connection,
                transaction);

            transaction.Commit();
        }
        catch
        {
            try
            {
                transaction.Rollback();
            }
            catch
            {
            }

            throw;
        }
    }

    /// <summary>
    /// Lists all inventory items with current stock and a stock-level label, ordered by name.
    /// </summary>
    public static DataTable GetInventoryItems()
    {
        using (MySqlConnection connection =
            GetConnection())
        {
            connection.Open();

            using (MySqlCommand cmd =
                connection.CreateCommand())
            {
                // Stock is the sum of all movement quantities. The LEFT JOIN gives items with no
                // movements a stock of 0, which labels them 'Out of Stock'. AverageUnitCost and
                // InventoryValue come from stored columns on the item, not from the movements.
                // Example: ReorderLevel 10 with movements +20 and -12 gives stock 8, labelled 'Low
                // Stock'.
                cmd.CommandText = @"SELECT
    i.Id,
    i.Name,
    i.Unit,

    COALESCE(SUM(sm.Quantity), 0) AS CurrentStock,

    i.AverageUnitCost,
    i.InventoryValue,

    i.ReorderLevel,

    CASE
        WHEN COALESCE(SUM(sm.Quantity), 0) <= 0
            THEN 'Out of Stock'
        WHEN COALESCE(SUM(sm.Quantity), 0) <= i.ReorderLevel
            THEN 'Low Stock'
        ELSE 'OK'
    END AS StockLevel,

    CASE
        WHEN i.IsActive = 1 THEN 'Active'
        ELSE 'Inactive'
    END AS Status

FROM InventoryItems i

LEFT JOIN StockMovements sm
    ON sm.InventoryItemId = i.Id

GROUP BY
    i.Id,
    i.Name,
    i.Unit,
    i.AverageUnitCost,
    i.InventoryValue,
    i.ReorderLevel,
    i.IsActive

ORDER BY i.Name;";

                using (MySqlDataReader reader =
                    cmd.ExecuteReader())
                {
                    DataTable dt =
                        new DataTable();

                    dt.Load(reader);

                    return dt;
                }
            }
        }
    }
}
