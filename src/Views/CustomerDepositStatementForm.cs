/*
 * This dialog loads the header details of one customer deposit account, lets the user pick a date
 * range, and shows a running-balance statement for that range in a ReportPreviewForm. The
 * constructor reads the deposit number, customer name, phone and job description once into
 * readonly fields. GenerateStatement checks the range, calls BuildStatement and opens the preview.
 * BuildStatement reads every transaction up to the end of the To date in time order. It folds the
 * earlier ones into an opening balance and lists the rest with per-type totals.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DalleTra.Data;
using DalleTra.Printing;
using MySqlConnector;

namespace DalleTra.Views
{
    internal sealed class CustomerDepositStatementForm : Form
    {
        /// <summary>
        /// These header values are read once in the constructor and reused in both the title and
        /// the report, so they never change for the life of the form.
        /// </summary>
        private readonly int _depositId;
        private readonly string _depositNumber;
        private readonly string _customerName;
        private readonly string _phone;
        private readonly string _productOrService;
        private readonly DateTimePicker _from = new DateTimePicker();
        private readonly DateTimePicker _to = new DateTimePicker();

        internal CustomerDepositStatementForm(int depositId)
        {
            // A zero or negative id is rejected before any database work is done.
            if (depositId <= 0) throw new ArgumentOutOfRangeException(nameof(depositId));
            _depositId = depositId;
            using (var c = DatabaseHelper.GetConnection())
            {
                c.Open();
                using var cmd = c.CreateCommand();
                // The inner join means a deposit whose customer row is absent reads as not found.
                // COALESCE turns a null phone into an empty string so that GetString can read it.
                cmd.CommandText = @"SELECT d.DepositNumber, c.Name,
       COALESCE(c.Phone, ''), d.JobDescription
FROM CustomerDeposits d
INNER JOIN Customers c ON c.Id = d.CustomerId
WHERE d.Id = @id";
                cmd.Parameters.AddWithValue("@id", _depositId);
                using var r = cmd.ExecuteReader();
                // Throwing here means the dialog is never built with empty header fields, so
                // whoever creates the form must handle this exception.
                if (!r.Read()) throw new InvalidOperationException("The selected customer deposit account was not found.");
                _depositNumber = r.GetString(0);
                _customerName = r.GetString(1);
                _phone = r.GetString(2);
                _productOrService = r.GetString(3);
            }

            Text = "Customer Deposit Statement Period";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(480, 254);
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            Font = new Font("Segoe UI", 10F);
            BackColor = Color.White;

            Controls.Add(new Label { Text = "Customer: " + _customerName, Location = new Point(20, 14), Size = new Size(435, 24), AutoEllipsis = true, Font = new Font("Segoe UI", 10F, FontStyle.Bold) });
            Controls.Add(new Label { Text = "Deposit: " + _depositNumber, Location = new Point(20, 42), Size = new Size(435, 23), AutoEllipsis = true });
            Controls.Add(new Label { Text = "From Date:", Location = new Point(20, 88), AutoSize = true });
            _from.Format = DateTimePickerFormat.Short;
            _from.SetBounds(145, 83, 225, 29);
            // The range defaults to the current month so far; for example, on the 17th it runs
            // from the 1st to the 17th.
            _from.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            Controls.Add(_from);

            Controls.Add(new Label { Text = "To Date:", Location = new Point(20, 133), AutoSize = true });
            _to.Format = DateTimePickerFormat.Short;
            _to.SetBounds(145, 128, 225, 29);
            _to.Value = DateTime.Today;
            Controls.Add(_to);

            var preview = new Button { Text = "Generate Statement", BackColor = Color.Teal, ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Location = new Point(136, 187), Size = new Size(180, 36) };
            preview.FlatAppearance.BorderSize = 0;
            preview.Click += (_, _) => GenerateStatement();
            Controls.Add(preview);

            // DialogResult.Cancel makes this button close the dialog when it is shown modally,
            // without a click handler.
            var close = new Button { Text = "Close", Location = new Point(332, 187), Size = new Size(122, 36), DialogResult = DialogResult.Cancel };
            Controls.Add(close);
            // Enter triggers Generate Statement and Escape triggers Close.
            AcceptButton = preview;
            CancelButton = close;
        }

        private void GenerateStatement()
        {
            // The time of day is dropped so that comparisons and the query bound work on whole
            // days.
            var from = _from.Value.Date;
            var to = _to.Value.Date;
            // Equal dates are allowed and give a one-day statement.
            if (from > to)
            {
                MessageBox.Show(this, "The From date cannot be later than the To date.", "Customer Deposit Statement", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                var report = BuildStatement(from, to);
                // The phone is appended only when it is not blank.
                var title = "CUSTOMER STATEMENT - DEPOSIT - " + _customerName + " (" + _depositNumber + ")" + (string.IsNullOrWhiteSpace(_phone) ? "" : " | " + _phone);
                using var preview = new ReportPreviewForm(title, from, to, report, null, null);
                preview.ShowDialog(this);
            }
            catch (Exception ex)
            {
                // Any failure while building or previewing, including an unknown transaction type,
                // ends up here instead of closing the form.
                MessageBox.Show(this, "Customer deposit statement could not be generated.\n\n" + ex.Message, "Customer Deposit Statement", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private DataTable BuildStatement(DateTime fromDate, DateTime toDate)
        {
            // Every column is a string, so amounts are formatted in advance and zero amounts can
            // be left as blank cells.
            var report = new DataTable();
            report.Columns.Add("Date", typeof(string));
            report.Columns.Add("Description", typeof(string));
            report.Columns.Add("Increase", typeof(string));
            report.Columns.Add("Decrease", typeof(string));
            report.Columns.Add("Balance", typeof(string));
            // opening collects movements before the range and periodNet collects those inside it.
            // The four totals split the in-range movements by kind for the summary rows.
            decimal opening = 0m, periodNet = 0m, received = 0m, restored = 0m, refunded = 0m, applied = 0m;

            using (var c = DatabaseHelper.GetConnection())
            {
                c.Open();
                using var cmd = c.CreateCommand();
                // There is no lower date bound because rows before the From date are needed for
                // the opening balance. Ordering by Id after CreatedAt keeps rows with the same
                // timestamp in a fixed order, so the running balance is repeatable.
                cmd.CommandText = @"SELECT t.CreatedAt, t.TransactionType, t.Amount,
       COALESCE(t.PaymentMethod, ''),
       COALESCE(t.Reference, ''),
       COALESCE(t.Notes, ''),
       t.SaleId
FROM CustomerDepositTransactions t
WHERE t.DepositId = @id
  AND t.CreatedAt < @endExclusive
ORDER BY t.CreatedAt ASC, t.Id ASC";
                cmd.Parameters.AddWithValue("@id", _depositId);
                // Using the next midnight as an exclusive bound includes the whole To day; for
                // example, To = 31/03 gives CreatedAt < 01/04 00:00, which still includes 31/03
                // 23:59.
                cmd.Parameters.AddWithValue("@endExclusive", toDate.AddDays(1));
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var createdAt = r.GetDateTime(0);
                    var type = r.GetString(1);
                    var amount = r.GetDecimal(2);
                    var paymentMethod = r.GetString(3);
                    var reference = r.GetString(4);
                    var notes = r.GetString(5);
                    int? saleId = r.IsDBNull(6) ? (int?)null : r.GetInt32(6);
                    // A Received row that carries a sale id is treated as a deposit put back after
                    // a cancelled sale, not as a new payment.
                    var restoredFromCancellation = type == "Received" && saleId.HasValue;

                    decimal increase, decrease;
                    string description;
                    switch (type)
                    {
                        case "Received":
                            increase = amount;
                            decrease = 0m;
                            description = restoredFromCancellation ? "Restored After Cancelled Sale #" + saleId : "Deposit Received" + (paymentMethod.Length > 0 ? " - " + paymentMethod : "");
                            break;
                        case "Refund":
                            increase = 0m;
                            decrease = amount;
                            description = "Refund" + (paymentMethod.Length > 0 ? " - " + paymentMethod : "");
                            break;
                        case "AppliedToSale":
                            increase = 0m;
                            decrease = amount;
                            description = "Applied To Sale #" + saleId;
                            break;
                        default:
                            // An unrecognised type stops the whole statement rather than leaving a
                            // row out of the balance.
                            throw new InvalidOperationException("Unknown deposit transaction type: " + type);
                    }
                    if (!string.IsNullOrWhiteSpace(reference)) description += " (Ref: " + reference.Trim() + ")";
                    // Notes are shown only on refunds.
                    if (type == "Refund" && !string.IsNullOrWhiteSpace(notes)) description += " - " + notes.Trim();

                    // Rows dated before the range add to the opening balance only; they get no row
                    // of their own and do not count in the totals.
                    if (createdAt.Date < fromDate)
                    {
                        opening += increase - decrease;
                        continue;
                    }
                    periodNet += increase - decrease;
                    // A restored amount is counted only under restored, never also under received.
                    if (restoredFromCancellation) restored += increase;
                    else if (type == "Received") received += increase;
                    else if (type == "Refund") refunded += decrease;
                    else if (type == "AppliedToSale") applied += decrease;
                    // The balance shown is the opening balance plus the movements so far; for
                    // example, opening 100, then 50 received gives 150, then 30 applied gives 120.
                    report.Rows.Add(createdAt.ToString("dd/MM/yyyy HH:mm", CultureInfo.CurrentCulture), description, increase == 0m ? "" : increase.ToString("N2"), decrease == 0m ? "" : decrease.ToString("N2"), (opening + periodNet).ToString("N2"));
                }

                // The opening row is added only after the loop, because the opening balance is
                // known only once all rows before the range have been read.
                var openingRow = report.NewRow();
                openingRow["Date"] = fromDate.ToString("dd/MM/yyyy");
                openingRow["Description"] = "OPENING BALANCE";
                openingRow["Balance"] = opening.ToString("N2");
                report.Rows.InsertAt(openingRow, 0);

                // Inserting this row at index 0 after the opening row puts the product line first
                // and the opening balance second.
                var productRow = report.NewRow();
                productRow["Description"] = "PRODUCT / SERVICE: " + _productOrService;
                report.Rows.InsertAt(productRow, 0);

                // The restored line is added only when something was restored in the range, while
                // the other totals always appear, even as 0.00.
                report.Rows.Add("", "DEPOSITS RECEIVED", received.ToString("N2"), "", "");
                if (restored > 0m) report.Rows.Add("", "DEPOSIT RESTORED (CANCELLED SALE)", restored.ToString("N2"), "", "");
                report.Rows.Add("", "TOTAL REFUNDS", "", refunded.ToString("N2"), "");
                report.Rows.Add("", "APPLIED TO SALES", "", applied.ToString("N2"), "");
                // The closing balance equals the last running balance, or the opening balance when
                // the range has no transactions.
                report.Rows.Add("", "CLOSING BALANCE", "", "", (opening + periodNet).ToString("N2"));
                return report;
            }
        }
    }
}
