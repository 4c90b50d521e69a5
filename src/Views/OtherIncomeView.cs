/*
 * A WinForms control for recording, listing and voiding "other income" entries. The constructor
 * builds an entry form, a filter bar and a history grid, wires their events, and loads history
 * when the control's Load event fires. Saving and voiding call DatabaseHelper and then reload the
 * grid synchronously through LoadHistory. The Filter button, Load and RefreshFromDatabaseAsync go
 * through LoadHistoryWithProgressAsync, which uses _historyLoading and _historyRefreshQueued to
 * merge overlapping reload requests into one running loop. The category dropdown combines a fixed
 * built-in list with managed custom categories, which admin sessions can edit in a modal dialog.
 */
using DalleTra.Data;
using DalleTra.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace DalleTra.Views;

public sealed class OtherIncomeView : UserControl
{
    private readonly DateTimePicker _incomeDate = new() { Format = DateTimePickerFormat.Short, Width = 195 };
    private readonly ComboBox _category = new() { Width = 190, MaxLength = 100 };
    private readonly TextBox _description = new() { Width = 255, MaxLength = 500 };
    /// <summary>
    /// NumericUpDown's Minimum defaults to 0, so negative amounts cannot be entered; SaveIncome
    /// also rejects 0.
    /// </summary>
    private readonly NumericUpDown _amount = new() { Width = 170, DecimalPlaces = 2, ThousandsSeparator = true, Maximum = 9999999999999999.99m };
    /// <summary>
    /// DropDownList keeps the payment method to one of the listed items, unlike _category, which
    /// stays editable so a new category can be typed.
    /// </summary>
    private readonly ComboBox _paymentMethod = new() { Width = 175, DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly TextBox _reference = new() { Width = 185, MaxLength = 255 };
    private readonly TextBox _notes = new() { Width = 300, Height = 80, MaxLength = 1000, Multiline = true, ScrollBars = ScrollBars.Vertical };
    private readonly Button _save = CreateButton("Record Income", Color.Teal);
    private readonly Button _void = CreateButton("Void Selected", Color.Firebrick);
    private readonly DateTimePicker _from = new() { Format = DateTimePickerFormat.Short, Width = 115 };
    private readonly DateTimePicker _to = new() { Format = DateTimePickerFormat.Short, Width = 115 };
    private readonly TextBox _search = new() { Width = 210 };
    private readonly Label _total = new() { AutoSize = true, Font = new Font("Segoe UI", 10F, FontStyle.Bold) };
    private readonly DataGridView _history = new();
    /// <summary>
    /// True while LoadHistoryWithProgressAsync is running its loop; other calls then only set
    /// _historyRefreshQueued instead of starting a second concurrent load.
    /// </summary>
    private bool _historyLoading;
    /// <summary>
    /// Set when a reload is requested during a load, or when fetched results turn out stale; the
    /// running loop checks it and fetches again.
    /// </summary>
    private bool _historyRefreshQueued;

    public OtherIncomeView()
    {
        Font = new Font("Segoe UI", 10F);
        BackColor = Color.White;
        Dock = DockStyle.Fill;

        // These built-ins stay in place if RefreshIncomeCategories fails, because it reads the
        // database before clearing Items.
        _category.Items.AddRange(["Commission", "Rent Received", "Interest", "Supplier Incentive", "Other"]);
        _paymentMethod.Items.AddRange(["Cash", "Mobile Money", "Card", "Bank Transfer", "Other"]);
        try { RefreshIncomeCategories(); }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Unable to load managed income categories.\n\n" + ex.Message, "Other Income",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        // Index 0 makes "Cash" the default payment method.
        _paymentMethod.SelectedIndex = 0;
        // Setting Text inside the handler raises TextChanged again, so the equality check ends
        // that second pass; the caret position is restored and clamped to the new length in case
        // formatting shortened the text.
        foreach (var field in new[] { _description, _notes })
            field.TextChanged += (_, _) => { var formatted = TitleCaseHelper.Format(field.Text); if (field.Text == formatted) return; var position = field.SelectionStart; field.Text = formatted; field.SelectionStart = Math.Min(position, field.Text.Length); };
        // The default filter range runs from the first day of the current month to today.
        _from.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        _to.Value = DateTime.Today;

        var main = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, BackColor = Color.White };
        main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // The entry area and filter bar get fixed heights; the grid row takes all remaining space.
        main.RowStyles.Add(new RowStyle(SizeType.Absolute, 215));
        main.RowStyles.Add(new RowStyle(SizeType.Absolute, 54));
        main.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var entry = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = false, WrapContents = true, Padding = new Padding(10, 5, 10, 3), BackColor = Color.WhiteSmoke };
        AddField(entry, "Income Date", _incomeDate, 210);
        AddField(entry, "Income Category", _category, 205, "Select or type new");
        AddField(entry, "Description", _description, 270);
        AddField(entry, "Amount", _amount, 185);
        AddField(entry, "Payment method", _paymentMethod, 190);
        AddField(entry, "Reference (optional)", _reference, 200);
        // Notes needs a taller container: the 80-pixel multiline box starts at Top 28 and reaches
        // 108, past the default height of 68.
        AddField(entry, "Notes (optional)", _notes, 315, null, 115);
        _save.Width = 145; _save.Height = 35; _save.Margin = new Padding(10, 24, 3, 3);
        entry.Controls.Add(_save);
        var manageCategory = CreateButton("Manage Category", Color.FromArgb(50, 65, 75));
        // The button is always created but added only for a logged-in admin; its width matches the
        // category combo above it.
        manageCategory.Width = _category.Width; manageCategory.Height = 35; manageCategory.Margin = new Padding(68, 24, 3, 3);
        manageCategory.Click += (_, _) => ShowManageCategoriesDialog();
        if (UserSession.IsLoggedIn && UserSession.IsAdmin) entry.Controls.Add(manageCategory);
        main.Controls.Add(entry, 0, 0);

        var filters = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = false, WrapContents = true, Padding = new Padding(10, 5, 10, 0) };
        AddFilter(filters, "From", _from); AddFilter(filters, "To", _to);
        AddFilter(filters, "Search income history", _search);
        var refresh = CreateButton("Filter", Color.FromArgb(50, 65, 75)); refresh.Width = 140; filters.Controls.Add(refresh);
        _void.Width = 130; _void.Enabled = false; filters.Controls.Add(_void);
        _total.Text = "Active income: 0.00"; _total.Margin = new Padding(15, 7, 3, 3);
        filters.Controls.Add(_total);
        filters.Controls.Add(new Label { Text = "ⓘ Double-click a row to view details", AutoSize = true, ForeColor = Color.DimGray, Font = new Font("Segoe UI", 9F), Margin = new Padding(15, 9, 3, 3) });
        main.Controls.Add(filters, 0, 1);

        _history.Dock = DockStyle.Fill; _history.BackgroundColor = Color.White; _history.ReadOnly = true;
        _history.AllowUserToAddRows = false; _history.AllowUserToDeleteRows = false; _history.MultiSelect = false;
        _history.SelectionMode = DataGridViewSelectionMode.FullRowSelect; _history.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        _history.RowHeadersVisible = false; _history.AllowUserToResizeRows = false;
        _history.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        _history.ColumnHeadersHeight = 30;
        main.Controls.Add(_history, 0, 2);
        Controls.Add(main);

        _save.Click += (_, _) => SaveIncome();
        refresh.Click += async (_, _) => await LoadHistoryWithProgressAsync();
        _void.Click += (_, _) => VoidSelected();
        _history.SelectionChanged += (_, _) => UpdateVoidButton();
        // HitTest returns -1 for headers and empty grid area, so the hand cursor appears only over
        // data cells.
        _history.MouseMove += (_, e) =>
        {
            var hit = _history.HitTest(e.X, e.Y);
            _history.Cursor = hit.RowIndex >= 0 && hit.ColumnIndex >= 0
                ? Cursors.Hand
                : Cursors.Default;
        };
        _history.MouseLeave += (_, _) => _history.Cursor = Cursors.Default;

        // A header double-click reports RowIndex -1 and is ignored; rows not bound to a
        // DataRowView open nothing.
        _history.CellDoubleClick += (_, e) =>
        {
            if (e.RowIndex >= 0)
            {
                var rowView = _history.Rows[e.RowIndex].DataBoundItem as DataRowView;
                if (rowView != null)
                {
                    ShowIncomeDetails(rowView.Row);
                }
            }
        };
        // Load fires once the control is first shown, which gives the initial history fill.
        Load += async (_, _) => await LoadHistoryWithProgressAsync();
    }

    private static Button CreateButton(string label, Color color) => new()
    {
        Text = label, BackColor = color, ForeColor = Color.White,
        FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand, Height = 32,
        Margin = new Padding(5, 4, 5, 4)
    };

    /// <summary>
    /// The label sits at the top, and the input at Top 28 below the 25-pixel label. The container
    /// is 68 high, or 80 when a hint label is placed at Top 58; containerHeight overrides both.
    /// </summary>
    private static void AddField(FlowLayoutPanel parent, string label, Control input, int width, string hint = null, int? containerHeight = null)
    {
        var container = new Panel { Width = width, Height = containerHeight ?? (hint == null ? 68 : 80), Margin = new Padding(5, 2, 5, 2) };
        container.Controls.Add(new Label { Text = label, Left = 1, Top = 0, Width = width - 4, Height = 25 });
        input.Left = 1; input.Top = 28;
        container.Controls.Add(input);
        if (hint != null) container.Controls.Add(new Label { Text = hint, Left = 1, Top = 58, Width = width - 4, Height = 18, Font = new Font("Segoe UI", 8F), ForeColor = Color.DimGray });
        parent.Controls.Add(container);
    }

    private static void AddFilter(FlowLayoutPanel parent, string label, Control input)
    {
        parent.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(5, 9, 2, 3) });
        input.Margin = new Padding(1, 3, 8, 3); parent.Controls.Add(input);
    }

    /// <summary>
    /// Reloads categories and then history. A category failure only shows a warning, and history
    /// still reloads.
    /// </summary>
    public async Task RefreshFromDatabaseAsync()
    {
        try { RefreshIncomeCategories(); }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Unable to refresh income categories.\n\n" + ex.Message,
                "Other Income", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        await LoadHistoryWithProgressAsync();
    }

    /// <summary>
    /// Rebuilds the combo with the built-ins first, then each custom name not already present
    /// ignoring case. For example, a custom "interest" is skipped because "Interest" exists. The
    /// current Text is captured first and written back after Clear, so a typed or selected value
    /// survives even if it is not in the new list.
    /// </summary>
    private void RefreshIncomeCategories()
    {
        string selected = _category.Text;
        // Fetched before Items.Clear, so an exception here leaves the existing items untouched.
        var custom = DatabaseHelper.GetManagedOtherIncomeCategories();
        string[] builtIn = ["Commission", "Rent Received", "Interest", "Supplier Incentive", "Other"];
        // BeginUpdate suppresses repainting while items are rebuilt; the finally guarantees
        // EndUpdate runs even if adding throws.
        _category.BeginUpdate();
        try
        {
            _category.Items.Clear();
            foreach (var category in builtIn) _category.Items.Add(category);
            foreach (var category in custom)
            {
                bool exists = false;
                foreach (var item in _category.Items)
                    if (string.Equals(item.ToString(), category, StringComparison.OrdinalIgnoreCase)) { exists = true; break; }
                if (!exists) _category.Items.Add(category);
            }
            _category.Text = selected;
        }
        finally { _category.EndUpdate(); }
    }

    /// <summary>
    /// Edits are held in customCategories and written to the database only by Save Changes. Cancel,
    /// or closing the dialog, writes nothing and leaves the main dropdown as it was.
    /// </summary>
    private void ShowManageCategoriesDialog()
    {
        if (!UserSession.IsAdmin) return;

        List<string> customCategories;
        try { customCategories = DatabaseHelper.GetManagedOtherIncomeCategories(); }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Unable to load income categories.\n\n" + ex.Message,
                "Manage Categories", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        string[] defaultCategories = ["Commission", "Rent Received", "Interest", "Supplier Incentive", "Other"];
        using var dialog = new Form
        {
            Text = "Manage Income Categories",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            ClientSize = new Size(550, 475),
            MaximizeBox = false,
            MinimizeBox = false,
            ShowInTaskbar = false,
            Font = new Font("Segoe UI", 10F)
        };

        var info = new Label
        {
            Text = "Manage reusable income categories.\nBuilt-in categories cannot be removed.",
            Left = 15,
            Top = 12,
            Width = 520,
            Height = 48
        };
        var list = new ListBox { Left = 15, Top = 65, Width = 520, Height = 225 };
        var newLabel = new Label
        {
            Text = "New Custom Category",
            Left = 15,
            Top = 303,
            Width = 300,
            Height = 23
        };
        var newCategory = new TextBox { Left = 15, Top = 330, Width = 345, MaxLength = 100 };
        var add = CreateButton("Add Category", Color.Teal);
        add.SetBounds(375, 328, 160, 34);
        var remove = CreateButton("Remove Selected", Color.Firebrick);
        remove.SetBounds(15, 380, 160, 34);
        remove.Enabled = false;
        var save = CreateButton("Save Changes", Color.Teal);
        save.SetBounds(280, 425, 125, 34);
        var cancel = CreateButton("Cancel", Color.FromArgb(80, 80, 80));
        cancel.SetBounds(415, 425, 120, 34);
        cancel.DialogResult = DialogResult.Cancel;

        // Built-ins are listed first with a " (Built-in)" suffix, then custom names sorted
        // ignoring case. So any list index below defaultCategories.Length is a built-in row.
        // Remove is disabled after each rebuild because the selection is gone.
        void RefreshList()
        {
            list.Items.Clear();
            foreach (var category in defaultCategories) list.Items.Add(category + " (Built-in)");
            customCategories.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (var category in customCategories) list.Items.Add(category);
            remove.Enabled = false;
        }

        // With five built-ins, indices 0–4 are protected and index 5 and up are custom; no
        // selection (-1) also disables Remove.
        list.SelectedIndexChanged += (_, _) => remove.Enabled = list.SelectedIndex >= defaultCategories.Length;
        add.Click += (_, _) =>
        {
            // The name is trimmed, then checked case-insensitively against both lists. For
            // example, " rent received " becomes "rent received", matches the built-in "Rent
            // Received" and is refused.
            var name = newCategory.Text.Trim();
            if (name.Length == 0) { MessageBox.Show(dialog, "Enter a category name.", "Manage Categories", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            foreach (var item in defaultCategories)
                if (string.Equals(item, name, StringComparison.OrdinalIgnoreCase)) { MessageBox.Show(dialog, "This is already a built-in category.", "Manage Categories", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            foreach (var item in customCategories)
                if (string.Equals(item, name, StringComparison.OrdinalIgnoreCase)) { MessageBox.Show(dialog, "This category already exists.", "Manage Categories", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            customCategories.Add(name);
            RefreshList();
            newCategory.Clear();
            newCategory.Focus();
        };
        remove.Click += (_, _) =>
        {
            // The index check is repeated here as well as in the selection handler, so a built-in
            // row is never removed.
            if (list.SelectedIndex < defaultCategories.Length) return;
            var selected = list.SelectedItem?.ToString();
            if (string.IsNullOrWhiteSpace(selected)) return;
            // Custom rows show the bare name without a suffix, so the selected text matches the
            // stored name directly.
            customCategories.RemoveAll(name => string.Equals(name, selected, StringComparison.OrdinalIgnoreCase));
            RefreshList();
        };
        // On success, DialogResult OK tells the caller to rebuild the dropdown. On failure the
        // dialog stays open with the unsaved edits intact.
        save.Click += (_, _) =>
        {
            try
            {
                DatabaseHelper.SaveManagedOtherIncomeCategories(customCategories);
                dialog.DialogResult = DialogResult.OK;
                dialog.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(dialog, "Unable to save income categories.\n\n" + ex.Message, "Manage Categories", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        };

        RefreshList();
        dialog.Controls.AddRange([info, list, newLabel, newCategory, add, remove, save, cancel]);
        dialog.CancelButton = cancel;
        // The dropdown is rebuilt only after a successful save; at that point the categories are
        // already stored, hence the separate warning if only the refresh fails.
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            try { RefreshIncomeCategories(); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Categories were saved, but the dropdown could not be refreshed.\n\n" + ex.Message,
                    "Manage Categories", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }

    /// <summary>
    /// Requires a trimmed category and description and an amount above zero, then asks for a Yes/No
    /// confirmation. The Save button is disabled for the duration of the database call.
    /// </summary>
    private void SaveIncome()
    {
        string category = _category.Text.Trim();
        string description = _description.Text.Trim();
        if (category.Length == 0 || description.Length == 0 || _amount.Value <= 0)
        {
            MessageBox.Show(this, "Enter a category, description and an amount greater than zero.",
                "Other Income", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        var confirm = MessageBox.Show(this,
            $"Record other income of {_amount.Value:N2} via {_paymentMethod.Text}?",
            "Confirm Other Income", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (confirm != DialogResult.Yes) return;

        _save.Enabled = false;
        try
        {
            DatabaseHelper.RecordOtherIncome(_incomeDate.Value, category, description,
                _amount.Value, _paymentMethod.Text, _reference.Text.Trim(), _notes.Text.Trim());
            // Date, category and payment method are kept for the next entry; only the
            // per-transaction fields are cleared.
            _description.Clear(); _reference.Clear(); _notes.Clear(); _amount.Value = 0;
            // This is the synchronous reload, which does not consult _historyLoading.
            LoadHistory();
            MessageBox.Show(this, "Other income recorded successfully.",
                "Other Income", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // On an exception the message tells the user to review history before trying again,
            // rather than simply retrying.
            MessageBox.Show(this, "Recording could not be confirmed. Review history before attempting again.\n\n" + ex.Message,
                "Other Income", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally { _save.Enabled = true; }
    }

    /// <summary>
    /// A call made while another is running only sets the queued flag and returns, and the running
    /// call's loop then repeats. Filter values are captured before the await. The callback discards
    /// the results and requeues if the filters changed or another request came in meanwhile. For
    /// example, if the To date changes during a fetch, those rows are dropped and the loop fetches
    /// again with the new date.
    /// </summary>
    private async Task LoadHistoryWithProgressAsync()
    {
        // A disposed control cannot show results or message boxes, so nothing is loaded.
        if (IsDisposed || Disposing) return;
        if (_historyLoading)
        {
            _historyRefreshQueued = true;
            return;
        }

        _historyLoading = true;
        try
        {
            do
            {
                // Cleared at the start of each pass so that only requests made during this pass
                // cause another one.
                _historyRefreshQueued = false;
                DateTime from = _from.Value.Date;
                DateTime to = _to.Value.Date;
                string search = _search.Text.Trim();
                // With From after To, LoadHistory shows its warning and returns without querying;
                // the finally still releases the loading flag.
                if (from > to)
                {
                    LoadHistory();
                    return;
                }

                await LoadingHelper.RunAsync(
                    this,
                    "Loading Other Income...",
                    () => DatabaseHelper.GetOtherIncomeHistory(
                        from,
                        to,
                        search),
                    records =>
                    {
                        // The control may have been disposed while the query was awaited.
                        if (IsDisposed || Disposing) return;
                        if (_historyRefreshQueued ||
                            _from.Value.Date != from ||
                            _to.Value.Date != to ||
                            _search.Text.Trim() != search)
                        {
                            _historyRefreshQueued = true;
                            return;
                        }
                        LoadHistory(records);
                    });
            }
            while (_historyRefreshQueued && !IsDisposed && !Disposing);
        }
        catch (Exception ex)
        {
            // Errors that arrive after disposal are dropped silently; otherwise the grid is
            // emptied and the total shows the unavailable state.
            if (IsDisposed || Disposing) return;
            _history.DataSource = null;
            _total.Text = "History unavailable";
            UpdateVoidButton();
            MessageBox.Show(this,
                "Unable to load Other Income history.\n\n" + ex.Message,
                "Other Income", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Released on every exit path, including the early returns and exceptions, so later
            // calls are not blocked forever.
            _historyLoading = false;
        }
    }

    /// <summary>
    /// Uses rows passed in by LoadHistoryWithProgressAsync, or queries with the current filters
    /// when none are given. It then hides internal columns, formats dates and amounts, totals
    /// active amounts, clears the selection and updates the Void button.
    /// </summary>
    private void LoadHistory(DataTable preloadedRecords = null)
    {
        // Checked here as well because SaveIncome and VoidSelected call this method directly.
        if (_from.Value.Date > _to.Value.Date)
        {
            MessageBox.Show(this, "The From date cannot be after the To date.", "Other Income",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        try
        {
            var records = preloadedRecords ?? DatabaseHelper.GetOtherIncomeHistory(
                _from.Value.Date, _to.Value.Date, _search.Text.Trim());
            _history.DataSource = records;
            // Columns are looked up by name and null-checked, so a column missing from the result
            // does not throw.
            foreach (var hidden in new[] { "Id", "Notes", "RecordedBy", "CreatedAt", "IsVoided", "VoidedAt", "VoidedBy", "VoidReason" })
                if (_history.Columns[hidden] != null) _history.Columns[hidden].Visible = false;
            var incomeDateColumn = _history.Columns["IncomeDate"];
            if (incomeDateColumn != null) { incomeDateColumn.HeaderText = "Date / Time"; incomeDateColumn.DefaultCellStyle.Format = "dd MMM yyyy HH:mm"; }
            var pm = _history.Columns["PaymentMethod"];
            if (pm != null) pm.HeaderText = "Payment Method";
            var amt = _history.Columns["Amount"];
            if (amt != null) amt.DefaultCellStyle.Format = "N2";
            var voided = _history.Columns["IsVoided"];
            if (voided != null) voided.HeaderText = "Voided";
            decimal total = 0;
            // Only rows not marked voided count toward the total. For example, an active 100.00
            // and a voided 50.00 give "Active income: 100.00". A value that cannot be converted
            // throws and falls into the catch below.
            foreach (DataRow row in records.Rows)
                if (!Convert.ToBoolean(row["IsVoided"])) total += Convert.ToDecimal(row["Amount"]);
            _total.Text = "Active income: " + total.ToString("N2");
            // Clearing the selection leaves no row selected, so UpdateVoidButton disables Void
            // after every reload.
            _history.ClearSelection();
            UpdateVoidButton();
        }
        catch (Exception ex)
        {
            _history.DataSource = null;
            _total.Text = "History unavailable";
            UpdateVoidButton();
            MessageBox.Show(this,
                "Unable to load Other Income history.\n\n" + ex.Message,
                "Other Income", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Void is enabled only for an admin with exactly one selected row that is bound to a
    /// DataRowView and not yet voided.
    /// </summary>
    private void UpdateVoidButton()
    {
        _void.Enabled = UserSession.IsAdmin && _history.SelectedRows.Count == 1 &&
            _history.SelectedRows[0].DataBoundItem is DataRowView view &&
            !Convert.ToBoolean(view.Row["IsVoided"]);
    }

    /// <summary>
    /// Builds a plain-text summary of one row and shows it in a read-only modal dialog.
    /// </summary>
    private void ShowIncomeDetails(DataRow row)
    {
        // A database null, or text that is empty after trimming, is shown as an em dash.
        static string GetText(DataRow record, string column)
        {
            if (record.IsNull(column))
                return "—";
            var value = Convert.ToString(record[column])?.Trim();
            return string.IsNullOrWhiteSpace(value) ? "—" : value;
        }
        // Dates in the dialog include seconds, unlike the grid's format, which stops at minutes.
        static string GetDate(DataRow record, string column)
        {
            if (record.IsNull(column))
                return "—";
            return Convert.ToDateTime(record[column]).ToString("dd MMM yyyy HH:mm:ss");
        }

        var details = string.Join(Environment.NewLine,
            "Transaction ID: " + GetText(row, "Id"),
            string.Empty,
            "Income Date / Time: " + GetDate(row, "IncomeDate"),
            "Category: " + GetText(row, "Category"),
            "Description: " + GetText(row, "Description"),
            $"Amount: {Convert.ToDecimal(row["Amount"]):N2}",
            "Payment Method: " + GetText(row, "PaymentMethod"),
            "Reference: " + GetText(row, "Reference"),
            "Status: " + GetText(row, "Status"),
            string.Empty,
            "ADDITIONAL INFORMATION",
            string.Empty,
            "Notes: " + GetText(row, "Notes"),
            "Recorded By: " + GetText(row, "RecordedBy"),
            "Created At: " + GetDate(row, "CreatedAt"),
            string.Empty,
            "VOID INFORMATION",
            string.Empty,
            "Voided At: " + GetDate(row, "VoidedAt"),
            "Voided By: " + GetText(row, "VoidedBy"),
            "Void Reason: " + GetText(row, "VoidReason"));
        // Close carries DialogResult OK and is the AcceptButton, so clicking it or pressing Enter
        // closes the dialog.
        using var dialog = new Form
        {
            Text = "Other Income - Transaction Details",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            ClientSize = new Size(540, 480),
            MaximizeBox = false,
            MinimizeBox = false,
            ShowInTaskbar = false,
            Font = new Font("Segoe UI", 10F)
        };
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            Padding = new Padding(12)
        };
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
        var detailsBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            BackColor = Color.White,
            Text = details
        };
        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.RightToLeft
        };
        var close = CreateButton("Close", Color.Teal);
        close.Width = 100;
        close.DialogResult = DialogResult.OK;
        buttons.Controls.Add(close);
        layout.Controls.Add(detailsBox, 0, 0);
        layout.Controls.Add(buttons, 0, 1);
        dialog.Controls.Add(layout);
        dialog.AcceptButton = close;
        dialog.ShowDialog(this);
    }

    /// <summary>
    /// Repeats the checks from UpdateVoidButton so the void only goes ahead when those conditions
    /// hold at click time. The Id is read before any dialog opens.
    /// </summary>
    private void VoidSelected()
    {
        if (!UserSession.IsAdmin || _history.SelectedRows.Count != 1 ||
            _history.SelectedRows[0].DataBoundItem is not DataRowView view ||
            Convert.ToBoolean(view.Row["IsVoided"])) return;
        int id = Convert.ToInt32(view.Row["Id"]);
        using var reasonForm = new Form
        {
            Text = "Void Other Income", StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(430, 180),
            MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false
        };
        reasonForm.Controls.Add(new Label { Text = "Reason for voiding (required):", Left = 15, Top = 15, AutoSize = true });
        var reason = new TextBox { Left = 15, Top = 47, Width = 400, Height = 65, Multiline = true, MaxLength = 500 };
        var confirm = CreateButton("Confirm Void", Color.Firebrick);
        confirm.SetBounds(285, 130, 130, 32);
        // Only Confirm Void returns OK; closing the window returns Cancel and nothing is voided.
        confirm.DialogResult = DialogResult.OK;
        reasonForm.Controls.Add(reason);
        reasonForm.Controls.Add(confirm);
        reasonForm.AcceptButton = confirm;
        if (reasonForm.ShowDialog(this) != DialogResult.OK) return;
        string reasonText = reason.Text.Trim();
        // An empty reason is rejected after the dialog has closed; the user must click Void again
        // to retry.
        if (reasonText.Length == 0)
        {
            MessageBox.Show(this, "A void reason is required.", "Other Income",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        if (MessageBox.Show(this,
            "Void this income record? This action will be audited and cannot be undone.",
            "Confirm Void", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;

        // Disabled during the call; the reload that follows clears the selection, so the button
        // stays disabled afterwards.
        _void.Enabled = false;
        try
        {
            DatabaseHelper.VoidOtherIncome(id, reasonText);
            LoadHistory();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Void could not be confirmed. Refresh history before retrying.\n\n" + ex.Message,
                "Other Income", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // The grid is reloaded even after a failure, so it shows the stored state and not what
            // was assumed.
            LoadHistory();
        }
    }
}
