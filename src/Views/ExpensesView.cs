/*
 * Runs an expense screen: a form to record or edit one expense, a grid of stored expenses with a
 * running total, and a date-range filter, all backed by DatabaseHelper calls. Which rows load is
 * set by _showAllExpenseDates, which picks every row over the range in _appliedExpenseFrom and
 * _appliedExpenseTo, while _globalExpenseDateFilterActive makes RefreshExpensesGlobal query the
 * pickers' current range instead. Each successful load rebinds the grid, clears the selection,
 * disables Edit and Delete and recomputes the total. editingExpenseId switches Save between insert
 * and update, and each path that ends an edit resets it together with the Save text and the Cancel
 * Edit button.
 */
using DalleTra.Data;
using DalleTra.Helpers;
using MySqlConnector;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DalleTra.Views;

public partial class ExpensesView : UserControl
{
    /// <summary>
    /// Set true by the extra Filter handler attached in OnLoad when the picked range is valid, and
    /// false by the extra Clear handler; only RefreshExpensesGlobal reads it.
    /// </summary>
    private bool _globalExpenseDateFilterActive = false;
    /// <summary>
    /// Null while adding; holds the Id of the row being edited from an Edit click until a save,
    /// delete or cancel, making Save call UpdateExpense and RefreshExpensesGlobal refuse to run.
    /// </summary>
    private int? editingExpenseId = null;
    /// <summary>
    /// True after Clear, false after a successful Filter; when true, loads fetch every expense and
    /// LoadExpenses widens the pickers to the data's date span.
    /// </summary>
    private bool _showAllExpenseDates = false;
    /// <summary>
    /// Last range actually queried, set in the constructor and by a successful Filter, always
    /// without a time part; changing a picker alone does not change what later reloads fetch.
    /// </summary>
    private DateTime _appliedExpenseFrom;
    private DateTime _appliedExpenseTo;
    /// <summary>
    /// Stops LoadExpensesWithProgressAsync from starting a second run while one is still awaiting.
    /// </summary>
    private bool _expensesLoading;

    /// <summary>
    /// base.OnLoad raises Load, so the load wired in the constructor starts before the handlers
    /// below are attached.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (DesignMode) return;

        // Added after the Click handlers wired in InitializeComponent, so on each click these run
        // after btnFilterExpenses_Click and btnClearExpenseFilter_Click.
        btnFilterExpenses.Click += async (_, _) =>
        {
            // A reversed range leaves the flag unchanged, as btnFilterExpenses_Click warns and
            // loads nothing in that case.
            if (dtpExpenseFrom.Value.Date > dtpExpenseTo.Value.Date)
                return;

            _globalExpenseDateFilterActive = true;
        };

        btnClearExpenseFilter.Click += async (_, _) =>
        {
            _globalExpenseDateFilterActive = false;
        };
    }
    /// <summary>
    /// Reloads the grid on request from outside the control, choosing the query by the filter
    /// flags; while an edit is open it only shows a message and leaves the form as it is.
    /// </summary>
    public async Task RefreshExpensesGlobal()
    {
        if (editingExpenseId.HasValue)
        {
            MessageBox.Show(
                "Finish saving or cancel the expense edit before refreshing.\n\nYour changes have been preserved.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
            return;
        }

        // The flags and dates are copied to locals so the query delegate reads no controls or
        // fields and sees the values as they were at the call.
        bool filtered = _globalExpenseDateFilterActive;
        DateTime fromDate = dtpExpenseFrom.Value.Date;
        DateTime toDate = dtpExpenseTo.Value.Date;
        bool showAllDates = _showAllExpenseDates;
        DateTime appliedFrom = _appliedExpenseFrom;
        DateTime appliedTo = _appliedExpenseTo;

        // btnFilterExpenses_Click is called here only for its warning; with From after To it
        // returns before querying.
        if (filtered && fromDate > toDate)
        {
            btnFilterExpenses_Click(this, EventArgs.Empty);
            return;
        }

        // Three cases: with the flag on, the pickers' current range is queried, for example the
        // 1st to the 10th even if the applied range is the whole month; otherwise all rows when
        // _showAllExpenseDates is set; otherwise the last applied range.
        DataTable expenses = await LoadingHelper.RunAsync(
            this,
            "Loading Expenses...",
            () => filtered
                ? DalleTra.Data.DatabaseHelper.GetExpensesByDateRange(fromDate, toDate)
                : showAllDates
                    ? DalleTra.Data.DatabaseHelper.GetExpenses()
                    : DalleTra.Data.DatabaseHelper.GetExpensesByDateRange(appliedFrom, appliedTo));
        // The control may have closed while the query ran, and its controls must not be touched
        // then.
        if (IsDisposed || Disposing) return;

        // The filtered result is bound directly instead of through LoadExpenses, so the history
        // label and pickers stay as they were; the selection reset and total repeat LoadExpenses'
        // last steps.
        if (filtered)
        {
            dgvExpenses.DataSource = expenses;
            dgvExpenses.ClearSelection();
            btnEditExpense.Enabled = false;
            btnDeleteExpense.Enabled = false;
            UpdateExpenseTotal();
        }
        else
        {
            LoadExpenses(expenses);
        }
    }

    /// <summary>
    /// Created in code and added to Controls in the constructor; visible only while an edit is
    /// open.
    /// </summary>
    private readonly Button _cancelEditExpense = new Button();

    public ExpensesView()
    {
        InitializeComponent();
                // Reformats ExpenseDate cells, including values that arrive as text; other
                // columns, header cells and null or DBNull values keep the grid's default
                // formatting.
                dgvExpenses.CellFormatting += (_, e) =>
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            if (dgvExpenses.Columns[e.ColumnIndex].Name != "ExpenseDate")
                return;

            if (e.Value == null || e.Value == DBNull.Value)
                return;

            DateTime parsedValue;

            // DateTime values are used as they are; text is parsed with the invariant culture, and
            // text that fails to parse is shown unchanged.
            if (e.Value is DateTime dateValue)
            {
                parsedValue = dateValue;
            }
            else if (!DateTime.TryParse(
                Convert.ToString(e.Value),
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out parsedValue))
            {
                return;
            }

            // Setting FormattingApplied stops the grid from formatting the value again after this
            // string is set.
            e.Value = parsedValue.ToString("dd MMM yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            e.FormattingApplied = true;
        };

        _cancelEditExpense.Text      = "Cancel Edit";
        // Placed from the Delete button's bounds, which InitializeComponent has already set: same
        // height and top, 8 pixels to its right.
        _cancelEditExpense.Size      = new Size(120, btnDeleteExpense.Height);
        _cancelEditExpense.Location  = new Point(btnDeleteExpense.Right + 8, btnDeleteExpense.Top);
        _cancelEditExpense.BackColor = Color.DimGray;
        _cancelEditExpense.ForeColor = Color.White;
        _cancelEditExpense.Font      = btnSaveExpense.Font;
        _cancelEditExpense.FlatStyle = FlatStyle.Flat;
        _cancelEditExpense.FlatAppearance.BorderSize = 0;
        _cancelEditExpense.Cursor    = Cursors.Hand;
        _cancelEditExpense.Visible   = false;
        Controls.Add(_cancelEditExpense);

        // Leaves edit mode without saving, resetting the inputs to the same defaults used after a
        // save except the date, which becomes today at midnight rather than the current time.
        _cancelEditExpense.Click += (_, _) =>
        {
            editingExpenseId = null;
            btnSaveExpense.Text = "Save Expense";
            _cancelEditExpense.Visible = false;

            dtpExpenseDate.Value = DateTime.Today;
            cboExpenseCategory.SelectedIndex = -1;
            txtExpenseDescription.Clear();
            nudExpenseAmount.Value = 0m;
            cboExpensePaymentMethod.SelectedIndex = 0;
            txtExpenseNotes.Clear();

            dgvExpenses.ClearSelection();
            btnEditExpense.Enabled = false;
            btnDeleteExpense.Enabled = false;
            txtExpenseDescription.Focus();
        };        btnFilterExpenses.Cursor = Cursors.Hand;
        btnClearExpenseFilter.Cursor = Cursors.Hand;
        // Hand cursor only over data cells; header cells report a row or column index of -1 and
        // get the default cursor.
        dgvExpenses.MouseMove += (_, e) =>
        {
            var hitTest = dgvExpenses.HitTest(e.X, e.Y);

            dgvExpenses.Cursor =
                hitTest.RowIndex >= 0 && hitTest.ColumnIndex >= 0
                    ? Cursors.Hand
                    : Cursors.Default;
        };

        dgvExpenses.MouseLeave += (_, _) =>
        {
            dgvExpenses.Cursor = Cursors.Default;
        };
        // Rewrites the description through TitleCaseHelper as it changes. Setting Text raises
        // TextChanged again, and the equality check ends that second pass once the text matches
        // its formatted form.
        txtExpenseDescription.TextChanged += (sender, e) =>
{
    string formattedText = TitleCaseHelper.Format(txtExpenseDescription.Text);
    if (txtExpenseDescription.Text == formattedText) return;

    // Setting Text moves the caret, so the old position is restored, clamped in case the formatted
    // text is shorter.
    int cursorPos = txtExpenseDescription.SelectionStart;
    txtExpenseDescription.Text = formattedText;
    txtExpenseDescription.SelectionStart = Math.Min(cursorPos, txtExpenseDescription.Text.Length);
};
        // Same rewrite for the notes box, which also applies when Edit loads stored notes into it.
        txtExpenseNotes.TextChanged += (sender, e) =>
{
    string formattedText = TitleCaseHelper.Format(txtExpenseNotes.Text);
    if (txtExpenseNotes.Text == formattedText) return;

    int cursorPos = txtExpenseNotes.SelectionStart;
    txtExpenseNotes.Text = formattedText;
    txtExpenseNotes.SelectionStart = Math.Min(cursorPos, txtExpenseNotes.Text.Length);
};
        // Default range is the first of the current month to today; the applied range copies it so
        // the first load matches what the pickers show.
        dtpExpenseFrom.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        dtpExpenseTo.Value = DateTime.Today;
        _appliedExpenseFrom = dtpExpenseFrom.Value.Date;
        _appliedExpenseTo = dtpExpenseTo.Value.Date;
        LoadExpensePaymentMethods();
        // The first load runs on Load, once the control is being shown, not during construction.
        Load += async (_, _) => await LoadExpensesWithProgressAsync();
    }

    /// <summary>
    /// Fetches categories and expenses in one LoadingHelper call, then binds both; a failure in
    /// either query lands in the single catch.
    /// </summary>
    private async Task LoadExpensesWithProgressAsync()
    {
        // Returns at once if a load is running or the control is closing, so overlapping loads
        // never bind the grid.
        if (_expensesLoading || IsDisposed || Disposing) return;

        _expensesLoading = true;
        DateTime fromDate = _appliedExpenseFrom;
        DateTime toDate = _appliedExpenseTo;
        bool showAllDates = _showAllExpenseDates;
        try
        {
            var result = await LoadingHelper.RunAsync(
                this,
                "Loading Expenses...",
                () => (DalleTra.Data.DatabaseHelper.GetExpenseCategories(),
                    showAllDates
                        ? DalleTra.Data.DatabaseHelper.GetExpenses()
                        : DalleTra.Data.DatabaseHelper.GetExpensesByDateRange(fromDate, toDate)));
            if (IsDisposed || Disposing) return;
            LoadExpenseCategories(result.Item1);
            LoadExpenses(result.Item2);
        }
        catch (Exception ex)
        {
            if (!IsDisposed && !Disposing)
                MessageBox.Show(this,
                    $"Expenses could not be loaded.\n\n{ex.Message}",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
        }
        finally
        {
            // Reset in finally so a failed load does not block the next one.
            _expensesLoading = false;
        }
    }

    /// <summary>
    /// With no argument it queries the categories itself, which is how the add-category dialog
    /// refreshes the list.
    /// </summary>
    private void LoadExpenseCategories(DataTable categoriesResult = null)
    {
        var categories = categoriesResult ?? DalleTra.Data.DatabaseHelper.GetExpenseCategories();

        cboExpenseCategory.DataSource = categories;
        cboExpenseCategory.DisplayMember = "Name";
        cboExpenseCategory.ValueMember = "Id";
        // Nothing is preselected, so btnSaveExpense_Click's first check makes the user choose a
        // category.
        cboExpenseCategory.SelectedIndex = -1;
    }

    /// <summary>
    /// These texts are what gets stored as PaymentMethod; Edit can only reselect a stored value
    /// that matches one exactly.
    /// </summary>
    private void LoadExpensePaymentMethods()
    {
        cboExpensePaymentMethod.Items.Clear();

        cboExpensePaymentMethod.Items.Add("Cash");
        cboExpensePaymentMethod.Items.Add("Mobile Money");
        cboExpensePaymentMethod.Items.Add("Card");
        cboExpensePaymentMethod.Items.Add("Bank Transfer");
        cboExpensePaymentMethod.Items.Add("Other");

        cboExpensePaymentMethod.SelectedIndex = 0;
    }

    /// <summary>
    /// Binds expenses and sets up the grid's columns. A given table is used as is; with null, it
    /// queries all rows or the applied range according to _showAllExpenseDates.
    /// </summary>
    private void LoadExpenses(DataTable expensesResult = null)
    {
        DataTable expenses;

        // Only the query is guarded; on failure a message is shown and the grid keeps its previous
        // data.
        try
        {
            expenses = expensesResult
                ?? (_showAllExpenseDates
                    ? DalleTra.Data.DatabaseHelper.GetExpenses()
                    : DalleTra.Data.DatabaseHelper.GetExpensesByDateRange(_appliedExpenseFrom, _appliedExpenseTo));
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Expense history could not be loaded.\n\n" + ex.Message,
                "DalleTra - Expense History Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        dgvExpenses.DataSource = expenses;

        lblExpenseHistory.Text = _showAllExpenseDates
            ? "Expense History (All Dates)"
            : "Expense History (Filtered)";

        // In all-dates mode the pickers are widened to the data's span, skipping rows without a
        // date. For rows on the 3rd, 9th and 20th of one month, From becomes the 3rd and To the
        // 20th, so a later Filter starts from the full range.
        if (_showAllExpenseDates && expenses.Rows.Count > 0)
        {
            DateTime earliest = DateTime.MaxValue;
            DateTime latest = DateTime.MinValue;

            foreach (DataRow row in expenses.Rows)
            {
                if (row["ExpenseDate"] == DBNull.Value)
                    continue;

                DateTime expenseDate = Convert.ToDateTime(row["ExpenseDate"]).Date;

                if (expenseDate < earliest)
                    earliest = expenseDate;

                if (expenseDate > latest)
                    latest = expenseDate;
            }

            // Still MaxValue means every row had a null date, and the pickers are left as they
            // were.
            if (earliest != DateTime.MaxValue)
            {
                dtpExpenseFrom.Value = earliest;
                dtpExpenseTo.Value = latest;
            }
        }

        // Id and ExpenseCategoryId are hidden but kept, because Edit and Delete read them from the
        // current row's cells.
        if (dgvExpenses.Columns["Id"] != null)
            dgvExpenses.Columns["Id"].Visible = false;

        if (dgvExpenses.Columns["ExpenseCategoryId"] != null)
            dgvExpenses.Columns["ExpenseCategoryId"].Visible = false;

        // Headers and formats are set after every bind, each guarded in case the result has no
        // such column.
        if (dgvExpenses.Columns["ExpenseDate"] != null)
        {
            dgvExpenses.Columns["ExpenseDate"].HeaderText = "Date / Time";
            dgvExpenses.Columns["ExpenseDate"].DefaultCellStyle.Format = "dd MMM yyyy HH:mm";
        }

        if (dgvExpenses.Columns["Category"] != null)
            dgvExpenses.Columns["Category"].HeaderText = "Category";

        if (dgvExpenses.Columns["Description"] != null)
            dgvExpenses.Columns["Description"].HeaderText = "Description";

        if (dgvExpenses.Columns["Amount"] != null)
        {
            dgvExpenses.Columns["Amount"].HeaderText = "Amount";
            dgvExpenses.Columns["Amount"].DefaultCellStyle.Format = "N2";
        }

        if (dgvExpenses.Columns["PaymentMethod"] != null)
            dgvExpenses.Columns["PaymentMethod"].HeaderText = "Payment Method";

        if (dgvExpenses.Columns["Notes"] != null)
            dgvExpenses.Columns["Notes"].HeaderText = "Notes";

        // The selection is cleared and Edit and Delete disabled until a data cell is clicked.
        dgvExpenses.ClearSelection();
        btnEditExpense.Enabled = false;
        btnDeleteExpense.Enabled = false;

        UpdateExpenseTotal();
    }    
    /// <summary>
    /// Sums Amount over every row of the bound DataTable, so the total matches the rows now loaded,
    /// filtered or not. Amounts 12.50 and 7.25 give 19.75; N2 adds group separators, so 1234.5
    /// shows as 1,234.50 under an English culture.
    /// </summary>
    private void UpdateExpenseTotal()
    {
        decimal total = 0m;

        if (dgvExpenses.DataSource is DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                total += Convert.ToDecimal(row["Amount"]);
            }
        }

        lblExpenseTotal.Text = total.ToString("N2");
    }

    /// <summary>
    /// Builds a modal dialog in code and loops on it until a category is saved, the user cancels,
    /// or an unexpected error ends it.
    /// </summary>
    private void btnAddExpenseCategory_Click(object sender, EventArgs e)
    {
        using Form inputForm = new()
        {
            Text = "Add Expense Category",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ShowInTaskbar = false,
            ClientSize = new Size(380, 160),
            Font = new Font("Segoe UI", 10F)
        };

        Label lblName = new()
        {
            Text = "Category Name",
            AutoSize = true,
            Location = new Point(20, 20)
        };

        TextBox txtName = new()
        {
            Location = new Point(20, 48),
            Width = 335,
            MaxLength = 100
        };
        txtName.TextChanged += (s, ev) => {
            string title = DalleTra.Helpers.TitleCaseHelper.Format(txtName.Text);
            if (txtName.Text != title) {
                int pos = txtName.SelectionStart;
                txtName.Text = title;
                txtName.SelectionStart = Math.Min(pos, txtName.Text.Length);
            }
        };

        // A button's DialogResult makes a click close the dialog with that result; AcceptButton
        // and CancelButton below tie Enter and Esc to the two buttons.
        Button btnSaveCategory = new()
        {
            Text = "Save",
            Width = 90,
            Height = 34,
            Location = new Point(165, 100),
            DialogResult = DialogResult.OK
        };

        Button btnCancelCategory = new()
        {
            Text = "Cancel",
            Width = 90,
            Height = 34,
            Location = new Point(265, 100),
            DialogResult = DialogResult.Cancel
        };

        inputForm.Controls.Add(lblName);
        inputForm.Controls.Add(txtName);
        inputForm.Controls.Add(btnSaveCategory);
        inputForm.Controls.Add(btnCancelCategory);

        inputForm.AcceptButton = btnSaveCategory;
        inputForm.CancelButton = btnCancelCategory;

        // The same form is shown on each pass, since ShowDialog does not dispose it on close, and
        // the typed name remains for correction; the using declaration disposes it when the method
        // returns.
        while (true)
        {
            if (inputForm.ShowDialog(this) != DialogResult.OK)
                return;

            string categoryName = txtName.Text.Trim();

            if (string.IsNullOrWhiteSpace(categoryName))
            {
                MessageBox.Show(
                    "Please enter a category name.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                txtName.Focus();
                continue;
            }

            try
            {
                DalleTra.Data.DatabaseHelper.AddExpenseCategory(categoryName);
                // Reloading rebinds the combo box and clears its selection, so a category chosen
                // in the form before opening the dialog must be chosen again.
                LoadExpenseCategories();

                MessageBox.Show(
                    "Expense category added successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );

                return;
            }
            catch (MySqlException ex) when (ex.Number == 1062)
            {
                // MySQL error 1062 is a duplicate key, so the database rejects a repeated name;
                // the loop then shows the dialog again with the name selected.
                MessageBox.Show(
                    "An expense category with that name already exists.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );

                txtName.SelectAll();
                txtName.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "The expense category could not be saved.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return;
            }
        }
    }

    /// <summary>
    /// Validates in a fixed order, stopping at the first problem and focusing that control, then
    /// updates when editingExpenseId is set and inserts otherwise.
    /// </summary>
    private void btnSaveExpense_Click(object sender, EventArgs e)
    {
        if (cboExpenseCategory.SelectedIndex < 0)
        {
            MessageBox.Show(
                "Please select an expense category.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            cboExpenseCategory.Focus();
            return;
        }

        string description = txtExpenseDescription.Text.Trim();

        if (string.IsNullOrWhiteSpace(description))
        {
            MessageBox.Show(
                "Please enter an expense description.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            txtExpenseDescription.Focus();
            return;
        }

        decimal amount = nudExpenseAmount.Value;

        // The control's minimum is 0, so this rejects only zero.
        if (amount <= 0)
        {
            MessageBox.Show(
                "Expense amount must be greater than zero.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            nudExpenseAmount.Focus();
            return;
        }

        if (cboExpensePaymentMethod.SelectedIndex < 0)
        {
            MessageBox.Show(
                "Please select a payment method.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            cboExpensePaymentMethod.Focus();
            return;
        }

        // SelectedValue is the category Id because LoadExpenseCategories sets ValueMember to Id.
        int expenseCategoryId = Convert.ToInt32(cboExpenseCategory.SelectedValue);
        string paymentMethod = cboExpensePaymentMethod.SelectedItem?.ToString() ?? string.Empty;
        string notes = txtExpenseNotes.Text.Trim();

        try
        
        {
            if (editingExpenseId.HasValue)
            {
                DalleTra.Data.DatabaseHelper.UpdateExpense(
                    editingExpenseId.Value,
                    dtpExpenseDate.Value,
                    expenseCategoryId,
                    description,
                    amount,
                    paymentMethod,
                    notes
                );

                MessageBox.Show(
                    "Expense updated successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
            else
            {
                DalleTra.Data.DatabaseHelper.AddExpense(
                    dtpExpenseDate.Value,
                    expenseCategoryId,
                    description,
                    amount,
                    paymentMethod,
                    notes
                );

                MessageBox.Show(
                    "Expense saved successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "The expense could not be saved.\n\n" + ex.Message,
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
            // The form and any edit mode stay as they are so the user can retry.
            return;
        }
        // Reached only after a successful save, so a failure here is reported as a warning that
        // the data itself was stored.
        try
        {
            editingExpenseId = null;
            btnSaveExpense.Text = "Save Expense";
            _cancelEditExpense.Visible = false;

            // Reloads in the current mode: with a range from the 1st of this month to today, an
            // expense dated last month is saved but not shown until Clear.
            LoadExpenses();

            dtpExpenseDate.Value = DateTime.Now;
            cboExpenseCategory.SelectedIndex = -1;
            txtExpenseDescription.Clear();
            nudExpenseAmount.Value = 0;
            cboExpensePaymentMethod.SelectedIndex = 0;
            txtExpenseNotes.Clear();
            txtExpenseDescription.Focus();
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "The expense was saved successfully, but the screen could not be fully refreshed.\n\n"
                + ex.Message,
                "DalleTra - Refresh Warning",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }
    }
    /// <summary>
    /// Header clicks have a row index of -1 and are ignored; a data cell click enables Edit and
    /// Delete, which act on the grid's CurrentRow.
    /// </summary>
    private void dgvExpenses_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex < 0)
            return;

        btnEditExpense.Enabled = true;
        btnDeleteExpense.Enabled = true;
    }

    private void btnEditExpense_Click(object sender, EventArgs e)
    {
        if (dgvExpenses.CurrentRow == null)
        {
            MessageBox.Show(
                "Please select an expense to edit.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            return;
        }

        var selectedRow = dgvExpenses.CurrentRow;

        editingExpenseId = Convert.ToInt32(selectedRow.Cells["Id"].Value);

        // The value is turned into text and parsed with the current culture; if that fails the
        // picker keeps its previous date.
        if (DateTime.TryParse(
            selectedRow.Cells["ExpenseDate"].Value?.ToString(),
            out DateTime expenseDate))
        {
            dtpExpenseDate.Value = expenseDate;
        }

        cboExpenseCategory.SelectedValue = Convert.ToInt32(
            selectedRow.Cells["ExpenseCategoryId"].Value);

        // This fires the title-case handler, so stored text may appear reformatted and be saved
        // that way.
        txtExpenseDescription.Text =
            selectedRow.Cells["Description"].Value?.ToString() ?? string.Empty;

        // NumericUpDown throws for a value outside its 0 to 100,000,000 range.
        nudExpenseAmount.Value = Convert.ToDecimal(
            selectedRow.Cells["Amount"].Value);

        string paymentMethod =
            selectedRow.Cells["PaymentMethod"].Value?.ToString() ?? string.Empty;

        // A stored method not in the fixed list leaves the current selection, and that selection
        // is what Save stores.
        if (cboExpensePaymentMethod.Items.Contains(paymentMethod))
        {
            cboExpensePaymentMethod.SelectedItem = paymentMethod;
        }

        txtExpenseNotes.Text =
            selectedRow.Cells["Notes"].Value == DBNull.Value
                ? string.Empty
                : selectedRow.Cells["Notes"].Value?.ToString() ?? string.Empty;

        btnSaveExpense.Text = "Save Changes";
        _cancelEditExpense.Visible = true;
        btnEditExpense.Enabled = false;
        btnDeleteExpense.Enabled = false;
        txtExpenseDescription.Focus();
    }

    /// <summary>
    /// Confirms with No as the default button, deletes by the current row's Id, then resets the
    /// form and reloads.
    /// </summary>
    private void btnDeleteExpense_Click(object sender, EventArgs e)
    {
        if (dgvExpenses.CurrentRow == null)
        {
            MessageBox.Show(
                "Please select an expense to delete.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            return;
        }

        var selectedRow = dgvExpenses.CurrentRow;

        int expenseId = Convert.ToInt32(
            selectedRow.Cells["Id"].Value);

        string description =
            selectedRow.Cells["Description"].Value?.ToString()
            ?? "this expense";

        decimal amount = Convert.ToDecimal(
            selectedRow.Cells["Amount"].Value);

        DialogResult result = MessageBox.Show(
            $"Are you sure you want to delete this expense?\n\n" +
            $"Description: {description}\n" +
            $"Amount: {amount:N2}\n\n" +
            $"This action cannot be undone.",
            "Delete Expense",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning,
            MessageBoxDefaultButton.Button2
        );

        if (result != DialogResult.Yes)
            return;

        try
        {
            DalleTra.Data.DatabaseHelper.DeleteExpense(expenseId);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "The expense could not be deleted.\n\n" + ex.Message,
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
            return;
        }

        MessageBox.Show(
            "Expense deleted successfully.",
            "DalleTra",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information
        );

        // A delete also ends any edit in progress and clears the form, whichever row was being
        // edited.
        try
        {
            editingExpenseId = null;
            btnSaveExpense.Text = "Save Expense";
            _cancelEditExpense.Visible = false;

            LoadExpenses();


            dtpExpenseDate.Value = DateTime.Now;
            cboExpenseCategory.SelectedIndex = -1;
            txtExpenseDescription.Clear();
            nudExpenseAmount.Value = 0;
            cboExpensePaymentMethod.SelectedIndex = 0;
            txtExpenseNotes.Clear();
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "The expense was deleted successfully, but the screen could not be fully refreshed.\n\n"
                + ex.Message,
                "DalleTra - Refresh Warning",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }
    }
    /// <summary>
    /// Validates the picker range and queries it; only after the query succeeds is the range
    /// recorded as applied and all-dates mode left, so a failure keeps the previous mode and range.
    /// </summary>
    private void btnFilterExpenses_Click(object sender, EventArgs e)
    {
        DateTime fromDate = dtpExpenseFrom.Value.Date;
        DateTime toDate = dtpExpenseTo.Value.Date;

        if (fromDate > toDate)
        {
            MessageBox.Show(
                "The From date cannot be later than the To date.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            dtpExpenseFrom.Focus();
            return;
        }

        try
        {
            DataTable filteredExpenses =
                DalleTra.Data.DatabaseHelper.GetExpensesByDateRange(
                    fromDate,
                    toDate
                );

            _appliedExpenseFrom = fromDate;
            _appliedExpenseTo = toDate;
            _showAllExpenseDates = false;

            LoadExpenses(filteredExpenses);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "The expense history could not be filtered.\n\n" + ex.Message,
                "DalleTra - Expense Filter Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }
    }

    /// <summary>
    /// LoadExpenses then fetches every row and moves the pickers to the data's earliest and latest
    /// dates, and the OnLoad handler clears the global filter flag.
    /// </summary>
    private void btnClearExpenseFilter_Click(object sender, EventArgs e)
    {
        _showAllExpenseDates = true;
        LoadExpenses();
    }
}
