/*
 * Lets the user choose which inventory items one product or service uses, and how much of each it
 * needs. The constructor builds a fixed-size dialog, then fills the item drop-down and the mapping
 * grid from DatabaseHelper for the productId it was given. Each add or remove writes to the
 * database at once and then reloads the grid from the database. Every database call is keyed by
 * productId, which is the only state the handlers share.
 */
using System.Data;
using DalleTra.Data;
using MySqlConnector;

namespace DalleTra.Views;

public class InventoryMappingForm : Form
{
    /// <summary>
    /// Set once in the constructor and passed to every load, add and delete, so the form only ever
    /// edits this one product.
    /// </summary>
    private readonly int productId;
    private readonly ComboBox cboInventoryItem;
    private readonly NumericUpDown nudQuantityRequired;
    private readonly DataGridView dgvMappings;
    private readonly Button btnAdd;
    private readonly Button btnRemove;

    public InventoryMappingForm(
        int productId,
        string productName)
    {
        this.productId = productId;

        Text = "DalleTra";
        StartPosition = FormStartPosition.CenterParent;

        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;

        ClientSize = new Size(650, 500);
        Font = new Font("Segoe UI", 10F);

        Label lblTitle = new Label
        {
            Text = "Inventory Mapping",
            Font = new Font("Segoe UI", 16F, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(25, 20)
        };

        Label lblProductLabel = new Label
        {
            Text = "Product / Service",
            AutoSize = true,
            Location = new Point(28, 70)
        };

        Label lblProductName = new Label
        {
            Text = productName,
            Font = new Font("Segoe UI", 11F, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(28, 95)
        };

        Label lblInventory = new Label
        {
            Text = "Inventory Item",
            AutoSize = true,
            Location = new Point(28, 140)
        };

        cboInventoryItem = new ComboBox
        {
            Location = new Point(30, 165),
            Width = 330,
            DropDownStyle = ComboBoxStyle.DropDownList
        };

        Label lblQuantity = new Label
        {
            Text = "Quantity Required",
            AutoSize = true,
            Location = new Point(380, 140)
        };

        // Minimum 0.0001 keeps zero and negative quantities out, and four decimal places let a
        // fraction such as 0.25 be entered. The default of 1 is also the value BtnAdd_Click
        // restores after a successful add.
        nudQuantityRequired = new NumericUpDown
        {
            Location = new Point(382, 165),
            Width = 135,
            DecimalPlaces = 4,
            Minimum = 0.0001m,
            Maximum = 100000000m,
            Value = 1m
        };

        btnAdd = new Button
        {
            Text = "Add",
            Width = 90,
            Height = 32,
            Location = new Point(535, 163)
        };
        btnAdd.Click += BtnAdd_Click;

        Label lblMapped = new Label
        {
            Text = "Mapped Inventory",
            Font = new Font("Segoe UI", 10F, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(28, 220)
        };

        dgvMappings = new DataGridView
        {
            Location = new Point(30, 250),
            Width = 595,
            Height = 185,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            MultiSelect = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            BackgroundColor = Color.White
        };

        btnRemove = new Button
        {
            Text = "Remove Mapping",
            Width = 150,
            Height = 35,
            Location = new Point(30, 450)
        };
        btnRemove.Click += BtnRemove_Click;

        // Setting DialogResult closes the modal dialog and returns OK without a Click handler.
        // Changes are already stored when this is clicked, so OK does not mean anything was
        // changed.
        Button btnClose = new Button
        {
            Text = "Close",
            Width = 100,
            Height = 35,
            Location = new Point(525, 450),
            DialogResult = DialogResult.OK
        };

        Controls.Add(lblTitle);
        Controls.Add(lblProductLabel);
        Controls.Add(lblProductName);
        Controls.Add(lblInventory);
        Controls.Add(cboInventoryItem);
        Controls.Add(lblQuantity);
        Controls.Add(nudQuantityRequired);
        Controls.Add(btnAdd);
        Controls.Add(lblMapped);
        Controls.Add(dgvMappings);
        Controls.Add(btnRemove);
        Controls.Add(btnClose);

        // Neither call is wrapped in try/catch here, so a database exception during either load
        // passes out of the constructor to the code creating the form.
        LoadInventoryItems();
        LoadMappings();
    }

    private void LoadInventoryItems()
    {
        DataTable items = DatabaseHelper.GetInventoryItems();

        // Binding selects the first row by default, so SelectedIndex is set back to -1 afterwards.
        // This leaves no item chosen, which BtnAdd_Click checks for.
        cboInventoryItem.DataSource = items;
        cboInventoryItem.DisplayMember = "Name";
        cboInventoryItem.ValueMember = "Id";
        cboInventoryItem.SelectedIndex = -1;
    }

    private void LoadMappings()
    {
        // The grid's columns are generated from the returned table, and BtnRemove_Click reads its
        // "Id" and "InventoryItem" cells by name, so the query has to return columns with those
        // names.
        dgvMappings.DataSource =
            DatabaseHelper.GetProductInventoryMappings(productId);
    }

    private void BtnAdd_Click(
        object? sender,
        EventArgs e)
    {
        // -1 means no choice, both on first load and after a successful add resets the selection.
        if (cboInventoryItem.SelectedIndex < 0)
        {
            MessageBox.Show(
                "Please select an inventory item.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            cboInventoryItem.Focus();
            return;
        }

        // Because ValueMember is "Id", SelectedValue is the chosen row's Id, not its display name.
        int inventoryItemId =
            Convert.ToInt32(cboInventoryItem.SelectedValue);

        decimal quantityRequired =
            nudQuantityRequired.Value;

        try
        {
            DatabaseHelper.AddProductInventoryMapping(
                productId,
                inventoryItemId,
                quantityRequired);

            // The grid is reloaded and the inputs reset only after the insert succeeds; on any
            // failure the user's choice stays in place so they can retry.
            LoadMappings();

            cboInventoryItem.SelectedIndex = -1;
            nudQuantityRequired.Value = 1m;
        }
        catch (MySqlException ex)
            when (ex.Number == 1062)
        {
            // MySQL error 1062 is a duplicate-entry violation of a unique key, which the message
            // reports as this item already being mapped to the product.
            MessageBox.Show(
                "That inventory item is already mapped to this product or service.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }
        catch (Exception ex)
        {
            // Reached for every other failure, including MySqlExceptions with a number other than
            // 1062.
            MessageBox.Show(
                "The inventory mapping could not be saved.\n\n" + ex.Message,
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    private void BtnRemove_Click(
        object? sender,
        EventArgs e)
    {
        // CurrentRow is null when the grid has no rows, for example once the last mapping is
        // removed.
        if (dgvMappings.CurrentRow == null)
        {
            MessageBox.Show(
                "Please select an inventory mapping to remove.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        // This is the mapping row's own Id, and it is the only value passed to the delete.
        int mappingId = Convert.ToInt32(
            dgvMappings.CurrentRow.Cells["Id"].Value);

        string inventoryItem = dgvMappings.CurrentRow
            .Cells["InventoryItem"].Value?.ToString() ??
            "this inventory item";

        // AllowUserToAddRows is false, so the grid has no blank new-row entry and a count of 1
        // means exactly one mapping is left. In that case the prompt becomes a stronger warning.
        bool isFinalMapping = dgvMappings.Rows.Count == 1;

        string message = isFinalMapping
            ? "You are about to remove the final inventory mapping for this product.\n\n" +
              $"Inventory item: {inventoryItem}\n\n" +
              "This product will become Not Mapped and cannot be sold until another inventory mapping is configured.\n\n" +
              "Do you want to continue?"
            : $"Remove the mapping for {inventoryItem}?";

        DialogResult confirmation = MessageBox.Show(
            message,
            "DalleTra",
            MessageBoxButtons.YesNo,
            isFinalMapping
                ? MessageBoxIcon.Warning
                : MessageBoxIcon.Question);

        // Only an explicit Yes continues; choosing No returns before anything is deleted.
        if (confirmation != DialogResult.Yes)
        {
            return;
        }

        try
        {
            // The grid is reloaded only after the delete succeeds; if it throws, the grid keeps
            // showing the old rows.
            DatabaseHelper.DeleteProductInventoryMapping(mappingId);

            LoadMappings();

            MessageBox.Show(
                "Inventory mapping removed successfully.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "The inventory mapping could not be removed.\n\n" + ex.Message,
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
}
