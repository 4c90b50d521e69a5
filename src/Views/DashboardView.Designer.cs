namespace DalleTra.Views
{
    partial class DashboardView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            lblDashboardHeading = new Label();
            pnlDashboardSummary = new Panel();
            tlpSummaryCards = new TableLayoutPanel();
            pnlCardLowStock = new Panel();
            panel10 = new Panel();
            lblDashLowStock = new Label();
            label8 = new Label();
            pnlCardInventoryValue = new Panel();
            panel9 = new Panel();
            lblDashInventoryValue = new Label();
            label7 = new Label();
            pnlCardMonthProfit = new Panel();
            panel8 = new Panel();
            lblDashMonthProfit = new Label();
            label6 = new Label();
            pnlCardMonthSales = new Panel();
            panel7 = new Panel();
            lblDashMonthSales = new Label();
            label5 = new Label();
            pnlCardTodayTransactions = new Panel();
            panel6 = new Panel();
            lblDashTodayTransactions = new Label();
            label4 = new Label();
            pnlCardTodayExpenses = new Panel();
            panel5 = new Panel();
            lblDashTodayExpenses = new Label();
            label3 = new Label();
            pnlCardTodayProfit = new Panel();
            panel4 = new Panel();
            lblDashTodayProfit = new Label();
            label2 = new Label();
            pnlCardTodaySales = new Panel();
            panel3 = new Panel();
            lblDashTodaySales = new Label();
            lblTodaySalesTitle = new Label();
            pnlDashboardMiddle = new Panel();
            tlpDashboardMiddle = new TableLayoutPanel();
            pnlStockAttention = new Panel();
            dgvStockAttention = new DataGridView();
            lblStockAttentionHeading = new Label();
            pnlRecentSales = new Panel();
            dgvRecentSales = new DataGridView();
            lblRecentSalesHeading = new Label();
            pnlDashboardBottom = new Panel();
            tlpDashboardBottom = new TableLayoutPanel();
            pnlCurrentMonth = new Panel();
            panel11 = new Panel();
            lblDashMonthCreditCollected = new Label();
            lblMonthCreditCollectedTitle = new Label();
            lblDashOutstandingCredit = new Label();
            lblOutstandingCreditTitle = new Label();
            panel2 = new Panel();
            lblDashMonthSummaryNetProfit = new Label();
            lblDashMonthSummaryExpenses = new Label();
            lblDashMonthSummaryCogs = new Label();
            lblDashMonthSummarySales = new Label();
            label11 = new Label();
            label10 = new Label();
            label9 = new Label();
            label1 = new Label();
            lblCurrentMonthHeading = new Label();
            pnlPaymentSummary = new Panel();
            dgvDashboardPaymentMethods = new DataGridView();
            lblPaymentSummaryHeading = new Label();
            lblDashCurrency = new Label();
            pnlDashboardSummary.SuspendLayout();
            tlpSummaryCards.SuspendLayout();
            pnlCardLowStock.SuspendLayout();
            pnlCardInventoryValue.SuspendLayout();
            pnlCardMonthProfit.SuspendLayout();
            pnlCardMonthSales.SuspendLayout();
            pnlCardTodayTransactions.SuspendLayout();
            pnlCardTodayExpenses.SuspendLayout();
            pnlCardTodayProfit.SuspendLayout();
            pnlCardTodaySales.SuspendLayout();
            pnlDashboardMiddle.SuspendLayout();
            tlpDashboardMiddle.SuspendLayout();
            pnlStockAttention.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvStockAttention).BeginInit();
            pnlRecentSales.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvRecentSales).BeginInit();
            pnlDashboardBottom.SuspendLayout();
            tlpDashboardBottom.SuspendLayout();
            pnlCurrentMonth.SuspendLayout();
            pnlPaymentSummary.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvDashboardPaymentMethods).BeginInit();
            SuspendLayout();
            // 
            // lblDashboardHeading
            // 
            lblDashboardHeading.AutoSize = true;
            lblDashboardHeading.BackColor = Color.Transparent;
            lblDashboardHeading.Font = new Font("Segoe UI", 16.2F, FontStyle.Bold);
            lblDashboardHeading.ForeColor = Color.FromArgb(45, 45, 45);
            lblDashboardHeading.Location = new Point(3, 0);
            lblDashboardHeading.Name = "lblDashboardHeading";
            lblDashboardHeading.Size = new Size(259, 38);
            lblDashboardHeading.TabIndex = 8;
            lblDashboardHeading.Text = "Business Overview";
            // 
            // pnlDashboardSummary
            // 
            pnlDashboardSummary.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pnlDashboardSummary.BorderStyle = BorderStyle.FixedSingle;
            pnlDashboardSummary.Controls.Add(tlpSummaryCards);
            pnlDashboardSummary.Location = new Point(3, 54);
            pnlDashboardSummary.Margin = new Padding(25, 3, 25, 3);
            pnlDashboardSummary.Name = "pnlDashboardSummary";
            pnlDashboardSummary.Size = new Size(1301, 240);
            pnlDashboardSummary.TabIndex = 9;
            // 
            // tlpSummaryCards
            // 
            tlpSummaryCards.ColumnCount = 4;
            tlpSummaryCards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tlpSummaryCards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tlpSummaryCards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tlpSummaryCards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tlpSummaryCards.Controls.Add(pnlCardLowStock, 3, 1);
            tlpSummaryCards.Controls.Add(pnlCardInventoryValue, 2, 1);
            tlpSummaryCards.Controls.Add(pnlCardMonthProfit, 1, 1);
            tlpSummaryCards.Controls.Add(pnlCardMonthSales, 0, 1);
            tlpSummaryCards.Controls.Add(pnlCardTodayTransactions, 3, 0);
            tlpSummaryCards.Controls.Add(pnlCardTodayExpenses, 2, 0);
            tlpSummaryCards.Controls.Add(pnlCardTodayProfit, 1, 0);
            tlpSummaryCards.Controls.Add(pnlCardTodaySales, 0, 0);
            tlpSummaryCards.Dock = DockStyle.Fill;
            tlpSummaryCards.Location = new Point(0, 0);
            tlpSummaryCards.Name = "tlpSummaryCards";
            tlpSummaryCards.RowCount = 2;
            tlpSummaryCards.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tlpSummaryCards.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tlpSummaryCards.Size = new Size(1299, 238);
            tlpSummaryCards.TabIndex = 0;
            // 
            // pnlCardLowStock
            // 
            pnlCardLowStock.BorderStyle = BorderStyle.FixedSingle;
            pnlCardLowStock.Controls.Add(panel10);
            pnlCardLowStock.Controls.Add(lblDashLowStock);
            pnlCardLowStock.Controls.Add(label8);
            pnlCardLowStock.Dock = DockStyle.Fill;
            pnlCardLowStock.Location = new Point(978, 125);
            pnlCardLowStock.Margin = new Padding(6);
            pnlCardLowStock.Name = "pnlCardLowStock";
            pnlCardLowStock.Size = new Size(315, 107);
            pnlCardLowStock.TabIndex = 7;
            // 
            // panel10
            // 
            panel10.BackColor = Color.Green;
            panel10.Dock = DockStyle.Top;
            panel10.Location = new Point(0, 0);
            panel10.Margin = new Padding(0);
            panel10.Name = "panel10";
            panel10.Size = new Size(313, 4);
            panel10.TabIndex = 3;
            // 
            // lblDashLowStock
            // 
            lblDashLowStock.AutoSize = true;
            lblDashLowStock.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblDashLowStock.Location = new Point(18, 56);
            lblDashLowStock.Name = "lblDashLowStock";
            lblDashLowStock.Size = new Size(35, 41);
            lblDashLowStock.TabIndex = 1;
            lblDashLowStock.Text = "0";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            label8.Location = new Point(18, 10);
            label8.Name = "label8";
            label8.Size = new Size(142, 23);
            label8.TabIndex = 0;
            label8.Text = "Low Stock Items";
            // 
            // pnlCardInventoryValue
            // 
            pnlCardInventoryValue.BorderStyle = BorderStyle.FixedSingle;
            pnlCardInventoryValue.Controls.Add(panel9);
            pnlCardInventoryValue.Controls.Add(lblDashInventoryValue);
            pnlCardInventoryValue.Controls.Add(label7);
            pnlCardInventoryValue.Dock = DockStyle.Fill;
            pnlCardInventoryValue.Location = new Point(654, 125);
            pnlCardInventoryValue.Margin = new Padding(6);
            pnlCardInventoryValue.Name = "pnlCardInventoryValue";
            pnlCardInventoryValue.Size = new Size(312, 107);
            pnlCardInventoryValue.TabIndex = 6;
            // 
            // panel9
            // 
            panel9.BackColor = Color.DodgerBlue;
            panel9.Dock = DockStyle.Top;
            panel9.Location = new Point(0, 0);
            panel9.Margin = new Padding(0);
            panel9.Name = "panel9";
            panel9.Size = new Size(310, 4);
            panel9.TabIndex = 3;
            // 
            // lblDashInventoryValue
            // 
            lblDashInventoryValue.AutoSize = true;
            lblDashInventoryValue.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblDashInventoryValue.Location = new Point(18, 56);
            lblDashInventoryValue.Name = "lblDashInventoryValue";
            lblDashInventoryValue.Size = new Size(77, 41);
            lblDashInventoryValue.TabIndex = 1;
            lblDashInventoryValue.Text = "0.00";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            label7.Location = new Point(18, 10);
            label7.Name = "label7";
            label7.Size = new Size(135, 23);
            label7.TabIndex = 0;
            label7.Text = "Inventory Value";
            // 
            // pnlCardMonthProfit
            // 
            pnlCardMonthProfit.BorderStyle = BorderStyle.FixedSingle;
            pnlCardMonthProfit.Controls.Add(panel8);
            pnlCardMonthProfit.Controls.Add(lblDashMonthProfit);
            pnlCardMonthProfit.Controls.Add(label6);
            pnlCardMonthProfit.Dock = DockStyle.Fill;
            pnlCardMonthProfit.Location = new Point(330, 125);
            pnlCardMonthProfit.Margin = new Padding(6);
            pnlCardMonthProfit.Name = "pnlCardMonthProfit";
            pnlCardMonthProfit.Size = new Size(312, 107);
            pnlCardMonthProfit.TabIndex = 5;
            // 
            // panel8
            // 
            panel8.BackColor = Color.Teal;
            panel8.Dock = DockStyle.Top;
            panel8.Location = new Point(0, 0);
            panel8.Margin = new Padding(0);
            panel8.Name = "panel8";
            panel8.Size = new Size(310, 4);
            panel8.TabIndex = 3;
            // 
            // lblDashMonthProfit
            // 
            lblDashMonthProfit.AutoSize = true;
            lblDashMonthProfit.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblDashMonthProfit.Location = new Point(18, 56);
            lblDashMonthProfit.Name = "lblDashMonthProfit";
            lblDashMonthProfit.Size = new Size(77, 41);
            lblDashMonthProfit.TabIndex = 1;
            lblDashMonthProfit.Text = "0.00";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            label6.Location = new Point(18, 10);
            label6.Name = "label6";
            label6.Size = new Size(214, 23);
            label6.TabIndex = 0;
            label6.Text = "Current Month Net Profit";
            // 
            // pnlCardMonthSales
            // 
            pnlCardMonthSales.BorderStyle = BorderStyle.FixedSingle;
            pnlCardMonthSales.Controls.Add(panel7);
            pnlCardMonthSales.Controls.Add(lblDashMonthSales);
            pnlCardMonthSales.Controls.Add(label5);
            pnlCardMonthSales.Dock = DockStyle.Fill;
            pnlCardMonthSales.Location = new Point(6, 125);
            pnlCardMonthSales.Margin = new Padding(6);
            pnlCardMonthSales.Name = "pnlCardMonthSales";
            pnlCardMonthSales.Size = new Size(312, 107);
            pnlCardMonthSales.TabIndex = 4;
            // 
            // panel7
            // 
            panel7.BackColor = Color.Teal;
            panel7.Dock = DockStyle.Top;
            panel7.Location = new Point(0, 0);
            panel7.Margin = new Padding(0);
            panel7.Name = "panel7";
            panel7.Size = new Size(310, 4);
            panel7.TabIndex = 3;
            // 
            // lblDashMonthSales
            // 
            lblDashMonthSales.AutoSize = true;
            lblDashMonthSales.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblDashMonthSales.Location = new Point(18, 56);
            lblDashMonthSales.Name = "lblDashMonthSales";
            lblDashMonthSales.Size = new Size(77, 41);
            lblDashMonthSales.TabIndex = 1;
            lblDashMonthSales.Text = "0.00";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            label5.Location = new Point(18, 10);
            label5.Name = "label5";
            label5.Size = new Size(174, 23);
            label5.TabIndex = 0;
            label5.Text = "Current Month Sales";
            // 
            // pnlCardTodayTransactions
            // 
            pnlCardTodayTransactions.BorderStyle = BorderStyle.FixedSingle;
            pnlCardTodayTransactions.Controls.Add(panel6);
            pnlCardTodayTransactions.Controls.Add(lblDashTodayTransactions);
            pnlCardTodayTransactions.Controls.Add(label4);
            pnlCardTodayTransactions.Dock = DockStyle.Fill;
            pnlCardTodayTransactions.Location = new Point(978, 6);
            pnlCardTodayTransactions.Margin = new Padding(6);
            pnlCardTodayTransactions.Name = "pnlCardTodayTransactions";
            pnlCardTodayTransactions.Size = new Size(315, 107);
            pnlCardTodayTransactions.TabIndex = 3;
            // 
            // panel6
            // 
            panel6.BackColor = Color.DodgerBlue;
            panel6.Dock = DockStyle.Top;
            panel6.Location = new Point(0, 0);
            panel6.Margin = new Padding(0);
            panel6.Name = "panel6";
            panel6.Size = new Size(313, 4);
            panel6.TabIndex = 3;
            // 
            // lblDashTodayTransactions
            // 
            lblDashTodayTransactions.AutoSize = true;
            lblDashTodayTransactions.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblDashTodayTransactions.Location = new Point(18, 56);
            lblDashTodayTransactions.Name = "lblDashTodayTransactions";
            lblDashTodayTransactions.Size = new Size(35, 41);
            lblDashTodayTransactions.TabIndex = 1;
            lblDashTodayTransactions.Text = "0";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            label4.Location = new Point(18, 10);
            label4.Name = "label4";
            label4.Size = new Size(102, 23);
            label4.TabIndex = 0;
            label4.Text = "Sales Today";
            // 
            // pnlCardTodayExpenses
            // 
            pnlCardTodayExpenses.BorderStyle = BorderStyle.FixedSingle;
            pnlCardTodayExpenses.Controls.Add(panel5);
            pnlCardTodayExpenses.Controls.Add(lblDashTodayExpenses);
            pnlCardTodayExpenses.Controls.Add(label3);
            pnlCardTodayExpenses.Dock = DockStyle.Fill;
            pnlCardTodayExpenses.Location = new Point(654, 6);
            pnlCardTodayExpenses.Margin = new Padding(6);
            pnlCardTodayExpenses.Name = "pnlCardTodayExpenses";
            pnlCardTodayExpenses.Size = new Size(312, 107);
            pnlCardTodayExpenses.TabIndex = 2;
            // 
            // panel5
            // 
            panel5.BackColor = Color.Orange;
            panel5.Dock = DockStyle.Top;
            panel5.Location = new Point(0, 0);
            panel5.Margin = new Padding(0);
            panel5.Name = "panel5";
            panel5.Size = new Size(310, 4);
            panel5.TabIndex = 3;
            // 
            // lblDashTodayExpenses
            // 
            lblDashTodayExpenses.AutoSize = true;
            lblDashTodayExpenses.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblDashTodayExpenses.Location = new Point(18, 56);
            lblDashTodayExpenses.Name = "lblDashTodayExpenses";
            lblDashTodayExpenses.Size = new Size(77, 41);
            lblDashTodayExpenses.TabIndex = 1;
            lblDashTodayExpenses.Text = "0.00";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            label3.Location = new Point(18, 10);
            label3.Name = "label3";
            label3.Size = new Size(144, 23);
            label3.TabIndex = 0;
            label3.Text = "Today's Expenses";
            // 
            // pnlCardTodayProfit
            // 
            pnlCardTodayProfit.BorderStyle = BorderStyle.FixedSingle;
            pnlCardTodayProfit.Controls.Add(panel4);
            pnlCardTodayProfit.Controls.Add(lblDashTodayProfit);
            pnlCardTodayProfit.Controls.Add(label2);
            pnlCardTodayProfit.Dock = DockStyle.Fill;
            pnlCardTodayProfit.Location = new Point(330, 6);
            pnlCardTodayProfit.Margin = new Padding(6);
            pnlCardTodayProfit.Name = "pnlCardTodayProfit";
            pnlCardTodayProfit.Size = new Size(312, 107);
            pnlCardTodayProfit.TabIndex = 1;
            // 
            // panel4
            // 
            panel4.BackColor = Color.Teal;
            panel4.Dock = DockStyle.Top;
            panel4.Location = new Point(0, 0);
            panel4.Margin = new Padding(0);
            panel4.Name = "panel4";
            panel4.Size = new Size(310, 4);
            panel4.TabIndex = 3;
            // 
            // lblDashTodayProfit
            // 
            lblDashTodayProfit.AutoSize = true;
            lblDashTodayProfit.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblDashTodayProfit.Location = new Point(18, 56);
            lblDashTodayProfit.Name = "lblDashTodayProfit";
            lblDashTodayProfit.Size = new Size(77, 41);
            lblDashTodayProfit.TabIndex = 1;
            lblDashTodayProfit.Text = "0.00";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            label2.Location = new Point(18, 10);
            label2.Name = "label2";
            label2.Size = new Size(153, 23);
            label2.TabIndex = 0;
            label2.Text = "Today's Net Profit";
            // 
            // pnlCardTodaySales
            // 
            pnlCardTodaySales.BorderStyle = BorderStyle.FixedSingle;
            pnlCardTodaySales.Controls.Add(panel3);
            pnlCardTodaySales.Controls.Add(lblDashTodaySales);
            pnlCardTodaySales.Controls.Add(lblTodaySalesTitle);
            pnlCardTodaySales.Dock = DockStyle.Fill;
            pnlCardTodaySales.Location = new Point(6, 6);
            pnlCardTodaySales.Margin = new Padding(6);
            pnlCardTodaySales.Name = "pnlCardTodaySales";
            pnlCardTodaySales.Size = new Size(312, 107);
            pnlCardTodaySales.TabIndex = 0;
            // 
            // panel3
            // 
            panel3.BackColor = Color.Teal;
            panel3.Dock = DockStyle.Top;
            panel3.Location = new Point(0, 0);
            panel3.Margin = new Padding(0);
            panel3.Name = "panel3";
            panel3.Size = new Size(310, 4);
            panel3.TabIndex = 2;
            // 
            // lblDashTodaySales
            // 
            lblDashTodaySales.AutoSize = true;
            lblDashTodaySales.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblDashTodaySales.Location = new Point(18, 56);
            lblDashTodaySales.Name = "lblDashTodaySales";
            lblDashTodaySales.Size = new Size(77, 41);
            lblDashTodaySales.TabIndex = 1;
            lblDashTodaySales.Text = "0.00";
            // 
            // lblTodaySalesTitle
            // 
            lblTodaySalesTitle.AutoSize = true;
            lblTodaySalesTitle.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            lblTodaySalesTitle.Location = new Point(18, 10);
            lblTodaySalesTitle.Name = "lblTodaySalesTitle";
            lblTodaySalesTitle.Size = new Size(113, 23);
            lblTodaySalesTitle.TabIndex = 0;
            lblTodaySalesTitle.Text = "Today's Sales";
            // 
            // pnlDashboardMiddle
            // 
            pnlDashboardMiddle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pnlDashboardMiddle.BorderStyle = BorderStyle.FixedSingle;
            pnlDashboardMiddle.Controls.Add(tlpDashboardMiddle);
            pnlDashboardMiddle.Location = new Point(3, 300);
            pnlDashboardMiddle.Margin = new Padding(25, 3, 25, 3);
            pnlDashboardMiddle.Name = "pnlDashboardMiddle";
            pnlDashboardMiddle.Size = new Size(1301, 334);
            pnlDashboardMiddle.TabIndex = 10;
            // 
            // tlpDashboardMiddle
            // 
            tlpDashboardMiddle.ColumnCount = 2;
            tlpDashboardMiddle.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
            tlpDashboardMiddle.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            tlpDashboardMiddle.Controls.Add(pnlStockAttention, 1, 0);
            tlpDashboardMiddle.Controls.Add(pnlRecentSales, 0, 0);
            tlpDashboardMiddle.Dock = DockStyle.Fill;
            tlpDashboardMiddle.Location = new Point(0, 0);
            tlpDashboardMiddle.Name = "tlpDashboardMiddle";
            tlpDashboardMiddle.RowCount = 1;
            tlpDashboardMiddle.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpDashboardMiddle.Size = new Size(1299, 332);
            tlpDashboardMiddle.TabIndex = 0;
            // 
            // pnlStockAttention
            // 
            pnlStockAttention.Controls.Add(dgvStockAttention);
            pnlStockAttention.Controls.Add(lblStockAttentionHeading);
            pnlStockAttention.Dock = DockStyle.Fill;
            pnlStockAttention.Location = new Point(785, 6);
            pnlStockAttention.Margin = new Padding(6);
            pnlStockAttention.Name = "pnlStockAttention";
            pnlStockAttention.Size = new Size(508, 320);
            pnlStockAttention.TabIndex = 6;
            // 
            // dgvStockAttention
            // 
            dgvStockAttention.AllowUserToAddRows = false;
            dgvStockAttention.AllowUserToDeleteRows = false;
            dgvStockAttention.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvStockAttention.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvStockAttention.BackgroundColor = Color.White;
            dgvStockAttention.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvStockAttention.Location = new Point(4, 40);
            dgvStockAttention.MultiSelect = false;
            dgvStockAttention.Name = "dgvStockAttention";
            dgvStockAttention.ReadOnly = true;
            dgvStockAttention.RowHeadersVisible = false;
            dgvStockAttention.RowHeadersWidth = 51;
            dgvStockAttention.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvStockAttention.Size = new Size(501, 277);
            dgvStockAttention.TabIndex = 3;
            // 
            // lblStockAttentionHeading
            // 
            lblStockAttentionHeading.AutoSize = true;
            lblStockAttentionHeading.BackColor = Color.Transparent;
            lblStockAttentionHeading.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            lblStockAttentionHeading.ForeColor = Color.ForestGreen;
            lblStockAttentionHeading.Location = new Point(22, 9);
            lblStockAttentionHeading.Name = "lblStockAttentionHeading";
            lblStockAttentionHeading.Size = new Size(127, 28);
            lblStockAttentionHeading.TabIndex = 2;
            lblStockAttentionHeading.Text = "Stock Alerts";
            // 
            // pnlRecentSales
            // 
            pnlRecentSales.Controls.Add(dgvRecentSales);
            pnlRecentSales.Controls.Add(lblRecentSalesHeading);
            pnlRecentSales.Dock = DockStyle.Fill;
            pnlRecentSales.Location = new Point(6, 6);
            pnlRecentSales.Margin = new Padding(6);
            pnlRecentSales.Name = "pnlRecentSales";
            pnlRecentSales.Size = new Size(767, 320);
            pnlRecentSales.TabIndex = 5;
            // 
            // dgvRecentSales
            // 
            dgvRecentSales.AllowUserToAddRows = false;
            dgvRecentSales.AllowUserToDeleteRows = false;
            dgvRecentSales.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvRecentSales.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvRecentSales.BackgroundColor = Color.White;
            dgvRecentSales.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvRecentSales.Location = new Point(3, 40);
            dgvRecentSales.MultiSelect = false;
            dgvRecentSales.Name = "dgvRecentSales";
            dgvRecentSales.ReadOnly = true;
            dgvRecentSales.RowHeadersVisible = false;
            dgvRecentSales.RowHeadersWidth = 51;
            dgvRecentSales.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvRecentSales.Size = new Size(761, 277);
            dgvRecentSales.TabIndex = 2;
            // 
            // lblRecentSalesHeading
            // 
            lblRecentSalesHeading.AutoSize = true;
            lblRecentSalesHeading.BackColor = Color.Transparent;
            lblRecentSalesHeading.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            lblRecentSalesHeading.ForeColor = Color.Teal;
            lblRecentSalesHeading.Location = new Point(18, 9);
            lblRecentSalesHeading.Name = "lblRecentSalesHeading";
            lblRecentSalesHeading.Size = new Size(131, 28);
            lblRecentSalesHeading.TabIndex = 1;
            lblRecentSalesHeading.Text = "Recent Sales";
            // 
            // pnlDashboardBottom
            // 
            pnlDashboardBottom.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlDashboardBottom.BorderStyle = BorderStyle.FixedSingle;
            pnlDashboardBottom.Controls.Add(tlpDashboardBottom);
            pnlDashboardBottom.Location = new Point(3, 640);
            pnlDashboardBottom.Margin = new Padding(25, 3, 25, 3);
            pnlDashboardBottom.Name = "pnlDashboardBottom";
            pnlDashboardBottom.Size = new Size(1301, 279);
            pnlDashboardBottom.TabIndex = 11;
            // 
            // tlpDashboardBottom
            // 
            tlpDashboardBottom.ColumnCount = 2;
            tlpDashboardBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
            tlpDashboardBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            tlpDashboardBottom.Controls.Add(pnlCurrentMonth, 1, 0);
            tlpDashboardBottom.Controls.Add(pnlPaymentSummary, 0, 0);
            tlpDashboardBottom.Dock = DockStyle.Fill;
            tlpDashboardBottom.Location = new Point(0, 0);
            tlpDashboardBottom.Name = "tlpDashboardBottom";
            tlpDashboardBottom.RowCount = 1;
            tlpDashboardBottom.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpDashboardBottom.Size = new Size(1299, 277);
            tlpDashboardBottom.TabIndex = 0;
            // 
            // pnlCurrentMonth
            // 
            pnlCurrentMonth.Controls.Add(panel11);
            pnlCurrentMonth.Controls.Add(lblDashMonthCreditCollected);
            pnlCurrentMonth.Controls.Add(lblMonthCreditCollectedTitle);
            pnlCurrentMonth.Controls.Add(lblDashOutstandingCredit);
            pnlCurrentMonth.Controls.Add(lblOutstandingCreditTitle);
            pnlCurrentMonth.Controls.Add(panel2);
            pnlCurrentMonth.Controls.Add(lblDashMonthSummaryNetProfit);
            pnlCurrentMonth.Controls.Add(lblDashMonthSummaryExpenses);
            pnlCurrentMonth.Controls.Add(lblDashMonthSummaryCogs);
            pnlCurrentMonth.Controls.Add(lblDashMonthSummarySales);
            pnlCurrentMonth.Controls.Add(label11);
            pnlCurrentMonth.Controls.Add(label10);
            pnlCurrentMonth.Controls.Add(label9);
            pnlCurrentMonth.Controls.Add(label1);
            pnlCurrentMonth.Controls.Add(lblCurrentMonthHeading);
            pnlCurrentMonth.Dock = DockStyle.Fill;
            pnlCurrentMonth.Location = new Point(785, 6);
            pnlCurrentMonth.Margin = new Padding(6);
            pnlCurrentMonth.Name = "pnlCurrentMonth";
            pnlCurrentMonth.Size = new Size(508, 265);
            pnlCurrentMonth.TabIndex = 6;
            // 
            // panel11
            // 
            panel11.BackColor = Color.DimGray;
            panel11.Location = new Point(22, 163);
            panel11.Name = "panel11";
            panel11.Size = new Size(341, 1);
            panel11.TabIndex = 15;
            // 
            // lblDashMonthCreditCollected
            // 
            lblDashMonthCreditCollected.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            lblDashMonthCreditCollected.ForeColor = Color.Teal;
            lblDashMonthCreditCollected.Location = new Point(201, 212);
            lblDashMonthCreditCollected.Name = "lblDashMonthCreditCollected";
            lblDashMonthCreditCollected.Size = new Size(150, 23);
            lblDashMonthCreditCollected.TabIndex = 14;
            lblDashMonthCreditCollected.Text = "0.00";
            lblDashMonthCreditCollected.TextAlign = ContentAlignment.TopRight;
            // 
            // lblMonthCreditCollectedTitle
            // 
            lblMonthCreditCollectedTitle.AutoSize = true;
            lblMonthCreditCollectedTitle.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            lblMonthCreditCollectedTitle.Location = new Point(18, 215);
            lblMonthCreditCollectedTitle.Name = "lblMonthCreditCollectedTitle";
            lblMonthCreditCollectedTitle.Size = new Size(116, 20);
            lblMonthCreditCollectedTitle.TabIndex = 13;
            lblMonthCreditCollectedTitle.Text = "Credit Collected";
            // 
            // lblDashOutstandingCredit
            // 
            lblDashOutstandingCredit.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            lblDashOutstandingCredit.ForeColor = Color.Firebrick;
            lblDashOutstandingCredit.Location = new Point(201, 180);
            lblDashOutstandingCredit.Name = "lblDashOutstandingCredit";
            lblDashOutstandingCredit.Size = new Size(150, 23);
            lblDashOutstandingCredit.TabIndex = 12;
            lblDashOutstandingCredit.Text = "0.00";
            lblDashOutstandingCredit.TextAlign = ContentAlignment.TopRight;
            // 
            // lblOutstandingCreditTitle
            // 
            lblOutstandingCreditTitle.AutoSize = true;
            lblOutstandingCreditTitle.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            lblOutstandingCreditTitle.Location = new Point(18, 183);
            lblOutstandingCreditTitle.Name = "lblOutstandingCreditTitle";
            lblOutstandingCreditTitle.Size = new Size(134, 20);
            lblOutstandingCreditTitle.TabIndex = 11;
            lblOutstandingCreditTitle.Text = "Outstanding Credit";
            // 
            // panel2
            // 
            panel2.BackColor = Color.DimGray;
            panel2.Location = new Point(22, 128);
            panel2.Name = "panel2";
            panel2.Size = new Size(341, 1);
            panel2.TabIndex = 10;
            // 
            // lblDashMonthSummaryNetProfit
            // 
            lblDashMonthSummaryNetProfit.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            lblDashMonthSummaryNetProfit.Location = new Point(201, 130);
            lblDashMonthSummaryNetProfit.Name = "lblDashMonthSummaryNetProfit";
            lblDashMonthSummaryNetProfit.Size = new Size(150, 23);
            lblDashMonthSummaryNetProfit.TabIndex = 8;
            lblDashMonthSummaryNetProfit.Text = "0.00";
            lblDashMonthSummaryNetProfit.TextAlign = ContentAlignment.TopRight;
            // 
            // lblDashMonthSummaryExpenses
            // 
            lblDashMonthSummaryExpenses.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            lblDashMonthSummaryExpenses.Location = new Point(201, 96);
            lblDashMonthSummaryExpenses.Name = "lblDashMonthSummaryExpenses";
            lblDashMonthSummaryExpenses.Size = new Size(150, 23);
            lblDashMonthSummaryExpenses.TabIndex = 7;
            lblDashMonthSummaryExpenses.Text = "0.00";
            lblDashMonthSummaryExpenses.TextAlign = ContentAlignment.TopRight;
            // 
            // lblDashMonthSummaryCogs
            // 
            lblDashMonthSummaryCogs.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            lblDashMonthSummaryCogs.Location = new Point(201, 66);
            lblDashMonthSummaryCogs.Name = "lblDashMonthSummaryCogs";
            lblDashMonthSummaryCogs.Size = new Size(150, 23);
            lblDashMonthSummaryCogs.TabIndex = 6;
            lblDashMonthSummaryCogs.Text = "0.00";
            lblDashMonthSummaryCogs.TextAlign = ContentAlignment.TopRight;
            // 
            // lblDashMonthSummarySales
            // 
            lblDashMonthSummarySales.Font = new Font("Segoe UI", 10.2F, FontStyle.Bold);
            lblDashMonthSummarySales.Location = new Point(201, 39);
            lblDashMonthSummarySales.Name = "lblDashMonthSummarySales";
            lblDashMonthSummarySales.Size = new Size(150, 23);
            lblDashMonthSummarySales.TabIndex = 5;
            lblDashMonthSummarySales.Text = "0.00";
            lblDashMonthSummarySales.TextAlign = ContentAlignment.TopRight;
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new Point(18, 133);
            label11.Name = "label11";
            label11.Size = new Size(81, 20);
            label11.TabIndex = 4;
            label11.Text = "Net Profit  ";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(18, 99);
            label10.Name = "label10";
            label10.Size = new Size(140, 20);
            label10.TabIndex = 3;
            label10.Text = "Operating Expenses";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(18, 69);
            label9.Name = "label9";
            label9.Size = new Size(63, 20);
            label9.TabIndex = 2;
            label9.Text = "COGS    ";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            label1.Location = new Point(18, 41);
            label1.Name = "label1";
            label1.Size = new Size(103, 20);
            label1.TabIndex = 1;
            label1.Text = "Sales Revenue";
            // 
            // lblCurrentMonthHeading
            // 
            lblCurrentMonthHeading.AutoSize = true;
            lblCurrentMonthHeading.BackColor = Color.Transparent;
            lblCurrentMonthHeading.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            lblCurrentMonthHeading.ForeColor = Color.Teal;
            lblCurrentMonthHeading.Location = new Point(18, 7);
            lblCurrentMonthHeading.Name = "lblCurrentMonthHeading";
            lblCurrentMonthHeading.Size = new Size(248, 28);
            lblCurrentMonthHeading.TabIndex = 0;
            lblCurrentMonthHeading.Text = "Current Month Summary";
            // 
            // pnlPaymentSummary
            // 
            pnlPaymentSummary.Controls.Add(dgvDashboardPaymentMethods);
            pnlPaymentSummary.Controls.Add(lblPaymentSummaryHeading);
            pnlPaymentSummary.Dock = DockStyle.Fill;
            pnlPaymentSummary.Location = new Point(6, 6);
            pnlPaymentSummary.Margin = new Padding(6);
            pnlPaymentSummary.Name = "pnlPaymentSummary";
            pnlPaymentSummary.Size = new Size(767, 265);
            pnlPaymentSummary.TabIndex = 5;
            // 
            // dgvDashboardPaymentMethods
            // 
            dgvDashboardPaymentMethods.AllowUserToAddRows = false;
            dgvDashboardPaymentMethods.AllowUserToDeleteRows = false;
            dgvDashboardPaymentMethods.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvDashboardPaymentMethods.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvDashboardPaymentMethods.BackgroundColor = Color.White;
            dgvDashboardPaymentMethods.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvDashboardPaymentMethods.Location = new Point(3, 39);
            dgvDashboardPaymentMethods.MultiSelect = false;
            dgvDashboardPaymentMethods.Name = "dgvDashboardPaymentMethods";
            dgvDashboardPaymentMethods.ReadOnly = true;
            dgvDashboardPaymentMethods.RowHeadersVisible = false;
            dgvDashboardPaymentMethods.RowHeadersWidth = 51;
            dgvDashboardPaymentMethods.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvDashboardPaymentMethods.Size = new Size(761, 223);
            dgvDashboardPaymentMethods.TabIndex = 3;
            // 
            // lblPaymentSummaryHeading
            // 
            lblPaymentSummaryHeading.AutoSize = true;
            lblPaymentSummaryHeading.BackColor = Color.Transparent;
            lblPaymentSummaryHeading.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            lblPaymentSummaryHeading.ForeColor = Color.DodgerBlue;
            lblPaymentSummaryHeading.Location = new Point(18, 6);
            lblPaymentSummaryHeading.Name = "lblPaymentSummaryHeading";
            lblPaymentSummaryHeading.Size = new Size(404, 28);
            lblPaymentSummaryHeading.TabIndex = 0;
            lblPaymentSummaryHeading.Text = "Current Month Sales by Payment Method";
            // 
            // lblDashCurrency
            // 
            lblDashCurrency.AutoSize = true;
            lblDashCurrency.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            lblDashCurrency.ForeColor = Color.DimGray;
            lblDashCurrency.Location = new Point(334, 7);
            lblDashCurrency.Name = "lblDashCurrency";
            lblDashCurrency.Size = new Size(142, 28);
            lblDashCurrency.TabIndex = 12;
            lblDashCurrency.Text = "Currency: KES";
            lblDashCurrency.TextAlign = ContentAlignment.MiddleRight;
            // 
            // DashboardView
            // 
            AutoScaleMode = AutoScaleMode.None;
            AutoSize = true;
            BackColor = Color.White;
            Controls.Add(lblDashCurrency);
            Controls.Add(pnlDashboardBottom);
            Controls.Add(pnlDashboardMiddle);
            Controls.Add(pnlDashboardSummary);
            Controls.Add(lblDashboardHeading);
            Name = "DashboardView";
            Size = new Size(1321, 922);
            pnlDashboardSummary.ResumeLayout(false);
            tlpSummaryCards.ResumeLayout(false);
            pnlCardLowStock.ResumeLayout(false);
            pnlCardLowStock.PerformLayout();
            pnlCardInventoryValue.ResumeLayout(false);
            pnlCardInventoryValue.PerformLayout();
            pnlCardMonthProfit.ResumeLayout(false);
            pnlCardMonthProfit.PerformLayout();
            pnlCardMonthSales.ResumeLayout(false);
            pnlCardMonthSales.PerformLayout();
            pnlCardTodayTransactions.ResumeLayout(false);
            pnlCardTodayTransactions.PerformLayout();
            pnlCardTodayExpenses.ResumeLayout(false);
            pnlCardTodayExpenses.PerformLayout();
            pnlCardTodayProfit.ResumeLayout(false);
            pnlCardTodayProfit.PerformLayout();
            pnlCardTodaySales.ResumeLayout(false);
            pnlCardTodaySales.PerformLayout();
            pnlDashboardMiddle.ResumeLayout(false);
            tlpDashboardMiddle.ResumeLayout(false);
            pnlStockAttention.ResumeLayout(false);
            pnlStockAttention.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvStockAttention).EndInit();
            pnlRecentSales.ResumeLayout(false);
            pnlRecentSales.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvRecentSales).EndInit();
            pnlDashboardBottom.ResumeLayout(false);
            tlpDashboardBottom.ResumeLayout(false);
            pnlCurrentMonth.ResumeLayout(false);
            pnlCurrentMonth.PerformLayout();
            pnlPaymentSummary.ResumeLayout(false);
            pnlPaymentSummary.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvDashboardPaymentMethods).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblDashboardHeading;
        private Panel pnlDashboardSummary;
        private Panel pnlDashboardMiddle;
        private Panel pnlDashboardBottom;
        private TableLayoutPanel tlpSummaryCards;
        private Panel pnlCardTodaySales;
        private Label lblTodaySalesTitle;
        private Panel pnlCardTodayExpenses;
        private Label lblDashTodayExpenses;
        private Label label3;
        private Panel pnlCardTodayProfit;
        private Label lblDashTodayProfit;
        private Label label2;
        private Label lblDashTodaySales;
        private Panel pnlCardLowStock;
        private Label lblDashLowStock;
        private Label label8;
        private Panel pnlCardInventoryValue;
        private Label lblDashInventoryValue;
        private Label label7;
        private Panel pnlCardMonthProfit;
        private Label lblDashMonthProfit;
        private Label label6;
        private Panel pnlCardMonthSales;
        private Label lblDashMonthSales;
        private Label label5;
        private Panel pnlCardTodayTransactions;
        private Label lblDashTodayTransactions;
        private Label label4;
        private TableLayoutPanel tlpDashboardMiddle;
        private Panel pnlStockAttention;
        private Panel pnlRecentSales;
        private Label lblRecentSalesHeading;
        private Label lblStockAttentionHeading;
        private DataGridView dgvRecentSales;
        private DataGridView dgvStockAttention;
        private TableLayoutPanel tlpDashboardBottom;
        private Panel pnlCurrentMonth;
        private Label label9;
        private Label label1;
        private Label lblCurrentMonthHeading;
        private Panel pnlPaymentSummary;
        private DataGridView dgvDashboardPaymentMethods;
        private Label lblPaymentSummaryHeading;
        private Label lblDashMonthSummaryNetProfit;
        private Label lblDashMonthSummaryExpenses;
        private Label lblDashMonthSummaryCogs;
        private Label lblDashMonthSummarySales;
        private Label label11;
        private Label label10;
        private Panel panel2;
        private Panel panel3;
        private Panel panel7;
        private Panel panel6;
        private Panel panel5;
        private Panel panel4;
        private Panel panel10;
        private Panel panel9;
        private Panel panel8;
        private Label lblDashCurrency;
        private Label lblOutstandingCreditTitle;
        private Panel panel11;
        private Label lblDashMonthCreditCollected;
        private Label lblMonthCreditCollectedTitle;
        private Label lblDashOutstandingCredit;
    }
}
