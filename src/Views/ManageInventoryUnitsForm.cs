/*
 * Lists every inventory unit, inactive ones included, and lets the user add units, rename them,
 * and switch them between active and inactive. The controls are locals in the constructor rather
 * than fields, so each handler finds them by their Name strings through Controls.Find. Clicking a
 * row copies its name into the text box and sets the toggle button's caption. Rename and toggle
 * then act on the grid's selected row. After every successful write, LoadInventoryUnits rebuilds
 * the grid from DatabaseHelper, and a MySQL duplicate-key error gets its own message.
 */
using System.Data;
using System.Linq;
using DalleTra.Data;
using MySqlConnector;

namespace DalleTra.Views
{
    public class ManageInventoryUnitsForm : Form
    {
        /// <summary>
        /// Disposed in Dispose when not null. Nothing in this class ever adds a component to it.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;

        public ManageInventoryUnitsForm()
        {
            // InitializeComponent runs first and sets scaling, the resource icon, ClientSize
            // 800x450 and a placeholder Text. The Text and Size set below then replace those
            // values, while the icon is kept.
            InitializeComponent();

            Text = "Manage Inventory Units";
            StartPosition = FormStartPosition.CenterParent;

            Size = new Size(650, 520);
            MinimumSize = new Size(600, 450);

            FormBorderStyle = FormBorderStyle.Sizable;

            BackColor = Color.White;
            Font = new Font("Segoe UI", 9);

            Label lblTitle = new Label
            {
                Text = "Manage Inventory Units",
                Font = new Font("Segoe UI", 15, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(20, 18)
            };

            // The Name "dgvUnits" is the key every handler passes to Controls.Find, so renaming it
            // here breaks all lookups. The grid is anchored on all four sides so it grows with the
            // window, while the controls below are anchored to the bottom.
            DataGridView dgvUnits = new DataGridView
            {
                Name = "dgvUnits",
                Location = new Point(20, 65),
                Size = new Size(590, 280),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            Label lblUnitName = new Label
            {
                Text = "Unit Name:",
                AutoSize = true,
                Location = new Point(20, 365),
                Anchor = AnchorStyles.Left | AnchorStyles.Bottom
            };

            // The same box serves as input for a new unit and for a rename; DgvUnits_CellClick
            // fills it with the clicked unit's name.
            TextBox txtUnitName = new TextBox
            {
                Name = "txtUnitName",
                Location = new Point(105, 360),
                Size = new Size(250, 25),
                Anchor = AnchorStyles.Left | AnchorStyles.Bottom
            };

            Button btnAddUnit = new Button
            {
                Name = "btnAddUnit",
                Text = "Add Unit",
                Location = new Point(20, 410),
                Size = new Size(110, 35),
                Anchor = AnchorStyles.Left | AnchorStyles.Bottom
            };

            Button btnRenameUnit = new Button
            {
                Name = "btnRenameUnit",
                Text = "Rename Unit",
                Location = new Point(140, 410),
                Size = new Size(110, 35),
                Anchor = AnchorStyles.Left | AnchorStyles.Bottom
            };

            // The caption is only a label. BtnToggleUnit_Click picks the new status from the row's
            // IsActive cell, not from this text. The caption starts as "Deactivate", is changed
            // only by DgvUnits_CellClick, and is set back after each toggle.
            Button btnToggleUnit = new Button
            {
                Name = "btnToggleUnit",
                Text = "Deactivate",
                Location = new Point(260, 410),
                Size = new Size(110, 35),
                Anchor = AnchorStyles.Left | AnchorStyles.Bottom
            };

            Button btnClose = new Button
            {
                Name = "btnClose",
                Text = "Close",
                Location = new Point(500, 410),
                Size = new Size(110, 35),
                Anchor = AnchorStyles.Right | AnchorStyles.Bottom
            };

            dgvUnits.CellClick += DgvUnits_CellClick;
            btnAddUnit.Click += BtnAddUnit_Click;
            btnRenameUnit.Click += BtnRenameUnit_Click;
            btnToggleUnit.Click += BtnToggleUnit_Click;
            // Close simply closes the form; no DialogResult is set.
            btnClose.Click += (sender, e) => Close();

            Controls.Add(lblTitle);
            Controls.Add(dgvUnits);
            Controls.Add(lblUnitName);
            Controls.Add(txtUnitName);
            Controls.Add(btnAddUnit);
            Controls.Add(btnRenameUnit);
            Controls.Add(btnToggleUnit);
            Controls.Add(btnClose);

            // Load errors are caught and shown inside LoadInventoryUnits, so the form still opens
            // with an empty grid if the query fails.
            LoadInventoryUnits();
        }

        private void LoadInventoryUnits()
        {
            try
            {
                // Inactive units are requested as well, so a deactivated unit stays in the grid
                // after the reload and can be selected and activated again.
                DataTable units = DalleTra.Data.DatabaseHelper.GetInventoryUnits(includeInactive: true);

                // The Status column is added to the DataTable before binding, so the grid shows a
                // readable status. IsActive is kept for the handlers and hidden below.
                units.Columns.Add("Status", typeof(string));

                foreach (DataRow row in units.Rows)
                {
                    // A row whose IsActive converts to 1 shows "Active"; any other number, such as
                    // 0, shows "Inactive".
                    bool isActive = Convert.ToInt32(row["IsActive"]) == 1;
                    row["Status"] = isActive ? "Active" : "Inactive";
                }

                // Controls.Find searches nested controls and returns an empty array when no
                // control has that name, so FirstOrDefault gives null and the load quietly stops.
                DataGridView? dgv = Controls.Find("dgvUnits", true).FirstOrDefault() as DataGridView;

                if (dgv == null)
                {
                    return;
                }

                // Clearing the DataSource first drops the old binding, so the columns are
                // regenerated from the new table, including the added Status column.
                dgv.DataSource = null;
                dgv.AutoGenerateColumns = true;
                dgv.DataSource = units;

                // Id and IsActive are hidden rather than removed, because the rename, toggle and
                // cell-click handlers still read them from the row cells. Each column is
                // null-checked in case the query does not return it.
                if (dgv.Columns["Id"] != null)
                {
                    dgv.Columns["Id"].Visible = false;
                }

                if (dgv.Columns["Name"] != null)
                {
                    dgv.Columns["Name"].HeaderText = "Unit Name";
                }

                if (dgv.Columns["IsActive"] != null)
                {
                    dgv.Columns["IsActive"].Visible = false;
                }

                // After every reload no row is selected, so rename and toggle report "select a
                // unit" until the user clicks a row again.
                dgv.ClearSelection();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to load inventory units.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void BtnAddUnit_Click(object? sender, EventArgs e)
        {
            TextBox? txtUnitName = Controls.Find("txtUnitName", true).FirstOrDefault() as TextBox;

            if (txtUnitName == null)
            {
                return;
            }

            // Trimmed before validation and saving, so "  kg " is stored as "kg" and input made
            // only of spaces is rejected.
            string unitName = txtUnitName.Text.Trim();

            if (string.IsNullOrWhiteSpace(unitName))
            {
                MessageBox.Show(
                    "Please enter a unit name.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                txtUnitName.Focus();
                return;
            }

            try
            {
                // The grid is reloaded and the box cleared only after the insert succeeds.
                DalleTra.Data.DatabaseHelper.AddInventoryUnit(unitName);

                LoadInventoryUnits();

                txtUnitName.Clear();
                txtUnitName.Focus();

                MessageBox.Show(
                    "Inventory unit added successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (MySqlException ex) when (ex.Number == 1062)
            {
                // Error 1062 is MySQL's duplicate-entry error, reported here as a unit with that
                // name already existing.
                MessageBox.Show(
                    "An inventory unit with that name already exists.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                // The rejected name is selected so the user can type over it at once.
                txtUnitName.SelectAll();
                txtUnitName.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to add inventory unit.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void DgvUnits_CellClick(
            object? sender,
            DataGridViewCellEventArgs e)
        {
            // A RowIndex of -1 is a click on the column header, which has no unit to load.
            if (e.RowIndex < 0)
            {
                return;
            }

            DataGridView? dgv =
                Controls.Find("dgvUnits", true).FirstOrDefault() as DataGridView;

            TextBox? txtUnitName =
                Controls.Find("txtUnitName", true).FirstOrDefault() as TextBox;

            Button? btnToggleUnit =
                Controls.Find("btnToggleUnit", true).FirstOrDefault() as Button;

            if (dgv == null ||
                txtUnitName == null ||
                btnToggleUnit == null)
            {
                return;
            }

            DataGridViewRow row = dgv.Rows[e.RowIndex];

            // Convert.ToString returns an empty string for DBNull, and ?? covers a null value, so
            // the text box never receives null.
            txtUnitName.Text =
                Convert.ToString(row.Cells["Name"].Value) ?? "";

            bool isActive =
                Convert.ToInt32(row.Cells["IsActive"].Value) == 1;

            // The caption names the action a click would perform: an active unit offers
            // "Deactivate", an inactive one "Activate".
            btnToggleUnit.Text =
                isActive ? "Deactivate" : "Activate";
        }

        private void BtnRenameUnit_Click(object? sender, EventArgs e)
        {
            DataGridView? dgv =
                Controls.Find("dgvUnits", true).FirstOrDefault() as DataGridView;

            TextBox? txtUnitName =
                Controls.Find("txtUnitName", true).FirstOrDefault() as TextBox;

            if (dgv == null || txtUnitName == null)
            {
                return;
            }

            // With FullRowSelect, clicking any cell selects the whole row. The count is 0 after a
            // reload clears the selection.
            if (dgv.SelectedRows.Count == 0)
            {
                MessageBox.Show(
                    "Please select an inventory unit to rename.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            DataGridViewRow selectedRow = dgv.SelectedRows[0];

            int unitId =
                Convert.ToInt32(selectedRow.Cells["Id"].Value);

            string currentName =
                Convert.ToString(selectedRow.Cells["Name"].Value) ?? "";

            string newName = txtUnitName.Text.Trim();

            if (string.IsNullOrWhiteSpace(newName))
            {
                MessageBox.Show(
                    "Please enter a new unit name.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                txtUnitName.Focus();
                return;
            }

            // The comparison is ordinal, so "KG" to "kg" counts as a change and is sent to the
            // database, while an identical name stops here.
            if (string.Equals(currentName, newName, StringComparison.Ordinal))
            {
                MessageBox.Show(
                    "The unit name has not changed.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return;
            }

            DialogResult confirmation = MessageBox.Show(
                $"Rename '{currentName}' to '{newName}'?\n\n" +
                "Existing inventory items using this unit will also be updated.",
                "Confirm Unit Rename",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            // Anything but Yes leaves the unit unchanged; nothing is written before this point.
            if (confirmation != DialogResult.Yes)
            {
                return;
            }

            try
            {
                DalleTra.Data.DatabaseHelper.RenameInventoryUnit(
                    unitId,
                    newName);

                // The reload clears the grid selection, so the box is emptied too rather than keep
                // a name no longer tied to a selected row.
                LoadInventoryUnits();
                txtUnitName.Clear();

                MessageBox.Show(
                    "Inventory unit renamed successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (MySqlException ex) when (ex.Number == 1062)
            {
                // A 1062 here means another unit already has the new name; the typed name stays in
                // the box.
                MessageBox.Show(
                    "An inventory unit with that name already exists.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to rename inventory unit.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void BtnToggleUnit_Click(object? sender, EventArgs e)
        {
            DataGridView? dgv =
                Controls.Find("dgvUnits", true).FirstOrDefault() as DataGridView;

            // Unlike the grid and the button, the text box is optional here. It is left out of the
            // null check and only cleared, behind its own null guard, after a successful change.
            TextBox? txtUnitName =
                Controls.Find("txtUnitName", true).FirstOrDefault() as TextBox;

            Button? btnToggleUnit =
                Controls.Find("btnToggleUnit", true).FirstOrDefault() as Button;

            if (dgv == null || btnToggleUnit == null)
            {
                return;
            }

            if (dgv.SelectedRows.Count == 0)
            {
                MessageBox.Show(
                    "Please select an inventory unit first.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            DataGridViewRow selectedRow = dgv.SelectedRows[0];

            int unitId =
                Convert.ToInt32(selectedRow.Cells["Id"].Value);

            string unitName =
                Convert.ToString(selectedRow.Cells["Name"].Value) ?? "";

            // The new status is the inverse of the stored flag. For example, IsActive 1 gives
            // newStatus false, and the prompt reads "deactivate".
            bool currentlyActive =
                Convert.ToInt32(selectedRow.Cells["IsActive"].Value) == 1;

            bool newStatus = !currentlyActive;

            string statusText = newStatus ? "activate" : "deactivate";

            string affectWarning = newStatus
                ? "This unit will become available for selection again."
                : "This unit will no longer be available for new inventory items. Existing inventory items will retain their assigned unit.";

            DialogResult confirmation = MessageBox.Show(
                $"Are you sure you want to {statusText} '{unitName}'?\n\n" +
                affectWarning,
                "Confirm Unit Status Change",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (confirmation != DialogResult.Yes)
            {
                return;
            }

            try
            {
                DalleTra.Data.DatabaseHelper.SetInventoryUnitActive(
                    unitId,
                    newStatus);

                LoadInventoryUnits();

                if (txtUnitName != null)
                {
                    txtUnitName.Clear();
                }

                // The reload leaves no row selected, so the caption goes back to its starting text
                // until the next row click sets it again.
                btnToggleUnit.Text = "Deactivate";

                MessageBox.Show(
                    $"Inventory unit {statusText}d successfully.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to change inventory unit status.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed components are disposed, and only when called through Dispose(true).
            // The base class then releases the form itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads the form icon from this form's resource file under the key "$this.Icon".
        /// SuspendLayout and ResumeLayout(false) group the property changes without forcing an
        /// immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(ManageInventoryUnitsForm));

            SuspendLayout();

            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = (Icon?)resources.GetObject("$this.Icon");
            Name = "ManageInventoryUnitsForm";
            Text = "ManageInventoryUnitsForm";

            ResumeLayout(false);
        }
    }
}
