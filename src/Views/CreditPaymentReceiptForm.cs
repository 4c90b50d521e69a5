/*
 * Builds a fixed-width, 46-column plain-text receipt for a credit account repayment and shows it
 * read-only with Print, Share Receipt and Close buttons. The constructor lays out the controls and
 * then calls LoadReceipt. LoadReceipt reads the business settings, works out who recorded the
 * payment and fills the text box. The thermal printer is created only after that, from the
 * finished text. When both ids are supplied, the recorder comes from a payment row matched against
 * audit log entries; otherwise it comes from the current session. Any lookup that cannot find
 * exactly one recorder yields "Not recorded".
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using DalleTra.Data;
using DalleTra.Printing;
using MySqlConnector;

namespace DalleTra.Views
{
    public class CreditPaymentReceiptForm : Form
    {
        /// <summary>
        /// Notes that start with this prefix, then 32 hex digits and GroupSuffix, mark a grouped
        /// payment. The 32 digits are parsed as a GUID batch id and used to find the matching audit
        /// entry.
        /// </summary>
        private const string GroupPrefix = "[GSQ-CREDIT-GROUP-V1:";
        private const char GroupSuffix = ']';

        private readonly TextBox txtReceipt;
        private readonly Button btnPrint;
        private readonly Button btnShare;
        private readonly Button btnClose;
        private readonly PrintDocument printDocument;
        private readonly ThermalReceiptPrinter thermalPrinter;
        private System.ComponentModel.IContainer components = null;

        public CreditPaymentReceiptForm(
            string customerName,
            string saleNumber,
            DateTime paymentDate,
            decimal previousBalance,
            decimal paymentAmount,
            decimal newBalance,
            string paymentMethod,
            string reference,
            string breakdown = "",
            int? creditSaleId = null,
            int? paymentId = null)
        {
            // Runs first, so the resource icon is applied. The title, size and scaling mode set
            // below then override what it set, including switching AutoScaleMode from Font to Dpi.
            InitializeComponent();
            printDocument = new PrintDocument();

            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterParent;
            Width = 520;
            Height = 650;
            MinimizeBox = false;
            MinimumSize = new Size(420, 420);

            AutoScaleMode = AutoScaleMode.Dpi;

            // The first row takes all remaining height for the receipt; the second row is a fixed
            // 62 px strip for the buttons.
            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2
            };

            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 62F));

            txtReceipt = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Font = new Font("Consolas", 10),
                BackColor = Color.White,
                Dock = DockStyle.Fill
            };

            var receiptPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16, 12, 16, 8)
            };

            receiptPanel.Controls.Add(txtReceipt);

            btnPrint = new Button
            {
                Text = "Print",
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Cursor = Cursors.Hand
            };
            btnPrint.Click += BtnPrint_Click;

            btnShare = new Button
            {
                Text = "Share Receipt",
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Cursor = Cursors.Hand
            };
            // Shares the text box content as it is at click time. The file name is built from the
            // sale number and the payment date in yyyyMMdd_HHmmss form.
            btnShare.Click += (_, _) => ReceiptPdfExporter.ShowShareOptions(
                this,
                txtReceipt.Text,
                $"Credit_Payment_{saleNumber}_{paymentDate:yyyyMMdd_HHmmss}");

            btnClose = new Button
            {
                Text = "Close",
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Cursor = Cursors.Hand
            };
            btnClose.Click += (_, _) => Close();

            var buttonPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 1,
                Padding = new Padding(8, 6, 8, 6)
            };

            // The three button columns are split evenly, and the last is 33.3334 so the
            // percentages add up to exactly 100.
            buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3333F));
            buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3333F));
            buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3334F));
            buttonPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            buttonPanel.Controls.Add(btnPrint, 0, 0);
            buttonPanel.Controls.Add(btnShare, 1, 0);
            buttonPanel.Controls.Add(btnClose, 2, 0);

            layout.Controls.Add(receiptPanel, 0, 0);
            layout.Controls.Add(buttonPanel, 0, 1);

            Controls.Add(layout);

            // Must run before the thermal printer is built, because the printer is given
            // txtReceipt.Text as it stands after this call.
            LoadReceipt(
                customerName,
                saleNumber,
                paymentDate,
                previousBalance,
                paymentAmount,
                newBalance,
                paymentMethod,
                reference,
                breakdown,
                creditSaleId,
                paymentId);

            // The printer is attached to printDocument once here. BtnPrint_Click only sets the
            // paper and prints.
            thermalPrinter = new ThermalReceiptPrinter(
                txtReceipt.Text,
                DatabaseHelper.GetSetting("BusinessName", "DalleTra"));
            thermalPrinter.AttachTo(printDocument);
        }

        private void LoadReceipt(
            string customerName,
            string saleNumber,
            DateTime paymentDate,
            decimal previousBalance,
            decimal paymentAmount,
            decimal newBalance,
            string paymentMethod,
            string reference,
            string breakdown,
            int? creditSaleId,
            int? paymentId)
        {
            // Settings are read on each call. An empty value for phone, email, address or footer
            // leaves that line off the receipt.
            string businessName = DatabaseHelper.GetSetting("BusinessName", "DalleTra");
            string businessPhone = DatabaseHelper.GetSetting("BusinessPhone", "");
            string businessEmail = DatabaseHelper.GetSetting("BusinessEmail", "");
            string businessAddress = DatabaseHelper.GetSetting("BusinessAddress", "");
            string footer = DatabaseHelper.GetSetting("ReceiptFooter", "");

            var receipt = new StringBuilder();

            // Right-aligns the amount so the line ends at column 46, e.g. "Previous Balance:" (17
            // chars) and "1,250.00" (8 chars) get 21 spaces. At least two spaces are kept, so an
            // overlong pair simply runs past 46.
            void AppendAmount(string label, string amountText)
            {
                const int receiptWidth = 46;
                var spaces = Math.Max(2, receiptWidth - label.Length - amountText.Length);
                receipt.AppendLine(label + new string(' ', spaces) + amountText);
            }

            // Pads the label to 13 columns before the value, e.g. "Reference:" (10 chars) gets 3
            // spaces. Longer labels are not cut.
            void AppendDetail(string label, string value)
            {
                const int detailWidth = 13;
                receipt.AppendLine(label.PadRight(detailWidth) + value);
            }

            // Only when both ids are present is the recorder looked up in the database. With one
            // or neither id, the current session's full name is used, then its username, then "Not
            // recorded".
            string recordedBy;
            if (creditSaleId.HasValue && paymentId.HasValue)
            {
                recordedBy = GetCreditPaymentRecordedBy(
                    creditSaleId.Value,
                    paymentId.Value);
            }
            else
            {
                recordedBy = string.IsNullOrWhiteSpace(UserSession.CurrentFullName)
                    ? UserSession.CurrentUsername
                    : UserSession.CurrentFullName;

                if (string.IsNullOrWhiteSpace(recordedBy))
                {
                    recordedBy = "Not recorded";
                }
            }

            receipt.AppendLine(CenterText(businessName));

            if (!string.IsNullOrWhiteSpace(businessAddress))
                receipt.AppendLine(CenterText(businessAddress));

            if (!string.IsNullOrWhiteSpace(businessPhone))
                receipt.AppendLine(CenterText("Tel: " + businessPhone));

            if (!string.IsNullOrWhiteSpace(businessEmail))
                receipt.AppendLine(CenterText(businessEmail));

            receipt.AppendLine("==============================================");
            receipt.AppendLine(CenterText("CREDIT PAYMENT RECEIPT"));
            receipt.AppendLine("==============================================");
            AppendDetail("Customer:", customerName);
            AppendDetail("Sale:", saleNumber);
            AppendDetail(
                "Date:",
                paymentDate.ToString("yyyy-MM-dd HH:mm:ss"));
            AppendDetail("Served by:", recordedBy);
            AppendDetail("Method:", paymentMethod);

            if (!string.IsNullOrWhiteSpace(reference))
                AppendDetail("Reference:", reference);

            // The breakdown holds entries separated by "; ", each written as "Method: amount" with
            // an optional " (Ref: x)". For example, "Cash: 500.00; Card: 250.00 (Ref: 77)" prints
            // Cash: and Card: rows with right-aligned amounts, then an indented "Ref: 77" line.
            if (!string.IsNullOrWhiteSpace(breakdown))
            {
                receipt.AppendLine();
                receipt.AppendLine("Payment Breakdown:");

                var parts = breakdown.Split(
                    new[] { "; " },
                    StringSplitOptions.RemoveEmptyEntries);

                foreach (var part in parts)
                {
                    var trimmed = part.Trim();

                    var separatorIndex = trimmed.IndexOf(": ", StringComparison.Ordinal);
                    // An entry with no ": " is printed as it is, with no alignment.
                    if (separatorIndex < 0)
                    {
                        receipt.AppendLine(trimmed);
                        continue;
                    }

                    // The method name keeps its colon (up to separatorIndex + 1), and the value
                    // skips the two-character ": " separator.
                    var methodName = trimmed.Substring(0, separatorIndex + 1);
                    var valueText = trimmed.Substring(separatorIndex + 2);

                    var referenceIndex = valueText.IndexOf(" (Ref: ", StringComparison.Ordinal);
                    var amountText = referenceIndex >= 0
                        ? valueText.Substring(0, referenceIndex)
                        : valueText;

                    AppendAmount(methodName, amountText.Trim());

                    if (referenceIndex >= 0)
                    {
                        // For "250.00 (Ref: 77)", referenceIndex is 6. Substring(8) gives "Ref:
                        // 77)", and TrimEnd drops the trailing parenthesis.
                        var referenceText = valueText
                            .Substring(referenceIndex + 2)
                            .TrimEnd(')');
                        receipt.AppendLine("  " + referenceText);
                    }
                }
            }

            receipt.AppendLine("----------------------------------------------");
            AppendAmount("Previous Balance:", previousBalance.ToString("N2"));
            AppendAmount("Payment Received:", paymentAmount.ToString("N2"));
            receipt.AppendLine("==============================================");
            AppendAmount("NEW BALANCE:", newBalance.ToString("N2"));
            receipt.AppendLine("==============================================");

            receipt.AppendLine();
            receipt.AppendLine("This payment is a credit account repayment.");

            if (!string.IsNullOrWhiteSpace(footer))
            {
                receipt.AppendLine();
                receipt.AppendLine(CenterText(footer));
            }

            // Set last, and the constructor reads this text right after the call returns.
            txtReceipt.Text = receipt.ToString();
        }

        /// <summary>
        /// Opens its own connection. It first reads the payment row, which must belong to the given
        /// sale and have a positive amount. It then scans that sale's payment audit entries in Id
        /// order for exactly one match.
        /// </summary>
        private static string GetCreditPaymentRecordedBy(
            int creditSaleId,
            int paymentId)
        {
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();

            DateTime paymentDate;
            decimal amount;
            string paymentMethod;
            string notes;

            using (var paymentCommand = connection.CreateCommand())
            {
                paymentCommand.CommandText =
@"SELECT PaymentDate, Amount, PaymentMethod, Notes
FROM CreditPayments
WHERE Id = @PaymentId AND CreditSaleId = @CreditSaleId
  AND Amount > 0;";
                paymentCommand.Parameters.AddWithValue("@PaymentId", paymentId);
                paymentCommand.Parameters.AddWithValue("@CreditSaleId", creditSaleId);
                using var reader = paymentCommand.ExecuteReader();
                // No matching payment row (wrong sale, missing id or a non-positive amount) means
                // there is nothing to match against.
                if (!reader.Read())
                {
                    return "Not recorded";
                }

                paymentDate = Convert.ToDateTime(reader["PaymentDate"]);
                amount = Convert.ToDecimal(reader["Amount"]);
                paymentMethod = Convert.ToString(reader["PaymentMethod"]) ?? string.Empty;
                notes = Convert.ToString(reader["Notes"]) ?? string.Empty;
            }

            // A marked note must have GroupSuffix exactly 32 characters after the prefix, and
            // those 32 characters must parse as a GUID in "N" format. A malformed marker gives
            // "Not recorded" rather than falling back to field matching.
            var hasGroupMarker = notes.StartsWith(GroupPrefix, StringComparison.Ordinal);
            var batchId = string.Empty;
            if (hasGroupMarker)
            {
                var idStart = GroupPrefix.Length;
                var idEnd = idStart + 32;
                if (notes.Length <= idEnd
                    || notes[idEnd] != GroupSuffix
                    || !Guid.TryParseExact(
                        notes.Substring(idStart, 32),
                        "N",
                        out var parsedBatchId))
                {
                    return "Not recorded";
                }

                // ToString("N") gives the 32 hex digits in lower case, so the Details text must
                // carry the batch id in that form.
                batchId = parsedBatchId.ToString("N");
            }

            using var auditCommand = connection.CreateCommand();
            auditCommand.CommandText =
@"SELECT Action, Details, NewValues, FullName, Username
FROM AuditLogs
WHERE Module = 'Credit Sales'
  AND RecordId = @CreditSaleId
  AND Action IN
  (
    'Payment Received',
    'Split Credit Payment Received',
    'Deposit Credit Payment Received'
  )
ORDER BY Id;";
            // RecordId is compared against the sale id written as an invariant-culture string.
            auditCommand.Parameters.AddWithValue(
                "@CreditSaleId",
                creditSaleId.ToString(CultureInfo.InvariantCulture));

            using var auditReader = auditCommand.ExecuteReader();
            var matches = 0;
            var recordedBy = string.Empty;
            while (auditReader.Read())
            {
                var action = Convert.ToString(auditReader["Action"]) ?? string.Empty;
                var details = Convert.ToString(auditReader["Details"]) ?? string.Empty;
                var newValues = Convert.ToString(auditReader["NewValues"]) ?? string.Empty;

                bool isMatch;
                // Grouped payments match a split or deposit entry whose Details contain
                // "(batchId)". A single payment matches a "Payment Received" entry whose NewValues
                // hold exact "\r\n"-terminated lines for date, amount and method. The amount is
                // formatted with N2 in the current culture, e.g. 1250 as "1,250.00" under en-US.
                if (hasGroupMarker)
                {
                    isMatch = (action == "Split Credit Payment Received"
                            || action == "Deposit Credit Payment Received")
                        && details.Contains($"({batchId})", StringComparison.Ordinal);
                }
                else
                {
                    isMatch = action == "Payment Received"
                        && newValues.Contains(
                            $"Payment Date: {paymentDate:yyyy-MM-dd HH:mm:ss}\r\n",
                            StringComparison.Ordinal)
                        && newValues.Contains(
                            $"Payment Amount: {amount:N2}\r\n",
                            StringComparison.Ordinal)
                        && newValues.Contains(
                            $"Payment Method: {paymentMethod}\r\n",
                            StringComparison.Ordinal);
                }

                if (isMatch)
                {
                    matches++;
                    // A second match makes the entry ambiguous, so neither user is credited.
                    if (matches > 1)
                    {
                        return "Not recorded";
                    }

                    var fullName = Convert.ToString(auditReader["FullName"]) ?? string.Empty;
                    var username = Convert.ToString(auditReader["Username"]) ?? string.Empty;
                    // A non-blank full name wins; otherwise the trimmed username is used.
                    recordedBy = string.IsNullOrWhiteSpace(fullName)
                        ? username.Trim()
                        : fullName.Trim();
                }
            }

            // A single match whose full name and username are both blank also gives "Not
            // recorded".
            return matches == 1 && !string.IsNullOrWhiteSpace(recordedBy)
                ? recordedBy
                : "Not recorded";
        }

        /// <summary>
        /// Returns an empty string for blank input, and the caller still appends it as an empty
        /// line. Otherwise only left padding is added, rounded down: "CREDIT PAYMENT RECEIPT" (22
        /// chars) gets (46 - 22) / 2 = 12 spaces. Text of 46 or more characters is returned trimmed
        /// but not wrapped.
        /// </summary>
        private string CenterText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            text = text.Trim();
            var width = 46;

            if (text.Length >= width)
                return text;

            var spaces = (width - text.Length) / 2;
            return new string(' ', spaces) + text;
        }

        /// <summary>
        /// Copies the owner's icon once the form is shown. Without an owner, the icon set by
        /// InitializeComponent stays.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (Owner != null)
                Icon = Owner.FindForm()?.Icon ?? Owner.Icon;
        }

        /// <summary>
        /// The dialog is given printDocument, so the chosen printer settings land on it. Cancelling
        /// skips printing. The paper is configured right before each Print, and any failure is
        /// shown in a message box while the form stays open.
        /// </summary>
        private void BtnPrint_Click(object sender, EventArgs e)
        {
            using var dialog = new PrintDialog
            {
                Document = printDocument,
                UseEXDialog = true
            };

            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            try
            {
                thermalPrinter.ConfigurePaper(printDocument);
                printDocument.Print();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "The receipt could not be printed.\n\n" + ex.Message,
                    "DalleTra",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Disposes the designer container when disposing; the base class then releases the form
        /// and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the form icon from resources and sets an initial size and scaling mode, most of
        /// which the constructor then overrides.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new(typeof(CreditPaymentReceiptForm));
            SuspendLayout();
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "CreditPaymentReceiptForm";
            Text = "DalleTra";
            ResumeLayout(false);
        }
    }
}
