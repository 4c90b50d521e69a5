using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra.Views
{
    /// <summary>
    /// Lists the repayments of one credit sale with the balance before and after each. A repayment
    /// can be reprinted, and an administrator can cancel one with a reason; the caller refreshes
    /// its balances afterwards.
    /// </summary>
    internal sealed class CreditPaymentHistoryForm : Form
    {
        private readonly int _creditSaleId;
        private readonly string _customerName;
        private readonly string _saleNumber;
        private readonly DataGridView _payments = new DataGridView();
        private readonly Button _reprint = new Button();
        private readonly Button _cancelPayment = new Button();

        internal CreditPaymentHistoryForm(int creditSaleId, string customerName, string saleNumber)
        {
            _creditSaleId = creditSaleId;
            _customerName = customerName;
            _saleNumber = saleNumber;

            Text = "Credit Payment History";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(1000, 520);
            MinimumSize = new Size(640, 360);
            Font = new Font("Segoe UI", 10F);
            BackColor = Color.White;

            Label title = new Label
            {
                Text = "Customer: " + customerName + "     Sale: " + saleNumber,
                Dock = DockStyle.Top,
                Height = 42,
                Padding = new Padding(12, 12, 12, 0),
                Font = new Font("Segoe UI", 11F, FontStyle.Bold)
            };

            CustomerDepositsView.ConfigureGrid(_payments);
            _payments.SelectionChanged += (_, _) => UpdateButtons();

            FlowLayoutPanel buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 54,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(8, 8, 8, 4)
            };
            Button close = new Button { Text = "Close", Size = new Size(100, 36), DialogResult = DialogResult.Cancel };
            _cancelPayment.Text = "Cancel Payment";
            _cancelPayment.Size = new Size(150, 36);
            _cancelPayment.BackColor = Color.Firebrick;
            _cancelPayment.ForeColor = Color.White;
            _cancelPayment.FlatStyle = FlatStyle.Flat;
            _cancelPayment.FlatAppearance.BorderSize = 0;
            _cancelPayment.Visible = UserSession.IsAdmin;
            _cancelPayment.Click += (_, _) => CancelSelectedPayment();
            _reprint.Text = "Print Receipt";
            _reprint.Size = new Size(140, 36);
            _reprint.Click += (_, _) => ReprintSelectedPayment();
            buttons.Controls.AddRange(new Control[] { close, _cancelPayment, _reprint });

            Controls.Add(_payments);
            Controls.Add(buttons);
            Controls.Add(title);
            CancelButton = close;

            // The payments load when the dialog is shown, so a failure is reported in a message
            // instead of escaping to the caller.
            Load += (_, _) => LoadPayments();
        }

        private void LoadPayments()
        {
            try
            {
                _payments.DataSource = DatabaseHelper.GetCreditPayments(_creditSaleId);
                _payments.Columns["PaymentId"].Visible = false;
                _payments.Columns["PaymentDate"].HeaderText = "Date";
                _payments.Columns["PaymentMethod"].HeaderText = "Method";
                _payments.Columns["PreviousBalance"].HeaderText = "Balance Before";
                _payments.Columns["NewBalance"].HeaderText = "Balance After";
                foreach (string column in new[] { "Amount", "PreviousBalance", "NewBalance" })
                {
                    _payments.Columns[column].DefaultCellStyle.Format = "N2";
                }
            }
            catch (Exception ex)
            {
                _payments.DataSource = null;
                MessageBox.Show(this, "Credit payment history could not be loaded.\n\n" + ex.Message,
                    "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateButtons();
        }

        private DataRow? SelectedPayment()
        {
            return _payments.CurrentRow?.DataBoundItem is DataRowView row ? row.Row : null;
        }

        private void UpdateButtons()
        {
            DataRow? payment = SelectedPayment();
            _reprint.Enabled = payment != null;
            _cancelPayment.Enabled = UserSession.IsAdmin && payment != null
                && Convert.ToString(payment["Status"]) == "Active";
        }

        private void ReprintSelectedPayment()
        {
            DataRow? payment = SelectedPayment();
            if (payment == null) return;
            try
            {
                // The ids make the receipt name the user who recorded this payment.
                using var receipt = new CreditPaymentReceiptForm(
                    _customerName,
                    _saleNumber,
                    Convert.ToDateTime(payment["PaymentDate"]),
                    Convert.ToDecimal(payment["PreviousBalance"]),
                    Convert.ToDecimal(payment["Amount"]),
                    Convert.ToDecimal(payment["NewBalance"]),
                    Convert.ToString(payment["PaymentMethod"]) ?? string.Empty,
                    Convert.ToString(payment["Reference"]) ?? string.Empty,
                    Convert.ToString(payment["Breakdown"]) ?? string.Empty,
                    _creditSaleId,
                    Convert.ToInt32(payment["PaymentId"]));
                receipt.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Unable to display the receipt.\n\n" + ex.Message,
                    "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks for the reason, then cancels the selected repayment; the rules for who and what may
        /// be cancelled are DatabaseHelper.CancelCreditPayment's.
        /// </summary>
        private void CancelSelectedPayment()
        {
            DataRow? payment = SelectedPayment();
            if (payment == null) return;
            int paymentId = Convert.ToInt32(payment["PaymentId"]);

            using Form reasonForm = new Form
            {
                Text = "Cancel Credit Payment - Reason Required",
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(460, 215),
                Font = Font
            };
            reasonForm.Controls.Add(new Label
            {
                Text = $"Cancel the repayment of {Convert.ToDecimal(payment["Amount"]):N2} made on {payment["PaymentDate"]}?\n" +
                       "The amount goes back onto the outstanding balance. Reason (required):",
                Location = new Point(15, 12),
                Size = new Size(430, 48)
            });
            TextBox reason = new TextBox
            {
                Location = new Point(15, 65),
                Size = new Size(430, 80),
                Multiline = true,
                MaxLength = 500,
                ScrollBars = ScrollBars.Vertical
            };
            Button confirm = new Button
            {
                Text = "Cancel Payment",
                Location = new Point(205, 160),
                Size = new Size(140, 36),
                DialogResult = DialogResult.OK
            };
            Button back = new Button
            {
                Text = "Back",
                Location = new Point(355, 160),
                Size = new Size(90, 36),
                DialogResult = DialogResult.Cancel
            };
            reasonForm.Controls.AddRange(new Control[] { reason, confirm, back });
            reasonForm.CancelButton = back;
            if (reasonForm.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                DatabaseHelper.CancelCreditPayment(_creditSaleId, paymentId, reason.Text);
                LoadPayments();
                MessageBox.Show(this, "The credit repayment was cancelled.", "DalleTra",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "The credit repayment could not be cancelled.\n\n" + ex.Message,
                    "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The list is reloaded, since the cancellation may have been saved before the
                // error.
                LoadPayments();
            }
        }
    }
}
