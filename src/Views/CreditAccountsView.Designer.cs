namespace DalleTra.Views
{
    partial class CreditAccountsView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;

        private System.Windows.Forms.Label lblCreditAccountsTitle = null!;
        private System.Windows.Forms.Label lblCreditAccountsDescription = null!;
        private System.Windows.Forms.Button btnRefresh = null!;
        private System.Windows.Forms.DataGridView dgvCreditAccounts = null!;
        private System.Windows.Forms.DataGridView dgvCreditSales = null!;
        private System.Windows.Forms.Label lblCreditSalesTitle = null!;
        private System.Windows.Forms.Button btnRecordPayment = null!;
        private System.Windows.Forms.Button btnPaymentHistory = null!;
        private System.Windows.Forms.Button btnCustomerStatement = null!;
        private Label label1;
        private TextBox txtSearchCreditCustomer;
        private Button btnClearCreditCustomerSearch;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblCreditAccountsTitle = new Label();
            lblCreditAccountsDescription = new Label();
            btnRefresh = new Button();
            dgvCreditSales = new DataGridView();
            dgvCreditAccounts = new DataGridView();
            lblCreditSalesTitle = new Label();
            btnRecordPayment = new Button();
            btnPaymentHistory = new Button();
            btnCustomerStatement = new Button();
            label1 = new Label();
            txtSearchCreditCustomer = new TextBox();
            btnClearCreditCustomerSearch = new Button();
            ((System.ComponentModel.ISupportInitialize)dgvCreditSales).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dgvCreditAccounts).BeginInit();
            SuspendLayout();
            // 
            // lblCreditAccountsTitle
            // 
            lblCreditAccountsTitle.AutoSize = true;
            lblCreditAccountsTitle.Font = new Font("Segoe UI", 13.8F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblCreditAccountsTitle.Location = new Point(22, 8);
            lblCreditAccountsTitle.Name = "lblCreditAccountsTitle";
            lblCreditAccountsTitle.Size = new Size(184, 31);
            lblCreditAccountsTitle.TabIndex = 0;
            lblCreditAccountsTitle.Text = "Credit Accounts";
            // 
            // lblCreditAccountsDescription
            // 
            lblCreditAccountsDescription.AutoSize = true;
            lblCreditAccountsDescription.ForeColor = Color.DimGray;
            lblCreditAccountsDescription.Location = new Point(27, 43);
            lblCreditAccountsDescription.Name = "lblCreditAccountsDescription";
            lblCreditAccountsDescription.Size = new Size(259, 20);
            lblCreditAccountsDescription.TabIndex = 1;
            lblCreditAccountsDescription.Text = "Customer outstanding credit balances";
            // 
            // btnRefresh
            // 
            btnRefresh.BackColor = Color.DodgerBlue;
            btnRefresh.Cursor = Cursors.Hand;
            btnRefresh.FlatAppearance.BorderSize = 0;
            btnRefresh.FlatStyle = FlatStyle.Flat;
            btnRefresh.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnRefresh.ForeColor = Color.White;
            btnRefresh.Location = new Point(596, 72);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new Size(157, 35);
            btnRefresh.TabIndex = 11;
            btnRefresh.Text = "Refresh";
            btnRefresh.UseVisualStyleBackColor = false;
            btnRefresh.Click += btnRefresh_Click;
            // 
            // dgvCreditSales
            // 
            dgvCreditSales.AllowUserToAddRows = false;
            dgvCreditSales.AllowUserToDeleteRows = false;
            dgvCreditSales.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvCreditSales.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvCreditSales.BackgroundColor = Color.White;
            dgvCreditSales.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvCreditSales.Location = new Point(22, 504);
            dgvCreditSales.MultiSelect = false;
            dgvCreditSales.Name = "dgvCreditSales";
            dgvCreditSales.ReadOnly = true;
            dgvCreditSales.RowHeadersVisible = false;
            dgvCreditSales.RowHeadersWidth = 51;
            dgvCreditSales.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvCreditSales.Size = new Size(1273, 117);
            dgvCreditSales.TabIndex = 13;
            // 
            // dgvCreditAccounts
            // 
            dgvCreditAccounts.AllowUserToAddRows = false;
            dgvCreditAccounts.AllowUserToDeleteRows = false;
            dgvCreditAccounts.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            dgvCreditAccounts.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvCreditAccounts.BackgroundColor = Color.White;
            dgvCreditAccounts.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvCreditAccounts.Location = new Point(22, 111);
            dgvCreditAccounts.MultiSelect = false;
            dgvCreditAccounts.Name = "dgvCreditAccounts";
            dgvCreditAccounts.ReadOnly = true;
            dgvCreditAccounts.RowHeadersVisible = false;
            dgvCreditAccounts.RowHeadersWidth = 51;
            dgvCreditAccounts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvCreditAccounts.Size = new Size(1273, 334);
            dgvCreditAccounts.TabIndex = 2;
            dgvCreditAccounts.SelectionChanged += dgvCreditAccounts_SelectionChanged;
            // 
            // lblCreditSalesTitle
            // 
            lblCreditSalesTitle.AutoSize = true;
            lblCreditSalesTitle.Font = new Font("Segoe UI", 10.8F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblCreditSalesTitle.Location = new Point(27, 474);
            lblCreditSalesTitle.Name = "lblCreditSalesTitle";
            lblCreditSalesTitle.Size = new Size(274, 25);
            lblCreditSalesTitle.TabIndex = 12;
            lblCreditSalesTitle.Text = "Selected Customer Credit Sales";
            // 
            // btnRecordPayment
            // 
            btnRecordPayment.BackColor = Color.Teal;
            btnRecordPayment.Cursor = Cursors.Hand;
            btnRecordPayment.FlatAppearance.BorderSize = 0;
            btnRecordPayment.FlatStyle = FlatStyle.Flat;
            btnRecordPayment.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnRecordPayment.ForeColor = Color.White;
            btnRecordPayment.Location = new Point(421, 464);
            btnRecordPayment.Name = "btnRecordPayment";
            btnRecordPayment.Size = new Size(157, 35);
            btnRecordPayment.TabIndex = 14;
            btnRecordPayment.Text = "Record Payment";
            btnRecordPayment.UseVisualStyleBackColor = false;
            btnRecordPayment.Click += btnRecordPayment_Click;
            // 
            // btnPaymentHistory
            // 
            btnPaymentHistory.BackColor = Color.MidnightBlue;
            btnPaymentHistory.Cursor = Cursors.Hand;
            btnPaymentHistory.FlatAppearance.BorderSize = 0;
            btnPaymentHistory.FlatStyle = FlatStyle.Flat;
            btnPaymentHistory.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnPaymentHistory.ForeColor = Color.White;
            btnPaymentHistory.Location = new Point(596, 464);
            btnPaymentHistory.Name = "btnPaymentHistory";
            btnPaymentHistory.Size = new Size(157, 35);
            btnPaymentHistory.TabIndex = 15;
            btnPaymentHistory.Text = "Payment History";
            btnPaymentHistory.UseVisualStyleBackColor = false;
            btnPaymentHistory.Click += btnPaymentHistory_Click;
            // 
            // btnCustomerStatement
            // 
            btnCustomerStatement.BackColor = Color.DarkOrange;
            btnCustomerStatement.Cursor = Cursors.Hand;
            btnCustomerStatement.FlatAppearance.BorderSize = 0;
            btnCustomerStatement.FlatStyle = FlatStyle.Flat;
            btnCustomerStatement.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnCustomerStatement.ForeColor = Color.White;
            btnCustomerStatement.Location = new Point(770, 464);
            btnCustomerStatement.Name = "btnCustomerStatement";
            btnCustomerStatement.Size = new Size(176, 35);
            btnCustomerStatement.TabIndex = 16;
            btnCustomerStatement.Text = "Customer Statement";
            btnCustomerStatement.UseVisualStyleBackColor = false;
            btnCustomerStatement.Click += btnCustomerStatement_Click;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.ForeColor = Color.Black;
            label1.Location = new Point(27, 80);
            label1.Name = "label1";
            label1.Size = new Size(123, 20);
            label1.TabIndex = 17;
            label1.Text = "Search Customer:";
            // 
            // txtSearchCreditCustomer
            // 
            txtSearchCreditCustomer.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtSearchCreditCustomer.Location = new Point(156, 75);
            txtSearchCreditCustomer.Name = "txtSearchCreditCustomer";
            txtSearchCreditCustomer.Size = new Size(382, 30);
            txtSearchCreditCustomer.TabIndex = 18;
            txtSearchCreditCustomer.TextChanged += txtSearchCreditCustomer_TextChanged;
            // 
            // btnClearCreditCustomerSearch
            // 
            btnClearCreditCustomerSearch.BackColor = Color.Transparent;
            btnClearCreditCustomerSearch.Cursor = Cursors.Hand;
            btnClearCreditCustomerSearch.FlatAppearance.BorderSize = 0;
            btnClearCreditCustomerSearch.FlatStyle = FlatStyle.Flat;
            btnClearCreditCustomerSearch.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnClearCreditCustomerSearch.ForeColor = Color.Gray;
            btnClearCreditCustomerSearch.Location = new Point(543, 75);
            btnClearCreditCustomerSearch.Name = "btnClearCreditCustomerSearch";
            btnClearCreditCustomerSearch.Size = new Size(35, 30);
            btnClearCreditCustomerSearch.TabIndex = 19;
            btnClearCreditCustomerSearch.Text = "✕";
            btnClearCreditCustomerSearch.UseVisualStyleBackColor = false;
            btnClearCreditCustomerSearch.Click += btnClearCreditCustomerSearch_Click;
            // 
            // CreditAccountsView
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.GhostWhite;
            Controls.Add(btnClearCreditCustomerSearch);
            Controls.Add(txtSearchCreditCustomer);
            Controls.Add(label1);
            Controls.Add(btnCustomerStatement);
            Controls.Add(btnPaymentHistory);
            Controls.Add(btnRecordPayment);
            Controls.Add(lblCreditSalesTitle);
            Controls.Add(dgvCreditSales);
            Controls.Add(btnRefresh);
            Controls.Add(dgvCreditAccounts);
            Controls.Add(lblCreditAccountsDescription);
            Controls.Add(lblCreditAccountsTitle);
            Name = "CreditAccountsView";
            Size = new Size(1311, 624);
            ((System.ComponentModel.ISupportInitialize)dgvCreditSales).EndInit();
            ((System.ComponentModel.ISupportInitialize)dgvCreditAccounts).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
