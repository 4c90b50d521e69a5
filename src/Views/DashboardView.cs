/*
 * Loads the dashboard's figures, grids and pending-jobs counter from DatabaseHelper and shows them
 * in the controls built by InitializeComponent. The constructor builds a pending-jobs button with
 * a blinking bolt, relabels or rearranges the summary for the session's role, styles the three
 * grids and then calls RefreshDashboard. RefreshDashboard runs each loader in turn, and each
 * loader catches its own errors and reports them in a message box, so one failed query does not
 * stop the rest. Non-admin users see cash and credit figures in the same labels that admins see as
 * profit, expenses and inventory value.
 */
using DalleTra.Data;


namespace DalleTra.Views
{
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// Button added in code, not by the designer; it stays hidden until
        /// ConfigurePendingJobsShortcut turns it on, and its BackColor also signals the count state
        /// to the Paint handler.
        /// </summary>
        private readonly Button _pendingJobsShortcut = new();
        /// <summary>
        /// Set only by ConfigurePendingJobsShortcut; while it is false, RefreshPendingJobsCounter
        /// does no database query and leaves the button text as it is.
        /// </summary>
        private bool _pendingJobsAvailable;

        /// <summary>
        /// Reloads the currency label and then every panel; RefreshDashboard on its own does not
        /// re-read the currency setting, so callers that may have changed it should use this
        /// method.
        /// </summary>
        public void RefreshDashboardGlobal()
        {
            LoadCurrency();
            RefreshDashboard();
        }

        /// <summary>
        /// Raised when the pending-jobs button is clicked; the view does no navigation itself and
        /// leaves that to whoever subscribes.
        /// </summary>
        public event EventHandler? PendingJobsRequested;

        public DashboardView()
        {
            InitializeComponent();

            _pendingJobsShortcut.Text = "Pending Jobs: 0";
            _pendingJobsShortcut.Size = new Size(220, 35);
            // The button's right edge lines up with the summary panel's right edge, so with Width
            // 220 and a Right of 1304 it starts at x 1084; the Right anchor keeps it there when
            // the control resizes.
            _pendingJobsShortcut.Location = new Point(pnlDashboardSummary.Right - _pendingJobsShortcut.Width, 10);
            _pendingJobsShortcut.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _pendingJobsShortcut.FlatStyle = FlatStyle.Flat;
            _pendingJobsShortcut.FlatAppearance.BorderSize = 0;
            _pendingJobsShortcut.BackColor = Color.Teal;
            _pendingJobsShortcut.ForeColor = Color.White;
            _pendingJobsShortcut.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            _pendingJobsShortcut.Cursor = Cursors.Hand;
            _pendingJobsShortcut.Visible = false;
            _pendingJobsShortcut.Click += (_, _) => PendingJobsRequested?.Invoke(this, EventArgs.Empty);
            Controls.Add(_pendingJobsShortcut);
            // BringToFront is needed because the button is added after the designer controls and
            // would otherwise sit behind any of them that it overlaps.
            _pendingJobsShortcut.BringToFront();

            // One timer per view; it ticks every 700 ms whether or not the button is visible, and
            // the Tick handler does the filtering.
            var pendingAlertTimer = new System.Windows.Forms.Timer { Interval = 700 };
            // Captured by both lambdas below, so the timer flips it and the Paint handler reads
            // it; this is how the bolt blinks on and off.
            var showBolt = false;
            _pendingJobsShortcut.Paint += (_, e) =>
            {
                // The bolt is drawn only while the button is DarkOrange, which
                // RefreshPendingJobsCounter sets only when the count is above zero, and only on
                // every other tick.
                if (_pendingJobsShortcut.BackColor == Color.DarkOrange && showBolt)
                {
                    // Polygon points are in button coordinates, offset from the vertical centre;
                    // with Height 35, centerY is 17, so the bolt spans y 7 to 27 near the left
                    // edge at x 13 to 28.
                    var centerY = _pendingJobsShortcut.Height / 2;
                    Point[] bolt =
                    [
                        new(20, centerY - 10),
                        new(13, centerY + 1),
                        new(19, centerY + 1),
                        new(17, centerY + 10),
                        new(28, centerY - 3),
                        new(22, centerY - 3)
                    ];
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    using var boltBrush = new SolidBrush(Color.FromArgb(0, 30, 70));
                    e.Graphics.FillPolygon(boltBrush, bolt);
                }
            };
            // Each tick flips the flag and forces a repaint; a hidden button is skipped so no work
            // is done when the shortcut is off.
            pendingAlertTimer.Tick += (_, _) =>
            {
                if (!_pendingJobsShortcut.Visible) return;
                showBolt = !showBolt;
                _pendingJobsShortcut.Invalidate();
            };
            pendingAlertTimer.Start();
            // The timer is not a child of this control, so it is disposed when the view is
            // disposed to stop ticks against a dead control.
            Disposed += (_, _) => pendingAlertTimer.Dispose();

            // Non-admin users get relabelled cards: the profit, expenses, month profit and
            // inventory cards now show cash received, mobile money received, outstanding credit
            // and credit collected, which LoadDashboardSummary writes into the same labels.
            if (UserSession.IsLoggedIn && UserSession.IsAdmin == false)
            {
                label2.Text = "Today's Cash Received";
                label3.Text = "Today's Mobile Money Received";
                label6.Text = "Outstanding Credit";
                label7.Text = "Credit Collected This Month";
                // The doubled ampersand is needed because a Label treats a single ampersand as a
                // mnemonic marker; this renders as a single ampersand.
                lblCurrentMonthHeading.Text = "Sales && Collections Summary";
                label1.Text = "Sales Revenue";
                label9.Text = "Cash Received";
                label10.Text = "Non-Cash Received";
                label11.Text = "Total Received";
            }

            // Admins get an extra Other Income row at the COGS position, so every row below Sales
            // Revenue is moved down by about 27 to 35 pixels to make room.
            if (UserSession.IsAdmin == true)
            {
                label9.Top = 96;
                lblDashMonthSummaryCogs.Top = 93;
                label10.Top = 125;
                lblDashMonthSummaryExpenses.Top = 122;
                label11.Top = 160;
                lblDashMonthSummaryNetProfit.Top = 157;
                panel2.Top = 153;
                panel11.Top = 190;
                lblOutstandingCreditTitle.Top = 199;
                lblDashOutstandingCredit.Top = 196;
                lblMonthCreditCollectedTitle.Top = 230;
                lblDashMonthCreditCollected.Top = 227;
                lblDashMonthSummarySales.ForeColor = Color.SteelBlue;

                // The title copies label1's font and colour so the new row matches Sales Revenue.
                var otherIncomeTitle = new Label
                {
                    Name = "lblOtherIncomeTitle",
                    Text = "Other Income",
                    AutoSize = true,
                    Font = label1.Font,
                    ForeColor = label1.ForeColor,
                    Location = new Point(label1.Left, 69)
                };
                // The Name is how LoadDashboardSummary finds this label later, since no field
                // holds it; renaming it here breaks that lookup silently.
                var otherIncomeValue = new Label
                {
                    Name = "lblDashMonthOtherIncome",
                    Text = "0.00",
                    Font = lblDashMonthSummarySales.Font,
                    ForeColor = lblDashMonthSummarySales.ForeColor,
                    Size = lblDashMonthSummarySales.Size,
                    TextAlign = ContentAlignment.TopRight,
                    Location = new Point(lblDashMonthSummarySales.Left, 66)
                };
                pnlCurrentMonth.Controls.Add(otherIncomeTitle);
                pnlCurrentMonth.Controls.Add(otherIncomeValue);
            }

            // Called before the first RefreshDashboard so the currency label is correct when the
            // view first appears.
            LoadCurrency();
            StyleDashboardGrid(dgvRecentSales);

            var recentSalesMenu = new ContextMenuStrip();
            // Copies the SaleNumber of the current row; it does nothing if there is no current
            // row, the column is absent, or the value is empty or whitespace.
            recentSalesMenu.Items.Add("Copy Sale Number", null, (sender, e) =>
            {
                if (dgvRecentSales.CurrentRow == null || !dgvRecentSales.Columns.Contains("SaleNumber"))
                {
                    return;
                }

                var saleNumber = Convert.ToString(dgvRecentSales.CurrentRow.Cells["SaleNumber"].Value) ?? "";

                if (!string.IsNullOrWhiteSpace(saleNumber))
                {
                    Clipboard.SetText(saleNumber);
                }
            });

            dgvRecentSales.ContextMenuStrip = recentSalesMenu;

            // A right click does not move the current cell by default, so this moves it to the
            // clicked row first; without it the menu would copy the previously selected sale.
            // Header clicks (row index -1) are ignored.
            dgvRecentSales.CellMouseDown += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right
                    && e.RowIndex >= 0
                    && dgvRecentSales.Columns.Contains("SaleNumber"))
                {
                    dgvRecentSales.CurrentCell =
                        dgvRecentSales.Rows[e.RowIndex].Cells["SaleNumber"];
                }
            };

            StyleDashboardGrid(dgvStockAttention);
            // Attached once here; the handler runs for every cell as it is painted, so it also
            // applies to rows from later reloads.
            dgvStockAttention.CellFormatting += DgvStockAttention_CellFormatting;

            StyleDashboardGrid(dgvDashboardPaymentMethods);

            lblStockAttentionHeading.ForeColor = Color.FromArgb(190, 45, 45);

            // First load happens inside the constructor, so the database must be reachable when
            // the view is created; failures surface as message boxes, not exceptions.
            RefreshDashboard();
        }

        /// <summary>
        /// Order matters only at the end: selections are cleared after all grids are rebound,
        /// because binding a new DataSource can select the first row again.
        /// </summary>
        public void RefreshDashboard()
        {
            LoadDashboardSummary();
            LoadRecentSales();
            LoadStockAttention();
            LoadPaymentMethods();
            RefreshPendingJobsCounter();
            dgvRecentSales.ClearSelection();
            dgvStockAttention.ClearSelection();
            dgvDashboardPaymentMethods.ClearSelection();
            
        }

        /// <summary>
        /// Called by the host to turn the shortcut on or off; when turned on, the counter is
        /// refreshed at once rather than waiting for the next RefreshDashboard.
        /// </summary>
        public void ConfigurePendingJobsShortcut(bool available)
        {
            _pendingJobsAvailable = available;
            _pendingJobsShortcut.Visible = available;
            if (available)
            {
                RefreshPendingJobsCounter();
            }
            
        }

        /// <summary>
        /// A positive count turns the button DarkOrange, which starts the blinking bolt; zero gives
        /// Teal. Any query error shows Firebrick with no count, and Firebrick never draws the bolt.
        /// </summary>
        private void RefreshPendingJobsCounter()
        {
            if (!_pendingJobsAvailable) return;

            try
            {
                var count = DatabaseHelper.GetPendingJobCount();
                _pendingJobsShortcut.Text = $"Pending Jobs: {count}";
                _pendingJobsShortcut.BackColor = count > 0 ? Color.DarkOrange : Color.Teal;
            }
            catch (Exception)
            {
                _pendingJobsShortcut.Text = "Pending Jobs: unavailable";
                _pendingJobsShortcut.BackColor = Color.Firebrick;
            }
            
        }

        /// <summary>
        /// Shows "Currency: " followed by the value returned for the CurrencyCode setting, with
        /// "KES" passed alongside the key.
        /// </summary>
        private void LoadCurrency()
        {
            var currency = DatabaseHelper.GetSetting("CurrencyCode", "KES");

            lblDashCurrency.Text = "Currency: " + currency;
            
        }

        /// <summary>
        /// Fills the eight cards, the month summary and the credit rows; role decides which queries
        /// run and what each label means. Nothing is shown when no user is logged in.
        /// </summary>
        private void LoadDashboardSummary()
        {
            try
            {
                if (!UserSession.IsLoggedIn) return;

                // Non-admin path: uses operational and collection figures instead of profit and
                // loss, and returns before the admin code runs.
                if (!UserSession.IsAdmin)
                {
                    var todayForUser = DateTime.Today;
                    var monthStartForUser = new DateTime(todayForUser.Year, todayForUser.Month, 1);

                    var operational = DatabaseHelper.GetDashboardOperationalSummary();
                    // Ranges are passed as start and the next day or next month's first day, so
                    // today is today to tomorrow, and the month is the first of this month to the
                    // first of the next.
                    var todayCollectionsUser = DatabaseHelper.GetDashboardCollectionsSummary(
                        todayForUser,
                        todayForUser.AddDays(1));
                    var monthCollectionsUser = DatabaseHelper.GetDashboardCollectionsSummary(
                        monthStartForUser,
                        monthStartForUser.AddMonths(1));

                    // An empty result from any of the three queries is treated as an error, so the
                    // catch below reports it in a message box rather than leaving stale values.
                    if (operational.Rows.Count == 0
                        || todayCollectionsUser.Rows.Count == 0
                        || monthCollectionsUser.Rows.Count == 0)
                    {
                        throw new InvalidOperationException("Operational dashboard data is unavailable.");
                    }

                    var operationalRow = operational.Rows[0];
                    var todayCollectionRow = todayCollectionsUser.Rows[0];
                    var monthCollectionRow = monthCollectionsUser.Rows[0];

                    var outstandingForUser = Convert.ToDecimal(operationalRow["OutstandingCredit"]);
                    var lowStockForUser = Convert.ToInt32(operationalRow["LowStockItems"]);

                    lblDashTodaySales.Text = Convert.ToDecimal(operationalRow["TodaySales"]).ToString("N2");
                    // The today-profit and today-expenses labels carry cash and mobile money here,
                    // matching the titles set in the constructor for non-admins.
                    lblDashTodayProfit.Text = Convert.ToDecimal(todayCollectionRow["CashReceived"]).ToString("N2");
                    lblDashTodayExpenses.Text = Convert.ToDecimal(todayCollectionRow["MobileMoneyReceived"]).ToString("N2");
                    lblDashTodayTransactions.Text = Convert.ToInt32(operationalRow["TodayTransactions"]).ToString("N0");

                    lblDashMonthSales.Text = Convert.ToDecimal(operationalRow["MonthSales"]).ToString("N2");
                    // The month-profit and inventory-value cards show outstanding credit and
                    // credit collected for non-admins.
                    lblDashMonthProfit.Text = outstandingForUser.ToString("N2");
                    lblDashInventoryValue.Text = Convert.ToDecimal(operationalRow["MonthCreditCollected"]).ToString("N2");
                    lblDashLowStock.Text = lowStockForUser.ToString("N0");

                    lblDashMonthSummarySales.Text = Convert.ToDecimal(operationalRow["MonthSales"]).ToString("N2");
                    lblDashMonthSummaryCogs.Text = Convert.ToDecimal(monthCollectionRow["CashReceived"]).ToString("N2");
                    lblDashMonthSummaryExpenses.Text = Convert.ToDecimal(monthCollectionRow["NonCashReceived"]).ToString("N2");
                    lblDashMonthSummaryNetProfit.Text = Convert.ToDecimal(monthCollectionRow["TotalReceived"]).ToString("N2");

                    lblDashOutstandingCredit.Text = outstandingForUser.ToString("N2");
                    lblDashMonthCreditCollected.Text = Convert.ToDecimal(operationalRow["MonthCreditCollected"]).ToString("N2");

                    var tealDarkForUser = Color.FromArgb(0, 128, 110);
                    var orangeDarkForUser = Color.FromArgb(220, 120, 0);
                    var redDarkForUser = Color.FromArgb(190, 45, 45);

                    lblDashTodayProfit.ForeColor = tealDarkForUser;
                    lblDashTodayExpenses.ForeColor = tealDarkForUser;
                    // Outstanding credit above zero shows orange; zero or less shows teal. Low
                    // stock above zero shows red.
                    lblDashMonthProfit.ForeColor = outstandingForUser > 0 ? orangeDarkForUser : tealDarkForUser;
                    lblDashInventoryValue.ForeColor = tealDarkForUser;
                    lblDashMonthSummaryNetProfit.ForeColor = tealDarkForUser;
                    lblDashLowStock.ForeColor = lowStockForUser > 0 ? redDarkForUser : tealDarkForUser;

                    return;
                }

                // Admin path: an empty summary returns quietly, leaving the previous values on
                // screen, unlike the non-admin path which reports it.
                var dt = DatabaseHelper.GetDashboardSummary();
                if (dt.Rows.Count == 0) return;

                var row = dt.Rows[0];
                var todaySales = Convert.ToDecimal(row["TodaySales"]);
                var todayCOGS = Convert.ToDecimal(row["TodayCOGS"]);
                var todayExpenses = Convert.ToDecimal(row["TodayExpenses"]);
                var todayTransactions = Convert.ToInt32(row["TodayTransactions"]);
                var monthSales = Convert.ToDecimal(row["MonthSales"]);
                var monthCogs = Convert.ToDecimal(row["MonthCOGS"]);
                var monthExpenses = Convert.ToDecimal(row["MonthExpenses"]);
                var inventoryValue = Convert.ToDecimal(row["InventoryValue"]);
                var outstanding = Convert.ToDecimal(row["OutstandingCredit"]);
                var creditCollectedThisMonth = Convert.ToDecimal(row["MonthCreditCollected"]);
                var lowStockItems = Convert.ToInt32(row["LowStockItems"]);

                var today = DateTime.Today;
                var monthStart = new DateTime(today.Year, today.Month, 1);
                // monthEnd is the last day of the month, one day before the next month's first
                // day; for a 30-day month it is day 30, so this range is given with an inclusive
                // end.
                var monthEnd = monthStart.AddMonths(1).AddDays(-1);

                // Profit and loss summaries are read only for their OtherIncome value, which the
                // main summary does not carry.
                var todayProfitDataTable = DatabaseHelper.GetProfitAndLossSummary(today, today);
                var monthProfitDataTable = DatabaseHelper.GetProfitAndLossSummary(monthStart, monthEnd);

                var todayOtherIncome = Convert.ToDecimal(todayProfitDataTable.Rows[0]["OtherIncome"]);
                var monthOtherIncome = Convert.ToDecimal(monthProfitDataTable.Rows[0]["OtherIncome"]);

                // Net profit is sales less COGS plus other income less expenses; for example 1,000
                // sales, 600 COGS, 50 other income and 100 expenses give 350.
                var todayProfit = todaySales - todayCOGS + todayOtherIncome - todayExpenses;
                var monthProfit = monthSales - monthCogs + monthOtherIncome - monthExpenses;

                lblDashTodaySales.Text = todaySales.ToString("N2");
                lblDashTodayProfit.Text = todayProfit.ToString("N2");
                lblDashTodayExpenses.Text = todayExpenses.ToString("N2");
                lblDashTodayTransactions.Text = todayTransactions.ToString("N0");

                lblDashMonthSales.Text = monthSales.ToString("N2");
                lblDashMonthProfit.Text = monthProfit.ToString("N2");
                lblDashInventoryValue.Text = inventoryValue.ToString("N2");
                lblDashLowStock.Text = lowStockItems.ToString("N0");

                // COGS, expenses and net profit rows reuse the figures already computed above so
                // the summary panel matches the cards.
                lblDashMonthSummarySales.Text = monthSales.ToString("N2");

                // The Other Income label exists only when the constructor added it for an admin;
                // the pattern match skips this when it is absent.
                if (pnlCurrentMonth.Controls["lblDashMonthOtherIncome"] is Label lblDashMonthOtherIncome)
                    lblDashMonthOtherIncome.Text = monthOtherIncome.ToString("N2");

                lblDashMonthSummaryCogs.Text = monthCogs.ToString("N2");
                lblDashMonthSummaryExpenses.Text = monthExpenses.ToString("N2");
                lblDashMonthSummaryNetProfit.Text = monthProfit.ToString("N2");

                lblDashOutstandingCredit.Text = outstanding.ToString("N2");
                lblDashMonthCreditCollected.Text = creditCollectedThisMonth.ToString("N2");

                var tealDark = Color.FromArgb(0, 128, 110);
                var orangeDark = Color.FromArgb(220, 120, 0);
                var redDark = Color.FromArgb(190, 45, 45);
                var blackAlternative = Color.FromArgb(35, 35, 35);

                // Negative profit is red and zero or more is teal; any expense above zero is
                // orange, while zero expenses stay near-black.
                lblDashTodayProfit.ForeColor = todayProfit < 0 ? redDark : tealDark;
                lblDashMonthProfit.ForeColor = monthProfit < 0 ? redDark : tealDark;
                lblDashMonthSummaryNetProfit.ForeColor = monthProfit < 0 ? redDark : tealDark;
                lblDashTodayExpenses.ForeColor = todayExpenses > 0 ? orangeDark : blackAlternative;
                lblDashLowStock.ForeColor = lowStockItems > 0 ? redDark : tealDark;
            }
            catch (Exception ex)
            {
                // Any failure in either path, including a missing column or a conversion error,
                // ends here and leaves the labels partly updated.
                MessageBox.Show(
                    "The dashboard could not be loaded.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void LoadRecentSales()
        {
            try
            {
                // Binding a new DataSource regenerates the columns from the returned table, so
                // headers and formats below are reapplied on every load, each only if its column
                // exists.
                dgvRecentSales.DataSource = DatabaseHelper.GetDashboardRecentSales();

                var colSaleDate = dgvRecentSales.Columns["SaleDate"];
                if (colSaleDate != null)
                {
                    colSaleDate.HeaderText = "Date / Time";
                    // Shows day/month/year and 24-hour time, for example 05/03/2024 14:07 style
                    // values.
                    colSaleDate.DefaultCellStyle.Format = "dd/MM/yyyy HH:mm";
                }

                var colSaleNumber = dgvRecentSales.Columns["SaleNumber"];
                if (colSaleNumber != null) colSaleNumber.HeaderText = "Sale No.";

                var colPaymentMethod = dgvRecentSales.Columns["PaymentMethod"];
                if (colPaymentMethod != null) colPaymentMethod.HeaderText = "Payment";
                var colTotalAmount = dgvRecentSales.Columns["TotalAmount"];
                if (colTotalAmount != null)
                {
                    colTotalAmount.HeaderText = "Total";
                    colTotalAmount.DefaultCellStyle.Format = "N2";
                    colTotalAmount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }
                // These flags repeat StyleDashboardGrid's settings after each rebinding so the
                // grid stays read-only single-row selection.
                dgvRecentSales.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                dgvRecentSales.ReadOnly = true;
                dgvRecentSales.AllowUserToAddRows = false;
                dgvRecentSales.AllowUserToDeleteRows = false;
                dgvRecentSales.RowHeadersVisible = false;
                dgvRecentSales.MultiSelect = false;
                dgvRecentSales.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dgvRecentSales.ClearSelection();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Recent sales could not be loaded.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void LoadStockAttention()
        {
            try
            {
                // Columns are regenerated on each load; CellFormatting then colours each row from
                // its CurrentStock value.
                dgvStockAttention.DataSource = DatabaseHelper.GetDashboardStockAttention();

                var colItem = dgvStockAttention.Columns["Item"];
                if (colItem != null) colItem.HeaderText = "Inventory Item";

                var colUnit = dgvStockAttention.Columns["Unit"];
                if (colUnit != null) colUnit.HeaderText = "Unit";

                var colCurrentStock = dgvStockAttention.Columns["CurrentStock"];
                if (colCurrentStock != null)
                {
                    colCurrentStock.HeaderText = "Current Stock";
                    colCurrentStock.DefaultCellStyle.Format = "N2";
                    colCurrentStock.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }
                var colReorderLevel = dgvStockAttention.Columns["ReorderLevel"];
                if (colReorderLevel != null)
                {
                    colReorderLevel.HeaderText = "Reorder Level";
                    colReorderLevel.DefaultCellStyle.Format = "N2";
                    colReorderLevel.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }
                dgvStockAttention.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                dgvStockAttention.ReadOnly = true;
                dgvStockAttention.AllowUserToAddRows = false;
                dgvStockAttention.AllowUserToDeleteRows = false;
                dgvStockAttention.RowHeadersVisible = false;
                dgvStockAttention.MultiSelect = false;
                dgvStockAttention.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dgvStockAttention.ClearSelection();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Stock attention could not be loaded.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Colours every cell of a row by that row's CurrentStock: zero or below is red, above zero
        /// is amber, so 0 gives red and 2.5 gives amber. Empty or DBNull stock leaves the default
        /// style.
        /// </summary>
        private void DgvStockAttention_CellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0) return;
            var row = dgvStockAttention.Rows[e.RowIndex];
            var currentStockCell = row.Cells["CurrentStock"];
            if (currentStockCell.Value == null || currentStockCell.Value == DBNull.Value)
                return;
            var currentStock = Convert.ToDecimal(currentStockCell.Value);

            if (currentStock <= 0)
            {
                e.CellStyle.BackColor = Color.FromArgb(255, 225, 225); // soft red
                e.CellStyle.ForeColor = Color.FromArgb(170, 25, 25);   // dark red
            }
            else
            {
                e.CellStyle.BackColor = Color.FromArgb(255, 239, 213); // soft amber
                e.CellStyle.ForeColor = Color.FromArgb(160, 85, 0);    // dark amber
            }

            // Selection colours match the normal colours so a selected row keeps its alert
            // colouring instead of the grid's blue highlight.
            e.CellStyle.SelectionBackColor = e.CellStyle.BackColor;
            e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
        }

        /// <summary>
        /// Same rebinding pattern as the other grids: bind, rename whichever known columns exist,
        /// format amounts to two decimals and centre the counts.
        /// </summary>
        private void LoadPaymentMethods()
        {
            try
            {
                dgvDashboardPaymentMethods.DataSource = DatabaseHelper.GetDashboardPaymentMethods();
                var colPaymentMethod = dgvDashboardPaymentMethods.Columns["PaymentMethod"];
                if (colPaymentMethod != null) colPaymentMethod.HeaderText = "Payment Method";
                var colSaleCount = dgvDashboardPaymentMethods.Columns["SaleCount"];
                if (colSaleCount != null)
                {
                    colSaleCount.HeaderText = "Sales";
                    colSaleCount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }

                var colTotalAmount = dgvDashboardPaymentMethods.Columns["TotalAmount"];
                if (colTotalAmount != null)
                {
                    colTotalAmount.HeaderText = "Amount";
                    colTotalAmount.DefaultCellStyle.Format = "N2";
                    colTotalAmount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }

                dgvDashboardPaymentMethods.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                dgvDashboardPaymentMethods.ReadOnly = true;
                dgvDashboardPaymentMethods.AllowUserToAddRows = false;
                dgvDashboardPaymentMethods.AllowUserToDeleteRows = false;
                dgvDashboardPaymentMethods.RowHeadersVisible = false;
                dgvDashboardPaymentMethods.MultiSelect = false;
                dgvDashboardPaymentMethods.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dgvDashboardPaymentMethods.ClearSelection();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Payment method summary could not be loaded.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Applied once per grid in the constructor; the loaders only reapply the behaviour flags,
        /// so colours and fonts set here persist across reloads.
        /// </summary>
        private void StyleDashboardGrid(DataGridView grid)
        {
            grid.BackgroundColor = Color.White;
            grid.BorderStyle = BorderStyle.FixedSingle;
            // Turning off visual styles is what lets the header colours below take effect;
            // otherwise the system theme draws the headers.
            grid.EnableHeadersVisualStyles = false;
            grid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(235, 240, 244);
            grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(40, 40, 40);
            grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            // Header selection colours equal the normal header colours so clicking a header does
            // not change its look.
            grid.ColumnHeadersDefaultCellStyle.SelectionBackColor = Color.FromArgb(235, 240, 244);
            grid.ColumnHeadersDefaultCellStyle.SelectionForeColor = Color.FromArgb(40, 40, 40);
            grid.ColumnHeadersHeight = 32;
            grid.DefaultCellStyle.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            grid.DefaultCellStyle.BackColor = Color.White;
            grid.DefaultCellStyle.ForeColor = Color.FromArgb(40, 40, 40);
            grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(220, 235, 245);
            grid.DefaultCellStyle.SelectionForeColor = Color.Black;
            grid.DefaultCellStyle.Padding = new Padding(4, 2, 4, 2);
            grid.RowTemplate.Height = 30;
            grid.GridColor = Color.FromArgb(215, 215, 215);
            grid.RowHeadersVisible = false;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.ReadOnly = true;
            grid.MultiSelect = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }
    }
}
