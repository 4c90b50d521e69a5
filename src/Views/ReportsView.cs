/*
 * Builds the reports screen as a tabbed user control and fills each tab from DatabaseHelper
 * queries. Administrators get every report tab, loaded once during construction; other users keep
 * only the daily reconciliation tab. On top of the designer layout, the constructor adds an Other
 * Income row to the Profit & Loss page and builds an Inventory Usage tab, whose grids fill only
 * when Generate Report is clicked and print through a preview form from the loaded tables. The tab
 * strip is owner-drawn, and RefreshReportsGlobal reloads whichever tab is selected.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra.Views
{
    public partial class ReportsView : UserControl
    {
        /// <summary>
        /// Controls of the Inventory Usage tab, built in code by InitializeInventoryUsageTab; null!
        /// only silences the nullable warning until the constructor assigns them.
        /// </summary>
        private DateTimePicker _dtpInventoryUsageFrom = null!;
        private DateTimePicker _dtpInventoryUsageTo = null!;
        private DataGridView _dgvInventoryUsageSummary = null!;
        private DataGridView _dgvInventoryUsageDaily = null!;
        private Label _lblInventoryUsageStatus = null!;

        private bool hasEnteredActualCashCount;
        private bool isLoadingOpeningCash;
        private bool openingCashHasSavedRecord;
        private decimal savedOpeningCash;
        private bool isLoadingOpeningNonCash;
        private bool openingNonCashHasSavedRecord;
        private decimal savedOpeningNonCash;
        /// <summary>
        /// Set in the constructor to the reconciliation picker's date part, just before the first
        /// reconciliation load.
        /// </summary>
        private DateTime loadedReconciliationDate;
        private bool isRestoringReconciliationDate;

        private System.ComponentModel.IContainer components;
        private TabControl tabReports;
        private TabPage tabProfitability;
        private TabPage tabInventoryValuation;
        private Label lblProfitLossHeading;
        private Label label6;
        private DateTimePicker dtpReportFrom;
        private Label label7;
        private DateTimePicker dtpReportTo;
        private Button btnGenerateReport;
        private Label label1;
        private Label lblSalesRevenue;
        private Label label2;
        private Label lblCostOfGoodsSold;
        private Panel panel1;
        private Label label3;
        private Label lblGrossProfit;
        private Label label4;
        private Label lblOperatingExpenses;
        private Panel panel2;
        private Label label5;
        private Label lblNetProfit;
        private Panel panel3;
        private DataGridView dgvInventoryValuation;
        private Label lblInventoryValuationAsAt;
        private Label lblInventoryValuationHeading;
        private TabPage tabSalesAnalysis;
        private Label label8;
        private Button btnGenerateSalesAnalysis;
        private Label lblSalesAnalysisHeading;
        private Label label9;
        private DateTimePicker dtpSalesFrom;
        private Label label10;
        private DateTimePicker dtpSalesTo;
        private Label lblPaymentMethodHeading;
        private Label lblAnalysisSaleCount;
        private Label lblAnalysisAverageSale;
        private Label lblAnalysisSalesRevenue;
        private Label label12;
        private Label label11;
        private Label lblSalesTransactionsHeading;
        private TabPage tabPurchasesAnalysis;
        private Label lblPurchaseCount;
        private Label lblTotalPurchases;
        private Label label17;
        private Label label18;
        private Button btnGeneratePurchases;
        private Label label13;
        private DateTimePicker dtpPurchasesFrom;
        private Label label14;
        private DateTimePicker dtpPurchasesTo;
        private Label lblPurchasesHeading;
        private Label lblPurchasesByItemHeading;
        private Label lblPurchaseHistoryHeading;
        private Label label15;
        private Label lblAnalysisInitialCreditPayments;
        private Label label20;
        private Label lblAnalysisCreditSales;
        private Label label19;
        private Label lblAnalysisOutstandingCredit;
        private Label label22;
        private Label lblAnalysisLaterCreditPayments;
        private Label label21;
        private TabPage tabDailyReconciliation;
        private Label label16;
        private Label label23;
        private Button btnGenerateReconciliation;
        private DateTimePicker dtpReconciliationDate;
        private GroupBox grpReconciliationSales;
        private Label lblReconciliationSaleCount;
        private Label lblReconciliationSaleCountTitle;
        private Label lblReconciliationTotalSales;
        private Label lblReconciliationTotalSalesTitle;
        private GroupBox grpReconciliationReceived;
        private Label lblReconciliationCash;
        private Label lblReconciliationCashTitle;
        private Label lblReconciliationMobileMoney;
        private Label lblReconciliationMobileMoneyTitle;
        private Label lblReconciliationTotalReceived;
        private Label lblReconciliationTotalReceivedTitle;
        private Label lblReconciliationOther;
        private Label lblReconciliationOtherTitle;
        private Label lblReconciliationBankTransfer;
        private Label lblReconciliationBankTransferTitle;
        private Label lblReconciliationCard;
        private Label lblReconciliationCardTitle;
        private GroupBox grpReconciliationCredit;
        private Label lblReconciliationNewOutstanding;
        private Label lblReconciliationNewOutstandingTitle;
        private Label lblReconciliationRepayments;
        private Label lblReconciliationRepaymentsTitle;
        private Label lblReconciliationNewCreditSales;
        private Label lblReconciliationNewCreditSalesTitle;
        private Label lblReconciliationInitialCredit;
        private Label lblReconciliationInitialCreditTitle;
        private GroupBox grpReconciliationCashPosition;
        private Label lblReconciliationOpeningCashTitle;
        private Label lblReconciliationExpectedCash;
        private Label lblReconciliationExpectedCashTitle;
        private Label lblReconciliationCashReceived;
        private Label lblReconciliationCashReceivedTitle;
        private Label lblReconciliationCashExpenses;
        private Label lblReconciliationCashExpensesTitle;
        private NumericUpDown nudReconciliationOpeningCash;
        private Button btnSaveOpeningCash;
        private Label lblOpeningCashSaveStatus;
        private GroupBox grpCashCountingCalculator;
        private Panel pnlExpectedCashDisplay;
        private Label lblCalculatorExpectedTitle;
        private Label lblCalculatorExpectedAmount;
        private NumericUpDown nudActualCashCounted;
        private Label lblCalculatorActualTitle;
        private Panel pnlCashDifferenceDisplay;
        private Label lblCashDifference;
        private Label lblCalculatorDifferenceTitle;
        private Button btnClearCashCount;
        private Label lblCashDifferenceStatus;
        private GroupBox grpNonCashPosition;
        private Label lblNonCashSaveStatus;
        private Button btnSaveOpeningNonCash;
        private NumericUpDown nudReconciliationOpeningNonCash;
        private Label label25;
        private Label lblReconciliationExpectedNonCash;
        private Label label27;
        private Label lblReconciliationNonCashReceived;
        private Label label29;
        private Label lblReconciliationNonCashExpenses;
        private Label label31;
        private Panel panel5;
        private Panel panel4;
        private Label lblProductProfitHeading;
        private DataGridView dgvProductProfit;
        private Label lblExpenseSummaryHeading;
        private DataGridView dgvExpenseSummary;
        private Panel panel6;
        private DataGridView dgvSalesByPaymentMethod;
        private Panel panel7;
        private DataGridView dgvSalesTransactions;
        private Panel panel8;
        private DataGridView dgvPurchasesByItem;
        private Panel panel9;
        private DataGridView dgvPurchaseHistory;
        private Button btnPrintDailySales;
        private Button btnViewProfitLoss;
        private Button btnViewProductProfit;
        private Button btnViewExpenseSummary;
        private Button btnViewInventoryValuation;
        private Button btnViewPurchasesAnalysis;

        /// <summary>
        /// The reconciliation branch comes before the admin check because it is the one tab
        /// non-admin users keep. There is no branch for the Inventory Usage tab, so it is refreshed
        /// only by its own Generate Report button.
        /// </summary>
        public void RefreshReportsGlobal()
        {
            if (tabReports.SelectedTab == tabDailyReconciliation)
            {
                // When ConfirmBeforeLeavingReports returns false, nothing is reloaded and the
                // figures already on screen stay as they are.
                if (!ConfirmBeforeLeavingReports())
                {
                    return;
                }

                // Same order as in the constructor: both saved opening amounts are loaded before
                // the reconciliation figures are built.
                LoadSavedOpeningCash();
                LoadSavedOpeningNonCash();
                LoadDailyReconciliation();
                return;
            }

            if (!UserSession.IsAdmin)
                return;

            // Refresh whichever report tab is currently open
            if (tabReports.SelectedTab == tabProfitability)
            {
                LoadProfitAndLoss();
                LoadProductGrossProfit();
                LoadExpenseSummary();
            }
            else if (tabReports.SelectedTab == tabInventoryValuation)
            {
                LoadInventoryValuation();
            }
            else if (tabReports.SelectedTab == tabSalesAnalysis)
            {
                LoadSalesAnalysis();
                LoadSalesTransactions();
            }
            else if (tabReports.SelectedTab == tabPurchasesAnalysis)
            {
                LoadPurchasesAnalysis();
                LoadPurchaseHistory();
            }
        }
        /// <summary>
        /// Kept as a field, unlike its caption, so the amount can be updated after construction; it
        /// starts at "0.00".
        /// </summary>
        private readonly Label _otherIncomeAmount = new();

        public ReportsView()
        {
            InitializeComponent();

            // Give the Other Income row its own visual space on the
            // existing Profit & Loss page. Existing Sales, COGS,
            // Expenses and Net Profit controls stay exactly where
            // the designer placed them.
            panel2.Top = 337;
            // Net Profit's separator, amount and lower panel move down to make room for the Other
            // Income row inserted above them; the amount sits 6 px below panel2 and panel3 32 px
            // below the amount.
            lblNetProfit.Top = 343;
            panel3.Top = 375;

            // The caption copies label4's font and sits 28 px below it, so the new row lines up
            // under the Operating Expenses caption.
            var lblOtherIncomeCaption = new Label
            {
                Name = "lblOtherIncomeCaption",
                AutoSize = true,
                Text = "Other Income",
                Font = label4.Font,
                Location = new Point(label4.Left, label4.Top + 28)
            };

            // The amount copies the Operating Expenses amount's font, size and right alignment and
            // sits 29 px below it, so the figures form one right-aligned column.
            _otherIncomeAmount.Name = "lblOtherIncomeAmount";
            _otherIncomeAmount.Font = lblOperatingExpenses.Font;
            _otherIncomeAmount.Location = new Point(
                lblOperatingExpenses.Left,
                lblOperatingExpenses.Top + 29);
            _otherIncomeAmount.Size = lblOperatingExpenses.Size;
            _otherIncomeAmount.TextAlign = ContentAlignment.MiddleRight;
            _otherIncomeAmount.Text = "0.00";

            tabProfitability.Controls.Add(lblOtherIncomeCaption);
            tabProfitability.Controls.Add(_otherIncomeAmount);
            btnPrintDailySales.Click += btnPrintDailySales_Click;

            // OwnerDrawFixed hands all tab painting to TabReports_DrawItem; without it the
            // DrawItem handler is never called.
            tabReports.DrawMode = TabDrawMode.OwnerDrawFixed;
            tabReports.DrawItem += TabReports_DrawItem;

            // Live update when cashier enters opening non-cash amount
            nudReconciliationOpeningNonCash.Controls[1].TextChanged += nudReconciliationOpeningNonCash_TextChanged;
            // Controls[1] of a NumericUpDown is its inner text box, whose TextChanged fires on
            // each keystroke, before the typed value is committed to Value.
            nudReconciliationOpeningCash.Controls[1].TextChanged += nudReconciliationOpeningCash_TextChanged;

            // Live update when cashier counts the actual cash in the drawer
            nudActualCashCounted.Controls[1].TextChanged += nudActualCashCounted_TextChanged;

            // Default report dates
            dtpReportFrom.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Profit & Loss defaults to the current month so far, from day 1 of this month through
            // today.
            dtpReportTo.Value = DateTime.Today;

            dtpPurchasesFrom.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            dtpPurchasesTo.Value = DateTime.Today;

            // Runs before the admin check, so the tab is inserted for everyone and then removed
            // again by TabPages.Clear for non-admin users.
            InitializeInventoryUsageTab();

            if (UserSession.IsAdmin)
            {
                LoadProfitAndLoss();
                LoadProductGrossProfit();
                LoadExpenseSummary();
                LoadInventoryValuation();
                LoadSalesAnalysis();
                LoadSalesTransactions();
                LoadPurchasesAnalysis();
                LoadPurchaseHistory();
            }
            else
            {
                // Clearing removes every page, including the Inventory Usage tab just inserted;
                // only the daily reconciliation page is added back.
                tabReports.TabPages.Clear();
                tabReports.TabPages.Add(tabDailyReconciliation);
            }

            // Runs for every user, so the reconciliation tab always opens on today.
            dtpReconciliationDate.Value = DateTime.Today;

            // Records the picker's date part before the first load, so the remembered date matches
            // the date whose figures are shown.
            loadedReconciliationDate = dtpReconciliationDate.Value.Date;

            LoadSavedOpeningCash();
            LoadSavedOpeningNonCash();
            LoadDailyReconciliation();
        }

        /// <summary>
        /// Builds the Inventory Usage tab entirely in code: a top filter panel holds the date
        /// pickers, three action buttons and a status line, and a horizontal split below it shows
        /// the summary grid above the daily grid. The buttons are the only way data gets loaded or
        /// printed on this tab.
        /// </summary>
        private void InitializeInventoryUsageTab()
        {
            var page = new TabPage
            {
                Name = "tabInventoryUsage",
                Text = "Inventory Usage",
                Padding = new Padding(6),
                BackColor = Color.White
            };

            _dtpInventoryUsageFrom = new DateTimePicker
            {
                Format = DateTimePickerFormat.Short,
                Width = 125,
                Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1),
                Margin = new Padding(3, 4, 8, 0)
            };

            _dtpInventoryUsageTo = new DateTimePicker
            {
                Format = DateTimePickerFormat.Short,
                Width = 125,
                Value = DateTime.Today,
                Margin = new Padding(3, 4, 8, 0)
            };

            // FlowLayoutPanel wraps onto a second row when the window is narrow.
            var filterPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 102,
                Padding = new Padding(5),
                BackColor = Color.FromArgb(245, 248, 250)
            };

            // Pickers, captions and buttons are added left to right; with WrapContents on, they
            // flow onto a second row when the width runs out, and the panel's 102 px height leaves
            // room for two rows plus the 22 px status line.
            var actionRow = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = true,
                AutoScroll = true,
                Padding = new Padding(3),
                Margin = Padding.Empty
            };

            _lblInventoryUsageStatus = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 22,
                Text = "Choose a date range and click Generate Report.",
                ForeColor = Color.DimGray,
                Font = new Font("Segoe UI", 8.5f),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(5, 0, 0, 0)
            };

            var btnGenerate = CreateAdminButton("Generate Report", Color.DarkSlateGray, 125);
            var btnPrintSummary = CreateAdminButton("Print Summary", Color.RoyalBlue, 125);
            var btnPrintDaily = CreateAdminButton("Print Daily Details", Color.Teal, 150);

            // Print Summary passes false and Print Daily Details passes true; both print whatever
            // the grids currently hold, so Generate Report must be run first.
            btnGenerate.Click += (sender, e) => LoadInventoryUsageReports();
            btnPrintSummary.Click += (sender, e) => PrintInventoryUsageReport(false);
            btnPrintDaily.Click += (sender, e) => PrintInventoryUsageReport(true);

            actionRow.Controls.Add(CreateFilterCaption("From:", 42));
            actionRow.Controls.Add(_dtpInventoryUsageFrom);
            actionRow.Controls.Add(CreateFilterCaption("To:", 25));
            actionRow.Controls.Add(_dtpInventoryUsageTo);
            actionRow.Controls.Add(btnGenerate);
            actionRow.Controls.Add(btnPrintSummary);
            actionRow.Controls.Add(btnPrintDaily);

            // The fill-docked row is added before the bottom-docked status label, so the label
            // docks first and takes the bottom strip while the row fills what is left.
            filterPanel.Controls.Add(actionRow);
            filterPanel.Controls.Add(_lblInventoryUsageStatus);

            _dgvInventoryUsageSummary = CreateInventoryUsageGrid();
            _dgvInventoryUsageDaily = CreateInventoryUsageGrid();

            // Object initializers assign properties in the order written, so Size is set before
            // the 130 px minimums and the 330 px splitter distance, which might not fit the
            // container's small default size.
            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Horizontal,
                Size = new Size(1200, 700),
                SplitterWidth = 6,
                BorderStyle = BorderStyle.FixedSingle,
                Panel1MinSize = 130,
                Panel2MinSize = 130,
                SplitterDistance = 330
            };

            CreateSectionHeader(split.Panel1,
                "INVENTORY USAGE SUMMARY — SELECTED PERIOD",
                _dgvInventoryUsageSummary);

            CreateSectionHeader(split.Panel2,
                "DAILY INVENTORY USAGE DETAILS",
                _dgvInventoryUsageDaily);

            // Inserts at position 4, or at the end when fewer than four pages exist, because
            // Insert rejects an index past the page count; with five pages present it becomes the
            // fifth tab.
            tabReports.TabPages.Insert(Math.Min(4, tabReports.TabPages.Count), page);
            // The split is added before the top-docked filter panel, so the panel docks first
            // along the top and the split fills the space under it.
            page.Controls.Add(split);
            page.Controls.Add(filterPanel);
        }

        /// <summary>
        /// Each call returns a new read-only grid, so the summary and daily grids share one style
        /// without sharing an instance. EnableHeadersVisualStyles is off because otherwise the
        /// header BackColor set here is ignored.
        /// </summary>
        private static DataGridView CreateInventoryUsageGrid()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                RowHeadersVisible = false,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                EnableHeadersVisualStyles = false,
                Font = new Font("Segoe UI", 9f),
                ColumnHeadersDefaultCellStyle =
                {
                    BackColor = Color.FromArgb(235, 240, 245),
                    Font = new Font("Segoe UI", 9f, FontStyle.Bold)
                },
                AlternatingRowsDefaultCellStyle =
                {
                    BackColor = Color.FromArgb(248, 250, 252)
                }
            };
        }

        /// <summary>
        /// Loads both inventory usage tables for the chosen dates, adds two totals to each daily
        /// row, binds the grids and sums up the result on the status line. The grids are bound only
        /// after every row is computed, so any failure leaves the previously shown data in place
        /// and reports the error in a message box.
        /// </summary>
        private void LoadInventoryUsageReports()
        {
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                MessageBox.Show("Only administrators can access this report.", "Access Denied",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var fromDate = _dtpInventoryUsageFrom.Value.Date;
            var toDate = _dtpInventoryUsageTo.Value.Date;

            // An equal From and To date is allowed and reports a single day.
            if (fromDate > toDate)
            {
                MessageBox.Show("The From date cannot be later than the To date.", "DalleTra",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                var summary = DatabaseHelper.GetInventoryUsageSummaryReport(fromDate, toDate);
                var daily = DatabaseHelper.GetDailyInventoryUsageReport(fromDate, toDate);

                // The totals columns are added only when the query did not already return them, so
                // a table that carries them is not given duplicates.
                if (!daily.Columns.Contains("TotalUsed"))
                {
                    daily.Columns.Add("TotalUsed", typeof(decimal));
                }

                if (!daily.Columns.Contains("TotalWastage"))
                {
                    daily.Columns.Add("TotalWastage", typeof(decimal));
                }

                // Total Used is sales usage plus internal use and Total Wastage is damaged plus
                // lost; other reductions count toward neither. For example, 4 sold and 1 used
                // internally give 5 used, and 2 damaged with 0.5 lost give 2.5 wastage.
                foreach (DataRow dailyRow in daily.Rows)
                {
                    // Convert.ToDecimal throws on a DBNull value, so a null quantity in any of
                    // these four columns aborts the whole load through the catch below.
                    decimal salesUsage = Convert.ToDecimal(dailyRow["SalesUsage"]);
                    decimal internalUse = Convert.ToDecimal(dailyRow["InternalUse"]);
                    decimal damaged = Convert.ToDecimal(dailyRow["DamagedStock"]);
                    decimal lost = Convert.ToDecimal(dailyRow["LostStock"]);

                    dailyRow["TotalUsed"] = salesUsage + internalUse;
                    dailyRow["TotalWastage"] = damaged + lost;
                }

                _dgvInventoryUsageSummary.DataSource = summary;
                _dgvInventoryUsageDaily.DataSource = daily;

                // Columns are generated when DataSource is assigned, so formatting has to run
                // after binding.
                ConfigureInventoryUsageGrid(_dgvInventoryUsageSummary);
                ConfigureInventoryUsageGrid(_dgvInventoryUsageDaily);

                _lblInventoryUsageStatus.Text =
                    $"Period: {fromDate:dd/MM/yyyy} - {toDate:dd/MM/yyyy}    |    Inventory items: {summary.Rows.Count:N0}    |    Daily item records: {daily.Rows.Count:N0}";

                // The row count comes from the daily table, so a period with no usage still lists
                // the inventory items in the summary.
                if (daily.Rows.Count == 0)
                {
                    _lblInventoryUsageStatus.Text += "    |    No usage or wastage recorded in this period.";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The Inventory Usage report could not be generated.\n\n" + ex.Message,
                    "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Renames and sizes known columns by name; the final check then formats every column other
        /// than the ID, item, unit and date columns as a right-aligned two-decimal number,
        /// including columns the switch does not list. Example: 1234.5 shows as 1,234.50 under the
        /// current culture.
        /// </summary>
        private static void ConfigureInventoryUsageGrid(DataGridView grid)
        {
            // Returns early for a grid that has no columns yet.
            if (grid.Columns.Count == 0)
            {
                return;
            }

            foreach (DataGridViewColumn column in grid.Columns)
            {
                switch (column.Name)
                {
                    case "InventoryItemId":
                        column.Visible = false;
                        break;

                    case "UsageDate":
                        column.HeaderText = "Date";
                        column.DefaultCellStyle.Format = "dd/MM/yyyy";
                        column.MinimumWidth = 95;
                        column.FillWeight = 90;
                        break;

                    case "InventoryItem":
                        column.HeaderText = "Inventory Item";
                        column.MinimumWidth = 150;
                        column.FillWeight = 170;
                        break;

                    case "Unit":
                        column.HeaderText = "Unit";
                        column.MinimumWidth = 75;
                        column.FillWeight = 75;
                        break;

                    case "SalesUsage":
                        column.HeaderText = "Sales Usage";
                        break;

                    case "InternalUse":
                        column.HeaderText = "Internal Use";
                        break;

                    case "DamagedStock":
                        column.HeaderText = "Damaged";
                        break;

                    case "LostStock":
                        column.HeaderText = "Lost";
                        break;

                    case "OtherReductions":
                        column.HeaderText = "Other Reductions";
                        break;

                    case "TotalUsed":
                        column.HeaderText = "Total Used";
                        column.DefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
                        break;

                    case "TotalWastage":
                        column.HeaderText = "Total Wastage";
                        break;
                }

                // This block runs after the switch, so for numeric columns its minimum width and
                // fill weight override nothing else and apply uniformly; the text and date columns
                // keep the sizes set above.
                if (column.Name is not "InventoryItemId" and not "InventoryItem" and not "Unit" and not "UsageDate")
                {
                    column.MinimumWidth = 90;
                    column.FillWeight = 100;
                    column.DefaultCellStyle.Format = "N2";
                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }
            }

            // Clears the row selection so no row is shown highlighted after binding.
            grid.ClearSelection();
        }

        /// <summary>
        /// Builds a plain text table from the data bound to the chosen grid and shows it in a modal
        /// print preview. Cells are preformatted strings, so dates read dd/MM/yyyy and quantities
        /// N2 whatever the preview does with the table.
        /// </summary>
        private void PrintInventoryUsageReport(bool daily)
        {
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                MessageBox.Show("Only administrators can access this report.", "Access Denied",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The as cast yields null when the grid was never bound, which the next check treats
            // the same as an empty table.
            var source = daily
                ? _dgvInventoryUsageDaily.DataSource as DataTable
                : _dgvInventoryUsageSummary.DataSource as DataTable;

            if (source == null || source.Rows.Count == 0)
            {
                MessageBox.Show(daily
                        ? "There are no daily inventory usage records to print."
                        : "There are no inventory items to include in the summary.",
                    "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The printed period comes from the pickers as they stand now, so it matches the rows
            // only if the dates are unchanged since Generate Report.
            var fromDate = _dtpInventoryUsageFrom.Value.Date;
            var toDate = _dtpInventoryUsageTo.Value.Date;

            // usageColumns and usageTitles are parallel arrays: the title at each position heads
            // the column read from the same position, so both must keep the same order and length.
            // The summary table is read through these names too, so it must already carry
            // TotalUsed and TotalWastage.
            string[] usageColumns =
            {
                "SalesUsage", "InternalUse", "DamagedStock", "LostStock",
                "OtherReductions", "TotalUsed", "TotalWastage"
            };

            string[] usageTitles =
            {
                "Sales Usage", "Internal Use", "Damaged Stock", "Lost Stock",
                "Other Reductions", "Total Used", "Total Wastage"
            };

            var reportTable = new DataTable();

            if (daily)
            {
                reportTable.Columns.Add("Date", typeof(string));
            }

            reportTable.Columns.Add("Inventory Item", typeof(string));
            reportTable.Columns.Add("Unit", typeof(string));

            foreach (string title in usageTitles)
            {
                reportTable.Columns.Add(title, typeof(string));
            }

            foreach (DataRow sourceRow in source.Rows)
            {
                // index walks the values array in the same order the columns were added: optional
                // Date, item, unit, then the seven usage values, ten slots for daily and nine for
                // the summary.
                var values = new object[reportTable.Columns.Count];
                int index = 0;

                if (daily)
                {
                    values[index++] = Convert.ToDateTime(sourceRow["UsageDate"]).ToString("dd/MM/yyyy");
                }

                // The ?? "" turns a null result into an empty cell.
                values[index++] = Convert.ToString(sourceRow["InventoryItem"]) ?? "";
                values[index++] = Convert.ToString(sourceRow["Unit"]) ?? "";

                for (int i = 0; i < usageColumns.Length; i++)
                {
                    decimal amount = Convert.ToDecimal(sourceRow[usageColumns[i]]);
                    values[index++] = amount.ToString("N2");
                }

                reportTable.Rows.Add(values);
            }

            // using disposes the preview once ShowDialog returns.
            using var preview = new DalleTra.Printing.ReportPreviewForm(
                daily ? "DAILY INVENTORY USAGE REPORT" : "INVENTORY USAGE SUMMARY REPORT",
                fromDate, toDate, reportTable, null, null);

            preview.ShowDialog(this);
        }

        /// <summary>
        /// Paints each tab in a colour picked by its position, cycling through five colours; index
        /// 6, for example, gives 6 % 5 = 1, SteelBlue. The selected tab is lightened by 25% and its
        /// caption drawn bold.
        /// </summary>
        private void TabReports_DrawItem(object sender, DrawItemEventArgs e)
        {
            Color[] tabColors =
            {
                Color.Teal,
                Color.SteelBlue,
                Color.DarkSlateBlue,
                Color.SeaGreen,
                Color.DarkSlateGray
            };

            int index = e.Index;
            // Indexes outside the current page range are skipped, since GetTabRect and TabPages
            // would throw for them.
            if (index < 0 || index >= tabReports.TabPages.Count)
            {
                return;
            }

            Rectangle bounds = tabReports.GetTabRect(index);
            bool isSelected = index == tabReports.SelectedIndex;

            Color backColor = tabColors[index % tabColors.Length];
            if (isSelected)
            {
                backColor = ControlPaint.Light(backColor, 0.25f);
            }

            using (var backBrush = new SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(backBrush, bounds);
            }

            using (var borderPen = new Pen(Color.White, 2f))
            {
                // The width and height are reduced by one because DrawRectangle covers one pixel
                // past the given size; this keeps the white border inside the tab's bounds.
                e.Graphics.DrawRectangle(borderPen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }

            TextRenderer.DrawText(
                e.Graphics,
                tabReports.TabPages[index].Text,
                new Font("Segoe UI", 9F, isSelected ? FontStyle.Bold : FontStyle.Regular),
                bounds,
                Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }

        /// <summary>
        /// Uses MainForm's flat button style at 32 px height, with an 8 px right margin that spaces
        /// buttons in the flow row. UseVisualStyleBackColor is turned off so the given colour is
        /// painted instead of the system button look.
        /// </summary>
        private static Button CreateAdminButton(string text, Color color, int width)
        {
            var button = MainForm.CreateFlatButton(text, color, new Size(width, 32), 9F);
            button.Margin = new Padding(3, 3, 8, 3);
            button.UseVisualStyleBackColor = false;
            return button;
        }

        /// <summary>
        /// Fixed-size bold caption, 28 px high with a 3 px top margin, so its text sits level with
        /// the pickers beside it in the flow row.
        /// </summary>
        private static Label CreateFilterCaption(string text, int width)
        {
            return new Label
            {
                Text = text,
                AutoSize = false,
                Size = new Size(width, 28),
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                Margin = new Padding(3, 3, 0, 0)
            };
        }

        /// <summary>
        /// The grid is added before its header: the control added last docks first, so the
        /// top-docked header takes the top strip and the fill-docked grid the rest below it.
        /// </summary>
        private static void CreateSectionHeader(Control parent, string title, DataGridView grid)
        {
            parent.Controls.Add(grid);
            parent.Controls.Add(new Label
            {
                Text = title,
                Dock = DockStyle.Top,
                Height = 28,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0),
                BackColor = Color.DarkSlateGray,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold)
            });
        }
    }
}
