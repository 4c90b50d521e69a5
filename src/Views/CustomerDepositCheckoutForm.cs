/*
 * Settles one sale with a customer's deposit balance, collecting any remainder through a single
 * payment method or a split. The constructor checks the total, places the controls at fixed
 * positions, loads accounts with an available balance and selects the first. If the total is
 * invalid, it throws before any control is built. If loading fails, it disables Continue and
 * rethrows, so the caller gets an exception instead of a dialog. Changing the amount, method or
 * account runs RefreshAmounts, which recomputes the remainder and enables the matching inputs.
 * Confirm validates again, builds the payment list and fills the result properties only on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra.Views
{
    /// <summary>Settles one sale using a deposit balance and optional extra payment.</summary>
    internal sealed class CustomerDepositCheckoutForm : Form
    {
        /// <summary>
        /// Fixed at construction. Every limit on the applied deposit is checked against it.
        /// </summary>
        private readonly decimal _saleTotal;
        private readonly ComboBox _account = new ComboBox();
        private readonly NumericUpDown _apply = new NumericUpDown();
        private readonly ComboBox _method = new ComboBox();
        private readonly NumericUpDown _tendered = new NumericUpDown();
        private readonly TextBox _reference = new TextBox();
        private readonly Label _available = new Label();
        private readonly Label _extra = new Label();
        private readonly Button _confirm = new Button();

        /// <summary>
        /// These results are set only by Confirm just before DialogResult becomes OK, so they
        /// should be read only after ShowDialog returns OK. NewPayments starts as an empty list.
        /// </summary>
        internal int DepositId { get; private set; }
        internal decimal AppliedAmount { get; private set; }
        internal List<SalePaymentData> NewPayments { get; private set; } =
            new List<SalePaymentData>();
        internal decimal NewAmountTendered { get; private set; }
        internal decimal NewChange { get; private set; }

        internal CustomerDepositCheckoutForm(decimal saleTotal, int? customerId = null)
        {
            // The total must be positive with at most two decimals. For example, 12.345 rounds to
            // 12.35, which differs, so it throws, as do 0 and negative totals.
            if (saleTotal <= 0M || decimal.Round(saleTotal, 2) != saleTotal)
            {
                throw new ArgumentOutOfRangeException(nameof(saleTotal));
            }
            _saleTotal = saleTotal;

            Text = "Pay Using Customer Deposit";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(640, 440);
            Font = new Font("Segoe UI", 10F);

            AddLabel("Choose the customer's deposit account", 20, 18, 580);
            _account.SetBounds(20, 43, 595, 30);
            _account.DropDownStyle = ComboBoxStyle.DropDownList;
            _account.SelectedIndexChanged += (_, __) => AccountChanged();
            Controls.Add(_account);

            AddLabel("Available deposit:", 20, 86, 170);
            _available.SetBounds(200, 86, 360, 26);
            _available.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
            Controls.Add(_available);

            AddLabel("Sale total:", 20, 121, 170);
            AddLabel(_saleTotal.ToString("N2"), 200, 121, 250);

            AddLabel("Deposit to apply:", 20, 162, 170);
            _apply.DecimalPlaces = 2;
            // A placeholder ceiling that AccountChanged replaces with the lower of the balance and
            // the sale total.
            _apply.Maximum = 999999999999M;
            _apply.ThousandsSeparator = true;
            _apply.SetBounds(200, 158, 175, 29);
            _apply.ValueChanged += (_, __) => RefreshAmounts();
            // Also hooks the inner text box so that typing, not just a committed value, updates
            // the additional amount and the controls.
            foreach (Control child in _apply.Controls)
            {
                if (child is TextBoxBase input)
                {
                    input.TextChanged += (_, __) => RefreshAmounts();
                }
            }
            Controls.Add(_apply);

            AddLabel("Additional payment:", 20, 201, 225);
            _extra.SetBounds(265, 198, 180, 30);
            _extra.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            Controls.Add(_extra);

            AddLabel("Payment method", 20, 246, 220);
            _method.SetBounds(20, 270, 220, 30);
            _method.DropDownStyle = ComboBoxStyle.DropDownList;
            _method.Items.AddRange(new object[]
            {
                "Cash", "Mobile Money", "Card", "Bank Transfer", "Other", "Split Payment"
            });
            _method.SelectedIndexChanged += (_, __) => RefreshAmounts();
            Controls.Add(_method);

            AddLabel("Cash tendered", 255, 246, 145);
            _tendered.SetBounds(255, 270, 145, 30);
            _tendered.DecimalPlaces = 2;
            _tendered.Maximum = 999999999999M;
            _tendered.ThousandsSeparator = true;
            Controls.Add(_tendered);

            AddLabel("Reference (optional)", 410, 246, 200);
            _reference.SetBounds(410, 270, 205, 30);
            _reference.MaxLength = 255;
            Controls.Add(_reference);

            AddLabel(
                "Only a completed sale will use the deposit. No money is" + "\n" +
                "collected twice when an existing deposit is applied.",
                20, 320, 585, 47);

            _confirm.Text = "Continue";
            _confirm.SetBounds(400, 382, 110, 36);
            _confirm.Click += (_, __) => Confirm();
            Controls.Add(_confirm);

            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(520, 382, 95, 36);
            Controls.Add(cancel);

            // Enter runs Confirm, and Escape or Cancel closes the dialog with DialogResult.Cancel.
            AcceptButton = _confirm;
            CancelButton = cancel;

            try
            {
                DataTable accounts = CustomerDepositLedger.GetAvailableAccounts();
                if (customerId.HasValue)
                {
                    // Walks backwards so that removing a row does not shift rows not yet checked.
                    for (int i = accounts.Rows.Count - 1; i >= 0; i--)
                    {
                        if (Convert.ToInt32(accounts.Rows[i]["CustomerId"]) != customerId.Value)
                        {
                            accounts.Rows.RemoveAt(i);
                        }
                    }
                }
                // With no rows left, this throw reaches the catch below, which disables Continue
                // and rethrows.
                if (accounts.Rows.Count == 0)
                {
                    throw new InvalidOperationException(
                        customerId.HasValue
                            ? "This customer has no available deposit balance."
                            : "No customer deposit account has an available balance.");
                }
                foreach (DataRow row in accounts.Rows)
                {
                    row["Display"] = row["Customer"] + " — " + row["DepositNumber"];
                }
                _account.DisplayMember = "Display";
                _account.ValueMember = "Id";
                _account.DataSource = accounts;
                // AccountChanged is also called directly, so the balance label and the apply
                // ceiling are set whether or not the selection change raised the event.
                _account.SelectedIndex = 0;
                AccountChanged();
                _method.SelectedIndex = 0;
            }
            catch
            {
                _confirm.Enabled = false;
                throw;
            }
        }

        private void AddLabel(string text, int x, int y, int width, int height = 26)
        {
            Controls.Add(new Label
            {
                Text = text,
                Location = new Point(x, y),
                Size = new Size(width, height),
                AutoSize = false
            });
        }

        /// <summary>
        /// 0 when nothing is selected. A zero balance sets the apply ceiling to 0, which keeps
        /// Continue disabled.
        /// </summary>
        private decimal SelectedBalance
        {
            get
            {
                DataRowView row = _account.SelectedItem as DataRowView;
                return row == null ? 0M : Convert.ToDecimal(row["Balance"]);
            }
        }

        /// <summary>
        /// Caps the applied deposit at the lower of balance and sale total and preselects that cap.
        /// Balance 300 with total 450 applies 300 and leaves 150 extra; balance 800 with total 450
        /// applies 450 and leaves 0.
        /// </summary>
        private void AccountChanged()
        {
            decimal balance = SelectedBalance;
            _available.Text = balance.ToString("N2");
            _apply.Maximum = Math.Min(balance, _saleTotal);
            _apply.Value = _apply.Maximum;
            RefreshAmounts();
        }

        /// <summary>Updates the remaining payment and controls.</summary>
        private void RefreshAmounts()
        {
            // Parses the live text rather than Value, so half-typed or out-of-range input disables
            // the method, tendered, reference and Continue controls until it is valid.
            decimal apply;
            if (!decimal.TryParse(
                    _apply.Text,
                    NumberStyles.Number,
                    CultureInfo.CurrentCulture,
                    out apply)
                || apply < 0M
                || apply > _apply.Maximum
                || apply > SelectedBalance
                || apply > _saleTotal)
            {
                _extra.Text = "—";
                _method.Enabled = _tendered.Enabled = _reference.Enabled = _confirm.Enabled = false;
                return;
            }

            // Continue needs a positive amount applied; a zero entry keeps it disabled even though
            // the other controls follow the remainder.
            _confirm.Enabled = apply > 0M;
            decimal extra = _saleTotal - apply;
            _extra.Text = extra.ToString("N2");
            bool paysExtra = extra > 0M;
            _method.Enabled = paysExtra;
            // Tendered is editable only for cash. Reference is editable for any single method
            // except Split Payment.
            bool cash = paysExtra && _method.Text == "Cash";
            _tendered.Enabled = cash;
            _reference.Enabled = paysExtra && _method.Text != "Split Payment";
            // Non-cash resets tendered to 0. Cash raises tendered to the remainder if it is lower
            // but never lowers a larger amount, e.g. 200 stays 200 when 150 is due.
            if (!cash)
            {
                _tendered.Value = 0M;
            }
            else if (_tendered.Value < extra)
            {
                _tendered.Value = extra;
            }
        }

        private void Confirm()
        {
            try
            {
                decimal apply;
                // Repeats the RefreshAmounts checks, with the amount now required to be above
                // zero.
                if (_account.SelectedValue == null
                    || !decimal.TryParse(
                        _apply.Text,
                        NumberStyles.Number,
                        CultureInfo.CurrentCulture,
                        out apply)
                    || apply <= 0M
                    || apply > _apply.Maximum
                    || apply > SelectedBalance
                    || apply > _saleTotal)
                {
                    throw new InvalidOperationException("Choose a deposit and a valid amount to apply.");
                }
                decimal extra = _saleTotal - apply;
                List<SalePaymentData> payments = new List<SalePaymentData>();
                if (extra > 0M)
                {
                    if (_method.Text == "Split Payment")
                    {
                        // The split dialog allocates only the remainder. Cancelling it returns
                        // with no results set and leaves this dialog open.
                        using (SplitPaymentForm split = new SplitPaymentForm(extra))
                        {
                            split.Text = "Allocate Additional Payment";
                            if (split.ShowDialog(this) != DialogResult.OK)
                            {
                                return;
                            }
                            payments = split.Payments;
                        }
                    }
                    else
                    {
                        bool cash = _method.Text == "Cash";
                        // Non-cash methods are recorded as tendering exactly the remainder with no
                        // change. For cash, 200 tendered against 150 gives 50 change.
                        decimal tendered = cash ? _tendered.Value : extra;
                        if (tendered < extra)
                        {
                            throw new InvalidOperationException(
                                "Cash tendered is less than the additional payment.");
                        }
                        payments.Add(new SalePaymentData
                        {
                            PaymentMethod = _method.Text,
                            Amount = extra,
                            AmountTendered = tendered,
                            ChangeAmount = cash ? tendered - extra : 0M,
                            Reference = _reference.Text.Trim()
                        });
                    }
                }
                // Results are assigned only after every check and sub-dialog has passed.
                DepositId = Convert.ToInt32(_account.SelectedValue);
                AppliedAmount = apply;
                NewPayments = payments;
                NewAmountTendered = 0M;
                NewChange = 0M;
                // Totals across all payments. With no remainder the list is empty and both totals
                // stay 0.
                foreach (SalePaymentData payment in payments)
                {
                    NewAmountTendered += payment.AmountTendered;
                    NewChange += payment.ChangeAmount;
                }
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Validation messages and any other exception are shown as a warning, and the
                // dialog stays open for correction.
                MessageBox.Show(
                    ex.Message,
                    "Customer Deposit Checkout",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }
    }
}
