/*
 * Collects one custom sale or service line: a description, quantity and unit price, plus an
 * optional list of inventory materials it uses. The constructor sets up title-casing and a live
 * line total, then loads active inventory items into the combo box. Add Item puts each chosen item
 * into the grid once and stores its inventory id in the row's Tag. Add To Sale checks the inputs,
 * also adds a selected item that was never added to the grid, builds CustomSaleItem and closes
 * with OK. Cancel closes with DialogResult.Cancel and leaves CustomSaleItem null.
 */
using DalleTra.Data;
using DalleTra.Helpers;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DalleTra
{
    public class CustomSaleForm : Form
    {
        private IContainer? components;
        private Label label1;
        private TextBox txtDescription;
        private Label lblQuantity;
        private NumericUpDown nudQuantity;
        private NumericUpDown nudUnitPrice;
        private Label label2;
        private TextBox txtLineTotal;
        private Label label3;
        private GroupBox groupBox1;
        private Label label4;
        private NumericUpDown nudQuantityUsed;
        private Label label5;
        private ComboBox cmbInventoryItem;
        private Button btnAddItem;
        private DataGridView dgvInventoryUsed;
        private Button btnAddToSale;
        private Panel panel1;
        private Label label6;
        private Button btnCancel;
        private DataGridViewTextBoxColumn colItemName;
        private DataGridViewTextBoxColumn colQuantityUsed;
        private DataGridViewButtonColumn colRemove;

        /// <summary>
        /// Stays null until Add To Sale passes its checks, so read it only after the dialog returns
        /// OK.
        /// </summary>
        public SaleItemData? CustomSaleItem { get; private set; }

        public CustomSaleForm()
        {
            InitializeComponent();

            // Auto Title Case for the description
            txtDescription.TextChanged += (sender, e) =>
            {
                // Setting Text moves the caret, so its position is saved and later clamped in case
                // the formatted text is shorter. Setting Text raises this handler again, but the
                // second pass finds the text unchanged and stops there.
                int cursorPos = txtDescription.SelectionStart;
                string formattedValue = TitleCaseHelper.Format(txtDescription.Text);
                if (txtDescription.Text != formattedValue)
                {
                    txtDescription.Text = formattedValue;
                    txtDescription.SelectionStart = Math.Min(cursorPos, txtDescription.Text.Length);
                }
            };

            // Parses the text of the up-down's child control at index 1, so the total follows each
            // keystroke before Value is committed. For example, quantity 2 with "12.50" typed
            // shows 25.00.
            nudUnitPrice.Controls[1].TextChanged += (sender, e) =>
            {
                if (decimal.TryParse(nudUnitPrice.Controls[1].Text, out decimal unitPrice))
                {
                    txtLineTotal.Text = (nudQuantity.Value * unitPrice).ToString("N2");
                }
            };

            LoadInventoryItems();
            nudQuantity.ValueChanged += UpdateLineTotal;
            nudUnitPrice.ValueChanged += UpdateLineTotal;
            // Shows a total before any edit: the defaults give 1 × 0 = "0.00".
            UpdateLineTotal(null, EventArgs.Empty);
        }

        private void UpdateLineTotal(object? sender, EventArgs e)
        {
            // The shown total is only for display; CustomSaleItem.LineTotal is computed and
            // rounded on its own.
            txtLineTotal.Text = (nudQuantity.Value * nudUnitPrice.Value).ToString("N2");
        }

        private void LoadInventoryItems()
        {
            DataTable dt = DatabaseHelper.GetInventoryItems();
            // The filter hides rows whose Status is not Active without taking them out of the
            // table.
            dt.DefaultView.RowFilter = "Status = 'Active'";
            cmbInventoryItem.DataSource = dt.DefaultView;
            cmbInventoryItem.DisplayMember = "Name";
            cmbInventoryItem.ValueMember = "Id";
            // With no item selected, the user must pick one before Add Item accepts it.
            cmbInventoryItem.SelectedIndex = -1;
            // Binding selects the first item again when the form is shown, so clear it then too.
            Shown += (sender, e) => cmbInventoryItem.SelectedIndex = -1;
        }

        private void btnAddItem_Click(object? sender, EventArgs e)
        {
            // A bound selection comes back as a DataRowView; with no selection the pattern fails
            // and a warning is shown.
            if (cmbInventoryItem.SelectedItem is not DataRowView row)
            {
                MessageBox.Show("Please select an inventory item.", "Custom Sale", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int itemId = Convert.ToInt32(row["Id"]);
            string itemName = Convert.ToString(row["Name"]) ?? "";
            decimal qtyUsed = nudQuantityUsed.Value;

            // Each row's Tag holds an inventory id, so adding the same item twice is refused and
            // the quantities are not merged.
            foreach (DataGridViewRow r in dgvInventoryUsed.Rows)
            {
                if (Convert.ToInt32(r.Tag) == itemId)
                {
                    MessageBox.Show("This inventory item has already been added.", "Custom Sale", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            // Values fill the columns in order. The quantity is stored as N2 text, for example 1.5
            // becomes "1.50", and is read back with Convert.ToDecimal.
            int rowIndex = dgvInventoryUsed.Rows.Add(itemName, qtyUsed.ToString("N2"));
            dgvInventoryUsed.Rows[rowIndex].Tag = itemId;

            cmbInventoryItem.SelectedIndex = -1;
            nudQuantityUsed.Value = 1m;
        }

        private void dgvInventoryUsed_CellContentClick(object? sender, DataGridViewCellEventArgs e)
        {
            // A click on a column header gives RowIndex -1, so it is ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

            // Only clicks on the Remove button column delete a row.
            if (dgvInventoryUsed.Columns[e.ColumnIndex].Name == "colRemove")
            {
                dgvInventoryUsed.Rows.RemoveAt(e.RowIndex);
            }
        }

        private void btnAddToSale_Click(object? sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtDescription.Text))
            {
                MessageBox.Show("Please enter a sale or service description.", "Custom Sale", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtDescription.Focus();
                return;
            }

            // Quantity needs no check here because its control's Minimum is 1.
            if (nudUnitPrice.Value <= 0m)
            {
                MessageBox.Show("Please enter a unit price greater than zero.", "Custom Sale", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                nudUnitPrice.Focus();
                return;
            }

            // Capture selected inventory item into list if it is unadded
            if (cmbInventoryItem.SelectedItem is DataRowView row)
            {
                int itemId = Convert.ToInt32(row["Id"]);
                string itemName = Convert.ToString(row["Name"]) ?? "";
                decimal qtyUsed = nudQuantityUsed.Value;

                bool alreadyExists = false;
                foreach (DataGridViewRow r in dgvInventoryUsed.Rows)
                {
                    if (!r.IsNewRow && Convert.ToInt32(r.Tag) == itemId)
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                if (!alreadyExists)
                {
                    int rowIndex = dgvInventoryUsed.Rows.Add(itemName, qtyUsed.ToString("N2"));
                    dgvInventoryUsed.Rows[rowIndex].Tag = itemId;
                }
            }

            // Rounding uses AwayFromZero: 3 × 0.335 = 1.005 becomes 1.01, where the default
            // to-even rounding would give 1.00.
            CustomSaleItem = new SaleItemData
            {
                ProductId = null, // null marks it as a Custom Sale / Service
                Description = txtDescription.Text.Trim(),
                Quantity = nudQuantity.Value,
                UnitPrice = nudUnitPrice.Value,
                LineTotal = Math.Round(nudQuantity.Value * nudUnitPrice.Value, 2, MidpointRounding.AwayFromZero)
            };

            foreach (DataGridViewRow r in dgvInventoryUsed.Rows)
            {
                // Every row's Tag was set to its inventory id when the row was added.
                int invId = Convert.ToInt32(r.Tag);
                decimal usedQty = Convert.ToDecimal(r.Cells["colQuantityUsed"].Value);
                CustomSaleItem.InventoryItems.Add(new CustomSaleInventoryData
                {
                    InventoryItemId = invId,
                    QuantityUsed = usedQty
                });
            }

            // Setting DialogResult to OK lets the caller of ShowDialog read CustomSaleItem.
            DialogResult = DialogResult.OK;
            Close();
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
        /// Wires the Add Item, Add To Sale and grid cell-click handlers. AcceptButton makes Enter
        /// run Add To Sale, and CancelButton makes Esc close the form as Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomSaleForm));
            label1 = new Label();
            txtDescription = new TextBox();
            lblQuantity = new Label();
            nudQuantity = new NumericUpDown();
            nudUnitPrice = new NumericUpDown();
            label2 = new Label();
            txtLineTotal = new TextBox();
            label3 = new Label();
            groupBox1 = new GroupBox();
            btnAddItem = new Button();
            nudQuantityUsed = new NumericUpDown();
            label5 = new Label();
            cmbInventoryItem = new ComboBox();
            label4 = new Label();
            dgvInventoryUsed = new DataGridView();
            colItemName = new DataGridViewTextBoxColumn();
            colQuantityUsed = new DataGridViewTextBoxColumn();
            colRemove = new DataGridViewButtonColumn();
            btnAddToSale = new Button();
            panel1 = new Panel();
            btnCancel = new Button();
            label6 = new Label();
            ((ISupportInitialize)nudQuantity).BeginInit();
            ((ISupportInitialize)nudUnitPrice).BeginInit();
            groupBox1.SuspendLayout();
            ((ISupportInitialize)nudQuantityUsed).BeginInit();
            ((ISupportInitialize)dgvInventoryUsed).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 12);
            label1.Name = "label1";
            label1.Size = new Size(178, 20);
            label1.TabIndex = 0;
            label1.Text = "Sale / Service Description";
            // 
            // txtDescription
            // 
            txtDescription.Location = new Point(219, 9);
            txtDescription.Name = "txtDescription";
            txtDescription.Size = new Size(395, 27);
            txtDescription.TabIndex = 1;
            // 
            // lblQuantity
            // 
            lblQuantity.AutoSize = true;
            lblQuantity.Location = new Point(12, 51);
            lblQuantity.Name = "lblQuantity";
            lblQuantity.Size = new Size(65, 20);
            lblQuantity.TabIndex = 2;
            lblQuantity.Text = "Quantity";
            // 
            // nudQuantity
            // 
            nudQuantity.DecimalPlaces = 2;
            nudQuantity.Location = new Point(219, 49);
            nudQuantity.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            nudQuantity.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudQuantity.Name = "nudQuantity";
            nudQuantity.Size = new Size(183, 27);
            nudQuantity.TabIndex = 3;
            nudQuantity.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // nudUnitPrice
            // 
            nudUnitPrice.DecimalPlaces = 2;
            nudUnitPrice.Location = new Point(219, 92);
            nudUnitPrice.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
            nudUnitPrice.Name = "nudUnitPrice";
            nudUnitPrice.Size = new Size(183, 27);
            nudUnitPrice.TabIndex = 5;
            nudUnitPrice.ThousandsSeparator = true;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(12, 94);
            label2.Name = "label2";
            label2.Size = new Size(72, 20);
            label2.TabIndex = 4;
            label2.Text = "Unit Price";
            // 
            // txtLineTotal
            // 
            txtLineTotal.Location = new Point(219, 141);
            txtLineTotal.Name = "txtLineTotal";
            txtLineTotal.ReadOnly = true;
            txtLineTotal.Size = new Size(183, 27);
            txtLineTotal.TabIndex = 7;
            txtLineTotal.TabStop = false;
            txtLineTotal.Text = "0.00";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(12, 144);
            label3.Name = "label3";
            label3.Size = new Size(73, 20);
            label3.TabIndex = 6;
            label3.Text = "Line Total";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(btnAddItem);
            groupBox1.Controls.Add(nudQuantityUsed);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(cmbInventoryItem);
            groupBox1.Controls.Add(label4);
            groupBox1.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            groupBox1.Location = new Point(12, 189);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(608, 192);
            groupBox1.TabIndex = 8;
            groupBox1.TabStop = false;
            groupBox1.Text = "Inventory Materials Used (Optional)";
            // 
            // btnAddItem
            // 
            btnAddItem.BackColor = Color.Teal;
            btnAddItem.Cursor = Cursors.Hand;
            btnAddItem.FlatAppearance.BorderSize = 0;
            btnAddItem.FlatStyle = FlatStyle.Flat;
            btnAddItem.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnAddItem.ForeColor = Color.White;
            btnAddItem.Location = new Point(207, 144);
            btnAddItem.Name = "btnAddItem";
            btnAddItem.Size = new Size(157, 35);
            btnAddItem.TabIndex = 11;
            btnAddItem.Text = "Add Item";
            btnAddItem.UseVisualStyleBackColor = false;
            btnAddItem.Click += btnAddItem_Click;
            // 
            // nudQuantityUsed
            // 
            nudQuantityUsed.DecimalPlaces = 2;
            nudQuantityUsed.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            nudQuantityUsed.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            nudQuantityUsed.Location = new Point(207, 84);
            nudQuantityUsed.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            nudQuantityUsed.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            nudQuantityUsed.Name = "nudQuantityUsed";
            nudQuantityUsed.Size = new Size(183, 27);
            nudQuantityUsed.TabIndex = 10;
            nudQuantityUsed.ThousandsSeparator = true;
            nudQuantityUsed.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label5.Location = new Point(6, 86);
            label5.Name = "label5";
            label5.Size = new Size(102, 20);
            label5.TabIndex = 9;
            label5.Text = "Quantity Used";
            // 
            // cmbInventoryItem
            // 
            cmbInventoryItem.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbInventoryItem.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cmbInventoryItem.FormattingEnabled = true;
            cmbInventoryItem.Location = new Point(207, 33);
            cmbInventoryItem.Name = "cmbInventoryItem";
            cmbInventoryItem.Size = new Size(395, 28);
            cmbInventoryItem.TabIndex = 8;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label4.Location = new Point(6, 36);
            label4.Name = "label4";
            label4.Size = new Size(104, 20);
            label4.TabIndex = 7;
            label4.Text = "Inventory Item";
            // 
            // dgvInventoryUsed
            // 
            dgvInventoryUsed.AllowUserToAddRows = false;
            dgvInventoryUsed.AllowUserToDeleteRows = false;
            dgvInventoryUsed.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvInventoryUsed.BackgroundColor = Color.White;
            dgvInventoryUsed.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvInventoryUsed.Columns.AddRange(new DataGridViewColumn[] { colItemName, colQuantityUsed, colRemove });
            dgvInventoryUsed.Location = new Point(8, 34);
            dgvInventoryUsed.MultiSelect = false;
            dgvInventoryUsed.Name = "dgvInventoryUsed";
            dgvInventoryUsed.ReadOnly = true;
            dgvInventoryUsed.RowHeadersVisible = false;
            dgvInventoryUsed.RowHeadersWidth = 51;
            dgvInventoryUsed.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvInventoryUsed.Size = new Size(984, 237);
            dgvInventoryUsed.TabIndex = 9;
            dgvInventoryUsed.CellContentClick += dgvInventoryUsed_CellContentClick;
            // 
            // colItemName
            // 
            colItemName.FillWeight = 55F;
            colItemName.HeaderText = "Item Name";
            colItemName.MinimumWidth = 6;
            colItemName.Name = "colItemName";
            colItemName.ReadOnly = true;
            // 
            // colQuantityUsed
            // 
            colQuantityUsed.FillWeight = 25F;
            colQuantityUsed.HeaderText = "Quantity Used";
            colQuantityUsed.MinimumWidth = 6;
            colQuantityUsed.Name = "colQuantityUsed";
            colQuantityUsed.ReadOnly = true;
            // 
            // colRemove
            // 
            colRemove.FillWeight = 20F;
            colRemove.HeaderText = "Action";
            colRemove.MinimumWidth = 6;
            colRemove.Name = "colRemove";
            colRemove.ReadOnly = true;
            colRemove.Text = "Remove";
            colRemove.UseColumnTextForButtonValue = true;
            // 
            // btnAddToSale
            // 
            btnAddToSale.BackColor = Color.DarkSlateGray;
            btnAddToSale.Cursor = Cursors.Hand;
            btnAddToSale.FlatAppearance.BorderSize = 0;
            btnAddToSale.FlatStyle = FlatStyle.Flat;
            btnAddToSale.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnAddToSale.ForeColor = Color.White;
            btnAddToSale.Location = new Point(207, 280);
            btnAddToSale.Name = "btnAddToSale";
            btnAddToSale.Size = new Size(157, 35);
            btnAddToSale.TabIndex = 12;
            btnAddToSale.Text = "Add To Sale";
            btnAddToSale.UseVisualStyleBackColor = false;
            btnAddToSale.Click += btnAddToSale_Click;
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel1.Controls.Add(btnCancel);
            panel1.Controls.Add(label6);
            panel1.Controls.Add(btnAddToSale);
            panel1.Controls.Add(dgvInventoryUsed);
            panel1.Location = new Point(12, 387);
            panel1.Name = "panel1";
            panel1.Size = new Size(995, 326);
            panel1.TabIndex = 13;
            // 
            // btnCancel
            // 
            btnCancel.BackColor = Color.DimGray;
            btnCancel.Cursor = Cursors.Hand;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnCancel.ForeColor = Color.White;
            btnCancel.Location = new Point(835, 280);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(157, 35);
            btnCancel.TabIndex = 13;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = false;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label6.Location = new Point(8, 8);
            label6.Name = "label6";
            label6.Size = new Size(113, 23);
            label6.TabIndex = 10;
            label6.Text = "Added Items";
            // 
            // CustomSaleForm
            // 
            AcceptButton = btnAddToSale;
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(1019, 717);
            Controls.Add(panel1);
            Controls.Add(groupBox1);
            Controls.Add(txtLineTotal);
            Controls.Add(label3);
            Controls.Add(nudUnitPrice);
            Controls.Add(label2);
            Controls.Add(nudQuantity);
            Controls.Add(lblQuantity);
            Controls.Add(txtDescription);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CustomSaleForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Custom Sale / Service";
            ((ISupportInitialize)nudQuantity).EndInit();
            ((ISupportInitialize)nudUnitPrice).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((ISupportInitialize)nudQuantityUsed).EndInit();
            ((ISupportInitialize)dgvInventoryUsed).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
