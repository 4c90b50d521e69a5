/*
 * Serves the administrator reports screen: profit and loss, product gross profit, expense totals,
 * inventory valuation, sales analysis, purchases, and the opening cash and non-cash figures used
 * for reconciliation. The report loaders return silently unless the session is logged in as an
 * administrator. Each reads the date pickers, calls a DatabaseHelper query that returns a
 * DataTable, and then either writes the first row's values into labels as N2 text or binds the
 * table to a grid and renames, hides and formats its columns by name. The Generate buttons check
 * the date range and then call their loaders in a fixed order, while the print handlers build
 * tables of text and show them in a modal ReportPreviewForm. The opening-balance methods share the
 * savedOpeningCash/savedOpeningNonCash values, their has-saved-record flags and their is-loading
 * flags, and compare the text typed into the numeric boxes against the saved values to detect
 * unsaved edits.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DalleTra.Data;
using DalleTra.Printing;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DalleTra.Views;

public partial class ReportsView : UserControl
{
    /// <summary>
    /// Builds a printable profit and loss statement. It checks for an administrator and a valid
    /// range, reads one summary row, works out gross and net profit, and shows them as a two-column
    /// text table in a modal preview. Unlike LoadProfitAndLoss, it reports a refused login and an
    /// empty result in message boxes, and it catches exceptions from the query and the conversions.
    /// </summary>
    void BtnViewProfitLoss_Click(object sender, EventArgs e)
    {
        // Non-administrators get an explicit warning here, whereas the Load methods below simply
        // return.
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            MessageBox.Show(
                "Only administrators can access this report.",
                "Access Denied",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        // .Date drops the time of day so both ends are compared and queried as whole days. A range
        // that starts and ends on the same day passes, because only From later than To is
        // rejected.
        DateTime fromDate = dtpReportFrom.Value.Date;
        DateTime toDate = dtpReportTo.Value.Date;

        if (fromDate > toDate)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        try
        {
            // Only the first row of the result is used, and zero rows means there is nothing to
            // print.
            DataTable table =
                DatabaseHelper.GetProfitAndLossSummary(
                    fromDate,
                    toDate);

            if (table.Rows.Count == 0)
            {
                MessageBox.Show(
                    "No Profit & Loss data found for the selected period.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return;
            }

            DataRow row = table.Rows[0];

            // Convert.ToDecimal throws on a DBNull column value, so a null total ends up in the
            // catch below, which shows its message.
            decimal salesRevenue =
                Convert.ToDecimal(row["SalesRevenue"]);

            decimal costOfGoodsSold =
                Convert.ToDecimal(row["CostOfGoodsSold"]);

            decimal operatingExpenses =
                Convert.ToDecimal(row["OperatingExpenses"]);

            decimal otherIncome =
                Convert.ToDecimal(row["OtherIncome"]);

            // Worked example: revenue 10,000 and COGS 6,000 give gross 4,000. With other income
            // 500 and opex 2,500, net is 4,000 + 500 - 2,500 = 2,000. A loss shows as a negative
            // number under the same row label.
            decimal grossProfit =
                salesRevenue - costOfGoodsSold;

            decimal netProfit =
                grossProfit + otherIncome - operatingExpenses;

            // Both columns are strings, so the amounts reach the preview as text already formatted
            // with N2, which applies the current culture's group separator and two decimal places.
            DataTable reportTable = new DataTable();

            reportTable.Columns.Add(
                "Description",
                typeof(string));

            reportTable.Columns.Add(
                "Amount",
                typeof(string));

            // Rows are added in statement order: revenue, minus COGS, gross profit, minus opex,
            // plus other income, net result.
            reportTable.Rows.Add(
                "Sales Revenue",
                salesRevenue.ToString("N2"));

            reportTable.Rows.Add(
                "Less: Cost of Goods Sold",
                costOfGoodsSold.ToString("N2"));

            reportTable.Rows.Add(
                "GROSS PROFIT",
                grossProfit.ToString("N2"));

            reportTable.Rows.Add(
                "Less: Operating Expenses",
                operatingExpenses.ToString("N2"));

            reportTable.Rows.Add(
                "Add: Other Income",
                otherIncome.ToString("N2"));

            reportTable.Rows.Add(
                "NET PROFIT / LOSS",
                netProfit.ToString("N2"));

            // The two null arguments sit where the daily sales report passes its summary and
            // payment-method tables. The using block disposes the form after ShowDialog returns,
            // because a form shown modally is not disposed when it closes.
            using (ReportPreviewForm previewForm =
                new ReportPreviewForm(
                    "PROFIT & LOSS REPORT",
                    fromDate,
                    toDate,
                    reportTable,
                    null,
                    null))
            {
                previewForm.ShowDialog(this);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Unable to load Profit & Loss Report.\n\n" +
                ex.Message,
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Uses the same profit arithmetic as the print handler but writes the results into on-screen
    /// labels. It returns silently for non-administrators and for an empty result, leaving the
    /// labels with their previous text. Query and conversion exceptions are not caught here, so
    /// they propagate to the caller.
    /// </summary>
    void LoadProfitAndLoss()
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        // Dates are read from the pickers at call time rather than passed in, so this method
        // always matches what the pickers show.
        if (dtpReportFrom.Value.Date > dtpReportTo.Value.Date)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        DataTable table =
            DatabaseHelper.GetProfitAndLossSummary(
                dtpReportFrom.Value.Date,
                dtpReportTo.Value.Date);

        // No rows means the labels keep whatever the last successful load wrote.
        if (table.Rows.Count == 0)
        {
            return;
        }

        DataRow row = table.Rows[0];

        decimal salesRevenue =
            Convert.ToDecimal(row["SalesRevenue"]);

        decimal cogs =
            Convert.ToDecimal(row["CostOfGoodsSold"]);

        decimal opex =
            Convert.ToDecimal(row["OperatingExpenses"]);

        decimal otherIncome =
            Convert.ToDecimal(row["OtherIncome"]);

        decimal grossProfit =
            salesRevenue - cogs;

        decimal netProfit =
            grossProfit + otherIncome - opex;

        lblSalesRevenue.Text =
            salesRevenue.ToString("N2");

        lblCostOfGoodsSold.Text =
            cogs.ToString("N2");

        lblGrossProfit.Text =
            grossProfit.ToString("N2");

        lblOperatingExpenses.Text =
            opex.ToString("N2");

        _otherIncomeAmount.Text =
            otherIncome.ToString("N2");

        lblNetProfit.Text =
            netProfit.ToString("N2");
    }

    /// <summary>
    /// Binds the per-product gross profit table to its grid, then adjusts columns looked up by
    /// name. The column indexer returns null for a name the query did not produce, so each null
    /// check skips a missing column instead of throwing.
    /// </summary>
    void LoadProductGrossProfit()
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        DataTable table =
            DatabaseHelper
                .GetProductGrossProfitReport(
                    dtpReportFrom.Value.Date,
                    dtpReportTo.Value.Date);

        // With the grid's default AutoGenerateColumns, this assignment creates the columns from
        // the table's schema. The lookups below only find columns after this line.
        dgvProductProfit.DataSource = table;

        var productIdColumn =
            dgvProductProfit.Columns[
                "ProductId"];

        if (productIdColumn != null)
        {
            // The id column stays in the bound data and is only hidden from view.
            productIdColumn.Visible = false;
        }

        var productColumn =
            dgvProductProfit.Columns[
                "Product"];

        if (productColumn != null)
        {
            productColumn.HeaderText =
                "Product / Service";
        }

        var quantityColumn =
            dgvProductProfit.Columns[
                "QuantitySold"];

        if (quantityColumn != null)
        {
            quantityColumn.HeaderText =
                "Qty Sold";

            // DefaultCellStyle.Format changes only how the cell is displayed; the bound value is
            // left untouched.
            quantityColumn.DefaultCellStyle.Format =
                "N2";
        }

        var salesColumn =
            dgvProductProfit.Columns[
                "SalesRevenue"];

        if (salesColumn != null)
        {
            salesColumn.HeaderText =
                "Sales Revenue";

            salesColumn.DefaultCellStyle.Format =
                "N2";
        }

        var cogsColumn =
            dgvProductProfit.Columns[
                "CostOfGoodsSold"];

        if (cogsColumn != null)
        {
            cogsColumn.HeaderText =
                "COGS";

            cogsColumn.DefaultCellStyle.Format =
                "N2";
        }

        var grossProfitColumn =
            dgvProductProfit.Columns[
                "GrossProfit"];

        if (grossProfitColumn != null)
        {
            grossProfitColumn.HeaderText =
                "Gross Profit";

            grossProfitColumn.DefaultCellStyle.Format =
                "N2";
        }

        // ClearSelection removes the highlight the grid puts on its first cell after binding.
        dgvProductProfit.ClearSelection();
    }

    /// <summary>
    /// Follows the same bind-then-adjust pattern for expense totals grouped by category.
    /// ExpenseCount gets a header but no format string, so it displays as the raw value.
    /// </summary>
    void LoadExpenseSummary()
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        DataTable table =
            DatabaseHelper
                .GetExpenseSummaryByCategory(
                    dtpReportFrom.Value.Date,
                    dtpReportTo.Value.Date);

        dgvExpenseSummary.DataSource = table;

        var categoryIdColumn =
            dgvExpenseSummary.Columns[
                "CategoryId"];

        if (categoryIdColumn != null)
        {
            categoryIdColumn.Visible = false;
        }

        var categoryColumn =
            dgvExpenseSummary.Columns[
                "Category"];

        if (categoryColumn != null)
        {
            categoryColumn.HeaderText =
                "Expense Category";
        }

        var countColumn =
            dgvExpenseSummary.Columns[
                "ExpenseCount"];

        if (countColumn != null)
        {
            countColumn.HeaderText =
                "Entries";
        }

        var totalColumn =
            dgvExpenseSummary.Columns[
                "TotalAmount"];

        if (totalColumn != null)
        {
            totalColumn.HeaderText =
                "Total Amount";

            totalColumn.DefaultCellStyle.Format =
                "N2";
        }

        dgvExpenseSummary.ClearSelection();
    }

    /// <summary>
    /// Runs the three period reports for the dtpReportFrom/dtpReportTo range in this order: profit
    /// and loss, product profit, expense summary. An invalid range stops here, so only one warning
    /// appears even though LoadProfitAndLoss checks again. There is no login check in this handler,
    /// but each of the three loaders returns early for non-administrators, so a non-administrator's
    /// click changes nothing on screen.
    /// </summary>
    void btnGenerateReport_Click(object sender, EventArgs e)
    {
        if (dtpReportFrom.Value.Date > dtpReportTo.Value.Date)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        LoadProfitAndLoss();

        LoadProductGrossProfit();

        LoadExpenseSummary();
    }

    /// <summary>
    /// Inventory valuation takes no dates; it binds the whole valuation query result.
    /// </summary>
    void LoadInventoryValuation()
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        if (!DalleTra.UserSession.IsLoggedIn ||
            !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        DataTable table =
            DatabaseHelper
                .GetInventoryValuationReport();

        // Binding replaces the previous table; the columns are then relabelled and formatted by
        // name as in the other grids.
        dgvInventoryValuation.DataSource = table;

        var inventoryIdColumn =
            dgvInventoryValuation.Columns[
                "InventoryItemId"];

        if (inventoryIdColumn != null)
        {
            inventoryIdColumn.Visible = false;
        }

        var inventoryColumn =
            dgvInventoryValuation.Columns[
                "InventoryItem"];

        if (inventoryColumn != null)
        {
            inventoryColumn.HeaderText =
                "Inventory Item";
        }

        var unitColumn =
            dgvInventoryValuation.Columns[
                "Unit"];

        if (unitColumn != null)
        {
            unitColumn.HeaderText =
                "Unit";
        }

        var stockColumn =
            dgvInventoryValuation.Columns[
                "CurrentStock"];

        if (stockColumn != null)
        {
            stockColumn.HeaderText =
                "Current Stock";

            stockColumn.DefaultCellStyle.Format =
                "N2";
        }

        var unitCostColumn =
            dgvInventoryValuation.Columns[
                "AverageUnitCost"];

        if (unitCostColumn != null)
        {
            unitCostColumn.HeaderText =
                "Avg. Unit Cost";

            unitCostColumn.DefaultCellStyle.Format =
                "N2";
        }

        var valueColumn =
            dgvInventoryValuation.Columns[
                "InventoryValue"];

        if (valueColumn != null)
        {
            valueColumn.HeaderText =
                "Inventory Value";

            valueColumn.DefaultCellStyle.Format =
                "N2";
        }

        dgvInventoryValuation.ClearSelection();
    }

    /// <summary>
    /// Fills the sales summary labels from the first summary row, then rebinds the payment-method
    /// grid for dtpSalesFrom/dtpSalesTo. An empty summary leaves the labels unchanged, but the
    /// payment-method grid below is still refreshed.
    /// </summary>
    void LoadSalesAnalysis()
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        if (dtpSalesFrom.Value.Date > dtpSalesTo.Value.Date)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        DataTable summaryTable =
            DatabaseHelper
                .GetSalesAnalysisSummary(
                    dtpSalesFrom.Value.Date,
                    dtpSalesTo.Value.Date);

        if (summaryTable.Rows.Count > 0)
        {
            DataRow row = summaryTable.Rows[0];

            decimal salesRevenue =
                Convert.ToDecimal(row["SalesRevenue"]);

            // SaleCount is an integer and is displayed with N0, so it has group separators but no
            // decimals.
            int saleCount =
                Convert.ToInt32(row["SaleCount"]);

            decimal averageSale =
                Convert.ToDecimal(row["AverageSale"]);

            decimal creditSales =
                Convert.ToDecimal(row["CreditSales"]);


            // Initial and later credit payments are shown separately. Outstanding credit comes
            // from the query result and is not computed from the other figures here.
            decimal initialPayments =
    Convert.ToDecimal(
        row["InitialCreditPayments"]);

            decimal laterPayments =
                Convert.ToDecimal(row["LaterCreditPayments"]);

            decimal outstandingCredit =
                Convert.ToDecimal(row["OutstandingCredit"]);

            lblAnalysisSalesRevenue.Text =
                salesRevenue.ToString("N2");

            lblAnalysisSaleCount.Text =
                saleCount.ToString("N0");

            lblAnalysisAverageSale.Text =
                averageSale.ToString("N2");

            lblAnalysisCreditSales.Text =
                creditSales.ToString("N2");

            lblAnalysisInitialCreditPayments.Text =
                initialPayments.ToString("N2");

            lblAnalysisLaterCreditPayments.Text =
                laterPayments.ToString("N2");

            lblAnalysisOutstandingCredit.Text =
                outstandingCredit.ToString("N2");
        }

        DataTable paymentMethodTable =
            DatabaseHelper
                .GetSalesByPaymentMethod(
                    dtpSalesFrom.Value.Date,
                    dtpSalesTo.Value.Date);

        // DataSource is cleared before Columns.Clear so the grid is unbound when its columns are
        // removed. AutoGenerateColumns is then set again so the new binding rebuilds every column
        // from the payment-method table's schema, and no column from an earlier binding is left
        // beside them.
        dgvSalesByPaymentMethod.DataSource = null;
        dgvSalesByPaymentMethod.Columns.Clear();
        dgvSalesByPaymentMethod.AutoGenerateColumns = true;
        dgvSalesByPaymentMethod.DataSource = paymentMethodTable;

        var paymentMethodColumn =
            dgvSalesByPaymentMethod.Columns[
                "PaymentMethod"];

        if (paymentMethodColumn != null)
        {
            paymentMethodColumn.HeaderText =
                "Payment Method";
        }

        var saleCountColumn =
            dgvSalesByPaymentMethod.Columns[
                "SaleCount"];

        if (saleCountColumn != null)
        {
            saleCountColumn.HeaderText =
                "Number of Sales";

            saleCountColumn.DefaultCellStyle.Format =
                "N0";
        }

        var salesRevenueColumn =
            dgvSalesByPaymentMethod.Columns[
                "SalesRevenue"];

        if (salesRevenueColumn != null)
        {
            salesRevenueColumn.HeaderText =
                "Sales Revenue";

            salesRevenueColumn.DefaultCellStyle.Format =
                "N2";
        }

        dgvSalesByPaymentMethod.ClearSelection();
    }

    /// <summary>
    /// Binds the individual sales transactions for the sales date range and labels their columns.
    /// The id column is hidden, and the amount columns use N2.
    /// </summary>
    void LoadSalesTransactions()
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        DataTable table =
            DatabaseHelper
                .GetSalesAnalysisTransactions(
                    dtpSalesFrom.Value.Date,
                    dtpSalesTo.Value.Date);

        dgvSalesTransactions.DataSource = table;

        var saleIdColumn =
            dgvSalesTransactions.Columns[
                "SaleId"];

        if (saleIdColumn != null)
        {
            saleIdColumn.Visible = false;
        }

        var saleNumberColumn =
            dgvSalesTransactions.Columns[
                "SaleNumber"];

        if (saleNumberColumn != null)
        {
            saleNumberColumn.HeaderText =
                "Sale Number";
        }

        var saleDateColumn =
            dgvSalesTransactions.Columns[
                "SaleDate"];

        if (saleDateColumn != null)
        {
            saleDateColumn.HeaderText =
                "Date";

            // In .NET custom formats, '/' and ':' are replaced by the current culture's date and
            // time separators, so the shown separators follow the culture. HH is the 24-hour
            // clock.
            saleDateColumn.DefaultCellStyle.Format =
                "dd/MM/yyyy HH:mm";
        }

        var paymentMethodColumn =
            dgvSalesTransactions.Columns[
                "PaymentMethod"];

        if (paymentMethodColumn != null)
        {
            paymentMethodColumn.HeaderText =
                "Payment Method";
        }

        var subtotalColumn =
            dgvSalesTransactions.Columns[
                "Subtotal"];

        if (subtotalColumn != null)
        {
            subtotalColumn.HeaderText =
                "Subtotal";

            subtotalColumn.DefaultCellStyle.Format =
                "N2";
        }

        var discountColumn =
            dgvSalesTransactions.Columns[
                "DiscountAmount"];

        if (discountColumn != null)
        {
            discountColumn.HeaderText =
                "Discount";

            discountColumn.DefaultCellStyle.Format =
                "N2";
        }

        var totalColumn =
            dgvSalesTransactions.Columns[
                "TotalAmount"];

        if (totalColumn != null)
        {
            totalColumn.HeaderText =
                "Total";

            totalColumn.DefaultCellStyle.Format =
                "N2";
        }

        dgvSalesTransactions.ClearSelection();
    }

    /// <summary>
    /// Checks access and the range once, then loads the summary followed by the transaction list.
    /// LoadSalesAnalysis checks the range again, but an invalid range never reaches it from here,
    /// so only one warning is shown.
    /// </summary>
    void btnGenerateSalesAnalysis_Click(
    object sender,
    EventArgs e)
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        if (dtpSalesFrom.Value.Date > dtpSalesTo.Value.Date)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        LoadSalesAnalysis();

        LoadSalesTransactions();
    }

    /// <summary>
    /// Prints the sales transactions for the selected range. Each value is converted to display
    /// text in a new table with the printed headings. The summary and payment-method tables are
    /// passed unchanged as the preview's extra sections.
    /// </summary>
    void btnPrintDailySales_Click(
    object sender,
    EventArgs e)
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            MessageBox.Show(
                "Only administrators can access this report.",
                "Access Denied",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        DateTime fromDate = dtpSalesFrom.Value.Date;
        DateTime toDate = dtpSalesTo.Value.Date;

        if (fromDate > toDate)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        DataTable sourceTable =
            DatabaseHelper
                .GetSalesAnalysisTransactions(
                    fromDate,
                    toDate);

        // An empty transaction list stops the handler before the two summary queries run, so the
        // preview never opens with an empty body.
        if (sourceTable.Rows.Count == 0)
        {
            MessageBox.Show(
                "No sales transactions found for the selected period.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            return;
        }

        // All six columns are strings, so dates and amounts are fixed as text before they reach
        // the preview.
        DataTable reportTable = new DataTable();
        reportTable.Columns.Add("Sale Number", typeof(string));
        reportTable.Columns.Add("Date", typeof(string));
        reportTable.Columns.Add("Payment", typeof(string));
        reportTable.Columns.Add("Subtotal", typeof(string));
        reportTable.Columns.Add("Discount", typeof(string));
        reportTable.Columns.Add("Total", typeof(string));

        // Rows are copied in the order the query returned them. This handler has no try block, so
        // a DBNull date or amount throws in Convert and propagates out of the click handler.
        foreach (DataRow row in sourceTable.Rows)
        {
            // Example: Subtotal 1200, DiscountAmount 50 and TotalAmount 1150 become "1,200.00",
            // "50.00" and "1,150.00" in a culture that uses a comma group separator. Total is read
            // as stored and is not recomputed as subtotal minus discount.
            reportTable.Rows.Add(
                Convert.ToString(row["SaleNumber"]),
                Convert.ToDateTime(row["SaleDate"])
                    .ToString("dd/MM/yyyy HH:mm"),
                Convert.ToString(row["PaymentMethod"]),
                Convert.ToDecimal(row["Subtotal"])
                     .ToString("N2"),
                Convert.ToDecimal(row["DiscountAmount"])
                     .ToString("N2"),
                Convert.ToDecimal(row["TotalAmount"])
                     .ToString("N2"));
        }

        // These two tables go to the preview as returned by the queries, without the text
        // conversion used for the main table.
        DataTable summaryTable =
            DatabaseHelper
                .GetSalesAnalysisSummary(
                    fromDate,
                    toDate);

        DataTable paymentMethodTable =
            DatabaseHelper
                .GetSalesByPaymentMethod(
                    fromDate,
                    toDate);

        using ReportPreviewForm previewForm =
            new ReportPreviewForm(
                "DAILY SALES REPORT",
                fromDate,
                toDate,
                reportTable,
                summaryTable,
                paymentMethodTable);

        // The using declaration above disposes the form when the method ends, which is after
        // ShowDialog returns.
        previewForm.ShowDialog(this);
    }

    /// <summary>
    /// Writes total purchases and the purchase count into labels, then binds purchases grouped by
    /// inventory item for the purchases range. An empty summary leaves the labels as they were,
    /// while the item grid is still rebound.
    /// </summary>
    void LoadPurchasesAnalysis()
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        if (dtpPurchasesFrom.Value.Date >
            dtpPurchasesTo.Value.Date)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        DataTable summaryTable =
            DatabaseHelper
                .GetPurchasesAnalysisSummary(
                    dtpPurchasesFrom.Value.Date,
                    dtpPurchasesTo.Value.Date);

        if (summaryTable.Rows.Count > 0)
        {
            DataRow row = summaryTable.Rows[0];

            decimal totalPurchases =
                Convert.ToDecimal(row["TotalPurchases"]);

            // The count is converted to an integer and shown with N0.
            int purchaseCount =
                Convert.ToInt32(row["PurchaseCount"]);

            lblTotalPurchases.Text =
                totalPurchases.ToString("N2");

            lblPurchaseCount.Text =
                purchaseCount.ToString("N0");
        }

        DataTable itemTable =
            DatabaseHelper
                .GetPurchasesByInventoryItem(
                    dtpPurchasesFrom.Value.Date,
                    dtpPurchasesTo.Value.Date);

        // Rebinding replaces the previous item table, and the hidden id and the formatted columns
        // are set up again each time.
        dgvPurchasesByItem.DataSource =
            itemTable;

        var inventoryIdColumn =
            dgvPurchasesByItem.Columns[
                "InventoryItemId"];

        if (inventoryIdColumn != null)
        {
            inventoryIdColumn.Visible = false;
        }

        var inventoryColumn =
            dgvPurchasesByItem.Columns[
                "InventoryItem"];

        if (inventoryColumn != null)
        {
            inventoryColumn.HeaderText =
                "Inventory Item";
        }

        var unitColumn =
            dgvPurchasesByItem.Columns[
                "Unit"];

        if (unitColumn != null)
        {
            unitColumn.HeaderText =
                "Unit";
        }

        var quantityColumn =
            dgvPurchasesByItem.Columns[
                "QuantityPurchased"];

        if (quantityColumn != null)
        {
            quantityColumn.HeaderText =
                "Qty Purchased";

            quantityColumn.DefaultCellStyle.Format =
                "N2";
        }

        var unitCostColumn =
            dgvPurchasesByItem.Columns[
                "AverageUnitCost"];

        if (unitCostColumn != null)
        {
            unitCostColumn.HeaderText =
                "Avg. Unit Cost";

            unitCostColumn.DefaultCellStyle.Format =
                "N2";
        }

        var totalColumn =
            dgvPurchasesByItem.Columns[
                "TotalCost"];

        if (totalColumn != null)
        {
            totalColumn.HeaderText =
                "Total Cost";

            totalColumn.DefaultCellStyle.Format =
                "N2";
        }

        dgvPurchasesByItem.ClearSelection();
    }

    /// <summary>
    /// Binds one row per purchase record for the purchases range. The Unit and Notes columns are
    /// relabelled to the same text and are not formatted.
    /// </summary>
    void LoadPurchaseHistory()
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        DataTable table =
            DatabaseHelper
                .GetPurchaseHistoryReport(
                    dtpPurchasesFrom.Value.Date,
                    dtpPurchasesTo.Value.Date);

        dgvPurchaseHistory.DataSource = table;

        var purchaseIdColumn =
            dgvPurchaseHistory.Columns[
                "PurchaseId"];

        if (purchaseIdColumn != null)
        {
            purchaseIdColumn.Visible = false;
        }

        var dateColumn =
            dgvPurchaseHistory.Columns[
                "PurchaseDate"];

        if (dateColumn != null)
        {
            dateColumn.HeaderText =
                "Date";

            // Uses the same culture-dependent date and 24-hour time pattern as the sales
            // transactions grid.
            dateColumn.DefaultCellStyle.Format =
                "dd/MM/yyyy HH:mm";
        }

        var inventoryColumn =
            dgvPurchaseHistory.Columns[
                "InventoryItem"];

        if (inventoryColumn != null)
        {
            inventoryColumn.HeaderText =
                "Inventory Item";
        }

        var unitColumn =
            dgvPurchaseHistory.Columns[
                "Unit"];

        if (unitColumn != null)
        {
            unitColumn.HeaderText =
                "Unit";
        }

        var quantityColumn =
            dgvPurchaseHistory.Columns[
                "Quantity"];

        if (quantityColumn != null)
        {
            quantityColumn.HeaderText =
                "Quantity";

            quantityColumn.DefaultCellStyle.Format =
                "N2";
        }

        var unitCostColumn =
            dgvPurchaseHistory.Columns[
                "UnitCost"];

        if (unitCostColumn != null)
        {
            unitCostColumn.HeaderText =
                "Unit Cost";

            unitCostColumn.DefaultCellStyle.Format =
                "N2";
        }

        var totalCostColumn =
            dgvPurchaseHistory.Columns[
                "TotalCost"];

        if (totalCostColumn != null)
        {
            totalCostColumn.HeaderText =
                "Total Cost";

            totalCostColumn.DefaultCellStyle.Format =
                "N2";
        }

        var notesColumn =
            dgvPurchaseHistory.Columns[
                "Notes"];

        if (notesColumn != null)
        {
            notesColumn.HeaderText =
                "Notes";
        }

        dgvPurchaseHistory.ClearSelection();
    }

    /// <summary>
    /// Checks access and the purchases range, then loads the summary and item grid before the
    /// history grid. LoadPurchasesAnalysis repeats the range check, but an invalid range never
    /// reaches it from here.
    /// </summary>
    void btnGeneratePurchases_Click(object sender, EventArgs e)
    {
        if (!DalleTra.UserSession.IsLoggedIn || !DalleTra.UserSession.IsAdmin)
        {
            return;
        }

        if (dtpPurchasesFrom.Value.Date >
            dtpPurchasesTo.Value.Date)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        LoadPurchasesAnalysis();

        LoadPurchaseHistory();
    }

    /// <summary>
    /// Loads the stored opening cash for the date in dtpReconciliationDate into its numeric box.
    /// isLoadingOpeningCash is true for the whole load and is reset in finally, so it is cleared
    /// even if a query or the Value assignment throws. Other code can read the flag to tell that
    /// the value is being set by this load.
    /// </summary>
    private void LoadSavedOpeningCash()
    {
        isLoadingOpeningCash = true;

        try
        {
            DateTime reportDate =
                dtpReconciliationDate.Value.Date;

            // A date with no record gets 0m as its saved value. openingCashHasSavedRecord is what
            // separates that case from a stored amount of zero.
            openingCashHasSavedRecord =
                DatabaseHelper.HasDailyOpeningCash(
                    reportDate);

            savedOpeningCash =
                openingCashHasSavedRecord
                    ? DatabaseHelper
                        .GetDailyOpeningCash(
                            reportDate)
                    : 0m;

            // Assigning a NumericUpDown Value outside Minimum..Maximum throws
            // ArgumentOutOfRangeException, and the exception leaves this method after finally
            // runs.
            nudReconciliationOpeningCash.Value =
                savedOpeningCash;

            // Runs after both savedOpeningCash and the box hold the newly loaded amount.
            UpdateOpeningCashSaveStatus();
        }
        finally
        {
            isLoadingOpeningCash = false;
        }
    }

    /// <summary>
    /// Non-cash counterpart of LoadSavedOpeningCash. It uses its own flag, saved value and record
    /// indicator, and refreshes the status label through UpdateOpeningNonCashSaveStatus.
    /// </summary>
    private void LoadSavedOpeningNonCash()
    {
        isLoadingOpeningNonCash = true;

        try
        {
            DateTime reportDate =
                dtpReconciliationDate.Value.Date;

            openingNonCashHasSavedRecord =
                DatabaseHelper
                    .HasDailyOpeningNonCash(
                        reportDate);

            savedOpeningNonCash =
                openingNonCashHasSavedRecord
                    ? DatabaseHelper
                        .GetDailyOpeningNonCash(
                            reportDate)
                    : 0m;

            nudReconciliationOpeningNonCash.Value =
                savedOpeningNonCash;

            UpdateOpeningNonCashSaveStatus();
        }
        finally
        {
            isLoadingOpeningNonCash = false;
        }
    }

    /// <summary>
    /// Sets the non-cash status label to one of three states. "Unsaved Changes" in orange when the
    /// typed text differs from the saved amount, "Saved" in green when it matches and a record
    /// exists, and "Not Saved" in red when it matches but the date has no record.
    /// </summary>
    private void UpdateOpeningNonCashSaveStatus()
    {
        // Reads the text of the box's child control at index 1, which is its edit part. This
        // captures what the user has typed even before the control commits it to Value.
        string displayedValue =
            nudReconciliationOpeningNonCash
                .Controls[1]
                .Text;

        decimal displayedNumber;

        // NumberStyles.Number with the current culture accepts a sign, group separators and a
        // decimal point; in an en-US culture "1,250.50" parses to 1250.50.
        bool hasValidDisplayedNumber =
            decimal.TryParse(
                displayedValue,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out displayedNumber);

        // Examples with a saved amount of 500: "500.00" parses equal, so there is no change; "abc"
        // fails to parse and is not blank, so it counts as unsaved; blank text fails to parse but
        // is blank, so it does not count as a change.
        bool hasUnsavedChanges =
            hasValidDisplayedNumber
                ? displayedNumber != savedOpeningNonCash
                : !string.IsNullOrWhiteSpace(displayedValue);

        // The unsaved test runs first, so an edited amount on a date that has a record shows as
        // unsaved rather than saved.
        if (hasUnsavedChanges)
        {
            lblNonCashSaveStatus.Text =
                "Unsaved Changes";

            lblNonCashSaveStatus.ForeColor =
                Color.DarkOrange;
        }
        else if (openingNonCashHasSavedRecord)
        {
            lblNonCashSaveStatus.Text =
                "Saved";

            lblNonCashSaveStatus.ForeColor =
                Color.ForestGreen;
        }
        else
        {
            lblNonCashSaveStatus.Text =
                "Not Saved";

            lblNonCashSaveStatus.ForeColor =
                Color.Firebrick;
        }
    }

    /// <summary>
    /// Applies the same rule as the non-cash status check to opening cash and returns the result as
    /// a bool. Unparseable non-blank text counts as a change, and blank text does not.
    /// </summary>
    private bool HasUnsavedOpeningCashChanges()
    {
        string typedValue =
            nudReconciliationOpeningCash
                .Controls[1]
                .Text;

        decimal typedNumber;

        bool isValidNumber =
            decimal.TryParse(
                typedValue,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out typedNumber);

        if (!isValidNumber)
        {
            return !string.IsNullOrWhiteSpace(
                typedValue);
        }

        // Decimal comparison ignores trailing zeros, so a typed 500.00 equals a saved 500.
        return typedNumber != savedOpeningCash;
    }

    /// <summary>
    /// Asks about opening cash first, then non-cash, and returns false at the first Cancel or
    /// failed save, in which case non-cash is never asked. If cash is saved and non-cash is then
    /// cancelled, the cash save is kept.
    /// </summary>
    public bool ConfirmBeforeLeavingReports()
    {
        if (!ConfirmOpeningCashChanges())
        {
            return false;
        }

        if (!ConfirmOpeningNonCashChanges())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true when there is nothing unsaved, when the user picks No, or after a successful
    /// save. Returns false for Cancel, unparseable text, an out-of-range amount or a failed save,
    /// and the typed text is left in place in every false case.
    /// </summary>
    private bool ConfirmOpeningCashChanges()
    {
        if (!HasUnsavedOpeningCashChanges())
        {
            return true;
        }

        DialogResult answer =
            MessageBox.Show(
                "Opening Cash has unsaved changes.\n\n" +
                "YES — Save changes and continue.\n" +
                "NO — Discard changes and continue.\n" +
                "CANCEL — Stay on the current date.",
                "DalleTra",
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Warning);

        if (answer == DialogResult.Cancel)
        {
            return false;
        }

        // Discarding changes neither the box nor the saved fields; the typed text stays until
        // something reloads the box.
        if (answer == DialogResult.No)
        {
            return true;
        }

        // The text is parsed again rather than reading Value, because Value may not yet reflect
        // what was typed.
        string typedValue =
            nudReconciliationOpeningCash
                .Controls[1]
                .Text;

        decimal typedNumber;

        bool isValidNumber =
            decimal.TryParse(
                typedValue,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out typedNumber);

        if (!isValidNumber)
        {
            MessageBox.Show(
                "Please enter a valid Opening Cash amount.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return false;
        }

        // The range is checked against the box's own Minimum and Maximum, so any saved amount can
        // be assigned back to Value by LoadSavedOpeningCash without throwing.
        if (typedNumber < nudReconciliationOpeningCash.Minimum ||
            typedNumber > nudReconciliationOpeningCash.Maximum)
        {
            MessageBox.Show(
                "Opening Cash is outside the allowed range.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return false;
        }

        try
        {
            // The save goes under loadedReconciliationDate, not the picker's current date, so the
            // target is whatever that field holds even if the picker has since changed.
            DatabaseHelper.SaveDailyOpeningCash(
                loadedReconciliationDate,
                typedNumber);

            // The saved fields are updated only after the write succeeds, so
            // HasUnsavedOpeningCashChanges then returns false for the same text. On an exception
            // they keep their previous values.
            openingCashHasSavedRecord = true;
            savedOpeningCash = typedNumber;

            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Unable to save Opening Cash.\n\n" +
                ex.Message,
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);

            return false;
        }
    }

    /// <summary>
    /// Non-cash counterpart of HasUnsavedOpeningCashChanges. It applies the same parse-or-blank
    /// rule to the non-cash box and compares the result against savedOpeningNonCash.
    /// </summary>
    private bool HasUnsavedOpeningNonCashChanges()
    {
        string typedValue =
            nudReconciliationOpeningNonCash
                .Controls[1]
                .Text;

        decimal typedNumber;

        bool isValidNumber =
            decimal.TryParse(
                typedValue,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out typedNumber);

        if (!isValidNumber)
        {
            return !string.IsNullOrWhiteSpace(
                typedValue);
        }

        return typedNumber != savedOpeningNonCash;
    }
}
