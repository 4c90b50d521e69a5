/*
 * Shows a paginated, searchable list of past sales with the items of the selected sale, and lets
 * the user reprint a receipt, open a date-range report, or cancel a sale made the same day. Every
 * change of search text, date filter or page goes through LoadSalesHistory, which counts matching
 * rows, clamps the page, fetches one page and then rebinds the grid. Two flags shared across calls
 * merge requests that arrive while a load is running into one follow-up load. Clicking a row loads
 * that sale's items and decides from the row's columns whether reprint and cancel are enabled.
 * Each reload clears the details grid and disables both buttons until a row is clicked again.
 */
using System;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DalleTra.Views
{
    public class SalesHistoryView : UserControl
    {
        /// <summary>
        /// Rows fetched per page; also the divisor for the page count, so 250 matching sales give 3
        /// pages.
        /// </summary>
        private const int PageSize = 100;

        /// <summary>
        /// True while a load is running; a second call that sees it set does not start another
        /// query.
        /// </summary>
        private bool isSalesHistoryLoading;
        /// <summary>
        /// Set when a load was asked for during a running load; the running load then drops its
        /// result and starts one more load from its finally block.
        /// </summary>
        private bool salesHistoryReloadPending;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container only on an explicit dispose, then lets the base class
        /// release the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private Label lblSalesHistoryTitle;
        private DataGridView dgvSalesHistory;
        private Label lblSaleDetailsTitle;
        private DataGridView dgvSaleDetails;
        private Label lblSearchSales;
        private TextBox txtSearchSales;
        private Button btnReprintReceipt;
        /// <summary>
        /// Page numbers are 1-based; LoadSalesHistory clamps currentPage into 1..totalPages after
        /// each count query.
        /// </summary>
        private int currentPage = 1;
        private int totalPages = 1;

        /// <summary>
        /// Created here and added to Controls by InitializePaginationControls, not by the designer
        /// method.
        /// </summary>
        private readonly Button btnPreviousPage = new Button();
        private readonly Button btnNextPage = new Button();
        private readonly Label lblPageInfo = new Label();

        /// <summary>
        /// Builds the designer layout and wires the grid CellClick, search TextChanged and button
        /// Click handlers. Reprint and Cancel Sale start disabled and All Dates starts checked, so
        /// the first load has no date filter. The date pickers get their handlers later, in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblSalesHistoryTitle = new System.Windows.Forms.Label();
            this.dgvSalesHistory = new System.Windows.Forms.DataGridView();
            this.lblSaleDetailsTitle = new System.Windows.Forms.Label();
            this.dgvSaleDetails = new System.Windows.Forms.DataGridView();
            this.lblSearchSales = new System.Windows.Forms.Label();
            this.txtSearchSales = new System.Windows.Forms.TextBox();
            this.btnReprintReceipt = new System.Windows.Forms.Button();

            this.label6 = new System.Windows.Forms.Label();
            this.dtpFromDate = new System.Windows.Forms.DateTimePicker();
            this.label7 = new System.Windows.Forms.Label();
            this.dtpToDate = new System.Windows.Forms.DateTimePicker();
            this.chkAllDates = new System.Windows.Forms.CheckBox();

            this.btnSalesHistoryReport = new System.Windows.Forms.Button();
            this.btnCancelSale = new System.Windows.Forms.Button();
            this.btnClearSearch = new System.Windows.Forms.Button();

            ((System.ComponentModel.ISupportInitialize)(this.dgvSalesHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSaleDetails)).BeginInit();
            this.SuspendLayout();

            // lblSalesHistoryTitle
            this.lblSalesHistoryTitle.AutoSize = true;
            this.lblSalesHistoryTitle.Font = new System.Drawing.Font("Segoe UI", 16.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSalesHistoryTitle.Location = new System.Drawing.Point(15, 9);
            this.lblSalesHistoryTitle.Name = "lblSalesHistoryTitle";
            this.lblSalesHistoryTitle.Size = new System.Drawing.Size(187, 38);
            this.lblSalesHistoryTitle.TabIndex = 0;
            this.lblSalesHistoryTitle.Text = "Sales History";

            // dgvSalesHistory
            this.dgvSalesHistory.AllowUserToAddRows = false;
            this.dgvSalesHistory.AllowUserToDeleteRows = false;
            this.dgvSalesHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvSalesHistory.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSalesHistory.BackgroundColor = System.Drawing.Color.White;
            this.dgvSalesHistory.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSalesHistory.Location = new System.Drawing.Point(3, 101);
            this.dgvSalesHistory.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.dgvSalesHistory.MultiSelect = false;
            this.dgvSalesHistory.Name = "dgvSalesHistory";
            this.dgvSalesHistory.ReadOnly = true;
            this.dgvSalesHistory.RowHeadersWidth = 51;
            this.dgvSalesHistory.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvSalesHistory.Size = new System.Drawing.Size(1283, 538);
            this.dgvSalesHistory.TabIndex = 1;
            this.dgvSalesHistory.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSalesHistory_CellClick);

            // lblSaleDetailsTitle
            this.lblSaleDetailsTitle.AutoSize = true;
            this.lblSaleDetailsTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSaleDetailsTitle.Location = new System.Drawing.Point(19, 704);
            this.lblSaleDetailsTitle.Name = "lblSaleDetailsTitle";
            this.lblSaleDetailsTitle.Size = new System.Drawing.Size(123, 28);
            this.lblSaleDetailsTitle.TabIndex = 2;
            this.lblSaleDetailsTitle.Text = "Sale Details";

            // dgvSaleDetails
            this.dgvSaleDetails.AllowUserToAddRows = false;
            this.dgvSaleDetails.AllowUserToDeleteRows = false;
            this.dgvSaleDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvSaleDetails.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSaleDetails.BackgroundColor = System.Drawing.Color.White;
            this.dgvSaleDetails.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSaleDetails.Location = new System.Drawing.Point(0, 750);
            this.dgvSaleDetails.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.dgvSaleDetails.MultiSelect = false;
            this.dgvSaleDetails.Name = "dgvSaleDetails";
            this.dgvSaleDetails.ReadOnly = true;
            this.dgvSaleDetails.RowHeadersWidth = 51;
            this.dgvSaleDetails.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvSaleDetails.Size = new System.Drawing.Size(1289, 177);
            this.dgvSaleDetails.TabIndex = 3;

            // lblSearchSales
            this.lblSearchSales.AutoSize = true;
            this.lblSearchSales.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSearchSales.Location = new System.Drawing.Point(15, 68);
            this.lblSearchSales.Name = "lblSearchSales";
            this.lblSearchSales.Size = new System.Drawing.Size(61, 23);
            this.lblSearchSales.TabIndex = 4;
            this.lblSearchSales.Text = "Search";

            // txtSearchSales
            this.txtSearchSales.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSearchSales.Location = new System.Drawing.Point(82, 63);
            this.txtSearchSales.Name = "txtSearchSales";
            this.txtSearchSales.Size = new System.Drawing.Size(321, 30);
            this.txtSearchSales.TabIndex = 5;
            this.txtSearchSales.TextChanged += new System.EventHandler(this.txtSearchSales_TextChanged);

            // btnReprintReceipt
            this.btnReprintReceipt.BackColor = System.Drawing.Color.DarkSlateGray;
            this.btnReprintReceipt.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnReprintReceipt.Enabled = false;
            this.btnReprintReceipt.FlatAppearance.BorderSize = 0;
            this.btnReprintReceipt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnReprintReceipt.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnReprintReceipt.ForeColor = System.Drawing.Color.White;
            this.btnReprintReceipt.Location = new System.Drawing.Point(178, 704);
            this.btnReprintReceipt.Name = "btnReprintReceipt";
            this.btnReprintReceipt.Size = new System.Drawing.Size(152, 32);
            this.btnReprintReceipt.TabIndex = 13;
            this.btnReprintReceipt.Text = "Reprint Receipt";
            this.btnReprintReceipt.UseVisualStyleBackColor = false;
            this.btnReprintReceipt.Click += new System.EventHandler(this.btnReprintReceipt_Click);

            // label6
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(558, 72);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(43, 20);
            this.label6.TabIndex = 14;
            this.label6.Text = "From";

            // dtpFromDate
            this.dtpFromDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpFromDate.Location = new System.Drawing.Point(603, 67);
            this.dtpFromDate.Name = "dtpFromDate";
            this.dtpFromDate.Size = new System.Drawing.Size(150, 27);
            this.dtpFromDate.TabIndex = 15;
            this.dtpFromDate.Value = new System.DateTime(2026, 10, 12, 22, 32, 43, 0);

            // label7
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(763, 72);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(25, 20);
            this.label7.TabIndex = 16;
            this.label7.Text = "To";

            // dtpToDate
            this.dtpToDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpToDate.Location = new System.Drawing.Point(793, 67);
            this.dtpToDate.Name = "dtpToDate";
            this.dtpToDate.Size = new System.Drawing.Size(148, 27);
            this.dtpToDate.TabIndex = 17;

            // chkAllDates
            this.chkAllDates.AutoSize = true;
            this.chkAllDates.Checked = true;
            this.chkAllDates.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAllDates.Location = new System.Drawing.Point(959, 70);
            this.chkAllDates.Name = "chkAllDates";
            this.chkAllDates.Size = new System.Drawing.Size(91, 24);
            this.chkAllDates.TabIndex = 18;
            this.chkAllDates.Text = "All Dates";
            this.chkAllDates.UseVisualStyleBackColor = true;

            // btnSalesHistoryReport
            this.btnSalesHistoryReport.BackColor = System.Drawing.Color.MidnightBlue;
            this.btnSalesHistoryReport.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSalesHistoryReport.FlatAppearance.BorderSize = 0;
            this.btnSalesHistoryReport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSalesHistoryReport.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSalesHistoryReport.ForeColor = System.Drawing.Color.White;
            this.btnSalesHistoryReport.Location = new System.Drawing.Point(1069, 62);
            this.btnSalesHistoryReport.Name = "btnSalesHistoryReport";
            this.btnSalesHistoryReport.Size = new System.Drawing.Size(180, 32);
            this.btnSalesHistoryReport.TabIndex = 19;
            this.btnSalesHistoryReport.Text = "Sales History Report";
            this.btnSalesHistoryReport.UseVisualStyleBackColor = false;
            this.btnSalesHistoryReport.Click += new System.EventHandler(this.BtnSalesHistoryReport_Click);

            // btnCancelSale
            this.btnCancelSale.BackColor = System.Drawing.Color.Firebrick;
            this.btnCancelSale.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancelSale.Enabled = false;
            this.btnCancelSale.FlatAppearance.BorderSize = 0;
            this.btnCancelSale.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancelSale.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancelSale.ForeColor = System.Drawing.Color.White;
            this.btnCancelSale.Location = new System.Drawing.Point(339, 704);
            this.btnCancelSale.Name = "btnCancelSale";
            this.btnCancelSale.Size = new System.Drawing.Size(152, 32);
            this.btnCancelSale.TabIndex = 20;
            this.btnCancelSale.Text = "Cancel Sale";
            this.btnCancelSale.UseVisualStyleBackColor = false;
            this.btnCancelSale.Click += new System.EventHandler(this.btnCancelSale_Click);
            // btnClearSearch
            this.btnClearSearch.BackColor = System.Drawing.Color.DimGray;
            this.btnClearSearch.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnClearSearch.FlatAppearance.BorderSize = 0;
            this.btnClearSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClearSearch.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClearSearch.ForeColor = System.Drawing.Color.White;
            this.btnClearSearch.Location = new System.Drawing.Point(409, 62);
            this.btnClearSearch.Name = "btnClearSearch";
            this.btnClearSearch.Size = new System.Drawing.Size(125, 32);
            this.btnClearSearch.TabIndex = 21;
            this.btnClearSearch.Text = "Clear";
            this.btnClearSearch.UseVisualStyleBackColor = false;
            this.btnClearSearch.Click += new System.EventHandler(this.btnClearSearch_Click);
            // SalesHistoryView
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.GhostWhite;
            this.Controls.Add(this.btnClearSearch);
            this.Controls.Add(this.btnCancelSale);
            this.Controls.Add(this.btnSalesHistoryReport);
            this.Controls.Add(this.chkAllDates);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.dtpFromDate);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.dtpToDate);
            this.Controls.Add(this.btnReprintReceipt);
            this.Controls.Add(this.txtSearchSales);
            this.Controls.Add(this.lblSearchSales);
            this.Controls.Add(this.dgvSaleDetails);
            this.Controls.Add(this.lblSaleDetailsTitle);
            this.Controls.Add(this.dgvSalesHistory);
            this.Controls.Add(this.lblSalesHistoryTitle);
            this.Name = "SalesHistoryView";
            this.Size = new System.Drawing.Size(1289, 927);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSalesHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSaleDetails)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Entry point for outside callers; it goes through the same busy guard and keeps the
        /// current page, search text and date filter.
        /// </summary>
        public async Task RefreshSalesHistoryGlobalAsync()
        {
            await LoadSalesHistory();
        }

        public SalesHistoryView()
        {
            InitializeComponent();
            // These handlers are attached after InitializeComponent, so the designer's Checked and
            // Value assignments do not fire a reload.
            chkAllDates.CheckedChanged += DateFilter_Changed;
            dtpFromDate.ValueChanged += DateFilter_Changed;
            dtpToDate.ValueChanged += DateFilter_Changed;
            // With All Dates checked the pickers are disabled, because their values are ignored in
            // the query.
            dtpFromDate.Enabled = !chkAllDates.Checked;
            dtpToDate.Enabled = !chkAllDates.Checked;
            InitializePaginationControls();
            // Places the pager under the grid, and the two handlers below place it again whenever
            // the grid moves or resizes.
            PositionPaginationControls();
            dgvSalesHistory.SizeChanged += (sender, e) => PositionPaginationControls();
            dgvSalesHistory.LocationChanged += (sender, e) => PositionPaginationControls();
            dgvSalesHistory.DataBindingComplete += DgvSalesHistory_DataBindingComplete;
            // The first load is not awaited because a constructor cannot await; LoadSalesHistory
            // catches its own exceptions and shows them in a message box.
            _ = LoadSalesHistory();
        }

        /// <summary>
        /// Lines the pager up 10 pixels under the grid. With the designer's grid (left 3, top 101,
        /// height 538) the row sits at y 649, with Previous at x 15, the label at 135 and Next at
        /// 355.
        /// </summary>
        private void PositionPaginationControls()
        {
            int top = dgvSalesHistory.Bottom + 10;

            btnPreviousPage.Location = new Point(dgvSalesHistory.Left + 12, top);
            lblPageInfo.Location = new Point(btnPreviousPage.Right + 20, top);
            btnNextPage.Location = new Point(lblPageInfo.Right + 20, top);
        }

        /// <summary>
        /// Sets the pager's text, sizes and click handlers. The locations set here are provisional;
        /// the constructor calls PositionPaginationControls right afterwards and replaces them.
        /// </summary>
        private void InitializePaginationControls()
        {
            btnPreviousPage.Text = "Previous";
            btnPreviousPage.Size = new Size(100, 30);
            btnPreviousPage.Location = new Point(15, 650);
            btnPreviousPage.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            lblPageInfo.AutoSize = false;
            lblPageInfo.Size = new Size(200, 30);
            lblPageInfo.Location = new Point(130, 650);
            lblPageInfo.TextAlign = ContentAlignment.MiddleCenter;
            lblPageInfo.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            btnNextPage.Text = "Next";
            btnNextPage.Size = new Size(100, 30);
            btnNextPage.Location = new Point(350, 650);
            btnNextPage.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            btnPreviousPage.Click += async (sender, e) =>
            {
                // Guard in case a click arrives on the first page; LoadSalesHistory also disables
                // this button there.
                if (currentPage <= 1)
                {
                    return;
                }

                currentPage--;
                await LoadSalesHistory();
            };

            btnNextPage.Click += async (sender, e) =>
            {
                // Same guard for the last page; the page number only changes when the move is in
                // range.
                if (currentPage >= totalPages)
                {
                    return;
                }

                currentPage++;
                await LoadSalesHistory();
            };

            Controls.Add(btnPreviousPage);
            Controls.Add(lblPageInfo);
            Controls.Add(btnNextPage);
        }

        /// <summary>
        /// Loads one page of sales into the grid under the current filters. If a call comes in
        /// while a load is running, it only sets salesHistoryReloadPending. The running load then
        /// skips applying its now stale result, and its finally block starts a new load that reads
        /// the latest filters. Typing "a" then "b" quickly gives a load for "a" whose result is
        /// dropped, followed by one load for "ab".
        /// </summary>
        private async Task LoadSalesHistory()
        {
            if (isSalesHistoryLoading)
            {
                salesHistoryReloadPending = true;
                return;
            }

            isSalesHistoryLoading = true;

            try
            {
                // Filters are read from the controls here, before the work delegate, so the query
                // uses fixed values. The dates are cut to midnight, and a null date means no bound
                // on that side.
                string searchText = txtSearchSales.Text.Trim();
                DateTime? fromDate = chkAllDates.Checked ? null : dtpFromDate.Value.Date;
                DateTime? toDate = chkAllDates.Checked ? null : dtpToDate.Value.Date;

                await LoadingHelper.RunAsync<(int PageCount, int Page, DataTable Table)>(
                    this,
                    "Loading Sales History...",
                    () =>
                    {
                        // The count is taken first so the page number can be checked before the
                        // page itself is fetched.
                        int recordCount = Data.DatabaseHelper.GetSalesHistoryCount(
                            searchText,
                            fromDate,
                            toDate
                        );

                        // Math.Max keeps at least one page, so an empty result shows "Page 1 of 1"
                        // instead of page 0. For example, 0 rows give Ceiling(0) = 0, which
                        // becomes 1.
                        int calculatedPageCount = Math.Max(
                            1,
                            (int)Math.Ceiling(recordCount / (double)PageSize)
                        );

                        // A stale page number is pulled back into range. If the user was on page 5
                        // and a new search finds 230 rows, there are 3 pages and page 3 is
                        // fetched.
                        int calculatedPage = Math.Clamp(
                            currentPage,
                            1,
                            calculatedPageCount
                        );

                        DataTable historyTable = Data.DatabaseHelper.GetSalesHistory(
                            calculatedPage,
                            PageSize,
                            searchText,
                            fromDate,
                            toDate
                        );

                        return (
                            PageCount: calculatedPageCount,
                            Page: calculatedPage,
                            Table: historyTable
                        );
                    },
                    pageData =>
                    {
                        // A newer request arrived during this load, so this result is thrown away;
                        // the finally block will start the newer load.
                        if (salesHistoryReloadPending)
                        {
                            return;
                        }

                        totalPages = pageData.PageCount;
                        currentPage = pageData.Page;
                        DataTable salesHistoryTable = pageData.Table;

                        // The grid is hidden while the new table is bound and restyled, and shown
                        // again at the end. The outer finally shows it again even if something
                        // fails.
                        dgvSalesHistory.Visible = false;
                        dgvSalesHistory.SuspendLayout();

                        try
                        {
                            dgvSalesHistory.DataSource = salesHistoryTable;
                        }
                        finally
                        {
                            dgvSalesHistory.ResumeLayout();
                        }

                        // Columns kept for logic but not shown: Id is read on row click and
                        // cancel, and IsCancelled drives row colouring and the cancel check. Each
                        // one is checked for null, so a column missing from the result is simply
                        // skipped.
                        string[] hiddenColumns = new[]
                        {
                            "Id",
                            "IsCancelled",
                            "CancelledAt",
                            "CancelledBy",
                            "CancellationReason"
                        };

                        foreach (string hiddenColumnName in hiddenColumns)
                        {
                            DataGridViewColumn? hiddenColumn =
                                dgvSalesHistory.Columns[hiddenColumnName];

                            if (hiddenColumn != null)
                            {
                                hiddenColumn.Visible = false;
                            }
                        }

                        DataGridViewColumn? saleNumberColumn = dgvSalesHistory.Columns["SaleNumber"];

                        if (saleNumberColumn != null)
                        {
                            saleNumberColumn.HeaderText = "Sale Number";
                        }

                        DataGridViewColumn? saleDateColumn = dgvSalesHistory.Columns["SaleDate"];

                        if (saleDateColumn != null)
                        {
                            saleDateColumn.HeaderText = "Date / Time";
                        }

                        DataGridViewColumn? paymentMethodColumn =
                            dgvSalesHistory.Columns["PaymentMethod"];

                        if (paymentMethodColumn != null)
                        {
                            paymentMethodColumn.HeaderText = "Payment Method";
                        }

                        DataGridViewColumn? subtotalColumn = dgvSalesHistory.Columns["Subtotal"];

                        if (subtotalColumn != null)
                        {
                            subtotalColumn.HeaderText = "Subtotal";
                            subtotalColumn.DefaultCellStyle.Format = "N2";
                        }

                        DataGridViewColumn? discountColumn =
                            dgvSalesHistory.Columns["DiscountAmount"];

                        if (discountColumn != null)
                        {
                            discountColumn.HeaderText = "Discount";
                            discountColumn.DefaultCellStyle.Format = "N2";
                        }

                        DataGridViewColumn? totalColumn = dgvSalesHistory.Columns["TotalAmount"];

                        if (totalColumn != null)
                        {
                            totalColumn.HeaderText = "Total";
                            totalColumn.DefaultCellStyle.Format = "N2";
                        }

                        DataGridViewColumn? tenderedColumn =
                            dgvSalesHistory.Columns["AmountTendered"];

                        if (tenderedColumn != null)
                        {
                            tenderedColumn.HeaderText = "Amount Tendered";
                            tenderedColumn.DefaultCellStyle.Format = "N2";
                        }

                        DataGridViewColumn? changeColumn =
                            dgvSalesHistory.Columns["ChangeAmount"];

                        if (changeColumn != null)
                        {
                            changeColumn.HeaderText = "Change";
                            changeColumn.DefaultCellStyle.Format = "N2";
                        }

                        DataGridViewColumn? saleStatusColumn =
                            dgvSalesHistory.Columns["SaleStatus"];

                        if (saleStatusColumn != null)
                        {
                            saleStatusColumn.HeaderText = "Status";
                            // Moves Status to the last display position, whatever order the query
                            // returns the columns in.
                            saleStatusColumn.DisplayIndex = dgvSalesHistory.Columns.Count - 1;
                        }

                        // After a rebind no sale is selected, so the details grid is emptied and
                        // both row actions are disabled until the next row click.
                        dgvSalesHistory.ClearSelection();

                        dgvSaleDetails.DataSource = null;
                        btnReprintReceipt.Enabled = false;
                        btnCancelSale.Enabled = false;

                        // Previous and Next are enabled only when a page exists in that direction;
                        // on "Page 1 of 1" both are disabled.
                        lblPageInfo.Text = $"Page {currentPage} of {totalPages}";
                        btnPreviousPage.Enabled = currentPage > 1;
                        btnNextPage.Enabled = currentPage < totalPages;

                        dgvSalesHistory.Visible = true;
                    }
                );
            }
            catch (Exception ex)
            {
                // Any failure in counting, fetching or binding lands here; the grid keeps whatever
                // it showed before.
                MessageBox.Show(
                    "Unable to load Sales History.\n\n" +
                    ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
            finally
            {
                // Runs on every path, including a dropped stale result and an exception, so the
                // grid never stays hidden.
                dgvSalesHistory.Visible = true;

                isSalesHistoryLoading = false;

                // The follow-up load is skipped once the control is being disposed, so no query
                // starts for a view that is going away.
                if (
                    salesHistoryReloadPending &&
                    !IsDisposed &&
                    !Disposing
                )
                {
                    salesHistoryReloadPending = false;
                    _ = LoadSalesHistory();
                }
            }
        }

        /// <summary>
        /// Runs after every bind and colours each row whose IsCancelled value converts to 1. Null
        /// and DBNull count as not cancelled. Rows are styled one by one because the flag column
        /// itself is hidden.
        /// </summary>
        private void DgvSalesHistory_DataBindingComplete(object? sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewRow row in dgvSalesHistory.Rows)
            {
                if (row.IsNewRow)
                {
                    continue;
                }

                object? cancelledValue = row.Cells["IsCancelled"].Value;

                if (
                    cancelledValue != null &&
                    cancelledValue != DBNull.Value &&
                    Convert.ToInt32(cancelledValue) == 1
                )
                {
                    row.DefaultCellStyle.BackColor = Color.MistyRose;
                    row.DefaultCellStyle.ForeColor = Color.DarkRed;

                    row.DefaultCellStyle.SelectionBackColor = Color.IndianRed;
                    row.DefaultCellStyle.SelectionForeColor = Color.White;
                }
            }
        }

        private void dgvSalesHistory_CellClick(object? sender, DataGridViewCellEventArgs e)
        {
            // A negative RowIndex is a click on the column header, which selects no sale.
            if (e.RowIndex < 0)
            {
                return;
            }

            try
            {
                DataGridViewRow selectedRow = dgvSalesHistory.Rows[e.RowIndex];
                // Uses the hidden Id column of the clicked row, not the sale number, to load that
                // sale's items.
                int saleId = Convert.ToInt32(selectedRow.Cells["Id"].Value);

                // Binding a new table replaces the columns, so the header and format settings
                // below are applied again on every click.
                dgvSaleDetails.DataSource = Data.DatabaseHelper.GetSaleItems(saleId);

                DataGridViewColumn? detailIdColumn = dgvSaleDetails.Columns["Id"];
                if (detailIdColumn != null) detailIdColumn.Visible = false;

                DataGridViewColumn? detailProductIdColumn = dgvSaleDetails.Columns["ProductId"];
                if (detailProductIdColumn != null) detailProductIdColumn.Visible = false;

                DataGridViewColumn? productColumn = dgvSaleDetails.Columns["Product"];
                if (productColumn != null) productColumn.HeaderText = "Product / Service";

                DataGridViewColumn? quantityColumn = dgvSaleDetails.Columns["Quantity"];
                if (quantityColumn != null)
                {
                    quantityColumn.HeaderText = "Qty";
                    quantityColumn.DefaultCellStyle.Format = "N2";
                }

                DataGridViewColumn? unitPriceColumn = dgvSaleDetails.Columns["UnitPrice"];
                if (unitPriceColumn != null)
                {
                    unitPriceColumn.HeaderText = "Unit Price";
                    unitPriceColumn.DefaultCellStyle.Format = "N2";
                }

                DataGridViewColumn? lineTotalColumn = dgvSaleDetails.Columns["LineTotal"];
                if (lineTotalColumn != null)
                {
                    lineTotalColumn.HeaderText = "Line Total";
                    lineTotalColumn.DefaultCellStyle.Format = "N2";
                }

                DataGridViewColumn? unitCostColumn = dgvSaleDetails.Columns["UnitCost"];
                if (unitCostColumn != null)
                {
                    unitCostColumn.HeaderText = "Unit Cost";
                    unitCostColumn.DefaultCellStyle.Format = "N2";
                }

                DataGridViewColumn? costTotalColumn = dgvSaleDetails.Columns["CostTotal"];
                if (costTotalColumn != null)
                {
                    costTotalColumn.HeaderText = "Cost Total";
                    costTotalColumn.DefaultCellStyle.Format = "N2";
                }

                dgvSaleDetails.ClearSelection();
                // Reprint needs only a loaded sale; cancel is decided below.
                btnReprintReceipt.Enabled = true;

                // Cancel is offered only when all three hold: an admin is logged in, the sale is
                // not already cancelled, and its date is today. A sale from yesterday, or one
                // whose date text does not parse, leaves the button disabled.
                bool isAdmin = UserSession.IsLoggedIn && UserSession.IsAdmin;

                object? cancelledValue = selectedRow.Cells["IsCancelled"].Value;

                bool isCancelled =
                    cancelledValue != null &&
                    cancelledValue != DBNull.Value &&
                    Convert.ToInt32(cancelledValue) == 1;

                object? saleDateValue = selectedRow.Cells["SaleDate"].Value;

                // The cell value is turned into text and parsed again, so the check depends on the
                // current culture being able to read that text.
                bool isToday =
                    saleDateValue != null &&
                    saleDateValue != DBNull.Value &&
                    DateTime.TryParse(saleDateValue.ToString(), out DateTime parsedSaleDate) &&
                    parsedSaleDate.Date == DateTime.Today;

                btnCancelSale.Enabled = isAdmin && !isCancelled && isToday;
            }
            catch (Exception ex)
            {
                // On failure the view goes back to the no-selection state so the buttons do not
                // act on a sale that failed to load.
                dgvSaleDetails.DataSource = null;
                btnReprintReceipt.Enabled = false;
                btnCancelSale.Enabled = false;

                MessageBox.Show(
                    "Unable to load sale details.\n\n" +
                    ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        private async void txtSearchSales_TextChanged(object? sender, EventArgs e)
        {
            // A new search may have fewer pages, so it starts again from page 1.
            currentPage = 1;
            await LoadSalesHistory();
        }

        /// <summary>
        /// Handles the All Dates box and both pickers. If From is later than To, it moves the other
        /// picker to match and returns without loading. That assignment raises ValueChanged again,
        /// and the second call sees a valid range and loads. Example: To is the 5th and the user
        /// sets From to the 10th; To becomes the 10th and the reload runs once.
        /// </summary>
        private async void DateFilter_Changed(object? sender, EventArgs e)
        {
            dtpFromDate.Enabled = !chkAllDates.Checked;
            dtpToDate.Enabled = !chkAllDates.Checked;

            if (!chkAllDates.Checked && dtpFromDate.Value.Date > dtpToDate.Value.Date)
            {
                // Whichever picker the user changed wins, and the other one moves to meet it.
                if (sender == dtpFromDate)
                {
                    dtpToDate.Value = dtpFromDate.Value.Date;
                }
                else
                {
                    dtpFromDate.Value = dtpToDate.Value.Date;
                }

                return;
            }

            currentPage = 1;
            await LoadSalesHistory();
        }

        private void btnReprintReceipt_Click(object? sender, EventArgs e)
        {
            // Reprint is enabled only after a row's items have loaded, so a current row alone is
            // not enough.
            if (
                dgvSalesHistory.CurrentRow == null ||
                !btnReprintReceipt.Enabled)
            {
                MessageBox.Show(
                    "Please select a sale first.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                return;
            }

            object? saleIdValue =
                dgvSalesHistory.CurrentRow.Cells["Id"].Value;

            // A null or DBNull Id cannot be converted into a sale number for the receipt form.
            if (
                saleIdValue == null ||
                saleIdValue == DBNull.Value)
            {
                MessageBox.Show(
                    "The selected sale could not be identified.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                return;
            }

            // The receipt form is shown modally and disposed by the using declaration once it
            // closes.
            try
            {
                using ReceiptPreviewForm receiptForm =
                    new ReceiptPreviewForm(
                        Convert.ToInt32(saleIdValue)
                    );

                receiptForm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to display the receipt.\n\n" +
                    ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Builds the report for the picker range, or, with All Dates checked, from a fixed early
        /// start date up to today. It fetches transactions, a summary and a breakdown by payment
        /// method, then shows them in a modal preview. Unlike the grid, the report has no search
        /// text filter.
        /// </summary>
        private void BtnSalesHistoryReport_Click(object? sender, EventArgs e)
        {
            try
            {
                DateTime fromDate = chkAllDates.Checked
                    ? new DateTime(2000, 1, 1)
                    : dtpFromDate.Value.Date;

                DateTime toDate = chkAllDates.Checked
                    ? DateTime.Today
                    : dtpToDate.Value.Date;

                DataTable transactionTable =
                    Data.DatabaseHelper.GetSalesAnalysisTransactions(fromDate, toDate);

                // The column is renamed before the table is handed to the report form, so the
                // report shows it as Discount. Tables without that column are passed on unchanged.
                if (transactionTable.Columns.Contains("DiscountAmount"))
                {
                    transactionTable.Columns["DiscountAmount"].ColumnName = "Discount";
                }

                DataTable summaryTable =
                    Data.DatabaseHelper.GetSalesAnalysisSummary(fromDate, toDate);

                DataTable paymentBreakdownTable =
                    Data.DatabaseHelper.GetSalesByPaymentMethod(fromDate, toDate);

                using Printing.ReportPreviewForm reportForm =
                    new Printing.ReportPreviewForm(
                        "Sales History Report",
                        fromDate,
                        toDate,
                        transactionTable,
                        summaryTable,
                        paymentBreakdownTable
                    );

                reportForm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to open Sales History Report.\n\n" +
                    ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Cancelling takes three steps. A code-built dialog asks for a reason, up to 500
        /// characters. A Yes/No box then shows the sale and defaults to No. Only after both does it
        /// call CancelSale and reload. A blank reason stops the process and the dialog is not
        /// reopened.
        /// </summary>
        private async void btnCancelSale_Click(object? sender, EventArgs e)
        {
            // The button state holds the admin, not-cancelled and same-day rules worked out on the
            // last row click, so a disabled button means the selected sale is not eligible.
            if (
                !btnCancelSale.Enabled ||
                dgvSalesHistory.CurrentRow == null
            )
            {
                MessageBox.Show(
                    "Please select an eligible sale first.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                return;
            }

            using Form reasonForm = new Form
            {
                Text = "Cancel Sale - Reason Required",
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(440, 190)
            };

            Label lblReason = new Label
            {
                Text = "Enter the reason for cancelling this sale:",
                Location = new Point(15, 15),
                AutoSize = true
            };

            TextBox txtReason = new TextBox
            {
                Location = new Point(15, 45),
                Size = new Size(410, 75),
                Multiline = true,
                MaxLength = 500,
                ScrollBars = ScrollBars.Vertical
            };

            // The two buttons close the dialog through their DialogResult values; only Continue
            // returns OK.
            Button btnContinue = new Button
            {
                Text = "Continue",
                Location = new Point(225, 140),
                Size = new Size(100, 32),
                DialogResult = DialogResult.OK
            };

            Button btnCancel = new Button
            {
                Text = "Back",
                Location = new Point(335, 140),
                Size = new Size(90, 32),
                DialogResult = DialogResult.Cancel
            };

            reasonForm.Controls.Add(lblReason);
            reasonForm.Controls.Add(txtReason);
            reasonForm.Controls.Add(btnContinue);
            reasonForm.Controls.Add(btnCancel);

            reasonForm.AcceptButton = btnContinue;
            reasonForm.CancelButton = btnCancel;

            if (reasonForm.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // The reason text is read after the dialog closes; the using declaration keeps the
            // form and its text box alive until the method ends.
            string cancellationReason = txtReason.Text.Trim();

            if (string.IsNullOrWhiteSpace(cancellationReason))
            {
                MessageBox.Show(
                    "A cancellation reason is required.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                return;
            }

            try
            {
                DataGridViewRow selectedRow = dgvSalesHistory.CurrentRow;

                int saleId = Convert.ToInt32(selectedRow.Cells["Id"].Value);
                // Sale number and date are used only for the confirmation text; a null value shows
                // as "(Unknown)".
                string saleNumber = selectedRow.Cells["SaleNumber"].Value?.ToString() ?? "(Unknown)";
                string saleDate = selectedRow.Cells["SaleDate"].Value?.ToString() ?? "(Unknown)";
                decimal totalAmount = Convert.ToDecimal(selectedRow.Cells["TotalAmount"].Value);

                DialogResult result = MessageBox.Show(
                    "You are about to CANCEL this sale.\n\n" +
                    $"Sale Number: {saleNumber}\n" +
                    $"Sale Date: {saleDate}\n" +
                    $"Total Amount: {totalAmount:N2}\n\n" +
                    $"Reason: {cancellationReason}\n\n" +
                    "This action will restore the original inventory quantities and costs.\n\n" +
                    "The sale will remain in Sales History marked as CANCELLED.\n\n" +
                    "Are you sure you want to continue?",
                    "Confirm Sale Cancellation",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2
                );

                if (result != DialogResult.Yes)
                {
                    return;
                }

                // Admin rights are checked again at the moment of cancelling, whatever the button
                // state was. A failed check is thrown so it reaches the same error message as a
                // database failure.
                if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
                {
                    throw new InvalidOperationException(
                        "Only an administrator can cancel a sale."
                    );
                }

                Data.DatabaseHelper.CancelSale(saleId, cancellationReason);

                MessageBox.Show(
                    $"Sale {saleNumber} was cancelled successfully.\n\n" +
                    "Inventory has been restored and the cancellation has been recorded in the Audit Trail.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );

                // The reload clears the selection and redraws the row with cancelled colouring.
                await LoadSalesHistory();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "The sale could not be cancelled.\n\n" +
                    ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        private void btnClearSearch_Click(object? sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, which resets to page 1 and reloads, so no
            // reload is needed here.
            txtSearchSales.Clear();
        }

        /// <summary>
        /// Designer fields for the date filter and action buttons. They are only declared here,
        /// after the methods that use them; InitializeComponent creates them.
        /// </summary>
        private Label label6;
        private DateTimePicker dtpFromDate;
        private Label label7;
        private DateTimePicker dtpToDate;
        private CheckBox chkAllDates;
        private Button btnSalesHistoryReport;
        private Button btnCancelSale;
        private Button btnClearSearch;
    }
}
