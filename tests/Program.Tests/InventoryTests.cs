/*
 * Exercises the inventory side of the data layer and its windows against the shared database. Each
 * test starts signed in as administrator, and the session is cleared afterwards. Names carry a
 * per-instance tag so that rows left by other tests or earlier runs do not match. Row finds them
 * with Single, which fails on zero or several matches. Some steps drive real forms: they fill
 * controls found by type or caption, click with PerformClick, then read the stored rows back
 * through DatabaseHelper.
 */
using System.Data;
using DalleTra;
using DalleTra.Data;
using DalleTra.Views;
using MySqlConnector;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

/// <summary>Products, inventory items, stock, units, suppliers and purchase records.</summary>
[Collection("Database")]
public sealed class InventoryTests : IDisposable
{
    private static int _count;
    /// <summary>
    /// Ticks modulo 100000000 plus a per-process counter, so two instances made in the same tick
    /// still differ: ticks ending 12345678 give "12345679" for one test and "12345680" for the
    /// next.
    /// </summary>
    private readonly string _tag = (DateTime.UtcNow.Ticks % 100000000 + Interlocked.Increment(ref _count)).ToString();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts signed in as the
    /// administrator and Dispose clears UserSession after it.
    /// </summary>
    public InventoryTests() => DatabaseFixture.SignInAdmin();

    public void Dispose() => UserSession.Clear();

    /// <summary>
    /// Single throws when no row or more than one row matches, which is why names carry _tag;
    /// Equals compares boxed values, so value must have the column's type, e.g. an int for Id.
    /// </summary>
    private static DataRow Row(DataTable table, string column, object value) =>
        table.Rows.Cast<DataRow>().Single(row => Equals(row[column], value));

    /// <summary>
    /// Adds an item with zero opening stock and reads its Id back by name, since AddInventoryItem's
    /// result is not used.
    /// </summary>
    private int NewItem(string name, string unit = "Pieces")
    {
        DatabaseHelper.AddInventoryItem(name, unit, 0m, true);
        return Convert.ToInt32(Row(DatabaseHelper.GetInventoryItems(), "Name", name)["Id"]);
    }

    private static decimal Stock(int itemId) =>
        Convert.ToDecimal(Row(DatabaseHelper.GetInventoryItems(), "Id", itemId)["CurrentStock"]);

    [Fact]
    public void AProductIsAddedInANewCategoryAndADuplicateCategoryIsRefused()
    {
        string category = "Stationery " + _tag;
        DatabaseHelper.AddCategory(category);
        // 1062 is MySQL's duplicate-key error number, so a second category with the same name must
        // hit a unique index.
        Assert.Equal(1062, Assert.Throws<MySqlException>(() => DatabaseHelper.AddCategory(category)).Number);
        Row(DatabaseHelper.GetCategories(), "Name", category);

        int productId = DatabaseHelper.AddProduct("Exercise Book " + _tag, category, 50m, false, true);
        DataRow product = Row(DatabaseHelper.GetProducts(), "Id", productId);
        Assert.Equal(category, product["Category"]);
        // Going by these two tests, false as the fourth AddProduct argument gives "Not Required",
        // while true gives "Not Mapped" until a mapping exists.
        Assert.Equal("Not Required", product["InventoryMapping"]);
    }

    [Fact]
    public void AProductIsMappedToAnInventoryItem()
    {
        int itemId = NewItem("A4 Paper " + _tag);
        int productId = DatabaseHelper.AddProduct("Photocopy " + _tag, null, 10m, true, true);
        Assert.Equal("Not Mapped", Row(DatabaseHelper.GetProducts(), "Id", productId)["InventoryMapping"]);

        using var form = new InventoryMappingForm(productId, "Photocopy " + _tag);
        form.Show();
        // The combo box is set by item Id, and Add stores one mapping with the spinner's quantity
        // of 2.
        Find<ComboBox>(form).SelectedValue = itemId;
        Find<NumericUpDown>(form).Value = 2m;
        Find<Button>(form, "Add").PerformClick();

        Assert.Equal("Mapped", Row(DatabaseHelper.GetProducts(), "Id", productId)["InventoryMapping"]);
        Assert.Equal(2m, Convert.ToDecimal(DatabaseHelper.GetProductInventoryMappings(productId).Rows[0]["QuantityRequired"]));
    }

    [Fact]
    public void StockInAddsStockAndRecordsThePurchaseAndItsSupplier()
    {
        string name = "Toner " + _tag, supplier = "Kamau Supplies " + _tag;
        int itemId = NewItem(name);

        using var form = new StockInForm(itemId, name, "Pieces");
        form.Show();
        // Spinners are taken in control order: the first holds the quantity and the second the
        // unit cost, so 10 × 2.5 gives the TotalCost of 25 checked below.
        var amounts = All(form).OfType<NumericUpDown>().ToArray();
        amounts[0].Value = 10m;
        amounts[1].Value = 2.5m;
        // A supplier name not yet on the list is typed in, and the purchase creates it with status
        // Active.
        Find<ComboBox>(form).Text = supplier;
        Find<Button>(form, "Record Purchase").PerformClick();

        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.Equal(10m, Stock(itemId));
        Assert.Equal("Active", Row(DatabaseHelper.GetSuppliers(), "Name", supplier)["Status"]);
        DataRow purchase = Row(DatabaseHelper.GetInventoryPurchaseHistory(), "InventoryItem", name);
        Assert.Equal(supplier, purchase["Supplier"]);
        Assert.Equal(25m, Convert.ToDecimal(purchase["TotalCost"]));
    }

    [Fact]
    public void AReductionIsRecordedWithItsReasonAndCannotOverdrawTheStock()
    {
        int itemId = NewItem("Ink Bottle " + _tag);
        // Seeds 10 units through a purchase at unit cost 2, with empty supplier, invoice and notes
        // strings.
        DatabaseHelper.RecordInventoryPurchase(itemId, DateTime.Today, 10m, 2m, "", "", "");

        using var form = new AdjustStockForm(itemId, "Ink Bottle " + _tag, "Pieces");
        form.Show();
        Find<NumericUpDown>(form).Value = 3m;
        // Last() takes the reason box, the last combo box in control order on this form.
        All(form).OfType<ComboBox>().Last().SelectedItem = "Damaged Stock";
        Find<TextBox>(form).Text = "Water leak";
        Find<Button>(form, "Save Adjustment").PerformClick();

        Assert.Equal(DialogResult.OK, form.DialogResult);
        // 10 in stock less the 3 reduced leaves 7, and today's usage report files those 3 under
        // DamagedStock because of the chosen reason.
        Assert.Equal(7m, Stock(itemId));
        DataRow usage = Row(DatabaseHelper.GetInventoryUsageSummaryReport(DateTime.Today, DateTime.Today), "InventoryItemId", itemId);
        Assert.Equal(3m, Convert.ToDecimal(usage["DamagedStock"]));

        // The form passes the signed quantity; a reduction past the stock changes nothing.
        Assert.Throws<InvalidOperationException>(() =>
            DatabaseHelper.AddStockMovement(itemId, "Adjustment", -8m, "Lost Stock"));
        // A reduction of 8 against 7 in stock would go below zero, so AddStockMovement throws and
        // the stock stays at 7.
        Assert.Equal(7m, Stock(itemId));
    }

    [Fact]
    public void UnitsAreAddedRenamedWithTheirItemsAndDeactivated()
    {
        string unit = "Trays " + _tag, renamed = "Crates " + _tag, item = "Eggs " + _tag;
        DatabaseHelper.AddInventoryUnit(unit);
        Assert.Equal(1062, Assert.Throws<MySqlException>(() => DatabaseHelper.AddInventoryUnit(unit)).Number);
        int unitId = Convert.ToInt32(Row(DatabaseHelper.GetInventoryUnits(includeInactive: false), "Name", unit)["Id"]);
        int itemId = NewItem(item, unit);

        // A taken name is refused as a whole: the items keep the old name too.
        Assert.Equal(1062, Assert.Throws<MySqlException>(() => DatabaseHelper.RenameInventoryUnit(unitId, "Pieces")).Number);
        // After the refused rename the item still carries the old unit name.
        Assert.Equal(unit, Row(DatabaseHelper.GetInventoryItems(), "Id", itemId)["Unit"]);

        DatabaseHelper.RenameInventoryUnit(unitId, renamed);
        // A successful rename carries the new name onto the items already using the unit.
        Assert.Equal(renamed, Row(DatabaseHelper.GetInventoryItems(), "Id", itemId)["Unit"]);

        DatabaseHelper.SetInventoryUnitActive(unitId, false);
        // Deactivating hides the unit from the activeOnly list but keeps it in the full list with
        // IsActive 0, and the item keeps its unit name.
        Assert.DoesNotContain(DatabaseHelper.GetInventoryUnits(activeOnly: true).Rows.Cast<DataRow>(), row => Equals(row["Name"], renamed));
        Assert.Equal(0, Convert.ToInt32(Row(DatabaseHelper.GetInventoryUnits(), "Name", renamed)["IsActive"]));
        Assert.Equal(renamed, Row(DatabaseHelper.GetInventoryItems(), "Id", itemId)["Unit"]);

        // The units window still lists it, and activates it again.
        using var units = new ManageInventoryUnitsForm();
        units.Show();
        var grid = Find<DataGridView>(units);
        var listed = grid.Rows.Cast<DataGridViewRow>().Single(row => Equals(row.Cells["Name"].Value, renamed));
        Assert.Equal("Inactive", listed.Cells["Status"].Value);
        // Clearing the selection first leaves the inactive unit as the only selected row for the
        // button to act on.
        grid.ClearSelection();
        listed.Selected = true;
        // While the click's modal loop runs, the timer answers every message box with Yes or OK;
        // disposing it after the click stops it.
        using (EveryOpenWindow(window =>
        {
            if (MessageBoxText(window) != null) All(window).OfType<Button>().First(button => button.Text is "Yes" or "OK").PerformClick();
        }))
        {
            Find<Button>(units, "Deactivate").PerformClick();
        }
        // On an inactive unit the button captioned Deactivate turns it back on, as IsActive 1
        // shows.
        Assert.Equal(1, Convert.ToInt32(Row(DatabaseHelper.GetInventoryUnits(), "Name", renamed)["IsActive"]));
    }

    [Fact]
    public void ASupplierIsEditedAndPurchaseRecordsSearchBothLists()
    {
        string name = "Paper Roll " + _tag, supplier = "Wanjiru Traders " + _tag;
        int itemId = NewItem(name);
        // The invoice number holds a bracket, and the search below types it back, so each grid
        // must still narrow to exactly one row.
        DatabaseHelper.RecordInventoryPurchase(itemId, DateTime.Today, 4m, 3m, supplier, "INV-[" + _tag + "]", "");
        int supplierId = Convert.ToInt32(Row(DatabaseHelper.GetSuppliers(), "Name", supplier)["Id"]);

        // The final false makes the supplier inactive, which GetSuppliers reports as Status
        // "Inactive" along with the new notes.
        DatabaseHelper.UpdateSupplier(supplierId, supplier, "0712" + _tag, "", "sales@wanjiru.example", "Nairobi",
            "Grace", "Pays monthly", false);
        DataRow edited = Row(DatabaseHelper.GetSuppliers(), "Id", supplierId);
        Assert.Equal("Inactive", edited["Status"]);
        Assert.Equal("Pays monthly", edited["Notes"]);

        using var records = new PurchaseRecordsForm();
        records.Show();
        // The supplier search matches on the phone number rather than the name, and the purchase
        // search on a prefix of the invoice number.
        All(records).OfType<TextBox>().Single(box => box.Name == "txtSupplierSearch").Text = "0712" + _tag;
        All(records).OfType<TextBox>().Single(box => box.Name == "txtPurchaseSearch").Text = "INV-[" + _tag;
        foreach (DataGridView grid in All(records).OfType<DataGridView>())
        {
            // Each grid's DefaultView carries its search box's filter, so exactly one row must
            // remain in both lists.
            Assert.Single(((DataTable)grid.DataSource).DefaultView.Cast<DataRowView>());
        }

        // Purchases offer active suppliers only.
        using var stockIn = new StockInForm(itemId, name, "Pieces");
        // The supplier just made inactive must not be offered for a new purchase, though an
        // earlier purchase used it.
        Assert.DoesNotContain(supplier, Find<ComboBox>(stockIn).Items.Cast<string>());
    }
}
