/*
 * Splits an amount due across two to 32 editable payment rows. Method and amount changes go
 * through RefreshLine, which sets up the row's tendered box. Tendered and typed-text changes go
 * straight to RefreshTotals, which recomputes each cash row's change and the amount still to
 * allocate. Confirm builds SalePaymentData from the controls' committed values and checks them
 * with SplitPaymentPersistence.Validate. Payments is replaced and the dialog closes with OK only
 * when that check passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra.Views
{
    /// <summary>
    /// Splits one amount over 2 to 32 payment lines. Cash lines take the cash tendered and give
    /// change; other lines are paid exactly. The lines are checked by SplitPaymentPersistence, the
    /// rules the save applies, and the caller reads Payments after an OK result.
    /// </summary>
    internal sealed class SplitPaymentForm : Form
    {
        /// <summary>
        /// Also decides whether the Add Line button is enabled.
        /// </summary>
        private const int MaximumLines = 32;
        /// <summary>
        /// The total the lines must cover, fixed when the dialog opens.
        /// </summary>
        private readonly decimal _amountToAllocate;
        /// <summary>
        /// Rows in screen order, from top to bottom. Removal always takes the last one.
        /// </summary>
        private readonly List<PaymentLine> _lines = new List<PaymentLine>();
        private readonly Panel _linePanel = new Panel();
        private readonly Label _allocated = new Label();
        private readonly Button _add = new Button();
        private readonly Button _remove = new Button();

        /// <summary>
        /// The five controls of one payment row, kept together so they can be read, refreshed and
        /// removed as a group.
        /// </summary>
        private sealed class PaymentLine
        {
            internal ComboBox Method = null!;
            internal NumericUpDown Amount = null!;
            internal NumericUpDown Tendered = null!;
            internal Label Change = null!;
            internal TextBox Reference = null!;
        }

        /// <summary>
        /// Stays an empty list until Confirm passes validation.
        /// </summary>
        internal List<SalePaymentData> Payments { get; private set; } = new List<SalePaymentData>();

        internal SplitPaymentForm(decimal amountToAllocate)
        {
            _amountToAllocate = amountToAllocate;

            Text = "Split Payment";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(760, 470);
            Font = new Font("Segoe UI", 10F);

            AddLabel("Amount to allocate:", 20, 18, 170);
            Label amount = new Label
            {
                Text = amountToAllocate.ToString("N2"),
                Location = new Point(195, 15),
                Size = new Size(250, 28),
                Font = new Font("Segoe UI", 12F, FontStyle.Bold)
            };
            Controls.Add(amount);

            AddLabel("Payment method", 20, 60, 170);
            AddLabel("Amount", 200, 60, 130);
            AddLabel("Cash tendered", 340, 60, 130);
            AddLabel("Change", 480, 60, 90);
            AddLabel("Reference (optional)", 580, 60, 165);

            _linePanel.SetBounds(15, 86, 735, 262);
            _linePanel.AutoScroll = true;
            Controls.Add(_linePanel);

            _add.Text = "Add Line";
            _add.SetBounds(20, 356, 110, 34);
            _add.Click += (_, __) => AddLine();
            Controls.Add(_add);

            _remove.Text = "Remove Line";
            _remove.SetBounds(140, 356, 120, 34);
            _remove.Click += (_, __) => RemoveLine();
            Controls.Add(_remove);

            _allocated.SetBounds(20, 405, 480, 26);
            _allocated.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            Controls.Add(_allocated);

            Button confirm = new Button { Text = "Confirm" };
            confirm.SetBounds(530, 415, 110, 36);
            confirm.Click += (_, __) => Confirm();
            Controls.Add(confirm);

            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(650, 415, 95, 36);
            Controls.Add(cancel);

            AcceptButton = confirm;
            CancelButton = cancel;

            // Starts with the minimum of two rows, which RemoveLine never goes below.
            AddLine();
            AddLine();
        }

        private void AddLabel(string text, int x, int y, int width)
        {
            Controls.Add(new Label
            {
                Text = text,
                Location = new Point(x, y),
                Size = new Size(width, 24),
                AutoSize = false
            });
        }

        private void AddLine()
        {
            // A guard in addition to the disabled button.
            if (_lines.Count >= MaximumLines) return;
            // Positions follow the panel's scroll offset, so a line added while scrolled still
            // lands below the last one.
            int top = _linePanel.AutoScrollPosition.Y + _lines.Count * 38;
            PaymentLine line = new PaymentLine
            {
                Method = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList },
                Amount = new NumericUpDown { DecimalPlaces = 2, Maximum = 999999999999M, ThousandsSeparator = true },
                Tendered = new NumericUpDown { DecimalPlaces = 2, Maximum = 999999999999M, ThousandsSeparator = true },
                Change = new Label { TextAlign = ContentAlignment.MiddleLeft },
                Reference = new TextBox { MaxLength = 255 }
            };
            line.Method.Items.AddRange(new object[] { "Cash", "Mobile Money", "Card", "Bank Transfer", "Other" });
            // The first row defaults to Cash and every later row to Mobile Money.
            line.Method.SelectedIndex = _lines.Count == 0 ? 0 : 1;
            line.Method.SetBounds(5, top + 3, 175, 30);
            line.Amount.SetBounds(185, top + 3, 130, 30);
            line.Tendered.SetBounds(325, top + 3, 130, 30);
            line.Change.SetBounds(465, top + 3, 95, 30);
            line.Reference.SetBounds(565, top + 3, 145, 30);

            line.Method.SelectedIndexChanged += (_, __) => RefreshLine(line);
            line.Amount.ValueChanged += (_, __) => RefreshLine(line);
            line.Tendered.ValueChanged += (_, __) => RefreshTotals();
            // The inner text boxes are watched as well, because ValueChanged fires only when the
            // typed value is committed.
            foreach (NumericUpDown box in new[] { line.Amount, line.Tendered })
            {
                foreach (Control child in box.Controls)
                {
                    if (child is TextBoxBase input)
                    {
                        input.TextChanged += (_, __) => RefreshTotals();
                    }
                }
            }

            _linePanel.Controls.AddRange(new Control[] { line.Method, line.Amount, line.Tendered, line.Change, line.Reference });
            _lines.Add(line);
            // Sets the new row's tendered state and updates the totals.
            RefreshLine(line);
        }

        private void RemoveLine()
        {
            // Two rows is the minimum.
            if (_lines.Count <= 2) return;
            PaymentLine line = _lines[_lines.Count - 1];
            _lines.RemoveAt(_lines.Count - 1);
            foreach (Control control in new Control[] { line.Method, line.Amount, line.Tendered, line.Change, line.Reference })
            {
                _linePanel.Controls.Remove(control);
                // The removed row's controls are disposed here, since nothing else holds them.
                control.Dispose();
            }
            RefreshTotals();
        }

        /// <summary>
        /// Only a cash line takes a tendered amount; it starts at the line amount.
        /// </summary>
        private void RefreshLine(PaymentLine line)
        {
            bool cash = line.Method.Text == "Cash";
            line.Tendered.Enabled = cash;
            if (!cash)
            {
                // A non-cash row keeps a tendered amount of zero, and its change label stays
                // empty.
                line.Tendered.Value = 0M;
            }
            else if (line.Tendered.Value < line.Amount.Value)
            {
                // Tendered is raised to at least the amount but never lowered. For example, amount
                // 300 with tendered 0 becomes 300, and a tendered 500 stays 500. The Value change
                // also triggers RefreshTotals.
                line.Tendered.Value = line.Amount.Value;
            }
            RefreshTotals();
        }

        /// <summary>
        /// Shows the change on each cash line and what is still to be allocated, from the typed
        /// text, since Value lags behind typing.
        /// </summary>
        private void RefreshTotals()
        {
            decimal allocated = 0M;
            foreach (PaymentLine line in _lines)
            {
                decimal amount = Typed(line.Amount);
                allocated += amount;
                // A cash row whose typed tendered amount is below its amount shows a negative
                // change, as in 80 − 100 = −20.00. Confirm leaves that check to Validate.
                line.Change.Text = line.Method.Text == "Cash" ? (Typed(line.Tendered) - amount).ToString("N2") : string.Empty;
            }
            // For example, with 1,000.00 to allocate and rows of 600 and 300, this shows Allocated
            // 900.00 and Remaining 100.00.
            _allocated.Text = $"Allocated: {allocated:N2}     Remaining: {_amountToAllocate - allocated:N2}";
            _add.Enabled = _lines.Count < MaximumLines;
            _remove.Enabled = _lines.Count > 2;
        }

        private static decimal Typed(NumericUpDown box)
        {
            // Reads the box's text in the current culture, so thousands separators parse. Empty or
            // unparseable text counts as 0.
            return decimal.TryParse(box.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal value) ? value : 0M;
        }

        private void Confirm()
        {
            try
            {
                // Rows are turned into payments in screen order.
                List<SalePaymentData> payments = _lines.Select(line =>
                {
                    bool cash = line.Method.Text == "Cash";
                    decimal amount = line.Amount.Value;
                    // Methods other than cash are tendered exactly the amount, so they carry no
                    // change.
                    decimal tendered = cash ? line.Tendered.Value : amount;
                    return new SalePaymentData
                    {
                        PaymentMethod = line.Method.Text,
                        Amount = amount,
                        AmountTendered = tendered,
                        ChangeAmount = tendered - amount,
                        Reference = line.Reference.Text.Trim()
                    };
                }).ToList();
                // Validate applies the same rules as the save. An exception from it is shown
                // below, leaving the dialog open and Payments unchanged.
                SplitPaymentPersistence.Validate(
                    "Split Payment",
                    _amountToAllocate,
                    payments.Sum(payment => payment.AmountTendered),
                    payments.Sum(payment => payment.ChangeAmount),
                    null,
                    0M,
                    null,
                    payments);
                // Payments is set only after validation, so a caller reading it after OK gets
                // checked lines.
                Payments = payments;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
