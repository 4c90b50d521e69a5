/*
 * Drives the reports view: a daily reconciliation for one chosen date, a cash counting calculator,
 * saving of each day's opening balances, and admin-only report previews. For reconciliation, the
 * day's totals come from the database. The opening cash and opening non-cash entered in two
 * numeric boxes are added to them to give expected cash and expected non-cash. The calculator
 * compares counted cash with the expected cash label, so that label must be filled first:
 * LoadDailyReconciliation fills it and then calls UpdateCashCountingCalculator. Shared fields
 * track the saved opening values, loading and restoring guards, the date on screen, and whether
 * cash has been counted. Each report button reads its DataTable into string columns and shows it
 * in a modal ReportPreviewForm.
 */
using DalleTra.Printing;
using DalleTra.Data;

using System;
using System.Data;
using System.Globalization;

using WinForms = System.Windows.Forms;


namespace DalleTra.Views
{
    public partial class ReportsView : WinForms.UserControl
    {
        /// <summary>
        /// Decides whether leaving the current date may go ahead when Opening Non-Cash has unsaved
        /// edits. It returns true to continue and false to stay. Yes saves first, No continues
        /// without saving, and Cancel, bad input or a failed save returns false.
        /// </summary>
        private bool ConfirmOpeningNonCashChanges()
        {
            if (!HasUnsavedOpeningNonCashChanges())
            {
                return true;
            }

            var result = WinForms.MessageBox.Show(
                "Opening Non-Cash has unsaved changes.\n\nYES — Save changes and continue.\nNO — Discard changes and continue.\nCANCEL — Stay on the current date.",
                "DalleTra",
                WinForms.MessageBoxButtons.YesNoCancel,
                WinForms.MessageBoxIcon.Warning);

            if (result == WinForms.DialogResult.Cancel)
            {
                return false;
            }

            if (result == WinForms.DialogResult.No)
            {
                return true;
            }

            // Reads the text in the editor child rather than Value, so digits typed but not yet
            // committed to Value are what gets saved.
            string input = nudReconciliationOpeningNonCash.Controls[1].Text;

            if (!decimal.TryParse(
                input,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out decimal amount))
            {
                WinForms.MessageBox.Show(
                    "Please enter a valid Opening Non-Cash amount.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return false;
            }

            // Typed text has not been clamped into the control's bounds the way Value is, so the
            // bounds are checked here before saving.
            if (amount < nudReconciliationOpeningNonCash.Minimum ||
                amount > nudReconciliationOpeningNonCash.Maximum)
            {
                WinForms.MessageBox.Show(
                    "Opening Non-Cash is outside the allowed range.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return false;
            }

            try
            {
                // Saves against loadedReconciliationDate, the date whose figures are on screen,
                // because during a date change the picker already holds the new date.
                DatabaseHelper.SaveDailyOpeningNonCash(
                    loadedReconciliationDate,
                    amount);

                // Moving the saved baseline to the new amount lets the status label show Saved and
                // stops the same edit from counting as unsaved again.
                openingNonCashHasSavedRecord = true;
                savedOpeningNonCash = amount;

                UpdateOpeningNonCashSaveStatus();
                return true;
            }
            catch (Exception ex)
            {
                WinForms.MessageBox.Show(
                    "Unable to save Opening Non-Cash.\n\n" + ex.Message,
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Error);

                return false;
            }
        }
        /// <summary>
        /// Sets the Opening Cash status label to one of three states from the typed text and the
        /// saved baseline. Example: with savedOpeningCash 500, text "500.00" parses equal, so it
        /// shows Saved if a record exists and Not Saved otherwise, while "450" or "abc" shows
        /// Unsaved Changes.
        /// </summary>
        private void UpdateOpeningCashSaveStatus()
        {
            string currentText = nudReconciliationOpeningCash.Controls[1].Text;

            bool parsed = decimal.TryParse(
                currentText,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out decimal currentAmount);

            // Text that does not parse counts as unsaved only when it holds something, so an
            // emptied box does not show Unsaved Changes.
            bool hasUnsavedChanges = parsed
                ? currentAmount != savedOpeningCash
                : !string.IsNullOrWhiteSpace(currentText);

            if (hasUnsavedChanges)
            {
                lblOpeningCashSaveStatus.Text = "Unsaved Changes";
                lblOpeningCashSaveStatus.ForeColor = System.Drawing.Color.DarkOrange;
                return;
            }

            if (openingCashHasSavedRecord)
            {
                lblOpeningCashSaveStatus.Text = "Saved";
                lblOpeningCashSaveStatus.ForeColor = System.Drawing.Color.ForestGreen;
                return;
            }

            lblOpeningCashSaveStatus.Text = "Not Saved";
            lblOpeningCashSaveStatus.ForeColor = System.Drawing.Color.Firebrick;
        }
        /// <summary>
        /// Shows counted cash against expected cash, reading the expected figure back from
        /// lblReconciliationExpectedCash. That label must be updated before this runs. If parsing
        /// fails, expectedCash ends at 0.
        /// </summary>
        private void UpdateCashCountingCalculator()
        {
            decimal expectedCash = 0m;
            decimal.TryParse(
                lblReconciliationExpectedCash.Text,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out expectedCash);

            lblCalculatorExpectedAmount.Text = expectedCash.ToString("N2");

            // Until a count has been entered, a zero difference would wrongly read as balanced, so
            // a neutral NOT COUNTED state is shown instead.
            if (!hasEnteredActualCashCount)
            {
                lblCashDifference.Text = "0.00";
                lblCashDifferenceStatus.Text = "NOT COUNTED";

                lblCashDifference.ForeColor = System.Drawing.Color.DarkSlateGray;
                lblCashDifferenceStatus.ForeColor = System.Drawing.Color.DimGray;
                pnlCashDifferenceDisplay.BackColor = System.Drawing.Color.WhiteSmoke;
                return;
            }

            decimal actualCash = nudActualCashCounted.Value;
            // Positive means more cash than expected. Example: expected 1,400.00 and counted 1,350
            // gives -50.00 and SHORT BY 50.00. Counted 1,450 gives EXCESS BY 50.00.
            decimal difference = actualCash - expectedCash;

            lblCashDifference.Text = difference.ToString("N2");

            if (difference == 0)
            {
                lblCashDifferenceStatus.Text = "CASH BALANCED";
                lblCashDifference.ForeColor = System.Drawing.Color.ForestGreen;
                lblCashDifferenceStatus.ForeColor = System.Drawing.Color.ForestGreen;
                pnlCashDifferenceDisplay.BackColor = System.Drawing.Color.Honeydew;
            }
            else if (difference < 0)
            {
                lblCashDifferenceStatus.Text = $"SHORT BY {Math.Abs(difference):N2}";
                lblCashDifference.ForeColor = System.Drawing.Color.Firebrick;
                lblCashDifferenceStatus.ForeColor = System.Drawing.Color.Firebrick;
                pnlCashDifferenceDisplay.BackColor = System.Drawing.Color.MistyRose;
            }
            else
            {
                lblCashDifferenceStatus.Text = $"EXCESS BY {difference:N2}";
                lblCashDifference.ForeColor = System.Drawing.Color.DarkOrange;
                lblCashDifferenceStatus.ForeColor = System.Drawing.Color.DarkOrange;
                pnlCashDifferenceDisplay.BackColor = System.Drawing.Color.FloralWhite;
            }
        }
        /// <summary>
        /// Fetches the day's totals for the picker's date and fills every reconciliation label.
        /// Only the first row is used. With no row it returns early, and labels from the previous
        /// load stay as they were. Every column read below must hold a value that Convert can turn
        /// into a number.
        /// </summary>
        private void LoadDailyReconciliation()
        {
            DataTable dt = DalleTra.Data.DatabaseHelper.GetDailyReconciliation(dtpReconciliationDate.Value.Date);

            if (dt.Rows.Count == 0)
                return;

            DataRow row = dt.Rows[0];

            decimal totalSales = Convert.ToDecimal(row["TotalSales"]);
            int saleCount = Convert.ToInt32(row["SaleCount"]);
            decimal cashReceived = Convert.ToDecimal(row["CashReceived"]);
            decimal mobileReceived = Convert.ToDecimal(row["MobileMoneyReceived"]);
            decimal cardReceived = Convert.ToDecimal(row["CardReceived"]);
            decimal bankTransferReceived = Convert.ToDecimal(row["BankTransferReceived"]);
            decimal otherReceived = Convert.ToDecimal(row["OtherReceived"]);
            decimal creditSales = Convert.ToDecimal(row["NewCreditSales"]);
            decimal creditPaidInitially = Convert.ToDecimal(row["CreditPaidInitially"]);
            decimal repaymentsReceived = Convert.ToDecimal(row["CreditRepaymentsReceived"]);
            decimal outstandingCredit = Convert.ToDecimal(row["NewCreditOutstanding"]);
            decimal cashExpenses = Convert.ToDecimal(row["CashExpenses"]);
            decimal nonCashExpenses = Convert.ToDecimal(row["NonCashExpenses"]);

            // Non-cash means every payment type except cash: mobile money, card, bank transfer and
            // other.
            decimal nonCashReceived = mobileReceived + cardReceived + bankTransferReceived + otherReceived;

            // The opening balances come from the controls' committed Value, not their typed text,
            // so the saved values must be loaded into the controls before this runs.
            decimal openingNonCash = nudReconciliationOpeningNonCash.Value;

            // Example: opening non-cash 200, non-cash received 800 and non-cash expenses 100 give
            // expected non-cash 900.
            decimal expectedNonCash =
                openingNonCash + nonCashReceived - nonCashExpenses;

            decimal totalReceived =
                cashReceived + mobileReceived + cardReceived +
                bankTransferReceived + otherReceived;

            decimal openingCash = nudReconciliationOpeningCash.Value;

            // Example: opening cash 500, cash received 1,200 and cash expenses 300 give expected
            // cash 1,400. Only cash flows count here. Credit figures are shown but play no part.
            decimal expectedCash =
                openingCash + cashReceived - cashExpenses;

            lblReconciliationTotalSales.Text = totalSales.ToString("N2");
            lblReconciliationSaleCount.Text = saleCount.ToString("N0");

            lblReconciliationCash.Text = cashReceived.ToString("N2");
            lblReconciliationMobileMoney.Text = mobileReceived.ToString("N2");
            lblReconciliationCard.Text = cardReceived.ToString("N2");
            lblReconciliationBankTransfer.Text = bankTransferReceived.ToString("N2");
            lblReconciliationOther.Text = otherReceived.ToString("N2");
            lblReconciliationTotalReceived.Text = totalReceived.ToString("N2");

            lblReconciliationNewCreditSales.Text = creditSales.ToString("N2");
            lblReconciliationInitialCredit.Text = creditPaidInitially.ToString("N2");
            lblReconciliationRepayments.Text = repaymentsReceived.ToString("N2");
            lblReconciliationNewOutstanding.Text = outstandingCredit.ToString("N2");

            lblReconciliationCashReceived.Text = cashReceived.ToString("N2");
            lblReconciliationCashExpenses.Text = cashExpenses.ToString("N2");
            // "N2" adds group separators, for example "1,400.00". The calculator and the
            // TextChanged handlers parse this text back with NumberStyles.Number, which accepts
            // them.
            lblReconciliationExpectedCash.Text = expectedCash.ToString("N2");

            lblReconciliationNonCashReceived.Text = nonCashReceived.ToString("N2");
            lblReconciliationNonCashExpenses.Text = nonCashExpenses.ToString("N2");
            lblReconciliationExpectedNonCash.Text = expectedNonCash.ToString("N2");

            // Runs last because it reads the expected cash label set just above.
            UpdateCashCountingCalculator();
        }

        private void btnGenerateReconciliation_Click(object sender, EventArgs e)
        {
            // When the confirmation is refused, nothing is reloaded and any edits on screen stay.
            if (!ConfirmBeforeLeavingReports())
            {
                return;
            }

            // The saved openings are loaded before the reconciliation, because
            // LoadDailyReconciliation reads them from the controls.
            LoadSavedOpeningCash();
            LoadSavedOpeningNonCash();
            LoadDailyReconciliation();
        }




        private void nudReconciliationOpeningCash_ValueChanged(object? sender, EventArgs e)
        {
            // While isLoadingOpeningCash is set, a programmatic change neither recomputes nor
            // touches the save status.
            if (isLoadingOpeningCash)
            {
                return;
            }

            LoadDailyReconciliation();
            UpdateOpeningCashSaveStatus();
        }

        /// <summary>
        /// Saves the typed Opening Cash for the picker's date. It then commits the amount to the
        /// control and refreshes the figures. Bad or out-of-range input shows a warning and returns
        /// focus to the box without saving.
        /// </summary>
        private void btnSaveOpeningCash_Click(object? sender, EventArgs e)
        {
            try
            {
                string input = nudReconciliationOpeningCash.Controls[1].Text;

                if (!decimal.TryParse(
                        input,
                        NumberStyles.Number,
                        CultureInfo.CurrentCulture,
                        out decimal amount))
                {
                    WinForms.MessageBox.Show(
                        "Please enter a valid Opening Cash amount.",
                        "DalleTra",
                        WinForms.MessageBoxButtons.OK,
                        WinForms.MessageBoxIcon.Warning);

                    nudReconciliationOpeningCash.Focus();
                    return;
                }

                if (amount < nudReconciliationOpeningCash.Minimum ||
                    amount > nudReconciliationOpeningCash.Maximum)
                {
                    WinForms.MessageBox.Show(
                        "Opening Cash is outside the allowed range.",
                        "DalleTra",
                        WinForms.MessageBoxButtons.OK,
                        WinForms.MessageBoxIcon.Warning);

                    nudReconciliationOpeningCash.Focus();
                    return;
                }

                DatabaseHelper.SaveDailyOpeningCash(
                    dtpReconciliationDate.Value.Date,
                    amount);

                // The baseline is updated before Value is assigned, so any ValueChanged this
                // raises already sees the new saved amount and reports Saved.
                openingCashHasSavedRecord = true;
                savedOpeningCash = amount;

                // Writing Value commits the typed text. If the value is unchanged, no ValueChanged
                // fires, so the explicit reload and status update below still run.
                nudReconciliationOpeningCash.Value = amount;

                LoadDailyReconciliation();
                UpdateOpeningCashSaveStatus();

                WinForms.MessageBox.Show(
                    "Opening Cash saved successfully.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                WinForms.MessageBox.Show(
                    "Unable to save Opening Cash.\n\n" + ex.Message,
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Same flow as the Opening Cash save, applied to the non-cash opening balance and its
        /// status label.
        /// </summary>
        private void btnSaveOpeningNonCash_Click(object? sender, EventArgs e)
        {
            try
            {
                string input = nudReconciliationOpeningNonCash.Controls[1].Text;

                if (!decimal.TryParse(
                        input,
                        NumberStyles.Number,
                        CultureInfo.CurrentCulture,
                        out decimal amount))
                {
                    WinForms.MessageBox.Show(
                        "Please enter a valid Opening Non-Cash amount.",
                        "DalleTra",
                        WinForms.MessageBoxButtons.OK,
                        WinForms.MessageBoxIcon.Warning);

                    nudReconciliationOpeningNonCash.Focus();
                    return;
                }

                if (amount < nudReconciliationOpeningNonCash.Minimum ||
                    amount > nudReconciliationOpeningNonCash.Maximum)
                {
                    WinForms.MessageBox.Show(
                        "Opening Non-Cash is outside the allowed range.",
                        "DalleTra",
                        WinForms.MessageBoxButtons.OK,
                        WinForms.MessageBoxIcon.Warning);

                    nudReconciliationOpeningNonCash.Focus();
                    return;
                }

                DatabaseHelper.SaveDailyOpeningNonCash(
                    dtpReconciliationDate.Value.Date,
                    amount);

                // Baseline first, so the status computed after the commit below compares against
                // the newly saved amount.
                openingNonCashHasSavedRecord = true;
                savedOpeningNonCash = amount;

                nudReconciliationOpeningNonCash.Value = amount;

                LoadDailyReconciliation();
                UpdateOpeningNonCashSaveStatus();

                WinForms.MessageBox.Show(
                    "Opening Non-Cash saved successfully.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                WinForms.MessageBox.Show(
                    "Unable to save Opening Non-Cash.\n\n" + ex.Message,
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Recomputes expected cash on every keystroke, before the control commits its Value. Text
        /// that does not parse counts as 0. Cash received and expenses are read back from their
        /// labels, so they reflect the last LoadDailyReconciliation. Example: typing "750" with
        /// 1,200.00 received and 300.00 expenses shows 1,650.00.
        /// </summary>
        private void nudReconciliationOpeningCash_TextChanged(object? sender, EventArgs e)
        {
            string input = nudReconciliationOpeningCash.Controls[1].Text;

            if (!decimal.TryParse(input, out decimal openingCash))
            {
                openingCash = 0m;
            }

            decimal cashReceived = 0;
            decimal.TryParse(lblReconciliationCashReceived.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out cashReceived);

            decimal cashExpenses = 0;
            decimal.TryParse(lblReconciliationCashExpenses.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out cashExpenses);

            decimal expectedCash = openingCash + cashReceived - cashExpenses;

            lblReconciliationExpectedCash.Text = expectedCash.ToString("N2");

            // The calculator reads the expected cash label, so it is refreshed right after that
            // label changes.
            UpdateCashCountingCalculator();

            if (!isLoadingOpeningCash)
            {
                UpdateOpeningCashSaveStatus();
            }
        }
        /// <summary>
        /// Live recompute of expected non-cash from the typed text and the received and expense
        /// labels. Unparseable input counts as 0. Only cash feeds the counting calculator, so this
        /// does not refresh it.
        /// </summary>
        private void nudReconciliationOpeningNonCash_TextChanged(object? sender, EventArgs e)
        {
            string input = nudReconciliationOpeningNonCash.Controls[1].Text;

            decimal openingNonCash = 0;

            decimal.TryParse(
                input,
                System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.CurrentCulture,
                out openingNonCash);

            decimal nonCashReceived = 0;

            decimal.TryParse(
                lblReconciliationNonCashReceived.Text,
                System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.CurrentCulture,
                out nonCashReceived);

            decimal nonCashExpenses = 0;

            decimal.TryParse(
                lblReconciliationNonCashExpenses.Text,
                System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.CurrentCulture,
                out nonCashExpenses);

            decimal expectedNonCash =
                openingNonCash + nonCashReceived - nonCashExpenses;

            lblReconciliationExpectedNonCash.Text =
                expectedNonCash.ToString("N2");

            if (!isLoadingOpeningNonCash)
            {
                UpdateOpeningNonCashSaveStatus();
            }
        }
        private void dtpReconciliationDate_ValueChanged(object? sender, EventArgs e)
        {
            // Set while the picker is being put back below, so the restoring assignment does not
            // re-enter this handler and prompt again.
            if (isRestoringReconciliationDate)
            {
                return;
            }

            DateTime newDate = dtpReconciliationDate.Value.Date;

            // The comparison uses only the date part, so re-selecting the same day neither prompts
            // nor reloads.
            if (newDate == loadedReconciliationDate)
            {
                return;
            }

            // When leaving is refused, the picker is put back to the date still on screen. The
            // finally clears the guard even if the assignment throws.
            if (!ConfirmBeforeLeavingReports())
            {
                isRestoringReconciliationDate = true;
                try
                {
                    dtpReconciliationDate.Value = loadedReconciliationDate;
                }
                finally
                {
                    isRestoringReconciliationDate = false;
                }

                return;
            }

            // Recorded first so later loads and saves target the new date.
            loadedReconciliationDate = newDate;
            // Setting Value to 0 can raise ValueChanged, which marks the cash as counted. The flag
            // is therefore cleared after it, so the new date starts as NOT COUNTED.
            nudActualCashCounted.Value = 0;
            hasEnteredActualCashCount = false;

            LoadSavedOpeningCash();
            LoadSavedOpeningNonCash();
            LoadDailyReconciliation();
        }

        /// <summary>
        /// Any committed change, including to 0, counts as an entered count, so 0 against an
        /// expected 0 reads as CASH BALANCED.
        /// </summary>
        private void nudActualCashCounted_ValueChanged(object? sender, EventArgs e)
        {
            hasEnteredActualCashCount = true;
            UpdateCashCountingCalculator();
        }

        /// <summary>
        /// Repeats the calculator's comparison on the typed text, so the difference updates before
        /// Value commits. If the text does not parse, for example when empty or only "-", it
        /// returns and the last display stays. Example: typing "1,400" with an expected 1,400.00
        /// shows CASH BALANCED.
        /// </summary>
        private void nudActualCashCounted_TextChanged(object? sender, EventArgs e)
        {
            string input = nudActualCashCounted.Controls[1].Text;

            if (!decimal.TryParse(
                input,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out decimal actualCash))
            {
                return;
            }

            hasEnteredActualCashCount = true;

            decimal expectedCash = 0m;
            decimal.TryParse(
                lblReconciliationExpectedCash.Text,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out expectedCash);

            lblCalculatorExpectedAmount.Text = expectedCash.ToString("N2");

            decimal difference = actualCash - expectedCash;

            lblCashDifference.Text = difference.ToString("N2");

            if (difference == 0)
            {
                lblCashDifferenceStatus.Text = "CASH BALANCED";
                lblCashDifference.ForeColor = System.Drawing.Color.ForestGreen;
                lblCashDifferenceStatus.ForeColor = System.Drawing.Color.ForestGreen;
                pnlCashDifferenceDisplay.BackColor = System.Drawing.Color.Honeydew;
            }
            else if (difference < 0)
            {
                lblCashDifferenceStatus.Text = $"SHORT BY {Math.Abs(difference):N2}";
                lblCashDifference.ForeColor = System.Drawing.Color.Firebrick;
                lblCashDifferenceStatus.ForeColor = System.Drawing.Color.Firebrick;
                pnlCashDifferenceDisplay.BackColor = System.Drawing.Color.MistyRose;
            }
            else
            {
                lblCashDifferenceStatus.Text = $"EXCESS BY {difference:N2}";
                lblCashDifference.ForeColor = System.Drawing.Color.DarkOrange;
                lblCashDifferenceStatus.ForeColor = System.Drawing.Color.DarkOrange;
                pnlCashDifferenceDisplay.BackColor = System.Drawing.Color.FloralWhite;
            }
        }

        private void btnClearCashCount_Click(object? sender, EventArgs e)
        {
            // The reset to 0 may mark the cash as counted through ValueChanged. The flag is
            // cleared afterwards, and the refresh then shows NOT COUNTED.
            nudActualCashCounted.Value = 0;
            hasEnteredActualCashCount = false;

            UpdateCashCountingCalculator();
        }

        /// <summary>
        /// Admin-only report of gross profit per product for the From–To range, both dates
        /// inclusive of day only. Each figure is preformatted as a string so the preview shows it
        /// exactly as formatted. Quantity uses two decimals, so fractional amounts show.
        /// </summary>
        private void BtnViewProductProfit_Click(object? sender, EventArgs e)
        {
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                WinForms.MessageBox.Show(
                    "Only administrators can access this report.",
                    "Access Denied",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return;
            }

            DateTime fromDate = dtpReportFrom.Value.Date;
            DateTime toDate = dtpReportTo.Value.Date;

            // Equal dates are allowed and give a single-day report. Only a reversed range is
            // refused.
            if (fromDate > toDate)
            {
                WinForms.MessageBox.Show(
                    "The From date cannot be later than the To date.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return;
            }

            DataTable profitTable =
                DatabaseHelper.GetProductGrossProfitReport(fromDate, toDate);

            if (profitTable.Rows.Count == 0)
            {
                WinForms.MessageBox.Show(
                    "No product sales found for the selected period.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Information);

                return;
            }

            DataTable reportTable = new DataTable();
            reportTable.Columns.Add("Product / Service", typeof(string));
            reportTable.Columns.Add("Qty Sold", typeof(string));
            reportTable.Columns.Add("Sales Revenue", typeof(string));
            reportTable.Columns.Add("Cost of Goods Sold", typeof(string));
            reportTable.Columns.Add("Gross Profit", typeof(string));

            foreach (DataRow row in profitTable.Rows)
            {
                reportTable.Rows.Add(
                    Convert.ToString(row["Product"]),
                    Convert.ToDecimal(row["QuantitySold"]).ToString("N2"),
                    Convert.ToDecimal(row["SalesRevenue"]).ToString("N2"),
                    Convert.ToDecimal(row["CostOfGoodsSold"]).ToString("N2"),
                    Convert.ToDecimal(row["GrossProfit"]).ToString("N2"));
            }

            // ShowDialog keeps the form alive after it closes, so the using block is what disposes
            // it.
            using (ReportPreviewForm preview =
                new ReportPreviewForm(
                    "PRODUCT GROSS PROFIT REPORT",
                    fromDate,
                    toDate,
                    reportTable,
                    null,
                    null))
            {
                preview.ShowDialog(this);
            }
        }

        /// <summary>
        /// Admin-only summary of expenses per category over the From–To range. Entry counts use
        /// "N0" and totals use "N2".
        /// </summary>
        private void BtnViewExpenseSummary_Click(object? sender, EventArgs e)
        {
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                WinForms.MessageBox.Show(
                    "Only administrators can access this report.",
                    "Access Denied",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return;
            }

            DateTime fromDate = dtpReportFrom.Value.Date;
            DateTime toDate = dtpReportTo.Value.Date;

            if (fromDate > toDate)
            {
                WinForms.MessageBox.Show(
                    "The From date cannot be later than the To date.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return;
            }

            DataTable expenseTable =
                DatabaseHelper.GetExpenseSummaryByCategory(fromDate, toDate);

            if (expenseTable.Rows.Count == 0)
            {
                WinForms.MessageBox.Show(
                    "No expenses found for the selected period.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Information);

                return;
            }

            DataTable reportTable = new DataTable();
            reportTable.Columns.Add("Expense Category", typeof(string));
            reportTable.Columns.Add("Entries", typeof(string));
            reportTable.Columns.Add("Total Amount", typeof(string));

            foreach (DataRow row in expenseTable.Rows)
            {
                reportTable.Rows.Add(
                    Convert.ToString(row["Category"]),
                    Convert.ToInt32(row["ExpenseCount"]).ToString("N0"),
                    Convert.ToDecimal(row["TotalAmount"]).ToString("N2"));
            }

            using (ReportPreviewForm preview =
                new ReportPreviewForm(
                    "EXPENSE SUMMARY REPORT",
                    fromDate,
                    toDate,
                    reportTable,
                    null,
                    null))
            {
                preview.ShowDialog(this);
            }
        }

        /// <summary>
        /// Admin-only snapshot of current stock with no date range, so today is passed as both
        /// dates. It makes two passes: the first counts and totals, the second builds the display
        /// rows, and summary rows come last.
        /// </summary>
        private void BtnViewInventoryValuation_Click(object? sender, EventArgs e)
        {
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                WinForms.MessageBox.Show(
                    "Only administrators can access this report.",
                    "Access Denied",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return;
            }

            DataTable inventoryTable =
                DatabaseHelper.GetInventoryValuationReport();

            if (inventoryTable.Rows.Count == 0)
            {
                WinForms.MessageBox.Show(
                    "No inventory items found.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Information);

                return;
            }

            int totalItems = inventoryTable.Rows.Count;
            int itemsInStock = 0;
            int itemsOutStock = 0;
            decimal totalInventoryValue = 0;

            foreach (DataRow row in inventoryTable.Rows)
            {
                decimal currentStock = Convert.ToDecimal(row["CurrentStock"]);
                decimal inventoryValue = Convert.ToDecimal(row["InventoryValue"]);

                // Zero or negative stock counts as out of stock. Example: stocks 5, 0 and -2 give
                // 1 with stock and 2 out.
                if (currentStock > 0)
                    itemsInStock++;
                else
                    itemsOutStock++;

                totalInventoryValue += inventoryValue;
            }

            DataTable reportTable = new DataTable();
            reportTable.Columns.Add("Inventory Item", typeof(string));
            reportTable.Columns.Add("Unit", typeof(string));
            reportTable.Columns.Add("Current Stock", typeof(string));
            reportTable.Columns.Add("Avg. Unit Cost", typeof(string));
            reportTable.Columns.Add("Inventory Value", typeof(string));

            foreach (DataRow row in inventoryTable.Rows)
            {
                reportTable.Rows.Add(
                    Convert.ToString(row["InventoryItem"]),
                    Convert.ToString(row["Unit"]),
                    Convert.ToDecimal(row["CurrentStock"]).ToString("N2"),
                    Convert.ToDecimal(row["AverageUnitCost"]).ToString("N2"),
                    Convert.ToDecimal(row["InventoryValue"]).ToString("N2"));
            }

            // A blank row separates items from the summary. Summary values sit in the last column
            // so they line up under Inventory Value.
            reportTable.Rows.Add("", "", "", "", "");
            reportTable.Rows.Add("INVENTORY VALUATION SUMMARY", "", "", "", "");
            reportTable.Rows.Add("Total Inventory Items", "", "", "", totalItems.ToString("N0"));
            reportTable.Rows.Add("Items With Stock", "", "", "", itemsInStock.ToString("N0"));
            reportTable.Rows.Add("Items Out of Stock", "", "", "", itemsOutStock.ToString("N0"));
            reportTable.Rows.Add("TOTAL INVENTORY VALUE", "", "", "", totalInventoryValue.ToString("N2"));

            using (ReportPreviewForm preview =
                new ReportPreviewForm(
                    "INVENTORY VALUATION REPORT",
                    DateTime.Today,
                    DateTime.Today,
                    reportTable,
                    null,
                    null))
            {
                preview.ShowDialog(this);
            }
        }

        /// <summary>
        /// Admin-only report of purchases per inventory item over its own From–To pickers. Totals
        /// are summed in the same pass that builds the rows.
        /// </summary>
        private void btnViewPurchasesAnalysis_Click(object? sender, EventArgs e)
        {
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                WinForms.MessageBox.Show(
                    "Only administrators can access this report.",
                    "Access Denied",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return;
            }

            DateTime fromDate = dtpPurchasesFrom.Value.Date;
            DateTime toDate = dtpPurchasesTo.Value.Date;

            if (fromDate > toDate)
            {
                WinForms.MessageBox.Show(
                    "The From date cannot be later than the To date.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Warning);

                return;
            }

            DataTable purchasesTable =
                DatabaseHelper.GetPurchasesByInventoryItem(fromDate, toDate);

            if (purchasesTable.Rows.Count == 0)
            {
                WinForms.MessageBox.Show(
                    "No purchases found for the selected period.",
                    "DalleTra",
                    WinForms.MessageBoxButtons.OK,
                    WinForms.MessageBoxIcon.Information);

                return;
            }

            DataTable reportTable = new DataTable();
            reportTable.Columns.Add("Inventory Item", typeof(string));
            reportTable.Columns.Add("Unit", typeof(string));
            reportTable.Columns.Add("Qty Purchased", typeof(string));
            reportTable.Columns.Add("Avg. Unit Cost", typeof(string));
            reportTable.Columns.Add("Total Cost", typeof(string));

            int totalItems = purchasesTable.Rows.Count;
            decimal totalQuantity = 0;
            decimal totalCost = 0;

            foreach (DataRow row in purchasesTable.Rows)
            {
                decimal quantityPurchased = Convert.ToDecimal(row["QuantityPurchased"]);
                decimal rowCost = Convert.ToDecimal(row["TotalCost"]);

                totalQuantity += quantityPurchased;
                totalCost += rowCost;

                reportTable.Rows.Add(
                    Convert.ToString(row["InventoryItem"]),
                    Convert.ToString(row["Unit"]),
                    quantityPurchased.ToString("N2"),
                    Convert.ToDecimal(row["AverageUnitCost"]).ToString("N2"),
                    rowCost.ToString("N2"));
            }

            reportTable.Rows.Add("", "", "", "", "");
            reportTable.Rows.Add("PURCHASES ANALYSIS SUMMARY", "", "", "", "");
            // The item count and total quantity go in the Qty Purchased column, and total cost
            // goes under Total Cost. Example: rows costing 120.00 and 80.50 give 200.50.
            reportTable.Rows.Add("Total Inventory Items Purchased", "", totalItems.ToString("N0"), "", "");
            reportTable.Rows.Add("Total Quantity Purchased", "", totalQuantity.ToString("N2"), "", "");
            reportTable.Rows.Add("TOTAL PURCHASES COST", "", "", "", totalCost.ToString("N2"));

            using (ReportPreviewForm preview =
                new ReportPreviewForm(
                    "PURCHASES ANALYSIS REPORT",
                    fromDate,
                    toDate,
                    reportTable,
                    null,
                    null))
            {
                preview.ShowDialog(this);
            }
        }


        protected override void Dispose(bool disposing)
        {
            // Disposes the components container only when called from Dispose rather than a
            // finalizer, and then lets the base control release the rest.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
