/*
 * Shows customers with outstanding credit in an upper grid and, for the current customer, their
 * credit sales in a lower grid, with actions to filter customers, record a payment, view payment
 * history, print a sale receipt, build a dated statement and, for admins, delete or merge a
 * customer. The constructor adds two buttons in code and defines local layout and enable-state
 * functions, which are closures over positions captured from the designer layout and are rerun on
 * resize and selection events. Data flows from DatabaseHelper into DataTables bound to the grids.
 * The current row of dgvCreditAccounts drives the rest: its SelectionChanged reloads the sales
 * grid, and the actions read ids from hidden columns of both grids. After data-changing actions,
 * the grids are reloaded either through RefreshCreditAccountsGlobal, which keeps the filter and
 * selection, or through the plain LoadCreditAccounts.
 */
using DalleTra.Data;
using System.Data;
using System.Text.RegularExpressions;

namespace DalleTra.Views
{
    public partial class CreditAccountsView : UserControl
    {
        /// <summary>
        /// Set while LoadCreditAccountsWithProgressAsync is awaiting, so a second call during that
        /// time returns at once instead of starting an overlapping load. It is cleared in a finally
        /// block, so a failed load does not block later ones.
        /// </summary>
        private bool _creditAccountsLoading = false;

        /// <summary>
        /// Reloads the customers without losing the user's place. It records the customer id of the
        /// current row, reloads through the progress loader, reapplies the search text, and then
        /// looks for that id among the visible rows. On a match it makes that row current and
        /// reloads its sales. When there is no match, or nothing was selected, it clears both the
        /// selection and the sales grid.
        /// </summary>
        public async Task RefreshCreditAccountsGlobal()
        {
            // Stays null when no row is current or the id cell is empty; in that case the reselect
            // loop is skipped and the method goes straight to clearing.
            int? selectedCustomerId = null;

            if (dgvCreditAccounts.CurrentRow != null)
            {
                // Read before the reload, because rebinding the grid replaces its rows and moves
                // CurrentRow.
                object customerValue = dgvCreditAccounts.CurrentRow.Cells["CustomerId"].Value;

                if (customerValue != null && customerValue != DBNull.Value)
                {
                    selectedCustomerId = Convert.ToInt32(customerValue);
                }
            }

            await LoadCreditAccountsWithProgressAsync();
            // Calls the search handler directly so the text already in the search box filters the
            // rows that were just bound.
            txtSearchCreditCustomer_TextChanged(txtSearchCreditCustomer, EventArgs.Empty);

            if (selectedCustomerId.HasValue)
            {
                // Rows holds only the rows that pass the filter, so a customer hidden by the
                // search text is not found and the method falls through to clearing.
                foreach (DataGridViewRow row in dgvCreditAccounts.Rows)
                {
                    if (row.IsNewRow)
                        continue;

                    object customerValue = row.Cells["CustomerId"].Value;

                    if (customerValue != null && customerValue != DBNull.Value && Convert.ToInt32(customerValue) == selectedCustomerId.Value)
                    {
                        // The Name cell is used because CustomerId is a hidden column, and
                        // WinForms does not accept a hidden cell as CurrentCell. The explicit load
                        // that follows fills the sales grid even if making this row current raises
                        // no SelectionChanged.
                        dgvCreditAccounts.CurrentCell = row.Cells["Name"];
                        LoadSelectedCustomerCreditSales();
                        return;
                    }
                }
            }

            // With no match, the selection and the sales grid are cleared so the lower grid does
            // not keep showing another customer's sales.
            dgvCreditAccounts.CurrentCell = null;

            dgvCreditSales.DataSource = null;
        }

        /// <summary>
        /// Runs the designer setup, then adds the delete/merge and print-receipt buttons. It builds
        /// two layout routines and two enable-state routines and hooks them to size and selection
        /// events. The first data load is left for the Load event.
        /// </summary>
        public CreditAccountsView()
        {
            InitializeComponent();

            // Hidden but left on the form: its Top and Height still serve as the reference row and
            // height for the delete/merge button.
            btnRefresh.Visible = false;

            // Visible only to admins, and it starts disabled. UpdateCustomerMaintenanceControls
            // enables it once a bound customer row is current.
            var btnDeleteMergeCustomer = new Button
            {
                Name = "btnDeleteMergeCustomer",
                Text = "Delete / Merge Customer",
                Size = new Size(240, 35),
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
                BackColor = Color.Firebrick,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Visible = UserSession.IsAdmin,
                Enabled = false
            };
            btnDeleteMergeCustomer.FlatAppearance.BorderSize = 0;
            Controls.Add(btnDeleteMergeCustomer);
            // Moved to the top of the z-order, so controls that overlap it after a layout change
            // do not cover it.
            btnDeleteMergeCustomer.BringToFront();

            // These designer positions are captured once, and ArrangeCustomerToolbar always
            // computes from them rather than from values it has already moved, so repeated resizes
            // do not shift the layout step by step.
            int originalGridTop = dgvCreditAccounts.Top;
            int originalGridBottom = dgvCreditAccounts.Bottom;
            int originalSearchWidth = txtSearchCreditCustomer.Width;
            // The gap between the search box and its clear button, which is 543 − (156 + 382) = 5
            // px in the designer layout. It is kept when the box width changes.
            int clearSearchGap = btnClearCreditCustomerSearch.Left - txtSearchCreditCustomer.Right;
            // Mono's Windows Forms has no DeviceDpi; before the control is shown that is the
            // screen's DPI.
            int deviceDpi;
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
                deviceDpi = (int)Math.Round(screen.DpiX);
            // An 8 px gap scaled to the screen DPI and never smaller than 8: 96 DPI gives 8 and
            // 144 DPI gives 12.
            int spacing = Math.Max(8, (int)Math.Round(8 * deviceDpi / 96.0));
            // Widens the button to fit its measured caption plus 24 px of padding; it never
            // becomes narrower than the 240 px set above.
            btnDeleteMergeCustomer.Width = Math.Max(btnDeleteMergeCustomer.Width, TextRenderer.MeasureText(btnDeleteMergeCustomer.Text, btnDeleteMergeCustomer.Font).Width + 24);
            // Matches the hidden Refresh button's height (35 in the designer) so that the toolbar
            // row lines up.
            btnDeleteMergeCustomer.Height = Math.Max(btnDeleteMergeCustomer.Height, btnRefresh.Height);

            // Reentrancy guard. Resizing dgvCreditAccounts inside the arrange raises its
            // SizeChanged, which calls ArrangeCustomerToolbar again; this flag makes that nested
            // call return at once.
            bool arrangingCustomerToolbar = false;

            // Places the search row. If the box at its minimum width, the clear button and the
            // delete/merge button all fit within the grid's width, the delete button goes at the
            // right end of the Refresh row. Otherwise the box shrinks and the delete button drops
            // to a line below. In both cases the customers grid then moves down to clear the
            // button.
            void ArrangeCustomerToolbar()
            {
                if (arrangingCustomerToolbar || IsDisposed)
                    return;

                arrangingCustomerToolbar = true;

                try
                {
                    int toolbarRight = dgvCreditAccounts.Right;
                    int deleteLeft = toolbarRight - spacing - btnDeleteMergeCustomer.Width;
                    // 190 px at 96 DPI, scaled, with a floor of 140: at 120 DPI this is 238.
                    int minimumSearchWidth = Math.Max(140, (int)Math.Round(190 * deviceDpi / 96.0));

                    // At the designer size and 96 DPI, with a 240 px button: the grid's right edge
                    // is 22 + 1273 = 1295 and deleteLeft = 1295 − 8 − 240 = 1047. The test is 156
                    // + 190 + 5 + 35 + 8 = 394 ≤ 1047, so the one-row branch runs.
                    if (txtSearchCreditCustomer.Left + minimumSearchWidth + clearSearchGap + btnClearCreditCustomerSearch.Width + spacing <= deleteLeft)
                    {
                        btnDeleteMergeCustomer.Left = deleteLeft;
                        btnDeleteMergeCustomer.Top = btnRefresh.Top;

                        int maximumSearchWidth = deleteLeft - spacing - btnClearCreditCustomerSearch.Width - clearSearchGap - txtSearchCreditCustomer.Left;
                        // The box only ever shrinks from its designer width. In the example, the
                        // maximum is 1047 − 8 − 35 − 5 − 156 = 843, so the width stays at 382.
                        txtSearchCreditCustomer.Width = Math.Min(originalSearchWidth, maximumSearchWidth);
                    }
                    else
                    {
                        // In the two-row branch, the box is sized against the grid's right edge
                        // instead of the button, and it keeps at least 70 px.
                        int maximumSearchWidth = toolbarRight - spacing - btnClearCreditCustomerSearch.Width - clearSearchGap - txtSearchCreditCustomer.Left;
                        txtSearchCreditCustomer.Width = Math.Max(70, Math.Min(originalSearchWidth, maximumSearchWidth));
                        // The button is pinned so it never starts left of the grid, and it sits
                        // one gap below the taller of the search box and the clear button.
                        btnDeleteMergeCustomer.Left = Math.Max(dgvCreditAccounts.Left, deleteLeft);
                        btnDeleteMergeCustomer.Top = Math.Max(txtSearchCreditCustomer.Bottom, btnClearCreditCustomerSearch.Bottom) + spacing;
                    }

                    // The clear button follows the new right edge of the search box, keeping the
                    // captured gap.
                    btnClearCreditCustomerSearch.Left = txtSearchCreditCustomer.Right + clearSearchGap;

                    // The grid never moves above its designer top, and its height shrinks so that
                    // its bottom stays at the designer bottom, with a floor of 70 px. In the
                    // one-row example: max(111, 72 + 35 + 8) = 115. The button's bounds count here
                    // whether or not the button is visible.
                    int newTop = Math.Max(originalGridTop, btnDeleteMergeCustomer.Bottom + spacing);
                    dgvCreditAccounts.Top = newTop;
                    dgvCreditAccounts.Height = Math.Max(70, originalGridBottom - newTop);
                }
                finally
                {
                    arrangingCustomerToolbar = false;
                }
            }

            // Reruns on resizes of the control and of the grid, since the grid's Right edge
            // follows its anchor. The first call below uses the designer size.
            SizeChanged += (sender, e) => ArrangeCustomerToolbar();
            dgvCreditAccounts.SizeChanged += (sender, e) => ArrangeCustomerToolbar();
            ArrangeCustomerToolbar();

            // True while a delete/merge runs, which keeps the button disabled and makes extra
            // clicks return during the await.
            bool customerActionInProgress = false;

            void UpdateCustomerMaintenanceControls()
            {
                // Enabled only for an admin, with no action running, and when the current row is
                // bound to a DataRowView, meaning it comes from the bound DataTable.
                btnDeleteMergeCustomer.Enabled = UserSession.IsAdmin
                    && !customerActionInProgress
                    && dgvCreditAccounts.CurrentRow?.DataBoundItem is DataRowView;
            }

            // Added alongside the designer-wired dgvCreditAccounts_SelectionChanged. Both handlers
            // run, in the order they were subscribed.
            dgvCreditAccounts.SelectionChanged += (sender, e) => UpdateCustomerMaintenanceControls();

            // The flag is set before awaiting, so repeated clicks are ignored. The finally block
            // clears it and re-enables the button even if the operation throws.
            btnDeleteMergeCustomer.Click += async (sender, e) =>
            {
                if (customerActionInProgress)
                    return;

                customerActionInProgress = true;
                UpdateCustomerMaintenanceControls();

                try
                {
                    await DeleteMergeCustomerAsync();
                }
                finally
                {
                    customerActionInProgress = false;
                    UpdateCustomerMaintenanceControls();
                }
            };

            // Takes the size and font of Record Payment so it fits the same button row;
            // ArrangeCreditButtons places it.
            var btnPrintReceipt = new Button
            {
                Name = "btnPrintCreditSaleReceipt",
                Text = "Print Receipt",
                Size = new Size(btnRecordPayment.Width, btnRecordPayment.Height),
                BackColor = Color.SteelBlue,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = btnRecordPayment.Font,
                Cursor = Cursors.Hand,
                Enabled = false
            };
            btnPrintReceipt.FlatAppearance.BorderSize = 0;
            Controls.Add(btnPrintReceipt);
            btnPrintReceipt.BringToFront();

            // Enables printing only when the sales grid has a SaleId column, its current row is
            // bound, and SaleId parses to a positive integer. A DBNull cell converts to "", fails
            // to parse and leaves the button disabled.
            void UpdateReceiptButton()
            {
                bool hasSelection = false;

                if (dgvCreditSales.Columns.Contains("SaleId") && dgvCreditSales.CurrentRow?.DataBoundItem is DataRowView)
                    hasSelection = int.TryParse(Convert.ToString(dgvCreditSales.CurrentRow.Cells["SaleId"].Value), out int saleId) && saleId > 0;

                btnPrintReceipt.Enabled = hasSelection;
            }

            // Hooked to selection, binding completion and data-source changes, so the button state
            // follows both user clicks and every rebind of the grid, including setting DataSource
            // to null.
            dgvCreditSales.SelectionChanged += (sender, e) => UpdateReceiptButton();
            dgvCreditSales.DataBindingComplete += (sender, e) => UpdateReceiptButton();
            dgvCreditSales.DataSourceChanged += (sender, e) => UpdateReceiptButton();

            // Checks again at click time. A missing column or row gives an information message, a
            // SaleId that is not a positive integer gives a warning, and an exception from the
            // preview form is shown in a message box rather than thrown.
            btnPrintReceipt.Click += (_, _) =>
            {
                if (!dgvCreditSales.Columns.Contains("SaleId") || dgvCreditSales.CurrentRow == null)
                {
                    MessageBox.Show(this, "Please select a credit sale.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (!int.TryParse(Convert.ToString(dgvCreditSales.CurrentRow.Cells["SaleId"].Value), out int saleId) || saleId <= 0)
                {
                    MessageBox.Show(this, "The selected sale could not be identified.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                try
                {
                    // Disposed by the using declaration once the modal preview closes.
                    using var receiptPreview = new ReceiptPreviewForm(saleId);
                    receiptPreview.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Unable to display the receipt.\n\n" + ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            // Originals for the credit-button layout. The bottom gap is 624 − (504 + 117) = 3 px
            // at the designer size and is kept as the control resizes.
            int originalSalesGridTop = dgvCreditSales.Top;
            int originalButtonsTop = btnRecordPayment.Top;
            int salesGridBottomGap = ClientSize.Height - dgvCreditSales.Bottom;

            // The array order is the left-to-right placement order.
            var creditButtons = new[]
            {
                btnRecordPayment,
                btnPaymentHistory,
                btnCustomerStatement,
                btnPrintReceipt
            };

            // Same reentrancy guard as the toolbar: setting dgvCreditSales.Height raises its
            // SizeChanged.
            bool arrangingCreditButtons = false;

            // Places the four buttons after the sales title on the designer button row. When they
            // do not all fit, they wrap onto rows that start at the grid's left edge below the
            // title. The sales grid then moves down beneath the lowest button.
            void ArrangeCreditButtons()
            {
                if (arrangingCreditButtons || IsDisposed)
                    return;

                arrangingCreditButtons = true;

                try
                {
                    // 10 px at 96 DPI, scaled, with a floor of 8.
                    int rowSpacing = Math.Max(8, (int)Math.Round(10 * deviceDpi / 96.0));
                    int availableRight = dgvCreditSales.Right - 4;
                    int x = lblCreditSalesTitle.Right + rowSpacing;
                    int y = originalButtonsTop;

                    // At the designer size and 96 DPI the buttons total 157 + 157 + 176 + 157 + 3
                    // × 10 = 677 px. They start at x = 27 + 274 + 10 = 311, and 311 + 677 = 988 ≤
                    // 1295 − 4 = 1291, so they stay on one row at y = 464.
                    int totalButtonWidth = rowSpacing * (creditButtons.Length - 1);

                    foreach (var button in creditButtons)
                        totalButtonWidth += button.Width;

                    // Try to fit all four buttons into one row first.
                    // If the panel is too narrow, move them to a compact second row
                    // instead of letting them spill outside the screen.
                    if (x + totalButtonWidth > availableRight)
                    {
                        x = dgvCreditSales.Left;
                        y = lblCreditSalesTitle.Bottom + rowSpacing;
                    }

                    int lineHeight = 0;

                    foreach (var button in creditButtons)
                    {
                        // A button wraps only when it would cross the right edge and is not
                        // already at the row start, so a button wider than the area is still
                        // placed instead of opening an empty row.
                        if (x + button.Width > availableRight && x > dgvCreditSales.Left)
                        {
                            x = dgvCreditSales.Left;
                            y += lineHeight + rowSpacing;
                            lineHeight = 0;
                        }

                        button.Location = new Point(x, y);
                        x += button.Width + rowSpacing;
                        lineHeight = Math.Max(lineHeight, button.Height);
                    }

                    int buttonRowsBottom = 0;

                    foreach (var button in creditButtons)
                        buttonRowsBottom = Math.Max(buttonRowsBottom, button.Bottom);

                    // The grid stays at least 5 px below the buttons and never above its designer
                    // top, and its bottom keeps the captured gap. In the one-row case: max(504,
                    // 464 + 35 + 5) = 504.
                    int gridTop = Math.Max(originalSalesGridTop, buttonRowsBottom + 5);
                    int gridBottom = ClientSize.Height - salesGridBottomGap;
                    int gridHeight = Math.Max(0, gridBottom - gridTop);

                    // Assigns only when something changed, which avoids needless move and resize
                    // events.
                    if (dgvCreditSales.Top != gridTop || dgvCreditSales.Height != gridHeight)
                    {
                        dgvCreditSales.Top = gridTop;
                        dgvCreditSales.Height = gridHeight;
                    }
                }
                finally
                {
                    arrangingCreditButtons = false;
                }
            }

            // Both layout routines listen to the control's SizeChanged; the toolbar one was
            // subscribed first and so runs first.
            SizeChanged += (sender, e) => ArrangeCreditButtons();
            dgvCreditSales.SizeChanged += (sender, e) => ArrangeCreditButtons();
            ArrangeCreditButtons();
            // Sets the initial state: with no data source there is no SaleId column, so Print
            // Receipt starts disabled.
            UpdateReceiptButton();

            // A context menu on the sales grid copies the current sale number.
            var salesReceiptMenu = new ContextMenuStrip();
            salesReceiptMenu.Items.Add("Copy Sale Number", null, (sender, e) =>
            {
                if (dgvCreditSales.CurrentRow == null) return;
                string saleNumber = Convert.ToString(dgvCreditSales.CurrentRow.Cells["SaleNumber"].Value) ?? "";
                // An empty or whitespace sale number is skipped, because Clipboard.SetText rejects
                // an empty string.
                if (!string.IsNullOrWhiteSpace(saleNumber))
                    Clipboard.SetText(saleNumber);
            });
            dgvCreditSales.ContextMenuStrip = salesReceiptMenu;
            dgvCreditSales.CellMouseDown += (sender, e) =>
            {
                // A right-click first makes the clicked row current, so the menu acts on that row
                // rather than on the row that was selected before.
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
                    dgvCreditSales.CurrentCell = dgvCreditSales.Rows[e.RowIndex].Cells["SaleNumber"];
            };

            // The first data load runs when the control loads, not in the constructor, and is
            // awaited inside the event handler.
            Load += async (_, _) =>
            {
                await LoadCreditAccountsWithProgressAsync();
            };
        }

        /// <summary>
        /// Filters customers by Name or Phone containing the trimmed text, and clears the filter
        /// when the text is blank. Input 50% becomes '%50[%]%', and a[b becomes '%a[[]b%'. If no
        /// rows remain, the sales grid is cleared.
        /// </summary>
        private void txtSearchCreditCustomer_TextChanged(object sender, EventArgs e)
        {
            // Does nothing until the grid is bound to a DataTable; before the first load
            // DataSource is null.
            if (dgvCreditAccounts.DataSource is not DataTable dataTable) return;
            string filter = txtSearchCreditCustomer.Text.Trim();
            // Brackets, % and * are wrapped in a single pass, so the brackets added by the
            // wrapping are not escaped again. Quotes are doubled so a name such as O'Brien stays
            // inside the string literal of the RowFilter expression.
            string escaped = Regex.Replace(filter.Replace("'", "''"), @"[\[\]%*]", "[$0]");
            // The grid shows the table's DefaultView, so setting RowFilter here changes the
            // visible rows without reloading any data.
            dataTable.DefaultView.RowFilter = string.IsNullOrWhiteSpace(filter) ? "" : $"Name LIKE '%{escaped}%' OR Phone LIKE '%{escaped}%'";
            // When the filter hides every row there is no customer to show, so the old sales are
            // removed.
            if (dgvCreditAccounts.Rows.Count == 0) dgvCreditSales.DataSource = null;
        }

        private void btnClearCreditCustomerSearch_Click(object sender, EventArgs e)
        {
            // Clearing raises TextChanged, which removes the filter; focus then returns to the box
            // for new typing.
            txtSearchCreditCustomer.Clear();
            txtSearchCreditCustomer.Focus();
        }

        /// <summary>
        /// Runs DatabaseHelper.GetCustomerCreditAccounts through LoadingHelper.RunAsync with a
        /// status message and binds the returned table. Calls made while a load is running, or
        /// after disposal, return at once.
        /// </summary>
        private async Task LoadCreditAccountsWithProgressAsync()
        {
            if (_creditAccountsLoading || IsDisposed || Disposing)
                return;

            _creditAccountsLoading = true;

            try
            {
                var result = await LoadingHelper.RunAsync(
                    this,
                    "Loading Credit Accounts...",
                    DatabaseHelper.GetCustomerCreditAccounts);

                // The control can be disposed while the query is awaited; in that case binding and
                // the error box are skipped.
                if (!IsDisposed && !Disposing)
                    LoadCreditAccounts(result);
            }
            catch (Exception ex)
            {
                if (!IsDisposed && !Disposing)
                {
                    MessageBox.Show(this, "Credit accounts could not be loaded.\n\n" + ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                _creditAccountsLoading = false;
            }
        }

        /// <summary>
        /// Binds the customers grid, querying the database synchronously when no table is passed
        /// in, as the Refresh and payment paths do. Columns are looked up by name and skipped if
        /// absent, so a result that lacks one still binds.
        /// </summary>
        private void LoadCreditAccounts(DataTable? accountsResult = null)
        {
            try
            {
                // Rebinding regenerates the columns, which is why the visibility and header
                // settings below are applied again after every bind.
                dgvCreditAccounts.DataSource = accountsResult ?? DatabaseHelper.GetCustomerCreditAccounts();

                DataGridViewColumn? customerIdColumn =
                    dgvCreditAccounts.Columns["CustomerId"];

                if (customerIdColumn != null)
                {
                    // Hidden from view but still read from the cells by the reselect, sales,
                    // payment, statement and delete/merge code.
                    customerIdColumn.Visible = false;
                }

                DataGridViewColumn? nameColumn =
                    dgvCreditAccounts.Columns["Name"];

                if (nameColumn != null)
                {
                    nameColumn.HeaderText = "Customer";
                }

                DataGridViewColumn? phoneColumn =
                    dgvCreditAccounts.Columns["Phone"];

                if (phoneColumn != null)
                {
                    phoneColumn.HeaderText = "Phone";
                }

                DataGridViewColumn? balanceColumn =
                    dgvCreditAccounts.Columns["OutstandingBalance"];

                if (balanceColumn != null)
                {
                    balanceColumn.HeaderText =
                        "Outstanding Balance";

                    // N2 gives two decimals with group separators in the current culture, such as
                    // 1234.5 → 1,234.50 under en-US.
                    balanceColumn.DefaultCellStyle.Format = "N2";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Credit accounts could not be loaded.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fills the lower grid with the current customer's credit sales, and clears it when no row
        /// is current or the id cell is empty. It runs on every selection change and after a
        /// refresh or payment.
        /// </summary>
        private void LoadSelectedCustomerCreditSales()
        {
            if (dgvCreditAccounts.CurrentRow == null)
            {
                dgvCreditSales.DataSource = null;
                return;
            }

            object customerValue =
                dgvCreditAccounts.CurrentRow.Cells["CustomerId"].Value;

            if (customerValue == null || customerValue == DBNull.Value)
            {
                dgvCreditSales.DataSource = null;
                return;
            }

            int customerId = Convert.ToInt32(customerValue);

            try
            {
                // The columns are regenerated on each bind. CreditSaleId and SaleId are hidden but
                // are read by the payment, history and receipt actions.
                dgvCreditSales.DataSource = DatabaseHelper.GetCustomerCreditSales(customerId);

                DataGridViewColumn? creditSaleIdColumn = dgvCreditSales.Columns["CreditSaleId"];

                if (creditSaleIdColumn != null)
                    creditSaleIdColumn.Visible = false;

                DataGridViewColumn? saleIdColumn = dgvCreditSales.Columns["SaleId"];

                if (saleIdColumn != null)
                    saleIdColumn.Visible = false;

                DataGridViewColumn? saleNumberColumn = dgvCreditSales.Columns["SaleNumber"];

                if (saleNumberColumn != null)
                    saleNumberColumn.HeaderText = "Sale Number";

                DataGridViewColumn? saleDateColumn = dgvCreditSales.Columns["SaleDate"];

                if (saleDateColumn != null)
                    saleDateColumn.HeaderText = "Sale Date";

                DataGridViewColumn? totalAmountColumn = dgvCreditSales.Columns["TotalAmount"];

                if (totalAmountColumn != null)
                {
                    totalAmountColumn.HeaderText = "Sale Total";
                    totalAmountColumn.DefaultCellStyle.Format = "N2";
                }

                DataGridViewColumn? creditAmountColumn = dgvCreditSales.Columns["CreditAmount"];

                if (creditAmountColumn != null)
                {
                    creditAmountColumn.HeaderText = "Credit Amount";
                    creditAmountColumn.DefaultCellStyle.Format = "N2";
                }

                DataGridViewColumn? initialPaymentColumn = dgvCreditSales.Columns["InitialPayment"];

                if (initialPaymentColumn != null)
                {
                    initialPaymentColumn.HeaderText = "Paid Initially";
                    initialPaymentColumn.DefaultCellStyle.Format = "N2";
                }

                DataGridViewColumn? paymentsReceivedColumn = dgvCreditSales.Columns["PaymentsReceived"];

                if (paymentsReceivedColumn != null)
                {
                    paymentsReceivedColumn.HeaderText = "Later Payments";
                    paymentsReceivedColumn.DefaultCellStyle.Format = "N2";
                }

                DataGridViewColumn? outstandingBalanceColumn = dgvCreditSales.Columns["OutstandingBalance"];

                if (outstandingBalanceColumn != null)
                {
                    outstandingBalanceColumn.HeaderText = "Balance Due";
                    outstandingBalanceColumn.DefaultCellStyle.Format = "N2";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Customer credit sales could not be loaded.\n\n" + ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Opens a modal picker listing every customer except the source and returns the chosen id,
        /// or null if the user cancels. Each item is a KeyValuePair, and DisplayMember "Value"
        /// shows its "ID: n | name | phone" text.
        /// </summary>
        private int? ChooseMergeDestination(int sourceCustomerId)
        {
            DataTable customers = DatabaseHelper.GetCustomers();

            using Form dialog = new Form
            {
                Text = "Select Customer Account to Keep",
                ShowIcon = false,
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ClientSize = new Size(580, 190),
                Font = this.Font
            };

            Label prompt = new Label
            {
                Text = "Select the existing customer account that should receive the credit sales:",
                Location = new Point(20, 20),
                Size = new Size(540, 45)
            };

            ComboBox customerList = new ComboBox
            {
                Location = new Point(20, 70),
                Width = 540,
                DropDownStyle = ComboBoxStyle.DropDownList,
                DisplayMember = "Value"
            };

            foreach (DataRow row in customers.Rows)
            {
                int customerId = Convert.ToInt32(row["Id"]);

                // The source customer is left out, so it cannot be picked as its own merge target.
                if (customerId == sourceCustomerId)
                    continue;

                // Convert.ToString turns DBNull into "", so a missing name or phone shows blank.
                string name = Convert.ToString(row["Name"]) ?? "";
                string phone = Convert.ToString(row["Phone"]) ?? "";

                customerList.Items.Add(new KeyValuePair<int, string>(
                    customerId,
                    $"ID: {customerId} | {name} | {phone}"));
            }

            Button btnContinue = new Button
            {
                Text = "Continue",
                Location = new Point(340, 135),
                Size = new Size(105, 35),
                Cursor = Cursors.Hand
            };

            Button btnCancel = new Button
            {
                Text = "Cancel",
                Location = new Point(455, 135),
                Size = new Size(105, 35),
                DialogResult = DialogResult.Cancel,
                Cursor = Cursors.Hand
            };

            // Continue has no DialogResult, which lets this handler refuse to close without a
            // selection. Cancel closes through its DialogResult, and CancelButton maps Escape to
            // it.
            btnContinue.Click += (_, _) =>
            {
                if (customerList.SelectedItem is not KeyValuePair<int, string>)
                {
                    MessageBox.Show(dialog, "Please select the customer account to keep.", "Merge Customers", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                dialog.DialogResult = DialogResult.OK;
                dialog.Close();
            };

            dialog.Controls.AddRange(new Control[] { prompt, customerList, btnContinue, btnCancel });
            dialog.CancelButton = btnCancel;

            // Any result other than OK, including Escape or the close box, returns null.
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return null;

            if (customerList.SelectedItem is KeyValuePair<int, string> selected)
                return selected.Key;

            return null;
        }

        /// <summary>
        /// Admin-only flow. Yes merges, No deletes and Cancel stops, with Cancel as the default. A
        /// merge then picks a target. A second Yes/No prompt, defaulting to No, must be confirmed
        /// before DeleteOrMergeCustomer runs. The grid is then refreshed and the returned count is
        /// reported. Errors are shown in a message box.
        /// </summary>
        private async Task DeleteMergeCustomerAsync()
        {
            // Checks admin again, although the button is visible only to admins.
            if (!UserSession.IsAdmin || dgvCreditAccounts.CurrentRow == null)
                return;

            DataGridViewRow row = dgvCreditAccounts.CurrentRow;
            int customerId = Convert.ToInt32(row.Cells["CustomerId"].Value);
            string name = Convert.ToString(row.Cells["Name"].Value) ?? "";
            string phone = Convert.ToString(row.Cells["Phone"].Value) ?? "";

            DialogResult choice = MessageBox.Show(
                this,
                $"Selected Customer: {name}\n" +
                $"Customer ID: {customerId}\n" +
                $"Phone: {phone}\n\n" +
                "What would you like to do?\n\n" +
                "YES — Merge into another customer account.\n" +
                "NO — Delete this account if it has no financial records.\n" +
                "CANCEL — Make no changes.",
                "Delete / Merge Customer",
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button3);

            if (choice == DialogResult.Cancel)
                return;

            try
            {
                int? destinationId = null;

                // For the No choice destinationId stays null, and both the confirmation text and
                // the success message treat null as a delete.
                if (choice == DialogResult.Yes)
                {
                    destinationId = ChooseMergeDestination(customerId);

                    if (destinationId == null)
                        return;
                }

                string operationDescription = destinationId == null
                    ? $"DELETE unused customer ID {customerId}"
                    : $"MERGE customer ID {customerId} into customer ID {destinationId.Value}";

                DialogResult finalConfirmation = MessageBox.Show(
                    this,
                    "You are about to:\n\n" +
                    operationDescription +
                    "\n\nThis operation cannot be undone.\n\nAre you absolutely sure?",
                    "Final Confirmation",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2);

                if (finalConfirmation != DialogResult.Yes)
                    return;

                // The returned count appears only in the merge message, as the number of credit
                // sales transferred.
                int transferred = DatabaseHelper.DeleteOrMergeCustomer(customerId, destinationId);

                // The refresh runs before the success message, so the grids show the change while
                // the message is open.
                await RefreshCreditAccountsGlobal();

                MessageBox.Show(
                    this,
                    destinationId == null
                        ? "Unused customer deleted successfully."
                        : $"Customer accounts merged successfully.\n\n" +
                          $"Credit sales transferred: {transferred}",
                    "Customer Accounts",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "The customer operation could not be completed.\n\n" + ex.Message,
                    "Customer Accounts",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Reloads synchronously. Unlike RefreshCreditAccountsGlobal, it neither restores the
        /// selection nor reapplies the search text.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            LoadCreditAccounts();
        }

        /// <summary>
        /// Wired in the designer, so every selection change, including those caused by rebinding,
        /// reloads the sales grid.
        /// </summary>
        private void dgvCreditAccounts_SelectionChanged(object sender, EventArgs e)
        {
            LoadSelectedCustomerCreditSales();
        }

        /// <summary>
        /// Needs a current customer and a current credit sale, and refuses a sale whose balance is
        /// zero or less. It opens RecordCreditPaymentForm and, on OK, records either an allocated
        /// or a plain payment depending on form.UsesAllocatedPayment. It then shows a receipt and
        /// reloads both grids.
        /// </summary>
        private void btnRecordPayment_Click(object sender, EventArgs e)
        {
            if (dgvCreditAccounts.CurrentRow == null)
            {
                MessageBox.Show("Please select a customer.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (dgvCreditSales.CurrentRow == null)
            {
                MessageBox.Show("Please select a credit sale.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int creditSaleId = Convert.ToInt32(dgvCreditSales.CurrentRow.Cells["CreditSaleId"].Value);
            string customerName = dgvCreditAccounts.CurrentRow.Cells["Name"].Value?.ToString() ?? string.Empty;
            string saleNumber = dgvCreditSales.CurrentRow.Cells["SaleNumber"].Value?.ToString() ?? string.Empty;
            decimal outstandingBalance = Convert.ToDecimal(dgvCreditSales.CurrentRow.Cells["OutstandingBalance"].Value);

            if (outstandingBalance <= 0)
            {
                MessageBox.Show("The selected credit sale has already been fully paid.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            int customerId = Convert.ToInt32(
                dgvCreditAccounts.CurrentRow.Cells["CustomerId"].Value);

            using (var form = new RecordCreditPaymentForm(
                customerName,
                saleNumber,
                outstandingBalance,
                customerId))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;

                try
                {
                    // One timestamp is used for both the database record and the receipt, so the
                    // two show the same time.
                    DateTime paymentDate = DateTime.Now;

                    if (form.UsesAllocatedPayment)
                    {
                        DatabaseHelper.RecordAllocatedCreditPayment(
                            creditSaleId,
                            paymentDate,
                            form.PaymentAmount,
                            form.PaymentAllocations,
                            form.Notes,
                            form.DepositId,
                            form.DepositApplied);
                    }
                    else
                    {
                        DatabaseHelper.RecordCreditPayment(
                            creditSaleId,
                            paymentDate,
                            form.PaymentAmount,
                            form.PaymentMethod,
                            form.Reference,
                            form.Notes);
                    }

                    // Computed from the form's values rather than read back from the database: a
                    // previous balance of 500 with a payment of 200 gives 300.
                    decimal newBalance = form.PreviousBalance - form.PaymentAmount;

                    MessageBox.Show("Credit payment recorded successfully.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // For allocated payments the receipt's reference is blank, matching the
                    // allocated call above, which passes no Reference.
                    using (var receipt = new CreditPaymentReceiptForm(
                        customerName,
                        saleNumber,
                        paymentDate,
                        form.PreviousBalance,
                        form.PaymentAmount,
                        newBalance,
                        form.PaymentMethod,
                        form.UsesAllocatedPayment ? string.Empty : form.Reference,
                        form.PaymentBreakdown))
                    {
                        receipt.ShowDialog(this);
                        // Runs after the receipt closes. The sales reload then uses whichever row
                        // is current after the rebind.
                        LoadCreditAccounts();
                        LoadSelectedCustomerCreditSales();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        "The credit payment could not be recorded.\n\n" +
                        ex.Message,
                        "DalleTra",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Opens the payment history of the selected credit sale. When it closes, the view
        /// refreshes while keeping the selected customer.
        /// </summary>
        private async void btnPaymentHistory_Click(object sender, EventArgs e)
        {
            if (dgvCreditAccounts.CurrentRow == null)
            {
                MessageBox.Show("Please select a customer.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (dgvCreditSales.CurrentRow == null)
            {
                MessageBox.Show("Please select a credit sale.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int creditSaleId = Convert.ToInt32(dgvCreditSales.CurrentRow.Cells["CreditSaleId"].Value);
            string customerName = dgvCreditAccounts.CurrentRow.Cells["Name"].Value?.ToString() ?? string.Empty;
            string saleNumber = dgvCreditSales.CurrentRow.Cells["SaleNumber"].Value?.ToString() ?? string.Empty;

            using var form = new CreditPaymentHistoryForm(creditSaleId, customerName, saleNumber);
            form.ShowDialog(this);
            await RefreshCreditAccountsGlobal();
        }

        /// <summary>
        /// Asks for a period, which defaults to the first of the current month through today, and
        /// rejects a From date later than To. It fetches the customer's transactions up to To and
        /// builds a string table with an opening balance, the rows in the period with running
        /// balances, and totals plus a closing balance. The table is shown in a report preview.
        /// </summary>
        private void btnCustomerStatement_Click(object sender, EventArgs e)
        {
            if (dgvCreditAccounts.CurrentRow == null)
            {
                MessageBox.Show("Please select a customer first.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int customerId = Convert.ToInt32(dgvCreditAccounts.CurrentRow.Cells["CustomerId"].Value);
            string customerName = dgvCreditAccounts.CurrentRow.Cells["Name"].Value?.ToString() ?? string.Empty;
            string phone = dgvCreditAccounts.CurrentRow.Cells["Phone"].Value?.ToString() ?? string.Empty;

            using var periodForm = new Form
            {
                Text = "Customer Statement Period",
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ClientSize = new Size(380, 210)
            };

            Label lblCustomer = new Label
            {
                Text = "Customer: " + customerName,
                Location = new Point(20, 15),
                Size = new Size(340, 25),
                Font = new Font("Segoe UI", 10F, FontStyle.Bold)
            };

            Label lblFrom = new Label
            {
                Text = "From Date:",
                Location = new Point(20, 60),
                AutoSize = true
            };

            DateTimePicker dtpFrom = new DateTimePicker
            {
                Format = DateTimePickerFormat.Short,
                Location = new Point(130, 55),
                Width = 210,
                Value = new DateTime(
                    DateTime.Today.Year,
                    DateTime.Today.Month,
                    1)
            };

            Label lblTo = new Label
            {
                Text = "To Date:",
                Location = new Point(20, 105),
                AutoSize = true
            };

            DateTimePicker dtpTo = new DateTimePicker
            {
                Format = DateTimePickerFormat.Short,
                Location = new Point(130, 100),
                Width = 210,
                Value = DateTime.Today
            };

            Button btnGenerate = new Button
            {
                Text = "Generate Statement",
                Location = new Point(170, 155),
                Size = new Size(170, 35),
                DialogResult = DialogResult.OK
            };

            periodForm.Controls.AddRange(new Control[] { lblCustomer, lblFrom, dtpFrom, lblTo, dtpTo, btnGenerate });
            // Enter triggers Generate. There is no Cancel button, so closing the window returns
            // Cancel and nothing is built.
            periodForm.AcceptButton = btnGenerate;

            if (periodForm.ShowDialog(this) != DialogResult.OK)
                return;

            // Keeping only the date part means any time within the From day counts as inside the
            // period.
            DateTime fromDate = dtpFrom.Value.Date;
            DateTime toDate = dtpTo.Value.Date;

            if (fromDate > toDate)
            {
                MessageBox.Show("The From date cannot be later than the To date.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // Rows are processed in the order they are returned, and the Balance column
                // accumulates in that order.
                DataTable source = DatabaseHelper.GetCustomerStatementTransactions(customerId, toDate);

                decimal openingBalance = 0;
                decimal running = 0;
                decimal periodDebits = 0;
                decimal periodCredits = 0;

                DataTable report = new DataTable();
                report.Columns.Add("Date", typeof(string));
                report.Columns.Add("Description", typeof(string));
                report.Columns.Add("Debit", typeof(string));
                report.Columns.Add("Credit", typeof(string));
                report.Columns.Add("Balance", typeof(string));

                foreach (DataRow row in source.Rows)
                {
                    DateTime date = Convert.ToDateTime(row["TransactionDate"]);
                    decimal debit = Convert.ToDecimal(row["Debit"]);
                    decimal credit = Convert.ToDecimal(row["Credit"]);

                    // Rows before From feed only the opening balance. For example, an earlier 1000
                    // sale and a 400 payment give an opening balance of 600, and a 300 sale inside
                    // the period then shows a balance of 900.
                    if (date.Date < fromDate)
                    {
                        openingBalance += debit - credit;
                        continue;
                    }

                    running += debit - credit;
                    periodDebits += debit;
                    periodCredits += credit;

                    // Zero amounts are shown blank; the balance is the opening balance plus the
                    // running total of the period.
                    report.Rows.Add(
                        date.ToString("dd/MM/yyyy HH:mm"),
                        Convert.ToString(row["Description"]),
                        debit == 0 ? "" : debit.ToString("N2"),
                        credit == 0 ? "" : credit.ToString("N2"),
                        (openingBalance + running).ToString("N2"));
                }

                DataRow openingRow = report.NewRow();
                openingRow["Date"] = fromDate.ToString("dd/MM/yyyy");
                openingRow["Description"] = "OPENING BALANCE";
                openingRow["Debit"] = "";
                openingRow["Credit"] = "";
                openingRow["Balance"] = openingBalance.ToString("N2");
                // Inserted at index 0 after the loop, because the opening balance is known only
                // once every earlier row has been seen.
                report.Rows.InsertAt(openingRow, 0);

                // Equals the last running balance. In the example above: 600 + 300 − 0 = 900.
                decimal closingBalance = openingBalance + periodDebits - periodCredits;

                // The totals cover only rows inside the period, not the earlier rows folded into
                // the opening balance.
                report.Rows.Add("", "TOTAL CREDIT SALES", periodDebits.ToString("N2"), "", "");
                report.Rows.Add("", "TOTAL PAYMENTS RECEIVED", "", periodCredits.ToString("N2"), "");
                report.Rows.Add("", "CLOSING BALANCE", "", "", closingBalance.ToString("N2"));

                string title = "CUSTOMER STATEMENT - " + customerName + (string.IsNullOrWhiteSpace(phone) ? "" : " (" + phone + ")");

                using var preview = new Printing.ReportPreviewForm(title, fromDate, toDate, report);
                preview.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Customer statement data could not be retrieved.\n\n" + ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
