/*
 * Collects a category name, rewrites it into title case as it is typed, and saves it through
 * DatabaseHelper.AddCategory when Save is clicked or Enter is pressed. The TextChanged handler
 * keeps the box in TitleCaseHelper's form and puts the caret back. BtnSave_Click trims and checks
 * the name before saving. A MySQL duplicate-entry error becomes a warning, and any other failure
 * shows its message.
 */
using DalleTra.Data;
using DalleTra.Helpers;
using MySqlConnector;

namespace DalleTra.Views
{
    /// <summary>
    /// Dialog that adds one product category. It closes with OK only after the category is saved;
    /// a blank or duplicate name keeps it open with the typed text.
    /// </summary>
    public class AddCategoryForm : Form
    {
        private readonly TextBox txtName;

        public AddCategoryForm()
        {
            Text = "Add Category";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 160);
            Font = new Font("Segoe UI", 10F);

            var lblName = new Label { Text = "Category Name", AutoSize = true, Location = new Point(20, 20) };
            txtName = new TextBox { Location = new Point(20, 48), Width = 335, MaxLength = 100 };
            // Assigning Text inside TextChanged raises the event again. The second pass finds the
            // text already formatted, so the inequality check ends the loop.
            txtName.TextChanged += (sender, e) =>
            {
                string title = TitleCaseHelper.Format(txtName.Text);
                if (txtName.Text != title)
                {
                    // Assigning Text moves the caret to the start, so the position is saved first
                    // and put back afterwards.
                    int pos = txtName.SelectionStart;
                    txtName.Text = title;
                    // The clamp covers formatted text shorter than the old caret position. For
                    // example, a caret at 10 in text that becomes 8 characters long goes to 8.
                    txtName.SelectionStart = Math.Min(pos, txtName.Text.Length);
                }
            };

            var btnSave = new Button { Text = "Save", Width = 90, Height = 34, Location = new Point(165, 100) };
            // Only Cancel has a DialogResult, so it closes the dialog by itself. Save stays open
            // until BtnSave_Click sets OK after a successful save.
            var btnCancel = new Button { Text = "Cancel", Width = 90, Height = 34, Location = new Point(265, 100), DialogResult = DialogResult.Cancel };
            btnSave.Click += BtnSave_Click;

            Controls.Add(lblName);
            Controls.Add(txtName);
            Controls.Add(btnSave);
            Controls.Add(btnCancel);

            // Enter clicks Save and Esc clicks Cancel.
            AcceptButton = btnSave;
            CancelButton = btnCancel;
        }

        private void BtnSave_Click(object? sender, EventArgs e)
        {
            // The name is trimmed before the blank check and the save, so surrounding spaces are
            // never stored and a name of only spaces counts as blank.
            string categoryName = txtName.Text.Trim();

            if (string.IsNullOrWhiteSpace(categoryName))
            {
                MessageBox.Show("Please enter a category name.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtName.Focus();
                return;
            }

            try
            {
                DatabaseHelper.AddCategory(categoryName);

                MessageBox.Show("Category added successfully.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Information);

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (MySqlException ex) when (ex.Number == 1062)
            {
                // Error 1062 is MySQL's duplicate-entry error. The text is selected so the user
                // can type over it.
                MessageBox.Show("A category with that name already exists.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtName.SelectAll();
                txtName.Focus();
            }
            catch (Exception ex)
            {
                // No DialogResult is set here, so the dialog stays open with the typed name after
                // any other failure.
                MessageBox.Show("The category could not be saved.\n\n" + ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
