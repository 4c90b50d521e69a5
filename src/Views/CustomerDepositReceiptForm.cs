/*
 * Builds a plain-text receipt for one customer-deposit operation from MySQL, shows it in a
 * read-only monospace preview, and offers Print, Share Receipt and Close buttons. The constructor
 * calls ReadReceipt before creating any control. ReadReceipt loads the rows of the operation's
 * payment group, checks that they agree, sums them, reads the deposit's running balance and lays
 * out lines at a fixed width through CenterReceiptText, AppendReceiptField and AlignAmount. The
 * finished string feeds the preview, the thermal printer and the share action, which parses the
 * text back to build a file name. The PrintDocument belongs to the form and is disposed with it.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using MySqlConnector;
using DalleTra.Data;
using DalleTra.Printing;

namespace DalleTra.Views
{
    /// <summary>
    /// Printable customer-deposit receipt.
    /// </summary>
    internal sealed class CustomerDepositReceiptForm : Form
    {
        /// <summary>
        /// Characters per receipt line. Every centring, wrapping and amount-alignment helper pads
        /// or wraps to this width.
        /// </summary>
        private const int ReceiptWidth = 46;

        /// <summary>
        /// Built once in the constructor and never refreshed, so preview, print and share all show
        /// the data as it was when the form opened.
        /// </summary>
        private readonly string _receipt;
        private readonly PrintDocument _document = new();
        private readonly ThermalReceiptPrinter _thermalPrinter;

        internal CustomerDepositReceiptForm(Guid operationId)
        {
            // Runs before any control exists, so an empty id or missing or inconsistent rows throw
            // out of the constructor and no form is shown.
            _receipt = ReadReceipt(operationId);
            _thermalPrinter = new ThermalReceiptPrinter(_receipt, DatabaseHelper.GetSetting("BusinessName", "DalleTra"));
            Text = "Customer Deposit Receipt";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Width = 520;
            Height = 600;
            MinimumSize = new Size(440, 440);
            Font = new Font("Segoe UI", 10F);

            var preview = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Font = new Font("Consolas", 10F),
                BackColor = Color.White,
                Dock = DockStyle.Fill,
                Text = _receipt
            };

            // The three column percentages, 33.33 + 33.33 + 33.34, add up to exactly 100.
            var actions = new TableLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 62,
                ColumnCount = 3,
                RowCount = 1,
                Padding = new Padding(8, 6, 8, 6)
            };
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33F));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33F));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.34F));
            actions.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            var printButton = new Button
            {
                Text = "Print",
                Dock = DockStyle.Fill,
                Cursor = Cursors.Hand,
                Margin = new Padding(4)
            };
            printButton.Click += (_, _) => PrintReceipt();
            var shareButton = new Button
            {
                Text = "Share Receipt",
                Dock = DockStyle.Fill,
                Cursor = Cursors.Hand,
                Margin = new Padding(4)
            };
            // The file name is taken from the receipt text itself rather than from another query,
            // so it matches what the user sees.
            shareButton.Click += (_, _) =>
            {
                // Multiline mode lets ^ match at any line start, so this finds the field line
                // written by AppendReceiptField, e.g. "Deposit:" padded to 19 columns followed by
                // "DEP-0042" gives "DEP-0042". A deposit number without the DEP- prefix fails the
                // match and falls back to the operation id.
                var fileMatch = System.Text.RegularExpressions.Regex.Match(_receipt, @"(?m)^\s*Deposit:\s*(DEP-[A-Za-z0-9-]+)");
                // Depends on the "yyyy-MM-dd HH:mm:ss" field in ReadReceipt. That field is
                // formatted with the current culture, so if the culture's time separator is not
                // ':', this match fails and the fallback below is used.
                var dateMatch = System.Text.RegularExpressions.Regex.Match(_receipt, @"(?m)^\s*Date:\s*(\d{4})-(\d{2})-(\d{2})\s+(\d{2}):(\d{2}):(\d{2})");
                // Checks the title phrases in this order over the whole text, including any notes,
                // and uses the first phrase found. A receipt containing none of them is named as a
                // plain deposit.
                var prefix = _receipt.Contains("CUSTOMER DEPOSIT REFUND", StringComparison.OrdinalIgnoreCase)
                    ? "Deposit_Refund"
                    : _receipt.Contains("DEPOSIT APPLIED TO SALE", StringComparison.OrdinalIgnoreCase)
                        ? "Deposit_Applied_To_Sale"
                        : _receipt.Contains("DEPOSIT RESTORED", StringComparison.OrdinalIgnoreCase)
                            ? "Deposit_Restoration"
                            : "Customer_Deposit";
                var deposit = fileMatch.Success ? fileMatch.Groups[1].Value : operationId.ToString("N");
                // The six captured groups are joined as yyyyMMdd_HHmmss. Without a date match, the
                // first 8 hex digits of the operation id are used instead.
                var when = dateMatch.Success
                    ? dateMatch.Groups[1].Value + dateMatch.Groups[2].Value + dateMatch.Groups[3].Value +
                      "_" + dateMatch.Groups[4].Value + dateMatch.Groups[5].Value + dateMatch.Groups[6].Value
                    : operationId.ToString("N")[..8];
                ReceiptPdfExporter.ShowShareOptions(this, _receipt, $"{prefix}_{deposit}_{when}");
            };

            var closeButton = new Button
            {
                Text = "Close",
                Dock = DockStyle.Fill,
                Cursor = Cursors.Hand,
                Margin = new Padding(4)
            };
            closeButton.Click += (_, _) => Close();

            actions.Controls.Add(printButton, 0, 0);
            actions.Controls.Add(shareButton, 1, 0);
            actions.Controls.Add(closeButton, 2, 0);

            Controls.Add(preview);
            Controls.Add(actions);

            _document.DocumentName = "Customer Deposit Receipt";
            // Printer wiring is attached once here. PrintReceipt only adjusts the paper before
            // each print.
            _thermalPrinter.AttachTo(_document);
        }

        /// <summary>
        /// Any exception from the dialog, paper setup or printing is shown as a warning box instead
        /// of propagating. Cancelling the dialog prints nothing.
        /// </summary>
        private void PrintReceipt()
        {
            try
            {
                using var printDialog = new PrintDialog
                {
                    Document = _document,
                    UseEXDialog = true
                };
                if (printDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Called only after the dialog returns OK, so it sees the printer settings the
                    // user picked.
                    _thermalPrinter.ConfigurePaper(_document);
                    _document.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Receipt could not be printed.\n\n" + ex.Message,
                    "Printing error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Needs the connection to stay open across both queries and the optional audit-log
        /// lookups, which is why everything runs inside one using block. Any failure throws, and no
        /// partial receipt is returned.
        /// </summary>
        private static string ReadReceipt(Guid operationId)
        {
            if (operationId == Guid.Empty)
                throw new ArgumentException("A valid deposit transaction is required.");

            // The "D" form is 36 characters (8-4-4-4-12). Its first 28 characters run through the
            // first four digits of the last group, so the family pattern matches every operation
            // id that differs only in its final 8 hex digits. Those rows are treated as one
            // split-payment group.
            string anchor = operationId.ToString("D");
            string family = anchor[..28] + "%";
            DataTable transactions = new();
            using (MySqlConnection connection = DatabaseHelper.GetConnection())
            {
                connection.Open();

                using (MySqlCommand command = connection.CreateCommand())
                {
                    // The subquery pins the search to the deposit of the anchor row, so family ids
                    // on other deposits are never loaded. With no anchor row the subquery yields
                    // no match and the result is empty. Ordering by Id makes the first row the
                    // earliest and the last row the latest.
                    command.CommandText = @"SELECT t.Id, t.DepositId, t.OperationId,
       d.DepositNumber, c.Name AS CustomerName,
       d.JobDescription, t.TransactionType, t.Amount,
       COALESCE(t.PaymentMethod, '') AS PaymentMethod,
       COALESCE(t.Reference, '') AS Reference,
       COALESCE(t.Notes, '') AS Notes,
       t.CreatedAt, t.SaleId, u.FullName AS Cashier
FROM CustomerDepositTransactions t
INNER JOIN CustomerDeposits d ON d.Id = t.DepositId
INNER JOIN Customers c ON c.Id = d.CustomerId
INNER JOIN Users u ON u.Id = t.UserId
WHERE t.DepositId = (
    SELECT anchor.DepositId
    FROM CustomerDepositTransactions anchor
    WHERE anchor.OperationId = @operation
)
  AND t.OperationId LIKE @family
ORDER BY t.Id;";
                    command.Parameters.AddWithValue("@operation", anchor);
                    command.Parameters.AddWithValue("@family", family);
                    using MySqlDataReader reader = command.ExecuteReader();
                    transactions.Load(reader);
                }

                if (transactions.Rows.Count == 0)
                    throw new InvalidOperationException("The deposit transaction was not found. Refresh and try again.");

                // Header fields come from the first row only. The loop below checks that every
                // other row agrees on the fields that matter.
                DataRow first = transactions.Rows[0];
                DataRow last = transactions.Rows[^1];
                int depositId = Convert.ToInt32(first["DepositId"], CultureInfo.InvariantCulture);
                string depositNumber = Convert.ToString(first["DepositNumber"]) ?? "";
                string customerName = Convert.ToString(first["CustomerName"]) ?? "";
                string jobDescription = Convert.ToString(first["JobDescription"]) ?? "";
                string transactionType = Convert.ToString(first["TransactionType"]) ?? "";
                string notes = Convert.ToString(first["Notes"]) ?? "";
                DateTime createdAt = Convert.ToDateTime(first["CreatedAt"], CultureInfo.InvariantCulture);
                string cashier = Convert.ToString(first["Cashier"]) ?? "";
                // A linked SaleId marks a row tied to a sale. Combined with type Received, it
                // means money restored after a sale was cancelled.
                bool fromSaleReversal = first["SaleId"] != DBNull.Value;
                bool restoredFromCancelledSale = transactionType == "Received" && fromSaleReversal;
                bool splitPaymentGroup = transactions.Rows.Count > 1;

                decimal receiptTotal = 0;
                bool anchorFound = false;
                // Every row must share the deposit, the transaction type and whether a sale is
                // linked. A multi-row group is allowed only for ordinary Received payments, so a
                // split refund, application or restoration throws and the whole receipt is
                // refused.
                foreach (DataRow row in transactions.Rows)
                {
                    if (string.Equals(Convert.ToString(row["OperationId"]), anchor, StringComparison.OrdinalIgnoreCase))
                        anchorFound = true;

                    if (Convert.ToInt32(row["DepositId"], CultureInfo.InvariantCulture) != depositId ||
                        !string.Equals(Convert.ToString(row["TransactionType"]), transactionType, StringComparison.Ordinal) ||
                        (row["SaleId"] != DBNull.Value) != fromSaleReversal ||
                        splitPaymentGroup && (transactionType != "Received" || restoredFromCancelledSale))
                    {
                        throw new InvalidOperationException("The receipt contains inconsistent payment records.");
                    }

                    receiptTotal += Convert.ToDecimal(row["Amount"], CultureInfo.InvariantCulture);
                }

                // Also refuses groups of more than 32 rows.
                if (!anchorFound || transactions.Rows.Count > 32)
                    throw new InvalidOperationException("The deposit receipt payment group could not be verified.");

                decimal? balance;
                using (MySqlCommand command = connection.CreateCommand())
                {
                    // Running balance: Received adds, Refund and AppliedToSale subtract, other
                    // types count zero. Only rows up to the group's last Id are counted, so a
                    // reprint shows the balance as of that operation. For example, received 100
                    // then applied 30 gives 70 on the applied receipt. COALESCE returns 0 when
                    // nothing matches.
                    command.CommandText = @"SELECT COALESCE(SUM(CASE TransactionType
    WHEN 'Received' THEN Amount
    WHEN 'Refund' THEN -Amount
    WHEN 'AppliedToSale' THEN -Amount
    ELSE 0 END), 0)
FROM CustomerDepositTransactions
WHERE DepositId = @deposit AND Id <= @lastId;";
                    command.Parameters.AddWithValue("@deposit", depositId);
                    command.Parameters.AddWithValue("@lastId", last["Id"]);
                    balance = Convert.ToDecimal(command.ExecuteScalar(), CultureInfo.InvariantCulture);
                }

                StringBuilder receipt = new();
                // An unrecognised transaction type stops the receipt instead of printing a generic
                // title.
                string title = restoredFromCancelledSale
                    ? "DEPOSIT RESTORED (CANCELLED SALE)"
                    : transactionType switch
                    {
                        "Received" => "CUSTOMER DEPOSIT RECEIPT",
                        "Refund" => "CUSTOMER DEPOSIT REFUND",
                        "AppliedToSale" => "DEPOSIT APPLIED TO SALE",
                        _ => throw new InvalidOperationException("Unexpected deposit transaction type.")
                    };
                // Each optional header line (address, phone, email) is printed only when its
                // setting is not blank.
                string businessName = DatabaseHelper.GetSetting("BusinessName", "DalleTra");
                receipt.AppendLine(CenterReceiptText(businessName, ReceiptWidth));
                string address = DatabaseHelper.GetSetting("BusinessAddress", "");
                string phone = DatabaseHelper.GetSetting("BusinessPhone", "");
                string email = DatabaseHelper.GetSetting("BusinessEmail", "");
                if (!string.IsNullOrWhiteSpace(address)) receipt.AppendLine(CenterReceiptText(address, ReceiptWidth));
                if (!string.IsNullOrWhiteSpace(phone)) receipt.AppendLine(CenterReceiptText("Tel: " + phone, ReceiptWidth));
                if (!string.IsNullOrWhiteSpace(email)) receipt.AppendLine(CenterReceiptText(email, ReceiptWidth));
                receipt.AppendLine(new string('=', ReceiptWidth));
                receipt.AppendLine(CenterReceiptText(title, ReceiptWidth));
                receipt.AppendLine(new string('=', ReceiptWidth));
                AppendReceiptField(receipt, "Deposit:", depositNumber, ReceiptWidth);
                // The share button's file-name regex reads this line back.
                AppendReceiptField(receipt, "Date:", createdAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture), ReceiptWidth);
                AppendReceiptField(receipt, "Customer:", customerName, ReceiptWidth);
                AppendReceiptField(receipt, "Product / Service:", jobDescription, ReceiptWidth);
                AppendReceiptField(receipt, "Recorded by:", cashier, ReceiptWidth);
                receipt.AppendLine(new string('-', ReceiptWidth));

                // A split group prints one line per payment, with cash tendered and change taken
                // from the audit log where they exist. A single payment prints only its method and
                // reference, and the amount appears in the total below.
                if (splitPaymentGroup)
                {
                    receipt.AppendLine("PAYMENT BREAKDOWN");
                    foreach (DataRow row in transactions.Rows)
                    {
                        string method = Convert.ToString(row["PaymentMethod"]) ?? "";
                        decimal amount = Convert.ToDecimal(row["Amount"], CultureInfo.InvariantCulture);
                        receipt.AppendLine(AlignAmount(method, amount, ReceiptWidth));
                        if (method == "Cash")
                        {
                            string operation = Convert.ToString(row["OperationId"]) ?? "";
                            // A missing audit entry just omits the two lines. An inconsistent
                            // entry throws, and that exception escapes ReadReceipt and the
                            // constructor.
                            if (TryReadCashReceiptDetails(connection, depositId, operation, amount, out decimal tendered, out decimal change))
                            {
                                receipt.AppendLine(AlignAmount("Cash Tendered", tendered, ReceiptWidth));
                                receipt.AppendLine(AlignAmount("Change", change, ReceiptWidth));
                            }
                        }
                        string rowReference = Convert.ToString(row["Reference"]) ?? "";
                        if (!string.IsNullOrWhiteSpace(rowReference))
                        {
                            AppendReceiptField(receipt, "Reference:", rowReference, ReceiptWidth);
                        }
                    }
                }
                else
                {
                    string method = Convert.ToString(first["PaymentMethod"]) ?? "";
                    string reference = Convert.ToString(first["Reference"]) ?? "";
                    if (!string.IsNullOrWhiteSpace(method)) AppendReceiptField(receipt, "Method:", method, ReceiptWidth);
                    if (!string.IsNullOrWhiteSpace(reference)) AppendReceiptField(receipt, "Reference:", reference, ReceiptWidth);
                }

                receipt.AppendLine(new string('-', ReceiptWidth));
                string amountLabel = restoredFromCancelledSale ? "DEPOSIT RESTORED" : transactionType switch
                {
                    "Refund" => "REFUNDED",
                    "AppliedToSale" => "APPLIED TO SALE",
                    _ => "RECEIVED"
                };
                // The total is the sum of all group rows computed in the validation loop, not the
                // first row's amount.
                receipt.AppendLine(AlignAmount(amountLabel, receiptTotal, ReceiptWidth));
                receipt.AppendLine(AlignAmount("DEPOSIT BALANCE", balance ?? 0, ReceiptWidth));
                receipt.AppendLine(new string('=', ReceiptWidth));
                if (!string.IsNullOrWhiteSpace(notes))
                    AppendReceiptField(receipt, "Notes:", notes, ReceiptWidth);
                receipt.AppendLine();
                receipt.AppendLine("Note:");
                // Restored receipts say that no cash changed hands, since they record a reversal
                // rather than a payment.
                receipt.AppendLine(restoredFromCancelledSale
                    ? "Internal reversal only - NO cash was received."
                    : "Deposit money is not a completed sale.");

                return receipt.ToString();
            }
        }

        /// <summary>
        /// Reads the newest audit entry of the form
        /// "SplitCashV1;OperationId=&lt;id&gt;;Tendered=&lt;n&gt;;Change=&lt;n&gt;" for this
        /// deposit and operation. It returns false only when no entry exists. A malformed or
        /// inconsistent entry throws instead of being ignored.
        /// </summary>
        private static bool TryReadCashReceiptDetails(
            MySqlConnection connection,
            int depositId,
            string operationId,
            decimal netCashAmount,
            out decimal tendered,
            out decimal change)
        {
            tendered = 0;
            change = 0;
            using MySqlCommand command = connection.CreateCommand();
            command.CommandText = @"SELECT Details
FROM AuditLogs
WHERE Module = 'Customer Deposits'
  AND Action = 'Split Cash Detail'
  AND RecordId = @deposit
  AND Details LIKE @prefix
ORDER BY Id DESC
LIMIT 1;";
            // The RecordId is passed as an invariant-culture string.
            command.Parameters.AddWithValue("@deposit", depositId.ToString(CultureInfo.InvariantCulture));
            command.Parameters.AddWithValue("@prefix", "SplitCashV1;OperationId=" + operationId + ";Tendered=%");
            object? raw = command.ExecuteScalar();
            if (raw == null || raw == DBNull.Value) return false;
            string[] parts = (Convert.ToString(raw, CultureInfo.InvariantCulture) ?? "").Split(';');
            // Needs exactly four parts and unsigned amounts with only a decimal point (no sign or
            // group separators). Tendered must cover the net amount, and change must equal
            // tendered minus net, e.g. net 50 with tendered 60 must record change 10.
            if (parts.Length != 4 ||
                parts[0] != "SplitCashV1" ||
                parts[1] != "OperationId=" + operationId ||
                !parts[2].StartsWith("Tendered=", StringComparison.Ordinal) ||
                !parts[3].StartsWith("Change=", StringComparison.Ordinal) ||
                !decimal.TryParse(parts[2]["Tendered=".Length..], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out tendered) ||
                !decimal.TryParse(parts[3]["Change=".Length..], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out change) ||
                tendered < netCashAmount ||
                change != tendered - netCashAmount)
                throw new InvalidOperationException("The saved cash tendered and change details are inconsistent.");
            return true;
        }

        /// <summary>
        /// Only left padding is added. An odd leftover space goes to the right, so "DalleTra" (6
        /// characters) in 46 gets 20 spaces. Text at or over the width is returned unchanged and
        /// not cut.
        /// </summary>
        private static string CenterReceiptText(string value, int width)
        {
            if (value.Length >= width) return value;
            // "CUSTOMER DEPOSIT RECEIPT" is 24 characters, so it gets (46 - 24) / 2 = 11 leading
            // spaces.
            int left = (width - value.Length) / 2;
            return new string(' ', left) + value;
        }

        /// <summary>
        /// Prints the label padded to 19 columns, then the value wrapped into chunks of at most 27
        /// characters, with continuation lines indented 19 spaces. A label longer than 19
        /// characters is not cut, so it pushes its value further right. A blank or null value
        /// prints the label alone.
        /// </summary>
        private static void AppendReceiptField(StringBuilder receipt, string label, string value, int width)
        {
            const int labelWidth = 19;
            string firstPrefix = label.PadRight(labelWidth);
            string continuationPrefix = new string(' ', labelWidth);
            string remaining = (value ?? string.Empty).Trim();
            int maximumValueWidth = width - labelWidth;

            if (remaining.Length == 0)
            {
                receipt.AppendLine(label);
                return;
            }

            while (remaining.Length > maximumValueWidth)
            {
                // Breaks at the last space at or before index 27. With no usable space the value
                // is cut hard, so a 40-character word prints 27 characters, then 13 on the next
                // line.
                int split = remaining.LastIndexOf(' ', maximumValueWidth);
                if (split <= 0) split = maximumValueWidth;
                receipt.AppendLine(firstPrefix + remaining[..split].TrimEnd());
                remaining = remaining[split..].TrimStart();
                firstPrefix = continuationPrefix;
            }

            receipt.AppendLine(firstPrefix + remaining);
        }

        /// <summary>
        /// Puts the description at the left and the amount at the right, at least one space apart.
        /// In a culture that writes 1,250.00, "RECEIVED" (8) plus "1,250.00" (8) gets 30 spaces and
        /// fills all 46 columns. Longer text overflows the width rather than being cut.
        /// </summary>
        private static string AlignAmount(string description, decimal amount, int width)
        {
            string amountText = amount.ToString("N2", CultureInfo.CurrentCulture);
            return description + new string(' ', Math.Max(1, width - description.Length - amountText.Length)) + amountText;
        }

        protected override void Dispose(bool disposing)
        {
            // The PrintDocument is created by this form and is released here, together with the
            // form.
            if (disposing) _document.Dispose();
            base.Dispose(disposing);
        }
    }
}
