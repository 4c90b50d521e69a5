/*
 * Renders a data table as a paged A4 report and either shows it in a print preview or prints it
 * through the Microsoft Print to PDF printer to a file the user picks. PreviewReport first works
 * out sales totals from the optional summary and payment tables and the Discount column. It then
 * builds a PrintDocument whose PrintPage handler draws a header, a two-column summary on page one,
 * a column header row and as many data rows as fit. The captured locals rowIndex and pageNumber
 * carry progress from page to page, and BeginPrint resets them so every print run starts again at
 * the first row. Certain report titles and marker cell texts change the date line, the row height,
 * the shading and the bold font.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace DalleTra.Printing;

public static class ReportPrintHelper
{
    /// <summary>
    /// Finds out whether the PDF printer is installed by assigning its name and reading IsValid.
    /// PreviewReport makes the same check before exporting, but throws when it fails.
    /// </summary>
    public static bool IsPdfPrinterAvailable()
    {
        using PrintDocument document = new();
        document.PrinterSettings.PrinterName = "Microsoft Print to PDF";
        return document.PrinterSettings.IsValid;
    }

    public static void PreviewReport(
        string reportTitle,
        DateTime fromDate,
        DateTime toDate,
        DataTable data,
        bool landscape = false,
        DataTable salesSummary = null,
        DataTable paymentBreakdown = null,
        bool exportPdf = false)
    {
        if (data == null)
            throw new ArgumentNullException(nameof(data));

        var businessName = Data.DatabaseHelper.GetSetting("BusinessName", "DalleTra");

        int rowIndex = 0;
        int pageNumber = 0;

        decimal netSales = 0m;
        decimal discounts = 0m;
        decimal creditSales = 0m;
        decimal initialCreditPayments = 0m;
        decimal laterCreditPayments = 0m;
        decimal outstandingCredit = 0m;
        decimal cashSales = 0m;
        decimal mobileMoneySales = 0m;
        int transactionCount = 0;

        // Only the first summary row is read. Every named column must exist and hold a convertible
        // value, so a DBNull or missing column throws here before anything is drawn.
        if (salesSummary != null && salesSummary.Rows.Count > 0)
        {
            var row = salesSummary.Rows[0];

            netSales = Convert.ToDecimal(row["SalesRevenue"]);
            transactionCount = Convert.ToInt32(row["SaleCount"]);
            creditSales = Convert.ToDecimal(row["CreditSales"]);
            initialCreditPayments = Convert.ToDecimal(row["InitialCreditPayments"]);
            laterCreditPayments = Convert.ToDecimal(row["LaterCreditPayments"]);
            outstandingCredit = Convert.ToDecimal(row["OutstandingCredit"]);
        }

        // Discounts are summed over all data rows when a Discount column exists. Without that
        // column discounts stays 0, and gross sales equals net sales.
        foreach (DataRow row in data.Rows)
        {
            if (data.Columns.Contains("Discount"))
                discounts += Convert.ToDecimal(row["Discount"]);
        }

        // Net sales plus discounts gives gross sales. For example, net 950.00 and discounts 50.00
        // give gross 1,000.00.
        decimal grossSales = netSales + discounts;

        // Amounts are matched on the trimmed payment method name, ignoring case. Several Cash rows
        // add together, and a method other than Cash or Mobile Money is left out of both totals.
        if (paymentBreakdown != null)
        {
            foreach (DataRow row in paymentBreakdown.Rows)
            {
                var method = Convert.ToString(row["PaymentMethod"])?.Trim() ?? "";
                decimal amount = Convert.ToDecimal(row["SalesRevenue"]);

                if (method.Equals("Cash", StringComparison.OrdinalIgnoreCase))
                    cashSales += amount;
                else if (method.Equals("Mobile Money", StringComparison.OrdinalIgnoreCase))
                    mobileMoneySales += amount;
            }
        }

        using PrintDocument pd = new PrintDocument();
        // PaperSize is measured in hundredths of an inch, so 827 x 1169 is A4 and each margin is
        // half an inch. In portrait this gives MarginBounds 727 wide with a bottom at 1119.
        pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
        pd.DefaultPageSettings.Landscape = landscape;
        pd.DefaultPageSettings.Margins = new Margins(50, 50, 50, 50);
        pd.DocumentName = reportTitle;

        using Font titleFont = new Font("Segoe UI", 15, FontStyle.Bold);
        using Font headingFont = new Font("Segoe UI", 9, FontStyle.Bold);
        using Font bodyFont = new Font("Segoe UI", 8);
        using Font statementSummaryFont = new Font("Segoe UI", 8, FontStyle.Bold);

        // Without this reset, a second run over the same document, such as printing from the
        // preview, would begin past the last row and at a later page number.
        pd.BeginPrint += (sender, e) =>
        {
            rowIndex = 0;
            pageNumber = 0;
        };

        pd.PrintPage += (sender, e) =>
        {
            var g = e.Graphics;
            var bounds = e.MarginBounds;
            int y = bounds.Top;

            // The counter goes up before drawing, so the first page is 1 and the summary block
            // below is drawn on that page only.
            pageNumber++;

            using (var centerFormat = new StringFormat { Alignment = StringAlignment.Center })
            {
                g.DrawString(
                    businessName.ToUpperInvariant(),
                    titleFont,
                    Brushes.Black,
                    new RectangleF(bounds.Left, y, bounds.Width, 35),
                    centerFormat);
            }

            y += 35;

            using (var centerFormat = new StringFormat { Alignment = StringAlignment.Center })
            {
                g.DrawString(
                    reportTitle,
                    headingFont,
                    Brushes.Black,
                    new RectangleF(bounds.Left, y, bounds.Width, 25),
                    centerFormat);
            }

            y += 25;

            // The inventory valuation report shows a single as-at date; every other title shows
            // the from-to period.
            g.DrawString(
                reportTitle.Equals("INVENTORY VALUATION REPORT", StringComparison.OrdinalIgnoreCase)
                    ? $"As at: {toDate:dd/MM/yyyy}"
                    : $"Period: {fromDate:dd/MM/yyyy} - {toDate:dd/MM/yyyy}",
                bodyFont,
                Brushes.Black,
                bounds.Left,
                y);

            y += 20;

            g.DrawString($"Generated: {DateTime.Now:dd/MM/yyyy HH:mm}", bodyFont, Brushes.Black, bounds.Left, y);
            y += 25;

            // The block is drawn whenever salesSummary is non-null. An empty table still prints,
            // with every figure at zero.
            if (pageNumber == 1 && salesSummary != null)
            {
                using var sectionHeadingFont = new Font("Segoe UI", 10, FontStyle.Bold);

                int leftX = bounds.Left;
                int rightX = bounds.Left + (bounds.Width / 2);

                g.DrawString("SALES SUMMARY", sectionHeadingFont, Brushes.Black, leftX, y);
                g.DrawString("PAYMENT & CREDIT SUMMARY", sectionHeadingFont, Brushes.Black, rightX, y);

                y += 30;

                // The local function moves the shared y down 22 units per call, so the six calls
                // below take 132 units in total.
                void DrawTwoColumn(string leftText, string rightText)
                {
                    g.DrawString(leftText, bodyFont, Brushes.Black, leftX, y);
                    g.DrawString(rightText, bodyFont, Brushes.Black, rightX, y);
                    y += 22;
                }

                DrawTwoColumn($"Gross Sales: {grossSales:N2}", $"Cash Sales: {cashSales:N2}");
                DrawTwoColumn($"Discounts: {discounts:N2}", $"Mobile Money Sales: {mobileMoneySales:N2}");
                DrawTwoColumn($"Net Sales: {netSales:N2}", $"Credit Sales: {creditSales:N2}");
                DrawTwoColumn($"Transactions: {transactionCount:N0}", $"Initial Credit Payments: {initialCreditPayments:N2}");
                DrawTwoColumn("", $"Later Credit Repayments: {laterCreditPayments:N2}");
                DrawTwoColumn("", $"Outstanding Credit: {outstandingCredit:N2}");

                y += 20;
                g.DrawLine(Pens.Gray, bounds.Left, y, bounds.Right, y);
                y += 20;
            }

            int columnCount = data.Columns.Count;

            // A table with no columns gets a single message line and ends the job; this also keeps
            // the width division below from dividing by zero.
            if (columnCount == 0)
            {
                g.DrawString("No data available.", bodyFont, Brushes.Black, bounds.Left, y);
                e.HasMorePages = false;
                return;
            }

            // Integer division leaves a small strip unused on the right. For example, 727 / 5
            // gives 145 per column, and 2 units stay blank.
            int columnWidth = bounds.Width / columnCount;
            // The inventory and purchases reports use shorter 22-unit rows; every other report
            // uses 30.
            int rowHeight = reportTitle.Equals("INVENTORY VALUATION REPORT", StringComparison.OrdinalIgnoreCase)
                || reportTitle.Equals("PURCHASES ANALYSIS REPORT", StringComparison.OrdinalIgnoreCase)
                   ? 22 : 30;

            // The column header row is drawn again at the top of every page, below the page
            // header.
            foreach (DataColumn col in data.Columns)
            {
                int x = bounds.Left + (col.Ordinal * columnWidth);

                Rectangle cell = new Rectangle(x, y, columnWidth, rowHeight);
                g.DrawRectangle(Pens.Gray, cell);
                g.DrawString(col.ColumnName, headingFont, Brushes.Black, cell);
            }

            y += rowHeight;

            // Rows pick up at rowIndex, which the previous page left at the first row it could not
            // fit.
            while (rowIndex < data.Rows.Count)
            {
                DataRow row = data.Rows[rowIndex];

                // Keep the inventory valuation summary group together on one page.
                if (reportTitle.Equals("INVENTORY VALUATION REPORT", StringComparison.OrdinalIgnoreCase)
                    && data.Columns.Contains("Inventory Item")
                    && Convert.ToString(row["Inventory Item"]) == "INVENTORY VALUATION SUMMARY")
                {
                    // Room for five rows is reserved before the marker row is drawn. At a 22-unit
                    // row height that is 110 units, and if y + 110 passes Bottom - 30, the whole
                    // group moves to the next page.
                    int summaryGroupHeight = 5 * rowHeight;

                    if (y + summaryGroupHeight > bounds.Bottom - 30)
                    {
                        e.HasMorePages = true;
                        break;
                    }
                }

                // 30 units above the bottom margin are kept free. In portrait a row is drawn only
                // if it ends at or before 1089.
                if (y + rowHeight > bounds.Bottom - 30)
                {
                    e.HasMorePages = true;
                    break;
                }

                bool isCustomerStatement = false;
                bool isInventorySummaryRow = false;
                bool isInventoryTotalRow = false;
                bool isInventoryHeading = false;

                // Marker texts in the Inventory Item column pick the styling. Headings and totals
                // each get their own fill, and the other listed labels get the lighter summary
                // fill and bold text.
                if (reportTitle.Equals("INVENTORY VALUATION REPORT", StringComparison.OrdinalIgnoreCase)
                    || reportTitle.Equals("PURCHASES ANALYSIS REPORT", StringComparison.OrdinalIgnoreCase))
                {
                    if (data.Columns.Contains("Inventory Item"))
                    {
                        string firstValue = Convert.ToString(row["Inventory Item"]) ?? "";

                        isInventoryHeading =
                            firstValue == "INVENTORY VALUATION SUMMARY"
                            || firstValue == "PURCHASES ANALYSIS SUMMARY";

                        isInventoryTotalRow =
                            firstValue == "TOTAL INVENTORY VALUE"
                            || firstValue == "TOTAL PURCHASES COST";

                        isInventorySummaryRow =
                            isInventoryHeading
                            || isInventoryTotalRow
                            || firstValue == "Total Inventory Items"
                            || firstValue == "Items With Stock"
                            || firstValue == "Items Out of Stock"
                            || firstValue == "Total Inventory Items Purchased"
                            || firstValue == "Total Quantity Purchased";
                    }
                }

                // In customer statements, the balance and total rows named here print in the bold
                // summary font, with no fill.
                if (reportTitle.StartsWith("CUSTOMER STATEMENT - ", StringComparison.OrdinalIgnoreCase) &&
                    data.Columns.Contains("Description"))
                {
                    string description = Convert.ToString(row["Description"]) ?? "";

                    isCustomerStatement =
                        description == "OPENING BALANCE" ||
                        description == "TOTAL CREDIT SALES" ||
                        description == "TOTAL PAYMENTS RECEIVED" ||
                        description == "CLOSING BALANCE";
                }

                for (int i = 0; i < columnCount; i++)
                {
                    Rectangle cell = new Rectangle(
                        bounds.Left + (i * columnWidth),
                        y,
                        columnWidth,
                        rowHeight);

                    // Only one fill applies, in priority order: heading, then total, then any
                    // other summary row.
                    if (isInventoryHeading)
                    {
                        using var headingBrush = new SolidBrush(Color.FromArgb(220, 235, 250));
                        g.FillRectangle(headingBrush, cell);
                    }
                    else if (isInventoryTotalRow)
                    {
                        using var totalBrush = new SolidBrush(Color.FromArgb(220, 245, 225));
                        g.FillRectangle(totalBrush, cell);
                    }
                    else if (isInventorySummaryRow)
                    {
                        using var summaryBrush = new SolidBrush(Color.FromArgb(245, 248, 252));
                        g.FillRectangle(summaryBrush, cell);
                    }

                    g.DrawRectangle(Pens.LightGray, cell);

                    // Cells are read by index, so each value lines up with the header cell drawn
                    // at the same ordinal.
                    string text = Convert.ToString(row[i]) ?? "";

                    g.DrawString(
                        text,
                        isCustomerStatement || isInventorySummaryRow ? statementSummaryFont : bodyFont,
                        Brushes.Black,
                        cell);
                }

                y += rowHeight;
                rowIndex++;
            }

            // HasMorePages is cleared only when every row has been drawn. A break above leaves it
            // true, so PrintPage is called again for the rest.
            if (rowIndex >= data.Rows.Count)
            {
                e.HasMorePages = false;
            }

            // The page number sits in the bottom margin, 10 units below MarginBounds and 70 units
            // in from the right edge.
            g.DrawString($"Page {pageNumber}", bodyFont, Brushes.Black, bounds.Right - 70, bounds.Bottom + 10);
        };

        // After the PDF printer is chosen, the page settings are assigned again so the PDF job
        // uses the same A4 size, orientation and margins as the preview.
        if (exportPdf)
        {
            pd.PrinterSettings.PrinterName = "Microsoft Print to PDF";
            pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            pd.DefaultPageSettings.Landscape = landscape;
            pd.DefaultPageSettings.Margins = new Margins(50, 50, 50, 50);

            if (!pd.PrinterSettings.IsValid)
            {
                throw new InvalidOperationException(
                    "Microsoft Print to PDF is not available.");
            }

            using var dialog = new SaveFileDialog
            {
                Title = "Export Report to PDF",
                Filter = "PDF Files (*.pdf)|*.pdf",
                FileName = $"Daily_Sales_Report_{DateTime.Now:yyyyMMdd_HHmmss}.pdf",
                DefaultExt = "pdf",
                AddExtension = true
            };

            // If the dialog is cancelled, nothing is printed, and the method still returns without
            // showing a preview.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // PrintToFile with PrintFileName sends the PDF printer's output to the chosen
                // path.
                pd.PrinterSettings.PrintToFile = true;
                pd.PrinterSettings.PrintFileName = dialog.FileName;
                pd.Print();

                MessageBox.Show(
                    "Report exported successfully.",
                    "PDF Export",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            return;
        }

        // Preview path: the dialog renders the document through the same BeginPrint and PrintPage
        // handlers.
        using var preview = new PrintPreviewDialog
        {
            Document = pd,
            Width = 1100,
            Height = 800
        };

        preview.ShowDialog();
    }
}
