/*
 * A modal dialog that gathers one repayment against a credit sale and hands the result back
 * through read-only properties, which the caller reads after ShowDialog returns OK. The
 * constructor runs InitializeComponent, stores the balance and optional customer id, then calls
 * BuildForm to lay out the controls. On save, the amount must lie above zero and at most the
 * balance. "Split Payment" and "Customer Deposit" then open a second dialog whose results fill
 * PaymentAllocations, the deposit fields and a readable PaymentBreakdown. Any exception while
 * preparing the repayment keeps this dialog open and shows its message.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DalleTra.Views
{
    public class RecordCreditPaymentForm : Form
    {
        /// <summary>
        /// Fixed at construction. It is shown in the balance label and is the upper limit for the
        /// amount in btnSave_Click.
        /// </summary>
        private readonly decimal _outstandingBalance;
        /// <summary>
        /// Read only on the "Customer Deposit" path, where null or a value of zero or less stops
        /// the save with a message.
        /// </summary>
        private readonly int? _customerId;
        /// <summary>
        /// Assigned in BuildForm, which the constructor always calls, so these controls are set
        /// before any property or handler reads them.
        /// </summary>
        private Label lblCustomerValue = null!;
        private Label lblSaleNumberValue = null!;
        private Label lblOutstandingValue = null!;
        private NumericUpDown nudPaymentAmount = null!;
        private ComboBox cboPaymentMethod = null!;
        private TextBox txtReference = null!;
        private TextBox txtNotes = null!;
        private Button btnSave = null!;
        private Button btnCancel = null!;
        /// <summary>
        /// Nothing in this class assigns it, so the null check in Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null!;

        public decimal PreviousBalance => _outstandingBalance;
        public decimal PaymentAmount => nudPaymentAmount.Value;
        /// <summary>
        /// Falls back to an empty string when nothing is selected. BuildForm selects index 0, so
        /// this normally starts as "Cash".
        /// </summary>
        public string PaymentMethod => cboPaymentMethod.SelectedItem?.ToString() ?? string.Empty;
        public string Reference => txtReference.Text.Trim();
        public string Notes => txtNotes.Text.Trim();
        /// <summary>
        /// Set only on the "Customer Deposit" path and reset to null on every save attempt.
        /// </summary>
        public int? DepositId { get; private set; }
        public decimal DepositApplied { get; private set; }
        /// <summary>
        /// Compares against the exact item strings added to cboPaymentMethod, so renaming an item
        /// there changes this result.
        /// </summary>
        public bool UsesAllocatedPayment => PaymentMethod == "Split Payment" || PaymentMethod == "Customer Deposit";
        /// <summary>
        /// Replaced with a new list on each save attempt. For single-method payments it stays
        /// empty, and the caller has only PaymentAmount and PaymentMethod.
        /// </summary>
        public System.Collections.Generic.List<Data.SalePaymentData> PaymentAllocations { get; private set; } = new();
        /// <summary>
        /// Filled only when UsesAllocatedPayment is true; otherwise it stays empty.
        /// </summary>
        public string PaymentBreakdown { get; private set; } = string.Empty;

        public RecordCreditPaymentForm(string customerName, string saleNumber, decimal outstandingBalance, int? customerId = null)
        {
            // Runs first so BuildForm can then replace the designer's 800x450 ClientSize with
            // 470x520.
            InitializeComponent();
            // Must be stored before BuildForm runs, because the balance label formats this value
            // when it is created.
            _outstandingBalance = outstandingBalance;
            _customerId = customerId;
            BuildForm(customerName, saleNumber);
        }

        private void BuildForm(string customerName, string saleNumber)
        {
            this.Text = "DalleTra";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(470, 520);
            BackColor = Color.White;

            var lblTitle = new Label
            {
                Text = "Record Credit Payment",
                Font = new Font("Segoe UI", 14F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(25, 20)
            };

            var lblCustomer = new Label
            {
                Text = "Customer",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(25, 70)
            };

            lblCustomerValue = new Label
            {
                Text = customerName,
                Font = new Font("Segoe UI", 10F),
                AutoSize = true,
                Location = new Point(25, 95)
            };

            var lblSale = new Label
            {
                Text = "Sale Number",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(25, 130)
            };

            lblSaleNumberValue = new Label
            {
                Text = saleNumber,
                Font = new Font("Segoe UI", 10F),
                AutoSize = true,
                Location = new Point(25, 155)
            };

            var lblBalance = new Label
            {
                Text = "Outstanding Balance",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(25, 190)
            };

            // Formatted with N2 in the current culture, so 1234.5 shows as 1,234.50 where the
            // comma is the group separator.
            lblOutstandingValue = new Label
            {
                Text = _outstandingBalance.ToString("N2"),
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                ForeColor = Color.Firebrick,
                AutoSize = true,
                Location = new Point(25, 215)
            };

            var lblAmount = new Label
            {
                Text = "Payment Amount",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(25, 260)
            };

            // Minimum 0 lets the user enter zero. btnSave_Click rejects it, so the lower limit is
            // enforced there and not by the control.
            nudPaymentAmount = new NumericUpDown
            {
                DecimalPlaces = 2,
                ThousandsSeparator = true,
                Minimum = 0,
                Maximum = 100000000,
                Font = new Font("Segoe UI", 10F),
                Location = new Point(25, 285),
                Size = new Size(420, 30)
            };

            var lblMethod = new Label
            {
                Text = "Payment Method",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(25, 325)
            };

            cboPaymentMethod = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Segoe UI", 10F),
                Location = new Point(25, 350),
                Size = new Size(420, 30)
            };
            // These exact strings are compared in UsesAllocatedPayment and btnSave_Click to pick
            // the allocation path.
            cboPaymentMethod.Items.AddRange(new object[] { "Cash", "Mobile Money", "Card", "Bank Transfer", "Other", "Customer Deposit", "Split Payment" });
            // Selecting the first item means PaymentMethod is never empty after construction.
            cboPaymentMethod.SelectedIndex = 0;

            var lblReference = new Label
            {
                Text = "Reference",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(25, 390)
            };

            txtReference = new TextBox
            {
                Font = new Font("Segoe UI", 10F),
                Location = new Point(25, 415),
                Size = new Size(200, 30)
            };

            var lblNotes = new Label
            {
                Text = "Notes",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(245, 390)
            };

            txtNotes = new TextBox
            {
                Font = new Font("Segoe UI", 10F),
                Location = new Point(245, 415),
                Size = new Size(200, 30)
            };
            // Title-cases the notes as the user types. For example, "o'neil pAID 2x" becomes
            // "O'neil Paid 2x": letters after a space are raised, later letters are lowered, and a
            // digit ends the word start.
            txtNotes.TextChanged += (_, _) =>
            {
                string original = txtNotes.Text;
                char[] chars = original.ToCharArray();
                bool capitalizeNext = true;

                for (int i = 0; i < chars.Length; i++)
                {
                    if (char.IsLetter(chars[i]))
                    {
                        chars[i] = capitalizeNext
                            ? char.ToUpper(chars[i], System.Globalization.CultureInfo.CurrentCulture)
                            : char.ToLower(chars[i], System.Globalization.CultureInfo.CurrentCulture);

                        capitalizeNext = false;
                    }
                    else if (char.IsDigit(chars[i]))
                    {
                        capitalizeNext = false;
                    }
                    else if (chars[i] != '\'' && chars[i] != '’')
                    {
                        capitalizeNext = true;
                    }
                }

                string updated = new string(chars);

                // Assigning Text below raises TextChanged again. The second pass yields the same
                // string and stops here, which prevents endless recursion.
                if (updated == original)
                    return;

                // Setting Text moves the caret, so the selection is saved first. Changing case one
                // char at a time keeps the length, so the old positions stay valid.
                int selectionStart = txtNotes.SelectionStart;
                int selectionLength = txtNotes.SelectionLength;

                txtNotes.Text = updated;
                txtNotes.Select(selectionStart, selectionLength);
            };

            btnSave = new Button
            {
                Text = "Record Payment",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                Location = new Point(195, 465),
                Size = new Size(150, 36),
                BackColor = Color.Teal,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnSave.FlatAppearance.BorderSize = 0;

            // Its DialogResult closes the dialog as Cancel with no handler of its own.
            btnCancel = new Button
            {
                Text = "Cancel",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                Location = new Point(355, 465),
                Size = new Size(90, 36),
                BackColor = Color.DimGray,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                DialogResult = DialogResult.Cancel
            };
            btnCancel.FlatAppearance.BorderSize = 0;

            btnSave.Click += btnSave_Click;

            // Enter triggers btnSave_Click. btnSave has no DialogResult, so the dialog closes only
            // when the handler sets one.
            AcceptButton = btnSave;
            CancelButton = btnCancel;

            Controls.Add(lblTitle);
            Controls.Add(lblCustomer);
            Controls.Add(lblCustomerValue);
            Controls.Add(lblSale);
            Controls.Add(lblSaleNumberValue);
            Controls.Add(lblBalance);
            Controls.Add(lblOutstandingValue);
            Controls.Add(lblAmount);
            Controls.Add(nudPaymentAmount);
            Controls.Add(lblMethod);
            Controls.Add(cboPaymentMethod);
            Controls.Add(lblReference);
            Controls.Add(txtReference);
            Controls.Add(lblNotes);
            Controls.Add(txtNotes);
            Controls.Add(btnSave);
            Controls.Add(btnCancel);
        }

        private void btnSave_Click(object? sender, EventArgs e)
        {
            // Guards the zero the control allows, and returns focus to the amount for correction.
            if (nudPaymentAmount.Value <= 0)
            {
                MessageBox.Show("Please enter a payment amount greater than zero.", "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                nudPaymentAmount.Focus();
                return;
            }

            // A payment equal to the balance passes, which settles it in full; only amounts above
            // it are refused.
            if (nudPaymentAmount.Value > _outstandingBalance)
            {
                MessageBox.Show(
                    $"Payment cannot exceed the outstanding balance of {_outstandingBalance:N2}.",
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                nudPaymentAmount.Focus();
                return;
            }

            try
            {
                // Clears results from any earlier attempt, so a cancelled or failed sub-dialog
                // cannot leave stale allocations or deposit values behind.
                PaymentAllocations = new System.Collections.Generic.List<Data.SalePaymentData>();
                DepositId = null;
                DepositApplied = 0;
                PaymentBreakdown = string.Empty;

                if (PaymentMethod == "Split Payment")
                {
                    using var splitForm = new SplitPaymentForm(PaymentAmount);
                    splitForm.Text = "Allocate Credit Repayment";

                    // Cancelling the sub-dialog returns with this dialog still open and the
                    // results left in their cleared state.
                    if (splitForm.ShowDialog(this) != DialogResult.OK)
                        return;

                    PaymentAllocations = splitForm.Payments;

                    // Thrown instead of shown directly, so the catch below reports it like any
                    // other preparation failure.
                    if (PaymentAllocations.Count < 2)
                        throw new InvalidOperationException("Split Payment requires at least two allocations.");
                }
                else if (PaymentMethod == "Customer Deposit")
                {
                    // Checked before the deposit dialog opens, because that dialog needs a real
                    // customer id.
                    if (_customerId is null || _customerId.Value <= 0)
                        throw new InvalidOperationException("Select a valid credit customer before applying a deposit.");

                    using var depositForm = new CustomerDepositCheckoutForm(PaymentAmount, _customerId.Value);
                    depositForm.Text = "Pay Credit Using Customer Deposit";

                    if (depositForm.ShowDialog(this) != DialogResult.OK)
                        return;

                    // All three values come from the deposit dialog. Together they describe how
                    // the amount was covered.
                    DepositId = depositForm.DepositId;
                    DepositApplied = depositForm.AppliedAmount;
                    PaymentAllocations = depositForm.NewPayments;
                }

                // Example: a deposit applied of 300 plus a Cash allocation of 200 with reference
                // R1 gives "Customer Deposit: 300.00; Cash: 200.00 (Ref: R1)".
                if (UsesAllocatedPayment)
                {
                    var depositPortion = DepositId is not null ? $"Customer Deposit: {DepositApplied:N2}" : string.Empty;
                    var allocationPortion = string.Join("; ", PaymentAllocations.Select(p =>
                        $"{p.PaymentMethod}: {p.Amount:N2}" + (string.IsNullOrWhiteSpace(p.Reference) ? string.Empty : $" (Ref: {p.Reference})")));

                    // Joins the two parts with "; " only when both are non-empty, so a breakdown
                    // never starts or ends with a separator.
                    PaymentBreakdown = string.IsNullOrEmpty(depositPortion)
                        ? allocationPortion
                        : (string.IsNullOrEmpty(allocationPortion) ? depositPortion : depositPortion + "; " + allocationPortion);
                }

                // DialogResult is set before Close so that ShowDialog returns OK to the caller.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // The dialog stays open after this message. Properties may still hold values set
                // earlier in the failed attempt, until the next save resets them.
                MessageBox.Show(
                    this,
                    "The repayment could not be prepared.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Releases the container when disposing explicitly, then lets Form release its controls
        /// and handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordCreditPaymentForm));
            SuspendLayout();
            // 
            // RecordCreditPaymentForm
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "RecordCreditPaymentForm";
            Text = "DalleTra";
            ResumeLayout(false);
        }

    #endregion
    }
}
