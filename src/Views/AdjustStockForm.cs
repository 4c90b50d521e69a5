/*
 * Shows one inventory item and records a single signed "Adjustment" movement for it through
 * DatabaseHelper.AddStockMovement. The direction combo decides whether the reason combo is
 * enabled. BtnSave_Click checks the quantity and reason, puts the reason in front of the notes for
 * a reduction, and negates the quantity for a reduction. The item id is fixed when the form is
 * built, and the item's name and unit are only displayed.
 */
using System;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra.Views
{
    /// <summary>
    /// Records a stock adjustment for one item as an "Adjustment" movement. A reduction's notes
    /// start with its reason, which the inventory usage reports group by: "Internal Use",
    /// "Damaged Stock" and "Lost Stock"; "Other" falls under Other Reductions.
    /// </summary>
    public class AdjustStockForm : Form
    {
        /// <summary>
        /// This id is the only item identifier passed to AddStockMovement. The name and unit given
        /// to the constructor go only into labels.
        /// </summary>
        private readonly int inventoryItemId;
        private readonly ComboBox cmbDirection;
        private readonly NumericUpDown nudQuantity;
        private readonly ComboBox cmbReason;
        private readonly TextBox txtNotes;

        public AdjustStockForm(int inventoryItemId, string itemName, string unit)
        {
            this.inventoryItemId = inventoryItemId;
            Text = "Adjust Stock";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(500, 440);
            Font = new Font("Segoe UI", 10F);

            var title = new Label { Text = "Adjust Stock", Font = new Font("Segoe UI", 16F, FontStyle.Bold), AutoSize = true, Location = new Point(25, 20) };
            var lblItem = new Label { Text = "Inventory Item", AutoSize = true, Location = new Point(28, 65) };
            var lblItemName = new Label { Text = itemName + " (" + unit + ")", Font = new Font("Segoe UI", 11F, FontStyle.Bold), AutoSize = true, Location = new Point(28, 90) };

            var lblDirection = new Label { Text = "Adjustment", AutoSize = true, Location = new Point(28, 130) };
            cmbDirection = new ComboBox { Location = new Point(30, 155), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            // The order matters because both the reason handler and BtnSave_Click treat index 0 as
            // "Reduce Stock".
            cmbDirection.Items.AddRange(new object[] { "Reduce Stock", "Increase Stock" });
            // The index is set before the SelectedIndexChanged handler is attached, so the handler
            // does not run here. The reason combo starts enabled with nothing selected.
            cmbDirection.SelectedIndex = 0;

            var lblQty = new Label { Text = "Quantity (" + unit + ")", AutoSize = true, Location = new Point(258, 130) };
            // The spinner allows zero and no negatives, so BtnSave_Click only has to reject zero.
            // Values have two decimals and go up to 100,000,000.
            nudQuantity = new NumericUpDown { Location = new Point(260, 155), Width = 210, DecimalPlaces = 2, Minimum = 0M, Maximum = 100000000M, ThousandsSeparator = true };

            var lblReason = new Label { Text = "Reason", AutoSize = true, Location = new Point(28, 195) };
            cmbReason = new ComboBox { Location = new Point(30, 220), Width = 440, DropDownStyle = ComboBoxStyle.DropDownList };
            // The chosen entry's text is copied into the notes exactly as written, so these
            // strings are the stored reason values.
            cmbReason.Items.AddRange(new object[] { "Internal Use", "Damaged Stock", "Lost Stock", "Other" });

            var lblNotes = new Label { Text = "Notes", AutoSize = true, Location = new Point(28, 260) };
            // MaxLength limits only the typed note. A reduction adds its reason and " - " in
            // front, so stored notes can be longer; "Damaged Stock - " adds 16 characters.
            txtNotes = new TextBox { Location = new Point(30, 285), Width = 440, Height = 55, Multiline = true, MaxLength = 500 };

            // Cancel closes through its DialogResult. Save has none and closes only after the
            // movement is recorded.
            var btnCancel = new Button { Text = "Cancel", Width = 120, Height = 38, Location = new Point(30, 375), DialogResult = DialogResult.Cancel };
            var btnSave = new Button { Text = "Save Adjustment", Width = 145, Height = 38, Location = new Point(325, 375) };

            // Only reductions carry a reason; an increase is recorded with its notes alone.
            cmbDirection.SelectedIndexChanged += (sender, e) =>
            {
                cmbReason.Enabled = cmbDirection.SelectedIndex == 0;
                // Clearing the selection means that switching back to "Reduce Stock" requires
                // choosing a reason again.
                if (!cmbReason.Enabled) cmbReason.SelectedIndex = -1;
            };
            btnSave.Click += BtnSave_Click;

            // Enter runs the save and Esc cancels.
            AcceptButton = btnSave;
            CancelButton = btnCancel;
            Controls.Add(title); Controls.Add(lblItem); Controls.Add(lblItemName);
            Controls.Add(lblDirection); Controls.Add(cmbDirection);
            Controls.Add(lblQty); Controls.Add(nudQuantity);
            Controls.Add(lblReason); Controls.Add(cmbReason);
            Controls.Add(lblNotes); Controls.Add(txtNotes);
            Controls.Add(btnCancel); Controls.Add(btnSave);
        }

        private void BtnSave_Click(object? sender, EventArgs e)
        {
            bool reduce = cmbDirection.SelectedIndex == 0;
            decimal quantity = nudQuantity.Value;
            // Trimmed notes that end up empty leave a reduction's notes as the reason alone.
            string notes = txtNotes.Text.Trim();

            // Only zero can reach this check, since the spinner's minimum is 0.
            if (quantity <= 0M)
            {
                MessageBox.Show("Adjustment quantity must be greater than zero.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                nudQuantity.Focus();
                return;
            }
            // Increases skip this check, because their reason combo is disabled and cleared.
            if (reduce && cmbReason.SelectedIndex < 0)
            {
                MessageBox.Show("Please select the reason for the reduction.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbReason.Focus();
                return;
            }

            // For example a reduction of 2 for damage with the note "Water Leak" is saved as -2
            // with the notes "Damaged Stock - Water Leak".
            if (reduce)
            {
                // With no typed note, a lost-stock reduction is saved with the notes "Lost Stock"
                // alone.
                notes = cmbReason.Text + (notes.Length > 0 ? " - " + notes : "");
            }

            try
            {
                // The sign carries the direction, and the movement type is always "Adjustment".
                // For example, increasing by 2.5 stores 2.5, and reducing by 2.5 stores -2.5.
                DatabaseHelper.AddStockMovement(inventoryItemId, "Adjustment", reduce ? -quantity : quantity, notes);
                // The dialog closes only after the adjustment is recorded. On failure, such as a
                // reduction below zero stock, it stays open with the input kept.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // The exception's message is shown to the user, and the dialog stays open with its
                // input.
                MessageBox.Show("The stock adjustment could not be recorded.\n\n" + ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
