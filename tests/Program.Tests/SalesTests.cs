/*
 * Drives checkout the way the sales page does. One test goes end to end through MainForm and
 * SalesView. The others call CompleteSale, CustomerDepositLedger and PendingOrderStore directly
 * with carts built by Line. StockedItem gives each test its own inventory item with known stock,
 * so stock taken by a sale can be read back with Stock. Sale numbers carry Unique, and refused
 * checkouts are confirmed by counting Sales rows with that number.
 */
using System.Data;
using DalleTra;
using DalleTra.Data;
using DalleTra.Views;
using static Program.Tests.DatabaseFixture;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

/// <summary>The sales page's checkout, through CompleteSale and PendingOrderStore as the page calls them.</summary>
[Collection("Database")]
public sealed class SalesTests : IDisposable
{
    public SalesTests() => DatabaseFixture.SignInAdmin();

    public void Dispose() => UserSession.Clear();

    /// <summary>
    /// Creates an item with zero stock, then buys quantity at unitCost; the Guid's hex suffix keeps
    /// the quoted name free of quote characters in the Select filter.
    /// </summary>
    internal static int StockedItem(decimal quantity, decimal unitCost = 2m)
    {
        string name = "Paper " + Unique();
        DatabaseHelper.AddInventoryItem(name, "Pieces", 0m, true);
        int itemId = Convert.ToInt32(DatabaseHelper.GetInventoryItems().Select("Name = '" + name + "'")[0]["Id"]);
        DatabaseHelper.RecordInventoryPurchase(itemId, DateTime.Today, quantity, unitCost, "", "", "");
        return itemId;
    }

    internal static decimal Stock(int itemId) =>
        Convert.ToDecimal(DatabaseHelper.GetInventoryItems().Select("Id = " + itemId)[0]["CurrentStock"]);

    /// <summary>
    /// Builds a one-line cart of quantity 1; when usesItem is given, the line also consumes used
    /// units of that item, as a custom line does.
    /// </summary>
    internal static List<SaleItemData> Line(decimal price, int? usesItem = null, decimal used = 0m)
    {
        var item = new SaleItemData { Description = "Service " + Unique(), Quantity = 1m, UnitPrice = price, LineTotal = price };
        if (usesItem.HasValue) item.InventoryItems.Add(new CustomSaleInventoryData { InventoryItemId = usesItem.Value, QuantityUsed = used });
        return new List<SaleItemData> { item };
    }

    /// <summary>
    /// Cash with no discount: subtotal and total are both total, and change is tendered minus
    /// total, e.g. 80 on 80 gives 0.
    /// </summary>
    internal static int CashSale(string number, List<SaleItemData> items, decimal total, decimal tendered) =>
        DatabaseHelper.CompleteSale(number, "Cash", total, "None", 0m, 0m, total, tendered, tendered - total, items);

    private static object? SaleColumn(int saleId, string column) =>
        DatabaseFixture.Scalar("SELECT " + column + " FROM Sales WHERE Id = " + saleId);

    [Fact]
    public void ACashSaleOnTheSalesPageGivesChangeTakesStockShowsTheReceiptAndRefreshesTheDashboard()
    {
        int itemId = StockedItem(10m);
        string product = "Notebook " + Unique();
        int productId = DatabaseHelper.AddProduct(product, null, 30m, true, true);
        DatabaseHelper.AddProductInventoryMapping(productId, itemId, 1m);
        using var main = new MainForm();
        main.Show();
        // Picking "Sales" in the navigation list shows SalesView; Single over Visible picks the
        // view on screen.
        Find<ListBox>(main).SelectedItem = "Sales";
        var view = All(main).OfType<SalesView>().Single(control => control.Visible);

        Find<TextBox>(view).Text = product;
        var products = All(view).OfType<DataGridView>().First();
        // Making the filtered grid's first row current lets Add to Cart take that product.
        products.CurrentCell = products.Rows[0].Cells[0];
        // By control order the first spinner is the quantity, set to 3, and the fourth is the
        // amount tendered, set to 100; at 30 each the total is 90, so change is 10.
        var amounts = All(view).OfType<NumericUpDown>().ToArray();
        amounts[0].Value = 3m;
        Find<Button>(view, "Add to Cart").PerformClick();
        amounts[3].Value = 100m;
        string receipt = "";
        // The receipt preview opens modally during Complete Sale; the timer, kept running by that
        // modal loop, copies its text and cancels it so the click returns.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            foreach (var form in Application.OpenForms.OfType<ReceiptPreviewForm>().ToArray())
            {
                receipt = Find<TextBox>(form).Text;
                form.DialogResult = DialogResult.Cancel;
            }
        };
        timer.Start();
        Find<Button>(view, "Complete Sale").PerformClick();

        // The page generates the sale number, so the sale Id is found through the stock movement
        // it made on this test's own item.
        int saleId = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(SaleId) FROM StockMovements WHERE InventoryItemId = " + itemId));
        string number = Convert.ToString(SaleColumn(saleId, "SaleNumber"))!;
        // Generated numbers start with SALE- and the UTC date as yyMMdd.
        Assert.StartsWith("SALE-" + DateTime.UtcNow.ToString("yyMMdd") + "-", number);
        Assert.Equal(10m, Convert.ToDecimal(SaleColumn(saleId, "ChangeAmount")));
        // 10 bought less 3 sold, at 1 unit per product, leaves 7.
        Assert.Equal(7m, Stock(itemId));
        Assert.Contains(number, receipt);
        // The view's second grid is the cart, which is emptied after the sale.
        Assert.Equal(0, All(view).OfType<DataGridView>().ElementAt(1).Rows.Count);
        var recent = All(main).OfType<DataGridView>().Single(grid => grid.Name == "dgvRecentSales");
        Assert.Contains(recent.Rows.Cast<DataGridViewRow>(), row => Equals(row.Cells["SaleNumber"].Value, number));

        // A sale that is not there is reported, and its preview closes by itself.
        using (EveryOpenWindow(window => { if (MessageBoxText(window) != null) Find<Button>(window, "OK").PerformClick(); }))
        using (var missing = new ReceiptPreviewForm(int.MaxValue))
        {
            // No sale has this Id; the message box is answered with OK and the preview returns
            // Cancel.
            Assert.Equal(DialogResult.Cancel, missing.ShowDialog());
        }
    }

    [Fact]
    public void ACustomLineTakesTheStockItUses()
    {
        int itemId = StockedItem(5m);
        // The custom line uses 2 of the 5 in stock, leaving 3.
        CashSale("TS-" + Unique(), Line(80m, itemId, 2m), 80m, 80m);
        Assert.Equal(3m, Stock(itemId));
    }

    [Fact]
    public void ACreditSaleWithAnInitialPaymentLeavesTheRestOutstanding()
    {
        int customerId = DatabaseHelper.AddCustomer("Credit Buyer " + Unique(), "", "", "", "");
        // A 120 credit sale with an initial cash payment of 40 leaves 80 outstanding.
        DatabaseHelper.CompleteSale("TS-" + Unique(), "Credit", 120m, "None", 0m, 0m, 120m, 50m, 10m, Line(120m),
            customerId, 40m, "Cash");
        DataRow credit = DatabaseHelper.GetCustomerCreditSales(customerId).Rows[0];
        Assert.Equal(80m, Convert.ToDecimal(credit["OutstandingBalance"]));
    }

    [Fact]
    public void ASplitPaymentRecordsEachMethod()
    {
        var payments = new List<SalePaymentData>
        {
            new() { PaymentMethod = "Cash", Amount = 30m, AmountTendered = 40m, ChangeAmount = 10m },
            new() { PaymentMethod = "Card", Amount = 20m, AmountTendered = 20m }
        };
        // Each payment becomes its own SalePayments row; sorted by method they read Card 20.00,
        // then Cash 30.00.
        int saleId = DatabaseHelper.CompleteSale("TS-" + Unique(), "Split Payment", 50m, "None", 0m, 0m, 50m, 60m, 10m,
            Line(50m), null, 0m, null, payments);
        Assert.Equal("Card: 20.00; Cash: 30.00", Convert.ToString(DatabaseFixture.Scalar(
            "SELECT GROUP_CONCAT(CONCAT(PaymentMethod, ': ', Amount) ORDER BY PaymentMethod SEPARATOR '; ') FROM SalePayments WHERE SaleId = " + saleId)));
    }

    [Fact]
    public void ADepositSaleUsesTheDepositCheckoutAndLowersTheBalance()
    {
        int customerId = DatabaseHelper.AddCustomer("Deposit Buyer " + Unique(), "", "", "", "");
        // Opens a deposit of 200 for the customer.
        int depositId = CustomerDepositLedger.Create(customerId, "Uniforms", null, 200m, "Cash", "", "", Guid.NewGuid());
        using var checkout = new CustomerDepositCheckoutForm(150m, customerId);
        checkout.Show();
        // The first spinner is the amount drawn from the deposit, 100, and the second the cash
        // tendered, 60; the 50 left of 150 gives change of 10.
        var amounts = All(checkout).OfType<NumericUpDown>().ToArray();
        amounts[0].Value = 100m;
        amounts[1].Value = 60m;
        Find<Button>(checkout, "Continue").PerformClick();
        Assert.Equal(DialogResult.OK, checkout.DialogResult);

        // The checkout's outputs go straight into CompleteSale, which draws AppliedAmount from
        // DepositId, so the balance falls from 200 to 100.
        int saleId = DatabaseHelper.CompleteSale("TS-" + Unique(), "Customer Deposit", 150m, "None", 0m, 0m, 150m,
            checkout.NewAmountTendered, checkout.NewChange, Line(150m), null, 0m, null, checkout.NewPayments,
            checkout.DepositId, checkout.AppliedAmount);
        Assert.Equal(100m, Convert.ToDecimal(CustomerDepositLedger.GetAccounts().Select("Id = " + depositId)[0]["Balance"]));
        Assert.Equal(10m, Convert.ToDecimal(SaleColumn(saleId, "ChangeAmount")));
    }

    [Fact]
    public void AHeldOrderIsListedResumedAndCompletedWithItsIdAndRevision()
    {
        // A discount of 5 as an amount on a 45 line.
        var order = new PendingOrderData { CustomerName = "Walk-In " + Unique(), DiscountType = "Amount", DiscountValue = 5m, Items = Line(45m) };
        PendingOrderStore.Save(order);
        Assert.Contains(PendingOrderStore.ListPending().Rows.Cast<DataRow>(), row => Convert.ToInt32(row["Id"]) == order.Id);

        PendingOrderData resumed = PendingOrderStore.Load(order.Id);
        decimal subtotal = resumed.Items.Sum(item => item.LineTotal);
        // Total gives 45 − 5 = 40, and the discount amount passed on is subtotal minus total.
        decimal total = PendingOrderStore.Total(subtotal, resumed.DiscountType, resumed.DiscountValue);
        // The order's Id and Revision tie the sale to the held order, which then shows Completed
        // with this sale's Id and leaves the pending list.
        int saleId = DatabaseHelper.CompleteSale("TS-" + Unique(), "Cash", subtotal, resumed.DiscountType, resumed.DiscountValue,
            subtotal - total, total, total, 0m, resumed.Items, pendingOrderId: resumed.Id, pendingOrderRevision: resumed.Revision);

        Assert.Equal(40m, Convert.ToDecimal(SaleColumn(saleId, "TotalAmount")));
        Assert.Equal(saleId, Convert.ToInt32(DatabaseFixture.Scalar("SELECT CompletedSaleId FROM PendingOrders WHERE Status = 'Completed' AND Id = " + order.Id)));
        Assert.DoesNotContain(PendingOrderStore.ListPending().Rows.Cast<DataRow>(), row => Convert.ToInt32(row["Id"]) == order.Id);
    }

    [Fact]
    public void AChangedHeldOrderIsRefusedAtCheckoutAndACancelledOneLeavesTheList()
    {
        var order = new PendingOrderData { CustomerName = "Walk-In " + Unique(), Items = Line(30m) };
        PendingOrderStore.Save(order);
        PendingOrderData resumed = PendingOrderStore.Load(order.Id);
        string number = "TS-" + Unique();
        // The cart was changed on screen after resuming, and not held again.
        var changed = resumed.Items.Concat(Line(10m)).ToList();
        // A cart that differs from the stored order is refused even though the revision matches.
        Assert.Throws<InvalidOperationException>(() => DatabaseHelper.CompleteSale(number, "Cash", 40m, "None", 0m, 0m, 40m,
            40m, 0m, changed, pendingOrderId: resumed.Id, pendingOrderRevision: resumed.Revision));
        // Another computer saved the order since it was resumed.
        PendingOrderStore.Save(order);
        // After the second Save the stored revision is no longer the one resumed, so even the
        // unchanged cart is refused.
        Assert.Throws<InvalidOperationException>(() => DatabaseHelper.CompleteSale(number, "Cash", 30m, "None", 0m, 0m, 30m,
            30m, 0m, resumed.Items, pendingOrderId: resumed.Id, pendingOrderRevision: resumed.Revision));
        // Neither refused checkout wrote a sale under the number.
        Assert.Equal(0L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM Sales WHERE SaleNumber = '" + number + "'")));

        // Cancel is given the revision that order holds after the second Save.
        PendingOrderStore.Cancel(order.Id, order.Revision);
        Assert.DoesNotContain(PendingOrderStore.ListPending().Rows.Cast<DataRow>(), row => Convert.ToInt32(row["Id"]) == order.Id);
    }

    [Fact]
    public void CompleteSaleRefusesAnEmptyCartCreditWithoutACustomerAndAShortage()
    {
        string number = "TS-" + Unique();
        // An empty cart and a credit sale without a customer are refused; with 1 in stock, a line
        // using 2 fails with "Not enough stock" and the stock stays at 1.
        Assert.Throws<InvalidOperationException>(() => CashSale(number, new List<SaleItemData>(), 0m, 0m));
        Assert.Throws<InvalidOperationException>(() => DatabaseHelper.CompleteSale(number, "Credit", 50m, "None", 0m, 0m,
            50m, 0m, 0m, Line(50m), null));
        int itemId = StockedItem(1m);
        var shortage = Assert.Throws<InvalidOperationException>(() => CashSale(number, Line(20m, itemId, 2m), 20m, 20m));
        Assert.StartsWith("Not enough stock", shortage.Message);
        Assert.Equal(1m, Stock(itemId));
        // None of the three refusals wrote a sale under the number.
        Assert.Equal(0L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM Sales WHERE SaleNumber = '" + number + "'")));
    }
}
