/*
 * Shows a two-tab window: a read-only grid of inventory purchase history and a grid of suppliers,
 * each bound to a DataTable from DatabaseHelper and filtered live by rewriting that table's
 * DefaultView.RowFilter as the user types in a search box. The constructor builds the designer
 * controls first, then switches the tab strip to owner drawing, loads both grids, wires the search
 * and edit handlers and adds a floating close button. Editing a supplier opens a modal dialog
 * built in code. Saving it rejects a blank or duplicate name, calls DatabaseHelper.UpdateSupplier,
 * then reloads the supplier grid, which reapplies the current search. AddCaseFormatter is a static
 * helper that rewrites a text box's casing as the user types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra;

public class PurchaseRecordsForm : Form
{
    private IContainer? components = null;
    /// <summary>
    /// Designer-created controls, all assigned in InitializeComponent, so the constructor must call
    /// it before touching any of them.
    /// </summary>
    private TabControl tabPurchaseRecords;
    private TabPage tabPurchaseHistory;
    private TabPage tabSuppliers;
    private DataGridView dgvPurchaseHistory;
    private DataGridView dgvSuppliers;
    private Panel pnlSupplierActions;
    private Button btnEditSupplier;
    private TextBox txtSupplierSearch;
    private Label label1;
    private Button btnClearSupplierSearch;
    private Panel panel1;
    private Button btnClearPurchaseSearch;
    private TextBox txtPurchaseSearch;
    private Label label2;

    public PurchaseRecordsForm()
    {
        InitializeComponent();
        // Without OwnerDrawFixed the DrawItem event never fires and the tabs keep the default
        // look.
        tabPurchaseRecords.DrawMode = TabDrawMode.OwnerDrawFixed;
        tabPurchaseRecords.DrawItem += TabPurchaseRecords_DrawItem;
        // Loading before the TextChanged handlers are attached is harmless, because each load
        // method applies the current search text itself.
        LoadPurchaseHistory();
        LoadSuppliers();
        btnEditSupplier.Click += BtnEditSupplier_Click;
        txtSupplierSearch.TextChanged += TxtSupplierSearch_TextChanged;
        btnClearSupplierSearch.Click += BtnClearSupplierSearch_Click;
        txtPurchaseSearch.TextChanged += TxtPurchaseSearch_TextChanged;
        btnClearPurchaseSearch.Click += BtnClearPurchaseSearch_Click;
        // With the designer values the top is 29 (tab page) + 3 (panel inside the page padding) +
        // 20 (text box) + (30 - 35) / 2, which is -2 with integer division, giving 50. The right
        // anchor keeps the button 120 px from the right edge when the form resizes.
        var closeButton = new Button
        {
            Text = "✕ Close",
            Size = new Size(100, 35),
            Location = new Point(ClientSize.Width - 120, tabPurchaseHistory.Top + panel1.Top + txtPurchaseSearch.Top + (txtPurchaseSearch.Height - 35) / 2),
            Anchor = AnchorStyles.Top | AnchorStyles.Right,
            BackColor = Color.Firebrick,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 9F, FontStyle.Bold),
            Cursor = Cursors.Hand,
            TabStop = false
        };
        closeButton.FlatAppearance.BorderSize = 0;
        closeButton.Click += delegate { Close(); };
        Controls.Add(closeButton);
        // The tab control was added first and fills the form, and a newly added control sits
        // behind it, so the button must be raised to be visible.
        closeButton.BringToFront();
    }

    /// <summary>
    /// Returns at once if the grid is not bound to a DataTable, since RowFilter exists only on a
    /// DataTable's view.
    /// </summary>
    private void TxtPurchaseSearch_TextChanged(object? sender, EventArgs e)
    {
        if (dgvPurchaseHistory.DataSource is not DataTable table)
        {
            return;
        }

        string searchText = txtPurchaseSearch.Text.Trim();

        // A blank or all-space search removes the filter so every row shows again.
        if (string.IsNullOrWhiteSpace(searchText))
        {
            table.DefaultView.RowFilter = string.Empty;
            return;
        }

        // Escape apostrophes and special LIKE characters so normal searches work correctly.
        string escapedText = Regex.Replace(searchText, @"[\[\]]", "[$0]")
            .Replace("'", "''")
            .Replace("%", "[%]")
            .Replace("*", "[*]");

        // Search the most useful columns from the purchase-history table.
        string[] searchableColumns = { "InventoryItem", "Supplier", "Reference", "Notes" };
        // Brackets are wrapped first, so the brackets added later for % and * are not wrapped a
        // second time. For example, "50%" becomes "50[%]" and "O'Neil" becomes "O''Neil".
        var filterParts = new List<string>();

        foreach (string column in searchableColumns)
        {
            if (table.Columns.Contains(column))
            {
                // Converting to string lets LIKE match columns that are not text. Only columns the
                // table actually has are included.
                filterParts.Add($"Convert([{column}], 'System.String') LIKE '%{escapedText}%'");
            }
        }

        // If none of the listed columns exist, the filter is cleared rather than left over from an
        // earlier search.
        table.DefaultView.RowFilter = filterParts.Count > 0
            ? string.Join(" OR ", filterParts)
            : string.Empty;
    }

    private void BtnClearPurchaseSearch_Click(object? sender, EventArgs e)
    {
        txtPurchaseSearch.Clear();
        txtPurchaseSearch.Focus();
    }

    private void TabPurchaseRecords_DrawItem(object? sender, DrawItemEventArgs e)
    {
        // Colours repeat by index modulo the array length: tab 0 is blue, tab 1 green, and a third
        // tab would be blue again.
        Color[] tabColors =
        {
            Color.RoyalBlue,
            Color.SeaGreen
        };

        int tabIndex = e.Index;
        // DrawItem can report an index outside the tab collection; such calls draw nothing.
        if (tabIndex < 0 || tabIndex >= tabPurchaseRecords.TabPages.Count)
        {
            return;
        }

        Rectangle tabRect = tabPurchaseRecords.GetTabRect(tabIndex);
        bool isSelected = tabIndex == tabPurchaseRecords.SelectedIndex;
        Color backgroundColor = tabColors[tabIndex % tabColors.Length];

        // The selected tab glows slightly so the active section is obvious.
        if (isSelected)
        {
            // Lightens the tab colour by a quarter toward white for the selected tab only.
            backgroundColor = ControlPaint.Light(backgroundColor, 0.25f);
        }

        using (var brush = new SolidBrush(backgroundColor))
        {
            e.Graphics.FillRectangle(brush, tabRect);
        }

        using (var pen = new Pen(Color.White, 2f))
        {
            // Width and height are reduced by one so the right and bottom edges of the border stay
            // inside the tab rectangle.
            e.Graphics.DrawRectangle(
                pen,
                tabRect.X,
                tabRect.Y,
                tabRect.Width - 1,
                tabRect.Height - 1);
        }

        // A new font is created on every paint and disposed when the method returns.
        using var font = new Font(
            "Segoe UI",
            9F,
            isSelected ? FontStyle.Bold : FontStyle.Regular);

        TextRenderer.DrawText(
            e.Graphics,
            tabPurchaseRecords.TabPages[tabIndex].Text,
            font,
            tabRect,
            Color.White,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
    }

    private void LoadPurchaseHistory()
    {
        dgvPurchaseHistory.DataSource = DatabaseHelper.GetInventoryPurchaseHistory();
        // Reapplies whatever is in the search box to the freshly bound table. The null check
        // covers a call made before the text box exists.
        if (txtPurchaseSearch != null)
        {
            TxtPurchaseSearch_TextChanged(this, EventArgs.Empty);
        }

        // Each column is looked up by name and skipped when absent, so a different result shape
        // leaves the grid without throwing.
        var idColumn = dgvPurchaseHistory.Columns["Id"];
        if (idColumn != null)
            idColumn.Visible = false;

        var dateColumn = dgvPurchaseHistory.Columns["PurchaseDate"];
        if (dateColumn != null)
            dateColumn.HeaderText = "Purchase Date";

        var inventoryItemColumn = dgvPurchaseHistory.Columns["InventoryItem"];
        if (inventoryItemColumn != null)
            inventoryItemColumn.HeaderText = "Inventory Item";

        var unitCostColumn = dgvPurchaseHistory.Columns["UnitCost"];
        if (unitCostColumn != null)
        {
            unitCostColumn.HeaderText = "Unit Cost";
            // N2 shows two decimals with group separators in the current culture, for example
            // 1234.5 as "1,234.50" under an English culture.
            unitCostColumn.DefaultCellStyle.Format = "N2";
        }

        var totalCostColumn = dgvPurchaseHistory.Columns["TotalCost"];
        if (totalCostColumn != null)
        {
            totalCostColumn.HeaderText = "Total Cost";
            totalCostColumn.DefaultCellStyle.Format = "N2";
        }
    }

    /// <summary>
    /// Filters the supplier grid the same way as the purchase search, but the columns are used
    /// without a Contains check or conversion.
    /// </summary>
    private void TxtSupplierSearch_TextChanged(object? sender, EventArgs e)
    {
        if (dgvSuppliers.DataSource is not DataTable table)
        {
            return;
        }

        string searchText = txtSupplierSearch.Text.Trim();

        if (string.IsNullOrWhiteSpace(searchText))
        {
            table.DefaultView.RowFilter = string.Empty;
            return;
        }

        // Escape apostrophes and the special LIKE characters so normal names and numbers search correctly.
        string escapedText = searchText
            .Replace("'", "''")
            .Replace("[", "[[]")
            .Replace("%", "[%]")
            .Replace("*", "[*]");

        // These are the actual columns returned by GetSuppliers().
        string[] searchableColumns = { "Name", "Phone", "AlternativePhone", "Email", "ContactPerson", "Address" };

        // The filter expects the table to have all six columns listed above, because each one goes
        // into the expression unconditionally.
        var filterParts = new List<string>();

        foreach (string column in searchableColumns)
        {
            filterParts.Add($"[{column}] LIKE '%{escapedText}%'");
        }

        table.DefaultView.RowFilter = string.Join(" OR ", filterParts);
    }

    private void BtnClearSupplierSearch_Click(object? sender, EventArgs e)
    {
        txtSupplierSearch.Clear();
        txtSupplierSearch.Focus();
    }

    /// <summary>
    /// Rebinds the supplier grid to a fresh DataTable; it is called at startup and again after each
    /// successful edit.
    /// </summary>
    private void LoadSuppliers()
    {
        dgvSuppliers.DataSource = DatabaseHelper.GetSuppliers();
        if (txtSupplierSearch != null)
        {
            // Keeps the user's current search applied after a reload, so saving an edit does not
            // reset the visible list.
            TxtSupplierSearch_TextChanged(this, EventArgs.Empty);
        }

        // Configure friendly column headings.
        var idColumn = dgvSuppliers.Columns["Id"];
        // The Id column is hidden, but its cells still hold values; the edit button reads them.
        if (idColumn != null)
            idColumn.Visible = false;

        var nameColumn = dgvSuppliers.Columns["Name"];
        if (nameColumn != null)
            nameColumn.HeaderText = "Supplier Name";

        var phoneColumn = dgvSuppliers.Columns["Phone"];
        if (phoneColumn != null)
            phoneColumn.HeaderText = "Phone / WhatsApp";

        var alternativePhoneColumn = dgvSuppliers.Columns["AlternativePhone"];
        if (alternativePhoneColumn != null)
            alternativePhoneColumn.HeaderText = "Alternative Phone";

        var addressColumn = dgvSuppliers.Columns["Address"];
        if (addressColumn != null)
            addressColumn.HeaderText = "Location / Address";

        var contactPersonColumn = dgvSuppliers.Columns["ContactPerson"];
        if (contactPersonColumn != null)
            contactPersonColumn.HeaderText = "Contact Person";

        // Hide internal notes from the grid.
        var notesColumn = dgvSuppliers.Columns["Notes"];
        if (notesColumn != null)
            notesColumn.Visible = false;
    }

    /// <summary>
    /// Finds the selected supplier's Id and hands it to the editor, showing a message instead when
    /// no row is selected or the Id cell is empty.
    /// </summary>
    private void BtnEditSupplier_Click(object? sender, EventArgs e)
    {
        if (dgvSuppliers.CurrentRow == null || dgvSuppliers.CurrentRow.IsNewRow)
        {
            MessageBox.Show(
                "Please select a supplier to edit.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        object? supplierIdValue = dgvSuppliers.CurrentRow.Cells["Id"].Value;
        if (supplierIdValue == null || supplierIdValue == DBNull.Value)
        {
            MessageBox.Show(
                "The selected supplier could not be identified.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        // Convert.ToInt32 accepts the Id whether the data layer returned it as an int, a long or a
        // string of digits.
        ShowSupplierEditor(Convert.ToInt32(supplierIdValue));
    }

    /// <summary>
    /// Re-reads all suppliers from the database and scans for the matching Id, so the editor starts
    /// from the stored values rather than the grid's copy. If no row matches, it warns and returns.
    /// </summary>
    private void ShowSupplierEditor(int supplierId)
    {
        DataRow? supplier = null;

        foreach (DataRow row in DatabaseHelper.GetSuppliers().Rows)
        {
            if (Convert.ToInt32(row["Id"]) == supplierId)
            {
                supplier = row;
                break;
            }
        }

        if (supplier == null)
        {
            MessageBox.Show(
                "The selected supplier could not be found.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        using Form editor = new()
        {
            Text = "Edit Supplier",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ClientSize = new Size(520, 600),
            Font = new Font("Segoe UI", 10F)
        };

        // Nine rows: 0 to 6 hold the fields, 7 the Active check box and 8 the buttons.
        TableLayoutPanel layout = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 9,
            Padding = new Padding(15),
            AutoScroll = true
        };

        layout.ColumnStyles.Add(new ColumnStyle(
            SizeType.Absolute,
            150F));
        layout.ColumnStyles.Add(new ColumnStyle(
            SizeType.Percent,
            100F));

        editor.Controls.Add(layout);

        // Rows 0 to 5 are 48 px and row 6 is 100 px for the multiline notes. With rows 7 and 8 the
        // total is 288 + 100 + 45 + 135 = 568, plus 30 of padding, which fits the 600 px client
        // height.
        for (int i = 0; i < 7; i++)
        {
            layout.RowStyles.Add(new RowStyle(
                SizeType.Absolute,
                i == 6 ? 100 : 48));
        }

        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 135));

        // Local function that captures supplier and layout; the column name must exist in the
        // supplier row. A DBNull value shows as an empty string. The label goes in column 0 and
        // the text box in column 1 of the given row.
        TextBox AddField(
            string label,
            string column,
            int row,
            bool multiline = false)
        {
            Label fieldLabel = new()
            {
                Text = label,
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };

            TextBox field = new()
            {
                Text = supplier[column]?.ToString() ?? string.Empty,
                Dock = DockStyle.Fill,
                Multiline = multiline,
                ScrollBars = multiline
                    ? ScrollBars.Vertical
                    : ScrollBars.None
            };

            layout.Controls.Add(fieldLabel, 0, row);
            layout.Controls.Add(field, 1, row);

            return field;
        }

        TextBox txtName = AddField("Supplier Name", "Name", 0);
        TextBox txtPhone = AddField("Phone / WhatsApp", "Phone", 1);
        TextBox txtAlternativePhone = AddField("Alternative Phone", "AlternativePhone", 2);
        TextBox txtEmail = AddField("Email", "Email", 3);
        TextBox txtContactPerson = AddField("Contact Person", "ContactPerson", 4);
        TextBox txtAddress = AddField("Location / Address", "Address", 5);
        TextBox txtNotes = AddField("Notes", "Notes", 6, true);

        // Keep field content in the preferred case: title case for names,
        // addresses and notes, lower case for the email address.
        AddCaseFormatter(txtName);
        AddCaseFormatter(txtContactPerson);
        AddCaseFormatter(txtAddress);
        AddCaseFormatter(txtNotes);
        // The email box is forced to lower case, the others to title case.
        AddCaseFormatter(txtEmail, true);

        // Checked only when Status equals "Active" ignoring case; any other value, including null,
        // leaves it unchecked.
        CheckBox chkActive = new()
        {
            Text = "Active Supplier",
            Checked = string.Equals(
                supplier["Status"]?.ToString(),
                "Active",
                StringComparison.OrdinalIgnoreCase),
            AutoSize = true,
            Anchor = AnchorStyles.Left
        };

        layout.Controls.Add(chkActive, 1, 7);

        TableLayoutPanel buttons = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            Padding = new Padding(0, 65, 0, 0)
        };

        buttons.ColumnStyles.Add(new ColumnStyle(
            SizeType.Percent,
            50F));
        buttons.ColumnStyles.Add(new ColumnStyle(
            SizeType.Percent,
            50F));

        Button btnSave = new()
        {
            Text = "Save Changes",
            Size = new Size(140, 35),
            BackColor = Color.SteelBlue,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.None,
            Anchor = AnchorStyles.Top | AnchorStyles.Left
        };

        Button btnCancel = new()
        {
            Text = "Cancel",
            Size = new Size(100, 35),
            DialogResult = DialogResult.Cancel,
            Anchor = AnchorStyles.Top | AnchorStyles.Right
        };

        buttons.Controls.Add(btnSave, 0, 0);
        buttons.Controls.Add(btnCancel, 1, 0);

        layout.Controls.Add(buttons, 0, 8);
        layout.SetColumnSpan(buttons, 2);

        // Lets Escape trigger Cancel, whose Cancel result closes the dialog without saving.
        editor.CancelButton = btnCancel;

        // Validation order matters: a blank name is rejected first, then a duplicate, and only
        // then is the database written.
        btnSave.Click += (_, _) =>
        {
            string supplierName = txtName.Text.Trim();

            if (string.IsNullOrWhiteSpace(supplierName))
            {
                MessageBox.Show(
                    "Supplier name cannot be empty.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                txtName.Focus();
                return;
            }

            // Prevent two different suppliers from sharing the same name.
            // Case is ignored when comparing names.
            foreach (DataRow existingSupplier in DatabaseHelper.GetSuppliers().Rows)
            {
                // The supplier's own row is skipped by Id, so keeping or re-casing its own name is
                // allowed. Another supplier stored as " Blue Hill " blocks "blue hill", since both
                // sides are trimmed and compared ignoring case.
                int existingSupplierId = Convert.ToInt32(existingSupplier["Id"]);
                string existingSupplierName =
                    existingSupplier["Name"]?.ToString()?.Trim() ?? string.Empty;

                if (existingSupplierId != supplierId &&
                    string.Equals(
                        existingSupplierName,
                        supplierName,
                        StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show(
                        "Another supplier already uses this name.\n\n" +
                        "Please enter a different supplier name.",
                        "Duplicate Supplier",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    txtName.Focus();
                    txtName.SelectAll();
                    return;
                }
            }

            try
            {
                // Arguments follow UpdateSupplier's parameter order, which puts the address before
                // the contact person, unlike the field order on screen.
                DatabaseHelper.UpdateSupplier(
                    supplierId,
                    supplierName,
                    txtPhone.Text.Trim(),
                    txtAlternativePhone.Text.Trim(),
                    txtEmail.Text.Trim(),
                    txtAddress.Text.Trim(),
                    txtContactPerson.Text.Trim(),
                    txtNotes.Text.Trim(),
                    chkActive.Checked);

                // The grid is reloaded before the dialog closes, so the edited values are visible
                // when the success message appears.
                LoadSuppliers();
                editor.DialogResult = DialogResult.OK;
                editor.Close();

                MessageBox.Show(
                    "Supplier details updated successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open with the user's input intact, so they can
                // correct it and save again.
                MessageBox.Show(
                    $"Unable to update supplier details:\n\n{ex.Message}",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        };

        // Blocks until the editor closes; the using declaration then disposes it.
        editor.ShowDialog(this);
    }

    /// <summary>
    /// On each change it computes the formatted text and returns if nothing changed. That early
    /// return also ends the second TextChanged raised by assigning Text, so the handler does not
    /// loop.
    /// </summary>
    internal static void AddCaseFormatter(TextBox field, bool isEmail = false)
    {
        field.TextChanged += (_, _) =>
        {
            string text = field.Text;
            CultureInfo culture = CultureInfo.CurrentCulture;

            // Lower-casing first matters because ToTitleCase leaves all-capital words unchanged:
            // "JOHN smith" becomes "john smith" and then "John Smith".
            string formatted = isEmail
                ? text.ToLowerInvariant()
                : culture.TextInfo.ToTitleCase(text.ToLower(culture));

            if (text == formatted)
            {
                return;
            }

            // Assigning Text moves the caret, so the selection is saved and restored, clamped to
            // the new length in case the casing changed the string's length.
            int selectionStart = field.SelectionStart;
            int selectionLength = field.SelectionLength;

            field.Text = formatted;

            field.SelectionStart = Math.Min(
                selectionStart,
                field.Text.Length);

            field.SelectionLength = Math.Min(
                selectionLength,
                field.Text.Length - field.SelectionStart);
        };
    }

    /// <summary>
    /// Disposes the designer component container when there is one, then lets the base form dispose
    /// its child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-generated setup: it creates every control, suspends layout while setting positions,
    /// sizes and styles, then resumes layout once. The form opens maximized with a 900 x 600
    /// minimum size and loads its icon from the form's resources.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(PurchaseRecordsForm));
        tabPurchaseRecords = new TabControl();
        tabPurchaseHistory = new TabPage();
        panel1 = new Panel();
        btnClearPurchaseSearch = new Button();
        txtPurchaseSearch = new TextBox();
        label2 = new Label();
        dgvPurchaseHistory = new DataGridView();
        tabSuppliers = new TabPage();
        pnlSupplierActions = new Panel();
        btnClearSupplierSearch = new Button();
        txtSupplierSearch = new TextBox();
        label1 = new Label();
        btnEditSupplier = new Button();
        dgvSuppliers = new DataGridView();
        tabPurchaseRecords.SuspendLayout();
        tabPurchaseHistory.SuspendLayout();
        panel1.SuspendLayout();
        ((ISupportInitialize)dgvPurchaseHistory).BeginInit();
        tabSuppliers.SuspendLayout();
        pnlSupplierActions.SuspendLayout();
        ((ISupportInitialize)dgvSuppliers).BeginInit();
        SuspendLayout();
        // 
        // tabPurchaseRecords
        // 
        tabPurchaseRecords.Controls.Add(tabPurchaseHistory);
        tabPurchaseRecords.Controls.Add(tabSuppliers);
        tabPurchaseRecords.Dock = DockStyle.Fill;
        tabPurchaseRecords.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        tabPurchaseRecords.Location = new Point(0, 0);
        tabPurchaseRecords.Name = "tabPurchaseRecords";
        tabPurchaseRecords.SelectedIndex = 0;
        tabPurchaseRecords.Size = new Size(1265, 553);
        tabPurchaseRecords.TabIndex = 0;
        // 
        // tabPurchaseHistory
        // 
        tabPurchaseHistory.Controls.Add(panel1);
        tabPurchaseHistory.Controls.Add(dgvPurchaseHistory);
        tabPurchaseHistory.Location = new Point(4, 29);
        tabPurchaseHistory.Name = "tabPurchaseHistory";
        tabPurchaseHistory.Padding = new Padding(3);
        tabPurchaseHistory.Size = new Size(1257, 520);
        tabPurchaseHistory.TabIndex = 0;
        tabPurchaseHistory.Text = "Purchase History";
        tabPurchaseHistory.UseVisualStyleBackColor = true;
        // 
        // panel1
        // 
        panel1.BackColor = Color.WhiteSmoke;
        panel1.Controls.Add(btnClearPurchaseSearch);
        panel1.Controls.Add(txtPurchaseSearch);
        panel1.Controls.Add(label2);
        panel1.Dock = DockStyle.Top;
        panel1.Location = new Point(3, 3);
        panel1.Name = "panel1";
        panel1.Size = new Size(1251, 60);
        panel1.TabIndex = 3;
        // 
        // btnClearPurchaseSearch
        // 
        btnClearPurchaseSearch.BackColor = Color.Transparent;
        btnClearPurchaseSearch.Cursor = Cursors.Hand;
        btnClearPurchaseSearch.FlatAppearance.BorderSize = 0;
        btnClearPurchaseSearch.FlatStyle = FlatStyle.Flat;
        btnClearPurchaseSearch.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnClearPurchaseSearch.ForeColor = Color.DimGray;
        btnClearPurchaseSearch.Location = new Point(561, 21);
        btnClearPurchaseSearch.Name = "btnClearPurchaseSearch";
        btnClearPurchaseSearch.Size = new Size(31, 30);
        btnClearPurchaseSearch.TabIndex = 18;
        btnClearPurchaseSearch.Text = "✕";
        btnClearPurchaseSearch.UseVisualStyleBackColor = false;
        // 
        // txtPurchaseSearch
        // 
        txtPurchaseSearch.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
        txtPurchaseSearch.Location = new Point(132, 20);
        txtPurchaseSearch.Name = "txtPurchaseSearch";
        txtPurchaseSearch.Size = new Size(425, 30);
        txtPurchaseSearch.TabIndex = 17;
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(5, 25);
        label2.Name = "label2";
        label2.Size = new Size(124, 20);
        label2.TabIndex = 16;
        label2.Text = "Search Purchases:";
        // 
        // dgvPurchaseHistory
        // 
        dgvPurchaseHistory.AllowUserToAddRows = false;
        dgvPurchaseHistory.AllowUserToDeleteRows = false;
        dgvPurchaseHistory.AllowUserToResizeRows = false;
        dgvPurchaseHistory.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        dgvPurchaseHistory.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dgvPurchaseHistory.BackgroundColor = Color.White;
        dgvPurchaseHistory.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvPurchaseHistory.Location = new Point(3, 69);
        dgvPurchaseHistory.Name = "dgvPurchaseHistory";
        dgvPurchaseHistory.ReadOnly = true;
        dgvPurchaseHistory.RowHeadersVisible = false;
        dgvPurchaseHistory.RowHeadersWidth = 51;
        dgvPurchaseHistory.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dgvPurchaseHistory.Size = new Size(1251, 448);
        dgvPurchaseHistory.TabIndex = 0;
        // 
        // tabSuppliers
        // 
        tabSuppliers.Controls.Add(pnlSupplierActions);
        tabSuppliers.Controls.Add(dgvSuppliers);
        tabSuppliers.Location = new Point(4, 29);
        tabSuppliers.Name = "tabSuppliers";
        tabSuppliers.Padding = new Padding(3);
        tabSuppliers.Size = new Size(1257, 520);
        tabSuppliers.TabIndex = 1;
        tabSuppliers.Text = "Suppliers";
        tabSuppliers.UseVisualStyleBackColor = true;
        // 
        // pnlSupplierActions
        // 
        pnlSupplierActions.BackColor = Color.WhiteSmoke;
        pnlSupplierActions.Controls.Add(btnClearSupplierSearch);
        pnlSupplierActions.Controls.Add(txtSupplierSearch);
        pnlSupplierActions.Controls.Add(label1);
        pnlSupplierActions.Controls.Add(btnEditSupplier);
        pnlSupplierActions.Dock = DockStyle.Top;
        pnlSupplierActions.Location = new Point(3, 3);
        pnlSupplierActions.Name = "pnlSupplierActions";
        pnlSupplierActions.Size = new Size(1251, 60);
        pnlSupplierActions.TabIndex = 2;
        // 
        // btnClearSupplierSearch
        // 
        btnClearSupplierSearch.BackColor = Color.Transparent;
        btnClearSupplierSearch.Cursor = Cursors.Hand;
        btnClearSupplierSearch.FlatAppearance.BorderSize = 0;
        btnClearSupplierSearch.FlatStyle = FlatStyle.Flat;
        btnClearSupplierSearch.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnClearSupplierSearch.ForeColor = Color.DimGray;
        btnClearSupplierSearch.Location = new Point(560, 22);
        btnClearSupplierSearch.Name = "btnClearSupplierSearch";
        btnClearSupplierSearch.Size = new Size(31, 30);
        btnClearSupplierSearch.TabIndex = 18;
        btnClearSupplierSearch.Text = "✕";
        btnClearSupplierSearch.UseVisualStyleBackColor = false;
        // 
        // txtSupplierSearch
        // 
        txtSupplierSearch.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
        txtSupplierSearch.Location = new Point(131, 21);
        txtSupplierSearch.Name = "txtSupplierSearch";
        txtSupplierSearch.Size = new Size(425, 30);
        txtSupplierSearch.TabIndex = 17;
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(5, 26);
        label1.Name = "label1";
        label1.Size = new Size(121, 20);
        label1.TabIndex = 16;
        label1.Text = "Search Suppliers:";
        // 
        // btnEditSupplier
        // 
        btnEditSupplier.BackColor = Color.SteelBlue;
        btnEditSupplier.Cursor = Cursors.Hand;
        btnEditSupplier.FlatAppearance.BorderSize = 0;
        btnEditSupplier.FlatStyle = FlatStyle.Flat;
        btnEditSupplier.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnEditSupplier.ForeColor = Color.White;
        btnEditSupplier.Location = new Point(674, 18);
        btnEditSupplier.Name = "btnEditSupplier";
        btnEditSupplier.Size = new Size(162, 35);
        btnEditSupplier.TabIndex = 15;
        btnEditSupplier.Text = "Edit Supplier";
        btnEditSupplier.UseVisualStyleBackColor = false;
        // 
        // dgvSuppliers
        // 
        dgvSuppliers.AllowUserToAddRows = false;
        dgvSuppliers.AllowUserToDeleteRows = false;
        dgvSuppliers.AllowUserToResizeRows = false;
        dgvSuppliers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        dgvSuppliers.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dgvSuppliers.BackgroundColor = Color.White;
        dgvSuppliers.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvSuppliers.Location = new Point(3, 69);
        dgvSuppliers.Name = "dgvSuppliers";
        dgvSuppliers.ReadOnly = true;
        dgvSuppliers.RowHeadersVisible = false;
        dgvSuppliers.RowHeadersWidth = 51;
        dgvSuppliers.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dgvSuppliers.Size = new Size(1251, 445);
        dgvSuppliers.TabIndex = 1;
        // 
        // PurchaseRecordsForm
        // 
        AutoScaleDimensions = new SizeF(8F, 20F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1265, 553);
        Controls.Add(tabPurchaseRecords);
        Icon = (Icon)resources.GetObject("$this.Icon");
        MinimumSize = new Size(900, 600);
        Name = "PurchaseRecordsForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "DalleTra-Purchase Records";
        WindowState = FormWindowState.Maximized;
        tabPurchaseRecords.ResumeLayout(false);
        tabPurchaseHistory.ResumeLayout(false);
        panel1.ResumeLayout(false);
        panel1.PerformLayout();
        ((ISupportInitialize)dgvPurchaseHistory).EndInit();
        tabSuppliers.ResumeLayout(false);
        pnlSupplierActions.ResumeLayout(false);
        pnlSupplierActions.PerformLayout();
        ((ISupportInitialize)dgvSuppliers).EndInit();
        ResumeLayout(false);
    }
}
