/*
 * Covers credit sales and their repayments, split payments entered through SplitPaymentForm, and
 * customer deposits kept by CustomerDepositLedger. It also covers the deposit receipts, statements
 * and main-window pages built from that data. Each helper creates a customer with a unique name,
 * so a customer's first credit or deposit row is the one the test made. Split fills the payment
 * form control by control, and its result feeds both RecordAllocatedCreditPayment and
 * ReceiveSplit. Every test signs in as administrator first and clears the session at the end.
 */
using System.Data;
using DalleTra;
using DalleTra.Data;
using DalleTra.Printing;
using DalleTra.Views;
using static Program.Tests.DatabaseFixture;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

[Collection("Database")]
public sealed class CreditAndDepositTests
{
    /// <summary>A credit sale of one custom line, as checkout records it.</summary>
    private static (int CustomerId, int CreditSaleId) CreditSale(decimal total, decimal initialPayment)
    {
        int customerId = DatabaseHelper.AddCustomer("Credit Customer " + Unique(), "", "", "", "");
        var items = new List<SaleItemData> { new() { Description = "Printing", Quantity = 1, UnitPrice = total, LineTotal = total } };
        // The total is entered as both the sale total and the credit amount. The down payment is
        // recorded as Cash only when it is above zero; otherwise the method is left empty.
        int saleId = DatabaseHelper.CompleteSale("TS-" + Unique(), "Credit", total, "None", 0m, 0m, total,
            initialPayment, 0m, items, customerId, initialPayment, initialPayment > 0 ? "Cash" : "");
        // The CreditSales row is found by the Id of the sale that CompleteSale returned.
        return (customerId, Convert.ToInt32(DatabaseFixture.Scalar("SELECT Id FROM CreditSales WHERE SaleId = " + saleId)));
    }

    /// <summary>
    /// Rows[0] is this sale, because the customer is new and has only one credit sale.
    /// </summary>
    private static decimal Outstanding((int CustomerId, int CreditSaleId) sale) =>
        Convert.ToDecimal(DatabaseHelper.GetCustomerCreditSales(sale.CustomerId).Rows[0]["OutstandingBalance"]);

    /// <summary>Fills a shown SplitPaymentForm line by line (method, amount, cash tendered) and confirms it.</summary>
    private static List<SalePaymentData> Split(decimal amount, params (string Method, decimal Amount, decimal Tendered)[] lines)
    {
        using var split = new SplitPaymentForm(amount);
        split.Show();
        var methods = All(split).OfType<ComboBox>().ToArray();
        var numbers = All(split).OfType<NumericUpDown>().ToArray();
        // Line i uses combo box i and two numeric boxes: 2i for the amount and 2i+1 for cash
        // tendered. For example ("Cash", 100, 120) sets numbers[0] to 100 and numbers[1] to 120. A
        // tendered value of 0 leaves the box as it is.
        for (int i = 0; i < lines.Length; i++)
        {
            methods[i].SelectedItem = lines[i].Method;
            numbers[2 * i].Value = lines[i].Amount;
            if (lines[i].Tendered > 0) numbers[2 * i + 1].Value = lines[i].Tendered;
        }
        Find<Button>(split, "Confirm").PerformClick();
        Assert.Equal(DialogResult.OK, split.DialogResult);
        return split.Payments;
    }

    private static int OpenDeposit(decimal amount, out Guid operationId)
    {
        int customerId = DatabaseHelper.AddCustomer("Deposit Customer " + Unique(), "", "", "", "");
        operationId = Guid.NewGuid();
        // The operation id is kept so the receipt form can later be built from it.
        return CustomerDepositLedger.Create(customerId, "Wedding Cake", null, amount, "Cash", "", "", operationId);
    }

    private static decimal DepositBalance(int depositId) =>
        Convert.ToDecimal(CustomerDepositLedger.GetAccounts().Select("Id = " + depositId)[0]["Balance"]);

    [Fact]
    public void CreditRepaymentIsRecordedInOneMethodAndSplitOverTwo()
    {
        DatabaseFixture.SignInAdmin();
        // 500 with 100 down leaves 400. The 50 cash payment brings it to 350, and the 150 split to
        // 200.
        var sale = CreditSale(500m, 100m);
        DatabaseHelper.RecordCreditPayment(sale.CreditSaleId, DateTime.Now, 50m, "Cash", "", "");
        var payments = Split(150m, ("Cash", 100m, 120m), ("Mobile Money", 50m, 0m));
        // Change is the 120 tendered − 100 cash amount.
        Assert.Equal(20m, payments[0].ChangeAmount);
        DatabaseHelper.RecordAllocatedCreditPayment(sale.CreditSaleId, DateTime.Now, 150m, payments, "");

        Assert.Equal(200m, Outstanding(sale));
        var history = DatabaseHelper.GetCreditPayments(sale.CreditSaleId).Rows;
        Assert.Equal(new[] { "Cash", "Split Payment" }, history.Cast<DataRow>().Select(row => row["PaymentMethod"]));
        Assert.Equal("Cash: 100.00; Mobile Money: 50.00", history[1]["Breakdown"]);
        UserSession.Clear();
    }

    [Fact]
    public void CancellingARepaymentFromTheHistoryPutsItBackOnTheBalance()
    {
        DatabaseFixture.SignInAdmin();
        var sale = CreditSale(300m, 0m);
        DatabaseHelper.RecordCreditPayment(sale.CreditSaleId, DateTime.Now, 120m, "Mobile Money", "MM-7", "");
        using var history = new CreditPaymentHistoryForm(sale.CreditSaleId, "Customer", "TS-1");
        history.Show();
        var grid = Find<DataGridView>(history);
        Assert.Equal("Active", grid.Rows[0].Cells["Status"].Value);
        Assert.True(Find<Button>(history, "Cancel Payment").Enabled);

        // The payment id is taken from the history grid's hidden column; cancelling returns the
        // 120 to the balance.
        DatabaseHelper.CancelCreditPayment(sale.CreditSaleId, Convert.ToInt32(grid.Rows[0].Cells["PaymentId"].Value), "Wrong customer");
        Assert.Equal("Cancelled", DatabaseHelper.GetCreditPayments(sale.CreditSaleId).Rows[0]["Status"]);
        Assert.Equal(300m, Outstanding(sale));
        UserSession.Clear();
    }

    [Fact]
    public void CancellingARepaymentNeedsAnAdministratorAndAReason()
    {
        DatabaseFixture.SignInAdmin();
        var sale = CreditSale(300m, 0m);
        DatabaseHelper.RecordCreditPayment(sale.CreditSaleId, DateTime.Now, 80m, "Cash", "", "");
        int paymentId = Convert.ToInt32(DatabaseHelper.GetCreditPayments(sale.CreditSaleId).Rows[0]["PaymentId"]);
        // A reason of only spaces is refused even for an administrator.
        Assert.Throws<ArgumentException>(() => DatabaseHelper.CancelCreditPayment(sale.CreditSaleId, paymentId, "  "));

        string clerk = "clerk" + Unique();
        DatabaseHelper.CreateUser(clerk, "Jane Clerk", "clerk-pass1", "User");
        DatabaseFixture.SignIn(clerk, "clerk-pass1");
        // The clerk's refused attempt leaves the payment active, so the balance stays at 300 − 80
        // = 220.
        Assert.Throws<UnauthorizedAccessException>(() => DatabaseHelper.CancelCreditPayment(sale.CreditSaleId, paymentId, "Mistake"));
        Assert.Equal("Active", DatabaseHelper.GetCreditPayments(sale.CreditSaleId).Rows[0]["Status"]);
        Assert.Equal(220m, Outstanding(sale));
        UserSession.Clear();
    }

    [Fact]
    public void SplitsThatDoNotAddUpAreRefusedAndSaveNothing()
    {
        DatabaseFixture.SignInAdmin();
        var sale = CreditSale(400m, 0m);
        // These lines add up to 140 against a stated 150. Credit refuses this with
        // InvalidOperationException and deposits with ArgumentException. Neither balance changes.
        var shortSplit = new List<SalePaymentData>
        {
            new() { PaymentMethod = "Cash", Amount = 100m, AmountTendered = 100m },
            new() { PaymentMethod = "Card", Amount = 40m, AmountTendered = 40m }
        };
        Assert.Throws<InvalidOperationException>(() =>
            DatabaseHelper.RecordAllocatedCreditPayment(sale.CreditSaleId, DateTime.Now, 150m, shortSplit, ""));
        Assert.Equal(400m, Outstanding(sale));

        int depositId = OpenDeposit(100m, out _);
        Assert.Throws<ArgumentException>(() =>
            CustomerDepositLedger.ReceiveSplit(depositId, 150m, shortSplit, "", Guid.NewGuid()));
        Assert.Equal(100m, DepositBalance(depositId));
        UserSession.Clear();
    }

    [Fact]
    public void OpeningADepositHoldsTheMoneyAndPrintsItsReceipt()
    {
        DatabaseFixture.SignInAdmin();
        int depositId = OpenDeposit(200m, out Guid operationId);
        Assert.Equal(200m, DepositBalance(depositId));
        // The receipt is found by the operation id, and its text must show the deposit's number.
        using var receipt = new CustomerDepositReceiptForm(operationId);
        string number = Convert.ToString(DatabaseFixture.Scalar("SELECT DepositNumber FROM CustomerDeposits WHERE Id = " + depositId))!;
        Assert.Contains(number, Find<TextBox>(receipt).Text);
        UserSession.Clear();
    }

    [Fact]
    public void ToppingUpADepositWithASplitAddsEachLine()
    {
        DatabaseFixture.SignInAdmin();
        int depositId = OpenDeposit(200m, out _);
        var payments = Split(300m, ("Card", 100m, 0m), ("Mobile Money", 200m, 0m));
        Guid topUp = Guid.NewGuid();
        CustomerDepositLedger.ReceiveSplit(depositId, 300m, payments, "", topUp);

        // 200 opening + 300 top-up = 500.
        Assert.Equal(500m, DepositBalance(depositId));
        var methods = CustomerDepositLedger.GetTransactions(depositId).Rows.Cast<DataRow>().Select(row => row["PaymentMethod"]);
        // Transactions come newest first, so the opening Cash entry is last.
        Assert.Equal(new[] { "Mobile Money", "Card", "Cash" }, methods);
        using var receipt = new CustomerDepositReceiptForm(topUp);
        Assert.Contains("300.00", Find<TextBox>(receipt).Text);
        UserSession.Clear();
    }

    [Fact]
    public void RefundingPartOfADepositLowersItsBalance()
    {
        DatabaseFixture.SignInAdmin();
        int depositId = OpenDeposit(200m, out _);
        CustomerDepositLedger.Refund(depositId, 50m, "Cash", "", "Order reduced", Guid.NewGuid());
        // 200 − 50 refunded = 150.
        Assert.Equal(150m, DepositBalance(depositId));
        UserSession.Clear();
    }

    [Fact]
    public void DepositStatementShowsTheRunningBalance()
    {
        DatabaseFixture.SignInAdmin();
        int depositId = OpenDeposit(200m, out _);
        CustomerDepositLedger.Receive(depositId, 100m, "Card", "", "", Guid.NewGuid());
        CustomerDepositLedger.Refund(depositId, 50m, "Cash", "", "Order reduced", Guid.NewGuid());
        using var statement = new CustomerDepositStatementForm(depositId);
        statement.Show();

        // The statement opens its preview modally; a timer reads the preview's rows and closes it.
        DataTable? report = null;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            // A copy of OpenForms is looped over because closing the preview removes it from that
            // collection during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form is ReportPreviewForm preview)
                {
                    report = (DataTable)All(preview).OfType<DataGridView>().First().DataSource;
                    preview.Close();
                }
            }
        };
        timer.Start();
        // PerformClick returns only after the modal preview closes, which happens through the
        // timer's tick.
        Find<Button>(statement, "Generate Statement").PerformClick();

        var balances = report!.Rows.Cast<DataRow>().Select(row => Convert.ToString(row["Balance"])).ToArray();
        // The balance runs 0, 200 after opening, 300 after the card top-up and 250 after the
        // refund. The empty entries are rows that carry no balance.
        Assert.Equal(new[] { "", "0.00", "200.00", "300.00", "250.00", "", "", "", "250.00" }, balances);
        UserSession.Clear();
    }

    [Fact]
    public void CreditAndDepositPagesOpenInTheMainWindowWithDepositTransactionsEnabled()
    {
        DatabaseFixture.SignInAdmin();
        CreditSale(100m, 0m);
        OpenDeposit(50m, out _);
        using var main = new MainForm();
        main.Show();
        var navigation = Find<ListBox>(main);
        navigation.SelectedItem = "Credit Accounts";
        var credit = All(main).OfType<CreditAccountsView>().Single(control => control.Visible);
        var creditAccounts = All(credit).OfType<DataGridView>().Single(grid => grid.Name == "dgvCreditAccounts");
        navigation.SelectedItem = "Customer Deposits";
        var deposits = All(main).OfType<CustomerDepositsView>().Single(control => control.Visible);
        var newDeposit = Find<Button>(deposits, "New Deposit");
        var depositAccounts = All(deposits).OfType<DataGridView>().First();
        // Both pages load their grids later, so the test waits until each has rows and New Deposit
        // is enabled.
        WaitUntil(() => newDeposit.Enabled && creditAccounts.Rows.Count > 0 && depositAccounts.Rows.Count > 0);
        Assert.True(newDeposit.Enabled);

        // A bracket in either search is looked for as itself; no name here holds one.
        All(credit).OfType<TextBox>().Single(box => box.Name == "txtSearchCreditCustomer").Text = "[";
        Assert.Equal(0, creditAccounts.Rows.Count);
        Find<TextBox>(deposits).Text = "[";
        Assert.Equal(0, depositAccounts.Rows.Count);
        UserSession.Clear();
    }
}
