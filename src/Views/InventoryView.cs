/*
 * Runs the inventory screen: an entry panel at the top adds or edits one inventory item, and a
 * grid lists all items from the database with a name search filter and colour coding by status.
 * Clicking a grid row copies its values into the entry fields and stores its Id in
 * selectedInventoryItemId. That Id switches the panel from add mode to update mode and enables the
 * stock dialogs. Saving, updating, recording a purchase or adjusting stock each reload the grid
 * through LoadInventoryItems and then reset the entry fields and the list of active units.
 * LoadInventoryItems guards itself with two flags, so reload requests that overlap a running load
 * collapse into one final reload.
 */
using DalleTra.Data;
using DalleTra.Helpers;
using MySqlConnector;
using System.Data;

namespace DalleTra.Views;

public class InventoryView : UserControl
{
    /// <summary>
    /// Id of the grid row last clicked; null means the panel is in add mode. Update, Record
    /// Purchase and Adjust Stock refuse to run while it is null, and every reset path sets it back
    /// to null.
    /// </summary>
    private int? selectedInventoryItemId = null;
    /// <summary>
    /// True from the start of LoadInventoryItems until its finally block; a second call during that
    /// time only sets inventoryReloadPending.
    /// </summary>
    private bool isInventoryLoading = false;
    /// <summary>
    /// Set when a reload is requested during a load. The running load then drops its fetched table
    /// without binding it. In its finally block it clears this flag and starts one fresh load, so
    /// several requests during one load produce a single extra reload.
    /// </summary>
    private bool inventoryReloadPending = false;

    private System.ComponentModel.IContainer components;
    private Panel pnlInventoryEntry;
    private Label lblInventoryName;
    private TextBox txtInventoryName;
    private ComboBox cboInventoryUnit;
    private Label lblInventoryUnit;
    private NumericUpDown nudReorderLevel;
    private Label lblReorderLevel;
    private CheckBox chkInventoryActive;
    private Button btnUpdateInventory;
    private Button btnSaveInventory;
    private Button btnClearInventory;
    private DataGridView dgvInventory;
    private Button btnStockIn;
    private Button btnAdjustStock;
    private Label lblSearchInventory;
    private TextBox txtSearchInventory;
    private Button btnPurchaseRecords;
    private Button btnManageUnits;

    /// <summary>
    /// Entry point for reloading the grid from outside the view. It refuses while the panel holds
    /// anything (a selected row, a name, a chosen unit or a non-zero reorder level), so a reload
    /// cannot wipe what the user is typing. These are the same fields the reset paths clear.
    /// </summary>
    public async Task RefreshInventoryGlobalAsync()
    {
        // Do not refresh/reset when the user is in the middle of adding/editing inventory.
        // This prevents the Add Item form from scrolling/reloading by itself.
        if (selectedInventoryItemId != null ||
            !string.IsNullOrWhiteSpace(txtInventoryName.Text) ||
            cboInventoryUnit.SelectedIndex >= 0 ||
            nudReorderLevel.Value != 0)
        {
            MessageBox.Show(
                "Finish saving or clear the inventory entry before refreshing.\n\nYour entered inventory details have been preserved.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            return;
        }

        await LoadInventoryItems();

        if (!IsDisposed && !Disposing)
        {
            // Binding a new DataTable brings a fresh DefaultView with no RowFilter, so the current
            // search text is applied again; the disposal check avoids touching controls of a view
            // closed during the await.
            txtSearchInventory_TextChanged(txtSearchInventory, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Builds the designer controls, wires title-casing on the name box, adds the colour legend,
    /// fills the unit list with active units and starts the first grid load without awaiting it, so
    /// the constructor returns before the data arrives.
    /// </summary>
    public InventoryView()
    {
        InitializeComponent();



        // Convert Inventory Name to Title Case as the user types
        txtInventoryName.TextChanged += (sender, e) =>
        {
            // Setting Text below raises TextChanged again; on that second pass the text is already
            // formatted, so the comparison fails and the handler stops instead of recursing.
            string formattedText = TitleCaseHelper.Format(txtInventoryName.Text);

            if (txtInventoryName.Text != formattedText)
            {
                // Assigning Text moves the caret to the start, so the old position is saved and
                // restored, clamped to the new length in case formatting shortened the text; for
                // example, caret 6 in a text that becomes 5 characters long lands at 5.
                int cursorPosition = txtInventoryName.SelectionStart;

                txtInventoryName.Text = formattedText;
                txtInventoryName.SelectionStart = Math.Min(cursorPosition, txtInventoryName.Text.Length);
            }
        };

        // ============================================
        // ADD INVENTORY STATUS LEGEND
        // ============================================

        var inventoryLegend = new FlowLayoutPanel
        {
            AutoSize = true,
            WrapContents = false,
            FlowDirection = FlowDirection.LeftToRight,
            Anchor = AnchorStyles.Top | AnchorStyles.Right,
            BackColor = Color.Transparent,
            Padding = Padding.Empty,
            Margin = Padding.Empty
        };

        // Local helper that appends one colour swatch and label pair to inventoryLegend; the four
        // calls below add the pairs from left to right in call order.
        void AddInventoryLegendItem(string text, Color colour)
        {
            var legendItem = new FlowLayoutPanel
            {
                AutoSize = true,
                WrapContents = false,
                FlowDirection = FlowDirection.LeftToRight,
                Margin = new Padding(8, 3, 8, 3),
                Padding = Padding.Empty,
                BackColor = Color.Transparent
            };

            var colourBox = new Panel
            {
                Size = new Size(13, 13),
                BackColor = colour,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 3, 5, 0)
            };

            var legendLabel = new Label
            {
                Text = text,
                AutoSize = true,
                ForeColor = Color.Black,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                Margin = Padding.Empty
            };

            legendItem.Controls.Add(colourBox);
            legendItem.Controls.Add(legendLabel);

            inventoryLegend.Controls.Add(legendItem);
        }

        AddInventoryLegendItem("Out of Stock", Color.FromArgb(200, 40, 40));
        AddInventoryLegendItem("Low Stock", Color.FromArgb(255, 245, 200));
        AddInventoryLegendItem("Deactivated", Color.Gray);
        AddInventoryLegendItem("Stock OK", Color.White);

        Controls.Add(inventoryLegend);
        // Placed 15 pixels from the right edge, using the size at construction time; the Top|Right
        // anchor then keeps that right-hand gap when the view is resized.
        inventoryLegend.Location = new Point(
            ClientSize.Width - inventoryLegend.PreferredSize.Width - 15,
            38);

        // Controls added after InitializeComponent sit at the back of the z-order, behind
        // pnlInventoryEntry, which is docked over the top 160 pixels. The legend at y 38 is
        // therefore raised to stay visible.
        inventoryLegend.BringToFront();

        // READ INVENTORY UNITS FROM DATABASE

        var inventoryUnits = DatabaseHelper.GetInventoryUnits(activeOnly: true);

        cboInventoryUnit.Items.Clear();

        foreach (DataRow unitRow in inventoryUnits.Rows)
        {
            // Convert.ToString turns a DBNull name into an empty string, so such a row becomes a
            // blank entry rather than an error.
            cboInventoryUnit.Items.Add(Convert.ToString(unitRow["Name"]) ?? "");
        }

        // Index -1 leaves no unit chosen, which forces a choice before saving and keeps
        // RefreshInventoryGlobalAsync's empty-form check satisfied.
        cboInventoryUnit.SelectedIndex = -1;




        // Subscribed before the first load so that colours are applied on the very first binding.
        dgvInventory.DataBindingComplete += DgvInventory_DataBindingComplete;

        // Not awaited: the load continues after the constructor returns, and any error is shown by
        // LoadInventoryItems itself.
        LoadInventoryItems();


    }
    /// <summary>
    /// Filters the bound table's DefaultView by name instead of querying the database again; it
    /// does nothing until a DataTable is bound.
    /// </summary>
    private void txtSearchInventory_TextChanged(object? sender, EventArgs e)
    {
        var table =
            dgvInventory.DataSource as DataTable;

        if (table == null)
            return;

        // The trimmed raw text decides whether any filter applies. The escaped copy goes into a
        // DataColumn expression, where quotes are doubled and [, % and * are wrapped in brackets
        // so they match literally. '[' is replaced first so the brackets added for % and * are not
        // escaped a second time. Example: 50% off's becomes Name LIKE '%50[%] off''s%'.
        string searchText =
            txtSearchInventory.Text.Trim();

        // Escape quote characters
        string escapedSearch =
            searchText
                .Replace("'", "''");

        // Escape wildcard characters
        escapedSearch =
            escapedSearch
                .Replace("[", "[[]")
                .Replace("%", "[%]")
                .Replace("*", "[*]");

        // Search inventory names only
        table.DefaultView.RowFilter =
            string.IsNullOrWhiteSpace(searchText)
                ? string.Empty
                : $"Name LIKE '%{escapedSearch}%'";
    }
    // =========================================================
    // LOAD INVENTORY ITEMS
    // =========================================================
    private async Task LoadInventoryItems()
    {
        // Re-entrancy guard: a call that arrives while a load is running returns at once, without
        // waiting, and only records that another load is wanted.
        if (isInventoryLoading)
        {
            inventoryReloadPending = true;
            return;
        }

        isInventoryLoading = true;

        try
        {
            // The fetch delegate and the binding callback are handed to LoadingHelper.RunAsync
            // separately, with this view and a caption; an exception that escapes it ends in the
            // catch below as a message box.
            await LoadingHelper.RunAsync(
                this,
                "Loading Inventory...",
                () => DatabaseHelper.GetInventoryItems(),
                inventoryItems =>
                {
                    // A pending reload means this table is already stale, so it is dropped unbound
                    // and the rerun in finally supplies a fresh one; a disposed view is left
                    // alone.
                    if (inventoryReloadPending || IsDisposed || Disposing)
                        return;

                    // Prevent the WinForms gray/white load flash during refresh,
                    // and prevent the previous CurrencyManager binding from receiving
                    // changes in the middle of DataBinding.
                    dgvInventory.Visible = false;
                    dgvInventory.SuspendLayout();

                    try
                    {
                        // Clearing the columns lets auto-generation rebuild them from the new
                        // table's schema. Header text and formats set on the old columns are lost,
                        // so the tweaks below are applied again on every load.
                        dgvInventory.AutoGenerateColumns = true;
                        dgvInventory.Columns.Clear();

                        // The grid binds through the table's DefaultView, so this sort orders the
                        // rows by name; the search RowFilter later lives on the same view.
                        inventoryItems.DefaultView.Sort = "Name ASC";

                        // Assigning DataSource raises DataBindingComplete, which applies the
                        // colour coding.
                        dgvInventory.DataSource = inventoryItems;

                        var currentStockColumn =
                            dgvInventory.Columns["CurrentStock"];

                        // Each column tweak is skipped when the query returned no column of that
                        // name. The N2 format shows two decimals with group separators, for
                        // example 1234.5 as 1,234.50 under an English culture.
                        if (currentStockColumn != null)
                        {
                            currentStockColumn.HeaderText = "Current Stock";
                            currentStockColumn.DefaultCellStyle.Format = "N2";
                        }

                        var averageUnitCostColumn =
                            dgvInventory.Columns["AverageUnitCost"];

                        if (averageUnitCostColumn != null)
                        {
                            averageUnitCostColumn.HeaderText = "Avg. Unit Cost";
                            averageUnitCostColumn.DefaultCellStyle.Format = "N2";
                        }

                        var inventoryValueColumn =
                            dgvInventory.Columns["InventoryValue"];

                        if (inventoryValueColumn != null)
                        {
                            inventoryValueColumn.HeaderText = "Inventory Value";
                            inventoryValueColumn.DefaultCellStyle.Format = "N2";
                        }

                        var reorderColumn =
                            dgvInventory.Columns["ReorderLevel"];

                        if (reorderColumn != null)
                        {
                            reorderColumn.HeaderText = "Reorder Level";
                            reorderColumn.DefaultCellStyle.Format = "N2";
                        }

                        var stockLevelColumn =
                            dgvInventory.Columns["StockLevel"];

                        if (stockLevelColumn != null)
                        {
                            stockLevelColumn.HeaderText = "Stock Level";
                        }

                        // Binding can leave a row selected; clearing it keeps the grid from
                        // showing a highlight that does not match selectedInventoryItemId.
                        dgvInventory.ClearSelection();
                    }
                    finally
                    {
                        // This finally block makes the grid visible again even if a column tweak
                        // throws.
                        dgvInventory.ResumeLayout();
                        dgvInventory.Visible = true;
                    }
                });
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"Unable to load Inventory.\n\n{ex.Message}",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
        finally
        {
            // Restores visibility on the paths where the callback was skipped or threw after
            // hiding the grid.
            if (!IsDisposed && !Disposing)
                dgvInventory.Visible = true;

            // The flag is cleared before the rerun starts; otherwise the recursive call would hit
            // the guard and only set the pending flag again.
            isInventoryLoading = false;

            if (inventoryReloadPending && !IsDisposed && !Disposing)
            {
                inventoryReloadPending = false;
                // Not awaited: callers awaiting this load have already resumed, and the rerun
                // reports its own errors.
                _ = LoadInventoryItems();
            }
        }
    }

    // =========================================================
    // APPLY INVENTORY STOCK COLOR CODING
    // =========================================================
    private void DgvInventory_DataBindingComplete(
    object? sender,
    DataGridViewBindingCompleteEventArgs e)
    {
        // Colours each row by precedence. A Status other than Active (ignoring case) greys the row
        // whatever its stock. Otherwise CurrentStock of zero or below tints it red, then a
        // StockLevel text of Low Stock tints it yellow, and anything else is black on white.
        // Example: an active item with stock 0 and StockLevel Low Stock turns red, because the
        // stock test runs first.
        foreach (DataGridViewRow row in dgvInventory.Rows)
        {
            // The new-row placeholder has no data to convert, so it is skipped.
            if (row.IsNewRow)
                continue;

            var stockLevelCell = row.Cells["StockLevel"];
            var currentStockCell = row.Cells["CurrentStock"];
            var statusCell = row.Cells["Status"];

            string status =
                Convert.ToString(statusCell.Value) ?? "";

            string stockLevel =
                Convert.ToString(stockLevelCell.Value) ?? "";

            decimal currentStock =
                Convert.ToDecimal(currentStockCell.Value);

            if (!status.Equals(
                    "Active",
                    StringComparison.OrdinalIgnoreCase))
            {
                row.DefaultCellStyle.BackColor =
                    Color.FromArgb(225, 225, 225);

                row.DefaultCellStyle.ForeColor =
                    Color.FromArgb(90, 90, 90);
            }
            else if (currentStock <= 0)
            {
                row.DefaultCellStyle.BackColor =
                    Color.FromArgb(255, 220, 220);

                row.DefaultCellStyle.ForeColor =
                    Color.FromArgb(130, 0, 0);
            }
            else if (stockLevel.Equals(
                         "Low Stock",
                         StringComparison.OrdinalIgnoreCase))
            {
                row.DefaultCellStyle.BackColor =
                    Color.FromArgb(255, 245, 200);

                row.DefaultCellStyle.ForeColor =
                    Color.FromArgb(110, 75, 0);
            }
            else
            {
                row.DefaultCellStyle.BackColor = Color.White;
                row.DefaultCellStyle.ForeColor = Color.Black;
            }
        }
    }

    // =========================================================
    // SAVE INVENTORY ITEM
    // =========================================================
    private async void btnSaveInventory_Click(object? sender, EventArgs e)
    {
        // Validation checks the name, then the unit choice, then whether the unit is still active.
        // Each failure shows a warning and focuses the field at fault, so only the first problem
        // is reported.
        string inventoryName =
            txtInventoryName.Text.Trim();

        if (string.IsNullOrWhiteSpace(inventoryName))
        {
            MessageBox.Show(
                "Please enter an inventory item name.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            txtInventoryName.Focus();
            return;
        }

        if (cboInventoryUnit.SelectedIndex < 0)
        {
            MessageBox.Show(
                "Please select a unit.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            cboInventoryUnit.Focus();
            return;
        }

        string inventoryUnit =
            cboInventoryUnit.Text;

        // Confirm that the selected unit still exists and is active
        var activeUnits =
            DatabaseHelper.GetInventoryUnits(activeOnly: true);

        // The combo may hold a unit deactivated since the list was loaded, or one appended by
        // dgvInventory_CellClick for an item whose unit is not in the active list. Reading the
        // active units again at save time catches both cases; names match ignoring case.
        bool unitIsActive = false;

        foreach (DataRow unitRow in activeUnits.Rows)
        {
            string activeUnitName =
                Convert.ToString(unitRow["Name"]) ?? "";

            if (string.Equals(
                    activeUnitName,
                    inventoryUnit,
                    StringComparison.OrdinalIgnoreCase))
            {
                unitIsActive = true;
                break;
            }
        }

        if (!unitIsActive)
        {
            MessageBox.Show(
                "This inventory unit is inactive.\n\n" +
                "Please select an active unit before saving.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            cboInventoryUnit.Focus();
            return;
        }

        decimal reorderLevel =
            nudReorderLevel.Value;

        bool isActive =
            chkInventoryActive.Checked;

        try
        {
            // Save the inventory item
            DatabaseHelper.AddInventoryItem(
                inventoryName,
                inventoryUnit,
                reorderLevel,
                isActive);

            // Refresh inventory list first
            await LoadInventoryItems();

            // Reset the form properly
            selectedInventoryItemId = null;

            // The reset clears the fields that RefreshInventoryGlobalAsync checks, rebuilds the
            // unit list from the active units (dropping any unit added by a row click) and returns
            // the buttons to add mode.
            txtInventoryName.Clear();

            var units =
                DatabaseHelper.GetInventoryUnits(activeOnly: true);

            cboInventoryUnit.Items.Clear();

            foreach (DataRow row in units.Rows)
            {
                cboInventoryUnit.Items.Add(
                    Convert.ToString(row["Name"]) ?? "");
            }

            cboInventoryUnit.SelectedIndex = -1;

            nudReorderLevel.Value = 0;

            chkInventoryActive.Checked = true;

            btnSaveInventory.Enabled = true;
            btnUpdateInventory.Enabled = false;

            // Remove any grid highlight
            dgvInventory.ClearSelection();

            // Move cursor back to item name
            txtInventoryName.Focus();

            MessageBox.Show(
                "Inventory item saved successfully.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        catch (MySqlException ex)
            when (ex.Number == 1062)
        {
            MessageBox.Show(
                "An inventory item with that name already exists.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            txtInventoryName.SelectAll();
            txtInventoryName.Focus();
        }
        catch (Exception ex)
        {
            // Any other failure leaves the entered fields as they are, so the user can correct
            // them and retry.
            MessageBox.Show(
                $"The inventory item could not be saved.\n\n{ex.Message}",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Loads the clicked row into the entry panel and switches to update mode; clicks on the header
    /// (RowIndex -1) are ignored. The row needs a convertible Id, and a ReorderLevel within the 0
    /// to 1,000,000 range of nudReorderLevel, or the conversion or the Value setter throws.
    /// </summary>
    private void dgvInventory_CellClick(object? sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex < 0)
            return;

        DataGridViewRow row =
            dgvInventory.Rows[e.RowIndex];

        selectedInventoryItemId =
            Convert.ToInt32(row.Cells["Id"].Value);

        txtInventoryName.Text =
            row.Cells["Name"].Value?.ToString()
            ?? string.Empty;

        string selectedUnit =
            row.Cells["Unit"].Value?.ToString()
            ?? string.Empty;

        // FindStringExact ignores case. A unit missing from the active list is appended to the
        // combo so the item's own unit still shows; the next reset rebuilds the list without it.
        int unitIndex =
            cboInventoryUnit.FindStringExact(selectedUnit);

        if (unitIndex >= 0)
        {
            cboInventoryUnit.SelectedIndex = unitIndex;
        }
        else if (!string.IsNullOrWhiteSpace(selectedUnit))
        {
            cboInventoryUnit.Items.Add(selectedUnit);
            cboInventoryUnit.SelectedItem = selectedUnit;
        }
        else
        {
            cboInventoryUnit.SelectedIndex = -1;
        }

        nudReorderLevel.Value =
            Convert.ToDecimal(
                row.Cells["ReorderLevel"].Value);

        // Exact, case-sensitive comparison with Active; any other status leaves the box unchecked.
        chkInventoryActive.Checked =
            row.Cells["Status"].Value?.ToString()
            == "Active";

        btnSaveInventory.Enabled = false;
        btnUpdateInventory.Enabled = true;
    }

    /// <summary>
    /// Runs the same checks as saving except the recheck of active units, so an item can keep a
    /// unit that a row click appended. Unlike saving, it shows the success message before reloading
    /// and resetting.
    /// </summary>
    private async void btnUpdateInventory_Click(object? sender, EventArgs e)
    {
        if (selectedInventoryItemId == null)
        {
            MessageBox.Show(
                "Please select an inventory item to update.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        string inventoryName =
            txtInventoryName.Text.Trim();

        if (string.IsNullOrWhiteSpace(inventoryName))
        {
            MessageBox.Show(
                "Please enter an inventory item name.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            txtInventoryName.Focus();
            return;
        }

        if (cboInventoryUnit.SelectedIndex < 0)
        {
            MessageBox.Show(
                "Please select a unit.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            cboInventoryUnit.Focus();
            return;
        }

        string inventoryUnit =
            cboInventoryUnit.Text;

        decimal reorderLevel =
            nudReorderLevel.Value;

        bool isActive =
            chkInventoryActive.Checked;

        try
        {
            // Update inventory item
            DatabaseHelper.UpdateInventoryItem(
                selectedInventoryItemId.Value,
                inventoryName,
                inventoryUnit,
                reorderLevel,
                isActive);

            MessageBox.Show(
                "Inventory item updated successfully.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            // Reload inventory list first
            await LoadInventoryItems();

            // Reset form properly
            selectedInventoryItemId = null;

            txtInventoryName.Clear();

            var activeUnits =
                DatabaseHelper.GetInventoryUnits(
                    activeOnly: true);

            cboInventoryUnit.Items.Clear();

            foreach (DataRow unitRow in activeUnits.Rows)
            {
                cboInventoryUnit.Items.Add(
                    Convert.ToString(unitRow["Name"]) ?? "");
            }

            cboInventoryUnit.SelectedIndex = -1;

            nudReorderLevel.Value = 0;

            chkInventoryActive.Checked = true;

            btnSaveInventory.Enabled = true;
            btnUpdateInventory.Enabled = false;

            dgvInventory.ClearSelection();

            txtInventoryName.Focus();
        }
        catch (MySqlException ex)
            when (ex.Number == 1062)
        {
            MessageBox.Show(
                "An inventory item with that name already exists.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            txtInventoryName.SelectAll();
            txtInventoryName.Focus();
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"The inventory item could not be updated.\n\n{ex.Message}",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Clearing the search box raises its TextChanged handler, which removes the row filter so all
    /// items show again.
    /// </summary>
    private void btnClearInventory_Click(object? sender, EventArgs e)
    {
        selectedInventoryItemId = null;

        txtSearchInventory.Clear();
        txtInventoryName.Clear();

        var activeUnits =
            DatabaseHelper.GetInventoryUnits(activeOnly: true);

        cboInventoryUnit.Items.Clear();

        foreach (DataRow unitRow in activeUnits.Rows)
        {
            cboInventoryUnit.Items.Add(
                Convert.ToString(unitRow["Name"]) ?? "");
        }

        cboInventoryUnit.SelectedIndex = -1;

        nudReorderLevel.Value = 0;

        chkInventoryActive.Checked = true;

        btnSaveInventory.Enabled = true;
        btnUpdateInventory.Enabled = false;

        dgvInventory.ClearSelection();

        txtInventoryName.Focus();
    }
    /// <summary>
    /// Opens the purchase dialog for the selected item. Name and unit are read from the entry
    /// fields as they stand, including edits not yet saved. Only DialogResult.OK reloads the grid
    /// and resets the panel; cancelling keeps the selection, and the search text is kept either
    /// way.
    /// </summary>
    private async void btnStockIn_Click(object? sender, EventArgs e)
    {
        if (selectedInventoryItemId == null)
        {
            MessageBox.Show(
                "Please select an inventory item first.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        string itemName =
            txtInventoryName.Text.Trim();

        string unit =
            cboInventoryUnit.Text;

        using StockInForm form =
            new StockInForm(
                selectedInventoryItemId.Value,
                itemName,
                unit);

        if (form.ShowDialog(this) == DialogResult.OK)
        {
            await LoadInventoryItems();

            MessageBox.Show(
                "Stock received successfully.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            // Reset form
            selectedInventoryItemId = null;

            txtInventoryName.Clear();

            var units =
                DatabaseHelper.GetInventoryUnits(activeOnly: true);

            cboInventoryUnit.Items.Clear();

            foreach (DataRow row in units.Rows)
            {
                cboInventoryUnit.Items.Add(
                    Convert.ToString(row["Name"]) ?? "");
            }

            cboInventoryUnit.SelectedIndex = -1;

            nudReorderLevel.Value = 0;

            chkInventoryActive.Checked = true;

            btnSaveInventory.Enabled = true;
            btnUpdateInventory.Enabled = false;

            dgvInventory.ClearSelection();
        }
    }

    /// <summary>
    /// Works like btnStockIn_Click but opens AdjustStockForm, with the same inputs, the same reload
    /// and reset only on OK, and the search text kept.
    /// </summary>
    private async void btnAdjustStock_Click(object? sender, EventArgs e)
    {
        if (selectedInventoryItemId == null)
        {
            MessageBox.Show(
                "Please select an inventory item first.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        string itemName =
            txtInventoryName.Text.Trim();

        string unit =
            cboInventoryUnit.Text;

        using AdjustStockForm form =
            new AdjustStockForm(
                selectedInventoryItemId.Value,
                itemName,
                unit);

        if (form.ShowDialog(this) == DialogResult.OK)
        {
            await LoadInventoryItems();

            MessageBox.Show(
                "Stock adjusted successfully.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            // Reset form
            selectedInventoryItemId = null;

            txtInventoryName.Clear();

            var units =
                DatabaseHelper.GetInventoryUnits(activeOnly: true);

            cboInventoryUnit.Items.Clear();

            foreach (DataRow row in units.Rows)
            {
                cboInventoryUnit.Items.Add(
                    Convert.ToString(row["Name"]) ?? "");
            }

            cboInventoryUnit.SelectedIndex = -1;

            nudReorderLevel.Value = 0;

            chkInventoryActive.Checked = true;

            btnSaveInventory.Enabled = true;
            btnUpdateInventory.Enabled = false;

            dgvInventory.ClearSelection();
        }
    }

    /// <summary>
    /// Opens the purchase records dialog modally; the grid and the entry panel are not refreshed
    /// when it closes.
    /// </summary>
    private void btnPurchaseRecords_Click(object? sender, EventArgs e)
    {
        using PurchaseRecordsForm form =
            new PurchaseRecordsForm();

        form.ShowDialog(this);
    }
    /// <summary>
    /// The finally block runs whether the dialog closes normally or throws, so changes to units
    /// reach the combo. It also discards any edit in progress and returns the panel to add mode.
    /// The final reload is not awaited.
    /// </summary>
    private void btnManageUnits_Click(object? sender, EventArgs e)
    {
        try
        {
            using ManageInventoryUnitsForm form =
                new ManageInventoryUnitsForm();

            form.ShowDialog(this);
        }
        finally
        {
            // Reload active Inventory Units
            var activeUnits =
                DatabaseHelper.GetInventoryUnits(activeOnly: true);

            cboInventoryUnit.Items.Clear();

            foreach (DataRow row in activeUnits.Rows)
            {
                cboInventoryUnit.Items.Add(
                    Convert.ToString(row["Name"]) ?? "");
            }

            // Reset form state
            selectedInventoryItemId = null;

            txtInventoryName.Clear();
            cboInventoryUnit.SelectedIndex = -1;

            nudReorderLevel.Value = 0;
            chkInventoryActive.Checked = true;

            btnSaveInventory.Enabled = true;
            btnUpdateInventory.Enabled = false;

            dgvInventory.ClearSelection();

            // Reload inventory settings
            LoadInventoryItems();
        }
    }

    /// <summary>
    /// Disposes the designer component container when managed resources are released, then lets the
    /// UserControl base dispose the child controls.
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
    /// Creates and places every control. BeginInit/EndInit and SuspendLayout/ResumeLayout batch the
    /// property changes so the NumericUpDown and the grid are laid out once at the end. Settings
    /// other methods rely on: the unit combo is DropDownList, so its Text is always a listed item
    /// or empty; the reorder level allows 0 to 1,000,000 with two decimals; the Active box starts
    /// checked; and the grid is read-only with single full-row selection.
    /// </summary>
    private void InitializeComponent()
    {
        pnlInventoryEntry = new Panel();
        btnManageUnits = new Button();
        btnUpdateInventory = new Button();
        btnSaveInventory = new Button();
        btnClearInventory = new Button();
        chkInventoryActive = new CheckBox();
        nudReorderLevel = new NumericUpDown();
        lblReorderLevel = new Label();
        cboInventoryUnit = new ComboBox();
        lblInventoryUnit = new Label();
        txtInventoryName = new TextBox();
        lblInventoryName = new Label();
        btnPurchaseRecords = new Button();
        dgvInventory = new DataGridView();
        btnStockIn = new Button();
        btnAdjustStock = new Button();
        lblSearchInventory = new Label();
        txtSearchInventory = new TextBox();
        pnlInventoryEntry.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)nudReorderLevel).BeginInit();
        ((System.ComponentModel.ISupportInitialize)dgvInventory).BeginInit();
        SuspendLayout();
        // 
        // pnlInventoryEntry
        // 
        pnlInventoryEntry.Controls.Add(btnManageUnits);
        pnlInventoryEntry.Controls.Add(btnUpdateInventory);
        pnlInventoryEntry.Controls.Add(btnSaveInventory);
        pnlInventoryEntry.Controls.Add(btnClearInventory);
        pnlInventoryEntry.Controls.Add(chkInventoryActive);
        pnlInventoryEntry.Controls.Add(nudReorderLevel);
        pnlInventoryEntry.Controls.Add(lblReorderLevel);
        pnlInventoryEntry.Controls.Add(cboInventoryUnit);
        pnlInventoryEntry.Controls.Add(lblInventoryUnit);
        pnlInventoryEntry.Controls.Add(txtInventoryName);
        pnlInventoryEntry.Controls.Add(lblInventoryName);
        pnlInventoryEntry.Dock = DockStyle.Top;
        pnlInventoryEntry.Location = new Point(0, 0);
        pnlInventoryEntry.Name = "pnlInventoryEntry";
        pnlInventoryEntry.Size = new Size(1313, 160);
        pnlInventoryEntry.TabIndex = 0;
        // 
        // btnManageUnits
        // 
        btnManageUnits.BackColor = Color.DarkOrange;
        btnManageUnits.Cursor = Cursors.Hand;
        btnManageUnits.FlatAppearance.BorderSize = 0;
        btnManageUnits.FlatStyle = FlatStyle.Flat;
        btnManageUnits.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnManageUnits.ForeColor = Color.White;
        btnManageUnits.Location = new Point(967, 34);
        btnManageUnits.Name = "btnManageUnits";
        btnManageUnits.Size = new Size(162, 35);
        btnManageUnits.TabIndex = 12;
        btnManageUnits.Text = "Manage Units";
        btnManageUnits.UseVisualStyleBackColor = false;
        btnManageUnits.Click += btnManageUnits_Click;
        // 
        // btnUpdateInventory
        // 
        btnUpdateInventory.BackColor = Color.DarkSlateGray;
        btnUpdateInventory.Cursor = Cursors.Hand;
        btnUpdateInventory.FlatAppearance.BorderSize = 0;
        btnUpdateInventory.FlatStyle = FlatStyle.Flat;
        btnUpdateInventory.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnUpdateInventory.ForeColor = Color.White;
        btnUpdateInventory.Location = new Point(701, 91);
        btnUpdateInventory.Name = "btnUpdateInventory";
        btnUpdateInventory.Size = new Size(126, 35);
        btnUpdateInventory.TabIndex = 11;
        btnUpdateInventory.Text = "Update Item";
        btnUpdateInventory.UseVisualStyleBackColor = false;
        btnUpdateInventory.Click += btnUpdateInventory_Click;
        // 
        // btnSaveInventory
        // 
        btnSaveInventory.BackColor = Color.Teal;
        btnSaveInventory.Cursor = Cursors.Hand;
        btnSaveInventory.FlatAppearance.BorderSize = 0;
        btnSaveInventory.FlatStyle = FlatStyle.Flat;
        btnSaveInventory.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnSaveInventory.ForeColor = Color.White;
        btnSaveInventory.Location = new Point(568, 91);
        btnSaveInventory.Name = "btnSaveInventory";
        btnSaveInventory.Size = new Size(126, 35);
        btnSaveInventory.TabIndex = 10;
        btnSaveInventory.Text = "Add Item";
        btnSaveInventory.UseVisualStyleBackColor = false;
        btnSaveInventory.Click += btnSaveInventory_Click;
        // 
        // btnClearInventory
        // 
        btnClearInventory.BackColor = Color.Silver;
        btnClearInventory.Cursor = Cursors.Hand;
        btnClearInventory.FlatAppearance.BorderSize = 0;
        btnClearInventory.FlatStyle = FlatStyle.Flat;
        btnClearInventory.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnClearInventory.Location = new Point(434, 91);
        btnClearInventory.Name = "btnClearInventory";
        btnClearInventory.Size = new Size(126, 35);
        btnClearInventory.TabIndex = 9;
        btnClearInventory.Text = "Clear Fields";
        btnClearInventory.UseVisualStyleBackColor = false;
        btnClearInventory.Click += btnClearInventory_Click;
        // 
        // chkInventoryActive
        // 
        chkInventoryActive.AutoSize = true;
        chkInventoryActive.Checked = true;
        chkInventoryActive.CheckState = CheckState.Checked;
        chkInventoryActive.Location = new Point(23, 98);
        chkInventoryActive.Name = "chkInventoryActive";
        chkInventoryActive.Size = new Size(72, 24);
        chkInventoryActive.TabIndex = 6;
        chkInventoryActive.Text = "Active";
        chkInventoryActive.UseVisualStyleBackColor = true;
        // 
        // nudReorderLevel
        // 
        nudReorderLevel.DecimalPlaces = 2;
        nudReorderLevel.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
        nudReorderLevel.Location = new Point(677, 38);
        nudReorderLevel.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        nudReorderLevel.Name = "nudReorderLevel";
        nudReorderLevel.Size = new Size(150, 31);
        nudReorderLevel.TabIndex = 5;
        nudReorderLevel.ThousandsSeparator = true;
        // 
        // lblReorderLevel
        // 
        lblReorderLevel.AutoSize = true;
        lblReorderLevel.Location = new Point(677, 9);
        lblReorderLevel.Name = "lblReorderLevel";
        lblReorderLevel.Size = new Size(100, 20);
        lblReorderLevel.TabIndex = 4;
        lblReorderLevel.Text = "Reorder Level";
        // 
        // cboInventoryUnit
        // 
        cboInventoryUnit.DropDownStyle = ComboBoxStyle.DropDownList;
        cboInventoryUnit.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
        cboInventoryUnit.FormattingEnabled = true;
        cboInventoryUnit.Location = new Point(434, 38);
        cboInventoryUnit.Name = "cboInventoryUnit";
        cboInventoryUnit.Size = new Size(180, 33);
        cboInventoryUnit.TabIndex = 3;
        // 
        // lblInventoryUnit
        // 
        lblInventoryUnit.AutoSize = true;
        lblInventoryUnit.Location = new Point(434, 9);
        lblInventoryUnit.Name = "lblInventoryUnit";
        lblInventoryUnit.Size = new Size(36, 20);
        lblInventoryUnit.TabIndex = 2;
        lblInventoryUnit.Text = "Unit";
        // 
        // txtInventoryName
        // 
        txtInventoryName.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
        txtInventoryName.Location = new Point(18, 40);
        txtInventoryName.Name = "txtInventoryName";
        txtInventoryName.Size = new Size(397, 31);
        txtInventoryName.TabIndex = 1;
        // 
        // lblInventoryName
        // 
        lblInventoryName.AutoSize = true;
        lblInventoryName.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblInventoryName.Location = new Point(18, 11);
        lblInventoryName.Name = "lblInventoryName";
        lblInventoryName.Size = new Size(190, 20);
        lblInventoryName.TabIndex = 0;
        lblInventoryName.Text = "Add / Edit Inventory Item";
        // 
        // btnPurchaseRecords
        // 
        btnPurchaseRecords.BackColor = Color.Navy;
        btnPurchaseRecords.Cursor = Cursors.Hand;
        btnPurchaseRecords.FlatAppearance.BorderSize = 0;
        btnPurchaseRecords.FlatStyle = FlatStyle.Flat;
        btnPurchaseRecords.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnPurchaseRecords.ForeColor = Color.White;
        btnPurchaseRecords.Location = new Point(967, 178);
        btnPurchaseRecords.Name = "btnPurchaseRecords";
        btnPurchaseRecords.Size = new Size(162, 35);
        btnPurchaseRecords.TabIndex = 14;
        btnPurchaseRecords.Text = "Purchase Records";
        btnPurchaseRecords.UseVisualStyleBackColor = false;
        btnPurchaseRecords.Click += btnPurchaseRecords_Click;
        // 
        // dgvInventory
        // 
        dgvInventory.AllowUserToAddRows = false;
        dgvInventory.AllowUserToDeleteRows = false;
        dgvInventory.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        dgvInventory.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dgvInventory.BackgroundColor = Color.White;
        dgvInventory.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvInventory.Location = new Point(0, 221);
        dgvInventory.MultiSelect = false;
        dgvInventory.Name = "dgvInventory";
        dgvInventory.ReadOnly = true;
        dgvInventory.RowHeadersWidth = 51;
        dgvInventory.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dgvInventory.Size = new Size(1313, 393);
        dgvInventory.TabIndex = 1;
        dgvInventory.CellClick += dgvInventory_CellClick;
        // 
        // btnStockIn
        // 
        btnStockIn.BackColor = Color.DodgerBlue;
        btnStockIn.Cursor = Cursors.Hand;
        btnStockIn.FlatAppearance.BorderSize = 0;
        btnStockIn.FlatStyle = FlatStyle.Flat;
        btnStockIn.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnStockIn.ForeColor = Color.White;
        btnStockIn.Location = new Point(23, 178);
        btnStockIn.Name = "btnStockIn";
        btnStockIn.Size = new Size(158, 35);
        btnStockIn.TabIndex = 10;
        btnStockIn.Text = "Record Purchase";
        btnStockIn.UseVisualStyleBackColor = false;
        btnStockIn.Click += btnStockIn_Click;
        // 
        // btnAdjustStock
        // 
        btnAdjustStock.BackColor = Color.Olive;
        btnAdjustStock.Cursor = Cursors.Hand;
        btnAdjustStock.FlatAppearance.BorderSize = 0;
        btnAdjustStock.FlatStyle = FlatStyle.Flat;
        btnAdjustStock.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnAdjustStock.ForeColor = Color.White;
        btnAdjustStock.Location = new Point(187, 178);
        btnAdjustStock.Name = "btnAdjustStock";
        btnAdjustStock.Size = new Size(162, 35);
        btnAdjustStock.TabIndex = 11;
        btnAdjustStock.Text = "Adjust Stock";
        btnAdjustStock.UseVisualStyleBackColor = false;
        btnAdjustStock.Click += btnAdjustStock_Click;
        // 
        // lblSearchInventory
        // 
        lblSearchInventory.AutoSize = true;
        lblSearchInventory.Location = new Point(434, 186);
        lblSearchInventory.Name = "lblSearchInventory";
        lblSearchInventory.Size = new Size(121, 20);
        lblSearchInventory.TabIndex = 12;
        lblSearchInventory.Text = "Search Inventory:";
        // 
        // txtSearchInventory
        // 
        txtSearchInventory.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
        txtSearchInventory.Location = new Point(564, 179);
        txtSearchInventory.Name = "txtSearchInventory";
        txtSearchInventory.Size = new Size(378, 31);
        txtSearchInventory.TabIndex = 13;
        txtSearchInventory.TextChanged += txtSearchInventory_TextChanged;
        // 
        // InventoryView
        // 
        AutoScaleDimensions = new SizeF(8F, 20F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        Controls.Add(btnPurchaseRecords);
        Controls.Add(txtSearchInventory);
        Controls.Add(lblSearchInventory);
        Controls.Add(btnAdjustStock);
        Controls.Add(btnStockIn);
        Controls.Add(dgvInventory);
        Controls.Add(pnlInventoryEntry);
        Name = "InventoryView";
        Size = new Size(1313, 614);
        pnlInventoryEntry.ResumeLayout(false);
        pnlInventoryEntry.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)nudReorderLevel).EndInit();
        ((System.ComponentModel.ISupportInitialize)dgvInventory).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
