namespace DalleTra.Views;

partial class ExpensesView
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        lblExpensesHeading = new System.Windows.Forms.Label();
        lblExpenseDate = new System.Windows.Forms.Label();
        dtpExpenseDate = new System.Windows.Forms.DateTimePicker();
        label1 = new System.Windows.Forms.Label();
        cboExpenseCategory = new System.Windows.Forms.ComboBox();
        btnAddExpenseCategory = new System.Windows.Forms.Button();
        label2 = new System.Windows.Forms.Label();
        txtExpenseDescription = new System.Windows.Forms.TextBox();
        label3 = new System.Windows.Forms.Label();
        nudExpenseAmount = new System.Windows.Forms.NumericUpDown();
        label4 = new System.Windows.Forms.Label();
        cboExpensePaymentMethod = new System.Windows.Forms.ComboBox();
        label5 = new System.Windows.Forms.Label();
        txtExpenseNotes = new System.Windows.Forms.TextBox();
        btnSaveExpense = new System.Windows.Forms.Button();
        lblExpenseHistory = new System.Windows.Forms.Label();
        dgvExpenses = new System.Windows.Forms.DataGridView();
        btnEditExpense = new System.Windows.Forms.Button();
        btnDeleteExpense = new System.Windows.Forms.Button();
        label6 = new System.Windows.Forms.Label();
        dtpExpenseFrom = new System.Windows.Forms.DateTimePicker();
        dtpExpenseTo = new System.Windows.Forms.DateTimePicker();
        label7 = new System.Windows.Forms.Label();
        btnFilterExpenses = new System.Windows.Forms.Button();
        btnClearExpenseFilter = new System.Windows.Forms.Button();
        lblExpenseTotalTitle = new System.Windows.Forms.Label();
        lblExpenseTotal = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)nudExpenseAmount).BeginInit();
        ((System.ComponentModel.ISupportInitialize)dgvExpenses).BeginInit();
        SuspendLayout();
        // 
        // lblExpensesHeading
        // 
        lblExpensesHeading.AutoSize = true;
        lblExpensesHeading.Font = new System.Drawing.Font("Segoe UI", 16.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        lblExpensesHeading.Location = new System.Drawing.Point(6, 5);
        lblExpensesHeading.Name = "lblExpensesHeading";
        lblExpensesHeading.Size = new System.Drawing.Size(221, 38);
        lblExpensesHeading.TabIndex = 0;
        lblExpensesHeading.Text = "Record Expense";
        // 
        // lblExpenseDate
        // 
        lblExpenseDate.AutoSize = true;
        lblExpenseDate.Location = new System.Drawing.Point(15, 50);
        lblExpenseDate.Name = "lblExpenseDate";
        lblExpenseDate.Size = new System.Drawing.Size(99, 20);
        lblExpenseDate.TabIndex = 1;
        lblExpenseDate.Text = "Expense Date";
        // 
        // dtpExpenseDate
        // 
        dtpExpenseDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
        dtpExpenseDate.Location = new System.Drawing.Point(15, 73);
        dtpExpenseDate.Name = "dtpExpenseDate";
        dtpExpenseDate.Size = new System.Drawing.Size(158, 27);
        dtpExpenseDate.TabIndex = 2;
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(441, 51);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(69, 20);
        label1.TabIndex = 3;
        label1.Text = "Category";
        // 
        // cboExpenseCategory
        // 
        cboExpenseCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboExpenseCategory.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        cboExpenseCategory.FormattingEnabled = true;
        cboExpenseCategory.Location = new System.Drawing.Point(441, 73);
        cboExpenseCategory.Name = "cboExpenseCategory";
        cboExpenseCategory.Size = new System.Drawing.Size(200, 31);
        cboExpenseCategory.TabIndex = 4;
        // 
        // btnAddExpenseCategory
        // 
        btnAddExpenseCategory.BackColor = System.Drawing.Color.DarkSlateGray;
        btnAddExpenseCategory.Cursor = System.Windows.Forms.Cursors.Hand;
        btnAddExpenseCategory.FlatAppearance.BorderSize = 0;
        btnAddExpenseCategory.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnAddExpenseCategory.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        btnAddExpenseCategory.ForeColor = System.Drawing.Color.White;
        btnAddExpenseCategory.Location = new System.Drawing.Point(647, 72);
        btnAddExpenseCategory.Name = "btnAddExpenseCategory";
        btnAddExpenseCategory.Size = new System.Drawing.Size(152, 32);
        btnAddExpenseCategory.TabIndex = 5;
        btnAddExpenseCategory.Text = "Add Category";
        btnAddExpenseCategory.UseVisualStyleBackColor = false;
        btnAddExpenseCategory.Click += btnAddExpenseCategory_Click;
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new System.Drawing.Point(15, 117);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(85, 20);
        label2.TabIndex = 6;
        label2.Text = "Description";
        // 
        // txtExpenseDescription
        // 
        txtExpenseDescription.Location = new System.Drawing.Point(15, 140);
        txtExpenseDescription.MaxLength = 200;
        txtExpenseDescription.Name = "txtExpenseDescription";
        txtExpenseDescription.Size = new System.Drawing.Size(396, 27);
        txtExpenseDescription.TabIndex = 7;
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new System.Drawing.Point(441, 117);
        label3.Name = "label3";
        label3.Size = new System.Drawing.Size(62, 20);
        label3.TabIndex = 8;
        label3.Text = "Amount\n";
        // 
        // nudExpenseAmount
        // 
        nudExpenseAmount.DecimalPlaces = 2;
        nudExpenseAmount.Location = new System.Drawing.Point(441, 141);
        nudExpenseAmount.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
        nudExpenseAmount.Name = "nudExpenseAmount";
        nudExpenseAmount.Size = new System.Drawing.Size(165, 27);
        nudExpenseAmount.TabIndex = 9;
        nudExpenseAmount.ThousandsSeparator = true;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new System.Drawing.Point(15, 189);
        label4.Name = "label4";
        label4.Size = new System.Drawing.Size(121, 20);
        label4.TabIndex = 10;
        label4.Text = "Payment Method";
        // 
        // cboExpensePaymentMethod
        // 
        cboExpensePaymentMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboExpensePaymentMethod.FormattingEnabled = true;
        cboExpensePaymentMethod.Location = new System.Drawing.Point(15, 212);
        cboExpensePaymentMethod.Name = "cboExpensePaymentMethod";
        cboExpensePaymentMethod.Size = new System.Drawing.Size(180, 28);
        cboExpensePaymentMethod.TabIndex = 11;
        // 
        // label5
        // 
        label5.AutoSize = true;
        label5.Location = new System.Drawing.Point(15, 265);
        label5.Name = "label5";
        label5.Size = new System.Drawing.Size(48, 20);
        label5.TabIndex = 12;
        label5.Text = "Notes";
        // 
        // txtExpenseNotes
        // 
        txtExpenseNotes.Location = new System.Drawing.Point(15, 288);
        txtExpenseNotes.MaxLength = 500;
        txtExpenseNotes.Multiline = true;
        txtExpenseNotes.Name = "txtExpenseNotes";
        txtExpenseNotes.Size = new System.Drawing.Size(396, 55);
        txtExpenseNotes.TabIndex = 13;
        // 
        // btnSaveExpense
        // 
        btnSaveExpense.BackColor = System.Drawing.Color.Teal;
        btnSaveExpense.Cursor = System.Windows.Forms.Cursors.Hand;
        btnSaveExpense.FlatAppearance.BorderSize = 0;
        btnSaveExpense.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnSaveExpense.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        btnSaveExpense.ForeColor = System.Drawing.Color.White;
        btnSaveExpense.Location = new System.Drawing.Point(15, 366);
        btnSaveExpense.Name = "btnSaveExpense";
        btnSaveExpense.Size = new System.Drawing.Size(122, 32);
        btnSaveExpense.TabIndex = 14;
        btnSaveExpense.Text = "Save Expense";
        btnSaveExpense.UseVisualStyleBackColor = false;
        btnSaveExpense.Click += btnSaveExpense_Click;
        // 
        // lblExpenseHistory
        // 
        lblExpenseHistory.AutoSize = true;
        lblExpenseHistory.Font = new System.Drawing.Font("Segoe UI", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        lblExpenseHistory.Location = new System.Drawing.Point(15, 418);
        lblExpenseHistory.Name = "lblExpenseHistory";
        lblExpenseHistory.Size = new System.Drawing.Size(187, 31);
        lblExpenseHistory.TabIndex = 15;
        lblExpenseHistory.Text = "Expense History";
        // 
        // dgvExpenses
        // 
        dgvExpenses.AllowUserToAddRows = false;
        dgvExpenses.AllowUserToDeleteRows = false;
        dgvExpenses.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        dgvExpenses.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        dgvExpenses.BackgroundColor = System.Drawing.Color.White;
        dgvExpenses.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvExpenses.Location = new System.Drawing.Point(0, 494);
        dgvExpenses.MultiSelect = false;
        dgvExpenses.Name = "dgvExpenses";
        dgvExpenses.ReadOnly = true;
        dgvExpenses.RowHeadersWidth = 51;
        dgvExpenses.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        dgvExpenses.Size = new System.Drawing.Size(1262, 93);
        dgvExpenses.TabIndex = 16;
        dgvExpenses.CellClick += dgvExpenses_CellClick;
        // 
        // btnEditExpense
        // 
        btnEditExpense.BackColor = System.Drawing.Color.DodgerBlue;
        btnEditExpense.Cursor = System.Windows.Forms.Cursors.Hand;
        btnEditExpense.Enabled = false;
        btnEditExpense.FlatAppearance.BorderSize = 0;
        btnEditExpense.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnEditExpense.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        btnEditExpense.ForeColor = System.Drawing.Color.White;
        btnEditExpense.Location = new System.Drawing.Point(145, 366);
        btnEditExpense.Name = "btnEditExpense";
        btnEditExpense.Size = new System.Drawing.Size(122, 32);
        btnEditExpense.TabIndex = 17;
        btnEditExpense.Text = "Edit Expense";
        btnEditExpense.UseVisualStyleBackColor = false;
        btnEditExpense.Click += btnEditExpense_Click;
        // 
        // btnDeleteExpense
        // 
        btnDeleteExpense.BackColor = System.Drawing.Color.Firebrick;
        btnDeleteExpense.Cursor = System.Windows.Forms.Cursors.Hand;
        btnDeleteExpense.Enabled = false;
        btnDeleteExpense.FlatAppearance.BorderSize = 0;
        btnDeleteExpense.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnDeleteExpense.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        btnDeleteExpense.ForeColor = System.Drawing.Color.White;
        btnDeleteExpense.Location = new System.Drawing.Point(274, 366);
        btnDeleteExpense.Name = "btnDeleteExpense";
        btnDeleteExpense.Size = new System.Drawing.Size(137, 32);
        btnDeleteExpense.TabIndex = 18;
        btnDeleteExpense.Text = "Delete Expense";
        btnDeleteExpense.UseVisualStyleBackColor = false;
        btnDeleteExpense.Click += btnDeleteExpense_Click;
        // 
        // label6
        // 
        label6.AutoSize = true;
        label6.Location = new System.Drawing.Point(297, 464);
        label6.Name = "label6";
        label6.Size = new System.Drawing.Size(43, 20);
        label6.TabIndex = 19;
        label6.Text = "From";
        // 
        // dtpExpenseFrom
        // 
        dtpExpenseFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
        dtpExpenseFrom.Location = new System.Drawing.Point(339, 459);
        dtpExpenseFrom.Name = "dtpExpenseFrom";
        dtpExpenseFrom.Size = new System.Drawing.Size(120, 27);
        dtpExpenseFrom.TabIndex = 20;
        // 
        // dtpExpenseTo
        // 
        dtpExpenseTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
        dtpExpenseTo.Location = new System.Drawing.Point(521, 459);
        dtpExpenseTo.Name = "dtpExpenseTo";
        dtpExpenseTo.Size = new System.Drawing.Size(120, 27);
        dtpExpenseTo.TabIndex = 22;
        // 
        // label7
        // 
        label7.AutoSize = true;
        label7.Location = new System.Drawing.Point(497, 462);
        label7.Name = "label7";
        label7.Size = new System.Drawing.Size(25, 20);
        label7.TabIndex = 21;
        label7.Text = "To";
        // 
        // btnFilterExpenses
        // 
        btnFilterExpenses.BackColor = System.Drawing.Color.Black;
        btnFilterExpenses.FlatAppearance.BorderSize = 0;
        btnFilterExpenses.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnFilterExpenses.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        btnFilterExpenses.ForeColor = System.Drawing.Color.White;
        btnFilterExpenses.Location = new System.Drawing.Point(677, 456);
        btnFilterExpenses.Name = "btnFilterExpenses";
        btnFilterExpenses.Size = new System.Drawing.Size(134, 32);
        btnFilterExpenses.TabIndex = 23;
        btnFilterExpenses.Text = "Filter";
        btnFilterExpenses.UseVisualStyleBackColor = false;
        btnFilterExpenses.Click += btnFilterExpenses_Click;
        // 
        // btnClearExpenseFilter
        // 
        btnClearExpenseFilter.BackColor = System.Drawing.Color.Silver;
        btnClearExpenseFilter.FlatAppearance.BorderSize = 0;
        btnClearExpenseFilter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnClearExpenseFilter.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        btnClearExpenseFilter.Location = new System.Drawing.Point(819, 456);
        btnClearExpenseFilter.Name = "btnClearExpenseFilter";
        btnClearExpenseFilter.Size = new System.Drawing.Size(134, 32);
        btnClearExpenseFilter.TabIndex = 24;
        btnClearExpenseFilter.Text = "Clear";
        btnClearExpenseFilter.UseVisualStyleBackColor = false;
        btnClearExpenseFilter.Click += btnClearExpenseFilter_Click;
        // 
        // lblExpenseTotalTitle
        // 
        lblExpenseTotalTitle.AutoSize = true;
        lblExpenseTotalTitle.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        lblExpenseTotalTitle.Location = new System.Drawing.Point(15, 460);
        lblExpenseTotalTitle.Name = "lblExpenseTotalTitle";
        lblExpenseTotalTitle.Size = new System.Drawing.Size(142, 25);
        lblExpenseTotalTitle.TabIndex = 25;
        lblExpenseTotalTitle.Text = "Total Expenses:";
        // 
        // lblExpenseTotal
        // 
        lblExpenseTotal.AutoSize = true;
        lblExpenseTotal.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        lblExpenseTotal.Location = new System.Drawing.Point(155, 461);
        lblExpenseTotal.Name = "lblExpenseTotal";
        lblExpenseTotal.Size = new System.Drawing.Size(47, 25);
        lblExpenseTotal.TabIndex = 26;
        lblExpenseTotal.Text = "0.00";
        // 
        // ExpensesView
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        BackColor = System.Drawing.Color.White;
        Controls.Add(lblExpenseTotal);
        Controls.Add(lblExpenseTotalTitle);
        Controls.Add(btnClearExpenseFilter);
        Controls.Add(btnFilterExpenses);
        Controls.Add(dtpExpenseTo);
        Controls.Add(label7);
        Controls.Add(dtpExpenseFrom);
        Controls.Add(label6);
        Controls.Add(btnDeleteExpense);
        Controls.Add(btnEditExpense);
        Controls.Add(dgvExpenses);
        Controls.Add(lblExpenseHistory);
        Controls.Add(btnSaveExpense);
        Controls.Add(txtExpenseNotes);
        Controls.Add(label5);
        Controls.Add(cboExpensePaymentMethod);
        Controls.Add(label4);
        Controls.Add(nudExpenseAmount);
        Controls.Add(label3);
        Controls.Add(txtExpenseDescription);
        Controls.Add(label2);
        Controls.Add(btnAddExpenseCategory);
        Controls.Add(cboExpenseCategory);
        Controls.Add(label1);
        Controls.Add(dtpExpenseDate);
        Controls.Add(lblExpenseDate);
        Controls.Add(lblExpensesHeading);
        Cursor = System.Windows.Forms.Cursors.Default;
        Name = "ExpensesView";
        Size = new System.Drawing.Size(1262, 587);
        ((System.ComponentModel.ISupportInitialize)nudExpenseAmount).EndInit();
        ((System.ComponentModel.ISupportInitialize)dgvExpenses).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    private System.Windows.Forms.Label lblExpensesHeading;
    private System.Windows.Forms.Label lblExpenseDate;
    private System.Windows.Forms.DateTimePicker dtpExpenseDate;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox cboExpenseCategory;
    private System.Windows.Forms.Button btnAddExpenseCategory;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox txtExpenseDescription;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.NumericUpDown nudExpenseAmount;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ComboBox cboExpensePaymentMethod;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox txtExpenseNotes;
    private System.Windows.Forms.Button btnSaveExpense;
    private System.Windows.Forms.Label lblExpenseHistory;
    private System.Windows.Forms.DataGridView dgvExpenses;
    private System.Windows.Forms.Button btnEditExpense;
    private System.Windows.Forms.Button btnDeleteExpense;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.DateTimePicker dtpExpenseFrom;
    private System.Windows.Forms.DateTimePicker dtpExpenseTo;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Button btnFilterExpenses;
    private System.Windows.Forms.Button btnClearExpenseFilter;
    private System.Windows.Forms.Label lblExpenseTotalTitle;
    private System.Windows.Forms.Label lblExpenseTotal;
}
