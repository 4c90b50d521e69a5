/*
 * Shows the product and service catalogue in a grid and gives an entry panel for adding new items
 * or editing the selected one. DatabaseHelper supplies the categories and the product table.
 * LoadProducts binds that table, adds a derived status column, sorts it and reapplies the search
 * and status filters. DataBindingComplete then colours the rows. A grid click copies a row into
 * the entry fields and switches the buttons into update mode, and selectedProductId holds that
 * mode. Reloads that arrive while a load is running are queued through two flags, so there is
 * never more than one load running at a time.
 */
using System.Data;
using System.Text.RegularExpressions;
using DalleTra.Helpers;
using DalleTra.Data;

namespace DalleTra.Views
{
    public class ProductsView : UserControl
    {
        /// <summary>
        /// Null means the entry panel is adding a new item. dgvProducts_CellClick sets it to the
        /// clicked row's Id. The update and clear handlers set it back to null.
        /// </summary>
        private System.Nullable<int> selectedProductId;

        /// <summary>
        /// True while LoadProducts is between its start and its finally block. Any call that
        /// arrives in that window only sets productsReloadPending.
        /// </summary>
        private bool isProductsLoading;
        private bool productsReloadPending;

        private System.ComponentModel.IContainer components;
        private Panel pnlProductEntry;
        private Label lblProductName;
        private TextBox txtProductName;
        private ComboBox cboCategory;
        private Label lblCategory;
        private Label lblSellingPrice;
        private NumericUpDown nudSellingPrice;
        private CheckBox chkIsActive;
        private CheckBox chkTracksInventory;
        private Button btnSaveProduct;
        private DataGridView dgvProducts;
        private Button btnAddCategory;
        private Button btnUpdateProduct;
        private Button btnNewProduct;
        private TextBox txtSearchProducts;
        private Label lblSearchProducts;
        private ComboBox cboProductStatus;
        private Label lblProductStatus;
        private Button btnInventoryMapping;

        /// <summary>
        /// Reloads the grid only when the entry panel is empty, so that typed data isn't lost. Any
        /// of four signs counts as unfinished entry: a selected row, a non-blank name, a non-zero
        /// price or a chosen category.
        /// </summary>
        public async Task RefreshProductsGlobalAsync()
        {
            if (selectedProductId != null || !string.IsNullOrWhiteSpace(txtProductName.Text) || nudSellingPrice.Value != 0 || cboCategory.SelectedIndex >= 0)
            {
                MessageBox.Show("Finish saving or clear the product entry before refreshing.\n\nYour entered product details have been preserved.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            await this.LoadProducts();
        }

        public ProductsView()
        {
            InitializeComponent();
            // Rewrites the name into title case as the user types. Setting Text raises TextChanged
            // again, but the second pass finds the text already formatted, so the handler doesn't
            // loop. The caret is clamped because the formatted text can be shorter than the old
            // caret position.
            txtProductName.TextChanged += (sender, e) =>
            {
                string formattedText = TitleCaseHelper.Format(txtProductName.Text);
                if (txtProductName.Text != formattedText)
                {
                    int selectionStart = txtProductName.SelectionStart;
                    txtProductName.Text = formattedText;
                    txtProductName.SelectionStart = Math.Min(selectionStart, txtProductName.Text.Length);
                }
            };
            // These three strings must match exactly the values ApplyProductFilters compares
            // against.
            cboProductStatus.Items.Add("All");
            cboProductStatus.Items.Add("Active");
            cboProductStatus.Items.Add("Inactive");
            // Setting the index raises SelectedIndexChanged, which calls ApplyProductFilters. That
            // call returns at once because the grid has no DataSource yet.
            cboProductStatus.SelectedIndex = 0;
            // Subscribed before the first load so that the very first binding is already coloured.
            dgvProducts.DataBindingComplete += DgvProducts_DataBindingComplete;
            LoadCategories();
            // Not awaited, because a constructor can't await. LoadProducts catches its own errors
            // and shows them in a message box.
            LoadProducts();
        }

        private void LoadCategories()
        {
            DataTable categories = DatabaseHelper.GetCategories();

            cboCategory.DataSource = categories;
            cboCategory.DisplayMember = "Name";
            cboCategory.ValueMember = "Id";
            // No category is preselected, so saving without choosing one sends a null category.
            cboCategory.SelectedIndex = -1;
        }

        private async Task LoadProducts()
        {
            // Any reload requested while this one is running is queued (productsReloadPending) and applied when it
            // finishes, so a save/delete done during a slow load can never be wiped out by the older snapshot.
            if (isProductsLoading)
            {
                productsReloadPending = true;
                return;
            }

            isProductsLoading = true;
            try
            {
                await LoadingHelper.RunAsync(
                    this,
                    "Loading Products & Services...",
                    () => DatabaseHelper.GetProducts(),
                    products =>
                    {
                        // Drops this result if a newer reload was requested meanwhile or the
                        // control is going away. The finally block below then starts the queued
                        // reload.
                        if (this.productsReloadPending || this.IsDisposed || this.Disposing)
                        {
                            return;
                        }

                        dgvProducts.Visible = false;
                        dgvProducts.SuspendLayout();

                        try
                        {
                            // Unbinding and clearing the columns makes the grid regenerate its
                            // columns from the new table's schema.
                            dgvProducts.DataSource = null;
                            dgvProducts.Columns.Clear();

                            // The grid binds through the table's DefaultView, so the sort set here
                            // and the RowFilter set in ApplyProductFilters both act on what is
                            // shown.
                            products.DefaultView.Sort = "Name ASC";

                            // The column exists only in the in-memory table and is filled just
                            // below.
                            if (!products.Columns.Contains("DisplayStatus"))
                            {
                                products.Columns.Add("DisplayStatus", typeof(string));
                            }

                            foreach (DataRow row in products.Rows)
                            {
                                string rawStatus = Convert.ToString(row["Status"]) ?? "";

                                // "Yes" in any letter case becomes Active. Anything else becomes
                                // Inactive, including a DBNull value, which Convert.ToString turns
                                // into an empty string.
                                row["DisplayStatus"] = rawStatus.Equals("Yes", StringComparison.OrdinalIgnoreCase)
                                    ? "Active"
                                    : "Inactive";
                            }

                            // Binding raises DataBindingComplete, which applies the row and cell
                            // colours.
                            dgvProducts.DataSource = products;

                            if (dgvProducts.Columns["SellingPrice"] != null)
                            {
                                dgvProducts.Columns["SellingPrice"].DefaultCellStyle.Format = "N2";
                            }

                            // Hide the raw Yes/No column, show DisplayStatus instead
                            var statusCol = dgvProducts.Columns["Status"];
                            if (statusCol != null)
                            {
                                statusCol.Visible = false;
                            }

                            var displayStatusCol = dgvProducts.Columns["DisplayStatus"];
                            if (displayStatusCol != null)
                            {
                                displayStatusCol.HeaderText = "Status";
                            }

                            // Reapplies whatever search text and status choice are current to the
                            // freshly loaded table.
                            ApplyProductFilters();
                            dgvProducts.ClearSelection();
                        }
                        finally
                        {
                            dgvProducts.ResumeLayout();
                            dgvProducts.Visible = true;
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to load Products & Services.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
            finally
            {
                // Makes sure the grid is visible again even when the callback was skipped or an
                // error was thrown before its own finally block ran.
                if (!this.IsDisposed && !this.Disposing)
                {
                    dgvProducts.Visible = true;
                }

                isProductsLoading = false;

                // The flag is cleared before the fire-and-forget reload starts, so requests made
                // during that reload queue up again.
                if (this.productsReloadPending && !this.IsDisposed && !this.Disposing)
                {
                    this.productsReloadPending = false;
                    _ = this.LoadProducts();
                }
            }
        }

        /// <summary>
        /// Colours every row from the raw Status value rather than from DisplayStatus. The styles
        /// set on individual cells override the row default style, so the status and mapping cells
        /// keep their own colours on a tinted row.
        /// </summary>
        private void DgvProducts_DataBindingComplete(object? sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewRow row in dgvProducts.Rows)
            {
                string status = Convert.ToString(row.Cells["Status"].Value) ?? "";

                // Colour the Status cell: green for Yes/Active, red for No/Inactive
                var statusCell = row.Cells["DisplayStatus"];

                if (statusCell != null)
                {
                    bool isActive = status.Equals("Yes", StringComparison.OrdinalIgnoreCase);
                    statusCell.Style.BackColor = isActive
                        ? Color.FromArgb(220, 245, 220)
                        : Color.FromArgb(255, 220, 220);
                    statusCell.Style.ForeColor = isActive
                        ? Color.FromArgb(0, 110, 0)
                        : Color.FromArgb(160, 0, 0);
                }

                // Row-level: tint inactive rows red
                if (status.Equals("No", StringComparison.OrdinalIgnoreCase))
                {
                    // Only an exact "No" in any case gets the red tint. Every other value, blank
                    // included, is reset to black on white, because rows keep their style between
                    // bindings.
                    row.DefaultCellStyle.BackColor = Color.FromArgb(255, 220, 220);
                    row.DefaultCellStyle.ForeColor = Color.FromArgb(130, 0, 0);
                }
                else
                {
                    row.DefaultCellStyle.BackColor = Color.White;
                    row.DefaultCellStyle.ForeColor = Color.Black;
                }

                // InventoryMapping colouring
                var mappingCell = row.Cells["InventoryMapping"];

                if (mappingCell != null)
                {
                    string mappingVal = Convert.ToString(mappingCell.Value) ?? "";

                    // The match is exact and case-sensitive. Any value other than these two, such
                    // as an empty one, is drawn grey.
                    if (mappingVal == "Mapped")
                    {
                        mappingCell.Style.BackColor = Color.FromArgb(220, 245, 220);
                        mappingCell.Style.ForeColor = Color.FromArgb(0, 110, 0);
                    }
                    else if (mappingVal == "Not Mapped")
                    {
                        mappingCell.Style.BackColor = Color.FromArgb(255, 220, 220);
                        mappingCell.Style.ForeColor = Color.FromArgb(160, 0, 0);
                    }
                    else
                    {
                        mappingCell.Style.BackColor = Color.FromArgb(240, 240, 240);
                        mappingCell.Style.ForeColor = Color.FromArgb(90, 90, 90);
                    }
                }
            }
        }

        private void ApplyProductFilters()
        {
            if (dgvProducts.DataSource is not DataTable products)
            {
                return;
            }

            // Escapes the text for a DataView RowFilter. Quotes are doubled, and the characters [
            // ] * % are bracketed so that LIKE treats them literally. For example, "50%' off"
            // becomes "50[%]'' off".
            string search = Regex.Replace(txtSearchProducts.Text.Trim().Replace("'", "''"), @"[\[\]*%]", "[$0]");
            // If nothing is selected, the status filter falls back to "All", which adds no filter.
            string status = cboProductStatus.SelectedItem?.ToString() ?? "All";

            List<string> filters = new List<string>();

            if (!string.IsNullOrWhiteSpace(search))
            {
                // Matches the text anywhere inside Name or inside Category.
                filters.Add($"(Name LIKE '%{search}%' OR Category LIKE '%{search}%')");
            }

            if (status == "Active")
            {
                filters.Add($"Status = 'Yes'");
            }
            else if (status == "Inactive")
            {
                filters.Add($"Status = 'No'");
            }

            // An empty list joins to an empty string, which clears the filter and shows every row.
            products.DefaultView.RowFilter = string.Join(" AND ", filters);
        }

        /// <summary>
        /// Resets only the input controls. The callers themselves reset selectedProductId and the
        /// button states.
        /// </summary>
        private void ClearProductEntry()
        {
            txtProductName.Clear();
            cboCategory.SelectedIndex = -1;
            nudSellingPrice.Value = 0;
            chkTracksInventory.Checked = false;
            // Active is checked by default, which matches the designer's initial state.
            chkIsActive.Checked = true;
            txtProductName.Focus();
        }

        /// <summary>
        /// Validates the name, inserts the row, reloads the grid and clears the panel. If inventory
        /// is tracked, it opens the mapping dialog for the new id and reloads once more to show the
        /// mapping result.
        /// </summary>
        private async void btnSaveProduct_Click(object sender, EventArgs e)
        {
            string productName = txtProductName.Text.Trim();

            if (string.IsNullOrWhiteSpace(productName))
            {
                MessageBox.Show(
                    "Please enter a product or service name.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                txtProductName.Focus();
                return;
            }

            // The category is sent by its display text, not by its Id value, and is null when
            // nothing is chosen.
            string? category = cboCategory.SelectedIndex >= 0
                ? cboCategory.Text
                : null;

            decimal sellingPrice = nudSellingPrice.Value;
            bool tracksInventory = chkTracksInventory.Checked;
            bool isActive = chkIsActive.Checked;

            // The returned id is needed to open the mapping form for the row just created.
            int newProductId = DatabaseHelper.AddProduct(
                productName,
                category,
                sellingPrice,
                tracksInventory,
                isActive
            );

            // If a load is already running, this call only queues a reload and returns at once, so
            // the new row may appear only after that queued load finishes.
            await LoadProducts();

            ClearProductEntry();

            if (tracksInventory)
            {
                MessageBox.Show(
                    "Product or service saved successfully.\n\nInventory tracking is enabled for this product.\nPlease configure its inventory mapping.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );

                using InventoryMappingForm mappingForm = new InventoryMappingForm(newProductId, productName);
                // The dialog is modal, so the reload after it runs only once the dialog is closed.
                mappingForm.ShowDialog(this);
                await LoadProducts();
            }
            else
            {
                MessageBox.Show(
                    "Product or service saved successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
        }

        private void btnAddCategory_Click(object sender, EventArgs e)
        {
            using AddCategoryForm categoryForm = new AddCategoryForm();

            // The list is reloaded only when the dialog returns OK. LoadCategories resets the
            // selection to none, so any category already chosen has to be picked again.
            if (categoryForm.ShowDialog(this) == DialogResult.OK)
            {
                LoadCategories();
            }
        }

        private void dgvProducts_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A click on the header row gives index -1 and is ignored.
            if (e.RowIndex < 0)
            {
                return;
            }

            DataGridViewRow row = dgvProducts.Rows[e.RowIndex];

            // From this point the panel is in edit mode for this Id.
            selectedProductId = Convert.ToInt32(row.Cells["Id"].Value);
            txtProductName.Text = row.Cells["Name"].Value?.ToString() ?? string.Empty;

            string selectedCategory = row.Cells["Category"].Value?.ToString() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(selectedCategory))
            {
                cboCategory.SelectedIndex = -1;
            }
            else
            {
                cboCategory.Text = selectedCategory;
            }

            nudSellingPrice.Value = Convert.ToDecimal(row.Cells["SellingPrice"].Value);
            // Unlike the grid's colouring, these checkboxes compare case-sensitively against
            // "Yes".
            chkTracksInventory.Checked = row.Cells["TracksInventory"].Value?.ToString() == "Yes";
            chkIsActive.Checked = row.Cells["Status"].Value?.ToString() == "Yes";

            // Add is disabled while a row is loaded, so the only way to store the edited fields is
            // through Update.
            btnSaveProduct.Enabled = false;
            btnUpdateProduct.Enabled = true;
            btnInventoryMapping.Enabled = true;
        }

        /// <summary>
        /// Needs a selected row. It writes the edited fields over that row, reloads the grid, then
        /// returns the panel to add mode.
        /// </summary>
        private async void btnUpdateProduct_Click(object sender, EventArgs e)
        {
            if (selectedProductId == null)
            {
                MessageBox.Show(
                    "Please select a product or service to update.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            string productName = txtProductName.Text.Trim();

            if (string.IsNullOrWhiteSpace(productName))
            {
                MessageBox.Show(
                    "Please enter a product or service name.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                txtProductName.Focus();
                return;
            }

            string? category = cboCategory.SelectedIndex >= 0
                ? cboCategory.Text
                : null;

            decimal sellingPrice = nudSellingPrice.Value;
            bool tracksInventory = chkTracksInventory.Checked;
            bool isActive = chkIsActive.Checked;

            DatabaseHelper.UpdateProduct(
                (int)selectedProductId,
                productName,
                category,
                sellingPrice,
                tracksInventory,
                isActive
            );

            MessageBox.Show(
                "Product or service updated successfully.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );

            await LoadProducts();

            ClearProductEntry();

            // Cleared after ClearProductEntry, which doesn't touch the selection itself.
            selectedProductId = null;

            btnSaveProduct.Enabled = true;
            btnUpdateProduct.Enabled = false;
            btnInventoryMapping.Enabled = false;
        }

        private void btnNewProduct_Click(object sender, EventArgs e)
        {
            selectedProductId = null;

            ClearProductEntry();
            // Clearing the search box raises TextChanged, which removes the search filter from the
            // grid.
            txtSearchProducts.Clear();

            btnSaveProduct.Enabled = true;
            btnUpdateProduct.Enabled = false;
            btnInventoryMapping.Enabled = false;

            // Removes the highlight so that no row looks selected while the panel is in add mode.
            dgvProducts.ClearSelection();
        }

        private void txtSearchProducts_TextChanged(object sender, EventArgs e)
        {
            ApplyProductFilters();
        }

        private void cboProductStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            ApplyProductFilters();
        }

        private async void btnInventoryMapping_Click(object sender, EventArgs e)
        {
            if (selectedProductId == null)
            {
                MessageBox.Show(
                    "Please select a product or service first.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            // Takes the name from the text box, which may have been edited since the row was
            // clicked, rather than from the grid row.
            string productName = txtProductName.Text.Trim();

            using InventoryMappingForm mappingForm = new InventoryMappingForm((int)selectedProductId, productName);
            mappingForm.ShowDialog(this);

            // Reloads after the dialog closes so that the InventoryMapping column reflects any
            // change made in it.
            await LoadProducts();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Update and Inventory Mapping start disabled and Active starts
        /// checked, which puts the panel in add mode. The selling price is limited to 0–1,000,000
        /// with two decimals.
        /// </summary>
        private void InitializeComponent()
        {
            pnlProductEntry = new Panel();
            btnInventoryMapping = new Button();
            btnNewProduct = new Button();
            btnUpdateProduct = new Button();
            btnAddCategory = new Button();
            btnSaveProduct = new Button();
            chkIsActive = new CheckBox();
            chkTracksInventory = new CheckBox();
            nudSellingPrice = new NumericUpDown();
            lblSellingPrice = new Label();
            cboCategory = new ComboBox();
            lblCategory = new Label();
            txtProductName = new TextBox();
            lblProductName = new Label();
            dgvProducts = new DataGridView();
            txtSearchProducts = new TextBox();
            lblSearchProducts = new Label();
            cboProductStatus = new ComboBox();
            lblProductStatus = new Label();
            pnlProductEntry.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudSellingPrice).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dgvProducts).BeginInit();
            SuspendLayout();
            // 
            // pnlProductEntry
            // 
            pnlProductEntry.Controls.Add(btnInventoryMapping);
            pnlProductEntry.Controls.Add(btnNewProduct);
            pnlProductEntry.Controls.Add(btnUpdateProduct);
            pnlProductEntry.Controls.Add(btnAddCategory);
            pnlProductEntry.Controls.Add(btnSaveProduct);
            pnlProductEntry.Controls.Add(chkIsActive);
            pnlProductEntry.Controls.Add(chkTracksInventory);
            pnlProductEntry.Controls.Add(nudSellingPrice);
            pnlProductEntry.Controls.Add(lblSellingPrice);
            pnlProductEntry.Controls.Add(cboCategory);
            pnlProductEntry.Controls.Add(lblCategory);
            pnlProductEntry.Controls.Add(txtProductName);
            pnlProductEntry.Controls.Add(lblProductName);
            pnlProductEntry.Dock = DockStyle.Top;
            pnlProductEntry.Location = new Point(0, 0);
            pnlProductEntry.Name = "pnlProductEntry";
            pnlProductEntry.Size = new Size(1280, 160);
            pnlProductEntry.TabIndex = 0;
            // 
            // btnInventoryMapping
            // 
            btnInventoryMapping.BackColor = Color.Olive;
            btnInventoryMapping.Cursor = Cursors.Hand;
            btnInventoryMapping.Enabled = false;
            btnInventoryMapping.FlatAppearance.BorderSize = 0;
            btnInventoryMapping.FlatStyle = FlatStyle.Flat;
            btnInventoryMapping.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnInventoryMapping.ForeColor = Color.White;
            btnInventoryMapping.Location = new Point(442, 113);
            btnInventoryMapping.Name = "btnInventoryMapping";
            btnInventoryMapping.Size = new Size(220, 35);
            btnInventoryMapping.TabIndex = 12;
            btnInventoryMapping.Text = "Inventory Mapping";
            btnInventoryMapping.UseVisualStyleBackColor = false;
            btnInventoryMapping.Click += btnInventoryMapping_Click;
            // 
            // btnNewProduct
            // 
            btnNewProduct.BackColor = Color.Silver;
            btnNewProduct.Cursor = Cursors.Hand;
            btnNewProduct.FlatAppearance.BorderSize = 0;
            btnNewProduct.FlatStyle = FlatStyle.Flat;
            btnNewProduct.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnNewProduct.Location = new Point(673, 113);
            btnNewProduct.Name = "btnNewProduct";
            btnNewProduct.Size = new Size(150, 35);
            btnNewProduct.TabIndex = 11;
            btnNewProduct.Text = "Clear Fields";
            btnNewProduct.UseVisualStyleBackColor = false;
            btnNewProduct.Click += btnNewProduct_Click;
            // 
            // btnUpdateProduct
            // 
            btnUpdateProduct.BackColor = Color.DarkSlateGray;
            btnUpdateProduct.Cursor = Cursors.Hand;
            btnUpdateProduct.Enabled = false;
            btnUpdateProduct.FlatAppearance.BorderSize = 0;
            btnUpdateProduct.FlatStyle = FlatStyle.Flat;
            btnUpdateProduct.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnUpdateProduct.ForeColor = Color.White;
            btnUpdateProduct.Location = new Point(991, 113);
            btnUpdateProduct.Name = "btnUpdateProduct";
            btnUpdateProduct.Size = new Size(150, 35);
            btnUpdateProduct.TabIndex = 10;
            btnUpdateProduct.Text = "Update Item";
            btnUpdateProduct.UseVisualStyleBackColor = false;
            btnUpdateProduct.Click += btnUpdateProduct_Click;
            // 
            // btnAddCategory
            // 
            btnAddCategory.BackColor = Color.DarkSlateGray;
            btnAddCategory.Cursor = Cursors.Hand;
            btnAddCategory.FlatAppearance.BorderSize = 0;
            btnAddCategory.FlatStyle = FlatStyle.Flat;
            btnAddCategory.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnAddCategory.ForeColor = Color.White;
            btnAddCategory.Location = new Point(673, 55);
            btnAddCategory.Name = "btnAddCategory";
            btnAddCategory.Size = new Size(150, 33);
            btnAddCategory.TabIndex = 9;
            btnAddCategory.Text = "Add Category";
            btnAddCategory.UseVisualStyleBackColor = false;
            btnAddCategory.Click += btnAddCategory_Click;
            // 
            // btnSaveProduct
            // 
            btnSaveProduct.BackColor = Color.Teal;
            btnSaveProduct.Cursor = Cursors.Hand;
            btnSaveProduct.FlatAppearance.BorderSize = 0;
            btnSaveProduct.FlatStyle = FlatStyle.Flat;
            btnSaveProduct.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnSaveProduct.ForeColor = Color.White;
            btnSaveProduct.Location = new Point(833, 113);
            btnSaveProduct.Name = "btnSaveProduct";
            btnSaveProduct.Size = new Size(150, 35);
            btnSaveProduct.TabIndex = 8;
            btnSaveProduct.Text = "Add Item";
            btnSaveProduct.UseVisualStyleBackColor = false;
            btnSaveProduct.Click += btnSaveProduct_Click;
            // 
            // chkIsActive
            // 
            chkIsActive.AutoSize = true;
            chkIsActive.Checked = true;
            chkIsActive.CheckState = CheckState.Checked;
            chkIsActive.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkIsActive.Location = new Point(243, 118);
            chkIsActive.Name = "chkIsActive";
            chkIsActive.Size = new Size(78, 27);
            chkIsActive.TabIndex = 7;
            chkIsActive.Text = "Active";
            chkIsActive.UseVisualStyleBackColor = true;
            // 
            // chkTracksInventory
            // 
            chkTracksInventory.AutoSize = true;
            chkTracksInventory.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkTracksInventory.Location = new Point(21, 118);
            chkTracksInventory.Name = "chkTracksInventory";
            chkTracksInventory.Size = new Size(155, 27);
            chkTracksInventory.TabIndex = 6;
            chkTracksInventory.Text = "Tracks Inventory";
            chkTracksInventory.UseVisualStyleBackColor = true;
            // 
            // nudSellingPrice
            // 
            nudSellingPrice.DecimalPlaces = 2;
            nudSellingPrice.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            nudSellingPrice.Location = new Point(833, 54);
            nudSellingPrice.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            nudSellingPrice.Name = "nudSellingPrice";
            nudSellingPrice.Size = new Size(150, 31);
            nudSellingPrice.TabIndex = 5;
            nudSellingPrice.ThousandsSeparator = true;
            // 
            // lblSellingPrice
            // 
            lblSellingPrice.AutoSize = true;
            lblSellingPrice.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblSellingPrice.Location = new Point(832, 23);
            lblSellingPrice.Name = "lblSellingPrice";
            lblSellingPrice.Size = new Size(102, 23);
            lblSellingPrice.TabIndex = 4;
            lblSellingPrice.Text = "Selling Price";
            // 
            // cboCategory
            // 
            cboCategory.DropDownStyle = ComboBoxStyle.DropDownList;
            cboCategory.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cboCategory.FormattingEnabled = true;
            cboCategory.Location = new Point(442, 55);
            cboCategory.Name = "cboCategory";
            cboCategory.Size = new Size(220, 33);
            cboCategory.TabIndex = 3;
            // 
            // lblCategory
            // 
            lblCategory.AutoSize = true;
            lblCategory.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblCategory.Location = new Point(442, 20);
            lblCategory.Name = "lblCategory";
            lblCategory.Size = new Size(79, 23);
            lblCategory.TabIndex = 2;
            lblCategory.Text = "Category";
            // 
            // txtProductName
            // 
            txtProductName.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtProductName.Location = new Point(17, 54);
            txtProductName.Name = "txtProductName";
            txtProductName.Size = new Size(415, 31);
            txtProductName.TabIndex = 1;
            // 
            // lblProductName
            // 
            lblProductName.AutoSize = true;
            lblProductName.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblProductName.Location = new Point(17, 20);
            lblProductName.Name = "lblProductName";
            lblProductName.Size = new Size(240, 23);
            lblProductName.TabIndex = 0;
            lblProductName.Text = "Add Product / Service Name";
            // 
            // dgvProducts
            // 
            dgvProducts.AllowUserToAddRows = false;
            dgvProducts.AllowUserToDeleteRows = false;
            dgvProducts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvProducts.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvProducts.BackgroundColor = Color.White;
            dgvProducts.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvProducts.Location = new Point(0, 237);
            dgvProducts.MultiSelect = false;
            dgvProducts.Name = "dgvProducts";
            dgvProducts.ReadOnly = true;
            dgvProducts.RowHeadersWidth = 51;
            dgvProducts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvProducts.Size = new Size(1277, 365);
            dgvProducts.TabIndex = 1;
            dgvProducts.CellClick += dgvProducts_CellClick;
            // 
            // txtSearchProducts
            // 
            txtSearchProducts.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtSearchProducts.Location = new Point(17, 200);
            txtSearchProducts.Name = "txtSearchProducts";
            txtSearchProducts.Size = new Size(419, 31);
            txtSearchProducts.TabIndex = 2;
            txtSearchProducts.TextChanged += txtSearchProducts_TextChanged;
            // 
            // lblSearchProducts
            // 
            lblSearchProducts.AutoSize = true;
            lblSearchProducts.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblSearchProducts.Location = new Point(21, 172);
            lblSearchProducts.Name = "lblSearchProducts";
            lblSearchProducts.Size = new Size(61, 23);
            lblSearchProducts.TabIndex = 3;
            lblSearchProducts.Text = "Search";
            // 
            // cboProductStatus
            // 
            cboProductStatus.DropDownStyle = ComboBoxStyle.DropDownList;
            cboProductStatus.Font = new Font("Segoe UI", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cboProductStatus.FormattingEnabled = true;
            cboProductStatus.Location = new Point(442, 198);
            cboProductStatus.Name = "cboProductStatus";
            cboProductStatus.Size = new Size(140, 33);
            cboProductStatus.TabIndex = 4;
            cboProductStatus.SelectedIndexChanged += cboProductStatus_SelectedIndexChanged;
            // 
            // lblProductStatus
            // 
            lblProductStatus.AutoSize = true;
            lblProductStatus.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblProductStatus.Location = new Point(442, 172);
            lblProductStatus.Name = "lblProductStatus";
            lblProductStatus.Size = new Size(56, 23);
            lblProductStatus.TabIndex = 5;
            lblProductStatus.Text = "Status";
            // 
            // ProductsView
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(lblProductStatus);
            Controls.Add(cboProductStatus);
            Controls.Add(lblSearchProducts);
            Controls.Add(txtSearchProducts);
            Controls.Add(dgvProducts);
            Controls.Add(pnlProductEntry);
            Name = "ProductsView";
            Size = new Size(1280, 605);
            pnlProductEntry.ResumeLayout(false);
            pnlProductEntry.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nudSellingPrice).EndInit();
            ((System.ComponentModel.ISupportInitialize)dgvProducts).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
