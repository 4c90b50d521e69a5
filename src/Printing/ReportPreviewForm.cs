/*
 * Shows one report in a maximized window: a read-only grid over a private copy of the report rows,
 * a header with the business name and title, a period line, an optional two-column sales and
 * payment summary, and buttons that pass the same data to ReportPrintHelper for printing or PDF
 * export. The constructor copies the tables and then calls BuildReportWindow, which styles the
 * grid, attaches title-specific row highlighting, fills or hides the summary through
 * BuildFinancialSummary, and finally adds the docked controls. The exact report title decides the
 * behavior: the period wording, which rows are highlighted and whether the summary panel appears.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using DalleTra.Data;

namespace DalleTra.Printing
{
    public class ReportPreviewForm : Form
    {
        /// <summary>
        /// Private copy of the rows passed in; it feeds the grid, the discount total and both print
        /// paths.
        /// </summary>
        private readonly DataTable reportData;
        private readonly string reportTitle;

        /// <summary>
        /// Optional single-row totals table read by BuildFinancialSummary; null when the caller
        /// supplies none.
        /// </summary>
        private readonly DataTable salesSummary;
        /// <summary>
        /// Optional per-payment-method rows, summed into the cash and mobile money figures; null
        /// when absent.
        /// </summary>
        private readonly DataTable paymentBreakdown;
        private readonly DateTime fromDate;
        private readonly DateTime toDate;

        private readonly DataGridView dgvReport = new DataGridView();
        /// <summary>
        /// Holds the summary TableLayoutPanel; it is hidden for the report titles that carry no
        /// sales summary.
        /// </summary>
        private readonly Panel pnlSummary = new Panel
        {
            Dock = DockStyle.Top,
            Height = 190,
            BackColor = Color.White,
            Padding = new Padding(20, 10, 20, 10)
        };
        private readonly Button btnPrint = new Button();
        private readonly Button btnExportPdf = new Button();
        private readonly Button btnClose = new Button();

        public ReportPreviewForm(
            string title,
            DateTime from,
            DateTime to,
            DataTable data,
            DataTable summary = null,
            DataTable payments = null)
        {
            // Runs first so that the icon and designer defaults are set before BuildReportWindow
            // replaces the text and window state.
            InitializeComponent();

            reportTitle = title;
            fromDate = from;
            toDate = to;

            // Data is required, because Copy is called on it directly, while the summary and
            // payments tables may be null. Copying means later changes to the caller's tables do
            // not reach this preview or its printouts.
            reportData = data.Copy();
            salesSummary = summary?.Copy();
            paymentBreakdown = payments?.Copy();

            BuildReportWindow();
        }

        private void BuildReportWindow()
        {
            // The business name is shown upper-cased on the first header line, with the report
            // title below it.
            string businessName = DatabaseHelper.GetSetting("BusinessName", "DalleTra");

            Text = reportTitle;
            WindowState = FormWindowState.Maximized;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.WhiteSmoke;

            Label lblHeader = new Label
            {
                Text = businessName.ToUpperInvariant() +
                       "\n" +
                       reportTitle,
                Font = new Font("Segoe UI", 16F, FontStyle.Bold),
                Height = 85,
                Dock = DockStyle.Top,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.White
            };

            // Only the inventory valuation report is treated as a point-in-time snapshot, so it
            // shows just the end date. For example, a to date of 31 March gives "As at: 31/03/…"
            // instead of a from–to range.
            bool isSnapshotReport =
                reportTitle.Equals(
                    "INVENTORY VALUATION REPORT",
                    StringComparison.OrdinalIgnoreCase);

            string periodText = isSnapshotReport
                ? $"As at: {toDate:dd/MM/yyyy}"
                : $"Report Period: {fromDate:dd/MM/yyyy} - {toDate:dd/MM/yyyy}";

            // The period text is followed by the local time at which the window was built, not the
            // time of the data.
            Label lblPeriod = new Label
            {
                Text = periodText + $"     Generated: {DateTime.Now:dd/MM/yyyy HH:mm}",
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                Height = 50,
                Dock = DockStyle.Top,
                TextAlign = ContentAlignment.BottomLeft,
                Padding = new Padding(20, 0, 0, 0),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            dgvReport.Dock = DockStyle.Fill;
            dgvReport.ReadOnly = true;
            dgvReport.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvReport.MultiSelect = false;
            dgvReport.AllowUserToAddRows = false;
            dgvReport.AllowUserToDeleteRows = false;
            dgvReport.RowHeadersVisible = false;
            dgvReport.BackgroundColor = Color.White;
            // Fill mode shares the grid width among all columns, so wide reports shrink columns
            // rather than scroll sideways.
            dgvReport.AutoSizeColumnsMode =
                DataGridViewAutoSizeColumnsMode.Fill;

            dgvReport.EnableHeadersVisualStyles = false;
            dgvReport.ColumnHeadersDefaultCellStyle.BackColor =
                Color.FromArgb(235, 240, 245);

            dgvReport.ColumnHeadersDefaultCellStyle.Font =
                new Font("Segoe UI", 9F, FontStyle.Bold);

            dgvReport.AlternatingRowsDefaultCellStyle.BackColor =
                Color.FromArgb(248, 248, 248);

            // Binding after the styling means the generated columns pick up the header and
            // alternating-row styles.
            dgvReport.DataSource = reportData;

            // Both inventory reports mark their section and total rows by the text in the
            // "Inventory Item" column. The grid must therefore contain a column with that name, or
            // the cell lookup in the handler fails.
            if (reportTitle.Equals(
                    "INVENTORY VALUATION REPORT",
                    StringComparison.OrdinalIgnoreCase)
                ||
                reportTitle.Equals(
                    "PURCHASES ANALYSIS REPORT",
                    StringComparison.OrdinalIgnoreCase))
            {
                dgvReport.CellFormatting +=
    (sender, e) =>
    {
        // A row index of -1 is the column header row, which is left with its header style.
        if (e.RowIndex < 0)
            return;

        // The row's label is read once per formatted cell. An empty value matches none of the
        // labels below, so ordinary item rows keep the default style.
        string itemName =
            Convert.ToString(
                dgvReport.Rows[e.RowIndex]
                    .Cells["Inventory Item"].Value)
            ?? "";

        // The comparisons are exact and case-sensitive, unlike the title checks. Summary heading
        // rows get bold dark-blue text on a light blue background.
        if (itemName == "INVENTORY VALUATION SUMMARY" ||
    itemName == "PURCHASES ANALYSIS SUMMARY")
        {
            e.CellStyle.Font =
                new Font("Segoe UI",
                         9F,
                         FontStyle.Bold);

            e.CellStyle.BackColor =
                Color.FromArgb(
                    220,
                    235,
                    250);

            e.CellStyle.ForeColor =
                Color.FromArgb(
                    20,
                    60,
                    110);
        }
        else if (itemName == "TOTAL INVENTORY VALUE" ||
         itemName == "TOTAL PURCHASES COST")
        {
            e.CellStyle.Font =
                new Font(
                    "Segoe UI",
                    9F,
                    FontStyle.Bold);

            e.CellStyle.BackColor =
                Color.FromArgb(220, 245, 225);

            e.CellStyle.ForeColor =
                Color.FromArgb(20, 100, 40);
        }
        else if (itemName ==
                     "Total Inventory Items" ||
                 itemName ==
                     "Items With Stock" ||
                 itemName ==
                     "Items Out of Stock" ||
                 itemName ==
                     "Total Inventory Items Purchased" ||
                 itemName ==
                     "Total Quantity Purchased")
        {
            e.CellStyle.Font =
                new Font(
                    "Segoe UI",
                    9F,
                    FontStyle.Bold);

            e.CellStyle.BackColor =
                Color.FromArgb(
                    245,
                    248,
                    252);
        }
    };
            }

            // Customer statements are matched by title prefix, since the customer's name follows
            // the dash. Their summary lines are found through the "Description" column, which must
            // exist in the grid.
            if (reportTitle.StartsWith(
    "CUSTOMER STATEMENT - ",
    StringComparison.OrdinalIgnoreCase))
            {
                dgvReport.CellFormatting +=
                    (sender, e) =>
                    {
                        if (e.RowIndex < 0)
                            return;

                        string description =
                            Convert.ToString(
                                dgvReport.Rows[e.RowIndex]
                                    .Cells["Description"]
                                    .Value)
                            ?? "";

                        // Only the four balance and total lines are emphasised; each transaction
                        // row keeps the alternating style.
                        if (description == "OPENING BALANCE" ||
    description == "TOTAL CREDIT SALES" ||
    description == "TOTAL PAYMENTS RECEIVED" ||
    description == "CLOSING BALANCE")
                        {
                            e.CellStyle.Font =
                                new Font(
                                    "Segoe UI",
                                    9F,
                                    FontStyle.Bold);

                            e.CellStyle.BackColor =
                                Color.FromArgb(
                                    230,
                                    240,
                                    250);
                        }
                    };
            }

            // Runs before pnlSummary is added to the form, so the panel is already filled or
            // hidden when it is docked.
            BuildFinancialSummary();

            Panel buttonsPanel = new Panel
            {
                Height = 70,
                Dock = DockStyle.Bottom,
                BackColor = Color.WhiteSmoke
            };

            btnPrint.Text = "Print";
            btnPrint.Size = new Size(140, 38);

            btnExportPdf.Text = "Export PDF";
            btnExportPdf.Size = new Size(140, 38);

            btnClose.Text = "Close";
            btnClose.Size = new Size(140, 38);

            btnPrint.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            btnExportPdf.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            btnClose.Font = new Font("Segoe UI", 10F, FontStyle.Bold);

            btnPrint.Cursor = Cursors.Hand;
            btnExportPdf.Cursor = Cursors.Hand;
            btnClose.Cursor = Cursors.Hand;

            buttonsPanel.Controls.Add(btnPrint);
            buttonsPanel.Controls.Add(btnExportPdf);
            buttonsPanel.Controls.Add(btnClose);

            // The buttons are positioned only in this handler and are right-aligned at 150-pixel
            // steps. For a panel width of 1000, Close goes to x 845, Export PDF to 695 and Print
            // to 545.
            buttonsPanel.Resize += (sender, e) =>
            {
                btnClose.Location =
                    new Point(buttonsPanel.Width - 155, 15);

                btnExportPdf.Location =
                    new Point(buttonsPanel.Width - 305, 15);

                btnPrint.Location =
                    new Point(buttonsPanel.Width - 455, 15);
            };

            btnClose.Click +=
                (sender, e) => Close();

            btnPrint.Click +=
                BtnPrint_Click;

            btnExportPdf.Click +=
                BtnExportPdf_Click;

            // Docked controls are laid out in reverse of the order they are added. The grid is
            // added first, so it fills only the space left once the header, period line, summary
            // panel and button bar have been placed, and the header, added last, sits at the very
            // top.
            Controls.Add(dgvReport);
            Controls.Add(buttonsPanel);
            Controls.Add(pnlSummary);
            Controls.Add(lblPeriod);
            Controls.Add(lblHeader);
        }

        /// <summary>
        /// Hides the panel for titles that have no sales summary. For any other title it adds up
        /// the payment rows by method, reads the totals row, sums the Discount column of the report
        /// rows and lays out ten labels in a grid of five rows by two columns.
        /// </summary>
        private void BuildFinancialSummary()
        {
            if (reportTitle
                .StartsWith(
                    "CUSTOMER STATEMENT - ",
                    StringComparison.OrdinalIgnoreCase))
            {
                pnlSummary.Visible = false;
                return;
            }

            // Profit, expense, inventory and purchase reports each carry their own totals in the
            // grid rows, so the sales summary panel is suppressed for them.
            if (
                reportTitle.Equals(
                    "PROFIT & LOSS REPORT",
                    StringComparison.OrdinalIgnoreCase)
                ||
                reportTitle.Equals(
                    "PRODUCT GROSS PROFIT REPORT",
                    StringComparison.OrdinalIgnoreCase)
                ||
                reportTitle.Equals(
                    "EXPENSE SUMMARY REPORT",
                    StringComparison.OrdinalIgnoreCase)

                ||
                reportTitle.Equals(
                    "INVENTORY VALUATION REPORT",
                    StringComparison.OrdinalIgnoreCase)

                ||
                reportTitle.Equals(
                    "PURCHASES ANALYSIS REPORT",
                    StringComparison.OrdinalIgnoreCase)

                ||
                reportTitle.Equals(
                    "INVENTORY USAGE SUMMARY REPORT",
                    StringComparison.OrdinalIgnoreCase)
                ||
                reportTitle.Equals(
                    "DAILY INVENTORY USAGE REPORT",
                    StringComparison.OrdinalIgnoreCase))
            {
                pnlSummary.Visible = false;
                return;
            }

            // Methods other than Cash and Mobile Money are read but not added to either total. The
            // method text is trimmed and compared without regard to case, so " cash " counts as
            // Cash.
            decimal cashSales = 0;
            decimal mobileSales = 0;

            if (paymentBreakdown != null)
            {
                foreach (DataRow row in paymentBreakdown.Rows)
                {
                    string method =
                        Convert.ToString(
                            row["PaymentMethod"])?.Trim() ?? "";

                    // Convert.ToDecimal fails on a DBNull value, so every payment row needs a
                    // SalesRevenue value.
                    decimal sales =
                        Convert.ToDecimal(
                            row["SalesRevenue"]);

                    if (method.Equals(
                            "Cash",
                            StringComparison.OrdinalIgnoreCase))
                    {
                        cashSales += sales;
                    }
                    else if (method.Equals(
                                 "Mobile Money",
                                 StringComparison.OrdinalIgnoreCase))
                    {
                        mobileSales += sales;
                    }
                }
            }

            decimal netSales = 0;
            decimal discounts = 0;
            decimal creditSales = 0;
            decimal laterRepayments = 0;
            int saleCount = 0;

            // Only the first row of the summary table is read. When the table is missing or empty,
            // net sales, transactions, credit sales and repayments all stay zero.
            if (salesSummary != null &&
                salesSummary.Rows.Count > 0)
            {
                DataRow row =
                    salesSummary.Rows[0];

                netSales =
                    Convert.ToDecimal(
                        row["SalesRevenue"]);

                saleCount =
                    Convert.ToInt32(
                        row["SaleCount"]);

                creditSales =
                    Convert.ToDecimal(
                        row["CreditSales"]);

                laterRepayments =
                    Convert.ToDecimal(
                        row["LaterCreditPayments"]);
            }

            // Every report that reaches this point must have a Discount column with non-null
            // values in each row, because each row's value is converted and added.
            foreach (DataRow row in reportData.Rows)
            {
                discounts +=
                    Convert.ToDecimal(
                        row["Discount"]);
            }

            // Net revenue plus the discounts gives the pre-discount figure. For example, net
            // 9,500.00 with discounts of 500.00 shows gross 10,000.00.
            decimal grossSales =
                netSales + discounts;

            // Clearing first means a repeat call would not stack a second layout in the panel.
            pnlSummary.Controls.Clear();

            TableLayoutPanel layout =
                new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    ColumnCount = 2,
                    RowCount = 5,
                    BackColor = Color.White
                };

            layout.ColumnStyles.Add(
                new ColumnStyle(
                    SizeType.Percent,
                    50F));

            layout.ColumnStyles.Add(
                new ColumnStyle(
                    SizeType.Percent,
                    50F));

            // Five rows of 20 percent each split the 190-pixel panel, less its padding, evenly
            // between the heading row and four figure rows.
            for (int i = 0; i < 5; i++)
            {
                layout.RowStyles.Add(
                    new RowStyle(
                        SizeType.Percent,
                        20F));
            }

            AddLabel(
                "SALES SUMMARY",
                0,
                0,
                true);

            // A label shows a doubled ampersand as a single "&" instead of treating it as a
            // mnemonic marker.
            AddLabel(
                "PAYMENT && CREDIT SUMMARY",
                1,
                0,
                true);

            AddLabel(
                $"Gross Sales: {grossSales:N2}",
                0,
                1);

            AddLabel(
                $"Cash Sales: {cashSales:N2}",
                1,
                1);

            AddLabel(
                $"Discounts: {discounts:N2}",
                0,
                2);

            AddLabel(
                $"Mobile Money Sales: {mobileSales:N2}",
                1,
                2);

            AddLabel(
                $"Net Sales: {netSales:N2}",
                0,
                3,
                true);

            AddLabel(
                $"Credit Sales: {creditSales:N2}",
                1,
                3);

            // The transaction count is an integer, so it uses N0 to show group separators without
            // decimals.
            AddLabel(
                $"Transactions: {saleCount:N0}",
                0,
                4);

            AddLabel(
                $"Credit Repayments: {laterRepayments:N2}",
                1,
                4);

            pnlSummary.Controls.Add(layout);

            // The local function captures the layout declared above, so it can be called before
            // its declaration. Each call creates one left-aligned label in the given column and
            // row.
            void AddLabel(
    string text,
    int column,
    int row,
    bool bold = false)
            {
                Label lbl = new Label
                {
                    Text = text,
                    Dock = DockStyle.Fill,
                    TextAlign =
                        ContentAlignment.MiddleLeft,
                    Font = new Font(
                        "Segoe UI",
                        10F,
                        bold
                            ? FontStyle.Bold
                            : FontStyle.Regular),
                    ForeColor =
                        Color.FromArgb(40, 40, 40)
                };

                layout.Controls.Add(
                    lbl,
                    column,
                    row);
            }
        }

        /// <summary>
        /// Print and export make the same ReportPrintHelper call with the same data and differ only
        /// in the final argument. Any exception is shown to the user and not rethrown, so the
        /// preview stays open.
        /// </summary>
        private void BtnPrint_Click(
            object sender,
            EventArgs e)
        {
            try
            {
                ReportPrintHelper.PreviewReport(
                    reportTitle,
                    fromDate,
                    toDate,
                    reportData,
                    true,
                    salesSummary,
                    paymentBreakdown,
                    false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to print the report.\n\n" +
                    ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Export failures are reported under a separate "PDF Export" caption, so they can be told
        /// apart from print failures.
        /// </summary>
        private void BtnExportPdf_Click(
            object sender,
            EventArgs e)
        {
            try
            {
                ReportPrintHelper.PreviewReport(
                    reportTitle,
                    fromDate,
                    toDate,
                    reportData,
                    true,
                    salesSummary,
                    paymentBreakdown,
                    true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to export PDF.\n\n" +
                    ex.Message,
                    "PDF Export",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Only the designer container is released here; the base Form disposal handles the child
        /// controls added in BuildReportWindow.
        /// </summary>
        protected override void Dispose(
            bool disposing)
        {
            if (disposing &&
                components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Provides the form icon from resources and the designer's default size, which the
        /// maximized state set later overrides.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(
                    typeof(ReportPreviewForm));

            SuspendLayout();

            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "ReportPreviewForm";
            Text = "ReportPreviewForm";

            ResumeLayout(false);
        }
    }
}
