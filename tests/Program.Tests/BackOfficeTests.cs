/*
 * Checks the back-office jobs (expenses, other income, sale cancellation, profit and loss, daily
 * reconciliation and administrator recovery) mostly through the DatabaseHelper calls each page
 * makes. Some results are also read from MainForm and ReportsView controls. xUnit builds a new
 * instance for every test, so the constructor signs each test in as administrator and Dispose
 * clears the session afterwards. Stock and sale setup is borrowed from SalesTests, and fixed past
 * days keep each test's rows in a period of its own.
 */
using System.Data;
using System.Reflection;
using DalleTra;
using DalleTra.Data;
using DalleTra.Views;
using static Program.Tests.DatabaseFixture;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

/// <summary>The back-office pages' jobs, through the data calls each page makes.</summary>
[Collection("Database")]
public sealed class BackOfficeTests : IDisposable
{
    public BackOfficeTests() => DatabaseFixture.SignInAdmin();

    public void Dispose() => UserSession.Clear();

    /// <summary>A cash sale of one line that uses <paramref name="used"/> of ten items bought at 4 each.</summary>
    private static (int SaleId, int ItemId) CashSaleUsingStock(decimal total, decimal used)
    {
        // The item is stocked at 10 units costing 4 each. The sale is paid in full, because total
        // is passed as both amount paid and tendered.
        int itemId = SalesTests.StockedItem(10m, 4m);
        return (SalesTests.CashSale("TS-" + Unique(), SalesTests.Line(total, itemId, used), total, total), itemId);
    }

    [Fact]
    public void AnExpenseInANewCategoryIsListedAndTotalledForItsPeriod()
    {
        var day = new DateTime(2021, 3, 9);
        string category = "Courier " + Unique();
        DatabaseHelper.AddExpenseCategory(category);
        // The new category's Id is found by filtering the category table on its name.
        int categoryId = Convert.ToInt32(DatabaseHelper.GetExpenseCategories().Select("Name = '" + category + "'")[0]["Id"]);
        DatabaseHelper.AddExpense(day, categoryId, "Parcel to Nakuru", 350m, "Cash", null);
        // The next-day expense falls outside the one-day range, so only the first one is listed
        // and summed.
        DatabaseHelper.AddExpense(day.AddDays(1), categoryId, "Next day", 90m, "Cash", null);
        DataRow[] listed = DatabaseHelper.GetExpensesByDateRange(day, day).Select();
        Assert.Equal("Parcel to Nakuru", Assert.Single(listed)["Description"]);
        Assert.Equal(350m, listed.Sum(row => Convert.ToDecimal(row["Amount"])));

        // The page shows this month, and so does its Refresh.
        using var main = new MainForm();
        main.Show();
        Find<ListBox>(main).SelectedItem = "Expenses";
        var grid = All(main).OfType<DataGridView>().Single(control => control.Name == "dgvExpenses");
        // The first load finishes later, so the test waits for it. Keeping its DataSource lets the
        // test tell when Refresh has replaced it.
        WaitUntil(() => grid.DataSource is DataTable);
        object loaded = grid.DataSource;
        Find<Button>(main, "Refresh").PerformClick();
        WaitUntil(() => grid.DataSource != loaded);
        Assert.Empty(((DataTable)grid.DataSource).Select("Description = 'Parcel to Nakuru'"));
    }

    [Fact]
    public void VoidedOtherIncomeLeavesTheActiveTotal()
    {
        var day = new DateTime(2021, 4, 12);
        string category = "Hall Hire " + Unique().Substring(0, 6);
        // The new category is added to the existing managed list, not swapped in for it.
        DatabaseHelper.SaveManagedOtherIncomeCategories(DatabaseHelper.GetManagedOtherIncomeCategories().Append(category));
        // Voided rows are left out of the sum: 800 + 600 = 1400, and after voiding the second row
        // 800 remains. Both rows are still returned.
        decimal ActiveTotal() => DatabaseHelper.GetOtherIncomeHistory(day, day).Select()
            .Where(row => !Convert.ToBoolean(row["IsVoided"])).Sum(row => Convert.ToDecimal(row["Amount"]));
        DatabaseHelper.RecordOtherIncome(day, category, "Saturday meeting", 800m, "Cash", null, null);
        int second = DatabaseHelper.RecordOtherIncome(day, category, "Sunday meeting", 600m, "Mobile Money", "QK7", null);
        Assert.Equal(1400m, ActiveTotal());
        DatabaseHelper.VoidOtherIncome(second, "Booked twice");
        Assert.Equal(800m, ActiveTotal());
        Assert.Equal(2, DatabaseHelper.GetOtherIncomeHistory(day, day).Rows.Count);
    }

    [Fact]
    public void ACancelledSaleStaysListedAsCancelledAndGivesItsStockBack()
    {
        var (saleId, itemId) = CashSaleUsingStock(60m, 3m);
        // 10 stocked − 3 used = 7; cancelling brings it back to 10.
        Assert.Equal(7m, SalesTests.Stock(itemId));
        DatabaseHelper.CancelSale(saleId, "Customer returned the job");
        string number = (string)DatabaseFixture.Scalar("SELECT SaleNumber FROM Sales WHERE Id = " + saleId)!;
        DataRow row = Assert.Single(DatabaseHelper.GetSalesHistory(1, 100, number).Select());
        Assert.Equal("Cancelled", row["SaleStatus"]);
        Assert.Equal(10m, SalesTests.Stock(itemId));
        // With the role dropped to "User", CancelSale throws. Dispose restores a clean session.
        UserSession.CurrentRole = "User";
        Assert.Throws<UnauthorizedAccessException>(() => DatabaseHelper.CancelSale(saleId, "again"));
    }

    [Fact]
    public void ProfitAndLossAndTheDailyReconciliationAddUpForOneDay()
    {
        var day = new DateTime(2021, 6, 15);
        var (saleId, _) = CashSaleUsingStock(100m, 3m);
        // The sale is moved onto the tested day so that both reports pick it up.
        DatabaseFixture.Scalar("UPDATE Sales SET SaleDate = '2021-06-15 10:00:00' WHERE Id = " + saleId);
        int categoryId = Convert.ToInt32(DatabaseHelper.GetExpenseCategories().Rows[0]["Id"]);
        DatabaseHelper.AddExpense(day, categoryId, "Airtime", 30m, "Cash", null);
        DatabaseHelper.RecordOtherIncome(day, "Commission", "Scanning", 20m,
            "Mobile Money", "QX1", null);
        DatabaseHelper.SaveDailyOpeningCash(day, 40m);

        DataRow profitAndLoss = DatabaseHelper.GetProfitAndLossSummary(day, day).Rows[0];
        // Cost of goods sold is 3 units × 4 = 12.
        Assert.Equal(new[] { 100m, 12m, 30m, 20m }, new[] { "SalesRevenue", "CostOfGoodsSold", "OperatingExpenses", "OtherIncome" }
            .Select(column => Convert.ToDecimal(profitAndLoss[column])));

        using var host = new Form();
        var reports = new ReportsView { Dock = DockStyle.Fill };
        host.Controls.Add(reports);
        host.Show();
        // These labels are private fields of ReportsView, so they are read through reflection.
        T Field<T>(string name) => (T)typeof(ReportsView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(reports)!;
        Field<DateTimePicker>("dtpReconciliationDate").Value = day;
        // Cash is the 100 cash sale. Total received adds the 20 other income, which came by Mobile
        // Money. Expected cash is 40 opening + 100 − 30 cash expense = 110.
        Assert.Equal("100.00", Field<Label>("lblReconciliationCash").Text);
        Assert.Equal("120.00", Field<Label>("lblReconciliationTotalReceived").Text);
        Assert.Equal("110.00", Field<Label>("lblReconciliationExpectedCash").Text);
    }

    [Fact]
    public void TheRecoveryCodeResetsTheAdministratorPasswordAndAWrongOneIsRefused()
    {
        DatabaseHelper.SaveAdminRecoveryCode("recover-2026");
        // The session is cleared so recovery runs signed out.
        UserSession.Clear();
        Assert.True(DatabaseHelper.GetAdministratorForRecovery(DatabaseFixture.AdminUsername, out int userId, out _));
        Assert.False(DatabaseHelper.VerifyAdminRecoveryCode("recover-2027"));
        Assert.True(DatabaseHelper.VerifyAdminRecoveryCode("recover-2026"));
        DatabaseHelper.ResetUserPassword(userId, "forgot-789");
        try
        {
            Assert.False(DatabaseHelper.ValidateLogin(DatabaseFixture.AdminUsername, DatabaseFixture.AdminPassword, out _, out _, out _, out _));
            DatabaseFixture.SignIn(DatabaseFixture.AdminUsername, "forgot-789");
        }
        finally
        {
            // The administrator password is restored even when an assertion fails, so later tests
            // can still sign in with it.
            DatabaseHelper.ResetUserPassword(userId, DatabaseFixture.AdminPassword);
        }
    }
}
