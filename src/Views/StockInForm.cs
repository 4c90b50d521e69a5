/*
 * A modal dialog records a stock purchase for one inventory item together with the supplier's name
 * and contact details. The supplier box is filled with active supplier names, and choosing or
 * leaving a name loads that supplier's stored contact details into the fields below. Text fields
 * are normalized at three points: as each character is typed, when focus leaves, and once more
 * when Save is clicked. Save checks quantity and unit cost and passes every field to
 * DatabaseHelper.RecordInventoryPurchase. The dialog closes with DialogResult.OK only if that call
 * succeeds.
 */
using System;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra.Views
{
    public class StockInForm : Form
    {
        private readonly int inventoryItemId;
        private readonly DateTimePicker dtpPurchaseDate;
        private readonly NumericUpDown nudQuantity;
        private readonly NumericUpDown nudUnitCost;
        private readonly ComboBox cmbSupplier;
        private readonly TextBox txtSupplierPhone;
        private readonly TextBox txtSupplierAlternativePhone;
        private readonly TextBox txtSupplierEmail;
        private readonly TextBox txtSupplierContactPerson;
        private readonly TextBox txtSupplierAddress;
        private readonly TextBox txtReference;
        private readonly TextBox txtNotes;
        private readonly Label lblTotalCost;
        /// <summary>
        /// Name whose contact details were last loaded into the fields, compared case-insensitively
        /// so the same supplier is not reloaded and its fields cleared. It starts empty, so leaving
        /// an empty supplier box changes nothing.
        /// </summary>
        private string lastLoadedSupplierName = "";

        public StockInForm(int inventoryItemId, string inventoryItemName, string unit)
        {
            this.inventoryItemId = inventoryItemId;
            Text = "Purchase Stock";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // Controls sit at fixed pixel positions in a fixed-size, non-resizable dialog, so
            // moving or adding a control means shifting the coordinates of those below it.
            ClientSize = new System.Drawing.Size(500, 850);
            Font = new System.Drawing.Font("Segoe UI", 10F);

            var title = new Label { Text = "Purchase Stock", Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Bold), AutoSize = true, Location = new System.Drawing.Point(25, 20) };
            var lblItem = new Label { Text = "Inventory Item", AutoSize = true, Location = new System.Drawing.Point(28, 65) };
            var lblItemName = new Label { Text = inventoryItemName + " (" + unit + ")", Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold), AutoSize = true, Location = new System.Drawing.Point(28, 90) };

            var lblDate = new Label { Text = "Purchase Date", AutoSize = true, Location = new System.Drawing.Point(28, 130) };
            dtpPurchaseDate = new DateTimePicker { Location = new System.Drawing.Point(30, 155), Width = 200, Format = DateTimePickerFormat.Short, Value = DateTime.Today };

            var lblQty = new Label { Text = "Quantity (" + unit + ")", AutoSize = true, Location = new System.Drawing.Point(28, 195) };
            // Quantity cannot go below 0.01 here, so the zero check on save is only a guard. Unit
            // cost may be set to 0 here but is rejected on save.
            nudQuantity = new NumericUpDown { Location = new System.Drawing.Point(30, 220), Width = 200, DecimalPlaces = 2, Minimum = 0.01M, Maximum = 100000000M, ThousandsSeparator = true };

            var lblCost = new Label { Text = "Unit Cost (" + unit + ")", AutoSize = true, Location = new System.Drawing.Point(260, 195) };
            nudUnitCost = new NumericUpDown { Location = new System.Drawing.Point(260, 220), Width = 210, DecimalPlaces = 2, Minimum = 0M, Maximum = 100000000M, ThousandsSeparator = true };

            var lblTotal = new Label { Text = "Total Cost:", Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold), AutoSize = true, Location = new System.Drawing.Point(260, 260) };
            lblTotalCost = new Label { Text = "0.00", Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold), AutoSize = true, Location = new System.Drawing.Point(355, 258) };

            var lblSupplier = new Label { Text = "Supplier", AutoSize = true, Location = new System.Drawing.Point(28, 300) };
            // DropDown style lets the user type a supplier name that is not in the list, such as a
            // new supplier.
            cmbSupplier = new ComboBox { Location = new System.Drawing.Point(30, 325), Width = 440, DropDownStyle = ComboBoxStyle.DropDown, AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems, MaxLength = 150 };

            var lblSupplierPhone = new Label { Text = "Phone / WhatsApp", AutoSize = true, Location = new System.Drawing.Point(28, 365) };
            txtSupplierPhone = new TextBox { Location = new System.Drawing.Point(30, 390), Width = 200, MaxLength = 30 };
            var lblAlternativePhone = new Label { Text = "Alternative Phone", AutoSize = true, Location = new System.Drawing.Point(260, 365) };
            txtSupplierAlternativePhone = new TextBox { Location = new System.Drawing.Point(260, 390), Width = 210, MaxLength = 30 };

            var lblEmail = new Label { Text = "Email", AutoSize = true, Location = new System.Drawing.Point(28, 435) };
            txtSupplierEmail = new TextBox { Location = new System.Drawing.Point(30, 460), Width = 200, MaxLength = 150 };
            var lblContact = new Label { Text = "Contact Person", AutoSize = true, Location = new System.Drawing.Point(260, 435) };
            txtSupplierContactPerson = new TextBox { Location = new System.Drawing.Point(260, 460), Width = 210, MaxLength = 150 };

            var lblAddress = new Label { Text = "Location / Address", AutoSize = true, Location = new System.Drawing.Point(28, 505) };
            txtSupplierAddress = new TextBox { Location = new System.Drawing.Point(30, 530), Width = 440, MaxLength = 250 };

            var lblRef = new Label { Text = "Reference", AutoSize = true, Location = new System.Drawing.Point(28, 605) };
            txtReference = new TextBox { Location = new System.Drawing.Point(30, 630), Width = 440, MaxLength = 100 };

            var lblNotes = new Label { Text = "Notes", AutoSize = true, Location = new System.Drawing.Point(28, 670) };
            txtNotes = new TextBox { Location = new System.Drawing.Point(30, 695), Width = 440, Height = 55, Multiline = true, MaxLength = 500 };

            // Cancel closes the dialog through its DialogResult alone. Save has none, so the form
            // stays open when validation or saving fails.
            var btnCancel = new Button { Text = "Cancel", Width = 120, Height = 38, Location = new System.Drawing.Point(30, 780), DialogResult = DialogResult.Cancel };
            var btnSave = new Button { Text = "Record Purchase", Width = 145, Height = 38, Location = new System.Drawing.Point(325, 780) };

            nudQuantity.ValueChanged += CalculateTotal;
            nudUnitCost.ValueChanged += CalculateTotal;
            // Normalize names as the cursor leaves each field so "JOHN" and
            // "john" cannot silently become two suppliers.
            cmbSupplier.Leave += (sender, e) => NormalizeText(cmbSupplier);
            txtSupplierContactPerson.Leave += (sender, e) => NormalizeText(txtSupplierContactPerson);
            txtSupplierAddress.Leave += (sender, e) => NormalizeText(txtSupplierAddress);
            txtReference.Leave += (sender, e) => NormalizeText(txtReference);
            txtNotes.Leave += (sender, e) => NormalizeText(txtNotes);
            // Email is trimmed and lowercased with the invariant culture, never title-cased.
            txtSupplierEmail.Leave += (sender, e) => txtSupplierEmail.Text = txtSupplierEmail.Text.Trim().ToLowerInvariant();
            // Normalize once more at the commit point, covering actions such
            // as pressing Enter, which does not move focus.
            btnSave.Click += (sender, e) => NormalizeAllText();
            // Set while the formatter writes a control's Text, because that write raises
            // TextChanged again and would otherwise re-enter the formatter.
            bool isFormattingText = false;
            void FormatTextWhileTyping(Control control, bool email = false)
            {
                if (isFormattingText)
                {
                    return;
                }

                var culture = System.Globalization.CultureInfo.CurrentCulture;
                var original = control.Text;
                // Lowers then title-cases on every change, so typing "jOHN" shows "John"; email is
                // only lowered. Unlike NormalizeText this does not trim, so surrounding spaces
                // stay until the field is left or saved.
                var normalized = email ? original.ToLowerInvariant() : culture.TextInfo.ToTitleCase(original.ToLower(culture));
                if (original == normalized)
                {
                    return;
                }

                // The caret and selection are saved because setting Text moves the caret. They are
                // restored clamped to the new length, so a caret at 4 after "jOHN" stays at 4 in
                // "John".
                int start = 0, length = 0;
                if (control is TextBox textBox) { start = textBox.SelectionStart; length = textBox.SelectionLength; }
                else if (control is ComboBox comboBox) { start = comboBox.SelectionStart; length = comboBox.SelectionLength; }

                isFormattingText = true;
                try
                {
                    control.Text = normalized;
                    if (control is TextBox normalizedTextBox)
                    {
                        normalizedTextBox.SelectionStart = Math.Min(start, normalized.Length);
                        normalizedTextBox.SelectionLength = Math.Min(length, normalized.Length - normalizedTextBox.SelectionStart);
                    }
                    else if (control is ComboBox normalizedComboBox)
                    {
                        normalizedComboBox.SelectionStart = Math.Min(start, normalized.Length);
                        normalizedComboBox.SelectionLength = Math.Min(length, normalized.Length - normalizedComboBox.SelectionStart);
                    }
                }
                finally { isFormattingText = false; }
            }
            // Reference and notes are title-cased as typed along with the supplier fields; only
            // email takes the lowercase path.
            cmbSupplier.TextChanged += (sender, e) => FormatTextWhileTyping(cmbSupplier); txtSupplierContactPerson.TextChanged += (sender, e) => FormatTextWhileTyping(txtSupplierContactPerson); txtSupplierAddress.TextChanged += (sender, e) => FormatTextWhileTyping(txtSupplierAddress); txtReference.TextChanged += (sender, e) => FormatTextWhileTyping(txtReference); txtNotes.TextChanged += (sender, e) => FormatTextWhileTyping(txtNotes); txtSupplierEmail.TextChanged += (sender, e) => FormatTextWhileTyping(txtSupplierEmail, true);
            // Click handlers run in the order they are attached, so the normalization handler
            // attached earlier runs before this one reads the fields.
            btnSave.Click += BtnSave_Click;

            // Enter triggers Record Purchase and Escape triggers Cancel.
            AcceptButton = btnSave;
            CancelButton = btnCancel;
            Controls.Add(title); Controls.Add(lblItem); Controls.Add(lblItemName);
            Controls.Add(lblDate); Controls.Add(dtpPurchaseDate);
            Controls.Add(lblQty); Controls.Add(nudQuantity); Controls.Add(lblCost); Controls.Add(nudUnitCost);
            Controls.Add(lblTotal); Controls.Add(lblTotalCost);
            Controls.Add(lblSupplier); Controls.Add(cmbSupplier);
            Controls.Add(lblSupplierPhone); Controls.Add(txtSupplierPhone);
            Controls.Add(lblAlternativePhone); Controls.Add(txtSupplierAlternativePhone);
            Controls.Add(lblEmail); Controls.Add(txtSupplierEmail);
            Controls.Add(lblContact); Controls.Add(txtSupplierContactPerson);
            Controls.Add(lblAddress); Controls.Add(txtSupplierAddress);
            Controls.Add(lblRef); Controls.Add(txtReference);
            Controls.Add(lblNotes); Controls.Add(txtNotes);
            Controls.Add(btnCancel); Controls.Add(btnSave);
            // The list is filled before the detail-loading handlers are attached. The combo now
            // has two Leave handlers, and the earlier one normalizes the name before this one
            // looks it up.
            LoadSupplierNames();
            cmbSupplier.SelectedIndexChanged += (sender, e) => LoadSupplierContactDetails();
            cmbSupplier.Leave += (sender, e) => LoadSupplierContactDetails();
        }

        private void LoadSupplierNames()
        {
            // Only suppliers whose Status is exactly "Active" and whose name is not blank are
            // offered, while LoadSupplierContactDetails searches every supplier row.
            var suppliers = DatabaseHelper.GetSuppliers();
            cmbSupplier.Items.Clear();
            foreach (System.Data.DataRow row in suppliers.Rows)
            {
                var name = Convert.ToString(row["Name"]) ?? "";
                if ((Convert.ToString(row["Status"]) ?? "") == "Active" && !string.IsNullOrWhiteSpace(name))
                {
                    cmbSupplier.Items.Add(name);
                }
            }
        }

        private void LoadSupplierContactDetails()
        {
            var supplierName = cmbSupplier.Text.Trim();
            // For the same name as last time, ignoring case, this returns without clearing, so
            // edits to the contact fields survive.
            if (string.Equals(supplierName, lastLoadedSupplierName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            lastLoadedSupplierName = supplierName;
            // A changed name always clears the contact fields first. Details typed before the name
            // is changed are lost, and an empty name or a name with no record leaves them blank.
            txtSupplierPhone.Clear();
            txtSupplierAlternativePhone.Clear();
            txtSupplierEmail.Clear();
            txtSupplierAddress.Clear();
            txtSupplierContactPerson.Clear();

            if (string.IsNullOrWhiteSpace(supplierName))
            {
                return;
            }

            var suppliers = DatabaseHelper.GetSuppliers();
            // The first row whose name matches case-insensitively wins, whatever its status.
            foreach (System.Data.DataRow row in suppliers.Rows)
            {
                if (string.Equals(Convert.ToString(row["Name"]) ?? "", supplierName, StringComparison.OrdinalIgnoreCase))
                {
                    // Setting these texts raises TextChanged, so the loaded email is lowered and
                    // the contact person and address are title-cased as they arrive.
                    txtSupplierPhone.Text = Convert.ToString(row["Phone"]) ?? "";
                    txtSupplierAlternativePhone.Text = Convert.ToString(row["AlternativePhone"]) ?? "";
                    txtSupplierEmail.Text = Convert.ToString(row["Email"]) ?? "";
                    txtSupplierContactPerson.Text = Convert.ToString(row["ContactPerson"]) ?? "";
                    txtSupplierAddress.Text = Convert.ToString(row["Address"]) ?? "";
                    return;
                }
            }
        }

        private void CalculateTotal(object sender, System.EventArgs e)
        {
            // Formatted with two decimals in the current culture; for example, 12.5 times 40 shows
            // 500.00.
            lblTotalCost.Text = (nudQuantity.Value * nudUnitCost.Value).ToString("N2");
        }

        private void BtnSave_Click(object sender, System.EventArgs e)
        {
            // Pressing Enter in the supplier box saves without a Leave event. In that case the
            // details are loaded here when the name differs from the last load, and a new name
            // with no record empties the contact fields before saving.
            if (!string.Equals(cmbSupplier.Text.Trim(), lastLoadedSupplierName, StringComparison.OrdinalIgnoreCase))
            {
                LoadSupplierContactDetails();
            }

            decimal quantity = nudQuantity.Value;
            decimal unitCost = nudUnitCost.Value;

            if (quantity <= 0M)
            {
                MessageBox.Show("Purchase quantity must be greater than zero.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                nudQuantity.Focus();
                return;
            }
            // Zero is reachable in the control, so this is the check that actually blocks a free
            // purchase.
            if (unitCost <= 0M)
            {
                MessageBox.Show("Please enter the purchase unit cost.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                nudUnitCost.Focus();
                return;
            }

            try
            {
                // Every value is trimmed again here. Any exception is shown to the user and the
                // dialog stays open for correction.
                DatabaseHelper.RecordInventoryPurchase(inventoryItemId, dtpPurchaseDate.Value, quantity, unitCost, cmbSupplier.Text.Trim(), txtReference.Text.Trim(), txtNotes.Text.Trim(), txtSupplierPhone.Text.Trim(), txtSupplierAlternativePhone.Text.Trim(), txtSupplierEmail.Text.Trim(), txtSupplierAddress.Text.Trim(), txtSupplierContactPerson.Text.Trim());
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("The inventory purchase could not be recorded.\n\n" + ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Normalize a supplier text field so "JOHN", "john" and "John"
        // are stored as one consistent supplier identity.
        internal static void NormalizeText(Control control)
        {
            // Trims, lowers and title-cases in the current culture, so "  jOHN doe " becomes "John
            // Doe". Text is written only when it differs, which avoids raising TextChanged when
            // nothing changes.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var normalized = culture.TextInfo.ToTitleCase(control.Text.Trim().ToLower(culture));
            if (control.Text != normalized)
            {
                control.Text = normalized;
            }
        }
        private void NormalizeAllText()
        {
            // These are the same five fields the Leave handlers normalize.
            NormalizeText(cmbSupplier); NormalizeText(txtSupplierContactPerson); NormalizeText(txtSupplierAddress); NormalizeText(txtReference); NormalizeText(txtNotes);
            txtSupplierEmail.Text = txtSupplierEmail.Text.Trim().ToLowerInvariant();
        }
    }
}
