using System;
using System.Data;
using MySqlConnector;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Units sorted by name: all of them by default, only active ones when activeOnly is true
        /// or includeInactive is false.
        /// </summary>
        public static DataTable GetInventoryUnits(
            bool activeOnly = false,
            bool includeInactive = true)
        {
            return RunStatement(@"
SELECT
    Id,
    Name,
    IsActive
FROM InventoryUnits
WHERE @ActiveOnly = 0 OR IsActive = 1
ORDER BY Name;",
                ("@ActiveOnly", activeOnly || !includeInactive ? 1 : 0));
        }

        /// <summary>
        /// The new unit is created active. A name already in the list fails with MySqlException
        /// 1062.
        /// </summary>
        public static void AddInventoryUnit(string name)
        {
            RunStatement(@"
INSERT INTO InventoryUnits (Name)
VALUES (@Name);",
                ("@Name", name.Trim()));
        }

        /// <summary>
        /// Renames a unit and, in the same transaction, every inventory item that holds its old
        /// name, since InventoryItems.Unit stores the name itself.
        /// </summary>
        public static void RenameInventoryUnit(int unitId, string newName)
        {
            using var conn = GetConnection();
            conn.Open();

            using var transaction = conn.BeginTransaction();

            try
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = transaction;

                cmd.CommandText = @"
SELECT Name
FROM InventoryUnits
WHERE Id = @Id
FOR UPDATE;

UPDATE InventoryItems i
INNER JOIN InventoryUnits u
    ON u.Name = i.Unit
SET i.Unit = @NewName
WHERE u.Id = @Id;

UPDATE InventoryUnits
SET Name = @NewName
WHERE Id = @Id;";

                cmd.Parameters.AddWithValue("@Id", unitId);
                cmd.Parameters.AddWithValue("@NewName", newName.Trim());

                if (cmd.ExecuteScalar() is null)
                {
                    throw new InvalidOperationException(
                        "The selected inventory unit could not be found.");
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
        /// Inventory items keep the unit they already have; only the unit list changes.
        /// </summary>
        public static void SetInventoryUnitActive(int unitId, bool isActive)
        {
            RunStatement(@"
UPDATE InventoryUnits
SET IsActive = @IsActive
WHERE Id = @Id;",
                ("@Id", unitId),
                ("@IsActive", isActive ? 1 : 0));
        }

        /// <summary>
        /// All suppliers sorted by name, with Status "Active" or "Inactive" from IsActive.
        /// </summary>
        public static DataTable GetSuppliers()
        {
            return RunStatement(@"
SELECT
    Id,
    Name,
    Phone,
    AlternativePhone,
    Email,
    ContactPerson,
    Address,
    Notes,
    CASE
        WHEN IsActive = 1 THEN 'Active'
        ELSE 'Inactive'
    END AS Status
FROM Suppliers
ORDER BY Name;");
        }

        /// <summary>
        /// Saves every field as given. Another supplier's name fails with MySqlException 1062.
        /// </summary>
        public static void UpdateSupplier(
            int id,
            string name,
            string phone,
            string alternativePhone,
            string email,
            string address,
            string contactPerson,
            string notes,
            bool isActive)
        {
            RunStatement(@"
UPDATE Suppliers
SET
    Name = @Name,
    Phone = @Phone,
    AlternativePhone = @AlternativePhone,
    Email = @Email,
    Address = @Address,
    ContactPerson = @ContactPerson,
    Notes = @Notes,
    IsActive = @IsActive
WHERE Id = @Id;",
                ("@Id", id),
                ("@Name", name),
                ("@Phone", phone),
                ("@AlternativePhone", alternativePhone),
                ("@Email", email),
                ("@Address", address),
                ("@ContactPerson", contactPerson),
                ("@Notes", notes),
                ("@IsActive", isActive ? 1 : 0));
        }

        /// <summary>
        /// Every purchase, newest first, joined to its inventory item as in
        /// GetPurchaseHistoryReport.
        /// </summary>
        public static DataTable GetInventoryPurchaseHistory()
        {
            return RunStatement(@"
SELECT
    p.Id,
    p.PurchaseDate,
    i.Name AS InventoryItem,
    i.Unit,
    p.Quantity,
    p.UnitCost,
    p.TotalCost,
    p.Supplier,
    p.Reference,
    p.Notes
FROM InventoryPurchases p
INNER JOIN InventoryItems i
    ON i.Id = p.InventoryItemId
ORDER BY
    p.PurchaseDate DESC,
    p.Id DESC;");
        }

        /// <summary>
        /// Runs one statement of this file with its parameters and returns the rows it reads; an
        /// INSERT or UPDATE reads none.
        /// </summary>
        private static DataTable RunStatement(string sql, params (string Name, object Value)[] parameters)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = new MySqlCommand(sql, conn);

            foreach (var (name, value) in parameters)
            {
                cmd.Parameters.AddWithValue(name, value);
            }

            using var reader = cmd.ExecuteReader();

            var dt = new DataTable();

            dt.Load(reader);

            return dt;
        }
    }
}
