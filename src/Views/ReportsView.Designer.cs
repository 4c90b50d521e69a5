#nullable disable
namespace DalleTra.Views
{
    public partial class ReportsView : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Designer layout only; handlers it wires are defined in the other partial file.
        /// </summary>
        private void InitializeComponent()
        {
            tabReports = new System.Windows.Forms.TabControl();
            tabProfitability = new System.Windows.Forms.TabPage();
            btnViewExpenseSummary = new System.Windows.Forms.Button();
            btnViewProductProfit = new System.Windows.Forms.Button();
            btnViewProfitLoss = new System.Windows.Forms.Button();
            lblProductProfitHeading = new System.Windows.Forms.Label();
            lblExpenseSummaryHeading = new System.Windows.Forms.Label();
            panel5 = new System.Windows.Forms.Panel();
            dgvExpenseSummary = new System.Windows.Forms.DataGridView();
            panel4 = new System.Windows.Forms.Panel();
            dgvProductProfit = new System.Windows.Forms.DataGridView();
            lblProfitLossHeading = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            dtpReportFrom = new System.Windows.Forms.DateTimePicker();
            label7 = new System.Windows.Forms.Label();
            dtpReportTo = new System.Windows.Forms.DateTimePicker();
            btnGenerateReport = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            lblSalesRevenue = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            lblCostOfGoodsSold = new System.Windows.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            label3 = new System.Windows.Forms.Label();
            lblGrossProfit = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            lblOperatingExpenses = new System.Windows.Forms.Label();
            panel2 = new System.Windows.Forms.Panel();
            label5 = new System.Windows.Forms.Label();
            lblNetProfit = new System.Windows.Forms.Label();
            panel3 = new System.Windows.Forms.Panel();
            tabInventoryValuation = new System.Windows.Forms.TabPage();
            btnViewInventoryValuation = new System.Windows.Forms.Button();
            dgvInventoryValuation = new System.Windows.Forms.DataGridView();
            lblInventoryValuationAsAt = new System.Windows.Forms.Label();
            lblInventoryValuationHeading = new System.Windows.Forms.Label();
            tabSalesAnalysis = new System.Windows.Forms.TabPage();
            btnPrintDailySales = new System.Windows.Forms.Button();
            panel7 = new System.Windows.Forms.Panel();
            dgvSalesTransactions = new System.Windows.Forms.DataGridView();
            panel6 = new System.Windows.Forms.Panel();
            dgvSalesByPaymentMethod = new System.Windows.Forms.DataGridView();
            lblAnalysisOutstandingCredit = new System.Windows.Forms.Label();
            label22 = new System.Windows.Forms.Label();
            lblAnalysisLaterCreditPayments = new System.Windows.Forms.Label();
            label21 = new System.Windows.Forms.Label();
            lblAnalysisInitialCreditPayments = new System.Windows.Forms.Label();
            label20 = new System.Windows.Forms.Label();
            lblAnalysisCreditSales = new System.Windows.Forms.Label();
            label19 = new System.Windows.Forms.Label();
            label15 = new System.Windows.Forms.Label();
            lblSalesTransactionsHeading = new System.Windows.Forms.Label();
            lblPaymentMethodHeading = new System.Windows.Forms.Label();
            lblAnalysisSaleCount = new System.Windows.Forms.Label();
            lblAnalysisAverageSale = new System.Windows.Forms.Label();
            lblAnalysisSalesRevenue = new System.Windows.Forms.Label();
            label12 = new System.Windows.Forms.Label();
            label11 = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            btnGenerateSalesAnalysis = new System.Windows.Forms.Button();
            lblSalesAnalysisHeading = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            dtpSalesFrom = new System.Windows.Forms.DateTimePicker();
            label10 = new System.Windows.Forms.Label();
            dtpSalesTo = new System.Windows.Forms.DateTimePicker();
            tabPurchasesAnalysis = new System.Windows.Forms.TabPage();
            btnViewPurchasesAnalysis = new System.Windows.Forms.Button();
            panel9 = new System.Windows.Forms.Panel();
            dgvPurchaseHistory = new System.Windows.Forms.DataGridView();
            panel8 = new System.Windows.Forms.Panel();
            dgvPurchasesByItem = new System.Windows.Forms.DataGridView();
            lblPurchaseHistoryHeading = new System.Windows.Forms.Label();
            lblPurchasesByItemHeading = new System.Windows.Forms.Label();
            lblPurchaseCount = new System.Windows.Forms.Label();
            lblTotalPurchases = new System.Windows.Forms.Label();
            label17 = new System.Windows.Forms.Label();
            label18 = new System.Windows.Forms.Label();
            btnGeneratePurchases = new System.Windows.Forms.Button();
            label13 = new System.Windows.Forms.Label();
            dtpPurchasesFrom = new System.Windows.Forms.DateTimePicker();
            label14 = new System.Windows.Forms.Label();
            dtpPurchasesTo = new System.Windows.Forms.DateTimePicker();
            lblPurchasesHeading = new System.Windows.Forms.Label();
            tabDailyReconciliation = new System.Windows.Forms.TabPage();
            grpNonCashPosition = new System.Windows.Forms.GroupBox();
            lblNonCashSaveStatus = new System.Windows.Forms.Label();
            btnSaveOpeningNonCash = new System.Windows.Forms.Button();
            nudReconciliationOpeningNonCash = new System.Windows.Forms.NumericUpDown();
            label25 = new System.Windows.Forms.Label();
            lblReconciliationExpectedNonCash = new System.Windows.Forms.Label();
            label27 = new System.Windows.Forms.Label();
            lblReconciliationNonCashReceived = new System.Windows.Forms.Label();
            label29 = new System.Windows.Forms.Label();
            lblReconciliationNonCashExpenses = new System.Windows.Forms.Label();
            label31 = new System.Windows.Forms.Label();
            grpCashCountingCalculator = new System.Windows.Forms.GroupBox();
            btnClearCashCount = new System.Windows.Forms.Button();
            pnlCashDifferenceDisplay = new System.Windows.Forms.Panel();
            lblCashDifferenceStatus = new System.Windows.Forms.Label();
            lblCashDifference = new System.Windows.Forms.Label();
            lblCalculatorDifferenceTitle = new System.Windows.Forms.Label();
            pnlExpectedCashDisplay = new System.Windows.Forms.Panel();
            nudActualCashCounted = new System.Windows.Forms.NumericUpDown();
            lblCalculatorActualTitle = new System.Windows.Forms.Label();
            lblCalculatorExpectedAmount = new System.Windows.Forms.Label();
            lblCalculatorExpectedTitle = new System.Windows.Forms.Label();
            grpReconciliationCashPosition = new System.Windows.Forms.GroupBox();
            lblOpeningCashSaveStatus = new System.Windows.Forms.Label();
            btnSaveOpeningCash = new System.Windows.Forms.Button();
            nudReconciliationOpeningCash = new System.Windows.Forms.NumericUpDown();
            lblReconciliationOpeningCashTitle = new System.Windows.Forms.Label();
            lblReconciliationExpectedCash = new System.Windows.Forms.Label();
            lblReconciliationExpectedCashTitle = new System.Windows.Forms.Label();
            lblReconciliationCashReceived = new System.Windows.Forms.Label();
            lblReconciliationCashReceivedTitle = new System.Windows.Forms.Label();
            lblReconciliationCashExpenses = new System.Windows.Forms.Label();
            lblReconciliationCashExpensesTitle = new System.Windows.Forms.Label();
            grpReconciliationCredit = new System.Windows.Forms.GroupBox();
            lblReconciliationNewOutstanding = new System.Windows.Forms.Label();
            lblReconciliationNewOutstandingTitle = new System.Windows.Forms.Label();
            lblReconciliationRepayments = new System.Windows.Forms.Label();
            lblReconciliationRepaymentsTitle = new System.Windows.Forms.Label();
            lblReconciliationNewCreditSales = new System.Windows.Forms.Label();
            lblReconciliationNewCreditSalesTitle = new System.Windows.Forms.Label();
            lblReconciliationInitialCredit = new System.Windows.Forms.Label();
            lblReconciliationInitialCreditTitle = new System.Windows.Forms.Label();
            grpReconciliationReceived = new System.Windows.Forms.GroupBox();
            lblReconciliationTotalReceived = new System.Windows.Forms.Label();
            lblReconciliationTotalReceivedTitle = new System.Windows.Forms.Label();
            lblReconciliationOther = new System.Windows.Forms.Label();
            lblReconciliationOtherTitle = new System.Windows.Forms.Label();
            lblReconciliationBankTransfer = new System.Windows.Forms.Label();
            lblReconciliationBankTransferTitle = new System.Windows.Forms.Label();
            lblReconciliationCard = new System.Windows.Forms.Label();
            lblReconciliationCardTitle = new System.Windows.Forms.Label();
            lblReconciliationCash = new System.Windows.Forms.Label();
            lblReconciliationCashTitle = new System.Windows.Forms.Label();
            lblReconciliationMobileMoney = new System.Windows.Forms.Label();
            lblReconciliationMobileMoneyTitle = new System.Windows.Forms.Label();
            grpReconciliationSales = new System.Windows.Forms.GroupBox();
            lblReconciliationSaleCount = new System.Windows.Forms.Label();
            lblReconciliationSaleCountTitle = new System.Windows.Forms.Label();
            lblReconciliationTotalSales = new System.Windows.Forms.Label();
            lblReconciliationTotalSalesTitle = new System.Windows.Forms.Label();
            btnGenerateReconciliation = new System.Windows.Forms.Button();
            dtpReconciliationDate = new System.Windows.Forms.DateTimePicker();
            label23 = new System.Windows.Forms.Label();
            label16 = new System.Windows.Forms.Label();
            tabReports.SuspendLayout();
            tabProfitability.SuspendLayout();
            panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvExpenseSummary).BeginInit();
            panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvProductProfit).BeginInit();
            tabInventoryValuation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvInventoryValuation).BeginInit();
            tabSalesAnalysis.SuspendLayout();
            panel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvSalesTransactions).BeginInit();
            panel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvSalesByPaymentMethod).BeginInit();
            tabPurchasesAnalysis.SuspendLayout();
            panel9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvPurchaseHistory).BeginInit();
            panel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvPurchasesByItem).BeginInit();
            tabDailyReconciliation.SuspendLayout();
            grpNonCashPosition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudReconciliationOpeningNonCash).BeginInit();
            grpCashCountingCalculator.SuspendLayout();
            pnlCashDifferenceDisplay.SuspendLayout();
            pnlExpectedCashDisplay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudActualCashCounted).BeginInit();
            grpReconciliationCashPosition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudReconciliationOpeningCash).BeginInit();
            grpReconciliationCredit.SuspendLayout();
            grpReconciliationReceived.SuspendLayout();
            grpReconciliationSales.SuspendLayout();
            SuspendLayout();
            // 
            // tabReports
            // 
            tabReports.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tabReports.Controls.Add(tabProfitability);
            tabReports.Controls.Add(tabInventoryValuation);
            tabReports.Controls.Add(tabSalesAnalysis);
            tabReports.Controls.Add(tabPurchasesAnalysis);
            tabReports.Controls.Add(tabDailyReconciliation);
            tabReports.Location = new System.Drawing.Point(10, 10);
            tabReports.Name = "tabReports";
            tabReports.SelectedIndex = 0;
            tabReports.Size = new System.Drawing.Size(1706, 945);
            tabReports.TabIndex = 0;
            // 
            // tabProfitability
            // 
            tabProfitability.Controls.Add(btnViewExpenseSummary);
            tabProfitability.Controls.Add(btnViewProductProfit);
            tabProfitability.Controls.Add(btnViewProfitLoss);
            tabProfitability.Controls.Add(lblProductProfitHeading);
            tabProfitability.Controls.Add(lblExpenseSummaryHeading);
            tabProfitability.Controls.Add(panel5);
            tabProfitability.Controls.Add(panel4);
            tabProfitability.Controls.Add(lblProfitLossHeading);
            tabProfitability.Controls.Add(label6);
            tabProfitability.Controls.Add(dtpReportFrom);
            tabProfitability.Controls.Add(label7);
            tabProfitability.Controls.Add(dtpReportTo);
            tabProfitability.Controls.Add(btnGenerateReport);
            tabProfitability.Controls.Add(label1);
            tabProfitability.Controls.Add(lblSalesRevenue);
            tabProfitability.Controls.Add(label2);
            tabProfitability.Controls.Add(lblCostOfGoodsSold);
            tabProfitability.Controls.Add(panel1);
            tabProfitability.Controls.Add(label3);
            tabProfitability.Controls.Add(lblGrossProfit);
            tabProfitability.Controls.Add(label4);
            tabProfitability.Controls.Add(lblOperatingExpenses);
            tabProfitability.Controls.Add(panel2);
            tabProfitability.Controls.Add(label5);
            tabProfitability.Controls.Add(lblNetProfit);
            tabProfitability.Controls.Add(panel3);
            tabProfitability.Cursor = System.Windows.Forms.Cursors.Hand;
            tabProfitability.Location = new System.Drawing.Point(4, 29);
            tabProfitability.Name = "tabProfitability";
            tabProfitability.Padding = new System.Windows.Forms.Padding(3);
            tabProfitability.Size = new System.Drawing.Size(1698, 912);
            tabProfitability.TabIndex = 0;
            tabProfitability.Text = "Profitability";
            tabProfitability.UseVisualStyleBackColor = true;
            // 
            // btnViewExpenseSummary
            // 
            btnViewExpenseSummary.BackColor = System.Drawing.Color.DarkOrange;
            btnViewExpenseSummary.Cursor = System.Windows.Forms.Cursors.Hand;
            btnViewExpenseSummary.FlatAppearance.BorderSize = 0;
            btnViewExpenseSummary.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnViewExpenseSummary.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnViewExpenseSummary.ForeColor = System.Drawing.Color.White;
            btnViewExpenseSummary.Location = new System.Drawing.Point(677, 115);
            btnViewExpenseSummary.Name = "btnViewExpenseSummary";
            btnViewExpenseSummary.Size = new System.Drawing.Size(234, 32);
            btnViewExpenseSummary.TabIndex = 30;
            btnViewExpenseSummary.Text = "Expense Summary Report";
            btnViewExpenseSummary.UseVisualStyleBackColor = false;
            btnViewExpenseSummary.Click += BtnViewExpenseSummary_Click;
            // 
            // btnViewProductProfit
            // 
            btnViewProductProfit.BackColor = System.Drawing.Color.RoyalBlue;
            btnViewProductProfit.Cursor = System.Windows.Forms.Cursors.Hand;
            btnViewProductProfit.FlatAppearance.BorderSize = 0;
            btnViewProductProfit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnViewProductProfit.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnViewProductProfit.ForeColor = System.Drawing.Color.White;
            btnViewProductProfit.Location = new System.Drawing.Point(432, 115);
            btnViewProductProfit.Name = "btnViewProductProfit";
            btnViewProductProfit.Size = new System.Drawing.Size(234, 32);
            btnViewProductProfit.TabIndex = 29;
            btnViewProductProfit.Text = "Product Gross Profit Report";
            btnViewProductProfit.UseVisualStyleBackColor = false;
            btnViewProductProfit.Click += BtnViewProductProfit_Click;
            // 
            // btnViewProfitLoss
            // 
            btnViewProfitLoss.BackColor = System.Drawing.Color.MidnightBlue;
            btnViewProfitLoss.Cursor = System.Windows.Forms.Cursors.Hand;
            btnViewProfitLoss.FlatAppearance.BorderSize = 0;
            btnViewProfitLoss.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnViewProfitLoss.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnViewProfitLoss.ForeColor = System.Drawing.Color.White;
            btnViewProfitLoss.Location = new System.Drawing.Point(271, 115);
            btnViewProfitLoss.Name = "btnViewProfitLoss";
            btnViewProfitLoss.Size = new System.Drawing.Size(150, 32);
            btnViewProfitLoss.TabIndex = 28;
            btnViewProfitLoss.Text = "View P&L Report";
            btnViewProfitLoss.UseVisualStyleBackColor = false;
            btnViewProfitLoss.Click += BtnViewProfitLoss_Click;
            // 
            // lblProductProfitHeading
            // 
            lblProductProfitHeading.AutoSize = true;
            lblProductProfitHeading.Font = new System.Drawing.Font("Segoe UI", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblProductProfitHeading.Location = new System.Drawing.Point(20, 388);
            lblProductProfitHeading.Name = "lblProductProfitHeading";
            lblProductProfitHeading.Size = new System.Drawing.Size(264, 31);
            lblProductProfitHeading.TabIndex = 24;
            lblProductProfitHeading.Text = "Gross Profit by Product";
            // 
            // lblExpenseSummaryHeading
            // 
            lblExpenseSummaryHeading.AutoSize = true;
            lblExpenseSummaryHeading.Font = new System.Drawing.Font("Segoe UI", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblExpenseSummaryHeading.Location = new System.Drawing.Point(20, 640);
            lblExpenseSummaryHeading.Name = "lblExpenseSummaryHeading";
            lblExpenseSummaryHeading.Size = new System.Drawing.Size(246, 31);
            lblExpenseSummaryHeading.TabIndex = 26;
            lblExpenseSummaryHeading.Text = "Expenses by Category";
            // 
            // panel5
            // 
            panel5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            panel5.Controls.Add(dgvExpenseSummary);
            panel5.Location = new System.Drawing.Point(20, 677);
            panel5.Margin = new System.Windows.Forms.Padding(6);
            panel5.Name = "panel5";
            panel5.Size = new System.Drawing.Size(1410, 226);
            panel5.TabIndex = 27;
            // 
            // dgvExpenseSummary
            // 
            dgvExpenseSummary.AllowUserToAddRows = false;
            dgvExpenseSummary.AllowUserToDeleteRows = false;
            dgvExpenseSummary.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgvExpenseSummary.BackgroundColor = System.Drawing.Color.White;
            dgvExpenseSummary.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvExpenseSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            dgvExpenseSummary.Location = new System.Drawing.Point(0, 0);
            dgvExpenseSummary.MultiSelect = false;
            dgvExpenseSummary.Name = "dgvExpenseSummary";
            dgvExpenseSummary.ReadOnly = true;
            dgvExpenseSummary.RowHeadersVisible = false;
            dgvExpenseSummary.RowHeadersWidth = 51;
            dgvExpenseSummary.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgvExpenseSummary.Size = new System.Drawing.Size(1410, 226);
            dgvExpenseSummary.TabIndex = 27;
            // 
            // panel4
            // 
            panel4.Controls.Add(dgvProductProfit);
            panel4.Location = new System.Drawing.Point(20, 425);
            panel4.Margin = new System.Windows.Forms.Padding(6);
            panel4.Name = "panel4";
            panel4.Size = new System.Drawing.Size(1410, 206);
            panel4.TabIndex = 26;
            // 
            // dgvProductProfit
            // 
            dgvProductProfit.AllowUserToAddRows = false;
            dgvProductProfit.AllowUserToDeleteRows = false;
            dgvProductProfit.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgvProductProfit.BackgroundColor = System.Drawing.Color.White;
            dgvProductProfit.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvProductProfit.Dock = System.Windows.Forms.DockStyle.Fill;
            dgvProductProfit.Location = new System.Drawing.Point(0, 0);
            dgvProductProfit.MultiSelect = false;
            dgvProductProfit.Name = "dgvProductProfit";
            dgvProductProfit.ReadOnly = true;
            dgvProductProfit.RowHeadersVisible = false;
            dgvProductProfit.RowHeadersWidth = 51;
            dgvProductProfit.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgvProductProfit.Size = new System.Drawing.Size(1410, 206);
            dgvProductProfit.TabIndex = 25;
            // 
            // lblProfitLossHeading
            // 
            lblProfitLossHeading.AutoSize = true;
            lblProfitLossHeading.Font = new System.Drawing.Font("Segoe UI", 16.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblProfitLossHeading.Location = new System.Drawing.Point(6, 6);
            lblProfitLossHeading.Name = "lblProfitLossHeading";
            lblProfitLossHeading.Size = new System.Drawing.Size(187, 38);
            lblProfitLossHeading.TabIndex = 1;
            lblProfitLossHeading.Text = "Profit && Loss";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(20, 70);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(43, 20);
            label6.TabIndex = 2;
            label6.Text = "From";
            // 
            // dtpReportFrom
            // 
            dtpReportFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            dtpReportFrom.Location = new System.Drawing.Point(65, 65);
            dtpReportFrom.Name = "dtpReportFrom";
            dtpReportFrom.Size = new System.Drawing.Size(142, 27);
            dtpReportFrom.TabIndex = 3;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(225, 70);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(25, 20);
            label7.TabIndex = 4;
            label7.Text = "To";
            // 
            // dtpReportTo
            // 
            dtpReportTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            dtpReportTo.Location = new System.Drawing.Point(271, 65);
            dtpReportTo.Name = "dtpReportTo";
            dtpReportTo.Size = new System.Drawing.Size(150, 27);
            dtpReportTo.TabIndex = 5;
            // 
            // btnGenerateReport
            // 
            btnGenerateReport.BackColor = System.Drawing.Color.DarkSlateGray;
            btnGenerateReport.Cursor = System.Windows.Forms.Cursors.Hand;
            btnGenerateReport.FlatAppearance.BorderSize = 0;
            btnGenerateReport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnGenerateReport.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnGenerateReport.ForeColor = System.Drawing.Color.White;
            btnGenerateReport.Location = new System.Drawing.Point(65, 115);
            btnGenerateReport.Name = "btnGenerateReport";
            btnGenerateReport.Size = new System.Drawing.Size(142, 32);
            btnGenerateReport.TabIndex = 6;
            btnGenerateReport.Text = "Generate";
            btnGenerateReport.UseVisualStyleBackColor = false;
            btnGenerateReport.Click += btnGenerateReport_Click;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(20, 171);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(103, 20);
            label1.TabIndex = 7;
            label1.Text = "Sales Revenue";
            // 
            // lblSalesRevenue
            // 
            lblSalesRevenue.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblSalesRevenue.Location = new System.Drawing.Point(270, 166);
            lblSalesRevenue.Name = "lblSalesRevenue";
            lblSalesRevenue.Size = new System.Drawing.Size(150, 25);
            lblSalesRevenue.TabIndex = 8;
            lblSalesRevenue.Text = "0.00";
            lblSalesRevenue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(20, 206);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(137, 20);
            label2.TabIndex = 9;
            label2.Text = "Cost of Goods Sold";
            // 
            // lblCostOfGoodsSold
            // 
            lblCostOfGoodsSold.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblCostOfGoodsSold.Location = new System.Drawing.Point(270, 201);
            lblCostOfGoodsSold.Name = "lblCostOfGoodsSold";
            lblCostOfGoodsSold.Size = new System.Drawing.Size(150, 25);
            lblCostOfGoodsSold.TabIndex = 10;
            lblCostOfGoodsSold.Text = "0.00";
            lblCostOfGoodsSold.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.DimGray;
            panel1.Location = new System.Drawing.Point(20, 233);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(405, 1);
            panel1.TabIndex = 11;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(20, 245);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(85, 20);
            label3.TabIndex = 12;
            label3.Text = "Gross Profit";
            // 
            // lblGrossProfit
            // 
            lblGrossProfit.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold);
            lblGrossProfit.Location = new System.Drawing.Point(270, 240);
            lblGrossProfit.Name = "lblGrossProfit";
            lblGrossProfit.Size = new System.Drawing.Size(150, 25);
            lblGrossProfit.TabIndex = 13;
            lblGrossProfit.Text = "0.00";
            lblGrossProfit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(20, 279);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(140, 20);
            label4.TabIndex = 14;
            label4.Text = "Operating Expenses";
            // 
            // lblOperatingExpenses
            // 
            lblOperatingExpenses.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblOperatingExpenses.Location = new System.Drawing.Point(270, 274);
            lblOperatingExpenses.Name = "lblOperatingExpenses";
            lblOperatingExpenses.Size = new System.Drawing.Size(150, 25);
            lblOperatingExpenses.TabIndex = 15;
            lblOperatingExpenses.Text = "0.00";
            lblOperatingExpenses.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel2
            // 
            panel2.BackColor = System.Drawing.Color.DimGray;
            panel2.Location = new System.Drawing.Point(20, 319);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(405, 1);
            panel2.TabIndex = 16;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(20, 345);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(73, 20);
            label5.TabIndex = 17;
            label5.Text = "Net Profit";
            // 
            // lblNetProfit
            // 
            lblNetProfit.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold);
            lblNetProfit.Location = new System.Drawing.Point(270, 329);
            lblNetProfit.Name = "lblNetProfit";
            lblNetProfit.Size = new System.Drawing.Size(150, 25);
            lblNetProfit.TabIndex = 18;
            lblNetProfit.Text = "0.00";
            lblNetProfit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel3
            // 
            panel3.BackColor = System.Drawing.Color.DimGray;
            panel3.Location = new System.Drawing.Point(20, 369);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(405, 1);
            panel3.TabIndex = 19;
            // 
            // tabInventoryValuation
            // 
            tabInventoryValuation.Controls.Add(btnViewInventoryValuation);
            tabInventoryValuation.Controls.Add(dgvInventoryValuation);
            tabInventoryValuation.Controls.Add(lblInventoryValuationAsAt);
            tabInventoryValuation.Controls.Add(lblInventoryValuationHeading);
            tabInventoryValuation.Location = new System.Drawing.Point(4, 29);
            tabInventoryValuation.Name = "tabInventoryValuation";
            tabInventoryValuation.Padding = new System.Windows.Forms.Padding(3);
            tabInventoryValuation.Size = new System.Drawing.Size(1698, 912);
            tabInventoryValuation.TabIndex = 1;
            tabInventoryValuation.Text = "Inventory Valuation";
            tabInventoryValuation.UseVisualStyleBackColor = true;
            // 
            // btnViewInventoryValuation
            // 
            btnViewInventoryValuation.BackColor = System.Drawing.Color.RoyalBlue;
            btnViewInventoryValuation.Cursor = System.Windows.Forms.Cursors.Hand;
            btnViewInventoryValuation.FlatAppearance.BorderSize = 0;
            btnViewInventoryValuation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnViewInventoryValuation.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnViewInventoryValuation.ForeColor = System.Drawing.Color.White;
            btnViewInventoryValuation.Location = new System.Drawing.Point(383, 65);
            btnViewInventoryValuation.Name = "btnViewInventoryValuation";
            btnViewInventoryValuation.Size = new System.Drawing.Size(149, 32);
            btnViewInventoryValuation.TabIndex = 30;
            btnViewInventoryValuation.Text = "View Report";
            btnViewInventoryValuation.UseVisualStyleBackColor = false;
            btnViewInventoryValuation.Click += BtnViewInventoryValuation_Click;
            // 
            // dgvInventoryValuation
            // 
            dgvInventoryValuation.AllowUserToAddRows = false;
            dgvInventoryValuation.AllowUserToDeleteRows = false;
            dgvInventoryValuation.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            dgvInventoryValuation.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgvInventoryValuation.BackgroundColor = System.Drawing.Color.White;
            dgvInventoryValuation.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvInventoryValuation.Location = new System.Drawing.Point(3, 112);
            dgvInventoryValuation.MultiSelect = false;
            dgvInventoryValuation.Name = "dgvInventoryValuation";
            dgvInventoryValuation.ReadOnly = true;
            dgvInventoryValuation.RowHeadersVisible = false;
            dgvInventoryValuation.RowHeadersWidth = 51;
            dgvInventoryValuation.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgvInventoryValuation.Size = new System.Drawing.Size(1480, 797);
            dgvInventoryValuation.TabIndex = 4;
            // 
            // lblInventoryValuationAsAt
            // 
            lblInventoryValuationAsAt.AutoSize = true;
            lblInventoryValuationAsAt.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblInventoryValuationAsAt.Location = new System.Drawing.Point(6, 72);
            lblInventoryValuationAsAt.Name = "lblInventoryValuationAsAt";
            lblInventoryValuationAsAt.Size = new System.Drawing.Size(210, 23);
            lblInventoryValuationAsAt.TabIndex = 3;
            lblInventoryValuationAsAt.Text = "Current inventory position";
            // 
            // lblInventoryValuationHeading
            // 
            lblInventoryValuationHeading.AutoSize = true;
            lblInventoryValuationHeading.Font = new System.Drawing.Font("Segoe UI", 16.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblInventoryValuationHeading.Location = new System.Drawing.Point(3, 10);
            lblInventoryValuationHeading.Name = "lblInventoryValuationHeading";
            lblInventoryValuationHeading.Size = new System.Drawing.Size(278, 38);
            lblInventoryValuationHeading.TabIndex = 2;
            lblInventoryValuationHeading.Text = "Inventory Valuation";
            // 
            // tabSalesAnalysis
            // 
            tabSalesAnalysis.Controls.Add(btnPrintDailySales);
            tabSalesAnalysis.Controls.Add(panel7);
            tabSalesAnalysis.Controls.Add(panel6);
            tabSalesAnalysis.Controls.Add(lblAnalysisOutstandingCredit);
            tabSalesAnalysis.Controls.Add(label22);
            tabSalesAnalysis.Controls.Add(lblAnalysisLaterCreditPayments);
            tabSalesAnalysis.Controls.Add(label21);
            tabSalesAnalysis.Controls.Add(lblAnalysisInitialCreditPayments);
            tabSalesAnalysis.Controls.Add(label20);
            tabSalesAnalysis.Controls.Add(lblAnalysisCreditSales);
            tabSalesAnalysis.Controls.Add(label19);
            tabSalesAnalysis.Controls.Add(label15);
            tabSalesAnalysis.Controls.Add(lblSalesTransactionsHeading);
            tabSalesAnalysis.Controls.Add(lblPaymentMethodHeading);
            tabSalesAnalysis.Controls.Add(lblAnalysisSaleCount);
            tabSalesAnalysis.Controls.Add(lblAnalysisAverageSale);
            tabSalesAnalysis.Controls.Add(lblAnalysisSalesRevenue);
            tabSalesAnalysis.Controls.Add(label12);
            tabSalesAnalysis.Controls.Add(label11);
            tabSalesAnalysis.Controls.Add(label8);
            tabSalesAnalysis.Controls.Add(btnGenerateSalesAnalysis);
            tabSalesAnalysis.Controls.Add(lblSalesAnalysisHeading);
            tabSalesAnalysis.Controls.Add(label9);
            tabSalesAnalysis.Controls.Add(dtpSalesFrom);
            tabSalesAnalysis.Controls.Add(label10);
            tabSalesAnalysis.Controls.Add(dtpSalesTo);
            tabSalesAnalysis.Location = new System.Drawing.Point(4, 29);
            tabSalesAnalysis.Name = "tabSalesAnalysis";
            tabSalesAnalysis.Size = new System.Drawing.Size(1698, 912);
            tabSalesAnalysis.TabIndex = 0;
            tabSalesAnalysis.Text = "Sales Analysis";
            tabSalesAnalysis.UseVisualStyleBackColor = true;
            // 
            // btnPrintDailySales
            // 
            btnPrintDailySales.BackColor = System.Drawing.Color.MidnightBlue;
            btnPrintDailySales.Cursor = System.Windows.Forms.Cursors.Hand;
            btnPrintDailySales.FlatAppearance.BorderSize = 0;
            btnPrintDailySales.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnPrintDailySales.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnPrintDailySales.ForeColor = System.Drawing.Color.White;
            btnPrintDailySales.Location = new System.Drawing.Point(241, 119);
            btnPrintDailySales.Name = "btnPrintDailySales";
            btnPrintDailySales.Size = new System.Drawing.Size(138, 32);
            btnPrintDailySales.TabIndex = 32;
            btnPrintDailySales.Text = "Print Daily Sales";
            btnPrintDailySales.UseVisualStyleBackColor = false;
            // 
            // panel7
            // 
            panel7.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            panel7.Controls.Add(dgvSalesTransactions);
            panel7.Location = new System.Drawing.Point(6, 669);
            panel7.Name = "panel7";
            panel7.Size = new System.Drawing.Size(1268, 240);
            panel7.TabIndex = 31;
            // 
            // dgvSalesTransactions
            // 
            dgvSalesTransactions.AllowUserToAddRows = false;
            dgvSalesTransactions.AllowUserToDeleteRows = false;
            dgvSalesTransactions.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgvSalesTransactions.BackgroundColor = System.Drawing.Color.White;
            dgvSalesTransactions.ColumnHeadersHeight = 29;
            dgvSalesTransactions.Dock = System.Windows.Forms.DockStyle.Fill;
            dgvSalesTransactions.Location = new System.Drawing.Point(0, 0);
            dgvSalesTransactions.MultiSelect = false;
            dgvSalesTransactions.Name = "dgvSalesTransactions";
            dgvSalesTransactions.ReadOnly = true;
            dgvSalesTransactions.RowHeadersVisible = false;
            dgvSalesTransactions.RowHeadersWidth = 51;
            dgvSalesTransactions.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgvSalesTransactions.Size = new System.Drawing.Size(1268, 240);
            dgvSalesTransactions.TabIndex = 1;
            // 
            // panel6
            // 
            panel6.Controls.Add(dgvSalesByPaymentMethod);
            panel6.Location = new System.Drawing.Point(6, 377);
            panel6.Margin = new System.Windows.Forms.Padding(6);
            panel6.Name = "panel6";
            panel6.Size = new System.Drawing.Size(1268, 252);
            panel6.TabIndex = 30;
            // 
            // dgvSalesByPaymentMethod
            // 
            dgvSalesByPaymentMethod.AllowUserToAddRows = false;
            dgvSalesByPaymentMethod.AllowUserToDeleteRows = false;
            dgvSalesByPaymentMethod.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgvSalesByPaymentMethod.BackgroundColor = System.Drawing.Color.White;
            dgvSalesByPaymentMethod.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvSalesByPaymentMethod.Dock = System.Windows.Forms.DockStyle.Fill;
            dgvSalesByPaymentMethod.Location = new System.Drawing.Point(0, 0);
            dgvSalesByPaymentMethod.MultiSelect = false;
            dgvSalesByPaymentMethod.Name = "dgvSalesByPaymentMethod";
            dgvSalesByPaymentMethod.ReadOnly = true;
            dgvSalesByPaymentMethod.RowHeadersVisible = false;
            dgvSalesByPaymentMethod.RowHeadersWidth = 51;
            dgvSalesByPaymentMethod.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgvSalesByPaymentMethod.Size = new System.Drawing.Size(1268, 252);
            dgvSalesByPaymentMethod.TabIndex = 20;
            // 
            // lblAnalysisOutstandingCredit
            // 
            lblAnalysisOutstandingCredit.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblAnalysisOutstandingCredit.Location = new System.Drawing.Point(804, 287);
            lblAnalysisOutstandingCredit.Name = "lblAnalysisOutstandingCredit";
            lblAnalysisOutstandingCredit.Size = new System.Drawing.Size(150, 25);
            lblAnalysisOutstandingCredit.TabIndex = 29;
            lblAnalysisOutstandingCredit.Text = "0.00";
            lblAnalysisOutstandingCredit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label22
            // 
            label22.AutoSize = true;
            label22.Location = new System.Drawing.Point(569, 291);
            label22.Name = "label22";
            label22.Size = new System.Drawing.Size(134, 20);
            label22.TabIndex = 28;
            label22.Text = "Outstanding Credit";
            // 
            // lblAnalysisLaterCreditPayments
            // 
            lblAnalysisLaterCreditPayments.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblAnalysisLaterCreditPayments.Location = new System.Drawing.Point(804, 245);
            lblAnalysisLaterCreditPayments.Name = "lblAnalysisLaterCreditPayments";
            lblAnalysisLaterCreditPayments.Size = new System.Drawing.Size(150, 25);
            lblAnalysisLaterCreditPayments.TabIndex = 27;
            lblAnalysisLaterCreditPayments.Text = "0.00";
            lblAnalysisLaterCreditPayments.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label21
            // 
            label21.AutoSize = true;
            label21.Location = new System.Drawing.Point(569, 249);
            label21.Name = "label21";
            label21.Size = new System.Drawing.Size(152, 20);
            label21.TabIndex = 26;
            label21.Text = "Later Credit Payments";
            // 
            // lblAnalysisInitialCreditPayments
            // 
            lblAnalysisInitialCreditPayments.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblAnalysisInitialCreditPayments.Location = new System.Drawing.Point(804, 201);
            lblAnalysisInitialCreditPayments.Name = "lblAnalysisInitialCreditPayments";
            lblAnalysisInitialCreditPayments.Size = new System.Drawing.Size(150, 25);
            lblAnalysisInitialCreditPayments.TabIndex = 25;
            lblAnalysisInitialCreditPayments.Text = "0.00";
            lblAnalysisInitialCreditPayments.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label20
            // 
            label20.AutoSize = true;
            label20.Location = new System.Drawing.Point(569, 205);
            label20.Name = "label20";
            label20.Size = new System.Drawing.Size(156, 20);
            label20.TabIndex = 24;
            label20.Text = "Initial Credit Payments";
            // 
            // lblAnalysisCreditSales
            // 
            lblAnalysisCreditSales.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblAnalysisCreditSales.Location = new System.Drawing.Point(804, 159);
            lblAnalysisCreditSales.Name = "lblAnalysisCreditSales";
            lblAnalysisCreditSales.Size = new System.Drawing.Size(150, 25);
            lblAnalysisCreditSales.TabIndex = 23;
            lblAnalysisCreditSales.Text = "0.00";
            lblAnalysisCreditSales.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label19
            // 
            label19.AutoSize = true;
            label19.Location = new System.Drawing.Point(569, 163);
            label19.Name = "label19";
            label19.Size = new System.Drawing.Size(87, 20);
            label19.TabIndex = 22;
            label19.Text = "Credit Sales";
            // 
            // label15
            // 
            label15.AutoSize = true;
            label15.Font = new System.Drawing.Font("Segoe UI", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label15.Location = new System.Drawing.Point(569, 116);
            label15.Name = "label15";
            label15.Size = new System.Drawing.Size(248, 31);
            label15.TabIndex = 21;
            label15.Text = "Credit Sales Summary";
            // 
            // lblSalesTransactionsHeading
            // 
            lblSalesTransactionsHeading.AutoSize = true;
            lblSalesTransactionsHeading.Font = new System.Drawing.Font("Segoe UI", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblSalesTransactionsHeading.Location = new System.Drawing.Point(6, 635);
            lblSalesTransactionsHeading.Name = "lblSalesTransactionsHeading";
            lblSalesTransactionsHeading.Size = new System.Drawing.Size(207, 31);
            lblSalesTransactionsHeading.TabIndex = 20;
            lblSalesTransactionsHeading.Text = "Sales Transactions";
            // 
            // lblPaymentMethodHeading
            // 
            lblPaymentMethodHeading.AutoSize = true;
            lblPaymentMethodHeading.Font = new System.Drawing.Font("Segoe UI", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblPaymentMethodHeading.Location = new System.Drawing.Point(6, 340);
            lblPaymentMethodHeading.Name = "lblPaymentMethodHeading";
            lblPaymentMethodHeading.Size = new System.Drawing.Size(290, 31);
            lblPaymentMethodHeading.TabIndex = 18;
            lblPaymentMethodHeading.Text = "Sales by Payment Method";
            // 
            // lblAnalysisSaleCount
            // 
            lblAnalysisSaleCount.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblAnalysisSaleCount.Location = new System.Drawing.Point(238, 241);
            lblAnalysisSaleCount.Name = "lblAnalysisSaleCount";
            lblAnalysisSaleCount.Size = new System.Drawing.Size(150, 25);
            lblAnalysisSaleCount.TabIndex = 17;
            lblAnalysisSaleCount.Text = "0";
            lblAnalysisSaleCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblAnalysisAverageSale
            // 
            lblAnalysisAverageSale.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblAnalysisAverageSale.Location = new System.Drawing.Point(238, 286);
            lblAnalysisAverageSale.Name = "lblAnalysisAverageSale";
            lblAnalysisAverageSale.Size = new System.Drawing.Size(150, 25);
            lblAnalysisAverageSale.TabIndex = 16;
            lblAnalysisAverageSale.Text = "0.00";
            lblAnalysisAverageSale.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblAnalysisSalesRevenue
            // 
            lblAnalysisSalesRevenue.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblAnalysisSalesRevenue.Location = new System.Drawing.Point(238, 195);
            lblAnalysisSalesRevenue.Name = "lblAnalysisSalesRevenue";
            lblAnalysisSalesRevenue.Size = new System.Drawing.Size(150, 25);
            lblAnalysisSalesRevenue.TabIndex = 15;
            lblAnalysisSalesRevenue.Text = "0.00";
            lblAnalysisSalesRevenue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Location = new System.Drawing.Point(6, 291);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(100, 20);
            label12.TabIndex = 14;
            label12.Text = "Average Sale ";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(3, 246);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(119, 20);
            label11.TabIndex = 13;
            label11.Text = "Number of Sales";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(3, 199);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(103, 20);
            label8.TabIndex = 12;
            label8.Text = "Sales Revenue";
            // 
            // btnGenerateSalesAnalysis
            // 
            btnGenerateSalesAnalysis.BackColor = System.Drawing.Color.DarkSlateGray;
            btnGenerateSalesAnalysis.Cursor = System.Windows.Forms.Cursors.Hand;
            btnGenerateSalesAnalysis.FlatAppearance.BorderSize = 0;
            btnGenerateSalesAnalysis.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnGenerateSalesAnalysis.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnGenerateSalesAnalysis.ForeColor = System.Drawing.Color.White;
            btnGenerateSalesAnalysis.Location = new System.Drawing.Point(51, 119);
            btnGenerateSalesAnalysis.Name = "btnGenerateSalesAnalysis";
            btnGenerateSalesAnalysis.Size = new System.Drawing.Size(138, 32);
            btnGenerateSalesAnalysis.TabIndex = 11;
            btnGenerateSalesAnalysis.Text = "Generate";
            btnGenerateSalesAnalysis.UseVisualStyleBackColor = false;
            btnGenerateSalesAnalysis.Click += btnGenerateSalesAnalysis_Click;
            // 
            // lblSalesAnalysisHeading
            // 
            lblSalesAnalysisHeading.AutoSize = true;
            lblSalesAnalysisHeading.Font = new System.Drawing.Font("Segoe UI", 16.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblSalesAnalysisHeading.Location = new System.Drawing.Point(3, 5);
            lblSalesAnalysisHeading.Name = "lblSalesAnalysisHeading";
            lblSalesAnalysisHeading.Size = new System.Drawing.Size(198, 38);
            lblSalesAnalysisHeading.TabIndex = 6;
            lblSalesAnalysisHeading.Text = "Sales Analysis";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(6, 69);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(43, 20);
            label9.TabIndex = 7;
            label9.Text = "From";
            // 
            // dtpSalesFrom
            // 
            dtpSalesFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            dtpSalesFrom.Location = new System.Drawing.Point(51, 64);
            dtpSalesFrom.Name = "dtpSalesFrom";
            dtpSalesFrom.Size = new System.Drawing.Size(138, 27);
            dtpSalesFrom.TabIndex = 8;
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(211, 69);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(25, 20);
            label10.TabIndex = 9;
            label10.Text = "To";
            // 
            // dtpSalesTo
            // 
            dtpSalesTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            dtpSalesTo.Location = new System.Drawing.Point(241, 64);
            dtpSalesTo.Name = "dtpSalesTo";
            dtpSalesTo.Size = new System.Drawing.Size(138, 27);
            dtpSalesTo.TabIndex = 10;
            // 
            // tabPurchasesAnalysis
            // 
            tabPurchasesAnalysis.Controls.Add(btnViewPurchasesAnalysis);
            tabPurchasesAnalysis.Controls.Add(panel9);
            tabPurchasesAnalysis.Controls.Add(panel8);
            tabPurchasesAnalysis.Controls.Add(lblPurchaseHistoryHeading);
            tabPurchasesAnalysis.Controls.Add(lblPurchasesByItemHeading);
            tabPurchasesAnalysis.Controls.Add(lblPurchaseCount);
            tabPurchasesAnalysis.Controls.Add(lblTotalPurchases);
            tabPurchasesAnalysis.Controls.Add(label17);
            tabPurchasesAnalysis.Controls.Add(label18);
            tabPurchasesAnalysis.Controls.Add(btnGeneratePurchases);
            tabPurchasesAnalysis.Controls.Add(label13);
            tabPurchasesAnalysis.Controls.Add(dtpPurchasesFrom);
            tabPurchasesAnalysis.Controls.Add(label14);
            tabPurchasesAnalysis.Controls.Add(dtpPurchasesTo);
            tabPurchasesAnalysis.Controls.Add(lblPurchasesHeading);
            tabPurchasesAnalysis.Location = new System.Drawing.Point(4, 29);
            tabPurchasesAnalysis.Name = "tabPurchasesAnalysis";
            tabPurchasesAnalysis.Padding = new System.Windows.Forms.Padding(3);
            tabPurchasesAnalysis.Size = new System.Drawing.Size(1698, 912);
            tabPurchasesAnalysis.TabIndex = 2;
            tabPurchasesAnalysis.Text = "Purchases";
            tabPurchasesAnalysis.UseVisualStyleBackColor = true;
            // 
            // btnViewPurchasesAnalysis
            // 
            btnViewPurchasesAnalysis.BackColor = System.Drawing.Color.RoyalBlue;
            btnViewPurchasesAnalysis.Cursor = System.Windows.Forms.Cursors.Hand;
            btnViewPurchasesAnalysis.FlatAppearance.BorderSize = 0;
            btnViewPurchasesAnalysis.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnViewPurchasesAnalysis.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnViewPurchasesAnalysis.ForeColor = System.Drawing.Color.White;
            btnViewPurchasesAnalysis.Location = new System.Drawing.Point(261, 101);
            btnViewPurchasesAnalysis.Name = "btnViewPurchasesAnalysis";
            btnViewPurchasesAnalysis.Size = new System.Drawing.Size(150, 32);
            btnViewPurchasesAnalysis.TabIndex = 28;
            btnViewPurchasesAnalysis.Text = "View Report";
            btnViewPurchasesAnalysis.UseVisualStyleBackColor = false;
            btnViewPurchasesAnalysis.Click += btnViewPurchasesAnalysis_Click;
            // 
            // panel9
            // 
            panel9.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            panel9.Controls.Add(dgvPurchaseHistory);
            panel9.Location = new System.Drawing.Point(11, 629);
            panel9.Name = "panel9";
            panel9.Size = new System.Drawing.Size(1257, 277);
            panel9.TabIndex = 27;
            // 
            // dgvPurchaseHistory
            // 
            dgvPurchaseHistory.AllowUserToAddRows = false;
            dgvPurchaseHistory.AllowUserToDeleteRows = false;
            dgvPurchaseHistory.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgvPurchaseHistory.BackgroundColor = System.Drawing.Color.White;
            dgvPurchaseHistory.ColumnHeadersHeight = 29;
            dgvPurchaseHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            dgvPurchaseHistory.Location = new System.Drawing.Point(0, 0);
            dgvPurchaseHistory.MultiSelect = false;
            dgvPurchaseHistory.Name = "dgvPurchaseHistory";
            dgvPurchaseHistory.ReadOnly = true;
            dgvPurchaseHistory.RowHeadersVisible = false;
            dgvPurchaseHistory.RowHeadersWidth = 51;
            dgvPurchaseHistory.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgvPurchaseHistory.Size = new System.Drawing.Size(1257, 277);
            dgvPurchaseHistory.TabIndex = 26;
            // 
            // panel8
            // 
            panel8.Controls.Add(dgvPurchasesByItem);
            panel8.Location = new System.Drawing.Point(11, 292);
            panel8.Margin = new System.Windows.Forms.Padding(6);
            panel8.Name = "panel8";
            panel8.Size = new System.Drawing.Size(1257, 297);
            panel8.TabIndex = 26;
            // 
            // dgvPurchasesByItem
            // 
            dgvPurchasesByItem.AllowUserToAddRows = false;
            dgvPurchasesByItem.AllowUserToDeleteRows = false;
            dgvPurchasesByItem.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgvPurchasesByItem.BackgroundColor = System.Drawing.Color.White;
            dgvPurchasesByItem.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvPurchasesByItem.Dock = System.Windows.Forms.DockStyle.Fill;
            dgvPurchasesByItem.Location = new System.Drawing.Point(0, 0);
            dgvPurchasesByItem.MultiSelect = false;
            dgvPurchasesByItem.Name = "dgvPurchasesByItem";
            dgvPurchasesByItem.ReadOnly = true;
            dgvPurchasesByItem.RowHeadersVisible = false;
            dgvPurchasesByItem.RowHeadersWidth = 51;
            dgvPurchasesByItem.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgvPurchasesByItem.Size = new System.Drawing.Size(1257, 297);
            dgvPurchasesByItem.TabIndex = 24;
            // 
            // lblPurchaseHistoryHeading
            // 
            lblPurchaseHistoryHeading.AutoSize = true;
            lblPurchaseHistoryHeading.Font = new System.Drawing.Font("Segoe UI", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblPurchaseHistoryHeading.Location = new System.Drawing.Point(11, 595);
            lblPurchaseHistoryHeading.Name = "lblPurchaseHistoryHeading";
            lblPurchaseHistoryHeading.Size = new System.Drawing.Size(196, 31);
            lblPurchaseHistoryHeading.TabIndex = 24;
            lblPurchaseHistoryHeading.Text = "Purchase History";
            // 
            // lblPurchasesByItemHeading
            // 
            lblPurchasesByItemHeading.AutoSize = true;
            lblPurchasesByItemHeading.Font = new System.Drawing.Font("Segoe UI", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblPurchasesByItemHeading.Location = new System.Drawing.Point(11, 258);
            lblPurchasesByItemHeading.Name = "lblPurchasesByItemHeading";
            lblPurchasesByItemHeading.Size = new System.Drawing.Size(317, 31);
            lblPurchasesByItemHeading.TabIndex = 22;
            lblPurchasesByItemHeading.Text = "Purchases by Inventory Item";
            // 
            // lblPurchaseCount
            // 
            lblPurchaseCount.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblPurchaseCount.Location = new System.Drawing.Point(246, 207);
            lblPurchaseCount.Name = "lblPurchaseCount";
            lblPurchaseCount.Size = new System.Drawing.Size(150, 25);
            lblPurchaseCount.TabIndex = 21;
            lblPurchaseCount.Text = "0";
            lblPurchaseCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblTotalPurchases
            // 
            lblTotalPurchases.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblTotalPurchases.Location = new System.Drawing.Point(246, 158);
            lblTotalPurchases.Name = "lblTotalPurchases";
            lblTotalPurchases.Size = new System.Drawing.Size(150, 25);
            lblTotalPurchases.TabIndex = 20;
            lblTotalPurchases.Text = "0.00";
            lblTotalPurchases.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label17
            // 
            label17.AutoSize = true;
            label17.Location = new System.Drawing.Point(11, 212);
            label17.Name = "label17";
            label17.Size = new System.Drawing.Size(149, 20);
            label17.TabIndex = 19;
            label17.Text = "Number of Purchases";
            // 
            // label18
            // 
            label18.AutoSize = true;
            label18.Location = new System.Drawing.Point(11, 162);
            label18.Name = "label18";
            label18.Size = new System.Drawing.Size(114, 20);
            label18.TabIndex = 18;
            label18.Text = "Total Purchases ";
            // 
            // btnGeneratePurchases
            // 
            btnGeneratePurchases.BackColor = System.Drawing.Color.DarkSlateGray;
            btnGeneratePurchases.Cursor = System.Windows.Forms.Cursors.Hand;
            btnGeneratePurchases.FlatAppearance.BorderSize = 0;
            btnGeneratePurchases.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnGeneratePurchases.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnGeneratePurchases.ForeColor = System.Drawing.Color.White;
            btnGeneratePurchases.Location = new System.Drawing.Point(57, 101);
            btnGeneratePurchases.Name = "btnGeneratePurchases";
            btnGeneratePurchases.Size = new System.Drawing.Size(151, 32);
            btnGeneratePurchases.TabIndex = 16;
            btnGeneratePurchases.Text = "Generate";
            btnGeneratePurchases.UseVisualStyleBackColor = false;
            btnGeneratePurchases.Click += btnGeneratePurchases_Click;
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new System.Drawing.Point(11, 57);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(43, 20);
            label13.TabIndex = 12;
            label13.Text = "From";
            // 
            // dtpPurchasesFrom
            // 
            dtpPurchasesFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            dtpPurchasesFrom.Location = new System.Drawing.Point(57, 53);
            dtpPurchasesFrom.Name = "dtpPurchasesFrom";
            dtpPurchasesFrom.Size = new System.Drawing.Size(151, 27);
            dtpPurchasesFrom.TabIndex = 13;
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Location = new System.Drawing.Point(233, 57);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(25, 20);
            label14.TabIndex = 14;
            label14.Text = "To";
            // 
            // dtpPurchasesTo
            // 
            dtpPurchasesTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            dtpPurchasesTo.Location = new System.Drawing.Point(261, 53);
            dtpPurchasesTo.Name = "dtpPurchasesTo";
            dtpPurchasesTo.Size = new System.Drawing.Size(150, 27);
            dtpPurchasesTo.TabIndex = 15;
            // 
            // lblPurchasesHeading
            // 
            lblPurchasesHeading.AutoSize = true;
            lblPurchasesHeading.Font = new System.Drawing.Font("Segoe UI", 16.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblPurchasesHeading.Location = new System.Drawing.Point(6, 3);
            lblPurchasesHeading.Name = "lblPurchasesHeading";
            lblPurchasesHeading.Size = new System.Drawing.Size(261, 38);
            lblPurchasesHeading.TabIndex = 7;
            lblPurchasesHeading.Text = "Purchases Analysis";
            // 
            // tabDailyReconciliation
            // 
            tabDailyReconciliation.Controls.Add(grpNonCashPosition);
            tabDailyReconciliation.Controls.Add(grpCashCountingCalculator);
            tabDailyReconciliation.Controls.Add(grpReconciliationCashPosition);
            tabDailyReconciliation.Controls.Add(grpReconciliationCredit);
            tabDailyReconciliation.Controls.Add(grpReconciliationReceived);
            tabDailyReconciliation.Controls.Add(grpReconciliationSales);
            tabDailyReconciliation.Controls.Add(btnGenerateReconciliation);
            tabDailyReconciliation.Controls.Add(dtpReconciliationDate);
            tabDailyReconciliation.Controls.Add(label23);
            tabDailyReconciliation.Controls.Add(label16);
            tabDailyReconciliation.Location = new System.Drawing.Point(4, 29);
            tabDailyReconciliation.Name = "tabDailyReconciliation";
            tabDailyReconciliation.Padding = new System.Windows.Forms.Padding(3);
            tabDailyReconciliation.Size = new System.Drawing.Size(1698, 912);
            tabDailyReconciliation.TabIndex = 3;
            tabDailyReconciliation.Text = "Daily Reconciliation";
            tabDailyReconciliation.UseVisualStyleBackColor = true;
            // 
            // grpNonCashPosition
            // 
            grpNonCashPosition.Controls.Add(lblNonCashSaveStatus);
            grpNonCashPosition.Controls.Add(btnSaveOpeningNonCash);
            grpNonCashPosition.Controls.Add(nudReconciliationOpeningNonCash);
            grpNonCashPosition.Controls.Add(label25);
            grpNonCashPosition.Controls.Add(lblReconciliationExpectedNonCash);
            grpNonCashPosition.Controls.Add(label27);
            grpNonCashPosition.Controls.Add(lblReconciliationNonCashReceived);
            grpNonCashPosition.Controls.Add(label29);
            grpNonCashPosition.Controls.Add(lblReconciliationNonCashExpenses);
            grpNonCashPosition.Controls.Add(label31);
            grpNonCashPosition.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            grpNonCashPosition.Location = new System.Drawing.Point(1126, 533);
            grpNonCashPosition.Name = "grpNonCashPosition";
            grpNonCashPosition.Size = new System.Drawing.Size(540, 295);
            grpNonCashPosition.TabIndex = 27;
            grpNonCashPosition.TabStop = false;
            grpNonCashPosition.Text = "Non-Cash Position";
            // 
            // lblNonCashSaveStatus
            // 
            lblNonCashSaveStatus.BackColor = System.Drawing.Color.White;
            lblNonCashSaveStatus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            lblNonCashSaveStatus.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblNonCashSaveStatus.ForeColor = System.Drawing.Color.DarkOrange;
            lblNonCashSaveStatus.Location = new System.Drawing.Point(181, 74);
            lblNonCashSaveStatus.Name = "lblNonCashSaveStatus";
            lblNonCashSaveStatus.Size = new System.Drawing.Size(195, 32);
            lblNonCashSaveStatus.TabIndex = 37;
            lblNonCashSaveStatus.Text = "Not Saved";
            lblNonCashSaveStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnSaveOpeningNonCash
            // 
            btnSaveOpeningNonCash.BackColor = System.Drawing.Color.Teal;
            btnSaveOpeningNonCash.Cursor = System.Windows.Forms.Cursors.Hand;
            btnSaveOpeningNonCash.FlatAppearance.BorderSize = 0;
            btnSaveOpeningNonCash.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnSaveOpeningNonCash.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnSaveOpeningNonCash.ForeColor = System.Drawing.Color.White;
            btnSaveOpeningNonCash.Location = new System.Drawing.Point(181, 113);
            btnSaveOpeningNonCash.Name = "btnSaveOpeningNonCash";
            btnSaveOpeningNonCash.Size = new System.Drawing.Size(195, 32);
            btnSaveOpeningNonCash.TabIndex = 36;
            btnSaveOpeningNonCash.Text = "Save Opening Non-Cash";
            btnSaveOpeningNonCash.UseVisualStyleBackColor = false;
            btnSaveOpeningNonCash.Click += btnSaveOpeningNonCash_Click;
            // 
            // nudReconciliationOpeningNonCash
            // 
            nudReconciliationOpeningNonCash.DecimalPlaces = 2;
            nudReconciliationOpeningNonCash.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            nudReconciliationOpeningNonCash.Location = new System.Drawing.Point(181, 42);
            nudReconciliationOpeningNonCash.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
            nudReconciliationOpeningNonCash.Name = "nudReconciliationOpeningNonCash";
            nudReconciliationOpeningNonCash.Size = new System.Drawing.Size(195, 27);
            nudReconciliationOpeningNonCash.TabIndex = 35;
            nudReconciliationOpeningNonCash.ThousandsSeparator = true;
            // 
            // label25
            // 
            label25.AutoSize = true;
            label25.Font = new System.Drawing.Font("Segoe UI", 9F);
            label25.Location = new System.Drawing.Point(12, 43);
            label25.Name = "label25";
            label25.Size = new System.Drawing.Size(135, 20);
            label25.TabIndex = 34;
            label25.Text = "Opening Non-Cash";
            // 
            // lblReconciliationExpectedNonCash
            // 
            lblReconciliationExpectedNonCash.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold);
            lblReconciliationExpectedNonCash.Location = new System.Drawing.Point(232, 240);
            lblReconciliationExpectedNonCash.Name = "lblReconciliationExpectedNonCash";
            lblReconciliationExpectedNonCash.Size = new System.Drawing.Size(150, 25);
            lblReconciliationExpectedNonCash.TabIndex = 27;
            lblReconciliationExpectedNonCash.Text = "0.00";
            lblReconciliationExpectedNonCash.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label27
            // 
            label27.AutoSize = true;
            label27.Font = new System.Drawing.Font("Segoe UI", 9F);
            label27.Location = new System.Drawing.Point(12, 245);
            label27.Name = "label27";
            label27.Size = new System.Drawing.Size(195, 20);
            label27.TabIndex = 26;
            label27.Text = "Expected Non-Cash Balance";
            // 
            // lblReconciliationNonCashReceived
            // 
            lblReconciliationNonCashReceived.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold);
            lblReconciliationNonCashReceived.Location = new System.Drawing.Point(232, 171);
            lblReconciliationNonCashReceived.Name = "lblReconciliationNonCashReceived";
            lblReconciliationNonCashReceived.Size = new System.Drawing.Size(150, 25);
            lblReconciliationNonCashReceived.TabIndex = 25;
            lblReconciliationNonCashReceived.Text = "0.00";
            lblReconciliationNonCashReceived.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label29
            // 
            label29.AutoSize = true;
            label29.Font = new System.Drawing.Font("Segoe UI", 9F);
            label29.Location = new System.Drawing.Point(12, 176);
            label29.Name = "label29";
            label29.Size = new System.Drawing.Size(138, 20);
            label29.TabIndex = 24;
            label29.Text = "Non-Cash Received";
            // 
            // lblReconciliationNonCashExpenses
            // 
            lblReconciliationNonCashExpenses.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold);
            lblReconciliationNonCashExpenses.Location = new System.Drawing.Point(232, 206);
            lblReconciliationNonCashExpenses.Name = "lblReconciliationNonCashExpenses";
            lblReconciliationNonCashExpenses.Size = new System.Drawing.Size(150, 25);
            lblReconciliationNonCashExpenses.TabIndex = 21;
            lblReconciliationNonCashExpenses.Text = "0.00";
            lblReconciliationNonCashExpenses.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label31
            // 
            label31.AutoSize = true;
            label31.Font = new System.Drawing.Font("Segoe UI", 9F);
            label31.Location = new System.Drawing.Point(12, 211);
            label31.Name = "label31";
            label31.Size = new System.Drawing.Size(138, 20);
            label31.TabIndex = 20;
            label31.Text = "Non-Cash Expenses";
            // 
            // grpCashCountingCalculator
            // 
            grpCashCountingCalculator.BackColor = System.Drawing.Color.White;
            grpCashCountingCalculator.Controls.Add(btnClearCashCount);
            grpCashCountingCalculator.Controls.Add(pnlCashDifferenceDisplay);
            grpCashCountingCalculator.Controls.Add(pnlExpectedCashDisplay);
            grpCashCountingCalculator.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            grpCashCountingCalculator.Location = new System.Drawing.Point(566, 533);
            grpCashCountingCalculator.Name = "grpCashCountingCalculator";
            grpCashCountingCalculator.Size = new System.Drawing.Size(540, 295);
            grpCashCountingCalculator.TabIndex = 26;
            grpCashCountingCalculator.TabStop = false;
            grpCashCountingCalculator.Text = "Cash Counting Calculator";
            // 
            // btnClearCashCount
            // 
            btnClearCashCount.BackColor = System.Drawing.Color.DimGray;
            btnClearCashCount.Cursor = System.Windows.Forms.Cursors.Hand;
            btnClearCashCount.FlatAppearance.BorderSize = 0;
            btnClearCashCount.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnClearCashCount.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnClearCashCount.ForeColor = System.Drawing.Color.White;
            btnClearCashCount.Location = new System.Drawing.Point(181, 252);
            btnClearCashCount.Name = "btnClearCashCount";
            btnClearCashCount.Size = new System.Drawing.Size(173, 32);
            btnClearCashCount.TabIndex = 37;
            btnClearCashCount.Text = "Clear Count";
            btnClearCashCount.UseVisualStyleBackColor = false;
            btnClearCashCount.Click += btnClearCashCount_Click;
            // 
            // pnlCashDifferenceDisplay
            // 
            pnlCashDifferenceDisplay.BackColor = System.Drawing.Color.WhiteSmoke;
            pnlCashDifferenceDisplay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pnlCashDifferenceDisplay.Controls.Add(lblCashDifferenceStatus);
            pnlCashDifferenceDisplay.Controls.Add(lblCashDifference);
            pnlCashDifferenceDisplay.Controls.Add(lblCalculatorDifferenceTitle);
            pnlCashDifferenceDisplay.Location = new System.Drawing.Point(16, 142);
            pnlCashDifferenceDisplay.Name = "pnlCashDifferenceDisplay";
            pnlCashDifferenceDisplay.Size = new System.Drawing.Size(509, 97);
            pnlCashDifferenceDisplay.TabIndex = 1;
            // 
            // lblCashDifferenceStatus
            // 
            lblCashDifferenceStatus.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lblCashDifferenceStatus.ForeColor = System.Drawing.Color.DimGray;
            lblCashDifferenceStatus.Location = new System.Drawing.Point(13, 63);
            lblCashDifferenceStatus.Name = "lblCashDifferenceStatus";
            lblCashDifferenceStatus.Size = new System.Drawing.Size(450, 25);
            lblCashDifferenceStatus.TabIndex = 33;
            lblCashDifferenceStatus.Text = "NOT COUNTED";
            lblCashDifferenceStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblCashDifference
            // 
            lblCashDifference.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblCashDifference.ForeColor = System.Drawing.Color.Gray;
            lblCashDifference.Location = new System.Drawing.Point(268, 22);
            lblCashDifference.Name = "lblCashDifference";
            lblCashDifference.Size = new System.Drawing.Size(180, 25);
            lblCashDifference.TabIndex = 32;
            lblCashDifference.Text = "0.00";
            lblCashDifference.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblCalculatorDifferenceTitle
            // 
            lblCalculatorDifferenceTitle.AutoSize = true;
            lblCalculatorDifferenceTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lblCalculatorDifferenceTitle.ForeColor = System.Drawing.Color.DimGray;
            lblCalculatorDifferenceTitle.Location = new System.Drawing.Point(13, 24);
            lblCalculatorDifferenceTitle.Name = "lblCalculatorDifferenceTitle";
            lblCalculatorDifferenceTitle.Size = new System.Drawing.Size(139, 20);
            lblCalculatorDifferenceTitle.TabIndex = 29;
            lblCalculatorDifferenceTitle.Text = "CASH DIFFERENCE";
            // 
            // pnlExpectedCashDisplay
            // 
            pnlExpectedCashDisplay.BackColor = System.Drawing.Color.WhiteSmoke;
            pnlExpectedCashDisplay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pnlExpectedCashDisplay.Controls.Add(nudActualCashCounted);
            pnlExpectedCashDisplay.Controls.Add(lblCalculatorActualTitle);
            pnlExpectedCashDisplay.Controls.Add(lblCalculatorExpectedAmount);
            pnlExpectedCashDisplay.Controls.Add(lblCalculatorExpectedTitle);
            pnlExpectedCashDisplay.Location = new System.Drawing.Point(16, 30);
            pnlExpectedCashDisplay.Name = "pnlExpectedCashDisplay";
            pnlExpectedCashDisplay.Size = new System.Drawing.Size(509, 99);
            pnlExpectedCashDisplay.TabIndex = 0;
            // 
            // nudActualCashCounted
            // 
            nudActualCashCounted.DecimalPlaces = 2;
            nudActualCashCounted.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            nudActualCashCounted.Location = new System.Drawing.Point(268, 47);
            nudActualCashCounted.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
            nudActualCashCounted.Name = "nudActualCashCounted";
            nudActualCashCounted.Size = new System.Drawing.Size(195, 31);
            nudActualCashCounted.TabIndex = 36;
            nudActualCashCounted.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            nudActualCashCounted.ThousandsSeparator = true;
            nudActualCashCounted.ValueChanged += nudActualCashCounted_ValueChanged;
            // 
            // lblCalculatorActualTitle
            // 
            lblCalculatorActualTitle.AutoSize = true;
            lblCalculatorActualTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lblCalculatorActualTitle.ForeColor = System.Drawing.Color.DimGray;
            lblCalculatorActualTitle.Location = new System.Drawing.Point(13, 49);
            lblCalculatorActualTitle.Name = "lblCalculatorActualTitle";
            lblCalculatorActualTitle.Size = new System.Drawing.Size(186, 20);
            lblCalculatorActualTitle.TabIndex = 33;
            lblCalculatorActualTitle.Text = "ACTUAL CASH COUNTED";
            // 
            // lblCalculatorExpectedAmount
            // 
            lblCalculatorExpectedAmount.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblCalculatorExpectedAmount.ForeColor = System.Drawing.Color.Gray;
            lblCalculatorExpectedAmount.Location = new System.Drawing.Point(268, 9);
            lblCalculatorExpectedAmount.Name = "lblCalculatorExpectedAmount";
            lblCalculatorExpectedAmount.Size = new System.Drawing.Size(180, 25);
            lblCalculatorExpectedAmount.TabIndex = 32;
            lblCalculatorExpectedAmount.Text = "0.00";
            lblCalculatorExpectedAmount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblCalculatorExpectedTitle
            // 
            lblCalculatorExpectedTitle.AutoSize = true;
            lblCalculatorExpectedTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lblCalculatorExpectedTitle.ForeColor = System.Drawing.Color.DimGray;
            lblCalculatorExpectedTitle.Location = new System.Drawing.Point(13, 11);
            lblCalculatorExpectedTitle.Name = "lblCalculatorExpectedTitle";
            lblCalculatorExpectedTitle.Size = new System.Drawing.Size(124, 20);
            lblCalculatorExpectedTitle.TabIndex = 29;
            lblCalculatorExpectedTitle.Text = "EXPECTED CASH";
            // 
            // grpReconciliationCashPosition
            // 
            grpReconciliationCashPosition.Controls.Add(lblOpeningCashSaveStatus);
            grpReconciliationCashPosition.Controls.Add(btnSaveOpeningCash);
            grpReconciliationCashPosition.Controls.Add(nudReconciliationOpeningCash);
            grpReconciliationCashPosition.Controls.Add(lblReconciliationOpeningCashTitle);
            grpReconciliationCashPosition.Controls.Add(lblReconciliationExpectedCash);
            grpReconciliationCashPosition.Controls.Add(lblReconciliationExpectedCashTitle);
            grpReconciliationCashPosition.Controls.Add(lblReconciliationCashReceived);
            grpReconciliationCashPosition.Controls.Add(lblReconciliationCashReceivedTitle);
            grpReconciliationCashPosition.Controls.Add(lblReconciliationCashExpenses);
            grpReconciliationCashPosition.Controls.Add(lblReconciliationCashExpensesTitle);
            grpReconciliationCashPosition.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            grpReconciliationCashPosition.Location = new System.Drawing.Point(6, 533);
            grpReconciliationCashPosition.Name = "grpReconciliationCashPosition";
            grpReconciliationCashPosition.Size = new System.Drawing.Size(540, 295);
            grpReconciliationCashPosition.TabIndex = 25;
            grpReconciliationCashPosition.TabStop = false;
            grpReconciliationCashPosition.Text = "Cash Position";
            // 
            // lblOpeningCashSaveStatus
            // 
            lblOpeningCashSaveStatus.BackColor = System.Drawing.Color.White;
            lblOpeningCashSaveStatus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            lblOpeningCashSaveStatus.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblOpeningCashSaveStatus.ForeColor = System.Drawing.Color.DarkOrange;
            lblOpeningCashSaveStatus.Location = new System.Drawing.Point(148, 74);
            lblOpeningCashSaveStatus.Name = "lblOpeningCashSaveStatus";
            lblOpeningCashSaveStatus.Size = new System.Drawing.Size(195, 32);
            lblOpeningCashSaveStatus.TabIndex = 37;
            lblOpeningCashSaveStatus.Text = "Not Saved";
            lblOpeningCashSaveStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnSaveOpeningCash
            // 
            btnSaveOpeningCash.BackColor = System.Drawing.Color.Teal;
            btnSaveOpeningCash.Cursor = System.Windows.Forms.Cursors.Hand;
            btnSaveOpeningCash.FlatAppearance.BorderSize = 0;
            btnSaveOpeningCash.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnSaveOpeningCash.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnSaveOpeningCash.ForeColor = System.Drawing.Color.White;
            btnSaveOpeningCash.Location = new System.Drawing.Point(148, 113);
            btnSaveOpeningCash.Name = "btnSaveOpeningCash";
            btnSaveOpeningCash.Size = new System.Drawing.Size(195, 32);
            btnSaveOpeningCash.TabIndex = 36;
            btnSaveOpeningCash.Text = "Save Opening Cash";
            btnSaveOpeningCash.UseVisualStyleBackColor = false;
            btnSaveOpeningCash.Click += btnSaveOpeningCash_Click;
            // 
            // nudReconciliationOpeningCash
            // 
            nudReconciliationOpeningCash.DecimalPlaces = 2;
            nudReconciliationOpeningCash.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            nudReconciliationOpeningCash.Location = new System.Drawing.Point(148, 42);
            nudReconciliationOpeningCash.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
            nudReconciliationOpeningCash.Name = "nudReconciliationOpeningCash";
            nudReconciliationOpeningCash.Size = new System.Drawing.Size(195, 27);
            nudReconciliationOpeningCash.TabIndex = 35;
            nudReconciliationOpeningCash.ThousandsSeparator = true;
            nudReconciliationOpeningCash.ValueChanged += nudReconciliationOpeningCash_ValueChanged;
            // 
            // lblReconciliationOpeningCashTitle
            // 
            lblReconciliationOpeningCashTitle.AutoSize = true;
            lblReconciliationOpeningCashTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationOpeningCashTitle.Location = new System.Drawing.Point(12, 43);
            lblReconciliationOpeningCashTitle.Name = "lblReconciliationOpeningCashTitle";
            lblReconciliationOpeningCashTitle.Size = new System.Drawing.Size(101, 20);
            lblReconciliationOpeningCashTitle.TabIndex = 34;
            lblReconciliationOpeningCashTitle.Text = "Opening Cash";
            // 
            // lblReconciliationExpectedCash
            // 
            lblReconciliationExpectedCash.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold);
            lblReconciliationExpectedCash.Location = new System.Drawing.Point(199, 240);
            lblReconciliationExpectedCash.Name = "lblReconciliationExpectedCash";
            lblReconciliationExpectedCash.Size = new System.Drawing.Size(150, 25);
            lblReconciliationExpectedCash.TabIndex = 27;
            lblReconciliationExpectedCash.Text = "0.00";
            lblReconciliationExpectedCash.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationExpectedCashTitle
            // 
            lblReconciliationExpectedCashTitle.AutoSize = true;
            lblReconciliationExpectedCashTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationExpectedCashTitle.Location = new System.Drawing.Point(12, 245);
            lblReconciliationExpectedCashTitle.Name = "lblReconciliationExpectedCashTitle";
            lblReconciliationExpectedCashTitle.Size = new System.Drawing.Size(166, 20);
            lblReconciliationExpectedCashTitle.TabIndex = 26;
            lblReconciliationExpectedCashTitle.Text = "Expected Cash on Hand";
            // 
            // lblReconciliationCashReceived
            // 
            lblReconciliationCashReceived.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold);
            lblReconciliationCashReceived.Location = new System.Drawing.Point(199, 171);
            lblReconciliationCashReceived.Name = "lblReconciliationCashReceived";
            lblReconciliationCashReceived.Size = new System.Drawing.Size(150, 25);
            lblReconciliationCashReceived.TabIndex = 25;
            lblReconciliationCashReceived.Text = "0.00";
            lblReconciliationCashReceived.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationCashReceivedTitle
            // 
            lblReconciliationCashReceivedTitle.AutoSize = true;
            lblReconciliationCashReceivedTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationCashReceivedTitle.Location = new System.Drawing.Point(12, 176);
            lblReconciliationCashReceivedTitle.Name = "lblReconciliationCashReceivedTitle";
            lblReconciliationCashReceivedTitle.Size = new System.Drawing.Size(104, 20);
            lblReconciliationCashReceivedTitle.TabIndex = 24;
            lblReconciliationCashReceivedTitle.Text = "Cash Received";
            // 
            // lblReconciliationCashExpenses
            // 
            lblReconciliationCashExpenses.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold);
            lblReconciliationCashExpenses.Location = new System.Drawing.Point(199, 206);
            lblReconciliationCashExpenses.Name = "lblReconciliationCashExpenses";
            lblReconciliationCashExpenses.Size = new System.Drawing.Size(150, 25);
            lblReconciliationCashExpenses.TabIndex = 21;
            lblReconciliationCashExpenses.Text = "0.00";
            lblReconciliationCashExpenses.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationCashExpensesTitle
            // 
            lblReconciliationCashExpensesTitle.AutoSize = true;
            lblReconciliationCashExpensesTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationCashExpensesTitle.Location = new System.Drawing.Point(12, 211);
            lblReconciliationCashExpensesTitle.Name = "lblReconciliationCashExpensesTitle";
            lblReconciliationCashExpensesTitle.Size = new System.Drawing.Size(104, 20);
            lblReconciliationCashExpensesTitle.TabIndex = 20;
            lblReconciliationCashExpensesTitle.Text = "Cash Expenses";
            // 
            // grpReconciliationCredit
            // 
            grpReconciliationCredit.Controls.Add(lblReconciliationNewOutstanding);
            grpReconciliationCredit.Controls.Add(lblReconciliationNewOutstandingTitle);
            grpReconciliationCredit.Controls.Add(lblReconciliationRepayments);
            grpReconciliationCredit.Controls.Add(lblReconciliationRepaymentsTitle);
            grpReconciliationCredit.Controls.Add(lblReconciliationNewCreditSales);
            grpReconciliationCredit.Controls.Add(lblReconciliationNewCreditSalesTitle);
            grpReconciliationCredit.Controls.Add(lblReconciliationInitialCredit);
            grpReconciliationCredit.Controls.Add(lblReconciliationInitialCreditTitle);
            grpReconciliationCredit.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            grpReconciliationCredit.Location = new System.Drawing.Point(566, 266);
            grpReconciliationCredit.Name = "grpReconciliationCredit";
            grpReconciliationCredit.Size = new System.Drawing.Size(540, 261);
            grpReconciliationCredit.TabIndex = 24;
            grpReconciliationCredit.TabStop = false;
            grpReconciliationCredit.Text = "Credit";
            // 
            // lblReconciliationNewOutstanding
            // 
            lblReconciliationNewOutstanding.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationNewOutstanding.Location = new System.Drawing.Point(315, 129);
            lblReconciliationNewOutstanding.Name = "lblReconciliationNewOutstanding";
            lblReconciliationNewOutstanding.Size = new System.Drawing.Size(150, 25);
            lblReconciliationNewOutstanding.TabIndex = 29;
            lblReconciliationNewOutstanding.Text = "0.00";
            lblReconciliationNewOutstanding.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationNewOutstandingTitle
            // 
            lblReconciliationNewOutstandingTitle.AutoSize = true;
            lblReconciliationNewOutstandingTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationNewOutstandingTitle.Location = new System.Drawing.Point(6, 144);
            lblReconciliationNewOutstandingTitle.Name = "lblReconciliationNewOutstandingTitle";
            lblReconciliationNewOutstandingTitle.Size = new System.Drawing.Size(168, 20);
            lblReconciliationNewOutstandingTitle.TabIndex = 28;
            lblReconciliationNewOutstandingTitle.Text = "New Credit Outstanding";
            // 
            // lblReconciliationRepayments
            // 
            lblReconciliationRepayments.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationRepayments.Location = new System.Drawing.Point(315, 94);
            lblReconciliationRepayments.Name = "lblReconciliationRepayments";
            lblReconciliationRepayments.Size = new System.Drawing.Size(150, 25);
            lblReconciliationRepayments.TabIndex = 27;
            lblReconciliationRepayments.Text = "0.00";
            lblReconciliationRepayments.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationRepaymentsTitle
            // 
            lblReconciliationRepaymentsTitle.AutoSize = true;
            lblReconciliationRepaymentsTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationRepaymentsTitle.Location = new System.Drawing.Point(6, 108);
            lblReconciliationRepaymentsTitle.Name = "lblReconciliationRepaymentsTitle";
            lblReconciliationRepaymentsTitle.Size = new System.Drawing.Size(198, 20);
            lblReconciliationRepaymentsTitle.TabIndex = 26;
            lblReconciliationRepaymentsTitle.Text = "Credit Repayments Received";
            // 
            // lblReconciliationNewCreditSales
            // 
            lblReconciliationNewCreditSales.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationNewCreditSales.Location = new System.Drawing.Point(315, 23);
            lblReconciliationNewCreditSales.Name = "lblReconciliationNewCreditSales";
            lblReconciliationNewCreditSales.Size = new System.Drawing.Size(150, 25);
            lblReconciliationNewCreditSales.TabIndex = 25;
            lblReconciliationNewCreditSales.Text = "0.00";
            lblReconciliationNewCreditSales.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationNewCreditSalesTitle
            // 
            lblReconciliationNewCreditSalesTitle.AutoSize = true;
            lblReconciliationNewCreditSalesTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationNewCreditSalesTitle.Location = new System.Drawing.Point(6, 37);
            lblReconciliationNewCreditSalesTitle.Name = "lblReconciliationNewCreditSalesTitle";
            lblReconciliationNewCreditSalesTitle.Size = new System.Drawing.Size(121, 20);
            lblReconciliationNewCreditSalesTitle.TabIndex = 24;
            lblReconciliationNewCreditSalesTitle.Text = "New Credit Sales";
            // 
            // lblReconciliationInitialCredit
            // 
            lblReconciliationInitialCredit.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationInitialCredit.Location = new System.Drawing.Point(315, 59);
            lblReconciliationInitialCredit.Name = "lblReconciliationInitialCredit";
            lblReconciliationInitialCredit.Size = new System.Drawing.Size(150, 25);
            lblReconciliationInitialCredit.TabIndex = 21;
            lblReconciliationInitialCredit.Text = "0.00";
            lblReconciliationInitialCredit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationInitialCreditTitle
            // 
            lblReconciliationInitialCreditTitle.AutoSize = true;
            lblReconciliationInitialCreditTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationInitialCreditTitle.Location = new System.Drawing.Point(6, 73);
            lblReconciliationInitialCreditTitle.Name = "lblReconciliationInitialCreditTitle";
            lblReconciliationInitialCreditTitle.Size = new System.Drawing.Size(133, 20);
            lblReconciliationInitialCreditTitle.TabIndex = 20;
            lblReconciliationInitialCreditTitle.Text = "Credit Paid Initially";
            // 
            // grpReconciliationReceived
            // 
            grpReconciliationReceived.Controls.Add(lblReconciliationTotalReceived);
            grpReconciliationReceived.Controls.Add(lblReconciliationTotalReceivedTitle);
            grpReconciliationReceived.Controls.Add(lblReconciliationOther);
            grpReconciliationReceived.Controls.Add(lblReconciliationOtherTitle);
            grpReconciliationReceived.Controls.Add(lblReconciliationBankTransfer);
            grpReconciliationReceived.Controls.Add(lblReconciliationBankTransferTitle);
            grpReconciliationReceived.Controls.Add(lblReconciliationCard);
            grpReconciliationReceived.Controls.Add(lblReconciliationCardTitle);
            grpReconciliationReceived.Controls.Add(lblReconciliationCash);
            grpReconciliationReceived.Controls.Add(lblReconciliationCashTitle);
            grpReconciliationReceived.Controls.Add(lblReconciliationMobileMoney);
            grpReconciliationReceived.Controls.Add(lblReconciliationMobileMoneyTitle);
            grpReconciliationReceived.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            grpReconciliationReceived.Location = new System.Drawing.Point(6, 266);
            grpReconciliationReceived.Name = "grpReconciliationReceived";
            grpReconciliationReceived.Size = new System.Drawing.Size(540, 261);
            grpReconciliationReceived.TabIndex = 23;
            grpReconciliationReceived.TabStop = false;
            grpReconciliationReceived.Text = "Money Received";
            // 
            // lblReconciliationTotalReceived
            // 
            lblReconciliationTotalReceived.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblReconciliationTotalReceived.Location = new System.Drawing.Point(193, 205);
            lblReconciliationTotalReceived.Name = "lblReconciliationTotalReceived";
            lblReconciliationTotalReceived.Size = new System.Drawing.Size(150, 25);
            lblReconciliationTotalReceived.TabIndex = 33;
            lblReconciliationTotalReceived.Text = "0.00";
            lblReconciliationTotalReceived.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationTotalReceivedTitle
            // 
            lblReconciliationTotalReceivedTitle.AutoSize = true;
            lblReconciliationTotalReceivedTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationTotalReceivedTitle.Location = new System.Drawing.Point(6, 210);
            lblReconciliationTotalReceivedTitle.Name = "lblReconciliationTotalReceivedTitle";
            lblReconciliationTotalReceivedTitle.Size = new System.Drawing.Size(106, 20);
            lblReconciliationTotalReceivedTitle.TabIndex = 32;
            lblReconciliationTotalReceivedTitle.Text = "Total Received";
            // 
            // lblReconciliationOther
            // 
            lblReconciliationOther.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationOther.Location = new System.Drawing.Point(193, 171);
            lblReconciliationOther.Name = "lblReconciliationOther";
            lblReconciliationOther.Size = new System.Drawing.Size(150, 25);
            lblReconciliationOther.TabIndex = 31;
            lblReconciliationOther.Text = "0.00";
            lblReconciliationOther.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationOtherTitle
            // 
            lblReconciliationOtherTitle.AutoSize = true;
            lblReconciliationOtherTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationOtherTitle.Location = new System.Drawing.Point(6, 176);
            lblReconciliationOtherTitle.Name = "lblReconciliationOtherTitle";
            lblReconciliationOtherTitle.Size = new System.Drawing.Size(46, 20);
            lblReconciliationOtherTitle.TabIndex = 30;
            lblReconciliationOtherTitle.Text = "Other";
            // 
            // lblReconciliationBankTransfer
            // 
            lblReconciliationBankTransfer.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationBankTransfer.Location = new System.Drawing.Point(193, 136);
            lblReconciliationBankTransfer.Name = "lblReconciliationBankTransfer";
            lblReconciliationBankTransfer.Size = new System.Drawing.Size(150, 25);
            lblReconciliationBankTransfer.TabIndex = 29;
            lblReconciliationBankTransfer.Text = "0.00";
            lblReconciliationBankTransfer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationBankTransferTitle
            // 
            lblReconciliationBankTransferTitle.AutoSize = true;
            lblReconciliationBankTransferTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationBankTransferTitle.Location = new System.Drawing.Point(6, 141);
            lblReconciliationBankTransferTitle.Name = "lblReconciliationBankTransferTitle";
            lblReconciliationBankTransferTitle.Size = new System.Drawing.Size(97, 20);
            lblReconciliationBankTransferTitle.TabIndex = 28;
            lblReconciliationBankTransferTitle.Text = "Bank Transfer";
            // 
            // lblReconciliationCard
            // 
            lblReconciliationCard.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationCard.Location = new System.Drawing.Point(193, 101);
            lblReconciliationCard.Name = "lblReconciliationCard";
            lblReconciliationCard.Size = new System.Drawing.Size(150, 25);
            lblReconciliationCard.TabIndex = 27;
            lblReconciliationCard.Text = "0.00";
            lblReconciliationCard.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationCardTitle
            // 
            lblReconciliationCardTitle.AutoSize = true;
            lblReconciliationCardTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationCardTitle.Location = new System.Drawing.Point(6, 106);
            lblReconciliationCardTitle.Name = "lblReconciliationCardTitle";
            lblReconciliationCardTitle.Size = new System.Drawing.Size(40, 20);
            lblReconciliationCardTitle.TabIndex = 26;
            lblReconciliationCardTitle.Text = "Card";
            // 
            // lblReconciliationCash
            // 
            lblReconciliationCash.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationCash.Location = new System.Drawing.Point(193, 32);
            lblReconciliationCash.Name = "lblReconciliationCash";
            lblReconciliationCash.Size = new System.Drawing.Size(150, 25);
            lblReconciliationCash.TabIndex = 25;
            lblReconciliationCash.Text = "0.00";
            lblReconciliationCash.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationCashTitle
            // 
            lblReconciliationCashTitle.AutoSize = true;
            lblReconciliationCashTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationCashTitle.Location = new System.Drawing.Point(6, 37);
            lblReconciliationCashTitle.Name = "lblReconciliationCashTitle";
            lblReconciliationCashTitle.Size = new System.Drawing.Size(40, 20);
            lblReconciliationCashTitle.TabIndex = 24;
            lblReconciliationCashTitle.Text = "Cash";
            // 
            // lblReconciliationMobileMoney
            // 
            lblReconciliationMobileMoney.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationMobileMoney.Location = new System.Drawing.Point(193, 67);
            lblReconciliationMobileMoney.Name = "lblReconciliationMobileMoney";
            lblReconciliationMobileMoney.Size = new System.Drawing.Size(150, 25);
            lblReconciliationMobileMoney.TabIndex = 21;
            lblReconciliationMobileMoney.Text = "0.00";
            lblReconciliationMobileMoney.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationMobileMoneyTitle
            // 
            lblReconciliationMobileMoneyTitle.AutoSize = true;
            lblReconciliationMobileMoneyTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationMobileMoneyTitle.Location = new System.Drawing.Point(6, 72);
            lblReconciliationMobileMoneyTitle.Name = "lblReconciliationMobileMoneyTitle";
            lblReconciliationMobileMoneyTitle.Size = new System.Drawing.Size(105, 20);
            lblReconciliationMobileMoneyTitle.TabIndex = 20;
            lblReconciliationMobileMoneyTitle.Text = "Mobile Money";
            // 
            // grpReconciliationSales
            // 
            grpReconciliationSales.Controls.Add(lblReconciliationSaleCount);
            grpReconciliationSales.Controls.Add(lblReconciliationSaleCountTitle);
            grpReconciliationSales.Controls.Add(lblReconciliationTotalSales);
            grpReconciliationSales.Controls.Add(lblReconciliationTotalSalesTitle);
            grpReconciliationSales.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            grpReconciliationSales.Location = new System.Drawing.Point(6, 146);
            grpReconciliationSales.Name = "grpReconciliationSales";
            grpReconciliationSales.Size = new System.Drawing.Size(540, 114);
            grpReconciliationSales.TabIndex = 22;
            grpReconciliationSales.TabStop = false;
            grpReconciliationSales.Text = "Sales";
            // 
            // lblReconciliationSaleCount
            // 
            lblReconciliationSaleCount.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationSaleCount.Location = new System.Drawing.Point(193, 67);
            lblReconciliationSaleCount.Name = "lblReconciliationSaleCount";
            lblReconciliationSaleCount.Size = new System.Drawing.Size(150, 25);
            lblReconciliationSaleCount.TabIndex = 23;
            lblReconciliationSaleCount.Text = "0";
            lblReconciliationSaleCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationSaleCountTitle
            // 
            lblReconciliationSaleCountTitle.AutoSize = true;
            lblReconciliationSaleCountTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationSaleCountTitle.Location = new System.Drawing.Point(6, 72);
            lblReconciliationSaleCountTitle.Name = "lblReconciliationSaleCountTitle";
            lblReconciliationSaleCountTitle.Size = new System.Drawing.Size(119, 20);
            lblReconciliationSaleCountTitle.TabIndex = 22;
            lblReconciliationSaleCountTitle.Text = "Number of Sales";
            // 
            // lblReconciliationTotalSales
            // 
            lblReconciliationTotalSales.Font = new System.Drawing.Font("Segoe UI", 10.8F);
            lblReconciliationTotalSales.Location = new System.Drawing.Point(193, 27);
            lblReconciliationTotalSales.Name = "lblReconciliationTotalSales";
            lblReconciliationTotalSales.Size = new System.Drawing.Size(150, 25);
            lblReconciliationTotalSales.TabIndex = 21;
            lblReconciliationTotalSales.Text = "0.00";
            lblReconciliationTotalSales.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReconciliationTotalSalesTitle
            // 
            lblReconciliationTotalSalesTitle.AutoSize = true;
            lblReconciliationTotalSalesTitle.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReconciliationTotalSalesTitle.Location = new System.Drawing.Point(6, 32);
            lblReconciliationTotalSalesTitle.Name = "lblReconciliationTotalSalesTitle";
            lblReconciliationTotalSalesTitle.Size = new System.Drawing.Size(80, 20);
            lblReconciliationTotalSalesTitle.TabIndex = 20;
            lblReconciliationTotalSalesTitle.Text = "Total Sales";
            // 
            // btnGenerateReconciliation
            // 
            btnGenerateReconciliation.BackColor = System.Drawing.Color.DarkSlateGray;
            btnGenerateReconciliation.Cursor = System.Windows.Forms.Cursors.Hand;
            btnGenerateReconciliation.FlatAppearance.BorderSize = 0;
            btnGenerateReconciliation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnGenerateReconciliation.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnGenerateReconciliation.ForeColor = System.Drawing.Color.White;
            btnGenerateReconciliation.Location = new System.Drawing.Point(73, 103);
            btnGenerateReconciliation.Name = "btnGenerateReconciliation";
            btnGenerateReconciliation.Size = new System.Drawing.Size(151, 32);
            btnGenerateReconciliation.TabIndex = 21;
            btnGenerateReconciliation.Text = "Generate";
            btnGenerateReconciliation.UseVisualStyleBackColor = false;
            btnGenerateReconciliation.Click += btnGenerateReconciliation_Click;
            // 
            // dtpReconciliationDate
            // 
            dtpReconciliationDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            dtpReconciliationDate.Location = new System.Drawing.Point(73, 61);
            dtpReconciliationDate.Name = "dtpReconciliationDate";
            dtpReconciliationDate.Size = new System.Drawing.Size(151, 27);
            dtpReconciliationDate.TabIndex = 20;
            dtpReconciliationDate.ValueChanged += dtpReconciliationDate_ValueChanged;
            // 
            // label23
            // 
            label23.AutoSize = true;
            label23.Location = new System.Drawing.Point(6, 66);
            label23.Name = "label23";
            label23.Size = new System.Drawing.Size(41, 20);
            label23.TabIndex = 19;
            label23.Text = "Date";
            // 
            // label16
            // 
            label16.AutoSize = true;
            label16.Font = new System.Drawing.Font("Segoe UI", 16.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label16.Location = new System.Drawing.Point(6, 3);
            label16.Name = "label16";
            label16.Size = new System.Drawing.Size(276, 38);
            label16.TabIndex = 8;
            label16.Text = "Daily Reconciliation";
            // 
            // ReportsView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(tabReports);
            Name = "ReportsView";
            Size = new System.Drawing.Size(1716, 965);
            tabReports.ResumeLayout(false);
            tabProfitability.ResumeLayout(false);
            tabProfitability.PerformLayout();
            panel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgvExpenseSummary).EndInit();
            panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgvProductProfit).EndInit();
            tabInventoryValuation.ResumeLayout(false);
            tabInventoryValuation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvInventoryValuation).EndInit();
            tabSalesAnalysis.ResumeLayout(false);
            tabSalesAnalysis.PerformLayout();
            panel7.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgvSalesTransactions).EndInit();
            panel6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgvSalesByPaymentMethod).EndInit();
            tabPurchasesAnalysis.ResumeLayout(false);
            tabPurchasesAnalysis.PerformLayout();
            panel9.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgvPurchaseHistory).EndInit();
            panel8.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgvPurchasesByItem).EndInit();
            tabDailyReconciliation.ResumeLayout(false);
            tabDailyReconciliation.PerformLayout();
            grpNonCashPosition.ResumeLayout(false);
            grpNonCashPosition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nudReconciliationOpeningNonCash).EndInit();
            grpCashCountingCalculator.ResumeLayout(false);
            pnlCashDifferenceDisplay.ResumeLayout(false);
            pnlCashDifferenceDisplay.PerformLayout();
            pnlExpectedCashDisplay.ResumeLayout(false);
            pnlExpectedCashDisplay.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nudActualCashCounted).EndInit();
            grpReconciliationCashPosition.ResumeLayout(false);
            grpReconciliationCashPosition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nudReconciliationOpeningCash).EndInit();
            grpReconciliationCredit.ResumeLayout(false);
            grpReconciliationCredit.PerformLayout();
            grpReconciliationReceived.ResumeLayout(false);
            grpReconciliationReceived.PerformLayout();
            grpReconciliationSales.ResumeLayout(false);
            grpReconciliationSales.PerformLayout();
            ResumeLayout(false);
        }
    }
}
