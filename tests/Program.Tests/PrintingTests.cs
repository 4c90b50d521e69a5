using System.Data;
using System.Drawing.Printing;
using System.Reflection;
using DalleTra;
using DalleTra.Data;
using DalleTra.Printing;
using DalleTra.Views;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

[Collection("Database")]
public sealed class PrintingTests
{
    /// <summary>The stand-in printer (stubs/cups.sh) writes each job to ~/PDF.</summary>
    private static readonly string PdfFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

    [Fact]
    public void ASaleReceiptAndTheDailySalesReportPrintAsPdfFilesOnTheDefaultPrinter()
    {
        DateTime start = DateTime.UtcNow.AddSeconds(-1);
        DatabaseFixture.SignInAdmin();
        string saleNumber = "PRN-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var item = new SaleItemData
        {
            Description = "Printed Item", Quantity = 1m, UnitPrice = 250m, LineTotal = 250m
        };
        int saleId = DatabaseHelper.CompleteSale(saleNumber, "Cash", 250m, "None", 0m, 0m, 250m, 300m, 50m,
            new List<SaleItemData> { item });

        // The receipt window's own document and thermal layout, printed as its Print button does.
        using (var receipt = new ReceiptPreviewForm(saleId))
        {
            Assert.Contains(saleNumber, Find<TextBox>(receipt).Text);
            T Field<T>(string name) => (T)typeof(ReceiptPreviewForm)
                .GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(receipt)!;
            var document = Field<PrintDocument>("printDocument");
            Field<ThermalReceiptPrinter>("thermalPrinter").ConfigurePaper(document);
            document.Print();
        }

        // The report window's Print opens the print preview; its print button prints the previewed
        // document on Windows (Mono's button does nothing, so the test makes that call). Windows'
        // preview gives the document its print controller back; Mono's leaves its preview
        // controller on it once the preview is drawn, so the test puts the standard one back.
        DateTime today = DateTime.Today;
        var report = new DataTable();
        report.Columns.Add("Sale Number");
        report.Columns.Add("Total");
        report.Rows.Add(saleNumber, "250.00");
        Exception? failure = null;
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (_, _) =>
        {
            var preview = Application.OpenForms.OfType<PrintPreviewDialog>().FirstOrDefault();
            if (preview == null) return;
            timer.Stop();
            try { preview.Document.PrintController = new StandardPrintController(); preview.Document.Print(); }
            catch (Exception exception) { failure = exception; }
            preview.Close();
        };
        timer.Start();
        ReportPrintHelper.PreviewReport("DAILY SALES REPORT", today, today, report, true,
            DatabaseHelper.GetSalesAnalysisSummary(today, today),
            DatabaseHelper.GetSalesByPaymentMethod(today, today));
        UserSession.Clear();
        Assert.Null(failure);

        // cups-pdf writes each job as it leaves the queue.
        FileInfo[] printed = Array.Empty<FileInfo>();
        for (int wait = 0; wait < 120 && printed.Length < 2; wait++)
        {
            Thread.Sleep(500);
            printed = !Directory.Exists(PdfFolder) ? printed : new DirectoryInfo(PdfFolder).GetFiles("*.pdf")
                .Where(file => file.LastWriteTimeUtc >= start && file.Length > 0).ToArray();
        }
        Assert.Equal(2, printed.Length);
    }
}
