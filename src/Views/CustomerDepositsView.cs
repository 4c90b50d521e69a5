/*
 * A Windows Forms control that lists customer deposit accounts in an upper grid and shows the
 * selected account's transactions in a lower grid, with toolbar actions to create, top up, refund,
 * reprint and print statements, plus an admin-only customer delete/merge button. On Load, accounts
 * and totals are fetched through LoadingHelper.RunAsync and handed to LoadAccounts, which binds
 * the grid, reapplies the search filter and reloads history. Selection in the accounts grid drives
 * LoadHistory and the delete/merge button state, and selection in the history grid drives the
 * reprint button. After each save, LoadAccounts re-queries the database and the operation's
 * receipt is opened by the OperationId the entry form supplied.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra.Views;

public sealed class CustomerDepositsView : UserControl
{
    /// <summary>
    /// When true, each transaction action returns early and the new, receive, refund, reprint,
    /// statement and delete/merge buttons are kept disabled, while accounts and history still load.
    /// </summary>
    readonly Boolean _previewOnly;
    /// <summary>
    /// Table bound to _accounts; the search box works through its DefaultView.RowFilter. It stays
    /// null until the first successful load, and ApplyFilter does nothing while it is null.
    /// </summary>
    DataTable? _accountData;
    readonly DataGridView _accounts = new();
    readonly DataGridView _history = new();
    readonly TextBox _search = new();
    readonly Label _summary = new();
    readonly Button _new = new();
    readonly Button _receive = new();
    readonly Button _refund = new();
    readonly Button _reprint = new();
    readonly Button _statement = new();
    readonly Button _deleteMergeCustomer = new();
    /// <summary>
    /// True for the whole delete/merge operation, so the button stays disabled and a second click
    /// returns immediately.
    /// </summary>
    Boolean _customerMergeInProgress;
    /// <summary>
    /// Blocks overlapping loads: a call made while a load is running returns at once and no reload
    /// is queued.
    /// </summary>
    Boolean _accountsLoading;
    readonly FlowLayoutPanel _totalsBar = new();
    readonly Label _receivedTotal = new();
    readonly Label _refundedTotal = new();
    readonly Label _heldTotal = new();

    /// <summary>
    /// Only builds the controls; data is not read until the Load event fires.
    /// </summary>
    public CustomerDepositsView(Boolean previewOnly = false)
    {
        _previewOnly = previewOnly;
        Dock = DockStyle.Fill;
        Font = new Font("Segoe UI", 10F);
        BackColor = Color.White;
        BuildView();
        // Loading is deferred to the Load event so the control exists and has a handle before
        // LoadingHelper runs against it.
        Load += async (_, _) => await LoadAccountsWithProgressAsync();
    }

    void BuildView()
    {
        FlowLayoutPanel toolbar = new()
        {
            Dock = DockStyle.Top,
            Height = 55,
            Padding = new Padding(10, 8, 10, 4),
            WrapContents = false,
            AutoScroll = true,
            BackColor = Color.WhiteSmoke
        };
        toolbar.Controls.Add(new Label
        {
            Text = "Find by: Name / Phone / Deposit",
            AutoSize = true,
            TextAlign = ContentAlignment.MiddleLeft,
            Margin = new Padding(3, 8, 4, 0)
        });
        _search.AutoSize = false;
        _search.Width = 375;
        _search.Height = 33;
        _search.Margin = new Padding(3, 3, 18, 3);
        // Each keystroke only changes the row filter on the table already loaded; no database
        // query runs.
        _search.TextChanged += (_, _) => ApplyFilter();
        toolbar.Controls.Add(_search);
        // SetupButton sets caption, width and click handler; the colours are applied separately by
        // StyleButton below.
        SetupButton(_new, "New Deposit", 135, (_, _) => CreateDeposit());
        SetupButton(_receive, "Add Money", 120, (_, _) => ReceiveDeposit());
        SetupButton(_refund, "Refund", 95, (_, _) => RefundDeposit());
        SetupButton(_reprint, "Print Receipt", 120, (_, _) => ReprintSelectedReceipt());
        SetupButton(_statement, "Print Statement", 145,
            (_, _) => PrintSelectedStatement());
        StyleButton(_new, Color.FromArgb(21, 101, 192));
        StyleButton(_receive, Color.FromArgb(46, 125, 50));
        StyleButton(_refund, Color.FromArgb(198, 40, 40));
        StyleButton(_reprint, Color.FromArgb(106, 27, 154));
        StyleButton(_statement, Color.FromArgb(55, 71, 79));
        toolbar.Controls.Add(_new);
        toolbar.Controls.Add(_receive);
        toolbar.Controls.Add(_refund);
        toolbar.Controls.Add(_reprint);
        toolbar.Controls.Add(_statement);
        Controls.Add(toolbar);

        Panel summaryBar = new()
        {
            Dock = DockStyle.Top,
            Height = 44,
            Padding = new Padding(0, 3, 18, 6),
            BackColor = Color.White
        };
        _summary.Dock = DockStyle.Fill;
        _summary.Padding = new Padding(15, 10, 6, 6);
        _summary.Text = "Customer deposit accounts";
        _deleteMergeCustomer.Text = "Delete / Merge Customer";
        _deleteMergeCustomer.Dock = DockStyle.Right;
        _deleteMergeCustomer.Width = 225;
        _deleteMergeCustomer.Height = 35;
        _deleteMergeCustomer.BackColor = Color.Firebrick;
        _deleteMergeCustomer.ForeColor = Color.White;
        _deleteMergeCustomer.FlatStyle = FlatStyle.Flat;
        _deleteMergeCustomer.FlatAppearance.BorderSize = 0;
        _deleteMergeCustomer.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        _deleteMergeCustomer.Cursor = Cursors.Hand;
        // Visibility is fixed for the session when the view is built; Enabled starts false and
        // UpdateDeleteMergeButton turns it on once a customer row is selected.
        _deleteMergeCustomer.Visible = UserSession.IsAdmin;
        _deleteMergeCustomer.Enabled = false;
        summaryBar.Controls.Add(_summary);
        summaryBar.Controls.Add(_deleteMergeCustomer);
        Controls.Add(summaryBar);

        _totalsBar.Dock = DockStyle.Top;
        _totalsBar.Height = 38;
        _totalsBar.Padding = new Padding(15, 8, 10, 3);
        _totalsBar.WrapContents = false;
        _totalsBar.AutoScroll = true;
        _totalsBar.BackColor = Color.White;
        foreach (Label total in new[] { _receivedTotal, _refundedTotal, _heldTotal })
        {
            total.AutoSize = true;
            total.Margin = new Padding(0, 0, 65, 0);
            total.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            _totalsBar.Controls.Add(total);
        }
        // Placeholder text shown until the first load replaces it with real totals.
        _receivedTotal.Text = "Today received: 0.00";
        _refundedTotal.Text = "Today refunded: 0.00";
        _heldTotal.Text = "Deposits held: 0.00";
        Controls.Add(_totalsBar);

        // Size is set before SplitterDistance and the minimum sizes so that a 270-pixel upper
        // panel and a 140-pixel lower panel fit inside the 540-pixel height; docking then resizes
        // the container.
        SplitContainer split = new()
        {
            Dock = DockStyle.Fill,
            Orientation = Orientation.Horizontal,
            Size = new Size(800, 540),
            SplitterDistance = 270,
            Panel1MinSize = 140,
            Panel2MinSize = 140
        };
        ConfigureGrid(_accounts);
        ConfigureGrid(_history);
        // Two handlers on the same event run in subscription order: history and the toolbar state
        // first, then the delete/merge button.
        _accounts.SelectionChanged += (_, _) => LoadHistory();
        _accounts.SelectionChanged += (_, _) => UpdateDeleteMergeButton();
        _deleteMergeCustomer.Click += async (_, _) => await DeleteMergeDepositCustomerAsync();
        _history.SelectionChanged += (_, _) => UpdateReceiptButton();
        split.Panel1.Controls.Add(_accounts);
        Label historyTitle = new()
        {
            Text = "TRANSACTION HISTORY (deposits, refunds and sales applications)",
            Dock = DockStyle.Top,
            Height = 33,
            Font = new Font("Segoe UI", 10F, FontStyle.Bold),
            Padding = new Padding(8, 7, 8, 0)
        };
        split.Panel2.Controls.Add(_history);
        split.Panel2.Controls.Add(historyTitle);
        Controls.Add(split);
        // BringToFront puts the split container first in z-order, so it is docked after the top
        // bars and fills only the space they leave.
        split.BringToFront();
    }

    static void SetupButton(Button button, String caption, Int32 width, EventHandler click)
    {
        button.Text = caption;
        button.Width = width;
        button.Height = 33;
        button.Click += click;
    }

    static void StyleButton(Button button, Color backgroundColor)
    {
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = 0;
        button.UseVisualStyleBackColor = false;
        button.BackColor = backgroundColor;
        button.ForeColor = Color.White;
        button.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        button.TextAlign = ContentAlignment.MiddleCenter;
        button.Cursor = Cursors.Hand;
        // Hover and pressed colours are derived from the base colour, 15 percent lighter and 15
        // percent darker.
        button.FlatAppearance.MouseOverBackColor = ControlPaint.Light(backgroundColor, 0.15F);
        button.FlatAppearance.MouseDownBackColor = ControlPaint.Dark(backgroundColor, 0.15F);
    }

    /// <summary>
    /// Read-only, single, full-row selection means CurrentRow always identifies at most one record,
    /// which the Selected* helpers depend on.
    /// </summary>
    internal static void ConfigureGrid(DataGridView grid)
    {
        grid.Dock = DockStyle.Fill;
        grid.ReadOnly = true;
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.MultiSelect = false;
        grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        grid.RowHeadersVisible = false;
        grid.BackgroundColor = Color.White;
    }

    /// <summary>
    /// Reads the hidden Id column of the current bound row. It returns 0 when there is no current
    /// row or it is not a DataRowView, and callers treat any value of 0 or less as no selection.
    /// </summary>
    int SelectedDepositId()
    {
        return _accounts.CurrentRow?.DataBoundItem is DataRowView row
            ? Convert.ToInt32(row["Id"]) : 0;
    }

    /// <summary>
    /// Same lookup as SelectedDepositId but on the hidden CustomerId column, with the same 0 for no
    /// selection.
    /// </summary>
    int SelectedCustomerId()
    {
        return _accounts.CurrentRow?.DataBoundItem is DataRowView row
            ? Convert.ToInt32(row["CustomerId"]) : 0;
    }

    /// <summary>
    /// Recomputed on each account selection change and before and after a delete/merge, so the flag
    /// and the selection are both reflected.
    /// </summary>
    void UpdateDeleteMergeButton()
    {
        _deleteMergeCustomer.Enabled = UserSession.IsAdmin
                                   && !_previewOnly
                                   && !_customerMergeInProgress
                                   && SelectedCustomerId() > 0;
    }

    /// <summary>
    /// Flow: Yes chooses merge, No chooses delete, Cancel stops. Merge adds a modal picker of the
    /// other customers. A final Yes/No confirmation follows, then
    /// DatabaseHelper.DeleteOrMergeCustomer runs with a null destination for delete, and the
    /// accounts are reloaded; the in-progress flag is cleared in finally on every path.
    /// </summary>
    async System.Threading.Tasks.Task DeleteMergeDepositCustomerAsync()
    {
        // Repeats the button's enabling rules and captures the bound row, so a stale click or an
        // empty grid does nothing.
        if (!UserSession.IsAdmin || _previewOnly || _customerMergeInProgress
                || _accounts.CurrentRow?.DataBoundItem is not DataRowView selectedRow)
            return;
        Int32 customerId = SelectedCustomerId();
        if (customerId <= 0) return;

        String selectedName = Convert.ToString(selectedRow["Customer"]) ?? "";
        String selectedPhone = Convert.ToString(selectedRow["Phone"]) ?? "";
        DialogResult action = MessageBox.Show(this,
            $"Customer: {selectedName}\n" +
            $"Customer ID: {customerId}\n" +
            $"Phone: {selectedPhone}\n\n" +
            "YES — Merge into another customer account.\nNO — Delete this customer if eligible.\nCANCEL — Make no changes.",
            "Delete / Merge Customer", MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
        // Button3 is the default, so pressing Enter on the first prompt cancels.
        if (action == DialogResult.Cancel) return;

        // Stays null on the No path; that null selects the delete wording and is passed as the
        // destination to the delete/merge call.
        Int32? destinationId = null;
        try
        {
            if (action == DialogResult.Yes)
            {
                // The picker uses the full customer list, so a customer with no deposit account
                // can still be chosen as the destination.
                DataTable customers = DatabaseHelper.GetCustomers();
                using Form dialog = new()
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
                Label prompt = new()
                {
                    Text = "Select the customer account that should receive the deposits:",
                    Location = new Point(20, 20),
                    Size = new Size(540, 40)
                };
                // DisplayMember "Value" shows the KeyValuePair text, while Key carries the
                // customer id read back on Continue.
                ComboBox customerList = new()
                {
                    Location = new Point(20, 70),
                    Width = 540,
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    DisplayMember = "Value"
                };
                foreach (DataRow row in customers.Rows)
                {
                    Int32 id = Convert.ToInt32(row["Id"]);
                    // The selected customer is left out so it cannot be merged into itself.
                    if (id == customerId) continue;
                    String name = Convert.ToString(row["Name"]) ?? "";
                    String phone = Convert.ToString(row["Phone"]) ?? "";
                    customerList.Items.Add(new System.Collections.Generic.KeyValuePair<Int32, String>(
                        id, $"ID: {id} | {name} | {phone}"));
                }
                Button ok = new()
                {
                    Text = "Continue", Location = new Point(340, 135),
                    Size = new Size(105, 35), Cursor = Cursors.Hand
                };
                Button cancel = new()
                {
                    Text = "Cancel", Location = new Point(455, 135),
                    Size = new Size(105, 35), DialogResult = DialogResult.Cancel,
                    Cursor = Cursors.Hand
                };
                // Continue has no DialogResult of its own, so the dialog stays open when nothing
                // is picked. Otherwise the closure sets destinationId before closing with OK.
                ok.Click += (_, _) =>
                {
                    if (customerList.SelectedItem is not
                        System.Collections.Generic.KeyValuePair<Int32, String> destination)
                    {
                        MessageBox.Show(dialog, "Please select the customer account to keep.",
                            "Merge Customers", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    destinationId = destination.Key;
                    dialog.DialogResult = DialogResult.OK;
                    dialog.Close();
                };
                dialog.Controls.AddRange(new Control[] { prompt, customerList, ok, cancel });
                // Escape triggers Cancel, and any result other than OK leaves the method before
                // anything changes; finally still runs.
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
            }

            String operation = destinationId.HasValue
                ? $"MERGE customer ID {customerId} into customer ID {destinationId.Value}"
                : $"DELETE customer ID {customerId}";
            // Button2 (No) is the default, so Enter on the final confirmation does nothing.
            if (MessageBox.Show(this, "You are about to:\n\n" + operation +
                    "\n\nAll eligible credit sales and deposit accounts will be handled together.\n\n" +
                    "This operation cannot be undone.\n\nAre you absolutely sure?",
                    "Final Confirmation", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2)
                != DialogResult.Yes)
                return;

            // The flag is set and the button refreshed before the database call, so the button is
            // disabled while the call runs; the call itself is not awaited.
            _customerMergeInProgress = true;
            UpdateDeleteMergeButton();
            Int32 transferred = DatabaseHelper.DeleteOrMergeCustomer(customerId, destinationId);
            // If a load is already in progress, this returns without reloading because of
            // _accountsLoading.
            await LoadAccountsWithProgressAsync();
            // The transferred count is reported only for a merge; the delete message ignores it.
            MessageBox.Show(this,
                destinationId.HasValue
                    ? $"Customer accounts merged successfully.\n\n" +
                      $"Credit sales transferred: {transferred}"
                    : "Unused customer deleted successfully.",
                "Customer Accounts", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // Errors from the customer lookup, the delete/merge call or the reload all end here;
            // no UI state other than the flag is reset.
            MessageBox.Show(this, "The customer operation could not be completed.\n\n" + ex.Message,
                "Customer Accounts", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            _customerMergeInProgress = false;
            UpdateDeleteMergeButton();
        }
    }

    /// <summary>
    /// 0 when nothing is selected; LoadHistory enables Refund only when this is above zero.
    /// </summary>
    Decimal SelectedBalance()
    {
        return _accounts.CurrentRow?.DataBoundItem is DataRowView row
            ? Convert.ToDecimal(row["Balance"]) : 0m;
    }

    async System.Threading.Tasks.Task LoadAccountsWithProgressAsync()
    {
        // Returns without work if a load is already running or the control is being disposed.
        if (_accountsLoading || IsDisposed || Disposing) return;
        _accountsLoading = true;
        try
        {
            var result = await LoadingHelper.RunAsync(
                this,
                "Loading Customer Deposits...",
                () =>
                {
                    // The delegate returns one tuple; when the tables are missing, accounts and
                    // totals stay null and LoadAccounts shows the upgrade message.
                    Boolean installed = CustomerDepositLedger.TablesInstalled();
                    DataTable? accounts = null;
                    (Decimal received, Decimal refunded, Decimal held)? totals = null;
                    if (installed)
                    {
                        accounts = CustomerDepositLedger.GetAccounts();
                        totals = CustomerDepositAccounting.GetDepositTotals();
                    }
                    return (installed, accounts, totals);
                });

            // The control may be disposed while awaiting, so it is checked again before the grid
            // is touched.
            if (!IsDisposed && !Disposing)
                LoadAccounts(result.installed, result.accounts, result.totals);
        }
        catch (Exception ex)
        {
            // On failure all five toolbar buttons are disabled, but the grids keep whatever they
            // last showed.
            if (!IsDisposed && !Disposing)
            {
                _summary.Text = "Unable to load deposit accounts. " + ex.Message;
                _new.Enabled = false;
                _receive.Enabled = false;
                _refund.Enabled = false;
                _reprint.Enabled = false;
                _statement.Enabled = false;
            }
        }
        finally
        {
            _accountsLoading = false;
        }
    }

    /// <summary>
    /// Called with prefetched results after an async load, or with no arguments after a save, in
    /// which case each null argument is replaced by a direct synchronous query.
    /// </summary>
    void LoadAccounts(
        Boolean? installedResult = null,
        System.Data.DataTable? accountsResult = null,
        (Decimal received, Decimal refunded, Decimal held)? totalsResult = null)
    {
        try
        {
            if (!(installedResult ?? CustomerDepositLedger.TablesInstalled()))
            {
                _summary.Text = "Customer Deposits requires the approved SERVER database upgrade. " +
                                "No database changes were made.";
                _accounts.DataSource = null;
                _history.DataSource = null;
                // The chained assignment disables all five toolbar buttons in one statement.
                _new.Enabled = _receive.Enabled = _refund.Enabled =
                    _reprint.Enabled = _statement.Enabled = false;
                _receivedTotal.Text = _refundedTotal.Text = _heldTotal.Text = "";
                return;
            }

            // A new table has an empty RowFilter; the ApplyFilter call below restores the current
            // search text.
            _accountData = accountsResult ?? CustomerDepositLedger.GetAccounts();
            _accounts.DataSource = _accountData;
            // Id and CustomerId are hidden but stay in the table, where SelectedDepositId and
            // SelectedCustomerId read them.
            if (_accounts.Columns.Contains("Id")) _accounts.Columns["Id"].Visible = false;
            if (_accounts.Columns.Contains("CustomerId")) _accounts.Columns["CustomerId"].Visible = false;
            if (_accounts.Columns.Contains("Balance"))
                _accounts.Columns["Balance"].DefaultCellStyle.Format = "N2";
            // Only New is set here; the other actions depend on the selected row and are set by
            // LoadHistory.
            _new.Enabled = !_previewOnly;
            _summary.Text = _previewOnly
                ? "PREVIEW ONLY — Deposit transactions are disabled until the database upgrade, "
                  + "checkout, and reporting are verified."
                : "Customer Deposits — Receive, Top up or Refund money held for future sales.";
            var totals = totalsResult ?? CustomerDepositAccounting.GetDepositTotals();
            // N2 formats to two decimals with the current culture's separators, for example 1234.5
            // as 1,234.50 where a comma is the group separator.
            _receivedTotal.Text = $"Today received: {totals.received:N2}";
            _refundedTotal.Text = $"Today refunded: {totals.refunded:N2}";
            _heldTotal.Text = $"Deposits held: {totals.held:N2}";
            // Filtering runs before LoadHistory so the history and button states follow whichever
            // row is current after the filter.
            ApplyFilter();
            LoadHistory();
        }
        catch (Exception ex)
        {
            _summary.Text = "Unable to load deposit accounts. " + ex.Message;
            _new.Enabled = _receive.Enabled = _refund.Enabled =
                _reprint.Enabled = _statement.Enabled = false;
        }
    }

    /// <summary>
    /// Public entry point that reuses the same guarded async load, so a refresh requested during a
    /// load is dropped.
    /// </summary>
    public System.Threading.Tasks.Task RefreshDepositsGlobal()
    {
        return LoadAccountsWithProgressAsync();
    }

    /// <summary>
    /// Escapes the search text for a DataView filter: single quotes are doubled, and [ ] % * are
    /// wrapped in brackets so they match literally. For example, 50% becomes 50[%] and O'Brien
    /// becomes O''Brien.
    /// </summary>
    void ApplyFilter()
    {
        if (_accountData is null) return;
        String text = System.Text.RegularExpressions.Regex.Replace(
            _search.Text.Trim().Replace("'", "''"), @"[\[\]%*]", "[$0]");
        // Blank text clears the filter; otherwise a row matches when any of the four columns
        // contains the text.
        _accountData.DefaultView.RowFilter = String.IsNullOrWhiteSpace(text)
            ? ""
            : $"Customer LIKE '%{text}%' OR Phone LIKE '%{text}%' OR "
              + $"Job LIKE '%{text}%' OR DepositNumber LIKE '%{text}%'";
    }

    /// <summary>
    /// Sets the toolbar state from the selection before reading history, so the buttons are right
    /// even if the history query fails.
    /// </summary>
    void LoadHistory()
    {
        Int32 id = SelectedDepositId();
        _statement.Enabled = !_previewOnly && id > 0;
        _receive.Enabled = !_previewOnly && id > 0;
        // Refund also requires an admin and a positive balance; receive and statement only need a
        // selection.
        _refund.Enabled = !_previewOnly && id > 0 && SelectedBalance() > 0m
                          && UserSession.IsAdmin;
        // With no selection the history grid is cleared and Reprint is disabled through
        // UpdateReceiptButton.
        if (id <= 0) { _history.DataSource = null; UpdateReceiptButton(); return; }
        try
        {
            _history.DataSource = CustomerDepositLedger.GetTransactions(id);
            if (_history.Columns.Contains("Amount"))
                _history.Columns["Amount"].DefaultCellStyle.Format = "N2";
            if (_history.Columns.Contains("OperationId"))
                _history.Columns["OperationId"].Visible = false;
            UpdateReceiptButton();
        }
        catch (Exception ex) { _summary.Text = "Unable to read deposit history. " + ex.Message; }
    }

    /// <summary>
    /// The same entry form serves all three actions, built with (true, false) here, (false, false)
    /// for receive and (false, true) for refund.
    /// </summary>
    void CreateDeposit()
    {
        if (_previewOnly) return;
        using CustomerDepositEntryForm form = new(true, false);
        if (form.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            int depositId;
            // The payment method text decides the call: "Split Payment" passes the form's
            // SplitPayments instead of a single method and reference.
            if (form.PaymentMethod == "Split Payment")
            {
                depositId = CustomerDepositLedger.CreateSplit(
                    form.CustomerId, form.Job, form.ExpectedDate, form.Amount,
                    form.SplitPayments, form.Notes, form.OperationId);
            }
            else
            {
                depositId = CustomerDepositLedger.Create(
                    form.CustomerId, form.Job, form.ExpectedDate, form.Amount, form.PaymentMethod,
                    form.Reference, form.Notes, form.OperationId);
            }
            MessageBox.Show(this, $"Deposit account #{depositId} created. Deposit received: {form.Amount:N2}.",
                "Deposit recorded", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Reloads synchronously, then opens the receipt using the same OperationId that was
            // passed to the ledger.
            LoadAccounts();
            ShowReceipt(form.OperationId);
        }
        catch (Exception ex)
        {
            ShowSaveFailure(ex);
        }
    }

    /// <summary>
    /// The deposit id is read before the dialog opens, so the money goes to the row selected when
    /// Add Money was clicked.
    /// </summary>
    void ReceiveDeposit()
    {
        if (_previewOnly) return;
        Int32 id = SelectedDepositId();
        if (id <= 0) return;
        using CustomerDepositEntryForm form = new(false, false);
        if (form.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            if (form.PaymentMethod == "Split Payment")
            {
                CustomerDepositLedger.ReceiveSplit(
                    id, form.Amount, form.SplitPayments, form.Notes, form.OperationId);
            }
            else
            {
                CustomerDepositLedger.Receive(
                    id, form.Amount, form.PaymentMethod, form.Reference, form.Notes, form.OperationId);
            }
            LoadAccounts();
            ShowReceipt(form.OperationId);
        }
        catch (Exception ex)
        {
            ShowSaveFailure(ex);
        }
    }

    void RefundDeposit()
    {
        if (_previewOnly) return;
        Int32 id = SelectedDepositId();
        // The admin check is repeated here even though the Refund button already requires it. This
        // path has no split-payment option.
        if (id <= 0 || !UserSession.IsAdmin) return;
        using CustomerDepositEntryForm form = new(false, true);
        if (form.ShowDialog(this) != DialogResult.OK) return;
        try { CustomerDepositLedger.Refund(id, form.Amount, form.PaymentMethod, form.Reference, form.Notes, form.OperationId); LoadAccounts(); ShowReceipt(form.OperationId); }
        catch (Exception ex) { ShowSaveFailure(ex); }
    }

    /// <summary>
    /// Parses OperationId from the current history row. It returns Guid.Empty when there is no row
    /// or the value is empty or not a valid Guid, for example a DBNull, which converts to an empty
    /// string.
    /// </summary>
    Guid SelectedReceiptId()
    {
        return _history.CurrentRow?.DataBoundItem is DataRowView row
               && Guid.TryParse(Convert.ToString(row["OperationId"]), out Guid id) ? id : Guid.Empty;
    }

    void UpdateReceiptButton()
    {
        // Reprint is enabled only for a history row with a parseable OperationId, and never in
        // preview mode.
        _reprint.Enabled = !_previewOnly && SelectedReceiptId() != Guid.Empty;
    }

    void PrintSelectedStatement()
    {
        int id = SelectedDepositId();
        // Unlike the transaction actions, this does not check preview mode; it relies on the
        // Statement button's enabled state.
        if (id <= 0) { MessageBox.Show(this, "Please select a customer deposit account first.", "Customer Deposit Statement", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
        try { using CustomerDepositStatementForm statement = new(id); statement.ShowDialog(this); }
        catch (Exception ex) { MessageBox.Show(this, "Customer deposit statement could not be opened.\n\n" + ex.Message, "Customer Deposit Statement", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    void ReprintSelectedReceipt()
    {
        if (_previewOnly) return;
        Guid id = SelectedReceiptId();
        if (id != Guid.Empty) ShowReceipt(id);
    }

    /// <summary>
    /// A receipt failure only warns, because the transaction is already saved; save failures go to
    /// ShowSaveFailure instead.
    /// </summary>
    void ShowReceipt(Guid operationId)
    {
        try
        {
            using CustomerDepositReceiptForm receipt = new(operationId);
            receipt.ShowDialog(this);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this,
                "The deposit transaction was saved, but its receipt could not be opened. " +
                "You can reprint it from transaction history.\n\n" + ex.Message,
                "Receipt unavailable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// After the warning it reloads, so the grids show what the database now holds and the user can
    /// check whether the save went through before paying again.
    /// </summary>
    void ShowSaveFailure(Exception ex)
    {
        MessageBox.Show(this, "The transaction could not be confirmed.\n\n" + ex.Message +
            "\n\nIf the connection dropped during saving, refresh and review the account before trying the payment again.", "Deposit transaction not confirmed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        LoadAccounts();
    }
}
