/*
 * Builds a fixed-width plain-text receipt for one sale from database rows, shows it read-only, and
 * lets the user print it or pass the same text to the share options. The constructor lays out the
 * controls, calls LoadReceipt to fill the text box, and only then creates the thermal printer from
 * that finished text and attaches it to printDocument, so that order must be kept. LoadReceipt
 * reads the sale header, items, credit details, audit log and business settings, then appends
 * sections chosen by the payment method. Where stored payment rows disagree with the sale header,
 * it writes a mismatch line into the receipt rather than throwing.
 */
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.Text;
using DalleTra.Printing;
using DalleTra.Data;

namespace DalleTra.Views;

public class ReceiptPreviewForm : Form
{
    /// <summary>
    /// Key for every database lookup in LoadReceipt, and part of the share file name.
    /// </summary>
    private readonly int saleId;

    /// <summary>
    /// Uses a monospaced font so the padded columns built in LoadReceipt line up; every amount
    /// column is laid out to end at character 45.
    /// </summary>
    private readonly TextBox txtReceipt;

    private readonly Button btnPrint;

    private readonly Button btnShare;

    private readonly Button btnClose;

    /// <summary>
    /// The same PrintDocument is bound to the print dialog and attached to the thermal printer, so
    /// the printer the user picks and the rendering meet on one object.
    /// </summary>
    private readonly PrintDocument printDocument;
    /// <summary>
    /// Holds the receipt text as it stood after LoadReceipt; strings are immutable, so later edits
    /// to txtReceipt would not reach it.
    /// </summary>
    private readonly ThermalReceiptPrinter thermalPrinter;

    public ReceiptPreviewForm(int saleId)
    {
        this.saleId = saleId;
        printDocument = new PrintDocument();

        Text = "Receipt Preview - DalleTra";

        StartPosition = FormStartPosition.CenterParent;

        Width = 520;
        Height = 700;

        MinimizeBox = false;
        MinimumSize = new Size(420, 420);
        // Scales the fixed pixel sizes above with the screen DPI.
        AutoScaleMode = AutoScaleMode.Dpi;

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
            Width = 100,
            Height = 36,
            Cursor = Cursors.Hand,
            Margin = new Padding(5)
        };

        btnPrint.Click += BtnPrint_Click;

        btnShare = new Button
        {
            Text = "Share Receipt",
            Width = 128,
            Height = 36,
            Cursor = Cursors.Hand,
            Margin = new Padding(5)
        };
        // Shares whatever the text box holds when the button is clicked, named after the sale id,
        // for example Sale_Receipt_42.
        btnShare.Click += (_, _) => ReceiptPdfExporter.ShowShareOptions(
            this,
            txtReceipt.Text,
            $"Sale_Receipt_{saleId}");

        btnClose = new Button
        {
            Text = "Close",
            Width = 100,
            Height = 36,
            Cursor = Cursors.Hand,
            Margin = new Padding(5)
        };

        btnClose.Click += (_, _) => Close();

        // Three equal columns, one button per column, each filling its cell.
        var buttonsPanel = new TableLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 62,
            ColumnCount = 3,
            RowCount = 1,
            Padding = new Padding(8, 6, 8, 6)
        };
        buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33F));
        buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33F));
        buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.34F));
        buttonsPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        btnPrint.Dock = DockStyle.Fill;
        btnShare.Dock = DockStyle.Fill;
        btnClose.Dock = DockStyle.Fill;
        buttonsPanel.Controls.Add(btnPrint, 0, 0);
        buttonsPanel.Controls.Add(btnShare, 1, 0);
        buttonsPanel.Controls.Add(btnClose, 2, 0);
        // The button panel is added last, so WinForms docks it first along the bottom and the
        // receipt panel fills the remaining space; swapping these two Add calls changes that
        // layout.
        Controls.Add(receiptPanel);
        Controls.Add(buttonsPanel);

        // Must run before the printer is created below, because the printer takes txtReceipt.Text
        // at construction.
        LoadReceipt();

        thermalPrinter = new ThermalReceiptPrinter(
            txtReceipt.Text,
            DatabaseHelper.GetSetting("BusinessName", "DalleTra"));

        // The printer is hooked onto printDocument once, here, not on each click of Print.
        thermalPrinter.AttachTo(printDocument);
    }

    private void LoadReceipt()
    {
        // Zero rows means the sale id was not found.
        DataTable saleTable = DatabaseHelper.GetSaleById(saleId);

        if (saleTable.Rows.Count == 0)
        {
            MessageBox.Show(
                "The selected sale could not be found.",
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            // Closing is deferred to the Load event so the form has a handle when it closes; the
            // return also skips building the receipt, so the printer below receives an empty text.
            Load += (_, _) => Close();
            return;
        }

        DataRow sale = saleTable.Rows[0];
        DataTable items = DatabaseHelper.GetSaleItems(saleId);
        DataTable creditDetails = DatabaseHelper.GetCreditSaleDetails(saleId);

        // A DBNull in these columns prints as an empty string.
        string receiptNo = sale["SaleNumber"]?.ToString() ?? string.Empty;
        string date = sale["SaleDate"]?.ToString() ?? string.Empty;
        string method = sale["PaymentMethod"]?.ToString() ?? string.Empty;
        // Default shown when no audit entry exists or its name is blank.
        string servedBy = "Not recorded";
        using (var connection = DatabaseHelper.GetConnection())
        {
            connection.Open();
            using var servedCommand = connection.CreateCommand();
            // Takes the earliest Sales/Created audit entry for this sale; NULLIF turns an empty
            // FullName into NULL so COALESCE falls back to Username.
            servedCommand.CommandText = @"SELECT COALESCE(NULLIF(FullName, ''), Username)
FROM AuditLogs
WHERE Module = 'Sales'
  AND Action = 'Created'
  AND RecordId = @SaleId
ORDER BY Id ASC
LIMIT 1;";
            // RecordId is matched against the sale id written as invariant-culture text, so it is
            // compared as text.
            servedCommand.Parameters.AddWithValue(
                "@SaleId",
                saleId.ToString(CultureInfo.InvariantCulture));
            // Convert.ToString gives an empty string for a null or DBNull result, so a missing row
            // leaves servedBy unchanged.
            string? servedName = Convert.ToString(servedCommand.ExecuteScalar());
            if (!string.IsNullOrWhiteSpace(servedName))
                servedBy = servedName.Trim();
        }

        // Convert.ToDecimal throws InvalidCastException on DBNull, so each of these header columns
        // must hold a value.
        decimal subtotal = Convert.ToDecimal(sale["Subtotal"]);
        decimal discount = Convert.ToDecimal(sale["DiscountAmount"]);
        decimal total = Convert.ToDecimal(sale["TotalAmount"]);
        decimal tendered = Convert.ToDecimal(sale["AmountTendered"]);
        decimal change = Convert.ToDecimal(sale["ChangeAmount"]);

        string businessName = DatabaseHelper
            .GetSetting("BusinessName", "DalleTra");
        string businessPhone = DatabaseHelper
            .GetSetting("BusinessPhone", string.Empty);
        string businessEmail = DatabaseHelper
            .GetSetting("BusinessEmail", string.Empty);
        string businessAddress = DatabaseHelper
            .GetSetting("BusinessAddress", string.Empty);
        string receiptFooter = DatabaseHelper
            .GetSetting("ReceiptFooter", string.Empty);
        string receiptNote = DatabaseHelper
            .GetSetting("ReceiptNote", string.Empty);

        var receipt = new StringBuilder();

        // The business name falls back to the setting default; blank optional lines below are
        // skipped, not printed empty.
        receipt.AppendLine(CenterText(businessName));

        if (!string.IsNullOrWhiteSpace(businessAddress))
            receipt.AppendLine(CenterText(businessAddress));

        if (!string.IsNullOrWhiteSpace(businessPhone))
            receipt.AppendLine(CenterText("Tel: " + businessPhone));

        if (!string.IsNullOrWhiteSpace(businessEmail))
            receipt.AppendLine(CenterText(businessEmail));

        receipt.AppendLine("==============================================");

        // Labels are padded to 11 characters so every value starts in the same column; "Served
        // by:" is 10 characters, leaving one space.
        receipt.AppendLine("Sale:".PadRight(11) + receiptNo);
        receipt.AppendLine("Date:".PadRight(11) + date);
        receipt.AppendLine("Served by:".PadRight(11) + servedBy);
        receipt.AppendLine("Payment:".PadRight(11) + method);

        receipt.AppendLine("----------------------------------------------");

        // Each item takes two lines: the name, then quantity times unit price with the line total
        // right-aligned; for example 2 and 1250 give "2.00 x 1,250.00" followed by 2,500.00 ending
        // at character 45. N2 follows the current culture's separators.
        foreach (DataRow row in items.Rows)
        {
            string itemName = row["Product"]?.ToString() ?? string.Empty;
            decimal quantity = Convert.ToDecimal(row["Quantity"]);
            decimal unitPrice = Convert.ToDecimal(row["UnitPrice"]);
            decimal lineTotal = Convert.ToDecimal(row["LineTotal"]);

            receipt.AppendLine(itemName);
            receipt.AppendLine(
                FormatPaymentAmountLine(
                    $"{quantity:N2} x {unitPrice:N2}",
                    lineTotal));
        }

        receipt.AppendLine("----------------------------------------------");

        // The label plus a right-aligned field makes 45 characters: 9 + 36 here, 6 + 39 for TOTAL,
        // and the same sum in every fixed-format line below.
        receipt.AppendLine($"Subtotal:{subtotal,36:N2}");
        receipt.AppendLine($"Discount:{discount,36:N2}");

        receipt.AppendLine("==============================================");

        receipt.AppendLine($"TOTAL:{total,39:N2}");

        // Payment methods are matched by exact, case-sensitive text.
        if (method == "Cash")
        {
            receipt.AppendLine("----------------------------------------------");
            receipt.AppendLine($"Cash Tendered:{tendered,31:N2}");
            receipt.AppendLine($"Change:{change,38:N2}");
        }

        // Each stored payment is listed, and its amount, tendered and change are summed for a
        // check against the sale header.
        if (method == "Split Payment")
        {
            DataTable payments =
                SplitPaymentReporting.GetSalePayments(saleId);

            receipt.AppendLine("----------------------------------------------");
            receipt.AppendLine("PAYMENT BREAKDOWN");

            decimal amountSum = 0m;
            decimal tenderedSum = 0m;
            decimal changeSum = 0m;

            foreach (DataRow payment in payments.Rows)
            {
                string paymentMethod =
                    Convert.ToString(payment["PaymentMethod"]) ?? string.Empty;

                decimal paymentAmount =
                    Convert.ToDecimal(payment["Amount"]);

                decimal paymentTendered =
                    Convert.ToDecimal(payment["AmountTendered"]);

                decimal paymentChange =
                    Convert.ToDecimal(payment["ChangeAmount"]);

                string reference =
                    Convert.ToString(payment["Reference"]) ?? string.Empty;

                receipt.AppendLine(
                    FormatPaymentAmountLine(paymentMethod + ":", paymentAmount));

                if (paymentMethod == "Cash")
                {
                    receipt.AppendLine(
                        FormatPaymentAmountLine("Cash tendered:", paymentTendered));

                    receipt.AppendLine(
                        FormatPaymentAmountLine("Change:", paymentChange));
                }

                if (!string.IsNullOrWhiteSpace(reference))
                    receipt.AppendLine($"  Ref: {reference}");

                amountSum += paymentAmount;
                tenderedSum += paymentTendered;
                changeSum += paymentChange;
            }

            // A split needs at least two payment rows, and the three sums must equal the header
            // amounts exactly; otherwise a warning line is printed.
            if (payments.Rows.Count < 2
                || amountSum != total
                || tenderedSum != tendered
                || changeSum != change)
            {
                receipt.AppendLine("PAYMENT RECORD MISMATCH - CONTACT ADMIN");
            }
        }

        // Lists the deposit applications, then any extra payments recorded for the sale.
        if (method == "Customer Deposit")
        {
            DataTable applications =
                CustomerDepositLedger.GetApplicationsForSale(saleId);

            DataTable additionalPayments =
                SplitPaymentReporting.GetSalePayments(saleId);

            decimal appliedSum = 0m;
            decimal additionalSum = 0m;

            receipt.AppendLine("----------------------------------------------");
            receipt.AppendLine("CUSTOMER DEPOSIT SETTLEMENT");

            foreach (DataRow application in applications.Rows)
            {
                receipt.AppendLine(
                    "Account: " + Convert.ToString(application["DepositNumber"]));

                decimal applied =
                    Convert.ToDecimal(application["Amount"]);

                appliedSum += applied;
                receipt.AppendLine(
                    FormatPaymentAmountLine("Deposit applied:", applied));
            }

            if (additionalPayments.Rows.Count > 0)
                receipt.AppendLine("ADDITIONAL MONEY RECEIVED");

            foreach (DataRow additionalPayment in additionalPayments.Rows)
            {
                string paymentMethod =
                    Convert.ToString(additionalPayment["PaymentMethod"]) ?? "";

                decimal paymentAmount =
                    Convert.ToDecimal(additionalPayment["Amount"]);

                additionalSum += paymentAmount;

                receipt.AppendLine(
                    FormatPaymentAmountLine(paymentMethod + ":", paymentAmount));

                if (paymentMethod == "Cash")
                {
                    receipt.AppendLine(
                        FormatPaymentAmountLine(
                            "Cash tendered:",
                            Convert.ToDecimal(
                                additionalPayment["AmountTendered"])));

                    receipt.AppendLine(
                        FormatPaymentAmountLine(
                            "Change:",
                            Convert.ToDecimal(
                                additionalPayment["ChangeAmount"])));
                }

                string paymentReference =
                    Convert.ToString(additionalPayment["Reference"]) ?? "";

                if (!string.IsNullOrWhiteSpace(paymentReference))
                    receipt.AppendLine("Ref: " + paymentReference);
            }

            // Exactly one deposit application is expected, and applied plus additional money must
            // equal the total; tendered and change are not checked here.
            if (applications.Rows.Count != 1
                || appliedSum + additionalSum != total)
            {
                receipt.AppendLine("SETTLEMENT MISMATCH - CONTACT ADMIN");
            }
        }

        receipt.AppendLine("==============================================");

        // The credit section appears only when a credit-details row exists; without one a Credit
        // sale shows no customer or balance lines.
        if (method == "Credit" && creditDetails.Rows.Count > 0)
        {
            DataRow credit = creditDetails.Rows[0];

            string customerName =
                credit["CustomerName"]?.ToString() ?? string.Empty;

            string customerPhone =
                credit["CustomerPhone"]?.ToString() ?? string.Empty;

            decimal initialPayment =
                Convert.ToDecimal(credit["InitialPayment"]);

            decimal laterPayments =
                Convert.ToDecimal(credit["LaterPayments"]);

            decimal outstanding =
                Convert.ToDecimal(credit["OutstandingBalance"]);

            // Worked example: a total of 10,000.00 with 4,000.00 paid initially gives an original
            // balance of 6,000.00.
            decimal originalBalance = total - initialPayment;

            receipt.AppendLine("----------------------------------------------");

            receipt.AppendLine(
                $"Customer: {customerName}");

            if (!string.IsNullOrWhiteSpace(customerPhone))
                receipt.AppendLine(
                    $"Phone:    {customerPhone}");

            receipt.AppendLine(
                $"Paid Initially:{initialPayment,30:N2}");

            DataTable initialPayments =
                SplitPaymentReporting.GetSalePayments(saleId);

            // Breaks down the initial payment only when payment rows exist.
            if (initialPayments.Rows.Count > 0)
            {
                receipt.AppendLine("INITIAL PAYMENT BREAKDOWN");

                decimal initialSum = 0m;

                foreach (DataRow payment in initialPayments.Rows)
                {
                    string paymentMethod =
                        Convert.ToString(
                            payment["PaymentMethod"]) ?? "";

                    decimal paymentAmount =
                        Convert.ToDecimal(payment["Amount"]);

                    decimal paymentTendered =
                        Convert.ToDecimal(payment["AmountTendered"]);

                    decimal paymentChange =
                        Convert.ToDecimal(payment["ChangeAmount"]);

                    receipt.AppendLine(
                        FormatPaymentAmountLine(
                            paymentMethod + ":",
                            paymentAmount));

                    if (paymentMethod == "Cash")
                    {
                        receipt.AppendLine(
                            FormatPaymentAmountLine(
                                "Cash tendered:",
                                paymentTendered));

                        receipt.AppendLine(
                            FormatPaymentAmountLine(
                                "Change:",
                                paymentChange));
                    }

                    initialSum += paymentAmount;
                }

                // Flags fewer than two rows, or a sum of row amounts that differs from the
                // recorded initial payment.
                if (initialPayments.Rows.Count < 2
                    || initialSum != initialPayment)
                {
                    receipt.AppendLine(
                        "PAYMENT RECORD MISMATCH - CONTACT ADMIN");
                }
            }

            receipt.AppendLine(
                $"Original Balance:{originalBalance,28:N2}");

            // Later payments are printed only when positive.
            if (laterPayments > 0)
                receipt.AppendLine(
                    $"Later Payments:{laterPayments,30:N2}");

            // The current balance comes from the stored outstanding figure, not from original
            // balance minus later payments.
            receipt.AppendLine(
                $"Current Balance:{outstanding,29:N2}");
        }

        if (!string.IsNullOrWhiteSpace(receiptNote))
        {
            receipt.AppendLine();
            receipt.AppendLine("Note:");
            receipt.AppendLine(receiptNote.Trim());
        }

        if (!string.IsNullOrWhiteSpace(receiptFooter))
        {
            receipt.AppendLine();
            receipt.AppendLine(CenterText(receiptFooter));
        }

        // The text box is filled only here, after every section has been built.
        txtReceipt.Text = receipt.ToString();
    }

    /// <summary>
    /// Left-aligns the label and right-aligns the amount so the line ends at character 45. For
    /// "Cash:" and 1500, amountText is "1,500.00" (8 characters), width is max(6, 37) = 37, and the
    /// line is 45 long. A label of 44 or more characters keeps one space before the amount, so the
    /// line runs past 45.
    /// </summary>
    private static string FormatPaymentAmountLine(
        string label,
        decimal amount)
    {
        string amountText = amount.ToString("N2");
        int width = Math.Max(label.Length + 1, 45 - amountText.Length);
        return label.PadRight(width) + amountText;
    }

    private string CenterText(string text)
    {
        // Blank input yields an empty string, which AppendLine turns into a blank line.
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        text = text.Trim();

        // Text of 46 characters or more is returned whole, neither wrapped nor cut.
        if (text.Length >= 46)
            return text;

        // Only left padding is added, and odd gaps round down: a 10-character text gets 18 spaces,
        // an 11-character text gets 17.
        int left = (46 - text.Length) / 2;

        return new string(' ', left) + text;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        // Copies the owner's icon when the form was shown with an owner; otherwise it keeps its
        // own icon.
        if (Owner != null)
            Icon = Owner.FindForm()?.Icon ?? Owner.Icon;
    }

    private void BtnPrint_Click(object? sender, EventArgs e)
    {
        using var printDialog = new PrintDialog();
        // Binding the document lets the user's printer choice be applied to printDocument before
        // printing.
        printDialog.Document = printDocument;
        printDialog.UseEXDialog = true;

        // Cancelling the dialog prints nothing.
        if (printDialog.ShowDialog(this) != DialogResult.OK)
            return;

        try
        {
            // Paper setup runs on every print, after the dialog and before Print.
            thermalPrinter.ConfigurePaper(printDocument);
            printDocument.Print();
        }
        catch (Exception ex)
        {
            // Any printing failure is shown to the user with its message instead of propagating
            // out of the click handler.
            MessageBox.Show(
                "The receipt could not be printed.\n\n" + ex.Message,
                "DalleTra",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
}
